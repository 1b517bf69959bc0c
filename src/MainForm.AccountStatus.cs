/*
 * Turns each account status pushed by the server into menu text, colors, limits and follow-up
 * requests, and keeps authorizations, global settings, the connection, the default layout and user
 * channels in step with it. SetAccountStatusReal is the hub: it resets authorizations, asks the
 * server for permissions and global settings, saves the status arguments for later callbacks, and
 * then branches on the status. The saved arguments are read again by GetAuthorizationResponse,
 * GetLayoutFromServer and RefreshAccountStatus. When global settings name a different connection,
 * the connection factory is replaced, every connection-dependent part is rebuilt and the login is
 * reset. Layouts come from a local default file first and otherwise from the server; the server
 * request is retried after a good status whenever an earlier request had to be skipped.
 */
using AutoUpdaterDotNET;
using CefSharp.WinForms;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using CyleNia.Extensions;
using CyleNia.Logging;
using CyleNia.ServerConnection;
using CyleNia.EldeLioData;
using CyleNia.EldeLioData.Interfaces;
using CyleNia.EldeLioGUI;
using CyleNia.EldeLioGUI.AIAssistant;
using CyleNia.EldeLioGUI.Interfaces;
using CyleNia.EldeLioGUI.UserNotifications;
using CyleNia.XML;

