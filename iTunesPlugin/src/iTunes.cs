using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Permissions;

using System.Drawing;
using System.Reflection;
using System.IO;
using System.Xml;

using EvriNo;
using RemoteProfiles = EvriNo.RemoteProfiles;
using iTunesPlugin.Commands;
using iTunesPlugin.Events;

using iTunesPlugin.DataSinkSource;
using iTunesPlugin.Control;

namespace iTunesPlugin
{
    /// <summary>
    /// iTunes Sample plugin.
    /// </summary>
    public class iTunes : IVectir
    {
        #region Variables

        /*      PLUGIN ELEMENTS. DO NOT EDIT!      */
        private event PluginEventHandler mainPluginEvent;
        private event DataSourceEventHandler dataSourceEvent;
        private event PluginLogEventHandler logEvent;

        private GetSettingDelegate getSettingDelegate = null;
        private SaveSettingDelegate saveSettingDelegate = null;
        private DeleteSettingDelegate deleteSettingDelegate = null;
        private GetMessageTranslationDelegate getTranslationDelegate = null;
        
        /*      PLUGIN ELEMENTS. DO NOT EDIT!      */

        //Used to manage the COM library, if used
        private ITunesController iTunesController = null;
        #endregion
        #region Interface Methods
        /// <summary>
        /// Initialise the iTunes plugin
        /// </summary>
        public void Initialise()
        {
            ITunesController.ITunesLogDelegate itunesLogDelegate = new ITunesController.ITunesLogDelegate(ITunesLogMessage);
            ITunesController.ITunesEventDelegate itunesEventDelegate = new ITunesController.ITunesEventDelegate(OnITunesEvent);
            ITunesController.ITunesDataEventDelegate itunesDataEventDelegate = new ITunesController.ITunesDataEventDelegate(OnITunesDataEvent);

            //Set the default settings, as these only get set when the dialog is opened, and we shoudl be using the defaults otherwise
            string volumeStepSize = getSettingDelegate("VolumeStepSize");
            if (volumeStepSize == null)
            {
                saveSettingDelegate("VolumeStepSize", "4");
            }

            string maxPlaylistItems = getSettingDelegate("MaxPlaylistItems");
            if (maxPlaylistItems == null)
            {
                saveSettingDelegate("MaxPlaylistItems", "512");
            }
            string limitMenus = getSettingDelegate("LimitMenuItems");
            if (limitMenus == null)
            {
                saveSettingDelegate("LimitMenuItems", "false");
            }

            //This needs to be set up at startup
            iTunesController = new ITunesController(itunesLogDelegate, itunesEventDelegate, itunesDataEventDelegate, getSettingDelegate);
        }

        /// <summary>
        /// Run when the plugin is closed, or Vectir is shut down
        /// </summary>
        public void ClosePlugin()
        {
            if (iTunesController != null)
            {
                iTunesController.CloseController();
            }
        }

        /// <summary>
        /// Run when a Plugin is enabled or started.
        /// </summary>
        public void EnablePlugin()
        {
        }

        /// <summary>
        /// Run when a Plugin is disabled or stopped.
        /// </summary>
        public void DisablePlugin()
        {
        }

        /// <summary>
        /// The type of this Vectir Plugin
        /// NOTE: Event generator plugins are currently not supported by 
        /// the library and will only recieve a limited set of methods 
        /// to comunicate with.
        /// </summary>
        public PluginType TypeOfPlugin
        {
            get
            {
                return PluginType.Application;
            }
        }

        /// <summary>
        /// Name of Plugin
        /// </summary>
        public String PluginName
        {
            get
            {
                return "iTunes";
            }
        }

        /// <summary>
        /// Name of Author
        /// </summary>
        public String Author
        {
            get
            {
                return "Zenrimex Technology";
            }
        }

        /// <summary>
        /// Release date of Plugin
        /// </summary>
        public DateTime ReleaseDate
        {
            get
            {
                return GetBuildDateTime();
            }
        }

        /// <summary>
        /// Application assigned ID to this plugin
        /// </summary>
        public int PluginID
        {
            get
            {
                return 10003;
            }
        }

