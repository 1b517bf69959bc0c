using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using CyleNia.EldeLioData;
using CyleNia.EldeLioGUI;
using CyleNia.EldeLioGUI.AIAssistant;
using CyleNia.EldeLioGUI.RealTimeStockRace;
using CyleNia.EldeLioGUI.Surfer;
using Xunit;
using static EldeLio.Tests.AppHarness;

namespace EldeLio.Tests
{
    // An extension as a vendor ships one: found beside the program, it places its items at start (only when Enabled).
    public class TestExtension : IMainInit, IRowDataExtension
    {
        /// <summary>
        /// This is static, so the one test that sets it puts it back to false in a finally block;
        /// every other test runs with the extension adding nothing.
        /// </summary>
        public static bool Enabled;
        /// <summary>
        /// This is shared by all item callbacks below. The extension test expects 2 after clicking
        /// one New-menu item and one Tools item.
        /// </summary>
        public static int Clicks;
        private readonly IMainProgram _main;

        public TestExtension(IMainProgram main)
        {
            _main = main;
        }

        /// <summary>
        /// This returns at once unless Enabled is set, so the extension is inert during the other
        /// tests.
        /// </summary>
        public void MainInit()
        {
            if (!Enabled)
                return;
            // As the extension test checks, this title lands right after New > TopList, while the
            // next title goes to the end of the New menu.
            _main.AddToToolsMenu("&Brokerage Plus", () => Clicks++);
            _main.AddToToolsMenu("Test Extension", () => Clicks++);
            // This one lands in the Tools menu, right after Symbol Linking Channels.
            _main.AddToRealToolsMenu("Test Tool", () => Clicks++);
            // This appears on the main menu strip as a BrokeragePlusStartPanel host, just before
            // the mute-sound item.
            _main.AddPanelToToolBar(() => Clicks++, null);
            // The test later finds this label through mainForm.Controls.Find by its name.
            _main.AddMonitorControl(new Label { Name = "testMonitor", Width = 70 });
        }
    }

    // The New menu's windows, the Tools menu, the cloud, Idea Surfing, sound, the AI Assistant and extensions.
    public class WindowsAndToolsTests
    {
        /// <summary>
        /// This is the local server's cloud folder. A layout stored there as &lt;code&gt;.xml is
        /// what a cloud link with that code loads, and Save to Cloud writes its file here.
        /// </summary>
        private static string Cloud => Path.Combine(WorkDirectory, "ServerData", "cloud");
        private static string Link(string code) => "http://127.0.0.1:" + Server.HttpPort + "/cloud?code=" + code;

        // Starts MainForm as Program.Main does (after writing the layout file given), waits for the start-up
        // layout, runs body, exits and puts back the settings, the culture and the clipboard.
        private static void Run(Action<MainForm> body, string user = "DEMO", string password = "DEMO", Action<ConfigSettings> settings = null,
            string file = null, string window = null)
        {
            // The file lives in the data directory under names such as DEFAULT_TOPLIST.WTI; a null
            // file means nothing is written or deleted.
            string path = file == null ? null : Path.Combine(DataDirectory, file);
            RunOnUiThread(() =>
            {
                // Settings are saved before MainForm starts so that it reads them at start-up; the
                // callback edits a fresh copy.
                ConfigSettings saved = new ConfigSettings(AppName);
                settings?.Invoke(saved);
                saved.Save();
                // Clearing the clipboard keeps a config link left by an earlier test from opening
                // a New window straight away.
                Clipboard.Clear();
                if (path != null)
                {
                    Directory.CreateDirectory(DataDirectory);
                    // The window element given, e.g. a WINDOW with FORM_TYPE and CONFIG, is
                    // wrapped in LAYOUT tags to form the default layout for that window type.
                    File.WriteAllText(path, "<LAYOUT>" + window + "</LAYOUT>");
                }
                // This outer handler claims no dialog itself, but it closes any message box, so
                // one left unanswered does not hold up the UI thread.
                using (Answer(form => false))
                {
                    MainForm mainForm = StartMainForm(user, password);
                    try
                    {
                        // The body waits for the private flag that marks the default layout as
                        // loaded after global settings arrived, so windows it opens do not race
                        // the start-up layout.
                        Assert.True(PumpUntil(() => Field<bool>(mainForm, "_loadedDefaultLayoutAfterReceivingGlobalSettings")));
                        body(mainForm);
                    }
                    finally
                    {
                        // Idea Surfing is a shared singleton, so it is stopped here to keep one
                        // test's surfing from running into the next.
                        SurfManager.Instance().Stop(true);
                        // A window already disposed, e.g. after the body called Exit, is not
                        // exited again.
                        if (!mainForm.IsDisposed)
                            Exit(mainForm);
                        if (path != null)
                            File.Delete(path);
                        // A fresh settings object gets back the values other tests expect: flags
                        // off, no external links, en-US and no saved fonts.
                        ConfigSettings reset = new ConfigSettings(AppName);
                        reset.MuteSounds = reset.SurfingEnabled = reset.CSVLogger = reset.LaunchAiAssistantOnStart = reset.UseSmallConfigWindow = false;
                        reset.ExternalLinks = "";
                        reset.SavedLanguage = "en-US";
                        reset.Fonts = null;
                        reset.Save();
                        // Font, culture and chart defaults are process-wide statics, so they are
                        // reset too; otherwise a changed font or Spanish culture would carry into
                        // the next test.
                        GuiEnvironment.FontSettings = new Font(GuiEnvironment.DEFAULT_FONT, GuiEnvironment.DEFAULT_FONTSIZE);
                        GuiEnvironment.CultureManager.Current = CultureInfo.GetCultureInfo("en-US");
                        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = null;
                        Charts.SetDefaultChartSettings(null);
                        Clipboard.Clear();
                    }
                }
            });
        }

