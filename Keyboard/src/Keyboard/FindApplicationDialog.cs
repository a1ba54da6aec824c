/*
 * Builds a modal WPF picker in code that lists running applications by process name and window
 * title. A thread-pool timer asks VisibleWindowFinder to scan visible windows once at once and
 * then every second. Each reported window whose process name is not yet listed is passed to the UI
 * thread and appended by AddProcess. The processNames list and the list box rows are kept in step
 * behind one fixed header row, which lets SelectedProcess map a selected row back to a name. OK
 * stays disabled until a row is selected.
 */
namespace Keyboard
{
	using System.Runtime.CompilerServices;
	using System.Threading;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Markup;
	using System.Windows.Media;
	using System.Windows.Media.Animation;
	using System.Windows.Media.Effects;
	using Vectir.ControlLib.Controls;


	public class FindApplicationDialog : Vectir.ControlLib.Controls.VectirWindow
	{
		private System.Windows.Controls.Button btnOk;
		private System.Windows.Controls.Button btnCancel;
		private System.Windows.Controls.ListBox listBoxApplications;
		private System.Windows.Controls.StackPanel stackListBxTitle;
		private System.Windows.Controls.TextBox textBxWindowName;
		private System.Windows.Controls.TextBox textBxProcessName;

		/// <summary>
		/// Names already shown, in list order; entry i belongs to list box row i+1 because row 0 is
		/// the header. Also used to skip duplicates, so only the first window seen for each process
		/// name is listed.
		/// </summary>
		private System.Collections.Generic.List<string> processNames;

		private VisibleWindowFinder visibleWindowFinder;
		/// <summary>
		/// Created once so every timer tick passes the same delegate to FindVisibleWindows.
		/// </summary>
		private global::VisibleWindowFinder.VisibleWindowFoundDelegate visibleWindowFoundDelegate;
		/// <summary>
		/// Its callback runs on a thread-pool thread, not the UI thread, so changes to the list box
		/// must go through the Dispatcher.
		/// </summary>
		private System.Threading.Timer refreshTimer;

		/// <summary>
		/// Wraps AddProcess so OnVisibleWindowFound can hand it to Dispatcher.Invoke.
		/// </summary>
		private FindApplicationDialog.UpdateUIDelegate updateUIDelegate;

		public FindApplicationDialog()
		{
			InitComponent();
		}

