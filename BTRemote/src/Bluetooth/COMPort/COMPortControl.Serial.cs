using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Bluetooth.COMPort
{
    public partial class COMPortControl
    {
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe override Boolean SendMessage(byte* message, Int32 length)
        {
            if (mComPort != null && comPortControlActive)
                return mComPort.Write(message, length);

            return false;
        }

        /// <summary>
        /// Hands the phone's bytes to the engine until the control is closed. A failed read means
        /// the link dropped: the client goes offline, or with none the port is reopened.
        /// </summary>
        private unsafe void SerialWorker()
        {
            byte[] buffer = new byte[MAX_SERIAL_CLIENT_MSSG_LEN];
            uint numBytesRead;

            while (serialThread == Thread.CurrentThread)
            {
                if (!comPortControlActive || suspended || !mComPort.IsPortOpen())
                {
                    Thread.Sleep(100);
                    continue;
                }

                Boolean read;
                fixed (byte* p = buffer)
                    read = mComPort.Read(p, buffer.Length, &numBytesRead);

                if (read)
                    ProcessMessage(buffer, (int)numBytesRead);
                else if (mComPort.GetErrorCode() != 0)
                {
                    lastErrorCode = mComPort.GetErrorCode();
                    btController.StackMessage(comPortName + " read failed, error " + lastErrorCode);
                    if (clientConnected)
                        ClientGone();
                    else
                        Reboot();
                }
            }
        }
    }
}
