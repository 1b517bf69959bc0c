/*
 * Handles the main window's start-up and background work: fetching global settings from the
 * server, placing index panels in the menu strip, relaying index-panel clicks, and running several
 * Windows Forms timers (layout backups, settings retries, robot authorization polling, holiday
 * refresh, browser cleanup). Global settings are requested repeatedly by a one-second timer until
 * a response arrives or a countdown runs out. Either the response handler or the timeout fallback
 * then loads the default layout. The shared flag _loadedDefaultLayoutAfterReceivingGlobalSettings
 * ensures that only the first of them does so. Backup and cleanup helpers keep the Backups and
 * Downloads folders under the data directory to a bounded number of newest files.
 */
using CefSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CyleNia.Extensions;
using CyleNia.Logging;
using CyleNia.ServerConnection;
using CyleNia.EldeLioData;
using CyleNia.EldeLioGUI;
using CyleNia.EldeLioGUI.Surfer;
using CyleNia.XML;

namespace EldeLio
{
    public partial class MainForm : System.Windows.Forms.Form, ICultureListener, IFont, IMainProgram, ISnapToGrid, IDemoMode
    {
        /// <summary>
        /// Handles the index list pushed by the index manager. The body is posted to the UI thread
        /// with BeginInvoke, because the event may arrive on another thread and it changes
        /// menu-strip items.
        /// </summary>
        private void IndexManager_ReceiveIndexEvent(List<GuiEnvironment.IndicesData> data)
        {
            this.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                // Panels are added in ascending Order. With right alignment in a ToolStrip, later
                // items sit further left, so the visual order follows from this sort.
                List<CyleNia.EldeLioGUI.GuiEnvironment.IndicesData> indicesData = data.OrderBy(x => x.Order).ToList();

                // setup import indexes
                foreach (CyleNia.EldeLioGUI.GuiEnvironment.IndicesData index in indicesData.ToList())
                {
                    // Entries with a blank symbol or a hidden flag get no panel at all.
                    if (String.IsNullOrWhiteSpace(index.Symbol) || index.Hidden)
                        continue;

                    // Each panel is added invisible. It only appears when
                    // ToolBarIndicesVisible(true) runs below or after a layout restore.
                    LoadIndexPanels(index.Symbol);
                }

                // An empty list leaves the handler subscribed, so a later non-empty event can
                // still build the panels.
                if (indicesData.Count > 0)
                {
                    selectTheFont();
                    // Detaching here stops a second event from adding a duplicate set of panels to
                    // the menu strip.
                    _iManager.receiveIndexEvent -= IndexManager_ReceiveIndexEvent; // Run once only
                    ToolBarIndicesVisible(true);
                }
            }));
        }

        /// <summary>
        /// Copies values from GuiEnvironment.GlobalSettings into GuiEnvironment statics and adjusts
        /// menus. Every read supplies a default, so a missing node leaves a usable value instead of
        /// failing.
        /// </summary>
        private void UpdateFromGlobalSettings()
        {

            // The private-list warning text falls back to DEFAULT_PRIVATE_LIST_WARNING_MESSAGE
            // when the node or its VALUE attribute is absent.
            var sendWarningMessageWhenSending = XmlHelper.Node(GuiEnvironment.GlobalSettings, "PRIVATE_LIST_WARNING_MESSAGE");
            GuiEnvironment.WarnOnPrivateListMessage =
                XmlHelper.Property(sendWarningMessageWhenSending, "VALUE", DEFAULT_PRIVATE_LIST_WARNING_MESSAGE);

            // DefaultAlertTemplate must be assigned before the per-window templates below. Each of
            // those falls back to it, and it in turn falls back to "{SYMBOL}". For example, with
            // no ALERT_TTS_TEMPLATES node at all, every window template ends up as "{SYMBOL}".
            var TTSDefaultAlertTemplate = XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "ALERT_TTS_TEMPLATES"), "DEFAULT_ALERT_TEMPLATE");
            GuiEnvironment.DefaultAlertTemplate = XmlHelper.Property(TTSDefaultAlertTemplate, "VALUE", "{SYMBOL}");

            var TTSAlertWindowAlertTemplate = XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "ALERT_TTS_TEMPLATES"), "ALERT_WINDOW_ALERT_TEMPLATE");
            GuiEnvironment.AlertWindowAlertTemplate = XmlHelper.Property(TTSAlertWindowAlertTemplate, "VALUE", GuiEnvironment.DefaultAlertTemplate);

            var ttsPriceAlertAlertTemplate = XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "ALERT_TTS_TEMPLATES"), "PRICE_ALERT_WINDOW_ALERT_TEMPLATE");
            GuiEnvironment.PriceAlertAlertTemplate = XmlHelper.Property(ttsPriceAlertAlertTemplate, "VALUE", GuiEnvironment.DefaultAlertTemplate);

            var ttsMultiStrategyAlertTemplate = XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "ALERT_TTS_TEMPLATES"), "MULTISTRATEGY_ALERT_TEMPLATE");
            GuiEnvironment.MultiStrategyWindowAlertTemplate = XmlHelper.Property(ttsMultiStrategyAlertTemplate, "VALUE", GuiEnvironment.DefaultAlertTemplate);

            var ttsStrategyTradeAlertTemplate = XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "ALERT_TTS_TEMPLATES"), "STRATEGY_TRADES_ALERT_TEMPLATE");
            GuiEnvironment.StrategyTradeWindowAlertTemplate = XmlHelper.Property(ttsStrategyTradeAlertTemplate, "VALUE", GuiEnvironment.DefaultAlertTemplate);

            var ttsRBAlertTemplate = XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "ALERT_TTS_TEMPLATES"), "RBI_GBI_WINDOW_ALERT_TEMPLATE");
            GuiEnvironment.RBI_GBIWindowAlertTemplate = XmlHelper.Property(ttsRBAlertTemplate, "VALUE", GuiEnvironment.DefaultAlertTemplate);

            var ttsExecutionsGridAlertTemplate = XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "ALERT_TTS_TEMPLATES"), "EXECUTIONGRID_ALERT_TEMPLATE");
            GuiEnvironment.ExecutionsGridAlertTemplate = XmlHelper.Property(ttsExecutionsGridAlertTemplate, "VALUE", GuiEnvironment.DefaultAlertTemplate);

            // Language Settings
            bool useFixedLanguage = XmlHelper.Property(XmlHelper.Node(GuiEnvironment.GlobalSettings, "USE_FIXED_LANGUAGE"), "VALUE", true);

            //Twitter Settings
            var twitterKeyNode = XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "TWITTER_SETTING"), "TWITTER_API_KEY");
            // Placeholder defaults are used when the TWITTER_SETTING node is missing.
            GuiEnvironment.TwitterAPIKey = XmlHelper.Property(twitterKeyNode, "VALUE", "YOUR_TWITTER_API_KEY");
            var twitterSecretNode = XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "TWITTER_SETTING"), "TWITTER_API_SECRET");
            GuiEnvironment.TwitterAPISecret = XmlHelper.Property(twitterSecretNode, "VALUE", "YOUR_TWITTER_API_SECRET");
            var twitterUseExternalComposerNode = XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "TWITTER_SETTING"), "TWITTER_USE_EXTERNAL_COMPOSER");
            GuiEnvironment.TwitterUseExternalComposer = XmlHelper.Property(twitterUseExternalComposerNode, "VALUE", true);

            // Stock Race Settings
            string stockRaceHashTags = XmlHelper.Property(XmlHelper.Node(GuiEnvironment.GlobalSettings, "STOCK_RACE_SETTINGS"), "TWEET_MESSAGE", "#cylenia #stockmarket #stockracing");
            // The chart hashtags come from the VALUE attribute of CHARTS/TWEET_MESSAGE, while the
            // stock-race hashtags come from a TWEET_MESSAGE attribute directly on
            // STOCK_RACE_SETTINGS.
            string chartHashTags = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "CHARTS"), "TWEET_MESSAGE"), "VALUE", "#cylenia #stockmarket");

            // Both tag strings are turned into lists so they can be merged into DefaultHashtags as
            // sets.
            var stockRaceHashTagsList = TwitterHelper.HashtagsParser(stockRaceHashTags);
            var chartHashtagsList = TwitterHelper.HashtagsParser(chartHashTags);
            // Adds only the tags not already present, keeping existing entries first. For example,
            // DefaultHashtags [a, b] merged with chart tags [b, c] gives [a, b, c]. Union also
            // drops duplicates, so calling this method again adds nothing new.
            GuiEnvironment.DefaultHashtags = GuiEnvironment.DefaultHashtags.Union(chartHashtagsList.Except(chartHashtagsList.Intersect(GuiEnvironment.DefaultHashtags))).ToList();
            GuiEnvironment.DefaultHashtags = GuiEnvironment.DefaultHashtags.Union(stockRaceHashTagsList.Except(stockRaceHashTagsList.Intersect(GuiEnvironment.DefaultHashtags))).ToList();

            // When the server allows choosing a language, the language menu is shown and the saved
            // language applied. This branch sets _useFixedLanguageAssigned, so it runs once.
            if (!useFixedLanguage && !_useFixedLanguageAssigned)
            {
                _useFixedLanguageAssigned = true;

                this.BeginInvokeIfRequired(new MethodInvoker(() =>
                {
                    languageToolStripMenuItem.Visible = true;
                    // The separator is shown only when there are language entries to separate.
                    languageToolStripSeparator.Visible = _languageMenuItems.Count > 0;

                    try
                    {
                        // Any failure to apply the saved language is swallowed, so the menu still
                        // becomes visible.
                        SetLanguage(_userConfigSettings.SavedLanguage);
                    }
                    catch
                    {
                    }
                }));
            }
            else if (useFixedLanguage && !_useFixedLanguageAssigned) // When languageSelector is off, use our saved Language on user config setting after Global Setting request
            {
                // In fixed-language mode the saved language is compared with the running culture
                // by two-letter code only. For example, a saved en-GB against a running en-US
                // counts as the same language and is not recorded.
                var savedLanguage = new CultureInfo(_userConfigSettings.SavedLanguage);
                var appCulture = GuiEnvironment.CultureManager.Current;
                if (appCulture.TwoLetterISOLanguageName != savedLanguage.TwoLetterISOLanguageName)
                {
                    // The differing culture is kept in _savedUserCulture.
                    _savedUserCulture = savedLanguage;
                }
            }

            // Symbol + ICON
            GuiEnvironment.AlignSymbolPlusIconLeft = XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "SYMBOLPLUS"), "ICON_ON_LEFT"), "VALUE", true);

            // Menu changes run through InvokeIfRequired, because this method is called from the
            // server response callback.
            this.InvokeIfRequired(new MethodInvoker(() =>
            {
                // The GPT help entry is always placed first in the Help menu. The entry in the New
                // menu depends on GPT_HELP/NEW_MENU_GPT_HELP_VISIBLE, which defaults to shown.
                helpToolStripMenuItem.DropDownItems.Insert(0, newGPTHelpStripMenuItem);

                if (XmlHelper.Property(XmlHelper.Node(XmlHelper.Node(GuiEnvironment.GlobalSettings, "GPT_HELP"), "NEW_MENU_GPT_HELP_VISIBLE"), "VALUE", true))
                    newToolStripMenuItem.DropDownItems.Insert(0, newGPTHelpToolStripMenuItem);

            }));
        }

        /// <summary>
        /// Sends one settings request and first cancels any outstanding one. This keeps at most one
        /// request in flight even though the one-second timer calls this repeatedly.
        /// </summary>
        private void RequestGlobalSettings()
        {
            CancelPreviousGlobalSettingsRequest();

            // Without a send manager nothing is sent and _receivedGlobalSettings is left
            // unchanged.
            if (_sendManager != null)
            {
                SupportUploadLogger.Log("MainForm.RequestGlobalSettings — requesting global settings from server...");
                // The request is built as flat name/value pairs: command, subcommand, and
                // show_errors set to 0.
                object[] globalSettingsRequest = { "command", "perms_command", "subcommand", "get_eldelio_settings", "show_errors", 0 };

                // A new token is kept in a field so the next call, or
                // CancelPreviousGlobalSettingsRequest, can cancel exactly this request.
                _globalSettingsRequestCancelToken = new TalkWithServer.CancelToken();
                _globalSettingsMessage = TalkWithServer.CreateMessage(globalSettingsRequest);
                _sendManager.SendMessage(_globalSettingsMessage, new TalkWithServer.Response(GetGlobalSettingsResponse), cancelToken: _globalSettingsRequestCancelToken);
                // Marking the settings as not received keeps the retry timer sending until
                // GetGlobalSettingsResponse sets the flag back.
                _receivedGlobalSettings = false;
            }
        }
        /// <summary>
        /// Server callback for the settings request. It parses the reply, applies it, notifies
        /// other windows, and loads the default layout the first time. Any exception is logged and
        /// not rethrown.
        /// </summary>
        private void GetGlobalSettingsResponse(byte[] body, object clientId)
        {
            try
            {

                // A null body means no usable reply, so a fresh request is sent at once. The
                // previous one is cancelled inside RequestGlobalSettings.
                if (body == null)
                {
                    RequestGlobalSettings();
                    TILogger.Warning("Null Global Settings Received from Server", "", "", null);
                    return;
                }

                SupportUploadLogger.Log("MainForm.GetGlobalSettingsResponse — global settings received, applying configuration...");
                // The reply wraps the settings document as a string in the content attribute of
                // its first child node. LoadXml throws if that string is empty or malformed, and
                // the catch below logs it.
                var xml = XmlHelper.Property(XmlHelper.Node(XmlHelper.Get(body), 0), "content", "");
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                var settings = doc.DocumentElement;

                // Both flags are set before applying the settings, so the retry timer stops on its
                // next tick even if applying later throws.
                _receivedGlobalSettings = true;
                GuiEnvironment.ReceivedGlobalSettings = true;

                LoadGlobalSettings(settings);
                // The open-forms collection is copied with ToList before iterating. Disposed forms
                // are skipped.
                foreach (var form in Application.OpenForms.Cast<Form>().Where(x => !x.IsDisposed).ToList())
                {
                    if (form is ILoadedGlobalSettingsReceiver settingsReceiver)
                    {
                        settingsReceiver.GlobalSettingsLoaded();
                    }
                }

                MarketHoursSettingsModel.Initialize();
                ChartGlobalSettings.Initialize();
                SetWindowTitle();
                // AutoUpdate runs after LoadGlobalSettings so it can use a location supplied by
                // the server.
                AutoUpdate(); // Do here in case server has a location for the autoupdate xml file

                // Called once here, not from each window's handler.
                UpdateFromGlobalSettings(); // Make sure the global settings messages are only sent out once, not for each window

                // Later settings responses re-apply settings but never reload the layout. The
                // timeout fallback also sets this flag.
                if (_loadedDefaultLayoutAfterReceivingGlobalSettings) return;

                _loadedDefaultLayoutAfterReceivingGlobalSettings = true;

                // The layout load and the assistant gate calls run on the UI thread.
                this.InvokeIfRequired(new MethodInvoker(() =>
                {

                    SupportUploadLogger.Log("MainForm.GetGlobalSettingsResponse — global settings received, loading default layout...");
                    _layoutManager.LoadAll(_defaultLayout);
                    // The layout is reported as settled before OpenIfReady is asked to act.
                    _aiAssistantLaunchGate.ServerLayoutSettled("the global settings and default layout were applied");
                    _aiAssistantLaunchGate.OpenIfReady("the global settings and default layout were applied");
                }));
            }
            catch (Exception ex)
            {
                TILogger.Error(ex.Message, ex, "", "", null);
            }
        }
        /// <summary>
        /// Cancels the outstanding settings request, if any, and clears the token so a second call
        /// does nothing.
        /// </summary>
        private void CancelPreviousGlobalSettingsRequest()
        {
            if (_globalSettingsRequestCancelToken != null && _sendManager != null)
            {
                _sendManager.CancelMessage(_globalSettingsRequestCancelToken);
                _globalSettingsRequestCancelToken = null;
            }
        }

        /// <summary>
        /// Collects the NAME attribute of each child of EXCLUDED_NEWS_SOURCES in
        /// GuiEnvironment.XmlConfig. Blank names are skipped, so a missing or empty node gives an
        /// empty list.
        /// </summary>
        private List<string> SetExcludedNewsSources()
        {
            List<string> excludedSources = new List<string>();
            var enumNode = XmlHelper.Node(GuiEnvironment.XmlConfig, "EXCLUDED_NEWS_SOURCES");
            var sourceNodes = XmlHelper.Enum(enumNode);

            foreach (XmlElement node in sourceNodes)
            {
                var sourceName = XmlHelper.Property(node, "NAME", "");

                if (!String.IsNullOrWhiteSpace(sourceName))
                    excludedSources.Add(sourceName);
            }

            return excludedSources;
        }

        /// <summary>
        /// Fonts are reapplied when the overflow drop-down opens, because items moved into it are
        /// shown in a new place.
        /// </summary>
        private void OverflowButton_DropDownOpened(object sender, EventArgs e)
        {
            selectTheFont();
        }

        /// <summary>
        /// Builds one index panel for a symbol and hosts it in the menu strip, right-aligned and
        /// hidden.
        /// </summary>
        private void LoadIndexPanels(string symbol)
        {
            // Top panel font size adjustement
            int desiredHeight = CyleNia.EldeLioGUI.GuiEnvironment.FontSettings.Height;

            // Both click and double-click are wired. The IntegrationSupportSingleClick setting
            // decides which of them sends the symbol.
            IndexPanel index = new IndexPanel(symbol);
            index.Click += new EventHandler(IndexPanel_Click);
            index.MouseDoubleClick += new MouseEventHandler(IndexPanel_DoubleClick);

            // The host height follows the configured font height so the panel matches the menu
            // text. Visible starts false until ToolBarIndicesVisible shows it.
            ToolStripControlHost indexHost = new ToolStripControlHost(index)
            {
                Alignment = ToolStripItemAlignment.Right,
                Height = desiredHeight,
                Padding = new Padding(0),
                Margin = new Padding(2, 1, 2, 1),
                Visible = false
            };

            selectTheFont();

            menuStrip1.Items.Add(indexHost);

        }

        /// <summary>
        /// Shows or hides every ToolStripControlHost in menuStrip1, not only index panels. Layout
        /// is suspended so the strip is laid out once after all changes.
        /// </summary>
        private void ToolBarIndicesVisible(bool stayVisible)
        {
            ToolStripItemCollection ic = menuStrip1.Items;

            menuStrip1.SuspendLayout();
            foreach (var item in ic)
            {
                if (item is ToolStripControlHost host)
                {
                    // Each host is invalidated so it repaints with its current content when shown.
                    host.Invalidate();
                    host.Visible = stayVisible;
                }
            }
            menuStrip1.ResumeLayout();
        }

        /// <summary>
        /// Switches index updates on or off and shows or hides the panels to match.
        /// </summary>
        private void ToolBarIndicesSubscribe(bool subscribe)
        {
            // Do nothing if the new state doesn't differ from old one
            if (IndexManager.IsSubscribed == subscribe) return;

            if (subscribe)
            {
                // Calls are made only on an actual state change, so subscribing twice never
                // happens through this method.
                _iManager.SubscribeToUpdates();
            }
            else
            {
                _iManager.UnsubscribeToUpdates();
            }
            ToolBarIndicesVisible(subscribe);
        }

        // index panel on Tool bar single click
        private void IndexPanel_Click(object sender, EventArgs e)
        {
            // Sends on single click only when single-click integration is enabled. The
            // double-click handler covers the opposite case, so exactly one gesture acts.
            if (GuiEnvironment.IntegrationSupportSingleClick)
            {
                string symbol = GetSymbolFromSender(sender);
                SendToExternalLinking(symbol);
            }
        }
        /// <summary>
        /// Acts only when single-click integration is off, as the mirror of IndexPanel_Click.
        /// </summary>
        private void IndexPanel_DoubleClick(object sender, MouseEventArgs e)
        {
            if (!GuiEnvironment.IntegrationSupportSingleClick)
            {
                string symbol = GetSymbolFromSender(sender);
                SendToExternalLinking(symbol);
            }
        }
        /// <summary>
        /// Resolves the symbol whether the click landed on the panel itself or on one of its
        /// labels. Any other sender gives an empty string.
        /// </summary>
        private string GetSymbolFromSender(object sender)
        {
            string symbol = "";

            if (sender is IndexPanel panel)
            {
                symbol = panel.GetSymbol();
            }
            else if (sender is Label lbl)
            {
                // For a label, the symbol is taken from its parent panel.
                symbol = (lbl.Parent as IndexPanel).GetSymbol();
            }
            return symbol;
        }

        /// <summary>
        /// The send is posted with BeginInvoke, so the click handler returns before the external
        /// connector is called.
        /// </summary>
        private void SendToExternalLinking(string symbol)
        {
            this.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                GuiEnvironment.sendSymbolToExternalConnector(symbol);
            }));
        }

        /// <summary>
        /// Fires when the embedded browser finishes initializing. A test page is loaded only if the
        /// browser is still valid, since the cleanup timer may already have disposed it.
        /// </summary>
        private void OnIsBrowserInitializedChanged(object sender, EventArgs e)
        {
            this.InvokeIfRequired(() =>
            {
                if (_webBrowser.IsValidWebBrowser())
                {
                    SupportUploadLogger.Log("MainForm.OnIsBrowserInitializedChanged — browser initialized, loading google for testing...");
                    // Load google.com when page has loaded
                    var url = "https://www.google.com";
                    _webBrowser.Load(url);
                }
            });
        }

        /// <summary>
        /// Keeps the default order size in step between Charts and the options. A change from a
        /// chart is saved to user config and shown in the options dialog. Any other source is
        /// pushed to every open chart.
        /// </summary>
        private void OnDefaultTradeSizeUpdated(decimal quoteQuantity, string quoteType, string changeSource)
        {
            this.InvokeIfRequired(new MethodInvoker(() =>
            {
                if (changeSource.EqualsIgnoreCase("Charts"))
                {
                    // A chart-sourced change returns after saving, so it is not pushed back to the
                    // charts.
                    _userConfigSettings.OEPDefaultOrderQuantity = quoteQuantity;
                    _userConfigSettings.OEPDefaultOrderQuantityUnits = quoteType;
                    _userConfigSettings.Save();

                    _optionsDialog?.LoadDefaultQuantitySize();
                    return;
                }

                // Only chart windows that are not disposed are updated. If none are open, nothing
                // happens.
                var chartForms = Application.OpenForms
                                         .OfType<Charts>()
                                         .ToList()
                                         .Where(x => !x.IsDisposed)
                                         .ToList();

                if (chartForms.Count <= 0) return;

                foreach (var chart in chartForms)
                {
                    // A failure in one chart is caught so the other charts are still synchronized.
                    try
                    {
                        chart.SyncDefaultTradeSizeWithOptions();
                    }
                    catch (Exception x)
                    {
                        var error = x.StackTrace;
                    }
                }
            }));
        }

        /// <summary>
        /// Runs after the layout manager finishes restoring windows. It tells the assistant gate
        /// the layout has settled, shows index panels if subscribed, and restarts the surf manager.
        /// </summary>
        private void _layoutManager_LayoutRestoreComplete(bool closedOldWindows)
        {
            SupportUploadLogger.Log("MainForm._layoutManager_LayoutRestoreComplete — layout restore complete");
            _aiAssistantLaunchGate.ServerLayoutSettled("the layout restore completed");
            if (IndexManager.IsSubscribed)
            {
                ToolBarIndicesVisible(true);
            }

            // Start Surfer
            SurfManager surfManager = SurfManager.Instance();

            // Reset runs on every restore, before the running check.
            surfManager.Reset(); // you must clean the instance - for Reconnect to work
            // The surf manager starts only when it is not already running and the restore closed
            // the old windows.
            if (!surfManager.IsRunning & closedOldWindows)
            {
                surfManager.Start(true); // Start deallocated Sleepers
            }
            SetCSVLogger(GuiEnvironment.CSVLogger);
        }

        /// <summary>
        /// The backup interval is read in minutes and converted to milliseconds. For example, 5
        /// minutes gives 5 × 1000 × 60 = 300000 ms. BACKUP_INTERVAL_MINUTES is used when _appConfig
        /// has no value.
        /// </summary>
        private void CreateBackupTimer()
        {
            _backupTimer = new System.Windows.Forms.Timer();
            _backupTimer.Interval = XmlHelper.Property(XmlHelper.Node(_appConfig, "BACKUP_INTERVAL_MINUTES"), "VALUE", BACKUP_INTERVAL_MINUTES) * 1000 * 60;
            _backupTimer.Tick += new EventHandler(backupTimer_Tick);
            _backupTimer.Start();
        }

        /// <summary>
        /// Each tick writes a backup only if the layout changed since the last snapshot.
        /// </summary>
        private void backupTimer_Tick(object sender, EventArgs e)
        {
            CreateDefaultLayoutBackupFile();
        }

        /// <summary>
        /// Creates the timer that will be used to clean up unneeded resources after the Web Browser is no longer needed.
        /// </summary>
        private void CreateWebBrowserTimer()
        {
            _webBrowserTimer = new System.Windows.Forms.Timer();
            _webBrowserTimer.Interval = 60 * 1000; // Give the resources a full minute after initializing the web browser to clean up unneeded resources.
            _webBrowserTimer.Tick += new EventHandler(webBrowserTimer_Tick);
            _webBrowserTimer.Start();
        }

        /// <summary>
        /// The browser is torn down once it is valid. The timer stops itself only then; otherwise
        /// it keeps checking every minute.
        /// </summary>
        private void webBrowserTimer_Tick(object sender, EventArgs e)
        {
            if (_webBrowser.IsValidWebBrowser())
            {
                // The control is removed from the form before being disposed. The event handler is
                // detached so no callback reaches a disposed browser.
                Controls.Remove(_webBrowser);
                try
                {
                    _webBrowser.Stop();
                    _webBrowser.IsBrowserInitializedChanged -= OnIsBrowserInitializedChanged;
                    _webBrowser.Dispose();
                    _webBrowser = null;
                }
                catch (Exception xx)
                {
                    xx.ToString();
                }
                // Stopping, detaching and nulling the timer make this cleanup run only once.
                _webBrowserTimer.Stop();
                _webBrowserTimer.Tick -= webBrowserTimer_Tick;
                _webBrowserTimer.Dispose();
                _webBrowserTimer = null;
            }
        }

        /// <summary>
        /// Retries the settings request every second while the countdown in
        /// _maxGlobalSettingsTimerSeconds lasts.
        /// </summary>
        private void CreateGlobalSettingsTimer()
        {
            _globalSettingsTimer = new System.Windows.Forms.Timer();
            _globalSettingsTimer.Interval = 1000; // Every Second
            _globalSettingsTimer.Tick += new EventHandler(GlobalSettingsTimerOnTick);
            _globalSettingsTimer.Start();
        }

        /// <summary>
        /// Each tick without settings uses up one second of the countdown and sends a new request.
        /// For example, a countdown of 3 sends three requests; the fourth tick stops the timer and
        /// may fall back.
        /// </summary>
        private void GlobalSettingsTimerOnTick(object sender, EventArgs e)
        {
            if (_receivedGlobalSettings == false && _maxGlobalSettingsTimerSeconds > 0)
            {
                _maxGlobalSettingsTimerSeconds--;
                RequestGlobalSettings();
            }
            else
            {
                // The timer is stopped and released both when settings arrived and when the
                // countdown ran out.
                _globalSettingsTimer.Stop();
                _globalSettingsTimer.Tick -= GlobalSettingsTimerOnTick;
                _globalSettingsTimer.Dispose();
                _globalSettingsTimer = null;

                // The fallback loads the default layout only when the countdown is used up, the
                // user is logged in and no response has loaded it yet. The flag is set before
                // loading so that a late server response will not load the layout a second time.
                if (_maxGlobalSettingsTimerSeconds <= 0 && !_loadedDefaultLayoutAfterReceivingGlobalSettings &&
                    _connectionMaster.LoginManager.AccountStatus == AccountStatus.LoggedIn)
                {
                    // Reached only when no response loaded the layout before the countdown ended
                    // and the account is logged in.
                    TILogger.Warning("Global Settings from server not received timeout.", "", "", null);

                    _loadedDefaultLayoutAfterReceivingGlobalSettings = true;
                    this.InvokeIfRequired(new MethodInvoker(() =>
                    {

                        _layoutManager.LoadAll(_defaultLayout);
                        _aiAssistantLaunchGate.ServerLayoutSettled("the global settings timeout fallback completed");
                        _aiAssistantLaunchGate.OpenIfReady("the global settings timeout fallback completed");

                    }));
                }
            }
        }

        /// <summary>
        /// Polls the authorization status every second until _stillNeedsRobotAuthorization turns
        /// false, then disposes the timer.
        /// </summary>
        private void CreateRobotAuthorizationTimer()
        {
            _robotAuthorizationTimer = new System.Windows.Forms.Timer();
            _robotAuthorizationTimer.Interval = 1000; // Every Second
            _robotAuthorizationTimer.Tick += new EventHandler(RobotAuthorization_Tick);
            _robotAuthorizationTimer.Start();
        }

        private void RobotAuthorization_Tick(object sender, EventArgs e)
        {
            if (_stillNeedsRobotAuthorization)
            {
                RequestAuthorizationStatus();
            }
            else
            {
                _robotAuthorizationTimer.Stop();
                _robotAuthorizationTimer.Tick -= RobotAuthorization_Tick;
                _robotAuthorizationTimer.Dispose();
                _robotAuthorizationTimer = null;
            }
        }

        /// <summary>
        /// Requests holidays and schedules the next refresh for midnight. The timer tick calls this
        /// method again, so a new request is made each night.
        /// </summary>
        private void GetHolidays()
        {
            // Used to Retrieve Holidays
            var holidayManager = HolidayManager.Instance();
            holidayManager.RequestHolidays();

            StartHolidayTimer();
        }

        /// <summary>
        /// Replaces any running holiday timer with one that fires at the next midnight. The
        /// previous timer is stopped and detached so it cannot fire a second request.
        /// </summary>
        private void StartHolidayTimer()
        {
            if (_holidayTimer != null && _holidayTimer.Enabled)
            {
                _holidayTimer.Stop();
                _holidayTimer.Tick -= _holidayTimer_Tick;
                _holidayTimer = null;
            }

            _holidayTimer = new System.Windows.Forms.Timer();
            var secondsUntilMidnight = GuiEnvironment.GetSecondsUntilMidnight();
            // Seconds until midnight are converted to milliseconds. For example, 3600 seconds
            // gives an interval of 3600000 ms. The timer is rebuilt after each tick, so the
            // interval is recomputed every day.
            _holidayTimer.Interval = secondsUntilMidnight * 1000;
            _holidayTimer.Tick += new EventHandler(_holidayTimer_Tick);
            _holidayTimer.Start();
        }

        private void _holidayTimer_Tick(object sender, EventArgs e)
        {
            GetHolidays();
        }

        /// <summary>
        /// Writes a timestamped .LTI backup into the Backups folder, then trims old backups. With
        /// saveDefaultLayout set, the default layout file is copied as is. Otherwise a backup is
        /// written only when the current layout differs from _layoutSnapshot. All errors are
        /// swallowed.
        /// </summary>
        private void CreateDefaultLayoutBackupFile(bool saveDefaultLayout = false)
        {
            try
            {
                DateTime currentTime = DateTime.Now;

                string backupDirectory = GetDataDirectory() + @"\Backups";

                if (!Directory.Exists(backupDirectory))
                {
                    Directory.CreateDirectory(backupDirectory);
                }

                // The name uses the format yyyyMMddTHHmmss, which gives a 15-character name that
                // sorts in time order.
                string backupFile = backupDirectory + @"\" + currentTime.ToString("yyyyMMddTHHmmss") + ".LTI";

                if (saveDefaultLayout)
                {
                    // Forcibly backup default layout as backup file in LTI-Pro/Backups folder
                    File.Copy(_defaultLayout, backupFile);
                    // The copy's write time is set to its creation time.
                    File.SetLastWriteTime(backupFile, File.GetCreationTime(backupFile));
                }
                else
                {
                    // compare the layout, if it has changed create a backup file
                    var currentLayout = _layoutManager.SaveAll();

                    XmlDocument docSnapshot = new XmlDocument();
                    // With no snapshot yet, an empty document is compared, so the first check
                    // always counts as a change and produces a backup.
                    if (_layoutSnapshot != "")
                    {
                        docSnapshot.LoadXml(_layoutSnapshot);
                    }

                    // Nodes are compared without regard to order, so reordered windows alone do
                    // not trigger a backup.
                    if (!XMLComparer.NodesAreEqualNoOrder(docSnapshot, currentLayout))
                    {
                        _layoutSnapshot = currentLayout.OuterXml;
                        _layoutManager.SaveAll(backupFile);

                        // Auto save the current layout to the default layout file
                        if (File.Exists(_defaultLayout) && _userConfigSettings.Layouts == 0)
                        {
                            _layoutManager.SaveAll(_defaultLayout);
                        }
                    }
                }

                DeleteOldBackupFiles();

            }
            catch { }

        }

        /// <summary>
        /// Keeps the newest MAX_NUMBER_BACKUPS .LTI files by creation time and deletes the rest.
        /// For example, with a limit of 10 and 12 files, the two oldest are deleted. Errors are
        /// swallowed.
        /// </summary>
        private void DeleteOldBackupFiles()
        {
            try
            {
                DirectoryInfo directory = new DirectoryInfo(GetDataDirectory() + @"\Backups");

                FileInfo[] files = directory.GetFiles("*.LTI")
                                            .OrderByDescending(p => p.CreationTime)
                                            .ToArray();

                int maxNumberFiles = XmlHelper.Property(XmlHelper.Node(_appConfig, "MAX_NUMBER_BACKUPS"), "VALUE", MAX_NUMBER_BACKUPS);

                if (files.Count() <= maxNumberFiles)
                {
                    return;
                }

                int numberFiles = 0;
                foreach (var file in files)
                {
                    // Files are sorted newest first, so positions from maxNumberFiles onward are
                    // the oldest ones.
                    if (numberFiles > (maxNumberFiles - 1))
                    {
                        file.Delete();
                    }

                    numberFiles++;
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Applies the same newest-first trimming to downloaded installers. For example, with 5
        /// .EXE files the two oldest are deleted.
        /// </summary>
        private void DeleteOldDownloadFiles()
        {
            try
            {
                DirectoryInfo directory = new DirectoryInfo(GetDataDirectory() + @"\Downloads");

                var files = directory.GetFiles("*.EXE")
                                            .OrderByDescending(p => p.CreationTime)
                                            .ToArray();

                const int maxNumberDownloadFilesToKeep = 3; // To avoid deleting the file currently in-use if the user is still running the older version, keep the last 3 installers that were downloaded.

                if (files.Count() <= maxNumberDownloadFilesToKeep)
                {
                    return;
                }

                int numberFiles = 0;
                foreach (var file in files)
                {
                    if (numberFiles > (maxNumberDownloadFilesToKeep - 1))
                    {
                        file.Delete();
                    }

                    numberFiles++;
                }

            }
            catch
            {
                // If file is in use, do nothing
            }
        }

        /// <summary>
        /// Exposes internal fields through the IMainProgram interface only.
        /// </summary>
        string IMainProgram.AppNameInternal => _appNameInternal;

        bool IMainProgram.DockPanelMode => _dockPanelMode;
    }
}
