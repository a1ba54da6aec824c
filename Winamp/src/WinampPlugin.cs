using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.IO;
using System.Security.Permissions;
using EvriNo;
using EvriNo.RemoteProfiles;

namespace Winamp
{
	/// <summary>
	/// The main plugin for Winamp
	/// </summary>
	[SecurityPermission(SecurityAction.Demand, ControlAppDomain=true)]
	public class WinampPlugin : IVectir
	{
		/// <summary>
		/// Created in Initialise and used by nearly every member; Initialise must run before
		/// commands, data sinks or ClosePlugin are called, or they dereference null.
		/// </summary>
		private WinampController winampController;
        /// <summary>
        /// Bound by the host through BindGetSettingDelegate; Initialise calls it directly, so
        /// binding has to happen before Initialise.
        /// </summary>
        private GetSettingDelegate getSettingDelegate;
        private SaveSettingDelegate saveSettingDelegate;
        /// <summary>
        /// Stored when bound but never read in this class.
        /// </summary>
        private DeleteSettingDelegate deleteSettingDelegate;
        /// <summary>
        /// Stored when bound but never read in this class.
        /// </summary>
        private GetMessageTranslationDelegate getTranslationDelegate;

        /// <summary>
        /// Order matters: the controller is built before defaults are written, so it gets the
        /// settings delegate but any defaults seeded below are not yet saved when the constructor
        /// runs.
        /// </summary>
        public virtual void Initialise()
        {
            // initialise the dataSource delegates
            WinampEventDelegate winampEventHandler = new WinampEventDelegate(OnWinampEvent);
            // Each handler wraps a private method that re-raises through this plugin's public
            // events, so the controller never needs a reference to the plugin.
            WinampDataEventDelegate winampDataEventHandler = new WinampDataEventDelegate(OnWinampDataEvent);
            WinampLogDelegate winampLogHandler = new WinampLogDelegate(this.WinampLogMessage);

            // Create the controller
            winampController = new WinampController(getSettingDelegate, winampEventHandler, winampDataEventHandler, winampLogHandler);

            // Update settings if needed
            if(getSettingDelegate("VolumeStepSize") == null)
            {
                // Settings are stored as strings, so numbers and booleans are saved in text form.
                saveSettingDelegate("VolumeStepSize", "4");
            }
            if (getSettingDelegate("MaxPlaylistItems") == null)
            {
                saveSettingDelegate("MaxPlaylistItems", "512");
            }
            if (getSettingDelegate("LimitMenuItems") == null)
            {
                saveSettingDelegate("LimitMenuItems", "false");
            }
        }

        /// <summary>
        /// Clean up after ourselves.
        /// </summary>
        /// <returns></returns>
        public virtual void ClosePlugin()
        {
            // Throws if Initialise never ran, since the controller is only created there.
            winampController.CloseController();
        }

        public virtual void EnablePlugin()
        {
        }

        public virtual void DisablePlugin()
        {
        }

        /// <summary>
        /// Get the type of this plugin
        /// </summary>
        /// <returns></returns>
        public virtual PluginType TypeOfPlugin
        {
            get
            {
                return PluginType.Application;
            }
        }

        /// <summary>
        /// Name of Winamp plugin
        /// </summary>
        /// <returns></returns>
        public virtual string PluginName
        {
            get
            {
                return "Winamp";
            }
        }

        /// <summary>
        /// Get the author of this plugin
        /// </summary>
        /// <returns></returns>
        public virtual string Author
        {
            get
            {
                return "Zenrimex Technology";
            }
        }

        /// <summary>
        /// Get the release date of this plugin
        /// </summary>
        /// <returns></returns>
        public virtual DateTime ReleaseDate
        {
            get
            {
                // Reports the assembly file's last write time, so copying or rebuilding the file
                // changes the reported date.
                return File.GetLastWriteTime(System.Reflection.Assembly.GetExecutingAssembly().Location);
            }
        }

        /// <summary>
        /// Get the identifier of this plugin
        /// </summary>
        /// <returns></returns>
        public virtual int PluginID
        {
            get
            {
                return 10000;
            }
        }

