using System;

/// <summary>
/// The native serial port ManagedComPort drives: the Win32 handle (0 when closed) and the last error
/// a call on it gave.
/// </summary>
public struct COMPort
{
    public nint comPort;
    public Int32 lastError;
}
