/*
 * Shows standard WPF message boxes that all share one caption. The warning and error boxes offer
 * only OK. The OK/Cancel and Yes/No warnings return the button the user chose.
 */
using System.Windows;

namespace Vectir.ControlLib.Controls
{
    public static class VectirMessageBoxes
    {
        private const string Caption = "Vectir";

        public static void ShowWarning(string message)
        {
            MessageBox.Show(message, Caption, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static void ShowError(string message)
        {
            MessageBox.Show(message, Caption, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static MessageBoxResult ShowWarningOkCancel(string message)
        {
            return MessageBox.Show(message, Caption, MessageBoxButton.OKCancel, MessageBoxImage.Warning);
        }

        public static MessageBoxResult ShowWarningYesNo(string message)
        {
            return MessageBox.Show(message, Caption, MessageBoxButton.YesNo, MessageBoxImage.Warning);
        }
    }
}
