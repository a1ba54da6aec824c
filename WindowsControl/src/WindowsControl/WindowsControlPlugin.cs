using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Resources;
using System.Runtime.CompilerServices;
using System.IO;
using System.Reflection;
using EvriNo;

namespace WindowsControl
{
    /// <summary>
    /// The main plugin class. It registers the Windows commands, data sources and data sinks with Vectir and
    /// delegates their actions to the windows controller.
    /// </summary>
    public class WindowsControlPlugin : IVectir
    {
        /// <summary>
        /// Handler fields back the custom event accessors below.
        /// </summary>
        private EvriNo.PluginEventHandler pluginEventHandler;
        private EvriNo.DataSourceEventHandler dataSourceEventHandler;
        private EvriNo.PluginLogEventHandler pluginLogEventHandler;
        private EvriNo.GetSettingDelegate getSettingDelegate;
        private EvriNo.SaveSettingDelegate saveSettingDelegate;
        private EvriNo.DeleteSettingDelegate deleteSettingDelegate;
        private EvriNo.GetMessageTranslationDelegate getTranslationDelegate;
        /// <summary>
        /// Stays null until Initialise runs, so every call that uses the controller checks it first
        /// and returns a fallback.
        /// </summary>
        private WindowsController winController;

        /// <summary>
        /// the main constructor of the main plugin class.  Make sure this is here!!!
        /// </summary>
        public WindowsControlPlugin()
        {
          
        }

        #region Vectir common interface methods
        /// <summary>
        /// this instantiates your main class  (i.e. it should set up any threads and such that the class will need) It is only called the first time the plugin is enabled.
        /// When you are finished with the plugin, dispose anything you need to disple of in the ClosePlugin method.
        /// </summary>
        public virtual void Initialise()
        {
            // The controller reports data changes through this delegate, which reraises them as
            // DataSourceEvent with the plugin as sender.
            WindowsController.WinCntrlDataEventDelegate winCntrlDataDlgt = new WindowsController.WinCntrlDataEventDelegate(this.OnDataSourceEvent);
            this.winController = new WindowsController(winCntrlDataDlgt);
            // Logging is bound after the controller is constructed, so messages written during
            // construction cannot use this delegate.
            WindowsController.WinCntrlLogDelegate winCntrlLogDelegate = new WindowsController.WinCntrlLogDelegate(this.LogPluginMessage);
            this.winController.BindLogDelegate(winCntrlLogDelegate);
        }

        /// <summary>
        /// This is called when you wish to close the plugin and dispose any of the threads and other things that your plugin will need to have been 
        /// initalized, but only once.
        /// </summary>
        public virtual void ClosePlugin()
        {
        }
        /// <summary>
        /// This is called when the plugin has been added to the Plugin Manager and loading upon a new profile has been selected. i.e. when the user 
        /// clicks 'Next' from the plugin management dialog.
        /// </summary>
        public virtual void EnablePlugin()
        {
        }
        /// <summary>
        /// This is called when the plugin has been disabled either from the plugin manager or when a change to the profile has still left the plugin loaded in memory.
        /// </summary>
        public virtual void DisablePlugin()
        {
        }

        /// <summary>
        /// This is an enumerated type, defined in the EvriNo.IVectir, where you simply select the type of plugin you require from
        /// the enumerated values.
        /// </summary>
        public virtual EvriNo.PluginType TypeOfPlugin
        {
            get
            {
                // The plugin reports itself as a system plugin.
                return PluginType.System;
            }
        }

        /// <summary>
        /// This allows Vectir to display the name of the plugin when it is installed.
        /// </summary>
        public virtual string PluginName
        {
            get
            {
                return "Windows";
            }
        }

        /// <summary>
        /// Notes the plugin author - this is the individual, company or group that authored the plugin. Not the Vectir Orgnanisation!!!!
        /// </summary>
        public virtual string Author
        {
            get
            {
                return "Zenrimex Technology";
            }
        }

        /// <summary>
        /// Returns the last write time of the plugin assembly as the release date of the plugin.
        /// </summary>
        public virtual DateTime ReleaseDate
        {
            get
            {
                // Reads the file time on every call, so the value follows the assembly file on
                // disk.
                return File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location);
            }
        }

        public virtual int PluginID
        {
            get
            {
                // Fixed plugin identifier; it must stay stable so the host keeps recognising this
                // plugin.
                return 20000;
            }
        }

