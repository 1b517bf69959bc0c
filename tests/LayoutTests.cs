/*
 * The tests drive the real main window on the UI thread through AppHarness, then check the layout
 * files it writes into the data directory and the windows it opens or closes. Each test starts the
 * program through Start, which waits for the first login. It then clicks menu items and answers
 * the dialogs they raise through AppHarness.AnswerDialogs callbacks. Window builds the WINDOW
 * element that both the files written before a test and Open pass to LayoutManager.Restore, so
 * attributes read back from saved files can be compared with the ones fed in. The constructor and
 * Dispose both run Clean, so each test starts and ends without the files listed in LayoutFiles and
 * without the Backups folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using CyleNia.EldeLioGUI;
using CyleNia.XML;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace EldeLio.Tests
{
    /// <summary>Layouts: File menu save and load, the default layout, backups, exit, the Windows menu, exception handlers.</summary>
    public class LayoutTests : IDisposable
    {
        /// <summary>
        /// Names Clean deletes from the data directory: the layout, exception log and cache files
        /// the program writes, plus mine.LTI, a.WTI and b.WTI, which the tests write themselves.
        /// </summary>
        private static readonly string[] LayoutFiles =
        {
            "DEFAULT_LAYOUT.LTI", "WINDOWS_SHUTDOWN_LAYOUT.LTI", "EXCEPTION_LAYOUT.LTI", "EXCEPTION_LOG.txt", "mine.LTI",
            "ANNOTATION_CACHE.xml", "BROWSER_CHARTS_DRAWING_TOOLS_CACHE.xml", "a.WTI", "b.WTI",
        };

        /// <summary>
        /// xUnit builds a new instance for every test, so this cleans before each one.
        /// </summary>
        public LayoutTests() => Clean();

        /// <summary>
        /// Cleaning afterwards too keeps a file written here, such as DEFAULT_LAYOUT.LTI, from
        /// being loaded by the next test's first login.
        /// </summary>
        public void Dispose() => Clean();

        /// <summary>
        /// Path.Combine keeps the slash in names like "Backups/…", so backup paths go through this
        /// as well.
        /// </summary>
        private static string DataFile(string name) => Path.Combine(AppHarness.DataDirectory, name);

        private static void Clean()
        {
            // File.Delete does nothing for a missing file but throws when its directory is
            // missing, so the directory is created first.
            Directory.CreateDirectory(AppHarness.DataDirectory);
            foreach (string name in LayoutFiles)
                File.Delete(DataFile(name));
            // Backups carry timestamp names not listed in LayoutFiles, so the whole folder goes,
            // recursively.
            if (Directory.Exists(DataFile("Backups")))
                Directory.Delete(DataFile("Backups"), true);
        }

        private static string Window(string formType, string config, int left, int top, bool pinned = false)
        {
            // Values are concatenated unescaped, so config text must hold no quotes or markup. The
            // size is fixed at 300x200, which the bounds checks rely on, and bool.ToString writes
            // Pinned as "True" or "False".
            return "<WINDOW FORM_TYPE=\"" + formType + "\" CONFIG=\"" + config + "\" Left=\"" + left + "\" Top=\"" + top
                + "\" Width=\"300\" Height=\"200\" WindowState=\"Normal\" Pinned=\"" + pinned + "\"/>";
        }

        private static XmlDocument Xml(string text)
        {
            var doc = new XmlDocument();
            // LoadXml throws on malformed text, which fails the test.
            doc.LoadXml(text);
            return doc;
        }

        /// <summary>Opens a window through the layout manager's rule for its FORM_TYPE, as a layout would.</summary>
        private static StandInWindow Open(string formType, string config, int left = 100, int top = 300, bool pinned = false)
        {
            // Restoring a layout of one WINDOW element makes the window its FORM_TYPE calls for.
            LayoutManager.Instance().Restore(Xml(Window(formType, config, left, top, pinned)), false, false, false, "", "");
            // Takes the newest StandInWindow in Application.OpenForms as the one just made; throws
            // if the restore opened none.
            return Application.OpenForms.OfType<StandInWindow>().Last();
        }

        /// <summary>Starts the program logged in as DEMO and waits until the first login has loaded the default layout.</summary>
        private static MainForm Start(ConfigSettings.LayoutBehavior layouts = ConfigSettings.LayoutBehavior.DoNotSave)
        {
            MainForm mainForm = AppHarness.StartMainForm();
            // Set through the private settings field; only the backup and exit tests pass
            // something other than DoNotSave.
            AppHarness.Field<ConfigSettings>(mainForm, "_userConfigSettings").Layouts = layouts;
            // PumpUntil returns false on timeout, so the Assert fails if the backup timer never
            // appears or global settings never arrive.
            Assert.True(AppHarness.PumpUntil(() => AppHarness.Field<Timer>(mainForm, "_backupTimer") != null
                && AppHarness.Field<bool>(mainForm, "_receivedGlobalSettings")));
            // A predicate that never holds just pumps messages for 300 ms, letting work queued by
            // the login run before the test acts.
            AppHarness.PumpUntil(() => false, 300);
            return mainForm;
        }

        /// <summary>Gives the main window the keyboard focus, as a click into it does (there is no window manager under Xvfb).</summary>
        private static void Focus(MainForm mainForm)
        {
            // Assert.Contains stops at the first descendant whose Focus() returns true.
            // ContainsFocus then confirms the main window holds it.
            Assert.Contains(Descendants(mainForm), control => control.Focus());
            Assert.True(mainForm.ContainsFocus);
        }

        private static IEnumerable<Control> Descendants(Control parent)
        {
            // Depth-first, each control before its children; the parent itself is not yielded.
            foreach (Control control in parent.Controls)
            {
                yield return control;
                foreach (Control child in Descendants(control))
                    yield return child;
            }
        }

        /// <summary>Clicks item and answers its file dialog: checks the proposed name, types fileName and presses Save/Open (null: cancels).</summary>
        private static void AnswerFileDialog(string proposed, string fileName, ToolStripMenuItem item)
        {
            // Stays null if no dialog appears, so the final Assert.Equal fails when the item
            // raises none.
            string shown = null;
            using (AppHarness.AnswerDialogs(form =>
            {
                // Takes an exact ComboBox, not a subclass, in DropDown style, i.e. the editable
                // file name box.
                ComboBox name = Descendants(form).OfType<ComboBox>().FirstOrDefault(box => box.GetType() == typeof(ComboBox) && box.DropDownStyle == ComboBoxStyle.DropDown);
                shown = name?.Text;
                // Any mismatch cancels, so the dialog never stays open and blocks; the Assert
                // after the click then reports the wrong proposal.
                if (name == null || shown != proposed || fileName == null)
                {
                    form.DialogResult = DialogResult.Cancel;
                    return;
                }
                // Several files can be given as quoted names separated by spaces, as the Load
                // Window test does.
                name.Text = fileName;
                // First throws if the dialog has neither a Save nor an Open button.
                Descendants(form).OfType<Button>().First(button => button.Text == "Save" || button.Text == "Open").PerformClick();
            }))
            {
                // The click runs inside the using, so the answering callback is in place while the
                // modal dialog is up.
                item.PerformClick();
            }
            // Proposals include the quotes, e.g. "\"DEFAULT_LAYOUT.LTI\"", and an empty string
            // when nothing is proposed.
            Assert.Equal(proposed, shown);
        }

        /// <summary>
        /// One element per WINDOW under the root; throws if the file was never written.
        /// </summary>
        private static List<XmlElement> Windows(string file) => Xml(File.ReadAllText(file)).DocumentElement.ChildNodes.OfType<XmlElement>().ToList();

        private static void Exit(MainForm mainForm)
        {
            AppHarness.Menu(mainForm, "exitToolStripMenuItem").PerformClick();
            // Stops when the window is gone or hidden. After 1500 ms it stops anyway, which is the
            // cancelled-prompt case; callers check which happened.
            AppHarness.PumpUntil(() => mainForm.IsDisposed || !mainForm.Visible, 1500);
        }

        [Fact]
        public void SaveLayoutWritesTheMainWindowAndEveryOpenWindowWithTheCaches()
        {
            // Forms must be created and clicked on the UI thread, so the whole test runs there.
            AppHarness.RunOnUiThread(() =>
            {
                MainForm mainForm = Start();
                Open("ALERT_WINDOW", "alert config");
                // Left 420 and Pinned true differ from Open's defaults, so the saved attributes
                // prove the chart's own state was written.
                Open("CHART", "MSFT", 420, 320, true);
                // The first save proposes DEFAULT_LAYOUT.LTI; typing mine.LTI keeps the default
                // file untouched.
                AnswerFileDialog("\"DEFAULT_LAYOUT.LTI\"", "mine.LTI", AppHarness.Menu(mainForm, "saveLayoutToolStripMenuItem"));

                List<XmlElement> windows = Windows(DataFile("mine.LTI"));
                // The main window's entry carries its Width as a decimal string.
                Assert.Contains(windows, w => w.GetAttribute("FORM_TYPE") == "MAIN_FORM" && w.GetAttribute("Width") == mainForm.Width.ToString());
                Assert.Contains(windows, w => w.GetAttribute("FORM_TYPE") == "ALERT_WINDOW" && w.GetAttribute("CONFIG") == "alert config");
                Assert.Contains(windows, w => w.GetAttribute("FORM_TYPE") == "CHART" && w.GetAttribute("CONFIG") == "MSFT"
                    && w.GetAttribute("Left") == "420" && w.GetAttribute("Pinned") == "True");
                // Clean removed both caches beforehand, so they exist only because the save wrote
                // them.
                Assert.True(File.Exists(DataFile("ANNOTATION_CACHE.xml")) && File.Exists(DataFile("BROWSER_CHARTS_DRAWING_TOOLS_CACHE.xml")));

                // The next save proposes the last name.
                AnswerFileDialog("\"mine.LTI\"", null, AppHarness.Menu(mainForm, "saveLayoutToolStripMenuItem"));
            });
        }

        [Fact]
        public void LoadLayoutReplacesTheOpenWindowsAndPlacesTheMainWindow()
        {
            // The file places the main window at (40,50,900,200) and holds one top list window;
            // the alert opened below is not in it.
            File.WriteAllText(DataFile("mine.LTI"), "<LAYOUT><WINDOW FORM_TYPE=\"MAIN_FORM\" Left=\"40\" Top=\"50\" Width=\"900\" Height=\"200\" WindowState=\"Normal\"/>"
                + Window("TOP_LIST_WINDOW", "top list config", 300, 400) + "</LAYOUT>");
            AppHarness.RunOnUiThread(() =>
            {
                MainForm mainForm = Start();
                StandInWindow alert = Open("ALERT_WINDOW", "alert config");
                AnswerFileDialog("\"DEFAULT_LAYOUT.LTI\"", "mine.LTI", AppHarness.Menu(mainForm, "loadLayoutToolStripMenuItem"));

                // Loading a layout closes the open windows it does not list.
                Assert.True(alert.IsDisposed);
                TopListForm topList = Assert.Single(Application.OpenForms.OfType<TopListForm>());
                Assert.Equal("top list config", topList.Config);
                // Left 300 and Top 400 from the file, plus Window's fixed 300x200.
                Assert.Equal(new Rectangle(300, 400, 300, 200), topList.Bounds);
                Assert.Equal(new Rectangle(40, 50, 900, 200), mainForm.Bounds);
            });
        }

        [Fact]
        public void LoadWindowAddsTheWindowsOfEachChosenFile()
        {
            File.WriteAllText(DataFile("a.WTI"), "<LAYOUT>" + Window("CHART", "AAPL", 200, 300) + "</LAYOUT>");
            // Two window files of one window each, loaded together below.
            File.WriteAllText(DataFile("b.WTI"), "<LAYOUT>" + Window("SINGLE_STOCK", "MSFT", 250, 350) + "</LAYOUT>");
            AppHarness.RunOnUiThread(() =>
            {
                MainForm mainForm = Start();
                StandInWindow alert = Open("ALERT_WINDOW", "alert config");
                // The load-window dialog proposes no name; two quoted names pick both files in one
                // answer.
                AnswerFileDialog("", "\"a.WTI\" \"b.WTI\"", AppHarness.Menu(mainForm, "loadWindowToolStripMenuItem"));

                // Unlike Load Layout, Load Window adds windows and keeps the open alert.
                Assert.False(alert.IsDisposed);
                Assert.Equal("AAPL", Assert.Single(Application.OpenForms.OfType<Charts>()).Config);
                // Assert.Single shows each file's window opened exactly once.
                Assert.Equal("MSFT", Assert.Single(Application.OpenForms.OfType<CyleNia.EldeLioGUI.EnhancedSingleStockWindow.EnhancedSingleStockDockWindow>()).Config);
            });
        }

        /// <summary>
        /// Every default layout here places the main window at (30,40,800,150), followed by the
        /// given windows.
        /// </summary>
        private static string DefaultLayout(string windows) => "<LAYOUT><WINDOW FORM_TYPE=\"MAIN_FORM\" Left=\"30\" Top=\"40\" Width=\"800\" Height=\"150\" WindowState=\"Normal\"/>" + windows + "</LAYOUT>";

        [Fact]
        public void TheFirstLoginLoadsTheDefaultLayoutOnceAndStartsTheBackups()
        {
            File.WriteAllText(DataFile("DEFAULT_LAYOUT.LTI"), DefaultLayout(Window("ALERT_WINDOW", "default alert", 200, 300)));
            int restores = 0;
            // A named handler so the finally block can remove it; LayoutManager.Instance() is
            // shared and would keep counting in later tests.
            Action<bool> count = cleared => restores++;
            // Subscribed before Start so the first login's restore is counted.
            LayoutManager.Instance().LayoutRestoreComplete += count;
            try
            {
                AppHarness.RunOnUiThread(() =>
                {
                    MainForm mainForm = Start();
                    AlertForm alert = Assert.Single(Application.OpenForms.OfType<AlertForm>());
                    // Gives a second restore, if one were queued, time to raise the event before
                    // the count is checked.
                    AppHarness.PumpUntil(() => false, 500);
                    Assert.Equal(1, restores);
                    Assert.False(alert.IsDisposed);
                    Assert.Equal("default alert", alert.Config);
                    Assert.Equal(new Rectangle(30, 40, 800, 150), mainForm.Bounds);
                    Assert.NotNull(AppHarness.Field<XmlNode>(mainForm, "_snapShot"));
                    // 5 × 60 × 1000 = 300000 ms, five minutes between backups.
                    Assert.Equal(5 * 60 * 1000, AppHarness.Field<Timer>(mainForm, "_backupTimer").Interval);
                    // Starting writes one backup at once, with the same text as the default layout
                    // file.
                    string backup = Assert.Single(Directory.GetFiles(DataFile("Backups"), "*.LTI"));
                    Assert.Equal(File.ReadAllText(DataFile("DEFAULT_LAYOUT.LTI")), File.ReadAllText(backup));
                });
            }
            finally
            {
                LayoutManager.Instance().LayoutRestoreComplete -= count;
            }
        }

        [Fact]
        public void BackupsWriteChangedLayoutsKeepTheNewestAndTheDefaultLayoutCurrent()
        {
            File.WriteAllText(DataFile("DEFAULT_LAYOUT.LTI"), DefaultLayout(""));
            Directory.CreateDirectory(DataFile("Backups"));
            for (int i = 0; i < 12; i++)
            {
                // i/10+1 and i%10 give twelve distinct names; i = 0 is the name checked gone
                // below, i = 11 (day digit 2, last digit 1) the one checked kept.
                string old = DataFile("Backups/2000010" + (i / 10 + 1) + "T00000" + (i % 10) + ".LTI");
                File.WriteAllText(old, "<LAYOUT/>");
                // Write times rise by one minute with i, so the oldest by time is also the first
                // by name.
                File.SetLastWriteTime(old, new DateTime(2000, 1, 1).AddMinutes(i));
            }
            AppHarness.RunOnUiThread(() =>
            {
                // AutoSaveDefault makes each backup also rewrite DEFAULT_LAYOUT.LTI.
                MainForm mainForm = Start(ConfigSettings.LayoutBehavior.AutoSaveDefault);
                // The opened window makes the current layout differ from the default.
                Open("ALERT_WINDOW", "changed");
                var timer = AppHarness.Field<Timer>(mainForm, "_backupTimer");
                // 100 ms lets the backup run well inside PumpUntil's wait instead of after five
                // minutes.
                timer.Interval = 100;
                Func<string[]> backups = () => Directory.GetFiles(DataFile("Backups"), "*.LTI");
                Assert.True(AppHarness.PumpUntil(() => backups().Any(file => File.ReadAllText(file).Contains("changed"))));
                Assert.Contains("changed", File.ReadAllText(DataFile("DEFAULT_LAYOUT.LTI")));
                // Twelve old backups plus the new one still leave ten, so the oldest are removed.
                Assert.Equal(10, backups().Length);
                Assert.False(File.Exists(DataFile("Backups/20000101T000000.LTI")));
                Assert.True(File.Exists(DataFile("Backups/20000102T000001.LTI")));

                // An unchanged layout writes no backup.
                string[] before = backups().Select(File.ReadAllText).OrderBy(text => text).ToArray();
                // About twelve ticks at 100 ms; none may change the backups, since the layout has
                // not changed since the last one.
                AppHarness.PumpUntil(() => false, 1200);
                // Stopped before comparing, so no tick writes while the files are read.
                timer.Stop();
                // Contents are sorted because Directory.GetFiles gives no order; equal arrays mean
                // no file was added or changed.
                Assert.Equal(before, backups().Select(File.ReadAllText).OrderBy(text => text).ToArray());
            });
        }

        /// <summary>Ask-to-save: the prompt comes only when the layout differs from the default one; Cancel keeps the program open.</summary>
        [Theory]
        [InlineData(false, new string[0], false)]
        [InlineData(true, new[] { "no" }, false)]
        [InlineData(true, new[] { "cancel", "yes" }, true)]
        public void ExitAsksToSaveAChangedLayout(bool moveTheWindow, string[] answers, bool saved)
        {
            File.WriteAllText(DataFile("DEFAULT_LAYOUT.LTI"), DefaultLayout(Window("ALERT_WINDOW", "default alert", 200, 300)));
            File.WriteAllText(DataFile("ANNOTATION_CACHE.xml"), "<CACHE/>");
            // Kept to tell whether exit rewrote the default layout.
            string before = File.ReadAllText(DataFile("DEFAULT_LAYOUT.LTI"));
            int prompts = 0;
            AppHarness.RunOnUiThread(() =>
            {
                MainForm mainForm = Start(ConfigSettings.LayoutBehavior.AskToSave);
                if (moveTheWindow)
                    Application.OpenForms.OfType<AlertForm>().Single().Left = 250;
                using (AppHarness.AnswerDialogs(form =>
                {
                    if (form is CustomSaveForm)
                        ((Button)form.Controls[prompts < answers.Length ? answers[prompts++] : "no"]).PerformClick();
                }))
                {
                    // At most three exits. The cancel case needs two, cancel and then yes; the
                    // loop ends as soon as the window is gone or hidden.
                    for (int exits = 0; exits < 3 && !mainForm.IsDisposed && mainForm.Visible; exits++)
                    {
                        Focus(mainForm);
                        Exit(mainForm);
                        if (mainForm.IsDisposed || !mainForm.Visible)
                            continue;
                        // Cancelled: the holiday timer, the browser's timer and the index updates go on.
                        Assert.True(AppHarness.Field<Timer>(mainForm, "_holidayTimer").Enabled);
                        Assert.NotNull(AppHarness.Field<Timer>(mainForm, "_webBrowserTimer"));
                        Assert.True(IndexManager.IsSubscribed);
                    }
                }
                // Each answer used exactly once: no prompt for an unmoved window, one for "no",
                // two for cancel then yes.
                Assert.Equal(answers.Length, prompts);
                string after = File.ReadAllText(DataFile("DEFAULT_LAYOUT.LTI"));
                // True only when the file changed and holds the moved Left, i.e. in the "yes"
                // case.
                Assert.Equal(saved, after != before && after.Contains("\"250\""));
                // With AskToSave no exit here writes the shutdown layout.
                Assert.False(File.Exists(DataFile("WINDOWS_SHUTDOWN_LAYOUT.LTI")));
            });
        }

        [Theory]
        [InlineData(ConfigSettings.LayoutBehavior.AutoSaveDefault, "DEFAULT_LAYOUT.LTI", "WINDOWS_SHUTDOWN_LAYOUT.LTI")]
        [InlineData(ConfigSettings.LayoutBehavior.DoNotSave, "WINDOWS_SHUTDOWN_LAYOUT.LTI", "DEFAULT_LAYOUT.LTI")]
        public void ExitSavesWithoutAskingAndTheSettingsAreReadBackAtTheNextStart(ConfigSettings.LayoutBehavior layouts, string written, string notWritten)
        {
            AppHarness.RunOnUiThread(() =>
            {
                MainForm mainForm = Start(layouts);
                Open("TOP_LIST_WINDOW", "open at exit");
                // A size the next start must read back.
                mainForm.Size = new Size(900, 300);
                Focus(mainForm);
                int prompts = 0;
                // Every dialog is counted and cancelled; the check requires none at all.
                using (AppHarness.AnswerDialogs(form => { prompts++; form.DialogResult = DialogResult.Cancel; }))
                    Exit(mainForm);
                Assert.Equal(0, prompts);
                Assert.True(mainForm.IsDisposed || !mainForm.Visible);
                Assert.Contains(Windows(DataFile(written)), w => w.GetAttribute("CONFIG") == "open at exit");
                Assert.False(File.Exists(DataFile(notWritten)));
                // With no default layout the next start loads none, so the size it shows must come
                // from what exit saved.
                File.Delete(DataFile("DEFAULT_LAYOUT.LTI"));

                // A second main window in the same process, started the same way.
                MainForm next = Start();
                Assert.Equal(new Size(900, 300), next.Size);
            });
        }

        /// <summary>
        /// A plain form that records the Clear All call, not a layout window.
        /// </summary>
        private class ClearableForm : Form, IClearData
        {
            public bool Cleared;
            public void onClearData() => Cleared = true;
        }

        private static ToolStripItem WindowsMenu(MainForm mainForm, string text)
        {
            ToolStripMenuItem windows = AppHarness.Menu(mainForm, "windowsToolStripMenuItem");
            // The drop-down is shown before reading DropDownItems so items built on opening are
            // present; Single throws if a text is missing or doubled.
            windows.ShowDropDown();
            ToolStripItem item = windows.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == text);
            windows.HideDropDown();
            return item;
        }

        [Fact]
        public void WindowsMenuListsClearsAndClosesByPin()
        {
            AppHarness.RunOnUiThread(() =>
            {
                MainForm mainForm = Start();
                StandInWindow alert = Open("ALERT_WINDOW", "unpinned");
                StandInWindow chart = Open("CHART", "pinned");
                // Pinned by hand: a right click on the window offers its items (not Mono's own Cut/Copy/Paste).
                AppHarness.PumpUntil(() => false, 300);
                // Escape, later, ends a menu that would block the run.
                var clicker = System.Diagnostics.Process.Start("sh", "-c \"xdotool mousemove " + (chart.Left + 150) + " " + (chart.Top + 100) + " click 3; sleep 3; xdotool key Escape\"");
                // Waits up to two seconds, before the helper's Escape arrives.
                Assert.True(AppHarness.PumpUntil(() => chart.Box.ContextMenuStrip.Visible, 2000));
                // Killing the helper keeps its Escape from landing once the menu is no longer
                // waiting.
                clicker.Kill();
                chart.Box.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Pinned").PerformClick();
                chart.Box.ContextMenuStrip.Close();
                Assert.True(chart.Pinned);
                StandInWindow topList = Open("TOP_LIST_WINDOW", "unpinned");
                var clearable = new ClearableForm { Text = "Clearable" };
                clearable.Show();

                var list = (ToolStripMenuItem)WindowsMenu(mainForm, "List");
                string[] listed = list.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text).ToArray();
                // Assert.Subset takes the superset first: all four titles must be listed, others
                // may be too.
                Assert.Subset(new HashSet<string>(listed), new HashSet<string> { "Alert Window", "Chart", "Clearable", "Top List Window" });
                // The main window does not list itself.
                Assert.DoesNotContain(mainForm.Text, listed);

                WindowsMenu(mainForm, "Clear All").PerformClick();
                Assert.True(clearable.Cleared);

                WindowsMenu(mainForm, "Close All Unpinned").PerformClick();
                // Only the pinned chart survives Close All Unpinned.
                Assert.True(alert.IsDisposed && topList.IsDisposed && !chart.IsDisposed);
                // A fresh unpinned window shows that Close All Pinned leaves it.
                StandInWindow unpinned = Open("MULTI_STRATEGY_WINDOW", "unpinned");
                WindowsMenu(mainForm, "Close All Pinned").PerformClick();
                Assert.True(chart.IsDisposed && !unpinned.IsDisposed);
                WindowsMenu(mainForm, "Close All").PerformClick();
                // Close All still leaves the plain ClearableForm open.
                Assert.True(unpinned.IsDisposed && !clearable.IsDisposed);
            });
        }

        /// <summary>
        /// Under Xvfb without a window manager nothing minimizes or maximizes (X leaves iconifying to the window
        /// manager, and Mono reports the state X has), so this checks that the state changes go through NativeMethods'
        /// placement calls without failing and leave every window open and where it was.
        /// </summary>
        [Fact]
        public void WindowsMenuMinimizeAndShowGoThroughTheWindowPlacement()
        {
            AppHarness.RunOnUiThread(() =>
            {
                MainForm mainForm = Start();
                StandInWindow alert = Open("ALERT_WINDOW", "a", 150, 350);
                foreach (string item in new[] { "Minimize All", "Show All", "Minimize Main Window" })
                    WindowsMenu(mainForm, item).PerformClick();
                // Set back by hand so the main window ends visible whatever Minimize Main Window
                // did.
                mainForm.WindowState = FormWindowState.Normal;
                ((ToolStripMenuItem)WindowsMenu(mainForm, "List")).DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "Alert Window").PerformClick();
                AppHarness.PumpUntil(() => false, 200);
                Assert.True(alert.Visible && mainForm.Visible);
                // Same place and size as Open gave it.
                Assert.Equal(new Rectangle(150, 350, 300, 200), alert.Bounds);
            });
        }

        [Fact]
        public void AnUnhandledExceptionIsLoggedShownAndLeavesTheExceptionLayout()
        {
            AppHarness.RunOnUiThread(() =>
            {
                MainForm mainForm = Start();
                Open("ALERT_WINDOW", "open at the exception");
                string shown = null;
                using (AppHarness.AnswerDialogs(form =>
                {
                    // Only the message form is answered; its "message" control holds the
                    // exception's text.
                    if (form is CustomMessageForm)
                    {
                        shown = form.Controls["message"].Text;
                        form.DialogResult = DialogResult.OK;
                    }
                }))
                {
                    // A handler failing inside the message loop, as Program.Main's Application.ThreadException sees it.
                    var failing = new TextBox();
                    mainForm.Controls.Add(failing);
                    // The throw happens inside the focus change, on the message loop.
                    failing.GotFocus += (sender, e) => throw new InvalidOperationException("layout test failure");
                    failing.Focus();
                    // Waits until the message form has been answered.
                    Assert.True(AppHarness.PumpUntil(() => shown != null));
                    Assert.Equal("layout test failure", shown);
                    // The flag marks that an exception was handled; the exit below depends on it.
                    Assert.True(AppHarness.Field<bool>(mainForm, "_exceptionCaught"));
                    // Handling the exception wrote a layout holding the window open at the time.
                    Assert.Contains(Windows(DataFile("EXCEPTION_LAYOUT.LTI")), w => w.GetAttribute("CONFIG") == "open at the exception");

                    // The AppDomain's handler, as the runtime calls it.
                    shown = null;
                    // Called directly, with IsTerminating false, since the runtime only raises it
                    // for a real crash.
                    mainForm.UnhandledExceptionHandler(AppDomain.CurrentDomain, new UnhandledExceptionEventArgs(new ApplicationException("domain failure"), false));
                    Assert.Equal("domain failure", shown);
                }
                // Both exceptions, from both handlers, are logged to the same file.
                string log = File.ReadAllText(DataFile("EXCEPTION_LOG.txt"));
                Assert.Contains("layout test failure", log);
                Assert.Contains("domain failure", log);

                // Closing after the exception (not by the user) writes the exception layout, not the others.
                File.Delete(DataFile("EXCEPTION_LAYOUT.LTI"));
                // Application.Exit closes the forms without the Exit menu item.
                Application.Exit();
                Assert.True(mainForm.IsDisposed || !mainForm.Visible);
                // Only the exception layout exists; the shutdown and default layouts were not
                // written.
                Assert.Equal(new[] { true, false, false }, new[] { "EXCEPTION_LAYOUT.LTI", "WINDOWS_SHUTDOWN_LAYOUT.LTI", "DEFAULT_LAYOUT.LTI" }.Select(f => File.Exists(DataFile(f))));
            });
        }

        [Fact]
        public void EveryWindowKindIsRecreatedByTheRuleOfItsFormTypeAndSavesTheSame()
        {
            string[] kinds =
            {
                "ALERT_WINDOW", "TOP_LIST_WINDOW", "MULTI_STRATEGY_WINDOW", "COMPARE_COUNT_WINDOW", "ODDSMAKER_RESULTS", "WEB_LINK",
                "WELCOME_SCREEN", "CHANNEL_BAR", "CHART", "LIMIT_ALERTS", "SINGLE_STOCK", "REAL_TIME_STOCK_RACE", "AI_ASSISTANT",
            };
            // Kind i sits at (20i, 300+20i), and even indexes are pinned: i = 1 gives (20,320),
            // unpinned.
            string windows = string.Concat(kinds.Select((kind, i) => Window(kind, kind.ToLowerInvariant(), 20 * i, 300 + 20 * i, i % 2 == 0)));
            AppHarness.RunOnUiThread(() =>
            {
                MainForm mainForm = Start();
                // The symbol list form and external linking are saved by their own savers, not as ISaveLayout windows.
                windows += Window("SYMBOL_LIST_WINDOW", "", 500, 300) + Window("EXTERNAL_LINKING", "", 520, 320);
                // The unknown NO_SUCH_WINDOW is restored but left out of the expected layout, so
                // it must be skipped, neither opened nor saved.
                XmlDocument layout = Xml(DefaultLayout(windows + Window("NO_SUCH_WINDOW", "", 0, 0)));
                // Restored the way Open does it, but with the first flag true.
                LayoutManager.Instance().Restore(layout, true, false, false, "", "");
                // The number of layout windows must match the thirteen kinds.
                Assert.Equal(kinds.Length, Application.OpenForms.OfType<ISaveLayout>().Count());
                // NodesAreEqualNoOrder ignores element order; on failure the message shows the XML
                // SaveAll actually produced.
                Assert.True(XMLComparer.NodesAreEqualNoOrder(Xml(DefaultLayout(windows)), LayoutManager.Instance().SaveAll()),
                    LayoutManager.Instance().SaveAll().OuterXml);
            });
        }
    }
}
