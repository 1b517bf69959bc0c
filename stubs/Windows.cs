// Stand-in for the maker's GUI library windows and controls (CyleNia.EldeLioGUI and sub-namespaces, CyleNia.EldeLioSpeechManager).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using CyleNia.EldeLioData;
using CyleNia.EldeLioData.Interfaces;

namespace CyleNia.EldeLioGUI
{
    public class WindowIconCache
    {
        public Image MenuImage { get; set; } = new Bitmap(16, 16);
    }

    public class SymbolListsCacheManager : Control
    {
        public SymbolListsCacheManager(IConnectionMaster connectionMaster = null)
        {
            Visible = false;
        }
    }

    public class TickPanel : UserControl
    {
        private IConnectionMaster _connectionMaster;
        private bool _accountStatusIsGood, _lightSpeedStatus;

        public void InitializeConnection(IConnectionMaster connectionMaster)
        {
            _connectionMaster = connectionMaster;
        }

        public void MakeHardReset()
        {
            _connectionMaster?.LoginManager.HardReset();
        }

        public void SetCurrentAccountStatusIsGood(bool good)
        {
            _accountStatusIsGood = good;
        }

        public void setLightSpeedStatus(bool enabled)
        {
            _lightSpeedStatus = enabled;
        }
    }

    public class FormSnapper : Component
    {
        public FormSnapper()
        {
        }

        public FormSnapper(IContainer container)
        {
            container?.Add(this);
        }

        public bool Enabled { get; set; }
        public int Win10HeightAdjustment { get; set; }
        public int Win10WidthAdjustment { get; set; }
    }

    public class AlertForm : StandInWindow
    {
        public static WindowIconCache WindowIconCache { get; } = new WindowIconCache();

        public AlertForm(IConnectionMaster connectionMaster, string config) : base("Alert Window", config)
        {
        }

        public static void RegisterLayout()
        {
            Register("ALERT_WINDOW", config => new AlertForm(MainDockForm.ConnectionMaster, config));
        }

        public void ToggleExtensionItems(bool show)
        {
        }
    }

    public class TopListForm : StandInWindow
    {
        public static WindowIconCache WindowIconCache { get; } = new WindowIconCache();

        public TopListForm(IConnectionMaster connectionMaster, string config) : base("Top List Window", config)
        {
        }

        public static void RegisterLayout()
        {
            Register("TOP_LIST_WINDOW", config => new TopListForm(MainDockForm.ConnectionMaster, config));
        }

        public void ToggleExtensionItems(bool show)
        {
        }
    }

    public class MultiStrategy : StandInWindow
    {
        public static WindowIconCache WindowIconCache { get; } = new WindowIconCache();

        public MultiStrategy(IConnectionMaster connectionMaster, string config = "") : base("Multi-Strategy Window", config)
        {
        }

        public static void RegisterLayout()
        {
            Register("MULTI_STRATEGY_WINDOW", config => new MultiStrategy(MainDockForm.ConnectionMaster, config));
        }
    }

    public class CompareCount : StandInWindow
    {
        public static WindowIconCache WindowIconCache { get; } = new WindowIconCache();
        private Settings _settings = Settings.DecentSample();

        public CompareCount(IConnectionMaster connectionMaster) : base("Compare Count", "")
        {
        }

        public static void RegisterLayout()
        {
            LayoutManager.Instance().AddRestoreRule("COMPARE_COUNT_WINDOW", (node, a, b, c, d, e, f) =>
            {
                CompareCount form = new CompareCount(MainDockForm.ConnectionMaster);
                form.Restore(node, a, b, c, d, e, f);
                form.Show();
            });
        }

        public Settings Settings
        {
            get { return _settings; }
            set { _settings = value ?? Settings.DecentSample(); UpdateChartDisplay(); }
        }

        public void Restore(XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID)
        {
            _settings.Load(description);
            UpdateChartDisplay();
        }

        public void UpdateChartDisplay()
        {
            Config = _settings.ToString();
        }
    }

    public class CompareCountConfig : StandInWindow
    {
        public CompareCountConfig(IConnectionMaster connectionMaster, Settings settings, bool isNew) : base("Compare Count Settings", settings?.ToString())
        {
            AddButtons(true);
        }
    }

    public class OddsMakerResults : StandInWindow
    {
        public OddsMakerResults(string config) : base("OddsMaker Results", config)
        {
        }

