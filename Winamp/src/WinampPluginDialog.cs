/*
 * Shows and saves the Winamp plugin's settings in a dialog built in code on top of the host's
 * PluginDialog window. The constructor stores two delegates that read and write string settings by
 * key, fills in the plugin header details, builds the Options tab and wires the OK, Cancel and
 * Apply buttons. InitOptionsTab lays out the controls and loads the stored values, writing
 * defaults for any missing numbers straight away. Any edit enables Apply, and ApplyChanges checks
 * the entries before writing them back through the save delegate. OK closes the window only when
 * that check passes, and the directory picker only updates a label until changes are applied.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Vectir.ControlLib.Controls;


namespace Winamp {
	/// <summary>
	/// A dialog window that is accessible from within the Vectir Console app
	/// and provides options to configure the Winamp plugin
	/// </summary>
	public class WinampPluginDialog : PluginDialog {
		#region------------GUI------------------------

		private TabItem optionsTab;
		private Slider accelSlider;
		private TextBlock accelText;
		private TextBox txtBxVolumeStep;
		private TextBox txtBxWaveStepSize;
		private Label lblPlaylistDir;
		private CheckBox checkBoxMenuLimit;
		private TextBlock txtBoxPlaylistSizeHeader;
		private NumberOnlyTextBox txtBxPlaylistItems;
		#endregion

		// Shown in the directory label while no playlist directory is stored; never saved.
		private const string NoPlaylistDirText = "No playlist directory is set";

		// keep a track of some plugin settings that are accessible from within the dialog
		private EvriNo.GetSettingDelegate getSettingDelegate;
		/// <summary>
		/// Both delegates are called inside InitOptionsTab and ApplyChanges, so the constructor
		/// must assign them before building the tab; values travel as strings keyed by setting
		/// name.
		/// </summary>
		private SaveDialogSettingDelegate saveSettingDelegate;

		/// <summary>
		/// Delegate used to call SaveSetting in the Vectir Console to save a setting
		/// </summary>
		public delegate void SaveDialogSettingDelegate(string key, string value);
		/// <summary>
		/// Initializes a new instance of the <see cref="WinampPluginDialog"/> class.
		/// </summary>
		public WinampPluginDialog(EvriNo.GetSettingDelegate getSettingDlgt, SaveDialogSettingDelegate saveSettingDlgt)
			: base() {

			//save delegates
			this.getSettingDelegate = getSettingDlgt;
			this.saveSettingDelegate = saveSettingDlgt;

			this.Title = "Winamp Plugin";
			this.PluginName = "Winamp Plugin";
			// version
			this.PluginVersion = Assembly.GetExecutingAssembly().GetName().Version.Major.ToString() + "."
					   + Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString() + "."
					   + Assembly.GetExecutingAssembly().GetName().Version.Build.ToString();
			// This is the last write time of the assembly file on disk, so copying or touching the
			// file changes the date shown.
			this.BuildDate = System.IO.File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location);
			this.DeveloperName = "Zenrimex Technology";
			// plugin image
			this.PluginImage = this.GetPluginImage();
			// link
			System.Windows.Documents.Hyperlink link = new System.Windows.Documents.Hyperlink(new System.Windows.Documents.Run("www.plugin-vendor.example"));
			link.NavigateUri = new Uri("http://www.plugin-vendor.example");
			this.Link = link;
			this.ResizeMode = ResizeMode.NoResize;
			this.Height = 350;

			// Must run after the delegates are stored because it reads settings through them;
			// loading those values fires TextChanged and checkbox events that turn Apply on.
			this.InitOptionsTab();

			// Configure buttons
			this.ShowApplyButton = true;
			// These handlers are attached after the tab is built, and Apply is switched off
			// afterwards, so the values loaded during setup do not count as unsaved edits.
			this.OkButtonClicked += new RoutedEventHandler(btnOK_Click);
			this.CancelButtonClicked += new RoutedEventHandler(btnCancel_Click);
			this.ApplyButtonClicked += new RoutedEventHandler(btnApply_Click);
			// disable apply button by default
			this.ApplyButtonEnabled = false;
		}
		/// <summary>
		/// Build the 'Options' settings tab
		/// </summary>
		private void InitOptionsTab() {
			optionsTab = new TabItem();
			optionsTab.Padding = new System.Windows.Thickness(0);
			optionsTab.Header = "Options";
			PluginTabControl.Items.Add(optionsTab);

			Grid g = new Grid();
			g.Margin = new System.Windows.Thickness(20, 20, 20, 20);

			// Row map: 0 volume header, 1 spacer, 2 step size, 3 spacer, 4 menus header, 5 limit
			// checkbox, 6 max items, 7 spacer, 8 playlist header, 9 supported types, 10 button, 11
			// directory label; the fixed heights add up to 218 pixels.
			g.RowDefinitions.Add(new RowDefinition() { Height = new System.Windows.GridLength(20) });
			g.RowDefinitions.Add(new RowDefinition() { Height = new System.Windows.GridLength(1) });
			g.RowDefinitions.Add(new RowDefinition() { Height = new System.Windows.GridLength(20) });
			g.RowDefinitions.Add(new RowDefinition() { Height = new System.Windows.GridLength(10) });
			g.RowDefinitions.Add(new RowDefinition() { Height = new System.Windows.GridLength(25) });
			g.RowDefinitions.Add(new RowDefinition() { Height = new System.Windows.GridLength(20) });
			g.RowDefinitions.Add(new RowDefinition() { Height = new System.Windows.GridLength(20) });
			g.RowDefinitions.Add(new RowDefinition() { Height = new System.Windows.GridLength(12) });
			g.RowDefinitions.Add(new RowDefinition() { Height = new System.Windows.GridLength(20) });
			g.RowDefinitions.Add(new RowDefinition() { Height = new System.Windows.GridLength(20) });
			g.RowDefinitions.Add(new RowDefinition() { Height = new System.Windows.GridLength(30) });
			g.RowDefinitions.Add(new RowDefinition() { Height = new System.Windows.GridLength(20) });

			optionsTab.Content = g;
			g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new System.Windows.GridLength(120) });
			g.ColumnDefinitions.Add(new ColumnDefinition());

			////////////////////////////
			// Volume step size settings
			////////////////////////////
			TextBlock txtBxVolumeHeader = new TextBlock();
			txtBxVolumeHeader.FontSize = 12;
			txtBxVolumeHeader.FontWeight = System.Windows.FontWeights.Bold;
			txtBxVolumeHeader.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			txtBxVolumeHeader.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			txtBxVolumeHeader.Margin = new System.Windows.Thickness(0, 0, 0, 0);
			txtBxVolumeHeader.Text = "Volume";
			g.Children.Add(txtBxVolumeHeader);
			Grid.SetRow(txtBxVolumeHeader, 0);
			Grid.SetColumnSpan(txtBxVolumeHeader, 2);

			TextBlock txtBxVolumeStepHeader = new TextBlock();
			txtBxVolumeStepHeader.FontSize = 12;
			txtBxVolumeStepHeader.FontWeight = System.Windows.FontWeights.Normal;
			txtBxVolumeStepHeader.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			txtBxVolumeStepHeader.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			txtBxVolumeStepHeader.Margin = new System.Windows.Thickness(10, 0, 0, 0);
			txtBxVolumeStepHeader.Text = "Volume step size:";
			g.Children.Add(txtBxVolumeStepHeader);
			Grid.SetRow(txtBxVolumeStepHeader, 2);
			Grid.SetColumnSpan(txtBxVolumeStepHeader, 1);

			txtBxVolumeStep = new TextBox();
			txtBxVolumeStep.Width = 40;
			txtBxVolumeStep.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			txtBxVolumeStep.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			// The key filter plus MaxLength 2 keeps typed input to at most two digits, but pasted
			// text still gets in, so ApplyChanges parses and range-checks the value again.
			txtBxVolumeStep.PreviewKeyDown += new KeyEventHandler(this.NumericEditPreviewKeyDown); //for filtering keyboard input
			txtBxVolumeStep.TextChanged += new TextChangedEventHandler(this.txtBxVolumeStep_TextChanged); //for enabling 'Apply' button
			txtBxVolumeStep.MaxLength = 2;

			TextBlock txtBxVolumeStepExtra = new TextBlock();
			txtBxVolumeStepExtra.FontSize = 12;
			txtBxVolumeStepExtra.FontWeight = System.Windows.FontWeights.Normal;
			txtBxVolumeStepExtra.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			txtBxVolumeStepExtra.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			txtBxVolumeStepExtra.Margin = new System.Windows.Thickness(6, 0, 0, 0);
			txtBxVolumeStepExtra.Text = "(1-10)";

			StackPanel stkPlExtVol = new StackPanel();
			stkPlExtVol.Orientation = Orientation.Horizontal;
			stkPlExtVol.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			stkPlExtVol.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			stkPlExtVol.Children.Add(txtBxVolumeStep);
			stkPlExtVol.Children.Add(txtBxVolumeStepExtra);

			g.Children.Add(stkPlExtVol);
			Grid.SetRow(stkPlExtVol, 2);
			Grid.SetColumn(stkPlExtVol, 2);

			TextBlock txtBxMenuHeader = new TextBlock();
			txtBxMenuHeader.FontSize = 12;
			txtBxMenuHeader.FontWeight = System.Windows.FontWeights.Bold;
			txtBxMenuHeader.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			txtBxMenuHeader.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			txtBxMenuHeader.Margin = new System.Windows.Thickness(0, 0, 0, 0);
			txtBxMenuHeader.Text = "Menus";
			g.Children.Add(txtBxMenuHeader);
			Grid.SetRow(txtBxMenuHeader, 4);
			Grid.SetColumnSpan(txtBxMenuHeader, 2);

			checkBoxMenuLimit = new CheckBox();
			checkBoxMenuLimit.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			checkBoxMenuLimit.Margin = new System.Windows.Thickness(10, 0, 0, 0);
			checkBoxMenuLimit.Content = "Limit menu size (enable if menus load slowly or timeout)";
			checkBoxMenuLimit.IsChecked = true;
			checkBoxMenuLimit.Checked += new RoutedEventHandler(this.checkBoxMenuLimit_Checked);
			checkBoxMenuLimit.Unchecked += new RoutedEventHandler(this.checkBoxMenuLimit_UnChecked);
			g.Children.Add(checkBoxMenuLimit);
			Grid.SetRow(checkBoxMenuLimit, 5);
			Grid.SetColumnSpan(checkBoxMenuLimit, 2);

			txtBoxPlaylistSizeHeader = new TextBlock();
			txtBoxPlaylistSizeHeader.FontSize = 12;
			txtBoxPlaylistSizeHeader.FontWeight = System.Windows.FontWeights.Normal;
			txtBoxPlaylistSizeHeader.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			txtBoxPlaylistSizeHeader.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			txtBoxPlaylistSizeHeader.Margin = new System.Windows.Thickness(10, 0, 0, 0);
			txtBoxPlaylistSizeHeader.Text = "Max menu items:";

			// MaxLength 4 caps the item count at 9999; the TextChanged handler is the same one the
			// volume box uses, and it only turns Apply on.
			txtBxPlaylistItems = new NumberOnlyTextBox();
			txtBxPlaylistItems.Width = 50;
			txtBxPlaylistItems.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			txtBxPlaylistItems.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			txtBxPlaylistItems.TextChanged += new TextChangedEventHandler(this.txtBxVolumeStep_TextChanged); //for enabling 'Apply' button
			txtBxPlaylistItems.MaxLength = 4;
			txtBxPlaylistItems.Margin = new System.Windows.Thickness(16, 0, 0, 0);

			StackPanel stkPlItems = new StackPanel();
			stkPlItems.Orientation = Orientation.Horizontal;
			stkPlItems.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			stkPlItems.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			stkPlItems.Children.Add(txtBoxPlaylistSizeHeader);
			stkPlItems.Children.Add(txtBxPlaylistItems);

			g.Children.Add(stkPlItems);
			Grid.SetRow(stkPlItems, 6);
			Grid.SetColumnSpan(stkPlItems, 2);

			////////////////////////////
			// Current playlist dir settings
			////////////////////////////
			TextBlock txtBxPlaylistHeader = new TextBlock();
			txtBxPlaylistHeader.FontSize = 12;
			txtBxPlaylistHeader.FontWeight = System.Windows.FontWeights.Bold;
			txtBxPlaylistHeader.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			txtBxPlaylistHeader.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			txtBxPlaylistHeader.Margin = new System.Windows.Thickness(0, 0, 0, 0);
			txtBxPlaylistHeader.Text = "Playlist directory";
			g.Children.Add(txtBxPlaylistHeader);
			Grid.SetRow(txtBxPlaylistHeader, 8);
			Grid.SetColumnSpan(txtBxPlaylistHeader, 2);

			Label lblPlaylistTypes = new Label();
			lblPlaylistTypes.FontSize = 12;
			lblPlaylistTypes.Content = "Supported types: m3u, pls, b4s, wpl, asx";
			lblPlaylistTypes.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			lblPlaylistTypes.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			lblPlaylistTypes.Margin = new System.Windows.Thickness(6, 0, 0, 0);

			g.Children.Add(lblPlaylistTypes);
			Grid.SetRow(lblPlaylistTypes, 9);
			Grid.SetColumnSpan(lblPlaylistTypes, 2);

			Button btnPlaylistDir = new Button();
			btnPlaylistDir.Width = 120;
			btnPlaylistDir.Content = "Set directory";
			btnPlaylistDir.Margin = new System.Windows.Thickness(6, 0, 0, 0);
			btnPlaylistDir.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			btnPlaylistDir.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			btnPlaylistDir.Click += new RoutedEventHandler(this.btnSetPlaylistDir_Click);
			g.Children.Add(btnPlaylistDir);
			Grid.SetRow(btnPlaylistDir, 10);
			Grid.SetColumnSpan(btnPlaylistDir, 2);

			lblPlaylistDir = new Label();
			lblPlaylistDir.FontSize = 12;
			lblPlaylistDir.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			lblPlaylistDir.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			lblPlaylistDir.Margin = new System.Windows.Thickness(6, 0, 0, 0);

			g.Children.Add(lblPlaylistDir);
			Grid.SetRow(lblPlaylistDir, 11);
			Grid.SetColumnSpan(lblPlaylistDir, 2);
			#region Set initial values
			// apply initial values
			string volStepSize = getSettingDelegate("VolumeStepSize");
			// A missing volume step is saved as 4 right away, so the default persists even if the
			// user then cancels the dialog.
			if (volStepSize == null) {
				this.saveSettingDelegate("VolumeStepSize", "4");
				volStepSize = "4";
			}
			this.txtBxVolumeStep.Text = volStepSize;

			string maxPlItems = getSettingDelegate("MaxPlaylistItems");
			// Same pattern for the item limit: a missing value becomes 512 and is written before
			// it is shown.
			if (maxPlItems == null) {
				maxPlItems = "512";
				this.saveSettingDelegate("MaxPlaylistItems", maxPlItems);
			}
			this.txtBxPlaylistItems.Text = maxPlItems; // apply to textbox

			string limitLoads = getSettingDelegate("LimitMenuItems");
			// Only the exact string "true" turns the limit on; a null or any other stored value
			// leaves the checkbox clear and the item box disabled. Clearing the checkbox here,
			// from its initial checked state, raises the Unchecked handler.
			this.txtBxPlaylistItems.IsEnabled = (limitLoads == "true");
			this.checkBoxMenuLimit.IsChecked = limitLoads == "true";

			// A null directory shows placeholder text in the label. ApplyChanges skips an empty
			// label and the placeholder, so only a stored or chosen directory gets saved.
			string plDir = getSettingDelegate("PlaylistDir");
			if (plDir == null)
				this.lblPlaylistDir.Content = NoPlaylistDirText;
			else
				this.lblPlaylistDir.Content = plDir;

			this.txtBxVolumeStep.Text = volStepSize;

			#endregion
		}
		/// <summary>
		/// Returns true only when both numeric checks pass. For example, a step of "12" shows a
		/// warning and returns false without checking or saving the item limit or the step, yet the
		/// directory label is still saved, because that write happens before the result is tested.
		/// </summary>
		private bool ApplyChanges() {
			bool retVal = true;
			// Volume step size
			int volAmt = 0;
			// TryParse rejects empty or pasted non-numeric text, and the range test limits the
			// step to 1 through 10, matching the hint shown beside the box.
			if (!int.TryParse(this.txtBxVolumeStep.Text, out volAmt) || volAmt > 10 || volAmt < 1) {
				VectirMessageBoxes.ShowWarning("Please enter a volume step size between 1 and 10");
				retVal = false;
			}

			// playlist dir
			if (lblPlaylistDir.Content != null && lblPlaylistDir.Content.ToString().Length > 0 && lblPlaylistDir.Content.ToString() != NoPlaylistDirText) {
				// This write does not depend on retVal, so a chosen directory is stored even when
				// the numeric checks fail.
				this.saveSettingDelegate("PlaylistDir", lblPlaylistDir.Content.ToString());
			}

			if (retVal == true) {
				// Playlist Items
				int maxPlaylistItems = 0;
				// An empty box leaves the count at 0, which fails the test below and shows the
				// warning.
				if (this.txtBxPlaylistItems.Text.Length != 0)
					maxPlaylistItems = int.Parse(this.txtBxPlaylistItems.Text);
				// The limit is checked even when the limit checkbox is clear and the box is
				// disabled, so it must always hold a positive number.
				if (maxPlaylistItems < 1)
				{
					VectirMessageBoxes.ShowWarning("Please enter a value greater than 0 for 'Max playlist data source items'");
					retVal = false;
				}

				if (retVal == true)
				{
					// Values are written from the parsed integers, so text such as "04" is stored
					// as "4"; nothing here is written until every check has passed.
					this.saveSettingDelegate("VolumeStepSize", volAmt.ToString());

					this.saveSettingDelegate("MaxPlaylistItems", maxPlaylistItems.ToString());

					if (this.checkBoxMenuLimit.IsChecked == true)
						this.saveSettingDelegate("LimitMenuItems", "true");
					else
						this.saveSettingDelegate("LimitMenuItems", "false");
					// Apply is switched off only after a successful save, so after a failed check
					// it stays on and the user can correct the entry and try again.
					this.ApplyButtonEnabled = false;
				}
			}
			return retVal;
		}
		#region--------------------EVENTS------------
		/// <summary>
		/// The state guard keeps this handler from acting unless the box is really checked; it
		/// re-enables the item limit controls and marks the dialog as changed.
		/// </summary>
		private void checkBoxMenuLimit_Checked(object sender, RoutedEventArgs e) {
			if (this.checkBoxMenuLimit.IsChecked == true) {
				this.ApplyButtonEnabled = true;
				this.txtBoxPlaylistSizeHeader.IsEnabled = true;
				this.txtBxPlaylistItems.IsEnabled = true;
			}
		}
		/// <summary>
		/// Mirrors the Checked handler: it disables the item limit controls but leaves their value,
		/// which ApplyChanges still checks and saves.
		/// </summary>
		private void checkBoxMenuLimit_UnChecked(object sender, RoutedEventArgs e) {
			if (this.checkBoxMenuLimit.IsChecked == false) {
				this.ApplyButtonEnabled = true;
				this.txtBoxPlaylistSizeHeader.IsEnabled = false;
				this.txtBxPlaylistItems.IsEnabled = false;
			}
		}
		/// <summary>
		/// Digit keys pressed with any modifier are blocked, so Shift+1 cannot put '!' into the
		/// box; plain digits always pass.
		/// </summary>
		private void NumericEditPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
			bool isNumeric = (e.Key >= Key.D0 && e.Key <= Key.D9);
			bool isNumpadKey = (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9);

			if ((isNumeric || isNumpadKey) && Keyboard.Modifiers != ModifierKeys.None) {
				e.Handled = true;
				return;
			}

			bool isAllowedKey = true;
			// With Ctrl or Alt held, isAllowedKey stays true, which is why shortcut keys reach the
			// box while other letters and symbols typed alone or with Shift are blocked.
			if (Keyboard.Modifiers == ModifierKeys.None || Keyboard.Modifiers == ModifierKeys.Shift) {
				isAllowedKey = (e.Key == Key.Back)
					|| (e.Key == Key.Delete)
					|| (e.Key == Key.Insert)
					|| (e.Key == Key.Down)
					|| (e.Key == Key.Left)
					|| (e.Key == Key.Right)
					|| (e.Key == Key.Up)
					|| (e.Key == Key.Tab)
					|| (e.Key == Key.PageDown)
					|| (e.Key == Key.PageUp)
					|| (e.Key == Key.Enter)
					|| (e.Key == Key.Return)
					|| (e.Key == Key.Escape)
					|| (e.Key == Key.Home)
					|| (e.Key == Key.End);
			}
			// Digit keys reach the box only with no modifier held, since the check above already rejected
			// them otherwise. Any other key is let through unless Shift or no modifier is held and
			// it is not in the editing/navigation list. So Ctrl or Alt combinations such as Ctrl+C
			// or Ctrl+V still pass.
			e.Handled = !isAllowedKey && !isNumeric && !isNumpadKey;
		}
		/// <summary>
		/// Shared by both numeric boxes; any text change, including one made by code, only marks
		/// the dialog as having unsaved edits.
		/// </summary>
		private void txtBxVolumeStep_TextChanged(object sender, TextChangedEventArgs e) {
			this.ApplyButtonEnabled = true;
		}
		/// <summary>
		/// When the checks fail, ApplyChanges has already shown a warning and the dialog stays open
		/// so the entry can be fixed.
		/// </summary>
		private void btnOK_Click(object sender, RoutedEventArgs e) {
			if (ApplyChanges()) {
				this.DialogResult = true;
				this.Close();
			}
		}
		/// <summary>
		/// Cancel writes nothing itself, but values saved earlier through Apply, a directory stored
		/// by a failed apply, and defaults written at load time all remain stored.
		/// </summary>
		private void btnCancel_Click(object sender, RoutedEventArgs e) {
			this.DialogResult = false;
			this.Close();
		}
		/// <summary>
		/// The return value is not needed here because ApplyChanges shows its own warnings and the
		/// dialog stays open either way.
		/// </summary>
		private void btnApply_Click(object sender, RoutedEventArgs e) {
			ApplyChanges();
		}
		private void btnSetPlaylistDir_Click(object sender, RoutedEventArgs e) {
			System.Windows.Forms.FolderBrowserDialog fd = new System.Windows.Forms.FolderBrowserDialog();
			fd.ShowNewFolderButton = false;
			fd.RootFolder = Environment.SpecialFolder.MyComputer;

			// get prev dir
			string playlistDir = getSettingDelegate("PlaylistDir");
			// The starting folder comes from the stored setting, not from the label, so a
			// directory picked but not yet applied is not used as the start; a stored path that no
			// longer exists leaves the picker at its default selection.
			if (playlistDir != null) {
				if (Directory.Exists(playlistDir))
					fd.SelectedPath = playlistDir;
			}
			else
				fd.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);

			fd.Description = "Select the directory that holds your playlists:";
			if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
				// Only the label and the Apply button change here; the path is written to settings
				// later by ApplyChanges when it reads the label.
				this.lblPlaylistDir.Content = fd.SelectedPath;
				this.ApplyButtonEnabled = true;
			}
		}
		/// <summary>
		/// Gets the plugin image.
		/// </summary>
		/// <returns></returns>
		private System.Drawing.Bitmap GetPluginImage() {
			// Looks up the "Winamp48x48" object in the assembly's "Winamp.ResourceImg" resources
			// and casts it to a bitmap for the dialog header.
			System.Resources.ResourceManager resManager = new System.Resources.ResourceManager("Winamp.ResourceImg", Assembly.GetExecutingAssembly());
			return (System.Drawing.Bitmap)resManager.GetObject("Winamp48x48");
		}
		#endregion
	}
}
