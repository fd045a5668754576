// Stand-in for the native trace engine that the graph library links in: its layout, scale and
// conversion functions (pixels, axis values and points over the graph rectangle and the scale
// limits), map colours and scans.
using System;
using System.Runtime.InteropServices;
using System.Windows.Media;
using Agilent.SA.Graph.DrawEngine.Wpf;
using Agilent.SA.TekInstr.Wpf;

internal static unsafe class NativeMethods
{
    #region Layout and scale

    internal static int LineHeight(TraceStruct* trc)
    {
        return (int) (16 * (trc->Scale > 0 ? trc->Scale : 1.0));
    }

    /// <summary>
    /// Places the grid in the client area, leaving room for the title above, the y labels on the
    /// left and the x labels below, and works out the axis limits: the scale's own limits where it
    /// has them (min and max differ), the data's extent otherwise.
    /// </summary>
    internal static void Layout(TraceStruct* trc)
    {
        int line = LineHeight(trc);
        tagRECT rc = trc->ClientRect;
        rc.top += line;
        rc.left += (trc->isYVisible != 0) ? 5 * line : line / 2;
        rc.right -= line / 2;
        rc.bottom -= (trc->isXVisible != 0) ? 2 * line : line / 2;
        if (rc.right <= rc.left)
        {
            rc.right = rc.left + 1;
        }
        if (rc.bottom <= rc.top)
        {
            rc.bottom = rc.top + 1;
        }
        trc->graphRect = rc;
        trc->traceRect = trc->ClientRect;
        int box = (trc->boxType != (int) BorderType.None) ? TrcWrapper.getDrawPenTypeWidth(trc, 0, PEN_TYPE.PEN_TYPE_BOX) : 0;
        trc->dataPerim.left = rc.left + box;
        trc->dataPerim.top = rc.top + box;
        trc->dataPerim.right = rc.right - box;
        trc->dataPerim.bottom = rc.bottom - box;
        trc->textPerim.left = trc->ClientRect.left;
        trc->textPerim.top = trc->ClientRect.top;
        trc->textPerim.right = trc->ClientRect.right;
        trc->textPerim.bottom = trc->ClientRect.bottom;

        Limits(trc->xDataMin, trc->xDataMax, trc->displayScanMemLeftX, trc->displayScanMemRightX, out trc->xAxisMin, out trc->xAxisMax);
        Limits(trc->yMin, trc->yMax, trc->displayScanMemBottomY, trc->displayScanMemTopY, out trc->yAxisMin, out trc->yAxisMax);
        trc->xIncrPerDiv = (trc->xAxisMax - trc->xAxisMin) / Math.Max(1, trc->xGridLines);
        trc->yIncrPerDiv = (trc->yAxisMax - trc->yAxisMin) / Math.Max(1, trc->yGridLines);
        trc->barBase = (short) YPix(trc, 0.0, true);
    }

    private static void Limits(double scaleMin, double scaleMax, double dataMin, double dataMax, out double min, out double max)
    {
        if (scaleMin != scaleMax)
        {
            min = Math.Min(scaleMin, scaleMax);
            max = Math.Max(scaleMin, scaleMax);
        }
        else if (dataMin != dataMax)
        {
            min = dataMin;
            max = dataMax;
        }
        else
        {
            min = dataMin - 1;
            max = dataMax + 1;
        }
    }

    private static bool IsXLog(TraceStruct* trc)
    {
        return trc->xCoordinate == (int) XCoordType.Log && trc->xAxisMin > 0 && trc->xAxisMax > 0;
    }

    /// <summary>
    /// Where x falls across the x axis, 0 at its left end and 1 at its right (on a log axis, by
    /// decades).
    /// </summary>
    internal static double XToRel(TraceStruct* trc, double x)
    {
        Layout(trc);
        if (IsXLog(trc))
        {
            return (Math.Log10(Math.Max(x, double.Epsilon)) - Math.Log10(trc->xAxisMin)) / (Math.Log10(trc->xAxisMax) - Math.Log10(trc->xAxisMin));
        }
        return (x - trc->xAxisMin) / (trc->xAxisMax - trc->xAxisMin);
    }

    internal static double RelToX(TraceStruct* trc, double rel)
    {
        Layout(trc);
        if (IsXLog(trc))
        {
            return Math.Pow(10, Math.Log10(trc->xAxisMin) + rel * (Math.Log10(trc->xAxisMax) - Math.Log10(trc->xAxisMin)));
        }
        return trc->xAxisMin + rel * (trc->xAxisMax - trc->xAxisMin);
    }

