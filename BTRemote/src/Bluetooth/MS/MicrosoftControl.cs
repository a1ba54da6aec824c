/*
 * Runs the Microsoft Bluetooth stack through a native MicrosoftStack object reached by pointer, as
 * one kind of BTStack. A session runs on delegate BeginInvoke workers: WaitForConnection blocks
 * until a client connects, and its callback starts MessageWorker, which loops on
 * MicrosoftStack_WaitForMessage while connectionActive holds. CloseClientConnection or Reboot
 * clears that flag and runs CloseConnection asynchronously, and its callback reinitialises the
 * stack and starts the next wait. Suspend and Resume run the same close and reinit directly, and
 * Close tears down the native object, aborts the message thread and frees any allocated GCHandles.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using NetworkLib;

namespace Bluetooth.MS
{
    public partial class MicrosoftControl : BTStack
    {
        public delegate void ClientOfflineDelegate();
        public unsafe delegate void PacketReceivedDelegate(byte* buffer, int packeLength);
        public delegate void MessageCompleteDelegate([MarshalAs(UnmanagedType.U1)] bool result);
        public unsafe delegate void MessageCallbackDelegate(sbyte* str);

        public MessageCallbackDelegate messageCallbackDelegate;
        public PacketReceivedDelegate packetReceivedDelegate;
        public ClientOfflineDelegate clientOfflineDelegate;
        public MessageCompleteDelegate messageCompleteDelegate;

        /// <summary>
        /// Handles for the callback delegates given to native code; Close frees each one that is
        /// allocated.
        /// </summary>
        GCHandle messageCallbackHandle = new GCHandle();
        GCHandle packetReceivedHandle = new GCHandle();
        GCHandle clientOfflineHandle = new GCHandle();
        GCHandle messageCompleteHandle = new GCHandle();

        public MicrosoftControl(IBTController pBtController)
        {
            btController = pBtController;
            clientConnected = false;
            connectionActive = false;
            messageThreadActive = false;
            rebootingConnection = false;
        }

        /// <summary>
        /// True while a client session runs; MessageWorker loops on it, and CloseClientConnection
        /// only starts a close while it is set.
        /// </summary>
        private Boolean connectionActive;
        private Boolean suspended;

        private unsafe MicrosoftStack* microsoftStack;

        private System.Threading.Thread messageThread;
        /// <summary>
        /// Set by MessageWorker while it runs, so CloseConnection can wait for it to exit.
        /// </summary>
        private Boolean messageThreadActive;
        /// <summary>
        /// Set by Reboot so that the close which follows does not report the client offline to the
        /// controller.
        /// </summary>
        private Boolean rebootingConnection;

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe override Boolean Close()
        {
            MicrosoftStack* msPointer;
            Thread msThread;

            if (microsoftStack != null)
            {
                msPointer = microsoftStack;
                // shutDown is set and stackInitialised cleared before the native close, so
                // MessageWorker stops issuing waits; the 500 ms pause comes before WSACleanup
                // releases Winsock.
                msPointer->shutDown = 1;
                msPointer->stackInitialised = 0;

                MicrosoftStack_Close(msPointer);
                Thread.Sleep(500);
                WSACleanup();

                if (microsoftStack != null)
                    MicrosoftStack_Delete(microsoftStack);
                microsoftStack = null;
                btController.StackMessage("MS stack controller closed");
            }
            connectionActive = false;
            msThread = messageThread;
            // The message thread is aborted, not joined, so Close returns without waiting for
            // MessageWorker to leave its loop.
            if (msThread != null)
                msThread.Abort();

            messageThread = null;

            if (messageCallbackHandle.IsAllocated == true)
                messageCallbackHandle.Free();

            if (packetReceivedHandle.IsAllocated == true)
                packetReceivedHandle.Free();

            if (clientOfflineHandle.IsAllocated == true)
                clientOfflineHandle.Free();

            if (messageCompleteHandle.IsAllocated == true)
                messageCompleteHandle.Free();

            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe override Boolean SendMessage(byte* message, Int32 length)
        {
            // Returns false when no native stack exists, for example after Close.
            if (microsoftStack != null)
                return MicrosoftStack_SendMessage(microsoftStack, message, length);

            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe override Boolean SendOk()
        {
            if (microsoftStack != null)
                return MicrosoftStack_ConfirmReply(microsoftStack);

            return false;
        }

        public override void SetTransmitMTU(int value)
        {
        }

        public override void CloseClientConnection()
        {
            // During a Reboot the controller is not told that the client went offline; the flag is
            // then reset for the next close.
            if (!rebootingConnection)
                btController.ClientOffline();

            rebootingConnection = false;
            // Nothing more happens while suspended or when no session is active; Suspend has
            // already closed the connection itself.
            if ((connectionActive == true) && (!suspended))
            {
                connectionActive = false;
                btController.StackMessage("Client offline. Closing connection...");
                CloseConnectionDelegate msClose = new CloseConnectionDelegate(this.CloseConnection);
                // The close runs on a thread-pool thread through the delegate's BeginInvoke, so
                // the caller is not blocked; CloseConnectionCallback then continues the cycle.
                msClose.BeginInvoke(new AsyncCallback(CloseConnectionCallback), msClose);
            }
        }

        public override void Reboot()
        {
            rebootingConnection = true;
            CloseClientConnection();
        }

        public override unsafe void SetPacketSize(int size)
        {
            if (microsoftStack != null)
            {
                // Writes straight into the native object; before the stack exists the value is
                // dropped.
                microsoftStack->bTPacketSize = size;
            }
        }

        public override unsafe void SetFlowControl([MarshalAs(UnmanagedType.U1)] Boolean value)
        {
            if (microsoftStack != null)
            {
                microsoftStack->flowControl = value;
            }
        }

        /// <summary>
        /// Suspend sets the suspended flag and ends the connection before closing synchronously, so
        /// CloseClientConnection will not start a second asynchronous close during sleep, and the
        /// message worker stops before Resume starts the next one.
        /// </summary>
        public override void Suspend()
        {
            if (connectionActive == true)
            {
                btController.StackMessage("Suspending MS stack control...");

                suspended = true;
                connectionActive = false;
                CloseConnection();
            }
        }

        public override unsafe void Resume()
        {
            if (suspended == true)
            {
                suspended = false;
                btController.StackMessage("Resuming MS BT stack control...");
                // Waits 3000 ms before reinitialising the native stack, then starts the wait
                // asynchronously, just as after a normal close.
                Thread.Sleep(3000);
                if (MicrosoftStack_Init(microsoftStack, 0u))
                {
                    WaitForConnectionDelegate msWait = new WaitForConnectionDelegate(this.WaitForConnection);
                    msWait.BeginInvoke(new AsyncCallback(WaitForConnectionCallback), msWait);
                }
                else
                    btController.StackMessage("MS stack failed to resume from suspended state.");
            }
        }

        private unsafe void OnLogMessage(sbyte* str)
        {
            // Converts the native null-terminated string to a managed one before logging.
            String logMessage = new String(str);
            if (logMessage != null)
                btController.StackMessage(logMessage);
        }



        [return: MarshalAs(UnmanagedType.U1)]
        public delegate Boolean WaitForConnectionDelegate();
        [return: MarshalAs(UnmanagedType.U1)]
        public delegate Boolean CloseConnectionDelegate();

        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe Boolean WaitForConnection()
        {
            MicrosoftStack* msPointer;
            Boolean result = false;

            msPointer = microsoftStack;
            if (msPointer != null)
            {
                // Reinitialises only when the native object reports no client present; the
                // blocking wait runs only when clientPresent is 1, otherwise false is returned and
                // no worker is started.
                if (msPointer->clientPresent == 0)
                    MicrosoftStack_Init(msPointer, 0u);
                if (microsoftStack->clientPresent == 1)
                {
                    btController.StackMessage("Waiting for client connection");
                    result = MicrosoftStack_WaitForConnection(microsoftStack);
                }
            }
            return result;
        }

        private void WaitForConnectionCallback(IAsyncResult result)
        {
            // On false no message worker starts and no new wait is scheduled here.
            Boolean res = ((WaitForConnectionDelegate)result.AsyncState).EndInvoke(result);
            if (res == true)
            {
                // connectionActive must be true before MessageWorker starts, because the worker
                // exits at once when it reads false.
                connectionActive = true;

                System.Threading.Thread worker = new System.Threading.Thread(this.MessageWorker);
                messageThread = worker;
                worker.Start();
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe Boolean CloseConnection()
        {
            Boolean result = true;
            int attemptCount;
            MicrosoftStack* msPointer;

            msPointer = microsoftStack;
            // The pointer is used without a null check, so this must only run while microsoftStack
            // exists.
            msPointer->shutDown = 1;
            msPointer->stackInitialised = 0;

            MicrosoftStack_Close(msPointer);
            Thread.Sleep(500);
            WSACleanup();
            // After the native close and Winsock cleanup there is a further 2000 ms pause before
            // the worker is polled.
            Thread.Sleep(2000);

            attemptCount = 0;
            // Waits for MessageWorker to clear messageThreadActive, polling every 10 ms for at
            // most 200 tries, about 2 seconds, and then proceeds anyway.
            if (messageThreadActive == true)
            {
                do
                {
                    if (attemptCount++ >= 200)
                        break;
                    Thread.Sleep(10);
                }
                while (messageThreadActive == true);
            }

            messageThread = null;

            return result;
        }

        private unsafe void CloseConnectionCallback(IAsyncResult result)
        {
            ((CloseConnectionDelegate)result.AsyncState).EndInvoke(result);
            btController.StackMessage("Client connection closed.");

            if (microsoftStack != null)
            {
                // Reinitialises and starts the next asynchronous wait; on failure it retries once
                // after 1000 ms, and if that also fails nothing more is scheduled.
                if (MicrosoftStack_Init(microsoftStack, 0u) == true)
                {
                    WaitForConnectionDelegate waitDlgt = new WaitForConnectionDelegate(this.WaitForConnection);
                    waitDlgt.BeginInvoke(new AsyncCallback(WaitForConnectionCallback), waitDlgt);
                }
                else
                {
                    btController.StackMessage("MS stack failed to initialize, retrying...");
                    Thread.Sleep(1000);
                    if (MicrosoftStack_Init(microsoftStack, 0u) == true)
                    {
                        MicrosoftControl.WaitForConnectionDelegate waitDlgt = new MicrosoftControl.WaitForConnectionDelegate(this.WaitForConnection);
                        waitDlgt.BeginInvoke(new AsyncCallback(WaitForConnectionCallback), waitDlgt);
                    }
                }
            }
        }

        private unsafe void MessageWorker()
        {
            messageThreadActive = true;
            // Each pass re-reads the pointer and stops once Close has nulled it. The wait is
            // issued only while stackInitialised is 1, which both close paths set to 0, and the 5
            // ms sleep paces the loop.
            if (connectionActive == true)
            {
                do
                {
                    MicrosoftStack* msPointer = microsoftStack;
                    if (msPointer == null)
                    {
                        break;
                    }
                    if (msPointer->stackInitialised == 1)
                    {
                        btController.StackMessage("Waiting for message");
                        MicrosoftStack_WaitForMessage(microsoftStack);
                    }
                    Thread.Sleep(5);
                }
                while (connectionActive == true);
            }
            // Cleared on every exit, so the poll in CloseConnection can end early.
            messageThreadActive = false;
        }
    }
}
