/*
 * Wraps a native COMPort object for serial I/O: GetPortNames lists port names from the registry,
 * and ClosePort, Read, IsPortOpen and GetErrorCode act through the comPort pointer. Read arms a
 * one-shot 2-second timer that calls the bound PortTimeoutDelegate unless the read stops the timer
 * first.
 */
using System;
using Microsoft.Win32;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Bluetooth
{
    public partial class ManagedComPort
    {
        public delegate void PortTimeoutDelegate();
        /// <summary>
        /// Bound by BindPortTimeoutDelegate; while it is null, a timeout does nothing.
        /// </summary>
        public PortTimeoutDelegate portTimeoutDelegate;

        private unsafe global::COMPort* comPort;
        private String lastError;
        private System.Timers.Timer comPortTimeoutTmr;

        public ManagedComPort()
        {
            comPortTimeoutTmr = new System.Timers.Timer();
            comPortTimeoutTmr.Elapsed += new ElapsedEventHandler(OnComPortTimeout);
            // One-shot: each Read arms it again, and it fires at most once per arming.
            comPortTimeoutTmr.AutoReset = false;
        }

        public static String[] GetPortNames()
        {
            RegistryKey rkSubKey;
            int i;
            String[] portNames = null;
            rkSubKey = null;

            try
            {
                rkSubKey = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM", RegistryKeyPermissionCheck.ReadSubTree);
            }
            catch (Exception)
            {
            }

            if (rkSubKey != null)
            {
                // Each value under the SERIALCOMM key holds a port name, and a trailing 'c' is
                // removed. An entry whose read throws keeps what it held: a null value leaves
                // null, and an empty value stays empty because indexing its last character throws.
                // The method returns null when the key cannot be opened.
                String[] valueNames = rkSubKey.GetValueNames();
                portNames = new String[valueNames.Length];
                for (i = 0; i < valueNames.Length; i++)
                {
                    try
                    {
                        portNames[i] = rkSubKey.GetValue(valueNames[i]).ToString();
                        if (portNames[i][portNames[i].Length - 1] == 'c')
                            portNames[i] = portNames[i].Substring(0, portNames[i].Length - 1);
                    }
                    catch (Exception)
                    {
                    }
                }
                rkSubKey.Close();
            }

            return portNames;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe Boolean ClosePort()
        {
            if (comPort != null)
            {
                try
                {
                    // The native result is not used: the method returns true either way, a thrown
                    // exception is shown in a message box, and the 2000 ms sleep follows every
                    // native close that does not throw.
                    Boolean r = ClosePort(comPort);
                    Thread.Sleep(2000);
                }
                catch (Exception err)
                {
                    MessageBox.Show("Exception closing port - " + err.Message);
                }
            }
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe Boolean Read(byte* inputBuffer, int maxResponseSize, uint* numBytesRead)
        {
            *numBytesRead = 0;
            uint fileHandle;
            global::COMPort* cmPortPointer;
            Boolean readStatus = false;

            // The timer is armed before the read, so a ReadFile call that is still running after
            // 2000 ms raises the timeout delegate.
            comPortTimeoutTmr.Interval = 2000;
            comPortTimeoutTmr.Start();

            if (comPort != null)
            {
                cmPortPointer = comPort;

                if (maxResponseSize > 0)
                {
                    fileHandle = (uint)cmPortPointer->comPort;

                    if (fileHandle != 0)
                    {
                        // The result is true only when ReadFile succeeds and reads at least one
                        // byte; a zero-byte success gives false, and on failure the Win32 error is
                        // stored in the native object for GetErrorCode.
                        if (ReadFile(fileHandle, inputBuffer, (uint)maxResponseSize, numBytesRead, null) != 0)
                        {
                            if (*numBytesRead > 0)
                                readStatus = true;
                        }
                        else
                        {
                            cmPortPointer->lastError = (Int32)GetLastError();
                        }
                    }
                }
                comPortTimeoutTmr.Stop();
            }   

            return readStatus;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe Boolean IsPortOpen()
        {
            if (comPort != null)
            {
                // The port counts as open when the native object exists and holds a non-zero
                // handle.
                if (comPort->comPort != 0)
                    return true;
            }

            return false;
        }

        public void BindPortTimeoutDelegate(PortTimeoutDelegate dlgt)
        {
            portTimeoutDelegate = dlgt;
        }

        public unsafe Int32 GetErrorCode()
        {
            if (comPort != null)
                return comPort->lastError;

            return 0;
        }

        private void OnComPortTimeout(object source, ElapsedEventArgs e)
        {
            if (portTimeoutDelegate != null)
                portTimeoutDelegate();
        }
    }
}
