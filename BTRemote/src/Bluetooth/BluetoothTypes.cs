using System.Collections.Generic;
using System.Windows;
using BTRemote;
using NetworkLib;
using EvriNo.RemoteProfiles;
using EvriNo;

namespace Bluetooth
{
    /// <summary>
    /// The plugin stores the chosen size as text taken from BTOptions.PacketSizeOptions, so these
    /// names need not match the strings kept in settings.
    /// </summary>
    public enum PacketSize
    {
        size1k,
        size2k,
        size4k,
        size8k,
        size16k
    }

    /// <summary>
    /// Initialise compares the saved setting against the literal strings "Automatic" and "ComPort",
    /// so renaming a member here does not change which server starts.
    /// </summary>
    public enum ConnectionType
    {
        Automatic,
        ComPort
    }

    /// <summary>
    /// Used by the BluetoothController to report communication events 
    /// </summary>
    public delegate void BTLogMessageDelegate(string mssg, PluginLogCategory category);

    public delegate void ClientConnectedDelegate(ClientDetails clientDetails);

    /// <summary>
    /// Signifies that the Remote app has closed, the connection has timed out, or communications have been lost with the Remote app
    /// </summary>
    public delegate void ClientOfflineDelegate();

    /// <summary>
    /// Supplies the profile names offered to the phone; the plugin answers it through the host's
    /// bound profile-names delegate.
    /// </summary>
    public delegate List<string> GetProfileListDelegate();
    public delegate RemoteProfile GetRemoteProfileDelegate(string profileName);

    /// <summary>
    /// Used to notify of new Remote commands
    /// </summary>
    public delegate void CommandReceivedDelegate(RemoteCommand remoteCommand);
}
