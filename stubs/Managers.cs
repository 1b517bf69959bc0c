// Stand-in for the maker's GUI library managers and helpers (CyleNia.EldeLioGUI): layout, config window, browser, extensions, cloud.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using CefSharp.WinForms;
using CyleNia.EldeLioData.Configuration;
using CyleNia.EldeLioData.Interfaces;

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

    // Edits the config string in a small modal form with OK and Cancel.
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

        public void ShowIt()
        {
            using (StandInWindow form = new StandInWindow("Configure " + Type, InitialConfig))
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
    }

    public class TraditionalConfigWindowWrapper : ConfigWindowWrapper
    {
        public static Func<ConfigurationType, IConnectionMaster, ConfigWindowWrapper> Factory = (type, cm) => new TraditionalConfigWindowWrapper(type, cm);

        public TraditionalConfigWindowWrapper(ConfigurationType type, IConnectionMaster connectionMaster) : base(type, connectionMaster)
        {
        }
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

        public FontManager(Form owner, float defaultSize)
        {
            _owner = owner;
        }

        public void selectTheFont()
        {
            if (GuiEnvironment.FontSettings != null)
                _owner.Font = GuiEnvironment.FontSettings;
        }
    }

    public class CollaborateForm
    {
        // A collaborate link carries the config after its '?'; anything else gives "".
        public static string FormatConfigString(string link)
        {
            int question = (link ?? "").IndexOf('?');
            return question < 0 ? "" : link.Substring(question + 1).Trim();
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

    // The cloud exchanges come with the cloud work; until then these only stand in.
    public class SaveToCloud
    {
        public static WindowIconCache WindowIconCache { get; } = new WindowIconCache();

        public static void DoIt(ISendManager sendManager, Form window, bool dockPanelMode)
        {
        }
    }

    public class LoadFromCloud
    {
        public static WindowIconCache WindowIconCache { get; } = new WindowIconCache();

        public static void DoIt(ISendManager sendManager, bool singleWindow, bool dockPanelMode)
        {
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

    public class LoadFromCloudRequest
    {
        public LoadFromCloudRequest(ISendManager sendManager, string code, Form owner, string errorMessage)
        {
        }
    }

    // Compare-count settings: kept as the WINDOW node they were loaded from.
    public class Settings
    {
        private string _xml = "";

        public static Settings DecentSample()
        {
            return new Settings();
        }

        public void Load(XmlNode node)
        {
            if (node != null)
                _xml = node.OuterXml;
        }

        public override string ToString()
        {
            return _xml;
        }
    }
}
