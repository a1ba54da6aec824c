/*
 * Runs a TCP server for one phone at a time, plus a UDP listener on the same address and port that
 * answers discovery datagrams with the machine name. Start binds both sockets and posts
 * asynchronous receives; ConnectCallback takes the client, and ListenForMessage arms a six-second
 * timer and posts a single read. Traffic runs as request and reply: each successful
 * SendMessageManaged posts the next read. The bytes read, or a count of zero when the client is
 * dropped or times out, go to the MessageReceivedDelegate. ReStart and DropClient detach
 * clientSocket before closing it, so stale callbacks can tell they no longer belong to the current
 * client.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Timers;

namespace WiFi
{
    public class WiFiServer
    {
        public delegate void MessageReceivedDelegate(byte[] data, int bytesRead);
        public delegate void ServerMessageDelegate(string message);

        /// <summary>
        /// Remote end point text of the last accepted client, address and port; null until the
        /// first accept and never cleared after that.
        /// </summary>
        public string ClientIPAddress { get { return clientIPAddress; } }

        private MessageReceivedDelegate messageReceivedDelegate;
        private ServerMessageDelegate serverMessageDelegate;
        private string clientIPAddress;
        private Socket serverSocket;
        private Socket clientSocket;
        private Socket udpReceiveSocket;
        public static string DefaultPort = "58687";
        private IPEndPoint udpBindEndPoint;
        private static int debugCntr = 0;
        /// <summary>
        /// Holds the socket and the 512-byte buffer of the read in flight. AsyncReadCallBack
        /// compares its socket with clientSocket to reject reads from a client that has already
        /// been replaced.
        /// </summary>
        private ClientResult clientResult;
        /// <summary>
        /// Set only by Close and never cleared, so a closed WiFiServer ignores all later callbacks;
        /// WiFiControl builds a new instance on each start.
        /// </summary>
        private bool closingSockets;
        /// <summary>
        /// Six-second receive watchdog, enabled only while a reply is awaited.
        /// </summary>
        private System.Timers.Timer receiveTimeoutTimer;
        /// <summary>
        /// One 1024-byte buffer for discovery datagrams, shared by Start and every re-posted
        /// receive, so only one UDP receive is outstanding at a time.
        /// </summary>
        private byte[] recBuffer;
        /// <summary>
        /// Port that both sockets bind to; the discovery reply is also sent to this port at the
        /// sender's address.
        /// </summary>
        private int serverPort;
        private string serverIpAddress;

        public WiFiServer(ServerMessageDelegate svrMssgDlgt, MessageReceivedDelegate mssgeRxDlgt)
        {
            serverMessageDelegate = svrMssgDlgt;
            messageReceivedDelegate = mssgeRxDlgt;
            closingSockets = false;
        }

        public static IPEndPoint GetIPEndPointFromHostName(string hostName, int port, bool throwIfMoreThanOneIP)
        {
            var addresses = Dns.GetHostAddresses(hostName);
            var list = new List<IPAddress>();
            foreach (var address in addresses)
            {
                if (address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address) && !address.ToString().StartsWith("169.254."))
                {
                    list.Add(address);
                }
            }
            if (list.Count == 0)
            {
                throw new HostAddressException("Unable to retrieve address from specified host name.");
            }
            else if ((throwIfMoreThanOneIP) && (list.Count > 1))
            {
                throw new MultipleIpAddressException("There is more that one IP address to the specified host.");
            }
            return new IPEndPoint(list[0], port);
        }

        public bool Start(string ipAddress, string port)
        {
            // Parsing happens outside any try, so a malformed address or port throws to the caller
            // before any socket exists.
            IPAddress localAddress = IPAddress.Parse(ipAddress);
            int portNumber = int.Parse(port);
            serverPort = portNumber;
            serverIpAddress = ipAddress;

            // Create receive UDP socket
            try
            {
                // Discovery listener on the same address and port as TCP; UDP and TCP port numbers
                // do not clash. A failure here is only logged, so the TCP server can still start
                // without discovery.
                udpReceiveSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                // Create bind endpoint
                udpBindEndPoint = new IPEndPoint(localAddress, portNumber);

                // Bind receive socket
                recBuffer = new byte[1024];
                udpReceiveSocket.Bind(udpBindEndPoint);

                // Receive UDP data
                EndPoint endPoint = udpBindEndPoint;
                var recState = recBuffer;
                // The end point passed by ref is only a placeholder; UDPMessageReceivedCallback
                // reads the sender's address. The socket travels in the async state so the
                // callback can end the receive.
                udpReceiveSocket.BeginReceiveFrom(recState, 0, recState.Length, SocketFlags.None, ref endPoint,
                    new AsyncCallback(UDPMessageReceivedCallback), udpReceiveSocket);
            }
            catch (Exception e)
            {
                serverMessageDelegate("udpReceiveSocket exception - " + e.Message);
            }

            // Start TCP listener for client connection
            var result = true;
            try
            {
                serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // ReuseAddress lets the bind share an address and port still held by another
                // socket.
                serverSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);

                var ipEndPoint = new IPEndPoint(localAddress, portNumber);
                if (ipEndPoint != null)
                {
                    serverSocket.Bind(ipEndPoint);
                    // A backlog of one: a single phone is served at a time, and a new accept is
                    // posted only after the current client is gone.
                    serverSocket.Listen(1);
                    serverSocket.BeginAccept(new AsyncCallback(ConnectCallback), serverSocket);
                    serverMessageDelegate(String.Format("Server is waiting on socket {0}", serverSocket.LocalEndPoint));
                }
                else
                {
                    result = false;
                    serverMessageDelegate("Failed to create IPEndPoint for address " + localAddress);
                }
            }
            catch (Exception e)
            {
                // On failure, the half-made listener is closed and nulled, so ReStart will not
                // post accepts on it. The false return reflects only the TCP side.
                if (serverSocket != null)
                {
                    try
                    {
                        serverSocket.Close();
                        serverSocket = null;
                    }
                    catch (Exception)
                    {
                        // Nothing to do, just clean up
                    }
                }

                serverMessageDelegate(String.Format("Caught Exception: {0}", e.ToString()));
                result = false;
            }
            return result;
        }

        public bool Start(string port)
        {
            // Resolves the machine's own host name with throwIfMoreThanOneIP set, so both address
            // exceptions reach the caller, then starts on the single address found.
            var hostName = Dns.GetHostName();
            serverMessageDelegate("Host name - " + hostName);
            var localIPAddress = GetIPEndPointFromHostName(hostName, int.Parse(port), true);
            return this.Start(localIPAddress.Address.ToString(), port);
        }

        /// <summary>
        /// Sends the whole message in pieces of at most 2048 bytes. After a good send it arms the
        /// six-second timeout and waits for the client's reply. After a failed send the phone is
        /// dropped and reported gone; with no client it goes back to accepting.
        /// </summary>
        public bool SendMessageManaged(Byte[] message)
        {
            // endPos holds the length of a piece, not an end index. Worked example: a 5000-byte
            // message goes out as 2048, 2048 and 904 bytes.
            int startPos;
            int endPos;
            bool result = false;
            if (clientSocket != null)
            {
                startPos = 0;
                try
                {
                    int totBytes = message.Length;
                    const int maxPacket = 2048;
                    while (startPos < totBytes)
                    {
                        endPos = totBytes - startPos;
                        if (endPos > maxPacket)
                            endPos = maxPacket;
                        clientSocket.Send(message, startPos, endPos, SocketFlags.None);
                        startPos += endPos;
                    }
                    serverMessageDelegate(message.Length.ToString() + " bytes sent");
                    result = true;
                }
                catch (Exception e)
                {
                    serverMessageDelegate("Socket send exception - " + e.Message);
                }
                // If no accept has made a clientResult yet, one is created here; it must exist
                // before ListenForMessage reads into its buffer.
                if (result)
                {
                    if (clientResult == null)
                    {
                        clientResult = new ClientResult();
                        clientResult.data = new byte[512];
                        clientResult.skt = clientSocket;
                    }
                    ListenForMessage();
                }
                else
                    DropClient();
            }
            else
            {
                // Restart if there is no client connection.
                ReStart();
            }

            return result;
        }

        /// <summary>
        /// Stops the old timer and makes a new one without starting it. The new one only starts
        /// when ListenForMessage runs. The old client socket is closed, and a new accept is
        /// posted on the same listener.
        /// </summary>
        public void ReStart()
        {
            // The timer is stopped first so a pending timeout cannot drop the next client.
            // clientSocket is nulled before Close, so the read callback completed by that close
            // fails its socket comparison and does nothing.
            if (receiveTimeoutTimer != null)
                receiveTimeoutTimer.Enabled = false;
            Socket skt = clientSocket;
            clientSocket = null;
            if (skt != null)
                skt.Close();
            receiveTimeoutTimer = new System.Timers.Timer(6000.0);
            receiveTimeoutTimer.Elapsed += new ElapsedEventHandler(OnReceiveTimeout);
            if (serverSocket != null)
            {
                serverMessageDelegate(String.Format("Waiting for new client connection"));
                try
                {
                    // Re-arms the accept on the existing listener; a failure is only logged, and
                    // the method returns normally.
                    serverSocket.Listen(1);
                    serverSocket.BeginAccept(new AsyncCallback(ConnectCallback), serverSocket);
                    serverMessageDelegate(String.Format("Server is waiting on socket {0}", serverSocket.LocalEndPoint));
                }
                catch(Exception e)
                {
                    serverMessageDelegate("WiFi server restart exception - " + e.Message);
                }
            }
        }

        public void Close()
        {
            // Set before any socket is closed, so the callbacks those closes complete see the flag
            // and return without touching state or posting new operations.
            closingSockets = true;

            // Close client socket first

            if (clientSocket != null)
            {
                serverMessageDelegate(String.Format("Closing client socket"));
                // Each close below swallows its own exception, so the later sockets are still
                // closed and every field ends up null.
                try
                {
                    clientSocket.Close();
                }
                catch (Exception)
                {
                    // Nothing to do, just clean up
                }
                clientSocket = null;
                serverMessageDelegate(String.Format("Client socket closed"));
            }

            // and then close server socket

            if (serverSocket != null)
            {
                serverMessageDelegate(String.Format("Closing server socket"));
                try
                {
                    serverSocket.Close();
                }
                catch (Exception)
                {
                    // Nothing to do, just clean up
                }
                serverSocket = null;
                serverMessageDelegate(String.Format("Server socket closed"));
            }

            // Close the UDP socket

            if (udpReceiveSocket != null)
            {
                serverMessageDelegate(String.Format("Closing socket"));
                try
                {
                    udpReceiveSocket.Close();
                }
                catch (Exception)
                {
                    // Nothing to do, just clean up
                }
                udpReceiveSocket = null;
                serverMessageDelegate(String.Format("Socket closed"));
            }
        }

        public string GetServerIpAddress()
        {
            // Returns the address text that Start was given; null before Start.
            return serverIpAddress;
        }

        private void ConnectCallback(IAsyncResult asyncCall)
        {
            // Runs on a thread-pool thread when a connection arrives; after Close it returns at
            // once.
            if (!closingSockets)
            {
                Socket listener = (Socket)asyncCall.AsyncState;
                try
                {
                    // If EndAccept throws, clientSocket is set to null and the else branch calls
                    // ReStart, which posts a fresh accept.
                    clientSocket = listener.EndAccept(asyncCall);
                }
                catch (Exception e)
                {
                    serverMessageDelegate("EndAccept exception - " + e.Message);
                    clientSocket = null;
                }
                Socket skt = clientSocket;
                if (skt != null)
                {
                    string remoteIPAddress = skt.RemoteEndPoint.ToString();
                    clientIPAddress = remoteIPAddress;
                    serverMessageDelegate(String.Format("Received Connection from {0}", remoteIPAddress));
                    // Each client gets a fresh ClientResult with a 512-byte buffer. Reading starts
                    // at once, so the phone has six seconds to send something after connecting.
                    clientResult = new ClientResult();
                    clientResult.data = new byte[512];
                    clientResult.skt = clientSocket;
                    ListenForMessage();
                }
                else
                    ReStart();
            }
        }

        private void AsyncReadCallBack(IAsyncResult asyncResult)
        {
            // A read whose socket is no longer clientSocket belongs to a dropped client and is
            // ignored, as is any read after Close.
            if (!closingSockets && ((ClientResult)asyncResult.AsyncState).skt == clientSocket)
            {
                this.serverMessageDelegate("Client message received");
                var bytesRead = 0;
                var timer = receiveTimeoutTimer;
                // A reply has arrived, so the watchdog is stopped before the data is handed on.
                if (timer != null)
                    timer.Enabled = false;
                var cResult = (ClientResult)asyncResult.AsyncState;
                var receiveHandler = cResult.skt;
                try
                {
                    // If EndReceive throws, bytesRead stays 0, so the delegate is told of a
                    // zero-length read, the same signal DropClient sends; a peer that closed
                    // reports the same way. No new read is posted here; the next one starts only
                    // after the next SendMessageManaged.
                    bytesRead = receiveHandler.EndReceive(asyncResult);
                }
                catch (Exception e)
                {
                    serverMessageDelegate(e.Message);
                }
                if (bytesRead >= 0)
                {
                    messageReceivedDelegate(cResult.data, bytesRead);
                }
                else
                {
                    serverMessageDelegate("0 bytes received");
                }
            }
        }

        /// <summary>
        /// Arms a single six-second window, made fresh after ReStart. If no AsyncReadCallBack stops
        /// it in time, OnReceiveTimeout reports the phone gone.
        /// </summary>
        public void ListenForMessage()
        {
            // A timer is made here only if none exists yet, as on the first accept after Start,
            // before any ReStart.
            if (receiveTimeoutTimer == null)
            {
                receiveTimeoutTimer = new System.Timers.Timer(6000.0);
                receiveTimeoutTimer.Elapsed += new ElapsedEventHandler(OnReceiveTimeout);
            }

            try
            {
                // When the timer is already enabled, setting Interval restarts its count, so each
                // call gives a full six seconds.
                receiveTimeoutTimer.Interval = 6000.0;
                receiveTimeoutTimer.Enabled = true;
            }
            catch (Exception) // if we can't restart it reset it instead
            {
                receiveTimeoutTimer = new System.Timers.Timer(6000.0);
                receiveTimeoutTimer.Elapsed += new ElapsedEventHandler(OnReceiveTimeout);
                receiveTimeoutTimer.Interval = 6000.0;
                receiveTimeoutTimer.Enabled = true;
            }
            try
            {
                // Needs clientResult and clientSocket to be set. If clientSocket is null, the
                // resulting exception is caught and handled by DropClient, like any BeginReceive
                // failure.
                Byte[] asyncBuffer = clientResult.data;
                clientSocket.BeginReceive(asyncBuffer, 0, asyncBuffer.Length, SocketFlags.None,
                    new AsyncCallback(AsyncReadCallBack), clientResult);
            }
            catch (Exception e)
            {
                serverMessageDelegate("BeginReceive exception - " + e.Message);
                DropClient();
            }
        }

        private void OnReceiveTimeout(Object source, ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread; a read that completes after this drop fails
            // its socket check in AsyncReadCallBack.
            this.serverMessageDelegate("Timeout waiting for client message");
            DropClient();
        }

        /// <summary>
        /// The phone is dropped (its late read is ignored) and reported gone, as a close is.
        /// </summary>
        private void DropClient()
        {
            // clientSocket is cleared before the close, so the read callback that the close
            // completes sees a different socket. The report passes the last client's buffer with a
            // count of 0.
            Socket skt = clientSocket;
            clientSocket = null;
            if (skt != null)
                skt.Close();
            messageReceivedDelegate(clientResult.data, 0);
        }

        private void UDPMessageReceivedCallback(IAsyncResult result)
        {
            if (!closingSockets)
            {
                // Placeholder that EndReceiveFrom replaces with the sender's end point.
                EndPoint endPoint = new IPEndPoint(0, 0);

                Socket udpSocket = (Socket)result.AsyncState;
                try
                {
                    int bytesRead = udpSocket.EndReceiveFrom(result, ref endPoint);

                    // Determine if this is the discovery packet
                    // cmd=discover application=vectir wifi client
                    if (Encoding.ASCII.GetString(recBuffer).Contains("cmd=discover application=vectir wifi client"))
                    {
                        var hostName = Environment.MachineName;
                        // Reply frame: 0xA0, the total frame length as two big-endian bytes, then
                        // one byte per host-name char, keeping the low eight bits of each. A
                        // 5-char name gives bufferSize 8, so the frame starts 0xA0 0x00 0x08.
                        var bufferSize = hostName.Length + 3;
                        var buffer = new byte[hostName.Length + 3];
                        buffer[0] = 0xA0;
                        buffer[1] = (byte)(bufferSize >> 8);
                        buffer[2] = (byte)bufferSize;
                        var hostChars = hostName.ToCharArray();
                        for (int ii = 0; ii < hostChars.Length; ii++)
                            buffer[ii + 3] = (byte)hostChars[ii];

                        // Create a client socket, closed once the reply is sent
                        using (Socket replySocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                        {
                            // Create a destination socket
                            var destinationAddress = new IPEndPoint(((IPEndPoint)endPoint).Address, serverPort);
                            // The reply goes to the sender's address but on serverPort, not the
                            // datagram's source port, so the phone must listen on the server's
                            // port.
                            replySocket.SendTo(buffer, bufferSize, SocketFlags.None, destinationAddress);
                        }
                    }
                }
                catch (Exception e)
                {
                    serverMessageDelegate("EndAccept exception - " + e.Message);
                }
                // The next receive is posted even after a failed datagram, so discovery keeps
                // answering until Close sets closingSockets.
                try
                {
                    // Receive more data
                    EndPoint nextEndPoint = udpBindEndPoint;
                    var asyncBuffer = recBuffer;
                    udpReceiveSocket.BeginReceiveFrom(asyncBuffer, 0, asyncBuffer.Length, SocketFlags.None, ref nextEndPoint,
                        new AsyncCallback(UDPMessageReceivedCallback), udpReceiveSocket);
                }
                catch (Exception e)
                {
                    serverMessageDelegate("udpReceiveSocket exception 2 - " + e.Message);
                }
            }
        }
    }
}
