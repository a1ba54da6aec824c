using System.Windows;

namespace Vectir.ControlLib.Controls
{
    /// <summary>
    /// The base window of every dialog the plugins show.
    /// </summary>
    public class VectirWindow : Window
    {
        public VectirWindow()
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ShowInTaskbar = false;
        }
    }
}