		private void InitComponent()
		{
			this.Title = "Find Application Process";
			this.Width = 500;
			this.Height = 400;
			this.ShowInTaskbar = false;
			this.ResizeMode = System.Windows.ResizeMode.NoResize;

			System.Windows.Controls.Grid mainGrid = new System.Windows.Controls.Grid();
			this.Content = mainGrid;
			mainGrid.Margin = new System.Windows.Thickness(10.0);

			// Four rows from top to bottom: an 8-pixel spacer, 40 pixels for the instruction text,
			// a star row that takes the remaining height for the list, and 40 pixels for the
			// buttons.
			global::System.Windows.Controls.RowDefinition rowDef;
			rowDef = new System.Windows.Controls.RowDefinition();
			rowDef.Height = new System.Windows.GridLength(8.0);
			mainGrid.RowDefinitions.Add(rowDef);

			rowDef = new System.Windows.Controls.RowDefinition();
			rowDef.Height = new System.Windows.GridLength(40);
			mainGrid.RowDefinitions.Add(rowDef);

			rowDef = new System.Windows.Controls.RowDefinition();
			mainGrid.RowDefinitions.Add(rowDef);

			rowDef = new System.Windows.Controls.RowDefinition();
			rowDef.Height = new System.Windows.GridLength(40);
			mainGrid.RowDefinitions.Add(rowDef);


			//Instruction label
			System.Windows.Controls.TextBlock info = new System.Windows.Controls.TextBlock();
			info.Text = "Select the application you wish to control. It must be running before it will show up.";
			info.TextWrapping = System.Windows.TextWrapping.Wrap;
			info.Margin = new System.Windows.Thickness(8.0, 0, 0, 0);
			info.IsEnabled = false;
			info.Foreground = Brushes.Black;
           
			mainGrid.Children.Add(info);
			System.Windows.Controls.Grid.SetRow(info, 1);

			//Listbox of processes
			listBoxApplications = new System.Windows.Controls.ListBox();
			listBoxApplications.Width = 460;
			// NaN means automatic height, so the list fills the star row.
			listBoxApplications.Height = double.NaN;
			listBoxApplications.Padding = new System.Windows.Thickness(0);
			listBoxApplications.Margin = new System.Windows.Thickness(0);
			listBoxApplications.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(OnListBoxSelectionChanged);
			mainGrid.Children.Add(listBoxApplications);
			System.Windows.Controls.Grid.SetRow(listBoxApplications, 2);
		
			//process listbox title
			textBxProcessName = new System.Windows.Controls.TextBox();
			textBxProcessName.IsEnabled = false;
			textBxProcessName.Text = "Process Name";
			textBxProcessName.Foreground = Brushes.Black;
			textBxProcessName.Width = 160;
			textBxProcessName.FontWeight = System.Windows.FontWeights.Bold;
			textBxProcessName.BorderBrush = System.Windows.Media.Brushes.Gray;
			textBxProcessName.BorderThickness = new System.Windows.Thickness(1);

			textBxWindowName = new System.Windows.Controls.TextBox();
			textBxWindowName.IsEnabled = false;
			textBxWindowName.Text = "Application Window Title";
			textBxWindowName.Foreground = Brushes.Black;
			// The -1 left margin shifts this box onto the 1-pixel right border of the process
			// header so the two borders draw as one line.
			textBxWindowName.Margin = new System.Windows.Thickness(-1, 0, 0, 0);
			textBxWindowName.Width = 301;
			textBxWindowName.FontWeight = System.Windows.FontWeights.Bold;
			textBxWindowName.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
			textBxWindowName.BorderBrush = System.Windows.Media.Brushes.Gray;
			textBxWindowName.BorderThickness = new System.Windows.Thickness(1);
		

			stackListBxTitle = new System.Windows.Controls.StackPanel();
			stackListBxTitle.Orientation = System.Windows.Controls.Orientation.Horizontal;
			stackListBxTitle.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			stackListBxTitle.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			stackListBxTitle.Children.Add(textBxProcessName);
			stackListBxTitle.Children.Add(textBxWindowName);
			stackListBxTitle.Margin = new System.Windows.Thickness(0);
			
			// The column titles sit in the list itself as item 0 and are disabled so they cannot
			// be selected; SelectedProcess relies on this row being first and on every later row
			// coming from AddProcess.
			System.Windows.Controls.ListBoxItem lbi = new System.Windows.Controls.ListBoxItem();
			lbi.Content = stackListBxTitle;
			lbi.Margin = new System.Windows.Thickness(-5, -5, -5, 0);
			lbi.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
			lbi.Padding = new System.Windows.Thickness(0);
			lbi.IsEnabled = false;
			listBoxApplications.Items.Add(lbi);


			//Bottom bar with OK and cancel buttons
			btnOk = new System.Windows.Controls.Button();
			// The underscore marks the access key, so Alt+O presses OK and Alt+C presses Cancel.
			btnOk.Content = "_OK";
			btnOk.Width = 80;
			btnOk.Margin = new System.Windows.Thickness(2);
			btnOk.Click += new System.Windows.RoutedEventHandler(btnOK_Click);

			btnCancel = new System.Windows.Controls.Button();
			btnCancel.Content = "_Cancel";
			btnCancel.Width = 80;
			btnCancel.Margin = new System.Windows.Thickness(2, 2, 8, 2);
			btnCancel.Click += new System.Windows.RoutedEventHandler(btnCancel_Click);

			System.Windows.Controls.StackPanel buttonPanel = new System.Windows.Controls.StackPanel();
			buttonPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
			buttonPanel.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			buttonPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
			buttonPanel.Children.Add(btnOk);
			buttonPanel.Children.Add(btnCancel);

			mainGrid.Children.Add(buttonPanel);
			System.Windows.Controls.Grid.SetRow(buttonPanel, 3);

			updateUIDelegate = new FindApplicationDialog.UpdateUIDelegate(AddProcess);

			processNames = new System.Collections.Generic.List<string>();

			visibleWindowFinder = new VisibleWindowFinder();
			visibleWindowFoundDelegate = new VisibleWindowFinder.VisibleWindowFoundDelegate(OnVisibleWindowFound);
			// Due time 0 starts the first scan at once, and the period of 1000 ms repeats it, so
			// windows opened while the dialog is up appear within about a second.
			refreshTimer = new System.Threading.Timer(RefreshTmrTick, null, 0, 1000);
			// The scans stop when the dialog closes, whichever way it is closed.
			this.Closed += delegate { refreshTimer.Dispose(); };
			// OK starts disabled so the dialog cannot be accepted before a row is chosen;
			// OnListBoxSelectionChanged turns it on.
			btnOk.IsEnabled = false;
		}

