/*
 * Shows, inside the host CRM, a docked panel for the current contact: a list of attachment files
 * taken from the contact's histories, beside a web view. From this panel the user can send a
 * selected file for e-signing, upload it to a portal, invite the contact to a portal, or open the
 * contact's remote record in the web view. OnCurrentContactChanged rebuilds the list and both
 * portal menus from local histories and from the portal group and portal lists fetched through the
 * generated API clients. Each menu item carries a group or portal id in its Tag, which the click
 * handlers read back. Each API client is given a bearer header built from the access-token user
 * preference; the load handler asks for that token when it is missing, and the revoke button
 * removes it. The load handler must run first, since it creates the invite menu without which
 * contact changes do nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using IO.Swagger.Api;
using IO.Swagger.Client;
using IO.Swagger.Model;
using Act.Framework;
using Act.Framework.Contacts;
using Act.Framework.Histories;
using LorviZa;

namespace ActPluginNamseSpace
{
    /// <summary>
    /// Docked panel holding the attachment list, five action buttons and the web view laid out by
    /// InitializeComponent.
    /// </summary>
    public class UC1 : UserControl
    {
        /// <summary>
        /// Status code every API response is compared against; any other code, including other 2xx
        /// codes, is treated as failure before the response body is read.
        /// </summary>
        public static readonly int HTTP_SUCCESS_CODE = 200;

        /// <summary>
        /// The E-Sign entry currently in the list's context menu, or null when none is shown; the
        /// selection handler removes and re-adds it, and OnCurrentContactChanged resets it when it
        /// replaces the context menu.
        /// </summary>
        MenuItem signMenu = null;

        /// <summary>
        /// Dropdown shown by the invite button, holding one item per portal group that has
        /// something to invite to; null until the load handler creates it.
        /// </summary>
        private ContextMenu inviteToPortalMenu;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private Microsoft.Web.WebView2.WinForms.WebView2 webView21;
        private System.Windows.Forms.ListBox listBox1;
        private System.Windows.Forms.Button buttonRevokeToken;
        private System.Windows.Forms.Button buttonLookupContact;
        private System.Windows.Forms.Button buttonInvite;
        private System.Windows.Forms.Button buttonOpenInBrowser;
        private System.Windows.Forms.Button buttonNewVersion;

        /// <summary>
        /// Entry in the attachment list: DisplayName is what the list shows, and Data is the
        /// attachment's file path, which the sign, upload and drag handlers open.
        /// </summary>
        private class ListBoxItem
        {
            public string DisplayName { get; set; }
            public string Data { get; set; }
        };

        public struct ItemData
        {
            public long ItemId;
            public string ItemName;
            public int ItemType;

            public ItemData(long itemId, string itemName, int itemType)
            {
                this.ItemId = itemId;
                this.ItemName = itemName;
                this.ItemType = itemType;
            }
        }

        /// <summary>
        /// Sends the selected attachment for signing to the current contact's email. It checks the
        /// contact and the selection, opens the file for reading and posts it with the "send"
        /// action. A non-200 status or an explicit false Success counts as failure. On success it
        /// shows a message and records a custom history on the current contact. Any exception, such
        /// as a missing or locked file, ends in a message box with the exception text.
        /// </summary>
        private void MenuItemSign_Click(object sender, EventArgs e)
        {
            Contact contact = Plugin_Act.actApp.ApplicationState.CurrentContact;

            // The null contact check comes first so the email reads can't throw; a null email and
            // an empty email are both refused.
            if (contact == null || contact.ValidEmailAddress == "" || contact.ValidEmailAddress == null)
            {
                MessageBox.Show("Can't perform operation because customer email is empty.", "EvveTix - Document signing");
                return;
            }

            if (listBox1.SelectedItem == null)
            {
                MessageBox.Show("Please select document to sign.", "EvveTix - Document signing");
                return;
            }

            try
            {
                // The stream stays open inside the using block for the whole request, so the
                // upload reads from it and the handle is closed on each exit path, including the
                // early returns.
                using (FileStream stream = new FileStream(((ListBoxItem)listBox1.SelectedItem).Data, FileMode.Open, FileAccess.Read))
                {
                    // A fresh client per click means the header carries the token preference as it
                    // is at this moment.
                    var signingApi = new SigningApi();

                    signingApi.Configuration.AddDefaultHeader(
                        "Authorization",
                        "Bearer " +
                        Plugin_Act.actApp.ActFramework.Preferences.UserPreferences.GetStringValue("EvveTixAccessToken"));

                    var response = signingApi.SigningRequestPostWithHttpInfo(
                        "send",
                        null,
                        null,
                        stream,
                        contact.ValidEmailAddress,
                        null,
                        null,
                        null,
                        null,
                        null,
                        null);

                    if (response.StatusCode != HTTP_SUCCESS_CODE)
                    {
                        MessageBox.Show("Can't perform operation because of error.", "EvveTix - Document signing");
                        return;
                    }

                    // Success is nullable: null passes, and only an explicit false is an error, in
                    // which case the body's error code and message are shown.
                    if (response.Data.Success != null && !response.Data.Success.Value)
                    {
                        MessageBox.Show(string.Format("Can't perform operation because of error.\nResponse.ErrorCode = {0}.\nResponse.ErrorMessage = {1}.",
                            response.Data.ErrorCode, response.Data.ErrorMessage));
                        return;
                    }

                    // MessageBox.Show blocks, so the history below is written only after the user
                    // dismisses this message; if writing it throws, the catch shows that error
                    // even though the file was already sent.
                    MessageBox.Show(((ListBoxItem)listBox1.SelectedItem).DisplayName + " was sent for signing to " +
                                    contact.ValidEmailAddress + ".", "EvveTix - Document signing");

                    Plugin_Act.actApp.ActFramework.Histories.CreateHistory(
                        Plugin_Act.actApp.ApplicationState.CurrentContact, Guid.Empty, new HistoryType(SystemHistoryType.Custom),
                        false, DateTime.Now, DateTime.Now, "EvveTix", ((ListBoxItem)listBox1.SelectedItem).DisplayName +
                        " was sent for signing to " + contact.ValidEmailAddress + ".");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "EvveTix alert");
            }
        }
        
        /// <summary>
        /// Uploads the selected attachment for the current contact's email to the target picked in
        /// the Send to Portal submenu. The clicked item's Tag goes in as the last argument: portal
        /// items carry a portal id, group items a group id, and the top-level item null. Checks,
        /// failure rules and history writing match the signing handler.
        /// </summary>
        private void MenuItemSendToPortal_Click(object sender, EventArgs e)
        {
            Contact contact = Plugin_Act.actApp.ApplicationState.CurrentContact;

            if (contact == null || contact.ValidEmailAddress == "" || contact.ValidEmailAddress == null)
            {
                MessageBox.Show("Can't perform operation because customer email is empty.", "EvveTix - Document upload");
                return;
            }

            if (listBox1.SelectedItem == null)
            {
                MessageBox.Show("Please select document to upload.", "EvveTix - Document upload");
                return;
            }

            try
            {
                using (FileStream stream = new FileStream(((ListBoxItem)listBox1.SelectedItem).Data, FileMode.Open, FileAccess.Read))
                {
                    var portalApi = new PortalApi();

                    portalApi.Configuration.AddDefaultHeader(
                        "Authorization",
                        "Bearer " +
                        Plugin_Act.actApp.ActFramework.Preferences.UserPreferences.GetStringValue("EvveTixAccessToken"));

                    // Tag holds a boxed int or null, and the unboxing cast to int? accepts both.
                    var response = portalApi.PortalsSendfilePostWithHttpInfo(
                        contact.ValidEmailAddress,
                        stream,
                        null,
                        null,
                        null, "", null, (int?)((MenuItem)sender).Tag);

                    if (response.StatusCode != HTTP_SUCCESS_CODE)
                    {
                        MessageBox.Show("Can't perform operation because of error.", "EvveTix - Document upload");
                        return;
                    }

                    if (response.Data.Success != null && !response.Data.Success.Value)
                    {
                        MessageBox.Show(string.Format("Can't perform operation because of error.\n" +
                                                      "Response.ErrorCode = {0}.\nResponse.ErrorMessage = {1}.",
                            response.Data.ErrorCode, response.Data.ErrorMessage));
                        return;
                    }

                    // The parent item's text plus the clicked item's text gives "Group\Portal",
                    // the name shown in the message and written to history. The top-level "Send to
                    // Portal" item has no parent item, so its own text stands alone.
                    string fullPortalName = (((MenuItem)sender).Parent is MenuItem parentItem ? parentItem.Text + "\\" : "") + ((MenuItem)sender).Text;
                    MessageBox.Show(((ListBoxItem)listBox1.SelectedItem).DisplayName + " was uploaded successfully to portal " +
                                    fullPortalName + ".", "EvveTix - Document upload");

                    Plugin_Act.actApp.ActFramework.Histories.CreateHistory(
                        Plugin_Act.actApp.ApplicationState.CurrentContact, Guid.Empty, new HistoryType(SystemHistoryType.Custom),
                        false, DateTime.Now, DateTime.Now, "EvveTix", ((ListBoxItem)listBox1.SelectedItem).DisplayName +
                        " was uploaded successfully to portal " + fullPortalName + ".");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "EvveTix alert");
            }
        }

        /// <summary>
        /// Invites the current contact's email to a portal. The clicked item sits under a group
        /// item and is either a portal item or the create entry tagged -1. The group's roles are
        /// fetched first. For -1 a dialog collects a new portal name, the portal is created in the
        /// group, and the new id, role and message are taken from the dialog. Otherwise a role
        /// dialog appears only when the group has roles. The invite is then posted, a history is
        /// written, and the list and menus are rebuilt.
        /// </summary>
        private void MenuItemInviteToPortal_Click(object sender, EventArgs e)
        {
            Contact contact = Plugin_Act.actApp.ApplicationState.CurrentContact;

            if (contact == null || contact.ValidEmailAddress == "" || contact.ValidEmailAddress == null)
            {
                MessageBox.Show("Can't perform operation because customer email is empty.", "EvveTix - Invite to portal");
                return;
            }

            try
            {
                // The parent item's Tag holds the portal group id, used both for the role list and
                // for creating a portal.
                int? groupId = (int?)((MenuItem)sender).Parent.Tag;

                var portalApi = new PortalApi();

                portalApi.Configuration.AddDefaultHeader(
                    "Authorization",
                    "Bearer " +
                    Plugin_Act.actApp.ActFramework.Preferences.UserPreferences.GetStringValue("EvveTixAccessToken"));

                // MenuItem derives from Menu, so this cast reads the same Tag the MenuItem cast
                // would.
                int? portalId = (int?)((System.Windows.Forms.Menu)sender).Tag;
                string fullPortalName = ((MenuItem)sender).Text;
                int? portalRoleId = null;

                // Fetched before branching because both dialogs take the whole role response
                // through their Roles property.
                var response = portalApi.PortalsRolesListPostWithHttpInfo(groupId);
                string invitationMessage = null;

                ApiResponse<InlineResponse2017> responsePortalInvite;

                // -1 is set only on the create entry built in OnCurrentContactChanged; every other
                // item here carries a portal id from the server.
                if (portalId != null && portalId == -1)
                {
                    var newPortalDialog = new NewPortalName();
                    // The contact's email is offered as the starting portal name; the name
                    // confirmed with OK is read back from the dialog.
                    newPortalDialog.PortalName = contact.ValidEmailAddress;
                    newPortalDialog.Roles = response;

                    if (newPortalDialog.ShowDialog() != DialogResult.OK)
                        return;

                    fullPortalName = ((MenuItem)((MenuItem)sender).Parent).Text + "\\" + newPortalDialog.PortalName;

                    var responseCreate = portalApi.PortalsCreatePostWithHttpInfo(groupId, newPortalDialog.PortalName);

                    if (responseCreate.StatusCode != HTTP_SUCCESS_CODE)
                    {
                        MessageBox.Show("Can't perform operation because of error.", "EvveTix - Create portal");
                        return;
                    }

                    // The bool cast runs only after the null check, so it can't throw.
                    if (responseCreate.Data.Success != null && !(bool)responseCreate.Data.Success)
                    {
                        MessageBox.Show("Can't perform operation because of error.", "EvveTix - Create portal");
                        return;
                    }

                    // From here on the invite targets the newly created portal instead of the -1
                    // taken from the Tag.
                    portalId = responseCreate.Data.PortalId;
                    portalRoleId = newPortalDialog.GetPortalRoleId();
                    invitationMessage = newPortalDialog.InviteMessage;
                }
                else
                {
                    fullPortalName = ((MenuItem)((MenuItem)sender).Parent).Text + "\\" + ((MenuItem)sender).Text;

                    // When the role call failed or the group has no roles, no dialog appears, and
                    // the role id and message stay null for the invite.
                    if (response.Data.Success != null && response.Data.Success.Value &&
                        response.Data.PortalRoles != null && response.Data.PortalRoles.Count > 0)
                    {
                        var portalDialog = new PortalRole();
                        portalDialog.Roles = response;

                        if (portalDialog.ShowDialog() != DialogResult.OK)
                            return;

                        portalRoleId = portalDialog.GetPortalRoleId();
                        invitationMessage = portalDialog.InviteMessage;
                    }
                }

                var inviteApi = new InviteApi();

                inviteApi.Configuration.AddDefaultHeader(
                    "Authorization",
                    "Bearer " +
                    Plugin_Act.actApp.ActFramework.Preferences.UserPreferences.GetStringValue("EvveTixAccessToken"));

                // An empty message from either dialog is passed as null rather than as an empty
                // string.
                responsePortalInvite = inviteApi.InvitePostWithHttpInfo(portalId, contact.ValidEmailAddress,
                    null, invitationMessage == "" ? null : invitationMessage, portalRoleId);

                if (responsePortalInvite.StatusCode != HTTP_SUCCESS_CODE)
                {
                    MessageBox.Show("Can't perform operation because of error.", "EvveTix - Invite to portal");
                    return;
                }

                if (responsePortalInvite.Data.Success != null && !responsePortalInvite.Data.Success.Value)
                {
                    MessageBox.Show("Can't perform operation because of error.");
                    return;
                }

                MessageBox.Show("Invite to portal " + fullPortalName + " was sent successfully.", "EvveTix - Invite to portal");

                Plugin_Act.actApp.ActFramework.Histories.CreateHistory(
                    Plugin_Act.actApp.ApplicationState.CurrentContact, Guid.Empty, new HistoryType(SystemHistoryType.Custom),
                    false, DateTime.Now, DateTime.Now, "EvveTix", "Invite to portal " +
                    fullPortalName + " was sent successfully.");

                // The rebuild re-reads invites and members, so once the server lists this invite
                // the portal leaves the invite menu and appears in the send menu.
                this.OnCurrentContactChanged(Plugin_Act.actApp.ApplicationState.CurrentContact);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "EvveTix alert");
            }
        }

        /// <summary>
        /// Opens the current contact's remote record in the web view. It refuses while the web view
        /// is still on the sign-in address. It then takes the first company from the company list,
        /// searches that company's individual contacts by email, and navigates to the edit page of
        /// the first match. Each step stops on a non-200 status, an explicit false Success or an
        /// empty result. The lookup button calls it with a null sender and null arguments, and it
        /// reads neither.
        /// </summary>
        private void MenuViewContact_Click(object sender, EventArgs e)
        {
            // Compared with the exact sign-in address loaded at startup; any other address, once
            // the page has moved on, is taken as signed in.
            if (webView21.Source == new Uri("https://app.evvetix.com/signin?iframe=act"))
            {
                MessageBox.Show("Please login to EvveTix first.", "EvveTix - View contact in EvveTix");
                return;
            }

            Contact contact = Plugin_Act.actApp.ApplicationState.CurrentContact;

            if (contact == null || contact.ValidEmailAddress == "" || contact.ValidEmailAddress == null)
            {
                MessageBox.Show("Can't perform operation because customer email is empty.", "EvveTix - View contact in EvveTix");
                return;
            }

            try
            {
                var companyApi = new CompanyApi();

                companyApi.Configuration.AddDefaultHeader(
                    "Authorization",
                    "Bearer " +
                    Plugin_Act.actApp.ActFramework.Preferences.UserPreferences.GetStringValue("EvveTixAccessToken"));

                var responseCompany = companyApi.CompaniesListPostWithHttpInfo();

                if (responseCompany.StatusCode != HTTP_SUCCESS_CODE)
                {
                    MessageBox.Show("Can't perform operation because of error.", "EvveTix - View contact in EvveTix");
                    return;
                }

                if (responseCompany.Data.Success != null && !responseCompany.Data.Success.Value)
                {
                    MessageBox.Show("Can't perform operation because of error.");
                    return;
                }

                // Companies[0] is read below, so an empty list has to stop here; a null list
                // throws on Count and reaches the catch.
                if (responseCompany.Data.Companies.Count == 0)
                {
                    MessageBox.Show("Can't perform operation because of error. No active company exists.");
                    return;
                }

                var contactIndividualApi = new ContactIndividualApi();

                contactIndividualApi.Configuration.AddDefaultHeader(
                "Authorization",
                "Bearer " +
                Plugin_Act.actApp.ActFramework.Preferences.UserPreferences.GetStringValue("EvveTixAccessToken"));

                var responseContact = contactIndividualApi.ContactsIndividualListPostWithHttpInfo(
                    responseCompany.Data.Companies[0].Id, null, contact.ValidEmailAddress);

                if (responseContact.StatusCode != HTTP_SUCCESS_CODE)
                {
                    MessageBox.Show("Can't perform operation because of error.", "EvveTix - View contact in EvveTix");
                    return;
                }

                if (responseContact.Data.Success != null && !responseContact.Data.Success.Value)
                {
                    MessageBox.Show("Can't perform operation because of error.");
                    return;
                }

                if (responseContact.Data.ContactIndividuals == null || responseContact.Data.ContactIndividuals.Count == 0)
                {
                    MessageBox.Show("Can't find contact by email.", "EvveTix - View contact in EvveTix");
                    return;
                }

                // Only the first matching contact is opened, even when several share the email.
                webView21.Source = 
                    new Uri(String.Format("https://app.evvetix.com/company/0/contacts/edit/{0}", 
                     responseContact.Data.ContactIndividuals[0].Id));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "EvveTix alert");
            }
        }

        /// <summary>
        /// Rebuilds the panel for a contact. It clears the list, gives it a fresh context menu and
        /// empties the invite menu. It then fills the list from histories that have attachments.
        /// When the contact has an email, it builds the Send to Portal submenu and the invite menu
        /// from the server's portal groups and portals. It is called at load and after a successful
        /// invite, and since it is public, code outside the class can call it too. A null contact
        /// leaves the list and menus empty and the invite button enabled.
        /// </summary>
        public void OnCurrentContactChanged(Act.Framework.Contacts.Contact actContact)
        {
            // Until the panel has loaded (or when its load stopped at the token prompt) there is no
            // invite menu; the load builds the list and menus for the contact current then.
            if (inviteToPortalMenu == null)
                return;

            listBox1.Items.Clear();
            // The new context menu drops any previous Send to Portal and E-Sign items, and
            // signMenu is reset to match.
            listBox1.ContextMenu = new System.Windows.Forms.ContextMenu();
            signMenu = null;
            // Single selection keeps SelectedItem meaningful for the sign, upload and drag
            // handlers, which each work on one file.
            listBox1.SelectionMode = SelectionMode.One;

            inviteToPortalMenu.MenuItems.Clear();
            // Re-enabled on each rebuild; it is turned off below only when the group list succeeds
            // and no group item survives.
            buttonInvite.Enabled = true;

            if (actContact == null)
                return;

            // Histories are fetched with this single comparison filter on the Regarding field; of
            // those returned, only entries with an attachment file name reach the list.
            IFilterCriteria[] filter = new IFilterCriteria[] { new Act.Framework.ComparisonFilterCriteria(
                new HistoryFieldDescriptor(HistoryField.Regarding), Act.Framework.ComparisonFilterCriteria.Operation.Equals, -1) };

            var histories =
            Plugin_Act.actApp.ActFramework.Histories.GetHistories(null, actContact, filter, false);

            // Each entry keeps the attachment's display name and file path, and two histories
            // pointing at the same file give two entries.
            foreach (Act.Framework.Histories.History history in histories)
                if (!String.IsNullOrEmpty(history.AttachmentFileName))
                    listBox1.Items.Add(new ListBoxItem()
                    {
                        DisplayName = history.AttachmentDisplayName, Data = history.AttachmentFileName
                    });

            try
            {
                string email = actContact.ValidEmailAddress;

                // Portal menus are built only for a contact with an email, because the upload and
                // invite calls both key on it.
                if (!String.IsNullOrEmpty(email))
                {
                    var sendToPortalMenu = listBox1.ContextMenu.MenuItems.Add("Send to Portal",
                            new System.EventHandler(MenuItemSendToPortal_Click));

                    // The top-level item's null Tag reaches the upload call as a null id.
                    sendToPortalMenu.Tag = null;

                    var portalApi = new PortalApi();

                    portalApi.Configuration.AddDefaultHeader(
                        "Authorization",
                        "Bearer " +
                        Plugin_Act.actApp.ActFramework.Preferences.UserPreferences.GetStringValue("EvveTixAccessToken"));

                    // Menu building looks only at Success being true; a null or false Success
                    // leaves both menus without groups, and the status code is not consulted.
                    var responseGroup = portalApi.PortalsGroupsListPostWithHttpInfo();

                    if (responseGroup.Data.Success != null && responseGroup.Data.Success.Value)
                    {
                        // Each menu starts with a caption and a separator that have no click
                        // handler; these two items are why a count of 2 below means no group
                        // survived.
                        sendToPortalMenu.MenuItems.Add("Portal groups:");
                        sendToPortalMenu.MenuItems.Add("-");
                        inviteToPortalMenu.MenuItems.Add("Portal groups:");
                        inviteToPortalMenu.MenuItems.Add("-");

                        foreach (var pgroup in responseGroup.Data.PortalGroups)
                        {
                            var sendGroupMenu = sendToPortalMenu.MenuItems.Add(
                                pgroup.Name, new System.EventHandler(this.MenuItemSendToPortal_Click));
                            // Group id for the send handler when this group item itself is
                            // clicked.
                            sendGroupMenu.Tag = pgroup.Id;

                            var inviteGroupMenu = inviteToPortalMenu.MenuItems.Add(
                                                        pgroup.Name, new System.EventHandler(this.MenuItemInviteToPortal_Click));
                            // Group id read back by the invite handler through its clicked item's
                            // Parent.
                            inviteGroupMenu.Tag = pgroup.Id;

                            // One synchronous portal request per group, so a rebuild costs one
                            // round trip for the groups plus one per group.
                            var responsePortal = portalApi.PortalsListPostWithHttpInfo(pgroup.Id);

                            if (responsePortal.Data.Success != null && responsePortal.Data.Success.Value)
                            {
                                foreach (var portal in responsePortal.Data.Portals.Where( w => email == null ||
                                    w.Invites.Exists(e1 => e1.Email.ToUpper() == email.ToUpper()) ||
                                    w.Members.Exists(e1 => e1.Email.ToUpper() == email.ToUpper())))
                                {
                                    // The caption and separator are added just before the first
                                    // portal, so a group with no matching portal stays empty and
                                    // is removed below.
                                    if (sendGroupMenu.MenuItems.Count == 0)
                                    {
                                        sendGroupMenu.MenuItems.Add("Portal names:");
                                        sendGroupMenu.MenuItems.Add("-");
                                    }

                                    var portalItem = sendGroupMenu.MenuItems.Add(
                                        portal.Name, new System.EventHandler(this.MenuItemSendToPortal_Click));
                                    portalItem.Tag = portal.Id;
                                }

                                // The complementary set: portals where the email has neither an
                                // invite nor a membership are offered for invitation, so each
                                // portal lands in exactly one of the two menus.
                                foreach (var portal in responsePortal.Data.Portals.Where(w => email != null &&
                                    !w.Invites.Exists(e1 => e1.Email.ToUpper() == email.ToUpper()) &&
                                    !w.Members.Exists(e1 => e1.Email.ToUpper() == email.ToUpper())))
                                {
                                    if (inviteGroupMenu.MenuItems.Count == 0)
                                    {
                                        inviteGroupMenu.MenuItems.Add("Portal names:");
                                        inviteGroupMenu.MenuItems.Add("-");
                                    }

                                    var portalItem = inviteGroupMenu.MenuItems.Add(
                                        portal.Name, new System.EventHandler(this.MenuItemInviteToPortal_Click));
                                    portalItem.Tag = portal.Id;
                                }

                                // A separator between the portal items and the create entry; with
                                // no portals to invite to, the create entry is the group's only
                                // child.
                                if (inviteGroupMenu.MenuItems.Count != 0)
                                    inviteGroupMenu.MenuItems.Add("-");

                                // This entry is added whenever the portal list succeeds, so such a
                                // group keeps at least one item in the invite menu.
                                inviteGroupMenu.MenuItems.Add(
                                    "Create a new Portal and Invite...", new System.EventHandler(this.MenuItemInviteToPortal_Click)).Tag = -1;
                            }

                            // Groups left without child items are removed, so only groups with
                            // targets remain in each menu; in the invite menu this happens only
                            // when the portal list failed.
                            if (sendGroupMenu.MenuItems.Count == 0)
                                sendToPortalMenu.MenuItems.Remove(sendGroupMenu);

                            if (inviteGroupMenu.MenuItems.Count == 0)
                                inviteToPortalMenu.MenuItems.Remove(inviteGroupMenu);
                        }

                        // Only the caption and separator are left, so there is nothing to invite
                        // to.
                        if (inviteToPortalMenu.MenuItems.Count == 2)
                            buttonInvite.Enabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception during menu building is shown once; the list keeps its attachments
                // and the menus keep whatever was added before the failure.
                MessageBox.Show(ex.Message, "EvveTix alert");
            }
        }

        /// <summary>
        /// DisplayMember and ValueMember name ListBoxItem's properties as strings, so renaming
        /// those properties changes what the list shows without a compile error.
        /// </summary>
        public UC1()
        {
            InitializeComponent();
            listBox1.DisplayMember = "DisplayName";
            listBox1.ValueMember = "Data";
            listBox1.AllowDrop = true;
        }

        /// <summary>
        /// Runs when the control loads. It requires a stored token, showing the token dialog when
        /// the preference is missing or empty; if that dialog is cancelled, none of the setup below
        /// runs. It then hides the new-version row, opens the sign-in page, creates the invite
        /// menu, does the first rebuild and checks the published version number.
        /// </summary>
        private void UC1_Load_1(object sender, EventArgs e)
        {
            if (!Plugin_Act.actApp.ActFramework.Preferences.UserPreferences.PreferenceExists("EvveTixAccessToken") ||
                    String.IsNullOrEmpty(Plugin_Act.actApp.ActFramework.Preferences.UserPreferences.GetStringValue("EvveTixAccessToken")))
            {
                var accessTokenForm = new GetAccessToken();

                if (accessTokenForm.ShowDialog() != DialogResult.OK)
                    return;

                // The token from the dialog is stored as entered; nothing here checks it against
                // the server.
                Plugin_Act.actApp.ActFramework.Preferences.UserPreferences.SetStringValue("EvveTixAccessToken", accessTokenForm.AccessToken);
            }

            buttonNewVersion.Enabled = false;
            buttonNewVersion.Visible = false;
            // Row 1 holds the new-version button, so height 0 collapses it until a newer version
            // is found.
            tableLayoutPanel1.RowStyles[1].Height = 0;
            this.Dock = DockStyle.Fill;

            webView21.Source = new Uri("https://app.evvetix.com/signin?iframe=act");

            // Must exist before the call below, because OnCurrentContactChanged returns at once
            // while this is null.
            inviteToPortalMenu = new ContextMenu();

            OnCurrentContactChanged(Plugin_Act.actApp.ApplicationState.CurrentContact);

            // This download runs on the UI thread during load. When the version server can't be
            // reached, the button stays hidden.
            string data = null;
            try
            {
                // The SERVICE_URL environment variable, when set, replaces the default host, and
                // the version file path is appended to it.
                using (var webClient = new WebClient())
                    data = webClient.DownloadString((Environment.GetEnvironmentVariable("SERVICE_URL") ?? "https://evvetix.com") + "/Act_CRM/version.txt");
            }
            catch (WebException)
            {
            }

            int actualVersion = 0;

            // A null, empty or non-numeric response fails TryParse and leaves the button hidden;
            // e.g. "12" against plugin version 11 shows it, while "11" does not.
            if (int.TryParse(data, out actualVersion))
            {
                if (actualVersion > Plugin_Act.PluginVersion)
                {
                    buttonNewVersion.Enabled = true;
                    buttonNewVersion.Visible = true;
                    // Gives row 1 the same 30-pixel height as the other button rows and tints the
                    // panel's background.
                    tableLayoutPanel1.RowStyles[1].Height = 30;
                    this.BackColor = Color.FromArgb(223, 193, 198);
                }
            }
        }

        private void tableLayoutPanel1_Paint(object sender, PaintEventArgs e)
        {
        }

        /// <summary>
        /// Records a drag-size rectangle centred on the press point. E.g. with a 4×4 drag size and
        /// a press at (100, 50), the rectangle covers x 98 to 101 and y 48 to 51, and leaving that
        /// area with the button held starts a drag.
        /// </summary>
        private void listBox1_MouseDown(object sender, MouseEventArgs e)
        {
            Size dragSize = SystemInformation.DragSize;
            _DragRect = new Rectangle(new Point(e.X - (dragSize.Width / 2),
                                                e.Y - (dragSize.Height / 2)), dragSize);
        }

        private void listBox1_MouseUp(object sender, MouseEventArgs e)
        {
            // Clearing the rectangle keeps a later move from starting a drag without a fresh
            // press.
            _DragRect = Rectangle.Empty;
        }

        private void listBox1_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // A drag starts only when a press was recorded, the pointer has left that press's
                // rectangle, and an item is selected.
                if (_DragRect != Rectangle.Empty && !_DragRect.Contains(e.X, e.Y) && listBox1.SelectedItem != null)
                {
                    string[] files = { ((ListBoxItem)listBox1.SelectedItem).Data };

                    // The data carries the selected file's path in file-drop format with a copy
                    // effect; DoDragDrop does not return until the drop ends.
                    webView21.DoDragDrop(new DataObject(DataFormats.FileDrop, files), DragDropEffects.Copy);
                }
            }
        }

        /// <summary>
        /// Empty when no press is active; set by MouseDown and cleared by MouseUp.
        /// </summary>
        private Rectangle _DragRect;

        /// <summary>
        /// Removes the stored token and writes an empty global value under the same key. A new
        /// token is asked for only by the load handler, which is why the message asks for a
        /// restart. Nothing happens when the app reference is null.
        /// </summary>
        private void buttonRevokeToken_Click(object sender, EventArgs e)
        {
            if (Plugin_Act.actApp != null)
            {
                Plugin_Act.actApp.ActFramework.Preferences.UserPreferences.RemoveKey("EvveTixAccessToken");
                Plugin_Act.actApp.ActFramework.Preferences.UserPreferencesDB.SetUpdateGlobalPreferences(
                    "EvveTixAccessToken", "");

                MessageBox.Show("Token was revoked successfully. Please restart Act! to get a new token.", "EvveTix alert");
            }
        }

        /// <summary>
        /// Keeps the E-Sign item in step with the selection: any previous item is removed first,
        /// then a new one is added when the selected file's extension is in the list below.
        /// </summary>
        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (signMenu != null)
            {
                listBox1.ContextMenu.MenuItems.Remove(signMenu);
                signMenu = null;
            }

            if (listBox1.SelectedItem != null)
            {
                // The extension keeps its dot and case, e.g. "report.PDF" gives ".PDF", and
                // Contains compares case-sensitively, so only the lower-case spellings listed
                // below match.
                string currentEx = Path.GetExtension(((ListBoxItem)listBox1.SelectedItem).Data);

                if (((new[] { ".pdf", ".png", ".jpg", ".jpeg", ".bmp", ".gif", 
                ".doc", ".dot", ".docx", ".docm", ".dotx", ".dotm",
                ".xls", ".xlt", ".xlm", ".xlsx", ".xlsm",".xltx", ".xltm", ".xlsb", ".xlam",
                ".ppt", ".pot", ".pps", ".pptx", ".pptm", ".potx", ".potm", ".ppam", ".ppsx", ".ppsm", ".sldx", ".sldm",
                ".rtf", ".txt", ".heic" })).Contains(currentEx))
                {
                    signMenu = listBox1.ContextMenu.MenuItems.Add("E-Sign",
                            new System.EventHandler(MenuItemSign_Click));
                }
            }
        }

        /// <summary>
        /// Reuses the view-contact handler, which reads neither argument, so nulls are passed.
        /// </summary>
        private void buttonLookupContact_Click(object sender, EventArgs e)
        {
            MenuViewContact_Click(null, null);
        }

        /// <summary>
        /// Opens the invite menu under the button, shifted right by four fifths of its width: for a
        /// 269 by 24 button, 269 / 5 is 53 in integer division, so the menu appears at (216, 24).
        /// </summary>
        private void buttonInvite_Click(object sender, EventArgs e)
        {
            if (inviteToPortalMenu != null)
                inviteToPortalMenu.Show(buttonInvite, new Point(buttonInvite.Width - buttonInvite.Width / 5, buttonInvite.Height));
        }

        /// <summary>
        /// Passes the web view's current address, e.g. a contact page after a lookup, to
        /// Process.Start, which opens it with the system's default handler.
        /// </summary>
        private void buttonOpenInBrowser_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start(webView21.Source.AbsoluteUri);
        }

        /// <summary>
        /// Shows the instruction first; Process.Start runs only after that message is dismissed.
        /// </summary>
        private void buttonNewVersion_Click(object sender, EventArgs e)
        {
            MessageBox.Show("Please follow EvveTix Installation instructions in browser.", "EvveTix Information");
            System.Diagnostics.Process.Start("https://evvetix.com/uk/integrations/act/");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a table with two columns at 22% and 78% width and six rows. The first row fills
        /// the remaining height and the other five are fixed at 30 pixels. The list sits in row 0
        /// of the left column, with the new-version, open, invite, lookup and revoke buttons below
        /// it in rows 1 to 5. The web view fills the right column across all six rows. The load
        /// handler sets row 1's height by index, so moving the new-version button to another row
        /// breaks that.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.webView21 = new Microsoft.Web.WebView2.WinForms.WebView2();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.buttonRevokeToken = new System.Windows.Forms.Button();
            this.buttonLookupContact = new System.Windows.Forms.Button();
            this.buttonInvite = new System.Windows.Forms.Button();
            this.buttonOpenInBrowser = new System.Windows.Forms.Button();
            this.buttonNewVersion = new System.Windows.Forms.Button();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.webView21)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 22F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 78F));
            this.tableLayoutPanel1.Controls.Add(this.webView21, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.listBox1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.buttonRevokeToken, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.buttonLookupContact, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.buttonInvite, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.buttonOpenInBrowser, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.buttonNewVersion, 0, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 6;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(1254, 883);
            this.tableLayoutPanel1.TabIndex = 1;
            this.tableLayoutPanel1.Paint += new System.Windows.Forms.PaintEventHandler(this.tableLayoutPanel1_Paint);
            // 
            // webView21
            // 
            this.webView21.AllowExternalDrop = true;
            this.webView21.CreationProperties = null;
            this.webView21.DefaultBackgroundColor = System.Drawing.Color.White;
            this.webView21.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webView21.Location = new System.Drawing.Point(278, 3);
            this.webView21.Name = "webView21";
            this.tableLayoutPanel1.SetRowSpan(this.webView21, 6);
            this.webView21.Size = new System.Drawing.Size(973, 877);
            this.webView21.TabIndex = 4;
            this.webView21.ZoomFactor = 1D;
            // 
            // listBox1
            // 
            this.listBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBox1.FormattingEnabled = true;
            this.listBox1.ItemHeight = 25;
            this.listBox1.Location = new System.Drawing.Point(3, 3);
            this.listBox1.Name = "listBox1";
            this.listBox1.ScrollAlwaysVisible = true;
            this.listBox1.Size = new System.Drawing.Size(269, 727);
            this.listBox1.TabIndex = 2;
            this.listBox1.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);
            this.listBox1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listBox1_MouseDown);
            this.listBox1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.listBox1_MouseMove);
            this.listBox1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listBox1_MouseUp);
            // 
            // buttonRevokeToken
            // 
            this.buttonRevokeToken.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonRevokeToken.Location = new System.Drawing.Point(3, 856);
            this.buttonRevokeToken.Name = "buttonRevokeToken";
            this.buttonRevokeToken.Size = new System.Drawing.Size(269, 24);
            this.buttonRevokeToken.TabIndex = 5;
            this.buttonRevokeToken.Text = "Revoke Access Token";
            this.buttonRevokeToken.UseVisualStyleBackColor = true;
            this.buttonRevokeToken.Click += new System.EventHandler(this.buttonRevokeToken_Click);
            // 
            // buttonLookupContact
            // 
            this.buttonLookupContact.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonLookupContact.Location = new System.Drawing.Point(3, 826);
            this.buttonLookupContact.Name = "buttonLookupContact";
            this.buttonLookupContact.Size = new System.Drawing.Size(269, 24);
            this.buttonLookupContact.TabIndex = 6;
            this.buttonLookupContact.Text = "Lookup Contact";
            this.buttonLookupContact.UseVisualStyleBackColor = true;
            this.buttonLookupContact.Click += new System.EventHandler(this.buttonLookupContact_Click);
            // 
            // buttonInvite
            // 
            this.buttonInvite.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonInvite.Image = LorviZa.Properties.Resources.arrow1;
            this.buttonInvite.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonInvite.Location = new System.Drawing.Point(3, 796);
            this.buttonInvite.Name = "buttonInvite";
            this.buttonInvite.Size = new System.Drawing.Size(269, 24);
            this.buttonInvite.TabIndex = 7;
            this.buttonInvite.Text = "Invite to Portal";
            this.buttonInvite.UseVisualStyleBackColor = true;
            this.buttonInvite.Click += new System.EventHandler(this.buttonInvite_Click);
            // 
            // buttonOpenInBrowser
            // 
            this.buttonOpenInBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonOpenInBrowser.Location = new System.Drawing.Point(3, 766);
            this.buttonOpenInBrowser.Name = "buttonOpenInBrowser";
            this.buttonOpenInBrowser.Size = new System.Drawing.Size(269, 24);
            this.buttonOpenInBrowser.TabIndex = 8;
            this.buttonOpenInBrowser.Text = "Open in Browser";
            this.buttonOpenInBrowser.UseVisualStyleBackColor = true;
            this.buttonOpenInBrowser.Click += new System.EventHandler(this.buttonOpenInBrowser_Click);
            // 
            // buttonNewVersion
            // 
            this.buttonNewVersion.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonNewVersion.ForeColor = System.Drawing.Color.Red;
            this.buttonNewVersion.Location = new System.Drawing.Point(3, 736);
            this.buttonNewVersion.Name = "buttonNewVersion";
            this.buttonNewVersion.Size = new System.Drawing.Size(269, 24);
            this.buttonNewVersion.TabIndex = 9;
            this.buttonNewVersion.Text = "New Plugin Version is available!";
            this.buttonNewVersion.UseVisualStyleBackColor = true;
            this.buttonNewVersion.Click += new System.EventHandler(this.buttonNewVersion_Click);
            // 
            // UC1
            // 
            this.AutoScroll = true;
            this.AutoSize = true;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "UC1";
            this.Size = new System.Drawing.Size(1254, 883);
            this.Load += new System.EventHandler(this.UC1_Load_1);
            this.tableLayoutPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.webView21)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
