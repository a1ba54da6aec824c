/*
 * Moves the screen cursor to the given coordinates through NativeMethods.SetCursorPos; the class
 * cannot be instantiated from outside.
 */
using System.Runtime.InteropServices; // DllImport
using System.Drawing; // Size

namespace BTRemote.Mouse
{
    public class MouseControl
    {
        private MouseControl() { }

        public static void SetCursorPosition(int x, int y)
        {
            NativeMethods.SetCursorPos(x, y);
        }
    }
}
