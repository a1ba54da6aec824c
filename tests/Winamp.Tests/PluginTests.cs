/*
 * Each test builds a Host, which creates a fresh world on disk, binds the plugin to a settings
 * dictionary and, unless told otherwise, opens Winamp. The test then drives the plugin the way a
 * host would, through SetStringData, SetIntegerData, RunStandardCommand, RunExtendedCommand and
 * RefreshDataSource. Results are checked in two ways: through the data-source and plugin events
 * the Host records, and by asking the Winamp window directly with IPC messages. Some states are
 * reached only after a call returns, so those are awaited with WaitFor rather than asserted at
 * once. Host.Dispose closes Winamp and deletes the folder, so every test starts from the same
 * files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EvriNo;
using Xunit;

namespace Winamp.Tests
{
    /// <summary>
    /// One test a job, through the plugin as the host calls it, against the stand-in Winamp window.
    /// </summary>
    public class PluginTests
    {
        /// <summary>
        /// Winamp IPC ids, sent as the lParam of Host.Ipc; through them the tests read playback
        /// state, output time, shuffle, repeat, volume and panning.
        /// </summary>
        const int IPC_ISPLAYING = 104, IPC_GETOUTPUTTIME = 105, IPC_SETVOLUME = 122, IPC_SETPANNING = 123, IPC_GET_SHUFFLE = 250, IPC_GET_REPEAT = 251;

        /// <summary>
        /// Wraps one value as the single-item payload that RunExtendedCommand takes; the same value
        /// can go in as text and as a number, as the volume command 203 below uses.
        /// </summary>
        static List<CommandPayload> Payload(string text, int number = 0)
        {
            return new List<CommandPayload> { new CommandPayload { StringData = text, IntegerData = number } };
        }

        [Fact]
        public void Playback_CommandsDriveWinampAndEventsFollow()
        {
            using (Host host = new Host())
            {
                // Loading Pop.m3u starts its first track; event 1000 and the name Morning may be
                // raised after the call returns, so the test waits for both.
                Assert.True(host.Plugin.SetStringData(DataID.PLAYLIST, "Pop.m3u"));
                host.WaitFor(() => host.Raised("1000") && host.Text(DataID.TRACK_NAME) == "Morning", "playing");

                // Command 9 is expected to raise 1001 and leave IPC_ISPLAYING at 3, and command 0
                // to bring it back to 1.
                Assert.True(host.Plugin.RunStandardCommand(9));
                host.WaitFor(() => host.Raised("1001"), "paused");
                Assert.Equal(3, host.Ipc(IPC_ISPLAYING));
                Assert.True(host.Plugin.RunStandardCommand(0));
                Assert.Equal(1, host.Ipc(IPC_ISPLAYING));

                // Commands 2 and 3 step forward to Noon and back to Morning within the Pop
                // playlist.
                Assert.True(host.Plugin.RunStandardCommand(2));
                Assert.Equal("Noon", host.Text(DataID.TRACK_NAME));
                Assert.True(host.Plugin.RunStandardCommand(3));
                Assert.Equal("Morning", host.Text(DataID.TRACK_NAME));

                // Command 4 moves the output time into 10–12 s and command 5 back into the first 2
                // s; the ranges allow for the track playing on between the command and the query.
                Assert.True(host.Plugin.RunStandardCommand(4));
                Assert.InRange(host.Ipc(IPC_GETOUTPUTTIME), 10000, 12000);
                Assert.True(host.Plugin.RunStandardCommand(5));
                Assert.InRange(host.Ipc(IPC_GETOUTPUTTIME), 0, 2000);

                // Commands 7 and 6 each toggle, so the first pair turns shuffle and repeat on and
                // the second pair turns both off again.
                Assert.True(host.Plugin.RunStandardCommand(7));
                Assert.True(host.Plugin.RunStandardCommand(6));
                Assert.Equal(1, host.Ipc(IPC_GET_SHUFFLE));
                Assert.Equal(1, host.Ipc(IPC_GET_REPEAT));
                Assert.True(host.Plugin.RunStandardCommand(7));
                Assert.True(host.Plugin.RunStandardCommand(6));
                Assert.Equal(0, host.Ipc(IPC_GET_SHUFFLE));
                Assert.Equal(0, host.Ipc(IPC_GET_REPEAT));

                // Command 1 raises 1002 and drops IPC_ISPLAYING to 0; command 8 starts playback
                // again.
                Assert.True(host.Plugin.RunStandardCommand(1));
                host.WaitFor(() => host.Raised("1002"), "stopped");
                Assert.Equal(0, host.Ipc(IPC_ISPLAYING));
                Assert.True(host.Plugin.RunStandardCommand(8));
                Assert.Equal(1, host.Ipc(IPC_ISPLAYING));
            }
        }

        [Fact]
        public void Playlists_FolderAndMediaLibraryPlaylistsLoadAndItemsPlay()
        {
            using (Host host = new Host())
            {
                // The folder list is expected in name order with the extensions kept, while the
                // media-library list holds the titles from playlists.xml.
                Assert.True(host.Plugin.RefreshDataSource(DataID.PLAYLISTS));
                Assert.Equal(new[] { "Blues.m3u", "Mix.m3u", "Pop.m3u" }, host.List(DataID.PLAYLISTS));
                Assert.True(host.Plugin.RefreshDataSource(DataID.MEDIA_LIB_PLAYLIST_SOURCE));
                Assert.Equal(new[] { "Favourites" }, host.List(DataID.MEDIA_LIB_PLAYLIST_SOURCE));

                // Items show the "Artist - Title" text of each #EXTINF line; choosing the third
                // plays it, and the position names the playlist without its extension.
                host.Plugin.SetStringData(DataID.PLAYLIST, "Mix.m3u");
                Assert.Equal(new[] { "Ann Arbor - Morning", "Bo Diddle - Roots", "Ann Arbor - Échappée" }, host.List(DataID.PLAYLIST_ITEM_SOURCE));
                host.Plugin.SetStringData(DataID.PLAYLIST_ITEM_SINK, "Ann Arbor - Échappée");
                Assert.Equal("3 of 3 in Mix", host.Text(DataID.POSITION_IN_PLAYLIST_SOURCE));
                Assert.Equal("Échappée", host.Text(DataID.TRACK_NAME));

                // Selecting a media-library playlist by title replaces the item list with that
                // playlist's entries, in file order.
                host.Plugin.SetStringData(DataID.MEDIA_LIB_PLAYLIST_SINK, "Favourites");
                Assert.Equal(new[] { "Bo Diddle - Rain", "Ann Arbor - Noon" }, host.List(DataID.PLAYLIST_ITEM_SOURCE));

                // Extended command 100 loads the named folder playlist and starts playing at its
                // first item.
                Assert.True(host.Plugin.RunExtendedCommand(100, Payload("Pop.m3u")));
                Assert.Equal("1 of 3 in Pop", host.Text(DataID.POSITION_IN_PLAYLIST_SOURCE));
                Assert.Equal(1, host.Ipc(IPC_ISPLAYING));
            }
        }

        /// <summary>
        /// Each row sends a name that no sink can match. Blues is loaded and moved to its second
        /// item first, so the test can show that a failed call only logs an Error naming the input
        /// and leaves the position and the two-item list as they were.
        /// </summary>
        [Theory]
        [InlineData(DataID.PLAYLIST, "Nope.m3u")]
        [InlineData(DataID.MEDIA_LIB_PLAYLIST_SINK, "Nope")]
        [InlineData(DataID.PLAYLIST_ITEM_SINK, "Nope - Nothing")]
        public void Playlists_NameNotThereLoadsNothing(int sink, string name)
        {
            using (Host host = new Host())
            {
                host.Plugin.SetStringData(DataID.PLAYLIST, "Blues.m3u");
                host.Plugin.RunStandardCommand(2);
                host.Plugin.SetStringData(sink, name);
                Assert.Contains(host.Logs, l => l.StartsWith("Error") && l.Contains(name));
                Assert.Equal("2 of 2 in Blues", host.Text(DataID.POSITION_IN_PLAYLIST_SOURCE));
                Assert.Equal(2, host.List(DataID.PLAYLIST_ITEM_SOURCE).Count);
            }
        }

        [Fact]
        public void Playlists_NextAndPreviousWalkTheFolderAndWrap()
        {
            using (Host host = new Host())
            {
                // Nothing is loaded at the start; 101 is expected to take the first playlist by
                // name and then step forward, wrapping from Pop to Blues, while 102 steps back the
                // same way. Splitting on " in " keeps just the playlist name from a text such as
                // "1 of 2 in Blues".
                List<string> names = new List<string>();
                foreach (int command in new[] { 101, 101, 101, 101, 102, 102, 102 })
                {
                    Assert.True(host.Plugin.RunStandardCommand(command));
                    names.Add(host.Text(DataID.POSITION_IN_PLAYLIST_SOURCE).Split(new[] { " in " }, StringSplitOptions.None)[1]);
                }
                Assert.Equal(new[] { "Blues", "Mix", "Pop", "Blues", "Pop", "Mix", "Blues" }, names);
            }
        }

        [Fact]
        public void Volume_CommandsAndSinksSetWinampsVolumeAndBalance()
        {
            using (Host host = new Host())
            {
                // With a step of 10 and a volume of 100, command 201 gives 90 and two 200s give
                // 100 rather than 110, so the volume stops at 100.
                host.Settings["VolumeStepSize"] = "10";
                host.Plugin.SetIntegerData(DataID.VOLUME, 100);
                Assert.True(host.Plugin.RunStandardCommand(201));
                Assert.Equal(90, host.Number(DataID.VOLUME));
                Assert.Equal("90%", host.Text(DataID.VOLUME_TEXT));
                Assert.True(host.Plugin.RunStandardCommand(200));
                Assert.True(host.Plugin.RunStandardCommand(200));
                Assert.Equal(100, host.Number(DataID.VOLUME));

                // Command 202 toggles: the first drops Winamp's level to 0 and the second restores
                // the earlier 255. Sending -666 as the data makes IPC_SETVOLUME report the current
                // level instead of setting it.
                Assert.True(host.Plugin.RunStandardCommand(202));
                Assert.Equal(0, host.Ipc(IPC_SETVOLUME, -666));
                Assert.True(host.Plugin.RunStandardCommand(202));
                Assert.Equal(255, host.Ipc(IPC_SETVOLUME, -666));

                // Extended command 203 takes the volume from the payload; a balance written to
                // BALANCE_SINK comes back on BALANCE_SOURCE.
                Assert.True(host.Plugin.RunExtendedCommand(203, Payload("40", 40)));
                Assert.Equal(40, host.Number(DataID.VOLUME));
                host.Plugin.SetIntegerData(DataID.BALANCE_SINK, 20);
                Assert.Equal(20, host.Number(DataID.BALANCE_SOURCE));
            }
        }

        /// <summary>
        /// The rows pin the mapping between percentages and Winamp's ranges: volume 0–100 onto
        /// level 0–255, and balance 0–100 onto pan -127–127 with 50 as the centre. For example,
        /// volume 40 gives 40 × 255 / 100 = 102, and balance 20 gives (20 − 50) × 127 / 50 = -76.2,
        /// which reads back as -76. The last two asserts show that the sources report percentages,
        /// not Winamp's numbers.
        /// </summary>
        [Theory]
        [InlineData(0, 0, 0, -127)]
        [InlineData(40, 102, 20, -76)]
        [InlineData(50, 128, 50, 0)]
        [InlineData(100, 255, 100, 127)]
        public void Volume_ScalesToWinampsRangesAndBack(int volume, int level, int balance, int pan)
        {
            using (Host host = new Host())
            {
                host.Plugin.SetIntegerData(DataID.VOLUME, volume);
                host.Plugin.SetIntegerData(DataID.BALANCE_SINK, balance);
                Assert.Equal(level, host.Ipc(IPC_SETVOLUME, -666));
                Assert.Equal(pan, host.Ipc(IPC_SETPANNING, -666));
                Assert.Equal(volume, host.Number(DataID.VOLUME));
                Assert.Equal(balance, host.Number(DataID.BALANCE_SOURCE));
            }
        }

        [Fact]
        public void Window_MinimiseRestartCloseAndOpen()
        {
            using (Host host = new Host())
            {
                // Command 301 toggles: the first call minimises the window and the second restores
                // it.
                Assert.True(host.Plugin.RunStandardCommand(301));
                Assert.True(Host.IsIconic(host.Window));
                Assert.True(host.Plugin.RunStandardCommand(301));
                Assert.False(Host.IsIconic(host.Window));
                Assert.True(host.Plugin.RunStandardCommand(300));
                Assert.True(host.Plugin.RunStandardCommand(302));

                // A playlist is loaded before command 303 so that a new window handle, stopped
                // playback and event 1002 together show that Winamp was closed and started again.
                host.Plugin.SetStringData(DataID.PLAYLIST, "Pop.m3u");
                IntPtr before = host.Window;
                Assert.True(host.Plugin.RunStandardCommand(303));
                Assert.NotEqual(before, host.Window);
                Assert.Equal(0, host.Ipc(IPC_ISPLAYING));
                Assert.Contains("1002", host.Events);

                // After command 304 there is no window and IS_APP_OPEN is false, so a playback
                // command returns false.
                Assert.True(host.Plugin.RunStandardCommand(304));
                Assert.Equal(IntPtr.Zero, host.Window);
                Assert.False(host.Last(DataID.IS_APP_OPEN).BooleanData);
                Assert.False(host.Plugin.RunStandardCommand(0));

                // Command 305 raises IS_APP_OPENING as true at once; by the time the window exists
                // and IS_APP_OPEN is true, the opening flag has gone back to false.
                Assert.True(host.Plugin.RunStandardCommand(305));
                Assert.True(host.Last(DataID.IS_APP_OPENING).BooleanData);
                host.WaitFor(() => host.Window != IntPtr.Zero && host.Last(DataID.IS_APP_OPEN).BooleanData, "Winamp open again");
                Assert.False(host.Last(DataID.IS_APP_OPENING).BooleanData);
            }
        }

        [Fact]
        public void FileBrowser_PlaysAndEnqueuesFilesAndFolders()
        {
            using (Host host = new Host())
            {
                // Command 400 with a folder loads its files in file-name order and plays them, and
                // 401 with a single file appends it. A path that does not exist makes 400 return
                // false and leaves the three items in place.
                Assert.True(host.Plugin.RunExtendedCommand(400, Payload(host.Root + "/music/Deep Roots")));
                Assert.Equal(new[] { "01 Roots", "02 Rain" }, host.List(DataID.PLAYLIST_ITEM_SOURCE));
                Assert.Equal(1, host.Ipc(IPC_ISPLAYING));
                Assert.True(host.Plugin.RunExtendedCommand(401, Payload(host.Root + "/music/Blue Sky/02 Noon.mp3")));
                Assert.Equal(new[] { "01 Roots", "02 Rain", "02 Noon" }, host.List(DataID.PLAYLIST_ITEM_SOURCE));
                Assert.False(host.Plugin.RunExtendedCommand(400, Payload(host.Root + "/music/none.mp3")));
                Assert.Equal(3, host.List(DataID.PLAYLIST_ITEM_SOURCE).Count);
            }
        }

        [Fact]
        public void TrackSources_FollowTheCurrentTrack()
        {
            using (Host host = new Host())
            {
                // Pausing before the seek keeps the position still, so it reads exactly 0:10.
                // Morning lasts 20 s, so 10 s is 50% with 0:10 remaining. Each media file holds
                // 16,000 bytes per second, which agrees with the 128 kbps expected.
                host.Plugin.SetStringData(DataID.PLAYLIST, "Pop.m3u");
                host.Plugin.RunStandardCommand(9);
                host.Plugin.RunStandardCommand(4);
                Assert.Equal("0:10", host.Text(DataID.TRACK_POS));
                Assert.Equal(50, host.Number(DataID.TRACK_POS_PERCENT));
                Assert.Equal("0:10", host.Text(DataID.REMAINING_TRACK_TIME));
                Assert.Equal("Morning", host.Text(DataID.TRACK_NAME));
                Assert.Equal("Ann Arbor", host.Text(DataID.ARTIST_NAME));
                Assert.Equal("Morning - Ann Arbor", host.Text(DataID.TRACK_ARTIST_NAME));
                Assert.Equal("Blue Sky", host.Text(DataID.ALBUM_NAME_SOURCE));
                Assert.Equal("1 of 3 in Pop", host.Text(DataID.POSITION_IN_PLAYLIST_SOURCE));
                Assert.Equal("128 kbps", host.Text(DataID.BIT_RATE_SOURCE));
                // Blue Sky has a 16-pixel folder.png; Deep Roots has no cover file, and for its
                // track the test expects a 48-pixel image.
                Assert.Equal(16, host.Last(DataID.ALBUM_ART_SOURCE).ImageData.Width);

                host.Plugin.SetStringData(DataID.PLAYLIST, "Blues.m3u");
                Assert.Equal("Deep Roots", host.Text(DataID.ALBUM_NAME_SOURCE));
                Assert.Equal(48, host.Last(DataID.ALBUM_ART_SOURCE).ImageData.Width);
            }
        }

        [Fact]
        public void MediaLibrary_MenusListTheLibraryAndPreviewsLoadAndPlay()
        {
            using (Host host = new Host())
            {
                // The menus are refreshed first; each list is expected to hold the library's
                // distinct values, sorted.
                foreach (int id in new[] { DataID.ALBUM_MENU_SOURCE, DataID.ARTIST_MENU_SOURCE, DataID.GENRE_MENU_SOURCE, DataID.COMPOSER_MENU_SOURCE })
                    host.Plugin.RefreshDataSource(id);
                Assert.Equal(new[] { "Blue Sky", "Deep Roots", "Solo" }, host.List(DataID.ALBUM_MENU_SOURCE));
                Assert.Equal(new[] { "Ann Arbor", "Bo Diddle" }, host.List(DataID.ARTIST_MENU_SOURCE));
                Assert.Equal(new[] { "Blues", "Pop" }, host.List(DataID.GENRE_MENU_SOURCE));
                Assert.Equal(new[] { "Bo Diddle", "Carl Dean", "Eve Fox" }, host.List(DataID.COMPOSER_MENU_SOURCE));

                // Album previews keep track-number order, while genre, composer and artist
                // previews come in title order, with Échappée placed before Morning and Night the
                // way culture-aware text comparison orders accented letters.
                host.Plugin.SetStringData(DataID.PREVIEW_ALBUMS_SINK, "Blue Sky");
                Assert.Equal(new[] { "Morning", "Noon", "Night" }, host.List(DataID.PLAYLIST_PREVIEW_SOURCE));
                host.Plugin.SetStringData(DataID.PREVIEW_GENRES_SINK, "Blues");
                Assert.Equal(new[] { "Rain", "Roots" }, host.List(DataID.PLAYLIST_PREVIEW_SOURCE));
                host.Plugin.SetStringData(DataID.PREVIEW_COMPOSERS_SINK, "Eve Fox");
                Assert.Equal(new[] { "Échappée", "Night" }, host.List(DataID.PLAYLIST_PREVIEW_SOURCE));
                host.Plugin.SetStringData(DataID.PREVIEW_ML_PLAYLIST_SINK, "Favourites");
                Assert.Equal(new[] { "Bo Diddle - Rain", "Ann Arbor - Noon" }, host.List(DataID.PLAYLIST_PREVIEW_SOURCE));
                host.Plugin.SetStringData(DataID.PREVIEW_FILE_PLAYLIST_SINK, "Blues.m3u");
                Assert.Equal(new[] { "Bo Diddle - Roots", "Bo Diddle - Rain" }, host.List(DataID.PLAYLIST_PREVIEW_SOURCE));

                // An artist preview fills both the album list and the track list; an album name
                // that matches nothing afterwards leaves the four-track preview in place.
                host.Plugin.SetStringData(DataID.PREVIEW_ARTISTS_SINK, "Ann Arbor");
                Assert.Equal(new[] { "Blue Sky", "Solo" }, host.List(DataID.ARTIST_ALBUM_PREVIEW_SOURCE));
                Assert.Equal(new[] { "Échappée", "Morning", "Night", "Noon" }, host.List(DataID.PLAYLIST_PREVIEW_SOURCE));
                host.Plugin.SetStringData(DataID.PREVIEW_ALBUMS_SINK, "Nope");
                Assert.Equal(4, host.List(DataID.PLAYLIST_PREVIEW_SOURCE).Count);

                // PLAYLIST_AND_ITEM_SINK builds a playlist named after the last previewed artist
                // and starts the chosen track, here the third of four.
                host.Plugin.SetStringData(DataID.PLAYLIST_AND_ITEM_SINK, "Night");
                Assert.Equal(new[] { "Ann Arbor - Morning", "Ann Arbor - Noon", "Ann Arbor - Night", "Ann Arbor - Échappée" }, host.List(DataID.PLAYLIST_ITEM_SOURCE));
                Assert.Equal("3 of 4 in Ann Arbor", host.Text(DataID.POSITION_IN_PLAYLIST_SOURCE));
                Assert.Equal(1, host.Ipc(IPC_ISPLAYING));
            }
        }

        [Fact]
        public void ApplicationState_SourcesFollowWinamp()
        {
            // Winamp is not opened here, so IS_APP_OPEN starts false, while IS_APP_INSTALLED is
            // true because WinampPath names an existing file.
            using (Host host = new Host(open: false))
            {
                foreach (int id in new[] { DataID.IS_APP_INSTALLED, DataID.IS_APP_OPEN, DataID.APP_NAME })
                    host.Plugin.RefreshDataSource(id);
                Assert.True(host.Last(DataID.IS_APP_INSTALLED).BooleanData);
                Assert.False(host.Last(DataID.IS_APP_OPEN).BooleanData);
                Assert.Equal("Winamp", host.Text(DataID.APP_NAME));

                Assert.True(host.Plugin.RunStandardCommand(305));
                host.WaitFor(() => host.Last(DataID.IS_APP_OPEN).BooleanData, "open");
                // Closing raises IS_APP_CLOSING as true at some point, but the last value recorded
                // for it is false.
                Assert.True(host.Plugin.RunStandardCommand(304));
                Assert.Contains(host.Data, d => d.DataID == DataID.IS_APP_CLOSING && d.BooleanData);
                Assert.False(host.Last(DataID.IS_APP_CLOSING).BooleanData);

                // Pointing WinampPath at a missing file makes the plugin report Winamp as not
                // installed and refuse to open it.
                host.Settings["WinampPath"] = host.Root + "/none/winamp.exe";
                host.Plugin.RefreshDataSource(DataID.IS_APP_INSTALLED);
                Assert.False(host.Last(DataID.IS_APP_INSTALLED).BooleanData);
                Assert.False(host.Plugin.RunStandardCommand(305));
            }
        }

        [Fact]
        public void Events_EndOfPlaylistIsFinished()
        {
            using (Host host = new Host())
            {
                // Both Blues tracks are one second long, so the playlist ends quickly; the plugin
                // is expected to raise 1003 for that and never 1002.
                host.Plugin.SetStringData(DataID.PLAYLIST, "Blues.m3u");
                host.WaitFor(() => host.Raised("1003"), "playlist finished");
                Assert.False(host.Raised("1002"));
            }
        }
    }
}
