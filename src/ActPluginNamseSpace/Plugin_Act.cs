/*
 * An ACT! plugin that hooks the host's logon, logoff and current-contact events when it is loaded.
 * After logon it adds two Tools menu commands and watches view and layout loads, so a tab holding
 * a UC1 control is put into the contact detail view. The options command keeps a comma-separated
 * group list as a database preference. The sync command reads that list to pick contacts (all
 * contacts, or members of the listed groups) and sends them to a remote REST service through the
 * generated Swagger API clients. Those calls carry a bearer token kept in user preferences, which
 * a command-line argument can set at logon.
 */
using System;
using System.Windows.Forms;
using Act.UI;
using System.Collections.Generic;
using Act.Framework.CustomEntities;
using Act.UI.Core;
using System.Drawing;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework;
using Act.UI.LayoutDesigner;
using Act.Shared.Collections;
using IO.Swagger.Model;
using IO.Swagger.Client;
using IO.Swagger.Api;
using System.Linq;
using LorviZa;

namespace ActPluginNamseSpace
{
    /// <summary>
    /// Implements the host's plugin interface. The application object passed to OnLoad is kept in
    /// the static actApp, and every later handler and menu method reaches the host through it.
    /// </summary>
    public class Plugin_Act : IPlugin
    {
        //Menubars constants
        private const string CONNECTED_MENUBAR = "Connected Menus";
        private const string DISCONNECTED_MENUBAR = "Disconnected Menus";
        //Custom menu URN constants
        private const string CUSTOM_MENU_URN_EvveTix_ConfigSync = "act-ui://com.act/application/menu/Tools/ConfigEvveTixSync";
        /// <summary>
        /// Both URNs name an item under .../menu/Tools. GetParentControlURN cuts off the last
        /// segment to find the Tools control the button goes under, and the same URN is the command
        /// id registered with the host.
        /// </summary>
        private const string CUSTOM_MENU_URN_EvveTix_Sync = "act-ui://com.act/application/menu/Tools/EvveTixSync";

        /// <summary>
        /// Only status 200 counts as success in syncContacts. Any other code, including other 2xx
        /// codes, stops the sync with a message.
        /// </summary>
        public static readonly int HTTP_SUCCESS_CODE = 200;
        //String constants
        private string CUSTOM_MENU_TEXT_EvveTixConfig = "EvveTix - Synchronisation options";
        private string CUSTOM_MENU_TEXT_EvveTixSync = "EvveTix - Synchronise all historic and new contacts";

        public static ActApplication actApp;
        public static readonly int PluginVersion = 17;

        /// <summary>
        /// Records which detail views have already received the custom tab; only the keys matter,
        /// and the values are always null. ViewLoaded adds the tab only while ParentEntity.Contact
        /// is absent, and logoff clears the record so the tab is added again after the next logon.
        /// </summary>
        private Dictionary<ParentEntity, object> loadedTabs = new Dictionary<ParentEntity, object>();

        /// <summary>
        /// Points to the control in the most recently created tab and is null before the first one.
        /// CreateTab replaces it each time, so contact changes reach only the newest tab's control.
        /// </summary>
        private UC1 m_uControl;
        private TabPage theTab;

        #region IPlugin Members
        //constructor
        public Plugin_Act()
        {
        }

        void IPlugin.OnLoad(ActApplication application)
        {
            // Stored before any handler is hooked, since every handler reads the host from this
            // field.
            actApp = application;
            // Only these three events are hooked at load. View and layout events are hooked after
            // logon and unhooked at logoff.
            actApp.AfterLogon += new EventHandler(Application_AfterLogon);
            actApp.BeforeLogoff += new EventHandler(Application_BeforeLogoff);
            actApp.CurrentContactChanged += new EventHandler(Application_CurrentContactChanged);
        }

        /// Your plugin will use this method to release resources used
        /// within ACT!
        void IPlugin.OnUnLoad()
        {
            // Skips unhooking when OnLoad never ran. Removing with a fresh delegate works because
            // delegates for the same method on the same target compare equal.
            if (actApp != null)
            {
                actApp.AfterLogon -= new EventHandler(Application_AfterLogon);
                actApp.BeforeLogoff -= new EventHandler(Application_BeforeLogoff);
                actApp.CurrentContactChanged -= new EventHandler(Application_CurrentContactChanged);
            }
        }
        #endregion

