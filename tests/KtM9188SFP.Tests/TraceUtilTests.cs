/*
 * Pins the text output of TraceUtil's static formatters: prefixed and unprefixed values, fallback
 * significant digits when resolution is zero, and plain and dB rounding. Tests share no state.
 */
using Agilent.SA.Graph.DrawEngine.Wpf;
using Xunit;

namespace KtM9188SFP.Tests
{
    public class TraceUtilTests
    {
        [Fact]
        public void FormatX_ScalesToThePrefixAndShowsOneStepOfTheResolution()
        {
            // A 1e6 resolution at GHz scale is 0.001 GHz, so three decimals: 1.500.
            Assert.Equal("1.500 GHz", TraceUtil.FormatX(1.5e9, 1e6, "Hz"));
            Assert.Equal("-25.0 mV", TraceUtil.FormatX(-0.025, 1e-4, "V"));
        }

        [Fact]
        public void FormatX_WithoutPrefixKeepsTheUnitAsItIs()
        {
            Assert.Equal("-2500 V", TraceUtil.FormatX(-2500, 10, "V", false));
            Assert.Equal("0.50", TraceUtil.FormatX(0.5, 0.01, "", false));
        }

        [Fact]
        public void FormatX_WithoutResolutionKeepsSixSignificantDigitsAndNineForHertz()
        {
            // Zero resolution keeps six significant digits, or nine for Hz.
            Assert.Equal("2.00000 ms", TraceUtil.FormatX(0.002, 0, "s"));
            Assert.Equal("1.23450000 kHz", TraceUtil.FormatX(1234.5, 0, "Hz"));
        }

        /// <summary>
        /// Per the rows, resolution 0.25 still gives one digit, and a resolution above the value
        /// gives zero.
        /// </summary>
        [Theory]
        [InlineData(5.0, 0.1, false, 1)]
        [InlineData(5.0, 0.25, false, 1)]
        [InlineData(5.0, 10.0, false, 0)]
        [InlineData(12345.0, 0.0, false, 1)]
        [InlineData(12345.0, 0.0, true, 4)]
        [InlineData(1e12, 0.0, false, 0)]
        public void DigitsOfResolution_FollowsTheResolutionOrTheSignificantDigits(double value, double res, bool isFrequency, int digits)
        {
            Assert.Equal(digits, TraceUtil.DigitsOfResolution(value, res, isFrequency));
        }

        [Fact]
        public void FormatFloatAndFormatDb_RoundAsAsked()
        {
            Assert.Equal("1234.6", TraceUtil.FormatFloat(1234.5678, 5));
            // Zero significant digits leaves the value unrounded.
            Assert.Equal("1234.5678", TraceUtil.FormatFloat(1234.5678, 0));
            Assert.Equal("-3.14 dB", TraceUtil.FormatDb(-3.14159));
        }
    }
}
