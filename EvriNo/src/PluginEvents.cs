/*
 * Plain data types for what plugins expose and report: events, commands and data descriptors
 * gathered into named groups, command payloads, and two EventArgs classes. PluginEventArgs carries
 * an event string and is marked Standard or RemoteProfile by whichever constructor builds it. The
 * remote-profile variants also carry the profile name, the menu and item names and, for context
 * menus, two indices. DataSourceEventArgs repeats the DataSourceDataWrapper scheme of one typed
 * payload plus a DataType tag. The types hold only per-instance state and need no call order,
 * since their constructors only assign values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using EvriNo.RemoteProfiles;

namespace EvriNo
{
    /// <summary>
    /// The parameterless constructor leaves ID at 0 and Name and Description null until the setters
    /// are used.
    /// </summary>
    public class EventDescriptor
    {
        public EventDescriptor()
        {

        }

        public EventDescriptor(int id, string name, string description)
        {
            ID = id;
            Name = name;
            Description = description;
        }

        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class PluginEventArgs : EventArgs
    {
        string eventString;
        PluginEventType eventType;
        
        // Remote profile events
        RemoteProfileEventType profileEventType;
        string menuItemName;
        string menuName;
        string rmtProfileName;

        /// <summary>
        /// Standard events set only the string. ProfileEventType keeps its enum default, the menu
        /// names stay null and both context indices stay 0.
        /// </summary>
        public PluginEventArgs(string eventStr)
        {
            eventType = PluginEventType.Standard;
            eventString = eventStr;
        }

        /// <summary>
        /// The eventType parameter shadows the field of the same name, so this. is what makes the
        /// assignments reach the fields; PluginEventType is fixed to RemoteProfile here.
        /// </summary>
        public PluginEventArgs(string eventStr, string profileName, RemoteProfileEventType eventType, 
            string menu, string menuItem)
        {
            eventString = eventStr;
            rmtProfileName = profileName;

            this.eventType = PluginEventType.RemoteProfile;
            this.profileEventType = eventType;

            // These items are only valid if this event is a remote profile menu event
            this.menuName = menu;
            this.menuItemName = menuItem;
        }

        /// <summary>
        /// ProfileEventType is always ContextMenu for this overload. The two indices are its only
        /// fields that are also settable later.
        /// </summary>
        public PluginEventArgs(string eventStr, string profileName, string menu,
            string menuItem, int contextMenuIndex, int contextMenuItemIndex)
        {
            eventString = eventStr;
            rmtProfileName = profileName;

            this.eventType = PluginEventType.RemoteProfile;
            this.profileEventType = RemoteProfileEventType.ContextMenu;

            // These items are only valid if this event is a remote profile menu event
            this.menuName = menu;
            this.menuItemName = menuItem;
            this.ContextMenuIndex = contextMenuIndex;
            this.ContextMenuItemIndex = contextMenuItemIndex;
        }



        /// <summary>
        /// This is the only backing field with a setter. Type, profile and menu values are fixed
        /// once the object is constructed.
        /// </summary>
        public string EventString
        {
            get { return eventString; }
            set { eventString = value; }
        }

        public PluginEventType PluginEventType
        {
            get { return eventType; }
        }

        public RemoteProfileEventType ProfileEventType
        {
            get { return profileEventType; }
        }

        public string MenuItemName
        {
            get { return menuItemName; }
        }

        public string MenuName
        {
            get { return menuName; }
        }

        public string RemoteProfileName
        {
            get { return rmtProfileName; }
        }

        /// <summary>
        /// Only the context-menu constructor fills this and ContextMenuItemIndex; elsewhere they
        /// read 0 unless assigned.
        /// </summary>
        public int ContextMenuIndex
        {
            get;
            set;
        }

        public int ContextMenuItemIndex
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Same constructor and DataType scheme as DataSourceDataWrapper, but usable as event data. A
    /// reader must check DataType before choosing which payload property to read.
    /// </summary>
    public class DataSourceEventArgs : EventArgs
    {
        public DataSourceEventArgs(int dataID, bool data)
        {
            DataID = dataID;
            BooleanData = data;
            DataType = typeof(bool);
        }

        public DataSourceEventArgs(int dataID, int data)
        {
            DataID = dataID;
            IntegerData = data;
            DataType = typeof(int);
        }

        public DataSourceEventArgs(int dataID, List<int> data)
        {
            DataID = dataID;
            IntegerList = data;
            DataType = typeof(List<int>);
        }

        public DataSourceEventArgs(int dataID, string data)
        {
            DataID = dataID;
            StringData = data;
            DataType = typeof(string);
        }

        public DataSourceEventArgs(int dataID, List<string> data)
        {
            DataID = dataID;
            StringList = data;
            DataType = typeof(List<string>);
        }

        public DataSourceEventArgs(int dataID, Image data)
        {
            DataID = dataID;
            ImageData = data;
            DataType = typeof(Image);
        }

        /// <summary>
        /// The runtime type becomes DataType and the value is stored only in ObjectData. A null
        /// argument throws at GetType.
        /// </summary>
        public DataSourceEventArgs(int dataID, object data)
        {
            DataID = dataID;
            ObjectData = data;
            DataType = data.GetType();
        }

        public bool BooleanData { get; set; }
        public int IntegerData { get; set; }
        public List<int> IntegerList { get; set; }
        public string StringData { get; set; }
        public List<string> StringList { get; set; }
        public Image ImageData { get; set; }
        public object ObjectData { get; set; }
        public bool RemoteProfileDataSource {get;set;}
        public string RemoteProfileName { get; set; }
        public Type DataType { get; set; }
        public int DataID { get; set; }
        /// <summary>
        /// Constructors never set PluginID, RemoteProfileDataSource or RemoteProfileName, so they
        /// need explicit assignment.
        /// </summary>
        public int PluginID { get; set; }
    }

    public class CommandGroup
    {
        public CommandGroup()
        {

        }

        /// <summary>
        /// The list reference is stored as passed, so later changes to that list also show up
        /// through Commands. The same holds for EventGroup and DataGroup.
        /// </summary>
        public CommandGroup(string groupName, List<CommandDescriptor> commands)
        {
            GroupName = groupName;
            Commands = commands;
        }

        public string GroupName { get; set; }
        public List<CommandDescriptor> Commands { get; set; }
    }

    public class EventGroup
    {
        public EventGroup()
        {

        }

        public EventGroup(string groupName, List<EventDescriptor> events)
        {
            GroupName = groupName;
            Events = events;
        }

        public string GroupName { get; set; }
        public List<EventDescriptor> Events { get; set; }
    }

    public class DataGroup
    {
        public DataGroup()
        {

        }

        public DataGroup(string groupName, List<DataDescriptor> data)
        {
            GroupName = groupName;
            DataList = data;
        }

        public string GroupName { get; set; }
        public List<DataDescriptor> DataList { get; set; }
    }

    [Serializable]
    public class CommandPayload
    {
        public CommandPayload()
        {

        }

        /// <summary>
        /// Copies both properties into a new instance. Because StringData is an immutable string,
        /// the two payloads stay independent. A null copyPayload throws.
        /// </summary>
        public CommandPayload(CommandPayload copyPayload)
        {
            StringData = copyPayload.StringData;
            IntegerData = copyPayload.IntegerData;
        }

        public string StringData { get; set; }
        public int IntegerData { get; set; }
    }

    /// <summary>
    /// This class should only be used with context menus. 
    /// </summary>
    public class ExtendedCommand
    {
        public string Name { get; set; }                         // Filepath
        public List<CommandPayload> Payload { get; set; }        // String data can be file or folder. Integer data can be file/folder size
        public bool CommandUpdated { get; set; }

        // Default constructor so that we can serialize the class
        public ExtendedCommand()
        {

        }
    }

    public class CommandDescriptor
    {
        public CommandDescriptor()
        {

        }

        /// <summary>
        /// This overload leaves ContextMenuCommandType at its enum default; only the next overload
        /// sets it.
        /// </summary>
        public CommandDescriptor(int id, string name, string description, CommandType type, int enableDelay)
        {
            ID = id;
            Name = name;
            Type = type;
            EnableDelay = enableDelay;
            Description = description;
        }

        public CommandDescriptor(int id, string name, string description, CommandType type, int enableDelay,
            ContextMenuCommandType contextMenuCommandType)
        {
            ID = id;
            Name = name;
            Type = type;
            EnableDelay = enableDelay;
            Description = description;
            ContextMenuCommandType = contextMenuCommandType;
        }

        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public CommandType Type { get; set; }
        public int EnableDelay { get; set; }
        public ContextMenuCommandType ContextMenuCommandType { get; set; }
    }
}
