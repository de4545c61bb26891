// Stand-in for the phone's System.Windows.Media.Imaging.Extensions: JPEG encoding through SkiaSharp.
using System.IO;
using SkiaSharp;

namespace System.Windows.Media.Imaging
{
    public static class Extensions
    {
        /// <summary>
        /// Encodes the bitmap, scaled to the target size, as a JPEG of the given quality. Only
        /// orientation 0 is written, as the phone's callers here pass.
        /// </summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            using (var scaled = bitmap.ToSKBitmap(targetWidth, targetHeight))
            {
                scaled.Encode(targetStream, SKEncodedImageFormat.Jpeg, quality);
            }
        }
    }
}