    private static double Clamp(double rel, bool isLimit)
    {
        return isLimit ? Math.Max(0.0, Math.Min(1.0, rel)) : rel;
    }

    #endregion

    #region Conversions

    public static int TraceXAxisToPix(TraceStruct* trc, double value, [MarshalAs(UnmanagedType.U1)] bool gridLimit)
    {
        double rel = Clamp(XToRel(trc, value), gridLimit);
        return trc->graphRect.left + (int) Math.Round(rel * (trc->graphRect.right - trc->graphRect.left));
    }

    public static int TraceYAxisToPix(TraceStruct* trc, double value, [MarshalAs(UnmanagedType.U1)] bool gridLimit)
    {
        Layout(trc);
        return YPix(trc, value, gridLimit);
    }

    private static int YPix(TraceStruct* trc, double value, bool gridLimit)
    {
        double rel = Clamp((value - trc->yAxisMin) / (trc->yAxisMax - trc->yAxisMin), gridLimit);
        return trc->graphRect.bottom - (int) Math.Round(rel * (trc->graphRect.bottom - trc->graphRect.top));
    }

    public static double TraceXPixToAxis(TraceStruct* trc, int pix)
    {
        Layout(trc);
        return RelToX(trc, (double) (pix - trc->graphRect.left) / (trc->graphRect.right - trc->graphRect.left));
    }

    public static double TraceYPixToAxis(TraceStruct* trc, int pix)
    {
        Layout(trc);
        double rel = (double) (trc->graphRect.bottom - pix) / (trc->graphRect.bottom - trc->graphRect.top);
        return trc->yAxisMin + rel * (trc->yAxisMax - trc->yAxisMin);
    }

    /// <summary>
    /// The point of trace iTrace nearest x, or -1 when the trace has no points.
    /// </summary>
    public static int TraceXAxisToPnt(TraceStruct* trc, double value, int iTrace)
    {
        int n = Module1.tracePoints(trc, iTrace);
        if (n == 0)
        {
            return -1;
        }
        DataTrace* dt = trc->rDataTrace + iTrace;
        if (dt->bX == 0 && dt->xDelta != 0)
        {
            return (int) Math.Max(0, Math.Min(n - 1, Math.Round((value - dt->xFirst) / dt->xDelta)));
        }
        int best = 0;
        for (int i = 1; i < n; i++)
        {
            if (Math.Abs(Module1.XPnt(trc, i, iTrace) - value) < Math.Abs(Module1.XPnt(trc, best, iTrace) - value))
            {
                best = i;
            }
        }
        return best;
    }

    public static int TraceXYPixToPnt(TraceStruct* trc, int x, int y, int iTrace)
    {
        return TraceXAxisToPnt(trc, TraceXPixToAxis(trc, x), iTrace);
    }

    public static double TraceXPnt(TraceStruct* trc, int inx, int iTrace)
    {
        return Module1.XPnt(trc, inx, iTrace);
    }

    public static double TraceYPnt(TraceStruct* trc, int inx, int iTrace)
    {
        return Module1.YPnt(trc, inx, iTrace);
    }

    /// <summary>
    /// A point's z: where it sits across the x axis, as a marker's z.
    /// </summary>
    public static double TraceZPnt(TraceStruct* trc, int inx, int iTrace)
    {
        return XToRel(trc, Module1.XPnt(trc, inx, iTrace));
    }

    /// <summary>
    /// The z of the segment of point inx: the first segment's value plus a step per segment.
    /// </summary>
    public static double TraceZSegPnt(TraceStruct* trc, int inx)
    {
        return trc->segFirst + trc->segDelta * Module1.TraceSegPnt(trc, inx);
    }

    /// <summary>
    /// The density (a marker's z) under a pixel: where it falls across the grid, 0 to 1.
    /// </summary>
    public static double TraceXYPixToDensity(TraceStruct* trc, int x, int y)
    {
        Layout(trc);
        return Clamp((double) (x - trc->graphRect.left) / (trc->graphRect.right - trc->graphRect.left), true);
    }

    public static double TraceXYToDensity(TraceStruct* trc, double x, double y)
    {
        return XToRel(trc, x);
    }

    public static double xDeltaData(TraceStruct* trc, int iTrace)
    {
        int n = Module1.tracePoints(trc, iTrace);
        if (n > 1 && trc->rDataTrace[iTrace].bX != 0)
        {
            return (Module1.XPnt(trc, n - 1, iTrace) - Module1.XPnt(trc, 0, iTrace)) / (n - 1);
        }
        return (iTrace >= 0 && iTrace < trc->nNumDataTraces) ? trc->rDataTrace[iTrace].xDelta : 0;
    }