        public static void RegisterLayout()
        {
            Register("ODDSMAKER_RESULTS", config => new OddsMakerResults(config));
        }
    }

    public class WebLink : StandInWindow
    {
        public WebLink(string url) : base("Web Link", url)
        {
        }

        public static void RegisterLayout()
        {
            Register("WEB_LINK", url => new WebLink(url));
        }

        public static string GetWebLinkSettings()
        {
            return GuiEnvironment.WebLinkSettings;
        }
    }

    public class WelcomeScreen : StandInWindow
    {
        public WelcomeScreen(bool fromMenu, string url, Form parent = null) : base("Welcome Screen", url)
        {
        }

        public static void RegisterLayout()
        {
            Register("WELCOME_SCREEN", url => new WelcomeScreen(false, url));
        }
    }

    public class ChannelBarForm : StandInWindow
    {
        public ChannelBarForm(bool fromMenu, string url, Form parent = null) : base("Channel Bar", url)
        {
        }

        public bool DockPanelMode { get; set; }
        public bool Docked { get; set; }

        public static void RegisterLayout()
        {
            Register("CHANNEL_BAR", url => new ChannelBarForm(false, url));
        }
    }

    public class Charts : StandInWindow
    {
        public static bool InDemoMode;
        public static WindowIconCache WindowIconCache { get; } = new WindowIconCache();
        private static XmlNode _defaultSettings;

        public Charts(string symbol) : base("Chart", symbol)
        {
        }

        public static void RegisterLayout()
        {
            Register("CHART", symbol => new Charts(symbol));
        }

        public static void OpenNewCharts(string symbol, bool openInDockWindow, string dockPanelName, string dockPanelTitle, string dockPanelID)
        {
            new Charts(symbol).Show();
        }

        public static void SetDefaultChartSettings(XmlNode settings)
        {
            _defaultSettings = settings;
        }

        public static void VerifyOpenCharts()
        {
        }

        public void SyncDefaultTradeSizeWithOptions()
        {
        }
    }

    public class ExternalLinking : StandInWindow
    {
        public const string FORM_TYPE = "EXTERNAL_LINKING";
        public static WindowIconCache WindowIconCache { get; } = new WindowIconCache();

        public ExternalLinking(List<XmlNode> appConfig) : base("External Linking", "")
        {
        }

        public void ExternalLinksFromXml(string links)
        {
            Config = links;
        }

        public string ExternalLinksToXml()
        {
            return Config;
        }

        public void RestoreLayout(XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID)
        {
        }

        public void SaveLayout(XmlNode parent)
        {
        }

        public void UpdateIBAPITimeout()
        {
        }

        public void CloseLinkToIB()
        {
        }
    }

    public class SymbolListForm : StandInWindow, IFont
    {
        public static WindowIconCache WindowIconCache { get; } = new WindowIconCache();
        private readonly IConnectionMaster _connectionMaster;
        private readonly SymbolListsCacheManager _cacheManager;

        public SymbolListForm(IConnectionMaster connectionMaster, SymbolListsCacheManager cacheManager) : base("Symbol Lists", "")
        {
            _connectionMaster = connectionMaster;
            _cacheManager = cacheManager;
        }

        public event SymbolListFormCloseMinimizedHandler OnSymbolListFormCloseMinimized;

        public SymbolListForm CreateCopyFromRestoreBounds()
        {
            return new SymbolListForm(_connectionMaster, _cacheManager) { StartPosition = FormStartPosition.Manual, Bounds = RestoreBounds };
        }

        public void RestoreLayout(XmlNode description, bool ignorePosition, bool cascadePosition, bool dockPanelMode, string mainDockPanelName, string mainDockPanelTitle, string dockPanelID)
        {
        }

        public void SaveLayout(XmlNode parent)
        {
        }

        public void selectTheFont()
        {
            if (GuiEnvironment.FontSettings != null)
                Font = GuiEnvironment.FontSettings;
        }

