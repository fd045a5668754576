/*
 * Static helpers that turn numbers into display text by calling Module1 formatting routines and
 * copying their returned character buffers into managed strings; the private constructor prevents
 * instances.
 */
#pragma warning disable 1591
namespace Agilent.SA.Graph.DrawEngine.Wpf
{
	using System.Runtime.InteropServices;
	public partial class TraceUtil
	{
		private TraceUtil()
		{
		}

		public static unsafe string FormatFloat(double value, int len)
		{
			return new string(Module1.str_float(value, len));
		}
		public static unsafe string FormatDb(double value)
		{
			return new string(Module1.str_db(value));
		}
		public static int DigitsOfResolution(double value, double resolution, [MarshalAs(UnmanagedType.U1)] bool isFrequency)
		{
			return Module1.digits_res(value, resolution, isFrequency);
		}
		public static string FormatX(double value, double dRes, string sUnit)
		{
			return FormatX(value, dRes, sUnit, true);
		}
	}
}
#pragma warning restore 1591
