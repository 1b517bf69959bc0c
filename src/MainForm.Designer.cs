namespace EldeLio
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        // Dispose(bool) is in MainForm.UploadAndStockRace.cs.

        #region Windows Form Designer generated code

        /// <summary>
        /// Creates the controls. Menu texts here are placeholders: CultureChanged sets the real
        /// ones from the configuration. newGPTHelpToolStripMenuItem and newGPTHelpStripMenuItem
        /// are put into the New and Help menus at run time, once global settings arrive.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.loadWindowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveLayoutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.loadLayoutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveToCloudToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.loadFromCloudToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.upgradeNowSeperatorToolStripMenuItem = new System.Windows.Forms.ToolStripSeparator();
            this.upgradeNowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newAlertWindowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newTopListWindowMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newMultiStrategyWindowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newCompareCountWindowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newSingleStockToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newChartWindowtoolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newLimitAlertsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newRealTimeStockRaceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.welcomeScreenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.channelBarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newDockWindowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newDockedChannelBarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.seperatorForExtensions = new System.Windows.Forms.ToolStripSeparator();
            this.newGPTHelpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newGPTHelpStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.symbolListsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.externalLinkingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.formulaEditorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.symbolLinkingChannelsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.speechManagerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fontToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.languageToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.languageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.windowsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sendFilesToSupportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.checkForUpdatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.accountMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.loginToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.resetConnectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exchangeAgreementToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.userNotificationsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.createAccountToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.activateAccountToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.forgotMyPasswordToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.muteSoundMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.surfingMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.alertsAiMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.accountStatusToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.accountExpirationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.windowsPlaceholderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tickPanel = new CyleNia.EldeLioGUI.TickPanel();
            this.formSnapper1 = new CyleNia.EldeLioGUI.FormSnapper();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.timerLightspeed = new System.Windows.Forms.Timer(this.components);
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            //
            // menuStrip1
            //
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.newToolStripMenuItem,
            this.toolsToolStripMenuItem,
            this.windowsToolStripMenuItem,
            this.helpToolStripMenuItem,
            this.accountMenuItem,
            this.muteSoundMenuItem,
            this.surfingMenuItem,
            this.alertsAiMenuItem,
            this.accountStatusToolStripMenuItem,
            this.accountExpirationToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.ShowItemToolTips = true;
            this.menuStrip1.Size = new System.Drawing.Size(1000, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            //
            // fileToolStripMenuItem
            //
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.loadWindowToolStripMenuItem,
            this.saveLayoutToolStripMenuItem,
            this.loadLayoutToolStripMenuItem,
            this.saveToCloudToolStripMenuItem,
            this.loadFromCloudToolStripMenuItem,
            this.upgradeNowSeperatorToolStripMenuItem,
            this.upgradeNowToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Text = "&File";
            //
            // loadWindowToolStripMenuItem
            //
            this.loadWindowToolStripMenuItem.Name = "loadWindowToolStripMenuItem";
            this.loadWindowToolStripMenuItem.Text = "Load &Window...";
            this.loadWindowToolStripMenuItem.Click += new System.EventHandler(this.loadWindowToolStripMenuItem_Click);
            //
            // saveLayoutToolStripMenuItem
            //
            this.saveLayoutToolStripMenuItem.Name = "saveLayoutToolStripMenuItem";
            this.saveLayoutToolStripMenuItem.Text = "&Save Layout...";
            this.saveLayoutToolStripMenuItem.Click += new System.EventHandler(this.saveLayoutToolStripMenuItem_Click);
            //
            // loadLayoutToolStripMenuItem
            //
            this.loadLayoutToolStripMenuItem.Name = "loadLayoutToolStripMenuItem";
            this.loadLayoutToolStripMenuItem.Text = "&Load Layout...";
            this.loadLayoutToolStripMenuItem.Click += new System.EventHandler(this.loadLayoutToolStripMenuItem_Click);
            //
            // saveToCloudToolStripMenuItem
            //
            this.saveToCloudToolStripMenuItem.Name = "saveToCloudToolStripMenuItem";
            this.saveToCloudToolStripMenuItem.Text = "Save to &Cloud...";
            this.saveToCloudToolStripMenuItem.Click += new System.EventHandler(this.saveToCloudToolStripMenuItem_Click);
            //
            // loadFromCloudToolStripMenuItem
            //
            this.loadFromCloudToolStripMenuItem.Name = "loadFromCloudToolStripMenuItem";
            this.loadFromCloudToolStripMenuItem.Text = "Load from C&loud...";
            this.loadFromCloudToolStripMenuItem.Click += new System.EventHandler(this.loadFromCloudToolStripMenuItem_Click);
            //
            // upgradeNowSeperatorToolStripMenuItem
            //
            this.upgradeNowSeperatorToolStripMenuItem.Name = "upgradeNowSeperatorToolStripMenuItem";
            this.upgradeNowSeperatorToolStripMenuItem.Visible = false;
            //
            // upgradeNowToolStripMenuItem
            //
            this.upgradeNowToolStripMenuItem.Name = "upgradeNowToolStripMenuItem";
            this.upgradeNowToolStripMenuItem.Text = "&Upgrade Now";
            this.upgradeNowToolStripMenuItem.Visible = false;
            this.upgradeNowToolStripMenuItem.Click += new System.EventHandler(this.upgradeNowToolStripMenuItem_Click);
            //
            // exitToolStripMenuItem
            //
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Text = "E&xit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            //
            // newToolStripMenuItem
            //
            this.newToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newAlertWindowToolStripMenuItem,
            this.newTopListWindowMenuItem,
            this.newMultiStrategyWindowToolStripMenuItem,
            this.newCompareCountWindowToolStripMenuItem,
            this.newSingleStockToolStripMenuItem,
            this.newChartWindowtoolStripMenuItem,
            this.newLimitAlertsToolStripMenuItem,
            this.newRealTimeStockRaceToolStripMenuItem,
            this.welcomeScreenToolStripMenuItem,
            this.channelBarToolStripMenuItem,
            this.newDockWindowToolStripMenuItem,
            this.newDockedChannelBarToolStripMenuItem,
            this.seperatorForExtensions});
            this.newToolStripMenuItem.Name = "newToolStripMenuItem";
            this.newToolStripMenuItem.Text = "&New";
            //
            // newAlertWindowToolStripMenuItem
            //
            this.newAlertWindowToolStripMenuItem.Name = "newAlertWindowToolStripMenuItem";
            this.newAlertWindowToolStripMenuItem.Text = "&Alert Window";
            this.newAlertWindowToolStripMenuItem.Click += new System.EventHandler(this.newAlertWindowToolStripMenuItem_Click);
            //
            // newTopListWindowMenuItem
            //
            this.newTopListWindowMenuItem.Name = "newTopListWindowMenuItem";
            this.newTopListWindowMenuItem.Text = "&Top List Window";
            this.newTopListWindowMenuItem.Click += new System.EventHandler(this.newTopListWindowMenuItem_Click);
            //
            // newMultiStrategyWindowToolStripMenuItem
            //
            this.newMultiStrategyWindowToolStripMenuItem.Name = "newMultiStrategyWindowToolStripMenuItem";
            this.newMultiStrategyWindowToolStripMenuItem.Text = "&Multi-Strategy Window";
            this.newMultiStrategyWindowToolStripMenuItem.Click += new System.EventHandler(this.newMultiStrategyWindowToolStripMenuItem_Click);
            //
            // newCompareCountWindowToolStripMenuItem
            //
            this.newCompareCountWindowToolStripMenuItem.Name = "newCompareCountWindowToolStripMenuItem";
            this.newCompareCountWindowToolStripMenuItem.Text = "&Compare Count Window";
            this.newCompareCountWindowToolStripMenuItem.Click += new System.EventHandler(this.newCompareCountWindowToolStripMenuItem_Click);
            //
            // newSingleStockToolStripMenuItem
            //
            this.newSingleStockToolStripMenuItem.Name = "newSingleStockToolStripMenuItem";
            this.newSingleStockToolStripMenuItem.Text = "&Single Stock Window";
            this.newSingleStockToolStripMenuItem.Click += new System.EventHandler(this.newSingleStockToolStripMenuItem_Click);
            //
            // newChartWindowtoolStripMenuItem
            //
            this.newChartWindowtoolStripMenuItem.Name = "newChartWindowtoolStripMenuItem";
            this.newChartWindowtoolStripMenuItem.Text = "C&hart Window";
            this.newChartWindowtoolStripMenuItem.Click += new System.EventHandler(this.newChartWindowtoolStripMenuItem_Click);
            //
            // newLimitAlertsToolStripMenuItem
            //
            this.newLimitAlertsToolStripMenuItem.Name = "newLimitAlertsToolStripMenuItem";
            this.newLimitAlertsToolStripMenuItem.Text = "&Limit Alerts Window";
            this.newLimitAlertsToolStripMenuItem.Click += new System.EventHandler(this.newLimitAlertsToolStripMenuItem_Click);
            //
            // newRealTimeStockRaceToolStripMenuItem
            //
            this.newRealTimeStockRaceToolStripMenuItem.Name = "newRealTimeStockRaceToolStripMenuItem";
            this.newRealTimeStockRaceToolStripMenuItem.Text = "&Real-Time Stock Race";
            this.newRealTimeStockRaceToolStripMenuItem.Click += new System.EventHandler(this.newRealTimeStockRaceToolStripMenuItem_Click);
            //
            // welcomeScreenToolStripMenuItem
            //
            this.welcomeScreenToolStripMenuItem.Name = "welcomeScreenToolStripMenuItem";
            this.welcomeScreenToolStripMenuItem.Text = "&Welcome Screen";
            this.welcomeScreenToolStripMenuItem.Click += new System.EventHandler(this.welcomeScreenToolStripMenuItem_Click);
            //
            // channelBarToolStripMenuItem
            //
            this.channelBarToolStripMenuItem.Name = "channelBarToolStripMenuItem";
            this.channelBarToolStripMenuItem.Text = "Channel &Bar";
            this.channelBarToolStripMenuItem.Click += new System.EventHandler(this.channelBarToolStripMenuItem_Click);
            //
            // newDockWindowToolStripMenuItem
            //
            this.newDockWindowToolStripMenuItem.Name = "newDockWindowToolStripMenuItem";
            this.newDockWindowToolStripMenuItem.Text = "&Docked Window";
            this.newDockWindowToolStripMenuItem.Visible = false;
            this.newDockWindowToolStripMenuItem.Click += new System.EventHandler(this.newDockWindowToolStripMenuItem_Click);
            //
            // newDockedChannelBarToolStripMenuItem
            //
            this.newDockedChannelBarToolStripMenuItem.Name = "newDockedChannelBarToolStripMenuItem";
            this.newDockedChannelBarToolStripMenuItem.Text = "Docked Channel Ba&r";
            this.newDockedChannelBarToolStripMenuItem.Visible = false;
            this.newDockedChannelBarToolStripMenuItem.Click += new System.EventHandler(this.newDockedChannelBarToolStripMenuItem_Click);
            //
            // seperatorForExtensions
            //
            this.seperatorForExtensions.Name = "seperatorForExtensions";
            this.seperatorForExtensions.Visible = false;
            //
            // newGPTHelpToolStripMenuItem
            //
            this.newGPTHelpToolStripMenuItem.Name = "newGPTHelpToolStripMenuItem";
            this.newGPTHelpToolStripMenuItem.Text = "AI Assistant";
            this.newGPTHelpToolStripMenuItem.Click += new System.EventHandler(this.newGPTHelpToolStripMenuItem_Click);
            //
            // newGPTHelpStripMenuItem
            //
            this.newGPTHelpStripMenuItem.Name = "newGPTHelpStripMenuItem";
            this.newGPTHelpStripMenuItem.Text = "AI Assistant";
            this.newGPTHelpStripMenuItem.Click += new System.EventHandler(this.newGPTHelpToolStripMenuItem_Click);
            //
            // toolsToolStripMenuItem
            //
            this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.symbolListsToolStripMenuItem,
            this.externalLinkingToolStripMenuItem,
            this.formulaEditorToolStripMenuItem,
            this.symbolLinkingChannelsToolStripMenuItem,
            this.speechManagerToolStripMenuItem,
            this.optionsToolStripMenuItem,
            this.fontToolStripMenuItem1,
            this.languageToolStripSeparator,
            this.languageToolStripMenuItem});
            this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            this.toolsToolStripMenuItem.Text = "&Tools";
            //
            // symbolListsToolStripMenuItem
            //
            this.symbolListsToolStripMenuItem.Name = "symbolListsToolStripMenuItem";
            this.symbolListsToolStripMenuItem.Text = "&Symbol Lists";
            this.symbolListsToolStripMenuItem.Click += new System.EventHandler(this.symbolListsToolStripMenuItem_Click);
            //
            // externalLinkingToolStripMenuItem
            //
            this.externalLinkingToolStripMenuItem.Name = "externalLinkingToolStripMenuItem";
            this.externalLinkingToolStripMenuItem.Text = "&External Linking";
            this.externalLinkingToolStripMenuItem.Click += new System.EventHandler(this.externalLinkingToolStripMenuItem_Click);
            //
            // formulaEditorToolStripMenuItem
            //
            this.formulaEditorToolStripMenuItem.Name = "formulaEditorToolStripMenuItem";
            this.formulaEditorToolStripMenuItem.Text = "&Formula Editor";
            this.formulaEditorToolStripMenuItem.Click += new System.EventHandler(this.formulaEditorToolStripMenuItem_Click);
            //
            // symbolLinkingChannelsToolStripMenuItem
            //
            this.symbolLinkingChannelsToolStripMenuItem.Name = "symbolLinkingChannelsToolStripMenuItem";
            this.symbolLinkingChannelsToolStripMenuItem.Text = "Symbol &Linking Channels";
            this.symbolLinkingChannelsToolStripMenuItem.Click += new System.EventHandler(this.symbolLinkingChannelsToolStripMenuItem_Click);
            //
            // speechManagerToolStripMenuItem
            //
            this.speechManagerToolStripMenuItem.Name = "speechManagerToolStripMenuItem";
            this.speechManagerToolStripMenuItem.Text = "Speech &Manager";
            this.speechManagerToolStripMenuItem.Click += new System.EventHandler(this.speechManagerToolStripMenuItem_Click);
            //
            // optionsToolStripMenuItem
            //
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            this.optionsToolStripMenuItem.Text = "&Options...";
            this.optionsToolStripMenuItem.Click += new System.EventHandler(this.optionsToolStripMenuItem_Click);
            //
            // fontToolStripMenuItem1
            //
            this.fontToolStripMenuItem1.Name = "fontToolStripMenuItem1";
            this.fontToolStripMenuItem1.Text = "&Reset Font";
            this.fontToolStripMenuItem1.Click += new System.EventHandler(this.fontToolStripMenuItem1_Click);
            //
            // languageToolStripSeparator
            //
            this.languageToolStripSeparator.Name = "languageToolStripSeparator";
            this.languageToolStripSeparator.Visible = false;
            //
            // languageToolStripMenuItem
            //
            this.languageToolStripMenuItem.Name = "languageToolStripMenuItem";
            this.languageToolStripMenuItem.Text = "L&anguage";
            this.languageToolStripMenuItem.Visible = false;
            //
            // windowsToolStripMenuItem
            //
            this.windowsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.windowsPlaceholderToolStripMenuItem});
            this.windowsToolStripMenuItem.Name = "windowsToolStripMenuItem";
            this.windowsToolStripMenuItem.Text = "&Windows";
            this.windowsToolStripMenuItem.DropDownOpening += new System.EventHandler(this.windowsToolStripMenuItem_DropDownOpening);
            this.windowsToolStripMenuItem.DropDownOpened += new System.EventHandler(this.windowsToolStripMenuItem_DropDownOpened);
            //
            // windowsPlaceholderToolStripMenuItem: gives the Windows menu a drop-down to open;
            // windowsToolStripMenuItem_DropDownOpening clears it and builds the real items.
            //
            this.windowsPlaceholderToolStripMenuItem.Name = "windowsPlaceholderToolStripMenuItem";
            this.windowsPlaceholderToolStripMenuItem.Text = "...";
            //
            // helpToolStripMenuItem
            //
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem,
            this.sendFilesToSupportToolStripMenuItem,
            this.toolStripSeparator2,
            this.checkForUpdatesToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Text = "&Help";
            //
            // aboutToolStripMenuItem
            //
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Text = "&About";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            //
            // sendFilesToSupportToolStripMenuItem
            //
            this.sendFilesToSupportToolStripMenuItem.Name = "sendFilesToSupportToolStripMenuItem";
            this.sendFilesToSupportToolStripMenuItem.Text = "&Send Files to Support";
            this.sendFilesToSupportToolStripMenuItem.Click += new System.EventHandler(this.sendFilesToSupportToolStripMenuItem_Click);
            //
            // toolStripSeparator2
            //
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            //
            // checkForUpdatesToolStripMenuItem
            //
            this.checkForUpdatesToolStripMenuItem.Name = "checkForUpdatesToolStripMenuItem";
            this.checkForUpdatesToolStripMenuItem.Text = "&Check for Updates";
            this.checkForUpdatesToolStripMenuItem.Click += new System.EventHandler(this.checkForUpdatesToolStripMenuItem_Click);
            //
            // accountMenuItem
            //
            this.accountMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.loginToolStripMenuItem1,
            this.resetConnectionToolStripMenuItem,
            this.exchangeAgreementToolStripMenuItem,
            this.userNotificationsToolStripMenuItem,
            this.toolStripSeparator7,
            this.createAccountToolStripMenuItem,
            this.activateAccountToolStripMenuItem,
            this.forgotMyPasswordToolStripMenuItem});
            this.accountMenuItem.Name = "accountMenuItem";
            this.accountMenuItem.Text = "&Account";
            //
            // loginToolStripMenuItem1
            //
            this.loginToolStripMenuItem1.Name = "loginToolStripMenuItem1";
            this.loginToolStripMenuItem1.Text = "&Login...";
            this.loginToolStripMenuItem1.Click += new System.EventHandler(this.loginToolStripMenuItem1_Click);
            //
            // resetConnectionToolStripMenuItem
            //
            this.resetConnectionToolStripMenuItem.Name = "resetConnectionToolStripMenuItem";
            this.resetConnectionToolStripMenuItem.Text = "&Reset Connection";
            this.resetConnectionToolStripMenuItem.Click += new System.EventHandler(this.resetConnectionToolStripMenuItem_Click);
            //
            // exchangeAgreementToolStripMenuItem
            //
            this.exchangeAgreementToolStripMenuItem.Name = "exchangeAgreementToolStripMenuItem";
            this.exchangeAgreementToolStripMenuItem.Text = "&Exchange Agreements";
            this.exchangeAgreementToolStripMenuItem.Visible = false;
            this.exchangeAgreementToolStripMenuItem.Click += new System.EventHandler(this.exchangeAgreementToolStripMenuItem_Click);
            //
            // userNotificationsToolStripMenuItem
            //
            this.userNotificationsToolStripMenuItem.Name = "userNotificationsToolStripMenuItem";
            this.userNotificationsToolStripMenuItem.Text = "User &Notifications";
            this.userNotificationsToolStripMenuItem.Click += new System.EventHandler(this.userNotificationsToolStripMenuItem_Click);
            //
            // toolStripSeparator7
            //
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            //
            // createAccountToolStripMenuItem
            //
            this.createAccountToolStripMenuItem.Name = "createAccountToolStripMenuItem";
            this.createAccountToolStripMenuItem.Text = "&Create Account";
            //
            // activateAccountToolStripMenuItem
            //
            this.activateAccountToolStripMenuItem.Name = "activateAccountToolStripMenuItem";
            this.activateAccountToolStripMenuItem.Text = "A&ctivate Account";
            //
            // forgotMyPasswordToolStripMenuItem
            //
            this.forgotMyPasswordToolStripMenuItem.Name = "forgotMyPasswordToolStripMenuItem";
            this.forgotMyPasswordToolStripMenuItem.Text = "&Forgot My Password";
            //
            // muteSoundMenuItem
            //
            this.muteSoundMenuItem.Name = "muteSoundMenuItem";
            this.muteSoundMenuItem.Text = "Mute";
            this.muteSoundMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.muteSoundMenuItem.ToolTipText = "Toggle sound";
            this.muteSoundMenuItem.Click += new System.EventHandler(this.muteSoundMenuItem_Click);
            //
            // surfingMenuItem
            //
            this.surfingMenuItem.Name = "surfingMenuItem";
            this.surfingMenuItem.Text = "Idea Surfing™ Paused";
            this.surfingMenuItem.ToolTipText = "Start Idea Surfing™";
            this.surfingMenuItem.Click += new System.EventHandler(this.surfingMenuItem_Click);
            //
            // alertsAiMenuItem
            //
            this.alertsAiMenuItem.Name = "alertsAiMenuItem";
            this.alertsAiMenuItem.Text = "Alerts (AI)";
            this.alertsAiMenuItem.Click += new System.EventHandler(this.alertsAiMenuItem_Click);
            //
            // accountStatusToolStripMenuItem
            //
            this.accountStatusToolStripMenuItem.Name = "accountStatusToolStripMenuItem";
            this.accountStatusToolStripMenuItem.Text = "Connecting...";
            this.accountStatusToolStripMenuItem.ForeColor = System.Drawing.Color.Red;
            //
            // accountExpirationToolStripMenuItem
            //
            this.accountExpirationToolStripMenuItem.Name = "accountExpirationToolStripMenuItem";
            this.accountExpirationToolStripMenuItem.Text = "";
            this.accountExpirationToolStripMenuItem.Visible = false;
            //
            // tableLayoutPanel1: one row; column 0 holds tickPanel (added in the constructor),
            // monitor and notification controls get further columns at run time.
            //
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 24);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(1000, 36);
            this.tableLayoutPanel1.TabIndex = 1;
            //
            // tickPanel
            //
            this.tickPanel.Name = "tickPanel";
            this.tickPanel.TabIndex = 0;
            //
            // formSnapper1
            //
            this.components.Add(this.formSnapper1);
            //
            // timer1: periodic upgrade check
            //
            this.timer1.Enabled = true;
            this.timer1.Interval = 3600000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            //
            // timerLightspeed: Lightspeed credentials refresh, started after a good credentials answer
            //
            this.timerLightspeed.Interval = 3600000;
            this.timerLightspeed.Tick += new System.EventHandler(this.timerLightspeed_Tick);
            //
            // MainForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1000, 60);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.menuStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "EldeLio";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.LocationChanged += new System.EventHandler(this.MainForm_LocationChanged);
            this.VisibleChanged += new System.EventHandler(this.MainForm_VisibleChanged);
            this.Resize += new System.EventHandler(this.MainForm_Resize);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private CyleNia.EldeLioGUI.TickPanel tickPanel;
        private CyleNia.EldeLioGUI.FormSnapper formSnapper1;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Timer timerLightspeed;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem loadWindowToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveLayoutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem loadLayoutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveToCloudToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem loadFromCloudToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator upgradeNowSeperatorToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem upgradeNowToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem newToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem newAlertWindowToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem newTopListWindowMenuItem;
        private System.Windows.Forms.ToolStripMenuItem newMultiStrategyWindowToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem newCompareCountWindowToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem newSingleStockToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem newChartWindowtoolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem newLimitAlertsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem newRealTimeStockRaceToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem welcomeScreenToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem channelBarToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem newDockWindowToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem newDockedChannelBarToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator seperatorForExtensions;
        private System.Windows.Forms.ToolStripMenuItem newGPTHelpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem newGPTHelpStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem symbolListsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem externalLinkingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem formulaEditorToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem symbolLinkingChannelsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem speechManagerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem optionsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fontToolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator languageToolStripSeparator;
        private System.Windows.Forms.ToolStripMenuItem languageToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem windowsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sendFilesToSupportToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem checkForUpdatesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem accountMenuItem;
        private System.Windows.Forms.ToolStripMenuItem loginToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem resetConnectionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exchangeAgreementToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem userNotificationsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripMenuItem createAccountToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem activateAccountToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem forgotMyPasswordToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem muteSoundMenuItem;
        private System.Windows.Forms.ToolStripMenuItem surfingMenuItem;
        private System.Windows.Forms.ToolStripMenuItem alertsAiMenuItem;
        private System.Windows.Forms.ToolStripMenuItem accountStatusToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem accountExpirationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem windowsPlaceholderToolStripMenuItem;
    }
}
