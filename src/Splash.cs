using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using CyleNia.XML;

namespace EldeLio
{
    /// <summary>
    /// The start-up splash: a small borderless window showing SPLASH_SCREEN/@TEXT, closed by a
    /// click, by Cancel, when a dialog opens, or after SPLASH_SCREEN/@SECONDS (default 3). Without
    /// a text nothing is shown.
    /// </summary>
    public static class Splash
    {
        private static Form _form;

        public static void CreateAndShow(XmlNodes splashNode)
        {
            string text = splashNode == null ? null : XmlHelper.PropertyForCulture(splashNode, "TEXT", null);
            if (string.IsNullOrEmpty(text))
                return;
            Cancel();

            Form form = new Form
            {
                FormBorderStyle = FormBorderStyle.None,
                StartPosition = FormStartPosition.CenterScreen,
                ShowInTaskbar = false,
                TopMost = true,
                ClientSize = new Size(360, 120),
                BackColor = Color.White,
            };
            Label label = new Label
            {
                Text = text,
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font(FontFamily.GenericSansSerif, 14f),
            };
            form.Controls.Add(label);
            label.Click += (s, e) => Cancel();

            System.DateTime end = System.DateTime.Now.AddSeconds(System.Math.Max(1, XmlHelper.Property(splashNode, "SECONDS", 3)));
            Timer timer = new Timer { Interval = 100 };
            // A dialog, the login window above all, is never covered: the splash makes way for it.
            timer.Tick += (s, e) =>
            {
                if (System.DateTime.Now >= end || Application.OpenForms.Cast<Form>().Any(f => f.Modal && f.Visible))
                    Cancel();
            };
            form.Disposed += (s, e) => timer.Dispose();
            _form = form;
            form.Show();
            timer.Start();
        }

        public static void Cancel()
        {
            Form form = _form;
            _form = null;
            // Disposed, not closed: under Mono, Close is ignored while a modal dialog is open.
            if (form != null && !form.IsDisposed)
                form.Dispose();
        }
    }
}
