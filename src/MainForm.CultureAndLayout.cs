/*
 * Part of the main form: it rebuilds culture-dependent menu text, icons and Help-menu hyperlinks,
 * and saves and restores the main window's geometry in a layout XML node. It also reads two XML
 * cache files from the data directory, handles login and shutdown hooks, and copies user settings
 * into GuiEnvironment statics. CultureChanged keeps one piece of state across calls: a
 * _deleteDynamicItems delegate that removes the Help items the previous call added. On Windows 10,
 * SaveLayout subtracts the size allowance that RestoreLayout adds back, so the two have to stay
 * matched.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Xml;
using EldeLio.Properties;
using TIWebApi.Clients.MarketData;
using CyleNia.Extensions;
using CyleNia.Logging;
using CyleNia.EldeLioData;
using CyleNia.EldeLioGUI;
using CyleNia.EldeLioGUI.EnhancedSingleStockWindow;
using CyleNia.EldeLioGUI.FormulaEditor;
using CyleNia.EldeLioGUI.LimitAlerts;
using CyleNia.XML;
using File = System.IO.File;


#pragma warning disable 0252


namespace EldeLio
{
  public partial class MainForm : Form, ICultureListener, IFont, IMainProgram, ISnapToGrid, IDemoMode
  {
    /// <summary>
    /// Returns the annotation cache file's whole text, or an empty string when the file is absent.
    /// Any exception while reading is swallowed and also gives an empty string, so callers cannot
    /// tell a missing file from an unreadable one.
    /// </summary>
    private string GetAnnotationCacheData()
    {
      string fileName = GetAnnotationCacheFileName();
      string text = "";
      try
      {
        // The existence check only skips a pointless read; if the file disappears between the
        // check and the read, the catch below still covers it.
        if (File.Exists(fileName))
        {
          text = File.ReadAllText(fileName);
        }
      }
      catch
      {
      }
      return text;
    }

    /// <summary>
    /// Explicit interface members, so these fields can be reached only through an IMainProgram
    /// reference, not through a MainForm one.
    /// </summary>
    string IMainProgram.MainDockPanelName
    {
      get { return _mainDockPanelName; }
    }

    string IMainProgram.MainDockPanelTitle
    {
      get { return _mainDockPanelTitle; }
    }

    LayoutManager IMainProgram.LayoutManager
    {
      get { return _layoutManager; }
    }

    private string GetAnnotationCacheFileName()
    {
      return GetDataDirectory() + "\\ANNOTATION_CACHE.xml";
    }

    /// <summary>
    /// Same pattern as GetAnnotationCacheData: returns the file text, or an empty string when the
    /// file is missing or the read throws.
    /// </summary>
    private string GetBrowserChartDrawingToolsCacheData()
    {
      string fileName = GetBrowserChartDrawingToolsCacheFileName();
      string text = "";
      try
      {
        if (File.Exists(fileName))
        {
          text = File.ReadAllText(fileName);
        }
      }
      catch
      {
      }
      return text;
    }

    private string GetBrowserChartDrawingToolsCacheFileName()
    {
      return GetDataDirectory() + "\\BROWSER_CHARTS_DRAWING_TOOLS_CACHE.xml";
    }

    /// <summary>
    /// Shows the login dialog modally, owned by this form, so the main form stays blocked until the
    /// dialog closes.
    /// </summary>
    private void ShowLoginWindow()
    {
      LoginWindow loginWindow = new LoginWindow(_connectionMaster, _userConfigSettings, _appConfig, false);
      loginWindow.ShowDialog(this);
      // A form shown with ShowDialog is only hidden when closed, not disposed, so it has to be
      // disposed here.
      loginWindow.Dispose();
    }

    /// <summary>
    /// Persists the small-config-window choice and mirrors it into GuiEnvironment. It then swaps
    /// the factory that ConfigWindowWrapper uses, so config windows created afterwards take the
    /// chosen style.
    /// </summary>
    private void AdvancedWinConfig(object o, ConfigArgs e)
    {
      _userConfigSettings.UseSmallConfigWindow = e.IsChecked;
      GuiEnvironment.SmallConfigWindow = _userConfigSettings.UseSmallConfigWindow;
      if (_userConfigSettings.UseSmallConfigWindow)
        ConfigWindowWrapper.DefaultFactory = SmallConfigWindowWrapper.Factory;
      else
        ConfigWindowWrapper.DefaultFactory = TraditionalConfigWindowWrapper.Factory;
    }

    private void MainForm_Shown(object sender, EventArgs e)
    {
      SupportUploadLogger.Log("MainForm.MainForm_Shown — form shown, checking login status...");

      // With no snapshot to restore from, the form is moved to the top-left corner of the screen
      // before the login check runs.
      if (_snapShot == null)
      {
        Top = Left = 0;
      }
      checkLightSpeedLoginStatus();
    }

    /// <summary>
    /// Goes through the login menu item's Click handler, so this takes the same path as a user
    /// clicking Login.
    /// </summary>
    private void ShowLightspeedLogin()
    {
      loginToolStripMenuItem1.PerformClick();
    }

    /// <summary>
    /// Blanks the in-memory Lightspeed username and token fields, then the persisted credentials
    /// and exchange agreements. Save writes the cleared settings to storage.
    /// </summary>
    public void TestLSClear()
    {
      _lsUsername = _lightSpeedAccessToken = _lightSpeedAccessTokenSecret = _lightSpeedAccessTokenSecret =
        "";
      _userConfigSettings.LightspeedUserName = "";
      _userConfigSettings.LightspeedPassword = "";
      _userConfigSettings.LightspeedAccessToken = "";
      _userConfigSettings.LightspeedAccessTokenSecret = "";
      _userConfigSettings.ExchangeAgreements = "";
      _userConfigSettings.Save();
    }

    /// <summary>
    /// Clears only the stored username and password; the Lightspeed tokens and agreements are kept.
    /// </summary>
    public void TestRidUserPass()
    {
      _userConfigSettings.LightspeedUserName = "";
      _userConfigSettings.LightspeedPassword = "";
      _userConfigSettings.Save();
    }

    /// <summary>
    /// Called on each ping update. The first call only sets the flag, so no general-info request
    /// goes out on the first ping. Later calls send a fresh request only when the last good
    /// response is older than MAX_GENERAL_INFO_AGE.
    /// </summary>
    private void PingManager_PingUpdate(TimeSpan pingTime)
    {
      GeneralInfo genInf = GuiEnvironment.GetGeneralInfo(_connectionMaster.SendManager);

      if (!_generalInfoRequestedAtLeastOnce)
      {
        _generalInfoRequestedAtLeastOnce = true;
      }
      else if (genInf.LastGoodResponseAge > MAX_GENERAL_INFO_AGE)
      {
        genInf.RequestNow(_connectionMaster.SendManager);
      }
    }

    public void selectTheFont()
    {
      _fontManager.selectTheFont();
    }

    /// <summary>
    /// On WM_QUERYENDSESSION (Windows asking whether the session may end), the form closes without
    /// saving. The flag is set before Close so close handlers can see it. base.WndProc still runs,
    /// so the message keeps its default handling.
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    protected override void WndProc(ref Message m)
    {
      if (m.Msg == WM_QUERYENDSESSION)
      {
        _closeWithoutSaving = true;
        Close();
      }
      base.WndProc(ref m);
    }

    /// <summary>
    /// Reapplies every culture-dependent string, icon and link. It first runs and clears the
    /// removal delegate from the previous call, so the Help-menu hyperlinks rebuilt below are not
    /// added twice. Clearing it to null also lets the += further down start a new delegate.
    /// </summary>
    public void CultureChanged()
    {
      if (_deleteDynamicItems != null) _deleteDynamicItems();
      _deleteDynamicItems = null;
      CheckVersionNow();

      string twoLetterCultureName = GuiEnvironment.CultureManager.Current.TwoLetterISOLanguageName;
      // The language menu items are matched against "zh-Hans", so a plain "zh" two-letter name is
      // mapped to that before the checkmarks are set.
      if (twoLetterCultureName == "zh")
        twoLetterCultureName = "zh-Hans";
      // Iterates over a copy of the dictionary, and checks exactly the item whose value equals the
      // current language name.
      foreach (var item in _languageMenuItems.ToList())
        item.Key.Checked = twoLetterCultureName == item.Value;
      List<XmlNode> fileMenuPhrases = XmlHelper.Node(XmlHelper.Node(_appConfig, "FILE_MENU"), "PHRASES");
      // Each menu text is looked up for the current culture under its XML node; "***" is the
      // visible fallback when a phrase is missing.
      fileToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_appConfig, "FILE_MENU"), "TEXT", "***");
      loadWindowToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(fileMenuPhrases, "LOAD_WINDOW"), "TEXT", "***");
      saveLayoutToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(fileMenuPhrases, "SAVE_LAYOUT"), "TEXT", "***");
      loadLayoutToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(fileMenuPhrases, "LOAD_LAYOUT"), "TEXT", "***");
      saveToCloudToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(fileMenuPhrases, "SAVE_TO_CLOUD"), "TEXT", "***");
      loadFromCloudToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(fileMenuPhrases, "LOAD_FROM_CLOUD"), "TEXT", "***");
      exitToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(fileMenuPhrases, "EXIT"), "TEXT", "***");

      List<XmlNode> newMenuPhrases = XmlHelper.Node(XmlHelper.Node(_appConfig, "NEW_MENU"), "PHRASES");
      newToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_appConfig, "NEW_MENU"), "TEXT", "***");
      newAlertWindowToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(newMenuPhrases, "NEW_ALERT_WINDOW"), "TEXT", "***");
      newTopListWindowMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(newMenuPhrases, "NEW_TOPLIST_WINDOW"), "TEXT", "***");
      newMultiStrategyWindowToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(newMenuPhrases, "NEW_MULTI_STRATEGY_WINDOW"), "TEXT", "***");
      newCompareCountWindowToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(newMenuPhrases, "NEW_COMPARE_COUNT_WINDOW"), "TEXT", "***");
      newSingleStockToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(newMenuPhrases, "NEW_SINGLE_STOCK_WINDOW"), "TEXT", "***");
      newChartWindowtoolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(newMenuPhrases, "NEW_CHART_WINDOW"), "TEXT", "***");
      newLimitAlertsToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(newMenuPhrases, "NEW_LIMIT_ALERTS_WINDOW"), "TEXT", "***");
      welcomeScreenToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(newMenuPhrases, "NEW_WELCOME_WINDOW"), "TEXT", "***");
      channelBarToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(newMenuPhrases, "NEW_CHANNEL_BAR_WINDOW"), "TEXT", "***");
      newDockWindowToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(newMenuPhrases, "NEW_DOCKED_WINDOW"), "TEXT", "***");
      newDockedChannelBarToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(newMenuPhrases, "NEW_DOCKED_CHANNEL_BAR_WINDOW"), "TEXT", "***");
      newRealTimeStockRaceToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(newMenuPhrases, "NEW_REAL_TIME_STOCK_RACE_WINDOW"), "TEXT", "***");
      // Both AI assistant items read the same NEW_TI_GPT_WINDOW phrase, and fall back to "AI
      // Assistant" instead of "***".
      newGPTHelpToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(newMenuPhrases, "NEW_TI_GPT_WINDOW"), "TEXT", "AI Assistant");
      newGPTHelpStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(newMenuPhrases, "NEW_TI_GPT_WINDOW"), "TEXT", "AI Assistant");

      List<XmlNode> toolsMenuPhrases = XmlHelper.Node(XmlHelper.Node(_appConfig, "TOOLS_MENU"), "PHRASES");
      toolsToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_appConfig, "TOOLS_MENU"), "TEXT", "***");
      symbolListsToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(toolsMenuPhrases, "SYMBOL_LISTS"), "TEXT", "***");
      externalLinkingToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(toolsMenuPhrases, "EXTERNAL_LINKING"), "TEXT", "***");
      optionsToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(toolsMenuPhrases, "OPTIONS"), "TEXT", "***");
      fontToolStripMenuItem1.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(toolsMenuPhrases, "RESET_FONT"), "TEXT", "***");
      languageToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(toolsMenuPhrases, "LANGUAGE"), "TEXT", "***");
      windowsToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_appConfig, "WINDOWS_MENU"), "TEXT", "***");
      helpToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_appConfig, "HELP_MENU"), "TEXT", "***");
      muteSoundMenuItem.ToolTipText = XmlHelper.PropertyForCulture(XmlHelper.Node(_appConfig, "TOGGLE_SOUND"), "TEXT", "***");

      List<XmlNode> accountMenuPhrases = XmlHelper.Node(XmlHelper.Node(_appConfig, "ACCOUNT_MENU"), "PHRASES");
      accountMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(_appConfig, "ACCOUNT_MENU"), "TEXT", "***");
      loginToolStripMenuItem1.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(accountMenuPhrases, "LOGIN"), "TEXT", "***");
      resetConnectionToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(accountMenuPhrases, "RESET_CONNECTION"), "TEXT", "***");

      // Hidden on every culture change; when Lightspeed is enabled, this method later only sets
      // the item's text.
      exchangeAgreementToolStripMenuItem.Visible = false;
      List<XmlNode> loginWindowNode = XmlHelper.Node(_appConfig, "LOGIN_WINDOW");
      // These three account items take their text and target from the LOGIN_WINDOW hyperlink
      // entries, not from ACCOUNT_MENU phrases.
      createAccountToolStripMenuItem.MakeHyperlink(XmlHelper.Node(loginWindowNode, "HYPERLINK1"));
      activateAccountToolStripMenuItem.MakeHyperlink(XmlHelper.Node(loginWindowNode, "HYPERLINK2"));
      forgotMyPasswordToolStripMenuItem.MakeHyperlink(XmlHelper.Node(loginWindowNode, "HYPERLINK3"));
      List<XmlNode> helpMenuPhrases = XmlHelper.Node(XmlHelper.Node(_appConfig, "HELP_MENU"), "PHRASES");
      aboutToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(helpMenuPhrases, "ABOUT"), "TEXT", "***");
      sendFilesToSupportToolStripMenuItem.Text = XmlHelper.PropertyForCulture(XmlHelper.Node(helpMenuPhrases, "SEND_FILES_TO_SUPPORT"), "TEXT", "***");

      newAlertWindowToolStripMenuItem.Image = AlertForm.WindowIconCache.MenuImage;
      newTopListWindowMenuItem.Image = TopListForm.WindowIconCache.MenuImage;
      newMultiStrategyWindowToolStripMenuItem.Image = MultiStrategy.WindowIconCache.MenuImage;
      symbolListsToolStripMenuItem.Image = SymbolListForm.WindowIconCache.MenuImage;
      externalLinkingToolStripMenuItem.Image = ExternalLinking.WindowIconCache.MenuImage;
      formulaEditorToolStripMenuItem.Image = FormulaEditor.WindowIconCache.MenuImage;
      newCompareCountWindowToolStripMenuItem.Image = CompareCount.WindowIconCache.MenuImage;
      saveToCloudToolStripMenuItem.Image = SaveToCloud.WindowIconCache.MenuImage;
      newSingleStockToolStripMenuItem.Image = EnhancedSingleStockDockWindow.WindowIconCache.MenuImage;
      loadFromCloudToolStripMenuItem.Image = LoadFromCloud.WindowIconCache.MenuImage;
      newChartWindowtoolStripMenuItem.Image = Charts.WindowIconCache.MenuImage;
      newLimitAlertsToolStripMenuItem.Image = LimitAlertsForm.WindowIconCache.MenuImage;
      // Resource icons are converted to 16x16 bitmaps again on each culture change.
      welcomeScreenToolStripMenuItem.Image = new Icon(Resources.W_icon, 16, 16).ToBitmap();
      channelBarToolStripMenuItem.Image = new Icon(Resources.C_icon, 16, 16).ToBitmap();
      optionsToolStripMenuItem.Image = new Icon(Resources.Options_icon, 16, 16).ToBitmap();
      newDockWindowToolStripMenuItem.Image = new Icon(Resources.D_BLUE, 16, 16).ToBitmap();
      // The two docked-window items are shown only in dock panel mode.
      newDockWindowToolStripMenuItem.Visible = _dockPanelMode;
      newDockedChannelBarToolStripMenuItem.Image = new Icon(Resources.D_BLUE, 16, 16).ToBitmap();
      newDockedChannelBarToolStripMenuItem.Visible = _dockPanelMode;
      symbolLinkingChannelsToolStripMenuItem.Image = new Icon(Resources.Linking_groups, 16, 16).ToBitmap();
      newRealTimeStockRaceToolStripMenuItem.Image = new Icon(Resources.StockRace, 16, 16).ToBitmap();
      newGPTHelpToolStripMenuItem.Image = new Icon(Resources.ai_assistant, 16, 16).ToBitmap();
      newGPTHelpStripMenuItem.Image = new Icon(Resources.ai_assistant, 16, 16).ToBitmap();

      // Top-bar "Alerts (AI *)" item: icon drawn beside the item's text.
      alertsAiMenuItem.Image = AiAssistantIcon.CreateBesideText(alertsAiMenuItem.Font, (int)menuStrip1.CreateGraphics().DpiX, alertsAiMenuItem.ForeColor);
      // No scaling, so the DPI-sized image keeps its own size instead of being stretched to the
      // strip's image size.
      alertsAiMenuItem.ImageScaling = ToolStripItemImageScaling.None;

      SetWindowTitle();

      if (GuiEnvironment.DevelopmentMode)
      {
        // The development-mode suffix is appended with += to the title as SetWindowTitle left it.
        Text += " [Development Mode Enabled, Connection: " + _userConfigSettings.ConnectionName + "]";

        // The pink menu bar is used only when HIGHLIGHT_DEVELOPMENT_MODE has ENABLED set exactly
        // to "YES"; the default is "NO".
        if (XmlHelper.Property(XmlHelper.Node(GuiEnvironment.XmlConfig, "HIGHLIGHT_DEVELOPMENT_MODE"), "ENABLED", "NO") == "YES")
          menuStrip1.BackColor = Color.MistyRose;
      }

      // Each link falls back to its current value, so a culture with no entry keeps the link that
      // was already set.
      GuiEnvironment.MarketingLink = XmlHelper.PropertyForCulture(XmlHelper.Node(_appConfig, "MARKETING_LINK"), "TEXT", GuiEnvironment.MarketingLink);

      GuiEnvironment.BrokeragePlusMarketingLink = XmlHelper.PropertyForCulture(
        XmlHelper.Node(_appConfig, "BROKERAGEPLUS_MARKETING_LINK"),
        "TEXT",
        GuiEnvironment.BrokeragePlusMarketingLink);

      GuiEnvironment.ChannelDescriptionsLink = XmlHelper.PropertyForCulture(
        XmlHelper.Node(_appConfig, "CHANNEL_DESCRIPTIONS"),
        "TEXT",
        GuiEnvironment.ChannelDescriptionsLink);

      GuiEnvironment.MarketExploreLink = XmlHelper.PropertyForCulture(
        XmlHelper.Node(_appConfig, "MARKET_EXPLORER_GUIDE_LINK"),
        "TEXT",
        GuiEnvironment.MarketExploreLink);

      GuiEnvironment.ApplyShowMilitaryTime(_userConfigSettings.ShowMilitaryTime);

      // Same fallback rule as the links: with no entry for the culture, the previous dock panel
      // title stays.
      _mainDockPanelTitle = XmlHelper.PropertyForCulture(
        XmlHelper.Node(_appConfig, "MAIN_DOCK_PANEL_TITLE"),
        "TEXT",
        _mainDockPanelTitle);

      //Make the hyperlinks
      ToolStripMenuItem hyperlink = null;
      List<ToolStripMenuItem> dynamicItems = new List<ToolStripMenuItem>();
      // One menu item is reused across XML children until MakeHyperlink accepts a child. Only
      // accepted items are inserted, and the pending item is discarded if no later child accepts
      // it. Inserting at dynamicItems.Count keeps the items at the top in XML order. For example,
      // with two accepted links they go to indices 0 and 1, Contact Support to 2, and the
      // separator to 3.
      foreach (var hyper in XmlHelper.Enum(XmlHelper.Node(_appConfig, "HELP_MENU")))
      {
        if (hyperlink == null)
        {
          hyperlink = new ToolStripMenuItem();
        }
        if (hyperlink.MakeHyperlink(hyper))
        {
          helpToolStripMenuItem.DropDownItems.Insert(dynamicItems.Count, hyperlink);
          dynamicItems.Add(hyperlink);
          hyperlink = null;
        }
      }

      // Contact Support is added only when this is not an Optima build, right after the XML
      // hyperlinks.
      if (!_optimaBuild)
      {
        var openSupportEmail = new ToolStripMenuItem("Co&ntact Support");
        openSupportEmail.Click += contactSupportToolStripMenuItem_Click;
        helpToolStripMenuItem.DropDownItems.Insert(dynamicItems.Count, openSupportEmail);
        dynamicItems.Add(openSupportEmail);
      }

      // The separator is added only when at least one dynamic item exists. The closure captures
      // this call's list and separator, so the next CultureChanged removes and disposes exactly
      // these items and nothing from the designer.
      if (dynamicItems.Count > 0)
      {
        var separator = new ToolStripSeparator();
        helpToolStripMenuItem.DropDownItems.Insert(dynamicItems.Count, separator);

        _deleteDynamicItems += delegate
        {
          foreach (var toolStripMenuItem in dynamicItems)
          {
            helpToolStripMenuItem.DropDownItems.Remove(toolStripMenuItem);
            toolStripMenuItem.Dispose();
          }
          helpToolStripMenuItem.DropDownItems.Remove(separator);
          separator.Dispose();
        };
      }

      // With Lightspeed enabled, the account-creation, activation and password links and their
      // separator are hidden, and the exchange agreement item takes its culture text.
      if (_lightSpeedEnabled)
      {
        createAccountToolStripMenuItem.Visible = false;
        activateAccountToolStripMenuItem.Visible = false;
        forgotMyPasswordToolStripMenuItem.Visible = false;
        toolStripSeparator7.Visible = false;
        List<XmlNode> agreementsNode = XmlHelper.Node(_appConfig, "EXCHANGE_AGREEMENTS");
        exchangeAgreementToolStripMenuItem.Text = XmlHelper.PropertyForCulture(agreementsNode, "TEXT", "***");
      }

      // Runs after all the text above is set.
      RefreshAccountStatus();
    }

    private void exchangeAgreementToolStripMenuItem_Click(object sender, EventArgs e)
    {
      // The username is URL-escaped and appended to the configured action, with null treated as
      // empty. With an empty action, ShellExecute gets just the escaped name.
      NativeMethods.ShellExecute(XmlHelper.Property(XmlHelper.Node(_appConfig, "EXCHANGE_AGREEMENTS"), "ACTION", "")
        + Uri.EscapeDataString(_connectionMaster.LoginManager.Username ?? ""));
    }

    /// <summary>
    /// Writes one WINDOW node with the form's position, size and state. When the form is minimized
    /// or maximized, RestoreBounds supplies the normal-state geometry, so the saved numbers
    /// describe the restored window, not the maximized or minimized one.
    /// </summary>
    private void SaveLayout(XmlNode parent)
    {
      int height = Height;
      int width = Width;
      int top = Top;
      int left = Left;

      if (WindowState == FormWindowState.Minimized || WindowState == FormWindowState.Maximized)
      {
        height = RestoreBounds.Height;
        width = RestoreBounds.Width;
        top = RestoreBounds.Top;
        left = RestoreBounds.Left;
      }

      XmlNode node = XmlHelper.NewNode(parent, "WINDOW");
      XmlHelper.SetProperty(node, "FORM_TYPE", FORM_TYPE);
      XmlHelper.SetProperty(node, "Top", top);
      XmlHelper.SetProperty(node, "Left", left);

      // On Windows 10 the saved size and left edge undo the allowance RestoreLayout adds. For
      // example, if WIDTH_INCREASE were 16, Width 1016 and Left 100 would save as 1000 and 108; a
      // later restore adds the 16 back and shifts left by 8. With an odd increase, integer
      // division drops the half pixel on both sides in the same way.
      if (GuiEnvironment.RunningWin10)
      {
        int mainWindowHeight = height - GuiEnvironment.HEIGHT_INCREASE;
        int mainWindowWidth = width - GuiEnvironment.WIDTH_INCREASE;
        int mainWindowLeft = left + GuiEnvironment.WIDTH_INCREASE / 2;

        XmlHelper.SetProperty(node, "Height", mainWindowHeight);
        XmlHelper.SetProperty(node, "Width", mainWindowWidth);

        // The shifted Left replaces the raw value written above only outside relative-open mode,
        // which mirrors the condition RestoreLayout uses for its shift.
        if (!GuiEnvironment.openRelativeToMainWindow)
          XmlHelper.SetProperty(node, "Left", mainWindowLeft);
      }

      else
      {
        XmlHelper.SetProperty(node, "Height", height);
        XmlHelper.SetProperty(node, "Width", width);
      }      

      // The state is always saved as Normal, so a maximized or minimized window comes back in its
      // normal state.
      XmlHelper.SetProperty(node, "WindowState", FormWindowState.Normal);
    }

    /// <summary>
    /// Applies a saved WINDOW node to the main form. It first makes sure the market data client
    /// exists; a creation failure is only logged, and the layout still loads. Index toolbar
    /// visibility is reset when indices are subscribed.
    /// </summary>
    private void RestoreLayout(XmlNode description, bool ignorePosition, bool cascadePosition = false, bool dockPanelMode = false,
      string mainDockPanelName = "", string mainDockPanelTitle = "", string dockPanelID = "")
    {
      if (!MarketDataClient.Created)
      {
        try
        {
          GuiEnvironment.CreateMarketDataClient();
        }
        catch (Exception e)
        {
          TILogger.Error(e.Message, e);
        }

      }

      // Reset indices visibility at loading layout
      if (IndexManager.IsSubscribed)
      {
        ToolBarIndicesVisible(false);
      }

      // Position is applied to the form when relative-open mode is off, or on the first layout
      // load. Otherwise the saved top-left is only stored in GuiEnvironment.newMainWindowTop and
      // newMainWindowLeft, and the form stays where it is.
      if (!ignorePosition)
      {
        if (!GuiEnvironment.openRelativeToMainWindow || firstTimeLoadingLayout)
        {
          Top = XmlHelper.Property(description, "Top", Top);
          Left = XmlHelper.Property(description, "Left", Left);
        }

        else if (GuiEnvironment.openRelativeToMainWindow)
        {
          GuiEnvironment.newMainWindowTop = XmlHelper.Property(description, "Top", Top);
          GuiEnvironment.newMainWindowLeft = XmlHelper.Property(description, "Left", Left);
        }

        // Missing properties fall back to the form's current size; on Windows 10 the size
        // allowance that SaveLayout subtracted is added back.
        Height = XmlHelper.Property(description, "Height", Height);
        Width = XmlHelper.Property(description, "Width", Width);

        if (GuiEnvironment.RunningWin10)
        {
          Height += GuiEnvironment.HEIGHT_INCREASE;
          Width += GuiEnvironment.WIDTH_INCREASE;

          if (!GuiEnvironment.openRelativeToMainWindow)
            Left += -GuiEnvironment.WIDTH_INCREASE / 2;
        }

        LayoutManager.MakeFullyVisible(this);
      }
      // Cleared even when ignorePosition is true, so any later load in relative-open mode stores
      // the position rather than moving the form.
      firstTimeLoadingLayout = false;
      // The saved state, or the current one if none is saved, is applied after the bounds are set.
      // SaveWindowStateList then runs with that state in place.
      WindowState = XmlHelper.PropertyEnum<FormWindowState>(description, "WindowState", WindowState);
      SaveWindowStateList();
    }

    /// <summary>
    /// Copies the OddsMaker commission, slippage, equity and sizing settings into GuiEnvironment.
    /// The commission and slippage minimums are set only in Optima builds (2.50 and 0.01); other
    /// builds leave whatever GuiEnvironment already holds.
    /// </summary>
    private void SetOddsMakerSettings()
    {
      GuiEnvironment.Commission = _userConfigSettings.Commission;
      GuiEnvironment.Slippage = _userConfigSettings.Slippage;

      if (_optimaBuild)
      {
        GuiEnvironment.CommissionMinimum = 2.50;
        GuiEnvironment.SlippageMinimum = 0.01;
      }
      GuiEnvironment.StartingEquity = _userConfigSettings.StartingEquity;
      GuiEnvironment.ShareSize = _userConfigSettings.ShareSize;
      GuiEnvironment.PositionSizing = _userConfigSettings.PositionSizing;
    }

    // Keep the AI position-sizing settings in sync with the user's config.
    private void SetAiPositionSizingSettings()
    {
      // Straight copies with no checks; GuiEnvironment sees the values as they are when this runs.
      GuiEnvironment.AiPositionSizingType = _userConfigSettings.AiPositionSizing;
      GuiEnvironment.AiSharesPerTrade = _userConfigSettings.AiSharesPerTrade;
      GuiEnvironment.AiDollarsPerTrade = _userConfigSettings.AiDollarsPerTrade;
      GuiEnvironment.AiRiskDollars = _userConfigSettings.AiRiskDollars;
    }
  }

}
