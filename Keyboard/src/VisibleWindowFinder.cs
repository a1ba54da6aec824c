/*
 * Bridges a native window enumerator to managed code. The constructor gives the native
 * WindowFinder a function pointer to a private callback, and FindVisibleWindows records the
 * caller's delegate before starting a scan. For each window reported, the callback converts the
 * native strings, trims the executable extension and forwards process name, title and handle to
 * that delegate. Dispose deletes the native object.
 */
using System;
using System.Runtime.InteropServices;


public class VisibleWindowFinder : IDisposable
{
    private unsafe WindowFinder* windowFinder;
    private VisibleWindowFinder.VisibleWindowFoundDelegate visibleWindowFoundDelegate;
    private GCHandle gch;

    public unsafe VisibleWindowFinder()
    {
        VisibleWindowFinder.WindowFoundDelegate windowFoundDelegate = new VisibleWindowFinder.WindowFoundDelegate(this.OnVisibleWindowFound);
        // The GCHandle keeps the delegate reachable so the function pointer held by native code
        // stays valid.
        this.gch = GCHandle.Alloc(windowFoundDelegate);
        this.windowFinder = WindowFinder.Create(Marshal.GetFunctionPointerForDelegate(windowFoundDelegate));
    }

    public unsafe void FindVisibleWindows(VisibleWindowFinder.VisibleWindowFoundDelegate visibleWindowFoundDelegate)
    {
        // Replaced on every call, so reports go to the delegate of the latest scan.
        this.visibleWindowFoundDelegate = visibleWindowFoundDelegate;
        this.windowFinder->FindVisibleWindows();
    }

    private unsafe void ReleaseWindowFinder()
    {
        if (this.windowFinder != null)
        {
            NativeModule.delete(this.windowFinder);
        }
    }

    private unsafe void OnVisibleWindowFound(char* lptstrProcessName, char* lptstrWindowName, HWND__* hwnd)
    {
        if (this.visibleWindowFoundDelegate != null)
        {
            string processName, windowName;

            processName = new string(lptstrProcessName);
            if (processName.Contains(".exe"))
            {
                // Cuts at the first match, so "notepad.exe" becomes "notepad"; only all-lowercase
                // or all-uppercase extensions are trimmed.
                processName = processName.Remove(processName.IndexOf(".exe"));
            }
            else if (processName.Contains(".EXE"))
            {
                processName = processName.Remove(processName.IndexOf(".EXE"));
            }
            windowName = new string(lptstrWindowName);
            this.visibleWindowFoundDelegate(processName, windowName, (int)hwnd);
        }
    }

    protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        // Only an explicit Dispose deletes the native object, and the pointer is set to null so a
        // second call does nothing.
        if (disposing)
        {
            if (this.windowFinder != null)
            {
                NativeModule.delete(this.windowFinder);
                this.windowFinder = null;
            }
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public delegate void VisibleWindowFoundDelegate(string processName, string windowName, int hwnd);

    private unsafe delegate void WindowFoundDelegate(char* lptstrProcessName, char* lptstrWindowName, HWND__* hwnd);
}
