/*
 * Holds fixed option lists for packet size and connection type. GetPacketSize turns a setting into
 * bytes by its position in PacketSizeOptions, so this array's order must match that method's
 * switch.
 */
namespace WiFi
{
    public static class BTOptions
    {
        static string[] packetSizeOptions;
        static string[] comPortpacketSizeOptions;
        static string[] connectionTypes;

        static BTOptions()
        {
            // Order matters: positions 0 to 4 become 1024, 2048, 4096, 8192 and 16384 bytes in
            // GetPacketSize.
            packetSizeOptions = new string[] { "1k", "2k", "4k", "8k", "16k" };
            comPortpacketSizeOptions = new string[] { "1k", "2k", "4k" };
            connectionTypes = new string[] { "Automatic", "ComPort" };
        }

        public static string[] PacketSizeOptions
        {
            get { return packetSizeOptions; }
        }

        public static string[] COMPortPacketSizeOptions
        {
            get { return comPortpacketSizeOptions; }
        }

        public static string[] ConnectionTypes
        {
            get { return connectionTypes; }
        }
    }
}
