using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

namespace LorviZa.Tests
{
    /// <summary>The jobs that work with the service, each against a service stand-in of its own.</summary>
    public class ServiceJobTests
    {
        private const string SyncItem = "EvveTix - Synchronise all historic and new contacts";

        [Fact]
        public void SyncCreatesMissingAndUpdatesRenamedContactsOfTheChosenGroupsOrOfAll()
        {
            using (var session = new Session("MDS_token=abc"))
            {
                // Suppliers and Key Customers, not Customers: Bob is only in the second company, Carl has no
                // email, Dora is unchanged; the service's first contact has no email.
                session.App.ActFramework.Preferences.UserPreferencesDB.SetUpdateGlobalPreferences("EvveTixSyncOptions", "Suppliers,Key Customers");
                session.ClickTools(SyncItem);
                Assert.Equal(new[] { "created contact 5 in company 1: Bob Jones <bob@example.com>" }, session.ServiceChanges(1));

                // An empty option syncs all groups, which reaches Anna, left alone by the first
                // run; Bob, now in the service, is not created again, so the list grows by one
                // line.
                session.App.ActFramework.Preferences.UserPreferencesDB.SetUpdateGlobalPreferences("EvveTixSyncOptions", "");
                session.ClickTools(SyncItem);
                Assert.Equal(new[] { "created contact 5 in company 1: Bob Jones <bob@example.com>", "updated contact 1: Anna Smith <Anna@Example.com>" },
                    session.ServiceChanges(2));
                Assert.Empty(session.Messages);
            }
        }

        [Fact]
        public void RefusedTokenEndsTheSyncWithTheServiceMessage()
        {
            using (var session = new Session("MDS_token=wrong"))
            {
                session.ClickTools(SyncItem);
                Assert.StartsWith("Error calling companies/list: 401", session.Messages.Single());
                Assert.Empty(session.ServiceChanges());
            }
        }

        [Fact]
        public void ContactChangeRebuildsTheDocumentsAndPortalMenus()
        {
            using (var session = new Session("MDS_token=abc"))
            {
                // Changes before the panel has loaded are left to its load.
                session.MakeCurrent("Bob");
                // Only Anna, the last contact made current, counts at load.
                session.MakeCurrent("Anna");
                session.OpenPanel();
                MenuItem send = Session.Item(session.Documents.ContextMenu, "Send to Portal");
                // Each menu opens with a caption and a separator; Partners is offered for
                // invitation but not under Send to Portal, where Anna has no portal in it.
                Assert.Equal(new[] { "Portal groups:", "-", "Clients" }, Session.Texts(send));
                Assert.Equal(new[] { "Portal names:", "-", "Smith Project" }, Session.Texts(Session.Item(send, "Clients")));
                Assert.Equal(new[] { "Portal groups:", "-", "Clients", "Partners" }, Session.Texts(session.InviteMenu));
                Assert.Equal(new[] { "Portal names:", "-", "Tender 2026", "-", "Create a new Portal and Invite..." },
                    Session.Texts(Session.Item(session.InviteMenu, "Clients")));

                // Once loaded, the panel follows contact changes itself: Dora has no documents and
                // nothing to send to, so both Clients portals are offered for invitation.
                session.MakeCurrent("Dora");
                Assert.Empty(session.Documents.Items);
                Assert.Equal(new[] { "Portal groups:", "-" }, Session.Texts(Session.Item(session.Documents.ContextMenu, "Send to Portal")));
                Assert.Equal(new[] { "Portal names:", "-", "Smith Project", "Tender 2026", "-", "Create a new Portal and Invite..." },
                    Session.Texts(Session.Item(session.InviteMenu, "Clients")));
                Assert.True(session.Find<Button>("buttonInvite").Enabled);
            }
        }

        [Fact]
        public void ESignSendsTheDocumentForTheContactsEmailAndWritesAHistory()
        {
            using (var session = new Session("MDS_token=abc"))
            {
                session.OpenPanel();
                session.SelectDocument("Drawing.dwg");
                // E-Sign is offered for the PDF but not for the .dwg drawing.
                Assert.DoesNotContain("E-Sign", Session.Texts(session.Documents.ContextMenu));

                session.SelectDocument("Proposal.pdf");
                // The document is open in another application, which lets others read it.
                using (File.OpenRead(Session.DocumentFile("Proposal.pdf")))
                    Session.Item(session.Documents.ContextMenu, "E-Sign").PerformClick();

                Assert.Equal(new[] { "signing request: Proposal.pdf (41 bytes) for anna@example.com" }, session.ServiceChanges(1));
                Assert.Equal(new[] { "Proposal.pdf was sent for signing to anna@example.com." }, session.Messages);
                Assert.Contains("Proposal.pdf was sent for signing to anna@example.com.", session.HistoryDetails("Anna"));
            }
        }

        [Fact]
        public void ESignRefusesAContactWithoutEmailAMissingFileAndAServiceError()
        {
            using (var session = new Session("MDS_token=abc"))
            {
                session.OpenPanel();
                session.SelectDocument("Signed contract.pdf");
                Session.Item(session.Documents.ContextMenu, "E-Sign").PerformClick();

                session.MakeCurrent("Bob");
                session.SelectDocument("Empty.txt");
                Session.Item(session.Documents.ContextMenu, "E-Sign").PerformClick();

                session.MakeCurrent("Carl");
                session.SelectDocument("Proposal.pdf");
                Session.Item(session.Documents.ContextMenu, "E-Sign").PerformClick();

                Assert.Equal(3, session.Messages.Count);
                Assert.Contains("Signed contract.pdf", session.Messages[0]);
                Assert.Equal("Can't perform operation because of error.\nResponse.ErrorCode = 422.\nResponse.ErrorMessage = The document is empty..",
                    session.Messages[1]);
                // This message is the plug-in's own, not a service error, as Carl has no email.
                Assert.Equal("Can't perform operation because customer email is empty.", session.Messages[2]);
                Assert.Empty(session.ServiceChanges());
                Assert.DoesNotContain(session.HistoryDetails("Anna").Concat(session.HistoryDetails("Bob")), d => d.Contains("signing"));
            }
        }

