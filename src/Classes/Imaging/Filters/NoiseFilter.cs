/*
 * Adds a uniformly random offset between -AdjustmentValue and +AdjustmentValue to a channel byte
 * and clamps the result to 0 to 255.
 */
using System;

namespace Lomolizer2.Classes.Imaging.Filters
{
    public class NoiseFilter : IEffectFilter
    {
        private Random _random;

        public NoiseFilter()
        {
            _random = new Random();
        }

        public byte Apply(byte ChannelByte, int AdjustmentValue, int CurrentX, int CurrentY)
        {
            // The upper bound of Next is exclusive, hence the + 1: an adjustment of 20 draws from
            // -20 through 20; a negative adjustment gives a lower bound above the upper one, which
            // Random.Next rejects with an exception.
            var chb = ChannelByte + _random.Next(-AdjustmentValue, AdjustmentValue + 1);
            chb = chb > 255 ? 255 : chb;
            chb = chb < 0 ? 0 : chb;
            return (byte)chb;
        }
    }
}