        /// <summary>
        /// Get the icon for this plugin
        /// </summary>
        /// <returns></returns>
        public virtual System.Drawing.Image Icon
        {
            get
            {
                // The resource base name must match the embedded resource name in the assembly, or
                // GetObject returns null and the icon is null.
                ResourceManager resManager = new ResourceManager("Winamp.ResourceImg", GetType().Assembly);
                return (Image)resManager.GetObject("Winamp16x16");
            }
        }

        /// <summary>
        /// Show the plugin dialog
        /// </summary>
        public virtual void ShowPluginDialog()
        {
            WinampPluginDialog.SaveDialogSettingDelegate saveDialogSettingHandler = new WinampPluginDialog.SaveDialogSettingDelegate(OnDialogSettingChanged);
            WinampPluginDialog dlg = new WinampPluginDialog(getSettingDelegate, saveDialogSettingHandler);
            // Values are captured before the dialog opens so they can be compared afterwards to
            // detect a change.
            string maxCountSetting = getSettingDelegate("MaxPlaylistItems");
            string limitCountSetting = getSettingDelegate("LimitMenuItems");
            // Modal; the code below runs only after the dialog closes.
            dlg.ShowDialog();

            // Update datasources if controller still exists
            if (winampController != null)
            {
                // File playlists are refreshed after every dialog close, whether or not a setting
                // changed.
                winampController.UpdateFilePlaylistsSource();
                
                // Check for playlist size updates
                string maxCountSettingNew = getSettingDelegate("MaxPlaylistItems");
                string limitCountSettingNew = getSettingDelegate("LimitMenuItems");
                // String comparison; a value saved with different text for the same number (e.g.
                // "0512") still counts as a change and triggers a rebuild.
                if (maxCountSetting != maxCountSettingNew || limitCountSetting != limitCountSettingNew)
                {
                    // The playlist item source is rebuilt only when its size limits changed, since
                    // that rebuild depends on both settings.
                    winampController.UpdatePlaylistItemsSource();
                }
            }
        }

        /// <summary>
        /// Bind the get setting delegate.
        /// </summary>
        /// <param name="getSettingDelegate"></param>
        public virtual void BindGetSettingDelegate(GetSettingDelegate getSettingDelegate)
        {
            this.getSettingDelegate = getSettingDelegate;
        }

        /// <summary>
        /// Bind the save setting delegate.
        /// </summary>
        /// <param name="saveSettingDelegate"></param>
        public virtual void BindSaveSettingDelegate(SaveSettingDelegate saveSettingDelegate)
        {
            this.saveSettingDelegate = saveSettingDelegate;
        }

        /// <summary>
        /// Bind the delete setting delegate.
        /// </summary>
        /// <param name="deleteSettingDelegate"></param>
        public virtual void BindDeleteSettingDelegate(DeleteSettingDelegate deleteSettingDelegate)
        {
            this.deleteSettingDelegate = deleteSettingDelegate;
        }

        /// <summary>
        /// Bind the get message translation delegate.
        /// </summary>
        /// <param name="getMessageTranslationDelegate"></param>
        public virtual void BindGetMessageTranslationDelegate(GetMessageTranslationDelegate getMessageTranslationDelegate)
        {
            this.getTranslationDelegate = getMessageTranslationDelegate;
        }

        /// <summary>
        /// Bind the refresh datasink delegate
        /// </summary>
        /// <param name="refreshDatasinkDelegate">The delegate of the refresh datasink</param>
        public virtual void BindRefreshDatasinkDelegate(RefreshDatasinkDelegate refreshDatasinkDelegate)
        {
        }

        #region IVectir Command Methods

        /// <summary>
        /// Return the list of Command Groups.
        /// </summary>
        /// <returns></returns>
        public virtual List<CommandGroup> CommandGroups
        {
            get
            {
                return CommandDescriptors.CommandGroups;
            }
        }

        #endregion

        #region Extended command methods

