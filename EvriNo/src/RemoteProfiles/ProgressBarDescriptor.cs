using System;
using System.Windows.Media;

namespace EvriNo.RemoteProfiles
{
    /// <summary>
    /// This class implements a progress bar control in the remote profile
    /// </summary>
    public class ProgressBarDescriptor : ControlDescriptor
    {
        private int dataSourceID;               // Data ID used to transfer data to this control
        private int thumbImageIndex;            // Image index used as the thumb in the progress bar.
        /// <summary>
        /// Per the field comment, true means the default thumb is not drawn and ThumbImageIndex
        /// names the image to use instead.
        /// </summary>
        private bool supportsThumbImage;        // If True, then a default thumb image is not drawn
                                                // if not then a default image is provided by the phone
        private bool verticalOrientation;          // If True, the progress bar will operate in a vertical orientation
        /// <summary>
        /// The bar colour; it defaults to black.
        /// </summary>
        private Color barColor;                     // Progress bar color

        private int progressValue;              // Value of the progress bar

        /// <summary>
        /// Generic constructor
        /// </summary>
        public ProgressBarDescriptor()
        {
            progressValue = 0;
            verticalOrientation = false;
            barColor = Brushes.Black.Color;
            supportsThumbImage = false;
        }

        public int DataSourceID
        {
            get { return dataSourceID; }
            set { dataSourceID = value; }
        }

        public int ThumbImageIndex
        {
            get { return thumbImageIndex; }
            set { thumbImageIndex = value; }
        }

        public bool SupportsThumbImage
        {
            get { return supportsThumbImage; }
            set { supportsThumbImage = value; }
        }

        public bool VerticalOrientation
        {
            get { return verticalOrientation; }
            set { verticalOrientation = value; }
        }

        public Color BarColor
        {
            get { return barColor; }
            set { barColor = value; }
        }

        public int ProgressValue
        {
            get { return progressValue; }
            set { progressValue = value; }
        }

        public override void SetData(DataSourceDataWrapper data)
        {
            // IntegerData is read whatever the DataType is, so non-integer data sets the value to
            // 0. The value is not limited to any range.
            progressValue = data.IntegerData;
        }

        public override Type GetControlType()
        {
            return typeof(ProgressBarDescriptor);
        }
    }
}
