// Stand-in for ExifLib, which is not served: reads the EXIF orientation through MetadataExtractor.
using System.IO;
using System.Linq;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;

namespace ExifLib
{
    public enum ExifOrientation
    {
        Undefined = 0,
        TopLeft = 1,
        BottomRight = 3,
        RightTop = 6,
        LeftBottom = 8
    }

    public class JpegInfo
    {
        public ExifOrientation Orientation { get; set; }
    }

    public static class ExifReader
    {
        /// <summary>
        /// Reads the photo's EXIF orientation tag from the stream's current position; no tag gives
        /// Undefined.
        /// </summary>
        public static JpegInfo ReadJpeg(Stream stream, string fileName)
        {
            var info = new JpegInfo();
            var directory = ImageMetadataReader.ReadMetadata(stream).OfType<ExifIfd0Directory>().FirstOrDefault();
            int orientation;

            if (directory != null && directory.TryGetInt32(ExifDirectoryBase.TagOrientation, out orientation))
            {
                info.Orientation = (ExifOrientation)orientation;
            }

            return info;
        }
    }
}
