/*
 * Acts as the host's Bluetooth hardware plugin. The host binds its setting and profile delegates
 * and then calls Initialise, which fills in default settings and builds one BluetoothController.
 * That controller is wired to this class's handlers for log lines, profile lookup, incoming
 * commands and client connect or offline. Commands from the phone are turned into PluginEvent or
 * DataSourceEvent raises for the host. While ShowPluginDialog is open, pluginDialog holds the
 * dialog, and background handlers push updates to it through its Dispatcher. Setting changes made
 * in the dialog can restart or stop the link before they are saved, and a rolling log of up to 60
 * lines is kept so a newly opened dialog shows recent history.
 */
using System;
using System.Collections.Generic;

using EvriNo;
using BTRemote;
using NetworkLib;
using System.Drawing;
using System.Windows;
using Bluetooth;
using System.Security.Permissions;
using Microsoft.Win32;
using System.Xml;
using System.Threading;
using EvriNo.RemoteProfiles;

namespace BTRemote
{
    /// <summary>
    /// Demands ControlAppDomain permission through code access security for callers using this
    /// class.
    /// </summary>
    [SecurityPermissionAttribute(SecurityAction.Demand, ControlAppDomain = true)]
    public class BTRemotePlugin : IVectir
    {
        #region member variables

        /// <summary>
        /// Created once in Initialise and kept for the plugin's life; ShowPluginDialog, the dialog
        /// setting handler and GetRemoteProfile use it directly, so Initialise must have built it
        /// first.
        /// </summary>
        private BluetoothController btController;
        /// <summary>
        /// Supplied by the host through the Bind methods; Initialise calls the get and save
        /// delegates straight away, so both must be bound before it runs.
        /// </summary>
        GetSettingDelegate getSettingDelegate;
        SaveSettingDelegate saveSettingDelegate;
        DeleteSettingDelegate deleteSettingDelegate;
        GetMessageTranslationDelegate getTranslationDelegate;
        /// <summary>
        /// The names delegate serves OnGetProfileList, and the L variant serves GetRemoteProfile
        /// with the phone's screen sizes.
        /// </summary>
        RemoteProfile.GetProfileNamesDelegate getProfileNamesDelegate;
        RemoteProfile.GetProfileDelegate getProfileDelegate;
        RemoteProfile.GetProfileDelegateL getProfileDelegateL;
        /// <summary>
        /// Set only while ShowPluginDialog is running and cleared on the UI thread when the dialog
        /// closes, which is why background handlers copy it to a local before use.
        /// </summary>
        BTRemoteDialog pluginDialog;

        /// <summary>
        /// Log text with CRLF between lines, each starting with the local long time and " =&gt; ".
        /// It is built even with no dialog open so the dialog can show it later.
        /// </summary>
        private string logStr;
        /// <summary>
        /// Private signatures used to run ReadDeviceVersion in the background and to marshal log
        /// and client updates onto the dialog's Dispatcher.
        /// </summary>
        private delegate void ReadDeviceVersionDelegate(string value);
        private delegate void UpdateClientLogDelegate(string logStr);
        private delegate void UpdateClientUIDelegate(ClientDetails clientDetails);
        /// <summary>
        /// Created on the first log line that arrives while a dialog is open, then reused.
        /// </summary>
        UpdateClientLogDelegate updatelogDelegate;
        /// <summary>
        /// Number of lines currently in logStr, held at 60 once trimming starts.
        /// </summary>
        int logLineCntr;

        #endregion

        #region Constructor and Initialise

        /// <summary>
        /// Constructor
        /// </summary>
        public BTRemotePlugin()
        {
        }

