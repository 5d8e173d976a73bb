using System.Windows.Forms;
using IO.Swagger.Client;
using IO.Swagger.Model;

namespace LorviZa
{
    /// <summary>Chooses the role that an invited contact gets in a portal, and the invitation message.</summary>
    public class PortalRole : EvveTixDialog
    {
        private readonly ComboBox comboBoxRoles;
        private readonly TextBox textBoxMessage;

        public PortalRole() : this("EvveTix - Invite to portal") { }

        protected PortalRole(string title) : base(title)
        {
            comboBoxRoles = AddField("Portal role:", new ComboBox { Name = "comboBoxRoles", DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name" });
            textBoxMessage = AddField("Invitation message:", new TextBox { Name = "textBoxMessage", Multiline = true, Height = 80 });
        }

        /// <summary>The group's roles as the service listed them; the first one is chosen.</summary>
        public ApiResponse<InlineResponse2012> Roles
        {
            set
            {
                comboBoxRoles.Items.Clear();
                if (value?.Data?.PortalRoles != null && value.Data.Success != false)
                    foreach (Role role in value.Data.PortalRoles)
                        comboBoxRoles.Items.Add(role);
                if (comboBoxRoles.Items.Count > 0)
                    comboBoxRoles.SelectedIndex = 0;
            }
        }

        /// <summary>The chosen role's id; null when the group has no roles.</summary>
        public int? GetPortalRoleId() => (comboBoxRoles.SelectedItem as Role)?.Id;

        public string InviteMessage => textBoxMessage.Text;
    }
}
