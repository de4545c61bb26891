using System;

namespace Lomolizer2.Classes.Imaging.Filters
{
    interface IEffectFilter
    {
        /// <summary>
        /// Add given Effect to the PixelChannel
        /// </summary>
        /// <param name="ChannelByte">PixelChannel ByteValue</param>
        /// <param name="AdjustmentValue">Adjustment how strong the effect should be(100 - maximalAdjustment)</param>
        /// <param name="CurrentX"> Current pixel position(not needed for most effects)</param>
        /// <param name="CurrentY"> Current pixel position(not needed for most effects)</param>
        byte Apply(byte ChannelByte, int AdjustmentValue, int CurrentX, int CurrentY);
    }

    /// <summary>
    /// All effect filters that can be applied to an image
    /// </summary>
    public class EffectFilters
    {
        public byte AddContrast(byte PixelChannel, double ContrastFactor)
        {
            double Pixel = PixelChannel / 255.0;
            // A slider value from -100 to 100 maps to a factor of 0 to 2, which is then squared.
            // For example, 50 gives 1.5² = 2.25, while -100 gives 0, turning every channel to
            // mid-grey (127).
            ContrastFactor = (100.0 + ContrastFactor) / 100.0;
            ContrastFactor *= ContrastFactor;
            Pixel = ((((Pixel - 0.5) * ContrastFactor) + 0.5) * 255.0);
            if (Pixel > 255) { Pixel = 255; }
            if (Pixel < 0) { Pixel = 0; }
            return (byte)Pixel;
        }

        public byte IncreaseValue(byte PixelChannel, int ValueToIncrease)
        {
            int returnChannel = PixelChannel;

            //if overflows, clamp to 255
            if (PixelChannel + ValueToIncrease < 255)
            { returnChannel += ValueToIncrease; }
            else
            { returnChannel = 255; }

            return (byte)returnChannel;
        }

        public byte DecreaseValue(byte PixelChannel, int ValueToDecrease)
        {
            int returnChannel = PixelChannel;

            //if underflows, clamp to zero
            if (PixelChannel - ValueToDecrease > 0)
            { returnChannel -= ValueToDecrease; }
            else
            { returnChannel = 0; }

            return (byte)returnChannel;
        }

        Random _Random = new Random();
        public byte AddNoise(byte PixelChannel, int NoiseFactor)
        {
            // The upper bound of Next is exclusive, so the + 1 makes the range symmetric: -N to N
            // inclusive.
            int pixelValue = PixelChannel + _Random.Next(-NoiseFactor, NoiseFactor + 1);
           
            pixelValue = (pixelValue > 255) ? 255 : pixelValue;
            pixelValue = (pixelValue < 0) ? 0 : pixelValue;
            return (byte)pixelValue;
        }

        /// <summary>
        /// Only channels 0 to 2 (colour) get noise; alpha at index 3 is left alone. The input array
        /// is changed in place and then returned.
        /// </summary>
        public byte[] AddNoise(byte[] Pixel, int NoiseFactor)
        {
            for (int i = 0; i < 3; i++)
            {
                Pixel[i] = AddNoise(Pixel[i], NoiseFactor);
            }

            return Pixel;
        }

        public byte AddVignette(byte Pixel, double MaxDistance, double CurrentDistance)
        {
            // The factor falls as a parabola from 1 at the centre to 0 at 0.9 × MaxDistance; past
            // that point it is clamped to 0, which makes the pixels black.
            double VignetteFactor = -(1 / (0.81 * Math.Pow(MaxDistance, 2))) * Math.Pow(CurrentDistance, 2) + 1;

            //not below zero
            if (VignetteFactor < 0)
            { VignetteFactor = 0; }

            return (byte)(Pixel * VignetteFactor);
        }

        /// <summary>
        /// The array is modified in place, as in AddNoise. Alpha is untouched.
        /// </summary>
        public byte[] AddVignette(byte[] Pixel, double MaxDistance, double CurrentDistance)
        {
            for (int i = 0; i < 3; i++)
            {
                Pixel[i] = AddVignette(Pixel[i], MaxDistance, CurrentDistance);
            }

            return Pixel;
        }
    }
}
