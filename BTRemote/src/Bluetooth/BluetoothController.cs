/*
 * Chooses, starts and owns one Bluetooth transport (a COM port control, or the Microsoft or
 * Widcomm stack) behind the IBTController interface, and relays what that transport reports back
 * to the host through delegates given at construction or registration. The host calls
 * StartAutoConnection or StartCOMPortConnection, and either one closes the previous transport
 * first. The transport then calls back into ClientConnected, ClientOffline, CommandReceived,
 * StackMessage and the profile and setting getters, which update clientOnline, clientInfo and
 * activeProfile. RegisterGetSettingDelegate must be called before StartAutoConnection, because
 * that path reads packet size and flow control through the setting delegate.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using BTRemote;
using Bluetooth.Widcomm;
using Bluetooth;
using Bluetooth.MS;
using NetworkLib;
using EvriNo;
using EvriNo.RemoteProfiles;
using System.Windows.Forms;
using System.Reflection;
using Microsoft.Win32;

namespace Bluetooth
{
    public class BluetoothController : IBTController
    {
        /// <summary>
        /// The one active transport; each start path replaces it, and power-mode events and Close
        /// act on whatever it holds at that moment.
        /// </summary>
        BTStack btStack;
        BTLogMessageDelegate bTLogMessageDelegate;
        GetProfileListDelegate profileListDelegate;
        GetRemoteProfileDelegate getRemoteProfileDelegate;
        ClientConnectedDelegate clientConnectedDelegate;
        ClientOfflineDelegate clientOfflineDelegate;
        CommandReceivedDelegate commandReceivedDelegate;

        Boolean clientOnline;
        Boolean serverOnline;
        ClientDetails clientInfo;
        String btStackName;

        /// <summary>
        /// Profile last handed out by GetRemoteProfile; it is marked inactive when a different
        /// profile is requested or when the client goes offline.
        /// </summary>
        EvriNo.RemoteProfiles.RemoteProfile activeProfile;

        public BluetoothController(BTLogMessageDelegate pBTLogMessageDelegate, GetProfileListDelegate pProfileListDelegate,
                                    GetRemoteProfileDelegate pGetRemoteProfileDelegate, CommandReceivedDelegate cmndDlgt)
        {
            bTLogMessageDelegate = pBTLogMessageDelegate;
            profileListDelegate = pProfileListDelegate;
            getRemoteProfileDelegate = pGetRemoteProfileDelegate;
            commandReceivedDelegate = cmndDlgt;
            comPortConnectionActive = false;
            // Both handlers attach to static events, so the delegates keep this controller
            // reachable for the life of the process; the resolve handler lets NetworkLib load from
            // the plugin folder.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(MyResolveEventHandler);
            SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
        }

        /// <summary>
        /// True while btStack holds a COMPortControl created by StartCOMPortConnection;
        /// StartAutoConnection clears it.
        /// </summary>
        private Boolean comPortConnectionActive;
        private EvriNo.GetSettingDelegate getSettingDelegate;

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean StartCOMPortConnection(String portName)
        {
            Bluetooth.COMPort.COMPortControl com;
            BTStack stack;
            Boolean r = false;
            com = null;
            // A second call while a COM connection is active reuses the existing control and only
            // reopens the port; otherwise any other stack is closed, and a fresh COMPortControl is
            // built and initialised, which also starts its port monitor timer.
            if ((comPortConnectionActive == true) && (btStack != null))
            {
                try
                {
                    com = (Bluetooth.COMPort.COMPortControl)this.btStack;
                }
                catch (Exception)
                {
                    this.StackMessage("Error casting btStack as COMPortControl");
                }
            }
            else
            {
                stack = btStack;
                if (stack != null)
                {
                    stack.Close();
                    btStack = null;
                }
                com = new Bluetooth.COMPort.COMPortControl(this);
                btStack = com;
                com.Initialise();
                comPortConnectionActive = true;
            }
            if (com != null)
            {
                r = com.OpenComPort(portName);
                if (r)
                {
                    // The name records which installed stack forced the COM route, checked in the
                    // same order as in StartAutoConnection.
                    if (Bluetooth.BlueSoleil.BlueSoleilTest.IsBlueSoleilActive())
                        btStackName = "BlueSoleil - COM Port connection required";
                    else if (Bluetooth.Toshiba.ToshibaTest.IsToshibaActive())
                        btStackName = "Toshiba - COM Port connection required";
                    else
                        btStackName = "Microsoft or Widcomm using COM Port";
                    serverOnline = true;
                    r = true;
                }
                else
                {
                    StackMessage(portName + " failed to open!");
                    serverOnline = false;
                }
            }
            // btStack is non-null here whenever either branch above ran to its end, so the client
            // type is set even when the port failed to open.
            stack = btStack;
            if (stack != null)
            {
                stack.SetClientType(ClientType.BT_CLNT_COMPORT);
            }
            return r;
        }

        /// <summary>
        /// Closes any stack and starts the Bluetooth stack that is present: the Microsoft stack, else
        /// Widcomm. BlueSoleil and Toshiba need a COM port connection. True when a stack is online.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean StartAutoConnection()
        {
            StackMessage("Starting auto-connection");
            BTStack stack = btStack;
            if (stack != null)
            {
                stack.Close();
                btStack = null;
            }
            // All status flags are reset before probing, so a failed probe leaves the controller
            // reporting no server and no client.
            comPortConnectionActive = false;
            serverOnline = false;
            clientOnline = false;
            stack = null;

            // BlueSoleil and Toshiba only set a name and leave stack null, so this call returns
            // false and the host has to use StartCOMPortConnection instead.
            if (Bluetooth.BlueSoleil.BlueSoleilTest.IsBlueSoleilActive())
                btStackName = "BlueSoleil - COM Port connection required";
            else if (Bluetooth.Toshiba.ToshibaTest.IsToshibaActive())
                btStackName = "Toshiba - COM Port connection required";
            else
            {
                // The Microsoft stack is tried first; Widcomm is tried only when the Microsoft
                // Initialise returns false.
                MicrosoftControl ms = new MicrosoftControl(this);
                if (ms.Initialise())
                {
                    stack = ms;
                    btStackName = "Microsoft";
                }
                else if (WidcommControl.IsStackActive())
                {
                    WidcommControl widcomm = new WidcommControl(this);
                    if (widcomm.Initialise())
                    {
                        stack = widcomm;
                        btStackName = "Widcomm";
                    }
                }
            }

            if (stack == null)
            {
                StackMessage("No Bluetooth stack started");
                return false;
            }

            btStack = stack;
            // Settings are pushed only after the stack is initialised; both getters go through the
            // setting delegate, which must already be registered.
            stack.SetPacketSize(GetPacketSize());
            stack.SetFlowControl(IsFlowControlEnabled());
            stack.SetClientType(ClientType.BT_CLNT_AUTO);
            serverOnline = true;
            StackMessage(btStackName + " stack online");
            return true;
        }

        public void RegisterClientConnectDelegate(ClientConnectedDelegate clientConnectDelegate)
        {
            this.clientConnectedDelegate = clientConnectDelegate;
        }

        public void RegisterClientOfflineDelegate(ClientOfflineDelegate clientOfflineDlgte)
        {
            this.clientOfflineDelegate = clientOfflineDlgte;
        }

        public void RegisterGetSettingDelegate(GetSettingDelegate getSettingDlgt)
        {
            this.getSettingDelegate = getSettingDlgt;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean Close()
        {
            // Closes the transport but keeps the btStack reference, so power events still reach it
            // and the next start call closes it again. The result is the stack's Close result, or
            // true when there is no stack.
            BTStack stack;
            bool r = true;
            stack = btStack;
            if (stack != null)
            {
                r = stack.Close();
            }
            this.serverOnline = false;
            return r;
        }

        public Boolean IsClientOnline
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return clientOnline;
            }
        }

        public Boolean IsServerOnline
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return serverOnline;
            }
        }

        public ClientDetails Client
        {
            get
            {
                return clientInfo;
            }
        }

        public String BTStackName
        {
            get
            {
                return btStackName;
            }
        }

        /// <summary>
        /// Log lines from every transport pass through here into the host's log delegate under the
        /// General category.
        /// </summary>
        public virtual void StackMessage(String logMessge)
        {
            bTLogMessageDelegate(logMessge, PluginLogCategory.General);
        }

        public virtual List<String> GetProfileList()
        {
            return profileListDelegate();
        }

        public virtual EvriNo.RemoteProfiles.RemoteProfile GetRemoteProfile(String profileName)
        {
            // Asking again for the same profile keeps it active; a different name first marks the
            // old one inactive. If the delegate throws, the exception is logged and the previous
            // activeProfile is returned unchanged, even if it was just marked inactive.
            if (activeProfile != null && activeProfile.ProfileName != profileName)
                activeProfile.ProfileActive = false;

            try
            {
                activeProfile = getRemoteProfileDelegate(profileName);
            }
            catch (Exception err)
            {
                StackMessage("GetRemoteProfile exception. Message = " + err.Message.ToString() + ". Profile = " + profileName);
            }

            return activeProfile;
        }

        public virtual EvriNo.RemoteProfiles.RemoteProfile GetActiveProfile()
        {
            return activeProfile;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean IsFlowControlEnabled()
        {
            Boolean result = true;
            String fcValue;

            // Only the exact value "Disabled" turns flow control off; null or any other text
            // leaves it on.
            fcValue = getSettingDelegate("FlowControl");
            if (fcValue == "Disabled")
                result = false;

            return result;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean GetSetting()
        {
            // Reads the setting stored under this fixed key and returns true only for the exact
            // text "True"; null or any other value gives false.
            String passwordString = getSettingDelegate("JH7B4-E3WS1-65LQP");
            Boolean result = (passwordString == "True") ? true : false;

            return result;
        }

        public virtual Int32 GetPacketSize()
        {
            // Default used when the setting is absent, that is when the delegate returns null.
            int packetSize = 2048;

            String packetSetting = getSettingDelegate("PacketSize");
            if (packetSetting != null)
            {
                // An unmatched setting keeps index 0 and so yields 1024, not 2048. For example,
                // "4k" matches index 2 and gives 4096, while null skips the lookup and gives 2048.
                int optionIndex = 0;
                for (int i = 0; i < BTOptions.PacketSizeOptions.Length; i++)
                {
                    if (BTOptions.PacketSizeOptions[i] == packetSetting)
                        optionIndex = i;
                }
                // The case order must follow BTOptions.PacketSizeOptions, whose entries run from
                // 1k to 16k.
                switch (optionIndex)
                {
                    case 0:
                        packetSize = 1024;
                        break;
                    case 1:
                        packetSize = 2048;
                        break;
                    case 2:
                        packetSize = 4096;
                        break;
                    case 3:
                        packetSize = 8192;
                        break;
                    case 4:
                        packetSize = 16384;
                        break;
                }
            }
            return packetSize;
        }

        /// <summary>
        /// Called by the active transport when a client connects; the flag and details are set
        /// before the host is notified, so the host's handler already sees them through Client and
        /// IsClientOnline.
        /// </summary>
        public virtual void ClientConnected(ClientDetails clientDetails)
        {
            this.clientOnline = true;
            this.clientInfo = clientDetails;
            if (this.clientConnectedDelegate != null)
                this.clientConnectedDelegate(clientDetails);
        }

        public virtual void ClientOffline()
        {
            this.clientOnline = false;

            // Dropping the profile means the next client starts with none until GetRemoteProfile
            // is called again.
            if (activeProfile != null)
            {
                activeProfile.ProfileActive = false;
                activeProfile = null;
            }

            if (this.clientOfflineDelegate != null)
                this.clientOfflineDelegate();
        }

        public virtual void CommandReceived(BTRemote.RemoteCommand remoteCommand)
        {
            if (this.commandReceivedDelegate != null)
                this.commandReceivedDelegate(remoteCommand);
        }

        /// <summary>
        /// No password is supplied, and IsPasswordEnabled below reports password checking as off.
        /// </summary>
        public virtual String GetPassword()
        {
            return null;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual Boolean IsPasswordEnabled()
        {
            return false;
        }

        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Power events are forwarded to whichever stack is current; power modes other than
            // Suspend and Resume are ignored.
            if (btStack != null)
            {
                if (e.Mode == PowerModes.Suspend)
                    btStack.Suspend();
                else if (e.Mode == PowerModes.Resume)
                    btStack.Resume();
            }
        }

        Assembly MyResolveEventHandler(object sender, ResolveEventArgs args)
        {
            Assembly myAssembly = null;
            String plugPath;
            String networkLibName = "NetworkLib";

            // Any requested assembly whose name contains NetworkLib is loaded from
            // Plugins\Hardware beside the executable; returning null for other names leaves their
            // resolution to the runtime as usual.
            if (args.Name.IndexOf(networkLibName) != -1)
            {
                plugPath = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
                plugPath = plugPath + "\\Plugins\\Hardware\\";
                String assemblyName = "NetworkLib.dll";
                myAssembly = Assembly.LoadFrom(plugPath + assemblyName);
            }

            return myAssembly;
        }
    }

    public static class BTOptions
    {
        /// <summary>
        /// Display strings for the packet-size setting; their order gives the index that
        /// GetPacketSize maps to a byte count.
        /// </summary>
        private static string[] packetSizeOptions = new String[] { "1k", "2k", "4k", "8k", "16k" };
        /// <summary>
        /// A shorter list of packet sizes that stops at 4k.
        /// </summary>
        private static string[] comPortpacketSizeOptions = new String[] { "1k", "2k", "4k" };
        /// <summary>
        /// The two ways a transport can be chosen, matching StartAutoConnection and
        /// StartCOMPortConnection.
        /// </summary>
        private static string[] connectionTypes = new String[] { "Automatic", "ComPort" };

        public static string[] PacketSizeOptions
        {
            get
            {
                return packetSizeOptions;
            }
        }

        public static string[] COMPortPacketSizeOptions
        {
            get
            {
                return comPortpacketSizeOptions;
            }
        }

        public static string[] ConnectionTypes
        {
            get
            {
                return connectionTypes;
            }
        }
    }
}
