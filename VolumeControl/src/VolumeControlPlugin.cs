/*
 * Adapts the host's plugin interface to a volume backend chosen at start-up. Initialise picks the
 * Vista or XP implementation by operating system and builds the command, data-source and data-sink
 * groups for that same system. Standard commands, extended commands and integer data sinks are
 * routed by ID to the backend, and step sizes are read from host settings on every call. Volume
 * changes found by the backend come back through OnVolumeEvent and are raised as DataSourceEvent,
 * and its log messages become PluginLogEvent. The host callbacks must be bound and Initialise
 * called before commands act; until then they return false or null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using EvriNo;

namespace VolumeControl
{
    /// <summary>
    /// The main plugin class. It registers the volume commands, data sources and data sinks with
    /// Vectir and hands their actions to the XP or Vista volume control.
    /// </summary>
    public class VolumeControlPlugin : IVectir
    {
        /// <summary>
        /// Host callbacks stored by the Bind methods. getSettingDelegate is called on every volume
        /// step and is also passed to the options dialog; saveSettingDelegate receives each value
        /// the dialog changes.
        /// </summary>
        private GetSettingDelegate getSettingDelegate;
        private SaveSettingDelegate saveSettingDelegate;
        private DeleteSettingDelegate deleteSettingDelegate;
        private GetMessageTranslationDelegate getTranslationDelegate;

        /// <summary>
        /// Stays null until Initialise runs.
        /// </summary>
        private IVolumeControl volumeControl;

        /// <summary>
        /// Raised with the plugin as sender. DataSourceEvent carries the volume changes the backend
        /// reports, and PluginLogEvent carries its warnings.
        /// </summary>
        public event PluginEventHandler PluginEvent;
        public event DataSourceEventHandler DataSourceEvent;
        public event PluginLogEventHandler PluginLogEvent;

        #region Vectir common interface methods

        public virtual void Initialise()
        {
            // The backend chosen here stays fixed for the plugin's lifetime, and only the XP
            // backend takes a log callback.
            if (OSDetect.IsVistaActive)
                volumeControl = new VistaVolumeControl();
            else
                volumeControl = new XPVolumeControl(new LogMessageDelegate(this.LogPluginMessage));
            // The backend gets OnVolumeEvent before the groups are built, so it can report volume
            // changes from this point on.
            volumeControl.Initialise(new VolumeEventDelegate(this.OnVolumeEvent));

            // Each group list is built for the same OS flag as the backend, so the commands and
            // data IDs offered match what that backend handles.
            CommandDescriptors.BuildCommandGroups(OSDetect.IsVistaActive);
            DataList.BuildDataSourceGroups(OSDetect.IsVistaActive);
            DataList.BuildDataSinkGroups(OSDetect.IsVistaActive);
        }

        public virtual void ClosePlugin()
        {
            // ClosePlugin can run without an earlier Initialise, and then there is nothing to
            // close.
            if (volumeControl != null)
                volumeControl.Close();
        }

        public virtual void EnablePlugin()
        {
        }

        public virtual void DisablePlugin()
        {
        }

        public virtual PluginType TypeOfPlugin
        {
            get { return PluginType.System; }
        }

        public virtual string PluginName
        {
            get { return "Volume Control"; }
        }

        public virtual string Author
        {
            get { return "Zenrimex Technology"; }
        }

        public virtual DateTime ReleaseDate
        {
            // Uses the last-write time of the assembly file, so copying or rebuilding the file
            // changes the reported date.
            get { return File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location); }
        }

        public virtual int PluginID
        {
            get { return 20002; }
        }

        public virtual Image Icon
        {
            get
            {
                // Loads the icon from the embedded resources on every read; nothing is cached.
                ResourceManager resManager = new ResourceManager("VolumeControl.ResourceImg", Assembly.GetExecutingAssembly());
                return (Image)resManager.GetObject("Speaker16x16");
            }
        }

        /// <summary>
        /// The options dialog for the two step sizes.
        /// </summary>
        public virtual void ShowPluginDialog()
        {
            // The dialog reads the current step sizes through the host getter and writes its
            // changes through OnDialogSettingChanged, which forwards them to the host store.
            VolumePluginDialog dialog = new VolumePluginDialog(getSettingDelegate, new VolumePluginDialog.SaveDialogSettingDelegate(this.OnDialogSettingChanged));
            dialog.ShowDialog();
        }

        public virtual void BindGetSettingDelegate(GetSettingDelegate getSettingDelegate)
        {
            this.getSettingDelegate = getSettingDelegate;
        }

        public virtual void BindSaveSettingDelegate(SaveSettingDelegate saveSettingDelegate)
        {
            this.saveSettingDelegate = saveSettingDelegate;
        }

        public virtual void BindDeleteSettingDelegate(DeleteSettingDelegate deleteSettingDelegate)
        {
            this.deleteSettingDelegate = deleteSettingDelegate;
        }

        public virtual void BindGetMessageTranslationDelegate(GetMessageTranslationDelegate getMessageTranslationDelegate)
        {
            this.getTranslationDelegate = getMessageTranslationDelegate;
        }

        public virtual void BindRefreshDatasinkDelegate(RefreshDatasinkDelegate refreshDatasinkDelegate)
        {
        }

        #endregion

        #region Commands

        public virtual List<CommandGroup> CommandGroups
        {
            get { return CommandDescriptors.CommandGroups; }
        }

        public virtual ExtendedCommand GetExtendedCommand(int commandID)
        {
            // Creating a new command is the edit path with no existing command passed in.
            return EditExtendedCommand(commandID, null);
        }

        public virtual ExtendedCommand EditExtendedCommand(int commandID, ExtendedCommand existingCommand)
        {
            // Before Initialise, and for any ID other than the two presets, no extended command
            // exists and null is returned.
            if (volumeControl != null)
            {
                switch (commandID)
                {
                    case CommandID.MASTER_VOLUME_PRESET:
                        return volumeControl.GetPresetVolumeCommand(VolumeChannel.Master, existingCommand);
                    case CommandID.WAVE_VOLUME_PRESET:
                        return volumeControl.GetPresetVolumeCommand(VolumeChannel.Wave, existingCommand);
                }
            }
            return null;
        }

        /// <summary>
        /// Steps use the sizes the dialog saves, 4 when unset.
        /// </summary>
        public virtual bool RunStandardCommand(int commandID)
        {
            // Returns false when the backend isn't ready or the ID isn't one of the six step and
            // mute commands, so the host knows the command was not handled.
            if (volumeControl == null)
                return false;

            switch (commandID)
            {
                case CommandID.MASTER_VOLUME_UP:
                    // Step sizes are read from settings again on each command, so a change made in
                    // the dialog takes effect on the next press.
                    volumeControl.AdjustVolumeUp(VolumeChannel.Master, GetStepSize("MasterStepSize"));
                    break;
                case CommandID.MASTER_VOLUME_DOWN:
                    volumeControl.AdjustVolumeDown(VolumeChannel.Master, GetStepSize("MasterStepSize"));
                    break;
                case CommandID.MASTER_VOLUME_MUTE:
                    // Mute toggles rather than sets; a second call undoes the first.
                    volumeControl.MuteVolume(VolumeChannel.Master);
                    break;
                case CommandID.WAVE_VOLUME_UP:
                    volumeControl.AdjustVolumeUp(VolumeChannel.Wave, GetStepSize("WaveStepSize"));
                    break;
                case CommandID.WAVE_VOLUME_DOWN:
                    volumeControl.AdjustVolumeDown(VolumeChannel.Wave, GetStepSize("WaveStepSize"));
                    break;
                case CommandID.WAVE_VOLUME_MUTE:
                    volumeControl.MuteVolume(VolumeChannel.Wave);
                    break;
                default:
                    return false;
            }
            return true;
        }

        public virtual bool RunExtendedCommand(int commandID, List<CommandPayload> payload)
        {
            if (volumeControl == null)
                return false;

            switch (commandID)
            {
                case CommandID.MASTER_VOLUME_PRESET:
                    // The payload goes to the backend unchanged.
                    volumeControl.PreSetVolumeCommand(VolumeChannel.Master, payload);
                    return true;
                case CommandID.WAVE_VOLUME_PRESET:
                    volumeControl.PreSetVolumeCommand(VolumeChannel.Wave, payload);
                    return true;
            }
            return false;
        }

        public virtual List<EventGroup> EventGroups
        {
            get { return null; }
        }

        #endregion

        #region Data sources and sinks

        public virtual List<DataGroup> DataSourceGroups
        {
            get { return DataList.DataSourceGroups; }
        }

        public virtual List<DataGroup> DataSinkGroups
        {
            get { return DataList.DataSinkGroups; }
        }

        public virtual bool RefreshDataSource(int dataID)
        {
            // Reports success every time, even before Initialise when nothing is refreshed.
            if (volumeControl != null)
                volumeControl.RefreshDataSource(dataID);
            return true;
        }

        public virtual bool SetBooleanData(int dataID, bool data)
        {
            // The boolean, list, string and object sinks accept and discard the value and return
            // true. Only SetIntegerData acts, and SetImageData returns false.
            return true;
        }

        /// <summary>
        /// Sinks 0 (master) and 1 (wave) set that level, 0-100.
        /// </summary>
        public virtual bool SetIntegerData(int dataID, int data)
        {
            if (volumeControl == null)
                return false;

            // Other IDs return false. The level is not checked here; the XP backend drops values
            // outside 0 - 100.
            if (dataID == DataID.MASTER_VOLUME)
                volumeControl.PreSetVolume(VolumeChannel.Master, data);
            else if (dataID == DataID.WAVE_VOLUME)
                volumeControl.PreSetVolume(VolumeChannel.Wave, data);
            else
                return false;
            return true;
        }

        public virtual bool SetIntegerList(int dataID, List<int> data)
        {
            return true;
        }

        public virtual bool SetStringData(int dataID, string data)
        {
            return true;
        }

        public virtual bool SetStringList(int dataID, List<string> data)
        {
            return true;
        }

        public virtual bool SetImageData(int dataID, Image data)
        {
            return false;
        }

        public virtual bool SetObjectData(int dataID, object dataObj)
        {
            return true;
        }

        #endregion

        #region Remote profiles

        public virtual void BindGetProfileNamesDelegate(EvriNo.RemoteProfiles.RemoteProfile.GetProfileNamesDelegate dlgt)
        {
        }

        public virtual void BindGetProfileDelegate(EvriNo.RemoteProfiles.RemoteProfile.GetProfileDelegate dlgt)
        {
        }

        public virtual void BindGetProfileDelegateL(EvriNo.RemoteProfiles.RemoteProfile.GetProfileDelegateL dlgt)
        {
        }

        #endregion

        private int GetStepSize(string key)
        {
            int stepSize;
            // TryParse also fails on a null or non-numeric setting, so both take the fallback. For
            // example, "10" gives 10 and "abc" gives 4.
            if (!Int32.TryParse(getSettingDelegate(key), out stepSize))
                stepSize = 4;
            return stepSize;
        }

        private void OnVolumeEvent(DataSourceEventArgs e)
        {
            // Copying the handler to a local means a subscriber removed between the null test and
            // the call cannot cause a null reference.
            DataSourceEventHandler handler = this.DataSourceEvent;
            if (handler != null)
                handler(this, e);
        }

        private void LogPluginMessage(string mssg, PluginLogCategory category)
        {
            // Uses the same local-copy pattern and wraps the backend's text and category for the
            // host log.
            PluginLogEventHandler handler = this.PluginLogEvent;
            if (handler != null)
                handler(this, new PluginLogEventArgs(mssg, category));
        }

        private void OnDialogSettingChanged(string key, string value)
        {
            // Forwards the key and value straight to the host's setting store.
            saveSettingDelegate(key, value);
        }
    }
}
