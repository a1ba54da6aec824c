/*
 * Starts the native phone-link stack for this controller and routes its callbacks into the shared
 * message handling. Initialise builds four callback delegates, pins them with GCHandles, passes
 * them to the native create call and then initialises the stack. Only after both steps succeed
 * does it start a background wait for a phone connection. Incoming packets go to ProcessMessage
 * and a dropped client to ClientGone. Failed sends are logged through the controller.
 */
using System;
using System.Runtime.InteropServices;

namespace Bluetooth.MS
{
    public partial class MicrosoftControl
    {
        private const String StackDll = "btstacks.dll";

        /// <summary>
        /// Creates the native stack with the callbacks held for its lifetime, initialises it and
        /// starts waiting for a phone. False when no radio answers.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe override Boolean Initialise()
        {
            // The delegates live in fields and are held by GCHandles because native code keeps
            // their function pointers. If they were collected, the next callback would call into
            // freed memory.
            messageCallbackDelegate = new MessageCallbackDelegate(OnLogMessage);
            packetReceivedDelegate = new PacketReceivedDelegate(OnPacketReceived);
            clientOfflineDelegate = new ClientOfflineDelegate(OnClientOffline);
            messageCompleteDelegate = new MessageCompleteDelegate(OnMessageComplete);
            messageCallbackHandle = GCHandle.Alloc(messageCallbackDelegate);
            packetReceivedHandle = GCHandle.Alloc(packetReceivedDelegate);
            clientOfflineHandle = GCHandle.Alloc(clientOfflineDelegate);
            messageCompleteHandle = GCHandle.Alloc(messageCompleteDelegate);

            microsoftStack = MicrosoftStack_Create(messageCallbackDelegate, packetReceivedDelegate, clientOfflineDelegate, messageCompleteDelegate);
            // A null from Create and a false from Init both end here. Close is called and
            // Initialise reports false, so the connection wait below never starts.
            if (microsoftStack == null || !MicrosoftStack_Init(microsoftStack, 0u))
            {
                Close();
                return false;
            }

            btController.StackMessage("MS stack initialised");
            WaitForConnectionDelegate msWait = new WaitForConnectionDelegate(this.WaitForConnection);
            // BeginInvoke runs WaitForConnection on a thread-pool thread, so Initialise returns
            // true before any phone connects. WaitForConnectionCallback receives the delegate as
            // its state.
            msWait.BeginInvoke(new AsyncCallback(WaitForConnectionCallback), msWait);
            return true;
        }

        private unsafe void OnPacketReceived(byte* buffer, int length)
        {
            ProcessMessage(buffer, length);
        }

        private void OnClientOffline()
        {
            ClientGone();
        }

        private void OnMessageComplete(bool result)
        {
            // Successful sends are not logged; only a false result reaches the controller.
            if (!result)
                btController.StackMessage("MS stack failed to send a message");
        }

        [DllImport(StackDll)]
        private static extern unsafe MicrosoftStack* MicrosoftStack_Create(MessageCallbackDelegate log, PacketReceivedDelegate packet, ClientOfflineDelegate offline, MessageCompleteDelegate complete);

        /// <summary>
        /// U1 marshals the return as a single byte, matching a one-byte native bool rather than a
        /// four-byte Win32 BOOL.
        /// </summary>
        [DllImport(StackDll)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern unsafe Boolean MicrosoftStack_Init(MicrosoftStack* stack, uint flags);

        [DllImport(StackDll)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern unsafe Boolean MicrosoftStack_WaitForConnection(MicrosoftStack* stack);

        [DllImport(StackDll)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern unsafe Boolean MicrosoftStack_WaitForMessage(MicrosoftStack* stack);

        [DllImport(StackDll)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern unsafe Boolean MicrosoftStack_SendMessage(MicrosoftStack* stack, byte* message, Int32 length);

        [DllImport(StackDll)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern unsafe Boolean MicrosoftStack_ConfirmReply(MicrosoftStack* stack);

        [DllImport(StackDll)]
        private static extern unsafe void MicrosoftStack_Close(MicrosoftStack* stack);

        [DllImport(StackDll)]
        private static extern unsafe void MicrosoftStack_Delete(MicrosoftStack* stack);

        [DllImport("ws2_32.dll")]
        private static extern int WSACleanup();
    }
}
