/*
 * Builds a modal WPF dialog with a 0 to 100 slider and a live percent label. The shared OK and
 * Cancel row below is also used by other dialogs. ShowDialog turns the window's nullable result
 * into true only when OK was pressed.
 */
using System.Windows;
using System.Windows.Controls;

namespace Vectir.ControlLib.Controls
{
    /// <summary>
    /// Picks a volume level, 0 to 100 %.
    /// </summary>
    public class PresetVolumeDialog : Window
    {
        /// <summary>
        /// Snapping to ticks of 1 keeps Value a whole number, so the int cast in Volume loses
        /// nothing.
        /// </summary>
        private readonly Slider slider = new Slider { Minimum = 0, Maximum = 100, IsSnapToTickEnabled = true, TickFrequency = 1, Margin = new Thickness(10) };

        public PresetVolumeDialog()
        {
            Title = "Preset Volume";
            Width = 300;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            TextBlock level = new TextBlock { Margin = new Thickness(10, 0, 10, 0) };
            // Hooked before Volume is set to 50, so the label reads "50 %" when the window first
            // opens.
            slider.ValueChanged += (s, e) => level.Text = Volume + " %";
            StackPanel panel = new StackPanel();
            panel.Children.Add(slider);
            panel.Children.Add(level);
            panel.Children.Add(DialogButtons.Create(this));
            Content = panel;
            Volume = 50;
        }

        public int Volume
        {
            get { return (int)slider.Value; }
            // The slider keeps Value within Minimum and Maximum, so setting 150 yields 100.
            set { slider.Value = value; }
        }

        public new bool ShowDialog()
        {
            // A null result, from closing the window by the title bar, counts as false, just like
            // Cancel.
            return base.ShowDialog() == true;
        }
    }

    internal static class DialogButtons
    {
        /// <summary>OK sets the window's DialogResult to true, Cancel closes it with false.</summary>
        public static Panel Create(Window window)
        {
            Button ok = new Button { Content = "OK", Width = 75, Margin = new Thickness(5), IsDefault = true };
            // IsCancel lets Cancel or Escape close a modal window with a false result. OK sets
            // true, which also closes it.
            Button cancel = new Button { Content = "Cancel", Width = 75, Margin = new Thickness(5), IsCancel = true };
            ok.Click += (s, e) => window.DialogResult = true;
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            return buttons;
        }
    }
}
