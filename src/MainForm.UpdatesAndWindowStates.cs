/*
 * Part of the main form that starts the automatic update check, handles its result, and keeps
 * child windows in step when the main window is minimized or restored. It also serves the
 * extension hooks that add menu items, a toolbar panel and monitor controls, and handles several
 * menu clicks that open windows or change global settings. MainForm_Resize and SaveWindowStateList
 * share _handleWindowStateList and _lastWindowState. Each child's state is recorded before the
 * children are minimized, so a later restore can reapply the recorded states. _manualAutoUpdate is
 * read and then cleared by the update callback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using IWshRuntimeLibrary;
using CyleNia.Extensions;
using CyleNia.Logging;
using CyleNia.EldeLioData.Interfaces;
using CyleNia.EldeLioGUI;
using CyleNia.XML;
using File = System.IO.File;

namespace EldeLio
{
    
    public partial class MainForm : Form, ICultureListener, IFont, IMainProgram, ISnapToGrid, IDemoMode
    {

        private void AutoUpdate()
        {
            // When _optimaBuild is set, no update check runs at all.
            if(_optimaBuild) return;
            // The link is chosen in priority order: development mode wins over the beta setting,
            // and production is the fallback. An entry that is missing or empty gives "", which
            // skips the check below.
            if (GuiEnvironment.DevelopmentMode)
            {
                _autoUpdateLink = XmlHelper.PropertyForCulture(XmlHelper.Node(GuiEnvironment.GlobalSettings, "AUTO_UPDATE_LINK_DEV"), "TEXT", "");
            }
            else if (_userConfigSettings.ShowBetaUpgrades)
            {
                _autoUpdateLink = XmlHelper.PropertyForCulture(XmlHelper.Node(GuiEnvironment.GlobalSettings, "AUTO_UPDATE_LINK_BETA"), "TEXT", "");
            }
            else
            {
                _autoUpdateLink = XmlHelper.PropertyForCulture(XmlHelper.Node(GuiEnvironment.GlobalSettings, "AUTO_UPDATE_LINK_PROD"), "TEXT", "");
            }

            // The check is also skipped whenever a debugger is attached, so debug sessions never
            // pop up the updater.
            if (!string.IsNullOrEmpty(_autoUpdateLink) && !Debugger.IsAttached)
            {
                try
                {

                    // Synchronous makes the library run the check on the calling thread rather
                    // than in the background. TopMost keeps its dialogs above the other windows.
                    AutoUpdaterDotNET.AutoUpdater.Synchronous = true;
                    AutoUpdaterDotNET.AutoUpdater.TopMost = true;

                    // Detaching first and then attaching means a handler is registered only once,
                    // even when AutoUpdate runs more than once.
                    AutoUpdaterDotNET.AutoUpdater.CheckForUpdateEvent -= AutoUpdaterOnCheckForUpdateEvent;
                    AutoUpdaterDotNET.AutoUpdater.CheckForUpdateEvent += AutoUpdaterOnCheckForUpdateEvent;

                    // Same detach-then-attach step, for the exit request the updater raises before
                    // it installs an update.
                    AutoUpdaterDotNET.AutoUpdater.ApplicationExitEvent -= AutoUpdater_ApplicationExitEvent;
                    AutoUpdaterDotNET.AutoUpdater.ApplicationExitEvent += AutoUpdater_ApplicationExitEvent;

                    AutoUpdaterDotNET.AutoUpdater.Start(_autoUpdateLink);

                }
                catch (Exception e)
                {
                    // The error is logged and then rethrown, so the caller still sees the failure.
                    TILogger.Error(e.Message, e);
                    throw;
                }

            }
        }

        private void AutoUpdater_ApplicationExitEvent()
        {
            // Passing true closes the form without saving, so the updater can replace the program
            // files.
            CloseApplication(true);
        }

        private void AutoUpdaterOnCheckForUpdateEvent(AutoUpdaterDotNET.UpdateInfoEventArgs args)
        {
            // A failed check falls through silently, with no message even for a manual check. The
            // flag is still cleared at the end.
            if (args.Error == null)
            {
                if (args.IsUpdateAvailable)
                {
                    // The callback may arrive off the UI thread, so the splash cancel and the
                    // update form are marshalled onto the form's thread.
                    MiscHelper.InvokeIfRequired(this, new MethodInvoker(delegate
                    {
                        // The splash is cancelled first so it cannot cover the update dialog.
                        Splash.Cancel();
                        AutoUpdaterDotNET.AutoUpdater.ShowUpdateForm(args);
                    }));

                }
                else
                {
                    // The "no update" message appears only for a user-started check. Automatic
                    // checks stay silent.
                    if (_manualAutoUpdate)
                    {
                        MessageBox.Show("There is no update available please try again later.", "No update available", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                    }
                }
            }
            // Cleared on every path, so the next automatic check does not inherit a manual
            // request.
            _manualAutoUpdate = false;
        }

        

        private void upgradeNowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase(@"Main.File.UpgradeNow", _sendManager);
            // Opens whatever URL _upgradeInfo currently holds, through the shell's default
            // handler.
            NativeMethods.ShellExecute(_upgradeInfo.UpgradeUrl);
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Each tick asks for fresh version information, so the timer interval sets how often
            // upgrades are polled.
            RequestVersionInfo();
        }

        /// <summary>
        /// Will request the latest upgrade information when called
        /// </summary>
        private void RequestVersionInfo()
        {
            _upgradeInfo.RequestVersionInfo();
        }

        public void CloseApplication(bool closeNow)
        {
            if (closeNow)
            {
                // The flag is set before Close so it is already true when the form's closing
                // handlers run. A false argument does nothing.
                _closeWithoutSaving = true;
                this.Close();
            }
        }

        private void createShortcut(string shortcutFileName, string shortcutTargetPath, string shortcutDescription)
        {
            // Create the shortcut
            WshShellClass wshShell = new WshShellClass();
            // CreateShortcut returns an untyped COM object, which is cast to the shortcut
            // interface so its properties can be set. Nothing is written to disk until Save.
            IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)wshShell.CreateShortcut(shortcutFileName);
            // The file or directory for which you're creating the shortcut
            shortcut.TargetPath = shortcutTargetPath;
            shortcut.Description = shortcutDescription;
            // Save the shortcut
            shortcut.Save();
        }
       
        private void fontToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase(@"Main.Tools.ResetFont", _sendManager)  ;
            // Builds a fresh regular font from the default face and point size, replacing any user
            // choice.
            GuiEnvironment.FontSettings = new Font(GuiEnvironment.DEFAULT_FONT, GuiEnvironment.DEFAULT_FONTSIZE, FontStyle.Regular, GraphicsUnit.Point);

            // Stored in the user configuration so the reset lasts beyond the session.
            _userConfigSettings.Fonts = GuiEnvironment.FontSettings;

            // OpenForms is copied with ToList so the loop is not disturbed if forms open or close
            // while fonts are reapplied.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (form is IFont && !form.IsDisposed)
                {
                    ((IFont)form).selectTheFont();
                }
            }
        }

        private void MainForm_Resize(object sender, EventArgs e)
        {
            

            // Plain moves and resizes while the window stays Normal return here. A change such as
            // Minimized to Normal goes on to the restore logic.
            if (_lastWindowState == WindowState && WindowState == FormWindowState.Normal)
            {
                return;
            }
            

            if (_mainFormMinimized)
            {
                 SaveWindowStateList();
             }
            
             // The restore branch runs only when the main window becomes Normal and more than one
             // child state was saved, for example two or more child windows.
             if (WindowState == FormWindowState.Normal && _handleWindowStateList.Count > 1 )
             {

                 // First pass: a child that is still minimized but was saved as Maximized is
                 // maximized again and brought forward.
                 foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                 {
                    
                     if (form != this && !form.IsDisposed  && form.WindowState == FormWindowState.Minimized)
                     {
                         foreach (WindowStateList handleState in _handleWindowStateList.ToList())
                         {
                             if (handleState.handle == form.Handle &&
                                 (handleState.windowState == FormWindowState.Maximized ))
                             {
                                 
                                     ChangeWindowState(form, FormWindowState.Maximized);
                                     form.BringToFront();
                                 
                             }
                         }
                     }
                 }

                 // Second pass: every child not already maximized is set back to its saved state
                 // wherever that differs from its current one.
                 foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                 {
                     if (form != this && !form.IsDisposed && form.WindowState != FormWindowState.Maximized  )
                     {
                         foreach (WindowStateList handleState in _handleWindowStateList.ToList())
                         {
                             if (handleState.handle == form.Handle && handleState.windowState != form.WindowState )
                             {

                                 ChangeWindowState(form, handleState.windowState);
                                 form.BringToFront();

                             }
                         }
                     }
                 }

                     // Clearing the flag lets the next minimize take a fresh list and minimize the
                     // children again; the restored state lets later plain resizes return early.
                     _mainFormMinimized = false;
                     _lastWindowState = WindowState;
                     // The main window is brought forward last, so it sits above the children that
                     // were just raised.
                     BringToFront();

             }
            
            // Runs only on the first minimize event while the flag is clear, so repeated minimize
            // notifications do not take a new snapshot.
            if ((WindowState == FormWindowState.Minimized) && !_mainFormMinimized )
            {
                 // The snapshot must be taken before the children are minimized; otherwise every
                 // saved state would read Minimized.
                 SaveWindowStateList();

                foreach (var form in Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList())
                {
                    // Dock forms minimize their charts and are minimized directly. Document dock
                    // windows of either namespace, forms inside them, the main form and the form
                    // titled "CyleNiaProIsRunning" are left untouched.
                    if (form is MainDockForm)
                    {
                        ((MainDockForm)form).MinimizeRestoreCharts(true);
                        form.WindowState = FormWindowState.Minimized;
                    }else if (!(form is WindowDocumentDock) && !(form.ParentForm is WindowDocumentDock) &&
                              !(form is EldeLioAutoTradeExtension.WindowDocumentDock) && !(form.ParentForm is EldeLioAutoTradeExtension.WindowDocumentDock)
                              && form != this && form.Text != "CyleNiaProIsRunning")
                    {
                        ChangeWindowState(form, FormWindowState.Minimized);
                    }
                }
            } 
        }

        private void ChangeWindowState(Form form, FormWindowState formWindowState)
        {
            // Disposed, hidden or null forms are skipped, so hidden windows are never shown by a
            // placement change.
            if(form == null || form.IsDisposed || !form.Visible)
                return;
            
            NativeMethods.WINDOWPLACEMENT placement = new NativeMethods.WINDOWPLACEMENT();
            // Reads the current placement first, so only showCmd changes and the saved normal
            // position and size are kept.
            NativeMethods.GetWindowPlacement(form.Handle, ref placement);
            
            // Maps the WinForms state onto the Win32 show command used by SetWindowPlacement.
            if (formWindowState == FormWindowState.Maximized)
            {
                placement.showCmd = NativeMethods.SW_SHOWMAXIMIZED;
            }
            else if (formWindowState == FormWindowState.Minimized)
            {
                placement.showCmd = NativeMethods.SW_SHOWMINIMIZED;
            }
            else if (formWindowState == FormWindowState.Normal)
            {
                placement.showCmd = NativeMethods.SW_NORMAL;
            }
            else
            {
                placement.showCmd = NativeMethods.SW_RESTORE;
            }

            NativeMethods.SetWindowPlacement(form.Handle, ref placement);
            
        }

        private void SaveWindowStateList()
        {
            // The list is rebuilt from scratch each time, so it holds one entry for every open,
            // undisposed form except the main one.
            _handleWindowStateList.Clear();
            foreach (var form in Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList())
            {
                if (form != this)
                {
                    var state = new WindowStateList();
                    state.handle = form.Handle;
                    state.windowState = form.WindowState;
                    
                    _handleWindowStateList.Add(state);
                }
                else
                {
                    // The main form's own state goes into _lastWindowState instead. During a
                    // minimize this records Minimized, so the following restore is not skipped by
                    // the early return.
                    _lastWindowState = WindowState;
                }
            }
        }
#region EXTENSIONS 
        ToolStripMenuItem IMainProgram.AddToToolsMenu(String name, System.Action callback)
        {
            // The extension separator becomes visible once any extension item is added.
            seperatorForExtensions.Visible = true;

            ToolStripMenuItem item = new ToolStripMenuItem(name);
            if (callback != null)
                item.Click += new EventHandler(delegate(object sender, EventArgs e) { callback(); });

            // Ampersand mnemonic markers are removed before matching. For example, "&Money
            // Machine" becomes "Money Machine" and matches the exact check below.
            string strippedName = System.Text.RegularExpressions.Regex.Replace(name, @"(\&)", "");
            if (strippedName.Contains("Brokerage Plus"))
            {
                // Fixed positions in the New menu. Inserting at index 2 or 3 requires that many
                // items to be present already, or Insert throws.
                newToolStripMenuItem.DropDown.Items.Insert(2, item);
            }
            else if(strippedName.Equals("Money Machine"))
            {
                newToolStripMenuItem.DropDown.Items.Insert(3, item);
            }
            else if (strippedName.Contains("Market Explorer"))
            {
                // Market Explorer goes just above the extension separator, pushing the separator
                // down by one.
                var index =  newToolStripMenuItem.DropDown.Items.IndexOf(seperatorForExtensions);
                newToolStripMenuItem.DropDown.Items.Insert(index, item);
            }
            else
            {
                // Any other name is appended after the separator, at the end of the menu.
                newToolStripMenuItem.DropDown.Items.Add(item);
            }

            return item;
        }

        ToolStripMenuItem IMainProgram.AddToRealToolsMenu(String name, System.Action callback)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(name);

            if (callback != null)
                item.Click += new EventHandler(delegate(object sender, EventArgs e) { callback(); });

            // Always inserted at position 4 of the Tools menu, so that menu must already hold at
            // least four items.
            toolsToolStripMenuItem.DropDown.Items.Insert(4, item);
            return item;
        }

        ToolStripControlHost IMainProgram.AddPanelToToolBar(Action liveCallback, Action simCallback)
        {
   
            BrokeragePlusStartPanel panel = new BrokeragePlusStartPanel();

            if (liveCallback != null)
            {
                // Each button is wired only when its callback is given, so a null callback leaves
                // that button without a handler.
                panel.ClickLive += new EventHandler(delegate(object sender, EventArgs e) { liveCallback(); });
            }

            if (simCallback != null)
            {
                panel.ClickSim += new EventHandler(delegate(object sender, EventArgs e) { simCallback(); });
            }

            // The host height follows the current font height, so the panel scales with the user's
            // font setting.
            int height = CyleNia.EldeLioGUI.GuiEnvironment.FontSettings.Height;

            var toolStripControl = new ToolStripControlHost(panel) { Alignment = ToolStripItemAlignment.Left, Height = height, Padding = new Padding(0),
                Margin = new Padding(2, 1, 2, 1), Visible = true};
            // Placed at index 6 of the menu strip, which needs at least six items already there.
            menuStrip1.Items.Insert(6, toolStripControl);

            return toolStripControl;
        }

        IConnectionMaster IMainProgram.ConnectionMaster
        {
            get { return _connectionMaster; }
        }

        void IMainProgram.AddMonitorControl(Control control)
        {
      
            // Each control gets a new column whose absolute width equals the control's width at
            // the time it is added.
            tableLayoutPanel1.ColumnCount++;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, control.Width));
            control.Dock = DockStyle.None;
            // Docking is turned off and all four sides are anchored, so the control stretches to
            // fill its cell.
            control.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            // The control goes in the newly added last column, in row 0.
            tableLayoutPanel1.Controls.Add(control, tableLayoutPanel1.ColumnCount - 1, 0);
        }

        #endregion

        private void newCompareCountWindowToolStripMenuItem_Click(object sender, EventArgs e)
        {

            GuiEnvironment.RecordUseCase("Main.File.NewCompareCount", _sendManager);

            // The per-user layout directory is tried first. The shared application-data copy is
            // the fallback. With neither, the sample settings are used.
            string filePath = _layoutManager.Directory + @"\DEFAULT_CompareCount.WTI";
            string defaultFilePath = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\" + _appNameInternal + @"\DEFAULT_CompareCount.WTI";

            XmlNode xmlNode = null;
            Settings settings = Settings.DecentSample();

            if (File.Exists(filePath))
            {
                xmlNode = _layoutManager.GetXmlFromFile(filePath);
            }
            else if (File.Exists(defaultFilePath))
            {
                xmlNode = _layoutManager.GetXmlFromFile(defaultFilePath);
            }

            if (xmlNode != null)
            {
                // Saved settings are loaded over the sample only when a file was found.
                settings.Load(XmlHelper.Node(xmlNode, "WINDOW"));
            }

            using (CyleNia.EldeLioGUI.CompareCountConfig c = new CyleNia.EldeLioGUI.CompareCountConfig(_connectionMaster, settings, true))
            {
                c.ShowDialog();

                if (c.DialogResult == DialogResult.OK)
                {
                    // The window is built only when the dialog is confirmed with OK.
                    CompareCount compareCount = new CompareCount(_connectionMaster);
                    compareCount.Restore(XmlHelper.Node(xmlNode, @"WINDOW"), false, false, GuiEnvironment.openInDockWindow,
                         _mainDockPanelName, _mainDockPanelTitle, "");
                    // Assigned after Restore so the settings confirmed in the dialog override
                    // whatever Restore applied.
                    compareCount.Settings = settings;
                    compareCount.UpdateChartDisplay();
                    compareCount.Show();

                    // The opening position is applied after Show, with no owner form passed.
                    GuiEnvironment.SetWindowOpeningPosition(compareCount, null);
                }
            }
        }

        private void saveToCloudToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase("Main.File.SaveToCloud", _sendManager);

            // Saves through the connection's send manager, passing null and false as the remaining
            // arguments.
            SaveToCloud.DoIt( _connectionMaster.SendManager, null, false);
            
        }

        private void loadFromCloudToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase("Main.File.LoadFromCloud", _sendManager);
            // Loads using the current dock-panel mode, so layouts open in the matching window
            // style.
            LoadFromCloud.DoIt( _connectionMaster.SendManager, false, _dockPanelMode );
        }

        public void SetSnapToGrid(bool enabled)
        {
            formSnapper1.Enabled = enabled;
            // The Windows 10 size adjustments are applied only when snapping is switched on.
            // Switching it off leaves the earlier values in place.
            if (GuiEnvironment.RunningWin10 && enabled)
            {
                formSnapper1.Win10HeightAdjustment = GuiEnvironment.HEIGHT_INCREASE;
                formSnapper1.Win10WidthAdjustment = GuiEnvironment.WIDTH_INCREASE;
            }
        }

        public void SetCSVLogger( bool enabled)
        {
            // Each open alert form and top-list form gets the same enabled flag for its extension
            // items; disposed forms are skipped.
            List<AlertForm> alertFormsToToggle =
                Application.OpenForms.OfType<AlertForm>().Where(x => !x.IsDisposed).ToList();
            if (alertFormsToToggle.Count > 0)
            {
                foreach (var alert in alertFormsToToggle)
                {
                    alert.ToggleExtensionItems(enabled);
                }
            }
            
            List<TopListForm> topListsToToggle =
                Application.OpenForms.OfType<TopListForm>().Where(x => !x.IsDisposed).ToList();
            if (topListsToToggle.Count > 0)
            {
                foreach (var topList in topListsToToggle)
                {
                    topList.ToggleExtensionItems(enabled);
                }
            }
        }

        private void newSingleStockToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Opens a new single-stock window in the main dock panel when docking is enabled, with
            // no initial symbol or settings.
            CyleNia.EldeLioGUI.EnhancedSingleStockWindow.EnhancedSingleStockDockWindow.OpenNewSingleStockWindow(null, null, GuiEnvironment.openInDockWindow,_mainDockPanelName,_mainDockPanelTitle, "");
        }
        private void welcomeScreenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase(@"Main.Tools.WelcomeScreen", _sendManager);

            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                // An existing window is reused only if its title is exactly "Welcome Screen". A
                // window opened with a different configured title does not match, so another one
                // opens.
                if (form is WelcomeScreen && !form.IsDisposed && form.Text == "Welcome Screen")
                {
                    form.Visible = true;
                    form.WindowState = FormWindowState.Normal;
                    form.BringToFront();
                    return;
                }
            }

            // URL, size and title all come from NEW_MENU/PHRASES/WELCOME_SCREEN in the app config.
            // The defaults are 150 by 600 when the entries are absent.
            var url = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig,"NEW_MENU"),"PHRASES"), "WELCOME_SCREEN"), "TEXT", @"https://www.vendor.example");
            var width = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig,"NEW_MENU"),"PHRASES"), "WELCOME_SCREEN"), "WIDTH", 150);
            var height = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig,"NEW_MENU"),"PHRASES"), "WELCOME_SCREEN"), "HEIGHT", 600);

            WelcomeScreen welcomeScreen = new WelcomeScreen(true,url) { Text = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig,"NEW_MENU"),"PHRASES"), "WELCOME_SCREEN"), "TITLE", @"Welcome Screen"), Size = new Size(width,height) };
            welcomeScreen.Show();

            GuiEnvironment.SetWindowOpeningPosition(welcomeScreen, this);
        }

        private void channelBarToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GuiEnvironment.RecordUseCase(@"Main.Tools.ChannelBar", _sendManager);

            // Outside dock-panel mode, an existing channel bar is reused. In dock mode a new one
            // is always created.
            if (!_dockPanelMode)
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form is ChannelBarForm && !form.IsDisposed)
                    {
                        form.Visible = true;
                        form.WindowState = FormWindowState.Normal;
                        form.BringToFront();
                        return;
                    }
                }
            }
            
            var url = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig,"NEW_MENU"),"PHRASES"), "CHANNEL_BAR"), "TEXT", @"https://www.vendor.example");

            // Redirect URLs get the escaped user name plus the current tick count. The tick value
            // makes every request URL different, so a cached page is not reused.
            if (url.Contains("Redirect.php"))
            {
                url = url + "?user_name=" + Uri.EscapeDataString(_connectionMaster.LoginManager.Username ?? "") +
                      "&cache=" + DateTime.Now.Ticks;
            }

            var width = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig,"NEW_MENU"),"PHRASES"), "CHANNEL_BAR"), "WIDTH", 180);
            var height = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig,"NEW_MENU"),"PHRASES"), "CHANNEL_BAR"), "HEIGHT", 600);

            // On Windows 10 the configured increases are added to the size. For example, the
            // default 180 by 600 grows by WIDTH_INCREASE and HEIGHT_INCREASE.
            if (GuiEnvironment.RunningWin10)
            {
                width += GuiEnvironment.WIDTH_INCREASE;
                height += GuiEnvironment.HEIGHT_INCREASE;
            }
            
            ChannelBarForm channelBar = new ChannelBarForm(true, url) { Text = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node( _appConfig ,"NEW_MENU"),"PHRASES"), "CHANNEL_BAR"), "TITLE", @"Channel Bar"), Size = new Size(width,height), DockPanelMode = _dockPanelMode, Docked = false };
            
            // Here the opening position is set before Show, relative to the main form.
            GuiEnvironment.SetWindowOpeningPosition(channelBar, this);

            channelBar.Show();
        }

        private void UpdateSurfingStatus(bool enabled, double percentTillNextSurf)
        {
            // While surfing, the item shows a pause image so a click reads as pausing. When
            // paused, it shows a play image.
            if (enabled)
            {
                surfingMenuItem.Image = EldeLio.Properties.Resources.pause;
                surfingMenuItem.ToolTipText = "Pause Idea Surfing™";
                surfingMenuItem.Text = "Currently Idea Surfing™";
                return;
            }
            surfingMenuItem.Image = EldeLio.Properties.Resources.play;
            surfingMenuItem.ToolTipText = "Start Idea Surfing™";
            surfingMenuItem.Text = "Idea Surfing™ Paused";
        }

        private void muteSoundMenuItem_Click(object sender, EventArgs e)
        {
            // The global mute flag, the menu icon and the speech manager's mute are switched
            // together so they stay in agreement.
            if (GuiEnvironment.MuteSounds == true)
            {
                GuiEnvironment.MuteSounds = false;
                muteSoundMenuItem.Image = EldeLio.Properties.Resources.speaker;
                _speechManager.Mute = false;
            }
            else
            {
                GuiEnvironment.MuteSounds = true;
                muteSoundMenuItem.Image = EldeLio.Properties.Resources.speaker_mute;
                _speechManager.Mute = true;
            }
        }

        private void MainForm_LocationChanged(object sender, EventArgs e)
        {
            // The main window's position and screen are published globally on every move, where
            // any code with access to GuiEnvironment can read them.
            GuiEnvironment.currentMainWindowTop = this.Top;
            GuiEnvironment.currentMainWindowLeft = this.Left;
            GuiEnvironment.CurrentScreen = Screen.FromControl(this);
        }

        private void newChartWindowtoolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Defaults are loaded before the charts open, so new charts start from the saved
            // default chart file.
            SetDefaultChartSettings();

            Charts.OpenNewCharts(null, GuiEnvironment.openInDockWindow, _mainDockPanelName, _mainDockPanelTitle, "");
        }

        private void SetDefaultChartSettings()
        {
            // CLICKED_CHARTS is set even when no default file exists.
            GuiEnvironment.CLICKED_CHARTS = true;
            string filePath = _layoutManager.Directory + @"\DEFAULT_CHART.WTI";
            string defaultFilePath = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\" + _appNameInternal + @"\DEFAULT_CHART.WTI";

            XmlNode xmlNode = null;

            // Same lookup order as for compare-count windows: per-user layout directory first,
            // then shared application data.
            if (File.Exists(filePath))
            {
                xmlNode = _layoutManager.GetXmlFromFile(filePath);
            }
            else if (File.Exists(defaultFilePath))
            {
                xmlNode = _layoutManager.GetXmlFromFile(defaultFilePath);
            }

            if (xmlNode != null)
            {
                // Charts keeps the defaults only when a file was actually read. Otherwise its
                // current defaults stay.
                Charts.SetDefaultChartSettings(xmlNode);
            }
        }

        public void OnDemoModeChanged()
        {
            // Copies the login's demo state into the static flags read by charts and limit alerts,
            // so both follow each change.
            Charts.InDemoMode = _connectionMaster.LoginManager.IsDemo;
            CyleNia.EldeLioGUI.LimitAlerts.LimitAlertsForm.inDemoMode = _connectionMaster.LoginManager.IsDemo;
        }

        private void WindowsVersion()
        {
            // The Windows 10 handling runs only when the reported major version is 10.
            if (Environment.OSVersion.Version.Major.Equals(10))
            {
                // The fix stays on unless DISABLE_WIN10_FIX has ENABLED set to something other
                // than "NO". A missing entry counts as "NO".
                if (XmlHelper.Property(XmlHelper.Node(GuiEnvironment.XmlConfig, "DISABLE_WIN10_FIX"), "ENABLED", "NO") == "NO")
                {
                    GuiEnvironment.RunningWin10 = true;
                }
                // The size increases are read even when the fix is disabled. The current values
                // serve as defaults when the config has no entry.
                GuiEnvironment.WIDTH_INCREASE = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.XmlConfig, "WIN10_LAYOUT_FIX"), "WIDTH_INCREASE"), "VALUE",GuiEnvironment.WIDTH_INCREASE);
                GuiEnvironment.HEIGHT_INCREASE = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.XmlConfig, "WIN10_LAYOUT_FIX"), "HEIGHT_INCREASE"), "VALUE",GuiEnvironment.HEIGHT_INCREASE);
            }
        }
    }
}
