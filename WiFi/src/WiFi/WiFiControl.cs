/*
 * Presents a WiFi link to the controller through the BTStack overrides, backed by one WiFiServer.
 * A StartServer overload must run first: it builds the server and hands it OnLogMessage and
 * OnMessageReceived, so server log lines reach the controller's StackMessage and received bytes
 * come back into this class. Send calls build short byte frames and pass them to the server.
 * CloseClientConnection and Reboot make the server drop its client and accept a new one. Settings
 * that matter only to other transports are accepted and ignored.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Vectir.ControlLib.Controls;
using NetworkLib;

namespace WiFi
{
    public partial class WiFiControl : BTStack
    {
        public unsafe delegate void MessageCallbackDelegate(SByte* str);


        public unsafe delegate void PacketReceivedDelegate(Byte* buffer, int packeLength);

        public delegate void MessageCompleteDelegate([MarshalAs(UnmanagedType.U1)] bool result);

        public delegate void ClientOfflineDelegate();

        //========== Wrapper delegates ==================

        public MessageCallbackDelegate
            messageCallbackDelegate;

        public PacketReceivedDelegate packetReceivedDelegate;
        public ClientOfflineDelegate clientOfflineDelegate;
        public MessageCompleteDelegate messageCompleteDelegate;

        private WiFiServer wiFiServer;
        bool hostNameActive;
        string ipAddress;
        string portNumber;

        public WiFiControl(IBTController pBtController)
        {
            this.btController = pBtController;
            clientConnected = false;
            hostNameActive = false;
        }

        /// <summary>
        /// Reports the stack as present in every case; the U1 attribute marshals each of these bool
        /// results as a single byte for native callers.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsStackActive()
        {
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool Initialise()
        {
            // Nothing to prepare here: the server is created only by StartServer, so success is
            // returned without any work.
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool Close()
        {
            // Stop reception.
            if (this.wiFiServer != null)
            {
                this.wiFiServer.Close();
                return true;
            }
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override unsafe bool SendMessage(Byte* message, int length)
        {
            // Pointer sends are not used by this stack: nothing is sent and false is returned, so
            // callers must go through SendMessageManaged.
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool SendMessageManaged(Byte[] message)
        {
            // Without a server there is no socket to write to, so false is returned.
            if (this.wiFiServer != null)
                return this.wiFiServer.SendMessageManaged(message);
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool SendOk()
        {
            // Frame layout: a leading 0xA0 byte, then a two-byte big-endian length that counts the
            // whole frame, here 3. The discovery reply in WiFiServer uses the same layout.
            Byte[] buffer = new Byte[] { 0xA0, 0x00, 0x03 };
            return SendMessageManaged(buffer);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool SendCommandOk([MarshalAs(UnmanagedType.U1)]bool commandResult)
        {
            // Same header with length 5, followed by the letter T and the result as one byte; true
            // gives A0 00 05 54 01.
            Byte[] buffer = new Byte[] { 0xA0, 0x00, 0x05, (byte)'T', (byte)(commandResult? 1: 0) };
            return SendMessageManaged(buffer);
        }

        /// <summary>
        /// No-op: WiFiServer splits every send into pieces of at most 2048 bytes, so a transmit
        /// MTU, like the packet size below, has no effect.
        /// </summary>
        public override void SetTransmitMTU(int value)
        {
        }

        /// <summary>
        /// Sends the bad request frame: the phone is answered, so the server reads on.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool SendBadRequest()
        {
            return base.SendBadRequest();
        }

        public override void CloseClientConnection()
        {
            // The controller is told the client is offline first. ReStart then closes the client
            // socket and posts a new accept on the same listener.
            btController.ClientOffline();
            this.btController.StackMessage("Client offline (wifi)");

            if(this.wiFiServer != null)
            {
                this.wiFiServer.ReStart();
            }
        }

        /// <summary>
        /// Same restart as CloseClientConnection, but the controller is not told that the client
        /// went offline.
        /// </summary>
        public override void Reboot()
        {
            if (this.wiFiServer != null)
            {
                this.wiFiServer.ReStart();
            }
        }
        public override void SetPacketSize(int size)
        {
        }

        /// <summary>
        /// No-op; flow control, Suspend and Resume likewise change nothing on this transport.
        /// </summary>
        public override void SetFlowControl([MarshalAs(UnmanagedType.U1)] bool value)
        {
        }

        public override void Suspend()
        {
        }

        public override void Resume()
        {
        }

        public string GetClientIpAddress()
        {
            string result = "Unknown";
            if (this.wiFiServer != null)
            {
                if(this.wiFiServer.ClientIPAddress != null)
                {
                    result = this.wiFiServer.ClientIPAddress;
                }
            }
            return result;
        }

        public string GetServerIpAddress()
        {
            // Returns the address the server was started on; with the host-name overload, this is
            // the address resolved from the machine's host name. Requires a prior StartServer
            // call.
            return this.wiFiServer.GetServerIpAddress();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool StartServer(string ipAddress, string portNumber)
        {
            // Manual-address start: a malformed address or port makes WiFiServer.Start throw out
            // of this method, because nothing here catches it. The result tells only whether the
            // TCP listener started.
            this.ipAddress = ipAddress;
            this.portNumber = portNumber;
            hostNameActive = false;
            // These two delegates are the only route from the server back to this class: log text
            // goes to the controller, received bytes go to OnMessageReceived.
            WiFiServer.ServerMessageDelegate svrMsgDlgt =  new WiFiServer.ServerMessageDelegate(OnLogMessage);
            WiFiServer.MessageReceivedDelegate mssgRxDlgt = new WiFiServer.MessageReceivedDelegate(OnMessageReceived);
            this.wiFiServer = new WiFiServer(svrMsgDlgt, mssgRxDlgt);
            return this.wiFiServer.Start(ipAddress, portNumber);
        }

        /// <summary>
        /// autoStart only stops the warning dialog from showing; the message still goes to the
        /// controller log. Any other exception goes to the controller log, and the method returns
        /// false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool StartServer(string portNumber, [MarshalAs(UnmanagedType.U1)] bool autoStart)
        {
            string multipleAddressMessage, errorMessage;
            bool result = false;
            // The address comes from the machine's host name, so Start rejects a host with no
            // usable IPv4 address or with more than one.
            hostNameActive = true;
            this.portNumber = portNumber;
            WiFiServer.ServerMessageDelegate svrMsgDlgt = new WiFiServer.ServerMessageDelegate(OnLogMessage);
            WiFiServer.MessageReceivedDelegate mssgRxDlgt = new WiFiServer.MessageReceivedDelegate(OnMessageReceived);
            this.wiFiServer = new WiFiServer(svrMsgDlgt, mssgRxDlgt);
            try
            {
                // result stays false whenever Start throws, so each catch below ends in a false
                // return.
                result = this.wiFiServer.Start(portNumber);
            }
            catch (HostAddressException)
            {
                errorMessage = "Failed to resolve IP address from hostname. Try manual IP address setting.";
                if(!autoStart)
                    VectirMessageBoxes.ShowWarning(errorMessage);
                btController.StackMessage(errorMessage);
            }
            catch(MultipleIpAddressException)
            {
                multipleAddressMessage = "Multiple IP addresses found for hostname. Please use manual IP address setting and select correct network IP address.";
                if(!autoStart)
                    VectirMessageBoxes.ShowWarning(multipleAddressMessage);
                btController.StackMessage(multipleAddressMessage);
            }
            catch(Exception e)
            {
                // Covers other failures, such as a port that int.Parse rejects inside Start.
                btController.StackMessage("WiFi server start exception - " + e.Message);
            }

            return result;
        }

        private void OnLogMessage(string message)
        {
            // Runs on whatever thread the server logs from, including socket and timer callbacks.
            this.btController.StackMessage(message);
        }
    }
}
