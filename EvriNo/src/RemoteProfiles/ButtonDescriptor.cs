using System;
using System.Windows.Media;

namespace EvriNo.RemoteProfiles
{
    /// <summary>
    /// This class implements a button control in the remote profile
    /// </summary>
    public class ButtonDescriptor : ControlDescriptor
    {
        private int commandCode;          // Command code to send to the plugin when the button is pushed
        private int imageCount;           // Number of images used to draw the button
        private int defaultBtnIndex;      // Default button image index
        private int pressedBtnIndex;      // Pressed button image index

        private Color textColor;              // Color of the button text
        private MIDPFont midpFont;        // Button text MIDP font descriptor
        private string text;              // Button text

        /// <summary>
        /// Generic constructor
        /// </summary>
        public ButtonDescriptor()
        {
            // Defaults: black text, medium proportional font, empty text and no images.
            textColor = Brushes.Black.Color;
            midpFont = new MIDPFont(MIDPFontFace.Proportional, MIDPFontSize.Medium, MIDPFontStyle.Plain,
   MIDPFontWeight.Normal);
            text = "";

            imageCount = 0;
        }

        public int CommandCode
        {
            get { return commandCode; }
            set { commandCode = value; }
        }

        public int ImageCount
        {
            get { return imageCount; }
            set { imageCount = value; }
        }

        public int DefaultButtonIndex
        {
            get { return defaultBtnIndex; }
            set { defaultBtnIndex = value; }
        }

        public int PressedButtonIndex
        {
            get { return pressedBtnIndex; }
            set { pressedBtnIndex = value; }
        }

        public Color TextColor
        {
            get { return textColor; }
            set { textColor = value; }
        }

        public MIDPFont Font
        {
            get { return midpFont; }
            set { midpFont = value; }
        }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        /// <summary>
        /// Buttons ignore bound data.
        /// </summary>
        public override void SetData(DataSourceDataWrapper data)
        {

        }

        public override Type GetControlType()
        {
            return typeof(ButtonDescriptor);
        }
    }
}
