/*
 * Builds a timestamped zip of diagnostic files, uploads it to a support endpoint on a worker
 * thread, and handles limit alerts, OS-info logging, the surfing toggle and main-form
 * registration. Sending runs in this order: a confirm dialog, then on a background thread write
 * SystemInformation.txt and InstallationFiles.txt, collect the newest logs per folder within a
 * size budget, add fixed layout and settings files, close the archive, post it, and show the
 * server's reply on the UI thread. Limit alerts come through one shared manager stored on
 * GuiEnvironment, and an "alert" message makes sure a LimitAlertsForm is open before the manager
 * handles it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using Microsoft.VisualBasic.Devices;

using CyleNia.EldeLioData;
using CyleNia.EldeLioData.Interfaces;
using CyleNia.EldeLioGUI;
using CyleNia.XML;
using CyleNia.Extensions;
using System.Text.RegularExpressions;
using System.Configuration;
using LimitAlerts = CyleNia.EldeLioGUI.LimitAlerts;
using Surfer = CyleNia.EldeLioGUI.Surfer;

namespace EldeLio
{
    public partial class MainForm : Form, ICultureListener, IFont, IMainProgram, ISnapToGrid, IDemoMode
    {
        void StartListeningForLimitAlerts()
        {
            // The manager is created lazily and kept on GuiEnvironment, so every caller shares one
            // instance; a later call reuses it rather than making a new one with the current
            // connection.
            if (GuiEnvironment.LimitAlertsMessageManager == null)
            {
                GuiEnvironment.LimitAlertsMessageManager = new LimitAlerts.LimitAlertsManager(this._connectionMaster);
            }

            // Removing the handler before adding it keeps exactly one subscription, even when this
            // method runs several times (for example after each reconnect). Without the removal,
            // each message would be handled once per call.
            GuiEnvironment.LimitAlertsMessageManager.MessageReceived -= _limitAlertsManager_MessageReceived;
            GuiEnvironment.LimitAlertsMessageManager.MessageReceived += _limitAlertsManager_MessageReceived;
            GuiEnvironment.LimitAlertsMessageManager.StartListening();

            // Windows that were already open when listening (re)starts are reattached to the
            // shared manager. Disposed forms that are still listed in OpenForms are skipped.
            List<LimitAlerts.LimitAlertsForm> forms = Application.OpenForms.OfType<LimitAlerts.LimitAlertsForm>().Where(x => !x.IsDisposed).ToList();
            if (forms.Count > 0)
            {
                foreach (LimitAlerts.LimitAlertsForm limitAlertForm in forms)
                {
                    limitAlertForm.AttachLimitAlertsManagerListening();
                }
            }
        }

        /// <summary>
        /// Sends one pipe-separated use-case record: the OS version, then 1 or 0 for a 64-bit OS,
        /// then 1 or 0 for a 64-bit process, e.g. "OSInfo|&lt;version&gt;|1|0". Any failure is
        /// dropped, so logging never interrupts the caller.
        /// </summary>
        private void LogOSInfo()
        {
            try
            {
                var OSVersion = Environment.OSVersion.Version.ToString();
                var is64bitOS = Environment.Is64BitOperatingSystem ? "1" : "0";
                var is64bitProcess = Environment.Is64BitProcess ? "1" : "0";

                GuiEnvironment.RecordUseCase("OSInfo|" + OSVersion + "|" + is64bitOS + "|" + is64bitProcess, _connectionMaster.SendManager);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// This can be raised off the UI thread, so the work is handed to BeginInvokeIfRequired.
        /// Window creation and the manager's handling then happen in that delegate, in order.
        /// </summary>
        private void _limitAlertsManager_MessageReceived(string type, XmlNode message)
        {
            this.BeginInvokeIfRequired(delegate
            {
                // Only the "alert" type forces a window to exist, and that happens before
                // HandleMessage, so the form is there when the manager processes the alert. Other
                // message types go straight to the manager.
                if (type == "alert")
                {
                    FindOrStartNewLimitAlertsForm();
                }
                GuiEnvironment.LimitAlertsMessageManager.HandleMessage(type, message);
            });
        }

        private void FindOrStartNewLimitAlertsForm()
        {
            bool createNewLimitAlertsForm = true;
            LimitAlerts.LimitAlertsForm limitAlertsForm = null;
            // The OpenForms collection is copied with ToList before the loop. The first
            // LimitAlertsForm found that is not disposed is reused, so there is at most one target
            // window.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (form is LimitAlerts.LimitAlertsForm limitAlertsForm1 && !limitAlertsForm1.IsDisposed)
                {
                    createNewLimitAlertsForm = false;
                    limitAlertsForm = limitAlertsForm1;
                    break;
                }
            }

            if (createNewLimitAlertsForm)
            {
                // Try the saved default layout files first, otherwise open a new window
                limitAlertsForm = OpenNewLimitAlertsForm();
            }

            // When a saved layout was restored, OpenNewLimitAlertsForm returns null and this block
            // is skipped, so restored windows are not restored to Normal or brought to front here.
            // An existing or freshly created form is un-minimized, made visible and raised.
            if (limitAlertsForm != null)
            {
                limitAlertsForm.WindowState = FormWindowState.Normal;
                limitAlertsForm.Visible = true;
                limitAlertsForm.Show();
                limitAlertsForm.BringToFront();
            }
        }

        /// <summary>
        /// Returns the new form only when it builds one directly. Restoring a saved layout returns
        /// null, because the window is then created inside _layoutManager.Restore.
        /// </summary>
        private LimitAlerts.LimitAlertsForm OpenNewLimitAlertsForm()
        {
            // First step, check to see if the user has a layout saved per user
            var filePath = _layoutManager.Directory + "\\" + "DEFAULT_LIMITALERTS.WTI";

            // second step, check to see if the user has a layout saved per machine
            var secondFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + _appNameInternal + "\\" + "DEFAULT_LIMITALERTS.WTI";

            // The per-user file wins. The machine-wide file under
            // CommonApplicationData/<_appNameInternal> is read only when no per-user file exists,
            // so at most one layout is loaded.
            XmlNode defaultNode = null;

            if (File.Exists(filePath))
            {
                defaultNode = _layoutManager.GetXmlFromFile(filePath);
            }
            else if (File.Exists(secondFilePath))
            {
                defaultNode = _layoutManager.GetXmlFromFile(secondFilePath);
            }

            // If the chosen file exists but GetXmlFromFile yields null, the code falls through to
            // creating a plain window, just as when neither file exists.
            if (defaultNode != null)
            {
                // The flag is set before Restore so that it is in effect while the layout is
                // restored; the last three arguments are passed to Restore unchanged.
                GuiEnvironment.CLICKED_MAIN_FORM_MENU = true;
                _layoutManager.Restore(defaultNode, false, false, GuiEnvironment.openInDockWindow, _mainDockPanelName, _mainDockPanelTitle, -200);
            }
            else
            {
                // With no usable layout, a bare window on the current connection is positioned by
                // GuiEnvironment, shown and raised. It is returned so
                // FindOrStartNewLimitAlertsForm can apply its own show steps.
                var limitAlertsForm = new LimitAlerts.LimitAlertsForm(_connectionMaster);
                GuiEnvironment.SetWindowOpeningPosition(limitAlertsForm);
                limitAlertsForm.Show();
                limitAlertsForm.BringToFront();
                return limitAlertsForm;
            }

            return null;
        }

        private void newLimitAlertsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The usage record is sent before the window opens. The returned form is ignored,
            // because OpenNewLimitAlertsForm already shows whichever window it makes.
            GuiEnvironment.RecordUseCase("Main.Tools.LimitAlerts", _sendManager);
            OpenNewLimitAlertsForm();
        }

        private void MainForm_VisibleChanged(object sender, EventArgs e)
        {
            // The form publishes itself as the global main form each time it becomes visible.
            // Hiding it leaves the reference in place.
            if (this.Visible)
            {
                GuiEnvironment.MAIN_FORM_OBJECT = this;
            }
        }

        private void surfingMenuItem_Click(object sender, EventArgs e)
        {
            // Works as a toggle on the one SurfManager from Instance(): a running surfer is
            // stopped, and anything else is enabled and started.
            Surfer.SurfManager surfer = Surfer.SurfManager.Instance();
            if (surfer.IsRunning)
            {
                // Stopping leaves _userConfigSettings.SurfingEnabled as it was; only the start
                // branch writes the setting.
                surfer.Stop(false);
            }
            else
            {
                surfer.Enabled = true;
                // The surfer is enabled and the setting is written before Start is called, so the
                // saved state already says surfing is on when it begins.
                _userConfigSettings.SurfingEnabled = true;
                surfer.Start(true);
            }
        }

        private void sendFilesToSupportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Nothing is built or sent unless the user answers Yes.
            DialogResult result = MessageBox.Show("Did you want to send files to Support?", "Send Files to Support",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (result == DialogResult.Yes)
            {
                SendFilesToSupport();
            }
        }

        /// <summary>
        /// Returns at once. All file work and the upload happen on _zipThread, and results reach
        /// the user only through message boxes marshalled back with InvokeIfRequired.
        /// </summary>
        private void SendFilesToSupport()
        {
            // Declared outside the thread lambda and assigned inside it. The closure shares the
            // variable, so the value is only meaningful on the worker thread after the name is
            // built.
            string archiveFile = "";
            try
            {
                _zipThread = new Thread(t =>
                {
                    try
                    {
                        // SupportFiles under the data directory holds the generated text files and
                        // every archive; it is created on first use.
                        string fileLocation = GetDataDirectory() + "\\SupportFiles";
                        string fileLocationPath = fileLocation + "\\";

                        if (!Directory.Exists(fileLocation))
                        {
                            Directory.CreateDirectory(fileLocation);
                        }

                        // Both text files are written before the archive opens, so tryAdd can pick
                        // them up by path later. If writing either one fails, that file is just
                        // missing and is skipped.
                        CreateSystemInformationFile(fileLocation);
                        CreateInstallFilesFile(fileLocation);

                        DateTime timeStamp = DateTime.Now;
                        // The stamp has minute resolution (12 digits from yyyyMMddHHmm). A second
                        // send within the same minute reuses the name, and FileMode.Create
                        // overwrites the earlier zip.
                        archiveFile = fileLocationPath + "SupportFiles" + timeStamp.ToString("yyyyMMddHHmm") + ".zip";

                        using (FileStream archiveFileStream = new FileStream(archiveFile, FileMode.Create))
                        {
                            using (var archive = new ZipArchive(archiveFileStream, ZipArchiveMode.Create))
                            {
                                // Adds a file only if it exists, using the bare file name as the
                                // entry name, so folder structure is flattened in the zip. A
                                // failure while reading a file (e.g. a locked log) is not caught
                                // here and aborts the whole job.
                                Action<string> tryAdd = (string name) =>
                                {
                                    if (File.Exists(name))
                                    {
                                        var fileInfo = new FileInfo(name);
                                        archive.CreateEntryFromFile(name, fileInfo.Name);
                                    }
                                };

                                // The robot-log count comes from GUI_LIB/NUMBER_ROBOTLOGS_TO_SEND
                                // in the app config, with a default of 5. It also stays bounded by
                                // the byte budget in GetMostRecentFileListFromFolder. If the
                                // budget returns 3 files and the limit is 5, only 3 are added.
                                int maxFilesToSend = CyleNia.XML.XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(_appConfig, "GUI_LIB"), "NUMBER_ROBOTLOGS_TO_SEND"), "VALUE", 5);
                                var robotLogFileNames = GetMostRecentFileListFromFolder("robotlogs", "log");
                                int filesSentCounter = 0;
                                foreach (var robotLogFileName in robotLogFileNames)
                                {
                                    if (filesSentCounter >= maxFilesToSend)
                                    {
                                        break;
                                    }
                                    tryAdd(robotLogFileName);
                                    filesSentCounter += 1;
                                }

                                // These two helpers swallow their own errors, so a problem with
                                // CEF or upload logs does not stop the remaining sections.
                                AddCefLogsToSupportArchive(tryAdd);
                                AddSupportUploadLogsToSupportArchive(tryAdd);

                                // The limits below are fixed: the 2 newest log4net files, the 2
                                // newest backups of any name, and the 1 newest debuglog file. Each
                                // list is already sorted newest first.
                                maxFilesToSend = 2;
                                var logFileNames = GetMostRecentFileListFromFolder("Logs", "log4net");
                                filesSentCounter = 0;
                                foreach (var logFileName in logFileNames)
                                {
                                    if (filesSentCounter >= maxFilesToSend)
                                    {
                                        break;
                                    }
                                    tryAdd(logFileName);
                                    filesSentCounter += 1;
                                }

                                maxFilesToSend = 2;
                                var backupFileNames = GetMostRecentFileListFromFolder("Backups", "");
                                filesSentCounter = 0;
                                foreach (var backupFileName in backupFileNames)
                                {
                                    if (filesSentCounter >= maxFilesToSend)
                                    {
                                        break;
                                    }
                                    tryAdd(backupFileName);
                                    filesSentCounter += 1;
                                }

                                maxFilesToSend = 1;
                                // An empty folder name makes the search run in the data directory
                                // itself instead of a subfolder.
                                var debugLogNames = GetMostRecentFileListFromFolder("", "debuglog");
                                filesSentCounter = 0;
                                foreach (var debugLogName in debugLogNames)
                                {
                                    if (filesSentCounter >= maxFilesToSend)
                                    {
                                        break;
                                    }
                                    tryAdd(debugLogName);
                                    filesSentCounter += 1;
                                }

                                // Fixed layout and settings files from the data directory follow;
                                // tryAdd skips any that do not exist for this user.
                                var dataDirectoryPath = GetDataDirectory() + "\\";

                                tryAdd(dataDirectoryPath + _defaultFileName);
                                tryAdd(dataDirectoryPath + _shutdownFileName);
                                tryAdd(dataDirectoryPath + _exceptionFileName);
                                tryAdd(dataDirectoryPath + _exceptionLogFileName);
                                tryAdd(dataDirectoryPath + _multiFileName);
                                tryAdd(dataDirectoryPath + _alertFileName);
                                tryAdd(dataDirectoryPath + _topListFileName);
                                tryAdd(dataDirectoryPath + _singleStockFileName);
                                tryAdd(dataDirectoryPath + _compareCountFileName);
                                tryAdd(dataDirectoryPath + _chartFileName);
                                tryAdd(dataDirectoryPath + "DEFAULT_AIGRID.WTI");
                                tryAdd(dataDirectoryPath + "DEFAULT_BROKERAGEPLUS.WTI");
                                tryAdd(dataDirectoryPath + "DEFAULT_BPLUS_ORDERS.bti");
                                tryAdd(dataDirectoryPath + "DEFAULT_BPLUS_ACCOUNTS.bti");
                                tryAdd(dataDirectoryPath + "DEFAULT_BPLUS_MESSAGES.bti");
                                tryAdd(dataDirectoryPath + "DEFAULT_BPLUS_POSITIONS.bti");
                                tryAdd(dataDirectoryPath + "DEFAULT_BPLUS_SUMMARY.bti");
                                tryAdd(dataDirectoryPath + "DEFAULT_BPLUS_STRATEGIES.bti");
                                tryAdd(dataDirectoryPath + "DEFAULT_BPLUS_EXECUTIONS.bti");
                                tryAdd(dataDirectoryPath + "DEFAULT_BPLUS_HOLLY.bti");
                                tryAdd(dataDirectoryPath + "DEFAULT_STRATEGY_TRADES_CLOSED.WTI");
                                tryAdd(dataDirectoryPath + "DEFAULT_STRATEGY_TRADES_OPEN.WTI");
                                tryAdd(dataDirectoryPath + "DEFAULT_BPLUS_STRATEGY.tistrat");

                                tryAdd(dataDirectoryPath + "Custom4.xml");
                                // These are the two text files written at the start of the job.
                                tryAdd(fileLocationPath + "SystemInformation.txt");
                                tryAdd(fileLocationPath + "InstallationFiles.txt");

                                // The user settings are saved first, so the user.config file found
                                // next holds the current values when it is zipped.
                                SaveUserConfigSettings();
                                var filePath = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
                                tryAdd(filePath);
                            }
                        }

                        // This runs after both using blocks end. The archive has to be disposed so
                        // the zip is completely written before it is checked and uploaded.
                        if (File.Exists(archiveFile))
                        {
                            string supportUploadEndpoint = "https://support.vendor.example/SupportUpload/SupportUpload.php";
                            // The built-in endpoint is only a default;
                            // SUPPORT_UPLOAD/SUPPORT_UPLOAD_ENDPOINT TEXT in GlobalSettings
                            // replaces it when present.
                            supportUploadEndpoint = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "SUPPORT_UPLOAD"), "SUPPORT_UPLOAD_ENDPOINT"), "TEXT", supportUploadEndpoint);

                            string username = _connectionMaster.LoginManager.Username;
                            string secretKey = "SUPPORT_UPLOAD_SECRET";

                            // The zip is opened again for reading and stays open until UploadFiles
                            // returns, because the upload reads directly from this stream.
                            using (var stream = File.Open(archiveFile, FileMode.Open))
                            {
                                var files = new[]
                                {
                                    new UploadFile()
                                    {
                                        Name = "logfile",
                                        Filename = System.IO.Path.GetFileName(archiveFile),
                                        ContentType = "application/zip",
                                        Stream = stream
                                    }
                                };
                                // Besides the file, the form carries two text fields: a fixed
                                // value and the logged-in user name.
                                var values = new NameValueCollection
                                {
                                    {"secret", secretKey},
                                    {"username", username}
                                };

                                var response = UploadFiles(supportUploadEndpoint, files, values);
                                // A null or empty response is reported as "No response from the
                                // server."; anything else is parsed as XML on the UI thread.
                                if (response != null && response.Length > 0)
                                {
                                    this.InvokeIfRequired(() =>
                                    {
                                        // The reply is read from the first node of the parsed XML.
                                        // Only an exact, case-sensitive "true" in Success switches
                                        // the caption and icon to success.
                                        var result = XmlHelper.Node(XmlHelper.Get(response), 0);
                                        string success = XmlHelper.Node(result, "Success").InnerXml;
                                        string caption = "Failure Sending Files to Support";
                                        MessageBoxIcon icon = MessageBoxIcon.Error;
                                        if (success.Equals("true"))
                                        {
                                            caption = "Success Sending Files to Support";
                                            icon = MessageBoxIcon.Information;
                                        }

                                        string strXmlmessage = XmlHelper.Node(result, "Message").InnerXml;
                                        // The message is checked in lower case. A match on this
                                        // phrase is replaced by a fixed text telling the user to
                                        // send the newest zip from the SupportFiles folder by
                                        // email; any other message is shown as the server sent it.
                                        if (strXmlmessage.ToLower().Contains("invalid secret key"))
                                        {
                                            MessageBox.Show("Your zip file is too large. The zip file can be found under the SupportFiles folder under the CyleNiaPro folder. Please attach the latest zip file to an email to support@vendor.example.", caption, MessageBoxButtons.OK, icon, MessageBoxDefaultButton.Button1);
                                        }
                                        else
                                        {
                                            MessageBox.Show(strXmlmessage, caption, MessageBoxButtons.OK, icon, MessageBoxDefaultButton.Button1);
                                        }
                                    });
                                }
                                else
                                {
                                    this.InvokeIfRequired(() =>
                                    {
                                        string caption = "Failure Sending Files to Support";
                                        MessageBox.Show("No response from the server.", caption, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                                    });
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure to build, send or read the upload is shown instead of ending
                        // the program from this worker thread.
                        this.InvokeIfRequired(() =>
                        {
                            // The exception's message is shown in an error box on the UI thread.
                            // The zip already written, if any, stays in SupportFiles.
                            string caption = "Failure Sending Files to Support";
                            MessageBox.Show(ex.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        });
                    }
                })
                {
                    // As a background thread it does not keep the process alive; closing the
                    // program ends an upload that is still in progress.
                    IsBackground = true
                };
                _zipThread.Start();
            }
            catch (OperationCanceledException ex1)
            {
                ex1.ToString();
                // These catches cover only creating and starting the thread. The exception is
                // dropped, and _zipThread is cleared so it does not point at a thread that never
                // ran.
                _zipThread = null;
            }
            catch (Exception ex2)
            {
                ex2.ToString();
                _zipThread = null;
            }
        }

        /// <summary>
        /// Adds up to 3 of the newest robotlogs files whose names contain SupportUploadLog, within
        /// the folder byte budget. Any error, including a failed tryAdd, is swallowed and ends only
        /// this section, leaving earlier entries in the zip.
        /// </summary>
        private void AddSupportUploadLogsToSupportArchive(Action<string> tryAdd)
        {
            try
            {
                var supportUploadLogs = GetMostRecentFileListFromFolder("robotlogs", "SupportUploadLog");
                int filesSentCounter = 0;
                foreach (var logFilename in supportUploadLogs)
                {
                    if (filesSentCounter >= 3)
                    {
                        break;
                    }
                    tryAdd(logFilename);
                    filesSentCounter += 1;
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Same rule as the upload-log helper, for files in robotlogs whose names contain cef_log:
        /// at most 3, newest first, with errors swallowed.
        /// </summary>
        private void AddCefLogsToSupportArchive(Action<string> tryAdd)
        {
            try
            {
                var cefLogFiles = GetMostRecentFileListFromFolder("robotlogs", "cef_log");
                int filesSentCounter = 0;
                foreach (var logFileName in cefLogFiles)
                {
                    if (filesSentCounter >= 3)
                    {
                        break;
                    }
                    tryAdd(logFileName);
                    filesSentCounter += 1;
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Returns full paths of files in &lt;data dir&gt;\folderName, newest first by
        /// LastWriteTime. The prefix is matched anywhere in the name, case-sensitively, and an
        /// empty prefix takes every file. A missing folder or any other error returns whatever was
        /// collected so far, often an empty list.
        /// </summary>
        private List<string> GetMostRecentFileListFromFolder(string folderName, string fileNamePrefix = "")
        {
            long numBytes = 0;
            // Files over 12,000,000 bytes are never returned, and the total is capped at twice
            // that, 24,000,000 bytes.
            long maxFileSize = 12000000L;
            long maxNumBytes = 2L * maxFileSize;
            List<string> fileList = new List<string>();
            try
            {
                DirectoryInfo di = new DirectoryInfo(GetDataDirectory() + "\\" + folderName);
                var fileNames = di.GetFiles();

                if (string.IsNullOrEmpty(fileNamePrefix))
                {
                    foreach (var fileName in fileNames.Where(m => m.Length <= maxFileSize).OrderByDescending(m => m.LastWriteTime).ToList())
                    {
                        // The size is added before the check, so the file that crosses the cap is
                        // left out and the loop stops there. Files of 10M, 10M and 5M bytes give
                        // sums of 10M and 20M (both added), then 25M, which exceeds 24M and stops
                        // the loop with two files.
                        numBytes += fileName.Length;
                        if (numBytes > maxNumBytes)
                        {
                            break;
                        }
                        fileList.Add(fileName.FullName);
                    }
                }
                else
                {
                    foreach (var fileName in fileNames.Where(m => m.Name.Contains(fileNamePrefix) && m.Length <= maxFileSize).OrderByDescending(m => m.LastWriteTime).ToList())
                    {
                        numBytes += fileName.Length;
                        if (numBytes > maxNumBytes)
                        {
                            break;
                        }
                        fileList.Add(fileName.FullName);
                    }
                }
            }
            catch
            {
                // ignored
            }
            return fileList;
        }

        private void SaveCapturedDesktopImage(string filepath, string filename, System.Drawing.Imaging.ImageFormat format)
        {
            try
            {
                // Any existing file with the same name is deleted first, so the capture always
                // replaces it.
                string str = filepath + "\\" + filename;

                if (File.Exists(str))
                {
                    File.Delete(str);
                }

                // Just in case we have multiple monitors
                int numMonitors = Screen.AllScreens.Length;
                // The copy starts at the virtual screen's top-left corner, which can be negative
                // when a monitor sits left of or above the primary one.
                int top = SystemInformation.VirtualScreen.Top;
                int left = SystemInformation.VirtualScreen.Left;
                int maxWidth = Screen.AllScreens.Max(m => m.Bounds.Width);
                int maxHeight = Screen.AllScreens.Max(m => m.Bounds.Height);
                // The bitmap size assumes monitors in one row when the virtual screen is wider
                // than tall, and in one column otherwise. With two 1920x1080 monitors side by
                // side, the virtual screen is 3840x1080, so width becomes 1920*2=3840 and height
                // stays 1080.
                if (SystemInformation.VirtualScreen.Height < SystemInformation.VirtualScreen.Width)
                {
                    maxWidth = maxWidth * numMonitors;
                }
                else
                {
                    maxHeight = maxHeight * numMonitors;
                }
                // Set up a bitmap sized to the multi-monitor screen width and height
                using (Bitmap bitmap = new Bitmap(maxWidth, maxHeight, PixelFormat.Format32bppPArgb))
                {
                    // Capture the multimontor screens
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        // Copies a bitmap-sized block of the desktop from (left, top) to the image
                        // origin.
                        g.CopyFromScreen(left, top, 0, 0, bitmap.Size);
                    }

                    // Makes the black default transparent.
                    bitmap.MakeTransparent(System.Drawing.Color.Black);
                    // Black pixels were made transparent just before saving. Any error while
                    // capturing or saving is dropped, so the file may simply not exist.
                    bitmap.Save(str, format);
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Writes SystemInformation.txt: general machine data, then WMI dumps for processors, video
        /// controllers and logical disks. An exception at any point, including from WMI, ends
        /// writing; what was already written is closed by the using block and kept.
        /// </summary>
        void CreateSystemInformationFile(string filepath)
        {
            try
            {
                string str = filepath + "\\SystemInformation.txt";

                if (File.Exists(str))
                {
                    File.Delete(str);
                }

                using (StreamWriter sw = new StreamWriter(str))
                {
                    sw.WriteLine(GetSystemInformation());
                    sw.WriteLine(GetDeviceInformation("Win32_Processor"));
                    sw.WriteLine(GetDeviceInformation("Win32_VideoController"));
                    sw.WriteLine(GetDeviceInformation("Win32_LogicalDisk"));
                    sw.Flush();
                    sw.Close();
                }
            }
            catch
            {
                //ignore
            }
        }

        /// <summary>
        /// Writes InstallationFiles.txt, listing every file under the application's base directory
        /// and its subfolders. Errors are swallowed, and tryAdd skips the file if it was never
        /// created.
        /// </summary>
        void CreateInstallFilesFile(string filepath)
        {
            try
            {
                var str = filepath + "\\InstallationFiles.txt";

                if (File.Exists(str))
                {
                    File.Delete(str);
                }

                using (StreamWriter sw = new StreamWriter(str))
                {
                    sw.WriteLine(GetFilesListFromFolder(AppDomain.CurrentDomain.BaseDirectory));
                    sw.Flush();
                    sw.Close();
                }
            }
            catch
            {
                //ignore
            }
        }

        private string GetFilesListFromFolder(string fileFolder)
        {
            StringBuilder psb = new StringBuilder(string.Empty);
            try
            {
                // Directory.GetFiles gathers the whole tree before the loop starts, so an access
                // error anywhere in it makes the result empty and not partial.
                foreach (string file in Directory.GetFiles(fileFolder, "*.*", SearchOption.AllDirectories))
                {
                    FileInfo f = new FileInfo(file);
                    // Each file produces one line ending in "\n": full path, creation time and
                    // last write time, formatted with the current culture.
                    psb.AppendFormat("{0}: CreationTime = {1},  LastModifiedTime = {2}\n", f.FullName, f.CreationTime,
                        f.LastWriteTime);
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }

            return psb.ToString();
        }

        /// <summary>
        /// Returns as much of the report as was built before any exception; a failure partway
        /// leaves the later sections out.
        /// </summary>
        private string GetSystemInformation()
        {
            StringBuilder psb = new StringBuilder(string.Empty);
            try
            {
                psb.AppendFormat("Operation System:  {0}\n",
                    Environment.OSVersion);
                if (Environment.Is64BitOperatingSystem)
                {
                    psb.AppendFormat("\t\t  64 Bit Operating System\n");
                }
                else
                {
                    psb.AppendFormat("\t\t  32 Bit Operating System\n");
                }
                psb.AppendFormat("SystemDirectory:  {0}\n",
                    Environment.SystemDirectory);
                psb.AppendFormat("ProcessorCount:  {0}\n",
                    Environment.ProcessorCount);
                psb.AppendFormat("UserDomainName:  {0}\n",
                    Environment.UserDomainName);
                psb.AppendFormat("UserName: {0}\n", Environment.UserName);
                psb.AppendFormat("LogicalDrives:\n");
                foreach (DriveInfo di in DriveInfo.GetDrives())
                {
                    // Each drive has its own try, so a drive that cannot be read (for example one
                    // that is not ready) is dropped, and the remaining drives and sections are
                    // still written.
                    try
                    {
                        psb.AppendFormat("\t Drive: {0}\n\t\t VolumeLabel: {1}\n\t\t DriveType: {2}\n\t\t DriveFormat: {3}\n\t\t TotalSize: {4}\n\t\t AvailableFreeSpace: {5}\n", di.Name, di.VolumeLabel, di.DriveType.ToString(), di.DriveFormat, di.TotalSize, di.AvailableFreeSpace);
                    }
                    catch (Exception ex)
                    {
                        ex.ToString();
                    }
                }
                psb.AppendFormat("SystemPageSize:  {0}\n",
                    Environment.SystemPageSize);
                psb.AppendFormat("Common Language Runtime Version:  {0}\n",
                    Environment.Version);

                psb.AppendFormat("Available and Total Memory:" + Environment.NewLine);
                ComputerInfo ci = new ComputerInfo();

                // The byte counts are divided by 1024 three times to give GB. For example,
                // 17179869184 bytes becomes 16. The format "#.###" keeps up to three decimals and
                // prints no leading zero, so 0.5 appears as ".5".
                decimal availableMem = ci.AvailablePhysicalMemory;
                availableMem /= 1024;
                availableMem /= 1024;
                availableMem /= 1024;
                psb.AppendFormat("\t Available Physical Memory (GB):  " + availableMem.ToString("#.###") + Environment.NewLine);

                decimal totalMem = ci.TotalPhysicalMemory;
                totalMem /= 1024;
                totalMem /= 1024;
                totalMem /= 1024;
                psb.AppendFormat("\t Total Physical Memory (GB):  " + totalMem.ToString("#.###") + Environment.NewLine);

                decimal availvirtMem = ci.AvailableVirtualMemory;
                availvirtMem /= 1024;
                availvirtMem /= 1024;
                availvirtMem /= 1024;
                psb.AppendFormat("\t Available Virtual Memory (GB):  " + availvirtMem.ToString("#.###") + Environment.NewLine);

                decimal totalvirtMem = ci.TotalVirtualMemory;
                totalvirtMem /= 1024;
                totalvirtMem /= 1024;
                totalvirtMem /= 1024;
                psb.AppendFormat("\t Total Virtual Memory (GB):  " + totalvirtMem.ToString("#.###") + Environment.NewLine);                

                // The formatting and UI cultures of the thread building the report are recorded
                // separately, since they can differ.
                CultureInfo ci1 = System.Threading.Thread.CurrentThread.CurrentCulture;
                psb.AppendFormat("CurrentCulture:" + Environment.NewLine);
                psb.AppendFormat("\t EnglishName: " + ci1.EnglishName + Environment.NewLine);
                psb.AppendFormat("\t LongDatePattern: " + ci1.DateTimeFormat.LongDatePattern + Environment.NewLine);
                psb.AppendFormat("\t LongTimePattern: " + ci1.DateTimeFormat.LongTimePattern + Environment.NewLine);
                psb.AppendFormat("\t ShortDatePattern: " + ci1.DateTimeFormat.ShortDatePattern + Environment.NewLine);
                psb.AppendFormat("\t ShortTimePattern: " + ci1.DateTimeFormat.ShortTimePattern + Environment.NewLine);
                psb.AppendFormat("\t CurrencyDecimalSeparator: " + ci1.NumberFormat.CurrencyDecimalSeparator + Environment.NewLine);
                psb.AppendFormat("\t CurrencyGroupSeparator: " + ci1.NumberFormat.CurrencyGroupSeparator + Environment.NewLine);
                psb.AppendFormat("\t CurrencyGroupSeparator: " + ci1.NumberFormat.CurrencyGroupSeparator + Environment.NewLine);
                psb.AppendFormat("\t NumberDecimalSeparator: " + ci1.NumberFormat.NumberDecimalSeparator + Environment.NewLine);
                psb.AppendFormat("\t NumberGroupSeparator: " + ci1.NumberFormat.NumberGroupSeparator + Environment.NewLine);

                CultureInfo ci2 = System.Threading.Thread.CurrentThread.CurrentUICulture;
                psb.AppendFormat("CurrentUICulture:" + Environment.NewLine);
                psb.AppendFormat("\t EnglishName: " + ci2.EnglishName + Environment.NewLine);
                psb.AppendFormat("\t LongDatePattern: " + ci2.DateTimeFormat.LongDatePattern + Environment.NewLine);
                psb.AppendFormat("\t LongTimePattern: " + ci2.DateTimeFormat.LongTimePattern + Environment.NewLine);
                psb.AppendFormat("\t ShortDatePattern: " + ci2.DateTimeFormat.ShortDatePattern + Environment.NewLine);
                psb.AppendFormat("\t ShortTimePattern: " + ci2.DateTimeFormat.ShortTimePattern + Environment.NewLine);
                psb.AppendFormat("\t CurrencyDecimalSeparator: " + ci2.NumberFormat.CurrencyDecimalSeparator + Environment.NewLine);
                psb.AppendFormat("\t CurrencyGroupSeparator: " + ci2.NumberFormat.CurrencyGroupSeparator + Environment.NewLine);
                psb.AppendFormat("\t CurrencyGroupSeparator: " + ci2.NumberFormat.CurrencyGroupSeparator + Environment.NewLine);
                psb.AppendFormat("\t NumberDecimalSeparator: " + ci2.NumberFormat.NumberDecimalSeparator + Environment.NewLine);
                psb.AppendFormat("\t NumberGroupSeparator: " + ci2.NumberFormat.NumberGroupSeparator + Environment.NewLine);

                // The time zone name is the last line and has no trailing newline.
                psb.AppendFormat("LocalTimeZoneStandardName: " + TimeZone.CurrentTimeZone.StandardName);
            }
            catch (Exception ex)
            {
                ex.ToString();
            }

            return psb.ToString();
        }

        // className names a WMI class (https://msdn.microsoft.com/en-us/library/aa394597(v=vs.85).aspx)
        private string GetDeviceInformation(string className)
        {
            // The section starts with the class name. Each instance then lists every property
            // defined on the class as "Name:  value", followed by a blank line.
            StringBuilder psb = new StringBuilder(string.Empty);
            psb.AppendLine(className + ":");
            ManagementClass managementClass = new ManagementClass(className);
            ManagementObjectCollection instances = managementClass.GetInstances();
            // Property names come from the class definition, not from each instance, and each one
            // is looked up by name on every instance.
            PropertyDataCollection properties = managementClass.Properties;
            foreach (ManagementObject instance in instances)
            {
                foreach (PropertyData property in properties)
                    try
                    {
                        // A property that cannot be read on an instance is skipped without a line.
                        // Errors from creating the class or listing instances are not caught here,
                        // so they reach CreateSystemInformationFile.
                        psb.AppendLine(property.Name + ":  " + instance.Properties[property.Name].Value);
                    }
                    catch
                    {
                        // ignored
                    }

                psb.AppendLine();
            }

            return psb.ToString();
        }
    }
}
