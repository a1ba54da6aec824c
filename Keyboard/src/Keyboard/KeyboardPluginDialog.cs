/*
 * Fills in the keyboard plugin's information dialog, which is built on PluginDialog: the
 * constructor sets the title, name, version, build date, developer, image and link. It then wires
 * the base dialog's OK and Cancel events to handlers that set DialogResult and close the window.
 */
using System;
using System.Windows;
using Vectir.ControlLib.Controls;
using System.Windows.Controls;

namespace Keyboard
{
    public class KeyboardPluginDialog : PluginDialog
    {
        public KeyboardPluginDialog()
        {
            this.Title = "Keyboard Plugin";
            this.PluginName = "Keyboard Plugin";
            
            //Have to convert Version into string
            System.Version Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            this.PluginVersion = Version.Major + "." + Version.Minor + "." + Version.Build;
            // The date comes from the assembly file's last write time, so copying or touching the
            // file changes it.
            this.BuildDate = System.IO.File.GetLastWriteTime(System.Reflection.Assembly.GetExecutingAssembly().Location);
            this.DeveloperName = "Zenrimex Technology";
            this.PluginImage = GetPluginImage();

            System.Windows.Documents.Hyperlink Link = new System.Windows.Documents.Hyperlink(new System.Windows.Documents.Run("www.plugin-vendor.example"));
            Link.NavigateUri = new Uri("http://www.plugin-vendor.example");
            this.Link = Link;
            // Only OK and Cancel have handlers, so Apply is hidden.
            ShowApplyButton = false;

            this.OkButtonClicked += new RoutedEventHandler(btnOK_Click);
            this.CancelButtonClicked += new RoutedEventHandler(btnCancel_Click);
        }

        private void btnOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // A true result lets the caller of ShowDialog tell OK from Cancel.
            DialogResult = true;
            base.Close();
        }

        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = false;
            base.Close();
        }

        System.Drawing.Bitmap GetPluginImage()
        {
            System.Resources.ResourceManager manager = new System.Resources.ResourceManager("Keyboard.ResourceImg", System.Reflection.Assembly.GetExecutingAssembly());
            // The result is null if the resource is absent, and the cast throws if the object is
            // not a Bitmap.
            return (System.Drawing.Bitmap)manager.GetObject("icon-48x48");
        }
    }
}
