using System;

/// <summary>
/// The native Widcomm RFCOMM server WidcommControl drives; its leading field is the one the control sets.
/// </summary>
public struct WidcommStackRfcomm
{
    public int transmitMTU;
}
