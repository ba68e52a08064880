/*
 * Turns a Kinect colour frame into a WPF image that can be displayed, converting the pixels to
 * four bytes each.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Kinect;

namespace kinectApp
{
    public static class ImageProcessing
    {
        /// <summary>
        /// The colour frame as an image, converted to BGRA.
        /// </summary>
        public static ImageSource ToBitmap(ColorFrame frame)
        {
            int width = frame.FrameDescription.Width;
            int height = frame.FrameDescription.Height;
            // With 4 bytes per pixel, a 1920-pixel-wide frame gives a stride of 7680 bytes.
            byte[] pixels = new byte[width * height * 4];
            frame.CopyConvertedFrameDataToArray(pixels, ColorImageFormat.Bgra);
            // Bgr32 ignores the fourth byte of each pixel, so the alpha written by the conversion
            // has no effect.
            return BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgr32, null, pixels, width * 4);
        }
    }
}
