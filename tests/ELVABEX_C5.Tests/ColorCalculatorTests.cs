/*
 * Checks ColorCalculator.RGBWAToHSBToRGB, which turns red, green, blue, white and alpha bytes into
 * three RGB bytes.
 */
using SelneTra.Converters;
using Xunit;

namespace ELVABEX_C5.Tests
{
    public class ColorCalculatorTests
    {
        [Fact]
        public void RGBWAToHSBToRGBKeepsHueAndAppliesWhiteAndAlpha()
        {
            var calculator = new ColorCalculator();

            Assert.Equal(new byte[] { 255, 255, 255 }, calculator.RGBWAToHSBToRGB(255, 255, 255, 0, 255));
            Assert.Equal(new byte[] { 0, 0, 255 }, calculator.RGBWAToHSBToRGB(0, 0, 255, 0, 255));
            // The trip through HSB can move a channel by one: green 245 comes back as 244.
            Assert.Equal(new byte[] { 255, 244, 201 }, calculator.RGBWAToHSBToRGB(255, 245, 201, 0, 255));
            // Full white added to pure red lifts green and blue to 127. Alpha 128 halves red to
            // 127.
            Assert.Equal(new byte[] { 255, 127, 127 }, calculator.RGBWAToHSBToRGB(255, 0, 0, 255, 255));
            Assert.Equal(new byte[] { 127, 0, 0 }, calculator.RGBWAToHSBToRGB(255, 0, 0, 0, 128));
        }
    }
}