        #region Events Handlers
        //** AFTER CONNECTION TO ACT!
        private void Application_AfterLogon(object sender, EventArgs e) //AfterConnection to ACT!
        {
            // With MDS_log on the host command line, the token from user preferences and the one
            // from database preferences are each shown in a message box.
            if (actApp.commandLineArgs.Contains("MDS_log"))
            {
                MessageBox.Show("token=" + actApp.ActFramework.Preferences.UserPreferences.GetStringValue("EvveTixAccessToken"), "EvveTix alert");
                MessageBox.Show("tokenOld=" + actApp.ActFramework.Preferences.UserPreferencesDB.GetDBPreference("EvveTixAccessToken"), "EvveTix alert");
            }

            if (actApp.commandLineArgs.Contains("MDS_oAuth"))
            {
                MessageBox.Show(actApp.ActFramework.Preferences.UserPreferences.GetStringValue("EvveTixAccessToken"), "EvveTix alert");
            }

            foreach (string s in actApp.commandLineArgs)
            {
                // Each argument is split on '='. For example, MDS_token=abc gives
                // {"MDS_token","abc"} and stores abc, while a bare MDS_token or MDS_token=a=b
                // gives a part count other than 2 and stores an empty token.
                string[] parts = s.Split('=');
                // Contains checks every part, not just the first. So x=MDS_token also has two
                // parts and stores the text "MDS_token".
                if (parts.Contains("MDS_token"))
                {
                    actApp.ActFramework.Preferences.UserPreferences.SetStringValue("EvveTixAccessToken", (parts.Count() == 2) ? parts[1] : "");
                }
            }

            if (actApp.commandLineArgs.Contains("MDS_log"))
            {
                // Reports whether a non-empty token is now stored, using the same test as the
                // branch below.
                MessageBox.Show("Authentication was success?=" + ((actApp.ActFramework.Preferences.UserPreferences.PreferenceExists("EvveTixAccessToken")) && (!string.IsNullOrEmpty(actApp.ActFramework.Preferences.UserPreferences.GetStringValue("EvveTixAccessToken")))).ToString(), "EvveTix alert");
            }


            // Both branches add the menus and hook the same two handlers, so logon has the same
            // effect whether or not a token is stored.
            if ((actApp.ActFramework.Preferences.UserPreferences.PreferenceExists("EvveTixAccessToken")) && (!string.IsNullOrEmpty(actApp.ActFramework.Preferences.UserPreferences.GetStringValue("EvveTixAccessToken"))))
            {
                AddMenuItems();
                actApp.ViewLoaded += new ViewEventHandler(Application_ViewLoaded);
                actApp.ApplicationState.LayoutLoaded += new ActApplicationState.LayoutChangeHandler(ApplicationState_LayoutLoaded);

            }
            else
            {
                AddMenuItems();
                actApp.ViewLoaded += new ViewEventHandler(Application_ViewLoaded);
                actApp.ApplicationState.LayoutLoaded += new ActApplicationState.LayoutChangeHandler(ApplicationState_LayoutLoaded);
            }
        }

        private void Application_BeforeLogoff(object sender, EventArgs e)
        {
            // Undoes the logon work in turn: menus are removed, the tab record is cleared so the
            // next session adds the tab again, and the view and layout handlers are unhooked.
            RemoveMenuItems();
            loadedTabs.Clear();
            actApp.ViewLoaded -= new ViewEventHandler(Application_ViewLoaded);
            actApp.ApplicationState.LayoutLoaded -= new ActApplicationState.LayoutChangeHandler(ApplicationState_LayoutLoaded);
        }

        private void Application_CurrentContactChanged(object sender, EventArgs e)
        {
            // Changes that come before any tab has been created are ignored.
            if (m_uControl != null)
                m_uControl.OnCurrentContactChanged(actApp.ApplicationState.CurrentContact);
        }
        #endregion

        #region Tab and LoadedTabs Methods

        /// <summary>
        /// Invoked when a new layout is loaded. 
        /// Reload the custom tab
        /// </summary>
        /// <param name="layoutFileInfo">The new layout file name.</param> 
        private void ApplicationState_LayoutLoaded(LayoutFileInfo layoutFileInfo)
        {
            // Reacts only to a contact layout loaded while a contact detail view is showing.
            // Unlike ViewLoaded, it adds the tab without checking loadedTabs.
            if (layoutFileInfo.layoutType == LayoutType.Contact && actApp.CurrentView is IContactDetailView)
            {
                AddTabToDetailView(ParentEntity.Contact);
                loadedTabs[ParentEntity.Contact] = null;
            }
        }

        private void Application_ViewLoaded(object sender, ViewEventArgs e)
        {
            // Adds the tab only the first time a contact detail view loads in a session; later
            // loads find the key and do nothing.
            if (e.View is IContactDetailView && !loadedTabs.ContainsKey(ParentEntity.Contact))
            {
                AddTabToDetailView(ParentEntity.Contact);
                loadedTabs[ParentEntity.Contact] = null;
                return;
            }
        }



