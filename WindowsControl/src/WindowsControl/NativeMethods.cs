/*
 * Declares the Win32 entry points and constants the plugin code calls through P/Invoke. They cover
 * ending or suspending the session, reading and writing the screensaver setting, enabling a token
 * privilege, and walking top-level windows to read their owning process's module name. Everything
 * is static and holds no state, and the struct and delegate types give the marshaller the exact
 * native shapes.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace WindowsControl
{
    /// <summary>
    /// The Windows calls made by the controller and the window finder.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Flags for ExitWindowsEx: 0 alone ends the session, 0x2 restarts and 0x8 powers off.
        /// </summary>
        public const uint EWX_LOGOFF = 0x0;
        public const uint EWX_REBOOT = 0x2;
        public const uint EWX_POWEROFF = 0x8;
        /// <summary>
        /// SystemParametersInfo actions that read and write whether the screensaver is enabled; 0x3
        /// combines updating the user profile (0x1) with broadcasting the change (0x2).
        /// </summary>
        public const uint SPI_GETSCREENSAVEACTIVE = 0x0010;
        public const uint SPI_SETSCREENSAVEACTIVE = 0x0011;
        public const uint SPIF_UPDATEINIFILE_SENDCHANGE = 0x3;
        /// <summary>
        /// Token access rights requested together when enabling a privilege, and the attribute bit
        /// that switches the privilege on.
        /// </summary>
        public const uint TOKEN_ADJUST_PRIVILEGES = 0x20;
        public const uint TOKEN_QUERY = 0x8;
        public const int SE_PRIVILEGE_ENABLED = 0x2;
        /// <summary>
        /// 0x400 | 0x10, query-information and read-memory access to a process.
        /// </summary>
        public const uint PROCESS_QUERY_INFORMATION_VM_READ = 0x0410;
        public const int SW_RESTORE = 9;

        /// <summary>
        /// Callback for EnumWindows: returning true continues the walk, and false stops it.
        /// </summary>
        public delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);

        /// <summary>
        /// Mirrors TOKEN_PRIVILEGES with exactly one LUID-and-attributes entry. Pack 4 keeps Luid
        /// at offset 4 rather than 8, giving the 16-byte native layout, and Count must stay 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct TokenPrivileges
        {
            public int Count;
            public long Luid;
            public int Attributes;
        }

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool ExitWindowsEx(uint flags, uint reason);

        /// <summary>
        /// The native function takes and returns one-byte BOOLEAN values, hence the I1 marshalling
        /// on the return and on each argument.
        /// </summary>
        [DllImport("powrprof.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetSuspendState([MarshalAs(UnmanagedType.I1)] bool hibernate, [MarshalAs(UnmanagedType.I1)] bool forceCritical, [MarshalAs(UnmanagedType.I1)] bool disableWakeEvent);

        /// <summary>
        /// Overload for the get action: the native call writes the result through the reference.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SystemParametersInfoW")]
        public static extern bool SystemParametersInfo(uint action, uint param, ref bool value, uint winIni);

        /// <summary>
        /// Overload for set actions, where the new value travels in param and the pointer is null.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SystemParametersInfoW")]
        public static extern bool SystemParametersInfo(uint action, uint param, IntPtr value, uint winIni);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool OpenProcessToken(IntPtr process, uint access, out IntPtr token);

        [DllImport("advapi32.dll", EntryPoint = "LookupPrivilegeValueW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool LookupPrivilegeValue(string systemName, string name, out long luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool AdjustTokenPrivileges(IntPtr token, bool disableAll, ref TokenPrivileges newState, uint length, IntPtr previousState, IntPtr returnLength);

        [DllImport("user32.dll")]
        public static extern bool EnumWindows(EnumWindowsProc proc, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hwnd);

        [DllImport("user32.dll", EntryPoint = "GetWindowTextLengthW")]
        public static extern int GetWindowTextLength(IntPtr hwnd);

        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hwnd, out uint processId);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hwnd);

        [DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr hwnd);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hwnd, int cmdShow);

        [DllImport("kernel32")]
        public static extern IntPtr OpenProcess(uint access, bool inheritHandle, uint processId);

        [DllImport("kernel32")]
        public static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Fills baseName with up to size characters of the module name and returns the count
        /// copied, or 0 on failure.
        /// </summary>
        [DllImport("psapi.dll", EntryPoint = "GetModuleBaseNameW", CharSet = CharSet.Unicode)]
        public static extern uint GetModuleBaseName(IntPtr process, IntPtr module, StringBuilder baseName, uint size);
    }
}
