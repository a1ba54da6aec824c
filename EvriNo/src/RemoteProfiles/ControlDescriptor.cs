using System;
using System.Windows;
using System.Windows.Media;

namespace EvriNo.RemoteProfiles
{
    /// <summary>
    /// This is the base class for all user interactive controls in the 
    /// remote profile system
    /// </summary>
    public abstract class ControlDescriptor
    {
        /// <summary>
        /// Matched with == in RemoteProfile.SetDataSink, so two controls with the same name would
        /// both receive the same data.
        /// </summary>
        private string controlName;   // Name of the control. This must be unqiue within the remote profile.
        
        // Control position and size data
        private int xPos;                    // Control x-location
        private int yPos;                    // Control y-location
        private int width;                   // Control width
        private int height;                  // Control height
        private int borderWidth;             // Control border width

        private Color borderColor;            // Control border color
        private Color backgroundColor;        // Control background color

        /// <summary>
        /// Derived class abstract method to set data in the control
        /// </summary>
        /// <param name="data"></param>
        public abstract void SetData(DataSourceDataWrapper data);
        /// <summary>
        /// Derived class abstract method to return the type of control that this is
        /// </summary>
        /// <returns></returns>
        public abstract Type GetControlType();

        /// <summary>
        /// Name of the control. This must be unique within the remote profile
        /// </summary>
        public string ControlName
        {
            get { return controlName; }
            set { controlName = value; }
        }

        /// <summary>
        /// Control x-location in the screen
        /// </summary>
        public int XLocation
        {
            get { return xPos; }
            set { xPos = value; }
        }

        /// <summary>
        /// Control y-location in the screen
        /// </summary>
        public int YLocation
        {
            get { return yPos; }
            set { yPos = value; }
        }

        /// <summary>
        /// Control width
        /// </summary>
        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        /// <summary>
        /// Control height
        /// </summary>
        public int Height
        {
            get { return height; }
            set { height = value; }
        }

        /// <summary>
        /// Control border width
        /// </summary>
        public int BorderWidth
        {
            get { return borderWidth; }
            set { borderWidth = value; }
        }

        /// <summary>
        /// Control border color
        /// </summary>
        public Color BorderColor
        {
            get { return borderColor; }
            set { borderColor = value; }
        }

        /// <summary>
        /// Control background color
        /// </summary>
        public Color BackgroundColor
        {
            get { return backgroundColor; }
            set { backgroundColor = value; }
        }

        /// <summary>
        /// Per-control lock taken by RemoteProfile.SetDataSink for up to 3 seconds. NonSerialized
        /// does not apply to fields, so it is recreated there whenever it is null.
        /// </summary>
        [NonSerialized]
        public object ControlDataAccess = new object();
    }
}
