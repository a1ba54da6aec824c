/*
 * Builds a fixed catalogue of the commands the plugin offers, sorted into five named groups:
 * Player, Playlists, Volume, Window/Visual and File Browser. The static constructor calls
 * BuildCommandGroups, which fills a new list with CommandGroup objects, each wrapping a list of
 * CommandDescriptor entries, and CommandGroups hands out that same list. Each descriptor carries a
 * numeric ID, a display name, a description, a CommandType and a delay value. IDs are banded by
 * group in hundreds: 0-9, then the 100s, 200s, 300s and 400s.
 */
using System.Collections.Generic;
using System.Linq;
using EvriNo;

namespace Winamp
{
    public class CommandDescriptors
    {
        /// <summary>
        /// CommandGroups returns this stored list itself, not a copy, so a caller that adds or
        /// removes groups changes what every later caller sees.
        /// </summary>
        static List<CommandGroup> commandGroups;
        public static List<CommandGroup> CommandGroups => CommandDescriptors.commandGroups;

        /// <summary>
        /// Static field initializers run before the static constructor body, so this is already 400
        /// when BuildCommandGroups reads it. Each descriptor receives the int by value, so changing
        /// the field later does not alter descriptors already built.
        /// </summary>
        static int DefaultEnableDelay = 400;

        /// <summary>
        /// The runtime runs this once, before the first access to CommandGroups or any other static
        /// member, so the catalogue is complete on the first read.
        /// </summary>
        static CommandDescriptors()
        {
            BuildCommandGroups();
        }

