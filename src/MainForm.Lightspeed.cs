/*
 * Sets up the main form's data folder, Lightspeed sign-in and new-window commands. The data
 * directory is resolved under Documents, created if needed and published to GuiEnvironment, and
 * shortcuts to the shared and roaming data folders are placed inside it. The Lightspeed path gets
 * a request token, shows the login dialog, then posts stored access tokens to the credentials
 * service; a successful reply is saved to the user settings and hands the username and password to
 * the connection's LoginManager. An exchange-agreement check follows, which can exit the
 * application. checkLogin then updates the title, cloud menus and every open IDemoMode form.
 */
using CefSharp;
using CefSharp.WinForms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using CyleNia;
using CyleNia.Extensions;
using CyleNia.EldeLioData;
using CyleNia.EldeLioData.Configuration;
using CyleNia.EldeLioData.Interfaces;
using CyleNia.EldeLioGUI;
using CyleNia.EldeLioSpeechManager;
using CyleNia.XML;

namespace EldeLio
{
    public partial class MainForm : Form, ICultureListener, IFont, IMainProgram, ISnapToGrid, IDemoMode
    {
        void SetMMPositionSizingSettings()
        {
            // Copies the money-management sizing values from the user settings into the shared
            // GuiEnvironment so other windows read the same values.
            GuiEnvironment.MMPositionSize = _userConfigSettings.MMPositionSize;
            GuiEnvironment.MMPositionSizingMode = _userConfigSettings.MMPositionSizingMode;
        }

        void SetCommonSymbolListCodes()
        {
            GuiEnvironment.CommonSymbolListCodes = _userConfigSettings.CommonSymbolListCodes;
        }

        string GetDataDirectory()
        {
            // Starts empty so that if the Documents folder lookup throws, the later paths are
            // built from an empty prefix instead of failing.
            string path = "";
            try
            { path = Environment.GetFolderPath(Environment.SpecialFolder.Personal); }
            catch { }

            // Fallback result: if creating the application subfolder throws, the Documents folder
            // itself becomes the data directory.
            string dataPath = path;

            try
            {
                string dataDirectory = path + "\\" + _appNameInternal;

                if (!Directory.Exists(dataDirectory))
                    Directory.CreateDirectory(dataDirectory);

                dataPath = dataDirectory;

                // Runs on every call that gets this far, including the calls made through
                // ReturnFilePath; CreateFolderShortcuts skips shortcuts that already exist.
                CreateFolderShortcuts();
            }
            catch { }

            // Published even on failure, so GuiEnvironment.DataDirectory always matches the
            // returned value.
            GuiEnvironment.DataDirectory = dataPath;

            return dataPath;
        }

        void CreateFolderShortcuts()
        {
            // Each folder stays empty if the lookup throws, and a failure in one lookup leaves the
            // later ones empty too.
            string personalFolder = "";
            string appDataRoaming = "";
            string commonData = "";

            try
            {
                personalFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                appDataRoaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                commonData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            }
            catch { }

            string fromFilesPath = personalFolder + "\\" + _appNameInternal;

            // The shortcut's file name comes from the PHRASES/DEFAULT_FILES_SHORTCUT entry of the
            // application config for the current culture, so the name follows the UI language.
            string defaultFilesName = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(_appConfig, "PHRASES"), "DEFAULT_FILES_SHORTCUT"), "TEXT", "***");

            string commonDataPath = commonData + "\\" + _appNameInternal;
            string newDefaultFilePath = fromFilesPath + "\\" + defaultFilesName + ".lnk";

            try
            {
                // The shortcut to the machine-wide data folder is made only once, and only when
                // that folder exists; errors from createShortcut are swallowed.
                if (!File.Exists(newDefaultFilePath) && Directory.Exists(commonDataPath))
                    createShortcut(newDefaultFilePath, commonDataPath, null);
            }
            catch { }

