/*
 * Plays the phone over a loopback TCP connection: it sends frames built by PhoneFrames and reads
 * whole reply frames back. A frame starts with 0xA0 and a two-byte big-endian length that counts
 * the three header bytes too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace WiFi.Tests
{
    /// <summary>
    /// The phone, played by the test over 127.0.0.1.
    /// </summary>
    public class Phone : IDisposable
    {
        public readonly TcpClient Client;

        public Phone(int port)
        {
            Client = new TcpClient();
            Client.Connect(IPAddress.Loopback, port);
            // A missing reply fails after 10 s instead of hanging the test.
            Client.ReceiveTimeout = 10000;
        }

        public void Send(byte[] bytes)
        {
            Client.GetStream().Write(bytes, 0, bytes.Length);
        }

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
        /// One whole reply frame.
        /// </summary>
        public byte[] Reply()
        {
            byte[] header = Read(3);
            if (header[0] != 0xA0)
                throw new InvalidDataException("not a frame");
            // The length includes the header, so A0 00 05 means two more bytes follow.
            return header.Concat(Read(((header[1] << 8) | header[2]) - 3)).ToArray();
        }

        private byte[] Read(int count)
        {
            byte[] data = new byte[count];
            int got = 0;
            // A stream read can return fewer bytes than asked for, so the loop keeps reading until
            // the count is reached. A read of 0 means the host closed the connection.
            while (got < count)
            {
                int n = Client.GetStream().Read(data, got, count - got);
                if (n == 0)
                    throw new EndOfStreamException();
                got += n;
            }
            return data;
        }

        public void Dispose()
        {
            Client.Close();
        }
    }
}