        /// <summary>
        /// For the plugin adding process GUI window, to display an image for the plugin, which has been selected from tha available plugins within Vectir.
        /// </summary>
        public virtual Image Icon
        {
            get
            {
                // A new ResourceManager is made on every read, and a missing "icon-16x16" resource
                // yields null.
                ResourceManager resManager = new ResourceManager("WindowsControl.ResourceImg", Assembly.GetExecutingAssembly());
                return (Image)resManager.GetObject("icon-16x16");
            }
        }

        /// <summary>
        /// This method is called when the plugin dialog is to be displayed - in all plugin types.
        /// </summary>
        public virtual void ShowPluginDialog()
        {
            // Settings saved from the dialog go to OnDialogSettingChanged, which ignores them at
            // present.
            WinControlDialog.SaveDialogSettingDelegate saveSettingsDlgt = new WinControlDialog.SaveDialogSettingDelegate(this.OnDialogSettingChanged);

            // getSettingDelegate is null if BindGetSettingDelegate has not been called before the
            // dialog opens.
            WinControlDialog dialog = new WinControlDialog(this.getSettingDelegate, saveSettingsDlgt);
            // Blocks until the dialog closes; the result is ignored.
            dialog.ShowDialog();
        }
        /// <summary>
        /// This is the delegate to get from the common name value pair databse
        /// </summary>
        /// <param name="getSettingDelegate"></param>
        public virtual void BindGetSettingDelegate(EvriNo.GetSettingDelegate getSettingDelegate)
        {
            this.getSettingDelegate = getSettingDelegate;
        }

        /// <summary>
        /// This is the delegate to save to the common name value pair databse
        /// </summary>
        /// <param name="saveSettingDelegate"></param>
        public virtual void BindSaveSettingDelegate(EvriNo.SaveSettingDelegate saveSettingDelegate)
        {
            this.saveSettingDelegate = saveSettingDelegate;
        }

        /// <summary>
        /// This is the delegate to delete from the common name value pair databse
        /// </summary>
        /// <param name="deleteSettingDelegate"></param>
        public virtual void BindDeleteSettingDelegate(EvriNo.DeleteSettingDelegate deleteSettingDelegate)
        {
            this.deleteSettingDelegate = deleteSettingDelegate;
        }

        /// <summary>
        /// This is the delegate to get translations from the profile message translation pairs
        /// </summary>
        /// <param name="getMessageTranslationDelegate"></param>
        public virtual void BindGetMessageTranslationDelegate(EvriNo.GetMessageTranslationDelegate getMessageTranslationDelegate)
        {
            this.getTranslationDelegate = getMessageTranslationDelegate;
        }

        /// <summary>
        /// This is the delegate to alert the core program to refresh its datasink monitors - you should call this method
        /// whenever you perform an action in your plugin that would change the data that any datasinks include!!
        /// </summary>
        /// <param name="refreshDatasinkDelegate"></param>
        public virtual void BindRefreshDatasinkDelegate(EvriNo.RefreshDatasinkDelegate refreshDatasinkDelegate)
        {
        }
        #endregion

        #region CommandMethodsAndProperties

        /// <summary>
        /// The name of the author should be unique enough (i.e. company name, or organization name etc) so that
        /// the command groups don't clash with other plugins. Within these groups are a list of CommandDescriptors, which
        /// contain all the command information you require.
        /// </summary>
        public virtual System.Collections.Generic.List<CommandGroup> CommandGroups
        {
            get
            {
               return CommandDescriptors.CommandGroups;
             }
        }

        /// <summary>
        /// For the extended command types. Gets the basic extended command object, with just the command specific elements.
        /// It is then passed to the Vectir core, and completed with the command element etc, and populated accordingly.
        /// When finished this method should retrun a fully populated extended command object containing all the command information.
        /// This is the extended command that will be saved in the command chain.
        /// </summary>
        /// <param name="commandID"></param>
        /// <returns></returns>
        public virtual ExtendedCommand GetExtendedCommand(int commandID)
        {
            // Before Initialise there is no controller, so the host gets null, meaning no extended
            // command.
            if (winController != null)
            {
                switch (commandID)
                {
                    case 5:                                  // command line
                        // Passing null asks the controller for a new command-line command with no
                        // starting values.
                        return winController.GetCommandLineCommand(null);

                    default:
                        return null;
                }
            }

            return null;
        }

