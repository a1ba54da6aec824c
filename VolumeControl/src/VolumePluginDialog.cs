/*
 * Settings dialog for the volume plugin. It fills the base dialog's about fields, then adds an
 * Options tab with a grid holding step-size boxes for master and wave volume. The boxes are loaded
 * through the getter delegate when the dialog is built, and a missing key gets a default of 4,
 * which is written back through the save delegate. A key handler limits typing to digits, and any
 * text change enables Apply. OK and Apply both run ApplyChanges, which saves both keys only if
 * both boxes hold 1–10. OK closes only on success, while Cancel closes with a false result and
 * saves nothing further.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Input;

using System.Resources;
using System.Reflection;

using Vectir.ControlLib.Controls;

using EvriNo;
using System.IO;
using System.Drawing;

namespace VolumeControl {

    public class VolumePluginDialog : PluginDialog {

        /// <summary>
        /// Saves one setting as a string key and value; this dialog uses the keys MasterStepSize
        /// and WaveStepSize.
        /// </summary>
        public delegate void SaveDialogSettingDelegate(string key, string value); 

        public TabItem optionsTab;
     
        public Slider accelSlider;
        public TextBlock accelText;

        public TextBox txtBxMasterStep;
        public TextBox txtBxWaveStepSize;

        /// <summary>
        /// A null return is taken as a missing key, which triggers the default of 4 in
        /// InitOptionsTab.
        /// </summary>
        public GetSettingDelegate getSettingDelegate;
        public SaveDialogSettingDelegate saveSettingDelegate;

        /// <summary>
        /// Both delegates are stored before InitOptionsTab runs, because it reads and may write
        /// settings through them.
        /// </summary>
        public VolumePluginDialog(GetSettingDelegate getSettingDlgt, SaveDialogSettingDelegate saveSettingDlgt)
        {
            // set properties

            getSettingDelegate = getSettingDlgt;
            saveSettingDelegate = saveSettingDlgt;

            this.Title = "Volume Control Plugin";
            PluginName = "Volume Control Plugin";
            PluginVersion = "2.0.0";

            // The build date shown is the last write time of the running assembly's file.
            DateTime lastBuildDate = File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location);
            BuildDate = lastBuildDate;

            DeveloperName = "Zenrimex Technology";
            PluginImage = GetPluginImage();

            Hyperlink link = new Hyperlink(new Run("www.plugin-vendor.example"));
            link.NavigateUri = new System.Uri("http://www.plugin-vendor.example");
            Link = link;

            this.ResizeMode = System.Windows.ResizeMode.NoResize;


            // InitOptionsTab sets the box text after the TextChanged handlers are attached, which
            // enables Apply. Apply is therefore disabled below, after the handlers are wired, so
            // the dialog opens with Apply off.
            InitOptionsTab();
            
            // Show the Apply button
            ShowApplyButton = true;

            // Add Apply event handling methods
            this.OkButtonClicked += new RoutedEventHandler(btnOK_Click);
            this.CancelButtonClicked += new RoutedEventHandler(btnCancel_Click);
            this.ApplyButtonClicked += new RoutedEventHandler(btnApply_Click);
            
            // Disable the Apply button initially
            ApplyButtonEnabled = false;


        }

        /// <summary>
        /// Builds a two-column grid: labels go in a fixed 120-wide column, and the boxes go in the
        /// second column with their range hints. Saved values are loaded last.
        /// </summary>
        private void InitOptionsTab()
        {
            string stepSizeStr;

            //
            //  Main Config Tab
            //
            optionsTab = new TabItem();
            optionsTab.Padding = new Thickness(0);
            optionsTab.Header = "Options";
            PluginTabControl.Items.Add(optionsTab);

            Grid grid = new Grid();
            grid.Margin = new Thickness(20);              // distance from the dlg edges
            optionsTab.Content = grid;                  // add the grid to the config tab

            // define contents of grid
            RowDefinition rowDef;

            rowDef = new System.Windows.Controls.RowDefinition();
            rowDef.Height = new GridLength(20);
            grid.RowDefinitions.Add(rowDef);                // 0 - header

            rowDef = new System.Windows.Controls.RowDefinition();
            rowDef.Height = new GridLength(10);
            grid.RowDefinitions.Add(rowDef);                // 1 - spacing

            rowDef = new System.Windows.Controls.RowDefinition();
            rowDef.Height = new GridLength(30);
            grid.RowDefinitions.Add(rowDef);                // 2 - master step size       

            rowDef = new System.Windows.Controls.RowDefinition();
            rowDef.Height = new GridLength(30);
            grid.RowDefinitions.Add(rowDef);                // 3 - wave step size

            rowDef = new System.Windows.Controls.RowDefinition();
            // With no Height set, this row takes the remaining space, which keeps the rows above
            // at their fixed heights.
            grid.RowDefinitions.Add(rowDef);                // 4 - blank bit in middle

            // columns
            ColumnDefinition colDef;

            colDef = new ColumnDefinition();
            colDef.Width = new GridLength(120);
            grid.ColumnDefinitions.Add(colDef);

            colDef = new ColumnDefinition();
            // With no Width set, this column fills the width left after the 120-wide label column.
            grid.ColumnDefinitions.Add(colDef);

            TextBlock headerLabel = new TextBlock();
            headerLabel.FontSize = 12;
            headerLabel.FontWeight = FontWeights.Bold;
            headerLabel.VerticalAlignment = VerticalAlignment.Center;
            headerLabel.HorizontalAlignment = HorizontalAlignment.Left;
            headerLabel.Margin = new Thickness(0);
            headerLabel.Text = "Volume step size";
            grid.Children.Add(headerLabel);
            Grid.SetRow(headerLabel, 0);
            // Spans both columns so the header is not cut to the label column's width.
            Grid.SetColumnSpan(headerLabel, 2);

            TextBlock masterLabel = new TextBlock();
            masterLabel.FontSize = 12;
            masterLabel.FontWeight = FontWeights.Normal;
            masterLabel.VerticalAlignment = VerticalAlignment.Center;
            masterLabel.HorizontalAlignment = HorizontalAlignment.Left;
            masterLabel.Margin = new Thickness(0);
            masterLabel.Text = "Master volume:";
            grid.Children.Add(masterLabel);
            Grid.SetRow(masterLabel, 2);
            Grid.SetColumnSpan(masterLabel, 1);

            txtBxMasterStep = new System.Windows.Controls.TextBox();
            txtBxMasterStep.Width = 40;
            txtBxMasterStep.VerticalAlignment = VerticalAlignment.Center;
            txtBxMasterStep.HorizontalAlignment = HorizontalAlignment.Left;
            // Shares NumericEditPreviewKeyDown with the wave box, so both boxes block non-digit
            // keys in the same way.
            txtBxMasterStep.PreviewKeyDown += new KeyEventHandler(NumericEditPreviewKeyDown);
            // Attached before the saved value is loaded below, so loading the value also raises
            // this event.
            txtBxMasterStep.TextChanged += new TextChangedEventHandler(txtBxMasterStep_TextChanged);
            // Two characters allow values up to 99, so the 1–10 range is enforced only in
            // ApplyChanges.
            txtBxMasterStep.MaxLength = 2;

            TextBlock masterText = new TextBlock();
            masterText.FontSize = 12;
            masterText.FontWeight = FontWeights.Normal;
            masterText.VerticalAlignment = VerticalAlignment.Center;
            masterText.HorizontalAlignment = HorizontalAlignment.Left;
            masterText.Margin = new Thickness(6, 0, 0, 0);
            masterText.Text = "(1-10)";

            StackPanel masterStepSizepanel = new StackPanel();
            masterStepSizepanel.Orientation = Orientation.Horizontal;
            masterStepSizepanel.VerticalAlignment = VerticalAlignment.Center;
            masterStepSizepanel.HorizontalAlignment = HorizontalAlignment.Left;
            masterStepSizepanel.Children.Add(txtBxMasterStep);
            masterStepSizepanel.Children.Add(masterText);
            grid.Children.Add(masterStepSizepanel);
            Grid.SetRow(masterStepSizepanel, 2);
            Grid.SetColumn(masterStepSizepanel, 2);

            //wave volume
            TextBlock waveLabel = new TextBlock();
            waveLabel.FontSize = 12;
            waveLabel.FontWeight = FontWeights.Normal;
            waveLabel.VerticalAlignment = VerticalAlignment.Center;
            waveLabel.HorizontalAlignment = HorizontalAlignment.Left;
            waveLabel.Margin = new Thickness(0);
            waveLabel.Text = "Wave volume:";
            grid.Children.Add(waveLabel);
            Grid.SetRow(waveLabel, 3);
            Grid.SetColumnSpan(waveLabel, 1);

            txtBxWaveStepSize = new System.Windows.Controls.TextBox();
            txtBxWaveStepSize.Width = 40;
            txtBxWaveStepSize.VerticalAlignment = VerticalAlignment.Center;
            txtBxWaveStepSize.HorizontalAlignment = HorizontalAlignment.Left;
            txtBxWaveStepSize.PreviewKeyDown += new KeyEventHandler(NumericEditPreviewKeyDown);
            txtBxWaveStepSize.TextChanged += new TextChangedEventHandler(txtBxWaveStepSize_TextChanged);
            txtBxWaveStepSize.MaxLength = 2;

            TextBlock waveText = new TextBlock();
            waveText.FontSize = 12;
            waveText.FontWeight = FontWeights.Normal;
            waveText.VerticalAlignment = VerticalAlignment.Center;
            waveText.HorizontalAlignment = HorizontalAlignment.Left;
            waveText.Margin = new Thickness(6, 0, 0, 0);
            waveText.Text = "(1-10)";

            StackPanel waveVolumeStackPanel = new StackPanel();
            waveVolumeStackPanel.Orientation = Orientation.Horizontal;
            waveVolumeStackPanel.VerticalAlignment = VerticalAlignment.Center;
            waveVolumeStackPanel.HorizontalAlignment = HorizontalAlignment.Left;
            waveVolumeStackPanel.Children.Add(txtBxWaveStepSize);
            waveVolumeStackPanel.Children.Add(waveText);
            grid.Children.Add(waveVolumeStackPanel);
            Grid.SetRow(waveVolumeStackPanel, 3);
            Grid.SetColumn(waveVolumeStackPanel, 2);

            // A missing setting saves "4" at once and shows it. A stored value is shown as it is,
            // even if it lies outside 1–10, until ApplyChanges checks it.
            stepSizeStr = getSettingDelegate("MasterStepSize");
            if (stepSizeStr == null)
            {
                saveSettingDelegate("MasterStepSize", "4");
                stepSizeStr = "4";
            }
            txtBxMasterStep.Text = stepSizeStr;

            stepSizeStr = getSettingDelegate("WaveStepSize");
            if (stepSizeStr == null)
            {
                saveSettingDelegate("WaveStepSize", "4");
                stepSizeStr = "4";
            }
            txtBxWaveStepSize.Text = stepSizeStr;

        }       // end of init  

        /// <summary>
        /// Checks master first, then wave. The first failing box shows a warning and returns false
        /// with nothing saved. An empty box, "0" and "12" fail, while "7" passes. On success both
        /// texts are saved exactly as typed, so "07" is stored with its leading zero, and Apply is
        /// disabled until the next edit.
        /// </summary>
        private Boolean ApplyChanges()
        {
            int stepSize;

            if (txtBxMasterStep.Text.Length != 0)
            {
                if (!Int32.TryParse(txtBxMasterStep.Text, out stepSize) || stepSize > 10 || stepSize < 1)
                {
                    VectirMessageBoxes.ShowWarning("Please enter a master volume step size between 1 and 10");
                    return false;
                }
            }
            else
            {
                VectirMessageBoxes.ShowWarning("Please enter a master volume step size between 1 and 10");
                return false;
            }

            if (txtBxWaveStepSize.Text.Length != 0)
            {
                if (!Int32.TryParse(txtBxWaveStepSize.Text, out stepSize) || stepSize > 10 || stepSize < 1)
                {
                    VectirMessageBoxes.ShowWarning("Please enter a wave volume step size between 1 and 10");
                    return false;
                }
            }
            else
            {
                VectirMessageBoxes.ShowWarning("Please enter a wave volume step size between 1 and 10");
                return false;
            }

            // Saving happens only after both checks pass, so a bad wave value also keeps a valid
            // master edit from being saved.
            saveSettingDelegate("MasterStepSize", txtBxMasterStep.Text);
            saveSettingDelegate("WaveStepSize", txtBxWaveStepSize.Text);


            ApplyButtonEnabled = false;
            return true;
        }

        // makes the rate text box numeric
        private void NumericEditPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Digits are recognised from both the top row and the numeric keypad.
            bool isDigit = ((e.Key >= Key.NumPad0) && (e.Key <= Key.NumPad9));
            bool isNumber = ((e.Key >= Key.D0) && (e.Key <= Key.D9));

            // A digit pressed with any modifier, such as Shift+5 or Ctrl+5, is blocked. With no
            // modifier or Shift alone, every key outside the editing and navigation list is
            // blocked unless it is a digit. Keys held with Ctrl or Alt that are not digits fall
            // through both branches untouched, so shortcuts such as Ctrl+C still reach the box.
            if ((isNumber || isDigit) && (Keyboard.Modifiers != ModifierKeys.None))
            {
                e.Handled = true;
            }
            else if (((Keyboard.Modifiers == ModifierKeys.None)
                || (Keyboard.Modifiers == ModifierKeys.Shift))
                && ((e.Key != Key.Back)
                && (e.Key != Key.Delete)
                && (e.Key != Key.Insert)
                && (e.Key != Key.Down)
                && (e.Key != Key.Left)
                && (e.Key != Key.Right)
                && (e.Key != Key.Up)
                && (e.Key != Key.Tab)
                && (e.Key != Key.Next)
                && (e.Key != Key.Prior)
                && (e.Key != Key.Return) // vertical return
                && (e.Key != Key.Enter) // horizontal return
                && (e.Key != Key.Escape)
                && (e.Key != Key.Home)
                && (e.Key != Key.End)))
            {
                // If a standard digit key or numpad digit key...
                e.Handled = (!((isDigit) || (isNumber)));
            }
        }

        /// <summary>
        /// Any edit enables Apply, even one that restores the same value; ApplyChanges disables it
        /// again after a successful save.
        /// </summary>
        private void txtBxMasterStep_TextChanged(object sender, TextChangedEventArgs e)
        {
            ApplyButtonEnabled = true;
        }

        private void txtBxWaveStepSize_TextChanged(object sender, TextChangedEventArgs e)
        {
            ApplyButtonEnabled = true;
        }

        /// <summary>
        /// Closes only when ApplyChanges succeeds. On a validation failure the warning shows and
        /// the dialog stays open.
        /// </summary>
        void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (ApplyChanges() == true)
            {
                DialogResult = true;
                Close();
            }
        }

        /// <summary>
        /// Values already saved by an earlier Apply, or by the defaults written at start-up, stay
        /// saved.
        /// </summary>
        void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// The result is ignored; a failure leaves Apply enabled and the dialog open for
        /// correction.
        /// </summary>
        void btnApply_Click(object sender, RoutedEventArgs e)
        {
            ApplyChanges();   
        }

        /// <summary>
        /// Reads the Speaker48x48 entry from the assembly's VolumeControl.ResourceImg resources and
        /// casts it to Bitmap. An unknown entry name yields null, and an entry of another type
        /// makes the cast throw.
        /// </summary>
        private System.Drawing.Bitmap GetPluginImage()
        {
            // Create a ResourceManager to retrieve
            // the image file from the assembly.
            ResourceManager rm = new ResourceManager("VolumeControl.ResourceImg", Assembly.GetExecutingAssembly());

            object image = rm.GetObject("Speaker48x48");
            return (Bitmap)image;
        }
    }   // end of class
}   // end of namespace