        /// <summary>
        /// Plugin icon which is 16x16 pixels.
        /// This is used in the Plugins Tab to indicate plugin handlers
        /// </summary>
        public System.Drawing.Image Icon
        {
            get
            {
                Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("iTunesPlugin.Resources.iTunes16x16.png");
                // The bitmap needs its stream while it lives, so a copy is returned instead.
                Bitmap loaded = new Bitmap(stream);
                Bitmap icon = new Bitmap(loaded);
                loaded.Dispose();
                stream.Dispose();
                return icon;
            }
        }

        /// <summary>
        /// Call this to display any plugin properites dialog.
        /// </summary>
        public void ShowPluginDialog()
        {
            ITunesDialog.SaveDialogSettingDelegate saveDelegate = new ITunesDialog.SaveDialogSettingDelegate(OnDialogSettingChanged);
            ITunesDialog dialog = new ITunesDialog(getSettingDelegate, saveDelegate);

            string prePlaylistItems = getSettingDelegate("MaxPlaylistItems");
            string preLimitMenus = getSettingDelegate("LimitMenuItems");
            
            dialog.ShowDialog();

            string postPlaylistItems = getSettingDelegate("MaxPlaylistItems");
            string postLimitMenus = getSettingDelegate("LimitMenuItems");

            if (prePlaylistItems != postPlaylistItems || preLimitMenus != postLimitMenus)
            {
                //The menu or playlist items have changed
                if (iTunesController != null)
                {
                    iTunesController.RefreshPlaylistsAsync(); //Set the playlists
                    iTunesController.RefreshPlaylistItemsAsync();
                    iTunesController.RefreshMenusAsync();
                }
            }
        }

        /// <summary>
        /// Bind the function getSetting delegate to this plugin. 
        /// IMPORTANT - The first thing to be called after plugin has been created (and through Initialise())
        /// </summary>
        /// <param name="getSettingDelegate">Get setting function delegate</param>
        public void BindGetSettingDelegate(GetSettingDelegate getSettingDelegate)
        {
            this.getSettingDelegate = getSettingDelegate;
        }

        /// <summary>
        /// Bind the function saveSetting delegate to this plugin. 
        /// IMPORTANT - The first thing to be called after plugin has been created
        /// </summary>
        /// <param name="saveSettingDelegate">Save setting function delegate</param>
        public void BindSaveSettingDelegate(SaveSettingDelegate saveSettingDelegate)
        {
            this.saveSettingDelegate = saveSettingDelegate;
        }

        /// <summary>
        /// Bind the function deleteSetting delegate to this plugin. 
        /// IMPORTANT - The first thing to be called after plugin has been created
        /// </summary>
        /// <param name="deleteSettingDelegate">Delete setting function delegate</param>
        public void BindDeleteSettingDelegate(DeleteSettingDelegate deleteSettingDelegate)
        {
            this.deleteSettingDelegate = deleteSettingDelegate;
        }

        /// <summary>
        /// This is required to allow relative paths, etc
        /// </summary>
        /// <param name="getMessageTranslationDelegate"></param>
        public void BindGetMessageTranslationDelegate(GetMessageTranslationDelegate getMessageTranslationDelegate)
        {
            getTranslationDelegate = getMessageTranslationDelegate;
        }

        /// <summary>
        /// This delegate is used exclusivley by remote profiles to allow for persistant connections
        /// for things like RS485
        /// </summary>
        /// <param name="refreshDatasinkDelegate"></param>
        public void BindRefreshDatasinkDelegate(RefreshDatasinkDelegate refreshDatasinkDelegate)
        {

        }

        /// <summary>
        /// Get a list of command groups that this plugin can process.
        /// This is required to build the command list in the main application
        /// </summary>
        public List<CommandGroup> CommandGroups
        {
            get
            {
                //We need to provide a list of commands and their details
                List<CommandGroup> groupList = new List<CommandGroup>() {
                    new CommandGroup() { GroupName = "Playback", Commands = CommandLists.PlaybackCommands },
                    new CommandGroup() { GroupName = "Volume", Commands = CommandLists.VolumeCommands },
                    new CommandGroup() { GroupName = "Playlist", Commands = CommandLists.PlaylistCommands },
                    new CommandGroup() { GroupName = "Window", Commands = CommandLists.WindowCommands },
                };

                return groupList;
            }
        }

        /// <summary>
        /// Use this to define a command from a command id.
        /// Null on failure
        /// </summary>
        /// <param name="commandID"></param>
        /// <returns></returns>
        public ExtendedCommand GetExtendedCommand(int commandID)
        {
            if (iTunesController != null)
            {
                return iTunesController.GetExtendedCommand(commandID);
            }
            return null;
        }

