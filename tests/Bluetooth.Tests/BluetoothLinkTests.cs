/*
 * Runs BluetoothController end to end over a pseudo-terminal. Host builds the controller with
 * delegates that record what it reports, and points the link at a PtyPhone's path. Each test then
 * plays the phone by writing request frames and reading the replies. Tests assert on Commands,
 * Connected, the Offline event and Log, which the delegates fill, so the lists are locked. Host
 * must be disposed: the controller closes before the pseudo-terminal, and the environment
 * variables Start set are cleared for the next test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using BTRemote;
using Bluetooth;
using Bluetooth.COMPort;
using EvriNo.RemoteProfiles;
using Microsoft.Win32;
using NetworkLib;
using Xunit;

namespace Bluetooth.Tests
{
    /// <summary>
    /// The host's side: the controller BTRemotePlugin builds, with the settings the plugin seeds, and
    /// the phone on a pseudo-terminal. Link "ComPort" is the COM-port link; "microsoft" and "widcomm"
    /// are the automatic link with that stack installed in the radio stand-in.
    /// </summary>
    public sealed class Host : IDisposable
    {
        /// <summary>
        /// The controller reads these through the GetSetting delegate, which returns null for any
        /// key not present. Start adds ConnectionType and COMPort before each start.
        /// </summary>
        public readonly Dictionary<string, string> Settings = new Dictionary<string, string>
        {
            { "BtEnabled", "True" }, { "PacketSize", "1k" }, { "FlowControl", "Disabled" }
        };
        public readonly BluetoothController Controller;
        public readonly PtyPhone Phone = new PtyPhone();
        public readonly List<RemoteCommand> Commands = new List<RemoteCommand>();
        /// <summary>
        /// Set by the client-offline delegate and never reset, so a test waiting on it sees only
        /// the first drop.
        /// </summary>
        public readonly ManualResetEvent Offline = new ManualResetEvent(false);
        public readonly List<string> Log = new List<string>();
        /// <summary>
        /// Replaced on every client connect, so after a second Hello it holds the newer phone's
        /// details.
        /// </summary>
        public ClientDetails Connected;

        public Host()
        {
            // The logging and command callbacks lock their lists because tests read them while the
            // controller is running. The profile list handed to the phone is always iTunes then
            // Winamp, and profile lookup by name always returns null.
            Controller = new BluetoothController((m, c) => { lock (Log) Log.Add(m); }, () => new List<string> { "iTunes", "Winamp" },
                name => null, c => { lock (Commands) Commands.Add(c); });
            Controller.RegisterClientConnectDelegate(d => Connected = d);
            Controller.RegisterClientOfflineDelegate(() => Offline.Set());
            Controller.RegisterGetSettingDelegate(key => Settings.TryGetValue(key, out string value) ? value : null);
        }

        /// <summary>
        /// Starts the link as BTRemotePlugin.Initialise does for its ConnectionType.
        /// </summary>
        public bool Start(string link)
        {
            // The COM-port case clears both variables, so only the automatic link sees the
            // pseudo-terminal as a radio, with the named stack.
            Environment.SetEnvironmentVariable("VECTIR_BT_RADIO", link == "ComPort" ? null : Phone.Path);
            Environment.SetEnvironmentVariable("VECTIR_BT_STACK", link == "ComPort" ? null : link);
            // Both keys are written before the start call, and COMPort is set on every run even
            // for the automatic link.
            Settings["ConnectionType"] = link == "ComPort" ? "ComPort" : "Automatic";
            Settings["COMPort"] = Phone.Path;
            // The COM-port link is given the same path that was stored in Settings.
            return link == "ComPort" ? Controller.StartCOMPortConnection(Settings["COMPort"]) : Controller.StartAutoConnection();
        }

        /// <summary>
        /// Polls every 50 ms until some log line contains the text or the time runs out. For
        /// example, 10000 ms allows about 200 checks, and the first match returns true at once.
        /// </summary>
        public bool Logged(string text, int timeoutMs)
        {
            for (DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs); DateTime.UtcNow < end; Thread.Sleep(50))
                lock (Log)
                    if (Log.Any(m => m.Contains(text)))
                        return true;
            return false;
        }

        /// <summary>
        /// A power event, as the system raises it.
        /// </summary>
        public void Power(PowerModes mode)
        {
            // Calls the controller's private power handler with a null sender. If that method is
            // renamed, GetMethod returns null and Invoke throws.
            typeof(BluetoothController).GetMethod("SystemEvents_PowerModeChanged", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Controller, new object[] { null, new PowerModeChangedEventArgs(mode) });
        }

        public void Dispose()
        {
            // The controller closes first, while its end of the pseudo-terminal still has a master
            // behind it.
            Controller.Close();
            Phone.Dispose();
            Environment.SetEnvironmentVariable("VECTIR_BT_RADIO", null);
            Environment.SetEnvironmentVariable("VECTIR_BT_STACK", null);
        }
    }

    public class BluetoothLinkTests
    {
        /// <summary>
        /// The reply a test expects when the host accepts a request: a five-byte frame of type 'T'
        /// carrying 1.
        /// </summary>
        static readonly byte[] Accepted = { 0xA0, 0, 5, (byte)'T', 1 };

        [Theory]
        [InlineData("ComPort", "Microsoft or Widcomm using COM Port")]
        [InlineData("microsoft", "Microsoft")]
        [InlineData("widcomm", "Widcomm")]
        public void APhoneSessionRunsOverTheLinkAndTheNextPhoneIsServed(string link, string stackName)
        {
            using (Host host = new Host())
            {
                // The expected stack name depends on the link: the COM-port link reports a
                // combined name, and the automatic link reports the stack it was given.
                Assert.True(host.Start(link));
                Assert.True(host.Controller.IsServerOnline);
                Assert.Equal(stackName, host.Controller.BTStackName);

                // The connection details checked below come from the Hello frame the phone sends
                // here.
                Assert.Equal(Accepted, host.Phone.Request(PhoneFrames.Hello("", "Nokia N95")));
                Assert.True(host.Controller.IsClientOnline);
                Assert.Equal(("Nokia N95", "2.1", 3, 240, 320), (host.Connected.DeviceName, host.Connected.MidletVersion,
                    host.Connected.MidletReleaseType, host.Connected.ScreenWidthPortrait, host.Connected.ScreenHeightPortrait));

                // FormCommand: BTRemotePlugin.OnNewCommand raises PluginEvent("7", "iTunes", Key)
                Assert.Equal(Accepted, host.Phone.Request((byte)0x10, "iTunes", (ushort)7));
                // SendDataSource: DataSourceEvent(12, -5) of profile iTunes
                Assert.Equal(Accepted, host.Phone.Request((byte)0x13, "iTunes", (ushort)12, -5));
                // Both commands reach the command delegate in the order the phone sent them, as
                // indexes 0 and 1.
                Assert.Equal((ClientCommandType.ClientCmd_FormCommand, "iTunes", 7),
                    (host.Commands[0].TypeOfCommand, host.Commands[0].ProfileName, host.Commands[0].CommandCode));
                Assert.Equal((ClientCommandType.ClientCmd_SendDataSource, "iTunes", 12, -5),
                    (host.Commands[1].TypeOfCommand, host.Commands[1].ProfileName, host.Commands[1].DataSourceID, host.Commands[1].DataSourceData));

                // The 'L' reply carries the profile names as NUL-terminated UTF-8 after a 7-byte
                // prefix, so "iTunes\0Winamp\0" matches the list given to the constructor.
                Assert.Equal(Encoding.UTF8.GetBytes("iTunes\0Winamp\0"), host.Phone.Request('L').Skip(7));

                // An 'X' frame ends the session from the phone's side. It gets no reply; the test
                // waits on the offline event instead.
                host.Phone.Send(PhoneFrames.Frame('X'));
                Assert.True(host.Offline.WaitOne(5000));
                Assert.False(host.Controller.IsClientOnline);

                // The second phone is served on the same link without restarting it.
                Assert.Equal(Accepted, host.Phone.Request(PhoneFrames.Hello("", "second")));
                Assert.Equal("second", host.Connected.DeviceName);
            }
        }

        [Theory]
        [InlineData("ComPort", "Waiting for a new connection")]
        [InlineData("microsoft", "MS stack failed to initialize")]
        [InlineData("widcomm", "Failed to re-initialise BT")]
        public void APhoneThatDropsTheLinkGoesOfflineAndTheStackRearms(string link, string rearming)
        {
            using (Host host = new Host())
            {
                Assert.True(host.Start(link));
                Assert.Equal(Accepted, host.Phone.Request(PhoneFrames.Hello("", "Nokia N95")));

                // Closing the master end drops the link under the controller. No frame is sent.
                host.Phone.Dispose();
                Assert.True(host.Offline.WaitOne(5000));
                Assert.False(host.Controller.IsClientOnline);
                // the stack goes back to wait for a phone (the gone end does not reopen); waiting for
                // it also keeps that late reopen away from the next test's pseudo-terminal
                Assert.True(host.Logged(rearming, 10000));
            }
        }

        [Theory]
        [InlineData("ComPort")]
        [InlineData("microsoft")]
        public void WhileSuspendedThePhoneIsNotReadUntilResume(string link)
        {
            using (Host host = new Host())
            {
                Assert.True(host.Start(link));
                Assert.Equal(Accepted, host.Phone.Request(PhoneFrames.Hello("", "Nokia N95")));

                // Times only the suspend call, which closes the link.
                Stopwatch suspending = Stopwatch.StartNew();
                host.Power(PowerModes.Suspend);
                // the link's own reader stops with it: the close does not wait out its 2 s for it
                Assert.InRange(suspending.ElapsedMilliseconds, 0, 4000);
                // a read already waiting (at most a second) still ends
                Thread.Sleep(1500);
                // Sent while the link is suspended; the next line checks that the host does not
                // answer it within a second.
                host.Phone.Send(PhoneFrames.Frame('P'));
                Assert.Null(host.Phone.Reply(1000));

                // On resume the pending 'P' is read and answered with the bare three-byte frame,
                // whose length field counts only the header.
                host.Power(PowerModes.Resume);
                Assert.Equal(new byte[] { 0xA0, 0, 3 }, host.Phone.Reply());
            }
        }

        [Fact]
        public void APortThatDoesNotExistIsReportedOfflineAfterAWorkingOne()
        {
            using (Host host = new Host())
            {
                // The first port must work, so the failure below comes from the missing port and
                // not from the setup.
                Assert.True(host.Start("ComPort"));
                // A failed start on an unknown port leaves the server offline. It does not keep
                // the earlier working link.
                Assert.False(host.Controller.StartCOMPortConnection("COM9"));
                Assert.False(host.Controller.IsServerOnline);
            }
        }

        [Fact]
        public void WithoutARadioTheAutomaticLinkStaysOffline()
        {
            using (Host host = new Host())
            {
                // Start was never called, so VECTIR_BT_RADIO is unset, and Dispose in earlier
                // tests clears it too.
                Assert.False(host.Controller.StartAutoConnection());
                Assert.False(host.Controller.IsServerOnline);
            }
        }

        /// <summary>
        /// The COM-port stack with the active profile's Music / Albums item (the profile model itself
        /// cannot load under Mono).
        /// </summary>
        class MenuComPort : COMPortControl
        {
            /// <summary>
            /// Set through the initialiser in the test.
            /// </summary>
            public ProfileMenuItem Albums;

            public MenuComPort(IBTController controller) : base(controller)
            {
            }

            /// <summary>
            /// Only the Music menu's Albums item resolves. Any other name pair returns null.
            /// </summary>
            protected override ProfileMenuItem FindMenuItem(string menuName, string itemName)
            {
                return menuName == "Music" && itemName == "Albums" ? Albums : null;
            }
        }

        [Fact]
        public void AMenuPageCrossesTheComPortLinkInPacketsOfThePacketSize()
        {
            using (Host host = new Host())
            {
                // Each of the 100 items is 88 characters ("Album NN" plus 80 'x'), so the page is
                // far larger than one 1 KB packet.
                MenuComPort port = new MenuComPort(host.Controller)
                {
                    Albums = new ProfileMenuItem("Albums")
                    {
                        MenuCommandID = 0x0102,
                        MenuOutput = MenuOutputType.MenuPagedList,
                        DataBoundItems = Enumerable.Range(0, 100).Select(i => "Album " + i.ToString("D2") + new string('x', 80)).ToList()
                    }
                };
                // The port is opened directly instead of through Controller.Start, but it takes
                // PacketSize and the other settings from host.Controller.
                port.Initialise();
                try
                {
                    Assert.True(port.OpenComPort(host.Phone.Path));
                    Assert.Equal(Accepted, host.Phone.Request(PhoneFrames.Hello("", "Nokia N95")));

                    List<byte> page = new List<byte>();
                    byte[] packet = host.Phone.Request('M', "Music", "Albums", (ushort)0);
                    while (true)
                    {
                        // Every packet keeps the menu reply type at index 3. Index 4 is nonzero
                        // while more packets follow, and each later packet is fetched with 'N'.
                        Assert.Equal((byte)'M', packet[3]);
                        // 1024 is the "1k" PacketSize seeded in Host.Settings.
                        Assert.True(packet.Length <= 1024);
                        page.AddRange(packet.Skip(5));
                        if (packet[4] == 0)
                            break;
                        packet = host.Phone.Request('N');
                    }
                    string text = Encoding.UTF8.GetString(page.ToArray());
                    Assert.Contains("Album 00", text);
                    // More than 1024 bytes of body proves the page was split over several packets.
                    Assert.True(page.Count > 1024);
                }
                finally
                {
                    // Closing the port in finally releases the pseudo-terminal slave even when an
                    // assertion fails.
                    port.Close();
                }
            }
        }
    }
}