		private void OnListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Any selection change enables OK and nothing disables it again; SelectedProcess still
			// returns an empty string when no application row is selected.
			btnOk.IsEnabled = true;
		}

		private void btnOK_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// ShowDialog returns this true value to the caller, which then reads SelectedProcess.
			this.DialogResult = true;
			this.Close();
		}
		 
        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close();
		}

		/// <summary>
		/// SelectedProcess
		/// </summary>
		public string SelectedProcess
		{
			get
			{
                // SelectedIndex is -1 with no selection, and both that and the header's index 0
                // fall through to the empty string. Rows run one ahead of processNames, so
                // selecting the third row (index 2) returns processNames[1].
                int index = listBoxApplications.SelectedIndex;
                if (index > 0 && processNames.Count > 0)
                {
                    return processNames[index - 1];
                }
                return "";
			}
		}

		public void RefreshTmrTick(object state)
		{
			// Runs on the timer thread; the finder reports each visible window through
			// OnVisibleWindowFound.
			visibleWindowFinder.FindVisibleWindows(visibleWindowFoundDelegate);
		}

		public void OnVisibleWindowFound(string processName, string windowName, System.Int32 hwnd)
		{
			// The duplicate check runs here on the timer thread before any UI call, so an already
			// listed process costs no Dispatcher call, and a second window of the same process is
			// never shown.
			if (processNames.Contains(processName) == false)
			{
				object[] param = new object[] {windowName};
				
				// Invoke blocks the timer thread until AddProcess has run on the UI thread; the
				// one-element array supplies windowName as the argument after processName.
				this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, updateUIDelegate, processName, param);
			}
		}

		public void AddProcess(string processName, string windowName)
		{
			// Adding the name at the same time as its row keeps processNames and the list rows
			// aligned for SelectedProcess.
			processNames.Add(processName);

			System.Windows.Controls.StackPanel stackPanel = new System.Windows.Controls.StackPanel();
			stackPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
			stackPanel.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			stackPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			System.Windows.Controls.TextBlock processNameBlock = new System.Windows.Controls.TextBlock();
			processNameBlock.Text = processName;
			processNameBlock.Width = 160;
			System.Windows.Controls.TextBlock windowNameBlock = new System.Windows.Controls.TextBlock();
			windowNameBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
			windowNameBlock.Text = windowName;
			// Widths of 160 and 290 roughly match the header boxes (160 and 301) so values line up
			// under their titles.
			windowNameBlock.Width = 290;
			stackPanel.Children.Add(processNameBlock);
			stackPanel.Children.Add(windowNameBlock);
			stackPanel.Margin = new System.Windows.Thickness(0);

			System.Windows.Controls.ListBoxItem lbi = new System.Windows.Controls.ListBoxItem();
			lbi.Content = stackPanel;
			lbi.Margin = new System.Windows.Thickness(0);
			lbi.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
			lbi.Padding = new System.Windows.Thickness(0);
			lbi.Background = Brushes.Red;
			listBoxApplications.Items.Add(lbi);
		}

		/// <summary>
		/// Its signature must match AddProcess, the method it wraps for the Dispatcher.
		/// </summary>
		public delegate void UpdateUIDelegate(string processName, string windowName);
	}
}
