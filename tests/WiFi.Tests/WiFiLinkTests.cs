/*
 * Tests the WiFi link by building the host's controller with seeded settings and playing the phone
 * over loopback, through TCP with Phone and through UDP for discovery. Host records every callback
 * the controller makes: log lines, commands, the connected client, offline signals and the server
 * status. Tests then check reply frames byte for byte and what reached the host. Each test
 * disposes its Host, which closes the controller and the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BTRemote;
using EvriNo;
using NetworkLib;
using Xunit;

namespace WiFi.Tests
{
    /// <summary>
    /// The host's side: the controller WiFiPlugin builds, with the settings the plugin seeds.
    /// </summary>
    public class Host : IDisposable
    {
        public readonly Dictionary<string, string> Settings = new Dictionary<string, string>();
        public readonly WiFiController Controller;
        public readonly List<RemoteCommand> Commands = new List<RemoteCommand>();
        public readonly List<string> Log = new List<string>();
        public readonly ManualResetEvent Offline = new ManualResetEvent(false);
        public ClientDetails Connected;
        public bool? ServerOnline;
        public readonly int Port;

        public Host(params string[] settings)
        {
            // Binding to port 0 makes the system choose a free port. The listener is stopped so
            // the controller can bind that port later.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // The defaults are the loopback address, a custom port and no password; later
            // name/value pairs in the arguments override them.
            Settings["WiFiEnabled"] = "True";
            Settings["TcpIpPort"] = Port.ToString();
            Settings["CustomPortEnabled"] = "True";
            Settings["UseHostName"] = "False";
            Settings["IpAddress"] = "127.0.0.1";
            Settings["WiFiPwEnabled"] = "False";
            Settings["FlowControl"] = "Disabled";
            Settings["PacketSize"] = "2k";
            for (int i = 0; i < settings.Length; i += 2)
                Settings[settings[i]] = settings[i + 1];

            // The controller calls back with log lines, asks for the profile list and delivers
            // commands. Log and Commands are written under their locks, and a test holds the Log
            // lock to stall the host mid-reply.
            Controller = new WiFiController((m, c) => { lock (Log) Log.Add(m); }, () => new List<string> { "iTunes", "Winamp", "Desktop" },
                name => null, c => { lock (Commands) Commands.Add(c); });
            // The delegates must be registered before Started, so the connect, offline and status
            // callbacks are recorded.
            Controller.RegisterClientConnectDelegate(d => Connected = d);
            Controller.RegisterClientOfflineDelegate(() => Offline.Set());
            Controller.RegisterServerOnlineStatusDelegate(online => ServerOnline = online);
            Controller.RegisterGetSettingDelegate(key => Settings.TryGetValue(key, out string value) ? value : null);
        }

        public Host Started()
        {
            Assert.True(Controller.StartTcpIpServer(true));
            return this;
        }

        public void Dispose()
        {
            Controller.Close();
        }
    }

    public class WiFiLinkTests
    {
        /// <summary>
        /// A 'T' reply frame whose last byte is 1 for accepted and 0 for refused.
        /// </summary>
        static readonly byte[] Accepted = { 0xA0, 0, 5, (byte)'T', 1 };
        static readonly byte[] Refused = { 0xA0, 0, 5, (byte)'T', 0 };

        [Fact]
        public void TheServerStartsOnTheAddressAndPortOfTheSettingsAndStopsOnClose()
        {
            using (Host host = new Host().Started())
            {
                Assert.True(host.ServerOnline);
                Assert.True(host.Controller.IsServerOnline);
                Assert.Equal("127.0.0.1", host.Controller.GetServerIpAddress());
                // A ping 'P' is answered with a bare three-byte header.
                using (Phone phone = new Phone(host.Port))
                    Assert.Equal(new byte[] { 0xA0, 0, 3 }, phone.Request('P'));

                host.Controller.Close();
                Assert.False(host.Controller.IsServerOnline);
                // Once the controller is closed nothing listens on the port, so connecting throws.
                Assert.Throws<SocketException>(() => new Phone(host.Port));
            }
        }

        [Fact]
        public void AnAddressThatIsNoNetworkHereIsNotStarted()
        {
            // No local interface has this address, so the server refuses to start and logs why.
            using (Host host = new Host("IpAddress", "10.255.255.1"))
            {
                Assert.False(host.Controller.StartTcpIpServer(true));
                Assert.Contains("Network 10.255.255.1 is not available", host.Log);
            }
        }

        [Fact]
        public void ADiscoveryRequestGetsThePCsNameBack()
        {
            using (Host host = new Host().Started())
            using (Socket phone = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                // The reply goes to the asking host at the server's port: the phone asks from another
                // loopback address, so that port is free for it there.
                phone.Bind(new IPEndPoint(IPAddress.Parse("127.0.0.2"), host.Port));
                // With the 5 s timeout, a missing reply fails instead of hanging.
                phone.ReceiveTimeout = 5000;
                phone.SendTo(Encoding.ASCII.GetBytes("cmd=discover application=vectir wifi client"), new IPEndPoint(IPAddress.Loopback, host.Port));

                byte[] reply = new byte[256];
                int n = phone.Receive(reply);

                string name = Environment.MachineName;
                // The reply is a frame header whose length is the name's length plus 3, followed
                // by the machine name in ASCII.
                Assert.Equal(new byte[] { 0xA0, 0, (byte)(name.Length + 3) }.Concat(Encoding.ASCII.GetBytes(name)), reply.Take(n));
            }
        }

        [Fact]
        public void HelloConnectsTheClientWithTheDetailsItSent()
        {
            using (Host host = new Host().Started())
            using (Phone phone = new Phone(host.Port))
            {
                // Hello with no password is accepted on a server that has none.
                Assert.Equal(Accepted, phone.Request(PhoneFrames.Hello("")));

                Assert.True(host.Controller.IsClientOnline);
                ClientDetails d = host.Connected;
                Assert.Same(d, host.Controller.Client);
                Assert.Equal(new object[] { "Nokia N95", "2.1", 3, "MIDP-2.0", 240, 320, 320, 240 },
                    new object[] { d.DeviceName, d.MidletVersion, d.MidletReleaseType, d.MIDPVersion, d.ScreenWidthPortrait, d.ScreenHeightPortrait, d.ScreenWidthLandscape, d.ScreenHeightLandscape });
                // The network address is the phone's own endpoint, in IPEndPoint.ToString form.
                Assert.Equal(phone.Client.Client.LocalEndPoint.ToString(), d.NetworkAddress);
            }
        }

        [Fact]
        public void WithThePasswordOnAWrongPasswordIsRefusedAndTheLinkServesNothing()
        {
            // WiFiH holds the password "abc" as the dialog stores it.
            using (Host host = new Host("WiFiPwEnabled", "True", "WiFiH", "dcb").Started())
            using (Phone phone = new Phone(host.Port))
            {
                // A wrong password is refused and no client connects. Before a good hello, a
                // command and a profile request are refused too, and no command reaches the host.
                Assert.Equal(Refused, phone.Request(PhoneFrames.Hello("abd")));
                Assert.Null(host.Connected);
                Assert.Equal(Refused, phone.Request((byte)0x10, "iTunes", (ushort)1));
                Assert.Equal(Refused, phone.Request('L'));
                Assert.Empty(host.Commands);

                // The same connection can still log in with the right password.
                Assert.Equal(Accepted, phone.Request(PhoneFrames.Hello("abc")));
                Assert.Equal("Nokia N95", host.Connected.DeviceName);
            }
        }

        [Fact]
        public void EachCommandKindBecomesTheRemoteCommandTheEventSwitchReads()
        {
            using (Host host = new Host().Started())
            using (Phone phone = new Phone(host.Port))
            {
                phone.Request(PhoneFrames.Hello(""));
                // Kinds 0x10 to 0x18 become command types 0 to 8 in order. Each message carries a
                // profile name and a ushort code, then fields for its kind: menu names, a signed
                // data value, or a trigger's names and two ushort values.
                object[][] messages =
                {
                    new object[] { (byte)0x10, "iTunes", (ushort)0x0102 },
                    new object[] { (byte)0x11, "iTunes", (ushort)0x0203, "Music", "Albums" },
                    new object[] { (byte)0x12, "iTunes", (ushort)4 },
                    new object[] { (byte)0x13, "Winamp", (ushort)7, -5 },
                    new object[] { (byte)0x14, "Desktop", (ushort)300 },
                    new object[] { (byte)0x15, "Desktop", (ushort)5 },
                    new object[] { (byte)0x16, "Desktop", (ushort)6 },
                    new object[] { (byte)0x17, "Desktop", (ushort)7 },
                    new object[] { (byte)0x18, "iTunes", (ushort)9, "Files", "song.mp3", (ushort)2, (ushort)3 },
                };
                foreach (object[] message in messages)
                    Assert.Equal(Accepted, phone.Request(message));

                List<RemoteCommand> c = host.Commands;
                // Every message produces a command, in the order sent.
                Assert.Equal(Enumerable.Range(0, 9).Select(i => (ClientCommandType)i), c.Select(x => x.TypeOfCommand));
                // FormCommand: PluginEvent(CommandCode, ProfileName, Key)
                Assert.Equal(("iTunes", 0x0102), (c[0].ProfileName, c[0].CommandCode));
                // FormMenuCommand: PluginEvent(CommandCode, ProfileName, Menu, MenuName, MenuItemName)
                Assert.Equal(("iTunes", 0x0203, "Music", "Albums"), (c[1].ProfileName, c[1].CommandCode, c[1].MenuName, c[1].MenuItemName));
                // SendDataSource: DataSourceEvent(DataSourceID, DataSourceData) of remote profile ProfileName
                Assert.Equal(("Winamp", 7, -5, 0), (c[3].ProfileName, c[3].DataSourceID, c[3].DataSourceData, c[3].CommandCode));
                // SendRemoteCommand: PluginEvent(CommandCode, ProfileName, Profile)
                Assert.Equal(("Desktop", 300), (c[4].ProfileName, c[4].CommandCode));
                // TriggerMenuCommand: PluginEvent(CommandCode, ProfileName, MenuName, MenuItemName, Data1, Data2)
                Assert.Equal(("iTunes", 9, "Files", "song.mp3", 2, 3), (c[8].ProfileName, c[8].CommandCode, c[8].MenuName, c[8].MenuItemName, c[8].Data1, c[8].Data2));
                // the COM port and screenshot kinds the switch drops still carry their code
                Assert.Equal(new[] { 4, 5, 6, 7 }, new[] { c[2], c[5], c[6], c[7] }.Select(x => x.CommandCode));
            }
        }

        [Fact]
        public void TheProfileListComesFromTheHost()
        {
            using (Host host = new Host().Started())
            using (Phone phone = new Phone(host.Port))
            {
                phone.Request(PhoneFrames.Hello(""));
                byte[] reply = phone.Request('L');

                // The profile list is a two-byte big-endian count followed by each name in UTF-8
                // ending with a NUL. The reply adds 'L', a 0 byte and the three-byte header, so
                // its length is the body length plus 5.
                byte[] body = new byte[] { 0, 3 }.Concat(Encoding.UTF8.GetBytes("iTunes\0Winamp\0Desktop\0")).ToArray();
                Assert.Equal(new byte[] { 0xA0, 0, (byte)(body.Length + 5), (byte)'L', 0 }.Concat(body), reply);
            }
        }

        [Fact]
        public void AMessageSentInPiecesIsAnsweredAndAnUnknownOneGetsABadRequestWithoutDeafeningTheServer()
        {
            using (Host host = new Host().Started())
            using (Phone phone = new Phone(host.Port))
            {
                // The hello arrives in two pieces 300 ms apart, and the host must wait for the
                // whole frame before answering.
                byte[] hello = PhoneFrames.Hello("");
                phone.Send(hello.Take(10).ToArray());
                Thread.Sleep(300);
                phone.Send(hello.Skip(10).ToArray());
                Assert.Equal(Accepted, phone.Reply());

                // Both an unknown kind and a command with no fields get a 'B' frame.
                Assert.Equal(new byte[] { 0xA0, 0, 4, (byte)'B' }, phone.Request('Q'));
                Assert.Equal(new byte[] { 0xA0, 0, 4, (byte)'B' }, phone.Request((byte)0x10));
                // The ping is still answered, so a bad request leaves the connection serving.
                Assert.Equal(new byte[] { 0xA0, 0, 3 }, phone.Request('P'));
            }
        }

        [Fact]
        public void ClosingGoesOfflineAndReleasesTheClientAndANewPhoneIsServed()
        {
            using (Host host = new Host().Started())
            {
                using (Phone phone = new Phone(host.Port))
                {
                    phone.Request(PhoneFrames.Hello(""));
                    // Sends a frame of unknown kind 'X' just before the socket closes.
                    phone.Send(PhoneFrames.Frame('X'));
                }
                // The offline signal must fire once the phone disconnects, and the client is
                // released.
                Assert.True(host.Offline.WaitOne(5000));
                Assert.False(host.Controller.IsClientOnline);

                // Reset so the second wait observes only the second phone going offline.
                host.Offline.Reset();
                using (Phone phone = new Phone(host.Port))
                {
                    Assert.Equal(Accepted, phone.Request(PhoneFrames.Hello("", "second")));
                    Assert.Equal("second", host.Connected.DeviceName);
                }
                Assert.True(host.Offline.WaitOne(5000));
            }
        }

        [Fact]
        public void APhoneThatResetsItsConnectionGoesOfflineAndTheNextMustSayHelloWithThePassword()
        {
            using (Host host = new Host("WiFiPwEnabled", "True", "WiFiH", "dcb").Started())
            {
                using (Phone phone = new Phone(host.Port))
                {
                    Assert.Equal(Accepted, phone.Request(PhoneFrames.Hello("abc")));
                    // Lingering with a zero timeout makes Close reset the connection instead of
                    // closing it normally.
                    phone.Client.LingerState = new LingerOption(true, 0);
                    // The host waits on its log until the reset is there, so its answer to the ping fails.
                    lock (host.Log)
                    {
                        phone.Send(PhoneFrames.Frame('P'));
                        phone.Client.Close();
                        Thread.Sleep(200);
                    }
                }
                // The failed reply takes the client offline.
                Assert.True(host.Offline.WaitOne(5000));
                Assert.False(host.Controller.IsClientOnline);

                using (Phone next = new Phone(host.Port))
                {
                    // The next phone has not said hello, so its command is refused: a login does
                    // not carry over to a new connection.
                    Assert.Equal(Refused, next.Request((byte)0x10, "iTunes", (ushort)1));
                    Assert.Empty(host.Commands);
                }
            }
        }

        [Fact]
        public void ASilentPhoneGoesOfflineAfterSixSecondsAndTheServerServesTheNextOne()
        {
            using (Host host = new Host().Started())
            using (Phone phone = new Phone(host.Port))
            {
                phone.Request(PhoneFrames.Hello(""));
                // No offline signal within 5 s, but one within 3 s after that, so the idle cutoff
                // lies between 5 and 8 seconds.
                Assert.False(host.Offline.WaitOne(5000));
                Assert.True(host.Offline.WaitOne(3000));
                Assert.False(host.Controller.IsClientOnline);

                using (Phone next = new Phone(host.Port))
                    Assert.Equal(Accepted, next.Request(PhoneFrames.Hello("", "next")));
            }
        }
    }
}
