// Stand-in for the maker's shared GUI state (CyleNia.EldeLioGUI.GuiEnvironment) and its small helper types.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using CyleNia.EldeLioData;
using CyleNia.EldeLioData.Interfaces;
using CyleNia.EldeLioGUI.LimitAlerts;
using CyleNia.ServerConnection;
using CyleNia.XML;

namespace CyleNia.EldeLioGUI
{
    public static class GuiEnvironment
    {
        public class IndicesData
        {
            public string Symbol { get; set; }
            public bool Hidden { get; set; }
            public int Order { get; set; }
        }

        public const string DEFAULT_CONECCTION_HOST = "127.0.0.1";
        public const int DEFAULT_CONECCTION_PORT = 9070;
        public const string DEFAULT_FONT = "Microsoft Sans Serif";
        public const float DEFAULT_FONTSIZE = 8.25f;
        /// <summary>The OddsMaker trial count that means "subscribed".</summary>
        public const int SUBSCRIBED_ODDSMAKER_TRIALS = -1;

        public static bool DevelopmentMode;
        public static bool CefSharpVerboseLoggingEnabled;
        public static bool OPTIMA;
        public static bool SimpleFormatting;
        public static bool RunningWin10;
        public static bool MuteSounds;
        public static bool LimitAlertAfterHours;
        public static bool WarnOnPrivateList = true;
        public static bool SnapToGrid;
        public static bool SmallConfigWindow;
        public static bool CSVLogger;
        public static bool ShowMilitaryTime { get; private set; }
        public static bool CLICKED_CHARTS;
        public static bool CLICKED_MAIN_FORM_MENU;
        public static bool openInDockWindow;
        public static bool openRelativeToMainWindow;
        public static bool showDockedWindowInstructions = true;
        public static bool IntegrationSupportSingleClick;
        public static bool ReceivedGlobalSettings;
        public static bool LanguageChanged;
        public static bool SPC;
        public static bool MIBEVIO;
        public static bool QUADARO;
        public static bool DefaultLayoutOn;
        public static bool UserChannelListUpdateComplete;
        public static bool AlignSymbolPlusIconLeft = true;
        public static bool TwitterUseExternalComposer;

        public static string AppNameInternal = "";
        public static string CefSharpInitializedFailedErrorMessage = "";
        public static string CefSharpFeatureNotAvailableMessage = "";
        public static string WarnOnPrivateListMessage = "";
        public static string DataDirectory = "";
        public static string UserMarketingData = "";
        public static string DefaultLayoutCode = "";
        public static string DefaultLayoutFile = "";
        public static string MarketingLink = "";
        public static string BrokeragePlusMarketingLink = "";
        public static string ChannelDescriptionsLink = "";
        public static string MarketExploreLink = "";
        public static string TwitterAPIKey = "";
        public static string TwitterAPISecret = "";
        public static string DefaultAlertTemplate = "";
        public static string AlertWindowAlertTemplate = "";
        public static string PriceAlertAlertTemplate = "";
        public static string MultiStrategyWindowAlertTemplate = "";
        public static string StrategyTradeWindowAlertTemplate = "";
        public static string RBI_GBIWindowAlertTemplate = "";
        public static string ExecutionsGridAlertTemplate = "";

        public static int WIDTH_INCREASE;
        public static int HEIGHT_INCREASE;
        public static int timeBetweenSurfs = 9000;
        public static int surfingItemsPerWindow = 3;
        public static int MaxLimitAlerts = 500;
        public static int MaxLimitCharts = 10;
        public static int UserId;
        public static int currentMainWindowTop;
        public static int currentMainWindowLeft;
        public static int newMainWindowTop;
        public static int newMainWindowLeft;

        public static double CommissionMinimum;
        public static double SlippageMinimum;

