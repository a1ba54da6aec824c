namespace WiFi
{
    public partial class WiFiControl
    {
        /// <summary>
        /// The server's reads go to the engine; 0 bytes means the phone has gone. When the bytes held
        /// only part of a message nothing was answered, so the server reads on.
        /// </summary>
        private void OnMessageReceived(byte[] data, int bytesRead)
        {
            if (bytesRead == 0)
                ClientGone();
            else if (!ProcessMessage(data, bytesRead))
                wiFiServer.ListenForMessage();
        }
    }
}