        static void BuildCommandGroups()
        {
            commandGroups = new List<CommandGroup>();

            // Player group
            List<CommandDescriptor> playerDescriptors = new List<CommandDescriptor>();
            // Descriptors are added out of numeric order (0, 8, 9, 1, 2, 3, 4, 5, 7, 6), so a
            // descriptor's position in its group list does not match its ID. Look entries up by
            // ID, not by index.
            playerDescriptors.Add(new CommandDescriptor(0, "Play/Pause", "Plays or pauses the current track", CommandType.Standard, DefaultEnableDelay));
            playerDescriptors.Add(new CommandDescriptor(8, "Play", "Plays the current track", CommandType.Standard, DefaultEnableDelay)); // Play
            playerDescriptors.Add(new CommandDescriptor(9, "Pause", "Pauses the current track", CommandType.Standard, DefaultEnableDelay)); // Pause
            playerDescriptors.Add(new CommandDescriptor(1, "Stop", "Stops playback", CommandType.Standard, DefaultEnableDelay)); // Stop
            playerDescriptors.Add(new CommandDescriptor(2, "Next Track", "Starts playback of the next track", CommandType.Standard, DefaultEnableDelay));
            playerDescriptors.Add(new CommandDescriptor(3, "Previous Track", "Starts playback of the previous track", CommandType.Standard, DefaultEnableDelay)); // Prev
            playerDescriptors.Add(new CommandDescriptor(4, "Forward 10s", "Skips forwards 10s in the current track", CommandType.Standard, DefaultEnableDelay));
            playerDescriptors.Add(new CommandDescriptor(5, "Back 10s", "Skips back 10 in the current track", CommandType.Standard, DefaultEnableDelay));
            playerDescriptors.Add(new CommandDescriptor(7, "Toggle Shuffle", "Turns shuffle on or off", CommandType.Standard, DefaultEnableDelay));
            playerDescriptors.Add(new CommandDescriptor(6, "Toggle Repeat", "Turns repeat on or off", CommandType.Standard, DefaultEnableDelay));
            commandGroups.Add(new CommandGroup("Player", playerDescriptors));

            // Playlists group
            List<CommandDescriptor> playlistDescriptors = new List<CommandDescriptor>();
            // Extended command: the playlist is chosen when the command is set up rather than when
            // it runs.
            playlistDescriptors.Add(new CommandDescriptor(100, "Load Playlist", "Loads a specified playlist. This is selected when the command is setup.", CommandType.Extended, DefaultEnableDelay));
            // Unlike 100, these two are Standard. Their descriptions say they step through the
            // playlist directory rather than use a value chosen at setup.
            playlistDescriptors.Add(new CommandDescriptor(101, "Next Playlist", "Loads the next playlist in the playlist directory set from the Winamp plugin settings tab.", CommandType.Standard, DefaultEnableDelay));
            playlistDescriptors.Add(new CommandDescriptor(102, "Previous Playlist", "Loads the previous playlist in the playlist directory set from the Winamp plugin settings tab.", CommandType.Standard, DefaultEnableDelay));
            commandGroups.Add(new CommandGroup("Playlists", playlistDescriptors));

            // Volume group
            List<CommandDescriptor> volumeDescriptors = new List<CommandDescriptor>();
            // Volume Up and Volume Down pass 0 here, where every other command in the catalogue
            // passes DefaultEnableDelay.
            volumeDescriptors.Add(new CommandDescriptor(200, "Volume Up", "Adjusts the Winamp volume up", CommandType.Standard, 0));
            volumeDescriptors.Add(new CommandDescriptor(201, "Volume Down", "Adjusts the Winamp volume down", CommandType.Standard, 0));
            volumeDescriptors.Add(new CommandDescriptor(202, "Mute", "Mutes Winamps volume", CommandType.Standard, DefaultEnableDelay));
            // Preset Volume is Extended, like Load Playlist, because its description says the
            // level is picked when the command is set up.
            volumeDescriptors.Add(new CommandDescriptor(203, "Preset Volume", "Sets Winamps volume to a preset level. The level is selected when the command is setup.", CommandType.Extended, DefaultEnableDelay));
            commandGroups.Add(new CommandGroup("Volume", volumeDescriptors));

            // Window/Visual group
            List<CommandDescriptor> windowDescriptors = new List<CommandDescriptor>();
            windowDescriptors.Add(new CommandDescriptor(300, "Toggle Visuals", "Toggles the Winamp Visuals window", CommandType.Standard, DefaultEnableDelay));
            // IDs 300-305 are also added out of order (300, 302, 301, 303, 305, 304), so list
            // position again differs from ID.
            windowDescriptors.Add(new CommandDescriptor(302, "Toggle Full Screen", "Toggles between Full Screen mode and the last display mode", CommandType.Standard, DefaultEnableDelay));
            windowDescriptors.Add(new CommandDescriptor(301, "Window Min/Max", "Minimises/Maximises the Winamp window", CommandType.Standard, DefaultEnableDelay));
            windowDescriptors.Add(new CommandDescriptor(303, "Restart Winamp", "Restarts Winamp", CommandType.Standard, DefaultEnableDelay));
            windowDescriptors.Add(new CommandDescriptor(305, "Open Winamp", "Opens Winamp", CommandType.Standard, DefaultEnableDelay));
            windowDescriptors.Add(new CommandDescriptor(304, "Close Winamp", "Closes Winamp", CommandType.Standard, DefaultEnableDelay));
            commandGroups.Add(new CommandGroup("Window/Visual", windowDescriptors));

            // File browser group
            List<CommandDescriptor> fileBrowserDescriptors = new List<CommandDescriptor>();
            // Extended commands: the file or folder comes from the file browser menu. 400 plays it
            // and 401 enqueues it.
            fileBrowserDescriptors.Add(new CommandDescriptor(400, "Play in Winamp", "Plays a file or folder selected from the file browser menu in Winamp", CommandType.Extended, DefaultEnableDelay));
            fileBrowserDescriptors.Add(new CommandDescriptor(401, "Enqueue in Winamp", "Enqueues a file or folder selected from the file browser menu in Winamp", CommandType.Extended, DefaultEnableDelay));
            commandGroups.Add(new CommandGroup("File Browser", fileBrowserDescriptors));

            
        }

       


    }
}
