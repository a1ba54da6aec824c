/*
 * Tests BTStack's frame handling through a subclass that stands in for a native stack. Request
 * encodes fields into a frame, passes it to ProcessMessage, and returns the single frame written
 * through SendMessage. Menu pages are checked against MenuBrowser's own output, split into packets
 * of at most the controller's packet size. The second test feeds split, joined and noisy input to
 * show how ProcessMessage buffers and frames it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BTRemote;
using EvriNo.RemoteProfiles;
using NetworkLib;
using Xunit;

namespace NetworkLib.Tests
{
    public class PhoneLinkEngineTests
    {
        /// <summary>
        /// Gives the stack only a packet size; every other member returns an empty, null or false
        /// answer.
        /// </summary>
        class Controller : IBTController
        {
            public int PacketSize = 1024;
            public void StackMessage(string logMessge) { }
            public List<string> GetProfileList() { return new List<string>(); }
            public RemoteProfile GetRemoteProfile(string profileName) { return null; }
            public RemoteProfile GetActiveProfile() { return null; }
            public bool IsFlowControlEnabled() { return false; }
            public bool GetSetting() { return false; }
            public int GetPacketSize() { return PacketSize; }
            public void ClientConnected(ClientDetails clientDetails) { }
            public void ClientOffline() { }
            public void CommandReceived(RemoteCommand remoteCommand) { }
            public string GetPassword() { return ""; }
            public bool IsPasswordEnabled() { return false; }
        }

        /// <summary>
        /// A native-style stack: it sends through SendMessage(byte*, int); its active profile has
        /// one menu item, Music / Albums.
        /// </summary>
        class Stack : BTStack
        {
            public readonly List<byte[]> Sent = new List<byte[]>();
            public ProfileMenuItem Albums;

            public Stack(IBTController controller)
            {
                // The base class reads the packet size through btController.
                btController = controller;
            }

            public override unsafe bool SendMessage(byte* message, int length)
            {
                // The native buffer may not outlive the call, so its bytes are copied out.
                byte[] copy = new byte[length];
                for (int i = 0; i < length; i++)
                    copy[i] = message[i];
                Sent.Add(copy);
                return true;
            }

            protected override ProfileMenuItem FindMenuItem(string menuName, string itemName)
            {
                return menuName == "Music" && itemName == "Albums" ? Albums : null;
            }

            public byte[] Request(params object[] fields)
            {
                List<byte> payload = new List<byte>();
                foreach (object field in fields)
                {
                    // chars and bytes take one byte each, strings are UTF-8 with a NUL, and ints
                    // keep only their low 16 bits, high byte first.
                    if (field is char c) payload.Add((byte)c);
                    else if (field is byte b) payload.Add(b);
                    else if (field is string s) payload.AddRange(Encoding.UTF8.GetBytes(s + "\0"));
                    else if (field is int i) payload.AddRange(new[] { (byte)(i >> 8), (byte)i });
                }
                // The length field counts the three header bytes, so a lone 'N' becomes {0xA0, 0,
                // 4, 'N'}.
                byte[] frame = new byte[] { 0xA0, (byte)((payload.Count + 3) >> 8), (byte)(payload.Count + 3) }.Concat(payload).ToArray();
                Sent.Clear();
                Assert.True(ProcessMessage(frame, frame.Length));
                // Single throws unless exactly one reply was sent, so every request here must
                // produce one frame.
                return Sent.Single();
            }
        }

        static ProfileMenuItem Albums()
        {
            // Each item is 94 characters, making a 100-byte record, so 81 items fill page 0, as in
            // MenuBrowserTests.
            List<string> items = Enumerable.Range(0, 100).Select(i => i.ToString("D2") + new string('x', 92)).ToList();
            return new ProfileMenuItem("Albums") { MenuCommandID = 0x0102, MenuOutput = MenuOutputType.MenuPagedList, DataBoundItems = items };
        }

        /// <summary>
        /// Builds the bytes one page should carry, starting at the given item index with a start
        /// offset of 0.
        /// </summary>
        static unsafe byte[] MenuBrowserPage(int pageIndex)
        {
            ProfileMenuItem item = Albums();
            item.PageIndex = pageIndex;
            List<byte> data = new List<byte>();
            int loaded = 0;
            MenuBrowser.LoadMenuItems(item, data, 0, MenuOutputType.MenuPagedList, &loaded, true, false);
            return data.ToArray();
        }

        [Fact]
        public void AMenuPageGoesThroughMenuBrowserInPacketsNoLargerThanThePacketSize()
        {
            Stack stack = new Stack(new Controller()) { Albums = Albums() };
            // The Hello fields are the phone name, its version, a one-byte value, a profile string
            // and four 16-bit screen sizes. The stack answers with the accepted frame.
            Assert.Equal(new byte[] { 0xA0, 0, 5, (byte)'T', 1 }, stack.Request('H', "", "phone", "1.0", (byte)4, "MIDP-2.0", 240, 320, 320, 240));

            List<byte> body = new List<byte>();
            byte[] packet = stack.Request('M', "Music", "Albums", 0);
            int packets = 1;
            while (true)
            {
                Assert.True(packet.Length <= 1024);
                // Each packet repeats the full header: 0xA0, its own length and the 'M' type, then
                // a more flag at index 4.
                Assert.Equal(new byte[] { 0xA0, (byte)(packet.Length >> 8), (byte)packet.Length, (byte)'M' }, packet.Take(4));
                body.AddRange(packet.Skip(5));
                if (packet[4] == 0)
                    break;
                packet = stack.Request('N');
                packets++;
            }
            // The packets joined together must equal MenuBrowser's page byte for byte.
            Assert.Equal(MenuBrowserPage(0), body);
            // Each packet carries at most 1024 - 5 = 1019 body bytes, so page 0 (a next-page
            // record plus 8100 bytes) takes 8.
            Assert.Equal(8, packets);
            // An 'N' after the last packet has nothing left to send and gets a bare 'B' frame.
            Assert.Equal(new byte[] { 0xA0, 0, 4, (byte)'B' }, stack.Request('N'));

            // page 1 starts where page 0 stopped
            packet = stack.Request('M', "Music", "Albums", 1);
            // Only the first packet of page 1 is compared: 1019 bytes of the page that starts at
            // item 81.
            Assert.Equal(MenuBrowserPage(81).Take(1019), packet.Skip(5));

            // An item FindMenuItem does not know and a page number beyond the loaded pages both
            // get 'T' with 0.
            Assert.Equal(new byte[] { 0xA0, 0, 5, (byte)'T', 0 }, stack.Request('M', "Music", "Singles", 0));
            Assert.Equal(new byte[] { 0xA0, 0, 5, (byte)'T', 0 }, stack.Request('M', "Music", "Albums", 3));
        }

        [Fact]
        public void SeveralMessagesInOnePieceAreEachAnsweredAndGarbageIsDropped()
        {
            Stack stack = new Stack(new Controller());
            byte[] ping = { 0xA0, 0, 4, (byte)'P' };

            // Two bytes are not a whole header, so nothing is answered and false is returned. The
            // bytes stay buffered.
            Assert.False(stack.ProcessMessage(ping.Take(2).ToArray(), 2));
            Assert.Empty(stack.Sent);
            // The two missing bytes complete the first ping, and a second whole ping follows in
            // the same buffer. Each one is answered.
            Assert.True(stack.ProcessMessage(ping.Skip(2).Concat(ping).ToArray(), 6));
            Assert.Equal(new[] { new byte[] { 0xA0, 0, 3 }, new byte[] { 0xA0, 0, 3 } }, stack.Sent);

            stack.Sent.Clear();
            // The bytes before 0xA0 are dropped, and the header that follows gets a 'B' answer.
            Assert.True(stack.ProcessMessage(new byte[] { 0x41, 0x54, 0x0D, 0xA0, 0, 4 }, 6));
            Assert.Equal(new[] { new byte[] { 0xA0, 0, 4, (byte)'B' } }, stack.Sent);
            stack.Sent.Clear();
            // A ping right after that gets exactly one reply, so nothing from the earlier input
            // was left in the buffer.
            Assert.True(stack.ProcessMessage(ping, 4));
            Assert.Single(stack.Sent);
        }
    }
}
