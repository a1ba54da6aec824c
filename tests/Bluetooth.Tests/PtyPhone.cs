/*
 * Plays the phone on the master side of a Unix pseudo-terminal through libc calls. The constructor
 * opens and unlocks the master and exposes the slave path for the PC to open. Send writes raw
 * bytes, Request sends a frame and waits for the answer, and Reply reads one whole frame by first
 * reading its three-byte header and then the length it declares. Read waits with poll against a
 * single deadline and retries when the PC end is closed. Dispose closes the master, and a test
 * uses that to drop the link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Xunit;

namespace Bluetooth.Tests
{
    /// <summary>
    /// The phone, played by the test on the master side of a pseudo-terminal; the PC opens the other
    /// end (Path) as its COM port or radio link.
    /// </summary>
    public sealed class PtyPhone : IDisposable
    {
        const int O_RDWR = 2, O_NOCTTY = 0x100;
        const short POLLIN = 1;

        /// <summary>
        /// Sequential layout to match libc's pollfd: an int descriptor followed by two shorts.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct PollFd { public int fd; public short events; public short revents; }

        [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
        [DllImport("libc")] static extern int grantpt(int fd);
        [DllImport("libc")] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        /// <summary>
        /// read and write return ssize_t, mapped here to IntPtr and cast back to int by the
        /// callers.
        /// </summary>
        [DllImport("libc")] static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] static extern int poll(ref PollFd fds, uint count, int timeout);
        [DllImport("libc")] static extern int close(int fd);

        int master;
        public readonly string Path;

        public PtyPhone()
        {
            // O_NOCTTY keeps the master from becoming the test process's controlling terminal.
            master = posix_openpt(O_RDWR | O_NOCTTY);
            // The && chain stops at the first failure, so grantpt and unlockpt run only on a valid
            // descriptor.
            Assert.True(master >= 0 && grantpt(master) == 0 && unlockpt(master) == 0);
            Path = Marshal.PtrToStringAnsi(ptsname(master));
        }

        public void Send(byte[] bytes)
        {
            // The whole frame must go out in one write call, or the assertion fails.
            Assert.Equal(bytes.Length, (int)write(master, bytes, (IntPtr)bytes.Length));
        }

        /// <summary>
        /// Builds the frame from the fields with PhoneFrames.Frame, then sends it and waits for a
        /// reply.
        /// </summary>
        public byte[] Request(params object[] fields)
        {
            return Request(PhoneFrames.Frame(fields));
        }

        public byte[] Request(byte[] frame)
        {
            Send(frame);
            return Reply();
        }

        /// <summary>
        /// One whole reply frame, or null when none comes within the time.
        /// </summary>
        public byte[] Reply(int timeoutMs = 10000)
        {
            byte[] header = Read(3, timeoutMs);
            if (header == null)
                return null;
            // Every reply must start with 0xA0. The next two bytes give a big-endian total length
            // that includes the header itself.
            Assert.Equal(0xA0, header[0]);
            // The body read has its own full timeout. For {0xA0, 0, 5} it reads 5 - 3 = 2 more
            // bytes, and for {0xA0, 0, 3} it reads none.
            return header.Concat(Read(((header[1] << 8) | header[2]) - 3, timeoutMs)).ToArray();
        }

        /// <summary>
        /// Returns null when the deadline passes before count bytes arrive. When count is 0 the
        /// loop never runs and an empty array comes back at once.
        /// </summary>
        byte[] Read(int count, int timeoutMs)
        {
            byte[] data = new byte[count];
            int got = 0;
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (got < count)
            {
                PollFd p = new PollFd { fd = master, events = POLLIN };
                // The remaining time is computed again on each pass, so every retry still ends at
                // the same deadline.
                int wait = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                if (wait <= 0)
                    return null;
                // -1: interrupted by the runtime's signals
                if (poll(ref p, 1, wait) <= 0)
                    continue;
                // Reads at most what is still missing, so bytes of a following frame stay in the
                // pseudo-terminal for the next call.
                byte[] chunk = new byte[count - got];
                int n = (int)read(master, chunk, (IntPtr)chunk.Length);
                if (n <= 0)
                {
                    // no PC end open at the moment (it is reopening the link)
                    Thread.Sleep(50);
                    continue;
                }
                Array.Copy(chunk, 0, data, got, n);
                got += n;
            }
            return data;
        }

        public void Dispose()
        {
            // Setting master to -1 makes a second Dispose do nothing.
            if (master >= 0)
                close(master);
            master = -1;
        }
    }
}
