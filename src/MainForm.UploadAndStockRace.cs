namespace EldeLio {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.Configuration;
	using System.Data;
	using System.Drawing;
	using System.Net;
	using System.Text;
	using System.Windows.Forms;
	using System.Runtime;
	using System.IO;
	using System.Xml;
	using CyleNia;
	using System.Media;
	using CyleNia.ServerConnection;
	using CyleNia.EldeLioData.Interfaces;
	using static CyleNia.EldeLioGUI.OkForm;
	using System.Windows.Forms.VisualStyles;
	using System.Drawing.Drawing2D;
	using System.Xml.XPath;
	using System.Linq;
	using CyleNia.EldeLioSpeechManager;
	using CyleNia.EldeLioGUI.UserNotifications;
	using CyleNia.Extensions;
	using WeifenLuo.WinFormsUI.Docking;
	using static CyleNia.EldeLioData.LoginManager;
	using static CyleNia.XML.XmlHelper;
	using static CyleNia.EldeLioGUI.GuiEnvironment;
	using static CyleNia.XML.XmlLibrary;
	using static CyleNia.EldeLioGUI.LayoutManager;
	using IWshRuntimeLibrary;
  using System.Runtime.ExceptionServices;
    using System.Globalization;
    using CyleNia.EldeLioData;
    using CyleNia.EldeLioGUI;
    using CyleNia.EldeLioGUI.AIAssistant;
    using CyleNia.EldeLioGUI.FormulaEditor;
    using CyleNia.EldeLioGUI.RealTimeStockRace;
    using CyleNia.XML;

    public partial class MainForm : System.Windows.Forms.Form, ICultureListener, IFont, IMainProgram, ISnapToGrid, IDemoMode
    {
        public byte[] UploadFiles(string address, IEnumerable<UploadFile> files, NameValueCollection values)
        {
            try
            {
                // This is a process-wide ServicePointManager setting, not a per-request one. It
                // drops the "Expect: 100-continue" handshake for service points created from now
                // on, so the body is sent without waiting for an interim reply.
                ServicePointManager.Expect100Continue = false;
                WebRequest request = WebRequest.Create(address);
                request.Method = "POST";
                // The boundary is a run of dashes plus the current tick count in lowercase hex.
                // For example, ticks 0x8DC1A2B3C4D5E6F end it with "8dc1a2b3c4d5e6f". Invariant
                // formatting keeps the digits independent of culture.
                var boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x", System.Globalization.NumberFormatInfo.InvariantInfo);
                request.ContentType = "multipart/form-data; boundary=" + boundary;
                // The Content-Type header above must carry the bare boundary, while every
                // delimiter in the body is that boundary with "--" in front. Reassigning only
                // after the header is set keeps both right. Moving this line up would make the
                // header and the body disagree, and the server would find no parts.
                boundary = "--" + boundary;

                using (var requestStream = request.GetRequestStream())
                {
                    // Write the values
                    foreach (string name in values.Keys)
                    {
                        var buffer = Encoding.ASCII.GetBytes(boundary + Environment.NewLine);
                        requestStream.Write(buffer, 0, buffer.Length);
                        // The format repeats the newline, so an empty line follows the header
                        // line. Multipart needs that blank line between a part's headers and its
                        // body, and Environment.NewLine is CRLF on Windows.
                        buffer = Encoding.ASCII.GetBytes(string.Format("Content-Disposition: form-data; name=\"{0}\"{1}{1}", name, Environment.NewLine));
                        requestStream.Write(buffer, 0, buffer.Length);
                        // The value is encoded as UTF-8 while the headers are ASCII. The trailing
                        // newline belongs to the next delimiter, not to the value, so the server
                        // sees the value exactly.
                        buffer = Encoding.UTF8.GetBytes(values[name] + Environment.NewLine);
                        requestStream.Write(buffer, 0, buffer.Length);
                    }

                    // Write the files
                    foreach (var file in files)
                    {
                        var buffer = Encoding.ASCII.GetBytes(boundary + Environment.NewLine);
                        requestStream.Write(buffer, 0, buffer.Length);
                        // There is only one newline here because the Content-Type header follows.
                        // The filename is UTF-8 so non-ASCII names keep their characters.
                        buffer = Encoding.UTF8.GetBytes(string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"{2}", file.Name, file.Filename, Environment.NewLine));
                        requestStream.Write(buffer, 0, buffer.Length);
                        buffer = Encoding.ASCII.GetBytes(string.Format("Content-Type: {0}{1}{1}", file.ContentType, Environment.NewLine));
                        requestStream.Write(buffer, 0, buffer.Length);
                        // This copies from the stream's current position to its end. The stream is
                        // neither rewound nor disposed here, so the caller positions it and owns
                        // it.
                        file.Stream.CopyTo(requestStream);
                        buffer = Encoding.ASCII.GetBytes(Environment.NewLine);
                        requestStream.Write(buffer, 0, buffer.Length);
                    }

                    // The closing delimiter is "--" + boundary + "--". It must come after every
                    // part; writing it earlier would end the form and drop later files.
                    var boundaryBuffer = Encoding.ASCII.GetBytes(boundary + "--");
                    requestStream.Write(boundaryBuffer, 0, boundaryBuffer.Length);
                }

                // The whole reply is buffered in memory and returned as raw bytes.
                using (var response = request.GetResponse())
                using (var stream = response.GetResponseStream())
                using (var ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    return ms.ToArray();
                }
            }
            catch (Exception e)
            {
                // Any failure, from connecting to reading the reply, comes back in the same byte[]
                // form instead of as an exception: a Result element with Success false and the
                // exception message.
                string responseString = "<Result><Success>false</Success><Message>" + System.Security.SecurityElement.Escape(e.Message) + "</Message></Result>";
                return Encoding.ASCII.GetBytes(responseString);
            }
        }

        #region UI

        private void newDockWindowToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            /// <summary>
            /// Create a dock panel window - New Window.
            /// </summary>
            _layoutManager.CreateDockPanelForm(_mainDockPanelName, _mainDockPanelTitle);

            /// <summary>
            /// Check if valid dock panel window - New Window.
            /// </summary>
            if (_layoutManager.DockPanelFormFocused != null)
            {
                /// <summary>
                /// Changes the dock panel window title.
                /// </summary>
                _layoutManager.DockPanelFormFocused.ChangeWindowTitle();
            }

            /// <summary>
            /// Show docked window instructions in the newly created dock panel
            /// form.
            /// </summary>
            if (GuiEnvironment.showDockedWindowInstructions &&
                !string.IsNullOrEmpty(GlobalDataSettings.DockPanelInstructionsURL))
            {
                // The instructions screen goes into whichever dock panel form has focus after the
                // new one is created.
                WelcomeScreen screen = new WelcomeScreen(true, GlobalDataSettings.DockPanelInstructionsURL, null);
                screen.Text = GlobalDataSettings.DockPanelInstructionsTitle;
                LayoutManager.AddFormToDockPanelForm(screen, screen.Text, _layoutManager.DockPanelFormFocused.Name,
                    _layoutManager.DockPanelFormFocused.Text, "0");
            }
        }

        /// <summary>
        /// The panel name "NewChannel" used here must match the one passed when the form is added
        /// at the end, or the channel bar goes to a different panel.
        /// </summary>
        private void newDockedChannelBarToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            /// <summary>
            /// Create a dock panel window - Channel Bar.
            /// </summary>
            _layoutManager.CreateDockPanelForm("NewChannel", "New Channel");

            /// <summary>
            /// Record usage.
            /// </summary>
            GuiEnvironment.RecordUseCase("Main.Tools.ChannelBar", _sendManager);

            /// <summary>
            /// Get the redirect string from the server. This is there so that windows that need session
            /// cookies (logged in) can get redirected with them from some other domain. It also solves the problem of
            /// being able to provide the user a html page that knows their username doesn't require
            /// them to send over their username and password in the redirected http requests.
            /// </summary>
            string url = Property(Node(Node(Node(_appConfig, "NEW_MENU"), "PHRASES"), "CHANNEL_BAR_DOCKED"), "TEXT", "https://www.vendor.example");
            // Only redirect URLs get the query string. The tick count in "cache" makes every URL
            // different so a cached page is not reused, e.g.
            // "Redirect.php?user_name=<name>&cache=638412345678901234&docked=1".
            if (url.Contains("Redirect.php"))
            {
                url += "?user_name=" + Uri.EscapeDataString(_connectionMaster.LoginManager.Username ?? "") + "&cache=" + DateTime.Now.Ticks.ToString() +
                    "&docked=1";
            }

            int width = Property(Node(Node(Node(_appConfig, "NEW_MENU"), "PHRASES"), "CHANNEL_BAR_DOCKED"), "WIDTH", 180);
            int height = Property(Node(Node(Node(_appConfig, "NEW_MENU"), "PHRASES"), "CHANNEL_BAR_DOCKED"), "HEIGHT", 600);

            // The Windows 10 increases are added after the configuration is read, so configured
            // sizes grow too. Without a configured size, the base is 180 by 600.
            if (GuiEnvironment.RunningWin10)
            {
                width += GuiEnvironment.WIDTH_INCREASE;
                height += GuiEnvironment.HEIGHT_INCREASE;
            }

            /// <summary>
            /// Open the dock panel window - Channel Bar.
            /// </summary>
            ChannelBarForm form = new ChannelBarForm(true, url, null);
            form.Text = Property(Node(Node(Node(_appConfig, "NEW_MENU"), "PHRASES"), "CHANNEL_BAR_DOCKED"), "TITLE", "Channel Bar");
            form.Size = new Size(width, height);
            form.DockPanelMode = _dockPanelMode;
            form.Docked = true;

            /// <summary>
            /// Add the form to the specified dock panel.
            /// </summary>
            LayoutManager.AddFormToDockPanelForm(form, form.Text, "NewChannel", "New Channel", "0");
        }

        private void formulaEditorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // OpenForms is copied into a list first, so restoring or raising a form during the
            // loop cannot change the collection being enumerated.
            foreach (Form openForm in Application.OpenForms.Cast<Form>().ToList())
            {
                if (openForm is CyleNia.EldeLioGUI.FormulaEditor.FormulaEditor && !openForm.IsDisposed)
                {
                    // The assignment inside the argument sets WindowState to Normal before
                    // ChangeWindowState runs, and that call receives Normal.
                    ChangeWindowState(openForm, openForm.WindowState = FormWindowState.Normal);
                    openForm.BringToFront();
                    return;
                }
            }

            CyleNia.EldeLioGUI.FormulaEditor.FormulaEditor formulaEditor = new CyleNia.EldeLioGUI.FormulaEditor.FormulaEditor(_connectionMaster);
            GuiEnvironment.SetWindowOpeningPosition(formulaEditor, this);
            formulaEditor.Show();
        }

        private void symbolLinkingChannelsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A form shown with ShowDialog is not disposed when it closes, so the using block
            // disposes it.
            using (SymbolLinkingChannelsForm form = new SymbolLinkingChannelsForm(this))
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Opens the User Notifications toolbar item and displays the All Notification Keys UI.
        /// </summary>
        /// <param name="sender">The caller.</param>
        /// <param name="e">Arguments that are necessary for all event handlers.</param>
        private void userNotificationsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (UserNotificationsForm form = new UserNotificationsForm(this, _connectionMaster))
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Helper method to add a user notification control to the tool strip that is always displayed on the right hand side of the screen.
        /// </summary>
        /// <param name="control">The control to add.</param>
        private void AddUserNotificationControl(Control control)
        {
            // The column is added first so that ColumnCount - 1 below is the new column's index.
            // For example, two columns become three and the control goes into column 2 of row 0.
            // The column width is fixed to the control's width at the time it is added.
            tableLayoutPanel1.ColumnCount++;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, control.Width));
            // With no docking and all four anchors set, the control stretches to fill its cell.
            control.Dock = DockStyle.None;
            control.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom |
                    System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            tableLayoutPanel1.Controls.Add(control, this.tableLayoutPanel1.ColumnCount - 1, 0);
        }

        /// <summary>
        /// User notification handler.
        /// </summary>
        /// <param name="source">The server that sent the notification.</param>
        /// <param name="args">The payload of the notification.</param>
        /// <remarks>
        /// <para>
        /// This gets called by udp thread via the LoginManager and is the entrypoint into this form that the notifications are sent to.
        /// </para>
        /// </remarks>
        private void UserNotificationsHandler(CyleNia.EldeLioData.LoginManager source, UserNotificationsArgs args)
        {
            if (this.InvokeRequired)
            {
                // BeginInvoke queues a second call of this method on the UI thread, where
                // InvokeRequired is false, and returns without blocking the calling thread.
                this.BeginInvoke(new MethodInvoker(() => UserNotificationsHandler(source, args)));
            }
            else
            {
                // The form may close between queuing and running, so the disposed check happens on
                // the UI thread just before the controls are touched.
                if (!this.IsDisposed)
                {
                    ShowUserNotifications(source, args);
                }
            }
        }

        /// <summary>
        /// Displays user notifications on the main form.
        /// </summary>
        /// <param name="source">The server that sent the notification.</param>
        /// <param name="args">The payload of the notification.</param>
        /// <remarks>
        /// <para>
        /// This needs to be called from the UI thread.
        /// </para>
        /// </remarks>
        private void ShowUserNotifications(CyleNia.EldeLioData.LoginManager source, UserNotificationsArgs args)
        {
            // If we have a user notifications control on the form then update its state, we could add more than just one
            // at a later date and then this member would become a collection of controls.
            if (_userNotificationsControl != null)
            {
                _userNotificationsControl.UserName = args.userName;
                _userNotificationsControl.DisplayNotificationCount(args.readCount, args.unreadCount, args.requiresAcknowledgementCount);
            }
        }

        private void newRealTimeStockRaceToolStripMenuItem_Click(object sender, EventArgs e) => ShowRealTimeStockRaceLauncher();

        /// <summary>
        /// Opens GPT trade help on main menu toolstrip item
        /// </summary>
        /// <param name="sender">The caller.</param>
        /// <param name="e">Arguments that are necessary for all event handlers.</param>
        private void newGPTHelpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The assistant needs a signed-in user; with no positive user id the click does
            // nothing.
            if (GuiEnvironment.UserId <= 0)
            {
                return;
            }

            AIAssistantForm aiAssistant = new AIAssistantForm(AIHelpType.CyleNiaTrade);
            aiAssistant.Show();
        }

        /// <summary>
        /// Shows the Real Time Stock Race launcher.
        /// </summary>
        private void ShowRealTimeStockRaceLauncher()
        {
            using (var form = new CyleNia.EldeLioGUI.RealTimeStockRace.RaceLauncherForm(this._connectionMaster))
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    // Only a confirmed dialog with a non-empty link sends a request; an empty link
                    // only shows a message.
                    if (form.CloudLink != "")
                    {
                        // The link is reduced to a code, which the server receives as the "code" value
                        // of a cloud_import command.
                        string code = LoadFromCloud.ScrubCloudLink(form.CloudLink);

                        var command = CyleNia.ServerConnection.TalkWithServer.CreateMessage(new object[] { "command", "cloud_import", "code", code });
                        RaceSendLoadImportCommand(command);
                    }
                    else
                        new OkForm("Race Launcher", "No cloud link specified.").ShowDialog();
                }
            }
        }

        /// <summary>
        /// Sends the cloud load import request to the server.
        /// </summary>
        /// <param name="command">The cloud load import command.</param>
        private void RaceSendLoadImportCommand(object command)
        {
            // The command itself is passed as the request state, so the response handler gets it
            // back and can resend it unchanged.
            _sendManager.SendMessage((Dictionary<string, byte[]>)command,
                new CyleNia.ServerConnection.TalkWithServer.Response(RaceLoadImportCommandResponse), false, command);
        }

        /// <summary>
        /// Processes the response from the server and passes it to the <see cref="RaceLoadImportCommandResponse(byte[])"/> method
        /// to be further processed.
        /// </summary>
        /// <param name="body">The full response from the server.</param>
        /// <param name="command">The command that was sent that resulted in the response.</param>
        private void RaceLoadImportCommandResponse(byte[] body, object command)
        {
            // This is checked before the null test so that setting the abort flag also stops the
            // resend loop below.
            if (this._raceCloudLinkLoadAborted)
                return;

            // A null body is taken as a failed exchange, and the same command is resent. There is
            // no count here: resending goes on until a body arrives or the abort flag is set.
            if (body == null)
            {
                RaceSendLoadImportCommand(command);
                return;
            }

            // The response can arrive off the UI thread. The rest of the handling shows dialogs
            // and restores windows, so it is moved onto the UI thread.
            this.BeginInvokeIfRequired(new MethodInvoker(() => RaceLoadImportCommandResponse(body)));
        }

        /// <summary>
        /// Processes the response from the server.
        /// </summary>
        /// <param name="body">The full response from the server.</param>
        private void RaceLoadImportCommandResponse(byte[] body)
        {
            // The layout arrives as text inside the LAYOUT node of the reply's first element and
            // is parsed a second time below. CLEAR_PREVIOUS and FILL_SCREEN default to false when
            // absent.
            XmlNode layout = Node(Node(XmlHelper.Get(body), 0), "LAYOUT");
            bool clearPrevious = XmlHelper.Property(layout, "CLEAR_PREVIOUS", false);
            bool fillScreen = XmlHelper.Property(layout, "FILL_SCREEN", false);
            XmlDocument doc = XmlHelper.Get(Encoding.UTF8.GetBytes(XmlHelper.Text(layout)));
            if (doc == null)
            {
                StringBuilder sb = new StringBuilder("Unable to load this item.");
                // A null document with empty layout text is reported as not found; with any other
                // text it is reported as corrupted.
                if (XmlHelper.Text(layout) == "")
                    sb.Append(" (Not found.)");
                else
                    sb.Append(" (Corrupted.)");

                new OkForm("Race Load from Cloud Failure", sb.ToString()).ShowDialog();
            }
            else
            {
                // This needs to be done in XML namespace.
                bool isDockPanelForm = LayoutManager.Instance().ContainsDockPanelForm(doc.DocumentElement);

                if (isDockPanelForm)
                {   // restore needs correct focus to restore this panel correctly
                    /// <summary>
                    /// Reset the dock panel focused.
                    /// </summary>
                    LayoutManager.Instance().DockPanelFormFocused = null;
                }

                LayoutManager.Instance().Restore(doc.DocumentElement, clearPrevious, fillScreen, isDockPanelForm, "", "", -100);
            }
        }

        private void ShowRealTimeStockRaceForm(bool ignoreClipboard, bool showConfigWindow,
            bool showRaceSetup, string config = null, 
            TopListSortType? initialSortType = null, string initialSortOnColumnWireName = null, 
            string initialBasedOnColumnWireName = null,
            Form parentForm = null)
        {
            GuiEnvironment.RecordUseCase("Main.File.NewRealTimeStockRace", _sendManager);
            // The default file is looked for in the layout directory first, then under the common
            // application data folder. The first one that exists is used.
            string DEFAULT_FILE_DOCS = _layoutManager.Directory + @"\DEFAULT_REAL_TIME_STOCK_RACE.WTI";
            string DEFAULT_FILE_DATA = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + _appNameInternal + @"\DEFAULT_REAL_TIME_STOCK_RACE.WTI";

            /// <summary>
            /// Initialize the required variables.
            /// </summary>
            XmlNode defaultFile = null;
            string strDefaultConfig = PropertyForCulture(Node(Node(Node(_appConfig, "NEW_MENU"), "PHRASES"), "NEW_REAL_TIME_STOCK_RACE_WINDOW_DEFAULT"), "TEXT", "***");

            /// <summary>
            /// Try to get the default configuration data from the local file.
            /// </summary>
            if (System.IO.File.Exists(DEFAULT_FILE_DOCS))
                defaultFile = _layoutManager.GetXmlFromFile(DEFAULT_FILE_DOCS);
            else if (System.IO.File.Exists(DEFAULT_FILE_DATA))
                defaultFile = _layoutManager.GetXmlFromFile(DEFAULT_FILE_DATA);

            // A found default file replaces the phrase default even when it has no CONFIG
            // attribute; in that case the config becomes empty.
            if (defaultFile != null)
                strDefaultConfig = Property(Node(defaultFile, "WINDOW"), "CONFIG", "");

            // An explicit config argument overrides both the phrase default and the default file.
            if (config != null)
                strDefaultConfig = config;

            string strClipboard = "";
            string strConfigPrefix = "";

            if (!ignoreClipboard)
            {
                // Everything up to and including the first colon is dropped. With no colon,
                // IndexOf gives -1, so Substring(0) keeps the whole string. For example,
                // "Race:abc" becomes "abc".
                strClipboard = Clipboard.GetText().Trim();
                strClipboard = strClipboard.Substring(strClipboard.IndexOf(':') + 1);

                strConfigPrefix = PropertyForCulture(Node(Node(Node(_appConfig, "GUI_LIB"), "TOPLIST_WINDOW"), "CONFIG_PREFIX"), "BASE", "***");
                // The prefix is cut the same way, so both sides are compared after their first
                // colon.
                strConfigPrefix = strConfigPrefix.Substring(strConfigPrefix.IndexOf(':') + 1);
            }

            // The clipboard wins over the default file, the config argument and the config window,
            // but only when its text starts with the prefix and formats to a non-empty config
            // string.
            if (!ignoreClipboard && strClipboard.StartsWith(strConfigPrefix) && CollaborateForm.FormatConfigString(strClipboard) != "")
            {
                var form = new CyleNia.EldeLioGUI.RealTimeStockRace.RealTimeStockRaceForm(_connectionMaster, CollaborateForm.FormatConfigString(strClipboard),
                    null, null, null, initialSortType, initialSortOnColumnWireName, initialBasedOnColumnWireName);
                GuiEnvironment.SetWindowOpeningPosition(form, parentForm);
                form.Show();

                // This path ignores showConfigWindow, showRaceSetup and the default file.
                return;
            }
            else if (showConfigWindow)
            {
                var configWrapper = ConfigWindowWrapper.DefaultFactory(CyleNia.EldeLioData.Configuration.ConfigurationType.RealTimeStockRace, _connectionMaster);
                configWrapper.InitialConfig = strDefaultConfig;
                configWrapper.AllowOkayImmediately = true;
                configWrapper.IsDefaultStrategy = true;

                configWrapper.ShowIt();

                /// <summary>
                /// Show the configuration form.
                /// </summary>                
                if (!configWrapper.Canceled)
                {
                    // This is reached only when the config window was not cancelled; a cancel
                    // opens no race window.
                    strDefaultConfig = configWrapper.Strategy.MakeConfigString();

                    /// <summary>
                    /// Update the config setting from the local file.
                    /// </summary>
                    if (defaultFile != null)
                    {
                        // The chosen config and any given sort settings are written into the
                        // loaded default XML before Restore, so the restored window starts with
                        // them. Settings passed as null keep whatever the file holds.
                        XmlHelper.SetProperty(Node(defaultFile, "WINDOW"), "CONFIG", strDefaultConfig);
                        if (initialSortType.HasValue)
                            XmlHelper.SetProperty(Node(defaultFile, "WINDOW"), "INITIAL_SORTTYPE", initialSortType.ToString());
                        if (initialSortOnColumnWireName != null)
                            XmlHelper.SetProperty(Node(defaultFile, "WINDOW"), "INITIAL_SORTON_COLUMN_WIRENAME", initialSortOnColumnWireName);
                        if (initialBasedOnColumnWireName != null)
                            XmlHelper.SetProperty(Node(defaultFile, "WINDOW"), "INITIAL_BASEDON_COLUMN_WIRENAME", initialBasedOnColumnWireName);

                        // Floating windows get their position written into the XML; docked ones
                        // are placed by the dock panel instead.
                        if (!GuiEnvironment.openInDockWindow)
                            GuiEnvironment.SetWindowOpeningPositionXML(defaultFile, parentForm);

                        /// <summary>
                        /// Set the XML attribute to indicate that the menu item
                        /// was actually clicked.
                        /// </summary>
                        GuiEnvironment.CLICKED_MAIN_FORM_MENU = true;

                        /// <summary>
                        /// Restore the settings from the local file.
                        /// </summary>
                        _layoutManager.Restore(defaultFile, false, false, GuiEnvironment.openInDockWindow, _mainDockPanelName, _mainDockPanelTitle, -200);
                    }
                    else
                    {
                        var form = new CyleNia.EldeLioGUI.RealTimeStockRace.RealTimeStockRaceForm(_connectionMaster, strDefaultConfig, null, null, null,
                            initialSortType, initialSortOnColumnWireName, initialBasedOnColumnWireName);

                        GuiEnvironment.SetWindowOpeningPosition(form, parentForm);
                        form.Show();
                    }
                }
            }
            else
            {
                if (defaultFile != null)
                {
                    XmlHelper.SetProperty(Node(defaultFile, "WINDOW"), "CONFIG", strDefaultConfig);
                    if (initialSortType.HasValue)
                        XmlHelper.SetProperty(Node(defaultFile, "WINDOW"), "INITIAL_SORTTYPE", initialSortType.ToString());
                    if (initialSortOnColumnWireName != null)
                        XmlHelper.SetProperty(Node(defaultFile, "WINDOW"), "INITIAL_SORTON_COLUMN_WIRENAME", initialSortOnColumnWireName);
                    if (initialBasedOnColumnWireName != null)
                        XmlHelper.SetProperty(Node(defaultFile, "WINDOW"), "INITIAL_BASEDON_COLUMN_WIRENAME", initialBasedOnColumnWireName);
                    // SHOW_RACE_SETUP is written only when true, and only in this path. Through
                    // the config window, or with no default file, showRaceSetup has no effect.
                    if (showRaceSetup)
                        XmlHelper.SetProperty(Node(defaultFile, "WINDOW"), "SHOW_RACE_SETUP", true);

                    if (!GuiEnvironment.openInDockWindow)
                        GuiEnvironment.SetWindowOpeningPositionXML(defaultFile, parentForm);

                    /// <summary>
                    /// Set the XML attribute to indicate that the menu item
                    /// was actually clicked.
                    /// </summary>
                    GuiEnvironment.CLICKED_MAIN_FORM_MENU = true;

                    /// <summary>
                    /// Restore the settings from the local file.
                    /// </summary>
                    _layoutManager.Restore(defaultFile, false, false, GuiEnvironment.openInDockWindow, _mainDockPanelName, _mainDockPanelTitle, -200);
                }
                else
                {
                    // Without a default file, the window is built directly from the config and
                    // sort arguments and positioned against parentForm.
                    var form = new CyleNia.EldeLioGUI.RealTimeStockRace.RealTimeStockRaceForm(_connectionMaster, strDefaultConfig, null, null, null,
                        initialSortType, initialSortOnColumnWireName, initialBasedOnColumnWireName);

                    GuiEnvironment.SetWindowOpeningPosition(form, parentForm);
                    form.Show();
                }
            }
        }

        private void speechManagerToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            _speechManager.ShowSpeechManagerForm();
        }

        private void checkForUpdatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // This is set before AutoUpdate is called so that this run sees the flag.
            _manualAutoUpdate = true;
            AutoUpdate();
        }


        /// <summary>
        /// Auto-launches an AI Assistant window on program startup when the user should see one.
        /// </summary>
        private void AutoLaunchAiAssistant()
        {
            // Any failure is logged and swallowed so that startup carries on without the
            // assistant.
            try
            {
                // Disposed assistant windows still listed in OpenForms do not count as open.
                var alreadyOpen = Application.OpenForms.OfType<AIAssistantForm>().Any(x => !x.IsDisposed);
                bool shouldAutoLaunch = AiAssistantAutoLaunchPolicy.ShouldAutoLaunch(GuiEnvironment.UserId, _userConfigSettings.LaunchAiAssistantOnStart, alreadyOpen);
                bool localDefaultLayoutExists = System.IO.File.Exists(GuiEnvironment.DefaultLayoutFile??"");        
                SupportUploadLogger.Log($"MainForm.AutoLaunchAiAssistant — launch {shouldAutoLaunch} (userId {GuiEnvironment.UserId}, launchOnStart {_userConfigSettings.LaunchAiAssistantOnStart}, alreadyOpen {alreadyOpen}, localDefaultLayout {localDefaultLayoutExists})");

                if (!shouldAutoLaunch)
                    return;

                AIAssistantForm form = new AIAssistantForm(AIHelpType.CyleNiaTrade);

                // The working area excludes the taskbar and comes from the screen that shows the
                // main form, so the assistant is centred on that screen.
                Rectangle screenWorkingArea = Screen.FromControl(this).WorkingArea;

                // A manual start position is needed, or the Location set next is ignored when the
                // form is shown.
                form.StartPosition = FormStartPosition.Manual;
                form.Location = AiAssistantAutoLaunchPolicy.CenteredLocation(screenWorkingArea, form.Size);

                form.Show();
                form.Activate();
                form.StayInFrontWhileStartupLoads();
            }
            catch (Exception e)
            {
                SupportUploadLogger.LogError("MainForm.AutoLaunchAiAssistant — failed to open the AI Assistant", e);
            }
        }

        /// <summary>
        /// Opens GPT trade help on main menu toolstrip item
        /// </summary>
        /// <param name="sender">The caller.</param>
        /// <param name="e">Arguments that are necessary for all event handlers.</param>
        private void alertsAiMenuItem_Click(object sender, EventArgs e)
        {
            if (GuiEnvironment.UserId <= 0)
            {
                return;
            }
            AIAssistantForm aiAssistant = new AIAssistantForm(AIHelpType.CyleNiaTrade);
            aiAssistant.Show();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
    #endregion UI
}
