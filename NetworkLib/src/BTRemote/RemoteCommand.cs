/*
 * Holds one command sent by a remote client: the profile name, the command type, and either a data
 * source ID and value or a command code with menu name, item name and two index values. Each of
 * the four constructors fills a different subset of fields, and the rest keep their defaults of
 * null strings and zero integers. Only CommandCode, Data1 and Data2 can be changed after
 * construction.
 */
using System;

namespace BTRemote
{
    public class RemoteCommand
    {
        // main constructor. used for most message/command types
        public RemoteCommand(String profile, ClientCommandType cmndType, int dataID, int data)
        {
            // The command code, menu names and Data1/Data2 are left unset here, so they read as 0
            // or null.
            profileName    = profile;
            typeOfCommand  = cmndType;
            dataSourceID   = dataID;
            dataSourceData = data;
        }

        // second constructor. used for executing menu items
        public RemoteCommand(String profile, ClientCommandType cmndType, int commandCode, String menuName, 
            String menuItem, int contextMenuIndex, int contextMenuItemIndex)
        {
            profileName    = profile;
            typeOfCommand  = cmndType;                                      
            // `this.` is required because the parameter has the same name as the field.
            this.commandCode = commandCode;
            menu           = menuName;
            menuItemName   = menuItem;
            // The context menu indexes go into the general-purpose Data1/Data2 slots, so a reader
            // has to check TypeOfCommand to know what they mean.
            data1          = contextMenuIndex;
            data2          = contextMenuItemIndex;
        }

	    // third constructor. 
        public RemoteCommand(String profile, ClientCommandType cmndType, int code,
            String menuName, String itemName)
        {
            // Data1 and Data2 stay 0 here, which looks the same as a real index of 0.
            profileName = profile; 
            typeOfCommand = cmndType; 
            commandCode = code; 
            menu = menuName; 
            menuItemName = itemName; 
        }

	    // fourth constructor. 
        public RemoteCommand(String profile, ClientCommandType cmndType, int code)
        {
            // MenuName and MenuItemName return null for commands built this way.
            profileName   = profile; 
            typeOfCommand = cmndType; 
            commandCode   = code; 
        }
        
        public String ProfileName
        {
            get {return profileName;}
        }
        
        public ClientCommandType TypeOfCommand
        {
            get { return typeOfCommand; }
        }

        public int CommandCode
        {
            get { return commandCode;   }
            set { commandCode = value;  }
        }

        public String MenuItemName
        {
            get { return menuItemName; }
        }

        public String MenuName
        {
            get { return menu; }
        }

        public int DataSourceID
        {
            get { return dataSourceID; }
        }

        public int DataSourceData
        {
            get { return dataSourceData; }
        }

        public int Data1
        {
            get { return data1;        }
            set { data1 = value;       }
        }

        public int Data2
        {
            get { return data2;         }
            set { data2 = value;        }
        }

        /// <summary>
        /// The fields have no readonly modifier, but only those behind the three setters can change
        /// after construction.
        /// </summary>
        private String profileName;
        private ClientCommandType typeOfCommand;
        private int commandCode;
        private String menuItemName;
        private String menu;
        private int dataSourceID;       
        private int dataSourceData;
        private int data1;
        private int data2;
    }
}
