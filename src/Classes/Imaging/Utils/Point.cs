/*
 * A pair of integer pixel coordinates, used for the vignette centre.
 */
namespace Lomolizer2.Classes.Imaging.Utils
{
    public struct Point
    {
        public int X { get; set; }
        public int Y { get; set; }
    }
}
