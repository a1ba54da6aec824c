/*
 * Builds, entirely in code, a fixed-size dialog that asks for a process name and its arguments.
 * InitComponent lays out labels, two text boxes and an OK/Cancel pair in a grid. A caller can
 * preset the Process and Arguments properties, show the dialog and then read the trimmed text
 * back. OK only closes the dialog with a true result once a non-blank process name is entered,
 * while Cancel closes it with a false result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Vectir.ControlLib.Controls;

namespace WindowsControl
{
	public class CommandLineDialog : VectirWindow
	{
		/// <summary>
		/// These fields stay null until InitComponent runs, so the properties and click handlers
		/// rely on the constructor having built the controls first.
		/// </summary>
		private Button btnOk;
		private Button btnCancel;
		private TextBox textBoxProcess;
		private TextBox textBoxArguments;
		
		/// <summary>
		/// InitComponent must run here, because setting Process or Arguments before the text boxes
		/// exist would dereference null fields.
		/// </summary>
		public CommandLineDialog() { InitComponent(); }

		private void InitComponent()
		{
			Title = "Command Line Setup";

			Width = 430;
			Height = 270;

			ResizeMode = ResizeMode.NoResize;

			Grid grid = new Grid();
			Content = grid;
				grid.Margin = new Thickness(10);
					// Rows 0 to 5 hold, in order, the process label, its hint, the process box,
					// the arguments label, its hint and the arguments box, with fixed heights
					// totalling 180 pixels.
					grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(35) });
					grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(20) });
					grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(35) });
					grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(35) });
					grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(20) });
					grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(35) });
					// A RowDefinition with no height defaults to one star, so this last row takes
					// whatever height is left, and the buttons sit at its bottom.
					grid.RowDefinitions.Add(new RowDefinition() );
				btnOk = new Button();
				// The underscore makes O the access key, so Alt+O triggers OK, just as C does for
				// Cancel.
				btnOk.Content = "_OK";
				btnOk.Width = 80;
				btnOk.Height = 23;
				btnOk.Margin = new Thickness(2);
				btnOk.Click += new RoutedEventHandler(btnOK_Click);
					btnCancel = new Button();
					btnCancel.Content = "_Cancel";
					btnCancel.Width = 80;
					btnCancel.Height = 23;
					// The extra 10 pixels on the right keep Cancel off the grid's right edge, and
					// its zero top and bottom margins differ from OK's uniform 2.
					btnCancel.Margin = new Thickness(2,0,10,0);
					btnCancel.Click += new RoutedEventHandler(btnCancel_Click);
					TextBlock textBlockTitleProc = new TextBlock();
					textBlockTitleProc.FontSize = 12;
					textBlockTitleProc.FontWeight = FontWeights.Bold;
					textBlockTitleProc.VerticalAlignment = VerticalAlignment.Center;
					textBlockTitleProc.HorizontalAlignment = HorizontalAlignment.Left;
					textBlockTitleProc.Margin = new Thickness(8,0,4,0);
					textBlockTitleProc.Text = "Process";
					grid.Children.Add(textBlockTitleProc);
					Grid.SetRow(textBlockTitleProc,0);
					TextBlock textBlockProcessRef = new TextBlock();
					textBlockProcessRef.FontSize = 12;
					textBlockProcessRef.FontWeight = FontWeights.Normal;
					textBlockProcessRef.VerticalAlignment = VerticalAlignment.Center;
					textBlockProcessRef.HorizontalAlignment = HorizontalAlignment.Left;
					textBlockProcessRef.Margin = new Thickness(16,0,4,0);
					textBlockProcessRef.Text = "(i.e. wmplayer)";
					grid.Children.Add(textBlockProcessRef);
					Grid.SetRow(textBlockProcessRef,1);
						textBoxProcess = new TextBox();
						// 380 pixels of width plus the 16 pixel left margin is 396, which fits the
						// 430 pixel window after the grid's 10 pixel margins on each side.
						textBoxProcess.Width = 380;
						textBoxProcess.Margin = new Thickness(16,0,0,0);
						textBoxProcess.VerticalAlignment = VerticalAlignment.Center;
						textBoxProcess.HorizontalAlignment = HorizontalAlignment.Left;
						// MaxLength only limits what the user types, so text assigned through the
						// Process setter can be longer.
						textBoxProcess.MaxLength = 150;
						grid.Children.Add(textBoxProcess);
						Grid.SetRow(textBoxProcess,2);
					TextBlock textBlockTitleArgs = new TextBlock();
					textBlockTitleArgs.FontSize = 12;
					textBlockTitleArgs.FontWeight = FontWeights.Bold;
					textBlockTitleArgs.VerticalAlignment = VerticalAlignment.Center;
					textBlockTitleArgs.HorizontalAlignment = HorizontalAlignment.Left;
					textBlockTitleArgs.Margin = new Thickness(8,0,4,0);
					textBlockTitleArgs.Text = "Arguments";
					grid.Children.Add(textBlockTitleArgs);
					Grid.SetRow(textBlockTitleArgs,3);
					TextBlock textBlockArgsRef = new TextBlock();
					textBlockArgsRef.FontSize = 12;
					textBlockArgsRef.FontWeight = FontWeights.Normal;
					textBlockArgsRef.VerticalAlignment = VerticalAlignment.Center;
					textBlockArgsRef.HorizontalAlignment = HorizontalAlignment.Left;
					textBlockArgsRef.Margin = new Thickness(16,0,4,0);
					textBlockArgsRef.Text = "(i.e. \"C:\\MP3\\song.mp3\")";
					grid.Children.Add(textBlockArgsRef);
					Grid.SetRow(textBlockArgsRef,4);
						textBoxArguments = new TextBox();
						textBoxArguments.Width = 380;
						textBoxArguments.Margin = new Thickness(16,0,0,0);
						textBoxArguments.VerticalAlignment = VerticalAlignment.Center;
						textBoxArguments.HorizontalAlignment = HorizontalAlignment.Left;
						textBoxArguments.MaxLength = 150;
						grid.Children.Add(textBoxArguments);
						Grid.SetRow(textBoxArguments,5);
					StackPanel stackPanel = new StackPanel();
					stackPanel.Orientation = Orientation.Horizontal;
					stackPanel.VerticalAlignment = VerticalAlignment.Bottom;
					stackPanel.HorizontalAlignment = HorizontalAlignment.Right;
					stackPanel.Children.Add(btnOk);
					stackPanel.Children.Add(btnCancel);
					grid.Children.Add(stackPanel);
					Grid.SetRow(stackPanel,6);
		}
		
		/// <summary>
		/// The getter trims, so "  wmplayer " reads back as "wmplayer" and input of only spaces
		/// reads back as empty. The setter stores the value as given.
		/// </summary>
		public string Process
		{
			get { return textBoxProcess.Text.Trim(); }
			set { textBoxProcess.Text = value; }
		}

		public string Arguments
		{
			get { return textBoxArguments.Text.Trim(); }
			set { textBoxArguments.Text = value; }
		}

		private void btnOK_Click(object sender,RoutedEventArgs e)
		{
			// The check uses the trimmed value, so a name made only of spaces is rejected and the
			// warning leaves the dialog open for correction.
			if (Process.Length == 0)
			{
				VectirMessageBoxes.ShowWarning("Please enter a process name.");
			}
			else
			{
				// A true DialogResult tells the code that opened the dialog that Process and
				// Arguments hold accepted values. Arguments may still be empty.
				DialogResult = true;
				Close();
			}
		}

		private void btnCancel_Click(object sender,RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}
	}
}
