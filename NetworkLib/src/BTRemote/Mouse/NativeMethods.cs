/*
 * Declares the user32 call that moves the cursor to a screen position.
 */
using System.Runtime.InteropServices;

namespace BTRemote.Mouse
{
    internal static class NativeMethods
    {
        [DllImport("user32.dll")]
        public static extern bool SetCursorPos(int x, int y);
    }
}
