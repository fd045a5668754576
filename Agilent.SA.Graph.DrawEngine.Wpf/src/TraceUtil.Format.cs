namespace Agilent.SA.Graph.DrawEngine.Wpf
{
    using System;
    using System.Globalization;

    public partial class TraceUtil
    {
        private static readonly string[] s_prefixes = { "p", "n", "u", "m", "", "k", "M", "G", "T" };

        /// <summary>
        /// Formats an X value with its unit. With bPrefix the value is scaled to an engineering
        /// prefix of the unit (1.5e9 Hz is 1.5 GHz, 0.002 s is 2 ms). The decimals show one step of
        /// the resolution dRes at that scale; without a resolution (0 or less) the value keeps
        /// 6 significant digits, 9 when the unit is Hz.
        /// </summary>
        public static string FormatX(double value, double dRes, string sUnit, bool bPrefix)
        {
            int exponent = 0;
            if (bPrefix && value != 0 && !double.IsNaN(value) && !double.IsInfinity(value))
            {
                exponent = (int) Math.Floor(Math.Log10(Math.Abs(value)) / 3) * 3;
                exponent = Math.Max(-12, Math.Min(12, exponent));
            }
            double scale = Math.Pow(10, exponent);
            int digits = DigitsOfResolution(value / scale, dRes / scale, sUnit == "Hz");
            string text = (value / scale).ToString("F" + digits, CultureInfo.InvariantCulture);
            string unit = s_prefixes[exponent / 3 + 4] + sUnit;
            return string.IsNullOrEmpty(unit) ? text : text + " " + unit;
        }
    }
}
