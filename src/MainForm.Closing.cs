/*
 * Shuts down the main window and serves the File, Help and Tools menu actions.
 * MainForm_FormClosing is the centre: it stops timers, works out whether and where to save the
 * layout, saves user settings, annotations and drawing tools, detaches handlers and then ends the
 * process. The other save helpers are shared between closing and the menu handlers.
 * ShowOptionsForm and CheckVersionNow refresh the title, surfing state and upgrade menu items from
 * the settings they change. The form-level fields (_userConfigSettings, _layoutManager,
 * _optionsDialog and the saved file names) are read and written across all these handlers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Windows.Forms;
using System.Xml;
using CefSharp;
using CefSharp.WinForms;
using Microsoft.VisualBasic;
using CyleNia.Extensions;
using CyleNia.EldeLioData;
using CyleNia.EldeLioData.Interfaces;
using CyleNia.EldeLioGUI;
using CyleNia.EldeLioGUI.Support;
using CyleNia.EldeLioGUI.Surfer;
using CyleNia.XML;

namespace EldeLio
{
    public partial class MainForm : Form, ICultureListener, IFont, IMainProgram,ISnapToGrid,IDemoMode
    {

        #region Main Window Events

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // formClosingNow guards against re-entry. Application.Exit at the end can raise
            // FormClosing again, and without this guard the whole shutdown sequence would run
            // twice.
            if (formClosingNow) { return; }
            formClosingNow = true;

            SupportUploadLogger.Log($"MainForm.MainForm_FormClosing — closing initiated (reason={e.CloseReason})...");

            //Abort any in-flight load. This is set before the confirmation dialogs
            //so that even if the user cancels the close, an in-progress load is aborted.
            _raceCloudLinkLoadAborted = true;

            // The backup timer stops before any prompt so no backup tick fires while the close is
            // decided. The cancel path restarts it, and its Tick handler is detached only once the
            // close is committed.
            if (_backupTimer != null)
            {
                _backupTimer.Stop();
            }

            // This defaults to UserRequested. Each branch below overwrites it, and the final value
            // is passed to UpdateDefaulLayout once the save step has run.
            ApplicationClosingState appState = ApplicationClosingState.UserRequested;

            // For those cases where the app is closing but it's to verify if a layout should be saved.
            string shouldSaveLayout = null;

            // There are three cases: a user close not flagged by _closeWithoutSaving, a close
            // after _exceptionCaught, and any other reason such as a Windows shutdown. Each case
            // picks its own target file and appState.
            if (e.CloseReason == CloseReason.UserClosing && !_closeWithoutSaving)
            {
                // These localized phrases are used only by the MessageBox path taken when
                // _optimaBuild is set.
                XmlNode phrasesNode = XmlHelper.Node(_appConfig, "PHRASES");
                string saveLayout_Q = XmlHelper.PropertyForCulture(XmlHelper.Node(phrasesNode, "SAVE_LAYOUT_Q"), "TEXT", "***");
                string saveLayoutFormCaption = XmlHelper.PropertyForCulture(XmlHelper.Node(phrasesNode, "SAVE_LAYOUT_CAPTION"), "TEXT", "***");


                // If the form does not contain focus, this branch is skipped even with AskToSave
                // set. The close then falls through to the final else and saves
                // WINDOWS_SHUTDOWN_LAYOUT.LTI.
                if (_userConfigSettings.Layouts == ConfigSettings.LayoutBehavior.AskToSave &&
                    this.ContainsFocus) // don't save when minimized
                {
                    // SaveAll with no file name returns the layout as XML, and its first child is
                    // compared with the snapshot.
                    XmlNode truncatedSnapShot = _layoutManager.SaveAll().FirstChild;

                    // An exception here, from the comparison, AnnotationsChanged or the dialog, is
                    // swallowed. shouldSaveLayout then stays null, so nothing is saved and the
                    // close goes on.
                    try
                    {
                        // The user is asked only when there is no snapshot, when the layout
                        // differs from it (element order ignored), or when annotations changed.
                        // Otherwise the close proceeds silently without saving.
                        if (_snapShot == null ||
                            !XMLComparer.NodesAreEqualNoOrder(_snapShot, truncatedSnapShot) ||
                            AnnotationsChanged())
                        {

                            using (CustomSaveForm cs = new CustomSaveForm())
                            {
                                DialogResult res;
                                // With _optimaBuild set, a standard Yes/No/Cancel box is shown.
                                // Otherwise CustomSaveForm is shown and its DialogResult is used
                                // the same way.
                                if (_optimaBuild)
                                    res = MessageBox.Show(saveLayout_Q, saveLayoutFormCaption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                                else res = cs.ShowDialog();

                                if (res == DialogResult.Yes)
                                {
                                    SupportUploadLogger.Log("MainForm.MainForm_FormClosing — user chose to save layout");
                                    GuiEnvironment.RecordUseCase("Main.File.Exit", _sendManager);
                                    shouldSaveLayout = _defaultLayout;
                                    appState = ApplicationClosingState.UserRequested_SavedLayout;
                                }
                                else if (res == DialogResult.No)
                                {
                                    SupportUploadLogger.Log("MainForm.MainForm_FormClosing — user chose not to save layout");
                                    GuiEnvironment.RecordUseCase("Main.File.Exit", _sendManager);
                                    appState = ApplicationClosingState.UserRequested;
                                }
                                else if (res == DialogResult.Cancel)
                                {
                                    SupportUploadLogger.Log("MainForm.MainForm_FormClosing — user cancelled close");
                                    // Cancel happens before any teardown below has run, so
                                    // reopening state only needs the guard flag reset and the
                                    // backup timer restarted. _raceCloudLinkLoadAborted stays set.
                                    e.Cancel = true;
                                    this.formClosingNow = false;
                                    _backupTimer?.Start();
                                    appState = ApplicationClosingState.ClosingCanceled;
                                    return;
                                }
                            }
                        }
                        else
                            appState = ApplicationClosingState.UserRequested;
                    }
                    catch
                    {
                    }

                }
                else if (_userConfigSettings.Layouts == ConfigSettings.LayoutBehavior.AutoSaveDefault &&
                         this.ContainsFocus) // don't save when minimized
                {
                    // AutoSaveDefault writes the layout to _defaultLayout without asking. It still
                    // needs the form to contain focus.
                    GuiEnvironment.RecordUseCase("Main.File.Exit", _sendManager);
                    shouldSaveLayout = _defaultLayout;
                    appState = ApplicationClosingState.UserRequested_SavedLayout;
                }
                else
                {
                    GuiEnvironment.RecordUseCase("Main.File.Exit", _sendManager);
                    // For a user close with layout behaviour neither AskToSave nor
                    // AutoSaveDefault, or with the form unfocused, the layout goes to a separate
                    // file in the data directory. _defaultLayout is left untouched.
                    shouldSaveLayout = GetDataDirectory() + "\\" + "WINDOWS_SHUTDOWN_LAYOUT.LTI";
                    appState = ApplicationClosingState.UserRequested;
                }
            }
            else if (_exceptionCaught)
            {
                SupportUploadLogger.Log("MainForm.MainForm_FormClosing — closing due to unhandled exception, saving exception layout...");
                GuiEnvironment.RecordUseCase("Main.File.Exception", _sendManager);
                // This uses the same file name and use-case as SaveExceptionLayout.
                shouldSaveLayout = GetDataDirectory() + "\\" + "EXCEPTION_LAYOUT.LTI";
                appState = ApplicationClosingState.Exception;
            }
            else
            {
                GuiEnvironment.RecordUseCase("Main.File.Exit", _sendManager);
                shouldSaveLayout = GetDataDirectory() + "\\" + "WINDOWS_SHUTDOWN_LAYOUT.LTI";
                appState = ApplicationClosingState.WindowsShutdown;
            }

            // The holiday timer is released only after the prompt, because a cancelled close must
            // leave it running.
            if (_holidayTimer != null)
            {
                _holidayTimer.Stop();
                _holidayTimer.Tick -= _holidayTimer_Tick;
                _holidayTimer.Dispose();
            }

            // Settings are saved on every path that gets past the prompt, including exception and
            // shutdown closes.
            SaveUserConfigSettings();

            if (GuiEnvironment.symbolListForm != null)
            {
                // This handler is detached before closeWindows runs. Otherwise closing the symbol
                // list form would call CreateSymbolListForm through SymbolListFormClosedMinimized
                // during shutdown.
                GuiEnvironment.symbolListForm.OnSymbolListFormCloseMinimized -= SymbolListFormClosedMinimized;
            }

            if (ChromiumBrowserExtension.IsValidWebBrowser(_webBrowser))
            {
                try
                {
                    // The browser control is removed from the form first. Disposal is then handed
                    // to BrowserManager and not done directly here.
                    Controls.Remove(_webBrowser);
                    _webBrowser.Stop();
                    _webBrowser.IsBrowserInitializedChanged -= OnIsBrowserInitializedChanged;
                    BrowserManager.RequestBrowserDisposal(_webBrowser);
                }
                catch
                {
                }
            }

            if (_webBrowserTimer != null)
            {
                try
                {
                    _webBrowserTimer.Stop();
                    _webBrowserTimer.Tick -= webBrowserTimer_Tick;
                    _webBrowserTimer.Dispose();
                    _webBrowserTimer = null;
                }
                catch
                {
                }
            }

            if (_iManager != null)
            {
                _iManager.UnsubscribeToUpdates();
                _iManager.receiveIndexEvent -= IndexManager_ReceiveIndexEvent;
            }

            // This matches the layout prompt: the default layout backup is made only when the
            // window contains focus.
            if (ContainsFocus) // don't save when minimized
            {
                CreateDefaultLayoutBackupFile(false);
            }

            DeleteOldDownloadFiles();

            // shouldSaveLayout is null when the user answered No, when no change was found, or
            // when the comparison threw. In those cases no layout, annotation or drawing-tool file
            // is written.
            if (shouldSaveLayout != null)
            {
                try
                {
                    _layoutManager.SaveAll(shouldSaveLayout);
                    SaveAnnotations();
                    SaveBrowserChartDrawingTools();
                }
                catch
                {
                    // Only _layoutManager.SaveAll can reach this catch, because SaveAnnotations
                    // and SaveBrowserChartDrawingTools handle their own exceptions.
                    GuiEnvironment.RecordUseCase("Main.File.Exit.FileSaveException", _sendManager);
                }
            }

            // This runs after the save so the layout manager sees the final closing state, for
            // example UserRequested_SavedLayout or ClosingCanceled not reached.
            _layoutManager.UpdateDefaulLayout(_defaultLayout, appState);

            // Windows are closed only after their layout has been written, since SaveAll reads the
            // open windows.
            closeWindows(CloseWindows.All);

            // All unsubscriptions share one try, so a throw in any step skips the steps after it
            // in this block.
            try
            {
                // They were leaking without this
                ConfigWindow.OnAdvancedConfigWinChanged -= AdvancedWinConfig;
                _upgradeInfo.NewInfoAvailable -= CheckVersionNow;
                _connectionMaster.LoginManager.AccountStatusUpdate -= _LoginManager_AccountStatus;
                _connectionMaster.LoginManager.UserNotificationsUpdate -= UserNotificationsHandler;
                tickPanel.MouseDoubleClick -= tickPanel_MouseDoubleClick;
                _layoutManager.SpecialSaveLayout -= GuiEnvironment.symbolListForm.SaveLayout;
                _layoutManager.SpecialSaveLayout -= SaveLayout;
                _layoutManager.SpecialSaveLayout -= GuiEnvironment.externalLinking.SaveLayout;

                _connectionMaster.PingManager.PingUpdate -= PingManager_PingUpdate;

                ToolBarIndicesSubscribe(false);

                // _optionsDialog is created once and reused by ShowOptionsForm. After this Dispose
                // it must not be shown again.
                _optionsDialog.Dispose();

                if (_backupTimer != null)
                {
                    _backupTimer.Tick -= backupTimer_Tick;
                }
            }
            catch
            {
            }

            try
            {
                SupportUploadLogger.Log("MainForm.MainForm_FormClosing — shutdown complete, calling Application.Exit");
                // If a message loop is running or the form is visible, Application.Exit ends the
                // loop normally. Otherwise Environment.Exit ends the process at once with exit
                // code 1.
                if (Application.MessageLoop || Visible)
                {
                    Application.Exit();
                }
                else
                {
                    Environment.Exit(1);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes the layout, annotations and browser drawing tools to EXCEPTION_LAYOUT.LTI in the
        /// data directory. It records the same use-cases as the exception branch of
        /// MainForm_FormClosing, and save failures are recorded but not rethrown.
        /// </summary>
        private void SaveExceptionLayout()
        {
            GuiEnvironment.RecordUseCase("Main.File.Exception", _sendManager);
            string fileName = GetDataDirectory() + "\\" + "EXCEPTION_LAYOUT.LTI";
            if (fileName != null)
            {
                try
                {
                    _layoutManager.SaveAll(fileName);
                    SaveAnnotations();
                    SaveBrowserChartDrawingTools();
                }
                catch
                {
                    GuiEnvironment.RecordUseCase("Main.File.Exit.FileSaveException", _sendManager);
                }
            }
        }

        /// <summary>
        /// Copies the current global trading, display and link settings into _userConfigSettings
        /// and persists them. Any exception is swallowed so that closing continues.
        /// </summary>
        private void SaveUserConfigSettings()
        {
            try
            {
                // The language is written only when no fixed language was assigned or when the
                // user switched language from the menu. In the example of a fixed language with no
                // menu change, the previously saved language is kept.
                if (!_useFixedLanguageAssigned ||
                    _userLanguageChanged)
                {
                    // _savedUserCulture takes precedence, and the culture manager's current
                    // culture is used only when it is null.
                    _userConfigSettings.SavedLanguage =
                        _savedUserCulture?.IetfLanguageTag ??
                        GuiEnvironment.CultureManager.Current.IetfLanguageTag;
                }

                _userConfigSettings.StartingEquity = GuiEnvironment.StartingEquity;
                _userConfigSettings.Slippage = GuiEnvironment.Slippage;
                _userConfigSettings.ShareSize = GuiEnvironment.ShareSize;
                _userConfigSettings.PositionSizing = GuiEnvironment.PositionSizing;
                _userConfigSettings.Commission = GuiEnvironment.Commission;
                _userConfigSettings.AiPositionSizing = GuiEnvironment.AiPositionSizingType;
                _userConfigSettings.AiSharesPerTrade = GuiEnvironment.AiSharesPerTrade;
                _userConfigSettings.AiDollarsPerTrade = GuiEnvironment.AiDollarsPerTrade;
                _userConfigSettings.AiRiskDollars = GuiEnvironment.AiRiskDollars;
                _userConfigSettings.MMPositionSize = GuiEnvironment.MMPositionSize;
                _userConfigSettings.MMPositionSizingMode = GuiEnvironment.MMPositionSizingMode;
                _userConfigSettings.CommonSymbolListCodes = GuiEnvironment.CommonSymbolListCodes;
                _userConfigSettings.OddsMakerColumnConfigType = GuiEnvironment.OddsMakerColumnConfigType;
                
                if (GuiEnvironment.externalLinking != null)
                {
                    // The links are serialized before CloseLinkToIB below, so the saved XML
                    // reflects the state before the link is closed.
                    _userConfigSettings.ExternalLinks = GuiEnvironment.externalLinking.ExternalLinksToXml();
                }

                if (GuiEnvironment.externalLinking != null &&
                    GuiEnvironment.externalLinking.IsDisposed == false)
                {
                    GuiEnvironment.externalLinking.CloseLinkToIB();
                }


                _userConfigSettings.SnapToGrid = GuiEnvironment.SnapToGrid;
                _userConfigSettings.UseSmallConfigWindow = GuiEnvironment.SmallConfigWindow;
                _userConfigSettings.MuteSounds = GuiEnvironment.MuteSounds;
                _userConfigSettings.SurfingEnabled = SurfManager.Instance().Enabled;
                _userConfigSettings.RecentSymbolLists = GuiEnvironment.RecentSymbolLists;
                _userConfigSettings.ShowMilitaryTime = GuiEnvironment.ShowMilitaryTime;
                _userConfigSettings.WebLinkSettings = WebLink.GetWebLinkSettings();
                // Size is set from the live window first. It is replaced by RestoreBounds when the
                // window is minimized or maximized, so the saved size is the normal window size
                // and not the maximized or minimized one.
                _userConfigSettings.Size = this.Size;
                _userConfigSettings.LimitAlertAfterHours = GuiEnvironment.LimitAlertAfterHours;
                _userConfigSettings.WarnOnPrivateList = GuiEnvironment.WarnOnPrivateList;

                if (this.WindowState == FormWindowState.Minimized ||
                    this.WindowState == FormWindowState.Maximized)
                {
                    _userConfigSettings.Size = this.RestoreBounds.Size;
                }

                _userConfigSettings.Save();
                

            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes the chart annotation cache's XML text to the annotation cache file, overwriting
        /// it. Any failure is ignored.
        /// </summary>
        private void SaveAnnotations()
        {
            try
            {
                string fileName = GetAnnotationCacheFileName();
                string annotations = GuiEnvironment.ChartAnnotationCache.Save();
                File.WriteAllText(fileName, annotations);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes the browser chart drawing-tools cache to its cache file in the same
        /// overwrite-and-ignore-errors way as SaveAnnotations.
        /// </summary>
        private void SaveBrowserChartDrawingTools()
        {
            try
            {
                string fileName = GetBrowserChartDrawingToolsCacheFileName();
                var browserChartDrawing = GuiEnvironment.BrowserChartDrawingToolsCache.Save();
                File.WriteAllText(fileName, browserChartDrawing);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reports whether the current annotations differ from _annotationSnapshot, comparing the
        /// first nodes with element order ignored. The current cache is parsed before the snapshot
        /// is checked, so unparsable cache text throws to the caller.
        /// </summary>
        private bool AnnotationsChanged()
        {
            string ann = GuiEnvironment.ChartAnnotationCache.Save();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(ann);

            XmlDocument ssDoc = new XmlDocument();
            // When no snapshot text was recorded, the annotations always count as changed, which
            // makes the closing prompt appear.
            if (_annotationSnapshot.Equals(""))
            {
                return true;
            }

            ssDoc.LoadXml(_annotationSnapshot);

            return !XMLComparer.NodesAreEqualNoOrder(doc.FirstChild, ssDoc.FirstChild);
        }

        #endregion

        /// <summary>
        /// Asks for a file name and writes the full layout plus annotations and drawing tools.
        /// </summary>
        private void saveLayoutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase("Main.File.SaveLayout", _sendManager);
            string fileName = "";

            using (SaveFileDialog SaveLayoutDialog = new SaveFileDialog())
            {
                if (_layoutManager.Directory != null)
                {
                    SaveLayoutDialog.InitialDirectory = _layoutManager.Directory;
                }

                SaveLayoutDialog.Filter = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(_appConfig, "PHRASES"), "LAYOOUT_FILTER"), "TEXT", "***");
                SaveLayoutDialog.DefaultExt = "LTI";

                // The dialog opens on the last layout name saved or loaded in this session, and
                // falls back to _defaultFileName.
                if (String.IsNullOrEmpty(_fileNameSaved))
                {
                    fileName = _defaultFileName;
                }
                else
                {
                    fileName = _fileNameSaved;
                }
                SaveLayoutDialog.FileName = CyleNia.EldeLioGUI.FileNameMethod.QuoteFileName(fileName);

                if (SaveLayoutDialog.ShowDialog() == DialogResult.OK)
                {
                    _layoutManager.SaveAll(SaveLayoutDialog.FileName);
                    // Only the file name is kept, not the folder. The next dialog starts in
                    // _layoutManager.Directory, not in the folder last used.
                    _fileNameSaved = Path.GetFileName(SaveLayoutDialog.FileName);
                    SaveAnnotations();
                    SaveBrowserChartDrawingTools();
                }
            }
        }

        /// <summary>
        /// Opens a layout file and restores it over the current windows. It shares _fileNameSaved
        /// with the save handler so both dialogs suggest the same name.
        /// </summary>
        private void loadLayoutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase("Main.File.LoadLayout", _sendManager);
            string fileName = "";

            using (OpenFileDialog LoadLayoutDialog = new OpenFileDialog())
            {
                if (_layoutManager.Directory != null)
                {
                    LoadLayoutDialog.InitialDirectory = _layoutManager.Directory;
                }

                LoadLayoutDialog.Filter = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(_appConfig, "PHRASES"), "LAYOOUT_FILTER"), "TEXT", "***");
                LoadLayoutDialog.DefaultExt = "LTI";

                if (String.IsNullOrEmpty(_fileNameSaved))
                {
                    fileName = _defaultFileName;
                }
                else
                {
                    fileName = _fileNameSaved;
                }

                LoadLayoutDialog.FileName = CyleNia.EldeLioGUI.FileNameMethod.QuoteFileName(fileName);

                if (LoadLayoutDialog.ShowDialog() == DialogResult.OK)
                {
                    // The focused dock form is cleared before Restore, which rebuilds the windows.
                    _layoutManager.DockPanelFormFocused = null;
                    _layoutManager.Restore(LoadLayoutDialog.FileName, true, _dockPanelMode, "", "", -100, true);
                    // After the restore, the layout manager's IDCount is copied back into _idCount
                    // so the form's counter matches the restored layout.
                    _idCount = _layoutManager.IDCount;
                    _fileNameSaved = Path.GetFileName(LoadLayoutDialog.FileName);
                }
            }
        }

        /// <summary>
        /// Adds one or more saved window files to the current layout without replacing it.
        /// </summary>
        private void loadWindowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase("Main.File.LoadWindow", _sendManager);
            string fileName = "";

            using (OpenFileDialog LoadLayoutDialog = new OpenFileDialog())
            {
                if (_layoutManager.Directory != null)
                {
                    LoadLayoutDialog.InitialDirectory = _layoutManager.Directory;
                }

                LoadLayoutDialog.Filter = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(_appConfig, "PHRASES"), "WINDOW_FILTER"), "TEXT", "***");
                LoadLayoutDialog.DefaultExt = "WTI";
                LoadLayoutDialog.Multiselect = true;

                if (String.IsNullOrEmpty(_fileNameAlert))
                {
                    fileName = "";
                }
                else
                {
                    fileName = _fileNameAlert;
                }

                LoadLayoutDialog.FileName = fileName;

                if (LoadLayoutDialog.ShowDialog() == DialogResult.OK)
                {
                    // Each selected file is restored on its own. A file that throws is skipped
                    // without stopping the rest, and _fileNameAlert ends up as the last file
                    // restored successfully.
                    foreach (string layout in LoadLayoutDialog.FileNames)
                    {
                        try
                        {
                            _layoutManager.Restore(layout, false, false, "", "", -100, false);
                            _fileNameAlert = Path.GetFileName(layout);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase("Main.Help.About", _sendManager);
            AboutBox ab = new AboutBox(_appConfig);
            // The box is modal, so it is disposed as soon as ShowDialog returns.
            ab.ShowDialog();
            ab.Dispose();
        }

        private void contactSupportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Only one support form is kept. An open one is restored and focused instead of
            // creating another, and no use-case is recorded in that case.
            var openForm = Application.OpenForms?.OfType<ContactSupportForm>()?.FirstOrDefault();
            if (openForm != null)
            {
                GuiEnvironment.ShowWindow(openForm.Handle, NativeMethods.SW_RESTORE);
                openForm.Focus();
                return;
            }

            GuiEnvironment.RecordUseCase("Main.Help.ContactSupport", _sendManager);
            Screen formScreen = Screen.FromControl(this);

            ContactSupportForm supportForm = new ContactSupportForm()
            {
                StartPosition = FormStartPosition.Manual,
            };

            // The form is placed in the bottom-right corner of the working area of the screen
            // holding the main window. For a working area ending at right 1920 and bottom 1040 and
            // a 400 by 300 form, the location is (1520, 740).
            supportForm.Location = new Point(formScreen.WorkingArea.Right - supportForm.Width, formScreen.WorkingArea.Bottom - supportForm.Height);
            supportForm.Show();
        }

        #region Language menu items

        /// <summary>
        /// Event response for changing the language of the software
        /// </summary>
        private void LanguageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The sender is mapped to a culture name through _languageMenuItems. The lookup is
            // outside the try, so only failures in recording or SetLanguage show the localized
            // error box.
            string cultureName = _languageMenuItems[sender as ToolStripMenuItem];
            try
            {
                GuiEnvironment.RecordUseCase("Main.Tools." + cultureName, _sendManager);
                SetLanguage(cultureName);
                // This is set only after SetLanguage succeeds. SaveUserConfigSettings reads it to
                // decide whether to store the language.
                _userLanguageChanged = true;
            }
            catch
            {
                MessageBox.Show(XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(_appConfig, "PHRASES"), "ERROR_SWITCHING_LANGUAGES"), "TEXT", "***"));
            }
        }

        /// <summary>
        /// Sets the application to the specified culture
        /// </summary>
        /// <param name="cultureName">Name of the culture.</param>
        private void SetLanguage(string cultureName)
        {
            // GetCultureInfo throws for an unknown name, and that exception reaches the caller's
            // catch.
            CultureInfo newCulture = CultureInfo.GetCultureInfo(cultureName);

            // Only the two-letter language is compared, so switching from en-US to en-GB returns
            // here and changes nothing.
            if (GuiEnvironment.CultureManager.Current.TwoLetterISOLanguageName == newCulture.TwoLetterISOLanguageName)
            {
                return;
            }

            // GuiEnvironment.LanguageChanged is true only while the culture manager and the
            // default thread cultures are being updated, then it is reset.
            GuiEnvironment.LanguageChanged = true;
            GuiEnvironment.CultureManager.Current = newCulture;
            CultureInfo.DefaultThreadCurrentUICulture = newCulture;
            CultureInfo.DefaultThreadCurrentCulture = newCulture;

            GuiEnvironment.LanguageChanged = false;
        }

        #endregion

        private void externalLinkingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase("Main.Tools.ExternalLinking", _sendManager);
            // The external linking window is created again if it was never made or has been
            // disposed. It is loaded from the links saved by SaveUserConfigSettings and positioned
            // relative to this form.
            if (GuiEnvironment.externalLinking == null || GuiEnvironment.externalLinking.IsDisposed)
            {
                GuiEnvironment.externalLinking = new ExternalLinking(_appConfig);
                GuiEnvironment.externalLinking.ExternalLinksFromXml(_userConfigSettings.ExternalLinks);
                GuiEnvironment.SetWindowOpeningPosition(GuiEnvironment.externalLinking, this);
            }

            GuiEnvironment.externalLinking.Visible = true;

            ChangeWindowState(GuiEnvironment.externalLinking, GuiEnvironment.externalLinking.WindowState = FormWindowState.Normal);

            GuiEnvironment.externalLinking.BringToFront();
        }

        private void optionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowOptionsForm(this, null, null);
        }

        /// <summary>
        /// Shows the shared options dialog modally, optionally opened on a named tab and subtab.
        /// When the dialog returns OK, it reapplies settings that the dialog may have changed.
        /// </summary>
        private void ShowOptionsForm(Form parentForm, string tabName = null, string subTabName = null)
        {
            GuiEnvironment.RecordUseCase("Main.Tools.Options", _sendManager);

            _optionsDialog.StartPosition = FormStartPosition.Manual;
            // The dialog is centred on the parent form's position using this form's size. For a
            // parent at (100, 50), a 1200 by 800 main form and a 600 by 400 dialog, the result is
            // (400, 250). SetWindowOpeningPosition is then applied.
            _optionsDialog.Location = new Point(parentForm.Location.X + (this.Width / 2) - (_optionsDialog.Width / 2), parentForm.Location.Y + (this.Height / 2) - (_optionsDialog.Height / 2));
            GuiEnvironment.SetWindowOpeningPosition(_optionsDialog,parentForm);

            _optionsDialog.UpdateSocialNetworkConnectionsVisibility();
            _optionsDialog.LoadAiAssistantOptions();

            try
            {
                if (!string.IsNullOrEmpty(tabName))// show a tab if a tab name is specified
                {
                    _optionsDialog.ShowTabByName(tabName, subTabName);
                }
                _optionsDialog.ShowDialog();

                // The result is read from the dialog's DialogResult property after ShowDialog
                // returns, and the follow-up steps run only on OK.
                if (_optionsDialog.DialogResult == DialogResult.OK)
                {
                    // refresh csv logger
                    SetCSVLogger(GuiEnvironment.CSVLogger);

                    // Surfing is re-read from _userConfigSettings because the dialog edits the
                    // settings object and not SurfManager directly.
                    SurfManager.Instance().Enabled = _userConfigSettings.SurfingEnabled;

                    // CheckVersionNow is rerun because ShowBetaUpgrades may have changed, and that
                    // selects the upgrade state to read.
                    CheckVersionNow();

                    SetWindowTitle();

                    bool devModeHighlight = GuiEnvironment.DevelopmentMode;
                    bool highlightSetting = XmlHelper.Property(XmlHelper.Node(GuiEnvironment.XmlConfig, "HIGHLIGHT_DEVELOPMENT_MODE"), "ENABLED", "NO") == "YES";
                    // The menu strip colour is only ever set here, never reset. Both development
                    // mode and a config value of "YES" are needed, and the setting defaults to
                    // "NO".
                    if (devModeHighlight && highlightSetting)
                    {
                        menuStrip1.BackColor = Color.MistyRose;
                    }

                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets the main application's title based on the development mode
        /// </summary>
        private void SetWindowTitle()
        {
            // The update is marshalled through BeginInvokeIfRequired, so this can be called from a
            // non-UI thread. In development mode the connection name is appended to the title.
            MiscHelper.BeginInvokeIfRequired(this, () =>
            {
                string appName = GetAppName();
                if (GuiEnvironment.DevelopmentMode)
                {
                    Text = appName + " [Dev Mode, " + _userConfigSettings.ConnectionName + "]";
                }
                else
                {
                    Text = appName;
                }
            });
        }

        /// <summary>
        /// Gets the application name from the app configuration, then from the global settings
        /// </summary>
        private string GetAppName()
        {
            const string defaultAppName = "CyleNia Pro AI";

            // A value equal to the default name is treated as not set, so the lookup falls through
            // to GlobalSettings. The constant is returned only when neither source gives a
            // different name.
            string appName = XmlHelper.PropertyForCulture(XmlHelper.Node(_appConfig, "APP_NAME"), "TEXT", defaultAppName);
            if (appName != defaultAppName)
            {
                return appName;
            }

            string globalAppName = XmlHelper.PropertyForCulture(XmlHelper.Node(GuiEnvironment.GlobalSettings, "APP_NAME"), "TEXT", defaultAppName);
            if (globalAppName != defaultAppName)
            {
                return globalAppName;
            }

            return defaultAppName;
        }

        /// <summary>
        /// Handles the form closing of the symbol list form
        /// </summary>
        private void SymbolListFormClosedMinimized()
        {
            // Raised by the symbol list form. The handler is detached during closing so shutdown
            // does not recreate the form.
            CreateSymbolListForm();
        }

        private void symbolListsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase("Main.Tools.SymbolLists", _sendManager);

            // This relies on GuiEnvironment.symbolListForm already existing. It restores a
            // minimized form before showing it and reapplies the font.
            GuiEnvironment.symbolListForm.WindowState = FormWindowState.Normal;
            GuiEnvironment.symbolListForm.Visible = true;

            GuiEnvironment.symbolListForm.selectTheFont();
            GuiEnvironment.symbolListForm.BringToFront();
        }

        private void newMultiStrategyWindowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase("Main.File.NewMultiStrat", _sendManager);
            
            // There is a lookup order. A DEFAULT_MULTI.WTI in the layout directory wins, then one
            // under the common application data folder for _appNameInternal, and otherwise a blank
            // MultiStrategy window is opened.
            string defaultLayoutLocation = _layoutManager.Directory + "\\DEFAULT_MULTI.WTI";
            string environmentSettingsMulti =
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                "\\" + _appNameInternal + "\\DEFAULT_MULTI.WTI";

            if (File.Exists(defaultLayoutLocation))
            {
                _layoutManager.Restore(defaultLayoutLocation, false, GuiEnvironment.openInDockWindow, _mainDockPanelName, _mainDockPanelTitle, -200, false);
            }
            else if (File.Exists(environmentSettingsMulti))
            {
                _layoutManager.Restore(environmentSettingsMulti, false, GuiEnvironment.openInDockWindow, _mainDockPanelName, _mainDockPanelTitle, -200, false);
            }
            else
            {
                MultiStrategy msForm = new MultiStrategy(_connectionMaster);
                GuiEnvironment.SetWindowOpeningPosition(msForm, null);
                msForm.Show();
            }
        }

        /// <summary>
        /// Shows or hides the upgrade menu entries. The state is checked only when an upgrade URL
        /// is known, and either the beta or the production state is read depending on
        /// ShowBetaUpgrades. It runs from the NewInfoAvailable event and after the options dialog
        /// returns OK.
        /// </summary>
        private void CheckVersionNow()
        {
            bool isUpgradeAvailable = false;
            if(_upgradeInfo.UpgradeUrl != null)
            {
                UpgradeInfo.State state;
                if (_userConfigSettings.ShowBetaUpgrades)
                {
                    state = _upgradeInfo.BetaState;
                }
                else
                {
                    state = _upgradeInfo.ProductionState;
                }
                // Only NeedUpgrade counts as an available upgrade; every other state hides the
                // entries.
                isUpgradeAvailable = state == UpgradeInfo.State.NeedUpgrade;
            }
            if (isUpgradeAvailable) 
            {
                upgradeNowToolStripMenuItem.ForeColor = Color.Green;
                // The localized text is set only when showing the item. When it is hidden, the
                // previous text is left in place.
                upgradeNowToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig, "FILE_MENU"), "PHRASES"), "UPGRADE_NOW"), "TEXT", "***");
            }
            upgradeNowToolStripMenuItem.Visible = isUpgradeAvailable;
            upgradeNowSeperatorToolStripMenuItem.Visible = isUpgradeAvailable;
            newToolStripMenuItem.ForeColor = isUpgradeAvailable ? Color.Green : SystemColors.ControlText;
            newToolStripMenuItem.DropDown.Items.OfType<ToolStripItem>().ToList().ForEach(item =>
            {
                if (item is ToolStripMenuItem tItem)
                {
                    tItem.Font = tItem.Font;
                }
            });
            // The New menu turns green and bold when an upgrade exists, and returns to ControlText
            // and regular style otherwise.
            newToolStripMenuItem.Font = new Font(newToolStripMenuItem.Font, isUpgradeAvailable ? FontStyle.Bold : FontStyle.Regular);
            // The options dialog gets the same UpgradeInfo so its upgrade display matches the
            // menu.
            _optionsDialog.UpdateUpgradeInfo(_upgradeInfo);
        }
    }
}
