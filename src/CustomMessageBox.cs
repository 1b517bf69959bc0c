/*
 * Shows a CustomMessageForm modally with the given title and flag, then disposes it and returns
 * its dialog result.
 */
using System.Windows.Forms;

namespace EldeLio
{
    public static class CustomMessageBox
    {
        public static DialogResult Show(string title, bool irremediableException)
        {
            using (CustomMessageForm form = new CustomMessageForm(title, irremediableException))
            {
                return form.ShowDialog();
            }
        }
    }
}
