using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using CyleNia.ServerConnection;
using CyleNia.EldeLioGUI;


namespace EldeLio
{
    /// <summary>
    /// ToString supplies the text a list or combo box shows for this entry.
    /// </summary>
    class ConnectionFactoryWrapper
    {
        private string _name;
        public readonly IConnectionFactory Factory;
        public ConnectionFactoryWrapper(string name, IConnectionFactory factory)
        {
            _name = name;
            Factory = factory; 
        }

        public override string ToString()
        {
            return _name;
        }
    }
    class FontCbo
    {
        /// <summary>
        /// This class is used to store fonts in the Font combo box on the Options screen.
        /// </summary>
        public System.Drawing.Font ComboFont;

        public FontCbo(System.Drawing.Font currentFont)
        {
            ComboFont = currentFont;
        }
        public override string ToString()
        {
            return ComboFont.Name;
        }
    }
    public class BPlusOptionsControlLocationSize
    {
        /// <summary>
        /// The purpose of this class is to provide a data requestors option screen tab a common method to remember/restore
        /// the location and size of its owner.  These are neeed when the owner is created usually removed and begins from
        /// maximized view.
        /// </summary>
        public int Top;
        public int Left;
        public int Width;
        public int Height;

        public BPlusOptionsControlLocationSize()
        {
        }

    }   // end BPlusOptionsControlLocationSize
    static class Program
    {
        private static Mutex mutex;
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            bool checkSingleInstance = true;
            string[] args = Environment.GetCommandLineArgs();
            // Any argument containing SKIP_INSTANCE_CHECK, even as part of a longer word, turns
            // off the single-instance check; the first argument is the program path and is matched
            // too.
            if (args.Length != 0)
            {
                List<string> skipArgs = args.Where(x => x.Contains("SKIP_INSTANCE_CHECK")).ToList();
                if (skipArgs.Count > 0)
                    checkSingleInstance = false;
            }

            if (checkSingleInstance == true)
            {
                // If the mutex cannot be created or opened, the exception is swallowed and startup
                // goes on as though this were the only copy.
                try
                {
                    bool isNew;
                    // Holding the named mutex for the whole run makes any later copy see isNew
                    // false and exit; the static field keeps the Mutex object reachable while Main
                    // runs.
                    mutex = new Mutex(true, "EldeLio", out isNew);
                    if (!isNew)
                    {
                        return;
                    }
                }
                catch
                {
                }
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            SupportUploadLogger.Log("Program.Main — creating MainForm...");
            MainForm mainForm  = new MainForm();
            SupportUploadLogger.Log("Program.Main — MainForm created, registering exception handlers");

            // Handlers are added only after MainForm exists because they are its methods; an error
            // thrown while constructing it reaches neither handler.
            Application.ThreadException                += mainForm.UnhandledThreadExceptionHandler;
            AppDomain.CurrentDomain.UnhandledException += mainForm.UnhandledExceptionHandler;

            SupportUploadLogger.Log("Program.Main — calling Application.Run...");
            Application.Run(mainForm);
            SupportUploadLogger.Log("Program.Main — Application.Run returned, shutting down Chromium");
            // Runs only after the main window's message loop ends, so the embedded browser is shut
            // down once no form can still use it.
            BrowserManager.CloseChromium();
            SupportUploadLogger.Log("Program.Main — Chromium shutdown complete, exiting");
        }
    }
}