        /// <summary>
        /// Fills in first-run defaults for missing settings, then builds and wires the controller
        /// and starts the link if Bluetooth is enabled. A second call only fills settings that are
        /// still missing.
        /// </summary>
        public void Initialise()
        {
            // Checkpoint reported by the catch block, so a failure can be placed between steps;
            // for example "Debug = 5" means the controller was built but registering the handlers
            // or a later step threw.
            int debug = 0;
            try
            {
                //  Check if this is the first time run - in which case set some default values

                string strVal;

                // The default packet size is the second entry of BTOptions.PacketSizeOptions.
                if (getSettingDelegate("PacketSize") == null)
                    saveSettingDelegate("PacketSize", BTOptions.PacketSizeOptions[1]);

                // strVal keeps the BtEnabled value for the start decision further down.
                strVal = getSettingDelegate("BtEnabled");
                if (strVal == null)
                {
                    strVal = "True";
                    saveSettingDelegate("BtEnabled", strVal);
                }
                bool bStartServer = true;

                debug = 1;

                // A missing connection type is stored as the first entry of
                // BTOptions.ConnectionTypes.
                if (getSettingDelegate("ConnectionType") == null)
                {
                    bStartServer = false;
                    saveSettingDelegate("ConnectionType", BTOptions.ConnectionTypes[0]);
                }

                debug = 2;

                if (getSettingDelegate("FlowControl") == null)
                {
                    saveSettingDelegate("FlowControl", "Disabled");
                }

                debug = 3;

                // This guard keeps a repeated Initialise from building a second controller.
                if (btController == null)
                {
                    debug = 4;

                    // Wraps this class's handlers for the controller; the ones that touch the
                    // dialog go through its Dispatcher.
                    BTLogMessageDelegate btLogDelegate = new BTLogMessageDelegate(OnBTLogMessage);
                    GetProfileListDelegate profileListDelegate = new GetProfileListDelegate(OnGetProfileList);
                    GetRemoteProfileDelegate getRemoteProfile = new GetRemoteProfileDelegate(GetRemoteProfile);
                    CommandReceivedDelegate commandReceivedDelegate = new CommandReceivedDelegate(OnNewCommand);

                    btController = new BluetoothController(   btLogDelegate,
                                                                profileListDelegate,
                                                                getRemoteProfile,
                                                                commandReceivedDelegate);
                    debug = 5;

                    ClientConnectedDelegate clientConnectedDelegate = new ClientConnectedDelegate(OnClientConnected);
                    btController.RegisterClientConnectDelegate(clientConnectedDelegate);

                    ClientOfflineDelegate clientOfflineDelegate = new ClientOfflineDelegate(OnClientOffline);
                    btController.RegisterClientOfflineDelegate(clientOfflineDelegate);

                    // Hands the controller the host's setting reader so it can read stored
                    // settings itself.
                    btController.RegisterGetSettingDelegate(getSettingDelegate);

                    debug = 6;

                    // Starts the log empty for the new controller.
                    logStr = "";
                    logLineCntr = 0;

                    //  Start the link to the phone

                    string ctype = getSettingDelegate("ConnectionType");

                    // The link starts only when BtEnabled is exactly "True"; any other value, such
                    // as "False", leaves the controller built but idle.
                    if (ctype != null && strVal == "True")
                    {
                        if (ctype == "Automatic")
                        {
                            //  Auto connection

                            debug = 7;

                            // A false return is reported only as a log line; Initialise carries
                            // on.
                            if (!btController.StartAutoConnection())
                            {
                                OnBTLogMessage("BT controller failed to initialise! A COM port may be required.", PluginLogCategory.Error);
                            }
                        }
                        else if (ctype == "ComPort")
                        {
                            debug = 8;

                            //  COM port connection

                            string comStr = getSettingDelegate("COMPort");

                            // With no COMPort stored, nothing is started and nothing is logged.
                            if (comStr != null)
                            {
                                btController.StartCOMPortConnection(comStr);
                            }
                        }
                    }
                    debug = 9;
                }
            }
            catch (Exception)
            {
                // Any exception ends Initialise with this log line; settings saved before the
                // failure stay saved.
                OnBTLogMessage("BT plugin failed to initialise. Debug = " + debug , PluginLogCategory.Error);
            }
        }

        public void ClosePlugin()
        {
            // Does nothing if Initialise never built a controller.
            if (btController != null)
                btController.Close();
        }

        public void EnablePlugin()
        {
        }

        public void DisablePlugin()
        {
        }

        #endregion

        #region Delegate Bindings

        /// <summary>
        /// The setting delegates must be bound before Initialise or ShowPluginDialog, both of which
        /// call them.
        /// </summary>
        public void BindGetSettingDelegate(GetSettingDelegate  getSettingDelegate)
        {
            this.getSettingDelegate = getSettingDelegate;
        }

