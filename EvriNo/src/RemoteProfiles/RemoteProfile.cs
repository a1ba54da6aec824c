using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace EvriNo.RemoteProfiles
{
    /// <summary>
    /// This class implements a remote profile
    /// </summary>
    [Serializable]
    public class RemoteProfile
    {
        /// <summary>
        /// 0xffff (65535) marks "no command"; it is static but not readonly, so any code could
        /// change it.
        /// </summary>
        public static int NoCloseCommand    = 0xffff;    // Command code if no close command is implemented
        public static int NoSearchCommand   = 0xffff;    // Command code if no search command is implemented

        /// <summary>
        /// Delegates for get profile, this must return a new profile depending on the
        /// display size
        /// </summary>
        /// <param name="profileName"></param>
        /// <param name="screenSize"></param>
        /// <returns></returns>
        public delegate RemoteProfile GetProfileDelegate(string profileName, Size screenSize);
        public delegate System.Collections.Generic.List<string> GetProfileNamesDelegate();

        /// <summary>
        /// Try and support both landscape and portrait modes
        /// </summary>
        /// <param name="profileName"></param>
        /// <param name="screenSizePortrait"></param>
        /// <param name="screenSizeLandscape"></param>
        /// <returns></returns>
        public delegate RemoteProfile GetProfileDelegateL(string profileName, Size screenSizePortrait, Size screenSizeLandscape);

        /// <summary>
        /// Called from the ProfileActive setter before the field changes, so the callback still
        /// sees the old ProfileActive value.
        /// </summary>
        private ProfileActiveStateDelegate activeStateDelegate;

        private RemoteProfileType profileType;        // Remote profile type (statscreen, desktop)
        private int closeProfileKey;    // This command is sent to the PC when the 'back' key is pressed on the device

        private string profileName;                                // Profile name used by the remote profile system
        /// <summary>
        /// None of the control, dialog, menu or image lists is serialized, so they are null after
        /// deserialization and every user null-checks them.
        /// </summary>
        [NonSerialized]
        private List<System.Windows.Controls.Image> profileImages;  // Remote profile images of various sizes to be sent to the device

        private bool profileActive;                        // This becomes active when the profile is driving the screen on the device

        private DesktopSettings desktopSettings;            // Desktop settings if this is a desktop profile

        [NonSerialized]
        private List<ControlDescriptor> controlDescriptors;       // List of all controls used in the remote profile
        [NonSerialized]
        private List<ProfileDialog> dialogs;           // List of dialogs used in the remote profile
        [NonSerialized]
        private List<ProfileMenu> menus;               // List of menus used in the remote profile

        /// <summary>
        /// Generic constructor
        /// </summary>
        /// <param name="type"></param>
        public RemoteProfile(RemoteProfileType type)
        {
            profileType = type;

            profileActive = false;
        }

        /// Copy constructor
        public RemoteProfile(RemoteProfile obj) {
            profileName = obj.ProfileName;
            profileType = obj.ProfileType;
            profileActive = false;
            closeProfileKey = obj.CloseProfileKey;
            if (obj.DesktopProfileSettings != null)
            {
                desktopSettings = new DesktopSettings(obj.DesktopProfileSettings);
            }
        }

        public void BindActiveStateDelegate(ProfileActiveStateDelegate dlgt)
        {
            activeStateDelegate = dlgt;
        }


        /// <summary>
        /// Remote profile type
        /// </summary>
        public RemoteProfileType ProfileType
        {
            get { return profileType; }
        }

        /// <summary>
        /// This command is send to the PC when the back button is pressed on the device
        /// to close the profile.
        /// </summary>
        public int CloseProfileKey
        {
            get { return closeProfileKey; }
            set { closeProfileKey = value; }
        }

        /// <summary>
        /// Profile name used by the remote profile system
        /// </summary>
        public string ProfileName
        {
            get { return profileName; }
            set { profileName = value; }
        }

        public bool Landscape { get; set; }

        public List<System.Windows.Controls.Image> ProfileImages
        {
            get { return profileImages; }
            set { profileImages = value; }
        }


        /// <summary>
        /// This becomes active when the profile is driving the screen on the device
        /// </summary>
        public bool ProfileActive
        {
            get { return profileActive; }
            set
            {
                if (activeStateDelegate != null)
                {
                    activeStateDelegate(value);
                }
                profileActive = value;
            }
        }

        // Properties used for launching PC applications (desktop)
        public bool ApplicationInstalled { get; set; }
        public bool ApplicationOpen { get; set; }
        public bool ApplicationOpening { get; set; }
        public bool ApplicationClosing { get; set; }
        public string ApplicationName { get; set; }

        /// <summary>
        /// These are things specific to the Windows Desktop Profile
        /// </summary>
        public DesktopSettings DesktopProfileSettings
        {
            get { return desktopSettings; }
            set { desktopSettings = value; }
        }

        /// <summary>
        /// List of all controls used in the remote profile
        /// </summary>
        public List<ControlDescriptor> ControlDescriptors
        {
            get { return controlDescriptors; }
            set { controlDescriptors = value; }
        }

        /// <summary>
        /// Field initializers do not run on deserialization, so this lock is null afterwards and is
        /// recreated on first use.
        /// </summary>
        [NonSerialized]
        private object setControlDataLock = new object();

        /// <summary>
        /// This method takes data that is sent from a plugin and locates the control within 
        /// the the profile that has been bound to that data source and then sets
        /// the data within that control
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public void SetDataSink(DataSourceDataWrapper data, string controlName)
        {
            // Does nothing if there are no controls; in that case dialogs with a matching name are
            // not updated either.
            if (controlDescriptors != null)
            {
                if (setControlDataLock == null)
                    setControlDataLock = new object();

                // If the lock is not obtained within 3 seconds, the data is dropped without
                // notice.
                if (System.Threading.Monitor.TryEnter(setControlDataLock, 3000))
                {
                    try
                    {
                        // Every control whose name matches gets the data, not just the first; a
                        // control whose own lock times out is skipped.
                        foreach (ControlDescriptor control in this.controlDescriptors)
                        {
                            if (control.ControlName == controlName)
                            {
                                if (control.ControlDataAccess == null)
                                    control.ControlDataAccess = new object();

                                if (System.Threading.Monitor.TryEnter(control.ControlDataAccess, 3000))
                                {
                                    // The control lock is released even when SetData throws; the
                                    // catch below swallows the error.
                                    try
                                    {
                                        control.SetData(data);
                                    }
                                    finally
                                    {
                                        System.Threading.Monitor.Exit(control.ControlDataAccess);
                                    }
                                }
                            }
                        }

                        // Some dialog box items can have their text set
                        if (dialogs == null)
                            dialogs = new List<ProfileDialog>();

                        foreach (ProfileDialog dlg in this.dialogs)
                        {
                            if (dlg.ControlName == controlName)
                            {
                                if (dlg.ControlDataAccess == null)
                                    dlg.ControlDataAccess = new object();

                                if (System.Threading.Monitor.TryEnter(dlg.ControlDataAccess, 3000))
                                {
                                    try
                                    {
                                        dlg.SetData(data);
                                    }
                                    finally
                                    {
                                        System.Threading.Monitor.Exit(dlg.ControlDataAccess);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // This runs after the catch, so the outer lock is released even when a control
                    // throws.
                    System.Threading.Monitor.Exit(setControlDataLock);
                }
            }
        }

        /// <summary>
        /// List of dialogs used in the remote profile
        /// </summary>
        public List<ProfileDialog> Dialogs
        {
            get { return dialogs; }
            set { dialogs = value; }
        }

        /// <summary>
        /// List of menus used in the remote profile
        /// </summary>
        public List<ProfileMenu> Menus
        {
            get { return menus; }
            set { menus = value; }
        }

        [NonSerialized]
        private object setDataBoundMenuLock = new object();

        /// <summary>
        /// These methods bind data sent over from the plugin to menu items
        /// </summary>
        public void SetDataBoundMenuItems(List<string> menuItems, string menuName, string subMenuName)
        {
            // Never changes from 0, so the message always shows code = 0.
            int errorCode = 0;
            try {
                if (setDataBoundMenuLock == null)
                    setDataBoundMenuLock = new object();

                // If this times out the update is dropped; the try/catch surrounds the call, so an
                // exception before the Exit below leaves this lock held.
                if (System.Threading.Monitor.TryEnter(setDataBoundMenuLock, 3000))
                {
                    if (menus != null)
                    {
                        foreach (ProfileMenu menu in this.menus)
                        {
                            if (menu.Name == menuName)
                            {
                                // Check to make sure menu and submenu are not null
                                if (subMenuName == null)
                                {
                                    if (menu.DataBoundItemsAccess == null)
                                        menu.DataBoundItemsAccess = new object();

                                    if (System.Threading.Monitor.TryEnter(menu.DataBoundItemsAccess, 2000))
                                    {
                                        // Stores the caller's list by reference, not a copy.
                                        menu.DataBoundItems = menuItems;
                                        System.Threading.Monitor.Exit(menu.DataBoundItemsAccess);
                                        // Set after the lock is released, so a reader can see the
                                        // new list before the flag becomes true.
                                        menu.DataBoundItemsUpdated = true;
                                    }
                                }
                                else
                                {
                                    if (menu.MenuItems != null)
                                    {
                                        foreach (ProfileMenuItem submenu in menu.MenuItems)
                                        {
                                            if (submenu.Name == subMenuName)
                                            {
                                                if (submenu.DataBoundItemsAccess == null)
                                                    submenu.DataBoundItemsAccess = new object();

                                                if (System.Threading.Monitor.TryEnter(submenu.DataBoundItemsAccess, 2000))
                                                {
                                                    submenu.DataBoundItems = menuItems;
                                                    System.Threading.Monitor.Exit(submenu.DataBoundItemsAccess);
                                                    submenu.DataBoundItemsUpdated = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    System.Threading.Monitor.Exit(setDataBoundMenuLock);
                }
            }
            catch (Exception ex)
            {
                // A failure is reported through a WPF MessageBox, which blocks the calling thread
                // until it is dismissed.
                MessageBox.Show("code = " + errorCode.ToString() + " ex = " + ex.Message);
            }
        }

        /// <summary>
        /// Uses GetProfileMenu and no profile-wide lock; when names repeat, only the last matching
        /// menu is updated.
        /// </summary>
        public void SetDataBoundMenuItems(string menuName, List<string> menuItems)
        {
            ProfileMenu menu = this.GetProfileMenu(menuName);
            if (menu != null)
            {
                if (menu.DataBoundItemsAccess == null)
                    menu.DataBoundItemsAccess = new object();

                if (System.Threading.Monitor.TryEnter(menu.DataBoundItemsAccess, 2000))
                {
                    menu.DataBoundItems = menuItems;
                    System.Threading.Monitor.Exit(menu.DataBoundItemsAccess);
                    menu.DataBoundItemsUpdated = true;
                }
            }
        }

        /// <summary>
        /// itemTree is the path of item names from the top level down, for example ["Music",
        /// "Albums"].
        /// </summary>
        public void SetDataBoundSubMenuItems(string menuName, List<string> itemTree, List<string> menuItems)
        {
            ProfileMenu menu = this.GetProfileMenu(menuName);
            if (menu != null)
            {
                ProfileMenuItem pItem = RemoteProfile.GetSubMenuItem(menu, itemTree);
                if (pItem != null)
                {
                    if (pItem.DataBoundItemsAccess == null)
                        pItem.DataBoundItemsAccess = new object();

                    if (System.Threading.Monitor.TryEnter(pItem.DataBoundItemsAccess, 2000))
                    {
                        pItem.DataBoundItems = menuItems;
                        System.Threading.Monitor.Exit(pItem.DataBoundItemsAccess);
                        pItem.DataBoundItemsUpdated = true;
                    }
                }
            }
        }

        /// <summary>
        /// No early exit, so with duplicate names the last match wins; returns null when menus is
        /// null or no name matches.
        /// </summary>
        private ProfileMenu GetProfileMenu(string menuName)
        {
            ProfileMenu retMenu = null;
            if (menus != null)
            {
                foreach (ProfileMenu menu in this.menus)
                {
                    if (menu.Name == menuName)
                    {
                        retMenu = menu;
                    }
                }
            }
            return retMenu;
        }

        /// <summary>
        /// Follows itemTree one level at a time. An empty itemTree throws
        /// ArgumentOutOfRangeException on itemTree[0], and a menu with null MenuItems throws in the
        /// foreach.
        /// </summary>
        private static ProfileMenuItem GetSubMenuItem(ProfileMenu menu, List<string> itemTree)
        {
            ProfileMenuItem item = null;
            List<ProfileMenuItem> pItems = menu.MenuItems;
            int x = 0;

            bool itemFound;
            do
            {
                string menuStr = itemTree[x];
                itemFound = false;
                foreach (ProfileMenuItem submenu in pItems)
                {
                    if (submenu.Name == menuStr)
                    {
                        // Only a match at the last path element is returned. An item there does
                        // not need a SubMenu of its own.
                        if (x == itemTree.Count - 1)
                            item = submenu;

                        // The walk goes deeper only through items that have a SubMenu. A path that
                        // stops early or misses a name returns null. When names repeat at one
                        // level, the last match with a SubMenu is the one followed.
                        if (submenu.SubMenu != null)
                        {
                            itemFound = true;
                            pItems = submenu.SubMenu;
                        }
                    }
                }

                x++;
            } while ((x < itemTree.Count) && (itemFound != false));

            return item;
        }

        public delegate void ProfileActiveStateDelegate(bool active);
    }
}
