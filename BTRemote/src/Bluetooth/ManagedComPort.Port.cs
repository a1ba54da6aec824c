/*
 * Opens and writes a Windows serial port through kernel32 calls. The handle and the last error are
 * kept in an unmanaged COMPort block, which is allocated on first use and then reused. OpenPort
 * stores the handle in that block only after the port is opened and configured. Write refuses to
 * run until then, and ClosePort clears the handle before closing it. Each failing call stores
 * GetLastError in the block, so the caller can read why it failed.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Bluetooth
{
    public partial class ManagedComPort
    {
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint OPEN_EXISTING = 3;
        private const uint MAXDWORD = 0xFFFFFFFF;
        private const uint READ_WAIT_MS = 1000;

        /// <summary>
        /// Opens the port for reading and writing at the baud rate, 8 data bits, no parity, one stop
        /// bit. A read returns as soon as bytes arrive, or empty after READ_WAIT_MS.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe Boolean OpenPort(String portName, int baud)
        {
            if (comPort == null)
            {
                // Allocated from the unmanaged heap once and kept across reopenings. The handle
                // starts at zero, so Write and ClosePort see no open port yet.
                comPort = (global::COMPort*)Marshal.AllocHGlobal(sizeof(global::COMPort));
                comPort->comPort = IntPtr.Zero;
            }
            // Cleared on every attempt, so lastError describes this open and not an earlier
            // failure.
            comPort->lastError = 0;

            // The \\.\ device prefix lets names such as COM10 and above open. Share mode 0 asks
            // for exclusive access, so a port already open elsewhere fails here.
            IntPtr handle = CreateFileW(@"\\.\" + portName, GENERIC_READ | GENERIC_WRITE, 0, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            // CreateFileW signals failure with INVALID_HANDLE_VALUE, which is -1, not a zero
            // handle.
            if (handle == new IntPtr(-1))
            {
                comPort->lastError = (Int32)GetLastError();
                return false;
            }

            // Fields left unset stay zero, which gives no parity and one stop bit.
            DCB dcb = new DCB();
            dcb.DCBlength = (uint)sizeof(DCB);
            dcb.BaudRate = (uint)baud;
            dcb.Flags = 1;      // fBinary
            dcb.ByteSize = 8;
            COMMTIMEOUTS timeouts = new COMMTIMEOUTS();
            // With the read interval and the multiplier both at MAXDWORD and a constant below
            // MAXDWORD, ReadFile returns at once with any buffered bytes. If nothing is buffered
            // it waits up to READ_WAIT_MS for the first byte, and returns zero bytes on timeout.
            // Write timeouts stay zero, so writes are not timed.
            timeouts.ReadIntervalTimeout = MAXDWORD;
            timeouts.ReadTotalTimeoutMultiplier = MAXDWORD;
            timeouts.ReadTotalTimeoutConstant = READ_WAIT_MS;
            if (SetCommState(handle, &dcb) == 0 || SetCommTimeouts(handle, &timeouts) == 0)
            {
                comPort->lastError = (Int32)GetLastError();
                // The handle has not yet been stored in the block, so it must be closed here or
                // nothing would release it.
                CloseHandle(handle);
                return false;
            }

            comPort->comPort = handle;
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private static unsafe Boolean ClosePort(global::COMPort* port)
        {
            // The handle is zeroed before closing, so a repeated call finds zero and returns true
            // without closing twice.
            IntPtr handle = port->comPort;
            port->comPort = IntPtr.Zero;
            return handle == IntPtr.Zero || CloseHandle(handle) != 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe Boolean Write(byte* buffer, int length)
        {
            uint written = 0;

            if (comPort == null || comPort->comPort == 0)
                return false;
            if (WriteFile(comPort->comPort, buffer, (uint)length, &written, null) == 0)
            {
                comPort->lastError = (Int32)GetLastError();
                return false;
            }
            // A short write returns false without setting lastError. For example, writing 10 bytes
            // with 6 accepted gives false.
            return written == (uint)length;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DCB
        {
            public uint DCBlength;
            public uint BaudRate;
            public uint Flags;
            public ushort wReserved;
            public ushort XonLim;
            public ushort XoffLim;
            public byte ByteSize;
            public byte Parity;
            public byte StopBits;
            public byte XonChar;
            public byte XoffChar;
            public byte ErrorChar;
            public byte EofChar;
            public byte EvtChar;
            public ushort wReserved1;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct COMMTIMEOUTS
        {
            public uint ReadIntervalTimeout;
            public uint ReadTotalTimeoutMultiplier;
            public uint ReadTotalTimeoutConstant;
            public uint WriteTotalTimeoutMultiplier;
            public uint WriteTotalTimeoutConstant;
        }

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateFileW(String fileName, uint access, uint shareMode, IntPtr security, uint creation, uint flags, IntPtr template);

        [DllImport("kernel32")]
        private static extern unsafe int SetCommState(IntPtr file, DCB* dcb);

        [DllImport("kernel32")]
        private static extern unsafe int SetCommTimeouts(IntPtr file, COMMTIMEOUTS* timeouts);

        [DllImport("kernel32")]
        private static extern unsafe int ReadFile(uint file, void* buffer, uint toRead, uint* read, NativeOverlapped* overlapped);

        [DllImport("kernel32")]
        private static extern unsafe int WriteFile(IntPtr file, void* buffer, uint toWrite, uint* written, NativeOverlapped* overlapped);

        [DllImport("kernel32")]
        private static extern int CloseHandle(IntPtr handle);

        [DllImport("kernel32")]
        private static extern uint GetLastError();
    }
}