        // Paired with the ConfigSettings properties of the same meaning.
        public static double Commission;
        public static double Slippage;
        public static double StartingEquity;
        public static int ShareSize;
        public static string PositionSizing = "";
        public static string AiPositionSizingType = "";
        public static int AiSharesPerTrade;
        public static double AiDollarsPerTrade;
        public static double AiRiskDollars;
        public static double MMPositionSize;
        public static string MMPositionSizingMode = "";
        public static string CommonSymbolListCodes = "";
        public static string OddsMakerColumnConfigType = "";
        public static string RecentSymbolLists = "";
        public static string WebLinkSettings = "";

        public static List<string> TwitterHashtags = new List<string>();
        public static List<string> DefaultHashtags = new List<string>();
        public static List<string> ExcludedNewsSources = new List<string>();
        public static List<XmlNode> AppConfig = new List<XmlNode>();
        public static List<XmlNode> GlobalSettings = new List<XmlNode>();
        /// <summary>The GUI_LIB node of every configuration layer.</summary>
        public static XmlNodes XmlConfig = new XmlNodes();
        public static Dictionary<string, bool> Authorizations = new Dictionary<string, bool>();
        public static Dictionary<string, Action> AuthorizationsCode = new Dictionary<string, Action>();
        public static List<UserChannel> UserChannelList = new List<UserChannel>();
        public static List<IRowDataExtension> RowDataExtensions = new List<IRowDataExtension>();
        /// <summary>Connection masters given to Add, by key.</summary>
        public static readonly Dictionary<string, IConnectionMaster> ConnectionMasters = new Dictionary<string, IConnectionMaster>();

        public static Font FontSettings = MakeDefaultFont();
        public static Screen CurrentScreen;
        public static Form MAIN_FORM_OBJECT;
        public static SymbolListForm symbolListForm;
        public static ExternalLinking externalLinking;
        public static QuoteFeedManager QuoteFeedManager;
        public static LimitAlertsManager LimitAlertsMessageManager;
        public static CultureManager CultureManager = new CultureManager();
        public static DefaultIconProvider DefaultIcon = new DefaultIconProvider();
        public static TextCache ChartAnnotationCache = new TextCache();
        public static TextCache BrowserChartDrawingToolsCache = new TextCache();

        // Set by MainForm.
        public static Action<Form> FormLayoutClosedCode;
        public static Action<bool, double> UpdateSurfingStatus;
        public static Action<decimal, string, string> OnDefaultTradeSizeUpdated;
        public static Action<bool, bool, bool, string, TopListSortType, string, string, Form> OpenRealTimeStockRace;
        public static Action<Form, string, string> ShowOptionsForm;
        public static Func<bool> GetLaunchAiAssistantOnStart;
        public static Func<bool> GetDisplayEldeLioOnboarding;
        public static Action<bool> SetLaunchAiAssistantOnStart;
        public static Action<bool> SetDisplayEldeLioOnboarding;
        public static Func<int> GetAiAssistantLaunchCount;
        public static Action RecordAiAssistantLaunch;

        /// <summary>Raised by sendSymbolToExternalConnector; the external-linking code listens.</summary>
        public static event Action<string> SymbolSentToExternalConnector;

        private static GeneralInfo _generalInfo;
        private static SymbolListsCacheManager _symbolListsCacheManager;

        public static void Add(string key, IConnectionMaster connectionMaster)
        {
            ConnectionMasters[key ?? ""] = connectionMaster;
        }

        public static void RecordUseCase(string useCase, ISendManager sendManager)
        {
            if (sendManager == null || string.IsNullOrEmpty(useCase))
                return;
            try
            {
                sendManager.SendMessage(TalkWithServer.CreateMessage("command", "use_case", "name", useCase), null);
            }
            catch (Exception e)
            {
                Logging.TILogger.Error("RecordUseCase " + useCase, e);
            }
        }