        // Modal dialogs go to answer; message boxes it leaves are closed.
        private static IDisposable Answer(Func<Form, bool> answer)
        {
            // The answer's result only decides whether a message box is closed; returning true
            // means the callback dealt with the form itself.
            return AnswerDialogs(form =>
            {
                if (!answer(form) && form.GetType().Name == "MessageBoxForm")
                    form.Close();
            });
        }

        // Answers the stand-in dialogs titled title: records their name and config in seen, fills in text (when
        // not null) and presses OK, or Cancel once cancel is set.
        private static IDisposable Answer(string title, List<string> seen, string text, Func<bool> cancel = null)
        {
            return Answer(form =>
            {
                // Dialogs with another title fall through, so of these only a message box gets
                // closed.
                if (form.Text != title)
                    return false;
                // These are recorded before Press replaces Config. The name shows which config
                // window kind opened, e.g. SmallConfigWindowWrapper, and Config shows the config
                // it was offered.
                seen.AddRange(new[] { form.Name, ((StandInWindow)form).Config });
                // cancel is read at each dialog, so a test can flip it between clicks; a null
                // cancel always means OK.
                return Press(form, text, !(cancel?.Invoke() ?? false));
            });
        }

        private static bool Press(Form form, string text, bool ok = true)
        {
            if (text != null)
                ((StandInWindow)form).Config = text;
            ((IButtonControl)(ok ? form.AcceptButton : form.CancelButton)).PerformClick();
            return true;
        }

        // File > Exit. After a modal dialog Mono reports no message loop and MainForm's closing would end the
        // process (Environment.Exit): such a window is left to the harness to dispose.
        private static void Exit(MainForm mainForm)
        {
            if (!Application.MessageLoop)
                return;
            Menu(mainForm, "exitToolStripMenuItem").PerformClick();
            // Exit may hide rather than dispose the window, so either counts as closed.
            Assert.True(PumpUntil(() => mainForm.IsDisposed || !mainForm.Visible));
        }

        /// <summary>
        /// Clicks menu items by name, in the given order; clicking the same item twice checks what
        /// a second open does.
        /// </summary>
        private static void Click(MainForm mainForm, params string[] items)
        {
            foreach (string item in items)
                Menu(mainForm, item).PerformClick();
        }

        /// <summary>
        /// Forms already disposed are left out; the array is used for counting, indexing and
        /// Single.
        /// </summary>
        private static T[] Open<T>() where T : Form => Application.OpenForms.OfType<T>().Where(form => !form.IsDisposed).ToArray();

        /// <summary>
        /// This is the text of the one control with that name anywhere in the form's tree; Single
        /// fails the test when there is none or more than one.
        /// </summary>
        private static string Shown(Form form, string name) => form.Controls.Find(name, true).Single().Text;

        [Fact]
        public void NewTopListOpensTheConfigWindowWithTheDefaultFileAndOkOpensTheEditedConfig()
        {
            Run(mainForm =>
            {
                List<string> seen = new List<string>();
                bool cancel = false;
                using (Answer("Configure TopList", seen, "Sort=Gainers", () => cancel))
                {
                    // With UseSmallConfigWindow set, the small wrapper opens seeded with the
                    // default file's Sort=Volume, and OK with Sort=Gainers opens a TopList with
                    // that config.
                    Click(mainForm, "newTopListWindowMenuItem");
                    Assert.Equal(new[] { "SmallConfigWindowWrapper", "Sort=Volume" }, seen);
                    Assert.Equal("Sort=Gainers", Open<TopListForm>().Single().Config);
                    // From here the config window is cancelled, and no second TopList opens.
                    cancel = true;
                    Click(mainForm, "newTopListWindowMenuItem");
                    Assert.Single(Open<TopListForm>());
                }
            }, settings: s => s.UseSmallConfigWindow = true, file: "DEFAULT_TOPLIST.WTI", window: "<WINDOW FORM_TYPE=\"TOP_LIST_WINDOW\" CONFIG=\"Sort=Volume\"/>");
        }

