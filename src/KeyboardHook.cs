using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.ComponentModel;
namespace pRoof
{
    class KeyboardHook
    {
        public List<Keys> HookedKeys = new List<Keys>();
        IntPtr hhook = IntPtr.Zero;

        public enum KeyModifiers
        {
            None = 0,
            Alt = 1,
            Ctrl = 2,
            Shift = 4,
            FunctionKey = 8
        };
        public Dictionary<int, Byte> keycodeToScanCode;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;

        public KeyboardHook()
        {
            // Enum.Parse accepts a numeric string, so every code from 0 to 254 is added, including
            // codes Keys gives no name.
            for (int i = 0; i <= 0xfe; i++)
                HookedKeys.Add((Keys)(Enum.Parse(typeof(Keys), i.ToString())));
            // Dictionary.Add throws on a repeated key, so each key code may appear only once or
            // the constructor fails.
            keycodeToScanCode = new Dictionary<int, byte>();
            keycodeToScanCode.Add(65, 0x04);
            keycodeToScanCode.Add(66, 0x05);
            keycodeToScanCode.Add(67, 0x06);
            keycodeToScanCode.Add(68, 0x07);
            keycodeToScanCode.Add(69, 0x08);
            keycodeToScanCode.Add(70, 0x09);
            keycodeToScanCode.Add(71, 0x0a);
            keycodeToScanCode.Add(72, 0x0b);
            keycodeToScanCode.Add(73, 0x0c);
            keycodeToScanCode.Add(74, 0x0d);
            keycodeToScanCode.Add(75, 0x0e);
            keycodeToScanCode.Add(76, 0x0f);
            keycodeToScanCode.Add(77, 0x10);
            keycodeToScanCode.Add(78, 0x11);
            keycodeToScanCode.Add(79, 0x12);
            keycodeToScanCode.Add(80, 0x13);
            keycodeToScanCode.Add(81, 0x14);
            keycodeToScanCode.Add(82, 0x15);
            keycodeToScanCode.Add(83, 0x16);
            keycodeToScanCode.Add(84, 0x17);
            keycodeToScanCode.Add(85, 0x18);
            keycodeToScanCode.Add(86, 0x19);
            keycodeToScanCode.Add(87, 0x1a);
            keycodeToScanCode.Add(88, 0x1b);
            keycodeToScanCode.Add(89, 0x1c);
            keycodeToScanCode.Add(90, 0x1d);
            keycodeToScanCode.Add(49, 0x1e);
            keycodeToScanCode.Add(50, 0x1f);
            keycodeToScanCode.Add(51, 0x20);
            keycodeToScanCode.Add(52, 0x21);
            keycodeToScanCode.Add(53, 0x22);
            keycodeToScanCode.Add(54, 0x23);
            keycodeToScanCode.Add(55, 0x24);
            keycodeToScanCode.Add(56, 0x25);
            keycodeToScanCode.Add(57, 0x26);
            keycodeToScanCode.Add(48, 0x27);

            keycodeToScanCode.Add(13, 0x28);
            keycodeToScanCode.Add(27, 0x29);
            keycodeToScanCode.Add(8, 0x2a);
            keycodeToScanCode.Add(9, 0x2b);
            keycodeToScanCode.Add(32, 0x2c);
            keycodeToScanCode.Add(189, 0x2d);
            keycodeToScanCode.Add(187, 0x2e);
            keycodeToScanCode.Add(219, 0x2f);
            keycodeToScanCode.Add(221, 0x30);
            keycodeToScanCode.Add(220, 0x31);
            keycodeToScanCode.Add(186, 0x33);
            keycodeToScanCode.Add(222, 0x34);
            keycodeToScanCode.Add(192, 0x35);
            keycodeToScanCode.Add(188, 0x36);
            keycodeToScanCode.Add(190, 0x37);
            keycodeToScanCode.Add(191, 0x38);
            keycodeToScanCode.Add(20, 0x39);

            keycodeToScanCode.Add(112, 0x3a);
            keycodeToScanCode.Add(113, 0x3b);
            keycodeToScanCode.Add(114, 0x3c);
            keycodeToScanCode.Add(115, 0x3d);
            keycodeToScanCode.Add(116, 0x3e);
            keycodeToScanCode.Add(117, 0x3f);
            keycodeToScanCode.Add(118, 0x40);
            keycodeToScanCode.Add(119, 0x41);
            keycodeToScanCode.Add(120, 0x42);
            keycodeToScanCode.Add(121, 0x43);
            keycodeToScanCode.Add(122, 0x44);
            keycodeToScanCode.Add(123, 0x45);

            keycodeToScanCode.Add(44, 0x46);
            keycodeToScanCode.Add(145, 0x47);
            keycodeToScanCode.Add(19, 0x48);
            keycodeToScanCode.Add(45, 0x49);
            keycodeToScanCode.Add(36, 0x4a);
            keycodeToScanCode.Add(33, 0x4b);
            keycodeToScanCode.Add(46, 0x4c);
            keycodeToScanCode.Add(35, 0x4d);
            keycodeToScanCode.Add(34, 0x4e);
            keycodeToScanCode.Add(39, 0x4f);
            keycodeToScanCode.Add(37, 0x50);
            keycodeToScanCode.Add(40, 0x51);
            keycodeToScanCode.Add(38, 0x52);

            keycodeToScanCode.Add(144, 0x53);
            keycodeToScanCode.Add(111, 0x54);
            keycodeToScanCode.Add(106, 0x55);
            keycodeToScanCode.Add(109, 0x56);
            keycodeToScanCode.Add(107, 0x57);

            keycodeToScanCode.Add(97, 0x59);
            keycodeToScanCode.Add(98, 0x5a);
            keycodeToScanCode.Add(99, 0x5b);
            keycodeToScanCode.Add(100, 0x5c);
            keycodeToScanCode.Add(101, 0x5d);
            keycodeToScanCode.Add(102, 0x5e);
            keycodeToScanCode.Add(103, 0x5f);
            keycodeToScanCode.Add(104, 0x60);
            keycodeToScanCode.Add(105, 0x61);
            keycodeToScanCode.Add(96, 0x62);
            keycodeToScanCode.Add(110, 0x63);
            keycodeToScanCode.Add(93, 0x65);

            keycodeToScanCode.Add((int)Keys.LWin, 0xe3);
            keycodeToScanCode.Add((int)Keys.RWin, 0xe7);
        }
        //功能键
        public enum functionKey
        {
            LCtrl = 0xA2, LShift = 0xA0, LAlt = 0xA4, LWin = 0x5B,
            RCtrl = 0xA3, RShift = 0xA1, RAlt = 0xA5, RWin = 0x5C,
            NumLock = 0x90, CapsLock = 0x14, ScrollLock = 0x91
        }

