/*
 * Runs the Widcomm RFCOMM stack through a native WidcommStackRfcomm object as one kind of BTStack.
 * When a client leaves, CloseClientConnection tells the controller, and then Reboot closes and
 * reinitialises the native connection so a new client can connect. Suspend and Resume only log,
 * and packet size and flow control are ignored.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using NetworkLib;

namespace Bluetooth.Widcomm
{
    public partial class WidcommControl : BTStack
    {
        public delegate void ClientOfflineDelegate();
        public unsafe delegate void PacketReceivedDelegate(byte* buffer, int packeLength);
        public delegate void MessageCompleteDelegate([MarshalAs(UnmanagedType.U1)] bool result);
        public unsafe delegate void MessageCallbackDelegate(sbyte* str);
        public MessageCallbackDelegate messageCallbackDelegate;
        public PacketReceivedDelegate packetReceivedDelegate;
        public ClientOfflineDelegate clientOfflineDelegate;
        public MessageCompleteDelegate messageCompleteDelegate;

        GCHandle messageCallbackHandle = new GCHandle();
        GCHandle packetReceivedHandle = new GCHandle();
        GCHandle clientOfflineHandle = new GCHandle();
        GCHandle messageCompleteHandle = new GCHandle();

        public WidcommControl(IBTController pBtController)
        {
            btController = pBtController;
            clientConnected = false;
        }

        private bool suspended;

        unsafe WidcommStackRfcomm* widcommStack;

        [return: MarshalAs(UnmanagedType.U1)]
        public static Boolean IsStackActive()
        {
            // Always true, so StartAutoConnection tries Widcomm whenever the Microsoft stack fails
            // to initialise.
            return true;
        }

        public override unsafe void SetTransmitMTU(int value)
        {
            // Ignored until the native stack exists.
            if (widcommStack != null)
                widcommStack->transmitMTU = value;
        }

        public override void CloseClientConnection()
        {
            btController.ClientOffline();
            btController.StackMessage("Client offline (auto)");
            // Waits one second after notifying; Reboot waits another second between close and
            // init, so this call blocks for about two seconds when the stack exists.
            Thread.Sleep(1000);
            Reboot();
        }

        public override unsafe void Reboot()
        {
            if (widcommStack != null)
            {
                btController.StackMessage("Re-initialising BT");
                WidcommStackRfconn_Close(widcommStack);
                Thread.Sleep(1000);
                // If init fails, the stack stays closed and only a log line records it.
                if (WidcommStackRfconn_Init(widcommStack, 0))
                    btController.StackMessage("Waiting for a new connection...");
                else
                    btController.StackMessage("Failed to re-initialise BT");
            }
        }

        public override void SetPacketSize(int size)
        {
        }

        public override void SetFlowControl([MarshalAs(UnmanagedType.U1)] Boolean value)
        {
        }

        public override void Suspend()
        {
            btController.StackMessage("Entering suspended state");
        }

        public override void Resume()
        {
            btController.StackMessage("Resuming from suspended state");
        }

        private unsafe void OnLogMessage(sbyte* str)
        {
            String logMessage = new String(str);
            if (logMessage != null)
                btController.StackMessage(logMessage);
        }
    }
}