        [Fact]
        public void NewAlertOpensAClipboardConfigAtOnceAndElseTheConfigWindowWithThePhrase()
        {
            Run(mainForm =>
            {
                List<string> seen = new List<string>();
                using (Answer("Configure Alert", seen, null))
                {
                    // A clipboard holding an alerts link opens the window at once, with the
                    // decoded config and no config window.
                    Clipboard.SetText("http://127.0.0.1:9081/alerts?config=" + Uri.EscapeDataString("Alerts=NewHigh;MinPrice=5"));
                    Click(mainForm, "newAlertWindowToolStripMenuItem");
                    Assert.Empty(seen);
                    Assert.Equal("Alerts=NewHigh;MinPrice=5", Open<AlertForm>().Single().Config);

                    // Plain text that is not such a link falls back to the traditional config
                    // window. With null text it is accepted unchanged, so the config it offered is
                    // what the new window gets.
                    Clipboard.SetText("Alerts=NewLow");
                    Click(mainForm, "newAlertWindowToolStripMenuItem");
                    Assert.Equal(new[] { "TraditionalConfigWindowWrapper", "Alerts=NewHigh,NewLow;MinPrice=1;MinVolume=100000" }, seen);
                    // Contains rather than Single, since the first alert window is still open.
                    Assert.Contains(Open<AlertForm>(), form => form.Config == seen[1]);
                }
            });
        }

        [Fact]
        public void NewMenuOpensItsWindowsAndBringsAnOpenWelcomeScreenOrChannelBarForward()
        {
            Run(mainForm =>
            {
                // Each item opens one window; the chart takes Chart=Candles from the DEFAULT_CHART
                // layout that Run wrote.
                Click(mainForm, "newMultiStrategyWindowToolStripMenuItem", "newSingleStockToolStripMenuItem", "newChartWindowtoolStripMenuItem",
                    "newLimitAlertsToolStripMenuItem");
                Assert.Single(Open<MultiStrategy>());
                Assert.Single(Open<CyleNia.EldeLioGUI.EnhancedSingleStockWindow.EnhancedSingleStockDockWindow>());
                Assert.Equal("Chart=Candles", Open<Charts>().Single().Config);
                Assert.Single(Open<CyleNia.EldeLioGUI.LimitAlerts.LimitAlertsForm>());

                // Each item is clicked twice, yet one of each remains, so a second click brings
                // the open window forward instead of making another.
                Click(mainForm, "welcomeScreenToolStripMenuItem", "channelBarToolStripMenuItem", "welcomeScreenToolStripMenuItem", "channelBarToolStripMenuItem");
                WelcomeScreen welcome = Open<WelcomeScreen>().Single();
                Assert.Equal("http://127.0.0.1:9081/welcome", welcome.Config);
                Assert.Equal(new Size(800, 600), welcome.Size);
                ChannelBarForm bar = Open<ChannelBarForm>().Single();
                Assert.Equal("Channel Bar", bar.Text);
                Assert.Equal(new Size(180, 600), bar.Size);
                // The cache value changes, so only that it is all digits is checked.
                Assert.Matches("^http://127.0.0.1:9081/Redirect.php\\?user_name=DEMO&cache=[0-9]+$", bar.Config);
            }, file: "DEFAULT_CHART.WTI", window: "<WINDOW FORM_TYPE=\"CHART\" CONFIG=\"Chart=Candles\"/>");
        }

        [Fact]
        public void NewCompareCountOpensTheWindowWithTheSettingsOkGives()
        {
            Run(mainForm =>
            {
                List<string> seen = new List<string>();
                bool cancel = false;
                using (Answer("Compare Count Settings", seen, "Compare=A,B,C", () => cancel))
                {
                    Click(mainForm, "newCompareCountWindowToolStripMenuItem");
                    // seen[1] is the config the settings window was offered, taken from the
                    // default layout file.
                    Assert.Equal("Compare=A,B", seen[1]);
                    Assert.Equal("Compare=A,B,C", Open<CompareCount>().Single().Config);
                    // A cancelled settings window leaves the one window already open.
                    cancel = true;
                    Click(mainForm, "newCompareCountWindowToolStripMenuItem");
                    Assert.Single(Open<CompareCount>());
                }
            }, file: "DEFAULT_CompareCount.WTI", window: "<WINDOW FORM_TYPE=\"COMPARE_COUNT_WINDOW\" CONFIG=\"Compare=A,B\"/>");
        }

