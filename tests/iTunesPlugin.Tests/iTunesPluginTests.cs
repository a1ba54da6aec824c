/*
 * Drives the iTunes plugin as a host would. Settings come from an in-memory dictionary through
 * bound delegates, and plugin events, data-source values and log lines are collected under locks,
 * because the player and the plugin's timer raise them on other threads. The constructor writes a
 * cover image and a library of tracks and playlists, points ITUNES_LIBRARY at it, then initialises
 * and enables the plugin. Each source keeps only its latest value as text, and Expect keeps
 * refreshing a source until it shows the awaited text or five seconds pass. Dispose quits iTunes
 * with command 305, closes the plugin and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using EvriNo;
using iTunesLib;
using Xunit;

namespace iTunesPlugin.Tests
{
    /// <summary>
    /// The iTunes plugin as the host drives it, with the iTunesLib stand-in playing a library written
    /// here. Each test quits the stand-in's iTunes at its end.
    /// </summary>
    public class iTunesPluginTests : IDisposable
    {
        /// <summary>
        /// Format "N" gives 32 hex digits with no hyphens, so each instance gets its own folder.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "itunes-tests-" + Guid.NewGuid().ToString("N"));
        readonly Dictionary<string, string> settings = new Dictionary<string, string>();
        /// <summary>
        /// Maps a data id to the text of its latest event; a newer event replaces an older one.
        /// </summary>
        readonly Dictionary<int, string> sources = new Dictionary<int, string>();
        readonly List<string> events = new List<string>();
        readonly List<string> log = new List<string>();
        readonly iTunes plugin = new iTunes();

        public iTunesPluginTests()
        {
            Directory.CreateDirectory(folder);
            // A 10×10 cover is used by the two "First Light" tracks; the track test expects
            // "10x10" for them and "48x48" for a track without one.
            using (Bitmap cover = new Bitmap(10, 10))
                cover.Save(Path.Combine(folder, "cover.png"), ImageFormat.Png);
            // The tests read track fields as title, artist, album, genre, composer, length in
            // seconds, bit rate, track number and an optional cover file, and a playlist line as a
            // name followed by track titles.
            File.WriteAllLines(Path.Combine(folder, "library.txt"), new[]
            {
                "track|Blue Morning|Ada Lane|First Light|Jazz|Ada Lane|185|256|2|cover.png",
                "track|Harbour Song|Ada Lane|First Light|Jazz|Tom Reed|201|256|1|cover.png",
                "track|Night Drive|The Wires|Static|Rock|Sam Holt|240|320|1",
                "track|Copper Sky|The Wires|Static|Rock|Sam Holt|200|320|2",
                "track|Paper Boats|Mila Ford|Rivers|Folk|Mila Ford|174|192|1",
                "track|Long Road|Mila Ford|Rivers|Folk|Tom Reed|212|192|2",
                "track|Quiet Stone|Mila Ford Trio|Deltas|Folk|Mila Ford|150|192|1",
                "playlist|Favourites|Night Drive|Blue Morning|Paper Boats",
                "playlist|Evening|Long Road|Harbour Song",
            });
            Environment.SetEnvironmentVariable("ITUNES_LIBRARY", Path.Combine(folder, "library.txt"));

            // A missing key gives null, so the plugin sees an absent setting rather than an
            // exception.
            plugin.BindGetSettingDelegate(key => settings.TryGetValue(key, out string value) ? value : null);
            plugin.BindSaveSettingDelegate((key, value) => { settings[key] = value; return true; });
            plugin.BindDeleteSettingDelegate(key => settings.Remove(key));
            plugin.PluginEvent += (s, e) => { lock (events) events.Add(e.EventString); };
            // Each value is turned to text as it arrives, so later changes to the event object do
            // not matter.
            plugin.DataSourceEvent += (s, e) => { lock (sources) sources[e.DataID] = Describe(e); };
            plugin.PluginLogEvent += (s, e) => { lock (log) log.Add(e.Message); };
            plugin.Initialise();
            plugin.EnablePlugin();
        }

        public void Dispose()
        {
            plugin.RunStandardCommand(305);
            plugin.ClosePlugin();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Chooses by the declared DataType: a list is joined with ", ", a string is kept, an int
        /// or a bool is printed (bools as "True" or "False"), and anything else is read as an image
        /// and shown as "WxH".
        /// </summary>
        static string Describe(DataSourceEventArgs e)
        {
            if (e.DataType == typeof(List<string>)) return string.Join(", ", e.StringList);
            if (e.DataType == typeof(string)) return e.StringData;
            if (e.DataType == typeof(int)) return e.IntegerData.ToString();
            if (e.DataType == typeof(bool)) return e.BooleanData.ToString();
            return e.ImageData.Width + "x" + e.ImageData.Height;
        }

        string Value(int id)
        {
            // Returns null for a source that has not sent anything yet.
            lock (sources) return sources.TryGetValue(id, out string value) ? value : null;
        }

        // The player and the plugin's status timer work on threads of their own: refresh until the source shows it.
        void Expect(int id, string expected)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Refreshes every 50 ms for at most 5000 ms; on a timeout the assertion reports the
            // last value seen.
            while (Value(id) != expected && watch.ElapsedMilliseconds < 5000)
            {
                plugin.RefreshDataSource(id);
                Thread.Sleep(50);
            }
            Assert.Equal(expected, Value(id));
        }

        bool Run(int id) { return plugin.RunStandardCommand(id); }
        /// <summary>
        /// Each helper sends exactly one payload, holding either text or an integer.
        /// </summary>
        bool Ext(int id, string text) { return plugin.RunExtendedCommand(id, new List<CommandPayload> { new CommandPayload { StringData = text } }); }
        bool Ext(int id, int number) { return plugin.RunExtendedCommand(id, new List<CommandPayload> { new CommandPayload { IntegerData = number } }); }
        /// <summary>
        /// A new iTunesApp reads player state directly, to check effects that no source reports.
        /// </summary>
        static iTunesApp Player() { return new iTunesApp(); }

        [Fact]
        public void PlaybackCommandsDriveThePlayer()
        {
            // Command 8 starts the first library track; source 5 shows the track name and source 3
            // the position as m:ss.
            Assert.True(Run(8));
            Expect(5, "Blue Morning");
            Run(2);
            Expect(5, "Harbour Song");
            Run(3);
            Expect(5, "Blue Morning");
            Run(9);
            Run(4);
            Expect(3, "0:10");
            Run(5);
            Expect(3, "0:00");
            Run(4);
            Expect(3, "0:10");
            Run(1);
            Expect(3, "0:00");
            Run(7);
            // Command 7 has to leave shuffle on for the current playlist.
            Assert.True(Player().CurrentPlaylist.Shuffle);
        }

        [Fact]
        public void VolumeCommandsAndSinkSetTheLevel()
        {
            // Command 203 takes the level from the integer payload; source 2 shows the bare number
            // and source 10 adds a percent sign.
            Assert.True(Ext(203, 30));
            Expect(2, "30");
            Expect(10, "30%");
            Assert.True(plugin.SetIntegerData(102, 50));
            Expect(2, "50");
            // Commands 200 and 201 step the level by 4 (50 → 54 → 50), and 202 flips mute.
            Run(200);
            Expect(2, "54");
            Run(201);
            Expect(2, "50");
            bool muted = Player().Mute;
            Run(202);
            Assert.NotEqual(muted, Player().Mute);
        }

        [Theory]
        [InlineData(98, 200, "100")]
        [InlineData(4, 201, "0")]
        public void VolumeStepsStopAtTheEnds(int level, int command, string expected)
        {
            Ext(203, level);
            Run(command);
            Expect(2, expected);
        }

        [Fact]
        public void PlaylistCommandsAndSinksLoadPlaylistsAndItems()
        {
            // Source 8 shows the current playlist, source 0 every playlist and source 1 the items
            // of the current one.
            Assert.True(Ext(100, "Favourites"));
            Expect(8, "Favourites");
            Expect(0, "Favourites, Evening");
            Expect(1, "Night Drive, Blue Morning, Paper Boats");
            // With two playlists, next (101) and previous (102) simply alternate.
            Run(101);
            Expect(8, "Evening");
            Run(102);
            Expect(8, "Favourites");
            // Sink 100 loads a playlist by name, and sink 101 plays an item of it by name.
            plugin.SetStringData(100, "Evening");
            Expect(8, "Evening");
            plugin.SetStringData(101, "Harbour Song");
            Expect(5, "Harbour Song");

            // An unknown playlist name leaves both the player's playlist and the playing track as
            // they were.
            Ext(100, "No Such Playlist");
            Assert.Equal("Evening", Player().CurrentPlaylist.Name);
            Assert.Equal("Harbour Song", Value(5));
        }

        [Theory]
        [InlineData("Evening", 101, "Favourites")]
        [InlineData("Favourites", 102, "Evening")]
        public void NextAndPreviousPlaylistWrapAround(string from, int command, string expected)
        {
            Ext(100, from);
            Run(command);
            Assert.Equal(expected, Player().CurrentPlaylist.Name);
        }

        [Fact]
        public void RepeatCyclesOffOneAllOff()
        {
            Ext(100, "Favourites");
            foreach (ITPlaylistRepeatMode expected in new[] { ITPlaylistRepeatMode.ITPlaylistRepeatModeOne, ITPlaylistRepeatMode.ITPlaylistRepeatModeAll, ITPlaylistRepeatMode.ITPlaylistRepeatModeOff })
            {
                // Command 6 cycles a newly loaded playlist from Off through One and All back to
                // Off.
                Run(6);
                Assert.Equal(expected, Player().CurrentPlaylist.SongRepeat);
            }
        }

        [Fact]
        public void WindowCommandsOpenMinimiseMaximiseAndCloseITunes()
        {
            // Command 306 opens iTunes, 301 toggles minimise, 302 maximises and 305 quits; source
            // 22 follows whether iTunes is open.
            Assert.True(Run(306));
            Expect(22, "True");
            Run(301);
            Assert.True(Player().BrowserWindow.Minimized);
            Run(301);
            Assert.False(Player().BrowserWindow.Minimized);
            Run(302);
            Assert.True(Player().BrowserWindow.Maximized);
            Assert.True(Run(305));
            Expect(22, "False");
        }

        [Fact]
        public void TrackSourcesFollowThePlayingTrack()
        {
            Ext(100, "Favourites");
            Expect(5, "Night Drive");
            Expect(6, "The Wires");
            // Source 7 joins the name and the artist with " - ", and source 16 gives the position,
            // the count and the playlist name.
            Expect(7, "Night Drive - The Wires");
            Expect(15, "Static");
            Expect(16, "1 of 3 in Favourites");
            Expect(17, "320 kbps");
            // A track with no cover file reports 48x48 artwork.
            Expect(14, "48x48");
            plugin.SetStringData(101, "Blue Morning");
            Expect(14, "10x10");
            Expect(16, "2 of 3 in Favourites");
            Run(9);
            Run(4);
            Expect(3, "0:10");
            // 10 of 185 seconds is about 5.4 percent, shown as 5, and source 11 shows the
            // remaining 175 seconds as 2:55.
            Expect(4, "5");
            Expect(11, "2:55");
        }

        [Fact]
        public void LibraryMenusAndPreviewsListTheLibrary()
        {
            Run(8);
            // Albums, artists, composers and genres each come sorted and without repeats; "Mila
            // Ford Trio" stays apart from "Mila Ford".
            Expect(12, "Deltas, First Light, Rivers, Static");
            Expect(13, "Ada Lane, Mila Ford, Mila Ford Trio, The Wires");
            Expect(20, "Ada Lane, Mila Ford, Sam Holt, Tom Reed");
            Expect(19, "Folk, Jazz, Rock");
            plugin.SetStringData(110, "Mila Ford");
            // These are read without Expect, so the sink must send its values before it returns;
            // the artist match is exact, so Deltas is left out.
            Assert.Equal("Rivers", Value(26));
            Assert.Equal("Paper Boats, Long Road", Value(18));
            // Sink 107 plays the chosen track, and source 8 then shows the artist's name.
            plugin.SetStringData(107, "Long Road");
            Expect(5, "Long Road");
            Expect(8, "Mila Ford");
        }

        [Theory]
        [InlineData(108, "Favourites", "Blue Morning, Night Drive, Paper Boats")]
        [InlineData(109, "First Light", "Harbour Song, Blue Morning")]
        [InlineData(111, "Rock", "Night Drive, Copper Sky")]
        [InlineData(112, "Tom Reed", "Harbour Song, Long Road")]
        public void PreviewSinksFillThePreviewSource(int sink, string name, string expected)
        {
            // The Favourites preview is alphabetical rather than in playlist order, while the
            // album preview puts Harbour Song (track 1) before Blue Morning (track 2).
            Run(8);
            plugin.SetStringData(sink, name);
            Assert.Equal(expected, Value(18));
        }

        [Fact]
        public void AlbumAndArtistSinksReplaceTheVectirPlaylistAndPlayIt()
        {
            Run(8);
            // Sinks 104 (album) and 105 (artist) play the first matching track.
            plugin.SetStringData(104, "Static");
            Expect(5, "Night Drive");
            Expect(8, "Static");
            plugin.SetStringData(105, "Ada Lane");
            Expect(5, "Blue Morning");
            Expect(8, "Ada Lane");
            // Only the Ada Lane playlist is listed after both calls, so the Static one has been
            // replaced.
            Expect(0, "Favourites, Evening, Vectir Playlist - Ada Lane");
        }

        [Fact]
        public void MenuLimitCapsPlaylistsItemsMenusAndPreviews()
        {
            // With the limit on and a maximum of 1, each list keeps only its first entry.
            settings["LimitMenuItems"] = "true";
            settings["MaxPlaylistItems"] = "1";
            Run(8);
            Expect(0, "Favourites");
            Expect(1, "Blue Morning");
            Expect(12, "First Light");
            Expect(13, "Ada Lane");
            plugin.SetStringData(108, "Favourites");
            Assert.Equal("Blue Morning", Value(18));
        }

        [Fact]
        public void EachSourceDeclaresTheTypeItSends()
        {
            Dictionary<int, Type> sent = new Dictionary<int, Type>();
            // A second handler records the raw DataType, which Describe's text would hide.
            plugin.DataSourceEvent += (s, e) => { lock (sent) sent[e.DataID] = e.DataType; };
            Run(8);
            plugin.SetStringData(110, "Mila Ford");
            foreach (DataGroup group in plugin.DataSourceGroups)
                foreach (DataDescriptor source in group.DataList)
                {
                    plugin.RefreshDataSource(source.ID);
                    // Only sources that actually sent something are checked against the type they
                    // declare.
                    lock (sent) if (sent.ContainsKey(source.ID)) Assert.True(source.DataType == sent[source.ID], source.Name + " declares " + source.DataType.Name + ", sends " + sent[source.ID].Name);
                }
        }

        [Fact]
        public void ApplicationSourcesTellWhetherITunesIsOpen()
        {
            // Before command 8 the three state sources read False and source 25 reads "iTunes".
            Expect(22, "False");
            Expect(23, "False");
            Expect(24, "False");
            Expect(25, "iTunes");
            Run(8);
            Expect(22, "True");

            // Closing while iTunes says it is quitting and its process still runs, not once it is gone.
            iTunesApp player = Player();
            string closing = null;
            // The handler runs inside Quit, so the refresh sees the state while iTunes is still
            // quitting.
            player.OnQuittingEvent += () => { plugin.RefreshDataSource(24); closing = Value(24); };
            player.Quit();
            Assert.Equal("True", closing);
            Expect(24, "False");
        }

        [Fact]
        public void PlaybackEventsFollowThePlayer()
        {
            Ext(100, "Favourites");
            Run(2);
            Run(4);
            Run(0);
            Run(0);
            Run(1);
            // The six commands must yield exactly these four event strings in this order; the list
            // is read without its lock, once the commands have returned.
            Assert.Equal(new[] { "1000", "1001", "1000", "1002" }, events);
        }

        [Fact]
        public void CommandsFailWhenITunesCannotBeHad()
        {
            // With the library file missing, command 8 fails, logs the connection error and leaves
            // no iTunes process running.
            Environment.SetEnvironmentVariable("ITUNES_LIBRARY", Path.Combine(folder, "missing.txt"));
            Assert.False(Run(8));
            Assert.Contains(log, m => m.StartsWith("Unable to connect to iTunes"));
            Assert.Empty(Process.GetProcessesByName("iTunes"));
        }
    }
}
