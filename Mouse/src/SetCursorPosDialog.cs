/*
 * Builds, in code rather than markup, a small fixed-size dialog where the user types X and Y
 * cursor coordinates and confirms with OK or Cancel. Both text boxes share one key filter that
 * lets through unmodified digits, a minus typed into an empty box, and editing or navigation keys.
 * OK re-checks both boxes as integers between -9999 and 9999, shows a warning and stays open on
 * failure, and only on success sets DialogResult to true and closes. Callers preset and read the
 * coordinates through XLocation and YLocation, which store nothing themselves and go straight to
 * the text boxes.
 */
using System.Windows.Controls;

using System.Windows;

using System.Windows.Markup;

using Vectir.ControlLib.Controls;



namespace Mouse
{
	public enum CursorDirection { Left, Right, Up, Down, Unknown };



	// ----------------------------------------------------------------------------------------------------------------

	/// <summary>

	/// Dialog for specifying the position of the mouse/cursor.

	/// </summary>

	// ----------------------------------------------------------------------------------------------------------------

	public class SetCursorPosDialog : VectirWindow

	{

		#region "Construction"

		// ------------------------------------------------------------------------------------------------------------

		/// <summary>

		/// Constructor.

		/// </summary>

		// ------------------------------------------------------------------------------------------------------------

		public SetCursorPosDialog() : base()

		{

			// Must run before XLocation or YLocation is touched, because the text box fields they
			// read are created only here.
			InitComponent();

		}

		private void InitComponent()

		{

			this.Title = "Select Cursor Position";



			// Size is fixed and resizing is disabled, so the fixed row heights below and the width
			// of the wrapped note depend on these numbers.
			this.Width = 240;

			this.Height = 180;



			this.ResizeMode = ResizeMode.NoResize;



			Grid mainGrid = new Grid();

			this.Content = mainGrid;



			mainGrid.Margin = new Thickness(10);



			// Rows hold, in order, the heading (35), the X/Y entry line (35) and the note (30);
			// the fourth row has no height set, so it takes the remaining star-sized space for the
			// buttons.
			mainGrid.RowDefinitions.Add( new RowDefinition() { Height = new GridLength(35) } );

			mainGrid.RowDefinitions.Add( new RowDefinition() { Height = new GridLength(35) } );

			mainGrid.RowDefinitions.Add( new RowDefinition() { Height = new GridLength(30) } );

			mainGrid.RowDefinitions.Add( new RowDefinition() );



			// ----

			btnOk = new Button();

			// The underscore makes O an access key, so Alt+O presses OK; "_Cancel" does the same
			// with C.
			btnOk.Content = "_OK";

			btnOk.Width = 80;

			btnOk.Margin = new Thickness(2);

			btnOk.Click += btnOK_Click;



			// ----

			btnCancel = new Button();

			btnCancel.Content = "_Cancel";

			btnCancel.Width = 80;

			btnCancel.Margin = new Thickness(2);

			btnCancel.Click += btnCancel_Click;



			// ----

			TextBlock cursorPosLabel = new TextBlock();



			cursorPosLabel.FontSize = 12;

			cursorPosLabel.FontWeight = FontWeights.Bold;

			cursorPosLabel.VerticalAlignment = VerticalAlignment.Center;

			cursorPosLabel.HorizontalAlignment = HorizontalAlignment.Left;



			cursorPosLabel.Margin = new Thickness(0);



			cursorPosLabel.Text = "Cursor Position";



			mainGrid.Children.Add(cursorPosLabel);

			Grid.SetRow( cursorPosLabel, 0 );



			// ----

			TextBlock xPositionMessage = new TextBlock();

			xPositionMessage.FontSize = 12;

			xPositionMessage.FontWeight = FontWeights.Normal;

			xPositionMessage.VerticalAlignment = VerticalAlignment.Center;

			xPositionMessage.HorizontalAlignment = HorizontalAlignment.Left;

			xPositionMessage.Margin = new Thickness(0, 0, 4, 0);

			xPositionMessage.Text = "X:";



			textBoxXPos = new TextBox();

			textBoxXPos.Width = 40;

			textBoxXPos.VerticalAlignment = VerticalAlignment.Center;

			textBoxXPos.HorizontalAlignment = HorizontalAlignment.Left;

			textBoxXPos.PreviewKeyDown += new System.Windows.Input.KeyEventHandler( NumericEditPreviewKeyDown );

			// MaxLength only limits typing, so "-99999" still fits in six characters and is caught
			// later by the range check in btnOK_Click.
			textBoxXPos.MaxLength = 6;



			TextBlock yPositionMessage = new TextBlock();

			yPositionMessage.FontSize = 12;

			yPositionMessage.FontWeight = FontWeights.Normal;

			yPositionMessage.VerticalAlignment = VerticalAlignment.Center;

			yPositionMessage.HorizontalAlignment = HorizontalAlignment.Left;

			yPositionMessage.Margin = new Thickness(8, 0, 4, 0);

			yPositionMessage.Text = "Y:";



			textBoxYPos = new TextBox();

			textBoxYPos.Width = 40;

			textBoxYPos.VerticalAlignment = VerticalAlignment.Center;

			textBoxYPos.HorizontalAlignment = HorizontalAlignment.Left;

			textBoxYPos.PreviewKeyDown += new System.Windows.Input.KeyEventHandler( NumericEditPreviewKeyDown );

			textBoxYPos.MaxLength = 6;



			StackPanel locationStackPanel = new StackPanel();

			locationStackPanel.Orientation = Orientation.Horizontal;

			locationStackPanel.VerticalAlignment = VerticalAlignment.Center;

			locationStackPanel.HorizontalAlignment = HorizontalAlignment.Center;

			locationStackPanel.Children.Add( xPositionMessage );

			locationStackPanel.Children.Add( textBoxXPos );

			locationStackPanel.Children.Add( yPositionMessage );

			locationStackPanel.Children.Add( textBoxYPos );



			mainGrid.Children.Add( locationStackPanel );

			Grid.SetRow( locationStackPanel, 1 );



			// ----

			TextBlock monitorMessage = new TextBlock();

			monitorMessage.FontSize = 11;

			monitorMessage.FontWeight = FontWeights.Normal;

			monitorMessage.VerticalAlignment = VerticalAlignment.Center;

			monitorMessage.HorizontalAlignment = HorizontalAlignment.Left;

			monitorMessage.Margin = new Thickness(0);

			monitorMessage.TextWrapping = TextWrapping.Wrap;

			monitorMessage.Text = "(Coordinates are relative to the upper left hand corner of the primary monitor.)";



			mainGrid.Children.Add( monitorMessage );

			Grid.SetRow( monitorMessage, 2 );



			// ----

			StackPanel buttonStack = new StackPanel();

			buttonStack.Orientation = Orientation.Horizontal;

			buttonStack.VerticalAlignment = VerticalAlignment.Bottom;

			buttonStack.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;

			buttonStack.Children.Add( btnOk );

			buttonStack.Children.Add( btnCancel );



			mainGrid.Children.Add( buttonStack );

			Grid.SetRow( buttonStack, 3 );

		}