        /// <summary>
        /// For the extended command types. Gets the populated extended command object, from the command chain, so that the dialog may be shown with
        /// the correct initial values.
        /// it is then passed to the Vectir core, and completed with the command element etc, and populated accordingly.
        /// When finished this method should retrun a fully populated extended command object containing all the command information.
        /// This is the extended command that will be saved in the command chain.
        /// </summary>
        /// <param name="commandID"></param>
        /// <param name="existingCommand"></param>
        /// <returns></returns>
        public virtual ExtendedCommand EditExtendedCommand(int commandID, ExtendedCommand existingCommand)
        {
            if (winController != null)
            {
                switch (commandID)
                {
                    case 5:                                  // command line
                        // The existing command is passed in so the editor opens with its current
                        // values.
                        return winController.GetCommandLineCommand(existingCommand);

                    default:
                        return null;
                }
            }
            return null;
        }

        /// <summary>
        /// For the standard commands. When a command has been mapped and run, this method is called, to implement the required action.
        /// </summary>
        /// <param name="commandID"></param>
        public virtual bool RunStandardCommand(int commandID)
        { 
            // The command ID is passed through unchanged, so it must match the IDs in
            // CommandDescriptors.
            if (winController != null)
              return winController.RunCommand(commandID);

            return false;
        }

        /// <summary>
        /// For the extended command types. This method is called when an extended command has been mapped and run, so that the action may be implemented.
        /// </summary>
        /// <param name="commandID"></param>
        /// <param name="payload"></param>
        public virtual bool RunExtendedCommand(int commandID, System.Collections.Generic.List<CommandPayload> payload)
        {
            if (winController != null)
            {

                // Any ID other than the command line and the file-browser IDs returns false.
                switch (commandID)
                {
                    case 5:                                  // command line
                        return winController.RunCommandLine(payload);

                    case 100:                                // file browser: open, copy, paste, cut, delete
                    case 101:
                    case 102:
                    case 103:
                    case 104:
                        return winController.RunFileCommand(commandID, payload);
                }
            }
            return false;
        }


        #endregion
        #region ProfileEventMethodsAndproperties

        /// <summary>
        /// The plugin provides no event groups.
        /// </summary>
        public virtual System.Collections.Generic.List<EventGroup> EventGroups
        {
            get
            {
                // Null, not an empty list, tells the host there are no event groups.
                return null;
            }
        }

