using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using CefSharp.WinForms;
using CyleNia.EldeLioData;
using CyleNia.EldeLioData.Interfaces;
using CyleNia.EldeLioGUI;
using CyleNia.EldeLioGUI.AIAssistant;
using CyleNia.EldeLioGUI.UserNotifications;
using CyleNia.EldeLioSpeechManager;
using CyleNia.ServerConnection;

namespace EldeLio
{
    /// <summary>
    /// MainForm's constants and fields, the unhandled-exception handlers that Program.cs attaches,
    /// and the small start-up methods the constructor calls.
    /// </summary>
    public partial class MainForm
    {
        #region Constants and static fields

        /// <summary>
        /// The WINDOW/@FORM_TYPE of the main window in layout files.
        /// </summary>
        private const string FORM_TYPE = "MAIN_FORM";

        /// <summary>
        /// Default for BACKUP_INTERVAL_MINUTES/@VALUE.
        /// </summary>
        private const int BACKUP_INTERVAL_MINUTES = 5;

        /// <summary>
        /// Default for MAX_NUMBER_BACKUPS/@VALUE.
        /// </summary>
        private const int MAX_NUMBER_BACKUPS = 10;

        /// <summary>
        /// Default font size in points given to the FontManager.
        /// </summary>
        private const double DEFAULT_FONT_SIZE = 8.25;

        private const int WM_QUERYENDSESSION = 0x0011;

        /// <summary>
        /// Shown before a private symbol list is sent, unless global settings give another text.
        /// </summary>
        private const string DEFAULT_PRIVATE_LIST_WARNING_MESSAGE =
            "This symbol list is private. Other people will not be able to see its symbols. Do you want to continue?";

        /// <summary>
        /// Exchange-agreement check URL; EXCHANGES_URL/@VALUE replaces it.
        /// </summary>
        private static string EXCHANGES = "http://127.0.0.1:9081/exchanges";

        /// <summary>
        /// Lightspeed credentials URL; CREDENTIALS_URL/@VALUE replaces it.
        /// </summary>
        private static string CREDENTIALS = "http://127.0.0.1:9081/credentials";

        #endregion

        #region File names

        private string _applicationXmlFile = "EldeLio.xml";
        private string _defaultFileName = "DEFAULT_LAYOUT.LTI";
        private string _shutdownFileName = "WINDOWS_SHUTDOWN_LAYOUT.LTI";
        private string _exceptionFileName = "EXCEPTION_LAYOUT.LTI";
        private string _exceptionLogFileName = "EXCEPTION_LOG.txt";
        private string _multiFileName = "DEFAULT_MULTI.WTI";
        private string _alertFileName = "DEFAULT_ALERT.WTI";
        private string _topListFileName = "DEFAULT_TOPLIST.WTI";
        private string _singleStockFileName = "DEFAULT_SINGLESTOCK.WTI";
        private string _compareCountFileName = "DEFAULT_CompareCount.WTI";
        private string _chartFileName = "DEFAULT_CHART.WTI";

        #endregion

        #region Instance fields

        // Config layers in load order: Common.xml, command-line XML or _applicationXmlFile,
        // Custom4.xml.
        private List<XmlNode> _appConfig = new List<XmlNode>();
        private Dictionary<ToolStripMenuItem, string> _languageMenuItems = new Dictionary<ToolStripMenuItem, string>();
        private List<WindowStateList> _handleWindowStateList = new List<WindowStateList>();
        private LayoutManager _layoutManager = LayoutManager.Instance();
        private oAuthLightSpeed _oAuth = new oAuthLightSpeed();
        private SpeechManager _speechManager = new SpeechManager();
        private string _mainDockPanelName = "MainDockPanel";
        private string _mainDockPanelTitle = "Main";
        private bool _dockPanelMode = false;
        private bool _optimaBuild = false;
        private bool _showUserNotificationsControl = true;

        // Number of 1 s retries of the global-settings request before falling back.
        private int _maxGlobalSettingsTimerSeconds = 30;
        private string _layoutSnapshot = "";
        private string _annotationSnapshot = "";
        private string _errorMessage = "";

        // The first layout load always moves the form.
        private bool firstTimeLoadingLayout = true;

        // Set by the unhandled-exception handlers; FormClosing then saves the exception layout.
        private bool _exceptionCaught;

