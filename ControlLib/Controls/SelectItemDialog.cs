/*
 * Builds a modal WPF dialog that lists the given strings under an optional message. The chosen
 * item is returned through SelectedItem, and double-clicking an item accepts it like OK.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Vectir.ControlLib.Controls
{
    /// <summary>
    /// Picks one item of a list.
    /// </summary>
    public class SelectItemDialog : Window
    {
        private readonly TextBlock message = new TextBlock { Margin = new Thickness(10), TextWrapping = TextWrapping.Wrap };
        private readonly ListBox list = new ListBox { Height = 200, Margin = new Thickness(10, 0, 10, 0) };

        public SelectItemDialog(List<string> items)
        {
            Width = 320;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            list.ItemsSource = items;
            // A double-click with nothing selected does not close the dialog.
            list.MouseDoubleClick += (s, e) => { if (list.SelectedItem != null) DialogResult = true; };
            StackPanel panel = new StackPanel();
            panel.Children.Add(message);
            panel.Children.Add(list);
            panel.Children.Add(DialogButtons.Create(this));
            Content = panel;
        }

        public string Message
        {
            set { message.Text = value; }
        }

        public string SelectedItem
        {
            get { return (string)list.SelectedItem; }
            // A value not in the list leaves nothing selected, and the getter then returns null.
            set { list.SelectedItem = value; }
        }
    }
}
