/*
 * Connects the controller to the iTunes COM application when needed and turns its player
 * notifications into plugin events. CheckiTunesApp creates the iTunesApp once, under connectLock,
 * and hooks its events. It then registers the app with iTunesLib and reads the volume, and only
 * after that starts a 500 ms status timer and refreshes every data source. The start and stop
 * handlers share the playing flag, so a start is reported once per run of playback. Both handlers
 * stay silent while iTunesCOMCallsEnabled is false.
 */
using System;

using EvriNo;
using iTunesLib;
using iTunesPlugin.Events;

namespace iTunesPlugin.Control
{
    public partial class ITunesController
    {
        /// <summary>
        /// Serialises connection attempts so that two callers cannot each create and hook their own
        /// iTunesApp.
        /// </summary>
        private readonly Object connectLock = new Object();
        private bool playing;

        /// <summary>
        /// Attach to iTunes, starting it when it isn't running. False when iTunes can't be had.
        /// </summary>
        private bool CheckiTunesApp()
        {
            lock (connectLock)
            {
                // A connection that is already held is reused as it is.
                if (app != null)
                {
                    return true;
                }

                try
                {
                    iTunesApp newApp = new iTunesApp();
                    newApp.OnPlayerPlayEvent += app_OnPlayerPlayEvent;
                    // The play event also feeds app_OnPlayerStartEvent, which reports only the
                    // change into playback.
                    newApp.OnPlayerPlayEvent += app_OnPlayerStartEvent;
                    newApp.OnPlayerStopEvent += app_OnPlayerStopEvent;
                    newApp.OnSoundVolumeChangedEvent += app_OnSoundVolumeChangedEvent;
                    newApp.OnCOMCallsDisabledEvent += app_OnCOMCallsDisabledEvent;
                    newApp.OnCOMCallsEnabledEvent += app_OnCOMCallsEnabledEvent;
                    newApp.OnQuittingEvent += app_OnQuittingEvent;
                    iTunesLib.SetiTunesApp(newApp);
                    volume = newApp.SoundVolume;
                    iTunesCOMCallsEnabled = true;
                    // app is assigned last, so a failure in any earlier step leaves it null and
                    // the next call tries again.
                    app = newApp;
                }
                catch (Exception mssg)
                {
                    itunesLogDelegate("Unable to connect to iTunes - " + mssg.Message, PluginLogCategory.General);
                    return false;
                }

                // The timer is created once and restarted on each new connection.
                if (playerStatusTimer == null)
                {
                    playerStatusTimer = new System.Timers.Timer(500);
                    playerStatusTimer.Elapsed += OnPlayerStatusTimerTick;
                }
                playerStatusTimer.Start();

                RefreshAllDatasources();
                return true;
            }
        }

        /// <summary>
        /// Play the named playlist. False when there is no playlist of that name.
        /// </summary>
        public Boolean LoadITunesPlaylist(string playlistName)
        {
            try
            {
                // A null result means there is no playlist of that name. An exception is logged
                // and also gives false.
                IITPlaylist playlist = iTunesLib.GetPlaylist(playlistName);
                if (playlist != null)
                {
                    playlist.PlayFirstTrack();
                    return true;
                }
            }
            catch (Exception mssg)
            {
                itunesLogDelegate("LoadITunesPlaylist exception - " + mssg.Message, PluginLogCategory.General);
            }

            return false;
        }

        private void app_OnPlayerStartEvent(object iTrack)
        {
            // iTunes reports every track it starts; only the step from paused or stopped is an event
            if (iTunesCOMCallsEnabled && !playing)
            {
                playing = true;
                itunesEventDelegate(new PluginEventArgs(EventID.PLAYBACK_STARTED.ToString()));
            }
        }

        private void app_OnPlayerStopEvent(object iTrack)
        {
            if (!iTunesCOMCallsEnabled)
            {
                return;
            }

            // A pause keeps the track position, a stop goes back to the start of the track
            playing = false;
            // For example, stopping at position 42 gives PLAYBACK_PAUSED, while position 0 or a
            // null app gives PLAYBACK_STOPPED.
            int eventID = (app != null && app.PlayerPosition > 0) ? EventID.PLAYBACK_PAUSED : EventID.PLAYBACK_STOPPED;
            itunesEventDelegate(new PluginEventArgs(eventID.ToString()));
        }
    }
}
