/*
 * Drives the real MainForm end to end against the harness's in-process server. Each test runs its
 * body in RunOnUiThread, saves credentials through SaveSettings or StartMainForm, and then pumps
 * the message loop with PumpUntil until one of several things reaches the expected state: the
 * status menu item, a menu, a GuiEnvironment static or a server counter. AnswerDialogs timers
 * answer modal dialogs, and each timer's using block bounds how long it keeps answering. The tests
 * share process-wide state (GuiEnvironment statics, the server's data folder, its counters and
 * events), so tests reset what they depend on before starting and put back what they change in
 * finally blocks. The harness's assembly attribute keeps them from running in parallel. Private
 * members of MainForm are reached by reflection through Field and Menu, so renaming those fields
 * breaks these tests at run time rather than at compile time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CyleNia.EldeLioData;
using CyleNia.EldeLioGUI;
using CyleNia.EldeLioGUI.LimitAlerts;
using Xunit;
using static EldeLio.Tests.AppHarness;

namespace EldeLio.Tests
{
    // Login and what the service sends, through MainForm and the in-process stand-in server.
    public class ConnectionTests
    {
        /// <summary>
        /// The folder the harness's server was built on; WithServerFile edits files here, and the
        /// Custom4 test builds a second server on the same folder.
        /// </summary>
        private static string ServerData => Path.Combine(WorkDirectory, "ServerData");

        // After a modal dialog Mono reports no message loop and MainForm's closing would end the process
        // (Environment.Exit): such a window is left to the harness to dispose.
        private static void Close(MainForm mainForm)
        {
            // When this returns early the form stays open, and the finally in RunOnUiThread
            // disposes it with every other open form.
            if (!Application.MessageLoop)
                return;
            mainForm.Close();
            // The result is ignored: a form that is neither hidden nor disposed within PumpUntil's
            // 15 s default is still disposed by the harness.
            PumpUntil(() => mainForm.IsDisposed || !mainForm.Visible);
        }

        /// <summary>
        /// Its Text and ForeColor are what the tests read as the account status, for example
        /// "Connected as DEMO" in green.
        /// </summary>
        private static ToolStripMenuItem Status(MainForm mainForm) => Menu(mainForm, "accountStatusToolStripMenuItem");

        private static void WaitForStatus(MainForm mainForm, string text)
        {
            // The failure message carries the status last seen, so a timeout shows where the login
            // got stuck.
            Assert.True(PumpUntil(() => Status(mainForm).Text == text), "status: " + Status(mainForm).Text);
        }

        /// <summary>
        /// Depth-first walk in which each control is followed by its own descendants, so the order
        /// follows each Controls collection; LogIn relies on that order.
        /// </summary>
        private static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        private static void LogIn(Form loginWindow, string user, string password)
        {
            // Assumes the first TextBox of the walk takes the user name, the second the password
            // and the first Button submits; reordering the login window's controls breaks every
            // test that logs in here.
            List<TextBox> boxes = All(loginWindow).OfType<TextBox>().ToList();
            boxes[0].Text = user;
            boxes[1].Text = password;
            All(loginWindow).OfType<Button>().First().PerformClick();
        }

        private static void WithServerFile(string file, string text, Action body)
        {
            // ReadAllText throws for a missing file, so only files that already exist in the
            // server data can be swapped; the saved text is written back in the finally whatever
            // body does.
            string path = Path.Combine(ServerData, file), saved = File.ReadAllText(path);
            try
            {
                // Deleting first means a null text leaves the file absent while body runs, which
                // is how the settings test gives the server nothing to answer.
                File.Delete(path);
                if (text != null)
                    File.WriteAllText(path, text);
                body();
            }
            finally
            {
                File.WriteAllText(path, saved);
            }
        }

        /// <summary>
        /// The title and the disabled cloud save item are asserted before Show, so they must
        /// already be set by the constructor.
        /// </summary>
        [Fact]
        public void SavedCredentialsLogInAndTheDemoLoginMarksTheTitle()
        {
            RunOnUiThread(() =>
            {
                SaveSettings("DEMO", "DEMO");
                var mainForm = new MainForm();
                // Attached as StartMainForm does, so exceptions on the UI thread reach the form's
                // handler as under Program.Main.
                Application.ThreadException += mainForm.UnhandledThreadExceptionHandler;
                Assert.Equal("EldeLio - Demo Mode (delayed data)", mainForm.Text);
                Assert.False(Menu(mainForm, "saveToCloudToolStripMenuItem").Enabled);
                mainForm.Show();
                WaitForStatus(mainForm, "Connected as DEMO");
                Assert.Equal(Color.Green, Status(mainForm).ForeColor);
                Close(mainForm);
            });
        }

        [Fact]
        public void WithoutSavedCredentialsTheLoginWindowAsks()
        {
            RunOnUiThread(() =>
            {
                // Counts every round in which a visible modal form is answered; it is checked only
                // after the timer is disposed, so no later tick can change it.
                int asked = 0;
                MainForm mainForm;
                using (AnswerDialogs(form =>
                {
                    asked++;
                    LogIn(form, "DEMO", "DEMO");
                }))
                {
                    // With empty saved credentials the login window is the only way in, and
                    // exactly one answer must be enough.
                    mainForm = StartMainForm("", "");
                    WaitForStatus(mainForm, "Connected as DEMO");
                }
                Assert.Equal(1, asked);
                // A new ConfigSettings reads the saved settings back, proving the name typed in
                // the login window was stored.
                Assert.Equal("DEMO", new ConfigSettings(AppName).Username);
                Close(mainForm);
            });
        }

        // The login window comes again with the error until the login succeeds (the settings requests sent
        // meanwhile wait for it; only the latest, not cancelled, is answered) or it is closed with X.
        [Fact]
        public void BadCredentialsShowTheLoginWindowAgainUntilGoodOrClosed()
        {
            RunOnUiThread(() =>
            {
                var errors = new List<string>();
                bool covered = false;
                // MaxValue marks "not yet shown"; the first tick that sees the login window stamps
                // the time.
                DateTime firstShown = DateTime.MaxValue;
                int settingsBefore = GuiEnvironment.GlobalSettings.Count;
                MainForm mainForm;
                using (AnswerDialogs(form =>
                {
                    var login = (LoginWindow)form;
                    if (firstShown == DateTime.MaxValue)
                        firstShown = DateTime.Now;
                    // Leaving the window unanswered for 2.5 s lets settings requests pile up
                    // behind the pending login, which the GlobalSettings count below checks.
                    if (DateTime.Now < firstShown.AddSeconds(2.5))
                        return; // the settings timer asks again meanwhile
                    // Trace: the saved DEMO/wrong gives "Wrong password"; the answer "" / "x"
                    // gives "Unknown user name"; the third round's DEMO/DEMO connects.
                    errors.Add(login.ErrorMessage);
                    // Any visible TopMost form while the login window waits could hide it from the
                    // user; the test requires there never is one.
                    covered |= Application.OpenForms.Cast<Form>().Any(f => f.TopMost && f.Visible); // the splash, say
                    // errors already holds this round's message, so Count is 1 only in the first
                    // answered round.
                    if (errors.Count == 1)
                        LogIn(form, "", "x"); // an empty username is asked for like any other
                    else
                        LogIn(form, "DEMO", "DEMO");
                }))
                {
                    mainForm = StartMainForm("DEMO", "wrong");
                    WaitForStatus(mainForm, "Connected as DEMO");
                }
                Assert.Equal(new[] { "Wrong password", "Unknown user name" }, errors);
                Assert.False(covered);
                // After the login the queued requests must have produced at least one new entry.
                Assert.True(PumpUntil(() => GuiEnvironment.GlobalSettings.Count > settingsBefore));
                // A plain 0.5 s pump with its result ignored, giving late answers time to arrive
                // before the count is checked.
                PumpUntil(() => false, 500);
                // One or two additions are accepted; one per request sent during the wait would
                // exceed that.
                Assert.InRange(GuiEnvironment.GlobalSettings.Count - settingsBefore, 1, 2);
                Close(mainForm);

                // Second run: closing the login window with X must end the asking, leaving the
                // status red at "Wrong password" and the window shown once within the following
                // second.
                int shown = 0;
                using (AnswerDialogs(form =>
                {
                    shown++;
                    form.Close();
                }))
                {
                    mainForm = StartMainForm("DEMO", "wrong");
                    WaitForStatus(mainForm, "Wrong password");
                    PumpUntil(() => false, 1000);
                    Assert.Equal(1, shown);
                    Assert.Equal(Color.Red, Status(mainForm).ForeColor);
                    // Still answering: the settings timer may ask for the login again while the window closes.
                    Close(mainForm);
                }
            });
        }

        [Fact]
        public void AnExpiredAccountSaysSoAndAPaidOneShowsItsDaysLeft()
        {
            RunOnUiThread(() =>
            {
                var messages = new List<string>();
                MainForm mainForm;
                using (AnswerDialogs(form =>
                {
                    messages.Add(form.Text);
                    // Setting DialogResult on a modal form closes it, so each message box is
                    // dismissed as soon as it is seen.
                    form.DialogResult = DialogResult.Cancel;
                }))
                {
                    // The assertions expect the server data to hold this account as expired.
                    mainForm = StartMainForm("alice", "alice1");
                    WaitForStatus(mainForm, "Account expired");
                    // Waits up to 2 s for the message box that follows the status; the assertion
                    // after the using requires exactly one dialog, titled "Account expired".
                    PumpUntil(() => messages.Count > 0, 2000);
                }
                Assert.Equal(new[] { "Account expired" }, messages);
                Assert.Equal(Color.Red, Status(mainForm).ForeColor);
                // The expiration item is hidden while the account is expired.
                Assert.False(Menu(mainForm, "accountExpirationToolStripMenuItem").Available);
                // The first form is kept open and still reacts when the same user logs in again
                // from a second form.
                MainForm expired = mainForm;

                // With an expiry 10 days ahead the second form's menu must read "10 days";
                // MarkUnpaid in the finally restores the account for later tests.
                Server.MarkPaid("alice", DateTime.Now.AddDays(10));
                try
                {
                    mainForm = StartMainForm("alice", "alice1");
                    WaitForStatus(mainForm, "Connected as alice");
                    ToolStripMenuItem expiry = Menu(mainForm, "accountExpirationToolStripMenuItem");
                    Assert.Equal("Your account expires in 10 days", expiry.Text);
                    Assert.True(expiry.Available);
                    // The first form's status changes once the second session logs in as the same
                    // user; neither form is closed here, so the harness disposes both.
                    WaitForStatus(expired, "alice is already connected elsewhere");
                }
                finally
                {
                    Server.MarkUnpaid("alice");
                }
            });
        }

        [Fact]
        public void ResetConnectionReconnectsAndTheStatusComesBack()
        {
            RunOnUiThread(() =>
            {
                // Cleared so the wait below sees the manager created for this form, not one left
                // over from an earlier test.
                GuiEnvironment.LimitAlertsMessageManager = null;
                var mainForm = StartMainForm("DEMO", "DEMO");
                WaitForStatus(mainForm, "Connected as DEMO");
                Assert.True(PumpUntil(() => GuiEnvironment.LimitAlertsMessageManager?.IsListening == true));
                // Taken before the reset, so the test requires the same LoginManager object to
                // reach Good on the new connection.
                LoginManager loginManager = Field<ConnectionMaster>(mainForm, "_connectionMaster").LoginManager;
                // The wait below needs exactly one more server connection than this count: the
                // reset must reconnect once.
                int connections = Server.Connections;
                var shown = new List<string>();
                // Distinct at the check keeps first occurrences in order, so texts may repeat, but
                // the first change must be "Please wait..." and no other text may appear.
                Status(mainForm).TextChanged += (s, e) => shown.Add(Status(mainForm).Text);
                Menu(mainForm, "resetConnectionToolStripMenuItem").PerformClick();
                Assert.True(PumpUntil(() => Server.Connections == connections + 1 && loginManager.AccountStatus == AccountStatus.Good));
                WaitForStatus(mainForm, "Connected as DEMO");
                Assert.Equal(new[] { "Please wait...", "Connected as DEMO" }, shown.Distinct());
                // The status handler listens for limit alerts again on the new connection.
                Server.SendLimitAlert("DEMO", "alert", "<ALERT SYMBOL=\"IWM\" PRICE=\"201.5\"/>");
                Assert.True(PumpUntil(() => Application.OpenForms.OfType<LimitAlertsForm>().Any(f => f.Box.Text.Contains("201.5"))));
                Close(mainForm);
            });
        }

        // A failed (null) answer is asked again at once.
        [Fact]
        public void GlobalSettingsAreAskedForUntilAnsweredAndApplied()
        {
            RunOnUiThread(() =>
            {
                int asked = 0;
                // Counts only the settings requests the server receives; the handler is removed in
                // the finally because Server is shared by all tests.
                Action<string, string> count = (command, subcommand) => { if (subcommand == "get_eldelio_settings") asked++; };
                Server.Received += count;
                // Cleared so the later wait needs an answer from this run.
                GuiEnvironment.ReceivedGlobalSettings = false;
                MainForm mainForm = null;
                try
                {
                    WithServerFile("global_settings.xml", null, () =>
                    {
                        mainForm = StartMainForm("DEMO", "DEMO");
                        // At least 20 requests within 1.5 s means a retry every 75 ms or less on
                        // average, which a slow periodic timer would not reach.
                        Assert.True(PumpUntil(() => asked >= 20, 1500), "asked " + asked);
                        Assert.False(GuiEnvironment.ReceivedGlobalSettings);
                    });
                }
                finally
                {
                    Server.Received -= count;
                }
                // Once WithServerFile has restored the file, the next request is answered and the
                // flag set.
                Assert.True(PumpUntil(() => GuiEnvironment.ReceivedGlobalSettings));
                // Effects of the applied settings: the language menu appears and the GPT help
                // items come first in their menus.
                Assert.True(PumpUntil(() => Menu(mainForm, "languageToolStripMenuItem").Available));
                Assert.Same(Menu(mainForm, "newGPTHelpStripMenuItem"), Menu(mainForm, "helpToolStripMenuItem").DropDownItems[0]);
                Assert.Same(Menu(mainForm, "newGPTHelpToolStripMenuItem"), Menu(mainForm, "newToolStripMenuItem").DropDownItems[0]);
                Assert.Equal("New alert", GuiEnvironment.DefaultAlertTemplate);
                Assert.Equal("Price alert", GuiEnvironment.PriceAlertAlertTemplate);
                Close(mainForm);
            });
        }

        // Custom4.xml's GLOBAL_SETTINGS win; its CONNECTION_REPLACEMENT moves the connection, once.
        [Fact]
        public void Custom4GlobalSettingsOverrideAndReplaceTheConnection()
        {
            // Written into the application's data folder (the Personal folder plus AppName), where
            // the program looks for Custom4.xml.
            string custom4 = Path.Combine(DataDirectory, "Custom4.xml");
            // A second server on the same data, disposed by the using after the UI thread has
            // ended.
            using (var other = new StandInServer.Server(ServerData, -1, -1))
            {
                other.Start();
                RunOnUiThread(() =>
                {
                    Directory.CreateDirectory(DataDirectory);
                    // Overrides only the default alert template, and offers a replacement for the
                    // connection named "Primary" that points at the second server's port.
                    File.WriteAllText(custom4, "<CONFIG><GLOBAL_SETTINGS><ALERT_TTS_TEMPLATES><DEFAULT_ALERT_TEMPLATE VALUE=\"Custom alert\"/></ALERT_TTS_TEMPLATES>"
                        + "<CONNECTION><CONNECTION_REPLACEMENT TEXT=\"Primary\" HOST_NAME=\"127.0.0.1\" PORT=\"" + other.TcpPort + "\"/></CONNECTION></GLOBAL_SETTINGS></CONFIG>");
                    ConfigSettings settings = SaveSettings("DEMO", "DEMO");
                    // The saved connection name matches the replacement's TEXT, which is what
                    // makes it apply.
                    settings.ConnectionName = "Primary";
                    settings.Save();
                    try
                    {
                        var mainForm = StartMainForm("DEMO", "DEMO");
                        Assert.True(PumpUntil(() => other.Connections > 0));
                        LoginManager loginManager = Field<ConnectionMaster>(mainForm, "_connectionMaster").LoginManager;
                        Assert.True(PumpUntil(() => loginManager.AccountStatus == AccountStatus.Good));
                        Assert.Equal("Custom alert", GuiEnvironment.DefaultAlertTemplate);
                        // The price alert template is not in Custom4.xml, so it still comes from
                        // the server's global settings.
                        Assert.Equal("Price alert", GuiEnvironment.PriceAlertAlertTemplate);
                        // After a further 0.5 s neither server may have seen a new connection: the
                        // move happens once and does not bounce back.
                        int connections = Server.Connections;
                        PumpUntil(() => false, 500);
                        Assert.Equal(1, other.Connections);
                        Assert.Equal(connections, Server.Connections);
                        Assert.Equal("Connected as DEMO", Status(mainForm).Text);
                        Close(mainForm);
                    }
                    finally
                    {
                        File.Delete(custom4);
                        // Cleared so later tests do not inherit "Custom alert"; the saved
                        // connection name is emptied for the same reason.
                        GuiEnvironment.GlobalSettings.Clear();
                        settings.ConnectionName = "";
                        settings.Save();
                    }
                });
            }
        }

        [Fact]
        public void AuthorizationsSetTheWhiteLabelAndRunTheCallbacksOfChangedServices()
        {
            // Filled on the UI thread and read after RunOnUiThread has joined it.
            var titles = new List<string>();
            var realtime = new List<bool>();
            var oddsMaker = new List<bool>();
            // Each callback is keyed by service name and records whether its service was on at the
            // time it ran.
            GuiEnvironment.AuthorizationsCode["REALTIME"] = () => realtime.Add(GuiEnvironment.Authorizations.TryGetValue("REALTIME", out bool on) && on);
            GuiEnvironment.AuthorizationsCode["ODDSMAKER"] = () => oddsMaker.Add(GuiEnvironment.Authorizations.TryGetValue("ODDSMAKER", out bool on) && on);
            try
            {
                // REALTIME is granted to every user ("*") and ODDSMAKER only to the second
                // account, so DEMO ends with REALTIME on and ODDSMAKER off.
                WithServerFile("authorizations.xml", "<AUTHORIZATIONS WHITE_LABEL=\"SPC\"><SERVICE NAME=\"REALTIME\" USERS=\"*\"/><SERVICE NAME=\"ODDSMAKER\" USERS=\"alice\"/></AUTHORIZATIONS>", () =>
                    RunOnUiThread(() =>
                    {
                        SaveSettings("DEMO", "DEMO");
                        var mainForm = new MainForm();
                        // Every title is recorded because the sponsored title may be replaced
                        // later; one matching title is enough.
                        mainForm.TextChanged += (sender, e) => titles.Add(mainForm.Text);
                        mainForm.Show();
                        Assert.True(PumpUntil(() => realtime.Contains(true)));
                        Assert.True(GuiEnvironment.Authorizations["REALTIME"]);
                        Assert.False(GuiEnvironment.Authorizations["ODDSMAKER"]);
                        // The ODDSMAKER callback may run, but it must never see the service on.
                        Assert.DoesNotContain(true, oddsMaker);
                        Assert.True(GuiEnvironment.SPC);
                        Assert.Contains(titles, title => title.EndsWith(" Sponsored by Northwind Brokerage"));
                        Close(mainForm);
                    }));
            }
            finally
            {
                GuiEnvironment.AuthorizationsCode.Remove("REALTIME");
                GuiEnvironment.AuthorizationsCode.Remove("ODDSMAKER");
                // GuiEnvironment.SPC is static, so it is reset here for later tests.
                GuiEnvironment.SPC = false;
            }
        }

        [Fact]
        public void UserChannelsAndTheirImagesAreLoaded()
        {
            RunOnUiThread(() =>
            {
                // Both are reset so the wait below needs this run's complete list.
                GuiEnvironment.UserChannelList.Clear();
                GuiEnvironment.UserChannelListUpdateComplete = false;
                var mainForm = StartMainForm("DEMO", "DEMO");
                Assert.True(PumpUntil(() => GuiEnvironment.UserChannelListUpdateComplete));
                // The order of the names is the order the server data gives them.
                Assert.Equal(new[] { "Morning Movers", "Gap Watch", "Momentum", "Reversals", "Closing Bell" },
                    GuiEnvironment.UserChannelList.Select(channel => channel.Description.Attributes["NAME"].Value));
                Assert.All(GuiEnvironment.UserChannelList, channel => Assert.Equal(new Size(16, 16), channel.baseImage.Size));
                Close(mainForm);
            });
        }

        // The data's PRODUCTION_VERSION equals IVERSION and its BETA_VERSION is above it.
        [Fact]
        public void UpgradeNowAppearsWhenTheServerHasANewerVersion()
        {
            RunOnUiThread(() =>
            {
                // Beta upgrades on: the beta version in the data is above the program's own, so
                // the item must appear in green.
                ConfigSettings settings = SaveSettings("DEMO", "DEMO");
                settings.ShowBetaUpgrades = true;
                settings.Save();
                var mainForm = new MainForm();
                mainForm.Show();
                ToolStripMenuItem upgradeNow = Menu(mainForm, "upgradeNowToolStripMenuItem");
                Assert.True(PumpUntil(() => upgradeNow.Available));
                Assert.Equal(Color.Green, upgradeNow.ForeColor);
                Assert.Equal("Upgrade Now", upgradeNow.Text);
                Close(mainForm);

                // Beta upgrades off: the production version equals the program's, so the state is
                // UpToDate and the item stays hidden.
                settings.ShowBetaUpgrades = false;
                settings.Save();
                mainForm = StartMainForm("DEMO", "DEMO");
                UpgradeInfo upgradeInfo = Field<UpgradeInfo>(mainForm, "_upgradeInfo");
                upgradeNow = Menu(mainForm, "upgradeNowToolStripMenuItem");
                Assert.True(PumpUntil(() => upgradeInfo.ProductionState == UpgradeInfo.State.UpToDate));
                Assert.False(upgradeNow.Available);
                // The replacement file names a version the test expects to count as newer in
                // production.
                WithServerFile("Misc/upgrade.xml", "<UPGRADE><UPGRADE_INFO PRODUCTION_VERSION=\"101\" BETA_VERSION=\"101\" ACTION=\"http://127.0.0.1/download\"/></UPGRADE>", () =>
                {
                    // The test relies on MainForm's timer1 driving the upgrade recheck; 100 ms
                    // brings that check well inside PumpUntil's wait.
                    Field<Timer>(mainForm, "timer1").Interval = 100;
                    Assert.True(PumpUntil(() => upgradeNow.Available));
                });
                // The item stays green after the original file is restored.
                Assert.Equal(Color.Green, upgradeNow.ForeColor);
                Close(mainForm);
            });
        }

        [Fact]
        public void IndexPanelsAppearInOrderAndSendTheirSymbolToExternalLinking()
        {
            var sent = new List<string>();
            Action<string> record = symbol => sent.Add(symbol);
            GuiEnvironment.SymbolSentToExternalConnector += record;
            try
            {
                RunOnUiThread(() =>
                {
                    var mainForm = StartMainForm("DEMO", "DEMO");
                    MenuStrip menuStrip = Field<MenuStrip>(mainForm, "menuStrip1");
                    // Only visible hosts in the menu strip count, taken in menu order, which the
                    // symbol assertion relies on.
                    Func<List<IndexPanel>> panels = () => menuStrip.Items.OfType<ToolStripControlHost>().Where(host => host.Available)
                        .Select(host => host.Control).OfType<IndexPanel>().ToList();
                    Assert.True(PumpUntil(() => panels().Count > 0));
                    Assert.Equal(new[] { "SPY", "QQQ", "DIA" }, panels().Select(panel => panel.GetSymbol()));
                    // Reflection calls the protected OnMouseDoubleClick and OnClick, raising the
                    // events without a real mouse.
                    MethodInfo doubleClick = typeof(Control).GetMethod("OnMouseDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic);
                    MethodInfo click = typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic);
                    // By default the single click on QQQ sends nothing and the double click on SPY
                    // sends SPY.
                    click.Invoke(panels()[1], new object[] { EventArgs.Empty });
                    doubleClick.Invoke(panels()[0], new object[] { new MouseEventArgs(MouseButtons.Left, 2, 1, 1, 0) });
                    Assert.True(PumpUntil(() => sent.Count > 0));
                    // With single-click support the double click on DIA sends nothing and the
                    // click on QQQ sends QQQ, so the list must end as SPY, QQQ.
                    GuiEnvironment.IntegrationSupportSingleClick = true;
                    doubleClick.Invoke(panels()[2], new object[] { new MouseEventArgs(MouseButtons.Left, 2, 1, 1, 0) });
                    click.Invoke(panels()[1], new object[] { EventArgs.Empty });
                    Assert.True(PumpUntil(() => sent.Count > 1));
                    // An extra 0.2 s catches any late send that would add a third symbol.
                    PumpUntil(() => false, 200);
                    Assert.Equal(new[] { "SPY", "QQQ" }, sent);
                    Close(mainForm);
                });
            }
            finally
            {
                GuiEnvironment.SymbolSentToExternalConnector -= record;
                // A static switch, reset so later tests get the default behaviour.
                GuiEnvironment.IntegrationSupportSingleClick = false;
            }
        }

        [Fact]
        public void ALimitAlertOpensTheLimitAlertsWindowOrBringsItBack()
        {
            RunOnUiThread(() =>
            {
                GuiEnvironment.LimitAlertsMessageManager = null;
                var mainForm = StartMainForm("DEMO", "DEMO");
                Assert.True(PumpUntil(() => GuiEnvironment.LimitAlertsMessageManager?.IsListening == true));
                Func<List<LimitAlertsForm>> windows = () => Application.OpenForms.OfType<LimitAlertsForm>().ToList();
                Assert.Empty(windows());
                Server.SendLimitAlert("DEMO", "alert", "<ALERT SYMBOL=\"SPY\" PRICE=\"512.25\"/>");
                Assert.True(PumpUntil(() => windows().Count == 1 && windows()[0].Box.Text.Contains("512.25")));
                // A second alert must reuse this minimized window, add its text and restore it to
                // Normal rather than open another.
                windows()[0].WindowState = FormWindowState.Minimized;
                Server.SendLimitAlert("DEMO", "alert", "<ALERT SYMBOL=\"QQQ\" PRICE=\"440.5\"/>");
                Assert.True(PumpUntil(() => windows()[0].Box.Text.Contains("440.5")));
                Assert.Single(windows());
                Assert.Equal(FormWindowState.Normal, windows()[0].WindowState);
                Close(mainForm);
            });
        }

        [Fact]
        public void UserNotificationCountsAreShown()
        {
            RunOnUiThread(() =>
            {
                var mainForm = StartMainForm("DEMO", "DEMO");
                Control notifications = Field<Control>(mainForm, "_userNotificationsControl");
                // The counts come from the server data for DEMO.
                Assert.True(PumpUntil(() => notifications.Controls[0].Text == "3 unread, 1 to acknowledge, 2 read"));
                // The control must be at least as wide as its label needs, so the text is not cut
                // off.
                Assert.True(notifications.Width >= notifications.Controls[0].PreferredSize.Width);
                // Another user's own count: zero without a notifications file.
                using (AnswerDialogs(form => form.Close()))
                {
                    LoginManager loginManager = Field<ConnectionMaster>(mainForm, "_connectionMaster").LoginManager;
                    // The counts shown must follow the new user, who has no notifications file.
                    loginManager.Username = "alice";
                    loginManager.Password = "alice1";
                    Assert.True(PumpUntil(() => notifications.Controls[0].Text == "0 unread, 0 to acknowledge, 0 read"));
                    Close(mainForm);
                }
            });
        }
    }
}
