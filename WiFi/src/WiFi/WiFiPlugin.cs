/*
 * Adapts a remote-control server controller to the host's plugin interface. The host first binds
 * its setting and profile callbacks, then calls Initialise, which fills in any missing default
 * settings and creates one WiFiController wired to this class's handlers. The controller hands
 * received client commands to OnNewCommand, which re-raises them as plugin or data-source events
 * for the host. Log lines, server status and client connect or offline notices arrive on
 * controller threads, where they are recorded. While the settings dialog is open, they are also
 * marshalled onto its dispatcher. The dialog field is non-null only while ShowPluginDialog waits
 * in ShowDialog, and each UI callback tests it before touching the dialog.
 */
using NetworkLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using EvriNo;
using EvriNo.RemoteProfiles;
using System.Xml;

namespace WiFi
{
    /// <summary>
    /// Callback signatures handed to the controller for logging, client and server state, received
    /// commands and profile lookups; the Boolean parameter is marshalled as a single byte.
    /// </summary>
    public delegate void BTLogMessageDelegate(String mssg, PluginLogCategory category);    
    public delegate void ClientConnectedDelegate(ClientDetails clientDetails);
    public delegate void ClientOfflineDelegate();
    public delegate void CommandReceivedDelegate(BTRemote.RemoteCommand remoteCommand);
    public delegate List<String> GetProfileListDelegate();  
    public delegate void ServerOnlineStatusDelegate([MarshalAs(UnmanagedType.U1)]Boolean online);
    public delegate RemoteProfile GetRemoteProfileDelegate(String profileName);

    /// <summary>
    /// OnDialogSettingChanged compares the ConnectionType setting as the text "Automatic";
    /// Automatic is 0, so it is also the default value of this enum.
    /// </summary>
    public enum ConnectionType {
        ComPort = 1,
        Automatic = 0
    }

    /// <summary>
    /// Values rise with size, from 1k at 0 to 16k at 4.
    /// </summary>
    public enum PacketSize {
        size16k = 4,
        size8k = 3,
        size4k = 2,
        size2k = 1,
        size1k = 0
    }

    /// <summary>
    /// Implements the host's plugin contract. Most data, command and event members give fixed
    /// answers; the real work is in Initialise, ShowPluginDialog, RunStandardCommand and the
    /// controller callbacks near the end.
    /// </summary>
    public class WiFiPlugin : EvriNo.IVectir
    {
        /// <summary>
        /// Private delegate types used only to marshal calls onto the dialog's thread through
        /// Dispatcher.Invoke.
        /// </summary>
        private delegate void UpdateClientLogDelegate(String logStr);
        private delegate void UpdateClientUIDelegate(ClientDetails clientDetails);
        private delegate void UpdateServerUIDelegate([MarshalAs(UnmanagedType.U1)]Boolean online);
        private delegate void ReadDeviceVersionDelegate(String value);

        public event EvriNo.PluginEventHandler PluginEvent;
        public event EvriNo.DataSourceEventHandler DataSourceEvent;
        public event EvriNo.PluginLogEventHandler PluginLogEvent;

        /// <summary>
        /// Created once by Initialise and never replaced. ShowPluginDialog, RunStandardCommand,
        /// OnDialogSettingChanged and GetRemoteProfile use it without a null test, so they assume
        /// Initialise has already run.
        /// </summary>
        private WiFiController wifiController;

        /// <summary>
        /// Supplied by the host through the Bind methods. Initialise reads and writes settings at
        /// once, so the get and save delegates must be bound before it is called.
        /// </summary>
        private GetSettingDelegate getSettingDelegate;
        private SaveSettingDelegate saveSettingDelegate;
        private DeleteSettingDelegate deleteSettingDelegate;
        private GetMessageTranslationDelegate getTranslationDelegate;

        /// <summary>
        /// Host profile callbacks; OnGetProfileList forwards to the names delegate and
        /// GetRemoteProfile to the size-aware L variant.
        /// </summary>
        private RemoteProfile.GetProfileNamesDelegate getProfileNamesDelegate;
        private RemoteProfile.GetProfileDelegate getProfileDelegate;
        private RemoteProfile.GetProfileDelegateL getProfileDelegateL;

