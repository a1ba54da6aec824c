/*
 * Runs a TCP/IP server plugin for the host. The host builds the controller with log, profile and
 * command delegates, registers its settings and status delegates, then calls StartTcpIpServer,
 * which creates a WiFiControl bound either by host name or to a configured local address. Network
 * availability events start a 3-second polling timer; each tick refreshes the list of local
 * addresses and starts or stops the server as the configured address appears or disappears, and
 * readNetworksLock keeps ticks and availability events from overlapping. Client connect,
 * disconnect and command callbacks from the stack are passed on to the registered host delegates,
 * and settings are read as strings matched against exact values.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using BTRemote;
using NetworkLib;
using EvriNo;
using EvriNo.RemoteProfiles;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Timers;

namespace WiFi
{
	/// <summary>
	/// This class is the Control Center Bluetooth Desktop plugin for the WiFi TCP/IP connection stack.
	/// </summary>
	public class WiFiController : IBTController
	{
		// instance members
		private BTStack btStack; 

		// these are plugin-type specific delegates that must be registered
		// they provide access to the framework API methods
		// examples are: send log messages to CCBTD, access config file data

		// a common plugin method used throughout plugins for sending text to message window
		private BTLogMessageDelegate bTLogMessageDelegate;
		private GetProfileListDelegate profileListDelegate;
		private GetRemoteProfileDelegate getRemoteProfileDelegate;

		private ClientConnectedDelegate clientConnectedDelegate;
		private ClientOfflineDelegate clientOfflineDelegate;
		private ServerOnlineStatusDelegate serverOnlineStatusDelegate;
		private CommandReceivedDelegate commandReceivedDelegate;

		// remote client is online
		private bool clientOnline;
        private bool serverOnline;
        // info about remote client
		private ClientDetails clientInfo;

        private string btStackName;
        
		// at most one profile can be called active
		private RemoteProfile activeProfile;

		// get setting data from config file (control center bluetooth config)
		private GetSettingDelegate getSettingDelegate;
      
        private bool comPortConnectionActive;
        /// <summary>
        /// Non-null only while polling is active. GetTCPNetworkNames tests it, and both a
        /// successful StartTcpIpServer and Close stop and clear it.
        /// </summary>
        private System.Timers.Timer checkNetworksTimer;
        private List<string> knownNetworksNames;
        /// <summary>
        /// Both OnNetworkTimerTick and OnAvaiabilityChanged take this lock, so a list refresh or a
        /// server start or stop from one of those threads never overlaps one from the other.
        /// </summary>
        private object readNetworksLock;
        private object desktopCommandLock;

		/// <summary>
		/// A common constructor called by the plugin DLL when it is loaded into CCBTD
		/// </summary>
		/// <param name="pBTLogMessageDelegate">The delegate that handles log file messages</param>
		/// <param name="pProfileListDelegate">The delegate that retrieves a list of profiles</param>
		/// <param name="pGetRemoteProfileDelegate">The delegate that retrieves a remote profile by name</param>
		/// <param name="cmndDlgt">The delegate that receives the commands sent by the client</param>
		public WiFiController(BTLogMessageDelegate pBTLogMessageDelegate, GetProfileListDelegate pProfileListDelegate, GetRemoteProfileDelegate pGetRemoteProfileDelegate, CommandReceivedDelegate cmndDlgt)
		{  
            this.bTLogMessageDelegate = pBTLogMessageDelegate;
			this.profileListDelegate = pProfileListDelegate;
			this.getRemoteProfileDelegate = pGetRemoteProfileDelegate;
            this.commandReceivedDelegate = cmndDlgt;
            comPortConnectionActive = false;
            readNetworksLock = new object();        
            // From this line on, OnAvaiabilityChanged can run at any time. It reads settings
            // through getSettingDelegate, which stays null until RegisterGetSettingDelegate is
            // called, so that registration should follow construction.
            System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(OnAvaiabilityChanged);
            desktopCommandLock = new Object();
		}

        /// <summary>
        /// Start a WiFi server 
        /// </summary>
        /// <param name="autoStart">Passed on to the server when it is started by host name</param>
        /// <returns>Returns true if the server is online after the call</returns>
		public bool StartTcpIpServer(bool autoStart)
		{
            StackMessage("Starting auto-connection");
            btStackName = "Unknown";

            // Any previous stack is closed before a new WiFiControl can replace it, so the old
            // listener is shut down first.
            if(btStack != null)
            {
                btStack.Close();
            }

            serverOnline = false;

            // Set port entry. If its not custom the use the default port
            string port;

            // Only the exact string "False" selects WiFiServer.DefaultPort; any other value,
            // including null, reads TcpIpPort. getSettingDelegate and serverOnlineStatusDelegate
            // must already be registered, or this method throws NullReferenceException.
            if(getSettingDelegate("CustomPortEnabled") == "False")
            {
                port = WiFiServer.DefaultPort;
            }
            else
            {
                port = getSettingDelegate("TcpIpPort");
            }

            bool hostNameFound = true;
            // If the host name is not set use the IP instead
            if (getSettingDelegate("UseHostName") == "False")
            {
                string hostName = getSettingDelegate("IpAddress");

                List<string> ipArray = GetAvailableNetworkNames();

               if (!ipArray.Contains(hostName))
               {
                   hostNameFound = false;

                   StackMessage("Network " + hostName +" is not available");
               }
            }

            // If there is an Ip address and if the valid networkshostname has been found
            if (NetworkInterface.GetIsNetworkAvailable() && hostNameFound)
            { 
                // Reached only when the system reports a network and the address check passed.
                // Otherwise the method returns false without calling serverOnlineStatusDelegate.
                btStack = new WiFiControl(this);

			    if (btStack.Initialise())
			    {
			       WiFiControl wifiCtrl = (WiFiControl)btStack;   
			      bool result;

                // The host-name overload gets the port and autoStart. The IP overload gets the
                // address and port, and autoStart is not passed to it.
                if (getSettingDelegate("UseHostName") == "True")
			    { 
				    result = wifiCtrl.StartServer(port, autoStart);
			    }
                else
                {
                    string ipAddress = getSettingDelegate("IpAddress");
                    // Start the server using the port and ip address
                    result = wifiCtrl.StartServer(ipAddress, port);
                }

                btStackName = "WiFi";

				btStack.SetClientType(ClientType.WiFi);

			    // If StartServer fails, serverOnline stays false, btStack stays set and no status
			    // call is made. The polling timer keeps running, so a later tick can retry.
			    if (result)
			    {   
                    // It has started then stop polling
                    if (this.checkNetworksTimer != null)
                    {
                        // The server is up, so polling stops. Clearing the field also makes
                        // GetTCPNetworkNames rebuild the list itself on each call.
                        this.checkNetworksTimer.Enabled = false;
                        this.checkNetworksTimer = null;
                    }

				    serverOnline = true;
                    this.serverOnlineStatusDelegate(true);
			    }  
			}
            else
            {
                 // Initialise failed: the host is told the server is offline and the unused stack
                 // is dropped.
                 this.serverOnlineStatusDelegate(false);
                 this.btStack = null;
            }
        }
     
        // Every path reaches this line, so any earlier client counts as gone after a start
        // attempt. The result is true only when StartServer succeeded, because serverOnline was
        // reset above and is set only on that success.
        clientOnline = false;
        return serverOnline;
        }

		/// <summary>
		/// Assumes StartTcpIpServer has created a stack. With btStack null the cast yields null and
		/// the call throws NullReferenceException.
		/// </summary>
		public string GetServerIpAddress()
		{
			WiFiControl wifiControl = (WiFiControl)btStack;
			return wifiControl.GetServerIpAddress();
		}

		/// <summary>
		/// Undoes the stored form in two steps: each character is lowered by one code unit, then
		/// the order is reversed. For example, "cb" becomes "ba" and then "ab". Null input returns
		/// an empty string.
		/// </summary>
		public string DecryptPassword(string encrypted)
            {
                string descrypted = "";

                if (encrypted != null)
                {
                    char[] arrPw = encrypted.ToCharArray();

                    // decript it one way
                    for (int i = 0; i < arrPw.Length; i++)
                    {
                        arrPw[i] = (char)(arrPw[i] - 1);
                    }

                    // swap the array
                    int arrPwLen = arrPw.Length;
                    char[] arrPwSwap = new char[arrPwLen];

                    for (int i = 0, j = arrPwLen - 1; i < arrPw.Length; i++, j--)
                    {
                        arrPwSwap[j] = arrPw[i];
                    }

                    descrypted = new string(arrPwSwap);
                }

                return descrypted;
            }

                    /// <summary>
		/// gets a list of LAN devs
		/// </summary>
		/// <returns></returns>
		public List<string> GetTCPNetworkNames()
		{
            // If there is no timer this is the first time it has been called
            if(this.checkNetworksTimer == null)
            {
                // The list is rebuilt only when no polling timer exists. While the timer runs, the
                // list last stored by OnNetworkTimerTick is returned, and it can be up to 3
                // seconds old. It can also be null if the timer was created but has not ticked yet
                // and no earlier call filled it.
                this.knownNetworksNames = GetAvailableNetworkNames();
            }

            return this.knownNetworksNames;			
		}

        public void RegisterClientConnectDelegate(ClientConnectedDelegate clientConnectDelegate)
        {
            this.clientConnectedDelegate = clientConnectDelegate;
        }
        public void RegisterClientOfflineDelegate(ClientOfflineDelegate clientOfflineDlgte)
		{
			
			this.clientOfflineDelegate = clientOfflineDlgte;
			
		}
		// This tells CCBTD whether the server is online
        public void RegisterServerOnlineStatusDelegate(ServerOnlineStatusDelegate dlgt)
		{
			this.serverOnlineStatusDelegate = dlgt;
		}

		// this registers CCBTD's get setting method
		// it gets CCBTD's config options
		public void RegisterGetSettingDelegate(GetSettingDelegate getSettingDlgt)
		{
			this.getSettingDelegate = getSettingDlgt;
		}

		// needed to close down server listening thread
		public bool Close()
		{
			// Returns true when there is no stack, otherwise the result of the stack's own Close.
			// btStack is kept, and the timer is stopped and cleared, so polling stays off until
			// the next availability event.
			bool successfulClose = true;
            serverOnline = false;

            if (btStack != null)
			{
				successfulClose = btStack.Close(); // this will stop listening thread
			}

            if (this.checkNetworksTimer != null)
            {
                this.checkNetworksTimer.Stop();
                this.checkNetworksTimer = null;
            }
            			
			return successfulClose;
		}

		// -------------- public getter/setters -------------- 

		public bool IsClientOnline
		{
			get{ return clientOnline; }
		}

        public bool IsServerOnline
        {
            get { return serverOnline; }
            set { this.serverOnline = value; }
        }

		public ClientDetails Client
		{
			get{ return clientInfo; }
		}

		public string BTStackName
		{
			get { return btStackName; }
		}

		// -------------- public methods called by plugin API -------------- 

		// sends log messages to CCBTD
		public virtual void StackMessage(string logMessge)
		{
			// Every log line from this controller goes to the host under the General category;
			// bTLogMessageDelegate must not be null.
			bTLogMessageDelegate(logMessge, PluginLogCategory.General);
		}

		public virtual List<string> GetProfileList() 
		{
           return profileListDelegate();
		}
		
		// gets the named profile from CCBTD and makes it the active profile
		public virtual RemoteProfile GetRemoteProfile(string profileName)
        {
            RemoteProfile profile = this.activeProfile;

            if (profile != null && profile.ProfileName != profileName)
            {
                this.activeProfile.ProfileActive = false;
                this.activeProfile = null;
            }

            RemoteProfile remoteProfile = getRemoteProfileDelegate(profileName);

            if (remoteProfile != null)
            {
                this.activeProfile = remoteProfile;
            }
            else
            {
                StackMessage("Profile '" + profileName + "' was not found.");
            }

            return this.activeProfile;
		}
		
		// gets the active RemoteProfile
		public virtual RemoteProfile GetActiveProfile()
		{
			return this.activeProfile;
		}

		// check if FlowControl property set in CCBTD
		// is flowcontrol enabled or disabled?
		public virtual bool IsFlowControlEnabled() 
		{          
            bool isEnabled = true;

     
            // Flow control is on by default. Only the exact value "Disabled" turns it off, so null
            // or a misspelt value leaves it enabled.
            if (this.getSettingDelegate("FlowControl") == "Disabled")
            {
                isEnabled = false;
            }

            return isEnabled;        
		}

		public virtual bool GetSetting()
        {      
			// True only when that setting is exactly "True"; a missing setting gives false.
			return this.getSettingDelegate("JH7B4-E3WS1-65LQP") == "True";           
        }

		// get packet size in bytes from the PacketSize option of CCBTD
        public virtual int GetPacketSize()
        {
			// if not set, packetSize is the default of 2k
            string packetSizeOption = getSettingDelegate("PacketSize");
			int packetSize = 2048; 
            
			// With no setting, the 2048-byte default stands. An unrecognised string leaves
			// packetSizeType at 0 and yields 1024, not 2048. For example, "8k" is index 3 of
			// BTOptions.PacketSizeOptions and gives 8192.
			if (packetSizeOption != null)
            {
                int packetSizeType = 0;


                for (int i = 0; i < BTOptions.PacketSizeOptions.Length; i++)
                {
                    if (BTOptions.PacketSizeOptions[i] == packetSizeOption)
                    {
                        packetSizeType = i;
                    }
                }

                switch (packetSizeType)
                {
                    case 0:
                        packetSize = 1024;
                        break;
                    case 1:
                        packetSize = 2048;
                        break;
                    case 2:
                        packetSize = 4096;
                        break;
                    case 3:
                        packetSize = 8192;
                        break;
                    case 4:
                        packetSize = 16384;
                        break;
                }
            }

            return packetSize;			
        }

        /// <summary>
        /// Called when another device connects to CCBTD via this stack
        /// Gets the device's info, including device name, address, and connection type
        /// </summary>
        /// <param name="clientDetails">device name, address, and connection type</param>
        public virtual void ClientConnected(ClientDetails clientDetails)
		{
			clientOnline = true;
			
			// gives connected client's data to CCBTD
			// needs to come before CCBTD is told of connection in if statement below

            this.clientInfo = clientDetails;
            // Requires btStack to be the running WiFiControl. The client's address is read from it
            // and replaces whatever NetworkAddress the caller supplied.
            WiFiControl wifiControl = (WiFiControl)btStack;
            this.clientInfo.NetworkAddress = wifiControl.GetClientIpAddress();
         
            // Call delegate if one is registered
            if (clientConnectedDelegate != null)
			{
				clientConnectedDelegate(clientDetails);	
			}
		}
	
		public virtual void ClientOffline()
		{
			clientOnline = false;

			// reset activeProfile status
			if (activeProfile != null)
			{
				// After this, GetActiveProfile returns null until GetRemoteProfile finds a profile
				// again.
				activeProfile.ProfileActive = false;
				activeProfile = null;
			}

            // Delegates registered with ControllerFactory.BaseController when CCBTD starts
			if (this.clientOfflineDelegate != null)
			{
				clientOfflineDelegate();
			}		
		}

        // The command received from the plugin is passed on to CCBTD to be actioned
        public virtual void CommandReceived(RemoteCommand remoteCommand)
		{
            // Send command through delegate to be processed
            // One delegate per plugin registered when CCBTD starts
            if (this.commandReceivedDelegate != null)
            {
                // Runs only when a delegate exists; otherwise the command is dropped without a log
                // entry.
                this.commandReceivedDelegate(remoteCommand);
            }
			return;	
		}

		// gets whether a password is required from CCBTD
        
		public virtual bool IsPasswordEnabled()
		{

			string usePasswordText = this.getSettingDelegate("WiFiPwEnabled");

			bool usePassword = false;

			// Only the exact string "True" turns the password on; null or any other text leaves it
			// off.
			if (usePasswordText == "True")
				usePassword = true;

			return usePassword;
		}

		public virtual string GetPassword()
		{
			// The stored WiFiH value goes through DecryptPassword, so an absent setting gives an
			// empty password rather than null.
			string encrypted = this.getSettingDelegate("WiFiH");
			return DecryptPassword(encrypted);
		}

		// WiFi plugin doesnt have to worry about PocketPC sleep issues
		private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
		{
		}

        // Event handler for when the check network timer ticks
        // Checks the list of current networkshostnames after every tick
        // If the configured ip address is not available the server is shut down, otherwise it is started if not online
        private void OnNetworkTimerTick(Object source, ElapsedEventArgs e)
        {
            // Try to acquire the lock which protects the list of networks
            bool desktopTest = true;
           

            // System.Timers.Timer raises Elapsed on thread-pool threads, so ticks can overlap.
            // TryEnter skips a tick outright when another tick or OnAvaiabilityChanged holds the
            // lock, instead of queuing it behind that holder.
            if(Monitor.TryEnter(readNetworksLock))
            {
                try
                {
                    // If there is no list of networks created then create one
                    if(this.knownNetworksNames == null)
                    {
                        this.knownNetworksNames = new List<string>();
                    }

                    // Update the list of names
                    this.knownNetworksNames = GetAvailableNetworkNames();
                
                    // Check to see if the WiFi option is actually enabled
                    if (getSettingDelegate("WiFiEnabled") == "True")
                    {

                        // Host-name mode does no address check and only restarts a server that is
                        // offline. A successful start stops and clears this same timer, which ends
                        // polling from inside its own tick.
                        if (getSettingDelegate("UseHostName") == "True")
                        {
                            // If the server is not online then start the server
                       
                            if (!this.serverOnline)
                            {
                                StartTcpIpServer(true);
                            }
                        }
                        else
                        { 
							// Get the ip address from the plugin set
							string ipAddress = getSettingDelegate("IpAddress");
							bool ipAddressFound = false;

							// Check the list of networks for the ipaddress the plugin is suppsed to be using
							foreach(string name in this.knownNetworksNames)
							{
								// GetAvailableNetworkNames removes duplicates, so this matches at
								// most once and StartTcpIpServer is called no more than once per
								// tick.
								if(name == ipAddress)
								{
									ipAddressFound = true;
									if (!this.serverOnline)
                                    {
										StartTcpIpServer(true);
									} 
								}
							}
						
							// The desired/default ip address has not been found in the list of networks
							if(!ipAddressFound)
							{
                                // The host is told the server is offline on every tick while the
                                // address is missing, which is every 3 seconds. The stack is
                                // closed only if one exists and serverOnline is still true, since
                                // desktopTest is always true.
                                this.serverOnlineStatusDelegate(false);
                                // If the network is down turn the server off
                                if (this.btStack != null && serverOnline == desktopTest)
                                {
                                    StackMessage("TCP/IP network has gone offline. Closing connection.");

                                    if (knownNetworksNames.Count == 0)
                                    {
                                        StackMessage("No networks available");
                                    }

                                    this.btStack.Close();
                                }

                                serverOnline = false;
							}
						}
					}
				
                }
                finally
                {
                    // Finished with list of networks so relase the lock
                    Monitor.Exit(readNetworksLock);
                }
            }
        }

        // Sets up the list of as many ip addresses as can be found on the network cards
        private List<string> GetAvailableNetworkNames()
        {
          // Collects every unicast address that passes IsValidIP, from every interface whatever
          // its status, as strings in the order found and without duplicates. StartTcpIpServer and
          // OnNetworkTimerTick compare IpAddress against this list by exact string.
          List<string> availableIPs = new List<string>();
            
          NetworkInterface[] netInterfaces = NetworkInterface.GetAllNetworkInterfaces();

           foreach(NetworkInterface ni in netInterfaces)
           {
               foreach(UnicastIPAddressInformation ip  in  ni.GetIPProperties().UnicastAddresses)
               {
                   if (IsValidIP(ip.Address.ToString()))
                   {
                       if (!availableIPs.Contains(ip.Address.ToString()))
                       {
                           availableIPs.Add(ip.Address.ToString());
                       }
                   }
               }
           }
  
           return availableIPs;       
        }

        // On network down close the server an on network up restart the server
        private void OnAvaiabilityChanged(object sender, NetworkAvailabilityEventArgs args)
        {
            // The network timer tick changes the same fields under this lock.
            lock (readNetworksLock)
            {
                // When the network returns and WiFi is enabled, polling starts instead of a direct
                // server start. The first attempt happens on the first tick, 3 seconds later, and
                // attempts repeat every 3 seconds until a start succeeds.
                if (args.IsAvailable)
                {
                    if (getSettingDelegate("WiFiEnabled") == "True")
                    {
                        StackMessage("Network online. Restarting WiFi server...");

                        // This timer will poll the available networks
                        this.checkNetworksTimer = new System.Timers.Timer(3000);
                        this.checkNetworksTimer.Elapsed += new ElapsedEventHandler(OnNetworkTimerTick);
                        this.checkNetworksTimer.Enabled = true;
                    }
                }
                else
                {
                    // If the network is down turn the server off
                    if (this.checkNetworksTimer != null) 
                    {

                        try
                        {
                            // Disabling the timer first stops further ticks. Close then stops and
                            // clears the timer and closes the stack. Close runs while this thread
                            // holds readNetworksLock, so a tick that arrives meanwhile is skipped
                            // by its TryEnter.
                            this.checkNetworksTimer.Enabled = false;
                        }
                        catch (Exception)
                        { }
                    }

                    StackMessage("Network offline. Closing WiFi server...");
                    Close();
                }
            }
        }

        // Checks an ip address to see if its a valid address as defined by the regex pattern
        private bool IsValidIP(string addr)
        {
            string pattern = @"^([1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])(.([0-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])){3}$";

            //create our Regular Expression object
            Regex check = new Regex(pattern, RegexOptions.ExplicitCapture | RegexOptions.Singleline);

            //boolean variable to hold the status
            bool valid = false;
            //check to make sure an ip address was provided
            if (addr == "") {
                //no address provided so return false
                valid = false;
            } else {
                //address provided so use the IsMatch Method
                //of the Regular Expression object
                valid = check.IsMatch(addr, 0);
            }
            //return the results
            return valid;
        }
	}
}
