using System.Drawing;
using System.Windows.Forms;

namespace EldeLio
{
    /// <summary>
    /// An invisible window owned by the main form whose title marks the program as running.
    /// It has no size, sits off-screen, is fully transparent and stays out of the taskbar;
    /// MainForm's Minimize All and Show All skip it by its title.
    /// </summary>
    public class HiddenForm : Form
    {
        public const string RUNNING_TITLE = "CyleNiaProIsRunning";

        public HiddenForm(Form owner)
        {
            Owner = owner;
            Text = RUNNING_TITLE;
            ShowInTaskbar = false;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            MinimumSize = Size.Empty;
            Size = Size.Empty;
            Location = new Point(-32000, -32000);
            Opacity = 0;
        }

        protected override bool ShowWithoutActivation => true;

        // Mono applies neither the opacity, the empty size nor the far-off position, so showing it would
        // leave a box on screen: it gets its window and title but is never mapped.
        protected override void SetVisibleCore(bool value)
        {
            if (!IsHandleCreated)
                CreateHandle();
            base.SetVisibleCore(false);
        }
    }
}
