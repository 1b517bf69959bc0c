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
    public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

    public delegate void ApplicationExitEventHandler();

    public class UpdateInfoEventArgs : EventArgs
    {
        public Exception Error { get; set; }
        public bool IsUpdateAvailable { get; set; }
    }

    public static class AutoUpdater
    {
        public static bool Synchronous;
        public static bool TopMost;

        public static event CheckForUpdateEventHandler CheckForUpdateEvent;
        public static event ApplicationExitEventHandler ApplicationExitEvent;

        public static void Start(string appCast)
        {
        }

        public static void ShowUpdateForm(UpdateInfoEventArgs args)
        {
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