		#endregion



		#region "Properties"

		// ------------------------------------------------------------------------------------------------------------

		/// <summary>

		/// Current horrizontal location of the mouse..

		/// </summary>

		// ------------------------------------------------------------------------------------------------------------

		public int XLocation

		{

			// int.Parse throws on empty or non-numeric text and does no range check, so read this
			// only after the dialog has returned true from OK.
			get { return int.Parse( textBoxXPos.Text); }

			// The setter bypasses the key filter and MaxLength, so any int value is shown as typed
			// by ToString.
			set { textBoxXPos.Text = value.ToString(); }

		}



		// ------------------------------------------------------------------------------------------------------------

		/// <summary>

		/// Current vertical location of the mouse..

		/// </summary>

		// ------------------------------------------------------------------------------------------------------------

		public int YLocation

		{

			get { return int.Parse( textBoxYPos.Text ); }

			set { textBoxYPos.Text = value.ToString(); }

		}

		#endregion



		#region "Events"

		// ------------------------------------------------------------------------------------------------------------

		/// <summary>

		/// Event handler for filtering for valid numeric text entries.

		/// </summary>

		// ------------------------------------------------------------------------------------------------------------

		private void NumericEditPreviewKeyDown( object sender, System.Windows.Input.KeyEventArgs e )

