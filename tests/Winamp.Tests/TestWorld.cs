/*
 * Builds the world on disk that the plugin tests run against, and the Host that acts as the
 * plugin's host. World.Create writes an executable at prog/winamp.exe, six silent media files
 * whose size follows their length, a cover for Blue Sky, three folder playlists, and a media
 * library with one playlist and the main.dat/main.idx pair. Host creates that world under a new
 * temp root, points XDG_CONFIG_HOME and XDG_DATA_HOME into it, binds settings and event recorders
 * to a WinampPlugin, and checks Winamp through user32 window messages. Parallel tests are turned
 * off because environment variables belong to the process and FindWindow finds any window of the
 * class, so two Hosts at once would see each other.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using EvriNo;
using Winamp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Winamp.Tests
{
    /// <summary>
    /// One track of the test library; the same values feed the media files, the M3U playlists and
    /// the main.dat records.
    /// </summary>
    public class Track
    {
        public string File, Title, Artist, Album, Genre, Composer;
        public int Year, TrackNo, Seconds;

        public Track(string file, string title, string artist, string album, int year, string genre, int trackNo, int seconds, string composer)
        {
            File = file; Title = title; Artist = artist; Album = album; Year = year; Genre = genre; TrackNo = trackNo; Seconds = seconds; Composer = composer;
        }
    }

    /// <summary>
    /// A folder with the Winamp program, media files, a playlist folder and a media library.
    /// </summary>
    public static class World
    {
        /// <summary>
        /// Playlists refer to these tracks by index, so reordering them changes Blues, Mix, Pop and
        /// Favourites; index 5 holds the only non-ASCII title and so exercises the UTF-16 path.
        /// </summary>
        public static readonly Track[] Tracks =
        {
            new Track("Blue Sky/01 Morning.mp3", "Morning", "Ann Arbor", "Blue Sky", 2001, "Pop", 1, 20, "Carl Dean"),
            new Track("Blue Sky/02 Noon.mp3", "Noon", "Ann Arbor", "Blue Sky", 2001, "Pop", 2, 20, "Carl Dean"),
            new Track("Blue Sky/03 Night.mp3", "Night", "Ann Arbor", "Blue Sky", 2001, "Pop", 3, 20, "Eve Fox"),
            new Track("Deep Roots/01 Roots.mp3", "Roots", "Bo Diddle", "Deep Roots", 1999, "Blues", 1, 1, "Carl Dean"),
            new Track("Deep Roots/02 Rain.mp3", "Rain", "Bo Diddle", "Deep Roots", 1999, "Blues", 2, 1, "Bo Diddle"),
            new Track("Solo/01 Échappée.mp3", "Échappée", "Ann Arbor", "Solo", 2005, "Pop", 1, 20, "Eve Fox"),
        };

        public static void Create(string root)
        {
            Directory.CreateDirectory(root + "/prog");
            // The script only checks once a second, with kill -0, that its parent process is still
            // there, and exits once it is gone.
            File.WriteAllText(root + "/prog/winamp.exe", "#!/bin/sh\nwhile kill -0 $PPID 2>/dev/null; do sleep 1; done\n");
            // Octal 755 lets the owner read, write and run the file and everyone else read and run
            // it; without the execute bit it could not be started.
            Chmod(root + "/prog/winamp.exe", Convert.ToInt32("755", 8));
            foreach (Track t in Tracks)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(root + "/music/" + t.File));
                // The files are zero-filled at 16,000 bytes per second, so a 20-second track is
                // 320,000 bytes, which matches the 128 kbps the track-source test expects.
                File.WriteAllBytes(root + "/music/" + t.File, new byte[t.Seconds * 16000]);
            }
            using (Bitmap cover = new Bitmap(16, 16))
            {
                cover.Save(root + "/music/Blue Sky/folder.png", ImageFormat.Png);
            }
            Directory.CreateDirectory(root + "/playlists");
            WriteM3u(root, root + "/playlists/Blues.m3u", Tracks[3], Tracks[4]);
            WriteM3u(root, root + "/playlists/Mix.m3u", Tracks[0], Tracks[3], Tracks[5]);
            WriteM3u(root, root + "/playlists/Pop.m3u", Tracks[0], Tracks[1], Tracks[2]);
            string ml = root + "/config/Winamp/Plugins/ml";
            Directory.CreateDirectory(ml);
            // This playlist and its playlists.xml entry make up the single media-library playlist,
            // Favourites, holding Rain and then Noon.
            WriteM3u(root, ml + "/plf0001.m3u8", Tracks[4], Tracks[1]);
            File.WriteAllText(ml + "/playlists.xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<playlists playlists=\"1\">\n"
                + "<playlist filename=\"plf0001.m3u8\" title=\"Favourites\" songs=\"2\" seconds=\"21\"/>\n</playlists>\n");
            // The two extra index entries cover the column record and the index record written
            // before the tracks.
            WriteLibrary(ml, root + "/music/", Tracks, Tracks.Length + 2);
        }

        /// <summary>
        /// Each entry is an #EXTINF line with the seconds and "Artist - Title", followed by the
        /// absolute path under root/music.
        /// </summary>
        static void WriteM3u(string root, string file, params Track[] tracks)
        {
            File.WriteAllText(file, "#EXTM3U\n" + string.Concat(tracks.Select(t => "#EXTINF:" + t.Seconds + "," + t.Artist + " - " + t.Title + "\n" + root + "/music/" + t.File + "\n")));
        }

        /// <summary>
        /// main.dat: a record of column fields, an index record, then a record per track (strings
        /// with non-ASCII text in UTF-16 behind FF FE); main.idx: tag, count, version, entries.
        /// </summary>
        public static void WriteLibrary(string mlDir, string musicDir, IList<Track> tracks, int indexCount)
        {
            string[] columns = { "filename", "title", "artist", "album", "year", "genre", "trackno", "length", "composer" };
            MemoryStream dat = new MemoryStream();
            dat.Write(Encoding.ASCII.GetBytes("NDETABLE"), 0, 8);
            List<int> offsets = new List<int>();
            // First record: one field per column, numbered in order, each holding two zero bytes,
            // a length byte and the column name.
            offsets.Add(Record(dat, columns.Select((c, i) => Field(i, 0, new byte[] { 0, 0, (byte)c.Length }.Concat(Encoding.ASCII.GetBytes(c)).ToArray())).ToList()));
            // The second record is a single field for column 255 holding four zero bytes; its
            // offset becomes the index's second entry.
            offsets.Add(Record(dat, new List<byte[]> { Field(255, 1, new byte[4]) }));
            foreach (Track t in tracks)
            {
                offsets.Add(Record(dat, new List<byte[]>
                {
                    Field(0, 12, Str(musicDir + t.File)), Field(1, 3, Str(t.Title)), Field(2, 3, Str(t.Artist)), Field(3, 3, Str(t.Album)),
                    Field(4, 4, BitConverter.GetBytes(t.Year)), Field(5, 3, Str(t.Genre)), Field(6, 4, BitConverter.GetBytes(t.TrackNo)),
                    Field(7, 4, BitConverter.GetBytes(t.Seconds)), Field(8, 3, Str(t.Composer)),
                }));
            }
            File.WriteAllBytes(mlDir + "/main.dat", dat.ToArray());
            MemoryStream idx = new MemoryStream();
            idx.Write(Encoding.ASCII.GetBytes("NDEINDEX"), 0, 8);
            // The count is written as given rather than taken from offsets, so a caller can make
            // the header claim more entries than follow.
            idx.Write(BitConverter.GetBytes(indexCount), 0, 4);
            idx.Write(BitConverter.GetBytes(0), 0, 4);
            // Each entry is a record offset followed by its position; the first offset is 8, just
            // past "NDETABLE".
            for (int i = 0; i < offsets.Count; i++)
            {
                idx.Write(BitConverter.GetBytes(offsets[i]), 0, 4);
                idx.Write(BitConverter.GetBytes(i), 0, 4);
            }
            File.WriteAllBytes(mlDir + "/main.idx", idx.ToArray());
        }

        /// <summary>
        /// A field is a column byte, a type byte, a 4-byte data length, 8 bytes of which Record
        /// fills the first four, and then the data, which therefore starts 14 bytes in.
        /// </summary>
        static byte[] Field(int column, int type, byte[] data)
        {
            return new[] { (byte)column, (byte)type }.Concat(BitConverter.GetBytes(data.Length)).Concat(new byte[8]).Concat(data).ToArray();
        }

        /// <summary>Writes the fields one after the other, each pointing at the next.</summary>
        static int Record(MemoryStream dat, List<byte[]> fields)
        {
            int start = (int)dat.Position;
            for (int i = 0; i < fields.Count; i++)
            {
                // The next offset is the stream position just past this field, where the next one
                // begins; the last field gets 0 to end the chain. The offset is patched into bytes
                // 6–9 before the field is written.
                int next = i == fields.Count - 1 ? 0 : (int)dat.Position + fields[i].Length;
                Array.Copy(BitConverter.GetBytes(next), 0, fields[i], 6, 4);
                dat.Write(fields[i], 0, fields[i].Length);
            }
            return start;
        }

        static byte[] Str(string s)
        {
            // Text with any character above 127 becomes FF FE plus UTF-16LE, and anything else
            // stays ASCII; a 2-byte length then goes in front, so "Échappée" takes 2 + 16 = 18
            // bytes, prefixed with 18.
            byte[] bytes = s.Any(c => c > 127) ? new byte[] { 0xFF, 0xFE }.Concat(Encoding.Unicode.GetBytes(s)).ToArray() : Encoding.ASCII.GetBytes(s);
            return BitConverter.GetBytes((ushort)bytes.Length).Concat(bytes).ToArray();
        }

        [DllImport("libc", EntryPoint = "chmod")]
        static extern int Chmod(string path, int mode);
    }

    /// <summary>
    /// The host's part: a WinampPlugin bound to a settings dictionary, recording what it raises.
    /// </summary>
    public sealed class Host : IDisposable
    {
        /// <summary>
        /// Each Host gets its own root, which Dispose deletes.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "winamp-tests-" + Guid.NewGuid().ToString("N"));
        public readonly Dictionary<string, string> Settings = new Dictionary<string, string>();
        public readonly WinampPlugin Plugin = new WinampPlugin();
        public readonly List<DataSourceEventArgs> Data = new List<DataSourceEventArgs>();
        public readonly List<string> Events = new List<string>();
        public readonly List<string> Logs = new List<string>();

        public Host(bool open = true)
        {
            World.Create(Root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Root + "/config");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root + "/data");
            Settings["WinampPath"] = Root + "/prog/winamp.exe";
            Settings["PlaylistDir"] = Root + "/playlists";
            // The settings and the recorded lists are read and written under locks, since the
            // plugin may call these delegates and raise events from other threads.
            Plugin.BindGetSettingDelegate(key => { lock (Settings) return Settings.TryGetValue(key, out string v) ? v : null; });
            Plugin.BindSaveSettingDelegate((key, value) => { lock (Settings) Settings[key] = value; return true; });
            Plugin.PluginEvent += (s, e) => { lock (Events) Events.Add(e.EventString); };
            Plugin.DataSourceEvent += (s, e) => { lock (Data) Data.Add(e); };
            Plugin.PluginLogEvent += (s, e) => { lock (Logs) Logs.Add(e.Category + ": " + e.Message); };
            Plugin.Initialise();
            Plugin.EnablePlugin();
            if (open)
            {
                // Opening happens asynchronously, so the constructor waits for the window and a
                // true value on data source 120 before any test runs.
                Assert.True(Plugin.RunStandardCommand(305));
                WaitFor(() => Window != IntPtr.Zero && Last(120)?.BooleanData == true, "Winamp open");
            }
        }

        /// <summary>
        /// Returns the most recent value raised for an id, or null if none has been raised; Text
        /// and List pass that null on.
        /// </summary>
        public DataSourceEventArgs Last(int id)
        {
            lock (Data) return Data.LastOrDefault(d => d.DataID == id);
        }

        public string Text(int id) => Last(id)?.StringData;
        public int Number(int id) => Last(id).IntegerData;
        public List<string> List(int id) => Last(id)?.StringList;

        public bool Raised(string eventID)
        {
            lock (Events) return Events.Contains(eventID);
        }

        public void ClearEvents()
        {
            lock (Events) Events.Clear();
        }

        /// <summary>
        /// Polls every 50 ms up to 100 times, about 5 s, then asserts once more so that a failure
        /// names what never happened.
        /// </summary>
        public void WaitFor(Func<bool> condition, string what)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition(), "waited for " + what);
        }

        // The test looks at the Winamp window the way any outside program can.
        [DllImport("user32.dll")]
        static extern IntPtr FindWindow(string cls, string title);
        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr hwnd);

        /// <summary>
        /// Looks the window up by class name only, so it finds whichever Winamp window exists, and
        /// gives zero when none is open.
        /// </summary>
        public IntPtr Window => FindWindow("Winamp v1.x", null);

        /// <summary>
        /// 0x400 is WM_USER, on which Winamp takes IPC requests: wParam carries the data and lParam
        /// the IPC id, and the reply is narrowed through long to int.
        /// </summary>
        public int Ipc(int ipc, int data = 0) => (int)(long)SendMessage(Window, 0x400, (IntPtr)data, (IntPtr)ipc);

        /// <summary>
        /// Winamp is closed and awaited before the folder is deleted, since the next Host looks for
        /// the window by class and must not find this one.
        /// </summary>
        public void Dispose()
        {
            if (Window != IntPtr.Zero)
            {
                Plugin.RunStandardCommand(304);
                WaitFor(() => Window == IntPtr.Zero, "Winamp closed");
            }
            Plugin.DisablePlugin();
            Plugin.ClosePlugin();
            Directory.Delete(Root, true);
        }
    }
}
