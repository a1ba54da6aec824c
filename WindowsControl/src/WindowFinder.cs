using System;
using System.Runtime.InteropServices;
using System.Text;
using WindowsControl;

/// <summary>
/// A window handle, as user32 declares it.
/// </summary>
public struct HWND__
{
    public int unused;
}

/// <summary>
/// Native-style finder: walks the visible, titled top-level windows through user32 and calls its
/// callback with each window's process name and handle.
/// </summary>
public unsafe struct WindowFinder
{
    private IntPtr windowFoundCallback;

    public static WindowFinder* Create(IntPtr windowFoundCallback)
    {
        WindowFinder* finder = (WindowFinder*)Marshal.AllocHGlobal(sizeof(WindowFinder));
        finder->windowFoundCallback = windowFoundCallback;
        return finder;
    }

    public void FindWindows()
    {
        delegate* unmanaged[Stdcall]<char*, HWND__*, void> callback = (delegate* unmanaged[Stdcall]<char*, HWND__*, void>)windowFoundCallback;
        NativeMethods.EnumWindows(delegate(IntPtr hwnd, IntPtr lParam)
        {
            if (NativeMethods.IsWindowVisible(hwnd) && NativeMethods.GetWindowTextLength(hwnd) > 0)
            {
                string processName = GetProcessName(hwnd);
                if (processName.Length > 0)
                {
                    fixed (char* name = processName)
                    {
                        callback(name, (HWND__*)hwnd.ToPointer());
                    }
                }
            }
            return true;
        }, IntPtr.Zero);
    }

    private static string GetProcessName(IntPtr hwnd)
    {
        uint processId;
        NativeMethods.GetWindowThreadProcessId(hwnd, out processId);
        IntPtr process = NativeMethods.OpenProcess(NativeMethods.PROCESS_QUERY_INFORMATION_VM_READ, false, processId);
        if (process == IntPtr.Zero)
            return "";
        StringBuilder name = new StringBuilder(260);
        NativeMethods.GetModuleBaseName(process, IntPtr.Zero, name, (uint)name.Capacity);
        NativeMethods.CloseHandle(process);
        return name.ToString();
    }
}

/// <summary>
/// Frees what WindowFinder.Create allocated, as the C++ delete operator did.
/// </summary>
internal static class NativeModule
{
    public static unsafe void delete(void* pointer)
    {
        Marshal.FreeHGlobal((IntPtr)pointer);
    }
}
