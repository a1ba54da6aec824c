/*
 * Lists what a stack needs from its controller. It covers logging, profile and setting lookups,
 * and the packet size and password checks. It also reports a client connecting, going offline or
 * sending a command.
 */
using System.Collections.Generic;
using EvriNo.RemoteProfiles;

namespace NetworkLib
{
    /// <summary>
    /// What a phone-link stack asks of the plugin's controller.
    /// </summary>
    public interface IBTController
    {
        void StackMessage(string logMessge);
        List<string> GetProfileList();
        RemoteProfile GetRemoteProfile(string profileName);
        RemoteProfile GetActiveProfile();
        bool IsFlowControlEnabled();
        bool GetSetting();
        int GetPacketSize();
        void ClientConnected(ClientDetails clientDetails);
        void ClientOffline();
        void CommandReceived(BTRemote.RemoteCommand remoteCommand);
        string GetPassword();
        bool IsPasswordEnabled();
    }
}