        public void BindSaveSettingDelegate(SaveSettingDelegate saveSettingDelegate)
        {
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

        public void BindRefreshDatasinkDelegate(RefreshDatasinkDelegate refreshDatasinkDelegate)
        {

        }

        #endregion

        #region Plugin properties and dialog

        public PluginType TypeOfPlugin
        {
            get { return PluginType.Hardware; }
        }

        public string PluginName
        {
            get { return "Bluetooth"; }
        }

        public string Author
        {
            get { return "Zenrimex Technology"; }
        }

        public DateTime ReleaseDate
        {
            // Uses the last write time of this assembly's file, so the value changes whenever the
            // file is rewritten.
            get { return System.IO.File.GetLastWriteTime(System.Reflection.Assembly.GetExecutingAssembly().Location); }
        }

        public int PluginID
        {
            get { return 30002; }
        }

        public Image Icon
        {
            get
            {
                // Loads the "Bluetooth" image from this assembly's ResourceImg resources, creating
                // a new ResourceManager on each read.
                System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("BTRemote.ResourceImg", System.Reflection.Assembly.GetExecutingAssembly());
                Image img = (Image)resourceManager.GetObject("Bluetooth");
                return img;
            }
        }

        /// <summary>
        /// Shows the dialog modally. Its save callback goes through OnDialogSettingChanged, so each
        /// change is acted on before it is stored.
        /// </summary>
        public void ShowPluginDialog()
        {
            try
            {
                //  Show User Interface
                BTRemoteDialog.SaveDialogSettingDelegate saveSetting = new BTRemoteDialog.SaveDialogSettingDelegate(OnDialogSettingChanged);
                pluginDialog = new BTRemoteDialog(getSettingDelegate, saveSetting);

                BluetoothController tempBtController = btController;

                // If a phone is already connected, the client fields are filled now;
                // UpdateClientUI reads pluginDialog, which is why it is set just above.
                if (tempBtController.IsClientOnline)
                    UpdateClientUI(tempBtController.Client);

                pluginDialog.BluetoothStack = btController.BTStackName;
                pluginDialog.ShowServerOnline = btController.IsServerOnline;

                // Replays the stored log so the dialog opens with recent history.
                if (logStr != null)
                    pluginDialog.UpdateClientLog(logStr);

                // Blocks until the dialog closes; meanwhile, controller handlers reach it through
                // its Dispatcher.
                pluginDialog.ShowDialog();

                // Disposes the dialog only if its type implements IDisposable.
                IDisposable d = pluginDialog as IDisposable;
                if (d != null) d.Dispose();

                // Clearing the field stops background handlers from updating a closed dialog.
                pluginDialog = null;
            }
            catch (Exception ex)
            {
                // Any failure while building or showing the dialog is shown in a message box and
                // not rethrown.
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// PluginEvent and DataSourceEvent carry phone commands to the host through the raise_
        /// methods below.
        /// </summary>
        public event PluginEventHandler PluginEvent;
        public event DataSourceEventHandler DataSourceEvent;
        public event PluginLogEventHandler PluginLogEvent;

        #endregion

        #region Command Sets

        /// <summary>
        /// No command groups are exposed; the command members below return null or report success
        /// without doing anything.
        /// </summary>
        public List<CommandGroup> CommandGroups
        {
            get { return null; }
        }

        public ExtendedCommand GetExtendedCommand(int commandID)
        {
            return null;
        }

        public ExtendedCommand EditExtendedCommand(int commandID, ExtendedCommand existingCommand)
        {
            return null;
        }

        public bool RunStandardCommand(int commandID)
        {
            return true;
        }

        public bool RunExtendedCommand(int commandID, List<CommandPayload> payload)
        {
            return true;
        }

        #endregion

        #region Event Sets

        /// <summary>
        /// No event groups are exposed.
        /// </summary>
        public List<EventGroup> EventGroups
        {
            get { return null; }
        }

        #endregion

        #region Data Sources/Sinks

        /// <summary>
        /// No data source or sink groups are exposed.
        /// </summary>
        public List<DataGroup> DataSourceGroups
        {
            get { return null; }
        }

        /// <summary>
        /// The data sink setters below ignore their input; all of them, like RefreshDataSource,
        /// return true except SetImageData, which returns false.
        /// </summary>
        public List<DataGroup> DataSinkGroups
        {
            get { return null; }
        }

        //  Data Source methods

        public bool RefreshDataSource(int dataID)
        {
            return true;
        }

        //  Data Sink methods
        public bool SetBooleanData(int dataID, bool data)
        {
            return true;
        }

        public bool SetIntegerData(int dataID, int data)
        {
            return true;
        }

        public bool SetIntegerList(int dataID, List<int> data)
        {
            return true;
        }

        public bool SetStringData(int dataID, string data)
        {
            return true;
        }

        public bool SetStringList(int dataID, List<string> data)
        {
            return true;
        }

        public bool SetImageData(int dataID, Image data)
        {
            return false;
        }

        public bool SetObjectData(int dataID, object dataObj)
        {
            return true;
        }
        
        #endregion

        #region Profiles

        /// <summary>
        /// These must be bound before the controller asks for profile names or a profile.
        /// </summary>
        public void BindGetProfileNamesDelegate(RemoteProfile.GetProfileNamesDelegate dlgt)
        {
            getProfileNamesDelegate = dlgt;
        }

        public void BindGetProfileDelegate(RemoteProfile.GetProfileDelegate dlgt)
        {
            getProfileDelegate = dlgt;
        }

        public void BindGetProfileDelegateL(RemoteProfile.GetProfileDelegateL dlgt)
        {
            getProfileDelegateL = dlgt;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Adds a timestamped line and keeps at most 60 lines. The category is not written into the
        /// text.
        /// </summary>
        private void OnBTLogMessage(string mssg, PluginLogCategory category)
        {
            if (string.IsNullOrEmpty(logStr))
                logStr = DateTime.Now.ToLongTimeString() + " => " + mssg;
            else
                logStr = logStr + "\r\n" + DateTime.Now.ToLongTimeString() + " => " + mssg;

            // On the 61st line the counter goes back to 60 and everything up to and including the
            // first '\n' is cut, so the oldest line is dropped and 60 remain.
            if (++logLineCntr > 60)
            {
                logLineCntr = 60;
                int n = logStr.IndexOf('\n');
                logStr = logStr.Remove(0, n+1);
            }

            // The field is read once, because the UI thread clears it when the dialog closes.
            BTRemoteDialog dialog = pluginDialog;
            if (dialog != null)
            {
                if (updatelogDelegate == null)
                    updatelogDelegate = new UpdateClientLogDelegate(UpdateClientLog);

                // Invoke blocks this thread until the UI thread has passed the whole log text to
                // the dialog.
                dialog.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, updatelogDelegate, logStr);
            }
        }

        private List<string> OnGetProfileList()
        {
            // Passes the host's profile names straight to the controller.
            return getProfileNamesDelegate();
        }

        /// <summary>
        /// Maps phone commands to host events; SendComPort and the three Screenshot kinds are
        /// received but not forwarded. CommandCode is sent as its decimal string.
        /// </summary>
        private void OnNewCommand(RemoteCommand remoteCommand)
        {
            // Command types not listed here raise nothing.
            switch (remoteCommand.TypeOfCommand)
            {
                case ClientCommandType.ClientCmd_FormCommand:
                    int commandID = remoteCommand.CommandCode;
                    // For a key press on a profile form, a CommandCode of 42 becomes the id "42",
                    // tagged with the Key type and no menu names.
                    PluginEventArgs eventCommandArgs = new PluginEventArgs(commandID.ToString(), remoteCommand.ProfileName, RemoteProfileEventType.Key, null, null);
                    raise_PluginEvent(this, eventCommandArgs);
                    break;
                case ClientCommandType.ClientCmd_FormMenuCommand:
                    int eventID = remoteCommand.CommandCode;
                    // Same as a key press, but with the Menu type and the names of the menu and
                    // the item that was chosen.
                    PluginEventArgs eventSetArgs = new PluginEventArgs(eventID.ToString(), remoteCommand.ProfileName, RemoteProfileEventType.Menu, remoteCommand.MenuName, remoteCommand.MenuItemName);
                    raise_PluginEvent(this, eventSetArgs);
                    break;
                case ClientCommandType.ClientCmd_SendComPort:
                    break;
                case ClientCommandType.ClientCmd_SendDataSource:
                    // Data from the phone is flagged as coming from a remote profile and tagged
                    // with the profile's name.
                    DataSourceEventArgs dataArgs = new DataSourceEventArgs(remoteCommand.DataSourceID, remoteCommand.DataSourceData);
                    dataArgs.RemoteProfileDataSource = true;
                    dataArgs.RemoteProfileName = remoteCommand.ProfileName;
                    raise_DataSourceEvent(this, dataArgs);
                    break;
                case ClientCommandType.ClientCmd_SendRemoteCommand:
                    int remoteProfileID = remoteCommand.CommandCode;
                    // A profile-level command uses the Profile event type and no menu names.
                    PluginEventArgs eventTriggerArgs = new PluginEventArgs(remoteProfileID.ToString(), remoteCommand.ProfileName, RemoteProfileEventType.Profile, null, null);
                    raise_PluginEvent(this, eventTriggerArgs);
                    break;
                case ClientCommandType.ClientCmd_ScreenshotComplete:
                    break;
                case ClientCommandType.ClientCmd_ScreenshotIni:
                    break;
                case ClientCommandType.ClientCmd_ScreenshotPacket:
                    break;
                case ClientCommandType.ClientCmd_TriggerMenuCommand:
                    int actionID = remoteCommand.CommandCode;
                    // TriggerMenuCommand uses the PluginEventArgs overload that carries menu names and
                    // Data1/Data2 instead of a RemoteProfileEventType.
                    PluginEventArgs eventActionArgs = new PluginEventArgs(actionID.ToString(), remoteCommand.ProfileName, remoteCommand.MenuName, remoteCommand.MenuItemName, remoteCommand.Data1, remoteCommand.Data2);
                    raise_PluginEvent(this, eventActionArgs);
                    break;
            }
        }

        /// <summary>
        /// Compares the new value with the stored one to detect a real change, so the save has to
        /// wait until the end.
        /// </summary>
        private void OnDialogSettingChanged(string key, string value)
        {
            if (key == "ConnectionType")
            {
                // Restarts the link only when the type actually changes.
                if (getSettingDelegate("ConnectionType") != value)
                {
                    StartBluetoothServer(value);
                }
            }
            else if (key == "COMPort")
            {
                // A new port restarts the COM connection only while the stored type is ComPort;
                // under Automatic the port is just saved.
                if (getSettingDelegate("ConnectionType") == "ComPort") //  COM port connection
                    btController.StartCOMPortConnection(value);
            }
            else if (key == "BtEnabled")
            {
                if (getSettingDelegate("BtEnabled") != value)
                {
                    // Turning Bluetooth off closes the controller and refreshes the server
                    // indicator. Turning it on restarts the link with the stored connection type.
                    if (value == "False")
                    {
                        btController.Close();
                        pluginDialog.ShowServerOnline = btController.IsServerOnline;
                    }
                    else
                    {
                        StartBluetoothServer(getSettingDelegate("ConnectionType"));
                    }
                }
            }
 
            // Every key is saved here, including ones with no action above, after the checks that
            // relied on the old stored value.
            saveSettingDelegate(key, value);
        }

        /// <summary>
        /// Starts the link for the given type, then shows the stack name and server state. It runs
        /// from dialog callbacks and reads pluginDialog directly. For an unknown type nothing
        /// starts, but the dialog is still refreshed.
        /// </summary>
        private void StartBluetoothServer(string stackType)
        {
            //  Start server using current stack

            if (stackType == "Automatic")
            {
                //  Auto connection
                try
                {
                    btController.StartAutoConnection();
                }
                catch (Exception ex)
                {
                    // A failure is shown to the user and not rethrown, so the dialog stays open.
                    Vectir.ControlLib.Controls.VectirMessageBoxes.ShowError("Error starting auto connection - " + ex.Message + ". Please close and re-open Vectir before trying again.");
                }
            }
            else if (stackType == "ComPort")
            {
                //  COM port connection
                string comStr = getSettingDelegate("COMPort");
                // With no COMPort stored, nothing is started.
                if (comStr != null)
                {
                    try
                    {
                        btController.StartCOMPortConnection(comStr);
                    }
                    catch (Exception ex)
                    {
                        Vectir.ControlLib.Controls.VectirMessageBoxes.ShowError("Error starting COM port connection - " + ex.Message + ". Please close and re-open Vectir before trying again.");
                    }
                }
            }

            pluginDialog.BluetoothStack = btController.BTStackName;
            pluginDialog.ShowServerOnline = btController.IsServerOnline;
        }

        private void UpdateClientLog(string logStr)
        {
            // Runs on the dialog's thread through the Dispatcher; any exception here is swallowed
            // so a log update never breaks the background caller.
            try
            {
                pluginDialog.UpdateClientLog(logStr);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stores the phone's details in settings, refreshes an open dialog, counts connections,
        /// and saves the phone app's version and release type.
        /// </summary>
        private void OnClientConnected(ClientDetails clientDetails)
        {
            //  Update the "CheckProfileScreenSize" setting

            string screenSize  = "[" + clientDetails.DeviceName +
                                 "][" + clientDetails.ScreenWidthPortrait + "x" + clientDetails.ScreenHeightPortrait + "]";

            saveSettingDelegate("CheckProfileScreenSize", screenSize); 

            BTRemoteDialog dialog = pluginDialog;
            if (dialog != null)
            {
                UpdateClientUIDelegate d = new UpdateClientUIDelegate(UpdateClientUI);
                dialog.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, d, clientDetails);
            }

            //  Update the "connectCntr" setting

            if (getSettingDelegate("connectCntr") == null)
            {
                // Seeds the counter so the read below always finds a value.
                saveSettingDelegate("connectCntr", "0");
            }

            string val = getSettingDelegate("connectCntr");

            if (val != null)
            {
                int n = 0;
                // TryParse sets n to 0 for text that is not a number, so the count restarts at 1.
                Int32.TryParse(val, out n);
                n++;

                // The version lookup runs only on the 1st and 10th connection; for example, a
                // stored "9" becomes 10 and starts it with "10-Phone".
                if (n == 1 || n == 10)
                {
                    // Code for trying to make an http connection to get the latest mobile version number
                    //  Need to do this on a separate thread otherwise the third part http request can hang.

                    ReadDeviceVersionDelegate del = new ReadDeviceVersionDelegate(ReadDeviceVersion);
                    // BeginInvoke runs the lookup on a thread-pool thread, so this handler does
                    // not wait for the network.
                    del.BeginInvoke(n + "-" + clientDetails.DeviceName, null, null);
                }

                saveSettingDelegate("connectCntr", n.ToString());
            }

            // The same release mapping is applied in UpdateClientUI: 1 alpha, 2 beta, 3 RC, 4 GA,
            // and anything else beta.
            saveSettingDelegate("mobileVersion", clientDetails.MidletVersion);

            switch (clientDetails.MidletReleaseType)
            {
                case 1: saveSettingDelegate("mobileRelease", "alpha"); break;
                case 2: saveSettingDelegate("mobileRelease", "beta"); break;
                case 3: saveSettingDelegate("mobileRelease", "RC"); break;
                case 4: saveSettingDelegate("mobileRelease", "GA"); break;
                default: saveSettingDelegate("mobileRelease", "beta"); break;
           }
        }
        // Request the mobile version file from the website
        private void ReadDeviceVersion(string deviceName)
        {
            try
             {
                // Spaces in the argument and in the stack name become hyphens before going into
                // the request path; for example, "10-My Phone" becomes "10-My-Phone".
                deviceName = deviceName.Replace(" ", "-");

                string blueStack = this.btController.BTStackName.Replace( " ", "-");
                // Opens a reader on the built URL and reads only as far as the root element; the
                // content is not kept.
                using (XmlTextReader textReader = new XmlTextReader("http://www.product-updates.example/download/pc/" + blueStack + "-mobile-version-" + deviceName + ".xml"))
                {
                    // Any DTD in the response is skipped rather than processed.
                    textReader.DtdProcessing = DtdProcessing.Ignore;
                    if ( textReader != null)
                        textReader.MoveToContent();
                }
            }
            catch (Exception)
            {
            }
        }        

        /// <summary>
        /// Fetches the named profile sized for the connected phone's portrait and landscape
        /// screens. It reads btController.Client, so a client must be connected. A null result is
        /// retried once after 2 seconds, blocking the caller for that time.
        /// </summary>
        private RemoteProfile GetRemoteProfile(string profileName)
        {
            System.Windows.Size mobileScreenPortrait = new System.Windows.Size(btController.Client.ScreenWidthPortrait, btController.Client.ScreenHeightPortrait);
            System.Windows.Size mobileScreenLandscape = new System.Windows.Size(btController.Client.ScreenWidthLandscape, btController.Client.ScreenHeightLandscape);
 
            RemoteProfile profile = getProfileDelegateL(profileName, mobileScreenPortrait, mobileScreenLandscape);

            if (profile == null)
            {
                System.Threading.Thread.Sleep(2000);    //  Just in case multiple profiles exist with the same name - retry in 2 seconds
                profile = getProfileDelegateL(profileName, mobileScreenPortrait, mobileScreenLandscape);
            }

            return profile;
        }

        /// <summary>
        /// A null clientDetails means the client went offline. The release type also refreshes the
        /// saved settings. A GA release adds no suffix to the shown version. It runs on the UI
        /// thread, and does nothing once the dialog has closed there.
        /// </summary>
        private void UpdateClientUI(ClientDetails clientDetails)
        {
            if (pluginDialog == null)
                return;
            if (clientDetails != null)
            {
                pluginDialog.ShowClientOnline = true;

                pluginDialog.DeviceName = clientDetails.DeviceName;
                pluginDialog.BluetoothAddress = clientDetails.NetworkAddress;
                string vers = clientDetails.MidletVersion;
                saveSettingDelegate("mobileVersion", vers);

                // Version "2.1" with type 2 is shown as "2.1 beta".
                switch (clientDetails.MidletReleaseType)
                {
                    case 1: vers += " alpha"; saveSettingDelegate("mobileRelease", "alpha");  break;
                    case 2: vers += " beta"; saveSettingDelegate("mobileRelease", "beta"); break;
                    case 3: vers += " RC"; saveSettingDelegate("mobileRelease", "RC"); break;
                    case 4: saveSettingDelegate("mobileRelease", "GA"); break;
                    default: saveSettingDelegate("mobileRelease", "beta"); vers += " beta"; break;
                }

                pluginDialog.MidletVersion = vers;
                pluginDialog.MIDPVersion = clientDetails.MIDPVersion;

                // For example, "240x320", using portrait width by height.
                string mobileScreenSize = clientDetails.ScreenWidthPortrait.ToString() + "x" + clientDetails.ScreenHeightPortrait.ToString();
                pluginDialog.ScreenSize = mobileScreenSize;
            }
            else
            {
                pluginDialog.ShowClientOnline = false;
            }
        }

        private void OnClientOffline()
        {
            // Sends null so UpdateClientUI shows the client as offline; if no dialog is open,
            // nothing happens.
            BTRemoteDialog dialog = pluginDialog;
            if (dialog != null)
            {
                UpdateClientUIDelegate d = new UpdateClientUIDelegate(UpdateClientUI);
                dialog.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, d, null);
            }
        }

        //  Events

        protected virtual void raise_PluginEvent(object sender, PluginEventArgs args)
        {
            // Raises only when a handler is attached; handlers run synchronously on the calling
            // thread.
            if (PluginEvent != null)
                PluginEvent(sender, args);
        }

        protected virtual void raise_DataSourceEvent(object sender, DataSourceEventArgs args)
        {
            if (DataSourceEvent != null)
                DataSourceEvent(sender, args);
        }

        protected virtual void raise_PluginLogEvent(object sender, PluginLogEventArgs args)
        {
            if (PluginLogEvent != null)
                PluginLogEvent(sender, args);
        }

        #endregion
    
    }
}
