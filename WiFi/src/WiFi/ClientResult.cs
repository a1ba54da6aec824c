using System.Net.Sockets;

namespace WiFi
{
    /// <summary>
    /// The receive state of the connected phone: the buffer a read fills and the socket it reads.
    /// </summary>
    public class ClientResult
    {
        public byte[] data;
        public Socket skt;
    }
}
