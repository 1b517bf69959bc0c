// Stand-in for the maker's small GUI helpers (CyleNia.EldeLioGUI: MiscHelper, SupportUploadLogger, FileNameMethod, TwitterHelper).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace CyleNia.EldeLioGUI
{
    public static class MiscHelper
    {
        /// <summary>Runs the code on the control's thread and waits; runs it directly when no marshalling is possible or needed.</summary>
        public static void InvokeIfRequired(this Control control, MethodInvoker code)
        {
            if (code == null)
                return;
            if (CanMarshal(control) && control.InvokeRequired)
                control.Invoke(code);
            else
                code();
        }

        /// <summary>Posts the code to the control's thread; runs it directly when no marshalling is possible or needed.</summary>
        public static void BeginInvokeIfRequired(this Control control, MethodInvoker code)
        {
            if (code == null)
                return;
            if (CanMarshal(control) && control.InvokeRequired)
                control.BeginInvoke(code);
            else
                code();
        }

        private static bool CanMarshal(Control control)
        {
            return control != null && !control.IsDisposed && !control.Disposing && control.IsHandleCreated;
        }
    }

    /// <summary>
    /// Timestamped lines in this run's own SupportUploadLog_<start>_<process>.txt in the data folder's robotlogs,
    /// where Send Files to Support takes the newest three; lines logged before the data folder is known are
    /// kept until it is, so the file begins with the run's first line. Never throws.
    /// </summary>
    public static class SupportUploadLogger
    {
        private static readonly object _lock = new object();
        private static readonly StringBuilder _pending = new StringBuilder();
        private static readonly string _fileName = "SupportUploadLog_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + Process.GetCurrentProcess().Id + ".txt";

        public static string LogFile
        {
            get
            {
                string folder = Path.Combine(GuiEnvironment.DataDirectory, "robotlogs");
                Directory.CreateDirectory(folder);
                return Path.Combine(folder, _fileName);
            }
        }

        public static void Log(string message)
        {
            Write(message);
        }

        public static void LogError(string message, Exception exception)
        {
            Write("ERROR " + message + (exception == null ? "" : Environment.NewLine + exception));
        }

        private static void Write(string text)
        {
            try
            {
                lock (_lock)
                {
                    _pending.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + text + Environment.NewLine);
                    if (string.IsNullOrEmpty(GuiEnvironment.DataDirectory))
                        return;
                    File.AppendAllText(LogFile, _pending.ToString());
                    _pending.Clear();
                }
            }
            catch
            {
            }
        }
    }

    public class FileNameMethod
    {
        /// <summary>The name in double quotes (file dialogs then take it whole, spaces included).</summary>
        public static string QuoteFileName(string fileName)
        {
            return "\"" + (fileName ?? "").Trim('"') + "\"";
        }
    }

    public class TwitterHelper
    {
        /// <summary>The #hashtags of a text, split on whitespace and commas, in order.</summary>
        public static IEnumerable<string> HashtagsParser(string text)
        {
            if (string.IsNullOrEmpty(text))
                return new List<string>();
            return text.Split(new[] { ' ', '\t', '\r', '\n', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(token => token.Length > 1 && token[0] == '#')
                .ToList();
        }
    }
}
