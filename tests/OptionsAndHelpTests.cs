/*
 * Drives the program's main window and its dialogs on the UI thread to check Tools > Options, the
 * Help and Account menus, support uploads, update checks, Lightspeed login and the command line.
 * The static constructor points the server's global settings and the Lightspeed token URLs at this
 * test server's HTTP port. It also puts a fake xdg-open first on PATH, so every URL the program
 * opens is appended to a log that tests read back by line count. Dialogs are answered by callbacks
 * given to AnswerDialogs, which find controls by name and click buttons by their text. Settings a
 * test changes are put back in finally blocks because saved user settings outlive each test. The
 * last tests build a folder with its own HOME and settings, run EldeLio.exe under mono, and watch
 * its windows with xdotool and import.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using CyleNia.EldeLioGUI;
using Xunit;
using static EldeLio.Tests.AppHarness;

namespace EldeLio.Tests
{
    /// <summary>Tools > Options, the Help and Account links, support upload, updates, Lightspeed mode and the command line.</summary>
    public class OptionsAndHelpTests
    {
        /// <summary>
        /// Folder of the test server's files: global settings, received uploads, update feeds and
        /// the support upload settings are all read or written here.
        /// </summary>
        private static readonly string ServerData = Path.Combine(WorkDirectory, "ServerData");
        /// <summary>
        /// Written only by the fake xdg-open, one URL per line; Opened reads it back.
        /// </summary>
        private static readonly string OpenedLog = Path.Combine(WorkDirectory, "opened.txt");
        /// <summary>
        /// Base URL of this test server, used to rewrite settings and to build the endpoints tests
        /// point the program at.
        /// </summary>
        private static readonly string Http = "http://127.0.0.1:" + Server.HttpPort;

        /// <summary>
        /// Runs once, before the first test of this class touches any of its static members, so
        /// every test sees the rewritten settings and the fake browser.
        /// </summary>
        static OptionsAndHelpTests()
        {
            // The service's global settings name the README server's HTTP port; this server has its own.
            var settings = Path.Combine(ServerData, "global_settings.xml");
            // Rewrites the file in place; when the old URL is not in it, the text is written back
            // unchanged, so a second run has no effect.
            File.WriteAllText(settings, File.ReadAllText(settings).Replace("http://127.0.0.1:9081", Http));
            // These token URLs are set on the type, so every oAuthLightSpeed created later, the
            // program's and the tests' own, asks this server.
            oAuthLightSpeed.RequestTokenUrl = Http + "/lightspeed/request_token";
            oAuthLightSpeed.AccessTokenUrl = Http + "/lightspeed/access_token";
            // A browser that records the URLs it is asked to open.
            var bin = Path.Combine(WorkDirectory, "bin");
            Directory.CreateDirectory(bin);
            // The script appends its first argument to the log instead of opening anything, so URL
            // clicks can be checked without a browser.
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" >> '" + OpenedLog + "'\n");
            // WriteAllText creates a file without the execute bit; waiting for chmod ensures the
            // script can run before any test clicks a link.
            Process.Start("chmod", "+x " + Path.Combine(bin, "xdg-open")).WaitForExit();
            // Prepending puts this folder ahead of the real xdg-open; child processes started
            // later inherit the changed PATH, so their opened URLs land in the same log.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        /// <summary>
        /// Tests need the global settings, which hold the help, account and upload URLs, before
        /// they click anything; the assert fails the test when they never arrive.
        /// </summary>
        private static MainForm Start()
        {
            var mainForm = StartMainForm();
            Assert.True(PumpUntil(() => Field<bool>(mainForm, "_receivedGlobalSettings")));
            return mainForm;
        }

        /// <summary>
        /// A new ConfigSettings on each call, so a test reads what was last saved rather than the
        /// main form's in-memory copy.
        /// </summary>
        private static ConfigSettings Saved() => new ConfigSettings(AppName);

        /// <summary>
        /// Read, change and write back the saved settings, used by finally blocks to put values
        /// back.
        /// </summary>
        private static void Save(Action<ConfigSettings> change)
        {
            var settings = Saved();
            change(settings);
            settings.Save();
        }

        /// <summary>The user settings file (under Mono, without an entry assembly, the settings library's own).</summary>
        private static string SettingsFile => ((Configuration)typeof(ConfigSettings).GetMethod("Open", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null)).FilePath;

        /// <summary>
        /// Extra configuration file in the data folder; Uses writes it for the connection and
        /// Lightspeed tests and restores or deletes it afterwards.
        /// </summary>
        private static string Custom4 => Path.Combine(DataDirectory, "Custom4.xml");

        /// <summary>
        /// Searches all nested controls; Single throws when the name is missing or appears more
        /// than once.
        /// </summary>
        private static T Find<T>(Control form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        /// <summary>
        /// Depth-first list of every descendant, each parent before its children, the root itself
        /// excluded.
        /// </summary>
        private static Control[] All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c))).ToArray();

        /// <summary>
        /// Matches the button text with the &amp; mnemonic marks removed, so "&amp;OK" matches
        /// "OK"; First throws when no button matches.
        /// </summary>
        private static void Click(Form form, string text) => All(form).OfType<Button>().First(b => b.Text.Replace("&", "") == text).PerformClick();

        /// <summary>
        /// Clicks a main menu item found by its control name.
        /// </summary>
        private static void Click(MainForm mainForm, string item) => Menu(mainForm, item).PerformClick();

        /// <summary>A message box's text (Mono keeps it in msgbox_text) or a form's labels.</summary>
        private static string Message(Form form)
        {
            // When the field is absent the form's labels are joined with spaces in control order.
            var field = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            return field != null ? (string)field.GetValue(form) : string.Join(" ", All(form).OfType<Label>().Select(l => l.Text));
        }

        /// <summary>
        /// An empty array before anything has been opened, so counts taken before the first click
        /// start at zero.
        /// </summary>
        private static string[] Opened() => File.Exists(OpenedLog) ? File.ReadAllLines(OpenedLog) : new string[0];

        /// <summary>Runs body with file holding text, then restores the file.</summary>
        private static void Uses(string file, string text, Action body)
        {
            // old stays null when the file did not exist, which tells the finally block to delete
            // the file instead of restoring it.
            var old = File.Exists(file) ? File.ReadAllText(file) : null;
            // Creating the folder lets body use a file in a folder that does not exist yet, such
            // as a new update feed.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
            try
            {
                body();
            }
            finally
            {
                // Runs even when an assertion in body throws, so a failing test leaves the file as
                // it found it.
                if (old == null) File.Delete(file); else File.WriteAllText(file, old);
            }
        }

        /// <summary>Tools > Options, answered by answer.</summary>
        private static void Options(MainForm mainForm, Action<Form> answer)
        {
            // The handler is registered before the menu click so it is in place when the modal
            // dialog opens; other forms are passed over.
            using (AnswerDialogs(form => { if (form is Options) answer(form); }))
                Click(mainForm, "optionsToolStripMenuItem");
        }

        /// <summary>
        /// Sets every Options control, presses OK, and checks both the saved settings and what the
        /// main form and an open chart take from them.
        /// </summary>
        [Fact]
        public void OptionsOkSavesTheChoicesAndMainFormAppliesThem()
        {
            // Kept so the finally block can put the font back for later tests.
            var font = GuiEnvironment.FontSettings;
            try
            {
                RunOnUiThread(() =>
                {
                    var mainForm = Start();
                    var size = mainForm.Size;
                    // A chart open before Options lets the test check that the new order quantity
                    // reaches charts already shown.
                    var chart = new Charts("SPY");
                    chart.Show();
                    string fontName = null;
                    Options(mainForm, form =>
                    {
                        foreach (var box in new[] { "surfing", "csvLogger", "smallConfigWindow", "snapToGrid", "launchAiAssistant" })
                            Find<CheckBox>(form, box).Checked = true;
                        Find<NumericUpDown>(form, "quantity").Value = 250;
                        Find<ComboBox>(form, "layoutBehavior").SelectedItem = ConfigSettings.LayoutBehavior.AskToSave;
                        var fonts = Find<ComboBox>(form, "fonts");
                        // Choosing index 1 when 0 is selected and 0 otherwise always picks a font
                        // other than the current one; with index 3 selected it picks 0.
                        fonts.SelectedIndex = fonts.SelectedIndex == 0 ? 1 : 0;
                        // Read after the change, so it is the name OK must save and apply.
                        fontName = fonts.Text;
                        Click(form, "OK");
                    });
                    // Read back from disk, which shows OK wrote the settings and did not only keep
                    // them in memory.
                    var saved = Saved();
                    Assert.True(saved.SurfingEnabled && saved.CSVLogger && saved.UseSmallConfigWindow && saved.SnapToGrid && saved.LaunchAiAssistantOnStart);
                    Assert.Equal(250m, saved.OEPDefaultOrderQuantity);
                    Assert.Equal(ConfigSettings.LayoutBehavior.AskToSave, saved.Layouts);
                    Assert.Equal(fontName, saved.Fonts.Name);
                    // What MainForm reads back, and the open chart synced with the new quantity.
                    Assert.True(CyleNia.EldeLioGUI.Surfer.SurfManager.Instance().Enabled);
                    Assert.True(GuiEnvironment.CSVLogger && GuiEnvironment.SnapToGrid && GuiEnvironment.GetLaunchAiAssistantOnStart());
                    // Assert.Same shows the default config window factory was switched to the
                    // small one, not merely to an equal one.
                    Assert.Same(SmallConfigWindowWrapper.Factory, ConfigWindowWrapper.DefaultFactory);
                    Assert.True(Field<FormSnapper>(mainForm, "formSnapper1").Enabled);
                    Assert.Equal(fontName, mainForm.Font.Name);
                    // The menus and the top bar follow the font, and the window keeps its size.
                    Assert.All(mainForm.MainMenuStrip.Items.Cast<ToolStripItem>(), item => Assert.Equal(fontName, item.Font.Name));
                    Assert.Equal(size, mainForm.Size);
                    Assert.Equal(250m, chart.DefaultTradeSize);
                    // A change made in a chart is saved and shown in Options, not synced back to the charts.
                    GuiEnvironment.OnDefaultTradeSizeUpdated(300m, "Shares", "Charts");
                    // Two fresh reads, each from the saved file, for the quantity and its unit.
                    Assert.Equal(new object[] { 300m, "Shares" }, new object[] { Saved().OEPDefaultOrderQuantity, Saved().OEPDefaultOrderQuantityUnits });
                    // The main form keeps its Options dialog in a field; its quantity box follows
                    // the chart's value even while closed.
                    Assert.Equal(300m, Find<NumericUpDown>(Field<Options>(mainForm, "_optionsDialog"), "quantity").Value);
                    // The chart keeps 250 because a change from the charts is not sent back to
                    // them.
                    Assert.Equal(250m, chart.DefaultTradeSize);
                });
            }
            finally
            {
                // Restores the font first, then the saved and the runtime values, since saving
                // alone leaves the running state changed.
                GuiEnvironment.FontSettings = font;
                Save(s =>
                {
                    // One chained assignment turns all five options off.
                    s.SurfingEnabled = s.CSVLogger = s.UseSmallConfigWindow = s.SnapToGrid = s.LaunchAiAssistantOnStart = false;
                    s.OEPDefaultOrderQuantity = 100m;
                    s.OEPDefaultOrderQuantityUnits = "";
                    s.Layouts = ConfigSettings.LayoutBehavior.DoNotSave;
                    s.Fonts = null;
                });
                // Runtime state the Save above does not reach, reset to the defaults later tests
                // expect.
                CyleNia.EldeLioGUI.Surfer.SurfManager.Instance().Enabled = GuiEnvironment.CSVLogger = GuiEnvironment.SnapToGrid = false;
                ConfigWindowWrapper.DefaultFactory = TraditionalConfigWindowWrapper.Factory;
            }
        }

        /// <summary>
        /// Opens Options on two named tabs, changes controls, cancels each time, and checks nothing
        /// was kept.
        /// </summary>
        [Fact]
        public void OptionsOpensTheNamedTabShowsTheUpgradeStateAndCancelChangesNothing()
        {
            RunOnUiThread(() =>
            {
                var mainForm = Start();
                var upgradeInfo = Field<UpgradeInfo>(mainForm, "_upgradeInfo");
                // Until the production state is known the upgrade label could show the unknown
                // state and the expected strings would not match.
                Assert.True(PumpUntil(() => upgradeInfo.ProductionState != UpgradeInfo.State.Unknown));
                // Whole text of the settings file, compared at the end to show Cancel wrote
                // nothing.
                var before = File.ReadAllText(SettingsFile);
                // Two entries per dialog shown: tab, checkbox and label on arrival, then the label
                // after the changes.
                var shown = new System.Collections.Generic.List<string>();
                using (AnswerDialogs(form =>
                {
                    // Only the Options dialog is answered; any other form is left alone.
                    if (!(form is Options)) return;
                    // Shown again after a Cancel, the dialog shows the saved state.
                    var state = Find<Label>(form, "upgradeState");
                    // Records the tab shown, whether csvLogger is checked and the upgrade label,
                    // as one space-separated string.
                    shown.Add(Find<TabControl>(form, "tabs").SelectedTab.Text + " " + Find<CheckBox>(form, "csvLogger").Checked + " " + state.Text);
                    // Ticking betaUpgrades changes the upgrade label at once, before OK, which the
                    // second entry records.
                    Find<CheckBox>(form, "csvLogger").Checked = Find<CheckBox>(form, "betaUpgrades").Checked = true;
                    shown.Add(state.Text);
                    Find<NumericUpDown>(form, "quantity").Value = 7;
                    Click(form, "Cancel");
                }))
                {
                    // The second call shows that the first Cancel kept neither the checkbox nor
                    // the upgrade label change.
                    GuiEnvironment.ShowOptionsForm(mainForm, "Font", null);
                    GuiEnvironment.ShowOptionsForm(mainForm, "AI Assistant", null);
                }
                // Expected label texts come from UpgradeInfo itself, so the test does not
                // hard-code them.
                var upToDate = UpgradeInfo.ToString(UpgradeInfo.State.UpToDate);
                var needUpgrade = UpgradeInfo.ToString(UpgradeInfo.State.NeedUpgrade);
                Assert.Equal(new[] { "Font False " + upToDate, needUpgrade, "AI Assistant False " + upToDate, needUpgrade }, shown);
                Assert.Equal(before, File.ReadAllText(SettingsFile));
                // The Cancel left both the runtime CSV logger and the main form's settings object
                // unchanged.
                Assert.False(GuiEnvironment.CSVLogger || Field<ConfigSettings>(mainForm, "_userConfigSettings").ShowBetaUpgrades);
            });
        }

        /// <summary>
        /// Picks a second connection in Options and checks it is saved, used at once, and used by a
        /// later main form.
        /// </summary>
        [Fact]
        public void ConnectionChosenInOptionsIsSavedAndUsedForTheNextStart()
        {
            // Compares with == the factory listed under Backup and the one the connection master
            // is using now.
            Func<MainForm, bool> usesBackup = mainForm => Field<ConnectionHelper>(mainForm, "_connectionHelper").Connections["Backup"]
                == Field<CyleNia.EldeLioData.ConnectionMaster>(mainForm, "_connectionMaster").ConnectionBase.ConnectionFactory;
            // The extra file adds a Backup connection to this server's TCP port; Uses removes it
            // after the test.
            Uses(Custom4, "<CONFIG><CONNECTION TEXT=\"Backup\" HOST_NAME=\"127.0.0.1\" PORT=\"" + Server.TcpPort + "\"/></CONFIG>", () =>
            {
                try
                {
                    RunOnUiThread(() =>
                    {
                        var mainForm = Start();
                        // Connection count before the change, so one new connection can be
                        // detected.
                        var connections = Server.Connections;
                        string[] listed = null;
                        string selected = null;
                        Options(mainForm, form =>
                        {
                            var list = Find<ListBox>(form, "connections");
                            listed = list.Items.Cast<object>().Select(i => i.ToString()).ToArray();
                            selected = list.SelectedItem?.ToString();
                            // Index 1 is Backup, since the list holds Primary then Backup, as
                            // asserted below.
                            list.SelectedIndex = 1;
                            Click(form, "OK");
                        });
                        Assert.Equal(new[] { "Primary", "Backup" }, listed);
                        Assert.Equal("Primary", selected); // in use, though none is saved yet
                        Assert.Equal("Backup", Saved().ConnectionName);
                        Assert.True(usesBackup(mainForm));
                        // Used at once: a new connection through Backup, logged in.
                        Assert.True(PumpUntil(() => Server.Connections == connections + 1 && Field<CyleNia.EldeLioData.ConnectionMaster>(mainForm, "_connectionMaster").LoginManager.AccountStatus == CyleNia.EldeLioData.AccountStatus.Good));
                    });
                    // A new main form reads the saved name and picks Backup without any dialog.
                    RunOnUiThread(() => Assert.True(usesBackup(Start())));
                }
                finally
                {
                    // Clears the saved choice so later tests start on Primary.
                    Save(s => s.ConnectionName = "");
                }
            });
        }

        /// <summary>
        /// Checks the About text, the placement of Contact Support, and the URLs the Help and
        /// Account items open.
        /// </summary>
        [Fact]
        public void HelpAboutContactSupportAndTheLinks()
        {
            RunOnUiThread(() =>
            {
                var mainForm = Start();
                string about = null;
                using (AnswerDialogs(form =>
                {
                    if (!(form is AboutBox)) return;
                    // Message takes the box's labels, joined with spaces.
                    about = Message(form);
                    Click(form, "OK");
                }))
                    Click(mainForm, "aboutToolStripMenuItem");
                // The expected text includes the version of the assembly that defines MainForm.
                Assert.Equal("EldeLio\nVersion " + typeof(MainForm).Assembly.GetName().Version, about);
                // Contact Support: one form, at the bottom right of the main window's screen.
                var help = Menu(mainForm, "helpToolStripMenuItem").DropDownItems.Cast<ToolStripItem>().ToList();
                // Clicked twice: the Single below fails if the second click opened a second form.
                help.Single(i => i.Text == "Co&ntact Support").PerformClick();
                help.Single(i => i.Text == "Co&ntact Support").PerformClick();
                var support = Application.OpenForms.OfType<CyleNia.EldeLioGUI.Support.ContactSupportForm>().Single();
                var area = Screen.FromControl(mainForm).WorkingArea;
                // The form's bottom right corner sits at the working area's bottom right corner.
                Assert.Equal(new System.Drawing.Point(area.Right - support.Width, area.Bottom - support.Height), support.Location);
                // HELP_MENU's links and the Account menu's open their URLs.
                var before = Opened().Length;
                foreach (var item in new[] { help.Single(i => i.Text == "User Guide"), help.Single(i => i.Text == "Videos"),
                    Menu(mainForm, "createAccountToolStripMenuItem"), Menu(mainForm, "activateAccountToolStripMenuItem"), Menu(mainForm, "forgotMyPasswordToolStripMenuItem") })
                {
                    // Waits for each click's URL before the next click, which keeps the log in
                    // click order.
                    var opened = Opened().Length;
                    item.PerformClick();
                    Assert.True(PumpUntil(() => Opened().Length > opened));
                }
                // Five paths under the help server's base URL, in the same order as the five
                // clicks.
                Assert.Equal(new[] { "help/guide", "help/videos", "account/create", "account/activate", "account/forgot-password" }.Select(p => "http://127.0.0.1:9081/" + p),
                    Opened().Skip(before));
            });
        }

        /// <summary>Help > Send Files to Support answered Yes; the caption and text of the box with the result.</summary>
        private static string[] SendFiles(MainForm mainForm)
        {
            // result stays null until the box with the result appears, which ends the wait below.
            string[] result = null;
            using (AnswerDialogs(form =>
            {
                // The confirmation box does not contain the result phrase, so after Yes the
                // handler returns; both the success and the failure captions contain it.
                if (form.Text == "Send Files to Support") Click(form, "Yes");
                if (!form.Text.Contains("Sending Files to Support")) return;
                result = new[] { form.Text, Message(form) };
                Click(form, "OK");
            }))
            {
                Click(mainForm, "sendFilesToSupportToolStripMenuItem");
                // Up to a minute, since the files are zipped and uploaded before the result box
                // appears.
                Assert.True(PumpUntil(() => result != null, 60000));
            }
            return result;
        }

        /// <summary>
        /// Uploads the support zip and checks the stored copy, its result text, and the failure
        /// shown for a bad endpoint.
        /// </summary>
        [Fact]
        public void SendFilesToSupportUploadsTheZipAndShowsTheAnswerOrTheFailure()
        {
            RunOnUiThread(() =>
            {
                var mainForm = Start();
                var result = SendFiles(mainForm);
                // The newest zip by write time is the one this upload just made.
                var zip = new DirectoryInfo(Path.Combine(DataDirectory, "SupportFiles")).GetFiles("SupportFiles*.zip").OrderBy(f => f.LastWriteTime).Last();
                // The server stores the upload under a name prefixed with the user; Single fails
                // if none or more than one match.
                var kept = new DirectoryInfo(Path.Combine(ServerData, "uploads")).GetFiles("*_DEMO_" + zip.Name).Single();
                // The stored file is byte for byte the zip the program made.
                Assert.Equal(File.ReadAllBytes(zip.FullName), File.ReadAllBytes(kept.FullName));
                // The zip includes the support upload log.
                using (var archive = new System.IO.Compression.ZipArchive(kept.OpenRead()))
                    Assert.Contains(archive.Entries, entry => entry.Name == Path.GetFileName(SupportUploadLogger.LogFile));
                Assert.Equal(new[] { "Success Sending Files to Support", "Thank you. Support received " + zip.Name + " (" + zip.Length + " bytes)." }, result);
                // An unreachable endpoint.
                var endpoint = (XmlElement)(XmlNode)CyleNia.XML.XmlHelper.Node(CyleNia.XML.XmlHelper.Node(GuiEnvironment.GlobalSettings, "SUPPORT_UPLOAD"), "SUPPORT_UPLOAD_ENDPOINT");
                var old = endpoint.GetAttribute("TEXT");
                endpoint.SetAttribute("TEXT", "http://127.0.0.1:1/support_upload");
                try
                {
                    result = SendFiles(mainForm);
                    Assert.Equal("Failure Sending Files to Support", result[0]);
                    // The failure box carries a non-empty message.
                    Assert.NotEqual("", result[1]);
                    // An endpoint whose answer is not an upload result.
                    endpoint.SetAttribute("TEXT", Http + "/credentials");
                    Assert.Equal("Failure Sending Files to Support", SendFiles(mainForm)[0]);
                }
                finally
                {
                    // Restores the endpoint even when an assertion fails, since the settings
                    // object stays in use.
                    endpoint.SetAttribute("TEXT", old);
                }
            });
        }

        /// <summary>
        /// Sends a multipart upload directly and checks the server stored exactly the bytes sent.
        /// </summary>
        [Fact]
        public void UploadIsAMultipartBodyTheServerReadsExactlyAndItsResultIsShown()
        {
            RunOnUiThread(() =>
            {
                var mainForm = Start();
                // Bytes that look like line breaks and delimiters arrive unchanged.
                var content = Encoding.ASCII.GetBytes("\r\n--x\n\r\n\r\n-----------------------------1\r\nend\n");
                // UploadFiles returns the server's reply as bytes, decoded below as UTF-8.
                var reply = mainForm.UploadFiles(Http + "/support_upload",
                    new[] { new MainForm.UploadFile { Name = "logfile", Filename = "rule.zip", ContentType = "application/zip", Stream = new MemoryStream(content) } },
                    new System.Collections.Specialized.NameValueCollection { { "secret", "SUPPORT_UPLOAD_SECRET" }, { "username", "rules" } });
                Assert.Contains("<Success>true</Success>", Encoding.UTF8.GetString(reply));
                // The stored name joins the username and the filename sent in the form fields.
                Assert.Equal(content, File.ReadAllBytes(new DirectoryInfo(Path.Combine(ServerData, "uploads")).GetFiles("*_rules_rule.zip").Single().FullName));
                // The service refuses a wrong secret; the program reads that answer as a too-large zip.
                Uses(Path.Combine(ServerData, "support_upload.xml"), "<SUPPORT_UPLOAD SECRET=\"another\"/>", () =>
                {
                    // With a secret the service does not expect, the upload is refused and a
                    // failure box is shown.
                    var result = SendFiles(mainForm);
                    Assert.Equal("Failure Sending Files to Support", result[0]);
                    Assert.StartsWith("Your zip file is too large.", result[1]);
                });
            });
        }

        /// <summary>
        /// Shows Upgrade Now once beta upgrades are chosen, then checks it opens the upgrade URL.
        /// </summary>
        [Fact]
        public void UpgradeNowAppearsForANewerVersionAndOpensTheUpgradeUrl()
        {
            try
            {
                RunOnUiThread(() =>
                {
                    var mainForm = Start();
                    var upgradeInfo = Field<UpgradeInfo>(mainForm, "_upgradeInfo");
                    // Waits for the beta state, on which the item's visibility depends once beta
                    // upgrades are chosen.
                    Assert.True(PumpUntil(() => upgradeInfo.BetaState != UpgradeInfo.State.Unknown));
                    var item = Menu(mainForm, "upgradeNowToolStripMenuItem");
                    // Hidden while beta upgrades are off.
                    Assert.False(item.Available);
                    Options(mainForm, form =>
                    {
                        Find<CheckBox>(form, "betaUpgrades").Checked = true;
                        Click(form, "OK");
                    });
                    // OK with beta upgrades chosen makes the item available at once.
                    Assert.True(item.Available);
                    Assert.Equal("Upgrade Now", item.Text);
                    var before = Opened().Length;
                    item.PerformClick();
                    // Skipping earlier lines keeps a URL opened by another test from satisfying
                    // the wait.
                    Assert.True(PumpUntil(() => Opened().Skip(before).Contains(upgradeInfo.UpgradeUrl)));
                });
            }
            finally
            {
                // Turns beta upgrades off for later tests even if this one fails.
                Save(s => s.ShowBetaUpgrades = false);
            }
        }

        /// <summary>Help > Check for Updates: the update form's text, or null when the program says nothing is newer.</summary>
        private static string CheckForUpdates(MainForm mainForm)
        {
            // null means no box yet; the empty string marks the no-update box and becomes null on
            // return.
            string shown = null;
            using (AnswerDialogs(form =>
            {
                if (form.Name == "UpdateForm") shown = Message(form);
                else if (form.Text == "No update available") shown = "";
                else return;
                // Later closes the update form without updating; the no-update box has only OK.
                Click(form, form.Name == "UpdateForm" ? "Later" : "OK");
            }))
            {
                Click(mainForm, "checkForUpdatesToolStripMenuItem");
                Assert.True(PumpUntil(() => shown != null));
            }
            return shown == "" ? null : shown;
        }

        /// <summary>The MainForms of earlier tests (one process runs them all) stop listening to update checks.</summary>
        private static void ForgetEarlierUpdateChecks()
        {
            // Clearing the private static event drops every handler it holds, so the next Start
            // subscribes its form alone.
            typeof(AutoUpdaterDotNET.AutoUpdater).GetField("CheckForUpdateEvent", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }

        [Fact]
        public void CheckForUpdatesOffersOnlyAFeedVersionNewerThanTheProgram()
        {
            // Called before Start, so only the form this test creates answers the check.
            ForgetEarlierUpdateChecks();
            try
            {
                RunOnUiThread(() =>
                {
                    var mainForm = Start();
                    // With the default feed nothing newer is offered.
                    Assert.Null(CheckForUpdates(mainForm));
                    // Set on the main form's settings object only, not saved, and switched back
                    // below.
                    Field<ConfigSettings>(mainForm, "_userConfigSettings").ShowBetaUpgrades = true;
                    Uses(Path.Combine(ServerData, "update", "beta.xml"), "<item><version>1.1</version><url>" + Http + "/download</url></item>", () =>
                        Assert.Equal("A new version 1.1 is available. You are using version 1.0.0.0.", CheckForUpdates(mainForm)));
                    Field<ConfigSettings>(mainForm, "_userConfigSettings").ShowBetaUpgrades = false;
                    // Development mode makes the check read dev.xml; it is turned off in the
                    // finally block.
                    GuiEnvironment.DevelopmentMode = true;
                    foreach (var version in new[] { "0.9.9.9", "1.0.0.0", "1.0", "1.0.0.1", "2.0" })
                        Uses(Path.Combine(ServerData, "update", "dev.xml"), "<item><version>" + version + "</version><url>" + Http + "/download</url></item>", () =>
                            Assert.Equal(version == "1.0.0.1" || version == "2.0", CheckForUpdates(mainForm) != null));
                });
            }
            finally
            {
                // Development mode is a global flag, so it is turned off even when an assertion
                // fails.
                GuiEnvironment.DevelopmentMode = false;
            }
        }

        /// <summary>
        /// Clears saved Lightspeed credentials and agreements so the login window appears, then
        /// runs body on the UI thread with Lightspeed enabled against this server.
        /// </summary>
        private static void LightspeedMode(Action body)
        {
            // One chained assignment sets all five values to the empty string.
            Save(s => s.LightspeedUserName = s.LightspeedPassword = s.LightspeedAccessToken = s.LightspeedAccessTokenSecret = s.ExchangeAgreements = "");
            Uses(Custom4, "<CONFIG><LIGHTSPEED ENABLED=\"true\"/><EXCHANGES_URL VALUE=\"" + Http + "/exchanges\"/><CREDENTIALS_URL VALUE=\"" + Http + "/credentials\"/></CONFIG>",
                () => RunOnUiThread(body));
        }

        /// <summary>
        /// Logs in through the Lightspeed window, checks agreements and stored credentials, then
        /// requests the credentials again by click, timer and a new token.
        /// </summary>
        [Fact]
        public void LightspeedLoginSignsInChecksTheAgreementsAndRechecksAndStoresTheCredentials()
        {
            LightspeedMode(() =>
            {
                // badLogin stays null until the first answer, which chooses the wrong password
                // then; later answers use the right one.
                string badLogin = null, agreementsAtLogIn = null;
                MainForm mainForm;
                using (AnswerDialogs(form =>
                {
                    if (!(form is LightSpeedLogin)) return;
                    Find<TextBox>(form, "userName").Text = "DEMO";
                    Find<TextBox>(form, "password").Text = badLogin == null ? "wrong" : "DEMO";
                    Click(form, "Log In");
                    // Read right after Log In on the successful try; the empty value expected
                    // below shows the agreements are checked only after the window closes.
                    if (badLogin != null)
                        agreementsAtLogIn = Saved().ExchangeAgreements;
                    // ?? keeps the first attempt's status text once it is set.
                    badLogin = badLogin ?? Find<Label>(form, "status").Text;
                }))
                    mainForm = StartMainForm();
                Assert.Equal("Lightspeed login failed", badLogin);
                // Logged in, and the agreements checked, only once the window has closed: an exit from inside
                // its loop would not end the program under Mono.
                Assert.Equal("", agreementsAtLogIn);
                Assert.Equal("DEMO", Saved().LightspeedUserName);
                Assert.NotEqual("", Saved().LightspeedAccessToken);
                // Agreements for the user are stored as "1" after the check.
                Assert.Equal("1", Saved().ExchangeAgreements);
                var agreement = Menu(mainForm, "exchangeAgreementToolStripMenuItem");
                Assert.True(agreement.Available);
                agreement.PerformClick();
                // The agreement URL carries the logged-in username.
                Assert.True(PumpUntil(() => Opened().Contains("http://127.0.0.1:9081/exchange_agreement?username=DEMO")));
                // The Lightspeed timer runs once logged in, which the tick call below relies on.
                Assert.True(Field<System.Windows.Forms.Timer>(mainForm, "timerLightspeed").Enabled);
                Assert.True(PumpUntil(() => Menu(mainForm, "accountStatusToolStripMenuItem").ForeColor == System.Drawing.Color.Green));
                // The tick panel's double click and the timer ask for the credentials again and store them.
                mainForm.TestRidUserPass();
                // No real mouse is available, so the protected handler is called by reflection
                // with a two-click event.
                typeof(Control).GetMethod("OnMouseDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(Field<TickPanel>(mainForm, "tickPanel"), new object[] { new MouseEventArgs(MouseButtons.Left, 2, 1, 1, 0) });
                // After the double click, the saved password reads the one returned for the user.
                Assert.Equal("DEMO", Saved().LightspeedPassword);
                mainForm.TestRidUserPass();
                // Calls the private tick handler at once instead of waiting for the timer.
                typeof(MainForm).GetMethod("timerLightspeed_Tick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(mainForm, new object[] { null, EventArgs.Empty });
                Assert.Equal("DEMO", Saved().LightspeedUserName);
                // The credentials reply names the user, the token and the password; an invalid one changes nothing.
                var oauth = new oAuthLightSpeed();
                oauth.getRequestToken();
                Assert.True(oauth.getAccessToken("alice", "alice1"));
                // A token with the wrong secret is refused, and the saved user stays unchanged.
                Assert.False(mainForm.requestCredentials(new oAuthLightSpeed { Token = oauth.Token, TokenSecret = "forged" }, false));
                Assert.Equal("DEMO", Saved().LightspeedUserName);
                // The valid token's reply is saved: username, password, token and secret, checked
                // below in that order.
                Assert.True(mainForm.requestCredentials(oauth, false));
                var saved = Saved();
                Assert.Equal(new[] { "alice", "alice1", oauth.Token, oauth.TokenSecret },
                    new[] { saved.LightspeedUserName, saved.LightspeedPassword, saved.LightspeedAccessToken, saved.LightspeedAccessTokenSecret });
            });
        }

        /// <summary>
        /// A folder to run EldeLio.exe in as a user does: Common.xml, an application XML naming a closed port,
        /// child.xml naming this server (changed by config), and the user settings file.
        /// </summary>
        private static string ChildFolder(string name, Action<XmlElement> config, Action<ConfigSettings> settings)
        {
            // Each name gets its own folder, its own settings and its own data.
            var dir = Path.Combine(WorkDirectory, name);
            // tmp becomes the child's TMPDIR in RunChild.
            Directory.CreateDirectory(Path.Combine(dir, "tmp"));
            File.Copy(Path.Combine(WorkDirectory, "Common.xml"), Path.Combine(dir, "Common.xml"), true);
            var app = new XmlDocument();
            app.Load(Path.Combine(WorkDirectory, "EldeLio.xml"));
            Func<string, XmlElement> node = n => (XmlElement)app.DocumentElement[n];
            // EldeLio.xml is saved with a wrong name and a closed port, so a window titled with
            // the folder's name shows child.xml was read.
            node("APP_NAME").SetAttribute("TEXT", "Wrong App");
            node("CONNECTION").SetAttribute("PORT", "1");
            app.Save(Path.Combine(dir, "EldeLio.xml"));
            // The same document, now naming the child and this server, is saved as child.xml after
            // config has changed it.
            node("APP_NAME").SetAttribute("TEXT", name);
            node("APP_NAME").SetAttribute("INTERNAL", name);
            node("CONNECTION").SetAttribute("PORT", Server.TcpPort.ToString());
            config(app.DocumentElement);
            app.Save(Path.Combine(dir, "child.xml"));
            // Saved user settings log the child in as DEMO without saving layouts; settings may
            // change them before saving.
            var saved = new ConfigSettings(name) { Username = "DEMO", Password = "DEMO", Layouts = ConfigSettings.LayoutBehavior.DoNotSave };
            settings(saved);
            // The save writes the shared settings file, which is then copied to where the child
            // looks for it.
            saved.Save();
            // The folder must exist before the copy below.
            Directory.CreateDirectory(Path.GetDirectoryName(UserConfig(dir)));
            // Copied again while another writer has the shared settings file half written.
            for (var tries = 0; tries < 20 && !(File.Exists(UserConfig(dir)) && File.ReadAllText(UserConfig(dir)).Contains("</configuration>")); tries++)
            {
                // Waits 0, 100, up to 1900 ms between tries, about 19 seconds in all; the loop
                // stops copying once the copy ends with the closing tag, and gives up silently
                // after twenty tries.
                Thread.Sleep(tries * 100);
                // Overwrites any half-written copy from an earlier try.
                File.Copy(SettingsFile, UserConfig(dir), true);
            }
            return dir;
        }

        /// <summary>Mono keeps an entry assembly's user settings in &lt;product&gt;_evidencehere/1.0.0.0 of the local data folder.</summary>
        private static string UserConfig(string dir) => Path.Combine(dir, "home", ".local", "share",
            typeof(MainForm).Assembly.GetCustomAttribute<AssemblyProductAttribute>().Product + "_evidencehere", "1.0.0.0", "user.config");

        /// <summary>
        /// Starts EldeLio.exe under mono in dir with HOME, data and temp folders inside dir, so the
        /// run touches no files of the user running the tests.
        /// </summary>
        private static Process RunChild(string dir, params string[] args)
        {
            // EldeLio.exe is looked for beside the assembly that defines MainForm.
            var exe = Path.Combine(Path.GetDirectoryName(new Uri(typeof(MainForm).Assembly.CodeBase).LocalPath), "EldeLio.exe");
            // Arguments are joined with spaces and not quoted, so each one must contain no spaces.
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args)) { WorkingDirectory = dir, UseShellExecute = false };
            // With HOME and XDG_DATA_HOME inside dir, the child reads the settings file UserConfig
            // names.
            start.EnvironmentVariables["HOME"] = Path.Combine(dir, "home");
            start.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(dir, "home", ".local", "share");
            start.EnvironmentVariables["TMPDIR"] = Path.Combine(dir, "tmp");
            // Asks Mono to map path case and separators, so paths written for Windows resolve.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(start);
        }

        /// <summary>
        /// Runs a command and returns its standard output, trimmed.
        /// </summary>
        private static string Output(string file, string args)
        {
            using (var process = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                // Reading all output before WaitForExit keeps a full pipe from blocking the child.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output.Trim();
            }
        }

        /// <summary>The id of the first window whose title matches the pattern, waiting up to 30 s; null when none shows.</summary>
        private static string Window(string pattern)
        {
            // found keeps the last search result when SpinUntil times out, so an empty string
            // there becomes null.
            string found = null;
            // xdotool prints one window id per line; only the first is taken.
            SpinWait.SpinUntil(() => (found = Output("xdotool", "search --name \"" + pattern + "\"").Split('\n')[0]) != "", 30000);
            return found == "" ? null : found;
        }

        /// <summary>
        /// Starts the child with a missing XML file, the flags and child.xml, then checks its
        /// title, menu colour and log.
        /// </summary>
        [Fact]
        public void CommandLineFlagsAndXmlFileReachTheProgram()
        {
            // No changes to child.xml or the saved settings.
            var dir = ChildFolder("EldeLioChildFlags", app => { }, settings => { });
            // A missing XML file first: the arguments after it are still read.
            var child = RunChild(dir, "missing.xml", "DEVELOPMENT_MODE", "SKIP_INSTANCE_CHECK", "CEFSHARP_DISABLEGPU", "CEFSHARP_DISABLED", "CEFSHARP_VERBOSELOGGING", "CEFSHARP_CLEAN", "child.xml");
            // The child keeps running, so finally kills it whatever the outcome.
            try
            {
                // child.xml's name and server, not the application XML's; the development mode title and tinted menu.
                var window = Window("^EldeLioChildFlags \\[Dev Mode");
                Assert.NotNull(window);
                // import prints the colours of a one-pixel-high strip of the window as text; the
                // development tint must appear among them.
                Assert.True(SpinWait.SpinUntil(() => Output("import", "-window " + window + " -crop 600x1+0+8 txt:-").Contains("MistyRose"), 15000));
                // The run's own log in the data folder's robotlogs, from its first line on.
                var log = File.ReadAllText(Directory.GetFiles(Path.Combine(dir, "home", "EldeLioChildFlags", "robotlogs"), "SupportUploadLog_*.txt").Single());
                // The log's first line ends with the program's opening message, so the log starts
                // with this run.
                Assert.EndsWith("Program.Main — creating MainForm...", log.Split('\n')[0].TrimEnd());
                Assert.Contains("InitializeChromium (DisableGPU=True, Disabled=True)", log);
                Assert.Contains("flag detected: CEFSHARP_VERBOSELOGGING", log);
                Assert.Contains("flag detected: CEFSHARP_CLEAN", log);
            }
            finally
            {
                // Killed since the program runs until closed.
                child.Kill();
            }
        }

        /// <summary>
        /// Starts the child with a broken settings file, answers the question, and checks the file
        /// is gone and the login window shows.
        /// </summary>
        [Fact]
        public void CorruptUserSettingsAreDeletedAfterYesAndTheProgramStartsWithDefaults()
        {
            // The login window's title names this run.
            var dir = ChildFolder("EldeLioChildCorrupt", app => app["LOGIN_WINDOW"]["PHRASES"].InnerXml += "<TITLE TEXT=\"Login EldeLioChildCorrupt\"/>", settings => { });
            // Overwrites the copied settings with truncated XML.
            File.WriteAllText(UserConfig(dir), "<configuration><userSettings>broken");
            var child = RunChild(dir, "child.xml");
            try
            {
                // Waits up to 30 s for the question about the settings.
                var question = Window("^Corrupt user settings!$");
                Assert.NotNull(question);
                // Return answers the question; the checks below show the file was deleted.
                Output("xdotool", "key --window " + question + " Return");
                // No saved user any more: the login window asks for one.
                Assert.NotNull(Window("^Login EldeLioChildCorrupt$"));
                // The broken file was deleted, not repaired.
                Assert.False(File.Exists(UserConfig(dir)));
            }
            finally
            {
                child.Kill();
            }
        }

        /// <summary>
        /// Starts the child as a Lightspeed user with no signed agreements and checks the popup,
        /// the exit and the opened agreement URL.
        /// </summary>
        [Fact]
        public void LightspeedUnsignedAgreementsShowThePopupAndCloseTheProgram()
        {
            // A valid token for bob from this server, saved into the child's settings below.
            var oauth = new oAuthLightSpeed();
            oauth.getRequestToken();
            Assert.True(oauth.getAccessToken("bob", "bob1"));
            // bob has signed no exchange agreement (exchanges.xml).
            var dir = ChildFolder("EldeLioChildAgreements", app =>
            {
                ((XmlElement)app["LIGHTSPEED"]).SetAttribute("ENABLED", "true");
                ((XmlElement)app["EXCHANGES_URL"]).SetAttribute("VALUE", Http + "/exchanges");
                ((XmlElement)app["CREDENTIALS_URL"]).SetAttribute("VALUE", Http + "/credentials");
            }, settings =>
            {
                // Only the username, token and secret are saved; the password stays at its
                // default.
                settings.LightspeedUserName = "bob";
                settings.LightspeedAccessToken = oauth.Token;
                settings.LightspeedAccessTokenSecret = oauth.TokenSecret;
            });
            // The child inherits PATH, so URLs it opens reach the same log.
            var child = RunChild(dir, "child.xml");
            try
            {
                // Waits up to 30 s for the popup.
                var popup = Window("^Exchange Agreements$");
                Assert.NotNull(popup);
                // Return closes the popup, after which the program is expected to exit.
                Output("xdotool", "key --window " + popup + " Return");
                // The child must exit on its own within 15 s.
                Assert.True(child.WaitForExit(15000));
                // The agreement URL carries the child's Lightspeed username.
                Assert.Contains("http://127.0.0.1:9081/exchange_agreement?username=bob", Opened());
            }
            finally
            {
                // Killed only when it did not exit on its own.
                if (!child.HasExited) child.Kill();
            }
        }
    }
}
