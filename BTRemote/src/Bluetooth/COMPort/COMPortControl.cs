/*
 * Drives a serial port through ManagedComPort as one kind of BTStack, reporting events and log
 * lines to the IBTController given at construction. Initialise starts a 2-second monitor timer,
 * and OpenComPort opens the port at BAUD_RATE and starts the serial worker thread once. Each timer
 * tick compares the system port list with comPortName, closing the port when it disappears and
 * reopening it when it returns. comPortControlActive is shared by the tick, OpenComPort,
 * OnPortOffline and Close, and Close clears it under the same lock the tick uses.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using NetworkLib;
using System.Timers;

namespace Bluetooth.COMPort
{
    public partial class COMPortControl : BTStack
    {
        public delegate void ClientOfflineDelegate();
        public unsafe delegate void PacketReceivedDelegate(byte* buffer, Int32 packeLength);
        [return: MarshalAs(UnmanagedType.U1)]
        public delegate Boolean CloseConnectionDelegate();
        [return: MarshalAs(UnmanagedType.U1)]
        public delegate Boolean WaitForConnectionDelegate();
        public delegate void MessageCompleteDelegate([MarshalAs(UnmanagedType.U1)] bool result);
        public unsafe delegate void MessageCallbackDelegate(sbyte* str);

        public MessageCallbackDelegate messageCallbackDelegate;
        public PacketReceivedDelegate packetReceivedDelegate;
        public ClientOfflineDelegate clientOfflineDelegate;
        public MessageCompleteDelegate messageCompleteDelegate;

        private String comPortName;
        private ManagedComPort mComPort;
        private bool suspended;
        private Thread serialThread;
        /// <summary>
        /// True after a successful open until Close or OnPortOffline; the monitor tick reopens the
        /// port only while it is false.
        /// </summary>
        private Boolean comPortControlActive;
        private static int MAX_SERIAL_CLIENT_MSSG_LEN = 2048;
        private static int BAUD_RATE = 230400;
        private Int32 packetSize;
        private Boolean flowControlEnabled;
        private System.Timers.Timer portMonitorTimer;
        /// <summary>
        /// Number of ports seen by the last scan; updated by Initialise and by each tick.
        /// </summary>
        private Int32 portCount;
        private Int32 lastErrorCode;

        public COMPortControl(IBTController pBtController)
        {
            btController = pBtController;
            comPortName = "";
            flowControlEnabled = false;
            // Defaults kept until SetPacketSize and SetFlowControl are called.
            packetSize = 2048;
            lastErrorCode = 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool Initialise()
        {
            suspended = false;
            // The timer is created here, not in the constructor, so ports are watched only after
            // Initialise; it raises Elapsed every 2000 ms on a thread-pool thread.
            portMonitorTimer = new System.Timers.Timer(2000);
            portMonitorTimer.Elapsed += new ElapsedEventHandler(OnPortTmr_Tick);
            portMonitorTimer.Start();
            portCount = 0;

            String[] portNames = ManagedComPort.GetPortNames();
            if (portNames != null)
                portCount = portNames.Length;

            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool Close()
        {
            // The flag is cleared and the monitor timer dropped under the lock the tick reopens in,
            // so a tick that is already running or queued will not reopen the port after the close.
            lock (this)
            {
                comPortControlActive = false;
                serialThread = null;

                if (portMonitorTimer != null)
                {

                    portMonitorTimer.Stop();
                    portMonitorTimer = null;
                }
            }

            // The port itself is closed outside the lock, after the timer is stopped;
            // ManagedComPort.ClosePort sleeps about two seconds when a native port exists, so
            // Close can block for that long.
            if (mComPort != null)
            {
                if (comPortName == null)
                    comPortName = "Unknown port name";

                if (mComPort.ClosePort() == true)
                    btController.StackMessage(comPortName + " closed");
                else
                    btController.StackMessage("Error closing " + comPortName);
            }

            return true;
        }

        public override void SetTransmitMTU(int value)
        {
        }

        /// <summary>
        /// Tells the controller first, so its client state and profile are cleared, then reopens
        /// the port so the next client can connect.
        /// </summary>
        public override void CloseClientConnection()
        {
            btController.ClientOffline();
            btController.StackMessage("Client offline (com)");
            btController.StackMessage("Waiting for a new connection...");

            Reboot();
        }

        /// <summary>
        /// Reopens at BAUD_RATE, the same rate as OpenComPort.
        /// </summary>
        public override void Reboot()
        {
            // Does nothing before the first OpenComPort, because mComPort is only created there.
            if (mComPort != null)
            {
                mComPort.ClosePort();

                if (comPortName != null)
                    mComPort.OpenPort(comPortName, BAUD_RATE);
            }
        }

        public override void SetPacketSize(int size)
        {
            packetSize = size;
        }

        public override void SetFlowControl([MarshalAs(UnmanagedType.U1)] Boolean value)
        {
            flowControlEnabled = value;
        }

        public override void Suspend()
        {
            btController.StackMessage("Entering suspended state");
            suspended = true;
        }

        public override void Resume()
        {
            btController.StackMessage("Resuming from suspended state");
            suspended = false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean OpenComPort(String portName)
        {
            if (mComPort == null)
                mComPort = new ManagedComPort();

            // The port is reopened when it is closed, when a different name is asked for, or after
            // it went offline. A call for the port that is already open and active only refreshes
            // the name and returns true.
            if (mComPort.IsPortOpen() == false || portName != comPortName || comPortControlActive == false)
            {
                mComPort.ClosePort();

                if (mComPort.OpenPort(portName, BAUD_RATE) == true)
                {
                    comPortControlActive = true;
                    btController.StackMessage(portName + " opened");
                    // The worker thread is started only once; Close clears serialThread, so a
                    // later successful open starts a new one.
                    if (serialThread == null)
                        StartSerialThread();
                    btController.StackMessage("Waiting for client connection...");
                }
                else
                    btController.StackMessage(portName + " failed to open");
            }
            // The name is stored even when the open fails, so the monitor timer keeps retrying
            // that port.
            comPortName = portName;

            return mComPort.IsPortOpen();
        }

        public void StartSerialThread()
        {
            if (serialThread == null)
            {
                System.Threading.Thread serialThread = new System.Threading.Thread(this.SerialWorker);
                this.serialThread = serialThread;
                serialThread.Start();
            }
        }

        private void OnPortTmr_Tick(object source, ElapsedEventArgs e)
        {
            // Each tick rescans the registry port list; a null list, which means the registry key
            // could not be opened, leaves all state as it was.
            String[] portNames = ManagedComPort.GetPortNames();

            if (portNames != null)
            {
                portCount = portNames.Length;
                int i;
                bool found = false;

                for (i = 0; i < portNames.Length; i++)
                {
                    if (portNames[i] == comPortName)
                        found = true;
                }

                // A port that vanishes while it is active is closed. A known port that reappears
                // is reopened, unless the control is suspended or this tick's timer was closed.
                if (found == false)
                {
                    if (comPortControlActive == true)
                        OnPortOffline();
                }
                else if ((found == true) && (comPortControlActive == false) && (suspended == false) && comPortName != null)
                    lock (this)
                        if (portMonitorTimer == source)
                            OpenComPort(comPortName);
            }
        }

        private void OnPortOffline()
        {
            // The control is marked inactive before the port is closed, so the next tick that
            // finds the port present will reopen it.
            comPortControlActive = false;
            if (comPortName != null)
                btController.StackMessage(comPortName + " offline");

            if (mComPort != null)
            {
                mComPort.ClosePort();
            }
        }
    }
}