        /// <summary>
        /// Get the payload list for a specified extended command.
        /// </summary>
        /// <param name="commandID"></param>
        /// <returns></returns>
        public virtual ExtendedCommand GetExtendedCommand(int commandID)
        {
            // Return the extended command
            return winampController.GetExtendedCommand(commandID);
        }

        /// <summary>
        /// Edit an existing extended command.
        /// </summary>
        /// <param name="commandID"></param>
        /// <param name="existingCommand"></param>
        /// <returns></returns>
        public virtual ExtendedCommand EditExtendedCommand(int commandID, ExtendedCommand existingCommand)
        {
            // Edit the extended command
            return winampController.EditExtendedCommand(commandID, existingCommand);
        }

        /// <summary>
        /// Run a command with no payload.
        /// </summary>
        /// <param name="commandID"></param>
        /// <returns>True if success</returns>
        public virtual bool RunStandardCommand(int commandID)
        {
            // run the command
            return winampController.RunStandardCommand(commandID);
        }

        /// <summary>
        /// Run a command with a payload.
        /// </summary>
        /// <param name="commandID"></param>
        /// <param name="payload"></param>
        /// <returns>True if success</returns>
        public virtual bool RunExtendedCommand(int commandID, List<CommandPayload> payload)
        {
            // run the command
            return winampController.RunExtendedCommand(commandID, payload);
        }

        #endregion

        #region IVectir Event Methods, Properties and Event Handlers and Demuxers.

        /// <summary>
        /// Return the List of Event Groups.
        /// </summary>
        /// <returns></returns>
        public virtual List<EventGroup> EventGroups
        {
            get
            {
                return EventList.EventGroups;
            }
        }

        /// <summary>
        /// Occurs when an event is fired.
        /// </summary>
        public virtual event PluginEventHandler PluginEvent;

        /// <summary>
        /// The method demultiplexing the PluginEvent delegate (VB6 compatibility).
        /// </summary>
        /// <param name="oWinamp"></param>
        /// <param name="evArgs"></param>
        protected virtual void raise_PluginEvent(object oWinamp, PluginEventArgs evArgs)
        {
            // Guarded because invoking an event with no subscribers would throw a null reference.
            if (PluginEvent != null)
            {
                PluginEvent(oWinamp, evArgs);
            }
        }

        /// <summary>
        /// A delegate made by the plugin to fire its events.
        /// </summary>
        /// <param name="evArgs"></param>
        private void OnWinampEvent(PluginEventArgs evArgs)
        {
            // Passes this plugin as sender, so subscribers never see the controller.
            raise_PluginEvent(this, evArgs);
        }

        #endregion

        #region IVectir DataSource Methods, Properties and Event Handlers and Demuxers.

        /// <summary>
        /// Occurs when a datasource event is fired.
        /// </summary>
        public virtual event DataSourceEventHandler DataSourceEvent;

        /// <summary>
        /// The method demultiplexing the DataSourceEvent delegate (VB6 compatibility).
        /// </summary>
        /// <param name="oWinamp"></param>
        /// <param name="evArgs"></param>
        protected virtual void raise_DataSourceEvent(object oWinamp, DataSourceEventArgs evArgs)
        {
            if (DataSourceEvent != null)
            {
                DataSourceEvent(oWinamp, evArgs);
            }
        }

        /// <summary>
        /// A delegate made by the plugin to fire its data events.
        /// </summary>
        /// <param name="evArgs"></param>
        private void OnWinampDataEvent(DataSourceEventArgs evArgs)
        {
            raise_DataSourceEvent(this, evArgs);
        }
        #endregion

        #region IVectir Logging Methods, Properties and Event Handlers and Demuxers.

        /// <summary>
        /// Occurs when a plugin log event is fired.
        /// </summary>
        public virtual event PluginLogEventHandler PluginLogEvent;

        /// <summary>
        /// The method demultiplexing the PluginLogEvent delegate (VB6 compatibility).
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="evArgs"></param>
        protected virtual void raise_PluginLogEvent(object sender, PluginLogEventArgs evArgs)
        {
            if (PluginLogEvent != null)
            {
                PluginLogEvent(sender, evArgs);
            }
        }
        #endregion

