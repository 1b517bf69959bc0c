// Stand-in for the maker's GUI library managers and helpers (CyleNia.EldeLioGUI): layout, config window, browser, extensions, cloud.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using CefSharp.WinForms;
using CyleNia.EldeLioData.Configuration;
using CyleNia.EldeLioData.Interfaces;
using CyleNia.ServerConnection;
using CyleNia.XML;

namespace CyleNia.EldeLioGUI
{
    public class ConfigWindow
    {
        // A plain delegate field, so that the Options dialog can raise it.
        public static EventHandler<ConfigArgs> OnAdvancedConfigWinChanged;

        public static void PreloadImages(IConnectionMaster connectionMaster)
        {
        }
    }

    // What the config window hands back: the edited config string.
    public class ConfigStrategy
    {
        private readonly string _config;

        public ConfigStrategy(string config)
        {
            _config = config;
        }

        public string MakeConfigString()
        {
            return _config;
        }
    }

    // Edits the config string in a modal form with OK and Cancel; the small and the traditional
    // kinds differ only in the form's size.
    public class ConfigWindowWrapper
    {
        public static Func<ConfigurationType, IConnectionMaster, ConfigWindowWrapper> DefaultFactory = (type, cm) => new ConfigWindowWrapper(type, cm);

        public ConfigWindowWrapper(ConfigurationType type, IConnectionMaster connectionMaster)
        {
            Type = type;
        }

        public ConfigurationType Type { get; }
        public string InitialConfig { get; set; } = "";
        public bool AllowOkayImmediately { get; set; }
        public bool IsDefaultStrategy { get; set; }
        public bool Canceled { get; private set; } = true;
        public ConfigStrategy Strategy { get; private set; }
        protected virtual Size FormSize => new Size(480, 320);

        public void ShowIt()
        {
            using (StandInWindow form = new StandInWindow("Configure " + Type, InitialConfig) { Name = GetType().Name, Size = FormSize })
            {
                form.Box.ReadOnly = false;
                Button ok = form.AddButtons(true);
                ok.Enabled = AllowOkayImmediately;
                form.Box.TextChanged += (s, e) => ok.Enabled = true;
                Canceled = form.ShowDialog() != DialogResult.OK;
                Strategy = Canceled ? null : new ConfigStrategy(form.Config);
            }
        }
    }

    public class SmallConfigWindowWrapper : ConfigWindowWrapper
    {
        public static Func<ConfigurationType, IConnectionMaster, ConfigWindowWrapper> Factory = (type, cm) => new SmallConfigWindowWrapper(type, cm);

        public SmallConfigWindowWrapper(ConfigurationType type, IConnectionMaster connectionMaster) : base(type, connectionMaster)
        {
        }

        protected override Size FormSize => new Size(360, 200);
    }

    public class TraditionalConfigWindowWrapper : ConfigWindowWrapper
    {
        public static Func<ConfigurationType, IConnectionMaster, ConfigWindowWrapper> Factory = (type, cm) => new TraditionalConfigWindowWrapper(type, cm);

        public TraditionalConfigWindowWrapper(ConfigurationType type, IConnectionMaster connectionMaster) : base(type, connectionMaster)
        {
        }

        protected override Size FormSize => new Size(640, 480);
    }

    // The browser stand-in renders nothing, so there is no engine to start or stop.
    public static class BrowserManager
    {
        public static bool CefSharpDisableGPU, CefSharpDisabled, CefSharpCleanOnStartup;

        public static void InitializeChromium()
        {
        }

        public static void CloseChromium()
        {
        }

        public static ChromiumWebBrowser RequestChromiumWebBrowser(string url)
        {
            ChromiumWebBrowser browser = new ChromiumWebBrowser();
            browser.Load(url);
            return browser;
        }

        public static void RequestBrowserDisposal(ChromiumWebBrowser browser)
        {
            browser?.Dispose();
        }
    }

