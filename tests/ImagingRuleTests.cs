/*
 * Checks the pixel rules under the editor's jobs directly, with hand-worked numbers: each filter's
 * Apply on one channel value, the processor on a single pixel, the serializer's byte layout, HSB
 * conversion and the byte-array filters. The cases pin where values clamp at 0 and 255, what the
 * neutral slider position does, that alpha is left unchanged, and that a worker cancelled in
 * advance stops the processor before it writes any pixel.
 */
using System.ComponentModel;
using System.Windows.Media.Imaging;
using Lomolizer2.Classes.Imaging;
using Lomolizer2.Classes.Imaging.Filters;
using Lomolizer2.Classes.Imaging.Utils;
using Xunit;

namespace Lomolizer2.Tests
{
    /// <summary>
    /// The pixel rules under the editor's jobs.
    /// </summary>
    public class ImagingRuleTests
    {
        [Theory]
        [InlineData(100, 20, 120)]
        [InlineData(250, 20, 255)]
        [InlineData(10, -30, 0)]
        [InlineData(100, 0, 100)]
        public void BrightnessAddsAndClamps(int channel, int adjustment, int expected)
        {
            // 250+20 clamps to 255 and 10-30 clamps to 0; an adjustment of 0 leaves the channel as
            // it is.
            Assert.Equal(expected, new BrightnessFilter().Apply((byte)channel, adjustment, 0, 0));
        }

        [Theory]
        [InlineData(64, 30, 20)]
        [InlineData(230, 30, 255)]
        [InlineData(100, -100, 127)]
        [InlineData(64, 0, 64)]
        public void ContrastStretchesFromMidGreyAndClamps(int channel, int adjustment, int expected)
        {
            // A positive adjustment pushes values away from mid grey (64 falls to 20, 230 clamps
            // to 255); at -100, the tested channel 100 becomes 127.
            Assert.Equal(expected, new ContrastFilter().Apply((byte)channel, adjustment, 0, 0));
        }

        [Fact]
        public void NoiseStaysWithinItsRange()
        {
            var filter = new NoiseFilter();

            // An adjustment of 0 adds no noise; the 200 draws below check ±10 around 100, and the
            // clamp at 255 for 250.
            Assert.Equal(100, filter.Apply(100, 0, 0, 0));
            for (int i = 0; i < 200; i++)
            {
                Assert.InRange(filter.Apply(100, 10, 0, 0), 90, 110);
                Assert.InRange(filter.Apply(250, 10, 0, 0), 240, 255);
            }
        }

        [Fact]
        public void VignetteDarkensTowardsTheCorners()
        {
            // Centre (50, 50); the corner distance squared is 5000, and black starts at 4500.
            var filter = new VignetteFilter(new Point() { X = 50, Y = 50 }, 5000);

            Assert.Equal(200, filter.Apply(200, 0, 50, 50));
            // The test expects 200 to halve to 100 at a distance squared of 45²+15² = 2250, half
            // of 4500.
            Assert.Equal(100, filter.Apply(200, 0, 50 + 45, 50 + 15));
            // The corner's distance squared, 2500+2500 = 5000, is past 4500, so the value is
            // black.
            Assert.Equal(0, filter.Apply(200, 0, 0, 0));
        }

        [Theory]
        [InlineData(5, 5, unchecked((int)0xFF809980))]
        [InlineData(6, 5, unchecked((int)0xFF8FA88F))]
        [InlineData(5, 7, unchecked((int)0xFF80A480))]
        public void ProcessorMapsSlidersAroundTheirNeutralPoint(int brightness, int contrast, int expected)
        {
            // Red gets a fixed contrast of 30 and green a fixed lift of 25 on top of the sliders.
            var original = new WriteableBitmap(1, 1);
            original.Pixels[0] = unchecked((int)0xFF808080);
            var edited = new WriteableBitmap(1, 1);

            // At 5 and 5 only green's lift shows: 0x80+25 = 0x99. Brightness 6 adds 15 to every
            // channel (0x8F, 0xA8). Contrast 7 leaves mid-grey red and blue at 0x80 and pushes
            // green from 0x99 out to 0xA4.
            new ImageProcessor().ApplyEffect(new BackgroundWorker(), original, edited, brightness, contrast, 0, 2, false);

            Assert.Equal(expected, edited.Pixels[0]);
        }

