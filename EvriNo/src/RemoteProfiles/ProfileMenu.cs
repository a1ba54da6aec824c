using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace EvriNo.RemoteProfiles
{
    /// <summary>
    /// This class implements a user menu in the remote profile.  This menu can use plugin
    /// commands to drive menu output as well as data that is bound to the menu
    /// </summary>
    public class ProfileMenu
    {
         /// <summary>
         /// RemoteProfile finds menus by exact, case-sensitive match on this name, and the
         /// first-level lookup keeps the last match.
         /// </summary>
         private string name;                                // Menu name

        private string backMessage;                         // Pressing the back key on the phone sends a message
                                                            // to the plugin with this string in it.

        private string searchMessage;                       // Pressing the search button sends a message to the plugin so
                                                            // it can do something useful like perform a search, bring up
                                                            // a contextual menu, etc.

        private List<ProfileMenuItem> menuItems;            // Current menu items
        /// <summary>
        /// Null until assigned, like menuItems.
        /// </summary>
        private List<ProfileContextMenu> contextMenus;      // Current context menus on the PC

        private int menuLaunchCode;       // Command code used to draw the menu output
        private int menuCloseCode;        // Command code to be sent to the host when the menu is closed
        private int menuSearchCode;       // This code is sent to the host when the search key is pressed
        // on the device

        private MenuType menuType;          // Menu type (list, icon, detail between plugin commands

        /// <summary>
        /// The initial directory that the file browser uses when it is opened
        /// </summary>
        public string FileBrowserInitialDir
        {
            get;
            set;
        }

        // Data has been bound to the menu
        private List<string> databoundItems;        // If data has been set in the menu, then get items from here.
        private bool dataBoundItemsUpdated;

        private Color backgroundColor;          // Menu background color
        private Color selectedItemBackColor;    // Selected item background color

        private Color textColor;                // Text color if using plugin commands to drive the menu output
        private Color selectedItemTextColor;    // Selected item text color

        private MIDPFont midpFont;            // Menu font MIDP font descriptor

        /// <summary>
        /// Constructor. Requires a menu name to be specified by the profile.
        /// </summary>
        /// <param name="menuName"></param>
        public ProfileMenu(string menuName)
        {
            name = menuName;

            // Default colours are taken from the WPF brushes: white background, light blue
            // selection, black text, white selected text.
            backgroundColor = Brushes.White.Color;
            selectedItemBackColor = Brushes.LightBlue.Color;

            textColor = Brushes.Black.Color;
            selectedItemTextColor = Brushes.White.Color;

            // Default font: proportional, small, plain, normal weight.
            midpFont = new MIDPFont(MIDPFontFace.Proportional, MIDPFontSize.Small, MIDPFontStyle.Plain,
                MIDPFontWeight.Normal);

            databoundItems = new List<string>();
        }

        /// <summary>
        /// Lock for DataBoundItems. RemoteProfile holds it only while it swaps the list reference,
        /// then sets DataBoundItemsUpdated afterwards.
        /// </summary>
        public object DataBoundItemsAccess = new object();

        /// <summary>
        /// Menu name
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// The message that is sent to drive the host when the back button
        /// is pressed on the device. 
        /// </summary>
        public string BackMessage
        {
            get { return backMessage; }
            set { backMessage = value; }
        }

        /// <summary>
        /// Message that gets sent to the plugin when the search key is pressed on the device
        /// </summary>
        public string SearchMessage
        {
            get { return searchMessage; }
            set { searchMessage = value; }
        }

        /// <summary>
        /// List of menu items that go into the menu
        /// </summary>
        public List<ProfileMenuItem> MenuItems
        {
            get { return menuItems; }
            set { menuItems = value; }
        }

        /// <summary>
        /// List of menu items that go into the contextual menus
        /// </summary>
        public List<ProfileContextMenu> ContextMenus
        {
            get {return contextMenus;}
            set {contextMenus = value;}
        }

        /// <summary>
        /// Not set within this class.
        /// </summary>
        public ProfileMenuItem PagedMenuItem { get; set; }
        public ProfileMenuItem SelectedMenuItem { get; set; }

        /// <summary>
        /// Command code that brings up the menu
        /// </summary>
        public int MenuLaunchCode
        {
            get { return menuLaunchCode; }
            set { menuLaunchCode = value; }
        }

        /// <summary>
        /// Command code that is sent to the host when the menu closes.
        /// </summary>
        public int MenuCloseCode
        {
            get { return menuCloseCode; }
            set { menuCloseCode = value; }
        }

        /// <summary>
        /// Command code that is sent to the host when the search button is pressed
        /// </summary>
        public int MenuSearchCode
        {
            get { return menuSearchCode; }
            set { menuSearchCode = value; }
        }

        /// <summary>
        /// Menu type like icon menu, list, detail, etc.
        /// </summary>
        public MenuType MenuType
        {
            get { return menuType; }
            set { menuType = value; }
        }

        /// <summary>
        /// If data has been set in the menu, then get items from here.
        /// </summary>
        public List<string> DataBoundItems
        {
            get { return databoundItems; }
            set { databoundItems = value; }
        }

        /// <summary>
        /// Keep track of menu data bound items being updated
        /// </summary>
        public bool DataBoundItemsUpdated
        {
            get { return dataBoundItemsUpdated; }
            set { dataBoundItemsUpdated = value; }
        }

        /// <summary>
        /// Menu background color. If the menu is using plugin commands to drive it, then
        /// this background color will only appear before output gets sent from the plugin.
        /// </summary>
        public Color BackgroundColor
        {
            get { return backgroundColor; }
            set { backgroundColor = value; }
        }

        /// <summary>
        /// Selected menu item background color if using plugin commands to drive the menu
        /// </summary>
        public Color SelectedItemBackColor
        {
            get { return selectedItemBackColor; }
            set { selectedItemBackColor = value; }
        }

        /// <summary>
        /// Text color if using plugin commands to drive the menu
        /// </summary>
        public Color TextColor
        {
            get { return textColor; }
            set { textColor = value; }
        }

        /// <summary>
        /// Selected menu item text color if using plugin commands to drive the menu
        /// </summary>
        public Color SelectedItemTextColor
        {
            get { return selectedItemTextColor; }
            set { selectedItemTextColor = value; }
        }

        /// <summary>
        /// Menu font MIDP font descriptor
        /// </summary>
        public MIDPFont Font
        {
            get { return midpFont; }
            set { midpFont = value; }
        }
    }
}