    public class FontManager
    {
        private readonly Form _owner;

        // The font saved in the user settings, if any, becomes the program's font.
        public FontManager(Form owner, float defaultSize)
        {
            _owner = owner;
            Font saved = new ConfigSettings(GuiEnvironment.AppNameInternal).Fonts;
            if (saved != null)
                GuiEnvironment.FontSettings = saved;
        }

        // The menus and the top bar take the font too (a tool strip keeps its own); the window and the menu
        // strip keep their size, which the form's auto scaling would change with each font, step upon step.
        public void selectTheFont()
        {
            if (GuiEnvironment.FontSettings == null)
                return;
            _owner.AutoScaleMode = AutoScaleMode.None;
            _owner.Font = GuiEnvironment.FontSettings;
            MenuStrip menus = _owner.MainMenuStrip;
            if (menus != null)
            {
                menus.Font = GuiEnvironment.FontSettings;
                SetFont(menus.Items);
                menus.PerformLayout();
            }
        }

        // Items given a font of their own keep only its style (a bold one stays bold).
        private static void SetFont(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                item.Font = new Font(GuiEnvironment.FontSettings, item.Font.Style);
                if (item is ToolStripDropDownItem menu)
                    SetFont(menu.DropDownItems);
            }
        }
    }

    public class CollaborateForm
    {
        // A collaborate link (the CONFIG_PREFIX, e.g. ".../toplist?config=", then the config, URL-escaped)
        // gives its config; a text without "config=" gives "".
        public static string FormatConfigString(string link)
        {
            int at = (link ?? "").IndexOf("config=", StringComparison.OrdinalIgnoreCase);
            return at < 0 ? "" : Uri.UnescapeDataString(link.Substring(at + 7)).Trim();
        }
    }

    public class ChartGlobalSettings
    {
        public static void Initialize()
        {
        }
    }

    // Finds extension classes in the program's folder and in the loaded assemblies.
    public class ExtensionHelper
    {
        private readonly IMainProgram _main;

        public ExtensionHelper(IMainProgram main, bool developmentMode)
        {
            _main = main;
        }

        public IEnumerable<T> GetExtensions<T>() where T : class
        {
            List<T> found = new List<T>();
            foreach (Type type in Assemblies().SelectMany(Types))
            {
                if (!type.IsClass || type.IsAbstract || !type.IsVisible || !typeof(T).IsAssignableFrom(type))
                    continue;
                try
                {
                    // A constructor taking the main program is used when there is one.
                    ConstructorInfo withMain = type.GetConstructor(new[] { typeof(IMainProgram) });
                    found.Add((T)(withMain != null ? withMain.Invoke(new object[] { _main }) : Activator.CreateInstance(type)));
                }
                catch (Exception)
                {
                }
            }
            return found;
        }

        private static IEnumerable<Assembly> Assemblies()
        {
            Dictionary<string, Assembly> all = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && !a.GlobalAssemblyCache)
                .GroupBy(a => a.FullName).ToDictionary(g => g.Key, g => g.First());
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string file in System.IO.Directory.GetFiles(folder, "*.dll").Concat(System.IO.Directory.GetFiles(folder, "*.exe")))
            {
                try
                {
                    Assembly assembly = Assembly.LoadFrom(file);
                    if (!all.ContainsKey(assembly.FullName))
                        all[assembly.FullName] = assembly;
                }
                catch (Exception)
                {
                }
            }
            return all.Values;
        }

        private static IEnumerable<Type> Types(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
            catch (Exception)
            {
                return Enumerable.Empty<Type>();
            }
        }
    }

    public class QuoteFeedManager
    {
    }

    public class ScreenFiller
    {
        public static void FillScreens()
        {
        }
    }

    public class SymbolLinkChannels
    {
        public static void LoadChannels()
        {
        }
    }

    // Stores the current layout on the server (cloud_save) and shows the link it answers with.
    public class SaveToCloud
    {
        public static WindowIconCache WindowIconCache { get; } = new WindowIconCache();

        public static void DoIt(ISendManager sendManager, Form window, bool dockPanelMode)
        {
            Form owner = GuiEnvironment.MAIN_FORM_OBJECT;
            string layout = LayoutManager.Instance().SaveAll().OuterXml;
            sendManager.SendMessage(TalkWithServer.CreateMessage("command", "cloud_save", "layout", layout), (body, id) =>
            {
                string link = XmlHelper.Property(XmlHelper.Node(XmlHelper.Get(body), 0), "LINK", "");
                owner.BeginInvokeIfRequired(() => new OkForm("Save to Cloud", link != "" ? link : "Unable to save the layout to the cloud.").Show());
            });
        }
    }

    // Asks for a cloud link and restores the layout it names.
    public class LoadFromCloud
    {
        public static WindowIconCache WindowIconCache { get; } = new WindowIconCache();

        public static void DoIt(ISendManager sendManager, bool singleWindow, bool dockPanelMode)
        {
            using (StandInWindow prompt = new StandInWindow("Load from Cloud: link", ""))
            {
                prompt.Box.ReadOnly = false;
                prompt.AddButtons(true);
                if (prompt.ShowDialog() == DialogResult.OK && ScrubCloudLink(prompt.Config) != "")
                    new LoadFromCloudRequest(sendManager, "code=" + ScrubCloudLink(prompt.Config), GuiEnvironment.MAIN_FORM_OBJECT, "Unable to load this layout from the cloud.");
            }
        }

        // "https://host/x?code=ABC&y=1", "code=ABC" and "ABC" all give "ABC".
        public static string ScrubCloudLink(string link)
        {
            string code = (link ?? "").Trim();
            int at = code.LastIndexOf("code=", StringComparison.OrdinalIgnoreCase);
            if (at >= 0)
                code = code.Substring(at + 5);
            int amp = code.IndexOf('&');
            return (amp < 0 ? code : code.Substring(0, amp)).Trim();
        }
    }

    // Imports a cloud layout (cloud_import) and restores it on the owner's thread; a failure is reported.
    public class LoadFromCloudRequest
    {
        public LoadFromCloudRequest(ISendManager sendManager, string code, Form owner, string errorMessage)
        {
            sendManager.SendMessage(TalkWithServer.CreateMessage("command", "cloud_import", "code", LoadFromCloud.ScrubCloudLink(code)), (body, id) =>
                owner.BeginInvokeIfRequired(() =>
                {
                    XmlNode holder = XmlHelper.Node(XmlHelper.Node(XmlHelper.Get(body), 0), "LAYOUT");
                    XmlDocument layout = XmlHelper.Get(System.Text.Encoding.UTF8.GetBytes(XmlHelper.Text(holder)));
                    if (layout == null)
                    {
                        new OkForm("Load from Cloud", errorMessage).ShowDialog(owner);
                        return;
                    }
                    LayoutManager manager = LayoutManager.Instance();
                    bool dockPanels = manager.ContainsDockPanelForm(layout.DocumentElement);
                    if (dockPanels)
                        manager.DockPanelFormFocused = null;
                    manager.Restore(layout.DocumentElement, XmlHelper.Property(holder, "CLEAR_PREVIOUS", false), XmlHelper.Property(holder, "FILL_SCREEN", false), dockPanels, "", "", -100);
                }));
        }
    }

    // Compare-count settings: the config string a compare count window's WINDOW node keeps in CONFIG.
    public class Settings
    {
        public string Config { get; set; } = "";

        public static Settings DecentSample()
        {
            return new Settings();
        }

        public void Load(XmlNode node)
        {
            if (node != null)
                Config = XmlHelper.Property(node, "CONFIG", "");
        }

        public override string ToString()
        {
            return Config;
        }
    }
}
