using System.Windows.Forms;

namespace LorviZa
{
    /// <summary>Asks for the EvveTix access token when none is stored.</summary>
    public class GetAccessToken : EvveTixDialog
    {
        private readonly TextBox textBoxAccessToken;

        public GetAccessToken() : base("EvveTix - Access token")
        {
            textBoxAccessToken = AddField("Please enter your EvveTix access token:", new TextBox { Name = "textBoxAccessToken" });
        }

        public string AccessToken => textBoxAccessToken.Text.Trim();
    }
}
