/*
 * Produces an edited copy of a bitmap pixel by pixel: each 32-bit pixel is split into bytes, a
 * fixed red-contrast and green-brightness tint is applied, then the brightness, contrast, noise
 * and optionally vignette filters run on the three colour bytes in that order. The slider values
 * arrive on a 0-to-10 scale and are turned into filter amounts by NormalizeValue. The loop runs
 * inside a BackgroundWorker job and stops between rows once cancellation is requested.
 */
using System;
using System.Text;
using Lomolizer2.Classes.Imaging.Filters;
using System.Windows.Media.Imaging;
using Lomolizer2.Classes.Imaging.Utils;
using System.ComponentModel;
using System.IO.IsolatedStorage;

namespace Lomolizer2.Classes.Imaging
{
    public class ImageProcessor
    {
        private IEffectFilter _brightnessFilter;
        private IEffectFilter _contrastFilter;
        private IEffectFilter _noiseFilter;
        private IEffectFilter _vignetteFilter;

        public void ApplyEffect(BackgroundWorker Worker, WriteableBitmap OriginalImage, WriteableBitmap ImageToEdit
            , int Brightness
            , int Contrast
            , int Noise
            , int Vignette
            , bool ApplyVignette)
        {
            // Needed for the vignette effect
            var CenterPoint = new Point()
            {
                X = OriginalImage.PixelWidth / 2,
                Y = OriginalImage.PixelHeight / 2
            };

            // Squared distance from the centre to a corner; for 450x337 the centre is (225, 168)
            // and the value is 50625 + 28224 = 78849.
            var MaxDistanceSquared = CenterPoint.X * CenterPoint.X
                                   + CenterPoint.Y * CenterPoint.Y;

            // All four filters are rebuilt on every call, because the vignette's centre and range
            // depend on this image's size.
            _brightnessFilter = new BrightnessFilter();
            _contrastFilter = new ContrastFilter();
            _noiseFilter = new NoiseFilter();
            _vignetteFilter = new VignetteFilter(CenterPoint, MaxDistanceSquared);

            // Normalize values
            Brightness = NormalizeValue(Brightness, 5, 15); // From 0 to 10
            Contrast = NormalizeValue(Contrast, 5, 10);     // From 0 to 10
            Noise = NormalizeValue(Noise, 0, 10);           // From 0 to 10
            Vignette = NormalizeValue(Vignette, 0, 10);     // From 0 to 10


            // Cancellation is checked once per row only, so a cancelled job finishes its current
            // row and leaves the later rows of ImageToEdit unwritten.
            for (int y = 0; y < OriginalImage.PixelHeight && !Worker.CancellationPending; y++)
            {
                for (int x = 0; x < OriginalImage.PixelWidth; x++)
                {
                    // Get the pixel in this order AARRGGBB (but written in 'reverse' system : BBGGRRAA)
                    byte[] pixelBytes = BitConverter.GetBytes(OriginalImage.Pixels[y*OriginalImage.PixelWidth + x]);

                    // A tint applied before the user's settings, with fixed amounts whatever the
                    // sliders say: red contrast at 30 and green brightness raised by 25.
                    pixelBytes[2] = _contrastFilter.Apply(pixelBytes[2], 30, x, y); // Red
                    pixelBytes[1] = _brightnessFilter.Apply(pixelBytes[1], 25, x, y); // Green

                    // Indices 0 to 2 are blue, green and red; each filter clamps its result, so
                    // the next filter always receives a valid byte.
                    for (int pbc = 0; pbc < pixelBytes.Length - 1; pbc++) // Skip alpha byte!
                    {
                        pixelBytes[pbc] = _brightnessFilter.Apply(pixelBytes[pbc], Brightness, x, y);
                        pixelBytes[pbc] = _contrastFilter.Apply(pixelBytes[pbc], Contrast, x, y);
                        pixelBytes[pbc] = _noiseFilter.Apply(pixelBytes[pbc], Noise, x, y);

                        if (ApplyVignette)
                            pixelBytes[pbc] = _vignetteFilter.Apply(pixelBytes[pbc], Vignette, x, y);
                    }

                    // The output pixel is written at the same x and y, so ImageToEdit must have
                    // the same dimensions as OriginalImage; GetBytes and ToInt32 use the same byte
                    // order, so the bytes go back into their original places.
                    ImageToEdit.Pixels[y*ImageToEdit.PixelWidth + x] = BitConverter.ToInt32(pixelBytes, 0);
                }
            }
        }

        /// <summary>
        /// Subtracts the neutral value and scales: brightness 7 gives (7 - 5) * 15 = 30, contrast 3
        /// gives (3 - 5) * 10 = -20, and noise 2 gives 20.
        /// </summary>
        private int NormalizeValue(int ValueToNormalize, int NeutralValue, int NormalizeTo)
        {
            return (ValueToNormalize - NeutralValue) * NormalizeTo;
        }
    }
}
