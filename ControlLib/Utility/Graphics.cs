using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Vectir.ControlLib.Utility
{
    public static class Graphics
    {
        /// <summary>
        /// A copy of the image that keeps no link to the source or its stream, so the source can be
        /// disposed at once.
        /// </summary>
        public static Image DeepCopyImage(Image image)
        {
            return new Bitmap(image);
        }

        /// <summary>
        /// Convert a Bitmap (WinForms) into a ImageSource (WPF)
        /// </summary>
        public static ImageSource GetWPFImageSource(Bitmap bmp)
        {
            IntPtr handle = bmp.GetHbitmap();
            // The pixels are copied, so the GDI handle is deleted once the source is made.
            try
            {
                return Imaging.CreateBitmapSourceFromHBitmap(handle, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(handle);
            }
        }

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);
    }
}
