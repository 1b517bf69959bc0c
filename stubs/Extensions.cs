// Stand-in for the maker's extension and logging libraries (CyleNia.Extensions, CyleNia.Logging).
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml;
using CefSharp.WinForms;
using CyleNia.XML;

namespace CyleNia.Extensions
{
    public static class StringExtensions
    {
        public static bool EqualsIgnoreCase(this string s, string other)
        {
            return string.Equals(s, other, StringComparison.OrdinalIgnoreCase);
        }
    }

    public static class MenuItemExtensions
    {
        private static readonly ConditionalWeakTable<ToolStripMenuItem, string> _urls = new ConditionalWeakTable<ToolStripMenuItem, string>();

        /// <summary>Turns the item into a link to the node's URL (text from TEXT); false when the node has no URL.</summary>
        public static bool MakeHyperlink(this ToolStripMenuItem item, XmlNode node)
        {
            string url = XmlHelper.PropertyForCulture(node, "URL", null);
            if (item == null || string.IsNullOrWhiteSpace(url))
                return false;
            item.Text = XmlHelper.PropertyForCulture(node, "TEXT", item.Text);
            _urls.Remove(item);
            _urls.Add(item, url.Trim());
            // Removing first keeps one handler when the texts are rebuilt on a culture change.
            item.Click -= OpenLink;
            item.Click += OpenLink;
            return true;
        }

        private static void OpenLink(object sender, EventArgs e)
        {
            string url;
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            if (item == null || !_urls.TryGetValue(item, out url))
                return;
            OpenUrl(url);
        }

        /// <summary>Opens the URL in the user's browser; a failure is logged.</summary>
        internal static void OpenUrl(string url)
        {
            try
            {
                // Mono's Process.Start cannot open a URL on Linux; xdg-open does.
                Process.Start(Environment.OSVersion.Platform == PlatformID.Unix
                    ? new ProcessStartInfo("xdg-open", "\"" + url + "\"") { UseShellExecute = false }
                    : new ProcessStartInfo(url));
            }
            catch (Exception ex)
            {
                Logging.TILogger.Error("Could not open " + url, ex);
            }
        }
    }

    public static class ChromiumBrowserExtension
    {
        public static bool IsValidWebBrowser(this ChromiumWebBrowser browser)
        {
            return browser != null && !browser.IsDisposed;
        }
    }
}

namespace CyleNia.Logging
{
    /// <summary>Writes to System.Diagnostics.Trace and to TILogger.log in the temp folder; never throws.</summary>
    public static class TILogger
    {
        private static readonly object _lock = new object();

        public static string LogFile
        {
            get { return Path.Combine(Path.GetTempPath(), "TILogger.log"); }
        }

        public static void Error(string message, Exception exception, string category = "", string subCategory = "", object data = null)
        {
            Write("ERROR", message, category, subCategory, data, exception);
        }

        public static void Warning(string message, string category, string subCategory, object data)
        {
            Write("WARNING", message, category, subCategory, data, null);
        }

        private static void Write(string level, string message, string category, string subCategory, object data, Exception exception)
        {
            try
            {
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + message;
                if (!string.IsNullOrEmpty(category) || !string.IsNullOrEmpty(subCategory))
                    line += " [" + category + "/" + subCategory + "]";
                if (data != null)
                    line += " " + data;
                if (exception != null)
                    line += Environment.NewLine + exception;
                Trace.WriteLine(line);
                lock (_lock)
                    File.AppendAllText(LogFile, line + Environment.NewLine);
            }
            catch
            {
            }
        }
    }
}