        // The program replaces a closed symbol list form through this event.
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            OnSymbolListFormCloseMinimized?.Invoke();
        }
    }

    public class OkForm : StandInWindow
    {
        public OkForm(string title, string message) : base(title, message)
        {
            AddButtons(false);
        }
    }

    public class WindowDocumentDock : StandInWindow
    {
        public WindowDocumentDock() : base("Document Dock", "")
        {
        }
    }

    public class MainDockForm : StandInWindow
    {
        public static IConnectionMaster ConnectionMaster;

        public MainDockForm(string name, string title) : base(title, "")
        {
            Name = name;
        }

        public IEnumerable<Form> ChildForms { get; } = new List<Form>();

        public void MinimizeRestoreCharts(bool minimize)
        {
        }

        public void ChangeWindowTitle()
        {
        }
    }

    public class SymbolLinkingChannelsForm : StandInWindow
    {
        public SymbolLinkingChannelsForm(Form owner) : base("Symbol Linking Channels", "")
        {
            StartPosition = FormStartPosition.CenterParent;
            AddButtons(false);
        }
    }

    // Index symbol on the menu strip; clicks on its label count as clicks on the panel.
    public class IndexPanel : UserControl
    {
        private readonly string _symbol;

        public IndexPanel(string symbol)
        {
            _symbol = symbol;
            Label label = new Label { Text = symbol, AutoSize = true, Dock = DockStyle.Fill };
            label.Click += (s, e) => OnClick(e);
            label.MouseDoubleClick += (s, e) => OnMouseDoubleClick(e);
            Controls.Add(label);
            Size = new Size(60, 20);
        }

        public string GetSymbol()
        {
            return _symbol;
        }
    }

    public class BrokeragePlusStartPanel : UserControl
    {
        public event EventHandler ClickLive, ClickSim;

        public BrokeragePlusStartPanel()
        {
            Button live = new Button { Text = "Live", Dock = DockStyle.Left, Width = 50 };
            Button sim = new Button { Text = "Sim", Dock = DockStyle.Left, Width = 50 };
            live.Click += (s, e) => ClickLive?.Invoke(this, e);
            sim.Click += (s, e) => ClickSim?.Invoke(this, e);
            Controls.Add(sim);
            Controls.Add(live);
            Size = new Size(100, 22);
        }
    }
}

namespace CyleNia.EldeLioGUI.Surfer
{
    public class SurfManager
    {
        private static readonly SurfManager _instance = new SurfManager();

        public static SurfManager Instance()
        {
            return _instance;
        }

        public bool Enabled { get; set; }
        public bool IsRunning { get; private set; }

        public void Reset()
        {
            IsRunning = false;
        }

        public void Start(bool userRequested)
        {
            IsRunning = Enabled;
            GuiEnvironment.UpdateSurfingStatus?.Invoke(IsRunning, 0);
        }

        public void Stop(bool disable)
        {
            IsRunning = false;
            GuiEnvironment.UpdateSurfingStatus?.Invoke(false, 0);
        }
    }
}

namespace CyleNia.EldeLioGUI.AIAssistant
{
    public enum AIHelpType
    {
        CyleNiaTrade
    }

    public class AIAssistantForm : StandInWindow
    {
        public AIAssistantForm(AIHelpType helpType) : base("AI Assistant", helpType.ToString())
        {
        }

        public static void RegisterLayout()
        {
            Register("AI_ASSISTANT", config => new AIAssistantForm(AIHelpType.CyleNiaTrade));
        }

        public void StayInFrontWhileStartupLoads()
        {
            BringToFront();
        }
    }

    public static class AiAssistantAutoLaunchPolicy
    {
        public static bool ShouldAutoLaunch(int userId, bool launchOnStart, bool alreadyOpen)
        {
            return userId > 0 && launchOnStart && !alreadyOpen;
        }

        public static Point CenteredLocation(Rectangle workingArea, Size formSize)
        {
            return new Point(workingArea.Left + (workingArea.Width - formSize.Width) / 2, workingArea.Top + (workingArea.Height - formSize.Height) / 2);
        }
    }

    public static class AiAssistantOnboardingPolicy
    {
        public static int NextLaunchCount(int current)
        {
            return Math.Max(1, current + 1);
        }
    }

    // Launches once, after any pending server layout has settled, on the owner's UI thread.
    public class AiAssistantLaunchGate
    {
        private readonly Control _owner;
        private readonly Action _launch;
        private readonly object _lock = new object();
        private bool _pending, _wanted, _launched;

        public AiAssistantLaunchGate(Control owner, Action launch)
        {
            _owner = owner;
            _launch = launch;
        }

        public void Launch()
        {
            OpenIfReady("launch requested");
        }

        public void OpenIfReady(string reason)
        {
            lock (_lock)
            {
                if (_launched)
                    return;
                _wanted = true;
                if (_pending)
                    return;
                _launched = true;
            }
            Run(reason);
        }