        [Fact]
        public void SendToPortalUploadsTheDocumentToThatPortalAndWritesAHistory()
        {
            using (var session = new Session("MDS_token=abc"))
            {
                session.OpenPanel();
                session.SelectDocument("Proposal.pdf");
                using (File.OpenRead(Session.DocumentFile("Proposal.pdf")))
                    Session.Item(session.Documents.ContextMenu, "Send to Portal", "Clients", "Smith Project").PerformClick();

                Assert.Equal(new[] { "uploaded to portal 100: Proposal.pdf (41 bytes) for anna@example.com" }, session.ServiceChanges(1));
                // The portal is named as group and portal joined by a backslash, in the message
                // and in the history.
                Assert.Equal(new[] { "Proposal.pdf was uploaded successfully to portal Clients\\Smith Project." }, session.Messages);
                Assert.Contains("Proposal.pdf was uploaded successfully to portal Clients\\Smith Project.", session.HistoryDetails("Anna"));
            }
        }

        [Fact]
        public void InviteToAnExistingPortalWithARoleMovesItToSend()
        {
            using (var session = new Session("MDS_token=abc"))
            {
                session.OpenPanel();
                session.Answer(form =>
                {
                    ((ComboBox)form.Controls.Find("comboBoxRoles", true).Single()).SelectedIndex = 1;
                    form.Controls.Find("textBoxMessage", true).Single().Text = "Welcome";
                    return DialogResult.OK;
                });
                Session.Item(session.InviteMenu, "Clients", "Tender 2026").PerformClick();

                Assert.Equal(new[] { "PortalRole" }, session.Dialogs);
                Assert.Equal(new[] { "invited anna@example.com to portal 101 with role 2, message \"Welcome\"" }, session.ServiceChanges(1));
                Assert.Equal(new[] { "Invite to portal Clients\\Tender 2026 was sent successfully." }, session.Messages);
                Assert.Contains("Invite to portal Clients\\Tender 2026 was sent successfully.", session.HistoryDetails("Anna"));
                // After the invite, Tender 2026 is also listed under Send to Portal, Clients, for
                // Anna.
                Assert.Contains("Tender 2026", Session.Texts(Session.Item(session.Documents.ContextMenu, "Send to Portal", "Clients")));
            }
        }

        [Fact]
        public void InviteToANewPortalCreatesItInTheGroupThenInvites()
        {
            using (var session = new Session("MDS_token=abc"))
            {
                session.OpenPanel();
                string prefilled = null;
                // The new-portal dialog opens with the contact's email as the name; the test types
                // another one.
                session.Answer(form =>
                {
                    Control name = form.Controls.Find("textBoxPortalName", true).Single();
                    prefilled = name.Text;
                    name.Text = "Anna Partners";
                    return DialogResult.OK;
                });
                Session.Item(session.InviteMenu, "Partners", "Create a new Portal and Invite...").PerformClick();

                Assert.Equal("anna@example.com", prefilled);
                // The portal is created first, as 201, one above the highest portal id held, in
                // group 20; the invite follows without a role, printed as none, and with an empty
                // message.
                Assert.Equal(new[] { "created portal 201 \"Anna Partners\" in group 20", "invited anna@example.com to portal 201 with role none, message \"\"" },
                    session.ServiceChanges(2));
                Assert.Equal(new[] { "Invite to portal Partners\\Anna Partners was sent successfully." }, session.Messages);
                // Partners, absent from Anna's Send to Portal menu before, now lists the new
                // portal alone.
                Assert.Equal(new[] { "Portal names:", "-", "Anna Partners" }, Session.Texts(Session.Item(session.Documents.ContextMenu, "Send to Portal", "Partners")));
            }
        }

        [Fact]
        public void LookupNeedsSignInThenShowsTheContactFoundByEmail()
        {
            using (var session = new Session("MDS_token=abc"))
            {
                session.OpenPanel();
                var webView = session.Find<WebView2>("webView21");
                Button lookup = session.Find<Button>("buttonLookupContact");
                // While the web view shows the sign-in page, the lookup only gives the login
                // message.
                lookup.PerformClick();

                webView.Source = new Uri("https://app.evvetix.com/dashboard");
                // From the dashboard the lookup finds Anna by email and opens her contact, id 1,
                // in the web view.
                lookup.PerformClick();
                Assert.Equal("https://app.evvetix.com/company/0/contacts/edit/1", webView.Source.AbsoluteUri);

                session.MakeCurrent("Bob");
                // Bob is not found, so the lookup reports it and the web view stays where it was.
                lookup.PerformClick();
                Assert.Equal(new[] { "Please login to EvveTix first.", "Can't find contact by email." }, session.Messages);
                Assert.Equal("https://app.evvetix.com/company/0/contacts/edit/1", webView.Source.AbsoluteUri);
            }
        }
    }
}