        /// <summary>
        /// Non-null only while the dialog is open. Background callbacks test it to decide whether
        /// any UI update is needed at all.
        /// </summary>
        private BTRemote.WiFiRemoteDialog pluginDialog;
        /// <summary>
        /// Rolling client log of at most 60 CRLF-separated lines. It is kept while the dialog is
        /// closed, so opening the dialog shows the recent history.
        /// </summary>
        private String logStr;

        /// <summary>
        /// Created on the first log message that finds the dialog open, then reused.
        /// </summary>
        private UpdateClientLogDelegate updatelogDelegate;
        /// <summary>
        /// Number of lines now held in logStr; OnBTLogMessage caps it at 60.
        /// </summary>
        private int logLineCntr;
        private readonly object logLock = new object();

        public WiFiPlugin()
        {
        }

        #region IVectir Members

        /// <summary>
        /// Each default is written only when its setting is missing, so values the user has saved
        /// survive restarts. The controller is built only on the first call, so a repeated call
        /// just re-checks the defaults.
        /// </summary>
        public void Initialise()
        {
            // A missing PacketSize takes the second entry of BTOptions.PacketSizeOptions.
            if(this.getSettingDelegate("PacketSize") == null)
            {
                this.saveSettingDelegate("PacketSize", BTOptions.PacketSizeOptions[1]);
            }
       
            // Kept in a local so the server-start check below sees the "False" just defaulted on a
            // first run, and the server stays off.
            String value = this.getSettingDelegate("WiFiEnabled");
            if (value == null)
            {
                value = "False";
                this.saveSettingDelegate("WiFiEnabled", value);
            }

            if (this.getSettingDelegate("TcpIpPort") == null)
            {
                this.saveSettingDelegate("TcpIpPort", WiFiServer.DefaultPort);
            }

            if (this.getSettingDelegate("UseHostName") == null)
            {
                //if it's the first run and ip address is set then use the ip address option
                if (this.getSettingDelegate("IpAddress") != null)
                {
                    this.saveSettingDelegate("UseHostName", "False");
                }
                else //otherwise default to using the hostname
                {
                    this.saveSettingDelegate("UseHostName", "True");
                }
            }

            // The custom port, password and flow control options all default to off.
            if (this.getSettingDelegate("CustomPortEnabled") == null)
            {
                this.saveSettingDelegate("CustomPortEnabled", "False");               
            }

            if (this.getSettingDelegate("WiFiPwEnabled") == null)
            {
                this.saveSettingDelegate("WiFiPwEnabled", "False");
            }

            if (this.getSettingDelegate("FlowControl") == null)
            {
                this.saveSettingDelegate("FlowControl", "Disabled");
            }

            // The controller gets the log, profile-list, profile and command handlers at
            // construction, and the connect, status, offline and setting handlers through Register
            // calls. All of this happens before the server is started below.
            if (wifiController == null)
            {
                this.wifiController = new WiFiController(new BTLogMessageDelegate(this.OnBTLogMessage),
                    this.OnGetProfileList, this.GetRemoteProfile, this.OnNewCommand);
                this.wifiController.RegisterClientConnectDelegate(new ClientConnectedDelegate(this.OnClientConnected));
                this.wifiController.RegisterServerOnlineStatusDelegate(new ServerOnlineStatusDelegate(this.OnServerStatusChange));
                this.wifiController.RegisterClientOfflineDelegate(new ClientOfflineDelegate(this.OnClientOffline));
                this.wifiController.RegisterGetSettingDelegate(this.getSettingDelegate);

                // Resets the rolling log and its line count, which OnBTLogMessage maintains.
                this.logStr = "";
                this.logLineCntr = 0;

                // The server starts only when WiFiEnabled holds exactly "True"; any other text,
                // including "true", leaves it off. A false return from StartTcpIpServer is logged
                // rather than thrown.
                if (value == "True")
                {
                    if (!this.wifiController.StartTcpIpServer(true))
                    {
                        this.OnBTLogMessage("WiFi controller failed to initialise!", PluginLogCategory.General);
                    }
                }
            }

        }

        public void ClosePlugin()
        {
            // The null-conditional call makes closing harmless when Initialise never created a
            // controller.
            wifiController?.Close();
        }

        /// <summary>
        /// Enabling and disabling do nothing here; the server is governed by the WiFiEnabled
        /// setting and by command 1000 instead.
        /// </summary>
        public void EnablePlugin()
        {
            return;
        }

