using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using CyleNia.XML;

namespace EldeLio
{
    /// <summary>
    /// The OAuth exchange with the Lightspeed sign-in service: a request token first, then an
    /// access token once the user has signed in with it. Both replies are form-encoded
    /// "oauth_token=..&amp;oauth_token_secret=..". Token is "" when no request token could be had;
    /// MainForm polls Token == "" and also loads saved access tokens into them.
    /// </summary>
    public class oAuthLightSpeed
    {
        public static string RequestTokenUrl = "http://127.0.0.1:9081/lightspeed/request_token";
        public static string AccessTokenUrl = "http://127.0.0.1:9081/lightspeed/access_token";

        public string Token { get; set; } = "";
        public string TokenSecret { get; set; } = "";

        /// <summary>
        /// Asks for a new request token; on any failure both values are left "".
        /// </summary>
        public void getRequestToken()
        {
            SetTokens(Post(RequestTokenUrl, ""));
        }

        /// <summary>
        /// Signs the user in with the current request token and swaps it for an access token.
        /// On failure false is returned and the request token is kept for another try.
        /// </summary>
        public bool getAccessToken(string userName, string password)
        {
            string body = "oauth_token=" + Uri.EscapeDataString(Token ?? "") +
                          "&username=" + Uri.EscapeDataString(userName ?? "") +
                          "&password=" + Uri.EscapeDataString(password ?? "");
            return SetTokens(Post(AccessTokenUrl, body), false);
        }

        private bool SetTokens(Dictionary<string, string> reply, bool clearOnFailure = true)
        {
            string token, secret;
            reply.TryGetValue("oauth_token", out token);
            reply.TryGetValue("oauth_token_secret", out secret);
            bool ok = !string.IsNullOrEmpty(token) && !string.IsNullOrEmpty(secret);
            if (ok || clearOnFailure)
            {
                Token = ok ? token : "";
                TokenSecret = ok ? secret : "";
            }
            return ok;
        }

        /// <summary>
        /// Posts a form-encoded body and parses a form-encoded reply; empty on any failure.
        /// </summary>
        public static Dictionary<string, string> Post(string url, string body)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            try
            {
                byte[] data = Encoding.ASCII.GetBytes(body);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = data.Length;
                request.Timeout = 10000;
                using (Stream stream = request.GetRequestStream())
                    stream.Write(data, 0, data.Length);
                string reply;
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    reply = reader.ReadToEnd();
                foreach (string pair in reply.Trim().Split('&'))
                {
                    int equals = pair.IndexOf('=');
                    if (equals > 0)
                        result[Uri.UnescapeDataString(pair.Substring(0, equals))] = Uri.UnescapeDataString(pair.Substring(equals + 1));
                }
            }
            catch (Exception)
            {
                result.Clear();
            }
            return result;
        }
    }

    /// <summary>
    /// Lightspeed sign-in: the user's Lightspeed name and password authorize the request token
    /// held by oauth; the access token it yields is then checked with MainForm.requestCredentials,
    /// which stores the credentials, and the program logs in once the window has closed. Closing the window without a
    /// successful sign-in is an early exit.
    /// </summary>
    public class LightSpeedLogin : Form
    {
        private readonly oAuthLightSpeed _oauth;
        private readonly MainForm _main;
        private readonly TextBox _userName = new TextBox { Name = "userName", Location = new Point(100, 12), Width = 200 };
        private readonly TextBox _password = new TextBox { Name = "password", Location = new Point(100, 42), Width = 200, UseSystemPasswordChar = true };
        private readonly Label _status = new Label { Name = "status", Location = new Point(12, 72), Size = new Size(290, 20), ForeColor = Color.Firebrick };
        private readonly string _badLogin;
        private bool _earlyExit = true;

        public LightSpeedLogin(List<XmlNode> appConfig, oAuthLightSpeed oauth, MainForm main)
        {
            _oauth = oauth;
            _main = main;
            XmlNodes window = XmlHelper.Node(XmlHelper.Node(appConfig, "LIGHTSPEED"), "LOGIN_WINDOW");
            _badLogin = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(window, "PHRASES"), "BAD_LOGIN"), "TEXT", "Invalid user name or password.");
            Text = XmlHelper.PropertyForCulture(window, "TEXT", "Lightspeed Login");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(314, 132);

            Button login = new Button { Text = "Log In", Name = "login", Location = new Point(146, 98) };
            Button cancel = new Button { Text = "Cancel", Name = "cancel", Location = new Point(227, 98), DialogResult = DialogResult.Cancel };
            login.Click += (s, e) => LogIn();
            Controls.AddRange(new Control[]
            {
                new Label { Text = "User name:", Location = new Point(12, 15), AutoSize = true },
                new Label { Text = "Password:", Location = new Point(12, 45), AutoSize = true },
                _userName, _password, _status, login, cancel,
            });
            AcceptButton = login;
            CancelButton = cancel;
        }

        private void LogIn()
        {
            _status.Text = "";
            if (_oauth.getAccessToken(_userName.Text, _password.Text) && _main.requestCredentials(_oauth, false))
            {
                _earlyExit = false;
                DialogResult = DialogResult.OK;
            }
            else
            {
                _status.Text = _badLogin;
            }
        }

        // The program logs in once the window has closed: under Mono an Application.Exit from inside the
        // window's loop (the unsigned-agreements path) would close the windows but not end the program.
        public new DialogResult ShowDialog()
        {
            DialogResult result = base.ShowDialog();
            if (!_earlyExit)
                _main.LoginToEldeLio();
            return result;
        }

        public bool didEarlyExit()
        {
            return _earlyExit;
        }
    }

    /// <summary>
    /// Tells the user that the exchange agreements must be signed first; MainForm then opens the
    /// agreements page and closes the program.
    /// </summary>
    public class LightspeedAgreementPopup : Form
    {
        public LightspeedAgreementPopup()
        {
            Text = "Exchange Agreements";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.Manual;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(360, 120);
            Controls.Add(new Label
            {
                Name = "message",
                Text = "You must sign the exchange agreements before using the program. " +
                       "The agreements page will open in your browser and the program will close.",
                Location = new Point(12, 12),
                Size = new Size(336, 60),
            });
            Button ok = new Button { Text = "OK", Name = "ok", DialogResult = DialogResult.OK, Location = new Point(273, 85) };
            Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = ok;
        }
    }
}
