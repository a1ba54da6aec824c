/*
 * Builds four static catalogues of command descriptors for playback, playlists, volume and window
 * control. Each entry pairs a CommandID constant with a display name, description, type and enable
 * delay. Each list is filled once by its field initializer and read through a public static field,
 * so no instance is needed. Every constant in CommandID appears exactly once across the four
 * lists.
 */
using System;
using System.Collections.Generic;
using EvriNo;

namespace iTunesPlugin.Commands
{
    public class CommandLists
    {
        /// <summary>
        /// Every descriptor uses this value except VOLUME_UP and VOLUME_DOWN, which set EnableDelay
        /// to 0. Changing this one constant therefore alters the remaining twenty entries at once.
        /// </summary>
        private const int DefaultEnableDelay = 300;
        /// <summary>
        /// All members are static, so an instance gives access to nothing extra; callers read the
        /// lists directly from the type.
        /// </summary>
        public CommandLists() { }

        /// <summary>
        /// Holds all ten playback IDs, 0 to 9, but not in ID order: PLAY (8) and PAUSE (9) come
        /// right after PLAY_PAUSE (0), and TOGGLE_SHUFFLE (7) precedes TOGGLE_REPEAT (6). A
        /// position in this list cannot be used to recover an ID. The list is a public mutable
        /// field, so any change made to it is seen by every reader.
        /// </summary>
        public static List<CommandDescriptor> PlaybackCommands = new List<CommandDescriptor>(){
            new CommandDescriptor()
            {
                // Every entry in this list uses Type Standard and DefaultEnableDelay. Elsewhere,
                // the only entries that differ are the two Extended commands and the two
                // zero-delay volume steps.
                ID = CommandID.PLAY_PAUSE,
                Name = "Play/Pause",
                Description = "Plays or pauses the current track",
                Type = CommandType.Standard,
                EnableDelay = DefaultEnableDelay
            },
            new CommandDescriptor()
            {
                ID = CommandID.PLAY,
                Name = "Play",
                Description = "Plays the current track",
                Type = CommandType.Standard,
                EnableDelay = DefaultEnableDelay
            },
            new CommandDescriptor()
            {
                ID = CommandID.PAUSE,
                Name = "Pause",
                Description = "Pauses the current track",
                Type = CommandType.Standard,
                EnableDelay = DefaultEnableDelay
            },
            new CommandDescriptor()
            {
                ID = CommandID.STOP,
                Name = "Stop",
                Description = "Stops playback",
                Type = CommandType.Standard,
                EnableDelay = DefaultEnableDelay
            },
            new CommandDescriptor()
            {
                ID = CommandID.NEXT_TRACK,
                Name = "Next Track",
                Description = "Starts playback of the next track",
                Type = CommandType.Standard,
                EnableDelay = DefaultEnableDelay
            },
            new CommandDescriptor()
            {
                ID = CommandID.PREVIOUS_TRACK,
                Name = "Previous Track",
                Description = "Starts playback of the previous track",
                Type = CommandType.Standard,
                EnableDelay = DefaultEnableDelay
            },
            new CommandDescriptor()
            {
                ID = CommandID.FWD_10S,
                Name = "Forward 10s",
                Description = "Skips forwards 10s in the current track",
                Type = CommandType.Standard,
                EnableDelay = DefaultEnableDelay
            },
            new CommandDescriptor()
            {
                ID = CommandID.BACK_10S,
                Name = "Back 10s",
                Description = "Skips back 10s in the current track",
                Type= CommandType.Standard,
                EnableDelay = DefaultEnableDelay
            },
            new CommandDescriptor()
            {
                ID = CommandID.TOGGLE_SHUFFLE,
                Name = "Toggle Shuffle",
                Description = "Turns shuffle on or off",
                Type = CommandType.Standard,
                EnableDelay = DefaultEnableDelay
            },
            new CommandDescriptor()
            {
                ID = CommandID.TOGGLE_REPEAT,
                Name = "Toggle Repeat",
                Description = "Turns repeat on or off",
                Type = CommandType.Standard,
                EnableDelay = DefaultEnableDelay
            }
        };

