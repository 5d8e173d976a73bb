using System.Windows.Forms;

namespace LorviZa
{
    /// <summary>Names a new portal to create and invite to, with the role and invitation message.</summary>
    public class NewPortalName : PortalRole
    {
        private readonly TextBox textBoxPortalName;

        public NewPortalName() : base("EvveTix - Create a new portal and invite")
        {
            textBoxPortalName = AddField("Portal name:", new TextBox { Name = "textBoxPortalName" }, true);
        }

        public string PortalName
        {
            get => textBoxPortalName.Text.Trim();
            set => textBoxPortalName.Text = value;
        }
    }
}
