using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Drawing;
using System.Resources;
using System.Reflection;
using System.IO;
using Vectir.ControlLib.Controls;
using EvriNo;

namespace WindowsControl
{
    /// <summary>
    /// A normal plugin dialog, which follows structure set out by the Vectir plugin framework.
    /// </summary>
    public class WinControlDialog : PluginDialog
    {
        public EvriNo.GetSettingDelegate getSettingDelegate;
        public SaveDialogSettingDelegate saveSettingDelegate;


        public delegate void SaveDialogSettingDelegate(string key, string value);

        public WinControlDialog( GetSettingDelegate getSettingDlgt, SaveDialogSettingDelegate saveSettingDlgt )
        {
            this.getSettingDelegate = getSettingDlgt;                                                    // get application settings delegate.
            this.saveSettingDelegate = saveSettingDlgt;                                                  // save application setting delegate.

            Title = "Windows Control Plugin";                                                            // set the title of the dialog.

            // set up the plugin options
            PluginName = "Windows Control Plugin";                                                       // sets the name of the plugin 
            PluginVersion = "2.0.0";                                                                     // sets version number 
            // The file's last write time stands in for the build date, so copying or touching the
            // assembly changes what the dialog shows.
            BuildDate = File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location);                 // gets the write time as the build date!!
            DeveloperName = "Zenrimex Technology";                                                     // sets the name of the plugin developer
            // GetPluginImage can return null if the resource is absent, and the dialog then gets
            // no image.
            PluginImage = GetPluginImage();                                                              // assigns the image for display in plugin dialogs
            Hyperlink pluginLink = new Hyperlink(new Run("www.plugin-vendor.example"));
            pluginLink.NavigateUri = new Uri("http://www.plugin-vendor.example");
            Link = pluginLink;                                                                           // sets a link to the developer's website
            
            // The dialog keeps a fixed size.
            this.ResizeMode = ResizeMode.NoResize;

            // The Apply button is shown but then disabled below, since its handler does nothing.
            this.ShowApplyButton = true;                                                                 // show the apply button in dialog

            // Handlers are attached in the constructor, so each dialog instance wires them only
            // once.
            this.OkButtonClicked     += new RoutedEventHandler(this.btnOK_Click);                        // these are the events that are called when a button is clicked
            this.CancelButtonClicked += new RoutedEventHandler(this.btnCancel_Click);                    //
            this.ApplyButtonClicked  += new RoutedEventHandler(this.btnApply_Click);                     //

            this.ApplyButtonEnabled = false;                                                             // disable the apply button, so it cannot be clicked

        }

        /// <summary>
        /// Always succeeds, so OK always closes the dialog with a true result.
        /// </summary>
        private bool ApplyChanges()
        {
            return true;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)                                       // method called when the ok button is clicked
        {
            if (ApplyChanges())                                                                          // if the settings have been successfully applied
            {
                // Setting DialogResult on a window opened with ShowDialog also closes it; the
                // Close call that follows keeps the same outcome.
                this.DialogResult = true;                                                                // set the dialog result to true - does not cancel when closing
                this.Close();                                                                            // close the dialog
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)                                   // method called when the cancel button is clicked
        {
            this.DialogResult = false;                                                                   // set the dialog result to false - will cancel when closing
            this.Close();                                                                                // close the dialog
        }

        /// <summary>
        /// Left empty; it matches the Apply button being disabled.
        /// </summary>
        private void btnApply_Click(object sender, RoutedEventArgs e)                                    // method called when the apply button is clicked
        {
        }

        /// <summary>
        /// The resource base name must match the embedded resource's namespace and file, or
        /// GetObject throws or returns null.
        /// </summary>
        private Bitmap GetPluginImage()                                                                // gets the resource image asingned to the project i.e. bitmaps or icons
        {
            ResourceManager resManager = new ResourceManager("WindowsControl.ResourceImg", Assembly.GetExecutingAssembly());
            // A missing key returns null, and a non-bitmap object makes the cast throw.
            return (Bitmap)resManager.GetObject("icon-48x48");

        }

    }
}