        /// <summary>
        /// This is the event that launches when the plugin wishes to send a profile event to the plugin manager (i.e. an event to launch a profile) 
        /// </summary>
        public virtual event EvriNo.PluginEventHandler PluginEvent
        {
            // Synchronized accessors lock the instance so that concurrent subscribes and
            // unsubscribes do not lose handlers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.pluginEventHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.pluginEventHandler -= value;
            }
        }

        protected virtual void RaisePluginEvent(object sender, PluginEventArgs e)
        {
            // Copying the handler into a local first avoids a race in which the last subscriber
            // leaves between the null check and the call.
            EvriNo.PluginEventHandler handler = this.pluginEventHandler;
            if (handler != null)
            {
                handler(sender, e);
            }
        }
        #endregion

        #region DataSourceMethodsAndProperties

        /// <summary>
        ///  This is an event notification to the plugin manager that some data source has been written to
        /// </summary>
        public virtual event DataSourceEventHandler DataSourceEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.dataSourceEventHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.dataSourceEventHandler -= value;
            }
        }

        protected virtual void RaiseDataSourceEvent(object sender, DataSourceEventArgs e)
        {
            DataSourceEventHandler handler = this.dataSourceEventHandler;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        #endregion

        #region DataSinkMethodsAndProperties

        /// <summary>
        /// This is the event for logging messages
        /// </summary>
        public virtual event PluginLogEventHandler PluginLogEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.pluginLogEventHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.pluginLogEventHandler -= value;
            }
        }

        protected virtual void RaisePluginLogEvent(object sender, PluginLogEventArgs e)
        {
            PluginLogEventHandler handler = this.pluginLogEventHandler;
            if (handler != null)
            {
                handler(sender, e);
            }
        }
        #endregion

        #region DataSources


        /// <summary>
        /// this is the method that will return the data sources available for use. You need to pass this as a CommandDescriptorCollection, where you create the descriptors
        /// and pass them into descriptor collection.
        /// </summary>
        public virtual System.Collections.Generic.List<DataGroup> DataSourceGroups
        {
            get
            {
                return DataList.DataSourceGroups;
            }
        }
        /// <summary>
        /// This is the method that will return the data sinks available for use. You need to pass this as a CommandDescriptorCollection, where you create the descriptors
        /// and pass them into descriptor collection.
        /// </summary>
        public virtual System.Collections.Generic.List<DataGroup> DataSinkGroups
        {
            get
            {
                return DataList.DataSinkGroups;
            }
        }

        /// <summary>
        /// This is the method that will be called when a datasource refresh is required. Normally this would only be called 
        /// straight after a data source DataDescriptor is added into the command manager and started.
        /// </summary>
        /// <param name="dataID"></param>
        public virtual bool RefreshDataSource(int dataID)
        {
            if (this.winController != null)
            {
                // The dataID is not checked here; the controller decides what an unknown ID does.
                this.winController.RefreshDataSource(dataID);
            }

            // Always reports success, even before Initialise or for an unknown ID.
            return true;
        }

        #endregion


        #region DataSinks


        /// <summary>
        /// The method is called when the datasink is required to perform an action with the data it is passed.
        /// </summary>
        /// <param name="dataID"></param>
        /// <param name="data"></param>
        public virtual bool SetBooleanData(int dataID, bool data)
        {
            // The sinks for boolean, integer and list data report success without doing anything,
            // since only a string sink is declared.
            return true;
        }

        /// <summary>
        /// The method is called when the datasink is required to perform an action with the data it is passed.
        /// </summary>
        /// <param name="dataID"></param>
        /// <param name="data"></param>
        public virtual bool SetIntegerData(int dataID, int data)
        {
            return true;
        }

        /// <summary>
        /// The method is called when the datasink is required to perform an action with the data it is passed.
        /// </summary>
        /// <param name="dataID"></param>
        /// <param name="data"></param>
        public virtual bool SetIntegerList(int dataID, System.Collections.Generic.List<int> data)
        {
            return true;
        }

        /// <summary>
        /// The method is called when the datasink is required to perform an action with the data it is passed.
        /// </summary>
        /// <param name="dataID"></param>
        /// <param name="data"></param>
        public virtual bool SetStringData(int dataID, string data)
        {


            if (winController != null)
                return winController.SetStringData(dataID, data);

            return false; 
        }


        /// <summary>
        /// The method is called when the datasink is required to perform an action with the data it is passed.
        /// </summary>
        /// <param name="dataID"></param>
        /// <param name="data"></param>
        public virtual bool SetStringList(int dataID, System.Collections.Generic.List<string> data)
        {
            return true;
        }

        /// <summary>
        /// The method is called when the datasink is required to perform an action with the data it is passed.
        /// </summary>
        /// <param name="dataID"></param>
        /// <param name="data"></param>
        public virtual bool SetImageData(int dataID, System.Drawing.Image data)
        {
            // Image data is refused, unlike the other unused setters, which return true.
            return false;
        }

        /// <summary>
        /// The method is called when the datasink is required to perform an action with the data it is passed.
        /// </summary>
        /// <param name="dataID"></param>
        /// <param name="dataObj"></param>
        public virtual bool SetObjectData(int dataID, Object dataObj)
        {
            return true;
        }

        #endregion

        #region RemoteProfileEvent

        /// <summary>
        /// Binds the delegate that allows the plugin to call the RemoteProfile method to return all the profiles names on the phone
        /// </summary>
        /// <param name="dlgt"></param>
        public virtual void BindGetProfileNamesDelegate(EvriNo.RemoteProfiles.RemoteProfile.GetProfileNamesDelegate dlgt)
        {
        }

        /// <summary>
        /// Binds the delegate that allows the plugin to call the RemoteProfile method to return a profile on the phone
        /// </summary>
        /// <param name="dlgt"></param>
        public virtual void BindGetProfileDelegate(EvriNo.RemoteProfiles.RemoteProfile.GetProfileDelegate dlgt)
        {
        }

        /// <summary>
        /// Binds the delegate that allows the plugin to call the RemoteProfile method to return a profile on the phone
        /// </summary>
        /// <param name="dlgt"></param>
        public virtual void BindGetProfileDelegateL(EvriNo.RemoteProfiles.RemoteProfile.GetProfileDelegateL dlgt)
        {
        }
        #endregion

        /// <summary>
        /// This method is to provide logging messages to the plugin manager. The category of message comes from the EvriNo.PluginLogCategory enum 
        /// supplied in the name space
        /// </summary>
        /// <param name="mssg"></param>
        /// <param name="category"></param>
        private void LogPluginMessage(string mssg, PluginLogCategory category)
        {
            // Wraps the message in PluginLogEventArgs and raises PluginLogEvent; if nothing is
            // subscribed, the message is dropped.
            PluginLogEventArgs e = new PluginLogEventArgs( mssg, category);
            this.RaisePluginLogEvent(this, e);
        }

        private void OnDataSourceEvent(DataSourceEventArgs e)
        {
            this.RaiseDataSourceEvent(this, e); 
        }

        private void OnDialogSettingChanged(string key, string value)
        {
           
        }



    }
}