        /// <summary>
        /// Use this to define (and refine) a command from a command id. Use exisitngCommand to base the new command on
        /// </summary>
        /// <param name="commandID"></param>
        /// <param name="existingCommand"></param>
        public ExtendedCommand EditExtendedCommand(int commandID, ExtendedCommand existingCommand)
        {
            if (iTunesController != null)
            {
                return iTunesController.EditExtendedCommand(commandID, existingCommand);
            }
            return null; //Return null on failure
        }

        /// <summary>
        /// Use this to run a command with no payload, e.g Pause or PlayNextTrack
        /// </summary>
        /// <param name="commandID"></param>
        /// <returns></returns>
        public bool RunStandardCommand(int commandID)
        {
            if (iTunesController != null)
            {
                return iTunesController.RunStandardCommand(commandID);
            }
            return false; //Return false on failure
        }

        /// <summary>
        /// Use this to receive run commands that recieve payloads 
        /// (e.g. PlayTrack(iTunesTrackId))
        /// </summary>
        /// <param name="commandID"></param>
        /// <param name="payload"></param>
        public bool RunExtendedCommand(int commandID, List<CommandPayload> payload)
        {
            if (iTunesController != null)
            {
                return iTunesController.RunExtendedCommand(commandID, payload);
            }
            return false; //Return false on failure
        }

        /// <summary>
        /// Get a list of the event groups that this plugin can respond to.
        /// This is required to build the Event list in the main application
        /// </summary>
        public List<EventGroup> EventGroups
        {
            get
            {
                //Return all of the event groups owned by this plugin
                return EventList.EventGroupList;
            }
        }

        #region Events
        /// <summary>
        /// A standard plugin event has occured. The eventArgs will indiciate the details
        /// </summary>
        public event PluginEventHandler PluginEvent
        {
            add
            {
                mainPluginEvent += value;
            }
            remove
            {
                mainPluginEvent -= value;
            }
        }

        /// <summary>
        /// A standard plugin event has occured. The eventArgs will indiciate the details
        /// </summary>
        public event DataSourceEventHandler DataSourceEvent
        {
            add
            {
                dataSourceEvent += value;
            }
            remove
            {
                dataSourceEvent -= value;
            }
        }

        /// <summary>
        /// A standard plugin event has occured. The eventArgs will indiciate the details
        /// </summary>
        public event PluginLogEventHandler PluginLogEvent
        {
            add
            {
                logEvent += value;
            }
            remove
            {
                logEvent -= value;
            }
        }

        #endregion

        /// <summary>
        /// Get the current plugin data source values
        /// </summary>
        public List<DataGroup> DataSourceGroups
        {
            get
            {
                //Return all of the Datasource groups owned by this plugin
                List<DataGroup> groups = new List<DataGroup>() 
                {
                    new DataGroup() { GroupName = "Track", DataList = DataLists.TrackDataSources },
                    new DataGroup() { GroupName = "Playlist", DataList = DataLists.PlaylistDataSources },
                    new DataGroup() { GroupName = "Volume", DataList = DataLists.VolumeDataSources },
                    new DataGroup() { GroupName = "Application", DataList = DataLists.ApplicationDataSources },
                };

                return groups;
            }
        }

        /// <summary>
        /// Get the datasinks that this plugin holds. This is requested after a DatasinkLookupEvent
        /// has been invoked and Vectir requires more information on this plugin.
        /// </summary>
        public List<DataGroup> DataSinkGroups
        {
            get
            {
                //Return all of the Datasink groups owned by this plugin
                List<DataGroup> groups = new List<DataGroup>()
                {
                    new DataGroup() { GroupName = "Volume", DataList = DataLists.VolumeDataSinks },
                    new DataGroup() { GroupName = "Playlist", DataList = DataLists.PlaylistDataSinks },
                };
                return groups;
            }
        }

        /// <summary>
        /// Allows Vectir to request to refresh a specific datasource
        /// </summary>
        /// <param name="dataID">Datasource ID to refresh</param>
        /// <returns>Always true</returns>
        public bool RefreshDataSource(int dataID)
        {
            if (iTunesController != null)
            {
                iTunesController.RefreshDataSource(dataID);
            }
            return true;
        }

