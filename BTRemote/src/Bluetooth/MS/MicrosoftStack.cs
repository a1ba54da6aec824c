using System;

/// <summary>
/// The native Microsoft-stack Bluetooth server MicrosoftControl drives; its leading fields are the
/// ones the control reads and sets (flags are 0 or 1).
/// </summary>
public struct MicrosoftStack
{
    public int shutDown;
    public int stackInitialised;
    public int clientPresent;
    public int bTPacketSize;
    public bool flowControl;
}
