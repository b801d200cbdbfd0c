/*
 * Re-parents a given window under the desktop's Program Manager window through user32, so the
 * window stays on the desktop.
 */
using System;
using System.Runtime.InteropServices;

namespace 软件助手
{
    public class PulicFromFunction
    {
        [DllImport("user32")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32")]
        private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        /// <summary>
        /// 程序固定到桌面
        /// </summary>
        /// <param name="handle"></param>
        public void setwinTop(IntPtr handle)
        {
            // If no "Progman" window is found, IntPtr.Zero is passed on, and SetParent's result is
            // ignored.
            IntPtr desktopWindow = FindWindow("Progman", null);
            SetParent(handle, desktopWindow);
        }

    }
}
