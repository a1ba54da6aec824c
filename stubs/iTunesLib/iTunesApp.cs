// Stand-in for the iTunes COM interop assembly (iTunesLib), not iTunes: an in-memory player with the
// members the iTunes plugin calls. Its library and playlists are read from the text file named by the
// environment variable ITUNES_LIBRARY, one record a line ('#' starts a comment, fields after the name
// may be left out, an artwork file is found relative to the library file):
//   track|Name|Artist|Album|Genre|Composer|Seconds|BitRate|TrackNumber|ArtworkFile
//   playlist|Name|Track name|Track name|...
// The first iTunesApp loads the library and starts the "iTunes" process (the small program beside this
// assembly); later ones attach to the same player until Quit. Each change is printed to standard error.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace iTunesLib
{
    public enum ITPlaylistRepeatMode { ITPlaylistRepeatModeOff, ITPlaylistRepeatModeOne, ITPlaylistRepeatModeAll }
    public enum ITArtworkFormat { ITArtworkFormatUnknown, ITArtworkFormatJPEG, ITArtworkFormatPNG, ITArtworkFormatBMP }
    public enum ITPlaylistSearchField { ITPlaylistSearchFieldAll, ITPlaylistSearchFieldArtists, ITPlaylistSearchFieldAlbums, ITPlaylistSearchFieldComposers }
    public enum ITSourceKind { ITSourceKindLibrary }
    public enum ITPlaylistKind { ITPlaylistKindLibrary, ITPlaylistKindUser }
    public enum ITCOMDisabledReason { ITCOMDisabledReasonQuitting }

    public class iTunesAppClass : iTunesApp { }

    /// <summary>
    /// The player. Every instance talks to the one running player, as every COM client of iTunes does.
    /// </summary>
    public class iTunesApp
    {
        internal static readonly object sync = new object();
        static readonly List<iTunesApp> clients = new List<iTunesApp>();
        static readonly Random random = new Random();
        static Process process;
        static Timer clock;
        static IITSource library;
        static IITBrowserWindow window;
        static IITPlaylist current;
        static int index = -1, volume = 50;
        static bool playing, mute;
        static double position;
        static DateTime since;

        public event Action<object> OnPlayerPlayEvent;
        public event Action<object> OnPlayerStopEvent;
        public event Action<int> OnSoundVolumeChangedEvent;
        public event Action<ITCOMDisabledReason> OnCOMCallsDisabledEvent;
        public event Action OnCOMCallsEnabledEvent;
        public event Action OnQuittingEvent;

        public iTunesApp()
        {
            lock (sync)
            {
                if (library == null)
                {
                    IITSource loaded = Load(Environment.GetEnvironmentVariable("ITUNES_LIBRARY"));
                    if (Process.GetProcessesByName("iTunes").Length == 0)
                        process = Process.Start(new ProcessStartInfo(Path.Combine(Path.GetDirectoryName(new Uri(typeof(iTunesApp).Assembly.CodeBase).LocalPath), "iTunes")) { UseShellExecute = false });
                    library = loaded;
                    current = library.list[0];
                    window = new IITBrowserWindow();
                    clock = new Timer(_ => Tick(), null, 250, 250);
                    Log("started: " + current.list.Count + " tracks, " + (library.list.Count - 1) + " playlists");
                }
                clients.Add(this);
            }
        }

        public IITSource LibrarySource => library;
        public IITLibraryPlaylist LibraryPlaylist => (IITLibraryPlaylist)library.list[0];
        public IITSourceCollection Sources => new IITSourceCollection(new[] { library });
        public IITPlaylist CurrentPlaylist => current;
        public IITBrowserWindow BrowserWindow => window;
        public IITTrack CurrentTrack { get { lock (sync) return index < 0 ? null : current.list[index]; } }

        public bool Mute
        {
            get { return mute; }
            set { mute = value; Log(value ? "muted" : "unmuted"); }
        }

        public int SoundVolume
        {
            get { return volume; }
            set
            {
                lock (sync)
                {
                    int level = Math.Max(0, Math.Min(100, value));
                    if (level != volume)
                    {
                        volume = level;
                        Log("volume " + level);
                        Raise(a => a.OnSoundVolumeChangedEvent?.Invoke(level));
                    }
                }
            }
        }

        /// <summary>Seconds into the current track.</summary>
        public int PlayerPosition
        {
            get { lock (sync) return index < 0 ? 0 : (int)Math.Min(Position(), current.list[index].Duration > 0 ? current.list[index].Duration : double.MaxValue); }
            set
            {
                lock (sync)
                {
                    if (index < 0) return;
                    position = Math.Max(0, Math.Min(current.list[index].Duration, value));
                    since = DateTime.Now;
                    Log("position " + (int)position);
                }
            }
        }

        public void Play()
        {
            lock (sync)
            {
                if (playing || current.list.Count == 0) return;
                if (index < 0) { index = 0; position = 0; }
                Start();
            }
        }

        public void Pause() { lock (sync) if (playing) Halt(Position(), "paused"); }
        public void Stop() { lock (sync) if (index >= 0 && (playing || position > 0)) Halt(0, "stopped"); }
        public void PlayPause() { lock (sync) if (playing) Pause(); else Play(); }
        public void NextTrack() { Move(1); }
        public void PreviousTrack() { Move(-1); }

        public IITPlaylist CreatePlaylist(string name)
        {
            lock (sync)
            {
                IITUserPlaylist playlist = new IITUserPlaylist { Name = name };
                library.list.Add(playlist);
                Log("created playlist " + name);
                return playlist;
            }
        }

        public void Quit()
        {
            lock (sync)
            {
                if (library == null) return;
                if (playing) Halt(0, "stopped");
                Raise(a => a.OnQuittingEvent?.Invoke());
                Raise(a => a.OnCOMCallsDisabledEvent?.Invoke(ITCOMDisabledReason.ITCOMDisabledReasonQuitting));
                clock.Dispose();
                if (process != null && !process.HasExited) { process.Kill(); process.WaitForExit(); }
                process = null; library = null; current = null; index = -1; position = 0;
                clients.Clear();
                Log("quit");
            }
        }

        internal static void PlayTrack(IITTrack track)
        {
            lock (sync)
            {
                current = track.playlist;
                index = current.list.IndexOf(track);
                position = 0;
                Start();
            }
        }

        internal static void DeletePlaylist(IITUserPlaylist playlist)
        {
            lock (sync)
            {
                if (current == playlist) { if (index >= 0 && (playing || position > 0)) Halt(0, "stopped"); current = library.list[0]; index = -1; }
                library.list.Remove(playlist);
                Log("deleted playlist " + playlist.Name);
            }
        }

        internal static void Log(string message) { Console.Error.WriteLine("[iTunes] " + message); }

        static double Position() { return position + (playing ? (DateTime.Now - since).TotalSeconds : 0); }

        static void Raise(Action<iTunesApp> handler) { foreach (iTunesApp app in clients.ToArray()) handler(app); }

        static void Start()
        {
            playing = true;
            since = DateTime.Now;
            IITTrack track = current.list[index];
            Log("playing '" + track.Name + "' (" + (index + 1) + " of " + current.list.Count + " in " + current.Name + ")");
            Raise(a => a.OnPlayerPlayEvent?.Invoke(track));
        }

        static void Halt(double at, string what)
        {
            position = at;
            playing = false;
            Log(what + " at " + (int)at + " s");
            IITTrack track = current.list[index];
            Raise(a => a.OnPlayerStopEvent?.Invoke(track));
        }

        static void Move(int step)
        {
            lock (sync)
            {
                int count = current.list.Count;
                if (index < 0 || count == 0) return;
                index = current.Shuffle && step > 0 ? random.Next(count) : (index + step + count) % count;
                position = 0;
                if (playing) Start(); else Log("selected '" + current.list[index].Name + "'");
            }
        }

        // A track that has played to its end: repeat it, go on, or stop after the last one.
        static void Tick()
        {
            lock (sync)
            {
                if (!playing || current.list[index].Duration <= 0 || Position() < current.list[index].Duration) return;
                if (current.SongRepeat == ITPlaylistRepeatMode.ITPlaylistRepeatModeOne) { position = 0; Start(); }
                else if (index + 1 < current.list.Count || current.SongRepeat == ITPlaylistRepeatMode.ITPlaylistRepeatModeAll || current.Shuffle) Move(1);
                else Halt(0, "stopped at the end of " + current.Name);
            }
        }

        static IITSource Load(string file)
        {
            if (file == null || !File.Exists(file)) throw new FileNotFoundException("ITUNES_LIBRARY names no library file", file);
            IITSource source = new IITSource();
            IITLibraryPlaylist all = new IITLibraryPlaylist { Name = "Library" };
            source.list.Add(all);
            foreach (string line in File.ReadAllLines(file))
            {
                string[] f = line.Split('|');
                Func<int, string> text = i => i < f.Length ? f[i].Trim() : "";
                Func<int, int> number = i => int.TryParse(text(i), out int n) ? n : 0;
                if (f[0] == "track")
                {
                    all.list.Add(new IITTrack
                    {
                        playlist = all, Name = text(1), Artist = text(2), Album = text(3), Genre = text(4), Composer = text(5),
                        Duration = number(6), BitRate = number(7), TrackNumber = number(8),
                        artFile = text(9) == "" ? null : Path.Combine(Path.GetDirectoryName(Path.GetFullPath(file)), text(9))
                    });
                }
                else if (f[0] == "playlist")
                {
                    IITUserPlaylist playlist = new IITUserPlaylist { Name = text(1) };
                    foreach (string name in f.Skip(2))
                        playlist.AddTrack(all.list.FirstOrDefault(t => t.Name == name.Trim()) ?? throw new FormatException("no track '" + name + "' for playlist " + playlist.Name));
                    source.list.Add(playlist);
                }
            }
            return source;
        }
    }

    public class IITTrack
    {
        internal IITPlaylist playlist;
        internal string artFile;
        public string Name { get; internal set; }
        public string Artist { get; internal set; }
        public string Album { get; internal set; }
        public string Genre { get; internal set; }
        public string Composer { get; internal set; }
        public int Duration { get; internal set; }
        public int BitRate { get; internal set; }
        public int TrackNumber { get; internal set; }
        public int PlayOrderIndex => playlist.list.IndexOf(this) + 1;
        public IITArtworkCollection Artwork => new IITArtworkCollection(artFile == null ? new IITArtwork[0] : new[] { new IITArtwork(artFile) });
        public void Play() { iTunesApp.PlayTrack(this); }
        internal IITTrack CopyTo(IITPlaylist to) { IITTrack copy = (IITTrack)MemberwiseClone(); copy.playlist = to; return copy; }
    }

    public class IITPlaylist
    {
        internal readonly List<IITTrack> list = new List<IITTrack>();
        bool shuffle;
        ITPlaylistRepeatMode repeat;

        public string Name { get; internal set; }
        public ITPlaylistKind Kind => this is IITLibraryPlaylist ? ITPlaylistKind.ITPlaylistKindLibrary : ITPlaylistKind.ITPlaylistKindUser;
        public IITTrackCollection Tracks { get { lock (iTunesApp.sync) return new IITTrackCollection(list); } }

        public bool Shuffle
        {
            get { return shuffle; }
            set { shuffle = value; iTunesApp.Log(Name + ": shuffle " + (value ? "on" : "off")); }
        }

        public ITPlaylistRepeatMode SongRepeat
        {
            get { return repeat; }
            set { repeat = value; iTunesApp.Log(Name + ": repeat " + value.ToString().Replace("ITPlaylistRepeatMode", "")); }
        }

        /// <summary>The tracks where one of the searched fields contains the text, in any case.</summary>
        public IITTrackCollection Search(string text, ITPlaylistSearchField field)
        {
            // With no match this gives an empty collection, whereas iTunes returns null for a
            // search that finds no tracks.
            lock (iTunesApp.sync)
                return new IITTrackCollection(list.Where(t => Fields(t, field).Any(v => v.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)));
        }

        public void PlayFirstTrack() { if (list.Count > 0) list[0].Play(); }

        static string[] Fields(IITTrack t, ITPlaylistSearchField field)
        {
            switch (field)
            {
                case ITPlaylistSearchField.ITPlaylistSearchFieldArtists: return new[] { t.Artist };
                case ITPlaylistSearchField.ITPlaylistSearchFieldAlbums: return new[] { t.Album };
                case ITPlaylistSearchField.ITPlaylistSearchFieldComposers: return new[] { t.Composer };
                default: return new[] { t.Name, t.Artist, t.Album, t.Composer, t.Genre };
            }
        }
    }

    public class IITLibraryPlaylist : IITPlaylist { }

    public class IITUserPlaylist : IITPlaylist
    {
        public IITTrack AddTrack(object track)
        {
            lock (iTunesApp.sync)
            {
                IITTrack added = ((IITTrack)track).CopyTo(this);
                list.Add(added);
                return added;
            }
        }

        public void Delete() { iTunesApp.DeletePlaylist(this); }
    }

    public class IITSource
    {
        internal readonly List<IITPlaylist> list = new List<IITPlaylist>();
        public ITSourceKind Kind => ITSourceKind.ITSourceKindLibrary;
        public IITPlaylistCollection Playlists { get { lock (iTunesApp.sync) return new IITPlaylistCollection(list); } }
    }

    public class IITArtwork
    {
        readonly string file;
        internal IITArtwork(string file) { this.file = file; }

        public ITArtworkFormat Format
        {
            get
            {
                // The format here comes only from the artwork file's extension, so a misnamed file
                // reports the wrong format, whereas iTunes reports the format of the stored image
                // data.
                switch (Path.GetExtension(file).ToLowerInvariant())
                {
                    case ".png": return ITArtworkFormat.ITArtworkFormatPNG;
                    case ".bmp": return ITArtworkFormat.ITArtworkFormatBMP;
                    case ".jpg": case ".jpeg": return ITArtworkFormat.ITArtworkFormatJPEG;
                    default: return ITArtworkFormat.ITArtworkFormatUnknown;
                }
            }
        }

        public void SaveArtworkToFile(string path) { File.Copy(file, path, true); }
    }

    public class IITBrowserWindow
    {
        bool minimized, maximized;

        public bool Minimized
        {
            get { return minimized; }
            set { minimized = value; iTunesApp.Log(value ? "window minimised" : "window restored"); }
        }

        public bool Maximized
        {
            get { return maximized; }
            set { maximized = value; iTunesApp.Log(value ? "window maximised" : "window restored"); }
        }
    }

    /// <summary>A snapshot of a COM collection: its items are numbered from 1.</summary>
    public class ITCollection<T> : IEnumerable
    {
        readonly List<T> items;
        internal ITCollection(IEnumerable<T> items) { this.items = items.ToList(); }
        public int Count => items.Count;
        public T this[int index] => items[index - 1];
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public class IITTrackCollection : ITCollection<IITTrack> { internal IITTrackCollection(IEnumerable<IITTrack> items) : base(items) { } }
    public class IITPlaylistCollection : ITCollection<IITPlaylist> { internal IITPlaylistCollection(IEnumerable<IITPlaylist> items) : base(items) { } }
    public class IITSourceCollection : ITCollection<IITSource> { internal IITSourceCollection(IEnumerable<IITSource> items) : base(items) { } }
    public class IITArtworkCollection : ITCollection<IITArtwork> { internal IITArtworkCollection(IEnumerable<IITArtwork> items) : base(items) { } }
}
