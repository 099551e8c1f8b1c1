using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace pRoof
{
    class HotKey
    {
        /// <summary>
        /// Values combine bitwise, so Ctrl | Shift passes 6 as the modifier argument.
        /// </summary>
        [Flags]
        public enum KeyModifiers
        {
            None = 0,
            Alt = 1,
            Ctrl = 2,
            Shift = 4,
            FunctionKey = 8
        }
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, KeyModifiers fsModifiers, Keys vk);
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);
    }
}
