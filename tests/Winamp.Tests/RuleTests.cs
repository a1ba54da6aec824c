/*
 * Tests MLDatabase and Utility directly, against files written into a fresh temporary folder. The
 * constructor creates the media-library folder under a new root and points XDG_CONFIG_HOME at that
 * root. An MLDatabase built without a path then reads the main.dat and main.idx that
 * World.WriteLibrary puts there, and Dispose deletes the root. Records turns World.Tracks into
 * TrackRecords for the Utility helpers, which need no files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvriNo;
using Winamp.MediaLibrary;
using Xunit;

namespace Winamp.Tests
{
    /// <summary>
    /// The media-library reader and the playlist helpers the jobs rest on.
    /// </summary>
    public class RuleTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "winamp-rules-" + Guid.NewGuid().ToString("N"));
        readonly string mlDir;

        public RuleTests()
        {
            mlDir = root + "/Winamp/Plugins/ml";
            Directory.CreateDirectory(mlDir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", root);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Fills only the fields the Utility tests use: file name, title, artist, album, track
        /// number and length.
        /// </summary>
        static List<TrackRecord> Records()
        {
            return World.Tracks.Select(t => new TrackRecord { FileName = "/music/" + t.File, Title = t.Title, Artist = t.Artist, Album = t.Album, TrackNo = t.TrackNo, Length = t.Seconds }).ToList();
        }

        [Fact]
        public void MLDatabase_ReadsTrackFieldsInBothEncodings()
        {
            // An index count of 8 matches the column record, the index record and the six tracks,
            // so every written entry is counted.
            World.WriteLibrary(mlDir, "/music/", World.Tracks, World.Tracks.Length + 2);
            MLDatabase db = new MLDatabase((m, c) => { });

            List<TrackRecord> tracks = db.GetTracks();

            // GetRecordCount reports the index count, while GetTracks returns six, leaving out the
            // column and index records.
            Assert.Equal(8, db.GetRecordCount());
            Assert.Equal(6, tracks.Count);
            TrackRecord first = tracks[0];
            Assert.Equal(new object[] { "/music/Blue Sky/01 Morning.mp3", "Morning", "Ann Arbor", "Blue Sky", 2001, "Pop", 1, 20, "Carl Dean" },
                new object[] { first.FileName, first.Title, first.Artist, first.Album, first.Year, first.Genre, first.TrackNo, first.Length, first.Composer });
            // Échappée is the only string stored as UTF-16 behind FF FE; its title and file name
            // must both come back intact.
            Assert.Equal("Échappée", tracks[5].Title);
            Assert.Equal("/music/Solo/01 Échappée.mp3", tracks[5].FileName);
        }

        [Fact]
        public void MLDatabase_ShortIndexFileGivesNoTracks()
        {
            // The header claims 11 entries though only 8 follow, and the reader is expected to
            // give no tracks at all rather than a partial list, while still reporting 11.
            World.WriteLibrary(mlDir, "/music/", World.Tracks, World.Tracks.Length + 5);
            MLDatabase db = new MLDatabase((m, c) => { });

            Assert.Empty(db.GetTracks());
            Assert.Equal(11, db.GetRecordCount());
        }

        [Fact]
        public void Utility_ReadsMediaLibraryPlaylistNamesAndItems()
        {
            // The second playlist has no file, yet its title is still listed. Item reading skips
            // an #EXTINF line with no comma and keeps everything after the first comma, so "Rain,
            // live" survives whole.
            File.WriteAllText(mlDir + "/playlists.xml", "<playlists playlists=\"2\"><playlist filename=\"plf1.m3u8\" title=\"Rock\"/>"
                + "<playlist filename=\"plf2.m3u8\" title=\"Quiet\" songs=\"0\"/></playlists>");
            File.WriteAllText(mlDir + "/plf1.m3u8", "#EXTM3U\n#EXTINF:20,Ann Arbor - Morning\n/music/a.mp3\n#EXTINF:no comma\n/music/b.mp3\n#EXTINF:1,Bo Diddle - Rain, live\n/music/c.mp3\n");

            Assert.Equal(new[] { "Rock", "Quiet" }, Utility.GetMLPlaylistNames(mlDir + "/"));
            Assert.Equal(new[] { "Ann Arbor - Morning", "Bo Diddle - Rain, live" }, Utility.GetMLPlaylistItems(mlDir + "/plf1.m3u8"));
        }

        [Fact]
        public void Utility_WritesM3uTheReaderAndWinampRead()
        {
            List<TrackRecord> records = Utility.GetTrackRecordsForAlbum("Blue Sky", Records());

            // The path is given without an extension and the file lands at album.m3u; its lines
            // are then read back both as text and through GetMLPlaylistItems.
            Assert.True(Utility.WriteM3UFile(records, root + "/album"));

            string[] lines = File.ReadAllLines(root + "/album.m3u");
            Assert.Equal(new[] { "#EXTM3U", "#EXTINF:20,Ann Arbor - Morning", "/music/Blue Sky/01 Morning.mp3" }, lines.Take(3));
            Assert.Equal(new[] { "Ann Arbor - Morning", "Ann Arbor - Noon", "Ann Arbor - Night" }, Utility.GetMLPlaylistItems(root + "/album.m3u"));
        }

        [Fact]
        public void Utility_AlbumTracksInPlayOrderAndTheirPlaylistTitles()
        {
            // Reversing the records shows that album names come back in track-number order, not
            // list order; a title with no match gives the fixed text "Track not found!".
            List<TrackRecord> records = Records();
            records.Reverse();

            Assert.Equal(new[] { "Morning", "Noon", "Night" }, Utility.GetTrackNamesForAlbum("Blue Sky", records));
            Assert.Equal("Ann Arbor - Noon", Utility.GetPlaylistTrackTitle("Noon", records));
            Assert.Equal("Track not found!", Utility.GetPlaylistTrackTitle("Dusk", records));
        }
    }
}
