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
            Client.ReceiveTimeout = 10000;
        }

        /// <summary>
        /// A frame: 0xA0, length, then each field (byte as is, string UTF-8 with 0, ushort 2 bytes, int 4 bytes).
        /// </summary>
        public static byte[] Frame(params object[] fields)
        {
            List<byte> payload = new List<byte>();
            foreach (object field in fields)
            {
                if (field is byte b) payload.Add(b);
                else if (field is char c) payload.Add((byte)c);
                else if (field is string s) payload.AddRange(Encoding.UTF8.GetBytes(s).Concat(new byte[] { 0 }));
                else if (field is ushort u) payload.AddRange(new[] { (byte)(u >> 8), (byte)u });
                else if (field is int i) payload.AddRange(new[] { (byte)(i >> 24), (byte)(i >> 16), (byte)(i >> 8), (byte)i });
            }
            int length = payload.Count + 3;
            return new byte[] { 0xA0, (byte)(length >> 8), (byte)length }.Concat(payload).ToArray();
        }

        public static byte[] Hello(string password, string device = "Nokia N95")
        {
            return Frame('H', password, device, "2.1", (byte)3, "MIDP-2.0", (ushort)240, (ushort)320, (ushort)320, (ushort)240);
        }

        public void Send(byte[] bytes)
        {
            Client.GetStream().Write(bytes, 0, bytes.Length);
        }

        public byte[] Request(params object[] fields)
        {
            return Request(Frame(fields));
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
            return header.Concat(Read(((header[1] << 8) | header[2]) - 3)).ToArray();
        }

        private byte[] Read(int count)
        {
            byte[] data = new byte[count];
            int got = 0;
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
