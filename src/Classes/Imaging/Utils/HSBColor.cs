/*
 * Converts a pixel stored as blue, green, red, alpha bytes to hue in degrees plus saturation and
 * brightness from 0 to 1, and back again. The constructor computes the three values and keeps
 * alpha aside. After callers change the properties, ToARGB builds a new array in the same byte
 * order.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Lomolizer2.Classes.Imaging.Utils
{
    public class HSBColor
    {
       private double _saturation;
       private double _brightness;

       public double Hue { get; set; }
       /// <summary>
       /// Only values above 1 are capped, so Brightness * 255 in ToARGB stays within a byte.
       /// </summary>
       public double Saturation { get { return _saturation; } set { if (value > 1) _saturation = 1; else _saturation = value; } }
       public double Brightness { get { return _brightness; } set { if (value > 1) _brightness = 1; else _brightness = value; } }
       public byte AlphaChannel { get; set; }

        public HSBColor(byte[] PixelByte)
        {
            AlphaChannel = PixelByte[3];

            double r = PixelByte[2] / 255.0;
            double g = PixelByte[1] / 255.0;
            double b = PixelByte[0] / 255.0;
            double max = Math.Max(r, Math.Max(g, b));
	        double min = Math.Min(r, Math.Min(g, b));

            // A grey pixel has no hue and gets 0. In the red branch, adding 360 and then taking %
            // 360 keeps hue non-negative: r=1, g=0, b=0.5 gives -30 + 360 = 330.
            if (max == min)
                Hue = 0;
            else if (max == r)
                Hue = (60 * (g - b) / ( max - min ) + 360) % 360;
            else if (max == g)
                Hue = 60 * (b - r) / (max - min) + 120;
            else
                Hue = 60 * (r - g) / (max - min) + 240;

            //Saturation
            if (max == 0)
            {
                // Black has max 0, so the ratio below would divide by zero.
                Saturation = 0;
            }
            else
            {
                Saturation = 1 - (min / max);
            }
            
            Brightness = max;
        }

        public byte[] ToARGB()
        {
            byte[] PixelByte = new byte[4];
            PixelByte[3] = this.AlphaChannel; //for some kind of reason, this must not be included in further calculation

            // Index is the 60-degree sector of the hue and f is the fraction within it. A hue of
            // 360 gives sector 6, which the modulo folds back to 0.
            int Index = (int)Math.Floor(Hue / 60) % 6;
            double f = (Hue / 60) - Math.Floor(Hue / 60);
            double p = Brightness * (1 - Saturation);
            double q = Brightness * (1 - f * Saturation);
            double t = Brightness * (1 - (1 - f) * Saturation);

            // Hue 330 with saturation and brightness 1 falls in case 5: p=0 and q=0.5, so red is
            // 255, green 0 and blue 127, because the byte cast truncates 127.5.
            switch (Index)
            {
                case 0:
                    PixelByte[2] = (byte)(Brightness * 255);
                    PixelByte[1] = (byte)(t * 255);
                    PixelByte[0] = (byte)(p * 255);
                    break;
                case 1:
                    PixelByte[2] = (byte)(q * 255);
                    PixelByte[1] = (byte)(Brightness * 255);
                    PixelByte[0] = (byte)(p * 255);
                    break;
                case 2:
                    PixelByte[2] = (byte)(p * 255);
                    PixelByte[1] = (byte)(Brightness * 255);
                    PixelByte[0] = (byte)(t * 255);
                    break;
                case 3:
                    PixelByte[2] = (byte)(p * 255);
                    PixelByte[1] = (byte)(q * 255);
                    PixelByte[0] = (byte)(Brightness * 255);
                    break;
                case 4:
                    PixelByte[2] = (byte)(t * 255);
                    PixelByte[1] = (byte)(p * 255);
                    PixelByte[0] = (byte)(Brightness * 255);
                    break;
                case 5:
                    PixelByte[2] = (byte)(Brightness * 255);
                    PixelByte[1] = (byte)(p * 255);
                    PixelByte[0] = (byte)(q * 255);
                    break;
            }
            
            return PixelByte;
        }
    }
}