        public void DisablePlugin()
        {
            return;
        }

        public PluginType TypeOfPlugin
        {
            get { return PluginType.Hardware; }
        }

        public String PluginName
        {
            get { return "WiFi"; }
        }

        public String Author
        {
            get { return "Zenrimex Technology"; }
        }

        public DateTime ReleaseDate
        {
            // Taken from the last-write time of the assembly file, so copying or touching that
            // file changes the reported date.
            get { return File.GetLastWriteTime(System.Reflection.Assembly.GetExecutingAssembly().Location); }
        }

        public Int32 PluginID
        {
            get { return 30003; }
        }

        public System.Drawing.Image Icon
        {
            get 
            {
                // A new ResourceManager is built on every read, so nothing is cached between reads
                // of Icon.
                ResourceManager rm = new ResourceManager("WiFi.ResourceImg", Assembly.GetExecutingAssembly());
                return (System.Drawing.Image)rm.GetObject("wifi-16x16");
            }
        }

        /// <summary>
        /// Blocks until the user closes the dialog. pluginDialog is set for exactly that span, and
        /// the background callbacks test it before dispatching UI updates.
        /// </summary>
        public void ShowPluginDialog()
        {
            this.pluginDialog = new BTRemote.WiFiRemoteDialog(this.getSettingDelegate,
                new BTRemote.WiFiRemoteDialog.SaveDialogSettingDelegate(this.OnDialogSettingChanged), this.wifiController);

            // Called directly rather than through the dispatcher, because this runs on the thread
            // that owns the new dialog.
            if (this.wifiController.IsClientOnline)
            {
                this.UpdateClientUI(this.wifiController.Client);
            }

            //re-save the ip address on dialog open to make sure they are synced
            if (this.wifiController.IsServerOnline)
            {
                this.saveSettingDelegate("IpAddress", this.wifiController.GetServerIpAddress());
            }

            this.pluginDialog.ShowServerOnline = this.wifiController.IsServerOnline;

            // Fills the dialog with the history collected while it was closed; later lines arrive
            // through OnBTLogMessage.
            if (this.logStr != null)
            {
                this.pluginDialog.UpdateClientLog(this.logStr);
            }

            this.pluginDialog.ShowDialog();

            //dispose of the dialog
            System.IDisposable disposableDialog = this.pluginDialog as System.IDisposable;
            // The dialog is disposed only if its type implements IDisposable. The field is then
            // cleared so that late callbacks stop touching it.
            if (disposableDialog != null)
            {
                disposableDialog.Dispose();
            }

            this.pluginDialog = null;
        }

        /// <summary>
        /// The host calls these Bind methods to hand over its callbacks; each one only stores the
        /// delegate.
        /// </summary>
        public void BindGetSettingDelegate(EvriNo.GetSettingDelegate getSettingDelegate)
        {
            this.getSettingDelegate = getSettingDelegate;
        }

        public void BindSaveSettingDelegate(EvriNo.SaveSettingDelegate saveSettingDelegate)
        {
            this.saveSettingDelegate = saveSettingDelegate;
        }

        public void BindDeleteSettingDelegate(EvriNo.DeleteSettingDelegate deleteSettingDelegate)
        {
            this.deleteSettingDelegate = deleteSettingDelegate;
        }

        public void BindGetMessageTranslationDelegate(EvriNo.GetMessageTranslationDelegate getMessageTranslationDelegate)
        {
            this.getTranslationDelegate = getMessageTranslationDelegate;
        }

        /// <summary>
        /// The return is marshalled as a one-byte boolean; this plugin reports false for every
        /// image.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetImageData(int dataID, System.Drawing.Image data)
        {
            return false;
        }

        public void BindRefreshDatasinkDelegate(EvriNo.RefreshDatasinkDelegate refreshDatasinkDelegate)
        {
            return;
        }

        /// <summary>
        /// The plugin publishes no command, event or data groups, and null is returned for each
        /// such list.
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

