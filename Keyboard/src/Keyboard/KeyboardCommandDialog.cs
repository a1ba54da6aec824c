/*
 * WPF dialog for setting up a keyboard command: a target process name, launch and focus options, a
 * per-key delay, and a recorded keystroke string. InitComponent builds every control and wires the
 * handlers, so it must run before the constructor touches the check boxes. While recording is on,
 * the window-level PreviewKeyDown and PreviewKeyUp handlers turn each key press into a text token
 * in textBoxKeyStrokes, joined by " + ". The heldKeys list keeps a key held down from being
 * written again on auto-repeat. The public properties read and write the controls directly, and OK
 * closes only after checking the process name and delay.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Vectir.ControlLib.Controls;
using Vectir.ControlLib.Utility;
using System.Resources;
using System.Reflection;

namespace Keyboard
{
	public class KeyboardCommandDialog : VectirWindow
	{
		#region Fields

		/// <summary>
		/// Control fields are assigned in InitComponent and read later by the handlers and
		/// properties.
		/// </summary>
		private Button btnRecord;
		private Button btnClear;
		private Button btnOk;
		private Button btnCancel;
		private Button btnFindProcess;
		private Label lblBtnRecord;
		private NumberOnlyTextBox txtBxDelay;
		private TextBox textBoxProcess;
		private TextBlock txtTargetProcessHdr;
		private TextBox textBoxKeyStrokes;
		private CheckBox chkBxLaunchApp;
		private CheckBox chkBxFocusApp;
		private Image recordImage;
		private StackPanel stackBtnRecord;
		/// <summary>
		/// When false, the preview key handlers swallow keys instead of recording them.
		/// </summary>
		private bool recording = false;
		/// <summary>
		/// Keys pressed during recording and not yet released; a key-down for a key already in the
		/// list adds no token.
		/// </summary>
		private List<Key> heldKeys = new List<Key>();
		/// <summary>
		/// Set after an Alt key-down injects a synthetic Alt release; the next Alt or System key-up
		/// then writes no token and clears the flag.
		/// </summary>
		private bool ignoreAltUp = false;

		#endregion

		#region Constructor

		/// <summary>
		/// Constructor.
		/// </summary>
		public KeyboardCommandDialog()
		{
			InitComponent();
			// Setting true then false makes the Unchecked handler run, because the box is already
			// false after creation. That disables the focus box and process box and greys the
			// header.
			this.chkBxLaunchApp.IsChecked = true;
			this.chkBxLaunchApp.IsChecked = false;

            this.chkBxFocusApp.IsChecked = true;
		}

		#endregion

		#region Main UI Init

		/// <summary>
		/// Window contents Definition
		/// </summary>
		private void InitComponent()
		{
			#region Initialize Window
			// Window Properties
			this.Title = "Keyboard command setup";
			this.Width = 430;
			this.Height = 400;
			this.ShowInTaskbar = false;
			this.ResizeMode = ResizeMode.NoResize;

			this.PreviewKeyDown += new KeyEventHandler(EditPreviewKeyDown);
			this.PreviewKeyUp += new KeyEventHandler(EditPreviewKeyUp);
			this.ignoreAltUp = false;

			Grid windowGrid = new Grid();
			this.Content = windowGrid;
			#endregion

			#region Grid Layout Setup
			// Setup grid, add rows
			windowGrid.Margin = new Thickness(10);
			// Eleven rows; rows 0 to 9 get fixed pixel heights below, and row 10 keeps its default
			// star height, so the OK and Cancel row takes the remaining space.
			RowDefinition rwData_0 = new RowDefinition();
			RowDefinition rwData_1 = new RowDefinition();
			RowDefinition rwData_2 = new RowDefinition();
			RowDefinition rwData_3 = new RowDefinition();
			RowDefinition rwData_4 = new RowDefinition();
			RowDefinition rwData_5 = new RowDefinition();
			RowDefinition rwData_6 = new RowDefinition();
			RowDefinition rwData_7 = new RowDefinition();
			RowDefinition rwData_8 = new RowDefinition();
			RowDefinition rwData_9 = new RowDefinition();
			RowDefinition rwData_10 = new RowDefinition();
			windowGrid.RowDefinitions.Add(rwData_0);
			windowGrid.RowDefinitions.Add(rwData_1);
			windowGrid.RowDefinitions.Add(rwData_2);
			windowGrid.RowDefinitions.Add(rwData_3);
			windowGrid.RowDefinitions.Add(rwData_4);
			windowGrid.RowDefinitions.Add(rwData_5);
			windowGrid.RowDefinitions.Add(rwData_6);
			windowGrid.RowDefinitions.Add(rwData_7);
			windowGrid.RowDefinitions.Add(rwData_8);
			windowGrid.RowDefinitions.Add(rwData_9);
			windowGrid.RowDefinitions.Add(rwData_10);

			rwData_0.Height = new GridLength(10);
			rwData_1.Height = new GridLength(30);
			rwData_2.Height = new GridLength(20);
			rwData_3.Height = new GridLength(30);
			rwData_4.Height = new GridLength(20);
			rwData_5.Height = new GridLength(30);
			// Row 6 is only a 6-pixel gap between the target-application block and the keystrokes
			// block.
			rwData_6.Height = new GridLength(6);
			rwData_7.Height = new GridLength(30);
			rwData_8.Height = new GridLength(35);
			rwData_9.Height = new GridLength(100);
			#endregion

			#region Bottom buttons - last row
			btnOk = new Button();
			btnOk.Content = "_OK";
			btnOk.Width = 80;
			btnOk.Margin = new Thickness(2);
			btnOk.Click += new RoutedEventHandler(btnOK_Click);

			btnCancel = new Button();
			btnCancel.Content = "_Cancel";
			btnCancel.Width = 80;
			btnCancel.Margin = new Thickness(2); ;
			btnCancel.Click += new RoutedEventHandler(btnCancel_Click);
			#endregion

			#region Application to target
			TextBlock lblTargetProcess = new TextBlock();
			lblTargetProcess.FontSize = 12;
			lblTargetProcess.FontWeight = FontWeights.Bold;
			lblTargetProcess.VerticalAlignment = VerticalAlignment.Center;
			lblTargetProcess.HorizontalAlignment = HorizontalAlignment.Left;
			lblTargetProcess.Margin = new Thickness(0);
			lblTargetProcess.Text = "Target application";
			windowGrid.Children.Add(lblTargetProcess);
			Grid.SetRow(lblTargetProcess, 1);

			chkBxLaunchApp = new CheckBox();
			chkBxLaunchApp.Content = "Launch application if not running";
			chkBxLaunchApp.VerticalAlignment = VerticalAlignment.Center;
			chkBxLaunchApp.HorizontalAlignment = HorizontalAlignment.Left;
			chkBxLaunchApp.Margin = new Thickness(0, 0, 0, 0);
			chkBxLaunchApp.Checked += new RoutedEventHandler(chkBxLaunchApp_Checked);
			chkBxLaunchApp.Unchecked += new RoutedEventHandler(chkBxLaunchApp_Unchecked);
			windowGrid.Children.Add(chkBxLaunchApp);
			Grid.SetRow(chkBxLaunchApp, 2);

            chkBxFocusApp = new CheckBox();
            chkBxFocusApp.Content = "Always focus application window";
            chkBxFocusApp.VerticalAlignment = VerticalAlignment.Center;
            chkBxFocusApp.HorizontalAlignment = HorizontalAlignment.Left;
            chkBxFocusApp.Margin = new Thickness(0, 0, 0, 0);
            windowGrid.Children.Add(chkBxFocusApp);
            Grid.SetRow(chkBxFocusApp, 3);

			txtTargetProcessHdr = new TextBlock();
			txtTargetProcessHdr.FontSize = 12;
			txtTargetProcessHdr.FontWeight = FontWeights.Normal;
			txtTargetProcessHdr.VerticalAlignment = VerticalAlignment.Center;
			txtTargetProcessHdr.HorizontalAlignment = HorizontalAlignment.Left;
			txtTargetProcessHdr.Margin = new Thickness(0);
			txtTargetProcessHdr.Text = "Enter the applications process name, i.e. notepad";
			windowGrid.Children.Add(txtTargetProcessHdr);
			Grid.SetRow(txtTargetProcessHdr, 4);

			textBoxProcess = new TextBox();
			textBoxProcess.Width = 254;
			textBoxProcess.VerticalAlignment = VerticalAlignment.Center;
			textBoxProcess.HorizontalAlignment = HorizontalAlignment.Left;
			textBoxProcess.Margin = new Thickness(0, 0, 0, 0);
			textBoxProcess.MaxLength = 200;
			
			btnFindProcess = new Button();
			btnFindProcess.Content = "_Find Process Name";
			btnFindProcess.Width = 140;
			btnFindProcess.Height = 22;
			btnFindProcess.Margin = new Thickness(12, 0, 0, 0);
			btnFindProcess.VerticalAlignment = VerticalAlignment.Center;
			btnFindProcess.HorizontalAlignment = HorizontalAlignment.Left;
			btnFindProcess.Click += new RoutedEventHandler(btnFindProcess_Click);

			StackPanel spFindProc = new StackPanel();
			spFindProc.Orientation = Orientation.Horizontal;
			spFindProc.VerticalAlignment = VerticalAlignment.Center;
			spFindProc.HorizontalAlignment = HorizontalAlignment.Left;
			spFindProc.Children.Add(textBoxProcess);
			spFindProc.Children.Add(btnFindProcess);
			windowGrid.Children.Add(spFindProc);
			Grid.SetRow(spFindProc, 5);
			#endregion

			#region Keystroke Headings
			TextBlock txtKeyStrokes = new TextBlock();
			txtKeyStrokes.FontSize = 12;
			txtKeyStrokes.FontWeight = FontWeights.Bold;
			txtKeyStrokes.VerticalAlignment = VerticalAlignment.Center;
			txtKeyStrokes.HorizontalAlignment = HorizontalAlignment.Left;
			txtKeyStrokes.Margin = new Thickness(0);
			txtKeyStrokes.Text = "Keystrokes";
			windowGrid.Children.Add(txtKeyStrokes);
			Grid.SetRow(txtKeyStrokes, 7);
			#endregion

			#region Button Record
			lblBtnRecord = new Label();
			lblBtnRecord.Content = "_Record";
			lblBtnRecord.VerticalAlignment = VerticalAlignment.Center;
			lblBtnRecord.HorizontalAlignment = HorizontalAlignment.Left;
			// GetPluginImage returns a new Image; later Play/Stop swaps copy only its Source into
			// this element, so size and margin set here stay in place.
			recordImage = GetPluginImage("Play");
			recordImage.Height = 12;
			recordImage.Width = 12;
			recordImage.SnapsToDevicePixels = false;
			recordImage.Margin = new Thickness(4, 0, 0, 0);
			recordImage.VerticalAlignment = VerticalAlignment.Center;
			recordImage.HorizontalAlignment = HorizontalAlignment.Center;
			stackBtnRecord = new StackPanel();
			stackBtnRecord.Orientation = Orientation.Horizontal;
			stackBtnRecord.VerticalAlignment = VerticalAlignment.Center;
			stackBtnRecord.HorizontalAlignment = HorizontalAlignment.Center;
			stackBtnRecord.Children.Add(lblBtnRecord);
			stackBtnRecord.Children.Add(recordImage);

			btnRecord = new Button();
			btnRecord.Content = stackBtnRecord;
			btnRecord.Width = 120;
			btnRecord.Margin = new Thickness(2);
			btnRecord.Click += new RoutedEventHandler(btnRecord_Click);
			#endregion

			#region Button Clear
			btnClear = new Button();
			btnClear.Content = "_Clear";
			btnClear.Width = 80;
			btnClear.Margin = new Thickness(2);
			btnClear.Click += new RoutedEventHandler(btnClear_Click);
			#endregion

			#region Txtbx key delay
			Label lblKeyDelay = new Label();
			lblKeyDelay.VerticalAlignment = VerticalAlignment.Center;
			lblKeyDelay.Content = "Key delay:";
			lblKeyDelay.Margin = new Thickness(30, 2, 2, 2);

			txtBxDelay = new NumberOnlyTextBox();
			txtBxDelay.Width = 50;
			// Four characters cap the delay at 9999 ms.
			txtBxDelay.MaxLength = 4;
			txtBxDelay.Text = "25";
			txtBxDelay.VerticalAlignment = VerticalAlignment.Center;
			txtBxDelay.Margin = new Thickness(8, 2, 2, 2);

			Label lblMilliseconds = new Label();
			lblMilliseconds.VerticalAlignment = VerticalAlignment.Center;
			lblMilliseconds.Content = "ms";
			lblMilliseconds.Margin = new Thickness(6, 2, 2, 2);
			#endregion

			#region Stack panel record, clear, delay
			StackPanel spControls = new StackPanel();
			spControls.Orientation = Orientation.Horizontal;
			spControls.VerticalAlignment = VerticalAlignment.Center;
			spControls.HorizontalAlignment = HorizontalAlignment.Left;
			spControls.Children.Add(btnRecord);
			spControls.Children.Add(btnClear);
			spControls.Children.Add(lblKeyDelay);
			spControls.Children.Add(txtBxDelay);
			spControls.Children.Add(lblMilliseconds);
			windowGrid.Children.Add(spControls);
			Grid.SetRow(spControls, 8);
			#endregion

			#region Textbox keystrokes
			textBoxKeyStrokes = new TextBox();
			textBoxKeyStrokes.Width = 406;
			textBoxKeyStrokes.Height = 90;
			textBoxKeyStrokes.MaxLength = 2048;
			textBoxKeyStrokes.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
			textBoxKeyStrokes.TextWrapping = TextWrapping.Wrap;
			textBoxKeyStrokes.VerticalAlignment = VerticalAlignment.Center;
			textBoxKeyStrokes.HorizontalAlignment = HorizontalAlignment.Left;
			textBoxKeyStrokes.Margin = new Thickness(0, 0, 0, 0);
			// The window already hooks EditPreviewKeyDown and receives the tunnelling event first;
			// once it sets Handled, this handler is not invoked for the same key.
			textBoxKeyStrokes.PreviewKeyDown += new KeyEventHandler(EditPreviewKeyDown);
            
			windowGrid.Children.Add(textBoxKeyStrokes);
			Grid.SetRow(textBoxKeyStrokes, 9);
			// Keeps the newest recorded token visible as text is appended.
			textBoxKeyStrokes.TextChanged += new TextChangedEventHandler(KeyStrokesChanged);
			#endregion

			#region OK and Cancel Buttons
			StackPanel spOKCancel = new StackPanel();
			spOKCancel.Orientation = Orientation.Horizontal;
			spOKCancel.VerticalAlignment = VerticalAlignment.Bottom;
			spOKCancel.HorizontalAlignment = HorizontalAlignment.Right;
			spOKCancel.Children.Add(btnOk);
			spOKCancel.Children.Add(btnCancel);
			windowGrid.Children.Add(spOKCancel);
			Grid.SetRow(spOKCancel, 10);
			#endregion

			recording = false;
		}

		/// <summary>
		/// Key presses reach the process and delay boxes unhandled so they can be typed into
		/// normally. Any other key is either recorded, when recording is on, or marked handled and
		/// dropped. Each new token is preceded by " + " unless the box is empty.
		/// </summary>
		private void EditPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (textBoxProcess.IsFocused == true)
			{
				e.Handled = false;
				return;
			}

			if (txtBxDelay.IsFocused == true)
			{
				e.Handled = false;
				return;
			}
			
			if (recording == true)
			{
				e.Handled = true;

				// Needed to do a special check for the F10
				// key as it is not detected with the regular keyboard.key.
				if (e.Key == Key.System && e.SystemKey == Key.F10)
				{
					if (heldKeys.Contains(Key.F10) == false)
					{
						if (textBoxKeyStrokes.Text.Length > 0)
						{
							textBoxKeyStrokes.Text += " + ";
						}
						heldKeys.Add(Key.F10);
						textBoxKeyStrokes.Text += "F10";
					}
				}
				// Same here as the pagedown button is handled differently..
				else if (e.Key == Key.Next)
				{
					if (heldKeys.Contains(Key.Next) == false)
					{
						if (textBoxKeyStrokes.Text.Length > 0)
						{
							textBoxKeyStrokes.Text += " + ";
						}
						heldKeys.Add(Key.Next);
						textBoxKeyStrokes.Text += "PageDown";
					}
				}
				else if (heldKeys.Contains(e.Key) == false)
				{
					if (textBoxKeyStrokes.Text.Length > 0)
					{
						textBoxKeyStrokes.Text += " + ";
					}
					heldKeys.Add(e.Key);

					//Note: Not sure why but we have to special case all the non-alphanumeric
					// keys, such as shift, ctrl, etc. and convert them to a string correctly.

					switch (e.Key)
					{
						case Key.LeftShift:
							textBoxKeyStrokes.Text += "LeftShift-Down";
							break;
						case Key.RightShift:
							textBoxKeyStrokes.Text += "RightShift-Down";
							break;
						case Key.LeftCtrl:
							// When Keyboard.Modifiers reports no modifier, nothing is written for
							// this press, although the separator and the heldKeys entry have
							// already been added.
							if (System.Windows.Input.Keyboard.Modifiers == ModifierKeys.None)
								break;
							textBoxKeyStrokes.Text += "LeftCtrl-Down";
							break;
						case Key.RightCtrl:
							textBoxKeyStrokes.Text += "RightCtrl-Down";
							break;
						case Key.LeftAlt:
						// Any Key.System press other than F10 lands here, so it is recorded as
						// LeftAlt-Down whatever the actual system key.
						case Key.System:

							// Send a left alt key up event manually, the up event
							// that follows is then ignored.

							textBoxKeyStrokes.Text += "LeftAlt-Down";
							// 164 is the Win32 virtual-key code for left Alt, and KEYEVENTF_KEYUP
							// marks a key-up. The resulting release is then skipped through ignoreAltUp,
							// so one physical Alt press yields a single LeftAlt-Down.
							NativeMethods.keybd_event(164, 0, KeyboardController.KEYEVENTF_KEYUP, 0);
							this.ignoreAltUp = true;
							break;
						case Key.RightAlt:
							textBoxKeyStrokes.Text += "RightAlt-Down";
							break;
						default:
							textBoxKeyStrokes.Text += e.Key.ToString();
							break;
					}
				}
			}
			else
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// Mirrors EditPreviewKeyDown: it removes the released key from heldKeys so it can be
		/// recorded again. It appends an "-Up" token only for Shift, Ctrl and Alt. Example: Ctrl
		/// down, A down, A up, Ctrl up gives "LeftCtrl-Down + A + LeftCtrl-Up". Unlike the key-down
		/// handler, it leaves keys unhandled when recording is off.
		/// </summary>
		private void EditPreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (textBoxProcess.IsFocused == true)
			{
				e.Handled = false;
				return;
			}

			if (txtBxDelay.IsFocused == true)
			{
				e.Handled = false;
				return;
			}

			if (recording == true)
			{
				e.Handled = true;
				
				// Set so that releasing F10, which also reports Key.System, does not write an
				// Alt-Up token.
				bool f10Key = false;
				if (e.Key == Key.System && e.SystemKey == Key.F10)
				{
					heldKeys.Remove(Key.F10);
					f10Key = true;
				}
				else if (e.Key == Key.Next)
				{
					heldKeys.Remove(Key.Next);
				}
				else
				{
					heldKeys.Remove(e.Key);
				}

				switch (e.Key)
				{
					case Key.LeftShift:
						textBoxKeyStrokes.Text += " + LeftShift-Up";
						break;
					case Key.RightShift:
						textBoxKeyStrokes.Text += " + RightShift-Up";
						break;
					case Key.LeftCtrl:
						textBoxKeyStrokes.Text += " + LeftCtrl-Up";
						break;
					case Key.RightCtrl:
						textBoxKeyStrokes.Text += " + RightCtrl-Up";
						break;
					case Key.LeftAlt:
					case Key.System:
						if (f10Key == true) break;
						// The first Alt or System release after an Alt key-down writes nothing and
						// resets the flag; a later release writes LeftAlt-Up.
						if (ignoreAltUp == false)
							textBoxKeyStrokes.Text += " + LeftAlt-Up";
						ignoreAltUp = false;
						break;
					case Key.RightAlt:
						textBoxKeyStrokes.Text += " + RightAlt-Up";
						break;
					default:
						break;
				}
			}
		}

		private void KeyStrokesChanged(object sender, TextChangedEventArgs e)
		{
			textBoxKeyStrokes.ScrollToEnd();
		}

		#endregion

		#region Properties

		/// <summary>
		/// The target process name.
		/// </summary>
		public string ProcessName
		{
			// Returned as typed, without trimming; btnOK_Click trims only to test for emptiness.
			get { return this.textBoxProcess.Text; }
			set { this.textBoxProcess.Text = value; }
		}

		/// <summary>
		/// Gets and sets the keystrokes.
		/// </summary>
		public string KeyString
		{
			get { return this.textBoxKeyStrokes.Text; }
			set { this.textBoxKeyStrokes.Text = value; }
		}

		/// <summary>
		/// Gets or sets whether the application should be launched.
		/// </summary>
		public bool LaunchApplication
		{
			// Casts the nullable IsChecked, which holds true or false here because the box is
			// never set to null.
			get { return (bool)chkBxLaunchApp.IsChecked; }
			set
			{
				// Changing IsChecked also raises the Checked/Unchecked handlers, but the explicit
				// enable and colour updates below also cover the case where the value is unchanged
				// and no event fires.
				this.chkBxLaunchApp.IsChecked = value;

				if (value ==  true)
				{
                    this.chkBxFocusApp.IsEnabled = true;
					this.textBoxProcess.IsEnabled = true;
					this.txtTargetProcessHdr.Foreground = System.Windows.Media.Brushes.Black;
				}
				else
				{
                    this.chkBxFocusApp.IsEnabled = false;
					this.textBoxProcess.IsEnabled = false;
					this.txtTargetProcessHdr.Foreground = System.Windows.SystemColors.GrayTextBrush;
				}
			}
		}

		/// <summary>
		/// Gets or sets whether the application should have focus.
		/// </summary>
		public bool FocusApplication
		{
			// Reports the box's checked state even when the box is disabled because launching is
			// off.
			get { return (bool)this.chkBxFocusApp.IsChecked; }
			set{ this.chkBxFocusApp.IsChecked = value;}
		}

		/// <summary>
		/// Gets or sets the key packet delay.
		/// </summary>
		public int KeyDelay
		{
			// Convert.ToInt32 throws FormatException on empty or non-numeric text; btnOK_Click
			// refuses an empty delay before the dialog closes.
			get { return Convert.ToInt32(this.txtBxDelay.Text); }
			set { this.txtBxDelay.Text = value.ToString(); }
		}

		#endregion

		#region Handlers/Protected Members

		/// <summary>
		/// Kept in step with the LaunchApplication setter: launching enables the focus option and
		/// the process name entry.
		/// </summary>
		private void chkBxLaunchApp_Checked(object sender, RoutedEventArgs e)
		{
            this.chkBxFocusApp.IsEnabled = true;
			this.textBoxProcess.IsEnabled = true;
			this.txtTargetProcessHdr.Foreground = System.Windows.Media.Brushes.Black;
		}

		private void chkBxLaunchApp_Unchecked(object sender, RoutedEventArgs e)
		{
            this.chkBxFocusApp.IsEnabled = false;
			this.textBoxProcess.IsEnabled = false;
			this.txtTargetProcessHdr.Foreground = System.Windows.SystemColors.GrayTextBrush;
		}

		/// <summary>
		/// Opens the process finding dialog.
		/// </summary>
		private void btnFindProcess_Click(object sender, RoutedEventArgs e)
		{
            // The process box is filled only when the finder dialog returns true; cancelling
            // leaves the current name unchanged.
            FindApplicationDialog fd = new FindApplicationDialog();

			if ((bool)fd.ShowDialog())
			{
				textBoxProcess.Text = fd.SelectedProcess;
			}
		}

		/// <summary>
		/// Toggles recording and swaps the button label and Play/Stop icon. Starting clears
		/// heldKeys so keys left over from an earlier session do not block new tokens. Starting
		/// leaves the existing keystroke text in place, so new tokens are appended to it.
		/// </summary>
		private void btnRecord_Click(object sender, RoutedEventArgs e)
		{
			if (recording == false)
			{
				heldKeys.Clear();
				recording = true;
				lblBtnRecord.Content = "_Stop Recording";
				Image img = GetPluginImage("Stop");
				recordImage.Source = img.Source;
			}
			else
			{
				recording = false;
				lblBtnRecord.Content = "_Record";
				Image img = GetPluginImage("Play");
				recordImage.Source = img.Source;
			}
		}

		private void btnClear_Click(object sender, RoutedEventArgs e)
		{
			// Clears only the text; recording state and heldKeys are left as they are.
			textBoxKeyStrokes.Text = "";
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			// A process name is required only when launching is on; a name made only of whitespace
			// counts as empty.
			if (this.chkBxLaunchApp.IsChecked == true && this.textBoxProcess.Text.Trim().Length == 0)
			{
				VectirMessageBoxes.ShowWarning("Please enter a process name.");
			}
			else if (this.txtBxDelay.Text.Length == 0)
			{
				VectirMessageBoxes.ShowWarning("Please enter a key delay.");
			}
			else
			{
                
				// Setting DialogResult ends the modal ShowDialog call with true, which the caller
				// uses to accept the values read through the properties.
				this.DialogResult = true;
				this.Close();
			}
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close();
		}

		#endregion 

		private Image GetPluginImage(String name)
		{
			// Loads the named bitmap from the Keyboard.ResourceImg resources of this assembly and
			// converts it to a WPF image source.
			System.Resources.ResourceManager mgr = new ResourceManager("Keyboard" + ".ResourceImg", Assembly.GetExecutingAssembly());

			System.Drawing.Bitmap iconBM = (System.Drawing.Bitmap)mgr.GetObject(name);
			Image retVal = new Image();
			retVal.Source = Graphics.GetWPFImageSource(iconBM);

			return retVal;
		}
	}
}
