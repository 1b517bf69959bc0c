// Stand-in for the maker's GUI library windows and controls (CyleNia.EldeLioGUI and sub-namespaces, CyleNia.EldeLioSpeechManager).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.EldeLioData;
using CyleNia.EldeLioData.Interfaces;
using CyleNia.XML;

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

    public class AlertForm : GridWindow, ISaveLayout
    {
        public static WindowIconCache WindowIconCache { get; } = new WindowIconCache();

        public AlertForm(IConnectionMaster connectionMaster, string config) : base("Alert Window", config)
        {
        }

        public static void RegisterLayout()
        {
            Register("ALERT_WINDOW", config => new AlertForm(MainDockForm.ConnectionMaster, config));
        }
    }

    public class TopListForm : GridWindow, ISaveLayout
    {
        public static WindowIconCache WindowIconCache { get; } = new WindowIconCache();

        public TopListForm(IConnectionMaster connectionMaster, string config) : base("Top List Window", config)
        {
        }

        public static void RegisterLayout()
        {
            Register("TOP_LIST_WINDOW", config => new TopListForm(MainDockForm.ConnectionMaster, config));
        }
    }

    // Alert and top list windows: Clear All clears their data, and their extension items (the CSV
    // logger) follow the CSV logger setting.
    public class GridWindow : StandInWindow, IClearData
    {
        private readonly ToolStripMenuItem _csvLogger = new ToolStripMenuItem("Log to CSV...");
        private readonly Label _status = new Label { Name = "status", Dock = DockStyle.Bottom, Height = 20 };

        public GridWindow(string kind, string config) : base(kind, config)
        {
            (Box.ContextMenuStrip ?? (Box.ContextMenuStrip = new ContextMenuStrip())).Items.Add(_csvLogger);
            Controls.Add(_status);
            ToggleExtensionItems(GuiEnvironment.CSVLogger);
        }

        public void onClearData()
        {
            _status.Text = "Data cleared at " + DateTime.Now.ToLongTimeString();
        }

        public void ToggleExtensionItems(bool show)
        {
            _csvLogger.Available = show;
        }
    }

    public class MultiStrategy : StandInWindow, ISaveLayout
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

    public class CompareCount : StandInWindow, ISaveLayout
    {
        public static WindowIconCache WindowIconCache { get; } = new WindowIconCache();
        private Settings _settings = Settings.DecentSample();

        public CompareCount(IConnectionMaster connectionMaster) : base("Compare Count", "")
        {
        }

        public static void RegisterLayout()
        {
            Register<CompareCount>("COMPARE_COUNT_WINDOW", (node, a, b, c, d, e, f) =>
            {
                CompareCount form = new CompareCount(MainDockForm.ConnectionMaster);
                form.Restore(node, a, b, c, d, e, f);
                form.RestoreLayout(node, a, b, c, d, e, f);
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
            Box.ReadOnly = false;
            AddButtons(true).Click += (s, e) => settings.Config = Config;
        }
    }

    public class OddsMakerResults : StandInWindow, ISaveLayout
    {
        public OddsMakerResults(string config) : base("OddsMaker Results", config)
        {
        }

        public static void RegisterLayout()
        {
            Register("ODDSMAKER_RESULTS", config => new OddsMakerResults(config));
        }
    }

    public class WebLink : StandInWindow, ISaveLayout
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

    public class WelcomeScreen : StandInWindow, ISaveLayout
    {
        public WelcomeScreen(bool fromMenu, string url, Form parent = null) : base("Welcome Screen", url)
        {
        }

        public static void RegisterLayout()
        {
            Register("WELCOME_SCREEN", url => new WelcomeScreen(false, url));
        }
    }

    public class ChannelBarForm : StandInWindow, ISaveLayout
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

    public class Charts : StandInWindow, ISaveLayout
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

        // A new chart takes the symbol it is given, else the config of the default chart settings.
        public static void OpenNewCharts(string symbol, bool openInDockWindow, string dockPanelName, string dockPanelTitle, string dockPanelID)
        {
            Charts chart = new Charts(symbol ?? XmlHelper.Property(XmlHelper.Node(_defaultSettings, "WINDOW"), "CONFIG", ""));
            GuiEnvironment.SetWindowOpeningPosition(chart);
            chart.Show();
        }

        public static void SetDefaultChartSettings(XmlNode settings)
        {
            _defaultSettings = settings;
        }

        public static void VerifyOpenCharts()
        {
        }

        /// <summary>The default order quantity of the user settings when last synced.</summary>
        public decimal DefaultTradeSize { get; private set; }

        public void SyncDefaultTradeSizeWithOptions()
        {
            DefaultTradeSize = new ConfigSettings(GuiEnvironment.AppNameInternal).OEPDefaultOrderQuantity;
        }
    }

    public class ExternalLinking : StandInWindow
    {
        public const string FORM_TYPE = "EXTERNAL_LINKING";
        public static WindowIconCache WindowIconCache { get; } = new WindowIconCache();

        private readonly Label _sent = new Label { Name = "sent", Dock = DockStyle.Bottom, Height = 40 };

        // A symbol sent to the external connector goes to the program's one external linking form.
        static ExternalLinking()
        {
            GuiEnvironment.SymbolSentToExternalConnector += symbol => GuiEnvironment.externalLinking?.SendToLinks(symbol);
        }

        // The links, one per line, are edited in the box.
        public ExternalLinking(List<XmlNode> appConfig) : base("External Linking", "")
        {
            Box.ReadOnly = false;
            Controls.Add(_sent);
        }

        private IEnumerable<string> Links
        {
            get { return Config.Split('\r', '\n').Select(link => link.Trim()).Where(link => link != ""); }
        }

        private void SendToLinks(string symbol)
        {
            _sent.Text = symbol + " sent to: " + string.Join(", ", Links);
        }

        // <EXTERNAL_LINKS><LINK TARGET="..."/>...</EXTERNAL_LINKS>
        public void ExternalLinksFromXml(string links)
        {
            XmlDocument doc = XmlHelper.Get(System.Text.Encoding.UTF8.GetBytes(links ?? ""));
            IEnumerable<XmlElement> saved = doc?.DocumentElement?.SelectNodes("LINK")?.OfType<XmlElement>() ?? Enumerable.Empty<XmlElement>();
            Config = string.Join(Environment.NewLine, saved.Select(link => link.GetAttribute("TARGET")));
        }

        public string ExternalLinksToXml()
        {
            XmlDocument doc = new XmlDocument();
            XmlNode root = XmlHelper.NewNode(doc, "EXTERNAL_LINKS");
            foreach (string link in Links)
                XmlHelper.SetProperty(XmlHelper.NewNode(root, "LINK"), "TARGET", link);
            return doc.OuterXml;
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
            // As wide as its symbol in the current font, so the top bar places each one whole.
            Label label = new Label { Text = symbol, AutoSize = true };
            label.Click += (s, e) => OnClick(e);
            label.MouseDoubleClick += (s, e) => OnMouseDoubleClick(e);
            Controls.Add(label);
            Size = label.PreferredSize;
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            Size = Controls[0].PreferredSize;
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
    // Idea Surfing: while running, brings the open windows to the front one after another, every
    // GuiEnvironment.timeBetweenSurfs milliseconds; its state goes out through UpdateSurfingStatus.
    public class SurfManager
    {
        private static readonly SurfManager _instance = new SurfManager();
        private Timer _timer;
        private int _next;

        public static SurfManager Instance()
        {
            return _instance;
        }

        public bool Enabled { get; set; }
        public bool IsRunning { get; private set; }

        // Starts the round of windows again.
        public void Reset()
        {
            _next = 0;
        }

        public void Start(bool userRequested)
        {
            _timer?.Dispose();
            _timer = null;
            IsRunning = Enabled;
            if (IsRunning)
            {
                _timer = new Timer { Interval = Math.Max(1000, GuiEnvironment.timeBetweenSurfs) };
                _timer.Tick += (s, e) => Surf();
                _timer.Start();
            }
            GuiEnvironment.UpdateSurfingStatus?.Invoke(IsRunning, 0);
        }

        public void Stop(bool disable)
        {
            _timer?.Dispose();
            _timer = null;
            IsRunning = false;
            if (disable)
                Enabled = false;
            GuiEnvironment.UpdateSurfingStatus?.Invoke(false, 0);
        }

        private void Surf()
        {
            List<StandInWindow> windows = Application.OpenForms.OfType<StandInWindow>().Where(form => form.Visible && !form.Modal).ToList();
            if (windows.Count > 0)
                windows[_next++ % windows.Count].BringToFront();
        }
    }
}

namespace CyleNia.EldeLioGUI.AIAssistant
{
    public enum AIHelpType
    {
        CyleNiaTrade
    }

    public class AIAssistantForm : StandInWindow, ISaveLayout
    {
        private readonly Label _launches = new Label { Name = "launches", Dock = DockStyle.Bottom, Height = 20 };

        // Each opening counts as a launch in the user settings; the start-up choices kept there are offered.
        public AIAssistantForm(AIHelpType helpType) : base("AI Assistant", helpType.ToString())
        {
            Controls.Add(_launches);
            AddChoice("launchOnStart", "Launch the AI Assistant at start", GuiEnvironment.GetLaunchAiAssistantOnStart, GuiEnvironment.SetLaunchAiAssistantOnStart);
            AddChoice("onboarding", "Show onboarding", GuiEnvironment.GetDisplayEldeLioOnboarding, GuiEnvironment.SetDisplayEldeLioOnboarding);
        }

        private void AddChoice(string name, string text, Func<bool> get, Action<bool> set)
        {
            CheckBox box = new CheckBox { Name = name, Text = text, Dock = DockStyle.Bottom, Checked = get?.Invoke() ?? false };
            box.CheckedChanged += (s, e) => set?.Invoke(box.Checked);
            Controls.Add(box);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            GuiEnvironment.RecordAiAssistantLaunch?.Invoke();
            _launches.Text = "Launches: " + (GuiEnvironment.GetAiAssistantLaunchCount?.Invoke() ?? 0);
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
    public class RealTimeStockRaceForm : StandInWindow, ISaveLayout
    {
        private readonly TopListSortType? _sortType;
        private readonly string _sortOnWireName, _basedOnWireName;

        // Shows the config, and below it the initial sort: type, column sorted on, column it is based on.
        public RealTimeStockRaceForm(IConnectionMaster connectionMaster, string config, object symbols, object parent, object layout,
            TopListSortType? sortType, string sortOnWireName, string basedOnWireName)
            : base("Real-Time Stock Race", config)
        {
            _sortType = sortType;
            _sortOnWireName = sortOnWireName;
            _basedOnWireName = basedOnWireName;
            Controls.Add(new Label { Name = "sort", Dock = DockStyle.Bottom, Height = 20, Text = "Sort: " + sortType + " " + sortOnWireName + " " + basedOnWireName });
        }

        public static void RegisterLayout()
        {
            Register<RealTimeStockRaceForm>("REAL_TIME_STOCK_RACE", (node, a, b, c, d, e, f) =>
            {
                bool sorted = Enum.TryParse(XmlHelper.Property(node, "INITIAL_SORTTYPE", ""), out TopListSortType sortType);
                new RealTimeStockRaceForm(MainDockForm.ConnectionMaster, XmlHelper.Property(node, "CONFIG", ""), null, null, null, sorted ? sortType : (TopListSortType?)null,
                    XmlHelper.Property(node, "INITIAL_SORTON_COLUMN_WIRENAME", ""), XmlHelper.Property(node, "INITIAL_BASEDON_COLUMN_WIRENAME", "")).RestoreLayout(node, a, b, c, d, e, f);
            });
        }

        // The initial sort, saved as the layout rule above reads it; a part not given is left out.
        protected override void SaveProperties(XmlNode node)
        {
            if (_sortType.HasValue)
                XmlHelper.SetProperty(node, "INITIAL_SORTTYPE", _sortType);
            if (!string.IsNullOrEmpty(_sortOnWireName))
                XmlHelper.SetProperty(node, "INITIAL_SORTON_COLUMN_WIRENAME", _sortOnWireName);
            if (!string.IsNullOrEmpty(_basedOnWireName))
                XmlHelper.SetProperty(node, "INITIAL_BASEDON_COLUMN_WIRENAME", _basedOnWireName);
        }
    }

    public class RaceLauncherForm : StandInWindow
    {
        // OK imports the race of a cloud link; New Race closes the launcher and starts a new race through the
        // program's own delegate: the race config window, then the race window with the default sort.
        public RaceLauncherForm(IConnectionMaster connectionMaster) : base("Real-Time Stock Race: cloud link", "")
        {
            Box.ReadOnly = false;
            Button newRace = new Button { Name = "newRace", Text = "New Race", DialogResult = DialogResult.Ignore };
            AddButtons(true).Parent.Controls.Add(newRace);
            FormClosed += (s, e) =>
            {
                if (DialogResult != DialogResult.Ignore)
                    return;
                Hide();
                GuiEnvironment.OpenRealTimeStockRace?.Invoke(true, true, false, null, TopListSortType.None, null, null, Owner);
            };
        }

        public string CloudLink
        {
            get { return Config.Trim(); }
        }
    }
}

namespace CyleNia.EldeLioGUI.EnhancedSingleStockWindow
{
    public class EnhancedSingleStockDockWindow : StandInWindow, ISaveLayout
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
            // Wide enough for the whole text (two-digit counts), since the top bar fixes its column to this width.
            Size = new Size(TextRenderer.MeasureText(Counts(99, 99, 99), Font).Width, 20);
        }

        public string UserName { get; set; }

        public void UpdateConnectionMaster(IConnectionMaster connectionMaster)
        {
            _connectionMaster = connectionMaster;
        }

        public void DisplayNotificationCount(int read, int unread, int requiresAcknowledgement)
        {
            _label.Text = Counts(read, unread, requiresAcknowledgement);
        }

        private static string Counts(int read, int unread, int requiresAcknowledgement)
        {
            return unread + " unread, " + requiresAcknowledgement + " to acknowledge, " + read + " read";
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
    // Speaks nothing here; keeps the mute state and shows it in its one form.
    public class SpeechManager
    {
        private CyleNia.EldeLioGUI.StandInWindow _form;

        public bool Mute { get; set; }

        public void ShowSpeechManagerForm()
        {
            if (_form == null || _form.IsDisposed)
                _form = new CyleNia.EldeLioGUI.StandInWindow("Speech Manager", "");
            _form.Config = Mute ? "Sounds are muted." : "Sounds are on.";
            _form.Show();
            _form.BringToFront();
        }
    }
}