        [Fact]
        public void ProcessorStopsWhenCancelled()
        {
            var worker = new BackgroundWorker();
            // Without this, CancelAsync throws InvalidOperationException.
            worker.WorkerSupportsCancellation = true;
            worker.CancelAsync();
            var original = new WriteableBitmap(2, 2);
            original.Pixels[0] = unchecked((int)0xFF808080);
            var edited = new WriteableBitmap(2, 2);

            new ImageProcessor().ApplyEffect(worker, original, edited, 5, 5, 0, 2, false);

            // All zeros means that not even the first pixel was written.
            Assert.Equal(new int[4], edited.Pixels);
        }

        [Fact]
        public void SerializerRoundTripsSizeAndPixels()
        {
            // A width of 300 is above 255, so it cannot pass through a single byte.
            var bitmap = new WriteableBitmap(300, 2);
            for (int i = 0; i < bitmap.Pixels.Length; i++)
                bitmap.Pixels[i] = unchecked(i * 0x01030507 - 0x70000000);

            var buffer = ImageSerializer.WriteableBitmapToByteArray(bitmap);
            var restored = ImageSerializer.ByteArrayToWriteableBitmap(buffer);

            // Four header bytes and four bytes per pixel: 4 + 600*4 = 2404.
            Assert.Equal(4 + 300 * 2 * 4, buffer.Length);
            Assert.Equal(300, restored.PixelWidth);
            Assert.Equal(2, restored.PixelHeight);
            Assert.Equal(bitmap.Pixels, restored.Pixels);
        }

        [Theory]
        [InlineData(40, 90, 230)]
        [InlineData(40, 230, 90)]
        [InlineData(90, 230, 40)]
        [InlineData(230, 90, 40)]
        [InlineData(230, 40, 90)]
        [InlineData(90, 40, 230)]
        [InlineData(128, 128, 128)]
        [InlineData(0, 0, 0)]
        public void HsbColorConvertsThereAndBack(int blue, int green, int red)
        {
            // Byte order is blue, green, red, then alpha.
            var pixel = new byte[] { (byte)blue, (byte)green, (byte)red, 200 };

            var back = new HSBColor(pixel).ToARGB();

            for (int i = 0; i < 3; i++)
                Assert.InRange(back[i], pixel[i] - 1, pixel[i]);
            Assert.Equal(200, back[3]);
        }

        [Fact]
        public void EffectFiltersClampAndLeaveAlphaAlone()
        {
            var filters = new EffectFilters();

            Assert.Equal(255, filters.AddContrast(200, 50));
            Assert.Equal(127, filters.AddContrast(200, -100));
            Assert.Equal(110, filters.IncreaseValue(100, 10));
            Assert.Equal(255, filters.IncreaseValue(245, 10));
            Assert.Equal(90, filters.DecreaseValue(100, 10));
            Assert.Equal(0, filters.DecreaseValue(5, 10));
            // Noise 0 returns every byte unchanged, alpha included.
            Assert.Equal(new byte[] { 10, 20, 30, 77 }, filters.AddNoise(new byte[] { 10, 20, 30, 77 }, 0));
            Assert.Equal(new byte[] { 200, 100, 50, 77 }, filters.AddVignette(new byte[] { 200, 100, 50, 77 }, 10, 0));
            // Black keeps the alpha byte 77.
            Assert.Equal(new byte[] { 0, 0, 0, 77 }, filters.AddVignette(new byte[] { 200, 100, 50, 77 }, 10, 9));
        }
    }
}
