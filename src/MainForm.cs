/*
 * Builds the application's main window in one long constructor that gathers configuration,
 * connects services and registers global hooks. XML settings go into _appConfig in a fixed order:
 * Common.xml first, then either the XML files named on the command line or the default application
 * file, and Custom4.xml last. Command-line flags set static switches on GuiEnvironment and
 * BrowserManager. The .NET user config is checked for corruption before ConfigSettings loads the
 * per-user values that feed the SOCKS proxy, UI toggles and login. A ConnectionMaster is created
 * and shared, the login path runs, then layouts, extensions, caches, timers and delegates are set
 * up, mostly in static members of GuiEnvironment and other classes.
 */
using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using CyleNia.Extensions;
using CyleNia.EldeLioData;
using CyleNia.EldeLioGUI;
using System.Configuration;
using Microsoft.VisualBasic.FileIO;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using IWshRuntimeLibrary;
using CyleNia.EldeLioSpeechManager;
using System.Speech.Synthesis;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using EldeLioAutoTradeExtension;
using CyleNia.ServerConnection;
using System.Management;
using CyleNia.EldeLioGUI.AIAssistant;
using CyleNia.EldeLioGUI.UserNotifications;
using CyleNia.EldeLioGUI.EnhancedSingleStockWindow;
using CyleNia.EldeLioGUI.RealTimeStockRace;
using CyleNia.EldeLioGUI.Surfer;
using CyleNia.XML;