        /// <summary>
        /// Create and open a new tab for the detail view.
        /// </summary>
        /// <param name="parentEntity">
        ///  Tell which detail view will show the new tab
        /// </param>
        private void AddTabToDetailView(ParentEntity parentEntity)
        {
            actApp.UILayoutDesignerManager.RefreshAvailableLayouts();
            // The tab is built by CreateTab, which makes the same "EvveTix" tab whatever
            // parentEntity is.
            actApp.UILayoutDesignerManager.AddTabToCurrentLayout(CreateTab(parentEntity));
        }



        /// <summary>
        /// Helper method to display the custom user control
        /// </summary>
        /// 
        /// <param name="parentEntity">
        ///  Tell which detail view will show the new tab
        /// </param>
        private TabPage CreateTab(ParentEntity parentEntity)
        {
            string tabLabel = "EvveTix";
            //
            // Instantiate custom tab
            //
            TabPage customTab = new TabPage(tabLabel);
            // A new control each call. Assigning it here is what routes later contact changes to
            // this tab.
            m_uControl = new UC1();
            customTab.Controls.Add(m_uControl);

            return customTab;
        }
        #endregion


        private void showConfigForm(string commandId)
        {
            SyncOptions form = new SyncOptions();
            // A missing preference becomes an empty string, which syncContacts reads as "all
            // contacts". The dialog's result replaces the stored string only when the user closes
            // it with OK.
            form.Init(actApp.ActFramework.Preferences.UserPreferencesDB.GetDBPreference("EvveTixSyncOptions") == null ? "" : actApp.ActFramework.Preferences.UserPreferencesDB.GetDBPreference("EvveTixSyncOptions").ToString());
            if (form.ShowDialog() == DialogResult.OK)
            {
                actApp.ActFramework.Preferences.UserPreferencesDB.SetUpdateGlobalPreferences("EvveTixSyncOptions", form.GetSyncParameters());
            }
            form.Dispose();
        }

