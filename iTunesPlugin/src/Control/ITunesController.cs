/*
 * Connects a remote-control host to a running iTunes instance through the iTunes COM API. It runs
 * numbered commands against the player, builds extended commands (load a playlist, preset a
 * volume) through dialogs, and publishes player state as data sources through the data event
 * delegate. State arrives two ways: COM event handlers fill the track fields when playback starts
 * or the volume changes, and a polling timer tick compares position, playlist and library counts
 * with cached values and starts background refreshes when they differ. Playlist, item and menu
 * lists are rebuilt into temporary lists on thread-pool threads and then swapped in whole. The
 * play and volume handlers, the playlist refresh and the tick's COM polling wait on
 * iTunesCOMCallsEnabled, and appState, which IsITunesRunning also rewrites, tracks Opening, Open,
 * Closing and Closed.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Timers;

using Vectir.ControlLib.Utility;
using Vectir.ControlLib.Controls;
using EvriNo;

using iTunesLib;
using iTunesPlugin.Commands;
using iTunesPlugin.DataSinkSource;

using Graphics = Vectir.ControlLib.Utility.Graphics;

namespace iTunesPlugin.Control
{
    public partial class ITunesController
    {
        // iTunes controller will raise the following event delegates
        public delegate void ITunesLogDelegate(string mssg, PluginLogCategory category);
        public delegate void ITunesEventDelegate(PluginEventArgs eventArgs);
        /// <summary>
        /// Callback that receives every DataSourceEventArgs this class publishes, from commands,
        /// refreshes, COM events and the polling tick, so it may be called from thread-pool and
        /// timer threads.
        /// </summary>
        public delegate void ITunesDataEventDelegate(DataSourceEventArgs eventArgs);

        /// <summary>
        /// Parameterless wrapper for the refresh and open methods, so they can be started with
        /// BeginInvoke on a thread-pool thread without blocking the caller.
        /// </summary>
        public delegate void InvokeMethodDelegate();
        
        public struct RECT
        {
            public int left, top, right, bottom;
        }

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowRect(IntPtr hWnd, ref RECT rect);

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool IsZoomed(IntPtr hwnd);

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool IsIconic(IntPtr hwnd);

        public const int WM_SYSCOMMAND = 0x0112;
        public const int SC_CLOSE = 0xF060;
        public const int SC_MINIMIZE = 0xF020;
        public const int SC_MAXIMIZE = 0xF030;
        public const int SC_RESTORE = 0xF120;

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool IsWindow(IntPtr hwnd);

        /// <summary>
        /// keybd_event injects a key press or release into the input stream, and the focused window
        /// receives it, which is why ToggleFullScreen brings iTunes to the foreground first.
        /// </summary>
        [DllImport("user32.dll")]
        static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);

        /// <summary>
        /// Virtual-key codes for keybd_event; passing KEYEVENTF_KEYUP as dwFlags turns a press into
        /// a release, while 0 means a press.
        /// </summary>
        public const int VK_MENU = 0x12; //alt keyboard event
        public const int VK_LCONTROL = 0xA2; //Left Control key code
        public const int VK_RETURN = 0xD;
        public const int VK_F = 0x46;
        public const int KEYEVENTF_KEYUP = 2;


        //signature for SendMessage
        [DllImport("User32.dll")]
        public static extern int
            SendMessage(int hWnd, // handle to destination window
                        int Msg, // message
                        int wParam, // first message parameter
                        [MarshalAs(UnmanagedType.LPStr)] string lParam); // second message parameter
        [DllImport("User32.dll")]
        public static extern int SendMessage(
            int hWnd,       // handle to destination window
            int Msg,        // message
            int wParam,     // first message parameter
            int lParam      // second message parameter
            );


        // delegates
        private ITunesLogDelegate itunesLogDelegate;
        private ITunesEventDelegate itunesEventDelegate;
        private ITunesDataEventDelegate itunesDataEventDelegate;
        /// <summary>
        /// Built once in the constructor and started with BeginInvoke from the public async
        /// methods, the COM enabled handler and the timer tick.
        /// </summary>
        private InvokeMethodDelegate menuRefreshMethodDelegate;
        private InvokeMethodDelegate playlistitemsRefreshMethodDelegate;
        private InvokeMethodDelegate playlistRefreshMethodDelegate;
        /// <summary>
        /// Recreated on every OPEN_ITUNES that actually starts an open.
        /// </summary>
        private InvokeMethodDelegate openITunesAsncMethodDelegate;
        /// <summary>
        /// Reads a host setting by key; every caller here treats null as "not set", and
        /// LimitMenuItems is only honoured when it equals the exact string "true".
        /// </summary>
        private EvriNo.GetSettingDelegate getSettingDelegate;


        // locals
        private iTunesApp app;
        /// <summary>
        /// Helper built with the log delegate; supplies the full playlist list, track and album
        /// names for previews, and creates the playlists that album, artist, genre and composer
        /// loads play.
        /// </summary>
        private iTunesLibrary iTunesLib;
        /// <summary>
        /// Every readable playlist name from the last refresh; the timer compares its count with a
        /// COM-derived count to decide whether to refresh again.
        /// </summary>
        private List<string> playlistNames = new List<string>();
        /// <summary>
        /// The prefix of playlistNames, capped by MaxPlaylistItems, that is actually published as
        /// PLAYER_PLAYLIST_SOURCE.
        /// </summary>
        private List<string> limitedPlaylistNames = new List<string>();
        private List<string> playlistItemNames = new List<string>();
        private List<string> albumNames = new List<string>();
        private List<string> artists = new List<string>();
        private List<string> composers = new List<string>();
        private List<string> genres = new List<string>();
        /// <summary>
        /// Together with playlistPreviewName and playlistPreviewSource, records the last preview so
        /// LoadPreviewPlaylistAndItem can rebuild the same playlist before playing an item from it.
        /// </summary>
        private List<string> playlistPreviewItems = new List<string>();
        private List<string> artistAlbumPreviewItems = new List<string>();
        private string trackName;
        private string artistName;
        private string trackPosMMSS;
        private string remainingTrackTime;
        private string currentPlaylistName;
        private string albumName;
        private string trackPosInPlaylist;
        private string bitRate;
        private string playlistPreviewName;
        private PlaylistPreviewSource playlistPreviewSource;
        private System.Timers.Timer playerStatusTimer;
        /// <summary>
        /// Last PlayerPosition in whole seconds written by UpdateTrackPos; the tick only recomputes
        /// the position strings when the live position differs from it.
        /// </summary>
        private int trackTime;
        private int trackPosPercent;
        private int volume;
        /// <summary>
        /// Library track count seen by the last tick; it starts at 0, so the first tick that sees a
        /// non-empty library starts a menu refresh.
        /// </summary>
        private int libraryPlaylistLength;
        private Image albumArtImage;
        /// <summary>
        /// Track count of the current playlist recorded by the last item refresh; the tick compares
        /// it with the live count to notice tracks being added or removed.
        /// </summary>
        private int playlistItemCount;
        // boolean flags
        private bool refreshingDataSources;
        private bool closingTunesDlg;
        /// <summary>
        /// When true, the next timer tick closes the controller as if iTunes had exited.
        /// </summary>
        private bool shutdownRequest;
        /// <summary>
        /// Set and cleared by the COM enabled and disabled handlers, and cleared when the tick
        /// closes the controller; while false the play, volume and playlist code paths return
        /// without touching COM.
        /// </summary>
        private bool iTunesCOMCallsEnabled;
        // object locks
        private readonly Object PlaylistItemsLock = new Object();
        /// <summary>
        /// Taken with Monitor.TryEnter, so a refresh that arrives while another of the same kind
        /// runs returns at once without publishing anything.
        /// </summary>
        private readonly Object PlaylistsLock = new Object();
        // plugin status
        private bool iTunesInstalled;
        private bool iTunesClosing;
        // iTunes application state
        private ApplicationState appState;
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="logDlgt">Delegate to call when ready to log information</param>
        /// <param name="eventDlgt">Delegate to call on plugin state changes</param>
        /// <param name="dataEventDlgt">Delegate to call when ready to update a data source</param>
        /// <param name="getSettingDlgt">Delegate to call to retrieve Vectir plugin settings</param>
        public ITunesController(ITunesLogDelegate logDlgt, ITunesEventDelegate eventDlgt, ITunesDataEventDelegate dataEventDlgt, 
                                EvriNo.GetSettingDelegate getSettingDlgt)
        {
            itunesLogDelegate = logDlgt;
            itunesEventDelegate = eventDlgt;
            itunesDataEventDelegate = dataEventDlgt;
            getSettingDelegate = getSettingDlgt;

            menuRefreshMethodDelegate = new InvokeMethodDelegate(this.RefreshMenuSources);
            playlistitemsRefreshMethodDelegate = new InvokeMethodDelegate(this.RefreshITunesPlaylistItemsSource);
            playlistRefreshMethodDelegate = new InvokeMethodDelegate(this.RefreshITunesPlaylistSource);

            // Created before the install check so it exists even when iTunes is not installed.
            iTunesLib = new iTunesLibrary(itunesLogDelegate);
                        
            // Runs the external detector and waits for it to exit, so construction blocks on that
            // process; the answer is cached for IS_APP_INSTALLED and never re-checked.
            iTunesInstalled = GetInstallDirectory(itunesLogDelegate) != null;

            InitDataFields();
        }
        /// <summary>
        /// initialize all the flags to default values
        /// </summary>
        private void InitDataFields()
        {            
            // This assignment overrides whatever IsITunesRunning left in appState, so a reset
            // drops an Opening or Closing state to Open or Closed from the process list alone.
            appState = IsITunesRunning()?ApplicationState.Open:ApplicationState.Closed;
            iTunesClosing = false;
            artistName = "";
            trackName = "";
            // UpdateTrackPos formats times as "m:ss", for example "0:00", so these "00:00"
            // defaults never match its output and the first update after a reset is always
            // published.
            trackPosMMSS = "00:00";
            remainingTrackTime = "00:00";
            currentPlaylistName = "";
            albumName = "";
            trackPosInPlaylist = "";
            bitRate = "";
            playlistNames.Clear();
            limitedPlaylistNames.Clear();
            playlistItemNames.Clear();
            albumNames.Clear();
            artists.Clear();
            genres.Clear();
            trackTime = 0;
            trackPosPercent = 0;
            volume = 0;
            // Puts the embedded default cover back, so ALBUM_ART_SOURCE never serves the art of a
            // track from before the reset.
            LoadDefaultAlbumArt();
            // Zeroed counts make the next tick see a difference for any non-empty playlist or
            // library, which starts item and menu refreshes.
            playlistItemCount = 0;
            libraryPlaylistLength = 0;
            refreshingDataSources = false;
            closingTunesDlg = false;
        }
        /// <summary>
        /// Close the controller
        /// </summary>
        public void CloseController()
        {
            shutdownRequest = false;

            itunesLogDelegate("Closing iTunes controller", PluginLogCategory.General);                      

            //stop the polling player timer
            if (playerStatusTimer != null)
            {
                // Stopped and unhooked so no further tick runs against the cleared fields; the
                // timer reference is then dropped, so polling only resumes once a new timer is
                // created.
                playerStatusTimer.Stop();
                playerStatusTimer.Elapsed -= OnPlayerStatusTimerTick;
            }
            playerStatusTimer = null;

            // Besides clearing the cached values, this re-reads appState from the process list.
            InitDataFields();

            // Drops the COM application object; command paths go through CheckiTunesApp before
            // using app again.
            app = null;

            GC.Collect();

            shutdownRequest = false;
        }
        /// <summary>
        /// Run the indicated command
        /// </summary>
        public Boolean RunStandardCommand(Int32 commandID)
        {
            // Stays true unless the ID has no case, CheckiTunesApp returns false, or a COM call
            // throws.
            Boolean result = true;

            // commands that don't require a connection to iTunes
            if (commandID == CommandID.OPEN_ITUNES)
            {
                // OPEN_ITUNES is handled before any connection check and always returns true; the
                // open only starts when the state is neither Opening nor Open and no iTunes
                // process exists.
                if ((appState != ApplicationState.Opening) && (appState != ApplicationState.Open))
                {
                    if (IsITunesRunning() == false)
                    {
                        // Set before the background call so repeated OPEN_ITUNES commands are
                        // ignored and IsITunesRunning leaves the state alone until
                        // OpenITunesAsyncMethod sets Open or Closed.
                        appState = ApplicationState.Opening;

                        openITunesAsncMethodDelegate = new InvokeMethodDelegate(this.OpenITunesAsyncMethod);
                        // Runs OpenITunesAsyncMethod on a thread-pool thread with no callback, so
                        // the caller returns while the connection is being made.
                        openITunesAsncMethodDelegate.BeginInvoke(null, null);
                    }
                }

                return true;
            }
                     
            // all other commands require that iTunes is running
            if (CheckiTunesApp())
            {
                try
                {
                    switch (commandID)
                    {
                        // general iTunes commands
                        case CommandID.CLOSE_ITUNES:
                            // The state is not changed here; it moves to Closing through
                            // app_OnQuittingEvent and to Closed once IsITunesRunning finds no
                            // process.
                            app.Quit();
                            app = null;
                            break;
                        case CommandID.MUTE:
                            app.Mute = !app.Mute;
                            break;
                        case CommandID.TOGGLE_REPEAT:
                            ToggleRepeat();
                            break;
                        case CommandID.TOGGLE_SHUFFLE:
                            ToggleShuffle();
                            break;
                        case CommandID.PLAY_PAUSE:
                            app.PlayPause();
                            break;
                        case CommandID.PLAY:
                            app.Play();
                            break;
                        case CommandID.PAUSE:
                            app.Pause();
                            break;
                        case CommandID.STOP:
                            app.Stop();
                            break;
                        case CommandID.NEXT_TRACK:
                            app.NextTrack();
                            break;
                        case CommandID.PREVIOUS_TRACK:
                            app.PreviousTrack();
                            break;
                        case CommandID.FWD_10S:
                            // PlayerPosition is in seconds, the unit UpdateTrackPos divides by 60,
                            // so these two cases jump 10 seconds forward or back.
                            app.PlayerPosition = app.PlayerPosition + 10;
                            break;
                        case CommandID.BACK_10S:
                            app.PlayerPosition = app.PlayerPosition - 10;
                            break;
                        case CommandID.PREVIOUS_PLAYLIST:
                            LoadPreviousPlaylist();
                            break;
                        case CommandID.NEXT_PLAYLIST:
                            LoadNextPlaylist();
                            break;
                        case CommandID.WINDOW_MIN_RESTORE:
                            app.BrowserWindow.Minimized = !app.BrowserWindow.Minimized;
                            break;
                        case CommandID.WINDOW_MAX_RESTORE:
                            app.BrowserWindow.Maximized = !app.BrowserWindow.Maximized;
                            break;                        
                        case CommandID.FULL_SCREEN_ON_OFF:
                            // Full screen is reached by sending a keystroke to the iTunes window
                            // rather than through COM.
                            ToggleFullScreen();
                            break;
                        case CommandID.VOLUME_UP:
                            AdjustVolume(true);
                            break;
                        case CommandID.VOLUME_DOWN:
                            AdjustVolume(false);
                            break;

                        default:
                            // Unrecognised IDs report false.
                            result = false;
                            break;
                    }
                }
                catch (Exception mssg)
                {
                    // Any COM exception from the chosen case is logged and reported as false
                    // instead of reaching the caller.
                    result = false;
                    itunesLogDelegate("Exception running iTunes command - " + mssg.Message, PluginLogCategory.General);
                }
            }
            else
            {
                result = false;
            }

            return result;
        }
        /// <summary>
        /// Run the indicated Extended Command
        /// </summary>
        public Boolean RunExtendedCommand(Int32 commandID, List<CommandPayload> payload)
        {
            Boolean result = true;

            if (CheckiTunesApp())
            {
                try
                {
                    switch (commandID)
                    {
                        case CommandID.LOAD_PLAYLIST:
                            // The playlist name is the first payload item's StringData, as built
                            // by GetLoadPlaylistCommand; a null or empty payload does nothing.
                            if (payload != null)
                            {
                                if (payload.Count > 0)
                                {
                                    LoadITunesPlaylist(payload[0].StringData);
                                }
                            }

                            break;
                        case CommandID.PRESET_VOLUME:
                            if (payload != null)
                            {
                                if (payload.Count > 0)
                                {
                                    // IntegerData was set from PresetVolumeDialog by
                                    // GetPresetVolumeCommand and goes straight to SetVolume.
                                    SetVolume(payload[0].IntegerData);
                                }
                            }

                            break;
                    }
                }
                catch (Exception mssg)
                {
                    result = false;
                    itunesLogDelegate("Exception running iTunes command - " + mssg.Message, PluginLogCategory.General);
                }
            }

            return result;
        }
        /// <summary>
        /// Runs on a thread-pool thread started by OPEN_ITUNES; the return of CheckiTunesApp alone
        /// decides whether Opening ends as Open or Closed.
        /// </summary>
        private void OpenITunesAsyncMethod()
        {
            itunesLogDelegate("Opening iTunes", PluginLogCategory.General);            
            
            bool iTunesConnected = CheckiTunesApp();

            if (iTunesConnected)
            {
                appState = ApplicationState.Open;
            }
            else
            {
                appState = ApplicationState.Closed;
            }
        }
        /// <summary>
        /// Creates a new command by showing the matching dialog with nothing preselected; returns
        /// null for other IDs or when the dialog is cancelled.
        /// </summary>
        public ExtendedCommand GetExtendedCommand(int commandID)
        {
            ExtendedCommand result = null;

            if (commandID == CommandID.PRESET_VOLUME)
            {
                result = GetPresetVolumeCommand(null);
            }
            else if (commandID == CommandID.LOAD_PLAYLIST)
            {
                result = GetLoadPlaylistCommand(null);
            }

            return result;
        }
        /// <summary>
        /// Edit an existing command
        /// </summary>
        public ExtendedCommand EditExtendedCommand(Int32 commandID, ExtendedCommand existingCommand)
        {
            ExtendedCommand result = null;

            if (commandID == CommandID.PRESET_VOLUME)
            {
                result = GetPresetVolumeCommand(existingCommand);
            }
            else if (commandID == CommandID.LOAD_PLAYLIST)
            {                
                result = GetLoadPlaylistCommand(existingCommand);
            }

            return result;
        }
        private ExtendedCommand GetLoadPlaylistCommand(ExtendedCommand existingCommand)
        {
            ExtendedCommand result = null;
            List<CommandPayload> payload = null;

            // The dialog needs the playlist list from iTunes, so when no process runs the user is
            // warned first and only on OK is the connection attempted under a wait cursor.
            if (IsITunesRunning() == false)
            {
                string notice = "Vectir is about to open iTunes and read playlist information. There may be a delay of a few seconds.";
                if (VectirMessageBoxes.ShowWarningOkCancel(notice) == System.Windows.MessageBoxResult.OK)
                {
                    System.Windows.Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Wait;
                    CheckiTunesApp();
                    System.Windows.Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Wait;
                }
            }

            if (CheckiTunesApp())
            {
                List<IITPlaylist> fullList = iTunesLib.GetPlaylists();
                List<string> names = new List<string>();
                // Names are read one at a time so a playlist whose name read throws is logged and
                // left out instead of aborting the whole list.
                foreach (IITPlaylist playlist in fullList)
                {
                    try
                    {
                        names.Add(playlist.Name);
                    }
                    catch (Exception mssg)
                    {
                        itunesLogDelegate("Playlist name exception - " + mssg.Message, PluginLogCategory.General);
                    }
                }

                SelectItemDialog dlg = new SelectItemDialog(names);
                dlg.Title = "Select iTunes Playlist";
                dlg.Message = "Select the playlist that the command should load.";
                // The stored playlist is preselected only if a playlist with exactly that name
                // still exists; Payload[0] relies on the single-item payload built below.
                if (existingCommand != null)
                {
                    if (names.Contains(existingCommand.Payload[0].StringData))
                    {
                        dlg.SelectedItem = existingCommand.Payload[0].StringData;
                    }
                }

                // The cursor is reset before ShowDialog because the dialog is modal; it is reset
                // again on the way out for the paths that skip this block.
                System.Windows.Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;

                if (dlg.ShowDialog() == true)
                {
                    // Builds a one-item payload holding the chosen name, so RunExtendedCommand
                    // reads it back from index 0; the display name becomes for example "playlist -
                    // Road Trip".
                    result = new ExtendedCommand();
                    payload = new List<CommandPayload>(1);

                    CommandPayload playlist = new CommandPayload();
                    playlist.StringData = dlg.SelectedItem;
                    payload.Insert(0, playlist);

                    result.Payload = payload;
                    result.Name = "playlist - " + playlist.StringData;

                    // Marks the result as a replacement for the edited command rather than a new
                    // one.
                    if (existingCommand != null)
                    {
                        result.CommandUpdated = true;
                    }
                }
            }

            System.Windows.Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;

            return result;
        }
        private ExtendedCommand GetPresetVolumeCommand(ExtendedCommand existingCommand)
        {
            ExtendedCommand result = null;
            List<CommandPayload> payload = null;

            PresetVolumeDialog dlg = new PresetVolumeDialog();
            dlg.Title = "iTunes Preset Volume";

            // Prefills the dialog only when the edited command carries at least one payload item.
            if (existingCommand != null)
            {
                if (existingCommand.Payload != null)
                {
                    if (existingCommand.Payload.Count > 0)
                    {
                        dlg.Volume = existingCommand.Payload[0].IntegerData;
                    }
                }
            }

            if (dlg.ShowDialog() == true)
            {
                // The display name shows the chosen level, for example "Preset volume - 40%", and
                // the value travels as the first payload item's IntegerData.
                result = new ExtendedCommand();
                payload = new List<CommandPayload>(1);

                CommandPayload volume = new CommandPayload();
                volume.IntegerData = dlg.Volume;
                payload.Insert(0, volume);

                result.Payload = payload;
                result.Name = "Preset volume - " + dlg.Volume.ToString() + "%";

                if (existingCommand != null)
                {
                    result.CommandUpdated = true;
                }
            }

            return result;
        }
        /// <summary>
        /// Refresh the indicated data source
        /// </summary>
        public void RefreshDataSource(Int32 dataID)
        {
            // Raised for the length of this call and lowered at the end.
            refreshingDataSources = true;

            //since data sources are being refreshed, call CheckiTunesApp to refresh the running tunes state
            if ((appState != ApplicationState.Opening) && IsITunesRunning())
            {
                // Skipped while Opening, when OpenITunesAsyncMethod is already calling
                // CheckiTunesApp on another thread.
                CheckiTunesApp();
            }
            
            DataSourceEventArgs eventArgs = null;
            string trackAndArtist = null;

            switch (dataID)
            {
                case DataID.ACTIVE_PLAYLIST_NAME_SOURCE:
                    eventArgs = new DataSourceEventArgs(DataID.ACTIVE_PLAYLIST_NAME_SOURCE, currentPlaylistName);
                    break;
                case DataID.ARTIST_NAME_SOURCE:
                    eventArgs = new DataSourceEventArgs(DataID.ARTIST_NAME_SOURCE, artistName);
                    break;
                case DataID.PLAYER_PLAYLIST_SOURCE:
                    // Runs synchronously and publishes its own result, so eventArgs stays null
                    // here and nothing is sent twice.
                    RefreshITunesPlaylistSource();
                    break;
                case DataID.PLAYLIST_ITEMS_SOURCE:
                    // Runs on a thread-pool thread and publishes when done, so this call returns
                    // before the items are ready.
                    playlistitemsRefreshMethodDelegate.BeginInvoke(null, null);
                    break;                    
                case DataID.TRACK_ARTIST_NAME_SOURCE:
                    // Joins the cached fields, for example "Song - Artist", or just "Song" when
                    // the artist name is empty.
                    trackAndArtist = trackName;
                    if (artistName.Length > 0)
                    {
                        trackAndArtist += " - " + artistName;
                    }
                    eventArgs = new DataSourceEventArgs(DataID.TRACK_ARTIST_NAME_SOURCE, trackAndArtist);
                    break;
                case DataID.TRACK_NAME_SOURCE:
                    eventArgs = new DataSourceEventArgs(DataID.TRACK_NAME_SOURCE, trackName);
                    break;
                case DataID.TRACK_POS_MMSS_SOURCE:
                    eventArgs = new DataSourceEventArgs(DataID.TRACK_POS_MMSS_SOURCE, trackPosMMSS);
                    break;
                case DataID.TRACK_POS_PERCENT_SOURCE:
                    eventArgs = new DataSourceEventArgs(DataID.TRACK_POS_PERCENT_SOURCE, trackPosPercent);
                    break;
                case DataID.REMAINING_TRACK_TIME:
                    eventArgs = new DataSourceEventArgs(DataID.REMAINING_TRACK_TIME, remainingTrackTime);
                    break;
                case DataID.VOLUME_SOURCE:
                    eventArgs = new DataSourceEventArgs(DataID.VOLUME_SOURCE, volume);
                    break;
                case DataID.VOLUME_TEXT:
                    // Text form of the same volume, for example 40 becomes "40%".
                    eventArgs = new DataSourceEventArgs(DataID.VOLUME_TEXT, volume.ToString() + "%");
                    break;
                case DataID.ALBUM_ART_SOURCE:
                    eventArgs = new DataSourceEventArgs(DataID.ALBUM_ART_SOURCE, albumArtImage);
                    break;
                case DataID.ALBUM_NAME_SOURCE:
                    eventArgs = new DataSourceEventArgs(DataID.ALBUM_NAME_SOURCE, albumName);
                    break;
                case DataID.POSITION_IN_PLAYLIST_SOURCE:
                    eventArgs = new DataSourceEventArgs(DataID.POSITION_IN_PLAYLIST_SOURCE, trackPosInPlaylist);
                    break;
                case DataID.BIT_RATE_SOURCE:
                    eventArgs = new DataSourceEventArgs(DataID.BIT_RATE_SOURCE, bitRate);
                    break;
                case DataID.ALBUM_MENU_SOURCE:
                    eventArgs = new DataSourceEventArgs(DataID.ALBUM_MENU_SOURCE, albumNames);
                    break;
                case DataID.ARTIST_MENU_SOURCE:
                    eventArgs = new DataSourceEventArgs(DataID.ARTIST_MENU_SOURCE, artists);
                    break;
                case DataID.COMPOSER_MENU_SOURCE:
                    eventArgs = new DataSourceEventArgs(DataID.COMPOSER_MENU_SOURCE, composers);
                    break;
                case DataID.GENRE_MENU_SOURCE:
                    eventArgs = new DataSourceEventArgs(DataID.GENRE_MENU_SOURCE, genres);
                    break;
                case DataID.IS_APP_INSTALLED:
                    eventArgs = new DataSourceEventArgs(DataID.IS_APP_INSTALLED, iTunesInstalled);
                    break;
                case DataID.IS_APP_OPEN:
                    // Re-queries the process list instead of reading appState, and that query also
                    // updates appState.
                    eventArgs = new DataSourceEventArgs(DataID.IS_APP_OPEN, IsITunesRunning());
                    break;
                case DataID.IS_APP_OPENING:
                    eventArgs = new DataSourceEventArgs(DataID.IS_APP_OPENING, appState == ApplicationState.Opening);
                    break;
                case DataID.IS_APP_CLOSING:
                    eventArgs = new DataSourceEventArgs(DataID.IS_APP_CLOSING, appState == ApplicationState.Closing);
                    break;
                case DataID.APP_NAME:
                    eventArgs = new DataSourceEventArgs(DataID.APP_NAME, "iTunes");
                    break;
            }

            // Null when the ID publishes itself or has no case here, so nothing is sent for those.
            if (eventArgs != null)
            {
                itunesDataEventDelegate(eventArgs);
            }

            refreshingDataSources = false;
        }
        /// <summary>
        /// Adjust the volume up or down
        /// </summary>
        private void AdjustVolume(Boolean volumeUp)
        {
            // Defaults to 2 when the VolumeStepSize setting is absent.
            int volumeStepSize = 2;

            string strValue = getSettingDelegate("VolumeStepSize");
            if (strValue != null)
            {
                volumeStepSize = int.Parse(strValue);
            }

            try
            {
                if (volumeUp)
                {
                    // Clamps at the top: with step 2, volume 97 becomes 99, while 98 or 99 becomes
                    // 100 because they are not below 98.
                    if (app.SoundVolume < (100 - volumeStepSize))
                    {
                        app.SoundVolume = app.SoundVolume + volumeStepSize;
                    }
                    else
                    {
                        app.SoundVolume = 100;
                    }
                }
                else
                {
                    // Clamps at the bottom: with step 2, volume 3 becomes 1, while 2 or less
                    // becomes 0.
                    if (app.SoundVolume > volumeStepSize)
                    {
                        app.SoundVolume = app.SoundVolume - volumeStepSize;
                    }
                    else
                    {
                        app.SoundVolume = 0;
                    }
                }
            }
            catch (Exception e) //ignore while iTunes is closing
            {                
            }
        }
        /// <summary>
        /// Set the volume to the indicated value
        /// </summary>
        public Boolean SetVolume(Int32 value)
        {
            Boolean result = false;

            try
            {
                 // The value is passed through without clamping; any exception from the COM setter
                 // gives false.
                 app.SoundVolume = value;
                 result = true;
            }
            catch (Exception e)
            {
                result = false;
            }

            return result;
        }
        private void ToggleShuffle()
        {
            try
            {
                // Flips shuffle on whichever playlist iTunes reports as current; with none,
                // nothing happens.
                if (app.CurrentPlaylist != null)
                {
                    app.CurrentPlaylist.Shuffle = !app.CurrentPlaylist.Shuffle;
                }
            }
            catch (Exception mssg)
            {
                itunesLogDelegate("CurrentPlaylist exception - " + mssg.Message, PluginLogCategory.General);                
            }
        }
        private void ToggleRepeat()
        {
            try
            {
                if (app.CurrentPlaylist != null)
                {
                    // Cycles Off to One to All and back to Off; any other mode, including Unknown,
                    // goes to Off.
                    if (app.CurrentPlaylist.SongRepeat == ITPlaylistRepeatMode.ITPlaylistRepeatModeOff)
                    {
                        app.CurrentPlaylist.SongRepeat = ITPlaylistRepeatMode.ITPlaylistRepeatModeOne;
                    }
                    else if (app.CurrentPlaylist.SongRepeat == ITPlaylistRepeatMode.ITPlaylistRepeatModeOne)
                    {
                        app.CurrentPlaylist.SongRepeat = ITPlaylistRepeatMode.ITPlaylistRepeatModeAll;
                    }
                    else //ITPlaylistRepeatModeAll or ITPlaylistRepeatModeUnknown
                    {
                        app.CurrentPlaylist.SongRepeat = ITPlaylistRepeatMode.ITPlaylistRepeatModeOff;
                    }
                }
            }
            catch (Exception mssg)
            {
                itunesLogDelegate("CurrentPlaylist exception - " + mssg.Message, PluginLogCategory.General);
            }
        }
        private void ToggleFullScreen()
        {
            IntPtr window = IntPtr.Zero;
            
            //Get a handle to the iTunes application.
            Process[] iTunesProcesses = Process.GetProcessesByName("iTunes");

            // Only the first process named iTunes is used; if it has no main window the handle is
            // IntPtr.Zero and no keys are sent.
            if (iTunesProcesses.Length > 0)
            {
                window = iTunesProcesses[0].MainWindowHandle;
            }

            if (window != IntPtr.Zero)
            {
                // Focus first, then press Ctrl, press F, release F, release Ctrl, so iTunes
                // receives a Ctrl+F chord and the modifier is not left held down.
                SetForegroundWindow(window);
                keybd_event(VK_LCONTROL, 0, 0, UIntPtr.Zero);
                keybd_event(VK_F, 0, 0, UIntPtr.Zero);
                keybd_event(VK_F, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
                keybd_event(VK_LCONTROL, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
            }
        }
        public void RefreshITunesPlaylistSource()
        {
            // Returns without publishing while COM calls are disabled; app_OnCOMCallsEnabledEvent
            // starts this refresh again once they are allowed.
            if (!iTunesCOMCallsEnabled)
            {
                return;
            }

            // A second caller that arrives during a refresh returns immediately without
            // publishing.
            if (Monitor.TryEnter(PlaylistsLock))
            {
                if (app != null)
                {
                    try
                    {
                        if (app.LibraryPlaylist != null)
                        {
                            List<string> tempPlaylistNames = new List<string>();
                            List<IITPlaylist> fullList = iTunesLib.GetPlaylists();
                            foreach (IITPlaylist playlist in fullList)
                            {
                                try
                                {
                                    tempPlaylistNames.Add(playlist.Name);
                                }
                                catch (Exception mssg)
                                {
                                    itunesLogDelegate("Playlist name exception - " + mssg.Message, PluginLogCategory.General);
                                }
                            }
                            // The list is built in a temporary and swapped in whole, so readers on
                            // other threads never see a half-filled list.
                            playlistNames = tempPlaylistNames;

                            // Effectively unlimited unless LimitMenuItems is "true"; then
                            // MaxPlaylistItems applies, and a value that fails to parse leaves the
                            // limit at 0 because TryParse writes 0 on failure.
                            int maxPlaylistItems = 99999;
                            if (getSettingDelegate("LimitMenuItems") == "true")
                            {
                                string strValue = getSettingDelegate("MaxPlaylistItems");
                                if (strValue != null)
                                {
                                    int.TryParse(strValue, out maxPlaylistItems);
                                }
                            }

                            // Caps the limit at the list size so GetRange stays in range: with 30
                            // playlists and a limit of 25 the first 25 are kept, and with 10
                            // playlists GetRange takes all 10.
                            if (playlistNames.Count < maxPlaylistItems)
                            {
                                maxPlaylistItems = playlistNames.Count;
                            }

                            limitedPlaylistNames = playlistNames.GetRange(0, maxPlaylistItems);
                        }
                    }
                    catch (Exception mssg)
                    {
                        itunesLogDelegate("Error in RefreshITunesPlaylistSource - " + mssg.Message, PluginLogCategory.General);
                    }
                }

                // Published even when app is null or the read failed, in which case the previous
                // limited list is sent again.
                DataSourceEventArgs e = new DataSourceEventArgs(DataID.PLAYER_PLAYLIST_SOURCE, limitedPlaylistNames);
                itunesDataEventDelegate(e);

                Monitor.Exit(PlaylistsLock);
            }
        }
        /// <summary>
        /// Completion callback for the playlist refresh started by app_OnCOMCallsEnabledEvent; it
        /// chains an item refresh, so playlists are read before items.
        /// </summary>
        private void OnRefreshITunesPlaylistSourceComplete(IAsyncResult result)
        {
            itunesLogDelegate("Playlist source updated", PluginLogCategory.General);

            playlistitemsRefreshMethodDelegate.BeginInvoke(null, null);            
        }
        /// <summary>
        /// These three methods only queue their refresh on a thread-pool thread and return; results
        /// arrive later through the data event delegate.
        /// </summary>
        public void RefreshPlaylistsAsync()
        {
            playlistRefreshMethodDelegate.BeginInvoke(null, null);  
        }
        public void RefreshPlaylistItemsAsync()
        {            
            playlistitemsRefreshMethodDelegate.BeginInvoke(null, null);                                      
        }
        public void RefreshMenusAsync()
        {
            menuRefreshMethodDelegate.BeginInvoke(null, null);
        }
        private void RefreshMenuSources()
        {
            if (app != null)
            {
                try
                {
                    if (app.LibraryPlaylist != null)
                    {
                        List<string> tempAlbumNames = new List<string>();
                        List<string> tempArtists = new List<string>();
                        List<string> tempComposers = new List<string>();
                        List<string> tempGenres = new List<string>();

                        // Same limit rule as the playlist list, applied separately to each of the
                        // four menus.
                        int maxPlaylistItems = 99999;
                        if (getSettingDelegate("LimitMenuItems") == "true")
                        {
                            string strValue = getSettingDelegate("MaxPlaylistItems");
                            if (strValue != null)
                            {
                                int.TryParse(strValue, out maxPlaylistItems);
                            }
                        }

                        int nAlbums = 0, nArtists = 0, nComposers = 0, nGenres = 0;

                        // One pass over the library tracks fills all four menus; an empty library
                        // only logs a hint, and the empty lists still replace the old ones.
                        IITTrackCollection tracks = app.LibraryPlaylist.Tracks;
                        if (tracks.Count == 0)
                        {
                            itunesLogDelegate("iTunes returned 0 tracks for the library playlist. You may need to restart iTunes.", PluginLogCategory.General);
                        }

                        foreach (IITTrack track in tracks)
                        {                           
                            // Null or whitespace-only values are skipped, so they never appear as
                            // menu entries.
                            if ((track.Album != null) && (track.Album.Trim().Length > 0))
                            {
                                string name = track.Album;
                                // Names are cut to 99 characters before de-duplication, so two
                                // values sharing their first 99 characters become one entry.
                                if (name.Length > 99)
                                {
                                    name = name.Remove(99);
                                }

                                // The counter counts distinct names and an entry is added only
                                // while it is below the limit: with a limit of 3, the first three
                                // distinct albums are kept and later ones are dropped.
                                if (tempAlbumNames.Contains(name) == false)
                                {
                                    if (nAlbums++ < maxPlaylistItems)
                                    {
                                        tempAlbumNames.Add(name);
                                    }
                                }
                            }

                            if ((track.Artist != null) && (track.Artist.Trim().Length > 0))
                            {
                                string name = track.Artist;
                                if (name.Length > 99)
                                {
                                    name = name.Remove(99);
                                }

                                if (tempArtists.Contains(name) == false)
                                {
                                    if (nArtists++ < maxPlaylistItems)
                                    {
                                        tempArtists.Add(name);
                                    }
                                }
                            }

                            if ((track.Composer != null) && (track.Composer.Trim().Length > 0))
                            {
                                string name = track.Composer;
                                if (name.Length > 99)
                                {
                                    name = name.Remove(99);
                                }

                                if (tempComposers.Contains(name) == false)
                                {
                                    if (nComposers++ < maxPlaylistItems)
                                    {
                                        tempComposers.Add(name);
                                    }
                                }
                            }

                            if ((track.Genre != null) && (track.Genre.Trim().Length > 0))
                            {
                                string name = track.Genre;
                                if (name.Length > 99)
                                {
                                    name = name.Remove(99);
                                }

                                if (tempGenres.Contains(name) == false)
                                {
                                    if (nGenres++ < maxPlaylistItems)
                                    {
                                        tempGenres.Add(name);
                                    }
                                }
                            }
                        }

                        // Each list is sorted with the default string comparer and swapped into
                        // its field whole.
                        if (tempAlbumNames.Count > 0)
                        {
                            tempAlbumNames.Sort();
                        }
                        albumNames = tempAlbumNames;

                        if (tempArtists.Count > 0)
                        {
                            tempArtists.Sort();
                        }
                        artists = tempArtists;

                        if (tempComposers.Count > 0)
                        {
                            tempComposers.Sort();
                        }
                        composers = tempComposers;

                        if (tempGenres.Count > 0)
                        {
                            tempGenres.Sort();
                        }
                        genres = tempGenres;
                    }
                }
                catch (Exception mssg)
                {
                    itunesLogDelegate("CurrentPlaylist exception - " + mssg.Message, PluginLogCategory.General);
                }
            }

            // All four menus are published even when app is null or the scan threw, in which case
            // the previous lists are sent again.
            DataSourceEventArgs e = new DataSourceEventArgs(DataID.ALBUM_MENU_SOURCE, albumNames);
            itunesDataEventDelegate(e);

            e = new DataSourceEventArgs(DataID.ARTIST_MENU_SOURCE, artists);
            itunesDataEventDelegate(e);

            e = new DataSourceEventArgs(DataID.COMPOSER_MENU_SOURCE, composers);
            itunesDataEventDelegate(e);

            e = new DataSourceEventArgs(DataID.GENRE_MENU_SOURCE, genres);
            itunesDataEventDelegate(e);
        }
        public void RefreshITunesPlaylistItemsSource()
        {
            // Guarded by its own lock, so it can run alongside the playlist refresh but never
            // alongside itself.
            if (Monitor.TryEnter(PlaylistItemsLock))
            {
                if (app != null)
                {
                    try
                    {
                        if (app.CurrentPlaylist != null)
                        {
                            // Recorded before the loop so the timer's change check compares
                            // against the count seen at this refresh.
                            playlistItemCount = app.CurrentPlaylist.Tracks.Count;

                            List<string> tempPlaylistItems = new List<string>();

                            int maxPlaylistItems = 99999;
                            if (getSettingDelegate("LimitMenuItems") == "true")
                            {
                                string strValue = getSettingDelegate("MaxPlaylistItems");
                                if (strValue != null)
                                {
                                    int.TryParse(strValue, out maxPlaylistItems);
                                }
                            }

                            // Caps the limit at the track count, so the loop below stops after
                            // whichever comes first.
                            if (app.CurrentPlaylist.Tracks.Count < maxPlaylistItems)
                            {
                                maxPlaylistItems = app.CurrentPlaylist.Tracks.Count;
                            }

                            int nTracks = 0;
                            foreach (IITTrack track in app.CurrentPlaylist.Tracks)
                            {
                                // Post-increment check: with a limit of 2, counts 0 and 1 add
                                // tracks and the third track sees 2 and stops the loop.
                                if (nTracks++ >= maxPlaylistItems)
                                {
                                    break;
                                }

                                // Local variable that shadows the trackName field, which stays
                                // unchanged; names longer than 99 characters are cut to 99 as in
                                // the menus.
                                string trackName = track.Name;
                                if (trackName.Length > 99)
                                {
                                    trackName = trackName.Remove(99);
                                }
                                
                                tempPlaylistItems.Add(trackName);
                            }

                            playlistItemNames = tempPlaylistItems;
                        }
                    }
                    catch (Exception mssg)
                    {
                        itunesLogDelegate("CurrentPlaylist exception - " + mssg.Message, PluginLogCategory.General);
                    }
                }

                // Published even when app is null or the loop threw, in which case the previous
                // item list is sent again.
                DataSourceEventArgs e = new DataSourceEventArgs(DataID.PLAYLIST_ITEMS_SOURCE, playlistItemNames);
                itunesDataEventDelegate(e);

                Monitor.Exit(PlaylistItemsLock);
            }
        }
        /// <summary>
        /// Called from the play event with the new track's artwork; it always ends with either that
        /// track's cover or the default in albumArtImage.
        /// </summary>
        private void RefreshArtworkSource(IITArtworkCollection artwork)
        {
            bool artFound = false;

            if (artwork != null)
            {
                try
                {
                    // Only the first artwork is used; this COM collection is read from index 1.
                    if (artwork.Count > 0)
                    {
                        string ext = ".jpg";

                        // The file extension follows the reported format, with JPEG as the
                        // fallback for an unknown format.
                        switch (artwork[1].Format)
                        {
                            case ITArtworkFormat.ITArtworkFormatBMP:
                                ext = ".bmp";
                                break;
                            case ITArtworkFormat.ITArtworkFormatJPEG:
                                ext = ".jpg";
                                break;
                            case ITArtworkFormat.ITArtworkFormatPNG:
                                ext = ".png";
                                break;
                            case ITArtworkFormat.ITArtworkFormatUnknown:
                                ext = ".jpg";
                                break;
                        }

                        // The folder under LocalApplicationData is created on first use.
                        string vectirTempDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Vectir", "Temp");
                        if (!Directory.Exists(vectirTempDir))
                        {
                            Directory.CreateDirectory(vectirTempDir);
                        }

                        // The same file name is reused for every track of a given format, so each
                        // new cover overwrites the last.
                        string artPath = Path.Combine(vectirTempDir, "iTunesArt" + ext);

                        artwork[1].SaveArtworkToFile(artPath);

                        // Image.FromFile keeps the file open until the image is disposed, so a
                        // deep copy is kept and the loaded image disposed, leaving the file free
                        // to be overwritten for the next track.
                        Image newAlbumArt = Image.FromFile(artPath);
                        if (newAlbumArt != null)
                        {
                            albumArtImage = Graphics.DeepCopyImage(newAlbumArt);
                            artFound = true;
                            newAlbumArt.Dispose();
                        }
                        else
                        {
                            itunesLogDelegate("itunes null artwork image from file - ", PluginLogCategory.General);
                        }
                    }
                }
                catch (Exception mssg)
                {
                    itunesLogDelegate("Artwork exception - " + mssg.Message, PluginLogCategory.General);
                }
            }

            // No artwork, an empty collection or any failure above falls back to the embedded
            // default cover.
            if (artFound == false)
            {
                LoadDefaultAlbumArt();
            }

            if (albumArtImage != null)
            {
                DataSourceEventArgs artArgs = new DataSourceEventArgs(DataID.ALBUM_ART_SOURCE, albumArtImage);
                itunesDataEventDelegate(artArgs);
            }
        }
        private void LoadDefaultAlbumArt()
        {
            // Image.FromStream needs its stream for the life of the image, so a deep copy is kept
            // and both the stream and the loaded image are disposed.
            Stream myStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("iTunesPlugin.Resources.AlbumArtDefault.jpg");
            Image artFromResources = Image.FromStream(myStream);

            albumArtImage = Graphics.DeepCopyImage(artFromResources);

            myStream.Dispose();
            artFromResources.Dispose();
        }
        /// <summary>
        /// Load the indicated playlist item
        /// </summary>
        public Boolean LoadPlaylistItem(string item)
        {
            Boolean result = false;

            if (app != null)
            {
                try
                {                                        
                    if (app.CurrentPlaylist != null)
                    {
                        // Compares exact names across the whole current playlist without stopping
                        // at a match, so each track with that name has Play called on it in turn;
                        // the result is true when any name matched, even if Play threw.
                        foreach (IITTrack track in app.CurrentPlaylist.Tracks)
                        {
                            if (track.Name == item)
                            {
                                try
                                {
                                    track.Play();
                                }
                                catch (Exception e)
                                {
                                    itunesLogDelegate(e.Message, PluginLogCategory.General);
                                }

                                result = true;
                            }
                        }
                    }
                }
                catch (Exception mssg)
                {
                    itunesLogDelegate("CurrentPlaylist exception - " + mssg.Message, PluginLogCategory.General);
                }
            }

            return result;
        }
        /// <summary>
        /// Both delegate to iTunesLib with the matching search field and return its success flag
        /// unchanged.
        /// </summary>
        public Boolean LoadAlbum(string item)
        {
            return iTunesLib.CreatePlaylist(item, ITPlaylistSearchField.ITPlaylistSearchFieldAlbums, true);
        }
        public Boolean LoadArtist(string item)
        {
            return iTunesLib.CreatePlaylist(item, ITPlaylistSearchField.ITPlaylistSearchFieldArtists, true);
        }
        /// <summary>
        /// Rebuilds the playlist for the last preview from its recorded source and name, then plays
        /// the item only if that playlist loaded.
        /// </summary>
        public Boolean LoadPreviewPlaylistAndItem(string item)
        {
            Boolean loaded = false;

            switch (playlistPreviewSource)
            {
                case PlaylistPreviewSource.Album:
                    loaded = iTunesLib.CreatePlaylist(playlistPreviewName, ITPlaylistSearchField.ITPlaylistSearchFieldAlbums, true);
                    break;
                case PlaylistPreviewSource.Artist:
                    loaded = iTunesLib.CreatePlaylist(playlistPreviewName, ITPlaylistSearchField.ITPlaylistSearchFieldArtists, true);
                    break;
                case PlaylistPreviewSource.Genre:
                    loaded = iTunesLib.CreatePlaylistForGenre(playlistPreviewName, true);
                    break;
                case PlaylistPreviewSource.Playlist:
                    loaded = LoadITunesPlaylist(playlistPreviewName);
                    break;
                case PlaylistPreviewSource.Composer:
                    loaded = iTunesLib.CreatePlaylist(playlistPreviewName, ITPlaylistSearchField.ITPlaylistSearchFieldComposers, true);
                    break;
            }

            if (loaded == true)
            {
                LoadPlaylistItem(item);
            }

            return loaded;
        }
        public Boolean LoadPlaylistPreview(string playlist)
        {
            // Sorted before capping, so with a limit the preview shows the first names
            // alphabetically; the other preview kinds keep the order iTunesLib returns.
            playlistPreviewItems = iTunesLib.GetTrackNamesForPlaylist(playlist);
            playlistPreviewItems.Sort();
            CheckPlaylistPreviewSize();
            playlistPreviewSource = PlaylistPreviewSource.Playlist;
            playlistPreviewName = playlist;
                        
            DataSourceEventArgs e = new DataSourceEventArgs(DataID.PLAYLIST_PREVIEW_SOURCE, playlistPreviewItems);
            itunesDataEventDelegate(e);

            // The preview loaders return true unconditionally.
            return true;
        }
        public Boolean LoadAlbumPreview(string album)
        {
            playlistPreviewItems = iTunesLib.GetTrackNamesForField(album, ITPlaylistSearchField.ITPlaylistSearchFieldAlbums);
            CheckPlaylistPreviewSize();
            playlistPreviewSource = PlaylistPreviewSource.Album;
            playlistPreviewName = album;
            
            DataSourceEventArgs e = new DataSourceEventArgs(DataID.PLAYLIST_PREVIEW_SOURCE, playlistPreviewItems);
            itunesDataEventDelegate(e);
            
            return true;
        }
        public Boolean LoadArtistPreview(string artist)
        {
            playlistPreviewItems = iTunesLib.GetTrackNamesForField(artist, ITPlaylistSearchField.ITPlaylistSearchFieldArtists);

            // The artist's album list is published as-is, without the preview size cap, and before
            // the track list.
            artistAlbumPreviewItems = iTunesLib.GetAlbumNamesForArtist(artist);

            CheckPlaylistPreviewSize();
            playlistPreviewSource = PlaylistPreviewSource.Artist;
            playlistPreviewName = artist;

            itunesDataEventDelegate(new DataSourceEventArgs(DataID.ARTIST_ALBUM_PREVIEW_SOURCE, artistAlbumPreviewItems));

            DataSourceEventArgs e = new DataSourceEventArgs(DataID.PLAYLIST_PREVIEW_SOURCE, playlistPreviewItems);
            itunesDataEventDelegate(e);
            
            return true;
        }
        public Boolean LoadComposerPreview(string composer)
        {
            playlistPreviewItems = iTunesLib.GetTrackNamesForField(composer, ITPlaylistSearchField.ITPlaylistSearchFieldComposers);
            CheckPlaylistPreviewSize();
            playlistPreviewSource = PlaylistPreviewSource.Composer;
            playlistPreviewName = composer;
            
            DataSourceEventArgs e = new DataSourceEventArgs(DataID.PLAYLIST_PREVIEW_SOURCE, playlistPreviewItems);
            itunesDataEventDelegate(e);
            
            return true;
        }
        public Boolean LoadGenrePreview(string genre)
        {
            playlistPreviewItems = iTunesLib.GetTrackNamesForGenre(genre);
            CheckPlaylistPreviewSize();
            playlistPreviewSource = PlaylistPreviewSource.Genre;
            playlistPreviewName = genre;
            
            DataSourceEventArgs e = new DataSourceEventArgs(DataID.PLAYLIST_PREVIEW_SOURCE, playlistPreviewItems);
            itunesDataEventDelegate(e);
                        
            return true;
        }
        /// <summary>
        /// Applies only when LimitMenuItems is "true": the limit defaults to 512 when
        /// MaxPlaylistItems is absent, so 600 names become the first 512, and a value that fails to
        /// parse gives 0 and an empty preview.
        /// </summary>
        private void CheckPlaylistPreviewSize()
        {
            if (getSettingDelegate("LimitMenuItems") == "true")
            {
                int maxPlaylistItems = 512; //default limit of 512
                string strValue = getSettingDelegate("MaxPlaylistItems");
                if (strValue != null)
                {
                    int.TryParse(strValue, out maxPlaylistItems);
                }

                if (playlistPreviewItems.Count > maxPlaylistItems)
                {
                    playlistPreviewItems = playlistPreviewItems.GetRange(0, maxPlaylistItems);
                }
            }
        }
        private void LoadNextPlaylist()
        {
            List<IITPlaylist> fullList = iTunesLib.GetPlaylists();
            int loadedPlaylist = -1;
            try
            {
                // No break, so if several playlists share the current name the last index wins; a
                // null current playlist throws here and is logged by the catch.
                for(int t=0;t<fullList.Count;t++)
                {
                    if (fullList[t].Name == app.CurrentPlaylist.Name)
                    {
                        loadedPlaylist = t;
                    }
                }

                if (loadedPlaylist >= 0)
                {
                    bool playlistLoaded = false;

                    //loop around 5 times in the worst case if the current playlist can't be loaded for some instantaneous reason
                    int count = 0;
                    // Post-increment test gives at most five attempts, each one step further on
                    // from the previous attempt.
                    while ((playlistLoaded == false) && (count++ < 5))
                    {
                        // Wraps at the end: with 4 playlists and the current one at index 3, index
                        // 0 is tried; if that fails the next attempt is index 1.
                        if (loadedPlaylist < (fullList.Count - 1))
                        {
                            playlistLoaded = LoadITunesPlaylist(fullList[loadedPlaylist + 1].Name);
                        }
                        else
                        {
                            playlistLoaded = LoadITunesPlaylist(fullList[0].Name);
                        }

                        if (playlistLoaded == false)
                        {
                            //move on to next playlist
                            if (loadedPlaylist < (fullList.Count - 1))
                            {
                                loadedPlaylist++;
                            }
                            else
                            {
                                loadedPlaylist = 0;
                            }
                        }
                    }
                }
                else
                {
                    itunesLogDelegate(app.CurrentPlaylist.Name + " not found", PluginLogCategory.General);
                }
            }
            catch (Exception mssg)
            {
                itunesLogDelegate("LoadNextPlaylist exception - " + mssg.Message, PluginLogCategory.General);
            }
        }
        private void LoadPreviousPlaylist()
        {
            List<IITPlaylist> fullList = iTunesLib.GetPlaylists();

            try
            {
                int loadedPlaylist = -1;
                for (int t = 0; t < fullList.Count; t++)
                {
                    if (fullList[t].Name == app.CurrentPlaylist.Name)
                    {
                        loadedPlaylist = t;
                    }
                }

                if (loadedPlaylist >= 0)
                {
                    bool playlistLoaded = false;

                    //loop around 5 times in the worst case if the current playlist can't be loaded for some instantaneous reason
                    int count = 0;
                    // Mirror of LoadNextPlaylist with at most five attempts: with 4 playlists and
                    // the current one at index 0, index 3 is tried first, then 2.
                    while ((playlistLoaded == false) && (count++ < 5))
                    {
                        if (loadedPlaylist > 0)
                        {
                            playlistLoaded = LoadITunesPlaylist(fullList[loadedPlaylist - 1].Name);
                        }
                        else
                        {
                            playlistLoaded = LoadITunesPlaylist(fullList[fullList.Count - 1].Name);
                        }

                        if (playlistLoaded == false)
                        {
                            //move on to previous playlist
                            if (loadedPlaylist > 0)
                            {
                                loadedPlaylist--;
                            }
                            else
                            {
                                loadedPlaylist = fullList.Count - 1;
                            }
                        }
                    }
                }
                else
                {
                    itunesLogDelegate(app.CurrentPlaylist.Name + " not found", PluginLogCategory.General);
                }
            }
            catch (Exception mssg)
            {
                itunesLogDelegate("LoadPreviousPlaylist exception - " + mssg.Message, PluginLogCategory.General);
            }
        }
        /// <summary>
        /// Runs RefreshDataSource for each listed ID in turn; the playlist ID refreshes
        /// synchronously, the items ID starts a background refresh, and the rest publish cached
        /// fields.
        /// </summary>
        private void RefreshAllDatasources()
        {
            // IDs without a case in RefreshDataSource, such as DisplayPreview, publish
            // nothing.
            RefreshDataSource(DataID.PLAYER_PLAYLIST_SOURCE);
            RefreshDataSource(DataID.PLAYLIST_ITEMS_SOURCE);
            RefreshDataSource(DataID.VOLUME_SOURCE);
            RefreshDataSource(DataID.TRACK_POS_MMSS_SOURCE);
            RefreshDataSource(DataID.TRACK_POS_PERCENT_SOURCE);
            RefreshDataSource(DataID.TRACK_NAME_SOURCE);
            RefreshDataSource(DataID.ARTIST_NAME_SOURCE);
            RefreshDataSource(DataID.TRACK_ARTIST_NAME_SOURCE);
            RefreshDataSource(DataID.ACTIVE_PLAYLIST_NAME_SOURCE);
            RefreshDataSource(DataID.VOLUME_TEXT);
            RefreshDataSource(DataID.REMAINING_TRACK_TIME);
            RefreshDataSource(DataID.ALBUM_MENU_SOURCE);
            RefreshDataSource(DataID.ARTIST_MENU_SOURCE);
            RefreshDataSource(DataID.COMPOSER_MENU_SOURCE);
            RefreshDataSource(DataID.ALBUM_ART_SOURCE);
            RefreshDataSource(DataID.ALBUM_NAME_SOURCE);
            RefreshDataSource(DataID.POSITION_IN_PLAYLIST_SOURCE);
            RefreshDataSource(DataID.BIT_RATE_SOURCE);
            RefreshDataSource(DataID.PLAYLIST_PREVIEW_SOURCE);
            RefreshDataSource(DataID.GENRE_MENU_SOURCE);
        }
        /// <summary>
        /// Check whether an iTunes process is running and update the application state
        /// </summary>
        private bool IsITunesRunning()
        {
            // Matches processes by the name iTunes, and besides answering also rewrites appState.
            Process[] iTunesProcesses = Process.GetProcessesByName("iTunes");

            if (iTunesProcesses.Length > 0)
            {
                // Polling never overwrites Opening or Closing. Only the async open method moves the
                // state out of Opening, to Open or Closed; Closing lasts until the process is gone.
                if ((appState != ApplicationState.Opening) && (appState != ApplicationState.Closing))
                {
                    appState = ApplicationState.Open;
                }
                return true;
            }

            // No process: Open and Closing both become Closed, but Opening is kept so the
            // background open is not cut short.
            if (appState != ApplicationState.Opening)
            {
                appState = ApplicationState.Closed;
            }
            return false;
        }
        private void app_OnPlayerPlayEvent(object iTrack)
        {
            if (!iTunesCOMCallsEnabled)
            {
                return;
            }

            try
            {
                // The argument arrives as object; anything that is not an IITTrack is ignored.
                IITTrack track = iTrack as IITTrack;
                if (track == null)
                {
                    return;
                }

                // A null track name or artist becomes an empty string, so the concatenations and
                // Length checks below never see null.
                if (track.Name != null)
                {
                    trackName = track.Name;
                }
                if ((track.Name == null) || (trackName == null))
                {
                    trackName = "";
                }

                if (track.Artist != null)
                {
                    artistName = track.Artist;
                }
                if ((track.Artist == null) || (artistName == null))
                {
                    artistName = "";
                }

                if (track.Album != null)
                {
                    albumName = app.CurrentTrack.Album;
                }
                if ((albumName == null) || (track.Album == null))
                {
                    albumName = "";
                }

                // Bit rate as text, for example 320 becomes "320 kbps".
                bitRate = track.BitRate.ToString() + " kbps";

                if (app.CurrentPlaylist != null)
                {
                    string playlistName = app.CurrentPlaylist.Name;
                    // Strips the prefix from playlists named "Vectir Playlist - " so only the rest
                    // of the name is shown.
                    if (playlistName.Contains("Vectir Playlist - "))
                    {
                        playlistName = playlistName.Replace("Vectir Playlist - ", "");
                    }

                    // For example the third track of a 12-track playlist called "Vectir Playlist -
                    // Road Trip" gives "3 of 12 in Road Trip".
                    trackPosInPlaylist = track.PlayOrderIndex.ToString() + " of " + app.CurrentPlaylist.Tracks.Count.ToString() + " in " + playlistName;
                }
                // With no current playlist both playlist texts are cleared; otherwise
                // currentPlaylistName is left for the timer tick to update.
                if (app.CurrentPlaylist == null)
                {
                    currentPlaylistName = "";
                    trackPosInPlaylist = "";
                }

                // The artwork is resolved and published before the text sources.
                RefreshArtworkSource(track.Artwork);

                itunesDataEventDelegate(new DataSourceEventArgs(DataID.TRACK_NAME_SOURCE, trackName));
                itunesDataEventDelegate(new DataSourceEventArgs(DataID.ARTIST_NAME_SOURCE, artistName));

                string trackAndArtist = trackName;
                if (artistName.Length > 0)
                {
                    trackAndArtist += " - " + artistName;
                }
                itunesDataEventDelegate(new DataSourceEventArgs(DataID.TRACK_ARTIST_NAME_SOURCE, trackAndArtist));
                itunesDataEventDelegate(new DataSourceEventArgs(DataID.ALBUM_NAME_SOURCE, albumName));
                itunesDataEventDelegate(new DataSourceEventArgs(DataID.BIT_RATE_SOURCE, bitRate));
                itunesDataEventDelegate(new DataSourceEventArgs(DataID.POSITION_IN_PLAYLIST_SOURCE, trackPosInPlaylist));
            }
            catch (Exception mssg)
            {
                itunesLogDelegate("app_OnPlayerPlayEvent exception " + mssg.Message, PluginLogCategory.General);
            }
        }
        private void app_OnSoundVolumeChangedEvent(int iVolume)
        {
            // Publishes both the numeric and the "%" text form so both displays stay in step.
            if (iTunesCOMCallsEnabled)
            {
                volume = iVolume;

                DataSourceEventArgs e = new DataSourceEventArgs(DataID.VOLUME_SOURCE, volume);
                itunesDataEventDelegate(e);

                e = new DataSourceEventArgs(DataID.VOLUME_TEXT, volume.ToString() + "%");
                itunesDataEventDelegate(e);
            }
        }
        private void app_OnCOMCallsDisabledEvent(ITCOMDisabledReason reason)
        {
            // Stops COM-gated work until the enabled event arrives; the reason is only logged.
            iTunesCOMCallsEnabled = false;
            itunesLogDelegate("iTunes COM calls disabled - " + reason.ToString(), PluginLogCategory.General);
        }
        private void app_OnCOMCallsEnabledEvent()
        {
            iTunesCOMCallsEnabled = true;
            itunesLogDelegate("iTunes COM calls enabled", PluginLogCategory.General);

            // Refreshes the playlists on a pool thread, and its completion callback then refreshes
            // the current playlist's items.
            AsyncCallback callback = new AsyncCallback(OnRefreshITunesPlaylistSourceComplete);
            playlistRefreshMethodDelegate.BeginInvoke(callback, null);
        }
        private void app_OnQuittingEvent()
        {
            // Closing is kept by IsITunesRunning until the process has gone, then becomes Closed.
            appState = ApplicationState.Closing;
        }
        private void OnPlayerStatusTimerTick(Object source, ElapsedEventArgs e)
        {                        
            // Progress marker written into the exception log: 0 before the position update, 1
            // before the playlist and library checks, 2 before the playlist count check.
            int state = 0;

            //pause the timer while we're executing
            playerStatusTimer.Stop();

            //if iTunes isn't running close the controller
            //Also may be used to kill polling timer
            if (!IsITunesRunning() || shutdownRequest)
            {
                // CloseController discards the timer, and the return skips the restart at the end,
                // so polling ends here.
                playerStatusTimer.Stop();
                iTunesCOMCallsEnabled = false;
                CloseController();
                return;
            }

            if (iTunesCOMCallsEnabled)
            {
                try
                {                    
                    if (app != null)
                    {
                        // Position strings are only recomputed when the player's position differs
                        // from the last whole-second value stored in trackTime.
                        if ((app.CurrentTrack != null) && (app.PlayerPosition != trackTime) && (trackTime != app.PlayerPosition))
                        {
                            UpdateTrackPos();                            
                        }

                        state = 1;

                        if (app.CurrentPlaylist != null)
                        {
                            bool playlistChanged = false;                            

                            string newPlaylistName = app.CurrentPlaylist.Name;
                            if (newPlaylistName.Contains("Vectir Playlist - "))
                            {
                                newPlaylistName = newPlaylistName.Replace("Vectir Playlist - ", "");
                            }

                            // A change is either a different track count or a different display
                            // name, for example adding a song to the current playlist changes the
                            // count while the name stays.
                            if (playlistItemCount != app.CurrentPlaylist.Tracks.Count)
                            {
                                playlistChanged = true;
                            }
                            else if (newPlaylistName != currentPlaylistName)
                            {
                                playlistChanged = true;
                            }

                            if (playlistChanged)
                            {
                                // The name is only stored and published on change; the item
                                // refresh that follows records the new count in playlistItemCount,
                                // which ends the repeat triggering.
                                currentPlaylistName = newPlaylistName;

                                itunesDataEventDelegate(new DataSourceEventArgs(DataID.ACTIVE_PLAYLIST_NAME_SOURCE, currentPlaylistName));

                                playlistitemsRefreshMethodDelegate.BeginInvoke(null, null);                                
                            }
                        }
                        
                        // A change in the library track count rebuilds all four menus in the
                        // background.
                        if (libraryPlaylistLength != app.LibraryPlaylist.Tracks.Count)
                        {
                            libraryPlaylistLength = app.LibraryPlaylist.Tracks.Count;

                            RefreshMenusAsync();
                        }
                        
                        state = 2;

                        //ITunesLibrary playlists includes ALL playlists
                        int numPlaylists = app.LibrarySource.Playlists.Count + app.Sources.Count - 2;
                        // A mismatch starts a background playlist refresh, which rewrites
                        // playlistNames; once the counts agree the refresh stops being triggered.
                        if (playlistNames.Count != numPlaylists)
                        {
                            playlistRefreshMethodDelegate.BeginInvoke(null, null);
                        }
                    }
                }
                catch (Exception mssg)
                {
                    itunesLogDelegate("OnPlayerStatusTimerTick exception " + state.ToString() + " " + mssg.Message, PluginLogCategory.General);
                }
            }

            // Restarted even after an exception, so one failed poll does not end polling.
            playerStatusTimer.Start();
        }        
        private void UpdateTrackPos()
        {            
            double fullLength;
            double playerPosition;
            
            fullLength = 0;
            playerPosition = 0;

            // With no app or no current track the length and position stay 0, which gives "0:00",
            // 0% and "0:00" remaining.
            if ((app != null) && (app.CurrentTrack != null))
            {
                fullLength = app.CurrentTrack.Duration;
                playerPosition = app.PlayerPosition;
                trackTime = (int)playerPosition;
            }

            // Whole seconds split into minutes and zero-padded seconds, for example 125 seconds
            // gives "2:05".
            int minutes = (int)playerPosition / 60;
            int seconds = (int)playerPosition % 60;
            string trackPosTemp = minutes.ToString() + ":" + seconds.ToString("00");

            // Each value is published only when its text changes, then cached for the next
            // comparison.
            if (trackPosTemp != trackPosMMSS)
            {
                DataSourceEventArgs mmPosArgs = new DataSourceEventArgs(DataID.TRACK_POS_MMSS_SOURCE, trackPosTemp);
                itunesDataEventDelegate(mmPosArgs);
            }
                        
            trackPosMMSS = trackPosTemp;

            int valTemp;
            if (fullLength > 0)
            {
                // Integer arithmetic truncates: position 125 of a 250-second track gives 12500 /
                // 250 = 50.
                valTemp = ((int)playerPosition * 100) / (int)fullLength;
            }
            else
            {
                valTemp = 0;
            }

            if (valTemp != trackPosPercent)
            {
                DataSourceEventArgs prPosArgs = new DataSourceEventArgs(DataID.TRACK_POS_PERCENT_SOURCE, valTemp);
                itunesDataEventDelegate(prPosArgs);
            }
            
            trackPosPercent = valTemp;

            // Remaining time from the truncated length: a 250.7-second track at position 125
            // leaves 250 - 125 = 125, shown as "2:05".
            valTemp = (int)fullLength - (int)playerPosition;

            minutes = valTemp / 60;
            seconds = valTemp % 60;
            string timeLeftTemp = minutes.ToString() + ":" + seconds.ToString("00");

            if (timeLeftTemp != remainingTrackTime)
            {
                DataSourceEventArgs leftArgs = new DataSourceEventArgs(DataID.REMAINING_TRACK_TIME, timeLeftTemp);
                itunesDataEventDelegate(leftArgs);
            }
            
            remainingTrackTime = timeLeftTemp;
        }
        private static string GetInstallDirectory(ITunesLogDelegate logDlgt)
        {
            string iTunesPath = null;

            try
            {
                // The detector is expected in Plugins\Application under the folder of the host's
                // entry assembly.
                string vectirRootPath = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);

                Process detectorExe = new Process();
                detectorExe.StartInfo.FileName = vectirRootPath + "\\Plugins\\Application\\iTunesDetector.exe";
                detectorExe.Start();
                // Blocks until the detector exits, so its result file is complete before it is
                // read.
                detectorExe.WaitForExit();

                // The detector's answer is the first line of a temp file: an install path, or "Not
                // installed".
                string resultPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Vectir\\Temp\\iTunesPath.tmp";
                if (File.Exists(resultPath))
                {
                    StreamReader vectirReader = new System.IO.StreamReader(resultPath);
                    string newLine = vectirReader.ReadLine();
                    vectirReader.Close();
                    // Only a non-empty line other than "Not installed" counts as an install path;
                    // any exception, including a missing detector or an empty file, leaves the
                    // result null.
                    if ((newLine != "Not installed") && (newLine.Length > 0))
                    {
                        iTunesPath = newLine;
                    }
                }
            }
            catch (Exception e)
            {
            }

            // The availability message is logged on every call whatever the outcome.
            if (iTunesPath != null)
            {
                logDlgt("iTunes available", PluginLogCategory.General);
            }
            else
            {
                logDlgt("iTunes not available", PluginLogCategory.General);
            }

            return iTunesPath;
        }
    }
}