namespace EldeLio
{
    public partial class MainForm : System.Windows.Forms.Form, ICultureListener, IFont, IMainProgram, ISnapToGrid, IDemoMode
    {
        /// <summary>
        /// Runs the whole startup sequence on the constructing thread, and modal dialogs shown here
        /// (corrupt settings, login) block it until they close. The steps depend on their order.
        /// Configuration must be gathered before InitializeComponent, the user config must be
        /// readable before ConfigSettings is built, and the connection must exist before the login
        /// step and the tick panel. Failures while reading optional XML files are swallowed, so
        /// startup continues without those files.
        /// </summary>
        public MainForm()
        {
            SupportUploadLogger.Log("MainForm.MainForm — loading Common.xml...");
            try
            {
                // Common.xml is loaded by a relative path, so it resolves against the current
                // working directory. A missing or malformed file is ignored and no node is added.
                XmlDocument XmlBaseConfig = new XmlDocument();
                XmlBaseConfig.Load("Common.xml");
                XmlNode appBaseConfigXmlNode = XmlHelper.Node(XmlBaseConfig, 0);
                if (appBaseConfigXmlNode != null)
                {
                    _appConfig.Add(appBaseConfigXmlNode);
                }
            }
            catch
            {
                // ignored
            }

            // GetCommandLineArgs puts the program path in element 0, so the loop below starts at
            // 1. The .XML check on the next line covers every element.
            var args = Environment.GetCommandLineArgs();
            // True when any argument contains .XML in any letter case, for example "layout.Xml".
            // It decides whether the default application file is loaded further down.
            var commandLineContainsXmlFile = args.Where(x => x.ToUpperInvariant().Contains(".XML")).Any();

            // Custom XML files and flags may be passed on the command line.
            if (args.Length > 1)
            {
                SupportUploadLogger.Log("MainForm.MainForm — Checking for commmand line arguments ...");
                for (var i = 1; i < args.Length; i++)
                {
                    // The try sits inside the loop, so an argument that fails skips only itself
                    // and the remaining arguments are still processed.
                    try
                    {
                        // Each argument matches at most one branch of the else-if chain. Matching
                        // uses Contains on the upper-cased text, so an argument such as
                        // "my_development_mode.xml" sets DevelopmentMode instead of being loaded
                        // as a file.
                        if (args[i].ToUpperInvariant().Contains("DEVELOPMENT_MODE"))
                        {
                            GuiEnvironment.DevelopmentMode = true;
                        }
                        else if (args[i].ToUpperInvariant().Contains("CEFSHARP_DISABLEGPU"))
                        {
                            BrowserManager.CefSharpDisableGPU = true;
                            SupportUploadLogger.Log("MainForm.MainForm — command-line flag detected: CEFSHARP_DISABLEGPU");
                        }
                        else if (args[i].ToUpperInvariant().Contains("CEFSHARP_DISABLED"))
                        {
                            BrowserManager.CefSharpDisabled = true;
                            SupportUploadLogger.Log("MainForm.MainForm — command-line flag detected: CEFSHARP_DISABLED");
                        }
                        else if (args[i].ToUpperInvariant().Contains("CEFSHARP_VERBOSELOGGING"))
                        {
                            GuiEnvironment.CefSharpVerboseLoggingEnabled = true;
                            SupportUploadLogger.Log("MainForm.MainForm — command-line flag detected: CEFSHARP_VERBOSELOGGING");
                        }
                        else if (args[i].ToUpperInvariant().Contains("CEFSHARP_CLEAN"))
                        {
                            BrowserManager.CefSharpCleanOnStartup = true;
                            SupportUploadLogger.Log("MainForm.MainForm — command-line flag detected: CEFSHARP_CLEAN");
                        }
                        else if (!args[i].ToUpperInvariant().Contains("SKIP_INSTANCE_CHECK"))
                        {
                            // Any argument that is not a recognised flag and does not mention
                            // SKIP_INSTANCE_CHECK is treated as an XML path, even without a .xml
                            // extension. An argument that is not a loadable file fails in Load and
                            // is ignored.
                            var xmlDocument = new XmlDocument();
                            xmlDocument.Load(args[i]);
                            var appCustomXmlNode = XmlHelper.Node(xmlDocument, 0);
                            if (appCustomXmlNode != null)
                            {
                                _appConfig.Add(appCustomXmlNode);
                            }
                        }
                    }
                    catch
                    {
                        //Just ignore
                    }
                }
            }

            // If we do not have any other commandLine XmlFiles we will load it manually
            if(!commandLineContainsXmlFile)
            {
                SupportUploadLogger.Log("MainForm.MainForm — commandLineContainsXmlFile not found, laoding manually ...");
                try
                {
                    // _applicationXmlFile is read only when no argument mentions .XML. Passing a
                    // custom file therefore replaces the default file rather than adding to it.
                    XmlDocument xmlConfig = new XmlDocument();
                    xmlConfig.Load(_applicationXmlFile);
                    XmlNode configXmlNode = XmlHelper.Node(xmlConfig, 0);
                    if (configXmlNode != null)
                    {
                        _appConfig.Add(configXmlNode);
                    }
                }
                catch
                {
                    // ignored
                }
            }

            
            try
            {
                // Opening the per-user configuration makes .NET parse the user.config files. A
                // corrupt file surfaces here as ConfigurationErrorsException, whose Filename names
                // the file to remove. Only that exception type is caught, so other errors
                // propagate out of the constructor.
                ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            }
            catch (ConfigurationErrorsException ce)
            {
                SupportUploadLogger.Log("MainForm.MainForm — user settings file is corrupted ...");

                if (MessageBox.Show("EldeLio has detected that your user settings file has become corrupted. This may be due to a crash or improper exiting of the program. EldeLio must reset your user settings in order to continue.\n\nClick Yes to reset your user settings and continue.\n\nClick No if you wish to attempt manual repair or to rescue information before proceeding.", "Corrupt user settings!",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
                {
                    try
                    {
                        // Deleting the file means ConfigSettings, created below, starts from
                        // defaults, so answering Yes discards all saved user settings.
                        System.IO.File.Delete(ce.Filename);
                    }
                    catch
                    {
                        if (MessageBox.Show("Unable to delete user settings file " + ce.Filename + ".\n\nDelete the file manually.\n\nEldeLio will close now.",
                                "Unable to delete user settings file!", MessageBoxButtons.OK, MessageBoxIcon.Error) == DialogResult.OK)
                        {


                            // Kill ends the process immediately, so no further constructor code
                            // and no normal shutdown events run.
                            Process.GetCurrentProcess().Kill();
                        }
                    }
                }
                else
                {
                    // Answering No ends the process at once and leaves the corrupt file in place
                    // for manual repair.
                    Process.GetCurrentProcess().Kill();
                }
            }
                    // Falls back to "CyleNia" when APP_NAME is absent. This name keys the user
                    // settings and is later sent as the login vendor id.
                    _appNameInternal = XmlHelper.Property(XmlHelper.Node(_appConfig, "APP_NAME"), "INTERNAL", "CyleNia");
                    _userConfigSettings = new ConfigSettings(_appNameInternal);

                    // The stored username is copied into the session only when it is non-empty. An
                    // empty value leaves TIUserSession.UserName unchanged.
                    if (!string.IsNullOrEmpty(_userConfigSettings.Username))
                    {
                        TIUserSession.UserName = _userConfigSettings.Username;
                    }

                    // ToList makes a new list, so later edits to GuiEnvironment.TwitterHashtags do
                    // not change the collection held by the settings object.
                    GuiEnvironment.TwitterHashtags = _userConfigSettings.UserHashTags.ToList();
                    GuiEnvironment.AppNameInternal = _appNameInternal;
                    GuiEnvironment.OPTIMA = _optimaBuild;
                    UpgradeSettings();
                    // The layout manager uses the data directory, the same directory Custom4.xml
                    // and DEFAULT_LAYOUT.LTI are read from below.
                    _layoutManager.Directory = GetDataDirectory();

                    SupportUploadLogger.Log("MainForm.MainForm — loading Custom4.xml...");
                    try
                    {
                        XmlDocument xmlConfig = new XmlDocument();
                        // Custom4.xml is optional. When present, its node is appended to
                        // _appConfig after every other source and is also kept on its own in
                        // _customSettings.
                        xmlConfig.Load(GetDataDirectory() + "\\Custom4.xml");
                        XmlNode configXmlNode = XmlHelper.Node(xmlConfig, 0);
                        if (configXmlNode != null)
                        {
                            _appConfig.Add(configXmlNode);
                            _customSettings = configXmlNode;
                        }
                    }
                    catch
                    {
                        // ignored
                    }

                    SupportUploadLogger.Log("MainForm.MainForm — calling SetProcessDpiAwareness...");
                    try
                    {
                        _Process_DPI_Awareness processDPI_Awareness = _Process_DPI_Awareness.Process_DPI_Unaware;
                        // DPI_AWARENESS_LEVEL VALUE selects the mode. 1 gives system-aware and 2
                        // per-monitor-aware. 0, a missing node or any other number keeps the
                        // Process_DPI_Unaware value chosen above.
                        if (XmlHelper.Property(XmlHelper.Node(_appConfig, "DPI_AWARENESS_LEVEL"), "VALUE", 0) == 1)
                        {
                            processDPI_Awareness = _Process_DPI_Awareness.Process_System_DPI_Aware;
                        }
                        else if (XmlHelper.Property(XmlHelper.Node(_appConfig, "DPI_AWARENESS_LEVEL"), "VALUE", 0) == 2)
                        {
                            processDPI_Awareness = _Process_DPI_Awareness.Process_Per_Monitor_DPI_Aware;
                        }

                    // This runs before InitializeComponent and CreateHandle below, so the chosen
                    // awareness is applied before this form's window exists. An exception here is
                    // swallowed and startup continues.
                    SetProcessDpiAwareness(processDPI_Awareness);
                }
                catch
            {
                // ignored
                    }
                    // Both messages are read from GUI_LIB and fall back to the built-in English
                    // text when the node or attribute is absent.
                    GuiEnvironment.CefSharpInitializedFailedErrorMessage = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(_appConfig, "GUI_LIB"), "CEF_SHARP_INITIALIZED_FAILED_ERROR_MESSAGE"), "VALUE", "We've detected a compatibility issue with certain graphical features, core functionality will be available, certain features have been disabled. Please reach out to our support team if you have any questions.");
                    GuiEnvironment.CefSharpFeatureNotAvailableMessage = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(_appConfig, "GUI_LIB"), "CEF_SHARP_FEATURE_NOT_AVAILABLE_MESSAGE"), "VALUE", "We've detected a compatibility issue with certain graphical features, core functionality as available, but this feature is not available. Please reach out to our support team if you have any questions.");
                    GuiEnvironment.XmlConfig = XmlHelper.Node(_appConfig, "GUI_LIB");
                    SupportUploadLogger.Log($"MainForm.MainForm — calling BrowserManager.InitializeChromium (DisableGPU={BrowserManager.CefSharpDisableGPU}, Disabled={BrowserManager.CefSharpDisabled})...");
                    // The CefSharp flags parsed from the command line are already set at this
                    // point, and their values are logged just before this call.
                    BrowserManager.InitializeChromium();
                    GuiEnvironment.WarnOnPrivateListMessage = DEFAULT_PRIVATE_LIST_WARNING_MESSAGE;
                    // Only the exact upper-case string YES turns simple formatting on. "yes",
                    // "Yes" or any other value leaves it off.
                    GuiEnvironment.SimpleFormatting = (XmlHelper.Property(XmlHelper.Node(GuiEnvironment.XmlConfig, "SIMPLE_FORMATTING"), "VALUE", "NO") == "YES");
                    GuiEnvironment.AppConfig = _appConfig;

