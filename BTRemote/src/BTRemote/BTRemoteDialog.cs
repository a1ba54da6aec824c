/*
 * Builds, in code, a tabbed WPF settings dialog for a Bluetooth remote-control plugin and moves
 * its settings between the controls and a string key/value store. The constructor first builds the
 * About, Client, Server, Log and Help content. It then reads each saved setting through the get
 * delegate into the Server controls. ApplyChanges writes the settings back through the save
 * delegate when OK or Apply is clicked. The change handlers only mark the dialog dirty by enabling
 * Apply, and ApplyChanges turns Apply off again. Set-only properties and UpdateClientLog let the
 * host push client details, server state and log text into the tabs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Documents;

using Vectir.ControlLib.Controls;
using Vectir.ControlLib;

using EvriNo;
using System.Diagnostics;

using System.Windows.Interop;
using System.Resources;

using System.Reflection;

namespace BTRemote
{
    /// <summary>
    /// Configuration dialog for BT Remote plugin
    /// </summary>
    public class BTRemoteDialog:PluginDialog
    {

        #region private vars
        /// <summary>
        /// The tab control owned by the PluginDialog base. Each Init method appends its tab here,
        /// so the tab order follows the order of the Init calls in the constructor.
        /// </summary>
        private TabControl tabControl;

        private TabItem clientTab;
        private TabItem serverTab;
        private TabItem logTab;
        private TabItem helpTab;

        /// <summary>
        /// Client tab widgets: the icon and status line in the top row, then header/value pairs.
        /// The value blocks are written by the public set-only properties and blanked when the
        /// client is shown offline.
        /// </summary>
        private Image clientImage;
        private TextBlock clientStatusBlock;
        private TextBlock deviceNameHeader;
        private TextBlock deviceName;
        private TextBlock btAddressHeader;
        private TextBlock btAddress;
        private TextBlock midletVersionHeader;
        private TextBlock midletVersion;
        private TextBlock midpVersionHeader;
        private TextBlock midpVersion;
        private TextBlock screenSizeHeader;
        private TextBlock screenSize;

        /// <summary>
        /// Server tab widgets. The two radio buttons sit in different parent panels, so WPF does
        /// not group them, and their Checked handlers uncheck each other by hand.
        /// </summary>
        private Image serverImage;
        private TextBlock serverStatusBlock;
        private RadioButton radioBtnAutoConnect;
        private CheckBox checkBoxBtEnabled;
        private RadioButton radioBtnComPort;
        private ComboBox comboBoxComPorts;
        private CheckBox checkBoxFlowControl;
        /// <summary>
        /// Its item list switches between the two packet size arrays with the connection type. The
        /// saved value is always looked up in PacketSizeOptions by the selected position, so the
        /// two arrays are matched by index.
        /// </summary>
        private ComboBox comboBoxPacketSize;

        /// <summary>
        /// The log text box sits inside scrollViewerLog. UpdateClientLog replaces its whole text
        /// and scrolls the viewer, not the box.
        /// </summary>
        private TextBox txtBxclientLog;
        private ScrollViewer scrollViewerLog;

        private CheckBox showCommandsChkBx;

        private TextBlock btStackHeader;
        private TextBlock btStack;

        /// <summary>
        /// Settings are plain strings keyed by name. The save delegate is called only from
        /// ApplyChanges.
        /// </summary>
        private GetSettingDelegate getSettingDelegate;
        private SaveDialogSettingDelegate saveSettingDelegate;

        /// <summary>
        /// Port names read once when the dialog is built. The same array is the port combo's item
        /// source and the list searched for the saved COMPort, so combo positions equal array
        /// indices. The constructor checks it for null before searching.
        /// </summary>
        private string[] comPorts;

        #endregion

        #region constructors
        #endregion

        #region public methods
        #endregion

        #region private methods

        
        /// <summary>
        /// Configuration dialog constructor
        /// </summary>
        /// <param name="getSettingDlgt"></param>
        /// <param name="saveSettingDlgt"></param>
        public BTRemoteDialog(GetSettingDelegate getSettingDlgt, SaveDialogSettingDelegate saveSettingDlgt)
        {
            // Must be set first, because every Init method below adds its tab through this field.
            tabControl = this.PluginTabControl;

            Width = 370; 
            Height = 360; 
            Title = "Bluetooth Remote control";

            // Given to the base dialog's Link property; how it is shown and followed is up to the
            // base class.
            Hyperlink link = new Hyperlink(new Run("www.remote-app.example"));
            link.NavigateUri = new Uri("http://www.remote-app.example");
            Link = link;

            // Read before InitServerTab, which binds this array to the port combo.
            comPorts = Bluetooth.ManagedComPort.GetPortNames();
                                
            // The controls must exist before anything below, because the status setters and the
            // settings load write straight into them.
            InitAboutTab();
            InitClientTab();
            InitServerTab();
            InitLogTab();
            InitHelpTab();
                        
            // Both setters need the status blocks and images created above. The false value shows
            // the offline icon and text and also blanks the client detail fields.
            ShowClientOnline = false;
            ShowServerOnline = false;
            
            // Stored after the controls are built. The load below reads through the parameter, and
            // ApplyChanges later writes through the stored save delegate.
            getSettingDelegate = getSettingDlgt;
            saveSettingDelegate = saveSettingDlgt;

            // A null return means no saved value, so that block is skipped and the control keeps
            // its InitServerTab default: Automatic checked, Bluetooth enabled, flow control off,
            // no packet size or port selected.
            string conType = getSettingDlgt("ConnectionType");
            if (conType != null)
            {
                // Linear search in which the last match wins and no match leaves 0, so an unknown
                // string falls back to Automatic. For example, a saved value equal to
                // ConnectionTypes[1] ends the loop at 1 and runs the COM port branch. A match at
                // index 2 or higher takes neither branch and keeps the defaults.
                int connectionTypeOption = 0;
                for (int i = 0; i < Bluetooth.BTOptions.ConnectionTypes.Length; i++)
                    if (Bluetooth.BTOptions.ConnectionTypes[i] == conType)
                        connectionTypeOption = i;

                if (connectionTypeOption == 0)
                {
                    // Automatic is already checked by InitServerTab, so this raises no Checked
                    // event and its handler does not run. The packet size list is therefore set
                    // directly here.
                    radioBtnAutoConnect.IsChecked = true;
                    radioBtnComPort.IsChecked = false;
                    comboBoxPacketSize.ItemsSource = Bluetooth.BTOptions.PacketSizeOptions;
                }
                else if (connectionTypeOption == 1)
                {
                    radioBtnAutoConnect.IsChecked = false;
                    // This changes the state, so radioBtnComPort_Checked runs now. It enables the
                    // port combo, swaps in the COM packet size list and selects index 2 if nothing
                    // is selected. The saved PacketSize read below can replace that choice.
                    radioBtnComPort.IsChecked = true;
                    comboBoxPacketSize.ItemsSource = Bluetooth.BTOptions.COMPortPacketSizeOptions;
                }
            }

            string btEnabled = getSettingDlgt("BtEnabled");
            if (btEnabled != null)
            {
                // Only the exact string "True" checks the box; any other value, such as "true" or
                // "False", unchecks it. A state change here raises the Checked or Unchecked
                // handler, which enables Apply until the constructor turns it off at the end.
                if (btEnabled == "True")
                    checkBoxBtEnabled.IsChecked = true;
                else
                    checkBoxBtEnabled.IsChecked = false;
            }

            string packSize = getSettingDlgt("PacketSize");
            if (packSize != null)
            {
                // Looked up in PacketSizeOptions whichever list the combo shows, matching
                // ApplyChanges, which saves by the same position. The last match wins, and no
                // match selects index 0.
                int packetSizeIndex = 0;
                for (int i = 0; i < Bluetooth.BTOptions.PacketSizeOptions.Length; i++)
                    if (Bluetooth.BTOptions.PacketSizeOptions[i] == packSize)
                        packetSizeIndex = i;
                comboBoxPacketSize.SelectedIndex = packetSizeIndex;
            }

            string flowControl = getSettingDlgt("FlowControl");
            if (flowControl != null)
            {
                // Exact match on "Enabled", the string ApplyChanges writes; anything else leaves
                // flow control off.
                if (flowControl == "Enabled")
                    checkBoxFlowControl.IsChecked = true;
                else
                    checkBoxFlowControl.IsChecked = false;
            }

            string comPort = getSettingDlgt("COMPort");
            if (comPort != null)
            {
                // Selects the saved name's position in comPorts, which is also the combo's item
                // list. If that port name is not in the array, nothing is selected. The selection
                // is made even while the combo is disabled under Automatic.
                if (comPorts != null)
                {
                    for (int i = 0; i < comPorts.Length; i++)
                        if (comPorts[i] == comPort)
                            comboBoxComPorts.SelectedIndex = i;
                }
            }


            // OK and Cancel both close the dialog; only OK saves first.
            OkButtonClicked += new RoutedEventHandler(btnOK_Click);
            CancelButtonClicked += new RoutedEventHandler(btnCancel_Click);

            // Must follow the settings load. Setting IsChecked and SelectedIndex above raises
            // change handlers that turn Apply on, so clearing it here makes the dialog open with
            // Apply off until the user edits something.
            ApplyButtonEnabled = false;
            ApplyButtonClicked += new RoutedEventHandler(btnApply_Click);
        }

        /// <summary>
        /// Initialize the about tab
        /// </summary>
        private void InitAboutTab()
        {
            // Fills the base dialog's about fields; nothing here depends on the tabs built later.
            PluginName = "Bluetooth Remote Control Plugin";

            Version ver = Assembly.GetExecutingAssembly().GetName().Version;
            string versionStr = ver.Major.ToString() + "." + ver.Minor.ToString() + "." + ver.Build.ToString();
            PluginVersion = versionStr;

            // The build date is the assembly file's last write time on disk, not a value stored
            // inside the assembly.
            DateTime assemblyWriteTime = System.IO.File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location);
            BuildDate = assemblyWriteTime;

            DeveloperName = "Zenrimex Technology";
            // This resource bitmap goes to the base property as a bitmap and is not passed through
            // GetWPFImageSource.
            PluginImage = GetOfflineImage();
            ShowApplyButton = true;
        }

        /// <summary>
        /// Initialize the client tab
        /// </summary>
        private void InitClientTab()
        {
            clientTab = new TabItem();
            clientTab.Padding = new Thickness(0);
            clientTab.Header = "Client";

            tabControl.Items.Add(clientTab);

            // Row 0 (60 px) holds the icon and status, and rows 1 to 5 (30 px each) hold the five
            // detail lines. The last row has no height set, so it takes the remaining space.
            Grid clientGrid = new Grid();
            clientGrid.Margin = new Thickness(10);

            RowDefinition row0 = new RowDefinition();
            row0.Height = new GridLength(60);

            RowDefinition row1 = new RowDefinition();
            row1.Height = new GridLength(30);

            RowDefinition row2 = new RowDefinition();
            row2.Height = new GridLength(30);

            RowDefinition row3 = new RowDefinition();
            row3.Height = new GridLength(30);

            RowDefinition row4 = new RowDefinition();
            row4.Height = new GridLength(30);

            RowDefinition row5 = new RowDefinition();
            row5.Height = new GridLength(30);

            RowDefinition row6 = new RowDefinition();
            row6.Height = new GridLength(30);

            RowDefinition row7 = new RowDefinition();

            clientGrid.RowDefinitions.Add(row0);
            clientGrid.RowDefinitions.Add(row1);
            clientGrid.RowDefinitions.Add(row2);
            clientGrid.RowDefinitions.Add(row3);
            clientGrid.RowDefinitions.Add(row4);
            clientGrid.RowDefinitions.Add(row5);
            clientGrid.RowDefinitions.Add(row6);
            clientGrid.RowDefinitions.Add(row7);

            clientTab.Content = clientGrid;

            // The icon and the status block share row 0. The icon is left-aligned, and the status
            // block's margin keeps the text clear of it.
            clientImage = new Image();
            clientImage.Margin = new Thickness(10, 0, 10, 0);
            clientImage.Width = 48;
            clientImage.Height = 48;
            clientImage.HorizontalAlignment = HorizontalAlignment.Left;
            clientImage.VerticalAlignment = VerticalAlignment.Center;
            clientGrid.Children.Add(clientImage);
            Grid.SetRow(clientImage, 0);

            clientStatusBlock = new TextBlock();
            clientStatusBlock.FontSize = 14;
            clientStatusBlock.FontWeight = FontWeights.Bold;
            clientStatusBlock.TextWrapping = TextWrapping.WrapWithOverflow;
            clientStatusBlock.TextAlignment = TextAlignment.Left;
            clientStatusBlock.VerticalAlignment = VerticalAlignment.Center;
            // A left margin of 78 clears the icon, which takes 10 + 48 + 10 = 68 px, and leaves a
            // 10 px gap before the text.
            clientStatusBlock.Margin = new Thickness(78,10,10,10);
            clientGrid.Children.Add(clientStatusBlock);
            Grid.SetRow(clientStatusBlock, 0);

            // Each detail line is a horizontal StackPanel of a bold header and a value block. The
            // value's left margin of 8 separates it from the header.
            deviceNameHeader = new TextBlock();
            deviceNameHeader.FontSize = 12;
            deviceNameHeader.FontWeight = FontWeights.Bold;
            deviceNameHeader.VerticalAlignment = VerticalAlignment.Center;
            deviceNameHeader.HorizontalAlignment = HorizontalAlignment.Left;
            deviceNameHeader.Margin = new Thickness(1);
            deviceNameHeader.Text = "Device name:";

            deviceName = new TextBlock();
            deviceName.FontSize = 12;
            deviceName.FontWeight = FontWeights.Normal;
            deviceName.VerticalAlignment = VerticalAlignment.Center;
            deviceName.HorizontalAlignment = HorizontalAlignment.Left;
            deviceName.Margin = new Thickness(8, 1, 1, 1);

            StackPanel dnStack = new StackPanel();
            dnStack.Orientation = Orientation.Horizontal;
            dnStack.Children.Add(deviceNameHeader);
            dnStack.Children.Add(deviceName);

            clientGrid.Children.Add(dnStack);
            Grid.SetRow(dnStack, 1);

            btAddressHeader = new TextBlock();
            btAddressHeader.FontSize = 12;
            btAddressHeader.FontWeight = FontWeights.Bold;
            btAddressHeader.VerticalAlignment = VerticalAlignment.Center;
            btAddressHeader.Margin = new Thickness(1);
            btAddressHeader.Text = "Bluetooth address:";

            btAddress = new TextBlock();
            btAddress.FontSize = 12;
            btAddress.FontWeight = FontWeights.Normal;
            btAddress.VerticalAlignment = VerticalAlignment.Center;
            btAddress.HorizontalAlignment = HorizontalAlignment.Left;
            btAddress.Margin = new Thickness(8, 1, 1, 1);

            StackPanel btAddressStack = new StackPanel();
            btAddressStack.Orientation = Orientation.Horizontal;
            btAddressStack.Children.Add(btAddressHeader);
            btAddressStack.Children.Add(btAddress);

            clientGrid.Children.Add(btAddressStack);
            Grid.SetRow(btAddressStack, 2);


            midletVersionHeader = new TextBlock();
            midletVersionHeader.FontSize = 12;
            midletVersionHeader.FontWeight = FontWeights.Bold;
            midletVersionHeader.VerticalAlignment = VerticalAlignment.Center;
            midletVersionHeader.Margin = new Thickness(1);
            midletVersionHeader.Text = "Client version:";

            midletVersion = new TextBlock();
            midletVersion.FontSize = 12;
            midletVersion.FontWeight = FontWeights.Normal;
            midletVersion.VerticalAlignment = VerticalAlignment.Center;
            midletVersion.HorizontalAlignment = HorizontalAlignment.Left;
            midletVersion.Margin = new Thickness(8, 1, 1, 1);


            StackPanel mVerStack = new StackPanel();
            mVerStack.Orientation = Orientation.Horizontal;
            mVerStack.Children.Add(midletVersionHeader);
            mVerStack.Children.Add(midletVersion);

            clientGrid.Children.Add(mVerStack);
            Grid.SetRow(mVerStack, 3);

            midpVersionHeader = new TextBlock();
            midpVersionHeader.FontSize = 12;
            midpVersionHeader.FontWeight = FontWeights.Bold;
            midpVersionHeader.VerticalAlignment = VerticalAlignment.Center;
            midpVersionHeader.Margin = new Thickness(1);
            midpVersionHeader.Text = "OS version:";

            midpVersion = new TextBlock();
            midpVersion.FontSize = 12;
            midpVersion.FontWeight = FontWeights.Normal;
            midpVersion.VerticalAlignment = VerticalAlignment.Center;
            midpVersion.HorizontalAlignment = HorizontalAlignment.Left;
            midpVersion.Margin = new Thickness(8,1,1,1);

            StackPanel midpVerStack = new StackPanel();
            midpVerStack.Orientation = Orientation.Horizontal;
            midpVerStack.Children.Add(midpVersionHeader);
            midpVerStack.Children.Add(midpVersion);

            clientGrid.Children.Add(midpVerStack);
            Grid.SetRow(midpVerStack, 4);

            screenSizeHeader = new TextBlock();
            screenSizeHeader.FontSize = 12;
            screenSizeHeader.FontWeight = FontWeights.Bold;
            screenSizeHeader.VerticalAlignment = VerticalAlignment.Center;
            screenSizeHeader.Margin = new Thickness(1);
            screenSizeHeader.Text = "Screen size:";


            screenSize = new TextBlock();
            screenSize.FontSize = 12;
            screenSize.FontWeight = FontWeights.Normal;
            screenSize.VerticalAlignment = VerticalAlignment.Center;
            screenSize.HorizontalAlignment = HorizontalAlignment.Left;
            screenSize.Margin = new Thickness(8,1,1,1);

            StackPanel screenStack = new StackPanel();
            screenStack.Orientation = Orientation.Horizontal;
            screenStack.Children.Add(screenSizeHeader);
            screenStack.Children.Add(screenSize);

            clientGrid.Children.Add(screenStack);
            Grid.SetRow(screenStack, 5);


        }

        /// <summary>
        /// Initialize the server tab
        /// </summary>
        private void InitServerTab()
        {
            serverTab = new TabItem();
            serverTab.Padding = new Thickness(0);
            serverTab.Header = "Server";

            tabControl.Items.Add(serverTab);

            // The server layout has a 120 px label column and a column that takes the rest. Row
            // heights are 60 for the status row and 25 for the content rows, with 20 px rows 2 and
            // 6 holding the dividers.
            Grid serverGrid = new Grid();
            serverGrid.Margin = new Thickness(10);

            RowDefinition row0 = new RowDefinition();
            row0.Height = new GridLength(60);

            RowDefinition row1 = new RowDefinition();
            row1.Height = new GridLength(25);

            RowDefinition row2 = new RowDefinition();
            row2.Height = new GridLength(20);

            RowDefinition row3 = new RowDefinition();
            row3.Height = new GridLength(25);

            RowDefinition row4 = new RowDefinition();
            row4.Height = new GridLength(25);

            RowDefinition row5 = new RowDefinition();
            row5.Height = new GridLength(25);

            RowDefinition row6 = new RowDefinition();
            row6.Height = new GridLength(20);

            RowDefinition row7 = new RowDefinition();
            row7.Height = new GridLength(25);

            RowDefinition row8 = new RowDefinition();
            row8.Height = new GridLength(25);

            serverGrid.RowDefinitions.Add(row0);
            serverGrid.RowDefinitions.Add(row1);
            serverGrid.RowDefinitions.Add(row2);
            serverGrid.RowDefinitions.Add(row3);
            serverGrid.RowDefinitions.Add(row4);
            serverGrid.RowDefinitions.Add(row5);
            serverGrid.RowDefinitions.Add(row6);
            serverGrid.RowDefinitions.Add(row7);
            serverGrid.RowDefinitions.Add(row8);

            ColumnDefinition col0 = new ColumnDefinition();
            col0.Width = new GridLength(120);

            ColumnDefinition col1 = new ColumnDefinition();
            
            serverGrid.ColumnDefinitions.Add(col0);
            serverGrid.ColumnDefinitions.Add(col1);

            serverTab.Content = serverGrid;

            serverImage = new Image();
            serverImage.Margin = new Thickness(10, 0, 10, 0);
            serverImage.Width = 48;
            serverImage.Height = 48;
            serverImage.HorizontalAlignment = HorizontalAlignment.Left;
            serverImage.VerticalAlignment = VerticalAlignment.Center;
            serverGrid.Children.Add(serverImage);
            Grid.SetRow(serverImage, 0);
            Grid.SetColumn(serverImage,0);

            // Placed in column 1, so the text starts 120 px in, to the right of the icon in column
            // 0.
            serverStatusBlock = new TextBlock();
            serverStatusBlock.FontSize = 14;
            serverStatusBlock.FontWeight = FontWeights.Bold;
            serverStatusBlock.TextWrapping = TextWrapping.WrapWithOverflow;
            serverStatusBlock.TextAlignment = TextAlignment.Left;
            serverStatusBlock.VerticalAlignment = VerticalAlignment.Center;
            serverStatusBlock.HorizontalAlignment = HorizontalAlignment.Left;
            serverStatusBlock.Margin = new Thickness(0);

            serverGrid.Children.Add(serverStatusBlock);
            Grid.SetRow(serverStatusBlock, 0);
            Grid.SetColumn(serverStatusBlock, 1);

            btStackHeader = new TextBlock();
            btStackHeader.FontSize = 12;
            btStackHeader.FontWeight = FontWeights.Bold;
            btStackHeader.VerticalAlignment = VerticalAlignment.Center;
            btStackHeader.HorizontalAlignment = HorizontalAlignment.Left;
            btStackHeader.Margin = new Thickness(1);
            btStackHeader.Text = "Bluetooth stack:";

            serverGrid.Children.Add(btStackHeader);
            Grid.SetRow(btStackHeader, 1);
            Grid.SetColumn(btStackHeader, 0);

            btStack = new TextBlock();
            btStack.FontSize = 12;
            btStack.FontWeight = FontWeights.Normal;
            btStack.VerticalAlignment = VerticalAlignment.Center;
            btStack.HorizontalAlignment = HorizontalAlignment.Left;
            btStack.Margin = new Thickness(0);
            serverGrid.Children.Add(btStack);
            Grid.SetRow(btStack, 1);
            Grid.SetColumn(btStack, 1);

            // A 1 px gray line. Width NaN means auto, so it stretches across both columns it
            // spans.
            Rectangle divider = new Rectangle();
            divider.Margin = new Thickness(5, 0, 5, 0);
            divider.SnapsToDevicePixels = true;
            divider.Width = Double.NaN;
            divider.VerticalAlignment = VerticalAlignment.Center;
            divider.Height = 1;
            divider.Fill = Brushes.Gray;
            serverGrid.Children.Add(divider);
            Grid.SetRow(divider, 2);
            Grid.SetColumnSpan(divider, 2);

            TextBlock accessHeader = new TextBlock();
            accessHeader.FontSize = 12;
            accessHeader.FontWeight = FontWeights.Bold;
            accessHeader.VerticalAlignment = VerticalAlignment.Center;
            accessHeader.HorizontalAlignment = HorizontalAlignment.Left;
            accessHeader.Margin = new Thickness(1);
            accessHeader.Text = "Access:";

            serverGrid.Children.Add(accessHeader);
            Grid.SetRow(accessHeader, 3);
            Grid.SetColumn(accessHeader, 0);

            checkBoxBtEnabled = new CheckBox();
            checkBoxBtEnabled.VerticalAlignment = VerticalAlignment.Center;
            checkBoxBtEnabled.Content = "Bluetooth connections enabled";
            // Set before the handlers are attached, so this default does not enable Apply.
            checkBoxBtEnabled.IsChecked = true;
            checkBoxBtEnabled.Checked += new RoutedEventHandler(checkBoxBtEnabled_Checked);
            checkBoxBtEnabled.Unchecked += new RoutedEventHandler(checkBoxBtEnabled_UnChecked);
            serverGrid.Children.Add(checkBoxBtEnabled);
            Grid.SetRow(checkBoxBtEnabled, 3);
            Grid.SetColumn(checkBoxBtEnabled, 1);

            TextBlock connectionTypeHeader = new TextBlock();
            connectionTypeHeader.FontSize = 12;
            connectionTypeHeader.FontWeight = FontWeights.Bold;
            connectionTypeHeader.VerticalAlignment = VerticalAlignment.Center;
            connectionTypeHeader.HorizontalAlignment = HorizontalAlignment.Left;
            connectionTypeHeader.Margin = new Thickness(1);
            connectionTypeHeader.Text = "Connection type:";

            serverGrid.Children.Add(connectionTypeHeader);
            Grid.SetRow(connectionTypeHeader, 4);
            Grid.SetColumn(connectionTypeHeader, 0);

            radioBtnAutoConnect = new RadioButton();
            radioBtnAutoConnect.VerticalAlignment = VerticalAlignment.Center;
            radioBtnAutoConnect.Content = "Automatic";
            // Checked before its handler is attached, which is why the constructor sets the
            // Automatic packet list itself.
            radioBtnAutoConnect.IsChecked = true;
            radioBtnAutoConnect.Checked += new RoutedEventHandler(radioBtnAutoConnect_Checked);
            serverGrid.Children.Add(radioBtnAutoConnect);
            Grid.SetRow(radioBtnAutoConnect, 4);
            Grid.SetColumn(radioBtnAutoConnect, 1);

            radioBtnComPort = new RadioButton();
            // The handler is attached before anything checks this radio, so the constructor's load
            // of a COM setting runs it.
            radioBtnComPort.Checked += new RoutedEventHandler(radioBtnComPort_Checked);
            radioBtnComPort.VerticalAlignment = VerticalAlignment.Center;
            radioBtnComPort.Content = "COM Port";

            comboBoxComPorts = new ComboBox();
            comboBoxComPorts.Width = 120;
            // Starts disabled, as Automatic starts checked; the COM Port Checked handler enables it.
            comboBoxComPorts.IsEnabled = false;
            // Every selection change, including the one made by the constructor, enables Apply.
            comboBoxComPorts.SelectionChanged += new SelectionChangedEventHandler(comboBoxComPorts_selectionChanged);
            comboBoxComPorts.Margin = new Thickness(16, 0, 0, 0); 
            comboBoxComPorts.VerticalAlignment = VerticalAlignment.Center;
            // Bound to the comPorts array, so the list stays as it was when the dialog opened.
            comboBoxComPorts.ItemsSource = comPorts;

            StackPanel comComboStack = new StackPanel();
            comComboStack.Orientation = Orientation.Horizontal;
            comComboStack.Children.Add(radioBtnComPort);
            comComboStack.Children.Add(comboBoxComPorts);

            serverGrid.Children.Add(comComboStack);
            Grid.SetRow(comComboStack, 5);
            Grid.SetColumn(comComboStack, 1);

            divider = new Rectangle();
            divider.Margin = new Thickness(5, 0, 5, 0);
            divider.SnapsToDevicePixels = true;
            divider.Width = Double.NaN;
            divider.VerticalAlignment = VerticalAlignment.Center;
            divider.Height = 1;
            divider.Fill = Brushes.Gray;
            serverGrid.Children.Add(divider);
            Grid.SetRow(divider, 6);
            Grid.SetColumnSpan(divider, 2);


            TextBlock connectionSettingsHeader = new TextBlock();
            connectionSettingsHeader.FontSize = 12;
            connectionSettingsHeader.FontWeight = FontWeights.Bold;
            connectionSettingsHeader.VerticalAlignment = VerticalAlignment.Center;
            connectionSettingsHeader.HorizontalAlignment = HorizontalAlignment.Left;
            connectionSettingsHeader.Margin = new Thickness(1);
            connectionSettingsHeader.Text = "Settings:";

            serverGrid.Children.Add(connectionSettingsHeader);
            Grid.SetRow(connectionSettingsHeader, 7);
            Grid.SetColumn(connectionSettingsHeader, 0);


            TextBlock packetSizeHeader = new TextBlock();
            packetSizeHeader.FontSize = 12;
            packetSizeHeader.FontWeight = FontWeights.Normal;
            packetSizeHeader.VerticalAlignment = VerticalAlignment.Center;
            packetSizeHeader.HorizontalAlignment = HorizontalAlignment.Left;
            packetSizeHeader.Margin = new Thickness(0);
            packetSizeHeader.Text = "Packet size:";

            // Starts with the Automatic list; the radio handlers and the constructor swap it.
            comboBoxPacketSize = new ComboBox();
            comboBoxPacketSize.Width = 120;
            comboBoxPacketSize.Margin = new Thickness(15, 0, 0, 0); 
            comboBoxPacketSize.VerticalAlignment = VerticalAlignment.Center;
            comboBoxPacketSize.ItemsSource = Bluetooth.BTOptions.PacketSizeOptions;
            comboBoxPacketSize.SelectionChanged += new SelectionChangedEventHandler(comboBoxPacketSize_selectionChanged);

            StackPanel packetSizeStack = new StackPanel();
            packetSizeStack.Orientation = Orientation.Horizontal;
            packetSizeStack.Children.Add(packetSizeHeader);
            packetSizeStack.Children.Add(comboBoxPacketSize);

            serverGrid.Children.Add(packetSizeStack);
            Grid.SetRow(packetSizeStack, 7);
            Grid.SetColumn(packetSizeStack, 1);

            // Unchecked by default; the constructor checks it when FlowControl is "Enabled".
            checkBoxFlowControl = new CheckBox();
            checkBoxFlowControl.Content = "Use flow control";
            checkBoxFlowControl.VerticalAlignment = VerticalAlignment.Center;
            checkBoxFlowControl.Checked += new RoutedEventHandler(checkBoxFlowControl_checked);
            checkBoxFlowControl.Unchecked += new RoutedEventHandler(checkBoxFlowControl_unchecked);
            serverGrid.Children.Add(checkBoxFlowControl);
            Grid.SetRow(checkBoxFlowControl, 8);
            Grid.SetColumn(checkBoxFlowControl, 1);



        }


        /// <summary>
        /// Initialize the log tab
        /// </summary>
        private void InitLogTab()
        {
            logTab = new TabItem();
            logTab.Padding = new Thickness(0);
            logTab.Header = "Log";

            tabControl.Items.Add(logTab);

            Grid logTabGrid = new Grid();
            logTabGrid.Margin = new Thickness(10);

            // Row 0 is 1 px high and empty, so the bordered log in row 1 fills the rest of the
            // tab.
            RowDefinition row0 = new RowDefinition();
            row0.Height = new GridLength(1);
            RowDefinition row1 = new RowDefinition();

            logTabGrid.RowDefinitions.Add(row0);
            logTabGrid.RowDefinitions.Add(row1);
            logTab.Content = logTabGrid;

            txtBxclientLog = new TextBox();
            // UndoLimit 0 keeps no undo history, so replacing the whole text on each update does
            // not build one up.
            txtBxclientLog.UndoLimit = 0;
            txtBxclientLog.BorderThickness = new Thickness(0);

            // Wrapping works because a ScrollViewer by default disables horizontal scrolling and
            // so gives the box a fixed width; long lines wrap and only vertical scrolling remains.
            txtBxclientLog.TextWrapping = TextWrapping.Wrap;

            scrollViewerLog = new ScrollViewer();
            scrollViewerLog.Background = Brushes.White;
            scrollViewerLog.Content = txtBxclientLog;

            Border logModBrd = new Border();
            logModBrd.BorderBrush = Brushes.DarkGray;
            logModBrd.BorderThickness = new Thickness(1);
            logModBrd.Child = scrollViewerLog;

            logTabGrid.Children.Add(logModBrd);
            Grid.SetRow(logModBrd, 1);


        }

        /// <summary>
        /// Initialize help tab.
        /// </summary>
        private void InitHelpTab()
        {
            helpTab = new TabItem();
            helpTab.Padding = new Thickness(0);
            helpTab.Header = "Help";

            tabControl.Items.Add(helpTab);

            // Rows: a 25 px heading, an 18 px line, a 10 px spacer, a 25 px heading and an 18 px
            // link line.
            Grid helpTabGrid = new Grid();
            helpTabGrid.Margin = new Thickness(10);

            RowDefinition row0 = new RowDefinition();
            row0.Height = new GridLength(25);

            RowDefinition row1 = new RowDefinition();
            row1.Height = new GridLength(18);

            RowDefinition row2 = new RowDefinition();
            row2.Height = new GridLength(10);

            RowDefinition row3 = new RowDefinition();
            row3.Height = new GridLength(25);

            RowDefinition row4 = new RowDefinition();
            row4.Height = new GridLength(18);

            helpTabGrid.RowDefinitions.Add(row0);
            helpTabGrid.RowDefinitions.Add(row1);
            helpTabGrid.RowDefinitions.Add(row2);
            helpTabGrid.RowDefinitions.Add(row3);
            helpTabGrid.RowDefinitions.Add(row4);

            helpTab.Content = helpTabGrid;

            TextBlock appHelp = new TextBlock();
            appHelp.FontSize = 12;
            appHelp.Text = "Application help";
            appHelp.FontWeight = FontWeights.Bold;
            appHelp.TextWrapping = TextWrapping.WrapWithOverflow;
            appHelp.TextAlignment = TextAlignment.Left;
            appHelp.VerticalAlignment = VerticalAlignment.Center;
            appHelp.HorizontalAlignment = HorizontalAlignment.Left;
            appHelp.Margin = new Thickness(0);

            helpTabGrid.Children.Add(appHelp);
            Grid.SetRow(appHelp, 0);

            TextBlock appHelpMore = new TextBlock();
            appHelpMore.FontSize = 12;
            appHelpMore.Text = "Select 'Help->Help Topics' from the main menu";
            appHelpMore.FontWeight = FontWeights.Normal;
            appHelpMore.TextWrapping = TextWrapping.WrapWithOverflow;
            appHelpMore.TextAlignment = TextAlignment.Left;
            appHelpMore.VerticalAlignment = VerticalAlignment.Center;
            appHelpMore.HorizontalAlignment = HorizontalAlignment.Left;
            appHelpMore.Margin = new Thickness(10, 0, 0, 0);

            
            helpTabGrid.Children.Add(appHelpMore);
            Grid.SetRow(appHelpMore, 1);

            TextBlock onlineHelp = new TextBlock();
            onlineHelp.FontSize = 12;
            onlineHelp.Text = "Online help";
            onlineHelp.FontWeight = FontWeights.Bold;
            onlineHelp.TextWrapping = TextWrapping.WrapWithOverflow;
            onlineHelp.TextAlignment = TextAlignment.Left;
            onlineHelp.VerticalAlignment = VerticalAlignment.Center;
            onlineHelp.HorizontalAlignment = HorizontalAlignment.Left;
            onlineHelp.Margin = new Thickness(0);

            helpTabGrid.Children.Add(onlineHelp);
            Grid.SetRow(onlineHelp, 3);

            Hyperlink hyperlink = new Hyperlink(new Run("www.remote-app.example/support/"));
            hyperlink.NavigateUri = new Uri("http://www.remote-app.example/support/");

            // Opening the page is done by hyperlink_Click. A Hyperlink in a TextBlock outside a
            // navigation host does not navigate to NavigateUri by itself.
            hyperlink.Click += new RoutedEventHandler(hyperlink_Click);

            TextBlock onlineLinkTxt = new TextBlock();
            onlineLinkTxt.FontSize = 12;
            onlineLinkTxt.FontWeight = FontWeights.Normal;
            onlineLinkTxt.TextWrapping = TextWrapping.WrapWithOverflow;
            onlineLinkTxt.TextAlignment = TextAlignment.Left;
            onlineLinkTxt.VerticalAlignment = VerticalAlignment.Center;
            onlineLinkTxt.HorizontalAlignment = HorizontalAlignment.Left;
            onlineLinkTxt.Margin = new Thickness(10, 0, 0, 0);
            helpTabGrid.Children.Add(onlineLinkTxt);
            onlineLinkTxt.Inlines.Add(hyperlink);
            Grid.SetRow(onlineLinkTxt, 4);


        }

        /// <summary>
        /// Open web browser to the help link
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Only the help tab hyperlink is wired to this handler, so the cast matches.
            Hyperlink link = (Hyperlink)sender;
            try
            {
                // Hands the URL string to Process.Start. Any exception is caught and ignored, so a
                // failed launch leaves the dialog unchanged with no message.
                Process.Start(link.NavigateUri.ToString());
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Set client online/offline indicator
        /// </summary>
        public bool ShowClientOnline
        {
            // True swaps in the online icon and text but leaves the detail fields as they are.
            // False blanks all five detail fields, so details set before a false are lost. Each
            // set loads the icon again from resources.
            set
            {
                if (value == true)
                {
                    clientStatusBlock.Text = "Client online";
                    clientImage.Source = GetWPFImageSource(GetOnlineImage());
                }
                else
                {
                    clientStatusBlock.Text = "Client offline";
                    clientImage.Source = GetWPFImageSource(GetOfflineImage());
                    deviceName.Text = "";
                    btAddress.Text = "";
                    midletVersion.Text = "";
                    midpVersion.Text = "";
                    screenSize.Text = "";
                }
            }
        }


        /// <summary>
        /// Set device name string
        /// </summary>
        public String DeviceName
        {
            // A plain pass-through with no checks. The value stays until the next set or until
            // ShowClientOnline is set false.
            set { deviceName.Text = value; }
        }


        /// <summary>
        /// Set bluetooth device address
        /// </summary>
        public String BluetoothAddress
        {
            set { btAddress.Text = value; }
        }


        /// <summary>
        /// Set midlet version string
        /// </summary>
        public String MidletVersion
        {
            set { midletVersion.Text = value; }
        }

        
        /// <summary>
        /// Set midp version string
        /// </summary>
        public String MIDPVersion
        {
            set { midpVersion.Text = value; }
        }

        
        /// <summary>
        /// Set screen size string
        /// </summary>
        public String ScreenSize
        {
            set { screenSize.Text = value; }
        }


        /// <summary>
        /// Set blue tooth stack string
        /// </summary>
        public String BluetoothStack
        {
            // Neither status setter clears this value, so it stays until set again.
            set { btStack.Text = value; }
        }


        /// <summary>
        /// Add contents to log.
        /// </summary>
        /// <param name="logStr"></param>
        public void UpdateClientLog(String logStr)
        {
            // Replaces the whole text rather than appending, so callers pass the full log each
            // time.
            txtBxclientLog.Text = logStr;
            // Scrolls the outer viewer so that the last line is visible.
            scrollViewerLog.ScrollToEnd();
        }


        /// <summary>
        /// Set server online/offline indicator
        /// </summary>
        public bool ShowServerOnline
        {
            // Works like the client setter but has no detail fields to clear. ApplyChanges also
            // sets it false when Bluetooth is turned off.
            set
            {
                if (value == true)
                {
                    serverStatusBlock.Text = "Server online";
                    serverImage.Source = GetWPFImageSource(GetOnlineImage());
                }
                else
                {
                    serverStatusBlock.Text = "Server offline";
                    serverImage.Source = GetWPFImageSource(GetOfflineImage());
                }
            }

        }



        /// <summary>
        /// Get bitmap image 
        /// </summary>
        /// <returns></returns>
        private System.Drawing.Bitmap GetOfflineImage()
        {
            // A new ResourceManager is made on each call to read a bitmap embedded in this
            // assembly. The returned bitmap belongs to the caller; GetWPFImageSource disposes it.
            System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("BTRemote.ResourceImg",Assembly.GetExecutingAssembly());
            System.Drawing.Bitmap bmp = (System.Drawing.Bitmap)resourceManager.GetObject("Bluetooth48x48");
            return bmp;
        }

        /// <summary>
        /// Get bitmap image 
        /// </summary>
        /// <returns></returns>
        private System.Drawing.Bitmap GetOnlineImage()
        {
            // Same lookup as GetOfflineImage under the online key, with the same ownership: the
            // caller gets the bitmap.
            System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("BTRemote.ResourceImg", Assembly.GetExecutingAssembly());
            System.Drawing.Bitmap bmp = (System.Drawing.Bitmap)resourceManager.GetObject("BluetoothOn48x48");
            return bmp;
        }


        /// <summary>
        /// Convert a Bitmap (WinForms) into a ImageSource (WPF)
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        public static System.Windows.Media.ImageSource GetWPFImageSource(System.Drawing.Bitmap bmp)
        {
            // The control library's conversion copies the pixels and releases the GDI handle it
            // makes; the bitmap, which callers hand over, is released here.
            try
            {
                return Vectir.ControlLib.Utility.Graphics.GetWPFImageSource(bmp);
            }
            finally
            {
                // Runs even when the conversion throws, so the bitmap is disposed either way and
                // callers must not use it after this call.
                bmp.Dispose();
            }
        }


        /// <summary>
        /// Any toggle enables Apply; the setting itself is written only by ApplyChanges.
        /// </summary>
        private void checkBoxBtEnabled_Checked(object sender, RoutedEventArgs e)
        {
            if (checkBoxBtEnabled.IsChecked == true)
                ApplyButtonEnabled = true;
        }

        private void checkBoxBtEnabled_UnChecked(object sender, RoutedEventArgs e)
        {
            if (checkBoxBtEnabled.IsChecked == false)
                ApplyButtonEnabled = true;
        }

        /// <summary>
        /// The two radios are not grouped by WPF, so this handler unchecks COM Port by hand and
        /// disables the port combo.
        /// </summary>
        private void radioBtnAutoConnect_Checked(object sender, RoutedEventArgs e)
        {
            if (radioBtnAutoConnect.IsChecked == true)
            {
                ApplyButtonEnabled = true;
                radioBtnComPort.IsChecked = false;
                // The port combo is created disabled, since Automatic starts checked without
                // firing this handler.
                comboBoxComPorts.IsEnabled = false;
                // Swaps the packet list back without choosing a default. Whatever is selected is
                // later saved by position from PacketSizeOptions.
                comboBoxPacketSize.ItemsSource = Bluetooth.BTOptions.PacketSizeOptions;
            }
        }

        /// <summary>
        /// Mirror of the Automatic handler. It also enables the port combo so that a port can be
        /// chosen.
        /// </summary>
        private void radioBtnComPort_Checked(object sender, RoutedEventArgs e)
        {
            if (radioBtnComPort.IsChecked == true)
            {
                ApplyButtonEnabled = true;
                radioBtnAutoConnect.IsChecked = false;
                comboBoxComPorts.IsEnabled = true;
                comboBoxPacketSize.ItemsSource = Bluetooth.BTOptions.COMPortPacketSizeOptions;
                // Picks the third entry when nothing is selected. A COM setup the user leaves
                // unedited therefore still saves a packet size, PacketSizeOptions[2].
                if (comboBoxPacketSize.SelectedIndex == -1)
                    comboBoxPacketSize.SelectedIndex = 2;
            }
        }


        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Saves before closing, so OK keeps the edits even when Apply was never clicked.
            ApplyChanges();
            // Results
            DialogResult = true; // true clicked OK, false cancel was clicked
            this.Close();
        }


        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel writes nothing, but changes already saved with Apply stay saved.
            DialogResult = false;
            this.Close();
        }


        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            // Saves without closing; ApplyChanges turns Apply off again.
            ApplyChanges();
        }




        /// <summary>
        /// Apply changes in dialog box to the plugin settings
        /// </summary>
        private void ApplyChanges()
        {
            // Defaults to the first connection type. Only a checked COM Port radio picks the
            // second, which matches the constructor's mapping of index 0 and 1.
            string conType = Bluetooth.BTOptions.ConnectionTypes[0];
            if (radioBtnComPort.IsChecked == true)
                conType = Bluetooth.BTOptions.ConnectionTypes[1];

            // Always written, so every apply overwrites the stored connection type.
            saveSettingDelegate("ConnectionType", conType);
            // With no packet size selected, the stored PacketSize is left as it was.
            if (comboBoxPacketSize.SelectedIndex >= 0)
            {
                // Taken from PacketSizeOptions by position even while the combo shows the COM
                // list. For example, COM mode with the third entry selected saves
                // PacketSizeOptions[2].
                string packSizeStr = Bluetooth.BTOptions.PacketSizeOptions[comboBoxPacketSize.SelectedIndex];
                saveSettingDelegate("PacketSize", packSizeStr);
            }

            // Written every time as "Enabled" or "Disabled", the strings the constructor reads
            // back.
            if (checkBoxFlowControl.IsChecked == true)
                saveSettingDelegate("FlowControl", "Enabled");
            else
                saveSettingDelegate("FlowControl", "Disabled");

            // "True" and "False" match the constructor's exact test for "True".
            if (checkBoxBtEnabled.IsChecked == true)
                saveSettingDelegate("BtEnabled", "True");
            else
            {
                saveSettingDelegate("BtEnabled", "False");
                // Turning Bluetooth off updates the server indicator at once; turning it on leaves
                // the indicator as it is.
                ShowServerOnline = false;
            }

            // Saved only in COM mode and only with a selected, non-null port. Under Automatic, the
            // last saved COMPort stays stored.
            if (radioBtnComPort.IsChecked == true)
            {
                if (comboBoxComPorts.SelectedIndex >= 0 && comboBoxComPorts.Items[comboBoxComPorts.SelectedIndex] != null)
                    saveSettingDelegate("COMPort", comboBoxComPorts.Items[comboBoxComPorts.SelectedIndex].ToString());
            }

            // Clears the dirty state; any change handler turns Apply on again at the next edit.
            ApplyButtonEnabled = false;
        }

        /// <summary>
        /// Like the handlers that follow, it only marks the dialog dirty; nothing is saved until
        /// ApplyChanges runs.
        /// </summary>
        private void comboBoxComPorts_selectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ApplyButtonEnabled = true;
        }

        private void checkBoxFlowControl_checked(object sender, RoutedEventArgs e)
        {
            ApplyButtonEnabled = true;
        }

        private void checkBoxFlowControl_unchecked(object sender, RoutedEventArgs e)
        {
            ApplyButtonEnabled = true;
        }

        /// <summary>
        /// Also runs when the constructor or a radio handler changes the selection, not only on
        /// user edits.
        /// </summary>
        private void comboBoxPacketSize_selectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ApplyButtonEnabled = true;
        }
        #endregion

        /// <summary>
        /// Receives key/value string pairs. The keys written here are ConnectionType, PacketSize,
        /// FlowControl, BtEnabled and COMPort, with the values that ApplyChanges builds.
        /// </summary>
        public delegate void SaveDialogSettingDelegate(String key, string value);
    }
}