        /// <summary>
        /// Only command 1000 acts. It saves WiFiEnabled as "True", so the next Initialise also
        /// starts the server, and then starts the server now. Every ID, known or not, returns true.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool RunStandardCommand(int commandID)
        {
            if (commandID == 1000)
            {
                this.saveSettingDelegate("WiFiEnabled", "True");
                this.wifiController.StartTcpIpServer(false);
            }
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool RunExtendedCommand(int commandID, List<CommandPayload> payload)
        {
            return true;
        }

        public List<EventGroup> EventGroups
        {
            get { return null; }
        }

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null test and the
        /// call cannot cause a NullReferenceException; the two raise methods below follow the same
        /// pattern.
        /// </summary>
        protected virtual void raise_PluginEvent(Object sender, PluginEventArgs args)
        {
            EvriNo.PluginEventHandler handler = this.PluginEvent;
            if (handler != null)
            {
                handler(sender, args);
            }
        }

        protected virtual void raise_DataSourceEvent(Object sender, DataSourceEventArgs args)
        {
            EvriNo.DataSourceEventHandler handler = this.DataSourceEvent;
            if (handler != null)
            {
                handler(sender, args);
            }
        }

        protected virtual void raise_PluginLogEvent(Object sender, PluginLogEventArgs args)
        {
            EvriNo.PluginLogEventHandler handler = this.PluginLogEvent;
            if (handler != null)
            {
                handler(sender, args);
            }
        }

        public List<DataGroup> DataSourceGroups
        {
            get { return null; }
        }

        public List<DataGroup> DataSinkGroups
        {
            get { return null; }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool RefreshDataSource(int dataID)
        {
            return true;
        }

        /// <summary>
        /// These data setters ignore the value they receive and return true.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetBooleanData(int dataID, [MarshalAs(UnmanagedType.U1)]Boolean data)
        {
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetIntegerData(int dataID, int data)
        {
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetIntegerList(int dataID, List<int> data)
        {
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetStringData(int dataID, String data)
        {
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetStringList(int dataID, List<String> data)
        {
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetObjectData(int dataID, Object dataObj)
        {
            return true;
        }

        /// <summary>
        /// Stored for OnGetProfileList and GetRemoteProfile, which are the callbacks the controller
        /// was given.
        /// </summary>
        public void BindGetProfileNamesDelegate(RemoteProfile.GetProfileNamesDelegate dlgt)
        {
            this.getProfileNamesDelegate = dlgt;
        }

        public void BindGetProfileDelegate(RemoteProfile.GetProfileDelegate dlgt)
        {
            this.getProfileDelegate = dlgt;
        }

        public void BindGetProfileDelegateL(RemoteProfile.GetProfileDelegateL dlgt)
        {
            this.getProfileDelegateL = dlgt;
        }

        #endregion

        /// <summary>
        /// Appends one line made of the long time string, " =&gt; " and the message, trims the
        /// oldest line once the count passes 60, then pushes the whole log to an open dialog.
        /// </summary>
        private void OnBTLogMessage(String mssg, PluginLogCategory category)
        {
            // Messages arrive on several controller threads, so the log and its line count change
            // under one lock.
            lock (this.logLock)
            {
                //populate client log here
                if (this.logStr.Length == 0)
                {
                    this.logStr = DateTime.Now.ToLongTimeString() + " => " + mssg;
                }
                else
                {
                    this.logStr = this.logStr + "\r\n" + DateTime.Now.ToLongTimeString() + " => " + mssg;
                }

                //if more than x lines, remove first line
                if (++this.logLineCntr > 60)
                {
                    this.logLineCntr = 60;
                    int pos = this.logStr.IndexOf('\n');
                    this.logStr = this.logStr.Remove(0, pos + 1);
                }
            }

            // A local copy, so the dialog closing after the check cannot null it before the call.
            BTRemote.WiFiRemoteDialog dialog = this.pluginDialog;
            if (dialog != null)
            {
                if (this.updatelogDelegate == null)
                {
                    this.updatelogDelegate = new UpdateClientLogDelegate(this.UpdateClientLog);
                }

                // Dispatcher.Invoke is synchronous, so the controller thread waits until the
                // dialog's thread has shown the updated log.
                dialog.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, this.updatelogDelegate, this.logStr);
            }
        }


        /// <summary>
        /// Forwards to the host's profile-names callback, which must have been bound.
        /// </summary>
        private List<String> OnGetProfileList()
        {
            return this.getProfileNamesDelegate();
        }

        /// <summary>
        /// Turns a client command into host events. Form commands become Key events, and menu
        /// commands become Menu events carrying the menu and item names. Remote commands become
        /// Profile events, and data-source packets become a DataSourceEvent marked as coming from
        /// the named remote profile. COM port and screenshot commands, and any type not listed,
        /// produce nothing.
        /// </summary>
        private void OnNewCommand(BTRemote.RemoteCommand remoteCommand)
        {
            switch (remoteCommand.TypeOfCommand)
            {
                case BTRemote.ClientCommandType.ClientCmd_FormCommand: //need to convert this into a plugin command
                    {
                        PluginEventArgs pArgs = new PluginEventArgs(remoteCommand.CommandCode.ToString(), remoteCommand.ProfileName,
                            RemoteProfileEventType.Key, null, null);
                        raise_PluginEvent(this, pArgs);
                        break;
                    }
                case BTRemote.ClientCommandType.ClientCmd_FormMenuCommand:  //just fire the already arranged menu command event
                    {
                        PluginEventArgs pArgs = new PluginEventArgs(remoteCommand.CommandCode.ToString(), remoteCommand.ProfileName,
                            RemoteProfileEventType.Menu, remoteCommand.MenuName, remoteCommand.MenuItemName);
                        raise_PluginEvent(this, pArgs);
                        break;
                    }
                case BTRemote.ClientCommandType.ClientCmd_SendComPort:
                    {
                        break;
                    }
                case BTRemote.ClientCommandType.ClientCmd_SendDataSource:
                    {
                        DataSourceEventArgs dsArgs = new DataSourceEventArgs(remoteCommand.DataSourceID, remoteCommand.DataSourceData);
                        dsArgs.RemoteProfileDataSource = true;
                        dsArgs.RemoteProfileName = remoteCommand.ProfileName;
                        this.raise_DataSourceEvent(this, dsArgs);

                        break;
                    }
                case BTRemote.ClientCommandType.ClientCmd_SendRemoteCommand:
                    {
                        PluginEventArgs pArgs = new PluginEventArgs(remoteCommand.CommandCode.ToString(), remoteCommand.ProfileName,
                            RemoteProfileEventType.Profile, null, null);
                        raise_PluginEvent(this, pArgs);
                        break;
                    }
                case BTRemote.ClientCommandType.ClientCmd_ScreenshotComplete:
                    {
                        break;
                    }
                case BTRemote.ClientCommandType.ClientCmd_ScreenshotIni:
                    {
                        break;
                    }
                case BTRemote.ClientCommandType.ClientCmd_ScreenshotPacket:
                    {
                        break;
                    }
                case BTRemote.ClientCommandType.ClientCmd_TriggerMenuCommand:
                    {
                        // This constructor carries the menu names plus Data1 and Data2, and takes
                        // no RemoteProfileEventType.
                        PluginEventArgs pArgs = new PluginEventArgs(remoteCommand.CommandCode.ToString(), remoteCommand.ProfileName,
                            remoteCommand.MenuName, remoteCommand.MenuItemName, remoteCommand.Data1, remoteCommand.Data2);
                        raise_PluginEvent(this, pArgs);
                        break;
                    }
            }
        }

        /// <summary>
        /// Event handler if the dialog setting has been changed
        /// </summary>
        /// <param name="key">Name of the setting.</param>
        /// <param name="value">Value of the setting.</param>
        private void OnDialogSettingChanged(String key, String value)
        {
            // Only a change of ConnectionType to "Automatic" starts the server. Comparing against
            // the stored value avoids a restart when the user re-saves the same choice.
            if (key == "ConnectionType")
            {
                if (this.getSettingDelegate("ConnectionType") != value)
                {
                    if (value == "Automatic")
                    {
                        try
                        {
                            this.wifiController.StartTcpIpServer(false);
                        }
                        catch (Exception ex)
                        {
                            // A start failure is shown to the user, and the new value is still
                            // saved below.
                            Vectir.ControlLib.Controls.VectirMessageBoxes.ShowError("Error starting TCP/IP server - "
                                + ex.Message + ". Please close and re-open Vectir before trying again.");
                        }
                    }

                }
            }

            // Every key, ConnectionType included, is persisted whatever happened above.
            this.saveSettingDelegate(key, value);
            return;
        }

        /// <summary>
        /// Runs on the dialog's thread through Dispatcher.Invoke. The field is tested again because
        /// the dialog may have closed after the caller's check. Exceptions from the dialog are
        /// swallowed so they never reach the waiting controller thread.
        /// </summary>
        private void UpdateClientLog(String logStr)
        {
            if (this.pluginDialog != null)
            {
                try
                {
                    this.pluginDialog.UpdateClientLog(logStr);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Raised when the server goes online or offline. Nothing is kept while no dialog is open,
        /// because ShowPluginDialog reads IsServerOnline when it opens the dialog.
        /// </summary>
        private void OnServerStatusChange([MarshalAs(UnmanagedType.U1)]Boolean online)
        {
            //automatically updates the UI
            BTRemote.WiFiRemoteDialog dialog = this.pluginDialog;
            if (dialog != null)
            {
                UpdateServerUIDelegate dlgt = new UpdateServerUIDelegate(this.UpdateServerOnlineUIStatus);
                dialog.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, dlgt, online);
            }
        }

        /// <summary>
        /// The dialog-thread half of OnServerStatusChange; it tests the field again because the
        /// dialog can close while the call is queued.
        /// </summary>
        private void UpdateServerOnlineUIStatus([MarshalAs(UnmanagedType.U1)]Boolean online)
        {
            if (this.pluginDialog != null)
            {
                this.pluginDialog.ShowServerOnline = online;
            }
        }

        /// <summary>
        /// Runs on a controller thread. It records the client's screen size, updates an open
        /// dialog, counts connections and stores the client version and release type.
        /// </summary>
        private void OnClientConnected(ClientDetails clientDetails)
        {
            // Example: DeviceName "Phone" with an 480x800 portrait screen gives
            // "[Phone][480x800]".
            String screenSizeStr = String.Format("[{0}][{1}x{2}]", clientDetails.DeviceName,
                clientDetails.ScreenWidthPortrait, clientDetails.ScreenHeightPortrait);
            this.saveSettingDelegate("CheckProfileScreenSize", screenSizeStr);

            BTRemote.WiFiRemoteDialog dialog = this.pluginDialog;
            if (dialog != null)
            {
                UpdateClientUIDelegate dlgt = new UpdateClientUIDelegate(this.UpdateClientUI);
                dialog.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, dlgt, clientDetails);
            }
            //check the connect counter.  If we need to init then get the device version from the xml
            String cntrStr;

            // A missing counter is first created as "0", so the read below normally finds a value.
            if (this.getSettingDelegate("connectCntr") == null)
            {
                this.saveSettingDelegate("connectCntr", "0");
            }
            cntrStr = this.getSettingDelegate("connectCntr");

            if (cntrStr != null)
            {
                Int32 cntr = 0;
                // A non-numeric value leaves cntr at 0, so the increment treats it as a first
                // connection.
                Int32.TryParse(cntrStr, out cntr);
                //increase 1
                cntr += 1;
                //on the first and the 10th connection the device version is fetched from the web address
                if (cntr == 1 || cntr == 10)
                {
                    // BeginInvoke runs the lookup on a thread-pool thread, so the network request
                    // does not hold up connection handling. The argument is the count and the
                    // device name, e.g. "10-Phone".
                    ReadDeviceVersionDelegate dlgt = new ReadDeviceVersionDelegate(this.ReadDeviceVersion);
                    dlgt.BeginInvoke(cntr + "-" + clientDetails.DeviceName, null, null);
                }

                //write the new cntr
                this.saveSettingDelegate("connectCntr", cntr.ToString());
            }

            //save the client version and release type
            this.saveSettingDelegate("mobileVersion", clientDetails.MidletVersion);

            // Release codes 1 to 4 map to alpha, beta, RC and GA; any other code is stored as
            // beta, as in UpdateClientUI.
            switch (clientDetails.MidletReleaseType)
            {
                case 1:
                    this.saveSettingDelegate("mobileRelease", "alpha");
                    break;
                case 2:
                    this.saveSettingDelegate("mobileRelease", "beta");
                    break;
                case 3:
                    this.saveSettingDelegate("mobileRelease", "RC");
                    break;
                case 4:
                    this.saveSettingDelegate("mobileRelease", "GA");
                    break;
                default:
                    this.saveSettingDelegate("mobileRelease", "beta");
                    break;
            }
        }

        /// <summary>
        /// Gets the device versions.
        /// </summary>
        private void ReadDeviceVersion(String deviceName)
        {
            try
            {
                // Spaces become hyphens before the name goes into the request path, e.g. "1-My
                // Phone" becomes "1-My-Phone". Any failure, such as no network, is caught and
                // ignored below.
                deviceName = deviceName.Replace(" ", "-");
                using (XmlTextReader reader = new XmlTextReader(@"http://updates.example/download/pc/wifi-mobile-version-" + deviceName + ".xml"))
                {
                    // With a null resolver, no external DTDs or entities referenced by the
                    // downloaded document are fetched.
                    reader.XmlResolver = null;
                    reader.MoveToContent();
                }
            }
            catch (Exception)
            {
                //ignore if device version can't be fetched
            }
        }

        /// <summary>
        /// Builds portrait and landscape sizes from the connected client and asks the host for a
        /// profile laid out for them. A null result is retried once after a 2-second pause on the
        /// calling thread, and a second null is returned as it is.
        /// </summary>
        private RemoteProfile GetRemoteProfile(String profileName)
        {
            // Example: a client reporting 480x800 portrait gives a portraitSize of 480x800, and
            // landscapeSize uses the landscape figures the client sent.
            Size portraitSize = new Size(this.wifiController.Client.ScreenWidthPortrait,
                this.wifiController.Client.ScreenHeightPortrait);
            Size landscapeSize = new Size(this.wifiController.Client.ScreenWidthLandscape,
                this.wifiController.Client.ScreenHeightLandscape);
            RemoteProfile remoteProfile = this.getProfileDelegateL(profileName, portraitSize, landscapeSize);
            if (remoteProfile == null)
            {
                System.Threading.Thread.Sleep(2000);
                remoteProfile = this.getProfileDelegateL(profileName, portraitSize, landscapeSize);
            }
            return remoteProfile;
        }

        /// <summary>
        /// Must run on the dialog's thread. A null clientDetails means the client went offline, and
        /// the dialog is then shown as having no client. An update that arrives after the dialog
        /// closed does nothing.
        /// </summary>
        private void UpdateClientUI(ClientDetails clientDetails)
        {
            if (this.pluginDialog == null)
                return;

            if (clientDetails != null)
            {
                this.pluginDialog.ShowClientOnline = true;
                this.pluginDialog.DeviceName = clientDetails.DeviceName;
                this.pluginDialog.ClientAddress = clientDetails.NetworkAddress;

                String mver = clientDetails.MidletVersion;
                this.saveSettingDelegate("mobileVersion", mver);

                // The display text gains the release suffix except for GA. For example, version
                // "2.1" with code 3 shows "2.1 RC", and with code 4 just "2.1". The same values
                // are also saved as settings.
                switch (clientDetails.MidletReleaseType)
                {
                    case 1:
                        mver += " alpha";
                        this.saveSettingDelegate("mobileRelease", "alpha");
                        break;
                    case 2:
                        mver += " beta";
                        this.saveSettingDelegate("mobileRelease", "beta");
                        break;
                    case 3:
                        mver += " RC";
                        this.saveSettingDelegate("mobileRelease", "RC");
                        break;
                    case 4:
                        this.saveSettingDelegate("mobileRelease", "GA");
                        break;
                    default:
                        this.saveSettingDelegate("mobileRelease", "beta");
                        mver += " beta";
                        break;
                }

                this.pluginDialog.MidletVersion = mver;

                this.pluginDialog.MIDPVersion = clientDetails.MIDPVersion;
                this.pluginDialog.ScreenSize = clientDetails.ScreenWidthPortrait + "x" + clientDetails.ScreenHeightPortrait;
            }
            else
            {
                this.pluginDialog.ShowClientOnline = false;
            }
        }

        /// <summary>
        /// Called from a controller thread when the client drops; the update is dispatched only
        /// while the dialog is open.
        /// </summary>
        private void OnClientOffline()
        {
            //automatically updates the UI
            BTRemote.WiFiRemoteDialog dialog = this.pluginDialog;
            if (dialog != null)
            {
                UpdateClientUIDelegate dlgt = new UpdateClientUIDelegate(this.UpdateClientUI);
                // The (Object)null cast passes a single null argument, so UpdateClientUI receives
                // a null clientDetails and shows no client.
                dialog.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, dlgt, (Object)null);
            }
        }
    }
}