                    String TwitterHashtag = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.XmlConfig, "SOCIAL_NETWORKING"), "PHRASES"), "TWITTER_HASH"), "TEXT", "");
                    // A blank or whitespace-only hashtag from the config is not added to the
                    // defaults.
                    if (!string.IsNullOrWhiteSpace(TwitterHashtag))
                        GuiEnvironment.DefaultHashtags.Add(TwitterHashtag);

                    //
                    // Which operating system are we using?
                    //
                    WindowsVersion();

                    _lightSpeedEnabled = Lightspeed.Enabled(_appConfig);
                    _lightSpeedAccessToken = _userConfigSettings.LightspeedAccessToken;
                    _lsUsername = _userConfigSettings.LightspeedUserName;
                    _lsPassword = _userConfigSettings.LightspeedPassword;
                    _lightSpeedAccessTokenSecret = _userConfigSettings.LightspeedAccessTokenSecret;
                    SupportUploadLogger.Log("MainForm.MainForm — calling LoadTimeZone() ...");
                    LoadTimeZone();
                    // EXCHANGES and CREDENTIALS pass their current values as defaults, so the URLs
                    // change only when the config defines EXCHANGES_URL or CREDENTIALS_URL.
                    EXCHANGES = XmlHelper.Property(XmlHelper.Node(_appConfig, "EXCHANGES_URL"), "VALUE", EXCHANGES);
                    CREDENTIALS = XmlHelper.Property(XmlHelper.Node(_appConfig, "CREDENTIALS_URL"), "VALUE", CREDENTIALS);

                    // The SOCKS proxy values are static on TcpIpConnection and are set before
                    // ConnectionMaster is created below.
                    TcpIpConnection.SocksUsername = _userConfigSettings.SocksUserName;
                    TcpIpConnection.SocksPassword = _userConfigSettings.SocksPassword;
                    TcpIpConnection.SocksAddress = _userConfigSettings.SocksHost;
                    TcpIpConnection.SocksPort = _userConfigSettings.SocksPort;
                    TcpIpConnection.SetSocksVersion(_userConfigSettings.SocksVersion);

                    SupportUploadLogger.Log("MainForm.MainForm — creating ConnectionMaster...");
                    _connectionMaster = new ConnectionMaster();
                    _connectionMaster.LoginManager.VendorId = _appNameInternal;
                    
                    GuiEnvironment.Add("", _connectionMaster);
                    _connectionMaster.PingManager.PingUpdate += PingManager_PingUpdate;
                    // UpgradeInfo gets the same SendManager that is later kept in _sendManager.
                    // Its NewInfoAvailable event is wired to CheckVersionNow right after
                    // construction.
                    _upgradeInfo = new UpgradeInfo(this, _connectionMaster.SendManager, _appConfig);
             
                    _upgradeInfo.NewInfoAvailable += CheckVersionNow;

                    SupportUploadLogger.Log("MainForm.MainForm — calling InitializeComponent...");
                    
                    // Designer controls such as menuStrip1, tickPanel and the menu items are
                    // created here, so any code that touches them must stay below this call.
                    InitializeComponent();

                    menuStrip1.CanOverflow = true;

                    // In the _optimaBuild case, the welcome screen item, the update-check item and
                    // a separator are hidden.
                    if (_optimaBuild)
                    {
                        this.welcomeScreenToolStripMenuItem.Visible = false;
                        this.toolStripSeparator2.Visible = false;
                        this.checkForUpdatesToolStripMenuItem.Visible = false;
                    }

                    // Create Control.Handle to prevent race condition where control is first accessed from threadpool
                    if (!this.IsHandleCreated)
                    {
                        SupportUploadLogger.Log("MainForm.MainForm — Handle not found, calling CreateHandle() ...");
                        // Without a handle, InvokeRequired reports false on other threads, so
                        // calls marshalled through this form would run on the calling thread
                        // instead of being queued to the UI thread.
                        this.CreateHandle();
                    }

                    // Mute option loaded from the user settings.
                    GuiEnvironment.MuteSounds = _userConfigSettings.MuteSounds;
                    // The mute menu icon mirrors the loaded setting: speaker_mute when muted,
                    // speaker otherwise.
                    if (GuiEnvironment.MuteSounds)
                    {
                        muteSoundMenuItem.Image = Properties.Resources.speaker_mute;
                    }
                    else
                    {
                        muteSoundMenuItem.Image = Properties.Resources.speaker;
                    }
                    // Set the minimum time between surfing windows
                    GuiEnvironment.timeBetweenSurfs = XmlHelper.Property(XmlHelper.Node(GuiEnvironment.XmlConfig, "MSEC_BETWEEN_SURFS"), "VALUE", 9000);

                    // Set the number of items that will cycle per window.
                    GuiEnvironment.surfingItemsPerWindow = XmlHelper.Property(XmlHelper.Node(GuiEnvironment.XmlConfig, "SURFING_ITEMS_PER_WINDOW"), "VALUE", 3);

                    // Set the enabled status of the surfManager instance
                    SurfManager.Instance().Enabled =_userConfigSettings.SurfingEnabled;

                    // Override function for the surfManager
                    GuiEnvironment.UpdateSurfingStatus = UpdateSurfingStatus;

                    // Should the surfing manager actually be running thread. 
                    UpdateSurfingStatus(false, 0);

                    // Set the web link settings
                    GuiEnvironment.WebLinkSettings = _userConfigSettings.WebLinkSettings;

                    // Set the alert settings
                    GuiEnvironment.LimitAlertAfterHours = _userConfigSettings.LimitAlertAfterHours;
                    // The private-list warning switch is paired with WarnOnPrivateListMessage,
                    // which was set earlier from DEFAULT_PRIVATE_LIST_WARNING_MESSAGE.
                    GuiEnvironment.WarnOnPrivateList = _userConfigSettings.WarnOnPrivateList;

                    GuiEnvironment.RecentSymbolLists = _userConfigSettings.RecentSymbolLists;

                    // Give the window a default Icon
                    GuiEnvironment.DefaultIcon.SetIcon(this, true);

                    GuiEnvironment.ExcludedNewsSources = SetExcludedNewsSources();

                    // The account status is not loaded at first, so simply show "Connecting..."
                    accountStatusToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig, "ACCOUNT_MENU"), "PHRASES"), "STATUS_NOT_CONNECTED"), "TEXT", "***");
                    // Red marks the not-connected state. The text falls back to *** when the
                    // STATUS_NOT_CONNECTED phrase is missing.
                    accountStatusToolStripMenuItem.ForeColor = Color.Red;
                    this.accountExpirationToolStripMenuItem.Visible = false;
                // Dock is set to None so the four-side Anchor applies, because WinForms ignores
                // Anchor on a docked control. Zero margin lets the panel fill its cell.
                tickPanel.Dock = System.Windows.Forms.DockStyle.None;
                tickPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
                tickPanel.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
                // tickPanel is added to cell (0,0) of the table layout by hand and stretched by its
                // anchors.
                tableLayoutPanel1.Controls.Add(tickPanel, 0, 0);

                    // The colour was set to Red just above, so this comparison is false at startup
                    // and the tick panel starts in the not-good state.
                    tickPanel.SetCurrentAccountStatusIsGood(accountStatusToolStripMenuItem.ForeColor == Color.Green);
                    _connectionMaster.LoginManager.AccountStatusUpdate += _LoginManager_AccountStatus;
                    _connectionMaster.LoginManager.UserNotificationsUpdate += UserNotificationsHandler;

                    SupportUploadLogger.Log("MainForm.MainForm — calling FindSavedConnection() ...");
                    _connectionHelper = new ConnectionHelper(_userConfigSettings,_appConfig);
                    // The saved connection factory is installed before any login attempt, so the
                    // auto-login below runs through the factory chosen from the user settings and
                    // app config.
                    _connectionMaster.ConnectionBase.ConnectionFactory = _connectionHelper.FindSavedConnection();
                    //beginInvoke and workaround for 32-bit and 4k screens

                    SupportUploadLogger.Log("MainForm.MainForm — creating 4K workaround pre-init browser...");
                    // The browser is requested before the login windows open. If the returned
                    // browser is not valid, it is neither added nor loaded and no timer is
                    // created.
                    _webBrowser = BrowserManager.RequestChromiumWebBrowser("https://www.google.com");
                    
                    if (ChromiumBrowserExtension.IsValidWebBrowser(_webBrowser))
                    {
                        Controls.Add(_webBrowser);
                        // The initialization handler is attached before Load is called, so it is
                        // in place when the browser reports that it is initialized.
                        _webBrowser.IsBrowserInitializedChanged += OnIsBrowserInitializedChanged;
                        _webBrowser.Load("https://www.google.com");
                        CreateWebBrowserTimer();
                    }


                    // When Lightspeed is enabled, this whole block is skipped: no auto-login, no
                    // image preloading and no login window.
                    if (!_lightSpeedEnabled)
                    {
                        loginWithStatus = LoginWindow.getLoginWithApp();
                        SupportUploadLogger.Log($"MainForm.MainForm — calling LoginWindow.AutoLogin (loginWithStatus={loginWithStatus})...");
                        // notAutoLogging is the negation of AutoLogin's result. Image preloading
                        // runs whatever that result is.
                        bool notAutoLogging = !LoginWindow.AutoLogin(_connectionMaster, _userConfigSettings);
                        ConfigWindow.PreloadImages(_connectionMaster);


                        // The login window opens only for ELDELIO logins that could not auto-login.
                        // A successful ELDELIO auto-login just records the username for the
                        // marketing query string.
                        if (notAutoLogging && loginWithStatus == Logins.ELDELIO)
                        {
                            SupportUploadLogger.Log("MainForm.MainForm — calling openLoginWindow() ...");
                            openLoginWindow(_badCredentials);
                            

                        }

                        else if (loginWithStatus == Logins.ELDELIO)
                        {
                            // Produces "?username=NAME&" with the stored name inserted as-is,
                            // without URL encoding.
                            GuiEnvironment.UserMarketingData = "?username=" + _userConfigSettings.Username + "&";
                        }

                        else if (loginWithStatus == Logins.NONE)
                        {
                            // For Logins.NONE, a LoginWindow is shown modally with this form as
                            // owner, pausing construction until it closes. Dispose is needed
                            // because a form shown with ShowDialog is not disposed when it closes.
                            // Any other loginWithStatus value opens nothing here.
                            LoginWindow overrideLoginWithWindow = new LoginWindow(_connectionMaster, _userConfigSettings, _appConfig, false);
                            overrideLoginWithWindow.ShowDialog(this);
                            overrideLoginWithWindow.Dispose();
                        }

                        
                        
                    }

                    SupportUploadLogger.Log("MainForm.MainForm — Initialize tickPanel connection ...");
                    
                    // The tick panel is connected after the login step above, whether or not that
                    // step logged in.
                    tickPanel.InitializeConnection(_connectionMaster);
                    tickPanel.MouseDoubleClick += tickPanel_MouseDoubleClick;
                    tickPanel.setLightSpeedStatus(_lightSpeedEnabled);
                    SetAiPositionSizingSettings();
                    SetMMPositionSizingSettings();

                    SupportUploadLogger.Log("MainForm.MainForm — creating Options dialog...");
                    

                    _optionsDialog = new Options(_connectionMaster, _connectionHelper, _userConfigSettings, _upgradeInfo);


                    SupportUploadLogger.Log("MainForm.MainForm — creating SymbolListsCacheManager and SymbolListForm...");
                    // The cache manager is added to Controls, so it lives in this form's control
                    // tree.
                    _symbolListsCacheManager = GuiEnvironment.GetSymbolListsCacheManager(_connectionMaster);
                    
                    this.Controls.Add(_symbolListsCacheManager);

                    // The restore rules below dereference GuiEnvironment.symbolListForm, so it
                    // must be set by this point.
                    CreateSymbolListForm();

                    // The limit-alert cap is 500 when MAX_LIMIT_ALERTS is absent.
                    GuiEnvironment.MaxLimitAlerts = XmlHelper.Property(XmlHelper.Node(GuiEnvironment.XmlConfig, "MAX_LIMIT_ALERTS"), "VALUE", 500);
                    GuiEnvironment.OnDefaultTradeSizeUpdated = OnDefaultTradeSizeUpdated;

                    SupportUploadLogger.Log("MainForm.MainForm — initializing chart global settings and registering layouts...");
                    // Window types register their layouts here, before the restore rules are added
                    // and before any layout is restored.
                    ChartGlobalSettings.Initialize();
                    AlertForm.RegisterLayout();
                    TopListForm.RegisterLayout();
                    MultiStrategy.RegisterLayout();
                    OddsMakerResults.RegisterLayout();
                    CompareCount.RegisterLayout();
                    WebLink.RegisterLayout();
                    WelcomeScreen.RegisterLayout();
                    ChannelBarForm.RegisterLayout();
                    Charts.RegisterLayout();
                    CyleNia.EldeLioGUI.LimitAlerts.LimitAlertsGrid.RegisterLayout();
                    CyleNia.EldeLioGUI.LimitAlerts.LimitAlertsForm.RegisterLayout();
                    EnhancedSingleStockDockWindow.RegisterLayout();
                    RealTimeStockRaceForm.RegisterLayout();
                    AIAssistantForm.RegisterLayout();

                    // A restore rule maps a form-type key to the method that rebuilds that window.
                    // SpecialSaveLayout subscribers add their own state when a layout is saved.
                    // The main form, the symbol list window and external linking each use this
                    // pair.
                    _layoutManager.AddRestoreRule(FORM_TYPE, RestoreLayout);
                    _layoutManager.SpecialSaveLayout += SaveLayout;
                    _layoutManager.AddRestoreRule("SYMBOL_LIST_WINDOW", new RestoreLayout(GuiEnvironment.symbolListForm.RestoreLayout));
                    _layoutManager.SpecialSaveLayout += GuiEnvironment.symbolListForm.SaveLayout;

                    /*[TI-13663]*/
                    _aiAssistantLaunchGate = new AiAssistantLaunchGate(this, AutoLaunchAiAssistant);
                    // The launch gate is built just above with AutoLaunchAiAssistant, and
                    // layout-restore completion is then handled by
                    // _layoutManager_LayoutRestoreComplete.
                    _layoutManager.LayoutRestoreComplete += _layoutManager_LayoutRestoreComplete;

                    SupportUploadLogger.Log("MainForm.MainForm — done chart global settings and registering layouts...");
                    
                    GuiEnvironment.externalLinking = new ExternalLinking(_appConfig);
                    // External links are set up from the app config first and then loaded from the
                    // links saved in the user settings.
                    GuiEnvironment.externalLinking.ExternalLinksFromXml(_userConfigSettings.ExternalLinks);
                GuiEnvironment.QuoteFeedManager = new QuoteFeedManager();

                    SupportUploadLogger.Log("MainForm.MainForm — showing splash screen...");
                    // The splash screen is created from the SPLASH_SCREEN config node, after the
                    // login step has run.
                    Splash.CreateAndShow(XmlHelper.Node(_appConfig, "SPLASH_SCREEN"));
                    
                    _layoutManager.AddRestoreRule(ExternalLinking.FORM_TYPE, GuiEnvironment.externalLinking.RestoreLayout);
                    _layoutManager.SpecialSaveLayout += GuiEnvironment.externalLinking.SaveLayout;

                    
                    //
                    // Bring up the languages the user has access to
                    //
                    foreach (XmlElement XmlLang in XmlHelper.Enum(XmlHelper.Node(_appConfig, "LANGUAGES")))
                    {
                        String languageUser = XmlHelper.Property(XmlLang, "USER", null);
                        String languageInternal = XmlHelper.Property(XmlLang, "INTERNAL", null);
                        // An entry needs both USER and INTERNAL or it is skipped. Each item is
                        // inserted at index _languageMenuItems.Count, so entries stay in XML order
                        // ahead of any items already in the drop-down: the first goes to 0, the
                        // second to 1. The dictionary maps each item to its internal code.
                        if (null != languageUser && null != languageInternal)
                        {
                            ToolStripMenuItem languageMenuItem = new ToolStripMenuItem(languageUser);
                            languageMenuItem.Click += LanguageToolStripMenuItem_Click;                            
                            languageToolStripMenuItem.DropDown.Items.Insert(_languageMenuItems.Count, languageMenuItem);
                            _languageMenuItems[languageMenuItem] = languageInternal;
                        }
                    }

                    // The language menu and its separator are hidden however many languages were
                    // found, and the language is fixed to "en" just below. A failure in
                    // SetLanguage is ignored.
                    languageToolStripMenuItem.Visible = false;
                    languageToolStripSeparator.Visible = false;

                    try
                    {
                        SetLanguage("en");
                        SupportUploadLogger.Log("MainForm.MainForm — done SetLanguage...");
                    }
                    catch
                    {
                        // ignored
                    }


                    SetOddsMakerSettings();
                    SupportUploadLogger.Log("MainForm.MainForm — done SetOddsMakerSettings...");
                    SetCommonSymbolListCodes();
                    SupportUploadLogger.Log("MainForm.MainForm — done SetCommonSymbolListCodes...");

                    GuiEnvironment.OddsMakerColumnConfigType = _userConfigSettings.OddsMakerColumnConfigType;


                    // CultureChanged runs once the language, odds maker settings and symbol list
                    // codes above are in place.
                    CultureChanged();

                    SetDefaultChartSettings();


                    // IsDemo is read at this point, after the login step, and copied into the
                    // static demo flags of Charts and LimitAlertsForm.
                    Charts.InDemoMode = _connectionMaster.LoginManager.IsDemo;
                    CyleNia.EldeLioGUI.LimitAlerts.LimitAlertsForm.inDemoMode = _connectionMaster.LoginManager.IsDemo;

                    SupportUploadLogger.Log("MainForm.MainForm — loading extensions...");
                    ExtensionHelper extensionHelper = new ExtensionHelper(this, GuiEnvironment.DevelopmentMode);

                    //MainInit macro
                     foreach (IMainInit extension in extensionHelper.GetExtensions<IMainInit>())
                     {
                        // Each extension has its own try, so one failing MainInit is logged and
                        // the remaining extensions still run.
                        try
                        {
                            SupportUploadLogger.Log(string.Format("MainForm.MainForm — calling MainInit for {0}...", extension.GetType().FullName));
                            extension.MainInit();
                        }
                        catch (System.Exception E)
                        {
                            SupportUploadLogger.LogError(string.Format("MainForm.MainForm — MainInit failed for {0}", extension.GetType().FullName), E);
                        }
                     }
                     SupportUploadLogger.Log("MainForm.MainForm — all extensions initialized");

                     //RowData macro
                     try
                     {
                         // Save the interface to the static GuiEnvironment
                         foreach (IRowDataExtension extension in extensionHelper.GetExtensions<IRowDataExtension>())
                             GuiEnvironment.RowDataExtensions.Add(extension);

                     }
                     catch (System.Exception E)
                     {
                         // The whole RowData loop shares one try. An exception stops further
                         // registration, extensions added before it stay in RowDataExtensions, and
                         // the exception itself is discarded.
                         E.ToString();
                     }


                    SupportUploadLogger.Log("MainForm.MainForm — calling GetUserChannelsFromServer...");
                    GetUserChannelsFromServer();
                    _defaultLayout = GetDataDirectory() + "\\DEFAULT_LAYOUT.LTI";

                    _phrases = XmlHelper.Node(XmlHelper.Node(_appConfig, "ACCOUNT_MENU"), "PHRASES");
                    // _mainName keeps the designer title without the demo disclaimer. In demo mode
                    // the DISCLAIMER phrase, or *** when it is missing, is appended directly with
                    // no separator. Saving to the cloud is disabled while loading stays enabled.
                    _mainName = this.Text;
                    StringBuilder nameBuilder = new StringBuilder();
                    nameBuilder.Append(_mainName);
                    if (_connectionMaster.LoginManager.IsDemo)
                    {
                        nameBuilder.Append(XmlHelper.PropertyForCulture(XmlHelper.Node(_phrases, "DISCLAIMER"), "TEXT", "***"));
                        this.saveToCloudToolStripMenuItem.Enabled = false;
                        this.loadFromCloudToolStripMenuItem.Enabled = true;
                    }
                    this.Text = nameBuilder.ToString();

                    SupportUploadLogger.Log("MainForm.MainForm — calling RequestVersionInfo...");
                    RequestVersionInfo();
                    // HiddenForm receives this form and is made visible. No field keeps a
                    // reference to it.
                    HiddenForm newHidden = new HiddenForm(this);
                    newHidden.Visible = true;

                    _optionsDialog.setGridLines();

                    // The font manager starts from DEFAULT_FONT_SIZE, selectTheFont then applies
                    // the font, and the saved window size is applied after that.
                    _fontManager = new FontManager(this, (float)DEFAULT_FONT_SIZE);
                    selectTheFont();
                    Size = _userConfigSettings.Size;
                    _sendManager = _connectionMaster.SendManager;
                    SupportUploadLogger.Log("MainForm.MainForm — initializing timers...");

                    CreateRobotAuthorizationTimer();
                    CreateGlobalSettingsTimer();
             SupportUploadLogger.Log("MainForm.MainForm — done initialized timers...");

                    _lastWindowState = WindowState;
                    // timerLightspeed is stopped here whether or not Lightspeed is enabled.
                    timerLightspeed.Stop();
                    GuiEnvironment.SnapToGrid = _userConfigSettings.SnapToGrid;
                    SetSnapToGrid(GuiEnvironment.SnapToGrid);
                    GuiEnvironment.SmallConfigWindow = _userConfigSettings.UseSmallConfigWindow;
                    // The config window style is chosen once at startup by swapping the static
                    // DefaultFactory.
                    if (_userConfigSettings.UseSmallConfigWindow)
                        ConfigWindowWrapper.DefaultFactory = SmallConfigWindowWrapper.Factory;
                    else
                        ConfigWindowWrapper.DefaultFactory = TraditionalConfigWindowWrapper.Factory;
                    GuiEnvironment.CSVLogger = _userConfigSettings.CSVLogger;
                    ConfigWindow.OnAdvancedConfigWinChanged += AdvancedWinConfig;
                    try
                    {
                        // Both caches share one try. If restoring the annotation cache throws, the
                        // drawing-tools cache is not restored either. Each cache is restored only
                        // when its file exists.
                        var fileName = GetAnnotationCacheFileName();
                        if (System.IO.File.Exists(fileName))
                        {
                            var restoreBase64 = GetAnnotationCacheData();
                            GuiEnvironment.ChartAnnotationCache.Restore(restoreBase64);
                        }
                        fileName = GetBrowserChartDrawingToolsCacheFileName();
                        if (System.IO.File.Exists(fileName))
                        {
                            var restoreBase64 = GetBrowserChartDrawingToolsCacheData();
                            GuiEnvironment.BrowserChartDrawingToolsCache.Restore(restoreBase64);
                        }
                    }
                    catch
                    { }

                    // Set menu hide/show UI updates
                    menuStrip1.OverflowButton.DropDownOpened += OverflowButton_DropDownOpened;

                    // The toolbar indices start hidden. The shared IndexManager gets the
                    // connection and the event handler before SubscribeToUpdates is called.
                    ToolBarIndicesVisible(false);
                    _iManager = IndexManager.Instance;
                    _iManager.setConnectionMaster(_connectionMaster);
                    _iManager.receiveIndexEvent += IndexManager_ReceiveIndexEvent;
                    _iManager.SubscribeToUpdates();
                    SupportUploadLogger.Log("MainForm.MainForm — requesting holidays...");
                    GetHolidays();
                    // The connection is also stored in a static on MainDockForm.
                    MainDockForm.ConnectionMaster = _connectionMaster;
                    
                    SupportUploadLogger.Log("MainForm.MainForm — loading symbol linking channels...");
                    SymbolLinkChannels.LoadChannels();

                    SupportUploadLogger.Log($"MainForm.MainForm — setting up user notifications control (enabled={_showUserNotificationsControl})...");
                    // When the notifications control is disabled, its menu item is hidden so the
                    // feature cannot be opened.
                    if (_showUserNotificationsControl)
                    {
                        _userNotificationsControl = new UserNotificationsControl(this, _connectionMaster);
                        AddUserNotificationControl(_userNotificationsControl);
                    }
                    else
                    {
                        userNotificationsToolStripMenuItem.Visible = false;
                    }

                    //Realtime Stock Race
                    SupportUploadLogger.Log("MainForm.MainForm — registering OpenRealTimeStockRace delegate...");
                    // These delegates let code that only holds GuiEnvironment open the stock race
                    // and options windows through this form. Each lambda forwards its arguments
                    // unchanged.
                    CyleNia.EldeLioGUI.GuiEnvironment.OpenRealTimeStockRace = (bool ignoreClipboard, bool showConfigWindow, bool showRaceSetup, string config, TopListSortType initialSortType, string initialSortOnColumnWireName, string initialBasedOnColumnWireName, Form parentForm) =>
                    {
                        ShowRealTimeStockRaceForm(ignoreClipboard, showConfigWindow, showRaceSetup, config, initialSortType, initialSortOnColumnWireName, initialBasedOnColumnWireName, parentForm);
                    };
                    
                    //Options Form 
                    SupportUploadLogger.Log("MainForm.MainForm — registering ShowOptionsForm delegate...");
                    CyleNia.EldeLioGUI.GuiEnvironment.ShowOptionsForm = (Form parentForm, string tabName, string subTabName) =>
                        {
                            ShowOptionsForm(parentForm, tabName, subTabName);
                        };
                    
                    //TI-13184 - Get Launch Ai Assistant settings on application start
                    GuiEnvironment.GetLaunchAiAssistantOnStart = () => _userConfigSettings.LaunchAiAssistantOnStart;
                    // Each setter writes the value and saves the user settings immediately, so the
                    // change is stored without waiting for shutdown.
                    GuiEnvironment.SetLaunchAiAssistantOnStart = (value) => { _userConfigSettings.LaunchAiAssistantOnStart = value; _userConfigSettings.Save(); };

                    //TI-13188 - EldeLio onboarding display toggle
                    GuiEnvironment.GetDisplayEldeLioOnboarding = () => _userConfigSettings.DisplayEldeLioOnboarding;
                    GuiEnvironment.SetDisplayEldeLioOnboarding = (value) => { _userConfigSettings.DisplayEldeLioOnboarding = value; _userConfigSettings.Save(); };

                    //TI-13663 - Resolution-guided onboarding (prompt 1/2 only)
                    GuiEnvironment.GetAiAssistantLaunchCount = () => _userConfigSettings.AiAssistantLaunchCount;
                    // The next count comes from AiAssistantOnboardingPolicy.NextLaunchCount rather
                    // than a plain increment, and the settings are saved right after.
                    GuiEnvironment.RecordAiAssistantLaunch = () => { _userConfigSettings.AiAssistantLaunchCount = AiAssistantOnboardingPolicy.NextLaunchCount(_userConfigSettings.AiAssistantLaunchCount); _userConfigSettings.Save(); };
                    
                    SupportUploadLogger.Log("MainForm.MainForm — constructor complete");
                }

    }
}
