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
                foreach (ToolStripItem item in mainForm.MainMenuStrip.Items)
                {
                    Assert.DoesNotContain("***", item.Text ?? "");
                }
                AppHarness.Menu(mainForm, "exitToolStripMenuItem").PerformClick();
                Assert.True(AppHarness.PumpUntil(() => mainForm.IsDisposed || !mainForm.Visible));
            });
        }
    }
}
