// Stand-in for the CRM host's main window: not the real product. It shows the "Connected Menus" bar
// with its Tools menu, lets the user make another contact current, open the contact detail view again
// and load the contact layout again, and shows the contact detail view with its own History tab, where
// tabs that plug-ins add land. Closing it logs off and unloads the plug-in.
using System.Drawing;
using System.Windows.Forms;
using Act.Framework.Contacts;
using Act.Framework.Histories;
using Act.UI.LayoutDesigner;

namespace Act.UI
{
    public class HostWindow : Form
    {
        private readonly ActApplication application;

        public HostWindow(ActApplication application, IPlugin plugin)
        {
            this.application = application;
            Text = "Act! - host stand-in";
            Size = new Size(1280, 800);
            DetailView = new ContactDetailView(application) { Dock = DockStyle.Fill };

            var contacts = new ToolStripComboBox { Name = "contacts", DropDownStyle = ComboBoxStyle.DropDownList, Width = 300 };
            contacts.Items.AddRange(application.ActFramework.Contacts.GetContacts(null).ToArray());
            contacts.SelectedItem = application.ApplicationState.CurrentContact;
            contacts.SelectedIndexChanged += (sender, e) => application.SetCurrentContact((Contact)contacts.SelectedItem);

            var bar = new ToolStrip();
            bar.Items.Add(new ToolStripLabel("Current contact:"));
            bar.Items.Add(contacts);
            bar.Items.Add("Contact Detail View", null, (sender, e) => OpenContactDetailView());
            bar.Items.Add("Load Contact Layout", null, (sender, e) => LoadContactLayout());

            MenuStrip menus = application.Explorer.CommandBarCollection["Connected Menus"].MenuStrip;
            Controls.Add(DetailView);
            Controls.Add(bar);
            Controls.Add(menus);
            MainMenuStrip = menus;

            FormClosed += (sender, e) =>
            {
                application.Logoff();
                plugin.OnUnLoad();
            };
        }

        public ContactDetailView DetailView { get; }

        public void OpenContactDetailView() => application.ShowView(DetailView);

        /// <summary>A newly loaded layout holds only the view's own tabs.</summary>
        public void LoadContactLayout()
        {
            while (DetailView.Tabs.TabPages.Count > 1)
            {
                TabPage added = DetailView.Tabs.TabPages[1];
                DetailView.Tabs.TabPages.Remove(added);
                added.Dispose();
            }
            application.ApplicationState.OnLayoutLoaded(new LayoutFileInfo(LayoutType.Contact));
        }
    }

    /// <summary>The current contact's details: its name and a History tab listing its histories.</summary>
    public class ContactDetailView : UserControl, IContactDetailView
    {
        private readonly ActApplication application;
        private readonly Label header = new Label { Dock = DockStyle.Top, Height = 30, Font = new Font(FontFamily.GenericSansSerif, 12) };
        private readonly ListView histories = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        internal ContactDetailView(ActApplication application)
        {
            this.application = application;
            histories.Columns.Add("Date", 140);
            histories.Columns.Add("Regarding", 120);
            histories.Columns.Add("Details", 500);
            histories.Columns.Add("Attachment", 300);
            var historyTab = new TabPage("History");
            historyTab.Controls.Add(histories);
            Tabs.TabPages.Add(historyTab);
            Controls.Add(Tabs);
            Controls.Add(header);

            application.CurrentContactChanged += (sender, e) => ShowContact();
            Tabs.SelectedIndexChanged += (sender, e) => ShowContact();
            ShowContact();
        }

        public TabControl Tabs { get; } = new TabControl { Dock = DockStyle.Fill };

        private void ShowContact()
        {
            Contact contact = application.ApplicationState.CurrentContact;
            header.Text = contact?.ToString();
            histories.Items.Clear();
            if (contact == null)
                return;
            foreach (History history in application.ActFramework.Histories.GetHistories(null, contact, null, true))
                histories.Items.Add(new ListViewItem(new[]
                {
                    history.StartTime.ToString("g"), history.Regarding, history.Details, history.AttachmentDisplayName
                }));
        }
    }
}