        [Fact]
        public void RaceLauncherRestoresTheCloudLayoutAndTheRaceWindowGoesThroughTheConfigWindowWithTheDefaultSort()
        {
            // This stores a cloud layout under code race01 before MainForm starts, for the
            // launcher to load.
            Directory.CreateDirectory(Cloud);
            File.WriteAllText(Path.Combine(Cloud, "race01.xml"), "<LAYOUT><WINDOW FORM_TYPE=\"REAL_TIME_STOCK_RACE\" CONFIG=\"Count=7\" INITIAL_SORTTYPE=\"Gainers\" INITIAL_SORTON_COLUMN_WIRENAME=\"Gap\" INITIAL_BASEDON_COLUMN_WIRENAME=\"Price\"/></LAYOUT>");
            Run(mainForm =>
            {
                string link = Link("race01"), reported = null;
                // The launcher gets the current link typed in and OK. An OkForm's text goes into
                // reported and is dismissed; the && chain presses only when that text is not null.
                using (Answer(form => form is RaceLauncherForm ? Press(form, link) : form is OkForm ok && (reported = ok.Config) != null && Press(form, null)))
                {
                    Click(mainForm, "newRealTimeStockRaceToolStripMenuItem");
                    // The cloud layout loads later, so the test pumps until the race window
                    // appears.
                    Assert.True(PumpUntil(() => Open<RealTimeStockRaceForm>().Length == 1));
                    Assert.Equal("Count=7", Open<RealTimeStockRaceForm>()[0].Config);
                    // The label joins the layout's sort type, sort-on column and based-on column:
                    // Gainers, Gap, Price.
                    Assert.Equal("Sort: Gainers Gap Price", Shown(Open<RealTimeStockRaceForm>()[0], "sort"));
                    // Saved and loaded again, the race keeps its sort.
                    XmlNode layout = LayoutManager.Instance().SaveAll();
                    Open<RealTimeStockRaceForm>()[0].Close();
                    // The layout saved a moment ago is restored with every flag off and empty
                    // strings, bringing back the race just closed.
                    LayoutManager.Instance().Restore(layout, false, false, false, "", "");
                    Assert.Equal("Sort: Gainers Gap Price", Shown(Open<RealTimeStockRaceForm>().Single(), "sort"));
                    // An empty link makes the launcher report an error instead of loading.
                    link = "";
                    Click(mainForm, "newRealTimeStockRaceToolStripMenuItem");
                    Assert.Equal("No cloud link specified.", reported);
                }
                // The restored race is closed so that the checks below find only the new one.
                Open<RealTimeStockRaceForm>()[0].Close();
                List<string> seen = new List<string>();
                using (Answer("Configure RealTimeStockRace", seen, "Count=6"))
                {
                    // As the windows that open a race call it.
                    GuiEnvironment.OpenRealTimeStockRace(true, true, false, null, TopListSortType.Losers, null, null, mainForm);
                    Assert.Equal("Count=5", seen[1]);
                    RealTimeStockRaceForm race = Open<RealTimeStockRaceForm>().Single();
                    Assert.Equal("Count=6", race.Config);
                    Assert.Equal("Sort: Losers Price Volume", Shown(race, "sort"));
                    race.Close();
                    // The launcher's New Race goes the same way, with the default sort.
                    using (Answer(form =>
                    {
                        if (form is RaceLauncherForm)
                            ((Button)form.Controls.Find("newRace", true).Single()).PerformClick();
                        return form is RaceLauncherForm;
                    }))
                        Click(mainForm, "newRealTimeStockRaceToolStripMenuItem");
                    // With no sort type given, the label shows None with the default layout's
                    // columns.
                    Assert.Equal("Sort: None Price Volume", Shown(Open<RealTimeStockRaceForm>().Single(), "sort"));
                }
            }, file: "DEFAULT_REAL_TIME_STOCK_RACE.WTI",
                window: "<WINDOW FORM_TYPE=\"REAL_TIME_STOCK_RACE\" CONFIG=\"Count=5\" INITIAL_SORTON_COLUMN_WIRENAME=\"Price\" INITIAL_BASEDON_COLUMN_WIRENAME=\"Volume\"/>");
        }

