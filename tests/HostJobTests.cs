/*
 * Drives the plug-in through a Session as the host program and its user would: starting it with
 * arguments, clicking Tools menu items, opening the contact detail view and the panel, clicking
 * the panel's buttons, and filling in dialogs through a callback given to Answer before the click
 * that shows them. The tests then check stored preferences, the dialog names in Dialogs, the texts
 * in Messages and the panel's controls, found by name. Two of them hand work to outside programs,
 * a shell script run in place of the browser and xdotool for a real mouse drag, and poll until the
 * result appears.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ActPluginNamseSpace;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

namespace LorviZa.Tests
{
    /// <summary>The jobs that the host window and the panel do on their own side.</summary>
    public class HostJobTests
    {
        /// <summary>
        /// Menu texts the tests find items by; the logon test also fixes their order, with the
        /// options item first.
        /// </summary>
        private const string ConfigItem = "EvveTix - Synchronisation options";
        private const string SyncItem = "EvveTix - Synchronise all historic and new contacts";

        [Fact]
        public void LogonStoresTheTokenAndAddsTheMenuItemsThatRunTheirCommands()
        {
            using (var session = new Session("MDS_token=abc"))
            {
                Assert.Equal("abc", session.App.ActFramework.Preferences.UserPreferences.GetStringValue("EvveTixAccessToken"));
                Assert.Equal(new[] { ConfigItem, SyncItem }, session.Tools.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));

                // The options item is checked only for showing the SyncOptions dialog, which is
                // recorded by name.
                session.ClickTools(ConfigItem);
                Assert.Equal(new[] { "SyncOptions" }, session.Dialogs);
            }
        }

        [Fact]
        public void DiagnosticArgumentsShowTheirMessagesWithoutAStoredToken()
        {
            // The first two messages show empty token= and tokenOld= values although MDS_token=abc
            // is also given; the last one reports the authentication as True.
            using (var session = new Session("MDS_log", "MDS_oAuth", "MDS_token=abc"))
                Assert.Equal(new[] { "token=", "tokenOld=", "", "Authentication was success?=True" }, session.Messages);
        }

        [Fact]
        public void TabIsAddedOncePerLogonAndAgainAfterEachContactLayoutLoad()
        {
            using (var session = new Session("MDS_token=abc"))
            {
                TabControl tabs = session.Window.DetailView.Tabs;
                session.Window.OpenContactDetailView();
                Assert.Equal(new[] { "History", "EvveTix" }, tabs.TabPages.Cast<TabPage>().Select(t => t.Text));

                UC1 first = session.Panel;
                // A new layout load keeps a single EvveTix tab but puts a new panel in it, which
                // NotSame checks against the one saved before.
                session.Window.LoadContactLayout();
                Assert.Equal(new[] { "History", "EvveTix" }, tabs.TabPages.Cast<TabPage>().Select(t => t.Text));
                Assert.NotSame(first, session.Panel);
            }
        }

        [Fact]
        public void OptionsAreSavedOnOkAndKeptOnCancel()
        {
            using (var session = new Session("MDS_token=abc"))
            {
                string[] listed = null;
                // Runs on the options dialog that the next click shows: it records the listed
                // groups, ticks the third one, Suppliers, and closes with OK.
                session.Answer(form =>
                {
                    var groups = (CheckedListBox)form.Controls.Find("checkedListBoxGroups", true).Single();
                    listed = groups.Items.Cast<string>().ToArray();
                    groups.SetItemChecked(2, true);
                    return DialogResult.OK;
                });
                session.ClickTools(ConfigItem);
                Assert.Equal(new[] { "Customers", "Key Customers", "Suppliers" }, listed);
                Assert.Equal("Suppliers", session.App.ActFramework.Preferences.UserPreferencesDB.GetDBPreference("EvveTixSyncOptions"));

                string[] saved = null;
                // Reopening must show the saved Suppliers ticked; ticking Customers as well and
                // then cancelling leaves the preference unchanged.
                session.Answer(form =>
                {
                    var groups = (CheckedListBox)form.Controls.Find("checkedListBoxGroups", true).Single();
                    saved = groups.CheckedItems.Cast<string>().ToArray();
                    groups.SetItemChecked(0, true);
                    return DialogResult.Cancel;
                });
                session.ClickTools(ConfigItem);
                Assert.Equal(new[] { "Suppliers" }, saved);
                Assert.Equal("Suppliers", session.App.ActFramework.Preferences.UserPreferencesDB.GetDBPreference("EvveTixSyncOptions"));
            }
        }

        [Fact]
        public void WithoutATokenCancellingTheTokenDialogLeavesThePanelBlank()
        {
            using (var session = new Session())
            {
                // No answer is given to the token dialog here, and the panel is left with no
                // address and no documents.
                session.OpenPanel();
                Assert.Equal(new[] { "GetAccessToken" }, session.Dialogs);
                Assert.Null(session.Find<WebView2>("webView21").Source);
                Assert.Empty(session.Documents.Items);
            }
        }

        [Fact]
        public void PanelLoadStoresTheGivenTokenAndShowsSignInPageNewVersionAndDocuments()
        {
            using (var session = new Session())
            {
                session.Answer(form =>
                {
                    form.Controls.Find("textBoxAccessToken", true).Single().Text = "abc";
                    return DialogResult.OK;
                });
                session.OpenPanel();

                Assert.Equal("abc", session.App.ActFramework.Preferences.UserPreferences.GetStringValue("EvveTixAccessToken"));
                Assert.Equal("https://app.evvetix.com/signin?iframe=act", session.Find<WebView2>("webView21").Source.AbsoluteUri);
                Assert.True(session.Find<Button>("buttonNewVersion").Visible);
                Assert.Equal(new[] { "Proposal.pdf", "Drawing.dwg", "Signed contract.pdf" },
                    session.Documents.Items.Cast<object>().Select(i => session.Documents.GetItemText(i)));

                // With the version server unreachable the panel still loads, without the new-version button.
                session.StopService();
                // A layout load gives a fresh panel, so OpenPanel loads it again, now with the
                // service stopped; the three documents still appear, so they don't depend on the
                // service.
                session.Window.LoadContactLayout();
                session.OpenPanel();
                Assert.False(session.Find<Button>("buttonNewVersion").Visible);
                Assert.Equal(3, session.Documents.Items.Count);
            }
        }

        [Fact]
        public void RevokeRemovesTheTokenAndBlanksTheGlobalPreference()
        {
            using (var session = new Session("MDS_token=abc"))
            {
                session.OpenPanel();
                // Revoking deletes the per-user key but only blanks the global database
                // preference.
                session.Find<Button>("buttonRevokeToken").PerformClick();

                Assert.False(session.App.ActFramework.Preferences.UserPreferences.PreferenceExists("EvveTixAccessToken"));
                Assert.Equal("", session.App.ActFramework.Preferences.UserPreferencesDB.GetDBPreference("EvveTixAccessToken"));
                Assert.Equal(new[] { "Token was revoked successfully. Please restart Act! to get a new token." }, session.Messages);
            }
        }

        [Fact]
        public void OpenInBrowserHandsTheWebViewAddressToTheSystem()
        {
            // Under Mono a URL given to Process.Start is looked up as a program path below the working
            // folder (its hand-over to xdg-open never runs, see README), so a script at that path stands
            // in for the browser and records that it was started.
            string folder = Path.Combine(Path.GetTempPath(), "browser-" + Guid.NewGuid().ToString("N"));
            // With the empty part between the two slashes dropped, as Unix paths allow, these
            // folders are where the URL resolves as a relative path from folder.
            string page = Path.Combine(folder, "https:", "app.evvetix.com", "portal", "7");
            string record = Path.Combine(folder, "opened");
            Directory.CreateDirectory(Path.GetDirectoryName(page));
            // The script writes its own path, $0, into the record; hence EndsWith below, which
            // allows for folder in front of the URL.
            File.WriteAllText(page, "#!/bin/sh\necho \"$0\" > '" + record + "'\n");
            Process.Start("chmod", "+x '" + page + "'").WaitForExit();
            // The working folder is process-wide, so it is changed only around the click and put
            // back in finally.
            string before = Environment.CurrentDirectory;

            using (var session = new Session("MDS_token=abc"))
            {
                session.OpenPanel();
                session.Find<WebView2>("webView21").Source = new Uri("https://app.evvetix.com/portal/7");
                try
                {
                    Environment.CurrentDirectory = folder;
                    session.Find<Button>("buttonOpenInBrowser").PerformClick();
                }
                finally
                {
                    Environment.CurrentDirectory = before;
                }
                // The script runs in its own process, so the test waits for its record for up to
                // 100 × 50 ms, five seconds.
                for (int i = 0; i < 100 && !File.Exists(record); i++)
                    Thread.Sleep(50);
                Assert.EndsWith("https://app.evvetix.com/portal/7", File.ReadAllText(record).Trim());
            }
        }

        [Fact]
        public void NewVersionButtonTellsTheUserToFollowTheInstructions()
        {
            using (var session = new Session("MDS_token=abc"))
            {
                session.OpenPanel();
                // The browser itself is not reached under Mono (see README); the message comes first.
                Record.Exception(() => session.Find<Button>("buttonNewVersion").PerformClick());
                // Record.Exception catches whatever the browser start throws; only the message is
                // checked.
                Assert.Equal(new[] { "Please follow EvveTix Installation instructions in browser." }, session.Messages);
            }
        }

        [Fact]
        public void DraggingADocumentDropsItsFileOnTheWebView()
        {
            using (var session = new Session("MDS_token=abc"))
            {
                session.OpenPanel();
                Label page = session.Find<Label>("page");
                // Screen points: 10 pixels into the first item, Proposal.pdf, halfway down, and
                // the middle of the label.
                System.Drawing.Rectangle item = session.Documents.GetItemRectangle(0);
                var from = session.Documents.PointToScreen(new System.Drawing.Point(item.X + 10, item.Y + item.Height / 2));
                var to = page.PointToScreen(new System.Drawing.Point(page.Width / 2, page.Height / 2));
                // xdotool drives the real pointer, so the drag runs through the windowing system
                // as a user's would, with short pauses between the moves.
                Process.Start(new ProcessStartInfo("xdotool",
                    $"mousemove {from.X} {from.Y} mousedown 1 sleep 0.3 mousemove {from.X + 30} {from.Y} sleep 0.3 " +
                    $"mousemove {to.X} {to.Y} sleep 0.3 mousemove {to.X + 5} {to.Y} sleep 0.3 mouseup 1") { UseShellExecute = false });

                // Drag events reach the controls as messages on this thread, so the loop pumps
                // them with DoEvents for up to 300 × 20 ms, six seconds.
                for (int i = 0; i < 300 && !page.Text.Contains("Dropped file"); i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                // The drop must carry the full path that Session.DocumentFile gives, not just the
                // item's name.
                Assert.EndsWith("Dropped file: " + Session.DocumentFile("Proposal.pdf"), page.Text);
            }
        }
    }
}
