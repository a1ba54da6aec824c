/*
 * Builds and runs a tabbed settings dialog for a WiFi/TCP remote-control server, with tabs for
 * server settings, connected-client details, a log view and help. The constructor builds the tabs
 * and loads each saved setting through getSettingDelegate into its control. It then fills the
 * network combo from the shared WiFiController and starts a two-second timer that refreshes that
 * combo when the controller's network list changes. Each edit to a server-tab control enables
 * Apply; OK and Apply both run ApplyChanges, which validates, writes settings as string pairs such
 * as "True"/"False", and starts, restarts or closes the server on the controller. The owner pushes
 * client state in through setter-only properties and UpdateClientLog.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Reflection;
using Bitmap = System.Drawing.Bitmap;
using System.Resources;
using System.IO;
using System.Windows.Interop;
using System.Text.RegularExpressions;
using System.Windows.Documents;
using System.Diagnostics;
using System.Windows.Threading;
using System.Timers;

using Vectir.ControlLib.Controls;
using WiFi;
using EvriNo;
 
namespace BTRemote
{
    /// <summary>
    /// Fills and hooks the base dialog's PluginTabControl, Link, about properties and
    /// OK/Cancel/Apply buttons; all control access happens on the UI thread, with
    /// OnNetworkTimerTick marshalling back through Dispatcher.
    /// </summary>
    public class WiFiRemoteDialog : PluginDialog
    {
        /// <summary>
        /// Controller handed in by the owner: ApplyChanges starts, closes and queries it, and the
        /// timer polls its network names.
        /// </summary>
        private WiFiController wifiController;

        /// <summary>
        /// Tab host taken from the base dialog; the Init methods insert their tabs into it at fixed
        /// positions.
        /// </summary>
        private TabControl tabControl;
        private TabItem clientTab;
        private TabItem serverTab;
        private TabItem logTab;
        private TabItem helpTab;
        private Image clientImage;
        private TextBlock clientStatusBlock;
        private TextBlock deviceNameHeader;
        /// <summary>
        /// Value blocks on the client tab; each is written by a matching setter-only property and
        /// blanked when ShowClientOnline is set false.
        /// </summary>
        private TextBlock deviceName;
        private TextBlock clientAddressHeader;
        private TextBlock clientAddress;
        private TextBlock midletVersionHeader;
        private TextBlock midletVersion;
        private TextBlock midpVersionHeader;
        private TextBlock midpVersion;
        private TextBlock screenSizeHeader;
        private TextBlock screenSize;

        private Image serverImage;
        private TextBlock serverStatusBlock;
        /// <summary>
        /// Server-tab inputs whose starting IsChecked/IsEnabled states come from saved settings in
        /// the constructor; ApplyChanges reads them back.
        /// </summary>
        private CheckBox checkBoxWiFiEnabled;
        private CheckBox checkBoxPassword;
        private PasswordBox pswdBoxPassword;
        private RadioButton radioBtnIpAddress;
        private RadioButton radioBtnHostName;
        private CheckBox checkBoxCustomPort;
        /// <summary>
        /// Its text is parsed with int.TryParse in ApplyChanges, which also enforces the 1 to 65535
        /// range.
        /// </summary>
        private NumberOnlyTextBox txtBoxCustomPort;
        /// <summary>
        /// Holds the strings returned by GetTCPNetworkNames; the selected item is matched against,
        /// and saved as, the "IpAddress" setting.
        /// </summary>
        private ComboBox comboBoxNetworkAddress;   //string is network name

        /// <summary>
        /// Sits inside scrollViewerLog; UpdateClientLog replaces its whole text and then scrolls
        /// the viewer to the end.
        /// </summary>
        private TextBox txtBxclientLog;
        private ScrollViewer scrollViewerLog;
        private CheckBox showCommandsChkBx;

        private TextBlock btStackHeader;
        /// <summary>
        /// Last network list seen: set in the constructor, replaced by OnNetworkTimerTick on a
        /// timer thread when the controller's list differs, then redrawn into the combo by
        /// ShowSelectedNetwork.
        /// </summary>
        private List<string> knownNetworksNames;

        //make sure that variable types are the same as in the plugin
        public delegate void SaveDialogSettingDelegate(string key, string value);
        /// <summary>
        /// Returns a saved setting as a string. Most callers compare it to "True", so a missing or
        /// other value acts as false there; where ApplyChanges also compares to "False", such a
        /// value matches neither.
        /// </summary>
        private EvriNo.GetSettingDelegate getSettingDelegate;
        /// <summary>
        /// Every boolean is written as the literal "True" or "False" that the readers compare
        /// against.
        /// </summary>
        private SaveDialogSettingDelegate saveSettingDelegate;
        /// <summary>
        /// A System.Timers timer raises Elapsed on a thread-pool thread, which is why its handler
        /// goes through Dispatcher to touch controls.
        /// </summary>
        private System.Timers.Timer checkNetworksTimer;

        /// <summary>
        /// Order matters here: the tabs must exist before saved values are pushed into their
        /// controls, and the delegates must be stored before anything that reads a setting.
        /// </summary>
        public WiFiRemoteDialog(GetSettingDelegate getSettingDlgt, SaveDialogSettingDelegate saveSettingDlgt, WiFiController pWifiController)
        {
            this.wifiController = pWifiController;

            // The Init methods insert into this base control, so it is captured before they run.
            tabControl = this.PluginTabControl;

            this.Width = 440;
            this.Height = 440;
            this.Title = "WiFi Remote Control";

            Hyperlink link = new Hyperlink(new Run("www.remotesoftware.example"));
            link.NavigateUri = new Uri("http://www.remotesoftware.example");

            this.Link = link;

            // Server goes in at index 0 first, so the Client and Log Insert(1) and Insert(2) calls
            // have enough items ahead of them; reordering these calls can make Insert throw if the
            // collection is shorter than the index.
            InitServerTab();
            InitClientTab();

            InitLogTab();
            // InitAboutTab creates no tab and only fills the base dialog's about properties;
            // InitHelpTab appends, so Help follows every inserted tab.
            InitAboutTab();

            InitHelpTab();

            // Puts both status areas into their offline look and blanks the client fields; the
            // false branch of ShowServerOnline does not read getSettingDelegate, which is only
            // stored on the next lines.
            ShowClientOnline = false;
            ShowServerOnline = false;

            this.getSettingDelegate = getSettingDlgt;
            this.saveSettingDelegate = saveSettingDlgt;

            //get and setup the WiFi Enable checkbox
            if (getSettingDlgt("WiFiEnabled") == "True")
            {
                // Any saved value other than "True", including null, leaves WiFi unchecked;
                // changing IsChecked here can fire the Checked/Unchecked handlers, which turn
                // Apply on until it is cleared at the end of the constructor.
                checkBoxWiFiEnabled.IsChecked = true;
            }
            else
            {
                checkBoxWiFiEnabled.IsChecked = false;
            }
			
			//get and setup the password settings and UI controls
            if (getSettingDelegate("WiFiPwEnabled") == "True")
            {
                // The password box is enabled only together with its checkbox, the same pairing
                // the checkbox handlers keep.
                checkBoxPassword.IsChecked = true;
                pswdBoxPassword.IsEnabled = true;

                // "WiFiH" is the value SavePassword writes; the controller converts it before it
                // reaches the box, and the assignment fires PasswordChanged.
                string encodedPassword = getSettingDelegate("WiFiH");
                pswdBoxPassword.Password = wifiController.DecryptPassword(encodedPassword);
            }
            else
            {
                checkBoxPassword.IsChecked = false;
                pswdBoxPassword.IsEnabled = false;
            }

			//get and setup the custom port settings and UI controls
            if (getSettingDelegate("CustomPortEnabled") == "True")
            {
                checkBoxCustomPort.IsChecked = true;
                txtBoxCustomPort.IsEnabled = true;
            }
            else
            {
                checkBoxCustomPort.IsChecked = false;
                txtBoxCustomPort.IsEnabled = false;
            }
			
			// The port text is loaded even when the custom port is off, so re-checking the box
			// shows the last saved port; a null setting leaves the box as it was.
			string savedCustomPort = getSettingDelegate("TcpIpPort");
            if (savedCustomPort != null)
                txtBoxCustomPort.Text = savedCustomPort;
			
			//get and setup the radio button
            if (getSettingDelegate("UseHostName") == "True")
            {
                // Hostname mode disables the address combo and IP mode enables it, the same
                // pairing the radio handlers keep.
                radioBtnIpAddress.IsChecked = false;
                radioBtnHostName.IsChecked = true;

                comboBoxNetworkAddress.IsEnabled = false;
            }
            else
            {
                radioBtnIpAddress.IsChecked = true;
                radioBtnHostName.IsChecked = false;

                comboBoxNetworkAddress.IsEnabled = true;
            }


            //get the WiFi networks and show them to user
            this.knownNetworksNames = wifiController.GetTCPNetworkNames();
            // Fills the combo from the list just read and selects the saved "IpAddress" entry;
            // this must follow the delegate assignment because ShowSelectedNetwork reads a
            // setting.
            this.ShowSelectedNetwork();

            // Every two seconds the handler compares the controller's network list with
            // knownNetworksNames and refreshes the combo only on a difference.
            checkNetworksTimer = new System.Timers.Timer(2000);
            // Hook up the Elapsed event for the timer. 
            checkNetworksTimer.Elapsed += OnNetworkTimerTick;
            checkNetworksTimer.Enabled = true;

            //Set the UI buttons
            this.OkButtonClicked += new RoutedEventHandler(btnOK_Click);
            CancelButtonClicked += new RoutedEventHandler(btnCancel_Click);
            // Cleared only after all the loads above, because setting IsChecked, Password, port
            // text and the combo selection fires handlers that turn Apply on; moving this earlier
            // would open the dialog with Apply already enabled.
            this.ApplyButtonEnabled = false;
            this.ApplyButtonClicked += new RoutedEventHandler(btnApply_Click);
        }

        /// <summary>
        /// Fills the base dialog's about-page properties from the running assembly instead of
        /// building a tab.
        /// </summary>
        private void InitAboutTab()
        {
            this.PluginName = "WiFi Remote Control Plugin";

            var assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;

            this.PluginVersion = assemblyVersion.Major + "." + assemblyVersion.Minor + "." + assemblyVersion.Build;
            
            // Uses the assembly file's last write time as the build date, so copying or rewriting
            // the file changes the date shown.
            this.BuildDate = File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location);

            this.DeveloperName = "Zenrimex Technology";
            // The offline bitmap doubles as the plugin icon.
            this.PluginImage = GetOfflineImage();
            // Shows the Apply button that the edit handlers enable and ApplyChanges clears.
            this.ShowApplyButton = true;
        }

        /// <summary>
        /// Builds the read-only client tab: a status row with icon and bold status text, then rows
        /// of bold label and value pairs whose value blocks the setter properties fill.
        /// </summary>
        private void InitClientTab()
        {
            clientTab = new TabItem();
            clientTab.Padding = new Thickness(0);
            clientTab.Header = "Client";
            // Index 1 places Client right after Server and relies on InitServerTab having inserted
            // first.
            tabControl.Items.Insert(1, this.clientTab);

            Grid clientTabContent = new Grid();
            clientTabContent.Margin = new Thickness(10);
            // Row 0 at 60 px fits the 48-pixel icon; rows 1 to 5 each hold a label/value pair, and
            // the last row takes the leftover height.
            clientTabContent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(60) });
            clientTabContent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30) });
            clientTabContent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30) });
            clientTabContent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30) });
            clientTabContent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30) });
            clientTabContent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30) });
            clientTabContent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30) });
            clientTabContent.RowDefinitions.Add(new RowDefinition());

            this.clientTab.Content = clientTabContent;

            this.clientImage = new Image();
            this.clientImage.Margin = new Thickness(10, 0, 10, 0);
            this.clientImage.Width = 48;
            this.clientImage.Height = 48;
            this.clientImage.HorizontalAlignment = HorizontalAlignment.Left;
            this.clientImage.VerticalAlignment = VerticalAlignment.Center;
            clientTabContent.Children.Add(this.clientImage);
            Grid.SetRow(this.clientImage, 0);

            this.clientStatusBlock = new TextBlock();
            this.clientStatusBlock.FontSize = 14;
            this.clientStatusBlock.FontWeight = FontWeights.Bold;
            this.clientStatusBlock.TextWrapping = TextWrapping.WrapWithOverflow;
            this.clientStatusBlock.TextAlignment = TextAlignment.Left;
            this.clientStatusBlock.VerticalAlignment = VerticalAlignment.Center;
            // A left margin of 78 clears the icon that shares row 0: its 10 px margin, 48 px width
            // and 10 px right margin total 68, leaving a 10 px gap before the text.
            this.clientStatusBlock.Margin = new Thickness(78, 10, 10, 10);
            clientTabContent.Children.Add(this.clientStatusBlock);
            Grid.SetRow(this.clientStatusBlock, 0);



            this.deviceNameHeader = new TextBlock();
            this.deviceNameHeader.FontSize = 12;
            this.deviceNameHeader.FontWeight = FontWeights.Bold;
            this.deviceNameHeader.VerticalAlignment = VerticalAlignment.Center;
            this.deviceNameHeader.HorizontalAlignment = HorizontalAlignment.Left;
            this.deviceNameHeader.Margin = new Thickness(1);
            this.deviceNameHeader.Text = "Device name:";

            this.deviceName = new TextBlock();
            this.deviceName.FontSize = 12;
            this.deviceName.FontWeight = FontWeights.Normal;
            this.deviceName.VerticalAlignment = VerticalAlignment.Center;
            this.deviceName.HorizontalAlignment = HorizontalAlignment.Left;
            this.deviceName.Margin = new Thickness(8, 1, 1, 1);

            // Each pair is one horizontal StackPanel, so the value starts right after its label's
            // width instead of at a fixed column.
            StackPanel deviceNameStackPanel = new StackPanel();
            deviceNameStackPanel.Orientation = Orientation.Horizontal;
            deviceNameStackPanel.Children.Add(this.deviceNameHeader);
            deviceNameStackPanel.Children.Add(this.deviceName);

            clientTabContent.Children.Add(deviceNameStackPanel);
            Grid.SetRow(deviceNameStackPanel, 1);

            this.clientAddressHeader = new TextBlock();
            this.clientAddressHeader.FontSize = 12;
            this.clientAddressHeader.FontWeight = FontWeights.Bold;
            this.clientAddressHeader.VerticalAlignment = VerticalAlignment.Center;
            this.clientAddressHeader.Margin = new Thickness(1);
            this.clientAddressHeader.Text = "Network address:";

            this.clientAddress = new TextBlock();
            this.clientAddress.FontSize = 12;
            this.clientAddress.FontWeight = FontWeights.Normal;
            this.clientAddress.VerticalAlignment = VerticalAlignment.Center;
            this.clientAddress.HorizontalAlignment = HorizontalAlignment.Left;
            this.clientAddress.Margin = new Thickness(8, 1, 1, 1);

            StackPanel clientAddressStackPanel = new StackPanel();
            clientAddressStackPanel.Orientation = Orientation.Horizontal;
            clientAddressStackPanel.Children.Add(this.clientAddressHeader);
            clientAddressStackPanel.Children.Add(this.clientAddress);

            clientTabContent.Children.Add(clientAddressStackPanel);
            Grid.SetRow(clientAddressStackPanel, 2);

            this.midletVersionHeader = new TextBlock();
            this.midletVersionHeader.FontSize = 12;
            this.midletVersionHeader.FontWeight = FontWeights.Bold;
            this.midletVersionHeader.VerticalAlignment = VerticalAlignment.Center;
            this.midletVersionHeader.Margin = new Thickness(1);
            // MidletVersion writes the value shown beside this label.
            this.midletVersionHeader.Text = "Client version:";

            this.midletVersion = new TextBlock();
            this.midletVersion.FontSize = 12;
            this.midletVersion.FontWeight = FontWeights.Normal;
            this.midletVersion.VerticalAlignment = VerticalAlignment.Center;
            this.midletVersion.HorizontalAlignment = HorizontalAlignment.Left;
            this.midletVersion.Margin = new Thickness(8, 1, 1, 1);

            StackPanel midletVersionStackPanel = new StackPanel();
            midletVersionStackPanel.Orientation = Orientation.Horizontal;
            midletVersionStackPanel.Children.Add(this.midletVersionHeader);
            midletVersionStackPanel.Children.Add(this.midletVersion);

            clientTabContent.Children.Add(midletVersionStackPanel);
            Grid.SetRow(midletVersionStackPanel, 3);

            this.midpVersionHeader = new TextBlock();
            this.midpVersionHeader.FontSize = 12;
            this.midpVersionHeader.FontWeight = FontWeights.Bold;
            this.midpVersionHeader.VerticalAlignment = VerticalAlignment.Center;
            this.midpVersionHeader.Margin = new Thickness(1);
            // MIDPVersion writes the value shown beside this label.
            this.midpVersionHeader.Text = "OS version:";

            this.midpVersion = new TextBlock();
            this.midpVersion.FontSize = 12;
            this.midpVersion.FontWeight = FontWeights.Normal;
            this.midpVersion.VerticalAlignment = VerticalAlignment.Center;
            this.midpVersion.HorizontalAlignment = HorizontalAlignment.Left;
            this.midpVersion.Margin = new Thickness(8, 1, 1, 1);

            StackPanel midpVersionStackPanel = new StackPanel();
            midpVersionStackPanel.Orientation = Orientation.Horizontal;
            midpVersionStackPanel.Children.Add(this.midpVersionHeader);
            midpVersionStackPanel.Children.Add(this.midpVersion);

            clientTabContent.Children.Add(midpVersionStackPanel);
            Grid.SetRow(midpVersionStackPanel, 4);

            this.screenSizeHeader = new TextBlock();
            this.screenSizeHeader.FontSize = 12;
            this.screenSizeHeader.FontWeight = FontWeights.Bold;
            this.screenSizeHeader.VerticalAlignment = VerticalAlignment.Center;
            this.screenSizeHeader.Margin = new Thickness(1);
            this.screenSizeHeader.Text = "Screen size:";

            this.screenSize = new TextBlock();
            this.screenSize.FontSize = 12;
            this.screenSize.FontWeight = FontWeights.Normal;
            this.screenSize.VerticalAlignment = VerticalAlignment.Center;
            this.screenSize.HorizontalAlignment = HorizontalAlignment.Left;
            this.screenSize.Margin = new Thickness(8, 1, 1, 1);

            StackPanel screenSizeStackPanel = new StackPanel();
            screenSizeStackPanel.Orientation = Orientation.Horizontal;
            screenSizeStackPanel.Children.Add(this.screenSizeHeader);
            screenSizeStackPanel.Children.Add(this.screenSize);

            clientTabContent.Children.Add(screenSizeStackPanel);
            Grid.SetRow(screenSizeStackPanel, 5);
        }

        /// <summary>
        /// Builds the editable server tab on an 11-row, 3-column grid. Column 0 holds section
        /// titles and the icon, column 1 the checkboxes and radio buttons, and column 2 the
        /// matching input boxes. Rows: 0 status, 1 help, 2 rule, 3 access, 4 password, 5 help, 6
        /// rule, 7 and 8 network mode and address, 9 help, 10 port.
        /// </summary>
        private void InitServerTab()
        {
            serverTab = new TabItem();
            serverTab.Padding = new Thickness(0);
            serverTab.Header = "Server";
            // Index 0 makes Server the first tab; InitClientTab and InitLogTab insert after it.
            tabControl.Items.Insert(0, this.serverTab);

            Grid serverTabContent = new Grid();
            serverTabContent.Margin = new Thickness(10);
            // The fixed row heights total 310 px (60+25+20+25+25+30+20+25+25+25+30), plus the
            // grid's 10 px margin on each side.
            serverTabContent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(60) });
            serverTabContent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(25) });
            serverTabContent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(20) });
            serverTabContent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(25) });
            serverTabContent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(25) });
            serverTabContent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30) });
            serverTabContent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(20) });
            serverTabContent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(25) });
            serverTabContent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(25) });
            serverTabContent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(25) });
            serverTabContent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30) });

            serverTabContent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) }); //serves as a margin
            serverTabContent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(180) });
            // The star column takes the remaining width for the password box, address combo and
            // port box.
            serverTabContent.ColumnDefinitions.Add(new ColumnDefinition());

            this.serverTab.Content = serverTabContent;
            this.serverImage = new Image();
            this.serverImage.Margin = new Thickness(10, 0, 10, 0);
            this.serverImage.Width = 48;
            this.serverImage.Height = 48;
            this.serverImage.HorizontalAlignment = HorizontalAlignment.Left;
            this.serverImage.VerticalAlignment = VerticalAlignment.Center;
            serverTabContent.Children.Add(this.serverImage);
            Grid.SetRow(this.serverImage, 0);
            // The 90 px column fits the icon's 48 px plus its two 10 px side margins.
            Grid.SetColumn(this.serverImage, 0);

            this.serverStatusBlock = new TextBlock();
            this.serverStatusBlock.FontSize = 14;
            this.serverStatusBlock.FontWeight = FontWeights.Bold;
            this.serverStatusBlock.TextWrapping = TextWrapping.WrapWithOverflow;
            this.serverStatusBlock.TextAlignment = TextAlignment.Left;
            this.serverStatusBlock.VerticalAlignment = VerticalAlignment.Center;
            this.serverStatusBlock.HorizontalAlignment = HorizontalAlignment.Left;
            this.serverStatusBlock.Margin = new Thickness(0);
            serverTabContent.Children.Add(this.serverStatusBlock); //use this for 'connected status'
            Grid.SetRow(this.serverStatusBlock, 0);
            Grid.SetColumn(this.serverStatusBlock, 1);
            // Spans columns 1 and 2 so the online text, which includes the address, can wrap
            // across the rest of the row.
            Grid.SetColumnSpan(this.serverStatusBlock, 2);

            TextBlock ipAddrHelp = new TextBlock();
            ipAddrHelp.VerticalAlignment = VerticalAlignment.Center;
            ipAddrHelp.HorizontalAlignment = HorizontalAlignment.Left;
            ipAddrHelp.TextWrapping = TextWrapping.Wrap;
            ipAddrHelp.Text = "If using the J2ME (Java ME) client the server IP address must be entered in the Vectir client phone application.";

            serverTabContent.Children.Add(ipAddrHelp);
            Grid.SetRow(ipAddrHelp, 1);
            Grid.SetColumn(ipAddrHelp, 1);
            Grid.SetColumnSpan(ipAddrHelp, 2);

            // A 1-pixel gray rule across all three columns; NaN width leaves it auto-sized so it
            // stretches with the row, and SnapsToDevicePixels keeps it on whole pixels.
            Rectangle accessHLine = new Rectangle();
            accessHLine.Margin = new Thickness(5, 0, 5, 0);
            accessHLine.SnapsToDevicePixels = true;
            accessHLine.Width = double.NaN;
            accessHLine.VerticalAlignment = VerticalAlignment.Center;
            accessHLine.Height = 1;
            accessHLine.Fill = Brushes.Gray;
            serverTabContent.Children.Add(accessHLine);

            //MARK: row 2 (lines) items go here
            Grid.SetRow(accessHLine, 2);
            Grid.SetColumnSpan(accessHLine, 3);

            TextBlock accessText = new TextBlock();
            accessText.FontSize = 12;
            accessText.FontWeight = FontWeights.Bold;
            accessText.VerticalAlignment = VerticalAlignment.Center;
            accessText.HorizontalAlignment = HorizontalAlignment.Left;
            accessText.Margin = new Thickness(1);
            accessText.Text = "Access:";

            serverTabContent.Children.Add(accessText);
            Grid.SetRow(accessText, 3);
            Grid.SetColumn(accessText, 0);

            this.checkBoxWiFiEnabled = new CheckBox();
            this.checkBoxWiFiEnabled.VerticalAlignment = VerticalAlignment.Center;
            this.checkBoxWiFiEnabled.Content = "Enable WiFi connections";
            this.checkBoxWiFiEnabled.IsChecked = true;  //set this to the saved value
            // Both edges only enable Apply; the server itself is started or closed later, in
            // ApplyChanges.
            this.checkBoxWiFiEnabled.Checked += new RoutedEventHandler(CheckBoxWiFiEnabled_Checked);
            this.checkBoxWiFiEnabled.Unchecked += new RoutedEventHandler(CheckBoxWiFiEnabled_unchecked);

            serverTabContent.Children.Add(this.checkBoxWiFiEnabled);
            Grid.SetRow(this.checkBoxWiFiEnabled, 3);
            Grid.SetColumn(this.checkBoxWiFiEnabled, 1);

            //MARK: Wifi
            this.checkBoxPassword = new CheckBox();
            // The handlers are attached before the constructor sets IsChecked, so loading the
            // saved state also runs them.
            this.checkBoxPassword.Checked += new RoutedEventHandler(CheckBoxPassword_Checked);
            this.checkBoxPassword.Unchecked += new RoutedEventHandler(CheckBoxPassword_unchecked);
            this.checkBoxPassword.VerticalAlignment = VerticalAlignment.Center;
            this.checkBoxPassword.Content = "Password (optional):";

            serverTabContent.Children.Add(this.checkBoxPassword);
            Grid.SetRow(this.checkBoxPassword, 4);
            Grid.SetColumn(this.checkBoxPassword, 1);

            this.pswdBoxPassword = new PasswordBox();
            this.pswdBoxPassword.Width = 120;
            // Sixteen matches the upper bound in ValidatePassword; the lower bound of four is only
            // checked on apply.
            this.pswdBoxPassword.MaxLength = 16;
            this.pswdBoxPassword.VerticalAlignment = VerticalAlignment.Center;
            this.pswdBoxPassword.HorizontalAlignment = HorizontalAlignment.Left;
            // Fires for each keystroke and also when the constructor loads the saved password.
            pswdBoxPassword.PasswordChanged += new RoutedEventHandler(PasswordChangedHandler);
            serverTabContent.Children.Add(this.pswdBoxPassword);

            Grid.SetRow(this.pswdBoxPassword, 4);
            Grid.SetColumn(this.pswdBoxPassword, 2);

            TextBlock passwordHelp = new TextBlock();
            passwordHelp.VerticalAlignment = VerticalAlignment.Center;
            passwordHelp.HorizontalAlignment = HorizontalAlignment.Left;
            passwordHelp.TextWrapping = TextWrapping.Wrap;
            passwordHelp.Text = "Enter a password for additional security. The same password must be entered in the Vectir client phone application.";

            serverTabContent.Children.Add(passwordHelp);
            Grid.SetRow(passwordHelp, 5);
            Grid.SetColumn(passwordHelp, 1);
            Grid.SetColumnSpan(passwordHelp, 2);

            Rectangle networkHLine = new Rectangle();
            networkHLine.Margin = new Thickness(5, 0, 5, 0);
            networkHLine.SnapsToDevicePixels = true;
            networkHLine.Width = double.NaN;
            networkHLine.VerticalAlignment = VerticalAlignment.Center;
            networkHLine.Height = 1;
            networkHLine.Fill = Brushes.Gray;
            serverTabContent.Children.Add(networkHLine);

            //MARK: row 6 (lines) items go here
            Grid.SetRow(networkHLine, 6);
            Grid.SetColumnSpan(networkHLine, 3);

            TextBlock networkText = new TextBlock();
            networkText.FontSize = 12;
            networkText.FontWeight = FontWeights.Bold;
            networkText.VerticalAlignment = VerticalAlignment.Center;
            networkText.HorizontalAlignment = HorizontalAlignment.Left;
            networkText.Margin = new Thickness(1);
            networkText.Text = "Network:";

            serverTabContent.Children.Add(networkText);
            Grid.SetRow(networkText, 7);
            Grid.SetColumn(networkText, 0);

            this.radioBtnHostName = new RadioButton();
            this.radioBtnHostName.VerticalAlignment = VerticalAlignment.Center;
            this.radioBtnHostName.Content = "Configure from Hostname";
            // The constructor then sets both radios from the "UseHostName" setting.
            this.radioBtnHostName.IsChecked = true;  //set this to the saved value
            // Only Checked is handled for each radio; each handler clears the other radio and sets
            // the combo's enabled state, so no Unchecked handler is needed.
            this.radioBtnHostName.Checked += new RoutedEventHandler(radioBtnHostName_Checked);

            serverTabContent.Children.Add(this.radioBtnHostName);
            Grid.SetRow(this.radioBtnHostName, 7);
            Grid.SetColumn(this.radioBtnHostName, 1);

            this.radioBtnIpAddress = new RadioButton();
            this.radioBtnIpAddress.Checked += new RoutedEventHandler(radioBtnIpAddress_Checked);
            this.radioBtnIpAddress.VerticalAlignment = VerticalAlignment.Center;
            this.radioBtnIpAddress.Content = "Configure from IP Address";

            serverTabContent.Children.Add(this.radioBtnIpAddress);
            Grid.SetRow(this.radioBtnIpAddress, 8);
            Grid.SetColumn(this.radioBtnIpAddress, 1);

            // Filled by ShowSelectedNetwork and enabled only in IP-address mode.
            this.comboBoxNetworkAddress = new ComboBox();
            this.comboBoxNetworkAddress.Width = 120;
            this.comboBoxNetworkAddress.HorizontalAlignment = HorizontalAlignment.Left;
            this.comboBoxNetworkAddress.VerticalAlignment = VerticalAlignment.Center;
            // Any selection change enables Apply, including those ShowSelectedNetwork makes during
            // load or a timer refresh.
            this.comboBoxNetworkAddress.SelectionChanged += new SelectionChangedEventHandler(ComboBoxNetworkAddress_selectionChanged);

            serverTabContent.Children.Add(this.comboBoxNetworkAddress);

            Grid.SetRow(this.comboBoxNetworkAddress, 8);
            Grid.SetColumn(this.comboBoxNetworkAddress, 2);

            TextBlock netNameHelp = new TextBlock();
            netNameHelp.VerticalAlignment = VerticalAlignment.Center;
            netNameHelp.HorizontalAlignment = HorizontalAlignment.Left;
            netNameHelp.TextWrapping = TextWrapping.Wrap;
            netNameHelp.Text = "The client device must be connected to the selected network.";

            serverTabContent.Children.Add(netNameHelp);
            Grid.SetRow(netNameHelp, 9);
            Grid.SetColumn(netNameHelp, 1);
            Grid.SetColumnSpan(netNameHelp, 2);

            this.checkBoxCustomPort = new CheckBox();
            this.checkBoxCustomPort.Content = "Custom port (optional):";
            this.checkBoxCustomPort.HorizontalAlignment = HorizontalAlignment.Left;
            this.checkBoxCustomPort.VerticalAlignment = VerticalAlignment.Center;
            this.checkBoxCustomPort.Checked += new RoutedEventHandler(CheckBoxCustomPort_checked);
            this.checkBoxCustomPort.Unchecked += new RoutedEventHandler(CheckBoxCustomPort_unchecked);

            serverTabContent.Children.Add(this.checkBoxCustomPort);
            Grid.SetRow(this.checkBoxCustomPort, 10);
            Grid.SetColumn(this.checkBoxCustomPort, 1);

            this.txtBoxCustomPort = new NumberOnlyTextBox();
            this.txtBoxCustomPort.FontSize = 12;
            // Five characters covers 65535, but numbers such as 99999 also fit and are left to the
            // range check in ApplyChanges.
            this.txtBoxCustomPort.MaxLength = 5;
            this.txtBoxCustomPort.FontWeight = FontWeights.Normal;
            this.txtBoxCustomPort.Width = 120;
            this.txtBoxCustomPort.VerticalAlignment = VerticalAlignment.Center;
            this.txtBoxCustomPort.HorizontalAlignment = HorizontalAlignment.Left;
            // Fires on typing and also when the constructor loads the saved port.
            this.txtBoxCustomPort.TextChanged += new TextChangedEventHandler(txtBoxCustomPort_TextChanged);
            serverTabContent.Children.Add(this.txtBoxCustomPort);

            Grid.SetRow(this.txtBoxCustomPort, 10);
            Grid.SetColumn(this.txtBoxCustomPort, 2);
        }

        /// <summary>
        /// Builds the log tab: a 5-pixel spacer row, then a bordered white ScrollViewer holding a
        /// borderless, wrapping TextBox that fills the rest.
        /// </summary>
        private void InitLogTab()
        {
            logTab = new TabItem();
            logTab.Padding = new Thickness(0);
            logTab.Header = "Log";
            // Index 2 puts Log after Server and Client and needs both earlier inserts to have
            // happened.
            tabControl.Items.Insert(2, this.logTab);

            Grid logTabContent = new Grid();
            logTabContent.Margin = new Thickness(10);
            logTabContent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(5) });
            logTabContent.RowDefinitions.Add(new RowDefinition());
            this.logTab.Content = logTabContent;

            this.txtBxclientLog = new TextBox();
            // With no undo history, the repeated whole-text replacements in UpdateClientLog do not
            // accumulate undo entries.
            this.txtBxclientLog.UndoLimit = 0;
            this.txtBxclientLog.BorderThickness = new Thickness(0);
            this.txtBxclientLog.TextWrapping = TextWrapping.Wrap;

            // Scrolling is done by this viewer rather than by the TextBox, which is why
            // UpdateClientLog calls ScrollToEnd on the viewer.
            this.scrollViewerLog = new ScrollViewer();
            this.scrollViewerLog.Background = Brushes.White;
            this.scrollViewerLog.Content = this.txtBxclientLog;

            Border logBorder = new Border();
            logBorder.BorderBrush = Brushes.DarkGray;
            logBorder.BorderThickness = new Thickness(1);
            logBorder.Child = this.scrollViewerLog;

            logTabContent.Children.Add(logBorder);
            Grid.SetRow(logBorder, 1);
        }

        /// <summary>
        /// Builds the Help tab with two titled entries: a menu hint and a support link that opens
        /// through hyperlink_Click.
        /// </summary>
        private void InitHelpTab()
        {
            helpTab = new TabItem();
            helpTab.Padding = new Thickness(0);
            helpTab.Header = "Help";
            // Added at the end rather than inserted, so Help follows every tab already present.
            tabControl.Items.Add(this.helpTab);

            Grid helpTabContent = new Grid();
            helpTabContent.Margin = new Thickness(10);
            helpTabContent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(25) });
            helpTabContent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(18) });
            helpTabContent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(10) });
            helpTabContent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(25) });
            helpTabContent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(18) });

            this.helpTab.Content = helpTabContent;


            TextBlock appHelpText = new TextBlock();
            appHelpText.FontSize = 12;
            appHelpText.Text = "Application help";
            appHelpText.FontWeight = FontWeights.Bold;
            appHelpText.TextWrapping = TextWrapping.WrapWithOverflow;
            appHelpText.TextAlignment = TextAlignment.Left;
            appHelpText.VerticalAlignment = VerticalAlignment.Center;
            appHelpText.HorizontalAlignment = HorizontalAlignment.Left;
            appHelpText.Margin = new Thickness(0);

            helpTabContent.Children.Add(appHelpText);
            Grid.SetRow(appHelpText, 0);


            TextBlock appHelpLink = new TextBlock();
            appHelpLink.FontSize = 12;
            appHelpLink.Text = "Select 'Help->Help Topics' from the main menu";
            appHelpLink.FontWeight = FontWeights.Normal;
            appHelpLink.TextWrapping = TextWrapping.WrapWithOverflow;
            appHelpLink.TextAlignment = TextAlignment.Left;
            appHelpLink.VerticalAlignment = VerticalAlignment.Center;
            appHelpLink.HorizontalAlignment = HorizontalAlignment.Left;
            appHelpLink.Margin = new Thickness(10, 0, 0, 0);

            helpTabContent.Children.Add(appHelpLink);
            Grid.SetRow(appHelpLink, 1);


            TextBlock onlineHelpText = new TextBlock();
            onlineHelpText.FontSize = 12;
            onlineHelpText.Text = "Online help";
            onlineHelpText.FontWeight = FontWeights.Bold;
            onlineHelpText.TextWrapping = TextWrapping.WrapWithOverflow;
            onlineHelpText.TextAlignment = TextAlignment.Left;
            onlineHelpText.VerticalAlignment = VerticalAlignment.Center;
            onlineHelpText.HorizontalAlignment = HorizontalAlignment.Left;
            onlineHelpText.Margin = new Thickness(0);

            helpTabContent.Children.Add(onlineHelpText);
            Grid.SetRow(onlineHelpText, 3);


            Hyperlink link = new Hyperlink(new Run("www.remotesoftware.example/support/"));
            link.NavigateUri = new Uri("http://www.remotesoftware.example/support/");
            // A WPF Hyperlink outside a navigation host does not navigate on its own, so Click
            // opens NavigateUri through hyperlink_Click.
            link.Click += new RoutedEventHandler(hyperlink_Click);

            TextBlock helpContent = new TextBlock();
            helpContent.FontSize = 12;
            helpContent.FontWeight = FontWeights.Normal;
            helpContent.TextWrapping = TextWrapping.WrapWithOverflow;
            helpContent.TextAlignment = TextAlignment.Left;
            helpContent.VerticalAlignment = VerticalAlignment.Center;
            helpContent.HorizontalAlignment = HorizontalAlignment.Left;
            helpContent.Margin = new Thickness(10, 0, 0, 0);

            helpTabContent.Children.Add(helpContent);
            // A Hyperlink is an inline element and cannot be a Grid child, so it goes into the
            // TextBlock's Inlines.
            helpContent.Inlines.Add(link);
            Grid.SetRow(helpContent, 4);
        }

        /// <summary>
        /// The sender is the Hyperlink built in InitHelpTab, the only one hooked to this handler;
        /// any exception from Process.Start is swallowed, so a failed launch neither reports an
        /// error nor closes the dialog.
        /// </summary>
        private void hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink hyperlink = (Hyperlink)sender;

            // Launch the default os browser to the URI specified in the Hyperlink
            try
            {
                Process.Start(hyperlink.NavigateUri.ToString());
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Setter-only switch for the client status. Setting false also blanks the five detail
        /// values, so they must be set again after the next switch to true.
        /// </summary>
        public bool ShowClientOnline
        {

            set
            {
                if (value == true)
                {
                    this.clientStatusBlock.Text = "Client online";
                    // Both states go through GetWPFImageSource, converting a freshly loaded bitmap
                    // on every set.
                    this.clientImage.Source = GetWPFImageSource(GetOnlineImage());
                }
                else
                {
                    this.clientStatusBlock.Text = "Client offline";
                    this.clientImage.Source = GetWPFImageSource(GetOfflineImage());

                    this.deviceName.Text = "";
                    this.clientAddress.Text = "";
                    this.midletVersion.Text = "";
                    this.midpVersion.Text = "";
                    this.screenSize.Text = "";
                }
            }
        }

        /// <summary>
        /// DeviceName and the setters below are plain pass-throughs from the owner to the client
        /// tab; they do not change the online status and are blanked by ShowClientOnline = false.
        /// </summary>
        public string DeviceName
        {
            set
            {
                this.deviceName.Text = value;
            }
        }

        public string ClientAddress
        {
            set
            {
                this.clientAddress.Text = value;
            }
        }

        public string MidletVersion
        {
            set
            {
                this.midletVersion.Text = value;
            }
        }

        public string MIDPVersion
        {
            set
            {
                this.midpVersion.Text = value;
            }
        }

        public string ScreenSize
        {
            set
            {
                this.screenSize.Text = value;
            }
        }

        /// <summary>
        /// Takes the full log text, not an addition, replaces the box contents and then scrolls to
        /// the bottom; an empty string clears the log.
        /// </summary>
        public void UpdateClientLog(string logStr)
        {
            this.txtBxclientLog.Text = logStr;
            this.scrollViewerLog.ScrollToEnd();
        }

        /// <summary>
        /// True shows the saved "IpAddress" setting, not the controller's live address that
        /// ApplyChanges shows after a start; a null setting concatenates as empty, so the text ends
        /// with an empty address.
        /// </summary>
        public bool ShowServerOnline
        {
            set
            {
                if (value == true)
                {
                    string ipaddress = getSettingDelegate("IpAddress");
                    this.serverStatusBlock.Text = "Server Online (IP Address: " + ipaddress + ")";
                    this.serverImage.Source = GetWPFImageSource(GetOnlineImage());
                }
                else
                {
                    this.serverStatusBlock.Text = "Server offline";
                    this.serverImage.Source = GetWPFImageSource(GetOfflineImage());
                }
            }
        }

        /// <summary>
        /// Builds a new ResourceManager over this assembly's WiFi.ResourceImg resources on each
        /// call; GetObject returns null for a missing name, and the cast passes that null through.
        /// </summary>
        private Bitmap GetOfflineImage()
        {
            ResourceManager res_man = new ResourceManager("WiFi.ResourceImg", Assembly.GetExecutingAssembly());

            return (Bitmap)res_man.GetObject("wifi-48x48");
        }

        private Bitmap GetOnlineImage()
        {
            ResourceManager res_man = new ResourceManager("WiFi.ResourceImg", Assembly.GetExecutingAssembly());

            return (Bitmap)res_man.GetObject("wifi-48x48");
        }

        // Method to convert a System.Drawing.Bitmap to a WPF System.Windows.Media.ImageSource object;
        // the control library's conversion releases the GDI handle it makes.
        public static System.Windows.Media.ImageSource GetWPFImageSource(Bitmap bmp)
        {
            return Vectir.ControlLib.Utility.Graphics.GetWPFImageSource(bmp);
        }

        /// <summary>
        /// Toggling WiFi only marks the dialog dirty; the server state changes only in
        /// ApplyChanges.
        /// </summary>
        private void CheckBoxWiFiEnabled_Checked(object sender, RoutedEventArgs e)
        {
            this.ApplyButtonEnabled = true;
        }

        private void CheckBoxWiFiEnabled_unchecked(object sender, RoutedEventArgs e)
        {
            this.ApplyButtonEnabled = true;
        }

        /// <summary>
        /// Runs for each keystroke and for the constructor's load of the saved password.
        /// </summary>
        private void PasswordChangedHandler(object sender, RoutedEventArgs args)
        {
            this.ApplyButtonEnabled = true;
        }

        /// <summary>
        /// Closes with DialogResult true only when ApplyChanges returns true; a validation failure
        /// keeps the dialog open. ApplyChanges only warns when the server fails to start, so that
        /// case still closes the dialog.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            bool valid = ApplyChanges();
            if (valid == true)
            {
                this.DialogResult = true;
                this.Close();
            }
        }

        /// <summary>
        /// Cancel writes nothing, but settings already written by an earlier Apply stay saved.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// The result is ignored: after a failure the warning has already been shown, and Apply
        /// stays enabled because only a fully valid pass clears it.
        /// </summary>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            ApplyChanges();
        }

        /// <summary>
        /// Validates the server-tab inputs, writes them as settings and brings the server in line.
        /// Each setting is written as soon as its own check passes, so a later failure leaves
        /// earlier writes in place. The previous values of WiFiEnabled, UseHostName,
        /// CustomPortEnabled, TcpIpPort and IpAddress are read before they are overwritten, because
        /// comparing old against new decides whether the server is started, restarted, left alone
        /// or closed.
        /// </summary>
        private bool ApplyChanges()
        {
            // dialog validation
            bool valid = true;

            // An invalid password sets valid to false, but the port checks below still run and can
            // still write their settings.
            if (checkBoxPassword.IsChecked == true)
            {
                //Password requires at least four characters.
                if (ValidatePassword(pswdBoxPassword.Password) == true)
                {
                    this.saveSettingDelegate("WiFiPwEnabled", "True");
                    // Only a valid password is stored, and only while the checkbox is on;
                    // unchecking keeps the old "WiFiH" and just writes "WiFiPwEnabled" as "False".
                    SavePassword(pswdBoxPassword.Password);
                }
                else
                {
                    valid = false;
                }
            }
            else
            {
                this.saveSettingDelegate("WiFiPwEnabled", "False");
            }

            /*
             * Custom port enabled
            */
            bool portDidChange = false;
            // portDidChange records whether the port in effect differs from the saved one and
            // feeds the restart decision further down.
            if (checkBoxCustomPort.IsChecked == true)
            {
                //examine the custom port behavior
                string customPortStr = txtBoxCustomPort.Text;
                // An empty box with the option on is a failure, not a fallback to a default port.
                if (customPortStr.Length == 0)
                {
                    VectirMessageBoxes.ShowWarning("Please enter a custom port number.");
                    valid = false;
                }
                else
                {
                    int val = 0;
                    // A parse failure and an out-of-range number show the same message and write
                    // nothing.
                    if (int.TryParse(customPortStr, out val) == false)
                    {
                        VectirMessageBoxes.ShowWarning("Invalid custom port number detected. Please enter an integer value between 1 and 65535.");
                        valid = false;
                    }
                    else
                    {
                        // Example: "8080" parses to 8080 and passes, while "0" and "70000" fail
                        // this check.
                        if ((val >= 1) && (val <= 65535))
                        {
                            // The port counts as changed when the option was saved as "False", or
                            // when the text differs from the saved "TcpIpPort": saved "8080" with
                            // "8081" typed is a change. A missing "CustomPortEnabled" falls to the
                            // text comparison.
                            if (this.getSettingDelegate("CustomPortEnabled") == "False")
                                portDidChange = true;
                            else
                            {
                                if (customPortStr != this.getSettingDelegate("TcpIpPort"))
                                    portDidChange = true;
                            }

                            // Saves the text as typed, not the parsed number; since the comparison
                            // above is on strings, "08080" against a saved "8080" also counts as a
                            // change.
                            this.saveSettingDelegate("CustomPortEnabled", "True");
                            this.saveSettingDelegate("TcpIpPort", customPortStr);
                        }
                        else
                        {
                            VectirMessageBoxes.ShowWarning("Invalid custom port number detected. Please enter an integer value between 1 and 65535.");
                            valid = false;
                        }
                    }
                }
            }
            else
            {
                // Turning the option off is a change only if it was saved as on; the saved
                // "TcpIpPort" is kept.
                if (getSettingDelegate("CustomPortEnabled") == "True")
                    portDidChange = true;

                this.saveSettingDelegate("CustomPortEnabled", "False");
            }

            // Everything below runs only if both password and port passed; otherwise the method
            // returns false and Apply stays enabled.
            if (valid == true)
            {
                //grab the networkName from the combobox
                string networkIpAddress = null;
                //to make it easier combobox is hooked to surface and keeps it latest
                int index = comboBoxNetworkAddress.SelectedIndex;
                if (index >= 0)  //will be -1 if no selection
                {
                    networkIpAddress = comboBoxNetworkAddress.Items[index].ToString();
                }

                //All changes can be interpreted as a 'settings' change. To simplify
                //the handling of what needs to be restarted behind the scenes regardless
                //of what changes will occur with any of the settings, we will start
                //the server if its not running while setting up the settings. Thus we can 
                //capture changes in networkname, etc. after we have done a full new
                //server restart on success.

                bool ipAddressChanged = false;

                //case where host name configured
                if (getSettingDelegate("UseHostName") == "True" && radioBtnIpAddress.IsChecked == true)
                    ipAddressChanged = true;
                else if (getSettingDelegate("UseHostName") == "False" && radioBtnIpAddress.IsChecked == false)
                    ipAddressChanged = true;

                //get the radio string
                if (radioBtnIpAddress.IsChecked == true)
                {
                    // ipAddressChanged is true only when the mode flips: saved "True" with IP now
                    // checked, or saved "False" with hostname now checked; a missing "UseHostName"
                    // never counts as a change. The new mode is written only after that
                    // comparison.
                    this.saveSettingDelegate("UseHostName", "False");
                }
                else
                {
                    this.saveSettingDelegate("UseHostName", "True");
                }

                //option #1 - server is offline, enabling checkbox WiFi Enabled
                //option #2 - server is running, one of the changed settings happend
                //option #3 - nothing changed
                string wifiEnabled = getSettingDelegate("WiFiEnabled");
                // Uses WiFiEnabled as saved before this apply, not the checkbox, to tell a first
                // start from a reconfiguration; a value other than "True" or "False" skips both
                // branches.
                if (wifiEnabled == "False")
                {
                    //user clicked wifiEnabled
                    if (checkBoxWiFiEnabled.IsChecked == true)
                    {
                        // Starting in IP-address mode needs an address. An empty list or no
                        // selection warns and returns false at once, before "WiFiEnabled" is saved
                        // and before Apply is cleared.
                        if (radioBtnIpAddress.IsChecked == true)
                        {
                            if (comboBoxNetworkAddress.Items.Count == 0)
                            {
                                VectirMessageBoxes.ShowWarning("No networks are available. Please check your WiFi or TCP/IP network.");
                                valid = false;
                                return(valid);
                            }
                            else
                            {
                                if (networkIpAddress == null)
                                {
                                    //no networks visible or available
                                    VectirMessageBoxes.ShowWarning("No networks are selected!");
                                    valid = false;
                                    return(valid);
                                }
                            }
                        }

                        // The address is written before StartTcpIpServer is called; hostname mode
                        // writes nothing here.
                        if (networkIpAddress != null)
                        {
                            if (radioBtnIpAddress.IsChecked == true)
                            {
                                this.saveSettingDelegate("IpAddress", networkIpAddress);
                            }
                        }

                        // A failed start only warns: valid stays true, so OK still closes and
                        // "WiFiEnabled" is still saved as "True".
                        if (wifiController.StartTcpIpServer(false) == false)
                        {
                            VectirMessageBoxes.ShowWarning("The WiFi TCP/IP server failed to start. Please check the network address and port number.");
                        }
                        else
                        {
                            // Shows the controller's address after a successful start, where
                            // ShowServerOnline would show the saved setting.
                            this.serverStatusBlock.Text = "Server Online (IP Address: " + wifiController.GetServerIpAddress() + ")";
                        }
                    }
                }
                else if (wifiEnabled == "True")
                {
                    //user clicked wifiEnabled
                    if (checkBoxWiFiEnabled.IsChecked == true)
                    {
                        // Read before any write to "IpAddress" in this branch, so it still holds
                        // the address from the previous apply.
                        string existingIpAddress = getSettingDelegate("IpAddress");

                        bool restartServer = true;
                        if (portDidChange == false)
                        {
                            if ((existingIpAddress != networkIpAddress) && radioBtnIpAddress.IsChecked == true)
                            {
                                // Reached when the saved address differs and nothing is selected;
                                // it returns false before the address, "WiFiEnabled" or the Apply
                                // state are written.
                                if ((networkIpAddress == null))
                                {
                                    if (comboBoxNetworkAddress.Items.Count == 0)
                                    {
                                        VectirMessageBoxes.ShowWarning("No networks are available. Please check your WiFi or TCP/IP network.");
                                    }
                                    else
                                    {
                                        //no networks visible or available
                                        VectirMessageBoxes.ShowWarning("No networks are selected!");
                                    }

                                    valid = false;
                                    return(valid);
                                }
                            }
                            else if (ipAddressChanged == false)
                            {
                                restartServer = false;
                            }
                        }

                        // A restart closes a running server, saves the address in IP mode, then
                        // starts again; the local variable below refers to the same controller as
                        // the field.
                        if (restartServer == true)
                        {
                            //
                            // we are going to save the network address and restart
                            //
                            WiFiController wifiController = this.wifiController;

                            //restart the server to use the network address
                            if (wifiController.IsServerOnline == true)
                            {
                                //shut it down and restart it
                                wifiController.Close();
                            }

                            if (radioBtnIpAddress.IsChecked == true)
                            {
                                if (networkIpAddress != null)
                                {
                                    this.saveSettingDelegate("IpAddress", networkIpAddress);
                                }
                            }

                            // Same handling as the first-start path: a warning only, and the
                            // result stays valid.
                            if (wifiController.StartTcpIpServer(false) == false)
                            {
                                VectirMessageBoxes.ShowWarning("The WiFi TCP/IP server failed to start. Please check the network address and port number.");
                            }
                            else
                            {
                                this.serverStatusBlock.Text = "Server Online (IP Address: " + wifiController.GetServerIpAddress() + ")";
                            }
                        }
                    }
                }

                // Saved again whatever the mode, so in hostname mode the selected combo entry
                // still becomes "IpAddress", which ShowServerOnline and ShowSelectedNetwork read
                // later.
                if (networkIpAddress != null)
                {
                    this.saveSettingDelegate("IpAddress", networkIpAddress);
                }

                // The checkbox state is saved only now, after the branches above have compared
                // against the old value.
                if (checkBoxWiFiEnabled.IsChecked == true)
                {
                    this.saveSettingDelegate("WiFiEnabled", "True");
                }
                else
                {
                    // Disabling closes a running server, then forces IsServerOnline to false and
                    // shows the offline state whether or not it was running.
                    this.saveSettingDelegate("WiFiEnabled", "False");

                    WiFiController wifiController = this.wifiController;
                    //shut it down
                    if (wifiController.IsServerOnline == true)
                    {
                        wifiController.Close();
                    }

                    wifiController.IsServerOnline = false;
                    this.ShowServerOnline = false;
                }

                //The apply button must be disabled regardless of the new changes are applied to the 
                //OK or Apply button.

                //disable the apply after done
                this.ApplyButtonEnabled = false;  //disable the apply button
            }

            // False means a warning was shown; the early returns above also return false and leave
            // Apply enabled.
            return(valid);
        }

        /// <summary>
        /// Accepts 4 to 16 characters made only of ASCII letters and digits and shows one warning
        /// for the first rule broken: "abc" fails on length, "abc!" on the character set, and
        /// "Abc123" passes.
        /// </summary>
        private bool ValidatePassword(string password)
        {
            bool valid = true;

            //Password requires at least four characters.
            if (password.Length >= 4 && password.Length <= 16)
            {
                // The negated class matches any character outside a-z, A-Z and 0-9, so a single
                // match anywhere rejects the password; spaces and accented letters are rejected
                // too.
                Regex regex = new Regex("[^a-zA-Z0-9]");
                if (regex.IsMatch(password) == true)
                {
                    valid = false;
                    VectirMessageBoxes.ShowWarning("Invalid password character detected! Password characters must be in the range a-z, A-Z, 0-9");
                }
            }
            else
            {
                valid = false;
                VectirMessageBoxes.ShowWarning("Invalid password length! The password must be 4 to 16 characters long.");
            }

            return(valid);
        }

        /// <summary>
        /// Stores the password under "WiFiH" after reversing it and adding one to each character:
        /// "abcd" becomes "dcba" and then "edcb". The constructor passes the stored value to
        /// wifiController.DecryptPassword to refill the box.
        /// </summary>
        private void SavePassword(string password)
        {
            char[] arr = password.ToCharArray();
            Array.Reverse(arr);
            for (int i = 0; i < arr.Length; i++)
            {
                // Incrementing a char adds one to its UTF-16 code unit; with only letters and
                // digits allowed, '9' becomes ':' and 'z' becomes '{'.
                ++arr[i];
            }

            string passwordToSave = new string(arr);
            saveSettingDelegate("WiFiH", passwordToSave);
        }

        private void pswdBoxPassword_selectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.ApplyButtonEnabled = true;
        }

        /// <summary>
        /// Keeps the port box enabled only while the option is on; the text stays in the box while
        /// it is disabled, and ApplyChanges ignores it then.
        /// </summary>
        private void CheckBoxCustomPort_checked(object sender, RoutedEventArgs e)
        {
            this.ApplyButtonEnabled = true;
            if (checkBoxCustomPort.IsChecked == true)
                txtBoxCustomPort.IsEnabled = true;
        }

        private void CheckBoxCustomPort_unchecked(object sender, RoutedEventArgs e)
        {
            this.ApplyButtonEnabled = true;
            if (checkBoxCustomPort.IsChecked == false)
                txtBoxCustomPort.IsEnabled = false;
        }

        private void txtBoxCustomPort_TextChanged(object sender, TextChangedEventArgs args)
        {
            this.ApplyButtonEnabled = true;
        }

        /// <summary>
        /// Disabling the password box keeps its text, so re-checking shows what was typed;
        /// ApplyChanges ignores the text while the option is unchecked.
        /// </summary>
        private void CheckBoxPassword_Checked(object sender, RoutedEventArgs e)
        {
            this.ApplyButtonEnabled = true;
            if (checkBoxPassword.IsChecked == true)
                pswdBoxPassword.IsEnabled = true;
        }

        private void CheckBoxPassword_unchecked(object sender, RoutedEventArgs e)
        {
            this.ApplyButtonEnabled = true;
            if (checkBoxPassword.IsChecked == false)
                pswdBoxPassword.IsEnabled = false;
        }

        /// <summary>
        /// Also fires when ShowSelectedNetwork clears and reselects, so a network refresh on its
        /// own can enable Apply.
        /// </summary>
        private void ComboBoxNetworkAddress_selectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //the user has select a different network address
            this.ApplyButtonEnabled = true;
        }

        /// <summary>
        /// Rebuilds the combo from knownNetworksNames and selects the entry equal to the saved
        /// "IpAddress", or the first entry when no address is saved; a saved address not in the
        /// list leaves nothing selected, and a null list leaves the combo untouched. It runs on the
        /// UI thread from the constructor and from OnNetworkTimerTick, so a refresh replaces any
        /// unapplied user selection with the saved one.
        /// </summary>
        private void ShowSelectedNetwork()
        {
            if (knownNetworksNames != null)
            {
                //always cleat the items
                comboBoxNetworkAddress.Items.Clear();

                //refresh the list of wifi networks visible to user
                foreach (var network in knownNetworksNames)
                {
                    //list them as selectable
                    comboBoxNetworkAddress.Items.Add(network);
                }

                //MARK: LOOK FOR THE SELECTED
                comboBoxNetworkAddress.SelectedIndex = -1;
                // The selection is reset first, so a saved address missing from the new list ends
                // with nothing selected rather than a stale index.
                string savedip = getSettingDelegate("IpAddress");

                if (savedip != null)
                {
                    //check the selected ip
                    int selectedIx = -1;
                    if (knownNetworksNames.Count > 0)
                    {
                        // There is no break, so with duplicate names the last match wins:
                        // ["A","B","A"] with saved "A" selects index 2.
                        for (int i = 0; i < knownNetworksNames.Count; ++i)
                        {
                            if (knownNetworksNames[i] == savedip)
                                selectedIx = i;
                        }

                        comboBoxNetworkAddress.SelectedIndex = selectedIx;
                    }
                }
                else
                {
                    //check the selected ip
                    if (knownNetworksNames.Count > 0)
                    {
                        // With no saved address the first network is preselected, so a first
                        // IP-mode apply already has a value.
                        comboBoxNetworkAddress.SelectedIndex = 0;
                    }
                }

            }
        }

        /// <summary>
        /// Acts only when actually checked; switching to hostname disables the combo but keeps its
        /// selection, which ApplyChanges still saves as "IpAddress".
        /// </summary>
        private void radioBtnHostName_Checked(object sender, RoutedEventArgs e)
        {
            if (radioBtnHostName.IsChecked == true)
            {
                this.ApplyButtonEnabled = true;
                radioBtnIpAddress.IsChecked = false;
                comboBoxNetworkAddress.IsEnabled = false;
            }
        }

        /// <summary>
        /// Switching to IP mode re-enables the combo and explicitly clears the hostname radio.
        /// </summary>
        private void radioBtnIpAddress_Checked(object sender, RoutedEventArgs e)
        {
            if (radioBtnIpAddress.IsChecked == true)
            {
                this.ApplyButtonEnabled = true;
                radioBtnHostName.IsChecked = false;
                comboBoxNetworkAddress.IsEnabled = true;
            }
        }

        /// <summary>
        /// Parameterless delegate type that wraps ShowSelectedNetwork for Dispatcher.Invoke.
        /// </summary>
        private delegate void UpdateNetworkComboUIDelegate();

        /// <summary>
        /// Check to see if the networks have changed and, if so, refresh the list of 
        /// networks shown to the user
        /// </summary>
        /// <param name="source">source</param>
        /// <param name="e">ElapsedEventArgs</param>
        private void OnNetworkTimerTick(Object source, ElapsedEventArgs e)
        {
            //Get the new list of network names from the networks. This can change in the 
            //future as new networks are added to existing machines. We will directly compare
            //the new vs. old and if there is no change, we will do nothing.
            List<string> currentNetNames = wifiController.GetTCPNetworkNames();

            // Runs on a timer thread, so here it only reads the controller and compares lists,
            // leaving control access to the Dispatcher call below.
            bool didNameChange = false;
            // Compares by count, then by position: ["A","B"] against ["B","A"] counts as a change
            // even with the same names, and any difference in count is a change without comparing
            // names.
            if (currentNetNames.Count == knownNetworksNames.Count)
            {
                for (int i = 0; i < currentNetNames.Count; ++i)
                {
                    if (currentNetNames[i] != knownNetworksNames[i])
                        didNameChange = true;
                }
            }
            else
            {
                didNameChange = true;
            }

            if (didNameChange == true)
            {
                // The new list is stored on the timer thread before ShowSelectedNetwork reads it
                // on the UI thread.
                knownNetworksNames = currentNetNames;

                //refresh the network list on the UI thread
                UpdateNetworkComboUIDelegate del = new UpdateNetworkComboUIDelegate(ShowSelectedNetwork);
                // Invoke blocks this timer thread until ShowSelectedNetwork has finished on the UI
                // thread.
                Dispatcher.Invoke(DispatcherPriority.Normal, del);
            }
        }
    }
}