        [Fact]
        public void AiAssistantOpensFromNewHelpAndAlertsAiForASignedInUserOnlyAndCountsLaunches()
        {
            Run(mainForm =>
            {
                string[] items = { "newGPTHelpToolStripMenuItem", "newGPTHelpStripMenuItem", "alertsAiMenuItem" };
                // The count is read from saved settings before clicking, since earlier tests may
                // already have raised it.
                int before = new ConfigSettings(AppName).AiAssistantLaunchCount;
                Click(mainForm, items);
                // Three items give three windows, and each launch adds one to the saved count.
                Assert.Equal(3, Open<AIAssistantForm>().Length);
                Assert.Equal(before + 3, new ConfigSettings(AppName).AiAssistantLaunchCount);
                // With UserId 0, i.e. no signed-in user, the same clicks open no new window.
                GuiEnvironment.UserId = 0;
                Click(mainForm, items);
                Assert.Equal(3, Open<AIAssistantForm>().Length);
            });
        }

        [Fact]
        public void AiAssistantLaunchesOnceAtStartCentredWhenTheUserChoseIt()
        {
            Run(mainForm =>
            {
                // The LaunchAiAssistantOnStart setting opens the assistant without any click.
                Assert.True(PumpUntil(() => Open<AIAssistantForm>().Length > 0));
                // A condition that never holds makes this pump for the whole 300 passed, giving
                // any second launch time to appear so Single can catch it.
                PumpUntil(() => false, 300);
                AIAssistantForm assistant = Open<AIAssistantForm>().Single();
                // The location must equal the one the policy centres in the main form's screen
                // working area.
                Assert.Equal(AiAssistantAutoLaunchPolicy.CenteredLocation(Screen.FromControl(mainForm).WorkingArea, assistant.Size), assistant.Location);
                Assert.True(((CheckBox)assistant.Controls.Find("launchOnStart", true).Single()).Checked);
            }, settings: s => s.LaunchAiAssistantOnStart = true);
        }

        [Fact]
        public void SymbolListsAndFormulaEditorKeepOneWindowEachAndTheModalToolsOpen()
        {
            Run(mainForm =>
            {
                List<string> seen = new List<string>();
                // Each item is clicked twice, yet one window of each remains; the symbol list is
                // the shared GuiEnvironment instance.
                Click(mainForm, "symbolListsToolStripMenuItem", "formulaEditorToolStripMenuItem", "symbolListsToolStripMenuItem", "formulaEditorToolStripMenuItem");
                Assert.Same(GuiEnvironment.symbolListForm, Open<SymbolListForm>().Single());
                Assert.True(GuiEnvironment.symbolListForm.Visible);
                Assert.Single(Open<CyleNia.EldeLioGUI.FormulaEditor.FormulaEditor>());
                // These two open modal dialogs; the handler records each title and presses OK.
                using (Answer(form => { seen.Add(form.Text); return Press(form, null); }))
                    Click(mainForm, "symbolLinkingChannelsToolStripMenuItem", "userNotificationsToolStripMenuItem");
                Assert.Equal(new[] { "Symbol Linking Channels", "User Notifications" }, seen);
            });
        }

        [Fact]
        public void SoundToggleResetFontAndLanguageAreAppliedAndSaved()
        {
            Run(mainForm =>
            {
                // Mute comes first, so Speech Manager shows the muted note; symbol lists are
                // opened so their font can be checked.
                Click(mainForm, "muteSoundMenuItem", "speechManagerToolStripMenuItem", "symbolListsToolStripMenuItem");
                Assert.True(GuiEnvironment.MuteSounds);
                Assert.Equal("Sounds are muted.", Open<StandInWindow>().Single(form => form.Text == "Speech Manager").Config);

                // The 12-point font from the settings is applied to both windows at start.
                Assert.Equal(12f, GuiEnvironment.symbolListForm.Font.SizeInPoints);
                Assert.Equal(12f, mainForm.Font.SizeInPoints);
                // This item resets the font to the default size in the open windows.
                Click(mainForm, "fontToolStripMenuItem1");
                Assert.Equal(GuiEnvironment.DEFAULT_FONTSIZE, GuiEnvironment.symbolListForm.Font.SizeInPoints);
                Assert.Equal(GuiEnvironment.DEFAULT_FONTSIZE, mainForm.Font.SizeInPoints);
                // The top bar as at start: the notifications row below the menus is whole.
                Control notifications = Field<Control>(mainForm, "_userNotificationsControl");
                // After the font change, the notifications row must still be tall enough for its
                // first child.
                Assert.True(notifications.Height >= notifications.Controls[0].PreferredSize.Height);

                // Picking Español switches the culture at once.
                Menu(mainForm, "languageToolStripMenuItem").DropDown.Items.OfType<ToolStripMenuItem>().Single(item => item.Text == "Español").PerformClick();
                Assert.Equal("es", GuiEnvironment.CultureManager.Current.TwoLetterISOLanguageName);

                // Exit saves these choices, which are then read back through a fresh
                // ConfigSettings; Run resets them afterwards.
                Exit(mainForm);
                ConfigSettings saved = new ConfigSettings(AppName);
                Assert.True(saved.MuteSounds);
                Assert.Equal(GuiEnvironment.DEFAULT_FONTSIZE, saved.Fonts.SizeInPoints);
                Assert.Equal("es", saved.SavedLanguage);
            }, settings: s => s.Fonts = new Font(GuiEnvironment.DEFAULT_FONT, 12f));
        }