        /// <summary>Opens the form 30,30 below and right of relativeTo (default: the main form), kept on that screen.</summary>
        public static void SetWindowOpeningPosition(Form form, Form relativeTo = null)
        {
            Form reference = relativeTo ?? MAIN_FORM_OBJECT;
            if (form == null || reference == null || reference.IsDisposed)
                return;
            form.StartPosition = FormStartPosition.Manual;
            form.Location = OnScreen(new Point(reference.Left + 30, reference.Top + 30), form.Size, reference);
        }

        /// <summary>Writes the opening position (as SetWindowOpeningPosition) into the layout's WINDOW node.</summary>
        public static void SetWindowOpeningPositionXML(XmlNode node, Form relativeTo)
        {
            Form reference = relativeTo ?? MAIN_FORM_OBJECT;
            XmlNode window = FindWindowNode(node);
            if (window == null || reference == null || reference.IsDisposed)
                return;
            Size size = new Size(XmlHelper.Property(window, "Width", 400), XmlHelper.Property(window, "Height", 300));
            Point location = OnScreen(new Point(reference.Left + 30, reference.Top + 30), size, reference);
            XmlHelper.SetProperty(window, "Left", location.X);
            XmlHelper.SetProperty(window, "Top", location.Y);
        }

        /// <summary>Placeholder: the market-data client is not part of this build.</summary>
        public static void CreateMarketDataClient()
        {
        }

        public static void ApplyShowMilitaryTime(bool show)
        {
            ShowMilitaryTime = show;
        }

        public static GeneralInfo GetGeneralInfo(ISendManager sendManager)
        {
            return _generalInfo ?? (_generalInfo = new GeneralInfo());
        }

        public static SymbolListsCacheManager GetSymbolListsCacheManager(IConnectionMaster connectionMaster)
        {
            return _symbolListsCacheManager ?? (_symbolListsCacheManager = new SymbolListsCacheManager(connectionMaster));
        }

        public static void ClearSymbolListsCacheManager()
        {
            _symbolListsCacheManager = null;
        }

        public static int GetSecondsUntilMidnight()
        {
            DateTime now = DateTime.Now;
            return Math.Max(1, (int)Math.Ceiling((now.Date.AddDays(1) - now).TotalSeconds));
        }

        public static Bitmap GetImageFromByteArray(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
                return null;
            try
            {
                // The stream stays open: a Bitmap needs its stream for its lifetime. Reading the
                // size checks the data (Mono's GDI+ fails only then on a bad image).
                Bitmap bitmap = new Bitmap(new MemoryStream(bytes));
                return bitmap.Width > 0 && bitmap.Height > 0 ? bitmap : null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>One channel per child element of the node; images come later.</summary>
        public static void LoadUserChannelList(XmlNode node)
        {
            if (node is XmlDocument)
                node = ((XmlDocument)node).DocumentElement;
            if (node == null)
                return;
            UserChannelList.Clear();
            UserChannelListUpdateComplete = false;
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element)
                    UserChannelList.Add(new UserChannel(child));
            }
        }

        public static void sendSymbolToExternalConnector(string symbol)
        {
            SymbolSentToExternalConnector?.Invoke(symbol);
        }

        /// <summary>Win32 ShowWindow done with Windows Forms: 0 hide, 2/6/7 minimized, 3 maximized, else normal.</summary>
        public static void ShowWindow(IntPtr hWnd, int cmd)
        {
            Form form = Control.FromHandle(hWnd) as Form;
            if (form == null || form.IsDisposed)
                return;
            // Codes 2, 6 and 7 all just set the Minimized state here, while Win32 ShowWindow tells
            // them apart: 2 (SW_SHOWMINIMIZED) activates the window, 6 (SW_MINIMIZE) activates the
            // next top-level window, and 7 (SW_SHOWMINNOACTIVE) leaves the active window
            // unchanged.
            switch (cmd)
            {
                case 0:
                    form.Hide();
                    return;
                case 2:
                case 6:
                case 7:
                    form.WindowState = FormWindowState.Minimized;
                    break;
                case 3:
                    form.WindowState = FormWindowState.Maximized;
                    break;
                // Every other code restores the normal state here, which differs from Win32.
                // There, code 5 (SW_SHOW) and code 8 (SW_SHOWNA) show the window in its current
                // state, so a maximized or minimized window stays that way, but this method
                // restores it. Form.Show below also activates a hidden form, while Win32 codes 4
                // (SW_SHOWNOACTIVATE) and 8 show the window without activating it.
                default:
                    form.WindowState = FormWindowState.Normal;
                    break;
            }
            if (!form.Visible)
                form.Show();
        }

