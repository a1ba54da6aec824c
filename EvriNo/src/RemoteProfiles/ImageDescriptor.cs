/*
 * An image control for a remote profile that stores a resized copy of each image pushed through
 * SetData and flags the change. SetData fits the incoming image inside the control's size minus
 * the border, disposes the image it replaces and sets ImageChanged, which stays true until it is
 * set back to false.
 */
using System;
using System.Drawing;

namespace EvriNo.RemoteProfiles
{
	public class ImageDescriptor : ControlDescriptor
	{
		#region Vars
		
		[NonSerialized]
		private Image image;

        private bool imageChanged;

        private int imageID;
		#endregion

		#region Public

		public ImageDescriptor()
			: base()
		{			
			this.imageChanged = false;
		}
		
		#region Props

		public Image Image
		{
			get { return this.image; }
		}

		public override void SetData(DataSourceDataWrapper data)
		{
			Image oldImage = this.image;

			// This is the usable area inside the border on each side; for example, a Height of 100
			// and a BorderWidth of 5 give a maxHeight of 90.
			int maxHeight = this.Height - (this.BorderWidth * 2);
			int maxWidth = this.Width - (this.BorderWidth * 2);

			if (data.ImageData.Width > maxWidth || data.ImageData.Height > maxHeight)
			{
				this.image = ResizeImage(data.ImageData, maxWidth, maxHeight);
			}
			else
			{
				// Even when the image already fits, it passes through ResizeImage, so this.image
				// holds a new thumbnail rather than the caller's data.ImageData.
				this.image = ResizeImage(data.ImageData, data.ImageData.Width, data.ImageData.Height);
			}

			this.imageChanged = true;

			if (oldImage != null)
			{
				oldImage.Dispose();
				oldImage = null;
			}
		}

		private static Image ResizeImage(Image originalImage, int newWidth, int maxHeight)
		{
			// Damn gdi+ and its one direction flipping...
			originalImage.RotateFlip(RotateFlipType.Rotate180FlipNone);
			originalImage.RotateFlip(RotateFlipType.Rotate180FlipNone);

			// Keeps the aspect ratio using truncating integer math; for example, fitting 400x300
			// into 200 by 90 gives a height of 300*200/400=150, which exceeds 90, so the width
			// becomes 400*90/300=120 and the height 90.
			int newHeight = originalImage.Height * newWidth / originalImage.Width;

			if (newHeight > maxHeight)
			{
				// Resize with height instead
				newWidth = originalImage.Width * maxHeight / originalImage.Height;
				newHeight = maxHeight;
			}

			Image resizedImage = originalImage.GetThumbnailImage(newWidth, newHeight, null, IntPtr.Zero);

			return resizedImage;
		}

		public bool ImageChanged
		{
			get { return this.imageChanged; }
			set { this.imageChanged = value; }
		}

        public int ImageID
        {
            get { return this.imageID; }
            set { this.imageID = value; }
        }

        #endregion

		#region Overrides

		public override Type GetControlType()
		{
			return typeof(ImageDescriptor);
		}
		
		#endregion

		#endregion
	}
}
