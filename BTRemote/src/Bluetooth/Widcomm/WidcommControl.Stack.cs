/*
 * Starts and stops the native RFCOMM stack for this controller and passes its callbacks into the
 * shared message handling. Initialise pins four callback delegates with GCHandles, creates the
 * stack with them and opens the server. Close tears the stack down first and frees the handles
 * after. SendMessage forwards bytes only while a stack exists. Received packets go to
 * ProcessMessage and a dropped client to ClientGone.
 */
using System;
using System.Runtime.InteropServices;

namespace Bluetooth.Widcomm
{
    public partial class WidcommControl
    {
        private const String StackDll = "btstacks.dll";

        /// <summary>
        /// Creates the native stack with the callbacks held for its lifetime and opens the RFCOMM
        /// server; the stack then reports the phone's bytes as they arrive. False when no radio answers.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe override Boolean Initialise()
        {
            // Stored in fields and pinned by GCHandles because the native stack keeps their
            // function pointers for as long as it lives.
            messageCallbackDelegate = new MessageCallbackDelegate(OnLogMessage);
            packetReceivedDelegate = new PacketReceivedDelegate(OnPacketReceived);
            clientOfflineDelegate = new ClientOfflineDelegate(OnClientOffline);
            messageCompleteDelegate = new MessageCompleteDelegate(OnMessageComplete);
            messageCallbackHandle = GCHandle.Alloc(messageCallbackDelegate);
            packetReceivedHandle = GCHandle.Alloc(packetReceivedDelegate);
            clientOfflineHandle = GCHandle.Alloc(clientOfflineDelegate);
            messageCompleteHandle = GCHandle.Alloc(messageCompleteDelegate);

            widcommStack = WidcommStackRfcomm_Create(messageCallbackDelegate, packetReceivedDelegate, clientOfflineDelegate, messageCompleteDelegate);
            // Init is given channel 0. On either failure Close runs, deleting a stack if one was
            // created and freeing the handles, so a later Initialise starts clean.
            if (widcommStack == null || !WidcommStackRfconn_Init(widcommStack, 0))
            {
                Close();
                return false;
            }

            // No waiting thread is started here. From this point, data reaches the class only
            // through the callbacks passed to Create.
            btController.StackMessage("Waiting for a new connection...");
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe override Boolean Close()
        {
            if (widcommStack != null)
            {
                // The native server is closed before the object is deleted. The pointer is then
                // nulled, so a second Close skips this block.
                WidcommStackRfconn_Close(widcommStack);
                WidcommStackRfcomm_Delete(widcommStack);
                widcommStack = null;
                btController.StackMessage("Widcomm stack controller closed");
            }

            // Handles are freed only after the stack is deleted, so no callback can run on a
            // delegate that has become collectable. The IsAllocated checks mean each handle is
            // freed at most once, even when Close runs twice.
            if (messageCallbackHandle.IsAllocated == true)
                messageCallbackHandle.Free();
            if (packetReceivedHandle.IsAllocated == true)
                packetReceivedHandle.Free();
            if (clientOfflineHandle.IsAllocated == true)
                clientOfflineHandle.Free();
            if (messageCompleteHandle.IsAllocated == true)
                messageCompleteHandle.Free();

            // Reports true every time, including when there was nothing to close.
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe override Boolean SendMessage(byte* message, Int32 length)
        {
            // Without a stack, for example before Initialise or after Close, the send returns
            // false.
            if (widcommStack != null)
                return WidcommStackRfcomm_SendMessage(widcommStack, message, length);

            return false;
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
            if (!result)
                btController.StackMessage("Widcomm stack failed to send a message");
        }

        [DllImport(StackDll)]
        private static extern unsafe WidcommStackRfcomm* WidcommStackRfcomm_Create(MessageCallbackDelegate log, PacketReceivedDelegate packet, ClientOfflineDelegate offline, MessageCompleteDelegate complete);

        [DllImport(StackDll)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern unsafe Boolean WidcommStackRfconn_Init(WidcommStackRfcomm* stack, int channel);

        [DllImport(StackDll)]
        private static extern unsafe void WidcommStackRfconn_Close(WidcommStackRfcomm* stack);

        [DllImport(StackDll)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern unsafe Boolean WidcommStackRfcomm_SendMessage(WidcommStackRfcomm* stack, byte* message, Int32 length);

        [DllImport(StackDll)]
        private static extern unsafe void WidcommStackRfcomm_Delete(WidcommStackRfcomm* stack);
    }
}
