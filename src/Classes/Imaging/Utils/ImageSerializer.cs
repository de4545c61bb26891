/*
 * Converts a WriteableBitmap to and from a flat byte array, so that PhotoEditorViewModel can keep
 * the full-size photo in isolated storage settings. The layout is a 4-byte header with the width
 * and then the height, each as two big-endian bytes, followed by every pixel's 32-bit ARGB value
 * as four big-endian bytes.
 */
using System.Windows.Media.Imaging;

namespace Lomolizer2.Classes.Imaging.Utils
{
    public class ImageSerializer
    {
        public static WriteableBitmap ByteArrayToWriteableBitmap(byte[] buffer)
        {
            int index = 4;

            // Format of the buffer: 
            // 2 bytes : width of the image 
            // 2 bytes : height of the image 
            // 1 int per pixel.

            int width = buffer[0] * 256 + buffer[1];
            // Each dimension uses two bytes, so values up to 65535 survive a round trip; a width
            // of 450 is stored as 1, 194 and read back as 1 * 256 + 194.
            int height = buffer[2] * 256 + buffer[3];
            // The buffer must hold at least 4 + 4 * width * height bytes, or the loop below runs
            // past its end.
            long npix = width * height;

            WriteableBitmap image = new WriteableBitmap(width, height);
            // write pixel array 
            for (int i = 0; i < npix; i++)
            {
                // the buffer contains each pixel in the form AARRGGBB 
                int color = buffer[index++];
                // Shifting left before each OR rebuilds the int from the most significant byte
                // first, the reverse of how WriteableBitmapToByteArray split it.
                color = (color << 8) | buffer[index++];
                color = (color << 8) | buffer[index++];
                color = (color << 8) | buffer[index++];

                image.Pixels[i] = color;
            }
            return image;
        }

        public static byte[] WriteableBitmapToByteArray(WriteableBitmap bitmap)
        {
            long npixels = bitmap.PixelWidth * bitmap.PixelHeight;
            // Four bytes per pixel plus the header: a 1200x900 bitmap needs 4,320,004 bytes.
            long size = npixels * 4 + 4;

            byte[] ret = new byte[size];

            long index = 0;
            ret[index++] = (byte)((bitmap.PixelWidth / 256) & 0xff);
            ret[index++] = (byte)((bitmap.PixelWidth % 256) & 0xff);
            ret[index++] = (byte)((bitmap.PixelHeight / 256) & 0xff);
            ret[index++] = (byte)((bitmap.PixelHeight % 256) & 0xff);

            for (int i = 0; i < npixels; i++)
            {
                // The alpha byte is written first and the blue byte last, matching the read order
                // in ByteArrayToWriteableBitmap.
                ret[index++] = (byte)((bitmap.Pixels[i] >> 24) & 0xff);
                ret[index++] = (byte)((bitmap.Pixels[i] >> 16) & 0xff);
                ret[index++] = (byte)((bitmap.Pixels[i] >> 8) & 0xff);
                ret[index++] = (byte)(bitmap.Pixels[i] & 0xff);
            }

            return ret;
        }
    }
}