        //钩子参数结构
        [StructLayout(LayoutKind.Sequential)]
        public struct keyboardHookStruct
        {
            /// <summary>
            /// The hook reads this layout from the pointer Windows passes, so field order and sizes
            /// must not change.
            /// </summary>
            public int vkCode;
            public int scanCode;
            public int flags;
            public int time;
            public int dwExtraInfo;
        }

        //API函数、回调
        private const int WH_KEYBOARD_LL = 13;
        private const int WM_KEYDOWN = 0X100;
        private const int WM_KEYUP = 0X101;
        private const int WM_SYSKEYDOWN = 0X104;
        private const int WM_SYSKEYUP = 0X105;
        public delegate int KeyboardHookProc(int code, int wParam, ref keyboardHookStruct lParam);
        /// <summary>
        /// Static so the delegate stays reachable while native code holds its pointer; it also
        /// means one hook per process, whatever the instance.
        /// </summary>
        static KeyboardHookProc callbackDelegate;
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr SetWindowsHookEx(int idHook, KeyboardHookProc callback, IntPtr hInstance, uint threadId);
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool UnhookWindowsHookEx(IntPtr hInstance);
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern int CallNextHookEx(IntPtr idHook, int nCode, int wParam, ref keyboardHookStruct lParam);
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr LoadLibrary(String lpFileName);
        [DllImport("user32.dll")]
        static extern bool SetCursorPos(int X, int Y);

        //安装钩子
        public void hook()
        {
            // The check is on the static delegate, so a second KeyboardHook instance also throws
            // here.
            if (callbackDelegate != null) throw new InvalidOperationException("can't hook more than once");
            // A global low-level hook (thread id 0) takes a module handle; the User32 handle fills
            // that argument.
            IntPtr hModule = LoadLibrary("User32");
            callbackDelegate = new KeyboardHookProc(hookProc);
            hhook = SetWindowsHookEx(WH_KEYBOARD_LL,
                                     callbackDelegate,
                                     hModule,
                                     0);
            // With no arguments Win32Exception reads the last error, which SetLastError = true
            // keeps for this call.
            if (hhook == IntPtr.Zero) throw new Win32Exception();
        }

        //卸载钩子
        public void unhook()
        {
			// Errors are swallowed so the finalizer never throws; the delegate is cleared only
			// after a successful unhook, so a failed unhook keeps hook() refusing.
			try{
            if (callbackDelegate == null) return;
            bool success = UnhookWindowsHookEx(hhook);
            if (!success) throw new Win32Exception();
            callbackDelegate = null;
			}catch{
			}
        }
        /// <summary>
        /// Removes the hook when the object is collected if unhook was never called.
        /// </summary>
        ~KeyboardHook()
        {
            unhook();
        }

        //钩子回调函数
        protected int hookProc(int code, int wParam, ref keyboardHookStruct lParam)
        {
            // Negative codes must go straight on to the next hook without being examined.
            if (code >= 0)
            {
                // Built from the bare key code, so Modifiers is always None; handlers must read
                // modifier state themselves.
                Keys key = (Keys)lParam.vkCode;
                KeyEventArgs kea = new KeyEventArgs(key);
                // The system variants are included so keys pressed with Alt held still raise the
                // events.
                if ((wParam == WM_KEYDOWN || wParam == WM_SYSKEYDOWN) && (KeyDown != null))
                {
                    KeyDown(this, kea);
                }
                else if ((wParam == WM_KEYUP || wParam == WM_SYSKEYUP) && (KeyUp != null))
                {
                    KeyUp(this, kea);
                }
                // A nonzero result stops the key, so setting Handled keeps it from other hooks
                // and applications.
                if (kea.Handled)
                    return 1;
            }

            return CallNextHookEx(hhook, code, wParam, ref lParam);
        }

    }
}
