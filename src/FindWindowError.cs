/*
 * Finds a top-level window by its exact caption and closes it by sending WM_CLOSE, using Win32
 * functions from user32.dll declared here.
 */
using System;
using System.Runtime.InteropServices;

namespace UART_Control
{
    class FindWindowError
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        public const int WM_CLOSE = 0x0010;

        /// <summary>
        /// With a null class name FindWindow matches a window of any class by caption alone, and
        /// returns IntPtr.Zero when none matches.
        /// </summary>
        public IntPtr findError()
        {
            return FindWindow(null, "SEGGER J-Link V6.32h - Emulator selection");
        }
        [DllImport("User32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, string lParam);
        /// <summary>
        /// SendMessage waits until the target window has handled WM_CLOSE before returning.
        /// </summary>
        public void closeError(IntPtr hwnd)
        {
            SendMessage(hwnd, WM_CLOSE,IntPtr.Zero,null);
        }


        
    }
}
