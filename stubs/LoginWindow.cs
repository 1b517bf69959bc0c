// Stand-in for the maker's login dialog (CyleNia.EldeLioGUI.LoginWindow).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using CyleNia.EldeLioData.Interfaces;
using CyleNia.XML;

namespace CyleNia.EldeLioGUI
{
    public enum Logins
    {
        NONE,
        ELDELIO,
        FACEBOOK,
        GOOGLE,
        TWITTER
    }

    /// <summary>
    /// Asks for username and password and the login app. OK hands them to the login manager (which logs in)
    /// and saves them in the settings, and clears BadCredentials; closing with X sets ClosedXButton instead.
    /// MainForm shows the window again while the service answers with bad credentials. The social logins
    /// stand in for their sign-in services: they log in with the typed credentials and are remembered.
    /// </summary>
    public class LoginWindow : Form
    {
        private static Logins _loginWithApp = Logins.ELDELIO;

        private readonly IConnectionMaster _connectionMaster;
        private readonly ConfigSettings _settings;
        private readonly TextBox _username = new TextBox();
        private readonly TextBox _password = new TextBox { UseSystemPasswordChar = true };
        private readonly ComboBox _logins = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly Label _error = new Label { ForeColor = Color.Red, AutoSize = true };
        private readonly Button _ok = new Button();
        private bool _okClicked;

        public LoginWindow(IConnectionMaster connectionMaster, ConfigSettings settings, List<XmlNode> appConfig,
            bool badCredentials, string errorMessage = "")
        {
            _connectionMaster = connectionMaster;
            _settings = settings;
            List<XmlNode> phrases = XmlHelper.Node(XmlHelper.Node(appConfig, "LOGIN_WINDOW"), "PHRASES");
            Text = Phrase(phrases, "TITLE", "Login");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            // At start the main window is not shown yet: centring on it would put the window off screen.
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(300, 170);

            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8) };
            layout.Controls.Add(new Label { Text = Phrase(phrases, "USERNAME", "Username:"), AutoSize = true }, 0, 0);
            layout.Controls.Add(_username, 1, 0);
            layout.Controls.Add(new Label { Text = Phrase(phrases, "PASSWORD", "Password:"), AutoSize = true }, 0, 1);
            layout.Controls.Add(_password, 1, 1);
            layout.Controls.Add(new Label { Text = Phrase(phrases, "LOGIN_WITH", "Login with:"), AutoSize = true }, 0, 2);
            layout.Controls.Add(_logins, 1, 2);
            layout.Controls.Add(_error, 0, 3);
            layout.SetColumnSpan(_error, 2);
            layout.Controls.Add(_ok, 1, 4);
            Controls.Add(layout);

            foreach (Logins login in new[] { Logins.ELDELIO, Logins.FACEBOOK, Logins.GOOGLE, Logins.TWITTER })
            {
                _logins.Items.Add(login);
            }
            _logins.SelectedItem = _loginWithApp == Logins.NONE ? Logins.ELDELIO : _loginWithApp;
            _username.Text = settings?.Username ?? "";
            _ok.Text = Phrase(phrases, "OK", "OK");
            _ok.Click += OkClick;
            AcceptButton = _ok;

            BadCredentials = badCredentials;
            ErrorMessage = errorMessage;
        }

        public bool BadCredentials { get; set; }

        public string ErrorMessage
        {
            get { return _error.Text; }
            set { _error.Text = value ?? ""; }
        }

        public bool ClosedXButton { get; set; }

        public static Logins getLoginWithApp()
        {
            return _loginWithApp;
        }

        /// <summary>Starts a login from the saved credentials; false when none are saved.</summary>
        public static bool AutoLogin(IConnectionMaster connectionMaster, ConfigSettings settings)
        {
            if (string.IsNullOrEmpty(settings.Username) || string.IsNullOrEmpty(settings.Password))
            {
                return false;
            }
            connectionMaster.LoginManager.Username = settings.Username;
            connectionMaster.LoginManager.Password = settings.Password;
            return true;
        }

        private void OkClick(object sender, EventArgs e)
        {
            _loginWithApp = (Logins)_logins.SelectedItem;
            _settings.Username = _username.Text;
            _settings.Password = _password.Text;
            _settings.Save();
            _connectionMaster.LoginManager.Username = _username.Text;
            _connectionMaster.LoginManager.Password = _password.Text;
            BadCredentials = false;
            _okClicked = true;
            Close();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            ClosedXButton = !_okClicked;
            _okClicked = false;
            base.OnFormClosing(e);
        }

        private static string Phrase(List<XmlNode> phrases, string name, string fallback)
        {
            return XmlHelper.PropertyForCulture(XmlHelper.Node(phrases, name), "TEXT", fallback);
        }
    }
}
