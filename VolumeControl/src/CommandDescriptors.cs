/*
 * Builds the shared list of command groups that the plugin offers. The master group always holds
 * four commands, and a wave group of four more is added only when vistaActive is false.
 * BuildCommandGroups replaces the list on every call, so CommandGroups returns null until the
 * first build and afterwards shows only the latest result. Up and down commands pass a delay of 0,
 * while mute and preset pass DefaultEnableDelay. Preset is an extended command whose level is
 * picked when the command is set up.
 */
using System.Collections.Generic;
using EvriNo;


namespace VolumeControl
{
    public class CommandDescriptors
    {
        /// <summary>
        /// Shared by every caller. Each BuildCommandGroups call replaces it with a new list rather
        /// than adding to the old one.
        /// </summary>
        private static List<CommandGroup> commandGroups;
       // Command IDs
        private const int masterVolumeUpCommandID            = 0;
        private const int masterVolumeDownCommandID          = 1;
        private const int masterVolumeMuteCommandID          = 2;
        private const int masterVolumePresetCommandID         = 3;
        /// <summary>
        /// Wave IDs start at 100, so they cannot collide with the master IDs 0–3 even though both
        /// groups can be published together.
        /// </summary>
        private const int waveVolumeUpCommandID              = 100;
        private const int waveVolumeDownCommandID            = 101;
        private const int waveVolumeMuteCommandID            = 102;
        private const int waveVolumePresetCommandID           = 103;




        /// <summary>
        /// Passed as the last descriptor argument for mute and preset only; up and down pass 0 in
        /// that slot.
        /// </summary>
        private static int DefaultEnableDelay = 400;

        public static List<CommandGroup> CommandGroups
        {
            get { return commandGroups; }
        }

        /// <summary>
        /// With vistaActive true the result is one group of four commands; with false it is two
        /// groups and eight commands, master first.
        /// </summary>
        public static void BuildCommandGroups(bool vistaActive)
        {
            commandGroups = new List<CommandGroup>();
            CommandDescriptor cmdDescriptor;
            List<CommandDescriptor> commandList;


            //
            //  MASTER VOLUME
            //
            commandList = new List<CommandDescriptor>();

            cmdDescriptor = new CommandDescriptor(masterVolumeUpCommandID, "Master Volume Up", "Adjusts the master volume up", CommandType.Standard, 0);
            commandList.Add(cmdDescriptor);

            cmdDescriptor = new CommandDescriptor(masterVolumeDownCommandID, "Master Volume Down", "Adjusts the master volume down", CommandType.Standard, 0);
            commandList.Add(cmdDescriptor);

            cmdDescriptor = new CommandDescriptor(masterVolumeMuteCommandID, "Master Volume Mute", "Mutes the master volume", CommandType.Standard, DefaultEnableDelay);
            commandList.Add(cmdDescriptor);

            // At setup, GetPresetVolumeCommand stores the chosen level as the first payload entry,
            // and PreSetVolumeCommand reads it back from there when the command runs.
            cmdDescriptor = new CommandDescriptor(masterVolumePresetCommandID, "Master Volume Preset", "Loads a preset master volume level. The required level is selected when the command is setup", CommandType.Extended, DefaultEnableDelay);
            commandList.Add(cmdDescriptor);

            CommandGroup commandGroup = new CommandGroup("Master Volume", commandList);
            commandGroups.Add(commandGroup);

            //
            //  WAVE VOLUME
            //

            if (!vistaActive) // kludge, we no longer have separate master and wave volume support so don't bother
            {
                // A fresh list is needed here because the master list is already owned by the
                // master CommandGroup.
                commandList = new List<CommandDescriptor>();

                cmdDescriptor = new CommandDescriptor(waveVolumeUpCommandID, "Wave Volume Up", "Adjusts the wave volume up", CommandType.Standard, 0);
                commandList.Add(cmdDescriptor);

                cmdDescriptor = new CommandDescriptor(waveVolumeDownCommandID, "Wave Volume Down", "Adjusts the wave volume down", CommandType.Standard, 0);
                commandList.Add(cmdDescriptor);

                cmdDescriptor = new CommandDescriptor(waveVolumeMuteCommandID, "Wave Volume Mute", "Mutes the wave volume", CommandType.Standard, DefaultEnableDelay);
                commandList.Add(cmdDescriptor);

                cmdDescriptor = new CommandDescriptor(waveVolumePresetCommandID, "Wave Volume Preset", "Loads a preset wave volume level. The required level is selected when the command is setup", CommandType.Extended, DefaultEnableDelay);
                commandList.Add(cmdDescriptor);

                commandGroup = new CommandGroup("Wave Volume", commandList);
                commandGroups.Add(commandGroup);
            }
        }

    }   // end of class
}   // end of namespace
