using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using CyleNia.EldeLioGUI;
using EldeLio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EldeLio.Tests
{
    /// <summary>
    /// Runs the program the way Program.Main does, in an isolated working folder whose EldeLio.xml names a test
    /// application (its own settings and data folder) and the in-process stand-in server.
    /// </summary>
    public static class AppHarness
    {
        public static readonly string AppName = "EldeLioTest" + Guid.NewGuid().ToString("N").Substring(0, 8);
        public static readonly string WorkDirectory = Path.Combine(Path.GetTempPath(), AppName);
        public static StandInServer.Server Server;

        static AppHarness()
        {
            var binDirectory = Path.GetDirectoryName(new Uri(typeof(AppHarness).Assembly.CodeBase).LocalPath);
            Directory.CreateDirectory(WorkDirectory);
            CopyDirectory(Path.Combine(binDirectory, "Data"), Path.Combine(WorkDirectory, "ServerData"));
            Server = new StandInServer.Server(Path.Combine(WorkDirectory, "ServerData"), -1, -1);
            Server.Start();
            File.Copy(Path.Combine(binDirectory, "Common.xml"), Path.Combine(WorkDirectory, "Common.xml"), true);
            var appXml = new XmlDocument();
            appXml.Load(Path.Combine(binDirectory, "EldeLio.xml"));
            ((XmlElement)appXml.DocumentElement["APP_NAME"]).SetAttribute("INTERNAL", AppName);
            ((XmlElement)appXml.DocumentElement["CONNECTION"]).SetAttribute("PORT", Server.TcpPort.ToString());
            appXml.Save(Path.Combine(WorkDirectory, "EldeLio.xml"));
            Environment.CurrentDirectory = WorkDirectory;
        }

        public static string DataDirectory
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/" + AppName; }
        }

        /// <summary>Saves the credentials AutoLogin uses and the layout behaviour on exit.</summary>
        public static ConfigSettings SaveSettings(string user, string password, ConfigSettings.LayoutBehavior layouts = ConfigSettings.LayoutBehavior.DoNotSave)
        {
            var settings = new ConfigSettings(AppName);
            settings.Username = user;
            settings.Password = password;
            settings.Layouts = layouts;
            settings.Save();
            return settings;
        }

        /// <summary>Runs body on a fresh STA thread, as the program's UI thread, and rethrows what it throws.</summary>
        public static void RunOnUiThread(Action body)
        {
            Exception failure = null;
            var thread = new Thread(() =>
            {
                // Inside a message loop, as under Program.Main's Application.Run.
                var context = new ApplicationContext();
                Form quit = null;
                EventHandler idle = null;
                idle = (sender, e) =>
                {
                    Application.Idle -= idle;
                    try
                    {
                        body();
                    }
                    catch (Exception e2)
                    {
                        failure = e2;
                    }
                    finally
                    {
                        // The program ends here, and its link with it: no late login of it pushes the next run's session out.
                        foreach (var connectionMaster in GuiEnvironment.ConnectionMasters.Values)
                        {
                            connectionMaster.ConnectionBase.ConnectionFactory = null;
                        }
                        foreach (Form form in new System.Collections.ArrayList(Application.OpenForms))
                        {
                            form.Dispose();
                        }
                        // Mono posts the quit to the context's main form, else to a window of the process's
                        // first UI thread: a later thread's loop would never end. A hidden form of this thread takes it.
                        quit = new Form();
                        context.MainForm = quit;
                        quit.Handle.ToString();
                        context.ExitThread();
                    }
                };
                Application.Idle += idle;
                Application.Run(context);
                quit?.Dispose();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (failure != null)
            {
                throw new Exception("UI thread failed", failure);
            }
        }

        /// <summary>Builds and shows MainForm as Program.Main does, then pumps messages until it is shown.</summary>
        public static MainForm StartMainForm(string user = "DEMO", string password = "DEMO")
        {
            SaveSettings(user, password);
            var mainForm = new MainForm();
            Application.ThreadException += mainForm.UnhandledThreadExceptionHandler;
            mainForm.Show();
            PumpUntil(() => mainForm.Visible);
            return mainForm;
        }

        /// <summary>
        /// Answers modal dialogs (message boxes, the login window, prompts) as a user would: every 100 ms each
        /// open modal form is handed to answer, which may fill it in and close it. Returns the timer; dispose it to stop.
        /// </summary>
        public static System.Windows.Forms.Timer AnswerDialogs(Action<Form> answer)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in new System.Collections.ArrayList(Application.OpenForms))
                {
                    if (form.Modal && form.Visible)
                    {
                        answer(form);
                    }
                }
            };
            timer.Start();
            return timer;
        }

        public static bool PumpUntil(Func<bool> condition, int milliseconds = 15000)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        public static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        public static ToolStripMenuItem Menu(MainForm mainForm, string name)
        {
            return Field<ToolStripMenuItem>(mainForm, name);
        }

        private static void CopyDirectory(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            }
            foreach (var directory in Directory.GetDirectories(from))
            {
                CopyDirectory(directory, Path.Combine(to, Path.GetFileName(directory)));
            }
        }
    }
}
