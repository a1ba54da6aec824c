/*
 * Restricts a WPF text box to digits. Typed text is rejected unless every character is a digit,
 * the Space key is blocked at key-down, and pasting is cancelled outright.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Vectir.ControlLib.Controls
{
    /// <summary>
    /// A text box whose text holds digits only.
    /// </summary>
    public class NumberOnlyTextBox : TextBox
    {
        public NumberOnlyTextBox()
        {
            DataObject.AddPastingHandler(this, (s, e) => e.CancelCommand());
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // char.IsDigit accepts any Unicode decimal digit, not only 0 to 9.
            e.Handled = !e.Text.All(char.IsDigit);
            base.OnPreviewTextInput(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            e.Handled = e.Key == Key.Space;
            base.OnPreviewKeyDown(e);
        }
    }
}
