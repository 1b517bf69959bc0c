using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using CyleNia.EldeLioGUI;
using CyleNia.XML;

namespace EldeLio
{
    /// <summary>
    /// The exit prompt: asks whether to save the layout. ShowDialog returns Yes, No or Cancel
    /// (closing the window counts as Cancel). The question and caption are the configuration's
    /// PHRASES/SAVE_LAYOUT_Q and SAVE_LAYOUT_CAPTION, as MainForm's message-box variant uses.
    /// </summary>
    public class CustomSaveForm : Form
    {
        public CustomSaveForm()
        {
            List<XmlNode> config = GuiEnvironment.AppConfig;
            XmlNodes phrases = config == null ? new XmlNodes() : XmlHelper.Node(config, "PHRASES");
            Text = XmlHelper.PropertyForCulture(XmlHelper.Node(phrases, "SAVE_LAYOUT_CAPTION"), "TEXT", "Exit");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(330, 110);

            Controls.Add(new Label
            {
                Text = XmlHelper.PropertyForCulture(XmlHelper.Node(phrases, "SAVE_LAYOUT_Q"), "TEXT", "Save the current layout before closing?"),
                Location = new Point(12, 12),
                Size = new Size(306, 50),
                Name = "question",
            });
            Button yes = AddButton("Yes", DialogResult.Yes, 81);
            AddButton("No", DialogResult.No, 162);
            Button cancel = AddButton("Cancel", DialogResult.Cancel, 243);
            AcceptButton = yes;
            CancelButton = cancel;
        }

        private Button AddButton(string text, DialogResult result, int left)
        {
            Button button = new Button { Text = text, DialogResult = result, Location = new Point(left, 75), Name = text.ToLowerInvariant() };
            Controls.Add(button);
            return button;
        }
    }
}
