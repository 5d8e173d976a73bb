using System;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using Chilkat;

namespace OAuth2
{
    /// <summary>
    /// Holds the settings that do_oauth2 copies onto a fresh Chilkat OAuth2 object; Scope may be
    /// null or empty, and then it is not applied.
    /// </summary>
    class OAuth2Params
    {
        public int ListenPort { get; set; }
        public string AuthorizationEndpoint { get; set; }
        public string TokenEndpoint { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string Scope { get; set; }
    }
    
    /// <summary>
    /// Runs an interactive browser-based authorization-code flow and keeps the resulting Chilkat
    /// OAuth2 object in m_oauth2 so its access token stays reachable; doAuth is the entry point and
    /// clears any earlier object before starting again.
    /// </summary>
    public class Auth
    {
        /// <summary>
        /// When this is null the token is still obtained but is not written to preferences.
        /// </summary>
        Act.UI.ActApplication m_actApp;
        Chilkat.OAuth2 m_oauth2;
        // EvveTix Auth endpoints
        const string evveTixAuthEndpoint = "https://app.evvetix.example/authorize";
        const string evveTixTokenEndpoint = "https://app.evvetix.example/wrapi/v1/oauth2/token";
        const string evveTixClientId = "YOUR_CLIENT_ID";
        const string evveTixClientSecret = "YOUR_CLIENT_SECRET";
        /// <summary>
        /// Tells the granted state (3) apart from the denied state (4); any other state passes
        /// through with no effect.
        /// </summary>
        void oauth2_OnTaskCompleted(object sender, TaskCompletedEventArgs args)
        {
            if (m_oauth2.AuthFlowState == 3)
            {
                System.Text.StringBuilder sbResponse = new System.Text.StringBuilder();
                sbResponse.AppendLine("Access Granted");
                sbResponse.AppendLine(m_oauth2.AccessTokenResponse);
            }
            else if (m_oauth2.AuthFlowState == 4)
            {
                System.Text.StringBuilder sbResponse = new System.Text.StringBuilder();
                sbResponse.AppendLine("Access Denied");
                sbResponse.AppendLine(m_oauth2.AccessTokenResponse);
            }
        }

        /// <summary>
        /// Starts the flow, opens the returned URL in the default browser, then blocks the calling
        /// thread polling AuthFlowState until it reaches a final state or about a minute passes;
        /// each failure path shows a message and returns before the token is saved.
        /// </summary>
        void do_oauth2(OAuth2Params p, bool bCodeChallenge = true)
        {
            Chilkat.OAuth2 oauth2 = new Chilkat.OAuth2();

            // Set the OAuth2 options..
            oauth2.ListenPort = p.ListenPort;
            oauth2.AuthorizationEndpoint = p.AuthorizationEndpoint;
            oauth2.TokenEndpoint = p.TokenEndpoint;
            oauth2.ClientId = p.ClientId;
            oauth2.ClientSecret = p.ClientSecret;
            
            // PKCE with the SHA-256 method is set up only when requested; passing false sends no
            // code challenge.
            oauth2.CodeChallenge = bCodeChallenge;
            if (bCodeChallenge)
            {
                oauth2.CodeChallengeMethod = "S256";
            }
            
            // Leaving Scope unset on empty input keeps the library's default rather than sending
            // an empty scope.
            if (p.Scope != null && p.Scope.Length > 0)
            {
                oauth2.Scope = p.Scope;
            }

            string url = oauth2.StartAuth();
            // A null URL means the flow could not start, so m_oauth2 is not replaced and no
            // browser is opened.
            if (url == null)
            {
                MessageBox.Show("Authentication failed.", "EvveTix alert");
                return;
            }

            // Keep the Oauth2 object around because it has the access token.
            m_oauth2 = oauth2;
            // Because the field is assigned before the wait, a failed or timed-out attempt is
            // still held and gets disposed by the next doAuth.
            System.Diagnostics.Process.Start(url);
            // 60000 ms in 100 ms steps gives at most 600 polls, about 60 seconds; states 3 and
            // above are final, so any of them ends the wait early.
            for (int i = 0; i < 60000; i += 100)
	        {
                if (oauth2.AuthFlowState >= 3)
                {
                    break;
                }
                oauth2.SleepMs(100);
	        }
            
            if (oauth2.AuthFlowState < 3)
            {
                // Still below 3 after the loop means the browser never completed the redirect, so
                // the pending flow is cancelled instead of being left running.
                oauth2.Cancel();
                MessageBox.Show("Authentication failed. No response from the browser!", "OAuth2 Authorization");
                return;
            }

            if (oauth2.AuthFlowState == 5)
            {
                MessageBox.Show("Authentication failed. OAuth2 failed to complete.", "OAuth2 Authorization");
                return;
            }

            if (oauth2.AuthFlowState == 4)
            {
                MessageBox.Show("Authentication failed. OAuth2 authorization was denied.", "OAuth2 Authorization");
                return;
            }

            // After the checks above, only state 3 reaches the save below.
            if (oauth2.AuthFlowState != 3)
            {
                // This shouldn't happen either...
                MessageBox.Show("Authentication failed. Unexpected AuthFlowState:" + Convert.ToString(oauth2.AuthFlowState), "OAuth2 Authorization");
                return;
            }
            if (m_actApp != null)
            {
                m_actApp.ActFramework.Preferences.UserPreferences.SetStringValue("EvveTixAccessToken", m_oauth2.AccessToken);
            }
        }

        /// <summary>
        /// Clearing the field after Dispose makes repeat calls do nothing.
        /// </summary>
        void disposeOldOAuth2()
        {
            if (m_oauth2 != null)
            {
                m_oauth2.Dispose();
                m_oauth2 = null;
            }
        }

        public Auth()
        {
            // The bundle is unlocked once per Auth instance; on failure a message is shown, but
            // construction still completes.
            Chilkat.Global glob = new Chilkat.Global();
            bool success = glob.UnlockBundle("YOUR_CHILKAT_UNLOCK_CODE");
            if (success != true) {
                MessageBox.Show("Failed to unlock Chilkat. " + glob.LastErrorText);
                return;
            }
        }

        public void doAuth(Act.UI.ActApplication actApp)
        {
            // Dispose of any previous OAuth2 object (if we're attempting a refresh..)
            disposeOldOAuth2();
            // This must be set before do_oauth2 runs, because that is where the token gets saved.
            m_actApp = actApp;

            OAuth2Params p = new OAuth2Params();

            // This is the port where the web app is hosted that will receive the final authorization redirect
            // from the authorization server.
            p.ListenPort = 3017;

            p.AuthorizationEndpoint = evveTixAuthEndpoint;

            p.TokenEndpoint = evveTixTokenEndpoint;

            p.ClientId = evveTixClientId;
            p.ClientSecret = evveTixClientSecret;

            p.Scope = "file-upload";

            do_oauth2(p, true);
        }
    }
}
