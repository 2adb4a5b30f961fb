/*
 * Declares user32 ReleaseCapture and SendMessage so managed code can call them directly.
 */
using System;
using System.Runtime.InteropServices;

namespace SafeUpdate
{
    public class Win32
    {
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
    }
}
