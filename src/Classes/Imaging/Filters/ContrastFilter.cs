/*
 * Stretches or compresses one channel byte around mid-grey by the squared factor (100 +
 * AdjustmentValue) / 100, then clamps to 0 to 255 and truncates to a byte.
 */
using Lomolizer2.Classes.Imaging.Utils;

namespace Lomolizer2.Classes.Imaging.Filters
{
    public class ContrastFilter : IEffectFilter
    {
        public byte Apply(byte ChannelByte, int AdjustmentValue, int CurrentX, int CurrentY)
        {
            if (AdjustmentValue == 0)
                return ChannelByte;

            double Result;

            Result = ChannelByte / 255.0;
            // With 30 the factor is 1.3 squared, 1.69, so byte 200 becomes ((0.784 - 0.5) * 1.69 +
            // 0.5) * 255 = 250.03, stored as 250; with -100 the factor is 0 and every byte becomes
            // 127.
            double Factor = (100 + AdjustmentValue) / 100.0;
            Factor *= Factor;

            Result = (((Result - 0.5) * Factor) + 0.5) * 255.0;

            if (Result > 255.0)
                Result = 255.0;
            if (Result < 0)
                Result = 0;

            return (byte)Result;
        }
    }
}