namespace EldeLio
{
	public partial class MainForm : System.Windows.Forms.Form, ICultureListener, IFont, IMainProgram, ISnapToGrid, IDemoMode
	{
		/// <summary>
		/// Reapplies the account state from scratch on every call, so it can be replayed safely
		/// with the same arguments. The statuses Bad_Password and Bad_Username may block here in a
		/// modal login loop before the method finishes.
		/// </summary>
		private void SetAccountStatusReal(AccountStatusArgs args)
		{
			GuiEnvironment.UserId = args.userId;
			// Emptying the map first means every service counts as unauthorized until the
			// permission reply arrives. That reply then fires the callback of each service whose
			// value is now true.
			GuiEnvironment.Authorizations.Clear();

			// Setting Authorization
			RunAuthorizationCodes();
			// The reply is handled on the UI thread and reads _savedAccountStatusArgs, which is
			// assigned a few lines below.
			RequestAuthorizationStatus();
			RequestGlobalSettings();

			// Setting Logins
			loginWithStatus = LoginWindow.getLoginWithApp();

			_savedAccountStatusArgs = args;

			// Passing 0 marks the odds maker as unavailable, and any other count marks it as
			// available. Every open form that listens for account changes is told to refresh.
			applyAccountStatusChange(args.oddsmakerAvailable);

			// Reads the login manager's status, not args, so the limits change only when that
			// status is Good.
			SetMaxLimitAlertsCharts();

			Charts.VerifyOpenCharts();
			// Each phrase lookup falls back to "***" when the node or its culture text is missing.
			List<XmlNode> accountMenuPhrases = XmlHelper.Node(XmlHelper.Node(_appConfig, "ACCOUNT_MENU"), "PHRASES");
			List<XmlNode> loginWindowPhrases = XmlHelper.Node(XmlHelper.Node(_appConfig, "LOGIN_WINDOW"), "PHRASES");
			switch (args.accountStatus) {
				case AccountStatus.Already_Connected_As_Another_User:
					accountStatusToolStripMenuItem.ForeColor = Color.Red;
					// The phrase is a format string; {0} receives the login manager's username.
					accountStatusToolStripMenuItem.Text = String.Format(XmlHelper.PropertyForCulture(XmlHelper.Node(accountMenuPhrases, "STATUS_ALREADY_CONNECTED_AS"), "TEXT", "***"), _connectionMaster.LoginManager.Username);
					accountExpirationToolStripMenuItem.Text = "";
					ToolBarIndicesSubscribe(false);
					break;
				case AccountStatus.Bad_Password:
					accountStatusToolStripMenuItem.ForeColor = Color.Red;
					// When _lightSpeedEnabled is set, only a generic bad-login phrase is shown and
					// no login window opens.
					if (_lightSpeedEnabled) {
						accountStatusToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig, "LIGHTSPEED"), "LOGIN_WINDOW"), "PHRASES"), "BAD_LOGIN"), "TEXT", "***");
					} else {
						accountStatusToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(accountMenuPhrases, "STATUS_BAD_PASSWORD"), "TEXT", "***");
						// openLoginWindow sets this flag when the user dismissed the dialog with
						// X. Consuming it here means a wrong login is reported once without
						// reopening the dialog, while the next bad status opens it again.
						if (_useLoginXButton) {
							// This case can happen if you only use the X on the foreground login window
							_useLoginXButton = false;
						} else {
							_badCredentials = true;
							_errorMessage = accountStatusToolStripMenuItem.Text;
							// Modal. It returns when the credentials are accepted or the window is
							// closed with X, and it rewrites _badCredentials and _errorMessage.
							openLoginWindow(_badCredentials, _errorMessage);
							// False only when the dialog loop ended with accepted credentials.
							// Closing with X leaves it true.
							if (!_badCredentials) {
								// If we got past the login window and are now logged in, we can do these things
								StartListeningForLimitAlerts();
								if (_getLayoutFromServerFailed) {
									GetLayoutFromServer();
								}
							}
						}
					}
					accountExpirationToolStripMenuItem.Text = "";
					break;
				case AccountStatus.Bad_Username:
					accountStatusToolStripMenuItem.ForeColor = Color.Red;
					if (_lightSpeedEnabled) {
						accountStatusToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(XmlHelper.Node(_appConfig, "LIGHTSPEED"), "LOGIN_WINDOW"), "PHRASES"), "BAD_LOGIN"), "TEXT", "***");
					} else {
						// Same flow as the bad-password case, with only the phrase differing.
						accountStatusToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(accountMenuPhrases, "STATUS_BAD_USERNAME"), "TEXT", "***");
						if (_useLoginXButton) {
							// This case can happen if you only use the X on the foreground login window
							_useLoginXButton = false;
						} else {
							_badCredentials = true;
							_errorMessage = accountStatusToolStripMenuItem.Text;
							openLoginWindow(_badCredentials, _errorMessage);
							if (!_badCredentials) {
								// If we got past the login window and are now logged in, we can do these things
								StartListeningForLimitAlerts();
								if (_getLayoutFromServerFailed) {
									GetLayoutFromServer();
								}
							}
						}
					}
					accountExpirationToolStripMenuItem.Text = "";
					break;
				case AccountStatus.Good:
					accountStatusToolStripMenuItem.ForeColor = Color.Green;
					accountExpirationToolStripMenuItem.ForeColor = Color.Green;
					if (_lightSpeedEnabled) {
						accountStatusToolStripMenuItem.Text = "Connected";
					} else {
						switch (LoginWindow.getLoginWithApp()) {
							case Logins.FACEBOOK:
								accountStatusToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(loginWindowPhrases, "LOGIN_FACEBOOK"), "TEXT", "***");
								ToolBarIndicesSubscribe(false);
								break;
							case Logins.GOOGLE:
								ToolBarIndicesSubscribe(false);
								accountStatusToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(loginWindowPhrases, "LOGIN_GOOGLE"), "TEXT", "***");
								break;
							case Logins.TWITTER:
								ToolBarIndicesSubscribe(false);
								accountStatusToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(loginWindowPhrases, "LOGIN_TWITTER"), "TEXT", "***");
								break;
							// Only a login through the program's own account records marketing
							// data and subscribes the toolbar indices. The other login kinds
							// unsubscribe them.
							case Logins.ELDELIO:
								accountStatusToolStripMenuItem.Text = String.Format(XmlHelper.PropertyForCulture(XmlHelper.Node(accountMenuPhrases, "CONNECTED_AS"), "TEXT", "***"), _connectionMaster.LoginManager.Username);
								GuiEnvironment.UserMarketingData = "?username=" + _userConfigSettings.Username + "&";
								ToolBarIndicesSubscribe(true);
								break;
							case Logins.NONE:
								ToolBarIndicesSubscribe(false);
								accountStatusToolStripMenuItem.Text = "";
								break;
						}
						// Successful login clears any leftover credential error, but only outside
						// the _lightSpeedEnabled branch.
						_badCredentials = false;
						_errorMessage = "";
					}
					if (args.nextPayment != null) {
						// The cast assumes nextPayment was checked for null above. A result 2.3
						// days ahead shows 3 days (rounded up), while anything under one day,
						// including a negative value, shows the last-day phrase.
						TimeSpan duration = (TimeSpan)(args.nextPayment - ServerFormats.Now);
						if (duration.TotalDays < 1) {
							accountExpirationToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(accountMenuPhrases, "STATUS_EXPIRATION_LAST_DAY"), "TEXT", "***");
						} else {
							int days = (int)(Math.Ceiling(duration.TotalDays));
							accountExpirationToolStripMenuItem.Text = String.Format(XmlHelper.PropertyForCulture(XmlHelper.Node(accountMenuPhrases, "YOUR_ACCOUNT_EXPIRES_IN_DAYS"), "TEXT", "***"), days);
						}
					} else {
						accountExpirationToolStripMenuItem.Text = "";
					}
					// If we got a new account status which fulfilled the requests of the account
					StartListeningForLimitAlerts();
					LogOSInfo();
					if (_getLayoutFromServerFailed) {
						GetLayoutFromServer();
					}
					// LoginOK runs at most once for the life of the form, however many Good
					// statuses arrive afterwards.
					if (!_loadedDefaultLayoutAfterReceivingGlobalSettings) { _loadedDefaultLayoutAfterReceivingGlobalSettings = true; LoginOK(); }
					break;
				case AccountStatus.Expired:
					ToolBarIndicesSubscribe(false);
					accountStatusToolStripMenuItem.ForeColor = Color.Red;
					accountStatusToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(accountMenuPhrases, "STATUS_ACCOUNT_EXPIRED"), "TEXT", "***");
					accountExpirationToolStripMenuItem.Text = "";
					if (!_optimaBuild) {
						// NOTE: Not for optima builds, which don't have payments and should never get this message
						DialogResult result = MessageBox.Show("Your account has expired.  Click OK to open a browser window to manage your account.", accountStatusToolStripMenuItem.Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
						if (result == DialogResult.OK) {
							NativeMethods.ShellExecute(XmlHelper.PropertyForCulture(XmlHelper.Node(_appConfig, "ACCOUNT_MANAGEMENT"), "TEXT", "https://www.vendor.example/AccountManagement/"));
						}
					}
					// Retries with the stored access token and secret. If credentials are obtained
					// again, it logs in anew.
					if (_lightSpeedEnabled) {
						_oAuth.Token = _userConfigSettings.LightspeedAccessToken;
						_oAuth.TokenSecret = _userConfigSettings.LightspeedAccessTokenSecret;
						if (requestCredentials(_oAuth, false)) {
							LoginToEldeLio();
						}
					}
					break;
				case AccountStatus.Future_Test_Drive:
					ToolBarIndicesSubscribe(false);
					accountStatusToolStripMenuItem.ForeColor = Color.Red;
					accountStatusToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(accountMenuPhrases, "STATUS_FUTURE_TEST_DRIVE"), "TEXT", "***");
					accountExpirationToolStripMenuItem.Text = "";
					if (!_optimaBuild) {
						string testDriveStartDate = "";
						if (args.testDriveStartDate != null) {
							// A missing start date leaves the message with an empty date.
							testDriveStartDate = ((DateTime)args.testDriveStartDate).ToShortDateString();
						}
						string message = "Your Test Drive Account has been created. Please note, the Test Drive will only start on " + testDriveStartDate + ".  Click OK to open a browser window to manage your account.";
						DialogResult result = MessageBox.Show(message, accountStatusToolStripMenuItem.Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
						if (result == DialogResult.OK) {
							NativeMethods.ShellExecute(XmlHelper.PropertyForCulture(XmlHelper.Node(_appConfig, "ACCOUNT_MANAGEMENT"), "TEXT", "https://www.vendor.example/AccountManagement/"));
						}
					}
					break;
				case AccountStatus.Please_Wait:
					accountStatusToolStripMenuItem.ForeColor = Color.Red;
					accountStatusToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(accountMenuPhrases, "PLEASE_WAIT"), "TEXT", "***");
					accountExpirationToolStripMenuItem.Text = "";
					break;
			}
			accountExpirationToolStripMenuItem.Visible = (accountExpirationToolStripMenuItem.Text != "");
			tickPanel.SetCurrentAccountStatusIsGood(accountStatusToolStripMenuItem.ForeColor == Color.Green);
			if (_lightSpeedEnabled) {
				accountExpirationToolStripMenuItem.Visible = false;
			}
		}

		/// <summary>
		/// Invokes every registered authorization callback that is not null. It is called right
		/// after the authorization map is cleared, so each callback sees its service as
		/// unauthorized.
		/// </summary>
		private void RunAuthorizationCodes() {
			foreach (string key in GuiEnvironment.AuthorizationsCode.Keys) {
				if (GuiEnvironment.AuthorizationsCode[key] != null
					) {
					GuiEnvironment.AuthorizationsCode[key]();
				}
			}
		}

		/// <summary>
		/// The raw count is kept as OddsMakerTrials; SetMaxLimitAlertsCharts compares it with the
		/// subscribed-trials constant.
		/// </summary>
		private void applyAccountStatusChange(int oddsMakerAvailable) {
			LayoutManager.OddsMakerTrials = oddsMakerAvailable;
			if (oddsMakerAvailable == 0) {
				LayoutManager.OddsMakerAvailable = false;
			} else {
				LayoutManager.OddsMakerAvailable = true;
			}

			// Works on a copy of the open-forms list, so a handler that opens or closes forms does
			// not disturb the loop. Disposed forms are skipped.
			foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) {
				IAccountStatusChanged aschanged = form as IAccountStatusChanged;
				if (aschanged != null && !form.IsDisposed) {
					aschanged.onAccountStatusChanged();
				}
			}
		}

		/// <summary>
		/// Subscribed odds-maker trials give 500 alerts and 20 charts. Any other non-demo account
		/// gets 500 alerts and 10 charts. A demo account without that subscription keeps its
		/// current limits.
		/// </summary>
		private void SetMaxLimitAlertsCharts() {
			if (_connectionMaster.LoginManager.AccountStatus == AccountStatus.Good) {
				if (LayoutManager.OddsMakerAvailable && LayoutManager.OddsMakerTrials == GuiEnvironment.SUBSCRIBED_ODDSMAKER_TRIALS) {
					GuiEnvironment.MaxLimitAlerts = 500;
					GuiEnvironment.MaxLimitCharts = 20;
				} else if (!_connectionMaster.LoginManager.IsDemo) {
					GuiEnvironment.MaxLimitAlerts = 500;
					GuiEnvironment.MaxLimitCharts = 10;
				}
			}
		}

		private void LoadGlobalSettings(XmlNode globalSettings) {
			try {
				// Settings are accepted only if the node has at least one child; otherwise nothing
				// is stored and no reconnect happens.
				XmlNode node = XmlHelper.Node(globalSettings, 0);
				if (node != null) {
					GuiEnvironment.GlobalSettings.Add(globalSettings);

					GlobalDataSettings.LoadGlobalSettings(globalSettings);

					if (_customSettings != null) {
						XmlNode customGlobalSettings = XmlHelper.Node(_customSettings, "GLOBAL_SETTINGS");
						if (customGlobalSettings != null) {
							// Custom settings are loaded after the server's own settings and
							// appended to the list after them.
							GlobalDataSettings.LoadGlobalSettings(customGlobalSettings);
							GuiEnvironment.GlobalSettings.Add(customGlobalSettings);
						}
					}

					GuiEnvironment.externalLinking.UpdateIBAPITimeout();
					GlobalSettingsReconnect();
				}
			} catch (Exception e) {
				TILogger.Error(e.Message, e, "", "", null);
			}
		}

		/// <summary>
		/// Only the last replacement entry counts, and only when its name matches the current
		/// connection. WebSocket takes precedence over HTTP, and TCP is the fallback. The new
		/// factory is installed before the refresh, and the login is hard reset afterwards so the
		/// session reconnects through it; a replacement already in use changes nothing.
		/// </summary>
		private void GlobalSettingsReconnect() {
			List<XmlNode> list = XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "CONNECTION"), "CONNECTION_REPLACEMENT");
			if (list.Count == 0)
				return;
			XmlNode xmlNode = list.LastOrDefault();
			// An entry without TEXT is treated as the connection named "Primary".
			string name = XmlHelper.Property(xmlNode, "TEXT", "Primary");
			if (name.Equals(_userConfigSettings.ConnectionName)) {
				IConnectionFactory connectionFactory;
				if (XmlHelper.Property(xmlNode, "WEBSOCKET_TUNNEL", false)) {
					connectionFactory = new WebSocketConnectionFactory(XmlHelper.Property(xmlNode, "URL", null));
				} else if (XmlHelper.Property(xmlNode, "HTTP_TUNNEL", false)) {
					connectionFactory = new HttpConnectionFactory(XmlHelper.Property(xmlNode, "URL", null));
				} else {
					connectionFactory = new TcpIpConnectionFactory(
						XmlHelper.Property(xmlNode, "HOST_NAME", GuiEnvironment.DEFAULT_CONECCTION_HOST),
						XmlHelper.Property(xmlNode, "PORT", GuiEnvironment.DEFAULT_CONECCTION_PORT));
				}
				// Already in use: the reset below would bring the same settings, and this, back again.
				if (connectionFactory.Equals(_connectionMaster.ConnectionBase.ConnectionFactory))
					return;
				_connectionMaster.ConnectionBase.ConnectionFactory = connectionFactory;
				// The helper records the new factory under the connection's name, so later lookups
				// by name find the replacement.
				_connectionHelper.UpdateConnection(name, connectionFactory);
				RefreshConnection();
				_connectionMaster.LoginManager.HardReset();
			}
		}

		private void CreateSymbolListForm() {
			SymbolListForm symbolListForm = GuiEnvironment.symbolListForm;
			// There are three cases. With no form yet, a new one is positioned relative to the
			// main form. A form that is hidden and not in Normal state is rebuilt from its restore
			// bounds. Otherwise a new form takes the old form's location.
			if (symbolListForm == null) {
				GuiEnvironment.symbolListForm = new SymbolListForm(_connectionMaster, _symbolListsCacheManager);
				GuiEnvironment.SetWindowOpeningPosition(GuiEnvironment.symbolListForm, this);
			} else if (symbolListForm != null && symbolListForm.WindowState != FormWindowState.Normal && !symbolListForm.Visible) {
				symbolListForm.OnSymbolListFormCloseMinimized -= new SymbolListFormCloseMinimizedHandler(SymbolListFormClosedMinimized);
				GuiEnvironment.symbolListForm = symbolListForm.CreateCopyFromRestoreBounds();
			} else {
				symbolListForm.OnSymbolListFormCloseMinimized -= new SymbolListFormCloseMinimizedHandler(SymbolListFormClosedMinimized);
				GuiEnvironment.symbolListForm = new SymbolListForm(_connectionMaster, _symbolListsCacheManager);
				GuiEnvironment.symbolListForm.Location = new Point((symbolListForm.Location.X), (symbolListForm.Location.Y));
			}
			// The old form's handler is detached in both replacement branches, so only the current
			// form raises the close-minimized event here.
			GuiEnvironment.symbolListForm.OnSymbolListFormCloseMinimized += new SymbolListFormCloseMinimizedHandler(SymbolListFormClosedMinimized);
		}

		private void RefreshConnection() {
			tickPanel.InitializeConnection(_connectionMaster);
			// Removing the handler before adding it keeps repeated refreshes from subscribing the
			// double-click twice.
			tickPanel.MouseDoubleClick -= new MouseEventHandler(tickPanel_MouseDoubleClick);
			tickPanel.MouseDoubleClick += new MouseEventHandler(tickPanel_MouseDoubleClick);
			tickPanel.setLightSpeedStatus(_lightSpeedEnabled);
			_optionsDialog.UpdateConnection(_connectionMaster, _connectionHelper);
			// The cache manager is bound to a connection master. It is removed, cleared, recreated
			// for the current master and added back before the symbol list form that uses it is
			// rebuilt.
			Controls.Remove(_symbolListsCacheManager);
			GuiEnvironment.ClearSymbolListsCacheManager();
			_symbolListsCacheManager = GuiEnvironment.GetSymbolListsCacheManager(_connectionMaster);
			Controls.Add(_symbolListsCacheManager);
			CreateSymbolListForm();
			Charts.InDemoMode = _connectionMaster.LoginManager.IsDemo;
			// RequestAuthorizationStatus sends through this field, so it must point at the current
			// connection.
			_sendManager = _connectionMaster.SendManager;
			_iManager.setConnectionMaster(_connectionMaster);
			MainDockForm.ConnectionMaster = _connectionMaster;

			// if the user is authorized for user notifications (determined in AccountStatus) then
			// pass the new connection along to update the user notifications control	
			if (_showUserNotificationsControl) {
				_userNotificationsControl.UpdateConnectionMaster(_connectionMaster);
			}
		}

		private void RequestAuthorizationStatus() {
			// Only one permission request is outstanding at a time; a pending one is cancelled
			// before a new one is sent.
			CancelPreviousAuthorizationCallback();
			if (_sendManager != null) {
				// Name/value pairs asking for the authorization state of all services.
				object[] args = new object[] { "command", "perms_command", "subcommand", "perms_is_authorized", "request", "service all", "show_errors", 0 };
				_authorizationCancelToken = new TalkWithServer.CancelToken();
				_authorizationRequestMessage = TalkWithServer.CreateMessage(args);
				_sendManager.SendMessage(_authorizationRequestMessage, GetAuthorizationResponse, false, null, _authorizationCancelToken);
				_stillNeedsRobotAuthorization = false;
			} else {
				// With no send manager yet, the flag records that the request still has to be
				// made.
				_stillNeedsRobotAuthorization = true;
			}
		}

		private void CancelPreviousAuthorizationCallback() {
			if (_authorizationCancelToken != null && _sendManager != null) {
				_sendManager.CancelMessage(_authorizationCancelToken);
				_authorizationCancelToken = null;
			}
		}

		private void GetAuthorizationResponse(byte[] body, object clientId) {
			if (body == null) {
				// A null body causes an immediate new request instead of processing.
				RequestAuthorizationStatus();
				return;
			}
			MiscHelper.InvokeIfRequired(this, delegate () {
				XmlNode xml = XmlHelper.Node(XmlHelper.Get(body), 0);
				int count = XmlHelper.Property(xml, "count", 0);
				string white_label = XmlHelper.Property(xml, "white_label", "");
				// Recognized white-label values set a matching global flag and append a sponsor
				// suffix to the window title. The EndsWith check keeps repeated replies from
				// appending it twice.
				if (white_label.Equals("SPC")) {
					GuiEnvironment.SPC = true;
					if (!Text.EndsWith(" Sponsored by Northwind Brokerage")) Text = Text + " Sponsored by Northwind Brokerage";
				} else if (white_label.Equals("Mibevio")) {
					GuiEnvironment.MIBEVIO = true;
					if (!Text.EndsWith(" Sponsored by Contoso Markets")) Text = Text + " Sponsored by Contoso Markets";
				} else if (white_label.Equals("QuadaRo")) {
					GuiEnvironment.QUADARO = true;
					if (!Text.EndsWith(" Sponsored by Fabrikam Brokers")) Text = Text + " Sponsored by Fabrikam Brokers";
				}
				// Pairs are numbered from zero. For count=2 the reply carries service0/authorized0
				// and service1/authorized1, and only the value 1 counts as authorized.
				for (int i = 0; i < count; i++) {
					string service_name = XmlHelper.Property(xml, "service" + i.ToString(), "");
					bool Authorization = XmlHelper.Property(xml, "authorized" + i.ToString(), 0) == 1;
					// A service missing from the map counts as false, so after the reset in
					// SetAccountStatusReal any service that comes back authorized fires its
					// callback.
					bool old = GuiEnvironment.Authorizations.ContainsKey(service_name) && GuiEnvironment.Authorizations[service_name];
					GuiEnvironment.Authorizations[service_name] = Authorization;
					if (!IsDisposed && Authorization != old && GuiEnvironment.AuthorizationsCode.ContainsKey(service_name) && GuiEnvironment.AuthorizationsCode[service_name] != null
						) {
						GuiEnvironment.AuthorizationsCode[service_name]();
					}
				}
				// Forms are notified again so they see the new authorizations; this assumes a
				// status has already been saved.
				applyAccountStatusChange(_savedAccountStatusArgs.oddsmakerAvailable);
			});
		}

		private void LoadDefaultLayout() {
			// The path is resolved now, but the restore is queued with BeginInvoke and runs later
			// on the form's message loop.
			string defaultLayoutFile = ReturnFilePath(_defaultFileName);
			GuiEnvironment.DefaultLayoutFile = defaultLayoutFile;
			BeginInvoke(new MethodInvoker(delegate () {
				try {
					if (File.Exists(defaultLayoutFile)) {
						GuiEnvironment.DefaultLayoutOn = true;
						// Restores the local default layout. ID count, annotation cache and layout
						// XML are captured afterwards as the baseline for later backups.
						_snapShot = _layoutManager.Restore(defaultLayoutFile, true, _dockPanelMode, _mainDockPanelName, _mainDockPanelTitle, -100, true);
						_idCount = _layoutManager.IDCount;
						_annotationSnapshot = GetAnnotationCacheData();

						CreateDefaultLayoutBackupFile(true);
						_layoutSnapshot = _snapShot.OuterXml;
					} else {
						// Without a local file the server is asked instead, and the backup is
						// created with false.
						GetLayoutFromServer();
						CreateDefaultLayoutBackupFile(false);
					}
					// The backup timer starts whether the layout came from the file or was
					// requested from the server.
					CreateBackupTimer();
				} catch (Exception e) {
					GuiEnvironment.DefaultLayoutOn = false;
					TILogger.Error(e.Message, e, "", "", null);
				}
			}));
		}

		private void GetLayoutFromServer() {
			if (_savedAccountStatusArgs != null
				&& _savedAccountStatusArgs.accountStatus == AccountStatus.Good) {
				// Turn off the _getLayoutFromServerFailed flag here, for other call locations, such as when
				// the login info is bad, the request will be made again with the correct criteria
				_getLayoutFromServerFailed = false;
				_aiAssistantLaunchGate.ServerLayoutRequested();
				Dictionary<string, byte[]> nameValuePairs = TalkWithServer.CreateMessage(new object[] { "command", "misc_command", "subcommand", "get_default_layout" });
				_connectionMaster.SendManager.SendMessage(nameValuePairs, GetDefaultLayoutResponse);
			} else {
				// If we can't get a layout from the server because we're not logged in with the right criteria,
				// turn on the _getLayoutFromServerFailed flag so we can retry later
				_getLayoutFromServerFailed = true;
				// The gate is told a layout was requested in both branches, even when the request
				// is deferred.
				_aiAssistantLaunchGate.ServerLayoutRequested();
			}
		}

		private void GetDefaultLayoutResponse(byte[] body, object clientId) {
			XmlNode response = XmlHelper.Node(XmlHelper.Get(body), "API");
			if (response != null) {
				string shareCode = XmlHelper.Property(response, "share_code", "");
				// An empty share code means the server has no default layout. It falls through to
				// settle the gate.
				if (!shareCode.Equals("")) {
					string code = "code=" + shareCode;
					string errorMessage = "Unable to load default layout from the server.";
					GuiEnvironment.DefaultLayoutCode = code;
					GuiEnvironment.DefaultLayoutOn = true;
					SupportUploadLogger.Log("MainForm.GetDefaultLayoutResponse — no local default layout, loading the server's default layout");
					// The request object is constructed and not kept; the layout load is handed to
					// it.
					new LoadFromCloudRequest(_connectionMaster.SendManager, code, this, errorMessage);
					return;
				}
			}
			_aiAssistantLaunchGate.ServerLayoutSettled("the server has no default layout");
		}

		private void GetUserChannelsFromServer() {
			Dictionary<string, byte[]> nameValuePairs = TalkWithServer.CreateMessage(new object[] { "command", "user_file_load", "name", "custom_channels.xml" });
			// The reply loads the channel list and then asks for the five channel images.
			_connectionMaster.SendManager.SendMessage(nameValuePairs, GetUserFileLoadXMLResponse);
		}

		private void GetUserFileLoadXMLResponse(byte[] body, object clientId) {
			if (body != null && body.Length > 0) {
				XmlNode response = XmlHelper.Node(XmlHelper.Get(body), 0);
				GuiEnvironment.LoadUserChannelList(response);
				GetUserChannelImages();
			}
			return;
		}

		private void GetUserChannelImages() {
			GetUserChannelImage("channel_image_0.png", 0);
			GetUserChannelImage("channel_image_1.png", 1);
			GetUserChannelImage("channel_image_2.png", 2);
			GetUserChannelImage("channel_image_3.png", 3);
			GetUserChannelImage("channel_image_4.png", 4);
		}

		private void GetUserChannelImage(string imageFileName, int id) {
			Dictionary<string, byte[]> nameValuePairs = TalkWithServer.CreateMessage(new object[] { "command", "user_file_load", "name", imageFileName });
			// The image index travels as the client id, so the reply can match the image to its
			// channel.
			_connectionMaster.SendManager.SendMessage(nameValuePairs, GetUserFileLoadImageResponse, false, id);
		}

		private void GetUserFileLoadImageResponse(byte[] body, object clientId) {
			int image = -1;
			if (clientId != null) {
				// The client id is the channel index passed by GetUserChannelImage.
				image = (int)clientId;
			}
			if (body == null || body.Length == 0 || clientId == null) {
				// We are in here because the last custom user channel image doesn't exist (id of 4)
				if (image == 4) {
					GuiEnvironment.UserChannelListUpdateComplete = true;
				}
				return;
			}

			Bitmap bitmap = GuiEnvironment.GetImageFromByteArray(body);

			// An index outside the loaded channel list is ignored, and the bitmap is dropped.
			if (0 <= image && image < GuiEnvironment.UserChannelList.Count) {
				GuiEnvironment.UserChannelList[image].baseImage = bitmap;
			}

			if (image == 4) {
				GuiEnvironment.UserChannelListUpdateComplete = true;
			}
		}

		private void openLoginWindow(bool badCredentials, string errorMessage = "") {
			LoginWindow loginWindow = new LoginWindow(_connectionMaster, _userConfigSettings, _appConfig, badCredentials, errorMessage);
			loginWindow.ShowDialog(this);
			_badCredentials = loginWindow.BadCredentials;
			_errorMessage = loginWindow.ErrorMessage;
			// One dialog instance is reshown with the latest error until the credentials pass or
			// the user closes it with X.
			while (_badCredentials) {
				if (loginWindow.ClosedXButton) {
					LoginWindow.getLoginWithApp();
					loginWindow.ClosedXButton = false;
					// Closing with X clears the stored username and password and leaves
					// _badCredentials true. It sets the flag SetAccountStatusReal checks so the
					// next bad-login status does not reopen the dialog.
					_connectionMaster.LoginManager.Username = "";
					_connectionMaster.LoginManager.Password = "";
					_useLoginXButton = true;
					break;
				}
				// Keep opening the login window with the error message until !badCredentials
				loginWindow.BadCredentials = true;
				loginWindow.ErrorMessage = _errorMessage;
				loginWindow.ShowDialog(this);
				_badCredentials = loginWindow.BadCredentials;
				_errorMessage = loginWindow.ErrorMessage;
			}
			// The single dialog instance is disposed only after the loop, since it is reused for
			// every retry.
			loginWindow.Dispose();
		}

		private void RefreshAccountStatus() {
			// Does nothing until a status has been received. Otherwise it replays the whole
			// handler, including the new permission and settings requests.
			if (_savedAccountStatusArgs != null) {
				SetAccountStatusReal(_savedAccountStatusArgs);
			}
		}
	}
}
