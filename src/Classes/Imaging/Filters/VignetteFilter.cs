/*
 * Darkens a channel byte according to its pixel's squared distance from a centre point: full value
 * at the centre, falling linearly to black once the distance reaches 90% of the squared maximum
 * distance given to the constructor.
 */
using Lomolizer2.Classes.Imaging.Utils;

namespace Lomolizer2.Classes.Imaging.Filters
{
    public class VignetteFilter : IEffectFilter
    {
        private Point _center;
        private int _maxDistanceSquared;
        private double factor;

        public VignetteFilter(Point Center, int MaxDistanceSquared)
        {
            _center = Center;
            _maxDistanceSquared = MaxDistanceSquared;
            // The 0.9 makes the scale reach 0 before the corners, so the outermost pixels turn
            // fully black.
            factor = 0.9 * _maxDistanceSquared;
        }

        public byte Apply(byte PixelByte, int AdjustmentValue, int CurrentX, int CurrentY)
        {
            int distance = GetDistanceSquared(CurrentX, CurrentY, _center.X, _center.Y);
            // For a 450x300 image with centre (225, 150), the maximum is 73125 and factor 65812.5;
            // pixel (0, 150) has distance 50625, so scale = 1 - 0.769 = 0.231 and byte 200 becomes
            // 46.
            double scale = 1.0 - distance / factor;

            if (scale < 0.0)
            {
                scale = 0.0;
            }
            return (byte)(PixelByte * scale);
        }

        private int GetDistanceSquared(int X1, int Y1, int X2, int Y2)
        {
            int x = X2 - X1;
            int y = Y2 - Y1;
            return x * x + y * y;
        }
    }
}