            // A second shortcut to the per-user roaming data folder is added only when that folder
            // exists.
            if (Directory.Exists(appDataRoaming + "\\" + _appNameInternal))
            {
                string oldDefaultFilesName = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(_appConfig, "PHRASES"), "OLD_DEFAULT_FILES_SHORTCUT"), "TEXT", "***");

                string roamingDataPath = appDataRoaming + "\\" + _appNameInternal;
                string oldDefaultFilePath = fromFilesPath + "\\" + oldDefaultFilesName + ".lnk";

                try
                {
                    if (!File.Exists(oldDefaultFilePath))
                        createShortcut(oldDefaultFilePath, roamingDataPath, null);
                }
                catch { }
            }
        }

        string ReturnFilePath(string localFileName)
        {
            // Calls GetDataDirectory on each lookup, so the directory and shortcut creation run
            // again here.
            string filePath = GetDataDirectory() + "\\" + localFileName;

            string returnPath = "";

            try
            {
                // Search order is the Documents data folder, then roaming AppData, then
                // CommonApplicationData, under the application subfolder each time. The first
                // existing file wins. If none exists, or a lookup throws, the result is an empty
                // string.
                if (File.Exists(filePath))
                    returnPath = filePath;
                else
                {
                    string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    filePath = appData + "\\" + _appNameInternal + "\\" + localFileName;

                    if (File.Exists(filePath))
                        returnPath = filePath;
                    else
                    {
                        string cData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                        filePath = cData + "\\" + _appNameInternal + "\\" + localFileName;

                        if (File.Exists(filePath))
                            returnPath = filePath;
                    }
                }
            }
            catch { }

            return returnPath;
        }

        #region EldeLio_MainForm

        void loginToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // Records the menu use before branching, so both the Lightspeed and classic login
            // paths are counted.
            GuiEnvironment.RecordUseCase("Main.File.Login", _sendManager);

            if (_lightSpeedEnabled == true)
            {

                // Polls for a request token. Counting the first call, getRequestToken runs up to
                // seven times with five one-second sleeps on the calling thread. The loop stops at
                // the first non-empty Token.
                _oAuth.getRequestToken();
                int i = 0;
                while (_oAuth.Token == "")
                {
                    _oAuth.getRequestToken();
                    if (i > 4)
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(1000);
                    i++;
                }

                // An empty token after the retries ends the login with a message box; the login
                // dialog is never shown.
                if (_oAuth.Token == "")
                {
                    MessageBox.Show("We\'re sorry, but we are currently unable to complete your request. Please try again later.", "Error-Cannot Retrieve Request Token", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    return;
                }
                _lsOAuthRequestToken = _oAuth.Token;

                // The dialog gets this form and the OAuth object so it can finish the sign-in
                // itself. If the user closes it early, the agreement check below is skipped.
                using (LightSpeedLogin lsLoginWindow = new LightSpeedLogin(_appConfig, _oAuth, this))
                {
                    lsLoginWindow.ShowDialog();

                    if (lsLoginWindow.didEarlyExit() == true)
                        return;

                }

                // A stored agreement value of "0" or empty means no agreement is on record, so the
                // server is asked again.
                if (_userConfigSettings.ExchangeAgreements == "0" || _userConfigSettings.ExchangeAgreements == "")
                {
                    checkExchangeAgreement(_lsUsername);
                }
            }
            else
            {
                // Without Lightspeed, the regular login window collects credentials and checkLogin
                // then refreshes the title and demo-mode state.
                openLoginWindow(_badCredentials, _errorMessage);
                checkLogin();
            }
        }

        public void tickPanel_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (_lightSpeedEnabled == true)
            {
                // Loads the saved access token pair into the OAuth object before re-validating it.
                // This is a manual refresh triggered by a double click on the tick panel.
                _oAuth.Token = _userConfigSettings.LightspeedAccessToken;
                _oAuth.TokenSecret = _userConfigSettings.LightspeedAccessTokenSecret;

                if (requestCredentials(_oAuth, false) == true)
                {
                    LoginToEldeLio();
                }
            }
        }

        private void timerLightspeed_Tick(object sender, EventArgs e)
        {
            if (_lightSpeedEnabled == true)
            {
                // Periodic re-validation with the saved tokens; fromTimer is true here and is sent
                // to the server. The timer is started by requestCredentials after its first
                // success.
                _oAuth.Token = _userConfigSettings.LightspeedAccessToken;
                _oAuth.TokenSecret = _userConfigSettings.LightspeedAccessTokenSecret;

                if (requestCredentials(_oAuth, true) == true)
                {
                    LoginToEldeLio();
                }
            }
        }

        public void checkLightSpeedLoginStatus()
        {
            if (_lightSpeedEnabled == true)
            {
                // All three in-memory values must be non-null and non-empty; otherwise the
                // Lightspeed login window is shown instead. The values placed into the OAuth
                // object come from the saved settings, not from these fields.
                if (_lsUsername != "" && _lsUsername != null && _lightSpeedAccessToken != "" && _lightSpeedAccessToken != null && _lightSpeedAccessTokenSecret != "" && _lightSpeedAccessTokenSecret != null)
                {

                    _oAuth.Token = _userConfigSettings.LightspeedAccessToken;
                    _oAuth.TokenSecret = _userConfigSettings.LightspeedAccessTokenSecret;

                    if (requestCredentials(_oAuth, false) == true)
                    {
                        // The agreement check comes before LoginToEldeLio, and it may end the
                        // application before any connection login happens.
                        checkExchangeAgreement(_lsUsername);
                        LoginToEldeLio();
                    }

                }
                else
                {
                    ShowLightspeedLogin();
                }
            }
        }


        public bool requestCredentials(oAuthLightSpeed oauth, bool fromTimer)
        {

            bool fullLogin = false;

            try
            {

                string result = "";

                // Form body sent to CREDENTIALS. The bool is written by its ToString, so it goes
                // out as "True" or "False".
                string postData = "access_token=" + oauth.Token +
                                  "&access_token_secret=" + oauth.TokenSecret +
                                  "&from_timer=" + fromTimer;

                // ContentLength must equal this byte count, which is why the body is encoded
                // before the request is configured.
                byte[] postDataBytes = System.Text.Encoding.ASCII.GetBytes(postData);

                //Prepare web request...

                System.Net.ServicePointManager.Expect100Continue = false;
                // Expect100Continue and SecurityProtocol are ServicePointManager settings and
                // apply to every later request in the process, not only this one.
                System.Net.HttpWebRequest myRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(CREDENTIALS);
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                myRequest.ProtocolVersion = System.Net.HttpVersion.Version10;
                myRequest.Method = "POST";
                myRequest.ContentType = "application/x-www-form-urlencoded";
                myRequest.ContentLength = postDataBytes.Length;
                System.IO.Stream newStream = myRequest.GetRequestStream();

                // Send the data.
                newStream.Write(postDataBytes, 0, postDataBytes.Length);
                newStream.Close();

                using (System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)myRequest.GetResponse())
                using (System.IO.StreamReader reader = new System.IO.StreamReader(response.GetResponseStream()))
                {
                    result = reader.ReadToEnd();
                }

                // Any reply containing "Invalid", or an empty reply, counts as a failed login, and
                // nothing is saved.
                if (result.Contains("Invalid") || result == "")
                    fullLogin = false;
                else
                {

                    // The reply is four space-separated fields, each read at the part after its
                    // first '!'. For example, "u!alice s!S t!T p!P" gives username alice. The
                    // second field goes to the token secret, the third to the access token and the
                    // fourth to the password. A reply with fewer fields throws, which the catch
                    // logs as a failure.
                    string[] values = result.Split(' ');
                    string[] verifyResults = values[0].Split('!');
                    string[] atok = values[1].Split('!');
                    string[] tok = values[2].Split('!');
                    string[] pswd = values[3].Split('!');
                    _lsUsername = verifyResults[1];
                    _lsPassword = pswd[1];
                    _lightSpeedAccessToken = tok[1];
                    _lightSpeedAccessTokenSecret = atok[1];

                    // The values are saved so that the timer and double-click handlers can
                    // re-validate later from the settings.
                    _userConfigSettings.LightspeedUserName = _lsUsername;
                    _userConfigSettings.LightspeedPassword = _lsPassword;
                    _userConfigSettings.LightspeedAccessToken = _lightSpeedAccessToken;
                    _userConfigSettings.LightspeedAccessTokenSecret = _lightSpeedAccessTokenSecret;
                    _userConfigSettings.Save();

                    fullLogin = true;

                    // Starting an already running WinForms timer has no effect, so repeated
                    // successes keep a single refresh cycle.
                    timerLightspeed.Start();
                }
            }
            catch (Exception exc)
            {
                // Network errors and malformed replies all end here; the caller only sees false.
                SupportUploadLogger.LogError("MainForm.requestCredentials — credentials request failed", exc);
            }

            return fullLogin;

        }

        public string getLightSpeedUserName()
        {
            return _userConfigSettings.LightspeedUserName;
        }

        public void setExchangeAgreement(string info)
        {

            // Stores the server's agreement code and saves it, so later logins skip the check once
            // a non-zero value is recorded.
            _userConfigSettings.ExchangeAgreements = info;
            _userConfigSettings.Save();

        }

        public void checkExchangeAgreement(string lightspeedUser)
        {

            // The query uses the username saved in settings, with null treated as empty and the
            // value URL-escaped.
            string user = getLightSpeedUserName();
            string checkQueryExchange = EXCHANGES + "?username=" + Uri.EscapeDataString(user ?? "");
            string result = "0";

            //Prepare web request...
            try
            {
                System.Net.HttpWebRequest myRequestExchanges = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(checkQueryExchange);
                myRequestExchanges.ProtocolVersion = System.Net.HttpVersion.Version10;
                System.Net.ServicePointManager.Expect100Continue = false;
                myRequestExchanges.Method = "GET";
                using (System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)myRequestExchanges.GetResponse())
                using (System.IO.StreamReader reader = new System.IO.StreamReader(response.GetResponseStream()))
                {
                    result = reader.ReadToEnd();
                }
            }
            catch
            {
                // A request failure is treated the same as an explicit "0": no agreement on
                // record.
                result = "";
            }

            // No agreement on record. The agreement popup and the browser page are shown at most
            // once per run, guarded by _exchangePageFiredOnce. Application.Exit runs every time,
            // so the program closes until the agreement is in place.
            if (result == "0" || result == "")
            {
                string exchangeUrl = XmlHelper.Property(XmlHelper.Node(_appConfig, "EXCHANGE_AGREEMENTS"), "ACTION", "") + Uri.EscapeDataString(user ?? "");

                if (_exchangePageFiredOnce == false)
                {
                    using (LightspeedAgreementPopup popUp = new LightspeedAgreementPopup())
                    {
                        // Places the popup at this form's top-left corner.
                        popUp.Location = new System.Drawing.Point(this.Location.X, this.Location.Y);
                        popUp.ShowDialog();
                        popUp.Dispose();
                    }
                    _exchangePageFiredOnce = true;
                    NativeMethods.ShellExecute(exchangeUrl);
                }
                Application.Exit();
                return;
            }
            else
            {
                // Any other reply is stored as the agreement code. Only "1" or "2" makes the
                // exchange-agreement menu item visible.
                setExchangeAgreement(result);

                if (result == "1" || result == "2")
                {
                    exchangeAgreementToolStripMenuItem.Visible = true;
                }

            }
        }

        // 8/2/15 Lightspeed login stuff
        public void LoginToEldeLio()
        {
            // Copies the Lightspeed credentials saved by requestCredentials into the connection's
            // LoginManager. checkLogin then updates the UI, and the agreement check runs only if
            // none is recorded.
            _connectionMaster.LoginManager.Username = _userConfigSettings.LightspeedUserName;
            _connectionMaster.LoginManager.Password = _userConfigSettings.LightspeedPassword;
            checkLogin();

            if (_userConfigSettings.ExchangeAgreements == "0" || _userConfigSettings.ExchangeAgreements == "")
            {
                checkExchangeAgreement(_userConfigSettings.LightspeedUserName);
            }
        }

        private void LSUserDemo()
        {
            // Logs in with the fixed demo credentials. The agreement check still uses the saved
            // Lightspeed username.
            _connectionMaster.LoginManager.Username = "DEMO";
            _connectionMaster.LoginManager.Password = "DEMO";
            checkLogin();

            if (_userConfigSettings.ExchangeAgreements == "0" || _userConfigSettings.ExchangeAgreements == "")
            {
                checkExchangeAgreement(_userConfigSettings.LightspeedUserName);
            }
        }
        //End of Lightspeed login stuff

        void checkLogin()
        {
            // Logs the current demo flag before the title and menus are changed to match it.
            SupportUploadLogger.Log(string.Format(
                "MainForm.checkLogin — checking login mode (isDemo={0})...",
                _connectionMaster.LoginManager.IsDemo));

            StringBuilder titleStringBuilder = new StringBuilder();
            titleStringBuilder.Append(_mainName);

            if (_connectionMaster.LoginManager.IsDemo == true)
            {
                // In demo mode the title is the main name followed by the localized DISCLAIMER
                // text, and saving to the cloud is disabled. Loading from the cloud stays enabled
                // in both modes.
                titleStringBuilder.Append(XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "DISCLAIMER"), "TEXT", "***"));
                Text = titleStringBuilder.ToString();
                saveToCloudToolStripMenuItem.Enabled = false;
                loadFromCloudToolStripMenuItem.Enabled = true;
            }
            else
            {
                Text = _mainName;
                saveToCloudToolStripMenuItem.Enabled = true;
                loadFromCloudToolStripMenuItem.Enabled = true;
            }

            // Iterates a snapshot list, because a form reacting to OnDemoModeChanged could open or
            // close forms, and changing Application.OpenForms during enumeration would throw.
            // Disposed forms are skipped.
            foreach (var form in Application.OpenForms.Cast<Form>().Where(x => x.IsDisposed == false).ToList())
                if (form is IDemoMode demoMode)
                    demoMode.OnDemoModeChanged();
        }

        void resetConnectionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase("Main.File.Reset", _sendManager);
            // Makes a hard reset of the tick panel.
            tickPanel.MakeHardReset();
        }

        void newTopListWindowMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase("Main.File.NewTopList", _sendManager);

            // Looks for a default top-list layout in the layout directory first, then in the
            // shared application data folder. Without either file, the localized
            // NEW_TOPLIST_WINDOW_DEFAULT text is the starting config.
            string filePath = _layoutManager.Directory + "\\" + "DEFAULT_TOPLIST.WTI";
            string commonAppLayoutFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + _appNameInternal + "\\" + "DEFAULT_TOPLIST.WTI";
            XmlNode defaultNode = null;
            string config = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig, "NEW_MENU"), "PHRASES"), "NEW_TOPLIST_WINDOW_DEFAULT"), "TEXT", "***");
            if (File.Exists(filePath))
                defaultNode = _layoutManager.GetXmlFromFile(filePath);
            else if (File.Exists(commonAppLayoutFile))
                defaultNode = _layoutManager.GetXmlFromFile(commonAppLayoutFile);
            if (null != defaultNode)
                config = XmlHelper.Property(XmlHelper.Node(defaultNode, "WINDOW"), "CONFIG", "");

            // Keeps the clipboard text after its first ':'. With no ':', IndexOf returns -1 and
            // the whole text is kept. For example, "Top:ABC" becomes "ABC". The configured base
            // prefix is trimmed the same way, so both sides compare from the same point.
            string configFromClipboard = Clipboard.GetText().Trim();
            configFromClipboard = configFromClipboard.Substring(configFromClipboard.IndexOf(':') + 1);
            string baseConfigPrefix = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig, "GUI_LIB"), "TOPLIST_WINDOW"), "CONFIG_PREFIX"), "BASE", "***");
            baseConfigPrefix = baseConfigPrefix.Substring(baseConfigPrefix.IndexOf(':') + 1);
            // A clipboard config that carries the top-list prefix and formats to a non-empty
            // string opens a window directly, with no dialog and no default layout.
            if (configFromClipboard.StartsWith(baseConfigPrefix) && (CollaborateForm.FormatConfigString(configFromClipboard) != ""))
            {
                TopListForm topListForm = new TopListForm(_connectionMaster, CollaborateForm.FormatConfigString(configFromClipboard));
                GuiEnvironment.SetWindowOpeningPosition(topListForm);
                topListForm.Show();
            }
            else
            {
                // Otherwise the config dialog opens on the default config, and OK is allowed
                // without changes.
                ConfigWindowWrapper popUpConfigWindow = ConfigWindowWrapper.DefaultFactory(ConfigurationType.TopList, _connectionMaster);
                popUpConfigWindow.InitialConfig = config;
                popUpConfigWindow.AllowOkayImmediately = true;
                popUpConfigWindow.IsDefaultStrategy = true;
                popUpConfigWindow.ShowIt();
                if (!popUpConfigWindow.Canceled)
                {
                    config = popUpConfigWindow.Strategy.MakeConfigString();
                    // With a default layout, the chosen config is written into that layout node,
                    // which is then restored, so the window keeps the layout's other settings.
                    // CLICKED_MAIN_FORM_MENU is set before Restore runs.
                    if (null != defaultNode)
                    {
                        XmlHelper.SetProperty(XmlHelper.Node(defaultNode, "WINDOW"), "CONFIG", config);
                        GuiEnvironment.CLICKED_MAIN_FORM_MENU = true;
                        _layoutManager.Restore(defaultNode, false, false, GuiEnvironment.openInDockWindow, _mainDockPanelName, _mainDockPanelTitle);
                    }
                    else
                    {
                        TopListForm newTopListForm = new TopListForm(_connectionMaster, config);
                        GuiEnvironment.SetWindowOpeningPosition(newTopListForm);
                        newTopListForm.Show();
                    }
                }
            }

        }

        void newAlertWindowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase("Main.File.NewAlert", _sendManager);

            // Same flow as the top-list command, using the alert layout file, the alert config
            // prefix and the NEW_ALERT_WINDOW_DEFAULT text.
            string filePath = _layoutManager.Directory + "\\" + "DEFAULT_ALERT.WTI";
            string commonAppLayoutFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + _appNameInternal + "\\" + "DEFAULT_ALERT.WTI";
            XmlNode defaultNode = null;
            string config = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig, "NEW_MENU"), "PHRASES"), "NEW_ALERT_WINDOW_DEFAULT"), "TEXT", "***");
            if (File.Exists(filePath))
                defaultNode = _layoutManager.GetXmlFromFile(filePath);
            else if (File.Exists(commonAppLayoutFile))
                defaultNode = _layoutManager.GetXmlFromFile(commonAppLayoutFile);
            if (null != defaultNode)
                config = XmlHelper.Property(XmlHelper.Node(defaultNode, "WINDOW"), "CONFIG", "");

            string configFromClipboard = Clipboard.GetText().Trim();
            configFromClipboard = configFromClipboard.Substring(configFromClipboard.IndexOf(':') + 1);
            string baseConfigPrefix = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig, "GUI_LIB"), "ALERT_WINDOW"), "CONFIG_PREFIX"), "BASE", "***");
            baseConfigPrefix = baseConfigPrefix.Substring(baseConfigPrefix.IndexOf(':') + 1);
            // Matching clipboard content opens an alert window directly from the formatted
            // clipboard config.
            if (configFromClipboard.StartsWith(baseConfigPrefix) && (CollaborateForm.FormatConfigString(configFromClipboard) != ""))
            {
                string configString = CollaborateForm.FormatConfigString(configFromClipboard);
                AlertForm alertForm = new AlertForm(_connectionMaster, configString);
                GuiEnvironment.SetWindowOpeningPosition(alertForm);
                alertForm.Show();
            }
            else
            {
                ConfigWindowWrapper popUpConfigWindow = ConfigWindowWrapper.DefaultFactory(ConfigurationType.Alert, _connectionMaster);
                popUpConfigWindow.InitialConfig = config;
                popUpConfigWindow.AllowOkayImmediately = true;
                popUpConfigWindow.IsDefaultStrategy = true;
                popUpConfigWindow.ShowIt();
                if (!popUpConfigWindow.Canceled)
                {
                    config = popUpConfigWindow.Strategy.MakeConfigString();
                    // The dialog result either updates and restores the default alert layout or
                    // opens a plain alert window.
                    if (null != defaultNode)
                    {
                        XmlHelper.SetProperty(XmlHelper.Node(defaultNode, "WINDOW"), "CONFIG", config);
                        GuiEnvironment.CLICKED_MAIN_FORM_MENU = true;
                        _layoutManager.Restore(defaultNode, false, false, GuiEnvironment.openInDockWindow, _mainDockPanelName, _mainDockPanelTitle);
                    }
                    else
                    {
                        AlertForm newAlertForm = new AlertForm(_connectionMaster, config);
                        GuiEnvironment.SetWindowOpeningPosition(newAlertForm);
                        newAlertForm.Show();
                    }
                }
            }

        }

        void windowsToolStripMenuItem_DropDownOpened(object sender, EventArgs e)
        {
        }

        void AddFormToList(Form form, List<Form> sourceFormsList, List<Form> targetFormList)
        {
            // Recurses up the parent chain before adding the form, so every parent in the source
            // list comes before its children. Forms not in the source list are never added, but
            // their own parents still are. Duplicates are skipped.
            if (null != form.ParentForm)
            {
                AddFormToList(form.ParentForm, sourceFormsList, targetFormList);
                if (sourceFormsList.Contains(form))
                {
                    if (!targetFormList.Contains(form))
                        targetFormList.Add(form);
                }
            }
            else if (sourceFormsList.Contains(form))
            {
                if (!targetFormList.Contains(form))
                    targetFormList.Add(form);
            }
        }

        List<Form> GetFormsProcessingList(List<Form> openForms)
        {
            // Orders the open forms so parents come before their children. For example, [child C,
            // parent P] becomes [P, C], and a form reached both directly and through a child
            // appears once.
            List<Form> rtnFormsList = new List<Form>();
            foreach (Form form in openForms)
            {
                AddFormToList(form, openForms, rtnFormsList);
            }
            return rtnFormsList;
        }

        #endregion
    }
}
