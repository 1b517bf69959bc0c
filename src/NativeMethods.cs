// The Win32 window-placement calls the program uses, with the shape of user32.dll's
// GetWindowPlacement / SetWindowPlacement and WINDOWPLACEMENT. user32.dll does not exist under
// Mono, so the two functions are plain C# that do the same job through Windows Forms: the handle
// is mapped back to its Form with Control.FromHandle, and showCmd and rcNormalPosition are read
// from and written to the Form's WindowState and bounds. The signatures are those of the
// [DllImport] declarations, so callers are unchanged. ShellExecute opens a page the way
// Process.Start does on Windows.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace EldeLio
{
    internal static class NativeMethods
    {
        public const int SW_NORMAL = 1;
        public const int SW_SHOWMINIMIZED = 2;
        public const int SW_SHOWMAXIMIZED = 3;
        public const int SW_RESTORE = 9;

        public struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public Point ptMinPosition;
            public Point ptMaxPosition;
            /// <summary>The window's restored (normal) bounds: X, Y, Width, Height.</summary>
            public Rectangle rcNormalPosition;
        }

        /// <summary>
        /// Fills in the state and restored bounds of the form owning hWnd; false when the handle
        /// is not a form of this program.
        /// </summary>
        public static bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl)
        {
            Form form = Control.FromHandle(hWnd) as Form;
            if (form == null)
                return false;
            lpwndpl.length = System.Runtime.InteropServices.Marshal.SizeOf(typeof(WINDOWPLACEMENT));
            lpwndpl.flags = 0;
            switch (form.WindowState)
            {
                case FormWindowState.Maximized:
                    lpwndpl.showCmd = SW_SHOWMAXIMIZED;
                    break;
                case FormWindowState.Minimized:
                    lpwndpl.showCmd = SW_SHOWMINIMIZED;
                    break;
                default:
                    lpwndpl.showCmd = SW_NORMAL;
                    break;
            }
            lpwndpl.rcNormalPosition = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
            return true;
        }

        /// <summary>
        /// Shows the form owning hWnd in the state showCmd names and, when it ends up normal,
        /// at rcNormalPosition (if that is set); false when the handle is not a form of this
        /// program.
        /// </summary>
        public static bool SetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl)
        {
            Form form = Control.FromHandle(hWnd) as Form;
            if (form == null)
                return false;
            if (!form.Visible)
                form.Visible = true;
            switch (lpwndpl.showCmd)
            {
                case SW_SHOWMAXIMIZED:
                    form.WindowState = FormWindowState.Maximized;
                    break;
                case SW_SHOWMINIMIZED:
                    form.WindowState = FormWindowState.Minimized;
                    break;
                default:
                    form.WindowState = FormWindowState.Normal;
                    if (!lpwndpl.rcNormalPosition.IsEmpty)
                        form.Bounds = lpwndpl.rcNormalPosition;
                    break;
            }
            return true;
        }

        /// <summary>
        /// Opens a URL (or file) with the user's default program, as Process.Start(url) does on
        /// Windows. Mono 6.8 on Linux never reaches its xdg-open fallback for a URL, so there
        /// xdg-open is started directly.
        /// </summary>
        public static void ShellExecute(string url)
        {
            Process.Start(Environment.OSVersion.Platform == PlatformID.Unix
                ? new ProcessStartInfo("xdg-open", "\"" + url + "\"") { UseShellExecute = false }
                : new ProcessStartInfo(url));
        }
    }
}
