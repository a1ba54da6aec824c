/*
 * Lists the visible top-level windows for native code. Create allocates a finder on the unmanaged
 * heap that holds a native callback pointer. FindVisibleWindows walks every top-level window with
 * EnumWindows and passes that pointer through as lParam. For each visible window whose process can
 * be opened and named, OnWindow calls the callback with the process module name, the window title
 * and the handle. NativeModule.delete releases the finder with FreeHGlobal, matching the
 * AllocHGlobal in Create.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;


/// <summary>
/// A window handle as the native code passes it.
/// </summary>
internal struct HWND__
{
    public int unused;
}

/// <summary>
/// Native-side finder: enumerates the visible top-level windows and calls back with the process
/// name, the window title and the handle.
/// </summary>
internal unsafe struct WindowFinder
{
    private IntPtr windowFound;

    private delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);
    /// <summary>
    /// Held in a static field so the delegate handed to EnumWindows stays alive through every
    /// enumeration.
    /// </summary>
    private static readonly EnumWindowsProc enumWindowsProc = new EnumWindowsProc(OnWindow);

    public static WindowFinder* Create(IntPtr windowFound)
    {
        WindowFinder* finder = (WindowFinder*)Marshal.AllocHGlobal(sizeof(WindowFinder));
        finder->windowFound = windowFound;
        return finder;
    }

    public void FindVisibleWindows()
    {
        EnumWindows(enumWindowsProc, this.windowFound);
    }

    private static bool OnWindow(IntPtr hwnd, IntPtr lParam)
    {
        // Each skip returns true, which tells EnumWindows to continue; returning false would end
        // the walk.
        if (!IsWindowVisible(hwnd))
            return true;

        uint processId;
        GetWindowThreadProcessId(hwnd, out processId);
        IntPtr process = OpenProcess(0x0410, false, processId);
        if (process == IntPtr.Zero)
            return true;
        // The buffers hold 260 and 256 characters; longer process names or titles are cut to fit.
        StringBuilder processName = new StringBuilder(260);
        uint length = GetModuleBaseNameW(process, IntPtr.Zero, processName, (uint)processName.Capacity);
        CloseHandle(process);
        if (length == 0)
            return true;

        StringBuilder windowName = new StringBuilder(256);
        GetWindowTextW(hwnd, windowName, windowName.Capacity);

        // The strings are pinned only during the native call, so the callback must copy them if it
        // keeps them.
        fixed (char* lptstrProcessName = processName.ToString())
        fixed (char* lptstrWindowName = windowName.ToString())
        {
            ((delegate* unmanaged[Stdcall]<char*, char*, HWND__*, void>)lParam)(lptstrProcessName, lptstrWindowName, (HWND__*)hwnd);
        }
        return true;
    }

    [DllImport("user32.dll")]
    private static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

    [DllImport("user32.dll")]
    private static extern bool IsWindowVisible(IntPtr hWnd);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetWindowTextW(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

    [DllImport("kernel32")]
    private static extern IntPtr OpenProcess(uint dwDesiredAccess, bool bInheritHandle, uint dwProcessId);

    [DllImport("kernel32")]
    private static extern bool CloseHandle(IntPtr hObject);

    [DllImport("psapi.dll", CharSet = CharSet.Unicode)]
    private static extern uint GetModuleBaseNameW(IntPtr hProcess, IntPtr hModule, StringBuilder lpBaseName, uint nSize);
}

/// <summary>
/// Frees what the native side allocated.
/// </summary>
internal static class NativeModule
{
    public static unsafe void delete(void* pointer)
    {
        Marshal.FreeHGlobal((IntPtr)pointer);
    }
}
