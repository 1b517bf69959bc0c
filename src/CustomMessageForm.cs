using System.Drawing;
using System.Windows.Forms;

namespace EldeLio
{
    /// <summary>
    /// The program's error message box: the message and an OK button. For an irremediable error
    /// it also tells the user that the program will close.
    /// </summary>
    public class CustomMessageForm : Form
    {
        public const string CLOSING_NOTICE = "The program cannot continue and will now close.";

        public CustomMessageForm(string title, bool irremediableException)
        {
            Text = Application.ProductName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(380, 150);

            Label message = new Label
            {
                Text = irremediableException ? title + "\n\n" + CLOSING_NOTICE : title,
                Location = new Point(12, 12),
                Size = new Size(356, 90),
                Name = "message",
            };
            Button ok = new Button
            {
                Text = "OK",
                DialogResult = DialogResult.OK,
                Location = new Point(293, 112),
                Name = "ok",
            };
            Controls.Add(message);
            Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = ok;
        }
    }
}