        /// <summary>
        /// Only LOAD_PLAYLIST is Extended here; NEXT_PLAYLIST and PREVIOUS_PLAYLIST carry no setup
        /// value. IDs 100 to 102 appear in ID order.
        /// </summary>
        public static List<CommandDescriptor> PlaylistCommands = new List<CommandDescriptor>(){
            new CommandDescriptor()
            {
                // Extended type marks a command whose target playlist is chosen when the command is
                // set up, unlike the Standard entries that need no extra parameter.
                ID = CommandID.LOAD_PLAYLIST,
                Name = "Load Playlist",
                Description = "Loads a specified playlist. This is selected when the command is setup.",
                Type = CommandType.Extended,
                EnableDelay = DefaultEnableDelay
            },
            new CommandDescriptor()
            {
                ID = CommandID.NEXT_PLAYLIST,
                Name = "Next Playlist",
                Description = "Loads the next playlist",
                Type = CommandType.Standard,
                EnableDelay = DefaultEnableDelay
            },
            new CommandDescriptor()
            {
                ID = CommandID.PREVIOUS_PLAYLIST,
                Name = "Previous Playlist",
                Description = "Loads the previous playlist",
                Type = CommandType.Standard,
                EnableDelay = DefaultEnableDelay
            }
        };

        /// <summary>
        /// PRESET_VOLUME is the second and last Extended command, alongside LOAD_PLAYLIST, so these
        /// two are the only entries across all lists that need a value fixed at setup. IDs 200 to
        /// 203 appear in ID order.
        /// </summary>
        public static List<CommandDescriptor> VolumeCommands = new List<CommandDescriptor>(){
            new CommandDescriptor()
            {
                // VOLUME_UP and VOLUME_DOWN are the only descriptors in any list with EnableDelay
                // 0. MUTE and PRESET_VOLUME keep the 300 default.
                ID = CommandID.VOLUME_UP,
                Name = "Volume Up",
                Description = "Adjusts the iTunes volume up",
                Type = CommandType.Standard,
                EnableDelay = 0
            },
            new CommandDescriptor()
            {
                ID = CommandID.VOLUME_DOWN,
                Name = "Volume Down",
                Description = "Adjusts the iTunes volume down",
                Type = CommandType.Standard,
                EnableDelay = 0
            },
            new CommandDescriptor()
            {
                ID = CommandID.MUTE,
                Name = "Mute",
                Description = "Mutes the iTunes volume",
                Type = CommandType.Standard,
                EnableDelay = DefaultEnableDelay
            },
            new CommandDescriptor()
            {
                ID = CommandID.PRESET_VOLUME,
                Name = "Preset Volume",
                Description = "Sets the iTunes volume to a preset level. The level is selected when the command is setup.",
                Type = CommandType.Extended,
                EnableDelay = DefaultEnableDelay
            }
        };

        public static List<CommandDescriptor> WindowCommands = new List<CommandDescriptor>(){
            new CommandDescriptor()
            {
                // The list is out of ID order: FULL_SCREEN_ON_OFF (303) comes first, then 301 and
                // 302, then OPEN_ITUNES (306) before CLOSE_ITUNES (305). No entry uses 304, which
                // matches the gap in CommandID.
                ID = CommandID.FULL_SCREEN_ON_OFF,
                Name = "Toggle Full Screen",
                Description = "Toggles between Full Screen mode and the last display mode",
                Type = CommandType.Standard,
                EnableDelay = DefaultEnableDelay
            },
            new CommandDescriptor()
            {
                ID = CommandID.WINDOW_MIN_RESTORE,
                Name = "Window Min/Restore",
                Description = "Minimises or restores the iTunes window",
                Type = CommandType.Standard,
                EnableDelay = DefaultEnableDelay
            },
            new CommandDescriptor()
            {
                ID = CommandID.WINDOW_MAX_RESTORE,
                Name = "Window Max/Restore",
                Description = "Maximises or restores the iTunes window",
                Type = CommandType.Standard,
                EnableDelay = DefaultEnableDelay
            },
            new CommandDescriptor()
            {
                ID = CommandID.OPEN_ITUNES,
                Name = "Open iTunes",
                Description = "Opens the iTunes application",
                Type = CommandType.Standard,
                EnableDelay = DefaultEnableDelay
            },
            new CommandDescriptor()
            {
                ID = CommandID.CLOSE_ITUNES,
                Name = "Close iTunes",
                Description = "Closes the iTunes application",
                Type = CommandType.Standard,
                EnableDelay = DefaultEnableDelay
            }
        };
    }
}