        public void ServerLayoutRequested()
        {
            lock (_lock)
                _pending = true;
        }

        public void ServerLayoutSettled(string reason)
        {
            lock (_lock)
            {
                _pending = false;
                if (!_wanted || _launched)
                    return;
                _launched = true;
            }
            Run(reason);
        }

        private void Run(string reason)
        {
            SupportUploadLogger.Log("AiAssistantLaunchGate — launching: " + reason);
            if (_owner.InvokeRequired)
                _owner.BeginInvoke(_launch);
            else
                _launch();
        }
    }
}

namespace CyleNia.EldeLioGUI.RealTimeStockRace
{
    public class RealTimeStockRaceForm : StandInWindow
    {
        public RealTimeStockRaceForm(IConnectionMaster connectionMaster, string config, object symbols, object parent, object layout,
            TopListSortType? sortType, string sortOnWireName, string basedOnWireName)
            : base("Real-Time Stock Race", config + (sortType.HasValue ? Environment.NewLine + "Sort: " + sortType + " " + sortOnWireName + " " + basedOnWireName : ""))
        {
        }

        public static void RegisterLayout()
        {
            Register("REAL_TIME_STOCK_RACE", config => new RealTimeStockRaceForm(MainDockForm.ConnectionMaster, config, null, null, null, null, null, null));
        }
    }

    public class RaceLauncherForm : StandInWindow
    {
        public RaceLauncherForm(IConnectionMaster connectionMaster) : base("Real-Time Stock Race: cloud link", "")
        {
            Box.ReadOnly = false;
            AddButtons(true);
        }

        public string CloudLink
        {
            get { return Config.Trim(); }
        }
    }
}

namespace CyleNia.EldeLioGUI.EnhancedSingleStockWindow
{
    public class EnhancedSingleStockDockWindow : StandInWindow
    {
        public static WindowIconCache WindowIconCache { get; } = new WindowIconCache();

        public EnhancedSingleStockDockWindow(string symbol) : base("Single Stock", symbol)
        {
        }

        public static void RegisterLayout()
        {
            Register("SINGLE_STOCK", symbol => new EnhancedSingleStockDockWindow(symbol));
        }

        public static void OpenNewSingleStockWindow(string symbol, string config, bool openInDock, string dockPanelName, string dockPanelTitle, string dockPanelID)
        {
            new EnhancedSingleStockDockWindow(symbol).Show();
        }
    }
}

namespace CyleNia.EldeLioGUI.FormulaEditor
{
    public class FormulaEditor : StandInWindow
    {
        public static WindowIconCache WindowIconCache { get; } = new WindowIconCache();

        public FormulaEditor(IConnectionMaster connectionMaster) : base("Formula Editor", "")
        {
        }
    }
}

namespace CyleNia.EldeLioGUI.UserNotifications
{
    public class UserNotificationsControl : UserControl
    {
        private readonly Label _label = new Label { AutoSize = true, Dock = DockStyle.Fill };
        private IConnectionMaster _connectionMaster;

        public UserNotificationsControl(Form owner, IConnectionMaster connectionMaster)
        {
            _connectionMaster = connectionMaster;
            Controls.Add(_label);
            Size = new Size(160, 20);
        }

        public string UserName { get; set; }

        public void UpdateConnectionMaster(IConnectionMaster connectionMaster)
        {
            _connectionMaster = connectionMaster;
        }

        public void DisplayNotificationCount(int read, int unread, int requiresAcknowledgement)
        {
            _label.Text = unread + " unread, " + requiresAcknowledgement + " to acknowledge, " + read + " read";
        }
    }

    public class UserNotificationsForm : StandInWindow
    {
        public UserNotificationsForm(Form owner, IConnectionMaster connectionMaster) : base("User Notifications", "")
        {
            StartPosition = FormStartPosition.CenterParent;
            AddButtons(false);
        }
    }
}

namespace CyleNia.EldeLioGUI.Support
{
    public class ContactSupportForm : StandInWindow
    {
        public ContactSupportForm() : base("Contact Support", "")
        {
            AddButtons(false);
        }
    }
}

namespace CyleNia.EldeLioSpeechManager
{
    public class SpeechManager
    {
        public bool Mute { get; set; }

        public void ShowSpeechManagerForm()
        {
            new CyleNia.EldeLioGUI.StandInWindow("Speech Manager", Mute ? "Sounds are muted." : "Sounds are on.").Show();
        }
    }
}
