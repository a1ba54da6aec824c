/*
 * Builds a fixed-size WPF options window in code: a tab control that starts with an About tab,
 * plus a right-aligned OK, Cancel and Apply row docked at the bottom. The buttons only raise the
 * matching public events, so a derived dialog decides what each one does, including closing the
 * window. Setting any about property rebuilds the About text. The image property converts a bitmap
 * into a WPF image source.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Vectir.ControlLib.Controls
{
    /// <summary>
    /// A plugin's options dialog: the plugin's own tabs, an about tab, and OK / Cancel / Apply.
    /// The derived dialog handles the button events and closes the window itself.
    /// </summary>
    public class PluginDialog : VectirWindow
    {
        /// <summary>
        /// Filled by UpdateAbout with one line each for name, version, build date and developer,
        /// followed by the link.
        /// </summary>
        private readonly TextBlock aboutText = new TextBlock { Margin = new Thickness(10) };
        private readonly Image aboutImage = new Image { Width = 48, Height = 48, Margin = new Thickness(10) };
        private readonly Button applyButton;
        private string pluginName, pluginVersion, developerName;
        private DateTime buildDate;
        private Hyperlink link;
        private System.Drawing.Image pluginImage;

        public event RoutedEventHandler OkButtonClicked;
        public event RoutedEventHandler CancelButtonClicked;
        public event RoutedEventHandler ApplyButtonClicked;

        public PluginDialog()
        {
            Width = 480;
            Height = 420;
            ResizeMode = ResizeMode.NoResize;

            // The About tab is added first, so tabs a derived dialog adds through PluginTabControl
            // appear after it.
            PluginTabControl = new TabControl { Margin = new Thickness(5) };
            StackPanel about = new StackPanel { Orientation = Orientation.Horizontal };
            about.Children.Add(aboutImage);
            about.Children.Add(aboutText);
            PluginTabControl.Items.Add(new TabItem { Header = "About", Content = about });

            // OK is the default button, so Enter raises OkButtonClicked. Cancel is not marked as a
            // cancel button, so Escape is not tied to it.
            Button ok = new Button { Content = "OK", Width = 75, Margin = new Thickness(5), IsDefault = true };
            Button cancel = new Button { Content = "Cancel", Width = 75, Margin = new Thickness(5) };
            applyButton = new Button { Content = "Apply", Width = 75, Margin = new Thickness(5) };
            // Each handler passes the button as sender. With no subscriber, a click has no effect
            // and the window stays open.
            ok.Click += (s, e) => OkButtonClicked?.Invoke(s, e);
            cancel.Click += (s, e) => CancelButtonClicked?.Invoke(s, e);
            applyButton.Click += (s, e) => ApplyButtonClicked?.Invoke(s, e);

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            buttons.Children.Add(applyButton);

            DockPanel root = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            root.Children.Add(buttons);
            // The tab control is added last, so it fills the space the docked button row leaves.
            root.Children.Add(PluginTabControl);
            Content = root;
        }

        public TabControl PluginTabControl { get; private set; }

        public string PluginName { get { return pluginName; } set { pluginName = value; UpdateAbout(); } }
        public string PluginVersion { get { return pluginVersion; } set { pluginVersion = value; UpdateAbout(); } }
        public string DeveloperName { get { return developerName; } set { developerName = value; UpdateAbout(); } }
        public DateTime BuildDate { get { return buildDate; } set { buildDate = value; UpdateAbout(); } }
        public Hyperlink Link
        {
            get { return link; }
            set
            {
                link = value;
                if (link != null)
                {
                    // Clicking the link starts its absolute address through Process.Start.
                    link.RequestNavigate += (s, e) => System.Diagnostics.Process.Start(e.Uri.AbsoluteUri);
                }
                UpdateAbout();
            }
        }

        public System.Drawing.Image PluginImage
        {
            get { return pluginImage; }
            set
            {
                pluginImage = value;
                // Only a Bitmap can be converted; any other Image, or null, clears the picture.
                aboutImage.Source = value is System.Drawing.Bitmap bmp ? Utility.Graphics.GetWPFImageSource(bmp) : null;
            }
        }

        public bool ShowApplyButton
        {
            get { return applyButton.Visibility == Visibility.Visible; }
            // Collapsed rather than hidden, so the row closes up around OK and Cancel.
            set { applyButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool ApplyButtonEnabled
        {
            get { return applyButton.IsEnabled; }
            set { applyButton.IsEnabled = value; }
        }

        private void UpdateAbout()
        {
            aboutText.Inlines.Clear();
            // Rebuilt as one run each time an about property changes. A null name, version or
            // developer prints as an empty line.
            aboutText.Inlines.Add(new Run(pluginName + "\nVersion " + pluginVersion + "\nBuilt " + buildDate.ToShortDateString() + "\n" + developerName + "\n"));
            if (link != null)
            {
                aboutText.Inlines.Add(link);
            }
        }
    }
}
