/*
 * Holds a serializable bundle of desktop view settings: zoom, image quality, grayscale and
 * landscape flags, a maximum image size, a navigation step and two sets of nine integer key codes,
 * one plain and one rotated. A new instance starts with a maximum image size of 10000 and a step
 * of 20, with every other number at 0 and both flags false. The copy constructor duplicates each
 * value from another instance, so the two can then be edited separately. Every member is a plain
 * get/set property with no checks, so any int, including a negative one, is stored as given.
 */
using System;

namespace EvriNo.RemoteProfiles
{
    [Serializable]
	public class DesktopSettings
	{
        #region Constants

        /// <summary>
        /// Equals UInt16.MaxValue, 65535, declared as int so it can be compared with or assigned to
        /// the int key fields without a cast; neither constructor assigns it, so key fields that
        /// are not set stay 0.
        /// </summary>
        public const int NO_KEY = UInt16.MaxValue;
        #endregion

        #region Vars
        private int initialZoom;

        private int imageQuality;

        private bool grayscale;

        /// <summary>
        /// Defaults to 10000 in the parameterless constructor; no bound is enforced when it is set.
        /// </summary>
        private int maxImageSize;

        /// <summary>
        /// Defaults to 20 in the parameterless constructor.
        /// </summary>
        private int navigationStepSize;

        /// <summary>
        /// Each key code is an int that starts at 0 unless it is copied or set, and any value,
        /// including NO_KEY, is accepted.
        /// </summary>
        private int leftNavKey;

        private int rightNavKey;

        private int upNavKey;

        private int downNavKey;

        private int rotateKey;

        private int zoomOutKey;

        private int zoomInKey;

        private int zoom100PcntPrimaryKey;

        private int zoom100PcntSecondaryKey;

        /// <summary>
        /// This rotated group mirrors the nine plain key fields one for one, and the copy
        /// constructor carries it along with them.
        /// </summary>
        private int rotatedLeftNavKey;

        private int rotatedRightNavKey;

        private int rotatedUpNavKey;

        private int rotatedDownNavKey;

        private int rotatedRotateKey;

        private int rotatedZoomOutKey;

        private int rotatedZoomInKey;

        private int rotatedZoom100PcntPrimaryKey;

        private int rotatedZoom100PcntSecondaryKey;

        #endregion

        #region Public
        #region Constructors

        /// <summary>
        /// Sets only the two non-zero defaults; all other fields keep the runtime defaults of 0 and
        /// false.
        /// </summary>
        public DesktopSettings()
		{
            this.maxImageSize = 10000;
            this.navigationStepSize = 20;
        }

        /// <summary>
        /// Reads each value of obj through its public properties, so a null obj throws
        /// NullReferenceException on the first read; because every member is an int or a bool, the
        /// new instance shares no state with obj.
        /// </summary>
        public DesktopSettings(DesktopSettings obj)
		{
			this.initialZoom = obj.InitialZoom;
			this.imageQuality = obj.ImageQuality;
			this.Grayscale = obj.Grayscale;			
			// Landscape has no named field, so its property is the only way to copy it.
			this.Landscape = obj.Landscape;
			this.maxImageSize = obj.MaxImageSize;
			this.navigationStepSize = obj.NavigationStepSize;
			this.leftNavKey = obj.LeftNavKey;
			this.rightNavKey = obj.RightNavKey;
			this.upNavKey = obj.UpNavKey;
			this.downNavKey = obj.DownNavKey;
			this.rotateKey = obj.RotateKey;
			this.zoomOutKey = obj.ZoomOutKey;
			this.zoomInKey = obj.ZoomInKey;
			this.zoom100PcntPrimaryKey = obj.Zoom100PcntPrimaryKey;
			this.zoom100PcntSecondaryKey = obj.Zoom100PcntSecondaryKey;
			this.rotatedLeftNavKey = obj.RotatedLeftNavKey;
			this.rotatedRightNavKey = obj.RotatedRightNavKey;
			this.rotatedUpNavKey = obj.RotatedUpNavKey;
			this.rotatedDownNavKey = obj.RotatedDownNavKey;
			this.rotatedRotateKey = obj.RotatedRotateKey;
			this.rotatedZoomOutKey = obj.RotatedZoomOutKey;
			this.rotatedZoomInKey = obj.RotatedZoomInKey;
			this.rotatedZoom100PcntPrimaryKey = obj.RotatedZoom100PcntPrimaryKey;
			this.rotatedZoom100PcntSecondaryKey = obj.RotatedZoom100PcntSecondaryKey;

        }
        #endregion

