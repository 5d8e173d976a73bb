// Stand-in for the CRM host's user-interface SDK (namespaces Act.UI, Act.UI.Core, Act.UI.LayoutDesigner):
// not the real product. It carries the plug-in interface, the application object with its events and
// commands, and the menus, with only the members that the plug-in calls plus what the host window needs.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Act.Framework;
using Act.Framework.Contacts;
using Act.UI.Core;
using Act.UI.LayoutDesigner;

namespace Act.UI
{
    public interface IPlugin
    {
        void OnLoad(ActApplication application);
        void OnUnLoad();
    }

    public delegate void CommandHandler(string commandId);

    public delegate void ViewEventHandler(object sender, ViewEventArgs e);

    /// <summary>Marks the view that shows one contact's details.</summary>
    public interface IContactDetailView { }

    public class ViewEventArgs : EventArgs
    {
        public ViewEventArgs(Control view) { View = view; }

        public Control View { get; }
    }

    public class ActApplication
    {
        private const string ToolsMenuUrn = "act-ui://com.act/application/menu/Tools";

        private readonly Dictionary<string, CommandHandler> commands = new Dictionary<string, CommandHandler>();

        public ActApplication(ActFramework framework, string[] commandLineArgs)
        {
            ActFramework = framework;
            this.commandLineArgs = commandLineArgs;
            ApplicationState = new ActApplicationState { CurrentContact = framework.Contacts.GetContacts(null).FirstOrDefault() };
            UILayoutDesignerManager = new UILayoutDesignerManager(this);

            // The "Connected Menus" bar holds the Tools menu; a click on one of its items runs the
            // command registered under the item's URN.
            var tools = new CommandBarControl("Tools", ToolsMenuUrn);
            tools.Item.DropDownItemClicked += (sender, e) => RunCommand(e.ClickedItem.Name);
            var connectedMenus = new CommandBar();
            connectedMenus.ControlCollection.Add(tools);
            Explorer.CommandBarCollection["Connected Menus"] = connectedMenus;
        }

        public event EventHandler AfterLogon;
        public event EventHandler BeforeLogoff;
        public event EventHandler CurrentContactChanged;
        public event ViewEventHandler ViewLoaded;

        public string[] commandLineArgs { get; }
        public ActFramework ActFramework { get; }
        public ActApplicationState ApplicationState { get; }
        public Control CurrentView { get; private set; }
        public UILayoutDesignerManager UILayoutDesignerManager { get; }
        public Explorer Explorer { get; } = new Explorer();

        public void RegisterCommand(string urn, CommandHandler handler) => commands[urn] = handler;
        public void RevokeCommand(string urn) => commands.Remove(urn);

        /// <summary>Runs the command registered under the URN; a revoked one does nothing.</summary>
        public void RunCommand(string urn)
        {
            if (commands.TryGetValue(urn, out CommandHandler handler))
                handler(urn);
        }

        public void Logon() => AfterLogon?.Invoke(this, EventArgs.Empty);
        public void Logoff() => BeforeLogoff?.Invoke(this, EventArgs.Empty);

        public void ShowView(Control view)
        {
            CurrentView = view;
            ViewLoaded?.Invoke(this, new ViewEventArgs(view));
        }

        public void SetCurrentContact(Contact contact)
        {
            ApplicationState.CurrentContact = contact;
            CurrentContactChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ActApplicationState
    {
        public delegate void LayoutChangeHandler(LayoutFileInfo layoutFileInfo);

        public event LayoutChangeHandler LayoutLoaded;

        public Contact CurrentContact { get; internal set; }

        internal void OnLayoutLoaded(LayoutFileInfo layoutFileInfo) => LayoutLoaded?.Invoke(layoutFileInfo);
    }

    public class UILayoutDesignerManager
    {
        private readonly ActApplication application;
        private TabControl currentLayout;

        internal UILayoutDesignerManager(ActApplication application) { this.application = application; }

        /// <summary>Takes the tabs of the detail view now shown as the layout that tabs are added to.</summary>
        public void RefreshAvailableLayouts() => currentLayout = (application.CurrentView as ContactDetailView)?.Tabs;

        public void AddTabToCurrentLayout(TabPage tab) => currentLayout.TabPages.Add(tab);
    }

    public class Explorer
    {
        public Dictionary<string, CommandBar> CommandBarCollection { get; } = new Dictionary<string, CommandBar>();
    }
}

namespace Act.UI.Core
{
    /// <summary>A menu bar; the host window shows its MenuStrip.</summary>
    public class CommandBar
    {
        public CommandBar() { ControlCollection = new CommandBarControlCollection(MenuStrip.Items); }

        public MenuStrip MenuStrip { get; } = new MenuStrip();
        public CommandBarControlCollection ControlCollection { get; }
    }

    public class CommandBarControlCollection
    {
        private readonly List<CommandBarControl> controls = new List<CommandBarControl>();
        private readonly ToolStripItemCollection items;

        internal CommandBarControlCollection(ToolStripItemCollection items) { this.items = items; }

        /// <summary>The control with this URN at any depth, or null.</summary>
        public CommandBarControl this[string urn] => Find(controls, urn);

        public void Add(CommandBarControl control)
        {
            controls.Add(control);
            items.Add(control.Item);
        }

        public void Remove(CommandBarControl control)
        {
            if (controls.Remove(control))
                items.Remove(control.Item);
        }

        private static CommandBarControl Find(IEnumerable<CommandBarControl> list, string urn)
        {
            foreach (CommandBarControl control in list)
            {
                CommandBarControl found = control.Urn == urn ? control : Find(control.SubItems, urn);
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    public class CommandBarControl
    {
        public enum ItemDisplayStyle { Text }

        private ItemDisplayStyle displayStyle;

        public CommandBarControl(string text, string urn)
        {
            Urn = urn;
            Item = new ToolStripMenuItem(text) { Name = urn };
        }

        public string Urn { get; }
        public ToolStripMenuItem Item { get; }
        internal List<CommandBarControl> SubItems { get; } = new List<CommandBarControl>();

        public ItemDisplayStyle DisplayStyle
        {
            get => displayStyle;
            set
            {
                displayStyle = value;
                Item.DisplayStyle = (ToolStripItemDisplayStyle)Enum.Parse(typeof(ToolStripItemDisplayStyle), value.ToString());
            }
        }

        public void AddSubItem(CommandBarControl control)
        {
            SubItems.Add(control);
            Item.DropDownItems.Add(control.Item);
        }

        public void RemoveSubItem(CommandBarControl control)
        {
            SubItems.Remove(control);
            Item.DropDownItems.Remove(control.Item);
        }
    }

    public class CommandBarButton : CommandBarControl
    {
        public CommandBarButton(string text, string toolTipText, object category, string urn, Image image, Image disabledImage)
            : base(text, urn)
        {
            Item.ToolTipText = toolTipText;
            Item.Image = image;
        }
    }
}

namespace Act.UI.LayoutDesigner
{
    public enum LayoutType { Contact }

    public class LayoutFileInfo
    {
        public readonly LayoutType layoutType;

        internal LayoutFileInfo(LayoutType layoutType) { this.layoutType = layoutType; }
    }
}
