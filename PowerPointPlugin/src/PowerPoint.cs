/*
 * Adds slide-show control to the host. The class publishes command, event and data descriptors,
 * and forwards every run, refresh and data-sink call to a PowerPointController built in
 * Initialise. The controller reports back through three private callbacks, which re-raise its log,
 * plugin and data events with the plugin as sender. The get-setting delegate must be bound before
 * Initialise, because the controller receives it only at construction. Both setting delegates must
 * be bound before ShowPluginDialog, which calls them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;

using EvriNo;
using PowerPointPlugin.Control;

namespace PowerPointPlugin
{
    /// <summary>
    /// PowerPoint plugin: drives the slide show through PowerPointController.
    /// </summary>
    public class PowerPoint : IVectir
    {
        #region Variables
        /// <summary>
        /// Set by the host through the Bind methods; each stays null until its Bind call.
        /// </summary>
        private GetSettingDelegate getSettingDelegate = null;
        private SaveSettingDelegate saveSettingDelegate = null;
        private DeleteSettingDelegate deleteSettingDelegate = null;
        private GetMessageTranslationDelegate getTranslationDelegate = null;

        /// <summary>
        /// Null until Initialise. Every forwarding method checks it and reports false, or does
        /// nothing, while it is null.
        /// </summary>
        private PowerPointController powerPointController = null;
        #endregion

        #region Interface Methods
        public void Initialise()
        {
            // The getSettingDelegate value held at this moment is passed in, so a later Bind call
            // does not reach the controller.
            powerPointController = new PowerPointController(PowerPointLogMessage, OnPowerPointEvent, OnPowerPointDataEvent, getSettingDelegate);
        }

        public void ClosePlugin()
        {
            // Closing before Initialise does nothing. After CloseController the controller is
            // kept, not nulled.
            if (powerPointController != null)
            {
                powerPointController.CloseController();
            }
        }

        public void EnablePlugin()
        {
        }

        public void DisablePlugin()
        {
        }

        public PluginType TypeOfPlugin
        {
            get { return PluginType.Application; }
        }

        public String PluginName
        {
            get { return "PowerPoint"; }
        }

        public String Author
        {
            get { return "Zenrimex Technology"; }
        }

        public DateTime ReleaseDate
        {
            // Reports the assembly file's last write time as the release date.
            get { return File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location); }
        }

        public int PluginID
        {
            get { return 10001; }
        }

        public Image Icon
        {
            get
            {
                // Each read builds a new Bitmap from the embedded PNG, whose resource name must
                // match exactly.
                Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("PowerPointPlugin.Resources.PowerPoint16x16.png");
                Bitmap icon = new Bitmap(stream);
                stream.Dispose();
                return icon;
            }
        }

        /// <summary>
        /// Lets the user pick the folder that holds the presentations (setting "PresentationPath").
        /// </summary>
        public void ShowPluginDialog()
        {
            // Rooted at My Computer with no new-folder button, so only existing folders can be
            // chosen.
            System.Windows.Forms.FolderBrowserDialog fd = new System.Windows.Forms.FolderBrowserDialog();
            fd.ShowNewFolderButton = false;
            fd.RootFolder = Environment.SpecialFolder.MyComputer;

            // Needs the get and save delegates bound; if either is still null, this throws.
            string presentationPath = getSettingDelegate("PresentationPath");
            if (presentationPath != null)
            {
                // A saved folder that no longer exists is ignored, and the dialog opens at its
                // default. With no saved setting, it opens at the My Computer folder path.
                if (Directory.Exists(presentationPath))
                    fd.SelectedPath = presentationPath;
            }
            else
                fd.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);

            fd.Description = "Select the directory that holds your presentations:";
            if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // After saving, the FileNames data source is refreshed at once through
                // RefreshDataSource.
                saveSettingDelegate("PresentationPath", fd.SelectedPath);
                RefreshDataSource((int)DataSourceList.FileNames);
            }
        }

        public void BindGetSettingDelegate(GetSettingDelegate getSettingDelegate)
        {
            // Read by ShowPluginDialog, and passed to the controller as it stands when Initialise
            // runs.
            this.getSettingDelegate = getSettingDelegate;
        }

        public void BindSaveSettingDelegate(SaveSettingDelegate saveSettingDelegate)
        {
            // Used only by ShowPluginDialog to store the chosen folder.
            this.saveSettingDelegate = saveSettingDelegate;
        }

        public void BindDeleteSettingDelegate(DeleteSettingDelegate deleteSettingDelegate)
        {
            this.deleteSettingDelegate = deleteSettingDelegate;
        }

        public void BindGetMessageTranslationDelegate(GetMessageTranslationDelegate getMessageTranslationDelegate)
        {
            getTranslationDelegate = getMessageTranslationDelegate;
        }

        /// <summary>
        /// The data-sink refresh delegate is not kept.
        /// </summary>
        public void BindRefreshDatasinkDelegate(RefreshDatasinkDelegate refreshDatasinkDelegate)
        {
        }

        public List<CommandGroup> CommandGroups
        {
            get
            {
                // Built anew on each read. Each entry maps a CommandList value to the ID that
                // RunStandardCommand later receives, and all are standard commands.
                return new List<CommandGroup>() {
                    new CommandGroup("Slide show", new List<CommandDescriptor>() {
                        Command(CommandList.StartPresentation, "Start slide show", "Starts the slide show of the active presentation from its first slide"),
                        Command(CommandList.EndPresentation, "End slide show", "Ends the running slide show"),
                        Command(CommandList.NextSlide, "Next slide", "Goes to the next slide; after the end of the show, closes the presentation"),
                        Command(CommandList.PreviousSlide, "Previous slide", "Goes to the previous slide"),
                        Command(CommandList.FirstSlide, "First slide", "Goes to the first slide"),
                        Command(CommandList.LastSlide, "Last slide", "Goes to the last slide"),
                    }),
                    new CommandGroup("Screen", new List<CommandDescriptor>() {
                        Command(CommandList.Blank, "Black screen", "Blanks the show to black, or back to the slide"),
                        Command(CommandList.White, "White screen", "Blanks the show to white, or back to the slide"),
                    }),
                    new CommandGroup("Window", new List<CommandDescriptor>() {
                        Command(CommandList.MinimizePresentation, "Maximise / restore", "Toggles the presentation window between normal and maximised"),
                        Command(CommandList.ZoomIn, "Zoom in", "Zooms the presentation window in by 10%"),
                        Command(CommandList.ZoomOut, "Zoom out", "Zooms the presentation window out by 10%"),
                    }),
                    new CommandGroup("Pointer", new List<CommandDescriptor>() {
                        Command(CommandList.LaserPoint, "Arrow", "Turns the pointer into an arrow"),
                        Command(CommandList.InkPoint, "Pen", "Turns the pointer into a pen"),
                        Command(CommandList.EraserPoint, "Hide / show pointer", "Hides the pointer, or shows the last one chosen"),
                    }),
                };
            }
        }

        public ExtendedCommand GetExtendedCommand(int commandID)
        {
            // No extended commands exist, so both creating and editing yield null.
            return null;
        }

        public ExtendedCommand EditExtendedCommand(int commandID, ExtendedCommand existingCommand)
        {
            return null;
        }

        public bool RunStandardCommand(int commandID)
        {
            if (powerPointController != null)
            {
                // Returns false before Initialise; otherwise it returns the controller's own
                // result.
                return powerPointController.RunStandardCommand(commandID);
            }
            return false;
        }

        public bool RunExtendedCommand(int commandID, List<CommandPayload> payload)
        {
            if (powerPointController != null)
            {
                // The raw payload is wrapped in an ExtendedCommand because the controller takes
                // that type.
                return powerPointController.RunExtendedCommand(commandID, new ExtendedCommand() { Payload = payload });
            }
            return false;
        }

        public List<EventGroup> EventGroups
        {
            get
            {
                // Event IDs come from EventList, and events the controller reports reach the host
                // through OnPowerPointEvent.
                return new List<EventGroup>() {
                    new EventGroup("Slide show", new List<EventDescriptor>() {
                        new EventDescriptor((int)EventList.ShowBegin, "Show begins", "Triggered when a slide show starts"),
                        new EventDescriptor((int)EventList.ShowEnd, "Show ends", "Triggered when a slide show ends"),
                    }),
                };
            }
        }

        public event PluginEventHandler PluginEvent;
        public event DataSourceEventHandler DataSourceEvent;
        public event PluginLogEventHandler PluginLogEvent;

        public List<DataGroup> DataSourceGroups
        {
            get
            {
                // Each descriptor pairs a DataSourceList ID with the declared type of its value,
                // for example SlideCount as int and SlideImagePp as Image.
                return new List<DataGroup>() {
                    new DataGroup("Presentations", new List<DataDescriptor>() {
                        Data(DataSourceList.FileNames, "Presentations", "The presentations (*.ppt) in the presentations folder", typeof(List<string>)),
                        Data(DataSourceList.SlideNames, "Slides", "The slide titles of the active presentation", typeof(List<string>)),
                    }),
                    new DataGroup("Slide", new List<DataDescriptor>() {
                        Data(DataSourceList.SlideIndex, "Slide number", "The number of the slide showing", typeof(int)),
                        Data(DataSourceList.SlideCount, "Slide count", "The number of slides", typeof(int)),
                        Data(DataSourceList.SlideImage, "Slide title", "The title of the slide showing", typeof(string)),
                        Data(DataSourceList.NextSlideImage, "Next slide title", "The title of the next slide", typeof(string)),
                        Data(DataSourceList.LastSlideImage, "Previous slide title", "The title of the previous slide", typeof(string)),
                        Data(DataSourceList.SlideNotes, "Slide notes", "The notes of the slide showing", typeof(string)),
                        Data(DataSourceList.SlideProgress, "Slide progress", "The slide showing as \"i of n\"", typeof(string)),
                        Data(DataSourceList.SlideImagePp, "Slide image", "The picture of the slide showing", typeof(Image)),
                    }),
                    new DataGroup("Time", new List<DataDescriptor>() {
                        Data(DataSourceList.SlideTimeElapsed, "Slide time", "How long the slide has shown, as minutes and seconds", typeof(string)),
                        Data(DataSourceList.PresentationTimeElapsed, "Show time", "How long the show has run, as hours, minutes and seconds", typeof(string)),
                    }),
                };
            }
        }

        public List<DataGroup> DataSinkGroups
        {
            get
            {
                // The sinks reuse the FileNames and SlideNames IDs but take a single string;
                // SetStringData routes on these same IDs.
                return new List<DataGroup>() {
                    new DataGroup("Presentations", new List<DataDescriptor>() {
                        Data(DataSourceList.FileNames, "Open presentation", "Opens the named presentation and starts its show", typeof(string)),
                        Data(DataSourceList.SlideNames, "Go to slide", "Goes to the slide with this title", typeof(string)),
                    }),
                };
            }
        }

        public bool RefreshDataSource(int dataID)
        {
            if (powerPointController != null)
            {
                // Reports true even when there is no controller and nothing was refreshed.
                powerPointController.RefreshDataSource(dataID);
            }
            return true;
        }

        public bool SetBooleanData(int dataID, bool data)
        {
            // Only the two string sinks exist, so boolean, integer, list, image and object data
            // are refused here and below.
            return false;
        }

        public bool SetIntegerData(int dataID, int data)
        {
            return false;
        }

        public bool SetIntegerList(int dataID, List<int> data)
        {
            return false;
        }

        public bool SetStringData(int dataID, string data)
        {
            // Without a controller no sink can act, so every ID reports false.
            if (powerPointController == null)
            {
                return false;
            }
            switch (dataID)
            {
                case (int)DataSourceList.FileNames:
                    // A FileNames call with a presentation name goes to LoadPresentation; a
                    // SlideNames call with a slide title goes to LoadSlide.
                    powerPointController.LoadPresentation(data);
                    return true;
                case (int)DataSourceList.SlideNames:
                    powerPointController.LoadSlide(data);
                    return true;
                // Any other ID, including the ones offered only as data sources, is not a string
                // sink.
                default:
                    return false;
            }
        }

        public bool SetStringList(int dataID, List<string> data)
        {
            return false;
        }

        public bool SetImageData(int dataID, Image data)
        {
            return false;
        }

        public bool SetObjectData(int dataID, object dataObj)
        {
            return false;
        }

        public void BindGetProfileNamesDelegate(EvriNo.RemoteProfiles.RemoteProfile.GetProfileNamesDelegate dlgt)
        {
        }

        public void BindGetProfileDelegate(EvriNo.RemoteProfiles.RemoteProfile.GetProfileDelegate dlgt)
        {
        }

        public void BindGetProfileDelegateL(EvriNo.RemoteProfiles.RemoteProfile.GetProfileDelegateL dlgt)
        {
        }
        #endregion

        #region Plugin Event Invokes
        private void OnPowerPointEvent(PluginEventArgs eventArgs)
        {
            // The null-conditional invoke skips raising when the host has not subscribed.
            PluginEvent?.Invoke(this, eventArgs);
        }

        private void OnPowerPointDataEvent(DataSourceEventArgs eventArgs)
        {
            // Data-source updates from the controller reach the host through this, with the plugin
            // as sender.
            DataSourceEvent?.Invoke(this, eventArgs);
        }

        private void PowerPointLogMessage(string mssg, PluginLogCategory category)
        {
            // Wraps the controller's message and category in PluginLogEventArgs for the host.
            PluginLogEvent?.Invoke(this, new PluginLogEventArgs(mssg, category));
        }

        private static CommandDescriptor Command(CommandList id, string name, string description)
        {
            // Every listed command is standard, with 0 as the last descriptor argument.
            return new CommandDescriptor((int)id, name, description, CommandType.Standard, 0);
        }

        private static DataDescriptor Data(DataSourceList id, string name, string description, Type dataType)
        {
            return new DataDescriptor((int)id, name, description, dataType);
        }
        #endregion
    }
}
