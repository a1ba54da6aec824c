/*
 * Platform calls into user32: keybd_event injects a synthetic key press or release, through a
 * wrapper that widens its uint extra-info argument to UIntPtr, and SetForegroundWindow brings a
 * window to the front.
 */
using System;
using System.Runtime.InteropServices;

namespace Keyboard
{
    internal static class NativeMethods
    {
        [DllImport("user32.dll", EntryPoint = "keybd_event")]
        private static extern void KeybdEventNative(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);

        public static void keybd_event(byte bVk, byte bScan, uint dwFlags, uint dwExtraInfo)
        {
            KeybdEventNative(bVk, bScan, dwFlags, (UIntPtr)dwExtraInfo);
        }

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