        private static Point OnScreen(Point location, Size size, Control reference)
        {
            Rectangle area;
            try
            {
                area = Screen.FromControl(reference).WorkingArea;
            }
            catch
            {
                return location;
            }
            int x = Math.Max(area.Left, Math.Min(location.X, area.Right - size.Width));
            int y = Math.Max(area.Top, Math.Min(location.Y, area.Bottom - size.Height));
            return new Point(x, y);
        }

        private static XmlNode FindWindowNode(XmlNode node)
        {
            if (node is XmlDocument)
                node = ((XmlDocument)node).DocumentElement;
            if (node == null)
                return null;
            if (node.Name == "WINDOW")
                return node;
            return XmlHelper.Node(node, "WINDOW") ?? (node as XmlElement)?.GetElementsByTagName("WINDOW").Cast<XmlNode>().FirstOrDefault();
        }

        private static Font MakeDefaultFont()
        {
            try
            {
                return new Font(DEFAULT_FONT, DEFAULT_FONTSIZE, FontStyle.Regular, GraphicsUnit.Point);
            }
            catch
            {
                return null;
            }
        }
    }

    /// <summary>The user-interface culture; setting it tells every open ICultureListener form.</summary>
    public class CultureManager
    {
        private CultureInfo _current = CultureInfo.CurrentUICulture;

        public CultureInfo Current
        {
            get { return _current; }
            set
            {
                if (value == null || Equals(value, _current))
                    return;
                _current = value;
                // Culture texts (XmlHelper.PropertyForCulture) follow the UI culture of this thread.
                Thread.CurrentThread.CurrentUICulture = value;
                foreach (ICultureListener listener in Application.OpenForms.OfType<ICultureListener>().ToList())
                {
                    try
                    {
                        listener.CultureChanged();
                    }
                    catch (Exception e)
                    {
                        Logging.TILogger.Error("CultureChanged", e);
                    }
                }
            }
        }
    }

    public class DefaultIconProvider
    {
        private static Icon _icon;
        private static bool _tried;

        /// <summary>Gives the form the program's (blank 16x16) icon.</summary>
        public void SetIcon(Form form, bool mainForm)
        {
            if (form == null)
                return;
            try
            {
                if (!_tried)
                {
                    _tried = true;
                    using (Bitmap bitmap = new Bitmap(16, 16))
                        _icon = Icon.FromHandle(bitmap.GetHicon());
                }
                if (_icon != null)
                    form.Icon = _icon;
            }
            catch
            {
            }
        }
    }

    /// <summary>Opaque cached text (chart annotations, drawing tools) saved with the layouts.</summary>
    public class TextCache
    {
        private string _text = "";

        /// <summary>The restored text, or an empty &lt;CACHE/&gt; document when there is none.</summary>
        public string Save()
        {
            return string.IsNullOrWhiteSpace(_text) ? "<CACHE/>" : _text;
        }

        public void Restore(string text)
        {
            _text = text ?? "";
        }
    }

    public class UserChannel
    {
        public UserChannel(XmlNode description)
        {
            Description = description;
        }

        /// <summary>The channel's element from custom_channels.xml.</summary>
        public XmlNode Description { get; }
        public Bitmap baseImage;
    }
}
