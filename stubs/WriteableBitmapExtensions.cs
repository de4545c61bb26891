// Stand-in for WriteableBitmapEx's Resize and Rotate, which is not served for this platform.

namespace System.Windows.Media.Imaging
{
    public static class WriteableBitmapExtensions
    {
        public enum Interpolation
        {
            Bilinear
        }

        /// <summary>
        /// Returns a new bitmap of the given size, sampled bilinearly.
        /// </summary>
        public static WriteableBitmap Resize(this WriteableBitmap bitmap, int width, int height, Interpolation interpolation)
        {
            using (var resized = bitmap.ToSKBitmap(width, height))
            {
                return WriteableBitmap.FromSKBitmap(resized);
            }
        }

        /// <summary>
        /// Returns a new bitmap turned clockwise by 90, 180 or 270 degrees; 90 and 270 swap width
        /// and height.
        /// </summary>
        public static WriteableBitmap Rotate(this WriteableBitmap bitmap, int angle)
        {
            int width = bitmap.PixelWidth;
            int height = bitmap.PixelHeight;
            bool swap = angle % 180 != 0;
            var result = swap ? new WriteableBitmap(height, width) : new WriteableBitmap(width, height);

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int target;
                    if (angle == 90)
                        target = x * height + (height - 1 - y);
                    else if (angle == 180)
                        target = (height - 1 - y) * width + (width - 1 - x);
                    else if (angle == 270)
                        target = (width - 1 - x) * height + y;
                    else
                        target = y * width + x;

                    result.Pixels[target] = bitmap.Pixels[y * width + x];
                }
            }

            return result;
        }
    }
}
