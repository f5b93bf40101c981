/*
 * Recolours an RGB triple. RGBWAToHSBToRGB turns it into hue and saturation on the usual 0–360 and
 * 0–100 scales, but takes brightness from the Alpha byte and lets the White byte lower saturation.
 * The private HSBToRGB then converts those three values back to an RGB byte triple. Both methods
 * swallow exceptions and keep whatever they had computed, so callers always get a three-element
 * array.
 */
using System;

namespace SelneTra.Converters
{
    public class ColorCalculator
    {
        /// <summary>
        /// Full scale of an 8-bit channel: dividing by it maps bytes to 0..1, and multiplying maps
        /// back.
        /// </summary>
        private double MaxValueLow = 255d;

        public byte[] RGBWAToHSBToRGB(byte Red, byte Green, byte Blue, byte White, byte Alpha)
        {
            int saturation = 0;
            int brightness = 0;
            double hue = 0;
            try
            {
                double green = Green / MaxValueLow;
                double red = Red / MaxValueLow;
                double blue = Blue / MaxValueLow;
                double max = Math.Max(Math.Max(red, green), blue);
                double min = Math.Min(Math.Min(red, green), blue);
                double delta = max - min;

                // Brightness ignores the colour's own maximum: Alpha 255 gives 100 and Alpha 128
                // gives 50.
                brightness = (int)((Alpha / MaxValueLow) * 100);

                if (max != 0)
                {
                    double ratio = delta / max;
                    // White scales saturation down by up to half: pure red with White 0 gives 100,
                    // and with White 255 it gives 50.
                    saturation = (int)((ratio - ((ratio / 2) * (White / MaxValueLow))) * 100);
                }
                else
                {
                    saturation = 0;
                }
                // Zero saturation takes hue 0; this includes every grey, where delta is 0, so the
                // divisions by delta below never run with a zero divisor.
                if (saturation == 0)
                {
                    hue = 0;
                }
                else if (red == max)
                {
                    // The C# remainder keeps the dividend's sign, so a bluish red gives a negative
                    // value here. For example (1, 0, 0.5) gives -30, which becomes 330 below.
                    int redHue = (int)((((green - blue) / delta) % 6) * 60);
                    if (redHue == 0)
                    {
                        // A zero red hue with some blue is stored as 360. HSBToRGB treats sector 6
                        // like sector 0, so it yields the same colour as hue 0.
                        if (blue > 0)
                        {
                            hue = 360 + redHue;
                        }
                        else
                        {
                            hue = redHue;
                        }
                    }
                    else if (redHue < 0)
                    {
                        hue = 360 + redHue;
                    }
                    else
                    {
                        hue = redHue;
                    }
                }
                else if (green == max)
                {
                    // Green and blue maxima give hues in 60..180 and 180..300. Ties with red have
                    // already gone to the red branch.
                    hue = (int)(((blue - red) / delta + 2) * 60);
                }
                else
                {
                    hue = (int)(((red - green) / delta + 4) * 60);
                }
            }
            catch (Exception) { }

            // Pure red (255, 0, 0) with White 0 and Alpha 255 comes back as (255, 0, 0); with
            // White 255 it comes back as (255, 127, 127).
            return HSBToRGB(hue, saturation, brightness);
        }

        /// <summary>
        /// Hue/saturation/value to RGB: chroma is brightness times saturation, secondary is the
        /// middle component, and match lifts all three channels by the same floor.
        /// </summary>
        private byte[] HSBToRGB(double Hue, int Saturation, int Brightness)
        {
            byte[] rgbFrameValues = new byte[3];
            try
            {
                double chroma = ((double)Brightness / 100) * ((double)Saturation / 100);
                // This becomes |(Hue/60 mod 2) - 1| after the sign flip: 1 at even multiples of 60
                // and 0 at odd ones. So secondary runs from 0 up to chroma and back across each
                // pair of sectors.
                double sector = (Hue / 60) % 2 - 1;
                if (sector < 0)
                {
                    sector *= -1;
                }
                double secondary = chroma * (1 - sector);
                double match = ((double)Brightness / 100) - chroma;

                // The integer sector picks which channel gets chroma, which gets secondary and
                // which gets only match. A hue of 360 lands in case 6; sectors outside 0..6 match
                // no case and leave the zero-filled array, which is black.
                switch ((int)(Hue / 60))
                {
                    case 0:
                    case 6:
                        // Casting to byte truncates; for example 0.5 * 255 = 127.5 becomes 127.
                        rgbFrameValues[0] = (byte)((chroma + match) * MaxValueLow);
                        rgbFrameValues[1] = (byte)((secondary + match) * MaxValueLow);
                        rgbFrameValues[2] = (byte)(match * MaxValueLow);
                        break;
                    case 1:
                        rgbFrameValues[0] = (byte)((secondary + match) * MaxValueLow);
                        rgbFrameValues[1] = (byte)((chroma + match) * MaxValueLow);
                        rgbFrameValues[2] = (byte)(match * MaxValueLow);
                        break;
                    case 2:
                        rgbFrameValues[0] = (byte)(match * MaxValueLow);
                        rgbFrameValues[1] = (byte)((chroma + match) * MaxValueLow);
                        rgbFrameValues[2] = (byte)((secondary + match) * MaxValueLow);
                        break;
                    case 3:
                        rgbFrameValues[0] = (byte)(match * MaxValueLow);
                        rgbFrameValues[1] = (byte)((secondary + match) * MaxValueLow);
                        rgbFrameValues[2] = (byte)((chroma + match) * MaxValueLow);
                        break;
                    case 4:
                        rgbFrameValues[0] = (byte)((secondary + match) * MaxValueLow);
                        rgbFrameValues[1] = (byte)(match * MaxValueLow);
                        rgbFrameValues[2] = (byte)((chroma + match) * MaxValueLow);
                        break;
                    case 5:
                        rgbFrameValues[0] = (byte)((chroma + match) * MaxValueLow);
                        rgbFrameValues[1] = (byte)(match * MaxValueLow);
                        rgbFrameValues[2] = (byte)((secondary + match) * MaxValueLow);
                        break;
                }
            }
            catch (Exception) { }

            return rgbFrameValues;
        }
    }
}
