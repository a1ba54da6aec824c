using System.Collections.Generic;

namespace EvriNo.RemoteProfiles
{
    /// <summary>
    /// This class can be thought of as a library of menu items with a name. Multiple
    /// profile menu items can refer to a single profile context menu
    /// </summary>
    public class ProfileContextMenu
    {
        /// <summary>
        /// Null until assigned.
        /// </summary>
        private List<ProfileMenuItem> menuItems;    // Menu items contained in this submenu

        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Context menu only works with specific file types. For example, a zip
        /// menu wouldn't show up if you right-clicked an image.
        /// </summary>
        public ContextMenuFileTypes ContextMenuFileType
        {
            get;
            set;
        }

        /// <summary>
        /// If the ContextMenuFileType is set to CustomFileTypes, then 
        /// specify the custom file types here as a comma seperated list (.bmp, .jpg, .exe)
        /// </summary>
        public string CustomFileTypes
        {
            // Free text; this class does not parse or check it.
            get;
            set;
        }

        /// <summary>
        /// Menu items contained in this submenu
        /// </summary>
        public List<ProfileMenuItem> MenuItems
        {
            get { return menuItems; }
            set { menuItems = value; }
        }
    }
}