        #region IVectir Datasource / Datasink methods

        /// <summary>
        /// Return the List of Data Groups that the plugin provides (DataSources).
        /// </summary>
        /// <returns></returns>
        public virtual List<DataGroup> DataSourceGroups
        {
            get
            {
                return DataList.DataSourceGroups;
            }
        }

        /// <summary>
        /// Return the List of Data Groups that the plugin can receive (DataSinks).
        /// </summary>
        /// <returns></returns>
        public virtual List<DataGroup> DataSinkGroups
        {
            get
            {
                return DataList.DataSinkGroups;
            }
        }

        /// <summary>
        /// Refreshes the data source represented by the specified identifier.
        /// </summary>
        /// <param name="dataID"></param>
        /// <returns></returns>
        public virtual bool RefreshDataSource(int dataID)
        {
            // Refresh is skipped when no controller exists, but true is still returned.
            if (winampController != null)
            {
                winampController.RefreshDataSource(dataID);
            }
            
            // Always reports success, even when nothing was refreshed.
            return true;
        }

        /// <summary>
        /// Sets a boolean data item into the plugin.
        /// </summary>
        /// <param name="dataID"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public virtual bool SetBooleanData(int dataID, bool data)
        {
            return true;
        }

        /// <summary>
        /// Sets an integer data item into the plugin.
        /// </summary>
        /// <param name="dataID"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public virtual bool SetIntegerData(int dataID, int data)
        {
            // Unknown data IDs are ignored and still return true.
            switch (dataID)
            {
                case DataID.VOLUME:

                    // The controller will change the winamp volume
                    winampController.SetWinampVolumeSink(data);
                    break;

                case DataID.BALANCE_SINK:

                    // The controller will change the winamp balance
                    winampController.SetWinampBalanceSink(data);
                    break;
            }

            // Returns true whether or not the ID matched.
            return true;
        }

        /// <summary>
        /// Sets the integer list represented by the specified identifier.
        /// </summary>
        /// <param name="dataID"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public virtual bool SetIntegerList(int dataID, List<int> data)
        {
            return true;
        }

