/*
 * Starts the main window on the UI thread through the harness and checks what a user first sees.
 * Each named top-menu item must carry its configured text, and no top item may show the three-star
 * placeholder. A hidden running-marker form must be owned by the window, and the top bar must
 * settle with three hosted controls and a connected status. Then every visible menu-strip item is
 * measured, and the window is closed through File > Exit.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace EldeLio.Tests
{
    public class StartupTests
    {
        [Fact]
        public void MainWindowOpensWithTheConfiguredMenuTexts()
        {
            AppHarness.RunOnUiThread(() =>
            {
                var mainForm = AppHarness.StartMainForm();
                Assert.Equal("&File", AppHarness.Menu(mainForm, "fileToolStripMenuItem").Text);
                Assert.Equal("&New", AppHarness.Menu(mainForm, "newToolStripMenuItem").Text);
                Assert.Equal("&Tools", AppHarness.Menu(mainForm, "toolsToolStripMenuItem").Text);
                Assert.Equal("&Windows", AppHarness.Menu(mainForm, "windowsToolStripMenuItem").Text);
                Assert.Equal("&Help", AppHarness.Menu(mainForm, "helpToolStripMenuItem").Text);
                Assert.Equal("&Account", AppHarness.Menu(mainForm, "accountMenuItem").Text);
                Assert.Equal("E&xit", AppHarness.Menu(mainForm, "exitToolStripMenuItem").Text);
                // This covers every top-level item, not only the ones named above; a null Text is
                // treated as empty.
                foreach (ToolStripItem item in mainForm.MainMenuStrip.Items)
                {
                    Assert.DoesNotContain("***", item.Text ?? "");
                }
                // The running marker exists but shows nothing.
                Assert.Contains(mainForm.OwnedForms, f => f.Text == HiddenForm.RUNNING_TITLE && f.IsHandleCreated && !f.Visible);
                // The top bar: the status and the server's three shown indices, each whole, none over another.
                Assert.True(AppHarness.PumpUntil(() => mainForm.MainMenuStrip.Items.OfType<ToolStripControlHost>().Count(h => h.Visible) == 3
                    && AppHarness.Menu(mainForm, "accountStatusToolStripMenuItem").Text == "Connected as DEMO"));
                // One more pass of the message queue lets the strip lay out its newly visible
                // hosted controls before their bounds are read below.
                Application.DoEvents();
                // Items are sorted by left edge, so each one is compared with its right-hand
                // neighbour and the last with the strip width.
                var shown = mainForm.MainMenuStrip.Items.Cast<ToolStripItem>().Where(i => i.Visible).OrderBy(i => i.Bounds.Left).ToList();
                for (int i = 0; i < shown.Count; i++)
                {
                    // An item narrower than its preferred size would clip its text; the item name
                    // is the failure message.
                    Assert.True(shown[i].Bounds.Width >= shown[i].GetPreferredSize(Size.Empty).Width, shown[i].Name);
                    // Mono lets the last item's outer margin run past the edge.
                    Assert.True(shown[i].Bounds.Right <= (i + 1 < shown.Count ? shown[i + 1].Bounds.Left : mainForm.MainMenuStrip.Width + shown[i].Margin.Right), shown[i].Name);
                }
                AppHarness.Menu(mainForm, "exitToolStripMenuItem").PerformClick();
                // Exit may hide rather than dispose the window, so either counts as closed.
                Assert.True(AppHarness.PumpUntil(() => mainForm.IsDisposed || !mainForm.Visible));
            });
        }
    }
}
