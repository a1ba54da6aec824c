using System.Collections.Generic;

namespace EvriNo.RemoteProfiles
{
    /// <summary>
    /// This class implements a basic menu item used for both ProfileMenu and ProfileSubMenu. If a 
    /// sub-menu is defined, then this menu item will require a sub-menu to be displayed when 
    /// next accessed, otherwise the menu item will look for a plugin command to execute and 
    /// display the output.
    /// </summary>
    public class ProfileMenuItem
    {
        /// <summary>
        /// Compared with ==, so a match is case-sensitive and exact; RemoteProfile binds data by
        /// this name.
        /// </summary>
        private string name;                            // Menu item (or sub-menu) name
        private ProfileMenuItem parentMenuItem;         // Parent menu item
        /// <summary>
        /// Null until assigned; the constructor leaves it unset, so callers must null-check before
        /// walking it.
        /// </summary>
        private List<ProfileMenuItem> subMenu;          // If this is a menu item with another menu defined, then return that submenu.
        private int menuCommandID;                      // Plugin command to generate menu output. Menu output is the same as the command output.
        private MenuOutputType menuOutputType;          // This menu items command type (list, detail, etc)
        private List<string> databoundItems;            // If a command ID isn't defined, then define a group of items to show in
                                                        // a list, detail or icon menu item
        private bool dataBoundItemsUpdated;

        /// <summary>
        /// Lock object for DataBoundItems. Writers in RemoteProfile recreate it if it is null after
        /// deserialization, so a reader should take the same object.
        /// </summary>
        public object DataBoundItemsAccess = new object();

        /// <summary>
        /// Generic constructor
        /// </summary>
        /// <param name="itemName"></param>
        public ProfileMenuItem(string itemName)
        {
            // DataBoundItems and PageIndexList start as empty lists, so they are never null unless
            // a setter assigns null.
            name = itemName;
            // Starts as None until the profile assigns an output type.
            menuOutputType = MenuOutputType.None;
            databoundItems = new List<string>();
            PageIndexList = new List<int>();
            PageNumber = 0;
            PageIndex = 0;
        }

        /// <summary>
        /// Menu item name
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Pointer to menu item parent
        /// </summary>
        public ProfileMenuItem ParentMenuItem
        {
            get { return parentMenuItem; }
            set { parentMenuItem = value; }
        }

        /// <summary>
        /// If this is a menu item with another menu defined, then return that submenu.
        /// </summary>
        public List<ProfileMenuItem> SubMenu
        {
            get { return subMenu; }
            set { subMenu = value; }
        }

        /// <summary>
        /// Command ID to generate menu output. Menu output is the same as the command output.
        /// </summary>
        public int MenuCommandID
        {
            get { return menuCommandID; }
            set { menuCommandID = value; }
        }

        /// <summary>
        /// This menu items command type (List, detail, etc)
        /// </summary>
        public MenuOutputType MenuOutput
        {
            get {return menuOutputType;}
            set {menuOutputType = value;}
        }

        /// <summary>
        /// If the menu item is a context menu, specify the menu types that it will work with
        /// </summary>
        public ContextMenuCommandType ContextMenuCommandType
        {
            get;
            set;
        }

        /// <summary>
        /// If a command ID isn't defined, then define a group of items to show in
        /// a list, detail or icon menu item
        /// </summary>
        public List<string> DataBoundItems
        {
            // The setter replaces the list reference rather than copying it, so later changes by
            // the caller show up here.
            get { return databoundItems; }
            set { databoundItems = value; }
        }

        /// <summary>
        /// If menu item is using extended commands, then keep track of the selected
        /// extended command index
        /// </summary>
        public int PageNumber
        {
            get;
            set;
        }

        /// <summary>
        /// If the menu item is using extended commands then keep track of the current
        /// page that is being displayed in the menu
        /// </summary>
        public int PageIndex
        {
            get;
            set;
        }

        /// <summary>
        /// If the menu item is using extended commands then keep track of the current page that
        /// is being displayed in the menu
        /// </summary>
        public List<int> PageIndexList
        {
            get;
            set;
        }

        /// <summary>
        /// The baseline number of strings needed in the responce to print the entire page.
        /// This number must always be the same throughout the menu item.  What varies is the 
        /// actual number of strings that get printed out in the menu. For example, if the menu
        /// is particularly long and needs to be scrolled, only the top and bottom menus will
        /// be udated, everything in between will stay the same. Due to the fact that the data
        /// is formatted into a byte array, we cannot count on the data elements being arranged
        /// in any particular position. In this protocol we are using response padding to make
        /// each menu response the exact same size.  
        /// </summary>
        public int BaseReqStringCount
        {
            get;
            set;
        }

        /// <summary>
        /// Keep track of menu data bound items being updated
        /// </summary>
        public bool DataBoundItemsUpdated
        {
            // Set to true by RemoteProfile only after the new list is stored and the lock
            // released; the reader is expected to clear it.
            get { return dataBoundItemsUpdated; }
            set { dataBoundItemsUpdated = value; }
        }
    }
}