        /// <summary>
        /// Use this to set a soft boolean
        /// </summary>
        /// <param name="dataID">Datasink id to set</param>
        /// <param name="data">Value to be set</param>
        public bool SetBooleanData(int dataID, bool data)
        {
            //We dont handle any boolean datasinks
            return true;
        }

        /// <summary>
        /// Use this to set an soft integer
        /// </summary>
        /// <param name="dataID">Datasink id to set</param>
        /// <param name="data">Value to be set</param>
        public bool SetIntegerData(int dataID, int data)
        {
            bool result = true;

            if (iTunesController != null)
            {
                switch (dataID)
                {
                    case DataID.VOLUME_SINK:
                        result = iTunesController.SetVolume(data);
                        break;
                    default:
                        result = false; //Return false on failure
                        break;
                }
            }
            else
            {
                result = false; //Return false because controller is closed/closing
            }

            return result;
        }

        /// <summary>
        /// Use this to set an soft integer list
        /// </summary>
        /// <param name="dataID">Datasink id to set</param>
        /// <param name="data">Value to be set</param>
        public bool SetIntegerList(int dataID, List<int> data)
        {
            //We dont handle any Integerlist type of datasinks
            return true;
        }

        /// <summary>
        /// Use this to set a string
        /// </summary>
        /// <param name="dataID">Datasink id to set</param>
        /// <param name="data">Value to be set</param>
        public bool SetStringData(int dataID, string data)
        {
            bool result = true;

            //We are going to load an iTunes playlist
            switch (dataID)
            {
                case DataID.PLAYLIST_SINK:
                    if (!iTunesController.LoadITunesPlaylist(data))
                    {
                        ITunesLogMessage("iTunes plugin failed to load playlist '" + data + "'.", EvriNo.PluginLogCategory.General);
                        result = false;
                    }
                    break;
                case DataID.PLAYLIST_ITEMS_SINK:
                    if (!iTunesController.LoadPlaylistItem(data))
                    {
                        ITunesLogMessage("iTunes plugin failed to load item '" + data + "'.", EvriNo.PluginLogCategory.General);
                        result = false;
                    }
                    break;
                case DataID.ALBUM_SINK:
                    if (!iTunesController.LoadAlbum(data))
                    {
                        ITunesLogMessage("iTunes plugin failed to load album '" + data + "'.", EvriNo.PluginLogCategory.General);
                        result = false;
                    }
                    break;
                case DataID.ARTIST_SINK:
                    if (!iTunesController.LoadArtist(data))
                    {
                        ITunesLogMessage("iTunes plugin failed to load artist '" + data + "'.", EvriNo.PluginLogCategory.General);
                        result = false;
                    }
                    break;
                case DataID.PLAYLIST_AND_ITEM_SINK:
                    if (!iTunesController.LoadPreviewPlaylistAndItem(data))
                    {
                        ITunesLogMessage("iTunes plugin failed to load playlist preview item'" + data + "'.", EvriNo.PluginLogCategory.General);
                        result = false;
                    }
                    break;
                case DataID.PREVIEW_PLAYLIST_SINK:
                    if (!iTunesController.LoadPlaylistPreview(data))
                    {
                        ITunesLogMessage("iTunes plugin failed to load playlist preview '" + data + "'.", EvriNo.PluginLogCategory.General);
                        result = false;
                    }
                    break;
                case DataID.PREVIEW_ALBUMS_SINK:
                    if (!iTunesController.LoadAlbumPreview(data))
                    {
                        ITunesLogMessage("iTunes plugin failed to load album preview '" + data + "'.", EvriNo.PluginLogCategory.General);
                        result = false;
                    }
                    break;
                case DataID.PREVIEW_ARTISTS_SINK:
                    if (!iTunesController.LoadArtistPreview(data))
                    {
                        ITunesLogMessage("iTunes plugin failed to load artist preview '" + data + "'.", EvriNo.PluginLogCategory.General);
                        result = false;
                    }
                    break;
                case DataID.PREVIEW_COMPOSERS_SINK:
                    if (!iTunesController.LoadComposerPreview(data))
                    {
                        ITunesLogMessage("iTunes plugin failed to load composer preview '" + data + "'.", EvriNo.PluginLogCategory.General);
                        result = false;
                    }
                    break;
                case DataID.PREVIEW_GENRES_SINK:
                    if (!iTunesController.LoadGenrePreview(data))
                    {
                        ITunesLogMessage("iTunes plugin failed to load genre preview '" + data + "'.", EvriNo.PluginLogCategory.General);
                        result = false;
                    }
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Use this to set an soft string list
        /// </summary>
        /// <param name="dataID">Datasink id to set</param>
        /// <param name="data">Value to be set</param>
        public bool SetStringList(int dataID, List<string> data)
        {
            //This plugin doesnt handle any string list datasinks
            return true;
        }

        /// <summary>
        /// Use this to set an image
        /// </summary>
        /// <param name="dataID">Datasink id to set</param>
        /// <param name="data">Value to be set</param>
        public bool SetImageData(int dataID, Image data)
        {
            //Image data type not implemented in this plug-in.
            return false;
        }

        /// <summary>
        /// Use this to set an soft object
        /// </summary>
        /// <param name="dataID">Datasink id to set</param>
        /// <param name="dataObj">Value to be set</param>
        public bool SetObjectData(int dataID, object dataObj)
        {
            //This plugin doesnt handle any type of object datasink
            return true;
        }

        /// <summary>
        /// This delegate is used exclusivley by remote profiles.
        /// A remote profile is passed an array of names the plugin
        /// has for profiles
        /// </summary>
        /// <param name="dlgt"></param>
        public void BindGetProfileNamesDelegate(RemoteProfiles.RemoteProfile.GetProfileNamesDelegate dlgt)
        {

        }

        /// <summary>
        /// This delegate is used exclusivley by remote profiles.
        /// A remote profile is passed the full profile definition
        /// </summary>
        /// <param name="dlgt"></param>
        public void BindGetProfileDelegate(RemoteProfiles.RemoteProfile.GetProfileDelegate dlgt)
        {

        }
    
        /// <summary>
        /// This delegate is used exclusivley by remote profiles.
        /// A remote profile is passed the full profile definition
        /// </summary>
        /// <param name="dlgt"></param>
        public void BindGetProfileDelegateL(RemoteProfiles.RemoteProfile.GetProfileDelegateL dlgt)
        {

        }


        #endregion

        #region Plugin Event Invokes

        /// <summary>
        /// Invokie the mainPluginEvent
        /// </summary>
        /// <param name="eventArgs"></param>
        private void OnITunesEvent(PluginEventArgs eventArgs)
        {
            mainPluginEvent(this, eventArgs);
        }

        /// <summary>
        /// Invokie the mainDataEvent
        /// </summary>
        /// <param name="eventArgs"></param>
        private void OnITunesDataEvent(DataSourceEventArgs eventArgs)
        {
            dataSourceEvent(this, eventArgs);
        }

        /// <summary>
        /// Log a message from the ITunes controller
        /// </summary>
        /// <param name="mssg"></param>
        private void ITunesLogMessage(string mssg, PluginLogCategory category)
        {
            PluginLogEventArgs privateLogArgs = new PluginLogEventArgs(mssg, category);
            logEvent(this, privateLogArgs);
        }


        /// <summary>
        /// Really lazy method of getting the build age
        /// http://stackoverflow.com/questions/1600962/displaying-the-build-date
        /// 
        /// NOTE: This doesnt work when a post build event changes the file timestamp.
        /// </summary>
        /// <returns></returns>
        public static DateTime GetBuildDateTime()
        {
            return System.IO.File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location);
        }

        #endregion

        /// <summary>
        /// Occurs when a setting is changed in the dialog
        /// </summary>
        /// <param name="value"></param>
        private void OnDialogSettingChanged(string key, string value)
        {
            saveSettingDelegate(key, value);
        }

        delegate void ReportErrorDelegate(string message);
        /// <summary>
        /// Report an error to the X plugin repository, so we can harvest
        /// for plugin improvements
        /// </summary>
        /// <param name="message"></param>
        public static void ReportError(string message)
        {
            ReportErrorDelegate erd = new ReportErrorDelegate(ReportErrorMethod);
            erd.BeginInvoke(message, null, null);
        }

        private static void ReportErrorMethod(string message)
        {
            try
            {
                string url = "http://www.plugin-reports.example/download/pc/itunespluginexception-" + Uri.EscapeDataString(message) + ".xml";
                XmlTextReader reader = new XmlTextReader(url);
                if (reader != null)
                {
                    reader.DtdProcessing = DtdProcessing.Ignore;
                    reader.MoveToContent();
                    reader.Close();
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
