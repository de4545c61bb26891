// Stand-in for the phone's Silverlight WriteableBitmap: pixels as 0xAARRGGBB ints, row by row.
using SkiaSharp;

namespace System.Windows.Media.Imaging
{
    public class WriteableBitmap
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
            : this(pixelWidth, pixelHeight, new int[pixelWidth * pixelHeight])
        {
        }

        public WriteableBitmap(BitmapImage source)
            : this(source.Decoded.PixelWidth, source.Decoded.PixelHeight, (int[])source.Decoded.Pixels.Clone())
        {
        }

        private WriteableBitmap(int pixelWidth, int pixelHeight, int[] pixels)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Pixels = pixels;
        }

        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }
        public int[] Pixels { get; private set; }

        /// <summary>
        /// The pixels as a SkiaSharp bitmap of the given size, sampled bilinearly.
        /// </summary>
        internal SKBitmap ToSKBitmap(int width, int height)
        {
            using (var bitmap = new SKBitmap(PixelWidth, PixelHeight, SKColorType.Bgra8888, SKAlphaType.Unpremul))
            {
                // Pixels are read as unpremultiplied here, unlike Silverlight, whose
                // WriteableBitmap.Pixels holds premultiplied ARGB; the two agree only for opaque
                // pixels.
                bitmap.Pixels = Array.ConvertAll(Pixels, pixel => (SKColor)(uint)pixel);
                return bitmap.Resize(new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Unpremul), new SKSamplingOptions(SKFilterMode.Linear));
            }
        }

        internal static WriteableBitmap FromSKBitmap(SKBitmap bitmap)
        {
            return new WriteableBitmap(bitmap.Width, bitmap.Height, Array.ConvertAll(bitmap.Pixels, color => (int)(uint)color));
        }
    }
}
