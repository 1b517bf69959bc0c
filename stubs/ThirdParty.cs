// Stand-in for third-party libraries no registry serves here: CefSharp, AutoUpdater.NET, the Windows
// Script Host object model (IWshRuntimeLibrary), the TIWebApi market-data client and the auto-trade
// extension's dock window.
using System;
using System.IO;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    /// <summary>Records the address it is told to load; renders nothing.</summary>
    public class ChromiumWebBrowser : Control
    {
        public ChromiumWebBrowser(string address = "")
        {
            Address = address;
        }

        public event EventHandler IsBrowserInitializedChanged;

        public string Address { get; private set; }

        public bool IsBrowserInitialized { get; private set; }

        public void Load(string url)
        {
            Address = url;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // This stub raises IsBrowserInitializedChanged synchronously on the UI thread as soon
            // as the control's handle is created. CefSharp raises it later, from its own thread,
            // once the underlying browser has actually been created.
            if (!IsBrowserInitialized)
            {
                IsBrowserInitialized = true;
                IsBrowserInitializedChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

namespace CefSharp
{
    using CefSharp.WinForms;

    public static class WebBrowserExtensions
    {
        /// <summary>Stops loading; the stand-in never has a load in progress.</summary>
        public static void Stop(this ChromiumWebBrowser browser)
        {
        }
    }
}

namespace AutoUpdaterDotNET
{
    using System.Drawing;
    using System.Net;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Xml;

    public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

    public delegate void ApplicationExitEventHandler();

    public class UpdateInfoEventArgs : EventArgs
    {
        public Exception Error { get; set; }
        public bool IsUpdateAvailable { get; set; }
        public Version CurrentVersion { get; set; }
        public Version InstalledVersion { get; set; }
        public string DownloadURL { get; set; }
    }

    /// <summary>
    /// Reads the AutoUpdater.NET feed (&lt;item&gt;&lt;version/&gt;&lt;url/&gt;&lt;/item&gt;) at the given
    /// URL and compares its version with the version of the application that asked.
    /// </summary>
    public static class AutoUpdater
    {
        public static bool Synchronous;
        public static bool TopMost;

        public static event CheckForUpdateEventHandler CheckForUpdateEvent;
        public static event ApplicationExitEventHandler ApplicationExitEvent;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Start(string appCast)
        {
            Version installed = Assembly.GetCallingAssembly().GetName().Version;
            if (Synchronous)
                Check(appCast, installed);
            else
                new Thread(() => Check(appCast, installed)) { IsBackground = true }.Start();
        }

        private static void Check(string appCast, Version installed)
        {
            UpdateInfoEventArgs args = new UpdateInfoEventArgs { InstalledVersion = installed };
            try
            {
                XmlDocument feed = new XmlDocument();
                using (WebClient client = new WebClient())
                    feed.LoadXml(client.DownloadString(appCast));
                XmlElement item = feed.DocumentElement;
                args.CurrentVersion = new Version(item["version"].InnerText.Trim());
                args.DownloadURL = item["url"]?.InnerText.Trim();
                args.IsUpdateAvailable = args.CurrentVersion > installed;
            }
            catch (Exception e)
            {
                args.Error = e;
            }
            // When no handler is attached, this stub shows nothing; AutoUpdater.NET instead shows
            // its own update dialog. Here the result reaches the application only through
            // CheckForUpdateEvent, and with Synchronous off it is raised on the background thread
            // started in Start.
            CheckForUpdateEvent?.Invoke(args);
        }

        /// <summary>
        /// The update form: Update opens the download in the browser and asks the application to
        /// exit (ApplicationExitEvent); Later closes the form.
        /// </summary>
        public static void ShowUpdateForm(UpdateInfoEventArgs args)
        {
            using (Form form = new Form())
            {
                form.Text = "Update Available";
                form.Name = "UpdateForm";
                form.TopMost = TopMost;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MaximizeBox = form.MinimizeBox = false;
                form.ClientSize = new Size(360, 110);
                form.Controls.Add(new Label
                {
                    Name = "message",
                    Text = "A new version " + args.CurrentVersion + " is available. You are using version " + args.InstalledVersion + ".",
                    Location = new Point(12, 12),
                    Size = new Size(336, 50),
                });
                Button update = new Button { Name = "update", Text = "Update", DialogResult = DialogResult.OK, Location = new Point(192, 75) };
                Button later = new Button { Name = "later", Text = "Later", DialogResult = DialogResult.Cancel, Location = new Point(273, 75) };
                form.Controls.Add(update);
                form.Controls.Add(later);
                form.AcceptButton = update;
                form.CancelButton = later;
                if (form.ShowDialog() != DialogResult.OK)
                    return;
            }
            CyleNia.Extensions.MenuItemExtensions.OpenUrl(args.DownloadURL);
            ApplicationExitEvent?.Invoke();
        }
    }
}

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Description { get; set; }
        void Save();
    }

    public class WshShellClass
    {
        public object CreateShortcut(string pathLink)
        {
            return new TextShortcut(pathLink);
        }

        /// <summary>Saves as a text file naming the target, not a Windows .lnk.</summary>
        private class TextShortcut : IWshShortcut
        {
            private readonly string _path;

            public TextShortcut(string path)
            {
                _path = path;
            }

            public string TargetPath { get; set; }
            public string Description { get; set; }

            public void Save()
            {
                File.WriteAllText(_path, "TargetPath=" + TargetPath + Environment.NewLine + "Description=" + Description + Environment.NewLine);
            }
        }
    }
}

namespace TIWebApi.Clients.MarketData
{
    /// <summary>No market-data feed stands behind it; Connected follows Restart and Disconnect.</summary>
    public class MarketDataClient
    {
        public static bool Created => Instance != null;

        public static MarketDataClient Instance { get; private set; }

        public static MarketDataClient Create()
        {
            if (Instance == null)
            {
                Instance = new MarketDataClient();
            }
            return Instance;
        }

        public bool Connected { get; private set; }

        public void Restart()
        {
            Connected = true;
        }

        public void Disconnect()
        {
            Connected = false;
        }
    }
}

namespace EldeLioAutoTradeExtension
{
    public class WindowDocumentDock : Form
    {
    }
}
