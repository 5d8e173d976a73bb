using System.Linq;
using System.Windows.Forms;
using Act.Framework.Groups;
using ActPluginNamseSpace;

namespace LorviZa
{
    /// <summary>Chooses the database's groups whose contacts are synchronised; none chosen means all contacts.</summary>
    public class SyncOptions : EvveTixDialog
    {
        private readonly CheckedListBox checkedListBoxGroups;

        public SyncOptions() : base("EvveTix - Synchronisation options")
        {
            checkedListBoxGroups = AddField("Synchronise the contacts of these groups (none: all contacts):",
                new CheckedListBox { Name = "checkedListBoxGroups", Height = 200, CheckOnClick = true });
        }

        /// <summary>Lists the database's groups, checking those named in the saved comma-separated options.</summary>
        public void Init(string options)
        {
            string[] saved = options.Split(',');
            foreach (Group group in Plugin_Act.actApp.ActFramework.Groups.GetGroups(null))
                checkedListBoxGroups.Items.Add(group.Name, saved.Contains(group.Name));
        }

        /// <summary>The checked group names, comma-separated; "" when none is checked.</summary>
        public string GetSyncParameters() => string.Join(",", checkedListBoxGroups.CheckedItems.Cast<string>());
    }
}
