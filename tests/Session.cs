using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Act.Framework.Contacts;
using Act.UI;
using ActPluginNamseSpace;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LorviZa.Tests
{
    /// <summary>
    /// One user's session: a service stand-in of its own (fresh state, on a free port of this machine,
    /// reached through SERVICE_URL), and the host window started as the start command starts it. Dialogs
    /// and message boxes are answered as a user would: message boxes are read and closed, dialogs get
    /// the queued answers in turn (Cancel when none is left).
    /// </summary>
    public sealed class Session : IDisposable
    {
        private static readonly string binFolder = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Climbs four folders up to the stub's build output and reuses the name of the folder just
        /// above the test binaries (for example Debug) as the configuration folder.
        /// </summary>
        private static readonly string serviceDll = Path.GetFullPath(Path.Combine(binFolder, "../../../../stubs/Service/bin",
            new DirectoryInfo(binFolder).Parent.Name, "net10.0/Service.dll"));

        private readonly Process service;
        private readonly List<string> serviceLines = new List<string>();
        private readonly System.Windows.Forms.Timer answerer = new System.Windows.Forms.Timer { Interval = 50 };
        private readonly Queue<Func<Form, DialogResult>> answers = new Queue<Func<Form, DialogResult>>();
        private readonly HashSet<Form> answered = new HashSet<Form>();

        public Session(params string[] args)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var listening = new ManualResetEventSlim();
            service = new Process { StartInfo = new ProcessStartInfo("dotnet", $"\"{serviceDll}\" {port}") { UseShellExecute = false, RedirectStandardOutput = true } };
            // Runs on a pool thread. The ready line only sets the event and is not kept. Every
            // other line is added under the lock that ServiceChanges also takes.
            service.OutputDataReceived += (sender, e) =>
            {
                if (e.Data == null) return;
                if (e.Data.StartsWith("service stand-in listening")) listening.Set();
                else lock (serviceLines) serviceLines.Add(e.Data);
            };
            service.Start();
            // Reading can only begin after Start, and the ready line arrives only through this
            // reader.
            service.BeginOutputReadLine();
            Assert.True(listening.Wait(TimeSpan.FromSeconds(30)), "the service stand-in did not start");
            Environment.SetEnvironmentVariable("SERVICE_URL", "http://127.0.0.1:" + port);

            // Started before the window so that dialogs raised during startup are answered too.
            // Ticks run on the UI thread and only while messages are pumped.
            answerer.Tick += AnswerOpenDialogs;
            answerer.Start();
            Window = ActHost.Program.Start(args);
            Window.Show();
        }

        public HostWindow Window { get; }
        public ActApplication App => Plugin_Act.actApp;
        public List<string> Messages { get; } = new List<string>();
        public List<string> Dialogs { get; } = new List<string>();

        public void Answer(Func<Form, DialogResult> answer) => answers.Enqueue(answer);

        /// <summary>The lines the service printed for its changes, once at least this many have come.</summary>
        public string[] ServiceChanges(int atLeast = 0)
        {
            var waited = Stopwatch.StartNew();
            Thread.Sleep(300);
            while (true)
            {
                lock (serviceLines)
                    if (serviceLines.Count >= atLeast || waited.Elapsed > TimeSpan.FromSeconds(10))
                        return serviceLines.ToArray();
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Single throws unless exactly one tab has this title, and the panel must be that tab's
        /// first control.
        /// </summary>
        public UC1 Panel => (UC1)Window.DetailView.Tabs.TabPages.Cast<TabPage>().Single(t => t.Text == "EvveTix").Controls[0];

        /// <summary>Shows the EvveTix tab, which loads the panel the first time.</summary>
        public UC1 OpenPanel()
        {
            TabControl tabs = Window.DetailView.Tabs;
            tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(t => t.Text == "EvveTix");
            // Pumps messages so the tab's selection handlers run and load the panel before it is
            // looked up.
            Application.DoEvents();
            return Panel;
        }

        public T Find<T>(string name) where T : Control => (T)Panel.Controls.Find(name, true).Single();

        public ListBox Documents => Find<ListBox>("listBox1");

        public ContextMenu InviteMenu =>
            (ContextMenu)typeof(UC1).GetField("inviteToPortalMenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Panel);

        public ToolStripMenuItem Tools => App.Explorer.CommandBarCollection["Connected Menus"].MenuStrip.Items.Cast<ToolStripMenuItem>().Single(i => i.Text == "Tools");

        public void ClickTools(string text) => Tools.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == text).PerformClick();

        public Contact Contact(string firstName) => App.ActFramework.Contacts.GetContacts(null).Single(c => c.FirstName == firstName);

        public void MakeCurrent(string firstName)
        {
            // Exactly one tool strip must carry an item keyed "contacts". The contact object
            // itself becomes the selection.
            var contacts = (ToolStripComboBox)Window.Controls.OfType<ToolStrip>().Single(s => s.Items.ContainsKey("contacts")).Items["contacts"];
            contacts.SelectedItem = Contact(firstName);
        }

        /// <summary>
        /// FindStringExact gives -1 for no match, and that index clears the selection.
        /// </summary>
        public void SelectDocument(string name) => Documents.SelectedIndex = Documents.FindStringExact(name);

        public string[] HistoryDetails(string firstName) =>
            App.ActFramework.Histories.GetHistories(null, Contact(firstName), null, true).Select(h => h.Details).ToArray();

        public static string DocumentFile(string name) => Path.Combine(Path.GetDirectoryName(Path.GetFullPath(ActHost.Program.DataFile)), "files", name);

        public void StopService()
        {
            service.Kill();
            service.WaitForExit();
        }

        public static MenuItem Item(Menu menu, params string[] path)
        {
            // Each step must match exactly one item. With an empty path the given menu is cast
            // itself, which fails for a ContextMenu.
            foreach (string text in path)
                menu = menu.MenuItems.Cast<MenuItem>().Single(i => i.Text == text);
            return (MenuItem)menu;
        }

        public static string[] Texts(Menu menu) => menu.MenuItems.Cast<MenuItem>().Select(i => i.Text).ToArray();

        private void AnswerOpenDialogs(object sender, EventArgs e)
        {
            // answered.Add lets a form that stays open across ticks be handled only once. ToList
            // copies the list first, because closing forms changes OpenForms.
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && answered.Add(f)).ToList())
            {
                if (form.GetType().Name == "MessageBoxForm")
                {
                    // Mono's message box keeps its text in this field.
                    Messages.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                    form.Close();
                }
                else
                {
                    Dialogs.Add(form.GetType().Name);
                    // Setting DialogResult on a modal form closes it with that result. Queued
                    // answers are used first in, first out.
                    form.DialogResult = answers.Count > 0 ? answers.Dequeue()(form) : DialogResult.Cancel;
                }
            }
        }

        public void Dispose()
        {
            Window.Close();
            Window.Dispose();
            answerer.Dispose();
            // Skipped when a test already stopped the service with StopService.
            if (!service.HasExited)
                StopService();
        }
    }
}