        private void syncContacts(string commandId)
        {
            // An empty or missing option string means every contact; otherwise the string is read
            // as comma-separated group names.
            string syncOptions = actApp.ActFramework.Preferences.UserPreferencesDB.GetDBPreference("EvveTixSyncOptions") == null ? "" : actApp.ActFramework.Preferences.UserPreferencesDB.GetDBPreference("EvveTixSyncOptions").ToString();

            List<Contact> workWithContacts = new List<Contact>();
            if (string.IsNullOrEmpty(syncOptions))
            {
                // GetContacts is called with null as its only argument; the Contains check keeps
                // each contact at most once.
                foreach (Contact contact in actApp.ActFramework.Contacts.GetContacts(null))
                {
                    if (!workWithContacts.Contains(contact))
                        workWithContacts.Add(contact);
                }
            }
            else
            {
                // Split keeps the spaces, so "Sales, Support" yields "Sales" and " Support", and
                // the second matches only a group whose name starts with a space. Reversing the
                // order does not change which groups match.
                List<string> groupNames = syncOptions.Split(',').Reverse().ToList();
                foreach (Group group in actApp.ActFramework.Groups.GetGroups(null))
                {
                    foreach (string groupName in groupNames)
                    {
                        // A group is included when its name equals one of the entries of the
                        // stored comma-separated options string.
                        if (groupName == group.Name)
                        {
                            // A matched group is wrapped in a group list to fetch its members. A
                            // contact who belongs to several selected groups is still added once.
                            foreach (Contact contact in actApp.ActFramework.Contacts.GetContactsFromGroups(actApp.ActFramework.Groups.GetGroupAsGroupList(group), null))
                            {
                                if (!workWithContacts.Contains(contact))
                                    workWithContacts.Add(contact);
                            }
                        }
                    }
                }
            }

            try
            {
                CompanyApi companyApi = new CompanyApi();
                // Each API client gets its own Authorization header built from the stored token.
                companyApi.Configuration.AddDefaultHeader("Authorization", "Bearer " + actApp.ActFramework.Preferences.UserPreferences.GetStringValue("EvveTixAccessToken"));
                // Companies are listed first. Only the first company returned is used, both to
                // list existing individuals and to create new ones.
                ApiResponse<InlineResponse2006> responseCompany = companyApi.CompaniesListPostWithHttpInfo();
                if (responseCompany.StatusCode != HTTP_SUCCESS_CODE)
                {
                    MessageBox.Show("Can't perform operation because of error.", "Sync contact with EvveTix");
                    return;
                }

                // A null Success flag is accepted; only an explicit false stops the sync.
                if (responseCompany.Data.Success != null && !responseCompany.Data.Success.Value)
                {
                    MessageBox.Show("Can't perform operation because of error.", "Sync contact with EvveTix");
                    return;

                }

                if (responseCompany.Data.Companies.Count == 0)
                {

                    MessageBox.Show("Can't perform operation because of error. No active company exists.", "Sync contact with EvveTix");
                    return;
                }
                ContactIndividualApi contactIndividualApi = new ContactIndividualApi();
                contactIndividualApi.Configuration.AddDefaultHeader("Authorization", "Bearer " + actApp.ActFramework.Preferences.UserPreferences.GetStringValue("EvveTixAccessToken"));
                // The first company's individuals are fetched once, and every local contact is
                // matched against this list in memory.
                ApiResponse<InlineResponse2016> responseContacts = contactIndividualApi.ContactsIndividualListPostWithHttpInfo(responseCompany.Data.Companies[0].Id);
                if (responseContacts.StatusCode != HTTP_SUCCESS_CODE)
                {
                    MessageBox.Show("Can't perform operation because of error.", "Sync contact with EvveTix");
                    return;
                }

                if (responseContacts.Data.Success != null && !responseContacts.Data.Success.Value)
                {
                    MessageBox.Show("Can't perform operation because of error.", "Sync contact with EvveTix");
                    return;

                }

                if (responseContacts.Data.ContactIndividuals == null)
                {
                    MessageBox.Show("Can't find contact by email.", "EvveTix - View contact in EvveTix");
                    return;
                }
                foreach (Contact contact in workWithContacts)
                {
                    // Contacts without a valid email address are skipped, since email is the only
                    // key used to match local and remote records.
                    if (!string.IsNullOrEmpty(contact.ValidEmailAddress))
                    {
                        bool isNew = true;
                        ContactIndividual contactIndividual = new ContactIndividual();
                        foreach (ContactIndividual item in responseContacts.Data.ContactIndividuals)
                        {
                            if (!string.IsNullOrEmpty(contact.ValidEmailAddress) && item.Email?.ToLower() == contact.ValidEmailAddress.ToLower())
                            {
                                isNew = false;
                                contactIndividual = item;
                                break;
                            }
                        }

                        // An exception from one create or update is swallowed here, and the loop
                        // moves on to the next contact. Only a non-200 status ends the whole run.
                        try
                        {
                            if (!isNew)
                            {
                                // An existing remote record is updated only when its first or last
                                // name differs, with null counted as empty. Its id, email and
                                // phone are sent back as they were.
                                if ((contactIndividual.FirstName ?? "") != (contact.FirstName ?? "") || (contactIndividual.LastName ?? "") != (contact.LastName ?? ""))
                                {
                                    //update contact on EvveTix
                                    if (contactIndividualApi.ContactsIndividualUpdatePostWithHttpInfo(contactIndividual.Id, contactIndividual.Email, contact.FirstName ?? "", contact.LastName ?? "", contactIndividual.Phone ?? "").StatusCode != HTTP_SUCCESS_CODE)
                                    {
                                        MessageBox.Show("Can't perform operation because of error.", "Sync contact with EvveTix");
                                        return;
                                    }
                                }

                            }
                            else
                            {
                                //create contact on EvveTix
                                if (contactIndividualApi.ContactsIndividualCreatePostWithHttpInfo(responseCompany.Data.Companies[0].Id, contact.FirstName ?? "", contact.LastName ?? "", contact.ValidEmailAddress, "", null).StatusCode != HTTP_SUCCESS_CODE)
                                {
                                    // A failed create ends the run. Contacts earlier in the list
                                    // keep their changes, and later ones are not attempted.
                                    MessageBox.Show("Can't perform operation because of error.", "Sync contact with EvveTix");
                                    return;
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception k)
            {
                // Errors outside the per-contact calls, such as a failing list request, are shown
                // with the exception's own message.
                MessageBox.Show(k.Message, "EvveTix alert");
            }
        }

        #region Menus

        /// Help function to Add Menu Items - when it's required to add new menu item - just edit this method.
        private void AddMenuItems()
        {
            // Called at every logon. AddMenuItem first removes any item with the same URN, so
            // repeated logons don't duplicate the entries.
            AddMenuItem(CUSTOM_MENU_URN_EvveTix_ConfigSync, CUSTOM_MENU_TEXT_EvveTixConfig, new CommandHandler(showConfigForm));
            AddMenuItem(CUSTOM_MENU_URN_EvveTix_Sync, CUSTOM_MENU_TEXT_EvveTixSync, new CommandHandler(syncContacts));
        }


        /// Generic method for adding menu item
        /// <param name="urn">Menu item URN. Its parent is derived from the URN.</param>
        /// <param name="text">Displayed menu item text.</param>
        /// <param name="handler">Handler invoked when the menu item is selected.</param>
        private void AddMenuItem(string urn, string text, CommandHandler handler)
        {
            // Any error here, such as a Tools control that can't be found, is swallowed and leaves
            // that menu item missing.
            try
            {
                //if MenuItem already exists - remove it then
                if (MenuItemExists(urn))
                {
                    RemoveMenuItem(urn);
                }

                //Prepare the custom menu control
                CommandBarControl parentControl = actApp.Explorer.CommandBarCollection[CONNECTED_MENUBAR].ControlCollection[GetParentControlURN(urn)];

                // Blank 16x16 bitmaps fill the icon slots, and the Text display style shows only
                // the caption.
                Image defaultIcon = new Bitmap(16, 16);  // Image to be displayed
                Image disabledIcon = new Bitmap(16, 16);  // Image to be displayed
                CommandBarButton button = new CommandBarButton(text, text, null, urn, defaultIcon, disabledIcon);
                button.DisplayStyle = CommandBarControl.ItemDisplayStyle.Text;

                // The handler is registered under the same URN given to the button, which links
                // the button to its handler.
                actApp.RegisterCommand(urn, handler);
                parentControl.AddSubItem(button);
            }
            catch
            {
            }
        }

        //Removes an existing menu item.
        private void RemoveMenuItem(string urn)
        {
            try
            {
                // The command is revoked before the control lookup, so the handler is released
                // even if removing the button fails inside the catch.
                actApp.RevokeCommand(urn);

                //Delete Menu that not longer has commands
                CommandBarControl ControlToDelete = actApp.Explorer.CommandBarCollection[CONNECTED_MENUBAR].ControlCollection[urn];
                actApp.Explorer.CommandBarCollection[CONNECTED_MENUBAR].ControlCollection[GetParentControlURN(urn)].RemoveSubItem(ControlToDelete);
            }
            catch
            {
            }
        }

        //Check if Menu item exists.
        private bool MenuItemExists(string urn)
        {
            // Existence is tested by looking up the URN among the connected menubar's controls and
            // comparing the result with null.
            return actApp.Explorer.CommandBarCollection[CONNECTED_MENUBAR].ControlCollection[urn] != null;
        }

        //Gets the parent control from the existing urn
        private string GetParentControlURN(string urn)
        {
            // Strips the last path segment: ".../menu/Tools/EvveTixSync" gives ".../menu/Tools".
            // A URN without '/' makes LastIndexOf return -1 and Substring throw.
            return urn.Substring(0, urn.LastIndexOf("/"));
        }

        //Deletes a menu item
        private void RemoveMainMenu(string urn)
        {
            try
            {
                // Removes the control straight from the menubar's own collection, for items at top
                // level rather than under a parent control.
                CommandBarControl ControlToDelete = actApp.Explorer.CommandBarCollection[CONNECTED_MENUBAR].ControlCollection[urn];
                actApp.Explorer.CommandBarCollection[CONNECTED_MENUBAR].ControlCollection.Remove(ControlToDelete);
            }
            catch
            {
            }
        }

        /// Removes added menu items
        /// Used when the connection to ACT! is closed
        private void RemoveMenuItems()
        {
            // Uses the same URNs as AddMenuItems, so both commands are revoked and both buttons
            // removed.
            RemoveMenuItem(CUSTOM_MENU_URN_EvveTix_ConfigSync);
            RemoveMenuItem(CUSTOM_MENU_URN_EvveTix_Sync);
        }

        //Add an item to the Main Menu
        private void AddMainMenuItem(string urn, string text)
        {
            try
            {
                // The button goes straight into the connected menubar at top level. Unlike
                // AddMenuItem, no command handler is registered for it.
                CommandBar parentControl = actApp.Explorer.CommandBarCollection[CONNECTED_MENUBAR];

                Image defaultIcon = new Bitmap(16, 16);
                Image disabledIcon = new Bitmap(16, 16);
                CommandBarButton button = new CommandBarButton(text, text, null, urn, defaultIcon, disabledIcon);
                button.DisplayStyle = CommandBarControl.ItemDisplayStyle.Text;
                parentControl.ControlCollection.Add(button);
            }
            catch
            {
            }
        }
        #endregion

    }

}
