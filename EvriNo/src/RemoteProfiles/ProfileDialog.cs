using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace EvriNo.RemoteProfiles
{
    /// <summary>
    /// This class implements a dialog box control in the remote profile
    /// </summary>
    public class ProfileDialog : ControlDescriptor
    {
        /// <summary>
        /// Fixed at construction time; DialogType has no setter.
        /// </summary>
        DialogType dialogType;              // Dialog box type

        int dialogLaunchCode;               // Command code that brings up this dialog
        int dialogCloseCode;                // Command code sent to the plugin when the dialog box closes

        string title;                       // Title in the dialog box
        string text;                        // Text in the dialog box
        string closeMessage;                // Message from the plugin when the plugin closes on its own - the dialog
                                            // will be closed with this message.

        Color titleBackgroundColor;              // Background color of the title
        Color titleTextColor;                    // Color of the title text
        Color textColor;                         // Color of the message

        MIDPFont titleFont;                 // Title font MIDP font descriptor
        MIDPFont font;                      // Message font MIDP font descriptor

        TextAlignment titleTextAlignment;   // Title text alignment
        TextAlignment textAlignment;        // Message text alignment

        /// <summary>
        /// NonSerialized applies only to fields; RemoteProfile does not serialize its dialog list.
        /// </summary>
        [NonSerialized]
        string helpButtonTip;     // Help button tip that is used to show the remote help menu to the user

        /// <summary>
        /// Constructor. Requires dialog box type to be specified. Only certain options
        /// are supported by the specification.
        /// </summary>
        /// <param name="dlgType"></param>
        public ProfileDialog(DialogType dlgType)
        {
            // All other fields keep their defaults (null strings, default colors, null fonts)
            // until set.
            dialogType = dlgType;
        }

        /// <summary>
        /// Dialog type
        /// </summary>
        public DialogType DialogType
        {
            get { return dialogType; }
        }

        /// <summary>
        /// Command code that launches this dialog
        /// </summary>
        public int DialogLaunchCode
        {
            get { return dialogLaunchCode; }
            set { dialogLaunchCode = value; }
        }

        /// <summary>
        /// Command code that is sent to the plugin when the dialog is closed
        /// </summary>
        public int DialogCloseCode
        {
            get { return dialogCloseCode; }
            set { dialogCloseCode = value; }
        }

        /// <summary>
        /// Dialog title
        /// </summary>
        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        /// <summary>
        /// Dialog text
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        /// <summary>
        /// This is a special message that the plugin can send to the remote profile UI
        /// if the plugin closes on its own. For example, if you have a timed dialog box
        /// showing the plugin status, you would normally set a close code and use that
        /// command code within your plugin to signal that the dialog should be closed, therefore
        /// your plugin would close the dialog. If instead on the phone you clicked a button
        /// in the remote profile that closes the application on the host, then you wouldn't 
        /// want to have to click a close button on the phone to clear that dialog box. 
        /// That is the purpose of this member, to send a close message to the phone when the 
        /// process on the host that is bound to this dialog closes.
        /// </summary>
        public string CloseMessage
        {
            get { return closeMessage; }
            set { closeMessage = value; }
        }

        /// <summary>
        /// Title background color
        /// </summary>
        public Color TitleBackgroundColor
        {
            get { return titleBackgroundColor; }
            set { titleBackgroundColor = value; }
        }

        /// <summary>
        /// Title text color
        /// </summary>
        public Color TitleTextColor
        {
            get { return titleTextColor; }
            set { titleTextColor = value; }
        }

        /// <summary>
        /// Dialog text color
        /// </summary>
        public Color TextColor
        {
            get { return textColor; }
            set { textColor = value; }
        }

        /// <summary>
        /// Title MIDP font descriptor
        /// </summary>
        public MIDPFont TitleFont
        {
            get { return titleFont; }
            set { titleFont = value; }
        }

        /// <summary>
        /// Text MIDP font descriptor
        /// </summary>
        public MIDPFont Font
        {
            get { return font; }
            set { font = value; }
        }

        /// <summary>
        /// Title text alignment
        /// </summary>
        public TextAlignment TitleTextAlignment
        {
            get { return titleTextAlignment; }
            set { titleTextAlignment = value; }
        }

        /// <summary>
        /// Text text alignment
        /// </summary>
        public TextAlignment TextAlignment
        {
            get { return textAlignment; }
            set { textAlignment = value; }
        }

        /// <summary>
        /// This message gets sent to the plugin when the user selects 'Help' on the phone.
        /// This message can be used by the plugin to launch a help dialog box.
        /// </summary>
        public string HelpButtonTip
        {
            get { return helpButtonTip; }
            set { helpButtonTip = value; }
        }

        public override Type GetControlType()
        {
            return typeof(ProfileDialog);
        }

        public override void SetData(DataSourceDataWrapper data)
        {
            // Only string and int data change the dialog text; any other DataType leaves it
            // unchanged. An int such as 42 is shown as "42".
            if (data.DataType == typeof(string))
            {
                text = data.StringData;
            }
            else if (data.DataType == typeof(int))
            {
                text = data.IntegerData.ToString();
            }
        }
    }
}