        #region Props
        public int InitialZoom
        {
            get { return this.initialZoom; }
            set { this.initialZoom = value; }
        }

        public int ImageQuality
        {
            get { return this.imageQuality; }
            set { this.imageQuality = value; }
        }

        public bool Grayscale
        {
            get { return this.grayscale; }
            set { this.grayscale = value; }
        }

        public bool Landscape { get; set; }
        
        public int MaxImageSize
        {
            get { return this.maxImageSize; }
            set { this.maxImageSize = value; }
        }

        public int NavigationStepSize
        {
            get { return this.navigationStepSize; }
            set { this.navigationStepSize = value; }
        }

        public int LeftNavKey
        {
            get { return this.leftNavKey; }
            set { this.leftNavKey = value; }
        }

        public int RightNavKey
        {
            get { return this.rightNavKey; }
            set { this.rightNavKey = value; }
        }

        public int UpNavKey
        {
            get { return this.upNavKey; }
            set { this.upNavKey = value; }
        }

        public int DownNavKey
        {
            get { return this.downNavKey; }
            set { this.downNavKey = value; }
        }

        public int RotateKey
        {
            get { return this.rotateKey; }
            set { this.rotateKey = value; }
        }

        public int ZoomOutKey
        {
            get { return this.zoomOutKey; }
            set { this.zoomOutKey = value; }
        }

        public int ZoomInKey
        {
            get { return this.zoomInKey; }
            set { this.zoomInKey = value; }
        }

        public int Zoom100PcntPrimaryKey
        {
            get { return this.zoom100PcntPrimaryKey; }
            set { this.zoom100PcntPrimaryKey = value; }
        }

        public int Zoom100PcntSecondaryKey
        {
            get { return this.zoom100PcntSecondaryKey; }
            set { this.zoom100PcntSecondaryKey = value; }
        }


        public int RotatedLeftNavKey
        {
            get { return this.rotatedLeftNavKey; }
            set { this.rotatedLeftNavKey = value; }
        }

        public int RotatedRightNavKey
        {
            get { return this.rotatedRightNavKey; }
            set { this.rotatedRightNavKey = value; }
        }

        public int RotatedUpNavKey
        {
            get { return this.rotatedUpNavKey; }
            set { this.rotatedUpNavKey = value; }
        }

        public int RotatedDownNavKey
        {
            get { return this.rotatedDownNavKey; }
            set { this.rotatedDownNavKey = value; }
        }

        public int RotatedRotateKey
        {
            get { return this.rotatedRotateKey; }
            set { this.rotatedRotateKey = value; }
        }

        public int RotatedZoomOutKey
        {
            get { return this.rotatedZoomOutKey; }
            set { this.rotatedZoomOutKey = value; }
        }

        public int RotatedZoomInKey
        {
            get { return this.rotatedZoomInKey; }
            set { this.rotatedZoomInKey = value; }
        }

        public int RotatedZoom100PcntPrimaryKey
        {
            get { return this.rotatedZoom100PcntPrimaryKey; }
            set { this.rotatedZoom100PcntPrimaryKey = value; }
        }

        public int RotatedZoom100PcntSecondaryKey
        {
            get { return this.rotatedZoom100PcntSecondaryKey; }
            set { this.rotatedZoom100PcntSecondaryKey = value; }
        }
		#endregion

		#endregion
	}
}
