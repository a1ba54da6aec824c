/*
 * Builds the plugin's settings dialog on the PluginDialog base. The constructor fills in the
 * base's plugin details and adds an Options tab built in code. The tab edits three stored
 * settings: the volume step, the maximum menu item count and whether menus are limited, all read
 * and written through the two delegates passed in. Any edit or checkbox change enables Apply.
 * Apply and OK both call ApplyChanges, which checks both numbers and saves all three settings
 * together; OK closes only on success. Cancel asks for confirmation while Apply is enabled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Drawing;
using Vectir.ControlLib.Controls;

namespace iTunesPlugin
{
    /// <summary>
    /// Interaction logic for ITunesDialog.xaml
    /// </summary>
    public partial class ITunesDialog : PluginDialog
    {
        /// <summary>
        /// Callback shape for storing one setting as a string key and string value.
        /// </summary>
        public delegate void SaveDialogSettingDelegate(string key, string value);

        TabItem optionsTab;
        CheckBox checkBoxMenuLimit;
        TextBlock txtBoxPlaylistSizeHeader;
        NumberOnlyTextBox txtBxVolumeStep;
        NumberOnlyTextBox txtBxPlaylistItems;


        /// <summary>
        /// Reading a missing key gives null, which InitOptionsTab treats as absent and answers by
        /// saving a default.
        /// </summary>
        EvriNo.GetSettingDelegate getSettingDelegate;
        SaveDialogSettingDelegate saveSettingDelegate;

        public ITunesDialog(EvriNo.GetSettingDelegate getSettingDlgt, SaveDialogSettingDelegate saveSettingDlgt)
        {
            
            this.getSettingDelegate = getSettingDlgt;
            this.saveSettingDelegate = saveSettingDlgt;
            
            this.Title = "iTunes plugin";

            this.PluginName = "iTunes plugin";
            System.Reflection.Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
            Version version = thisExe.GetName().Version;
            string versionString = version.Major.ToString() + "." + version.Minor.ToString() + "." + version.Build.ToString();
            this.PluginVersion = versionString;

            this.BuildDate = iTunes.GetBuildDateTime();

            this.DeveloperName = "Zenrimex Technology";
            this.PluginImage = GetPluginImage();

            Hyperlink link = new Hyperlink(new Run("www.remote-app.example"));
            link.NavigateUri = new Uri("http://www.remote-app.example");
            this.Link = link;

            // Builds the tab and loads the stored values before the button handlers are attached.
            InitOptionsTab();

            this.OkButtonClicked += new RoutedEventHandler(ITunesDialog_OkButtonClicked);
            this.CancelButtonClicked +=new RoutedEventHandler(ITunesDialog_CancelButtonClicked);
            this.ApplyButtonClicked +=new RoutedEventHandler(ITunesDialog_ApplyButtonClicked);
            // Set after InitOptionsTab because loading values into the controls raises the
            // TextChanged and Unchecked handlers, which enable Apply. Clearing it here means a
            // freshly opened dialog has no pending changes, so Cancel does not ask for
            // confirmation.
            this.ApplyButtonEnabled = false;
        }

        /// <summary>
        /// Lays out a nine-row, two-column grid: volume heading in row 0, step box in row 2, menus
        /// heading in row 4, limit checkbox in row 5 and item-count box in row 6. The other rows
        /// only add spacing. Stored values are loaded at the end, once all controls exist.
        /// </summary>
        private void InitOptionsTab()
        {
            optionsTab = new TabItem();
            optionsTab.Padding = new Thickness(0);
            optionsTab.Header = "Options";
            this.PluginTabControl.Items.Add(optionsTab);


            Grid grid = new Grid();
            grid.Margin = new Thickness(20);

            RowDefinition row = new RowDefinition();
            row.Height = new GridLength(20);

            RowDefinition row2 = new RowDefinition();
            row2.Height = new GridLength(1);

            RowDefinition rowDefMenu = new RowDefinition();
            rowDefMenu.Height = new GridLength(30);

            RowDefinition rowDefMenuPadding = new RowDefinition();
            rowDefMenuPadding.Height = new GridLength(10);

            RowDefinition rowPlaylist = new RowDefinition();
            rowPlaylist.Height = new GridLength(25);

            RowDefinition rowPlaylistPadding = new RowDefinition();
            rowPlaylistPadding.Height = new GridLength(20);

            RowDefinition rowMenu = new RowDefinition();
            rowMenu.Height = new GridLength(30);

            RowDefinition rowMenuLimitPadding = new RowDefinition();
            rowMenuLimitPadding.Height = new GridLength(20);

            RowDefinition rowMenuLimitValuePadding = new RowDefinition();
            rowMenuLimitValuePadding.Height = new GridLength(20);

            grid.RowDefinitions.Add(row);
            grid.RowDefinitions.Add(row2);
            grid.RowDefinitions.Add(rowDefMenu);
            grid.RowDefinitions.Add(rowDefMenuPadding);
            grid.RowDefinitions.Add(rowPlaylist);
            grid.RowDefinitions.Add(rowPlaylistPadding);
            grid.RowDefinitions.Add(rowMenu);
            grid.RowDefinitions.Add(rowMenuLimitPadding);
            grid.RowDefinitions.Add(rowMenuLimitValuePadding);

            optionsTab.Content = grid;

            ColumnDefinition column = new ColumnDefinition();
            column.Width = new GridLength(120);

            ColumnDefinition column2 = new ColumnDefinition();
            grid.ColumnDefinitions.Add(column);
            grid.ColumnDefinitions.Add(column2);

            TextBlock volumeHeader = new TextBlock();
            volumeHeader.FontSize = 12;
            volumeHeader.FontWeight = FontWeights.Bold;
            volumeHeader.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            volumeHeader.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            volumeHeader.Margin = new Thickness(0);
            volumeHeader.Text = "Volume";
            grid.Children.Add(volumeHeader);
            Grid.SetRow(volumeHeader, 0);
            Grid.SetColumnSpan(volumeHeader, 2);

            TextBlock volumeDesc = new TextBlock();
            volumeDesc.FontSize = 12;
            volumeDesc.FontWeight = FontWeights.Normal;
            volumeDesc.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            volumeDesc.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            volumeDesc.Margin = new Thickness(10, 0, 0, 0);
            volumeDesc.Text = "Volume step size:";
            grid.Children.Add(volumeDesc);
            Grid.SetRow(volumeDesc, 2);
            Grid.SetColumnSpan(volumeDesc, 1);

            txtBxVolumeStep = new NumberOnlyTextBox();
            txtBxVolumeStep.Width = 40;
            txtBxVolumeStep.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            txtBxVolumeStep.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            txtBxVolumeStep.TextChanged += new TextChangedEventHandler(txtBxVolumeStep_TextChanged);
            // Two characters at most; the 1 to 10 range is checked only in ApplyChanges.
            txtBxVolumeStep.MaxLength = 2;

            TextBlock txtBlockVolumeVals = new TextBlock();
            txtBlockVolumeVals.FontSize = 12;
            txtBlockVolumeVals.FontWeight = FontWeights.Normal;
            txtBlockVolumeVals.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            txtBlockVolumeVals.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            txtBlockVolumeVals.Margin = new Thickness(6, 0, 0, 0);
            txtBlockVolumeVals.Text = "(1-10)";

            StackPanel panelSize = new StackPanel();
            panelSize.Orientation = System.Windows.Controls.Orientation.Horizontal;
            panelSize.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            panelSize.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            panelSize.Children.Add(txtBxVolumeStep);
            panelSize.Children.Add(txtBlockVolumeVals);
            grid.Children.Add(panelSize);
            Grid.SetRow(panelSize, 2);
            Grid.SetColumn(panelSize, 2);


            TextBlock menuHeader = new TextBlock();
            menuHeader.FontSize = 12;
            menuHeader.FontWeight = FontWeights.Bold;
            menuHeader.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            menuHeader.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            menuHeader.Margin = new Thickness(0);
            menuHeader.Text = "Menus";
            grid.Children.Add(menuHeader);
            Grid.SetRow(menuHeader, 4);
            Grid.SetColumnSpan(menuHeader, 2);

            checkBoxMenuLimit = new CheckBox();
            checkBoxMenuLimit.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            checkBoxMenuLimit.Margin = new Thickness(10, 0, 0, 0);
            checkBoxMenuLimit.Content = "Limit menu size (enable if menus load slowly or timeout)";
            // This default is set before the handlers are attached and is overwritten at the end
            // of the method from LimitMenuItems.
            checkBoxMenuLimit.IsChecked = true;
            checkBoxMenuLimit.Checked += new RoutedEventHandler(CheckBoxMenuLimit_Checked);
            checkBoxMenuLimit.Unchecked += new RoutedEventHandler(CheckBoxMenuLimit_UnChecked);
            grid.Children.Add(checkBoxMenuLimit);
            Grid.SetRow(checkBoxMenuLimit, 5);
            Grid.SetColumnSpan(checkBoxMenuLimit, 2);

            // create playlist size header
            txtBoxPlaylistSizeHeader = new TextBlock();
            txtBoxPlaylistSizeHeader.FontSize = 12;
            txtBoxPlaylistSizeHeader.FontWeight = FontWeights.Normal;
            txtBoxPlaylistSizeHeader.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            txtBoxPlaylistSizeHeader.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            txtBoxPlaylistSizeHeader.Margin = new Thickness(10, 0, 0, 0);
            txtBoxPlaylistSizeHeader.Text = "Max menu items:";

            txtBxPlaylistItems = new NumberOnlyTextBox();
            txtBxPlaylistItems.Width = 50;
            txtBxPlaylistItems.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            txtBxPlaylistItems.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            // Shares the volume box's handler, which only enables Apply.
            txtBxPlaylistItems.TextChanged += new TextChangedEventHandler(txtBxVolumeStep_TextChanged);
            txtBxPlaylistItems.Margin = new Thickness(16, 0, 0, 0);
            // Four characters, so the largest value that can be entered is 9999.
            txtBxPlaylistItems.MaxLength = 4;

            StackPanel panel = new StackPanel();
            panel.Orientation = System.Windows.Controls.Orientation.Horizontal;
            panel.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            panel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            panel.Children.Add(txtBoxPlaylistSizeHeader);
            panel.Children.Add(txtBxPlaylistItems);
            grid.Children.Add(panel);
            Grid.SetRow(panel, 6);
            Grid.SetColumnSpan(panel, 2);

            // A missing setting gets its default, which is saved at once so later reads find it: 4
            // for the step size here, and 512 for the item count below.
            String volumeStep = getSettingDelegate("VolumeStepSize");
            if (volumeStep == null)
            {
                volumeStep = "4";
                saveSettingDelegate("VolumeStepSize", volumeStep);
            }
            txtBxVolumeStep.Text = volumeStep;
            
            String maxPlaylistItems = getSettingDelegate("MaxPlaylistItems");
            if (maxPlaylistItems == null)
            {
                maxPlaylistItems = "512";
                saveSettingDelegate("MaxPlaylistItems", maxPlaylistItems);
            }
            txtBxPlaylistItems.Text = maxPlaylistItems;

            // No default is saved for this key. A missing value is not "true", so the checkbox
            // starts unchecked and the count box disabled, replacing the checked default set
            // above.
            String menuLimited = getSettingDelegate("LimitMenuItems");
            txtBxPlaylistItems.IsEnabled = (menuLimited == "true");
            checkBoxMenuLimit.IsChecked = (menuLimited == "true");
            txtBxVolumeStep.Text = volumeStep;
        }

        private void txtBxVolumeStep_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.ApplyButtonEnabled = true;
        }

        private void CheckBoxMenuLimit_Checked(object sender, RoutedEventArgs e)
        {
            if (checkBoxMenuLimit.IsChecked.Value)
            {
                this.ApplyButtonEnabled = true;
                txtBoxPlaylistSizeHeader.IsEnabled = true;
                txtBxPlaylistItems.IsEnabled = true;
            }
        }

        /// <summary>
        /// Also raised during loading when LimitMenuItems is not "true" and the box is unchecked;
        /// the Apply flag it sets is cleared again in the constructor.
        /// </summary>
        private void CheckBoxMenuLimit_UnChecked(object sender, RoutedEventArgs e)
        {
            if (!checkBoxMenuLimit.IsChecked.Value)
            {
                this.ApplyButtonEnabled = true;
                txtBoxPlaylistSizeHeader.IsEnabled = false;
                txtBxPlaylistItems.IsEnabled = false;
            }
        }

        void ITunesDialog_OkButtonClicked(object sender, RoutedEventArgs e)
        {
            // Applies first and closes only when validation passed, so invalid values keep the
            // dialog open with the warning shown.
            if (ApplyChanges())
                this.Close();
        }
        /// <summary>
        /// With pending changes, the dialog closes only after the user confirms, and DialogResult
        /// is then false; without pending changes it closes at once.
        /// </summary>
        void ITunesDialog_CancelButtonClicked(object sender, RoutedEventArgs e)
        {
            if (this.ApplyButtonEnabled)
            {
                if (VectirMessageBoxes.ShowWarningYesNo("There are unsaved changes on the dialog. Are you sure you wish to cancel?") == MessageBoxResult.Yes)
                {
                    this.DialogResult = false;
                    this.Close();
                }
            }
            else
                this.Close();
        }

        void ITunesDialog_ApplyButtonClicked(object sender, RoutedEventArgs e)
        {
            ApplyChanges();
        }

        /// <summary>
        /// Checks the step size first and the item count only if that passed, so each click shows
        /// at most one warning. Example: step "15" warns about the 1 to 10 range and the count is
        /// not checked; step "5" with count "0" warns about the count. Nothing is saved unless both
        /// pass. Then all three settings are written and Apply is disabled, which also stops Cancel
        /// from asking.
        /// </summary>
        private bool ApplyChanges()
        {
            bool valid = true;
            int volStepSize = 0;
            // An empty box is invalid; volStepSize then stays 0, which also fails the range test.
            if (txtBxVolumeStep.Text.Length == 0)
                valid = false;
            else
                volStepSize = int.Parse(txtBxVolumeStep.Text);
            if ((volStepSize > 10) || (volStepSize < 1) || !valid)
            {
                VectirMessageBoxes.ShowWarning("Please enter a volume step size between 1 and 10");
                valid = false;
            }

            int plistItems = 0;
            if (valid)
            {
                if (txtBxPlaylistItems.Text.Length == 0)
                    valid = false;
                else
                    plistItems = int.Parse(txtBxPlaylistItems.Text);
                if ((plistItems < 1) || !valid)
                {
                    VectirMessageBoxes.ShowWarning("Please enter a value greater than 0 for 'Max playlist data source items'");
                    valid = false;
                }
            }

            if (valid)
            {
                saveSettingDelegate("VolumeStepSize", volStepSize.ToString());
                saveSettingDelegate("MaxPlaylistItems", plistItems.ToString());
                // Stored as the strings "true" or "false", which is the form InitOptionsTab
                // compares against.
                if (checkBoxMenuLimit.IsChecked.Value)
                    saveSettingDelegate("LimitMenuItems", "true");
                else
                    saveSettingDelegate("LimitMenuItems", "false");
                this.ApplyButtonEnabled = false;
            }

            return valid;
        }

        /// <summary>
        /// Loads the 48x48 plugin icon from the resources embedded in this assembly, looked up by
        /// its manifest name.
        /// </summary>
        private Bitmap GetPluginImage()
        {          
            //either get a reference to this controller with System.Reflection.Assembly.GetExecutingAssembly,
            //or just reference something else in the same namespace
            System.Reflection.Assembly aThisAssembly = System.Reflection.Assembly.GetExecutingAssembly();

            //load the resource (name is: defaultnamespace.resourcefolder.filename)
            System.IO.Stream aManifestResourceStream = aThisAssembly.GetManifestResourceStream("iTunesPlugin.Resources.iTunes48x48.png");
            Bitmap aButtonBitmap = new Bitmap(aManifestResourceStream);
            aManifestResourceStream.Dispose();

            return aButtonBitmap;
        }
    }
}