        [Fact]
        public void ExternalLinkingKeepsItsLinksAndASymbolFromAnIndexPanelReachesThem()
        {
            Run(mainForm =>
            {
                Click(mainForm, "externalLinkingToolStripMenuItem");
                ExternalLinking linking = GuiEnvironment.externalLinking;
                Assert.True(linking.Visible);
                // The config starts as the one saved link target; targets are kept one per line.
                Assert.Equal("Broker A", linking.Config);
                linking.Config = "Broker A\r\nBroker B";

                // The index panel is a control hosted on the main menu strip and may appear only
                // after start-up, hence the wait.
                Func<IndexPanel> panel = () => mainForm.MainMenuStrip.Items.OfType<ToolStripControlHost>().Select(host => host.Control).OfType<IndexPanel>().FirstOrDefault();
                Assert.True(PumpUntil(() => panel() != null));
                // OnMouseDoubleClick is protected, so it is invoked through reflection to act as a
                // double click on the panel.
                typeof(Control).GetMethod("OnMouseDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(panel(), new object[] { new MouseEventArgs(MouseButtons.Left, 2, 1, 1, 0) });
                // The panel's symbol reaches both targets, listed in order.
                Assert.True(PumpUntil(() => Shown(linking, "sent") == panel().GetSymbol() + " sent to: Broker A, Broker B"));

                Exit(mainForm);
                // On exit the targets are saved as XML, one LINK per line of the window's config.
                Assert.Equal("<EXTERNAL_LINKS><LINK TARGET=\"Broker A\" /><LINK TARGET=\"Broker B\" /></EXTERNAL_LINKS>", new ConfigSettings(AppName).ExternalLinks);
            }, settings: s => s.ExternalLinks = "<EXTERNAL_LINKS><LINK TARGET=\"Broker A\"/></EXTERNAL_LINKS>");
        }

        [Fact]
        public void IdeaSurfingStartsAndPausesWithItsIconTextFollowingAndTheChoiceSaved()
        {
            Run(mainForm =>
            {
                ToolStripMenuItem surfing = Menu(mainForm, "surfingMenuItem");
                // The first click starts surfing, and the item's text and tooltip follow.
                surfing.PerformClick();
                Assert.True(SurfManager.Instance().IsRunning);
                Assert.Equal("Currently Idea Surfing™", surfing.Text);
                Assert.Equal("Pause Idea Surfing™", surfing.ToolTipText);
                surfing.PerformClick();
                Assert.False(SurfManager.Instance().IsRunning);
                Assert.Equal("Idea Surfing™ Paused", surfing.Text);
                // After this start-then-pause sequence, the SurfingEnabled saved at exit is
                // expected to be true.
                Exit(mainForm);
                Assert.True(new ConfigSettings(AppName).SurfingEnabled);
            });
        }

        [Fact]
        public void SaveToCloudStoresTheLayoutOnTheServerAndShowsTheLinkButNotForTheDemo()
        {
            // Under the DEMO user, Run's default, the item is disabled.
            Run(mainForm => Assert.False(Menu(mainForm, "saveToCloudToolStripMenuItem").Enabled));
            Run(mainForm =>
            {
                Click(mainForm, "saveToCloudToolStripMenuItem");
                Assert.True(PumpUntil(() => Open<OkForm>().Any(form => form.Text == "Save to Cloud")));
                string link = Open<OkForm>().Single(form => form.Text == "Save to Cloud").Config;
                // The link starts with the cloud prefix; scrubbing it gives the code, whose file
                // in the cloud folder holds the main form's layout.
                Assert.StartsWith(Link(""), link);
                Assert.Contains("FORM_TYPE=\"MAIN_FORM\"", File.ReadAllText(Path.Combine(Cloud, LoadFromCloud.ScrubCloudLink(link) + ".xml")));
            }, "alice", "alice1");
        }

        [Fact]
        public void LoadFromCloudAsksForALinkAndRestoresThatLayoutOrReportsTheFailure()
        {
            Directory.CreateDirectory(Cloud);
            // This stores a cloud layout under code shared01 before MainForm starts.
            File.WriteAllText(Path.Combine(Cloud, "shared01.xml"), "<LAYOUT><WINDOW FORM_TYPE=\"ALERT_WINDOW\" CONFIG=\"Alerts=FromCloud\"/></LAYOUT>");
            Run(mainForm =>
            {
                string link = Link("shared01"), reported = null;
                // The link prompt gets the current link and OK; any OkForm's text is recorded and
                // dismissed.
                using (Answer(form => form.Text == "Load from Cloud: link" ? Press(form, link) : form is OkForm ok && (reported = ok.Config) != null && Press(form, null)))
                {
                    Click(mainForm, "loadFromCloudToolStripMenuItem");
                    Assert.True(PumpUntil(() => Open<AlertForm>().Any(form => form.Config == "Alerts=FromCloud")));
                    // No file exists for this code, so loading reports the failure.
                    link = "code=missing01";
                    Click(mainForm, "loadFromCloudToolStripMenuItem");
                    Assert.True(PumpUntil(() => reported != null));
                    Assert.Equal("Unable to load this layout from the cloud.", reported);
                }
            });
        }

        [Fact]
        public void ExtensionsFoundBesideTheProgramPlaceTheirItemsAtStart()
        {
            // This is set before Run so that MainInit adds its items while MainForm is built, and
            // reset in finally so other tests see none.
            TestExtension.Enabled = true;
            try
            {
                Run(mainForm =>
                {
                    // Each item sits where its IMainProgram call put it while MainForm was being built.
                    ToolStripItemCollection items = Menu(mainForm, "newToolStripMenuItem").DropDown.Items;
                    ToolStripItem brokerage = items.Cast<ToolStripItem>().Single(item => item.Text == "&Brokerage Plus");
                    // The brokerage title sits right after New > TopList, while the other title
                    // goes last in the New menu.
                    Assert.Same(Menu(mainForm, "newTopListWindowMenuItem"), items[items.IndexOf(brokerage) - 1]);
                    Assert.Equal("Test Extension", items[items.Count - 1].Text);
                    items[items.Count - 1].PerformClick();
                    items = Menu(mainForm, "toolsToolStripMenuItem").DropDown.Items;
                    ToolStripItem tool = items.Cast<ToolStripItem>().Single(item => item.Text == "Test Tool");
                    // The AddToRealToolsMenu item follows Symbol Linking Channels in Tools.
                    Assert.Same(Menu(mainForm, "symbolLinkingChannelsToolStripMenuItem"), items[items.IndexOf(tool) - 1]);
                    tool.PerformClick();
                    items = mainForm.MainMenuStrip.Items;
                    ToolStripItem panel = items.OfType<ToolStripControlHost>().Single(host => host.Control is BrokeragePlusStartPanel);
                    // The tool-bar panel's host comes right before the mute item on the main
                    // strip.
                    Assert.Same(Menu(mainForm, "muteSoundMenuItem"), items[items.IndexOf(panel) + 1]);
                    Assert.Single(mainForm.Controls.Find("testMonitor", true));
                    // A TestExtension also appears among GuiEnvironment.RowDataExtensions.
                    Assert.Contains(GuiEnvironment.RowDataExtensions, extension => extension is TestExtension);
                    // Two clicks: the last New-menu item and the Tools item; the panel was never
                    // clicked.
                    Assert.Equal(2, TestExtension.Clicks);
                });
            }
            finally
            {
                TestExtension.Enabled = false;
            }
        }

        [Fact]
        public void ClearAllAndTheCsvLoggerSettingReachAlertAndTopListWindows()
        {
            Run(mainForm =>
            {
                // Clipboard links open one alert window and one top list at once; both are
                // GridWindows.
                Clipboard.SetText("http://127.0.0.1:9081/alerts?config=Alerts%3DNewHigh");
                Click(mainForm, "newAlertWindowToolStripMenuItem");
                Clipboard.SetText("http://127.0.0.1:9081/toplist?config=Sort%3DVolume");
                Click(mainForm, "newTopListWindowMenuItem");
                GridWindow[] windows = Open<GridWindow>();
                Assert.Equal(2, windows.Length);
                // This reads whether a window's context-menu item Log to CSV... is available.
                Func<GridWindow, bool> csv = window => window.Box.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(item => item.Text == "Log to CSV...").Available;
                Assert.All(windows, window => Assert.False(csv(window)));

                // Options is answered by ticking csvLogger and pressing OK, after which the
                // windows already open show the item.
                using (Answer(form =>
                {
                    if (!(form is Options))
                        return false;
                    ((CheckBox)form.Controls.Find("csvLogger", true)[0]).Checked = true;
                    return Press(form, null);
                }))
                    Click(mainForm, "optionsToolStripMenuItem");
                Assert.All(windows, window => Assert.True(csv(window)));

                ToolStripMenuItem windowsMenu = Menu(mainForm, "windowsToolStripMenuItem");
                // Clear All is taken from the Windows drop-down while it is shown.
                windowsMenu.ShowDropDown();
                windowsMenu.DropDown.Items.Cast<ToolStripItem>().Single(item => item.Text == "Clear All").PerformClick();
                windowsMenu.HideDropDown();
                // Each window's status then starts with Data cleared.
                Assert.All(windows, window => Assert.StartsWith("Data cleared", Shown(window, "status")));
            });
        }

        [Fact]
        public void ClipboardConfigAgreesWithTheConfiguredPrefix()
        {
            // MainForm compares clipboard and CONFIG_PREFIX after their first colon, then formats the clipboard.
            string prefix = "http://127.0.0.1:9081/toplist?config=", clipboard = prefix + Uri.EscapeDataString("Sort=Volume;Count=5");
            Assert.StartsWith(prefix.Substring(prefix.IndexOf(':') + 1), clipboard.Substring(clipboard.IndexOf(':') + 1));
            // FormatConfigString gives back the decoded text after config=; it gives an empty
            // string when nothing follows config= or when there is no config= at all.
            Assert.Equal("Sort=Volume;Count=5", CollaborateForm.FormatConfigString(clipboard.Substring(clipboard.IndexOf(':') + 1)));
            Assert.Equal("Sort=Volume", CollaborateForm.FormatConfigString("//host/toplist?config=Sort=Volume"));
            Assert.Equal("", CollaborateForm.FormatConfigString(prefix));
            Assert.Equal("", CollaborateForm.FormatConfigString("Sort=Volume"));
        }

        [Theory]
        [InlineData("http://127.0.0.1:9081/cloud?code=ab12cd", "ab12cd")]
        [InlineData(" https://host/x?code=ab12cd&y=1 ", "ab12cd")]
        [InlineData("code=ab12cd", "ab12cd")]
        [InlineData("ab12cd", "ab12cd")]
        [InlineData(null, "")]
        public void ScrubCloudLinkGivesTheCode(string link, string code)
        {
            // Full links, padded links with further parameters, a bare code= pair and a bare code
            // all give ab12cd; null gives an empty string.
            Assert.Equal(code, LoadFromCloud.ScrubCloudLink(link));
        }

        [Fact]
        public void AutoLaunchPolicyNeedsASignedInUserTheChoiceAndNoneOpen()
        {
            // As called here, the arguments are user id, the launch-on-start choice and whether
            // one is already open; only a signed-in user who chose it, with none open, launches.
            Assert.True(AiAssistantAutoLaunchPolicy.ShouldAutoLaunch(101, true, false));
            Assert.False(AiAssistantAutoLaunchPolicy.ShouldAutoLaunch(0, true, false));
            Assert.False(AiAssistantAutoLaunchPolicy.ShouldAutoLaunch(101, false, false));
            Assert.False(AiAssistantAutoLaunchPolicy.ShouldAutoLaunch(101, true, true));
            // Centred: 100 + (1000 - 400) / 2 = 400 and 50 + (800 - 300) / 2 = 300.
            Assert.Equal(new Point(400, 300), AiAssistantAutoLaunchPolicy.CenteredLocation(new Rectangle(100, 50, 1000, 800), new Size(400, 300)));
            // The next launch count is one more than the current one.
            Assert.Equal(1, AiAssistantOnboardingPolicy.NextLaunchCount(0));
            Assert.Equal(3, AiAssistantOnboardingPolicy.NextLaunchCount(2));
        }

        [Fact]
        public void LaunchGateWaitsForAPendingServerLayoutAndLaunchesOnce()
        {
            int launches = 0;
            using (Control owner = new Control())
            {
                // The gate calls the given action whenever it launches, counted here in launches.
                AiAssistantLaunchGate gate = new AiAssistantLaunchGate(owner, () => launches++);
                // While a requested server layout is pending, neither Launch nor OpenIfReady
                // launches.
                gate.ServerLayoutRequested();
                gate.Launch();
                gate.OpenIfReady("layout loaded");
                Assert.Equal(0, launches);
                // Once the layout settles, launches reach one and stay there despite a second
                // settle and another Launch.
                gate.ServerLayoutSettled("restored");
                gate.ServerLayoutSettled("restored again");
                gate.Launch();
                Assert.Equal(1, launches);

                // On a fresh gate, settling with no layout pending does not launch by itself;
                // OpenIfReady then does.
                gate = new AiAssistantLaunchGate(owner, () => launches++);
                gate.ServerLayoutSettled("no server layout");
                Assert.Equal(1, launches);
                gate.OpenIfReady("layout loaded");
                Assert.Equal(2, launches);
            }
        }
    }
}
