using System;
using System.Runtime.InteropServices;

namespace MaskShot
{
    public static class OptionHelper
    {
        private const int WM_IME_CONTROL = 0x0283;
        private const int IMC_CLOSESTATUSWINDOW = 0x0021;

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("imm32.dll")]
        private static extern IntPtr ImmGetDefaultIMEWnd(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Closes the IME status window of the foreground window, so the IME mode indicator does
        /// not appear in the capture.
        /// </summary>
        public static void SuppressIMEIndicator()
        {
            IntPtr imeWnd = ImmGetDefaultIMEWnd(GetForegroundWindow());
            if (imeWnd != IntPtr.Zero)
            {
                SendMessage(imeWnd, WM_IME_CONTROL, (IntPtr)IMC_CLOSESTATUSWINDOW, IntPtr.Zero);
            }
        }
    }
}
