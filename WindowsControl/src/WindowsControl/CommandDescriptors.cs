/*
 * Builds the static list of command groups that the plugin reports to the host. There is a Windows
 * group of standard commands plus the command-line entry, and a File Browser group of extended
 * commands. The static constructor fills the list before first use. The getter returns that same
 * instance on every call, so a change made by any caller is seen by every later caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EvriNo;

namespace WindowsControl
{
    /// <summary>
    /// Holds a list of the available vectir commands, which the plugin will register with the core Vectir application.
    /// </summary>
    public class CommandDescriptors
    {

        private static List<CommandGroup> commandGroups;
        /// <summary>
        /// Shared by every descriptor below, so changing it changes the delay of all commands at
        /// once.
        /// </summary>
        private readonly static int DefaultEnableDelay = 300;

        static CommandDescriptors()
        {
            BuildCommandGroups();
        }


        public static List<CommandGroup> CommandGroups
        {
            get
            {
                return commandGroups;
            }
        }

        private static void BuildCommandGroups()
        {
            commandGroups = new List<CommandGroup>();

            List<CommandDescriptor> desktopGroup = new List<CommandDescriptor>();

            // IDs are not in list order: Restart is 3 but listed second, and Log off is 1. The
            // plugin passes the ID, not the position, to the controller when a standard command
            // runs.
            desktopGroup.Add(new CommandDescriptor(0,"Shutdown PC", "Shuts down your PC", CommandType.Standard, CommandDescriptors.DefaultEnableDelay));
            desktopGroup.Add(new CommandDescriptor(3, "Restart PC", "Restarts your PC", CommandType.Standard, CommandDescriptors.DefaultEnableDelay));
            desktopGroup.Add(new CommandDescriptor(1, "Log off", "Logs off windows", CommandType.Standard, CommandDescriptors.DefaultEnableDelay));
            desktopGroup.Add(new CommandDescriptor(2, "Standby", "Puts your PC into standby mode", CommandType.Standard, CommandDescriptors.DefaultEnableDelay));
            desktopGroup.Add(new CommandDescriptor(4, "Toggle screensaver", "Turns your screensaver on or off", CommandType.Standard, CommandDescriptors.DefaultEnableDelay));
            // ID 5 is the ID that the plugin routes to the extended command-line handlers.
            desktopGroup.Add(new CommandDescriptor(5, "Command line", "Runs a command line command", CommandType.Extended, CommandDescriptors.DefaultEnableDelay));
            
            CommandGroup deskGroup = new CommandGroup("Windows", desktopGroup);
            commandGroups.Add(deskGroup);

            List<CommandDescriptor> fileGroup = new List<CommandDescriptor>();

            // IDs 100 to 104 are the cases the plugin's RunExtendedCommand sends to
            // RunFileCommand. A file command added here with an ID outside that range would reach
            // no case there, and the call would return false.
            fileGroup.Add(new CommandDescriptor(100, "Open", "Open selected file", CommandType.Extended, CommandDescriptors.DefaultEnableDelay, ContextMenuCommandType.Open));
            fileGroup.Add(new CommandDescriptor(101, "Copy", "Copy selected file", CommandType.Extended, CommandDescriptors.DefaultEnableDelay, ContextMenuCommandType.Copy));
            fileGroup.Add(new CommandDescriptor(102, "Paste", "Paste copied file into selected folder", CommandType.Extended, CommandDescriptors.DefaultEnableDelay, ContextMenuCommandType.Paste));
            fileGroup.Add(new CommandDescriptor(103, "Cut", "Cut selected file", CommandType.Extended, CommandDescriptors.DefaultEnableDelay, ContextMenuCommandType.Cut));
            fileGroup.Add(new CommandDescriptor(104, "Delete", "Delete selected file", CommandType.Extended, CommandDescriptors.DefaultEnableDelay, ContextMenuCommandType.Delete));

            CommandGroup fileGrp = new CommandGroup("File Browser", fileGroup);
            commandGroups.Add(fileGrp);
        }
    }
}