        /// <summary>
        /// Sets a string data item into the plugin.
        /// </summary>
        /// <param name="dataID"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public virtual bool SetStringData(int dataID, string data)
        {
            // If the playlist is set, load it
            switch (dataID)
            {
                // Each case logs on failure and then breaks; the return value is true for every ID
                // and outcome, so callers learn of failures only through the log event.
                case DataID.PLAYLIST:

                    // Load the playlist
                    if (!winampController.LoadPlaylist(data, true))
                    {
                        // The raw input is put into the log text so the failed value can be seen.
                        WinampLogMessage("Failed to load file playlist '" + data + "'", PluginLogCategory.Error);
                    }

                    break;

                case DataID.PLAYLIST_ITEM_SINK:

                    // Load the playlist
                    if (!winampController.LoadPlaylistItem(data))
                    {
                        WinampLogMessage("Failed to load playlist item '" + data + "'", PluginLogCategory.Error);
                    }

                    break;

                case DataID.MEDIA_LIB_PLAYLIST_SINK:

                    // Load the playlist
                    if (!winampController.LoadMLPlaylist(data, true))
                    {
                        WinampLogMessage("Failed to load media library playlist '" + data + "'", PluginLogCategory.Error);
                    }

                    break;

                case DataID.PLAYLIST_AND_ITEM_SINK:

                    // Load the playlist
                    if (!winampController.LoadPreviewPlaylistAndItem(data))
                    {
                        WinampLogMessage("Failed to load playlist preview item '" + data + "'", PluginLogCategory.Error);
                    }

                    break;

                case DataID.PREVIEW_ML_PLAYLIST_SINK:

                    // Load the playlist
                    WinampLogMessage("Loading ML playlist preview for '" + data + "'", PluginLogCategory.General);
                    if (!winampController.LoadMLPlaylistPreview(data))
                    {
                        WinampLogMessage("Failed to load ML playlist preview '" + data + "'", PluginLogCategory.Error);
                    }

                    break;

                case DataID.PREVIEW_FILE_PLAYLIST_SINK:

                    // Load the playlist
                    WinampLogMessage("Loading file playlist preview for '" + data + "'", PluginLogCategory.General);
                    if (!winampController.LoadFilePlaylistPreview(data))
                    {
                        WinampLogMessage("Failed to load File playlist preview '" + data + "'", PluginLogCategory.Error);
                    }

                    break;

                case DataID.PREVIEW_ALBUMS_SINK:

                    // Load the playlist
                    WinampLogMessage("Loading album preview for '" + data + "'", PluginLogCategory.General);
                    if (!winampController.LoadAlbumPlaylistPreview(data))
                    {
                        WinampLogMessage("Failed to load album preview '" + data + "'", PluginLogCategory.Error);
                    }

                    break;

                case DataID.PREVIEW_ARTISTS_SINK:

                    // Load the playlist
                    WinampLogMessage("Loading artist preview for '" + data + "'", PluginLogCategory.General);
                    if (!winampController.LoadArtistPlaylistPreview(data))
                    {
                        WinampLogMessage("Failed to load artist preview '" + data + "'", PluginLogCategory.Error);
                    }

                    break;

                case DataID.PREVIEW_GENRES_SINK:

                    // Load the playlist
                    WinampLogMessage("Loading genre preview for '" + data + "'", PluginLogCategory.General);
                    if (!winampController.LoadGenrePlaylistPreview(data))
                    {
                        WinampLogMessage("Failed to load genre preview '" + data + "'", PluginLogCategory.Error);
                    }

                    break;

                case DataID.PREVIEW_COMPOSERS_SINK:

                    // Load the playlist
                    WinampLogMessage("Loading composer preview for '" + data + "'", PluginLogCategory.General);
                    if (!winampController.LoadComposerPlaylistPreview(data))
                    {
                        WinampLogMessage("Failed to load composer preview '" + data + "'", PluginLogCategory.Error);
                    }

                    break;
            }
                    
            return true;
        }

        /// <summary>
        /// Sets the string list represented by the specified identifier.
        /// </summary>
        /// <param name="dataID"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public virtual bool SetStringList(int dataID, List<string> data)
        {
            return true;
        }

        /// <summary>
        /// Sets an image data item into the plugin.
        /// </summary>
        /// <param name="dataID"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public virtual bool SetImageData(int dataID, Image data)
        {
            // The only setter that reports false, since image data is never handled.
            return false;
        }

        /// <summary>
        /// Sets an object data item into the plugin.
        /// </summary>
        /// <param name="dataID"></param>
        /// <param name="dataObj"></param>
        /// <returns></returns>
        public virtual bool SetObjectData(int dataID, object dataObj)
        {
            return true;
        }

        #endregion

        #region IVectirObject Remote profiles

        public virtual void BindGetProfileNamesDelegate(RemoteProfile.GetProfileNamesDelegate dlgt)
        {
        }

        public virtual void BindGetProfileDelegate(RemoteProfile.GetProfileDelegate dlgt)
        {
        }

        public virtual void BindGetProfileDelegateL(RemoteProfile.GetProfileDelegateL dlgt)
        {
        }

        #endregion

        #region Internal Helper Methods

        /// <summary>
        /// Internal method called save dialog setting changes due to dialog being opened from plugin
        /// </summary>
        void OnDialogSettingChanged(string key, string value)
        {
            // Throws if the save-setting delegate was never bound.
            saveSettingDelegate(key, value);
        }

        /// <summary>
        /// Raises a log message through the PluginLogEvent.
        /// </summary>
        /// <param name="mssg"></param>
        /// <param name="category"></param>
        private void WinampLogMessage(string mssg, PluginLogCategory category)
        {
            // Log error
            PluginLogEventArgs evArgs = new PluginLogEventArgs(mssg, category);
            // Log messages go out only through PluginLogEvent; with no subscribers they are
            // dropped.
            raise_PluginLogEvent(this, evArgs);
        }

        #endregion
		}
}
