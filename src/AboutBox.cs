/*
 * Builds a fixed-size, non-resizable About dialog whose title and label use the configured
 * application name, with the assembly version shown under it and a single OK button that closes
 * it.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using CyleNia.XML;

namespace EldeLio
{
    /// <summary>
    /// Help > About: the application's name (APP_NAME/@TEXT, with MainForm's default) and the
    /// program's version.
    /// </summary>
    public class AboutBox : Form
    {
        public AboutBox(List<XmlNode> appConfig)
        {
            // The culture-specific TEXT of the APP_NAME node, or the fixed fallback, names both
            // the title bar and the first line of the label.
            string appName = XmlHelper.PropertyForCulture(XmlHelper.Node(appConfig, "APP_NAME"), "TEXT", "CyleNia Pro AI");
            Text = "About " + appName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(320, 120);

            Controls.Add(new Label
            {
                Text = appName + "\nVersion " + typeof(AboutBox).Assembly.GetName().Version,
                Location = new Point(12, 12),
                Size = new Size(296, 60),
                Name = "info",
            });
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(233, 85), Name = "ok" };
            Controls.Add(ok);
            // OK serves as both accept and cancel button, so Enter and Escape each close the
            // dialog with DialogResult.OK.
            AcceptButton = ok;
            CancelButton = ok;
        }
    }
}
