/*
 * Remote-controls a running Winamp and publishes its state as data sources and playback events.
 * Commands come in through RunStandardCommand, RunExtendedCommand and the public load and sink
 * methods. Each one finds the main window, sends WM_COMMAND button ids, WM_USER IPC calls or
 * WM_COPYDATA paths, and then calls Poll so changes are published at once. A timer that does not
 * repeat on its own runs the same Poll every half second. Every public entry point and the timer
 * tick hold pollLock, so the cached sources, the now-playing lists and the player state are
 * touched by one thread at a time. The last value of each data id is kept in sources, and
 * UpdateSource raises an event only when a value differs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Timers;
using System.Xml;
using EvriNo;
using Vectir.ControlLib.Controls;
using Win32PInvoke;
using Winamp.MediaLibrary;

namespace Winamp
{
    /// <summary>
    /// Drives Winamp from outside: its main window is found by class and sent WM_COMMAND ids,
    /// WM_USER IPC calls and WM_COPYDATA file names. The media library is read from its files, the
    /// file playlists from the "PlaylistDir" folder. A timer polls Winamp's state and raises the
    /// data sources and events that change.
    /// </summary>
    public class WinampController
    {
        [DllImport("user32.dll")]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// This overload passes the COPYDATASTRUCT by reference, so Winamp receives a pointer to
        /// it, as WM_COPYDATA requires.
        /// </summary>
        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref Win32.COPYDATASTRUCT lParam);

        [DllImport("user32.dll")]
        static extern bool IsIconic(IntPtr hWnd);

        /// <summary>
        /// Bound to the Unicode entry point so titles with non-ASCII characters come back intact
        /// for EntryTitle to parse.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetWindowTextW")]
        static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int maxCount);

        /// <summary>
        /// FindWinamp matches the main window on this class name alone.
        /// </summary>
        public const string WinampWindowClass = "Winamp v1.x";

        const int WM_COPYDATA = 0x004A;
        const int WM_COMMAND = 0x0111;
        const int WM_SYSCOMMAND = 0x0112;
        const int WM_USER = 0x0400;
        const int SC_MINIMIZE = 0xF020;
        const int SC_RESTORE = 0xF120;

        // WM_COMMAND ids
        const int WINAMP_FILE_QUIT = 40001;
        const int WINAMP_BUTTON1 = 40044; // previous
        const int WINAMP_BUTTON2 = 40045; // play
        const int WINAMP_BUTTON3 = 40046; // pause / unpause
        const int WINAMP_BUTTON4 = 40047; // stop
        const int WINAMP_BUTTON5 = 40048; // next
        const int WINAMP_VISPLUGIN = 40192;
        const int WINAMP_VIS_FULLSCREEN = 40331;

        // WM_USER IPC calls (lParam), their data in wParam
        const int IPC_DELETE = 101;
        const int IPC_STARTPLAY = 102;
        const int IPC_ISPLAYING = 104;
        const int IPC_GETOUTPUTTIME = 105;
        const int IPC_JUMPTOTIME = 106;
        const int IPC_WRITEPLAYLIST = 120;
        const int IPC_SETPLAYLISTPOS = 121;
        const int IPC_SETVOLUME = 122;
        const int IPC_SETPANNING = 123;
        const int IPC_GETLISTLENGTH = 124;
        const int IPC_GETLISTPOS = 125;
        const int IPC_GETINFO = 126;
        const int IPC_RESTARTWINAMP = 135;
        const int IPC_GET_SHUFFLE = 250;
        const int IPC_GET_REPEAT = 251;
        const int IPC_SET_SHUFFLE = 252;
        const int IPC_SET_REPEAT = 253;
        const int IPC_PLAYFILEW = 1100; // WM_COPYDATA
        /// <summary>
        /// Passed as the data of IPC_SETVOLUME and IPC_SETPANNING, where the code treats the reply
        /// as the current level instead of setting one.
        /// </summary>
        const int IPC_QUERY = -666;

        /// <summary>
        /// Milliseconds between polls. The timer is restarted only after a poll ends, so the real
        /// gap is this plus the poll's own time.
        /// </summary>
        const int PollInterval = 500;
        /// <summary>
        /// Compared against the lowercased extension, so ".M3U" also matches.
        /// </summary>
        static readonly string[] PlaylistExtensions = { ".m3u", ".m3u8", ".pls", ".b4s", ".wpl", ".asx" };
        /// <summary>
        /// Compared against the lowercased file name. When a folder holds several of these, the
        /// first one in the folder listing is used.
        /// </summary>
        static readonly string[] AlbumArtNames = { "folder.jpg", "cover.jpg", "albumart.jpg", "folder.png", "cover.png" };

        private GetSettingDelegate getSettingDelegate;
        private WinampEventDelegate winampEventDelegate;
        private WinampDataEventDelegate winampDataEventDelegate;
        private WinampLogDelegate winampLogDelegate;

        private System.Timers.Timer pollTimer;
        private readonly object pollLock = new object();
        /// <summary>
        /// Set by CloseController. A tick that was waiting for the lock sees it and returns without
        /// polling or restarting the timer.
        /// </summary>
        private bool closed;
        private ApplicationState appState;
        /// <summary>
        /// Starts as Unknown so the first poll records a state without raising a playback event.
        /// </summary>
        private PlayerState playerState = PlayerState.Unknown;
        /// <summary>
        /// Set before every stop, clear or restart this controller causes, so SetPlayerState does
        /// not report that stop as the playlist finishing. It is cleared by the next state change,
        /// or when playback is seen running.
        /// </summary>
        private bool stopRequested;
        /// <summary>
        /// Playlist position and length from the latest poll. SetPlayerState reads them to tell
        /// whether a stop happened on the last entry.
        /// </summary>
        private int lastListPos, lastListLength;
        /// <summary>
        /// Winamp volume level (0–255) saved by ToggleMute when muting and restored on the next
        /// toggle.
        /// </summary>
        private int mutedLevel;
        /// <summary>
        /// File name, not a path, in the PlaylistDir folder of the list last loaded from there. It
        /// is null when the list came from elsewhere, which makes next and previous start from the
        /// ends of the folder.
        /// </summary>
        private string currentPlaylistFile;
        /// <summary>
        /// Shown after "in" in the playlist position text; while empty, that part is left out.
        /// </summary>
        private string currentPlaylistName = "";
        /// <summary>
        /// nowPlayingTitles and nowPlayingPaths are parallel lists read from Winamp.m3u. Index i of
        /// each describes playlist entry i, the same index IPC_GETLISTPOS returns.
        /// </summary>
        private List<string> nowPlayingTitles = new List<string>();
        private List<string> nowPlayingPaths = new List<string>();
        private List<TrackRecord> libraryTracks = new List<TrackRecord>();
        /// <summary>
        /// Stamp of main.dat and main.idx at the last library read. It starts as null, so the first
        /// RefreshLibrary always reads the library.
        /// </summary>
        private string libraryStamp;
        /// <summary>
        /// The source and name of the last preview that succeeded; LoadPreviewPlaylistAndItem loads
        /// from these.
        /// </summary>
        private PlaylistPreviewSource playlistPreviewSource;
        private string playlistPreviewName;
        /// <summary>
        /// Path of the track whose album art is currently published, so art is reloaded only when
        /// the playing file changes.
        /// </summary>
        private string artTrackPath;
        private Image defaultAlbumArt;
        /// <summary>
        /// Last value published for each data id. UpdateSource compares against it, and
        /// RefreshDataSource republishes from it.
        /// </summary>
        private readonly Dictionary<int, object> sources = new Dictionary<int, object>();

        /// <summary>
        /// Creates the controller and starts polling Winamp.
        /// </summary>
        public WinampController(GetSettingDelegate getSettingDlgt, WinampEventDelegate eventDlgt, WinampDataEventDelegate dataEventDlgt, WinampLogDelegate logDlgt)
        {
            // The delegates must be set before InitDataFields, which reads the WinampPath setting
            // through getSettingDelegate.
            getSettingDelegate = getSettingDlgt;
            winampEventDelegate = eventDlgt;
            winampDataEventDelegate = dataEventDlgt;
            winampLogDelegate = logDlgt;

            // This image is also the fallback whenever no cover file is found for a track.
            defaultAlbumArt = (Image)new ResourceManager("Winamp.ResourceImg", typeof(WinampController).Assembly).GetObject("AlbumArtDefault");
            // Seeds sources without raising anything, so the first poll raises only values that
            // differ from these defaults.
            InitDataFields();

            pollTimer = new System.Timers.Timer(PollInterval);
            // With AutoReset off, OnPollTimerTick restarts the timer after each poll. Two polls
            // never overlap, and a slow poll only delays the next one.
            pollTimer.AutoReset = false;
            pollTimer.Elapsed += OnPollTimerTick;
            pollTimer.Start();
        }

        private void InitDataFields()
        {
            // Only Open or Closed is set here. Opening and Closing are set by OpenWinamp and by
            // the quit command.
            appState = FindWinamp() != IntPtr.Zero ? ApplicationState.Open : ApplicationState.Closed;
            sources[DataID.TRACK_POS] = "0:00";
            sources[DataID.TRACK_POS_PERCENT] = 0;
            sources[DataID.REMAINING_TRACK_TIME] = "0:00";
            sources[DataID.TRACK_NAME] = "";
            sources[DataID.ARTIST_NAME] = "";
            sources[DataID.TRACK_ARTIST_NAME] = "";
            sources[DataID.ALBUM_NAME_SOURCE] = "";
            sources[DataID.POSITION_IN_PLAYLIST_SOURCE] = "";
            sources[DataID.BIT_RATE_SOURCE] = "";
            sources[DataID.ALBUM_ART_SOURCE] = defaultAlbumArt;
            // All list-valued sources start as empty lists, which UpdateSource later compares
            // element by element.
            foreach (int id in new[] { DataID.PLAYLISTS, DataID.MEDIA_LIB_PLAYLIST_SOURCE, DataID.PLAYLIST_ITEM_SOURCE, DataID.ALBUM_MENU_SOURCE,
                DataID.ARTIST_MENU_SOURCE, DataID.GENRE_MENU_SOURCE, DataID.COMPOSER_MENU_SOURCE, DataID.PLAYLIST_PREVIEW_SOURCE, DataID.ARTIST_ALBUM_PREVIEW_SOURCE })
            {
                sources[id] = new List<string>();
            }
            sources[DataID.VOLUME] = 0;
            sources[DataID.VOLUME_TEXT] = "0%";
            sources[DataID.BALANCE_SOURCE] = 50;
            sources[DataID.IS_APP_INSTALLED] = File.Exists(WinampPath);
            sources[DataID.IS_APP_OPEN] = appState == ApplicationState.Open;
            sources[DataID.IS_APP_OPENING] = false;
            sources[DataID.IS_APP_CLOSING] = false;
            sources[DataID.APP_NAME] = "Winamp";
        }

        /// <summary>
        /// Stops polling. Winamp itself is left running.
        /// </summary>
        public void CloseController()
        {
            // Taking the lock waits out any poll in progress, so no tick runs after this returns.
            lock (pollLock)
            {
                closed = true;
                if (pollTimer != null)
                {
                    pollTimer.Stop();
                    pollTimer.Elapsed -= OnPollTimerTick;
                    pollTimer.Dispose();
                    pollTimer = null;
                }
            }
            winampLogDelegate("Winamp controller closed", PluginLogCategory.General);
        }

        #region Commands

        /// <summary>
        /// Returns false when Winamp's window is missing, the id is unknown, a playlist step fails
        /// or an exception is thrown.
        /// </summary>
        public bool RunStandardCommand(int commandID)
        {
            // Opening needs no window and takes pollLock itself, so it is handled before the
            // window lookup.
            if (commandID == 305)
            {
                return OpenWinamp();
            }

            lock (pollLock)
            {
                IntPtr hwnd = FindWinamp();
                if (hwnd == IntPtr.Zero)
                {
                    return false;
                }

                bool result = true;
                try
                {
                    switch (commandID)
                    {
                        case 0: // play / pause
                            // IPC_ISPLAYING returns 0 when stopped, and then the play button
                            // starts playback. Otherwise the pause button toggles between playing
                            // and paused.
                            Command(hwnd, Ipc(hwnd, 0, IPC_ISPLAYING) == 0 ? WINAMP_BUTTON2 : WINAMP_BUTTON3);
                            break;
                        case 8: // play
                            // 1 means playing and 3 paused, the same mapping PollPlayer uses. When
                            // paused, the pause button resumes; when stopped, the play button
                            // starts.
                            int playing = Ipc(hwnd, 0, IPC_ISPLAYING);
                            if (playing != 1)
                            {
                                Command(hwnd, playing == 3 ? WINAMP_BUTTON3 : WINAMP_BUTTON2);
                            }
                            break;
                        case 9: // pause
                            if (Ipc(hwnd, 0, IPC_ISPLAYING) == 1)
                            {
                                Command(hwnd, WINAMP_BUTTON3);
                            }
                            break;
                        case 1:
                            // Marks the coming stop as requested, so SetPlayerState reports
                            // PLAYBACK_STOPPED rather than PLAYBACK_FINISHED.
                            stopRequested = true;
                            Command(hwnd, WINAMP_BUTTON4);
                            break;
                        case 2:
                            Command(hwnd, WINAMP_BUTTON5);
                            break;
                        case 3:
                            Command(hwnd, WINAMP_BUTTON1);
                            break;
                        case 4:
                        case 5:
                            // Moves ten seconds from the current output time in milliseconds. For
                            // example, at 4000 ms a step back gives -6000, which is clamped to 0.
                            int ms = Ipc(hwnd, 0, IPC_GETOUTPUTTIME) + (commandID == 4 ? 10000 : -10000);
                            Ipc(hwnd, Math.Max(0, ms), IPC_JUMPTOTIME);
                            break;
                        case 7:
                            // Cases 7 and 6 read the shuffle or repeat flag and write back its
                            // opposite.
                            Ipc(hwnd, Ipc(hwnd, 0, IPC_GET_SHUFFLE) == 0 ? 1 : 0, IPC_SET_SHUFFLE);
                            break;
                        case 6:
                            Ipc(hwnd, Ipc(hwnd, 0, IPC_GET_REPEAT) == 0 ? 1 : 0, IPC_SET_REPEAT);
                            break;
                        case 101:
                        case 102:
                            // 101 steps forward and 102 back. LoadPlaylist takes pollLock again,
                            // which works because a Monitor lock can be re-entered by the thread
                            // that holds it.
                            result = LoadNextPlaylist(commandID == 101);
                            break;
                        case 200:
                        case 201:
                            // 200 raises and 201 lowers the volume by the VolumeStepSize setting.
                            AdjustVolume(hwnd, commandID == 200);
                            break;
                        case 202:
                            ToggleMute(hwnd);
                            break;
                        case 300:
                            Command(hwnd, WINAMP_VISPLUGIN);
                            break;
                        case 302:
                            Command(hwnd, WINAMP_VIS_FULLSCREEN);
                            break;
                        case 301:
                            // Restores the window when it is minimized; otherwise minimizes it.
                            SendMessage(hwnd, WM_SYSCOMMAND, (IntPtr)(IsIconic(hwnd) ? SC_RESTORE : SC_MINIMIZE), IntPtr.Zero);
                            break;
                        case 303:
                            stopRequested = true;
                            Ipc(hwnd, 0, IPC_RESTARTWINAMP);
                            break;
                        case 304:
                            // Closing is set before the quit so that this Poll and later ones do
                            // not mark Winamp open while its window still exists. Poll turns it
                            // into Closed once the window is gone.
                            appState = ApplicationState.Closing;
                            UpdateSource(DataID.IS_APP_CLOSING, true);
                            stopRequested = true;
                            Command(hwnd, WINAMP_FILE_QUIT);
                            break;
                        default:
                            result = false;
                            break;
                    }
                    // Polls straight away so the command's effect is published without waiting for
                    // the timer.
                    Poll();
                }
                catch (Exception mssg)
                {
                    result = false;
                    winampLogDelegate("Exception running Winamp command - " + mssg.Message, PluginLogCategory.Error);
                }
                return result;
            }
        }

        public bool RunExtendedCommand(int commandID, List<CommandPayload> payload)
        {
            // Every extended command reads payload[0].
            if (payload == null || payload.Count == 0)
            {
                return false;
            }

            lock (pollLock)
            {
                IntPtr hwnd = FindWinamp();
                if (hwnd == IntPtr.Zero)
                {
                    return false;
                }

                bool result = false;
                switch (commandID)
                {
                    case 100:
                        result = LoadPlaylist(payload[0].StringData, true);
                        break;
                    case 203:
                        // IntegerData is a percent; SetVolume clamps it to 0–100.
                        SetVolume(hwnd, payload[0].IntegerData);
                        result = true;
                        break;
                    case 400:
                    case 401:
                        string path = payload[0].StringData;
                        // The path must exist as a file or a folder before anything is sent to
                        // Winamp.
                        if (path != null && (File.Exists(path) || Directory.Exists(path)))
                        {
                            // 400 clears the playlist, sends the path and starts playback. 401
                            // sends the path without clearing the list or starting playback.
                            if (commandID == 400)
                            {
                                stopRequested = true;
                                // Once the list is cleared, it no longer belongs to any folder
                                // playlist, so the current playlist file and name are reset.
                                Ipc(hwnd, 0, IPC_DELETE);
                                currentPlaylistFile = null;
                                currentPlaylistName = "";
                            }
                            PlayFile(hwnd, path);
                            if (commandID == 400)
                            {
                                Ipc(hwnd, 0, IPC_STARTPLAY);
                            }
                            // Rereads the entries so titles and paths line up with the changed
                            // list before the poll.
                            RefreshNowPlaying(hwnd);
                            result = true;
                        }
                        break;
                }
                Poll();
                return result;
            }
        }

        private bool OpenWinamp()
        {
            lock (pollLock)
            {
                // Returns true without starting a second instance when the window already exists
                // or a start is under way.
                if (FindWinamp() != IntPtr.Zero || appState == ApplicationState.Opening)
                {
                    return true;
                }
                if (!File.Exists(WinampPath))
                {
                    winampLogDelegate("Winamp is not installed at " + WinampPath, PluginLogCategory.Error);
                    return false;
                }

                // Opening keeps Poll from marking the application Closed while the process starts,
                // and it blocks a second open.
                appState = ApplicationState.Opening;
                UpdateSource(DataID.IS_APP_OPENING, true);
            }

            // The start and the wait run on another thread. The caller returns at once, and the
            // timer keeps polling in the meantime.
            InvokeMethodDelegate openDelegate = new InvokeMethodDelegate(OpenWinampAsync);
            openDelegate.BeginInvoke(null, null);
            return true;
        }

        private bool OpenWinampAsync()
        {
            winampLogDelegate("Opening Winamp", PluginLogCategory.General);
            bool found = false;
            try
            {
                Process.Start(WinampPath);
                // Checks every 100 ms, up to 100 times (about ten seconds), until the main window
                // appears.
                for (int i = 0; i < 100 && !found; i++)
                {
                    Thread.Sleep(100);
                    found = FindWinamp() != IntPtr.Zero;
                }
            }
            catch (Exception mssg)
            {
                winampLogDelegate("Exception opening Winamp - " + mssg.Message, PluginLogCategory.Error);
            }

            // The final state is set under the lock. If the controller was closed in the meantime,
            // no poll is run.
            lock (pollLock)
            {
                // Any failure, including Process.Start throwing, ends in Closed.
                appState = found ? ApplicationState.Open : ApplicationState.Closed;
                if (!found)
                {
                    winampLogDelegate("Winamp did not open", PluginLogCategory.Error);
                }
                if (!closed)
                {
                    Poll();
                }
            }
            return found;
        }

        public ExtendedCommand GetExtendedCommand(int commandID)
        {
            return EditExtendedCommand(commandID, null);
        }

        /// <summary>
        /// Returns null for other ids or when the dialog is cancelled. CommandUpdated tells the
        /// caller whether an existing command was edited rather than a new one made.
        /// </summary>
        public ExtendedCommand EditExtendedCommand(int commandID, ExtendedCommand existingCommand)
        {
            if (commandID == 100)
            {
                return GetLoadPlaylistCommand(existingCommand);
            }
            if (commandID == 203)
            {
                return GetPresetVolumeCommand(existingCommand);
            }
            return null;
        }

        private ExtendedCommand GetLoadPlaylistCommand(ExtendedCommand existingCommand)
        {
            List<string> names = GetPlaylistFiles();
            SelectItemDialog dlg = new SelectItemDialog(names);
            dlg.Title = "Select Winamp Playlist";
            dlg.Message = "Select the playlist that the command should load.";
            // Preselects the stored playlist only while that file is still in the folder.
            if (existingCommand != null && existingCommand.Payload != null && existingCommand.Payload.Count > 0 && names.Contains(existingCommand.Payload[0].StringData))
            {
                dlg.SelectedItem = existingCommand.Payload[0].StringData;
            }

            // ShowDialog returns a nullable bool here; anything but true counts as cancel.
            if (dlg.ShowDialog() != true || dlg.SelectedItem == null)
            {
                return null;
            }

            ExtendedCommand result = new ExtendedCommand();
            CommandPayload playlist = new CommandPayload();
            playlist.StringData = dlg.SelectedItem;
            result.Payload = new List<CommandPayload> { playlist };
            result.Name = "playlist - " + playlist.StringData;
            result.CommandUpdated = existingCommand != null;
            return result;
        }

        private ExtendedCommand GetPresetVolumeCommand(ExtendedCommand existingCommand)
        {
            PresetVolumeDialog dlg = new PresetVolumeDialog();
            dlg.Title = "Winamp Preset Volume";
            if (existingCommand != null && existingCommand.Payload != null && existingCommand.Payload.Count > 0)
            {
                dlg.Volume = existingCommand.Payload[0].IntegerData;
            }

            if (!dlg.ShowDialog())
            {
                return null;
            }

            ExtendedCommand result = new ExtendedCommand();
            CommandPayload volume = new CommandPayload();
            volume.IntegerData = dlg.Volume;
            result.Payload = new List<CommandPayload> { volume };
            // The name shows the chosen percent, for example "Preset volume - 40%".
            result.Name = "Preset volume - " + dlg.Volume.ToString() + "%";
            result.CommandUpdated = existingCommand != null;
            return result;
        }

        #endregion

        #region Volume

        public void SetWinampVolumeSink(int volume)
        {
            lock (pollLock)
            {
                IntPtr hwnd = FindWinamp();
                if (hwnd != IntPtr.Zero)
                {
                    SetVolume(hwnd, volume);
                    Poll();
                }
            }
        }

        public void SetWinampBalanceSink(int balance)
        {
            lock (pollLock)
            {
                IntPtr hwnd = FindWinamp();
                if (hwnd != IntPtr.Zero)
                {
                    // Clamps the balance to 0–100 first; BalanceToWinamp then maps 50 to centre.
                    Ipc(hwnd, BalanceToWinamp(Math.Max(0, Math.Min(100, balance))), IPC_SETPANNING);
                    Poll();
                }
            }
        }

        private void SetVolume(IntPtr hwnd, int percent)
        {
            // Clamping here means that steps past either end stop at 0 or 100 percent.
            Ipc(hwnd, VolumeToWinamp(Math.Max(0, Math.Min(100, percent))), IPC_SETVOLUME);
        }

        private void AdjustVolume(IntPtr hwnd, bool volumeUp)
        {
            int step;
            // Falls back to a step of 4 percent when the setting is missing or is not a number.
            if (!int.TryParse(getSettingDelegate("VolumeStepSize"), out step))
            {
                step = 4;
            }
            // Reads the current level and converts it to percent. For example, level 128 gives 50;
            // adding a step of 4 gives 54, which SetVolume sends as level 138.
            int percent = VolumeFromWinamp(Ipc(hwnd, IPC_QUERY, IPC_SETVOLUME));
            SetVolume(hwnd, percent + (volumeUp ? step : -step));
        }

        private void ToggleMute(IntPtr hwnd)
        {
            // Works in Winamp's 0–255 units throughout. A non-zero level is saved and the volume
            // set to 0; at 0, the saved level is restored. At 0 with nothing saved, nothing
            // happens.
            int level = Ipc(hwnd, IPC_QUERY, IPC_SETVOLUME);
            if (level > 0)
            {
                mutedLevel = level;
                Ipc(hwnd, 0, IPC_SETVOLUME);
            }
            else if (mutedLevel > 0)
            {
                Ipc(hwnd, mutedLevel, IPC_SETVOLUME);
            }
        }

        // Winamp's volume is 0-255 and its panning -127 (left) to 127 (right); the plugin's are 0-100.
        private static int VolumeToWinamp(int percent)
        {
            // Rounds to the nearest level: 50% gives (12750+50)/100 = 128, 100% gives 255 and 0%
            // gives 0.
            return (percent * 255 + 50) / 100;
        }

        private static int VolumeFromWinamp(int level)
        {
            // The inverse, also rounded: 128 gives 12927/255 = 50, and 255 gives 100.
            return (level * 100 + 127) / 255;
        }

        private static int BalanceToWinamp(int percent)
        {
            // 0 gives -127, 50 gives 0 and 100 gives 127. 75 gives 63.5, which is rounded away
            // from zero to 64.
            return (int)Math.Round((percent - 50) * 127 / 50.0, MidpointRounding.AwayFromZero);
        }

        private static int BalanceFromWinamp(int pan)
        {
            // 64 gives 25.2, rounded to 25, plus 50 makes 75, so 75 survives a round trip; -127
            // gives 0.
            return (int)Math.Round(pan * 50 / 127.0, MidpointRounding.AwayFromZero) + 50;
        }

        #endregion

        #region Playlists

        /// <summary>
        /// Loads a playlist file of the "PlaylistDir" folder.
        /// </summary>
        public bool LoadPlaylist(string name, bool play)
        {
            lock (pollLock)
            {
                // name is a file name inside PlaylistDir, not a path. A missing setting or a
                // missing file returns false.
                string dir = getSettingDelegate("PlaylistDir");
                if (name == null || dir == null || !File.Exists(Path.Combine(dir, name)))
                {
                    return false;
                }
                // The display name is the file name without its extension, for example "Rock" for
                // "Rock.m3u".
                if (!LoadPlaylistFile(Path.Combine(dir, name), Path.GetFileNameWithoutExtension(name), play))
                {
                    return false;
                }
                // Recorded so LoadNextPlaylist can step on from this file.
                currentPlaylistFile = name;
                return true;
            }
        }

        /// <summary>
        /// Loads a playlist of the media library by its title.
        /// </summary>
        public bool LoadMLPlaylist(string name, bool play)
        {
            lock (pollLock)
            {
                // The title is resolved through playlists.xml; the result is null when no entry or
                // no file matches.
                string file = GetMLPlaylistFile(name);
                if (file == null || !LoadPlaylistFile(file, name, play))
                {
                    return false;
                }
                // A media library playlist is not in the folder list, so next and previous will
                // start from the folder's ends.
                currentPlaylistFile = null;
                return true;
            }
        }

        /// <summary>
        /// Plays the item of the current playlist with this title.
        /// </summary>
        public bool LoadPlaylistItem(string item)
        {
            lock (pollLock)
            {
                IntPtr hwnd = FindWinamp();
                if (hwnd == IntPtr.Zero)
                {
                    return false;
                }
                // Rereads the entries first, so the title lookup sees the list as it is now.
                RefreshNowPlaying(hwnd);
                // When titles repeat, the first entry with an equal title is chosen.
                int index = nowPlayingTitles.IndexOf(item);
                if (index < 0)
                {
                    return false;
                }
                // Sets the position, then presses play, which plays from that entry.
                Ipc(hwnd, index, IPC_SETPLAYLISTPOS);
                Command(hwnd, WINAMP_BUTTON2);
                Poll();
                return true;
            }
        }

        /// <summary>
        /// Loads the list last previewed and plays the item of it with this title.
        /// </summary>
        public bool LoadPreviewPlaylistAndItem(string item)
        {
            lock (pollLock)
            {
                bool loaded;
                switch (playlistPreviewSource)
                {
                    case PlaylistPreviewSource.MediaLibrary:
                        // Loaded without playing; LoadPlaylistItem then starts the chosen item.
                        loaded = LoadMLPlaylist(playlistPreviewName, false);
                        break;
                    case PlaylistPreviewSource.File:
                        loaded = LoadPlaylist(playlistPreviewName, false);
                        break;
                    default:
                        // Album, artist, genre and composer previews have no file behind them, so
                        // their tracks are written to a temporary M3U file and loaded from there.
                        List<TrackRecord> records = GetPreviewTrackRecords();
                        string tempPlaylist = Utility.GetTempM3uPlaylistName();
                        loaded = records.Count > 0 && Utility.WriteM3UFile(records, tempPlaylist) && LoadPlaylistFile(tempPlaylist, playlistPreviewName, false);
                        if (loaded)
                        {
                            currentPlaylistFile = null;
                        }
                        // item is replaced by the title returned for it from these records,
                        // because LoadPlaylistItem matches against the entry titles Winamp writes.
                        item = Utility.GetPlaylistTrackTitle(item, records);
                        break;
                }
                // Because of the short-circuit, the item is played only when the list loaded.
                return loaded && LoadPlaylistItem(item);
            }
        }

        private List<TrackRecord> GetPreviewTrackRecords()
        {
            // Reading LibraryTracks rereads the library first if its files changed.
            List<TrackRecord> tracks = LibraryTracks;
            switch (playlistPreviewSource)
            {
                case PlaylistPreviewSource.Album:
                    return Utility.GetTrackRecordsForAlbum(playlistPreviewName, tracks);
                case PlaylistPreviewSource.Artist:
                    return Utility.GetTrackRecordsForArtist(playlistPreviewName, tracks);
                case PlaylistPreviewSource.Genre:
                    return Utility.GetTrackRecordsForGenre(playlistPreviewName, tracks);
                default:
                    // Every other source reaches the composer lookup here, not only Composer.
                    return Utility.GetTrackRecordsForComposer(playlistPreviewName, tracks);
            }
        }

        public bool LoadMLPlaylistPreview(string name)
        {
            lock (pollLock)
            {
                string file = GetMLPlaylistFile(name);
                return file != null && SetPreview(Utility.GetMLPlaylistItems(file), PlaylistPreviewSource.MediaLibrary, name);
            }
        }

        public bool LoadFilePlaylistPreview(string name)
        {
            lock (pollLock)
            {
                string dir = getSettingDelegate("PlaylistDir");
                if (name == null || dir == null || !File.Exists(Path.Combine(dir, name)))
                {
                    return false;
                }
                // A PlaylistDir file is read with the same GetMLPlaylistItems call as a media
                // library playlist file.
                return SetPreview(Utility.GetMLPlaylistItems(Path.Combine(dir, name)), PlaylistPreviewSource.File, name);
            }
        }

        public bool LoadAlbumPlaylistPreview(string album)
        {
            lock (pollLock)
            {
                return SetPreview(Utility.GetTrackNamesForAlbum(album, LibraryTracks), PlaylistPreviewSource.Album, album);
            }
        }

        public bool LoadArtistPlaylistPreview(string artist)
        {
            lock (pollLock)
            {
                List<string> items = Utility.GetTrackNamesForArtist(artist, LibraryTracks);
                if (items.Count > 0)
                {
                    // The artist's album list is published only when the artist has tracks, so an
                    // unknown name leaves the previous album list in place.
                    UpdateSource(DataID.ARTIST_ALBUM_PREVIEW_SOURCE, LimitItems(Utility.GetAlbumNamesForArtist(artist, LibraryTracks)), true);
                }
                return SetPreview(items, PlaylistPreviewSource.Artist, artist);
            }
        }

        public bool LoadGenrePlaylistPreview(string genre)
        {
            lock (pollLock)
            {
                return SetPreview(Utility.GetTrackNamesForGenre(genre, LibraryTracks), PlaylistPreviewSource.Genre, genre);
            }
        }

        public bool LoadComposerPlaylistPreview(string composer)
        {
            lock (pollLock)
            {
                return SetPreview(Utility.GetTrackNamesForComposer(composer, LibraryTracks), PlaylistPreviewSource.Composer, composer);
            }
        }

        /// <summary>
        /// Library previews of a name with no tracks load nothing; a playlist preview may be empty.
        /// </summary>
        private bool SetPreview(List<string> items, PlaylistPreviewSource source, string name)
        {
            // Library previews are the ones built from track tags: album, artist, genre and
            // composer.
            bool fromLibrary = source != PlaylistPreviewSource.MediaLibrary && source != PlaylistPreviewSource.File;
            if (fromLibrary && items.Count == 0)
            {
                return false;
            }
            // The preview state changes only after the empty check, so a failed library preview
            // keeps the previous one loadable.
            playlistPreviewSource = source;
            playlistPreviewName = name;
            // Raised even when the list is unchanged, so a repeated preview still reaches its
            // listener.
            UpdateSource(DataID.PLAYLIST_PREVIEW_SOURCE, LimitItems(items), true);
            return true;
        }

        private bool LoadPlaylistFile(string file, string displayName, bool play)
        {
            IntPtr hwnd = FindWinamp();
            if (hwnd == IntPtr.Zero)
            {
                return false;
            }
            // Clearing the list stops playback. Marking the stop as requested keeps it from being
            // taken as the playlist finishing.
            stopRequested = true;
            Ipc(hwnd, 0, IPC_DELETE);
            PlayFile(hwnd, file);
            if (play)
            {
                Ipc(hwnd, 0, IPC_STARTPLAY);
            }
            // A null display name is stored as empty, which hides the "in ..." part of the
            // position text.
            currentPlaylistName = displayName ?? "";
            RefreshNowPlaying(hwnd);
            Poll();
            return true;
        }

        /// <summary>
        /// Loads the next (or previous) playlist file of the folder, wrapping at either end.
        /// </summary>
        private bool LoadNextPlaylist(bool forward)
        {
            List<string> files = GetPlaylistFiles();
            if (files.Count == 0)
            {
                return false;
            }
            // IndexOf gives -1 when the current list did not come from the folder or its file is
            // gone. Forward then starts at the first file and back at the last.
            int current = files.IndexOf(currentPlaylistFile);
            // With files [a, b, c]: from c, forward wraps to a because (2+1)%3 = 0; from a, back
            // wraps to c; from -1, back also gives c.
            int next = forward ? (current + 1) % files.Count : (current <= 0 ? files.Count - 1 : current - 1);
            return LoadPlaylist(files[next], true);
        }

        public void UpdateFilePlaylistsSource()
        {
            lock (pollLock)
            {
                // Published with always set, so a request gets the list even when it is unchanged.
                UpdateSource(DataID.PLAYLISTS, LimitItems(GetPlaylistFiles()), true);
            }
        }

        public void UpdatePlaylistItemsSource()
        {
            lock (pollLock)
            {
                IntPtr hwnd = FindWinamp();
                if (hwnd != IntPtr.Zero)
                {
                    RefreshNowPlaying(hwnd);
                }
                // Published with always set, so a request gets the titles even when they are
                // unchanged.
                UpdateSource(DataID.PLAYLIST_ITEM_SOURCE, LimitItems(nowPlayingTitles), true);
            }
        }

        private List<string> GetPlaylistFiles()
        {
            string dir = getSettingDelegate("PlaylistDir");
            if (dir == null || !Directory.Exists(dir))
            {
                return new List<string>();
            }
            // Takes only files directly in the folder, filtered by extension and sorted ignoring
            // case. The results are bare file names, the same form LoadPlaylist takes.
            return Directory.GetFiles(dir)
                .Where(f => PlaylistExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .Select(f => Path.GetFileName(f))
                .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Asks Winamp to write its playlist (Winamp.m3u in its folder) and reads the titles and files.
        /// </summary>
        private void RefreshNowPlaying(IntPtr hwnd)
        {
            // Winamp writes its current list to disk on this call, and the file is read right
            // after, so the order of these steps matters.
            Ipc(hwnd, 0, IPC_WRITEPLAYLIST);
            List<string> titles = new List<string>();
            List<string> paths = new List<string>();
            string file = Path.Combine(Path.GetDirectoryName(WinampPath), "Winamp.m3u");
            if (File.Exists(file))
            {
                string title = null;
                foreach (string line in File.ReadAllLines(file))
                {
                    // An #EXTINF line supplies the title for the next path line, taken as the text
                    // after its first comma. For example, "#EXTINF:215,Artist - Song" gives
                    // "Artist - Song".
                    if (line.StartsWith("#EXTINF") && line.Contains(","))
                    {
                        title = line.Substring(line.IndexOf(",") + 1);
                    }
                    else if (line.Trim().Length > 0 && !line.StartsWith("#"))
                    {
                        // A path with no #EXTINF before it is titled by its file name without
                        // extension. title is then cleared so it does not carry over to the next
                        // entry.
                        titles.Add(title ?? Path.GetFileNameWithoutExtension(line));
                        paths.Add(line.Trim());
                        title = null;
                    }
                }
            }
            // Both lists are replaced together so their indexes stay aligned; when the file is
            // missing, both become empty.
            nowPlayingTitles = titles;
            nowPlayingPaths = paths;
            UpdateSource(DataID.PLAYLIST_ITEM_SOURCE, LimitItems(titles));
        }

        private void PlayFile(IntPtr hwnd, string path)
        {
            // The path is copied to unmanaged memory as UTF-16 with a terminating null.
            IntPtr data = Marshal.StringToHGlobalUni(path);
            try
            {
                Win32.COPYDATASTRUCT cds = new Win32.COPYDATASTRUCT();
                cds.dwData = (IntPtr)IPC_PLAYFILEW;
                // The byte count includes the terminator: a 10-character path gives (10+1)*2 = 22.
                cds.cpData = (path.Length + 1) * 2;
                cds.lpData = data;
                SendMessage(hwnd, WM_COPYDATA, IntPtr.Zero, ref cds);
            }
            finally
            {
                // SendMessage returns only after Winamp has handled the message, so the buffer can
                // be freed here.
                Marshal.FreeHGlobal(data);
            }
        }

        /// <summary>
        /// Always returns a new list, so a stored source never shares a list with the field it came
        /// from. When LimitMenuItems is "true", the list is cut to MaxPlaylistItems entries, or 512
        /// when that setting is not a number.
        /// </summary>
        private List<string> LimitItems(List<string> items)
        {
            if (getSettingDelegate("LimitMenuItems") == "true")
            {
                int max;
                if (!int.TryParse(getSettingDelegate("MaxPlaylistItems"), out max))
                {
                    max = 512;
                }
                if (items.Count > max)
                {
                    return items.GetRange(0, Math.Max(0, max));
                }
            }
            return new List<string>(items);
        }

        #endregion

        #region Media library

        private static string MLDir
        {
            get
            {
                // The same folders MLDatabase reads from.
                string mlDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Winamp\Plugins\ml";
                // Looks in the roaming application data folder first, and falls back to the
                // Program Files install folder.
                if (!Directory.Exists(mlDir))
                {
                    mlDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\Winamp\Plugins\ml";
                }
                return mlDir;
            }
        }

        /// <summary>
        /// Each read first rereads the library if its files changed, so callers get a current
        /// cache.
        /// </summary>
        private List<TrackRecord> LibraryTracks
        {
            get
            {
                RefreshLibrary();
                return libraryTracks;
            }
        }

        /// <summary>
        /// Reads the library again when main.dat or main.idx changed and publishes the menu sources.
        /// </summary>
        private void RefreshLibrary()
        {
            string dat = MLDir + @"\main.dat", idx = MLDir + @"\main.idx";
            // The stamp joins main.dat's write time and size with main.idx's write time. When
            // main.dat is missing the stamp is empty, which still differs from the initial null,
            // so the library is read once.
            string stamp = File.Exists(dat) ? File.GetLastWriteTimeUtc(dat).Ticks + "/" + new FileInfo(dat).Length + "/" + File.GetLastWriteTimeUtc(idx).Ticks : "";
            if (stamp == libraryStamp)
            {
                return;
            }
            libraryStamp = stamp;
            libraryTracks = new MLDatabase(winampLogDelegate).GetTracks();
            // Each menu source is raised only when its sorted names differ from the last published
            // ones.
            UpdateSource(DataID.ALBUM_MENU_SOURCE, MenuNames(t => t.Album));
            UpdateSource(DataID.ARTIST_MENU_SOURCE, MenuNames(t => t.Artist));
            UpdateSource(DataID.GENRE_MENU_SOURCE, MenuNames(t => t.Genre));
            UpdateSource(DataID.COMPOSER_MENU_SOURCE, MenuNames(t => t.Composer));
        }

        private List<string> MenuNames(Func<TrackRecord, string> field)
        {
            // Null and blank names are dropped and duplicates removed. The limit is applied before
            // sorting, so with limiting on, the kept names are the first in library order, sorted
            // afterwards.
            List<string> names = LimitItems(libraryTracks.Select(field).Where(n => n != null && n.Trim().Length > 0).Distinct().ToList());
            names.Sort();
            return names;
        }

        private string GetMLPlaylistFile(string title)
        {
            string xmlFile = MLDir + @"\playlists.xml";
            if (title == null || !File.Exists(xmlFile))
            {
                return null;
            }
            try
            {
                XmlDocument doc = new XmlDocument();
                XmlReaderSettings settings = new XmlReaderSettings();
                // DTD declarations in playlists.xml are skipped rather than processed while
                // loading.
                settings.DtdProcessing = DtdProcessing.Ignore;
                using (XmlReader reader = XmlReader.Create(xmlFile, settings))
                {
                    doc.Load(reader);
                }
                foreach (XmlElement playlist in doc.GetElementsByTagName("playlist"))
                {
                    // Titles are compared exactly, and the first match decides, even when its file
                    // turns out to be missing.
                    if (playlist.GetAttribute("title") == title)
                    {
                        string file = playlist.GetAttribute("filename");
                        // A relative filename is taken as relative to MLDir.
                        file = Path.IsPathRooted(file) ? file : MLDir + @"\" + file;
                        return File.Exists(file) ? file : null;
                    }
                }
            }
            catch (Exception mssg)
            {
                winampLogDelegate("Media library playlists exception - " + mssg.Message, PluginLogCategory.Error);
            }
            return null;
        }

        #endregion

        #region Polling and data sources

        private static string WinampPathDefault
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\Winamp\winamp.exe"; }
        }

        /// <summary>
        /// The Winamp program: the "WinampPath" setting, else its usual install folder.
        /// </summary>
        private string WinampPath
        {
            // Falls back to the usual install path only when the setting returns null.
            get { return getSettingDelegate("WinampPath") ?? WinampPathDefault; }
        }

        private static IntPtr FindWinamp()
        {
            // Passing a null window name matches on class only; IntPtr.Zero means Winamp is not
            // running.
            return FindWindow(WinampWindowClass, null);
        }

        private static int Ipc(IntPtr hwnd, int data, int ipc)
        {
            // Converting through long truncates the reply, whereas an explicit IntPtr-to-int
            // conversion of a value outside the int range throws on 64-bit.
            return (int)(long)SendMessage(hwnd, WM_USER, (IntPtr)data, (IntPtr)ipc);
        }

        private static void Command(IntPtr hwnd, int id)
        {
            SendMessage(hwnd, WM_COMMAND, (IntPtr)id, IntPtr.Zero);
        }

        /// <summary>
        /// Polls first so values are current, then republishes the requested id even if it is
        /// unchanged. The two list sources are rebuilt from the folder and from Winamp's playlist;
        /// an id that is not in sources is only polled.
        /// </summary>
        public void RefreshDataSource(int dataID)
        {
            lock (pollLock)
            {
                Poll();
                if (dataID == DataID.PLAYLISTS)
                {
                    UpdateFilePlaylistsSource();
                }
                else if (dataID == DataID.PLAYLIST_ITEM_SOURCE)
                {
                    UpdatePlaylistItemsSource();
                }
                else if (sources.ContainsKey(dataID))
                {
                    RaiseSource(dataID, sources[dataID]);
                }
            }
        }

        private void OnPollTimerTick(object source, ElapsedEventArgs e)
        {
            lock (pollLock)
            {
                if (closed)
                {
                    return;
                }
                try
                {
                    // Errors are logged rather than thrown, so the timer is always restarted
                    // below.
                    Poll();
                }
                catch (Exception mssg)
                {
                    winampLogDelegate("Winamp poll exception - " + mssg.Message, PluginLogCategory.Error);
                }
                // Restarting inside the lock, after the closed check, means a closed controller
                // never restarts its timer.
                pollTimer.Start();
            }
        }

        /// <summary>
        /// Reads Winamp's state, the playlist folder and the media library, and raises what changed.
        /// </summary>
        private void Poll()
        {
            IntPtr hwnd = FindWinamp();
            bool open = hwnd != IntPtr.Zero;
            // Closing holds while the window still exists, and Opening holds while it does not;
            // otherwise the window decides. For example, after a quit, Closing stays until
            // FindWinamp returns zero and then becomes Closed.
            if (open && appState != ApplicationState.Closing)
            {
                appState = ApplicationState.Open;
            }
            else if (!open && appState != ApplicationState.Opening)
            {
                appState = ApplicationState.Closed;
            }
            UpdateSource(DataID.IS_APP_INSTALLED, File.Exists(WinampPath));
            UpdateSource(DataID.IS_APP_OPEN, open);
            UpdateSource(DataID.IS_APP_OPENING, appState == ApplicationState.Opening);
            UpdateSource(DataID.IS_APP_CLOSING, appState == ApplicationState.Closing);

            if (open)
            {
                PollPlayer(hwnd);
            }
            else if (playerState == PlayerState.Playing || playerState == PlayerState.Paused)
            {
                SetPlayerState(PlayerState.Stopped);
            }

            // These steps read only files, so they run whether or not Winamp is open.
            UpdateSource(DataID.PLAYLISTS, LimitItems(GetPlaylistFiles()));
            UpdateSource(DataID.MEDIA_LIB_PLAYLIST_SOURCE, LimitItems(Utility.GetMLPlaylistNames(MLDir + @"\")));
            RefreshLibrary();
        }

        private void PollPlayer(IntPtr hwnd)
        {
            int playing = Ipc(hwnd, 0, IPC_ISPLAYING);
            PlayerState state = playing == 1 ? PlayerState.Playing : playing == 3 ? PlayerState.Paused : PlayerState.Stopped;
            // IPC_GETOUTPUTTIME with 0 gives the position in milliseconds, which is turned into
            // seconds here. With 1, the reply is used as the track length in seconds and clamped
            // to 0 when negative.
            int position = Ipc(hwnd, 0, IPC_GETOUTPUTTIME) / 1000;
            int length = Math.Max(0, Ipc(hwnd, 1, IPC_GETOUTPUTTIME));
            int listPos = Ipc(hwnd, 0, IPC_GETLISTPOS);
            int listLength = Ipc(hwnd, 0, IPC_GETLISTLENGTH);
            int bitRate = Ipc(hwnd, 1, IPC_GETINFO);
            int volume = VolumeFromWinamp(Ipc(hwnd, IPC_QUERY, IPC_SETVOLUME));
            int balance = BalanceFromWinamp(Ipc(hwnd, IPC_QUERY, IPC_SETPANNING));
            string entryTitle = EntryTitle(hwnd);

            // The cached entries are reread when the list length changed, or when the entry at the
            // current position no longer has the title the window shows, which catches edits and
            // reorders.
            if (listLength != nowPlayingTitles.Count || (listPos < nowPlayingTitles.Count && nowPlayingTitles[listPos] != entryTitle))
            {
                RefreshNowPlaying(hwnd);
            }
            // Stored before SetPlayerState, which reads them to decide whether a stop came at the
            // last entry.
            lastListPos = listPos;
            lastListLength = listLength;
            SetPlayerState(state);
            if (state == PlayerState.Playing)
            {
                // Once playback is seen running, any pending stop request is dropped.
                stopRequested = false;
            }

            // The entry's title is "artist - title"; the library's tags win for a file it holds.
            int separator = entryTitle.IndexOf(" - ");
            string artistName = separator >= 0 ? entryTitle.Substring(0, separator) : "";
            string trackName = separator >= 0 ? entryTitle.Substring(separator + 3) : entryTitle;
            // The file path comes from the cached entries at the same index, or is null when the
            // position is past their end.
            string trackPath = listPos < nowPlayingPaths.Count ? nowPlayingPaths[listPos] : null;
            TrackRecord record = FindLibraryTrack(trackPath, trackName, artistName);
            if (record != null && !string.IsNullOrEmpty(record.Title))
            {
                trackName = record.Title;
                artistName = record.Artist ?? "";
            }

            UpdateSource(DataID.TRACK_NAME, trackName);
            UpdateSource(DataID.ARTIST_NAME, artistName);
            // The track comes first, as in "Song - Artist"; without an artist, only the track name
            // is shown.
            UpdateSource(DataID.TRACK_ARTIST_NAME, artistName.Length > 0 ? trackName + " - " + artistName : trackName);
            UpdateSource(DataID.ALBUM_NAME_SOURCE, record != null && record.Album != null ? record.Album : "");
            UpdateSource(DataID.TRACK_POS, FormatTime(position));
            // For example, 90 s into a 180 s track gives 50 percent and a remaining time of
            // "1:30".
            UpdateSource(DataID.TRACK_POS_PERCENT, length > 0 ? position * 100 / length : 0);
            UpdateSource(DataID.REMAINING_TRACK_TIME, FormatTime(Math.Max(0, length - position)));
            // listPos is zero-based, so position 2 of 10 in list "Rock" reads "3 of 10 in Rock";
            // an empty list gives "".
            UpdateSource(DataID.POSITION_IN_PLAYLIST_SOURCE, listLength == 0 ? "" : (listPos + 1) + " of " + listLength + (currentPlaylistName.Length > 0 ? " in " + currentPlaylistName : ""));
            UpdateSource(DataID.BIT_RATE_SOURCE, bitRate > 0 ? bitRate + " kbps" : "");
            UpdateSource(DataID.VOLUME, volume);
            UpdateSource(DataID.VOLUME_TEXT, volume + "%");
            UpdateSource(DataID.BALANCE_SOURCE, balance);
            // Art is looked up only when the file changes, not on every poll.
            if (trackPath != artTrackPath)
            {
                artTrackPath = trackPath;
                UpdateSource(DataID.ALBUM_ART_SOURCE, LoadAlbumArt(trackPath));
            }
        }

        /// <summary>
        /// Playback events follow the player's state; a stop this controller did not ask for on the
        /// playlist's last item is the end of the playlist.
        /// </summary>
        private void SetPlayerState(PlayerState state)
        {
            PlayerState old = playerState;
            playerState = state;
            // No event is raised when the state is unchanged, or when either side is Unknown, as
            // on the first poll.
            if (state == old || old == PlayerState.Unknown || state == PlayerState.Unknown)
            {
                return;
            }
            int eventID = EventID.PLAYBACK_STOPPED;
            if (state == PlayerState.Playing)
            {
                eventID = EventID.PLAYBACK_STARTED;
            }
            else if (state == PlayerState.Paused)
            {
                eventID = EventID.PLAYBACK_PAUSED;
            }
            else if (!stopRequested && lastListPos == lastListLength - 1)
            {
                eventID = EventID.PLAYBACK_FINISHED;
            }
            // Any state change uses up the request, so it covers one stop only.
            stopRequested = false;
            winampEventDelegate(new PluginEventArgs(eventID.ToString()));
        }

        /// <summary>
        /// The playlist entry the main window shows: its title is "N. entry - Winamp [Paused]".
        /// </summary>
        private static string EntryTitle(IntPtr hwnd)
        {
            StringBuilder text = new StringBuilder(512);
            GetWindowText(hwnd, text, text.Capacity);
            string title = text.ToString();
            // For example, "12. Artist - Song - Winamp [Paused]" loses " [Paused]", then " -
            // Winamp", then the number and ". ", leaving "Artist - Song".
            if (title.EndsWith("]") && title.LastIndexOf(" [") > 0)
            {
                title = title.Substring(0, title.LastIndexOf(" ["));
            }
            if (!title.EndsWith(" - Winamp"))
            {
                // A window title without the " - Winamp" suffix gives an empty entry title.
                return "";
            }
            title = title.Substring(0, title.Length - " - Winamp".Length);
            int dot = title.IndexOf(". ");
            // The prefix is removed only when every character before the first ". " is a digit, so
            // a title such as "Mr. X" is kept whole.
            if (dot > 0 && title.Substring(0, dot).All(char.IsDigit))
            {
                title = title.Substring(dot + 2);
            }
            return title;
        }

        private TrackRecord FindLibraryTrack(string path, string trackName, string artistName)
        {
            if (path != null)
            {
                // Paths are compared with backslashes turned into forward slashes and case
                // ignored.
                string key = path.Replace('\\', '/');
                TrackRecord byFile = libraryTracks.FirstOrDefault(t => t.FileName != null && string.Equals(t.FileName.Replace('\\', '/'), key, StringComparison.OrdinalIgnoreCase));
                if (byFile != null)
                {
                    return byFile;
                }
            }
            // As a fallback, matches exact title and artist, counting a missing library artist as
            // empty.
            return libraryTracks.FirstOrDefault(t => t.Title == trackName && (t.Artist ?? "") == artistName);
        }

        /// <summary>
        /// The cover image in the track's folder, else the default image.
        /// </summary>
        private Image LoadAlbumArt(string trackPath)
        {
            try
            {
                string dir = trackPath == null ? null : Path.GetDirectoryName(trackPath);
                string art = dir == null || !Directory.Exists(dir) ? null
                    : Directory.GetFiles(dir).FirstOrDefault(f => AlbumArtNames.Contains(Path.GetFileName(f).ToLowerInvariant()));
                if (art != null)
                {
                    using (Image image = Image.FromFile(art))
                    {
                        // The image is copied into a new Bitmap and the loaded one is disposed, so
                        // the file is not held open.
                        return new Bitmap(image);
                    }
                }
            }
            catch (Exception mssg)
            {
                winampLogDelegate("Album art exception - " + mssg.Message, PluginLogCategory.Warning);
            }
            // Errors and folders without art both give the shared default image.
            return defaultAlbumArt;
        }

        private static string FormatTime(int seconds)
        {
            // For example, 125 seconds gives "2:05".
            return (seconds / 60).ToString() + ":" + (seconds % 60).ToString("00");
        }

        private void UpdateSource(int dataID, object value, bool always = false)
        {
            object old;
            // A value counts as changed when its id is new, when two string lists differ in any
            // element or in order, or otherwise when Equals is false, so images compare by object.
            // The new value is stored either way.
            bool changed = !sources.TryGetValue(dataID, out old) || !(old is List<string> && value is List<string> ? ((List<string>)old).SequenceEqual((List<string>)value) : Equals(old, value));
            sources[dataID] = value;
            if (changed || always)
            {
                RaiseSource(dataID, value);
            }
        }

        private void RaiseSource(int dataID, object value)
        {
            DataSourceEventArgs e;
            if (value is bool)
            {
                e = new DataSourceEventArgs(dataID, (bool)value);
            }
            else if (value is int)
            {
                e = new DataSourceEventArgs(dataID, (int)value);
            }
            else if (value is string)
            {
                e = new DataSourceEventArgs(dataID, (string)value);
            }
            else if (value is Image)
            {
                e = new DataSourceEventArgs(dataID, (Image)value);
            }
            else
            {
                // Anything that is not a bool, int, string or Image is cast to a string list, the
                // only other type stored in sources.
                e = new DataSourceEventArgs(dataID, (List<string>)value);
            }
            winampDataEventDelegate(e);
        }

        #endregion
    }
}