    public static double xStartData(TraceStruct* trc, int iTrace)
    {
        return Module1.XPnt(trc, 0, iTrace);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool isCoordWatts(TraceStruct* trc, AXIS_PART part)
    {
        return trc->yCoordinate == (int) YCoordType.Watts;
    }

    /// <summary>
    /// A data value, in dBm, in the scale's coordinate, which every axis part takes: watts, volts
    /// across the input impedance, or as it is for dB and linear axes.
    /// </summary>
    public static double coordYValAxis(TraceStruct* trc, double value, AXIS_PART part)
    {
        double watts = Math.Pow(10, (value - 30) / 10);
        switch (trc->yCoordinate)
        {
            case (int) YCoordType.Watts:
                return watts;
            case (int) YCoordType.Volts:
                return Math.Sqrt(watts * trc->inputImpedance);
            default:
                return value;
        }
    }

    #endregion

    #region Map and scans

    public static Color HexColor(uint color)
    {
        return TraceHelper.DrawRgb((int) color);
    }

    /// <summary>
    /// Intensity colour inx of the map: a blue to red spectrum, a grey ramp, or the user's
    /// colours, over the map's colour count.
    /// </summary>
    public static int getMapColor(TraceStruct* trc, int inx)
    {
        int count = Math.Max(2, (int) trc->mapColorCount);
        inx = Math.Max(0, Math.Min(inx, count - 1));
        int level = 255 * inx / (count - 1);
        switch (trc->mapColorModel)
        {
            case (int) MapColorType.Gray:
                return level | (level << 8) | (level << 16);
            case (int) MapColorType.User:
                return trc->nMapUserColors > 0 ? trc->mapUserColors[inx % trc->nMapUserColors] : 0;
            default:
                return level | ((255 - Math.Abs(2 * level - 255)) << 8) | ((255 - level) << 16);
        }
    }

    public static int TraceGetMapUserColorLength(TraceStruct* trc)
    {
        return trc->nMapUserColors;
    }

    public static void TraceGetMapUserColorArr(TraceStruct* trc, int* colors, int len, short format = 3)
    {
        for (int i = 0; i < len && i < trc->nMapUserColors; i++)
        {
            colors[i] = trc->mapUserColors[i];
        }
    }

    public static int TraceGetMapColorLength(TraceStruct* trc)
    {
        return trc->mapColorCount;
    }

    public static void TraceGetMapColorArr(TraceStruct* trc, int* colors, int len, short format = 3)
    {
        for (int i = 0; i < len && i < trc->mapColorCount; i++)
        {
            colors[i] = getMapColor(trc, i);
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool TraceIsMap(TraceStruct* trc)
    {
        return trc->mapType != (int) MapType.None;
    }

    public static int DisplayScans(TraceStruct* trc)
    {
        return trc->traceScanLimit;
    }

    /// <summary>
    /// The oldest scan shown, at the bottom; the newest is at the top.
    /// </summary>
    public static int DisplayScanBottom(TraceStruct* trc)
    {
        return trc->traceScanCol - trc->traceScanLimit;
    }

    private static double ScanHeight(TraceStruct* trc)
    {
        Layout(trc);
        int height = (trc->mapHeightModel != 0) ? trc->mapGridHeightPix : trc->graphRect.bottom - trc->graphRect.top;
        return (double) height / Math.Max(1, trc->traceScanLimit);
    }

    /// <summary>
    /// The scan drawn at a pixel row, or -1 where there is none.
    /// </summary>
    public static int DisplayScanAtPix(TraceStruct* trc, int pix)
    {
        int scan = trc->traceScanCol - 1 - (int) ((pix - trc->graphRect.top) / ScanHeight(trc));
        return (pix < trc->graphRect.top || scan < DisplayScanBottom(trc)) ? -1 : scan;
    }

    public static int DisplayPixAtScan(TraceStruct* trc, int scan)
    {
        return trc->graphRect.top + (int) ((trc->traceScanCol - 1 - scan) * ScanHeight(trc));
    }

    /// <summary>
    /// The time of a scan since the first one, in seconds.
    /// </summary>
    public static double CtlTimeAtScan(TraceStruct* trc, int scan)
    {
        return Module1.TimeAtScan(trc, scan);
    }

    #endregion
}
