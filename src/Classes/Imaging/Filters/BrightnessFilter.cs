/*
 * Shifts one colour channel byte by a signed amount and clamps the sum to 0 to 255; for example,
 * 240 + 30 gives 255 and 20 - 30 gives 0.
 */
using Lomolizer2.Classes.Imaging.Utils;

namespace Lomolizer2.Classes.Imaging.Filters
{
    public class BrightnessFilter : IEffectFilter
    {
        public byte Apply(byte ChannelByte, int AdjustmentValue, int CurrentX, int CurrentY)
        {
            // A zero adjustment returns the byte as it is, which is the case for the default
            // brightness slider value of 5.
            if (AdjustmentValue == 0)
                return ChannelByte;

            int Result;
            int Sum;

            Sum = ChannelByte + AdjustmentValue;

            if (Sum >= 0 && Sum <= 255)
                Result = Sum;
            else if (Sum > 255)
                Result = 255;
            else
                Result = 0;

            return (byte)Result;
        }
    }
}