        private ConfigSettings _userConfigSettings;
        private ConnectionMaster _connectionMaster;
        private ISendManager _sendManager;
        private ConnectionHelper _connectionHelper;
        private UpgradeInfo _upgradeInfo;
        private Options _optionsDialog;
        private FontManager _fontManager;
        private IndexManager _iManager;
        private SymbolListsCacheManager _symbolListsCacheManager;
        private UserNotificationsControl _userNotificationsControl;
        private AiAssistantLaunchGate _aiAssistantLaunchGate;
        private ChromiumWebBrowser _webBrowser;
        private Logins loginWithStatus;
        private XmlNode _customSettings;
        private List<XmlNode> _phrases;
        private XmlNode _snapShot;
        private AccountStatusArgs _savedAccountStatusArgs;
        private CultureInfo _savedUserCulture;

        // Removes the Help menu items the last CultureChanged added.
        private Action _deleteDynamicItems;
        private Dictionary<string, byte[]> _globalSettingsMessage;
        private Dictionary<string, byte[]> _authorizationRequestMessage;
        private TalkWithServer.CancelToken _globalSettingsRequestCancelToken;
        private TalkWithServer.CancelToken _authorizationCancelToken;
        private System.Windows.Forms.Timer _backupTimer;
        private System.Windows.Forms.Timer _webBrowserTimer;
        private System.Windows.Forms.Timer _globalSettingsTimer;
        private System.Windows.Forms.Timer _robotAuthorizationTimer;
        private System.Windows.Forms.Timer _holidayTimer;
        private Thread _zipThread;
        private FormWindowState _lastWindowState;

        private string _appNameInternal;
        private string _defaultLayout;
        private string _mainName;
        private string _autoUpdateLink;
        private string _fileNameSaved;
        private string _fileNameAlert;
        private string _lightSpeedAccessToken;
        private string _lightSpeedAccessTokenSecret;
        private string _lsUsername;
        private string _lsPassword;
        private string _lsOAuthRequestToken;
        private int _idCount;

        private bool _lightSpeedEnabled;
        private bool _badCredentials;
        private bool _closeWithoutSaving;
        private bool _exchangePageFiredOnce;
        private bool _generalInfoRequestedAtLeastOnce;
        private bool _getLayoutFromServerFailed;
        private bool _loadedDefaultLayoutAfterReceivingGlobalSettings;
        private bool _mainFormMinimized;
        private bool _manualAutoUpdate;
        private bool _raceCloudLinkLoadAborted;
        private bool _receivedGlobalSettings;
        private bool _stillNeedsRobotAuthorization;
        private bool _useFixedLanguageAssigned;
        private bool _useLoginXButton;
        private bool _userLanguageChanged;
        private bool formClosingNow;

        #endregion

        #region Unhandled exceptions

        /// <summary>
        /// Attached to Application.ThreadException by Program.Main. The program goes on after the
        /// message.
        /// </summary>
        public void UnhandledThreadExceptionHandler(object sender, ThreadExceptionEventArgs e)
        {
            HandleUnhandledException(e?.Exception, null, false);
        }

        /// <summary>
        /// Attached to AppDomain.CurrentDomain.UnhandledException by Program.Main.
        /// </summary>
        public void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            HandleUnhandledException(e?.ExceptionObject as Exception, e?.ExceptionObject, e != null && e.IsTerminating);
        }

        /// <summary>
        /// Saves the exception layout, appends the exception to the exception log in the data
        /// directory, logs it and tells the user. Each step is guarded, so a handler never throws.
        /// </summary>
        private void HandleUnhandledException(Exception exception, object exceptionObject, bool irremediable)
        {
            _exceptionCaught = true;
            string text = exception != null ? exception.ToString() : Convert.ToString(exceptionObject);
            string message = exception != null ? exception.Message : text;

            try
            {
                SaveExceptionLayout();
            }
            catch
            {
            }

            try
            {
                // Same path the support upload collects: data directory + "\" + file name.
                File.AppendAllText(GetDataDirectory() + "\\" + _exceptionLogFileName,
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + text + Environment.NewLine);
            }
            catch
            {
            }

            try
            {
                SupportUploadLogger.LogError("MainForm — unhandled exception (terminating=" + irremediable + ")", exception);
            }
            catch
            {
            }

            try
            {
                CustomMessageBox.Show(message, irremediable);
            }
            catch
            {
            }
        }

        #endregion

        #region Start-up helpers

        /// <summary>
        /// Runs right after the user settings are opened. Nothing to migrate: this version has no
        /// earlier settings layout.
        /// </summary>
        private void UpgradeSettings()
        {
        }

        /// <summary>
        /// Nothing to load: the program uses the machine's own time zone.
        /// </summary>
        private void LoadTimeZone()
        {
        }

        /// <summary>
        /// Win32; the caller ignores the result and catches the failure where shcore is missing.
        /// </summary>
        [DllImport("shcore.dll")]
        private static extern int SetProcessDpiAwareness(_Process_DPI_Awareness value);

        #endregion
    }
}