		{

			// Digit keys pass through only with no modifier held; with Shift, Ctrl or Alt they are
			// swallowed, so Shift+1 cannot insert '!'.
			if(((e.Key >= System.Windows.Input.Key.NumPad0) && (e.Key <= System.Windows.Input.Key.NumPad9)) ||

				((e.Key >= System.Windows.Input.Key.D0) && (e.Key <= System.Windows.Input.Key.D9)))

			{

				//	0-9 on the keyboard, allow it.

				// We only want digit keys not specials (shift, ctrl, !, @, #, etc. ) which are modified	

				// alphanumerics. If any of these keys are found, mark as invalid input.

				if(System.Windows.Input.Keyboard.Modifiers != System.Windows.Input.ModifierKeys.None)

				{

					e.Handled = true;

				}

			}

			///Maybe they want to type in a minus?

			else if((e.Key == System.Windows.Input.Key.Subtract) || (e.Key == System.Windows.Input.Key.OemMinus))

			{

				// A minus is accepted only when the box is empty, which means it can only be the
				// first character, and a second minus is rejected because the box then holds text.
				bool existing = false;



				/// Allow a minus only while the box is still empty

				TextBox input = (TextBox)sender;

				if(input != null)

				{

					if(input.Text.Length > 0)

					{

						existing = true;

					}

				}



				/// Insert it only once

				e.Handled = existing;

			}



			// check for naviagation keys.

			else if((System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None  ||

				System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Shift) &&

				(e.Key == System.Windows.Input.Key.Back ||

				e.Key == System.Windows.Input.Key.Delete ||

				e.Key == System.Windows.Input.Key.Insert ||

				e.Key == System.Windows.Input.Key.Down ||

				e.Key == System.Windows.Input.Key.Left ||

				e.Key == System.Windows.Input.Key.Right ||

				e.Key == System.Windows.Input.Key.Up ||

				e.Key == System.Windows.Input.Key.Tab ||

				e.Key == System.Windows.Input.Key.Next ||

				e.Key == System.Windows.Input.Key.Prior ||

				e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Enter ||

				e.Key == System.Windows.Input.Key.Escape ||

				e.Key == System.Windows.Input.Key.Home ||

				e.Key == System.Windows.Input.Key.End ||

				((e.Key >= System.Windows.Input.Key.NumPad0) && (e.Key <= System.Windows.Input.Key.NumPad9)) ||

				((e.Key >= System.Windows.Input.Key.D0) && (e.Key <= System.Windows.Input.Key.D9))))

			{

				// NOP...

			}

			else

			{

				/// Everything else gets set as invalid.

				e.Handled = (e.Key == System.Windows.Input.Key.None) || 

					(System.Windows.Input.Keyboard.Modifiers != System.Windows.Input.ModifierKeys.None) ||

					(e.Key < System.Windows.Input.Key.NumPad0) || (e.Key > System.Windows.Input.Key.NumPad9) &&

					(e.Key < System.Windows.Input.Key.D0) || (e.Key > System.Windows.Input.Key.D9);

			}

		}



		// ------------------------------------------------------------------------------------------------------------

		/// <summary>

		/// Accept current values and close modal dialog.

		/// </summary>

		// ------------------------------------------------------------------------------------------------------------

		private void btnOK_Click( object sender, System.Windows.RoutedEventArgs e )

		{

			// The key filter does not catch text arriving by other routes, such as a context-menu
			// paste, so both boxes are parsed again here before the dialog can close.
			bool valid = false;

			int pos;



			// X is checked first, and if it fails only the X warning appears and Y is not looked
			// at; for example X "12" with Y empty gives the Y warning, and X "-" fails TryParse
			// and gives the X warning.
			if(textBoxXPos.Text.Length > 0 && int.TryParse(textBoxXPos.Text, out pos) && pos <= 9999 && pos >= -9999)

			{

				if(textBoxYPos.Text.Length > 0)

				{

					// The same local pos is reused for the Y parse; neither parsed value is kept,
					// because the properties parse the text again when the caller reads them.
					if(int.TryParse(textBoxYPos.Text, out pos) && pos <= 9999 && pos >= -9999)

					{

						valid = true;

					}

				}

				if(!valid)

				{

					VectirMessageBoxes.ShowWarning("Please enter a Y location between 9999 and -9999");

				}

			}

			else

			{

				VectirMessageBoxes.ShowWarning("Please enter an X location between 9999 and -9999");

			}

			if(valid)

			{

				// DialogResult can be set only on a window shown with ShowDialog, so this dialog
				// has to be opened modally.
				DialogResult = true;

				this.Close();

			}

		}



		// ------------------------------------------------------------------------------------------------------------

		/// <summary>

		/// Close modal dialog..

		/// </summary>

		// ------------------------------------------------------------------------------------------------------------

		private void btnCancel_Click( object sender, System.Windows.RoutedEventArgs e )

		{

			// Nothing is validated on Cancel, so the text boxes may hold text that XLocation and
			// YLocation cannot parse.
			DialogResult = false;

			this.Close();

		}

		#endregion



		#region "Data"

		/// <summary>
		/// Created in InitComponent; the two text boxes are the only storage for the coordinates.
		/// </summary>
		private Button btnOk;

		private Button btnCancel;

		private TextBox textBoxXPos;

		private TextBox textBoxYPos;

		#endregion

	}

}
