// The start: the host's part and no more. It builds the host stand-in from its data file and the
// command-line arguments, creates the plug-in, loads it through IPlugin, logs on, opens the contact
// detail view and runs the window.
using System;
using System.IO;
using System.Windows.Forms;
using Act.Framework;
using Act.UI;
using ActPluginNamseSpace;

namespace ActHost
{
    public static class Program
    {
        public static readonly string DataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ActData", "contacts.json");

        [STAThread]
        public static void Main(string[] args)
        {
            Application.Run(Start(args));
        }

        public static HostWindow Start(string[] args)
        {
            var application = new ActApplication(ActFramework.Load(DataFile), args);
            IPlugin plugin = new Plugin_Act();
            var window = new HostWindow(application, plugin);
            plugin.OnLoad(application);
            application.Logon();
            window.OpenContactDetailView();
            return window;
        }
    }
}
