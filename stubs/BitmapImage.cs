// Stand-in for the phone's Silverlight BitmapImage: decodes a JPEG or PNG through SkiaSharp.
using System.IO;
using SkiaSharp;

namespace System.Windows.Media.Imaging
{
    public class BitmapImage
    {
        internal WriteableBitmap Decoded { get; private set; }

        /// <summary>
        /// Reads the stream to its end and leaves it open; no EXIF orientation is applied.
        /// </summary>
        public void SetSource(Stream streamSource)
        {
            var buffer = new MemoryStream();
            streamSource.CopyTo(buffer);

            using (var bitmap = SKBitmap.Decode(buffer.ToArray()))
            {
                if (bitmap == null)
                    throw new ArgumentException("The stream holds no image that can be decoded.");

                Decoded = WriteableBitmap.FromSKBitmap(bitmap);
            }
        }
    }
}
