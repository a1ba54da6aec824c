/*
 * Wraps a native window finder so managed code can list visible windows by process name. The
 * constructor gives the native object a function pointer to OnVisibleWindowFound, and a GCHandle
 * keeps that delegate alive. FindVisibleWindows stores the caller's delegate and starts the native
 * search, which calls OnVisibleWindowFound for each window. OnVisibleWindowFound trims the process
 * name and passes it on. Dispose deletes the native object, and FindVisibleWindows must not be
 * called after that because the pointer is then null.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Threading;
using Vectir.ControlLib.Controls;
using EvriNo;

public class VisibleWindowFinder : IDisposable
{
/// <summary>
/// Null after disposal. Each path that deletes the native object clears this field first, so the
/// object is deleted at most once.
/// </summary>
unsafe private WindowFinder* windowFinder = null;

public delegate void VisibleWindowFoundDelegate(string processName, int hwnd);
unsafe private delegate void WindowFoundDelegate(char* lptstrProcessName, HWND__* hwnd);

private VisibleWindowFoundDelegate visibleWindowFoundDelegate;

private GCHandle gch;

unsafe public VisibleWindowFinder() {
  WindowFoundDelegate windowFoundDelegate = new WindowFoundDelegate(this.OnVisibleWindowFound);
  // The handle keeps the delegate alive while the native finder holds its function pointer.
  this.gch = GCHandle.Alloc(windowFoundDelegate);
  this.windowFinder = WindowFinder.Create(Marshal.GetFunctionPointerForDelegate(windowFoundDelegate));
}
// Calls the delegate once per visible top-level window, on the caller's thread.
unsafe public void FindVisibleWindows(VisibleWindowFoundDelegate visibleWindowFoundDlgt) {
  // Stored before the search starts because the native callbacks read the caller's delegate from
  // this field, not from a parameter.
  this.visibleWindowFoundDelegate = visibleWindowFoundDlgt;
  this.windowFinder->FindWindows();
}

unsafe private void ReleaseWindowFinder() {
  WindowFinder* finder = this.windowFinder;

  if (finder != null) {
    this.windowFinder = null;

    NativeModule.delete(finder);
  }
}
// Hooks into the WindowFinder C++ static callback
unsafe private void OnVisibleWindowFound(char* lptstrProcessName, HWND__* hwnd) {
  if (this.visibleWindowFoundDelegate != null) {
    string processName = new string(lptstrProcessName);
    // Cuts at the first all-lowercase or all-uppercase match and drops everything after it, so
    // "notepad.exe" becomes "notepad". A mixed-case name such as "App.Exe" is passed on whole.
    if (processName.Contains(".exe")) {
      processName = processName.Remove(processName.IndexOf(".exe"));
    } else if (processName.Contains(".EXE")) {
      processName = processName.Remove(processName.IndexOf(".EXE"));
    }
    this.visibleWindowFoundDelegate(processName, (int)hwnd);
  }
}
unsafe protected virtual void Dispose(
  [MarshalAsAttribute(UnmanagedType.U1)] bool disposing) {
  if (disposing) {
    WindowFinder* finder = this.windowFinder;

    if (finder != null) {
      this.windowFinder = null;

      NativeModule.delete(finder);
    }
  }
}
public void Dispose() {
  this.Dispose(true);
  GC.SuppressFinalize(this);
}
}
