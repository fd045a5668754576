// Stand-in for the native trace engine that the graph library links in: its module functions.
// It works on the trace record's own data (data buffers, markers and peak search, segments, scans)
// and renders plainly with GDI: background, grid box and lines, the data as a polyline, markers,
// calling the control's CtlOnDraw* callbacks at their stages.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Input;
using Agilent.SA.Graph.DrawEngine.Wpf;
using Agilent.SA.TekInstr.Wpf;

internal static unsafe partial class Module1
{
    public static bool debugFlag;

    private const int MaxDataTraces = 16;
    private const int MaxMarkers = 16;

    #region Numbers

    [ThreadStatic]
    private static IntPtr s_strBuf;

    /// <summary>
    /// The engine's static string buffer: each thread keeps the last string it was handed.
    /// </summary>
    private static char* StaticString(string text)
    {
        if (s_strBuf != IntPtr.Zero)
        {
            Marshal.FreeHGlobal(s_strBuf);
        }
        s_strBuf = Marshal.StringToHGlobalUni(text);
        return (char*) s_strBuf;
    }

    /// <summary>
    /// The value with len significant digits (all that are needed when len is 0 or less).
    /// </summary>
    public static char* str_float(double value, int len)
    {
        return StaticString(value.ToString(len > 0 ? "G" + len : "G", CultureInfo.InvariantCulture));
    }

    public static char* str_db(double value)
    {
        return StaticString(value.ToString("F2", CultureInfo.InvariantCulture) + " dB");
    }

    /// <summary>
    /// Digits after the decimal point to show value at resolution res: enough for one step of
    /// res (0.001 gives 3, 0.25 gives 1, 10 gives 0). Without a resolution (res of 0 or less) the
    /// value keeps 6 significant digits, or 9 for a frequency.
    /// </summary>
    public static int digits_res(double value, double res, bool isFrequency)
    {
        if (res > 0)
        {
            return Math.Max(0, (int) Math.Ceiling(-Math.Log10(res) - 1e-9));
        }
        int significant = isFrequency ? 9 : 6;
        int intDigits = (value == 0) ? 1 : (int) Math.Floor(Math.Log10(Math.Abs(value))) + 1;
        return Math.Max(0, Math.Min(significant - intDigits, 15));
    }

    #endregion

    #region Memory and strings

    public static void* memalloc(int bytes)
    {
        byte* p = (byte*) Marshal.AllocHGlobal(bytes).ToPointer();
        for (int i = 0; i < bytes; i++)
        {
            p[i] = 0;
        }
        return p;
    }

    public static void memfree(void* p)
    {
        if (p != null)
        {
            Marshal.FreeHGlobal(new IntPtr(p));
        }
    }

    private static Data_t* s_emptyData;

    /// <summary>
    /// The string data of a _bstr_t; an empty one answers with an empty string.
    /// </summary>
    public static void* afn(_bstr_t* bstr)
    {
        if (bstr->m_Data != null)
        {
            return bstr->m_Data;
        }
        if (s_emptyData == null)
        {
            Data_t* empty = (Data_t*) memalloc(sizeof(Data_t));
            empty->m_wstr = (char*) memalloc(2);
            s_emptyData = empty;
        }
        return s_emptyData;
    }

    #endregion

    #region Trace record

    /// <summary>
    /// A new trace record with the engine's defaults. OnTraceDestruct and memfree release it.
    /// </summary>
    public static TraceStruct* TraceNew()
    {
        TraceStruct* trc = (TraceStruct*) memalloc(sizeof(TraceStruct));
        trc->Tid = GetCurrentThreadId();
        trc->Scale = 1.0;
        trc->yScaleFactor = 1.0;
        trc->inputImpedance = 50.0;
        trc->isVisible = 1;
        trc->isXVisible = 1;
        trc->isYVisible = 1;
        trc->xyIsForeColor = 1;
        trc->boxType = (int) BorderType.Single;
        trc->xGridLines = 10;
        trc->yGridLines = 10;
        trc->xGridLineType = (int) GridDrawType.Dotted;
        trc->yGridLineType = (int) GridDrawType.Dotted;
        trc->lineWidth_Grid = 10;
        trc->lineWidthBox_Grid = 10;
        trc->rgbGridLine = 0x808080;
        trc->rgbBoxGridLine = 0xC0C0C0;
        trc->rgbFgndText = 0xFFFFFF;
        trc->rgbXTextEtchText = 0xFFFFFF;
        trc->rgbYTextEtchText = 0xFFFFFF;
        trc->FgClr = 0xFFFFFF;
        trc->nGraphTypes = 1;
        trc->nLineWidths = 1;
        trc->lineWidth[0] = 10;
        trc->nBarColors = 8;
        trc->nSegColors = 8;
        trc->nMapUserColors = 8;
        int[] palette = { 0x00FFFF, 0xFFFF00, 0xFF00FF, 0x00FF00, 0x0080FF, 0xFF8000, 0x8080FF, 0xFFFFFF };
        for (int i = 0; i < 8; i++)
        {
            trc->rgbBar[i] = palette[i];
            trc->rgbSeg[i] = palette[7 - i];
            trc->mapUserColors[i] = palette[i];
        }
        trc->allowNewScan = 1;
        trc->mapMaxScans = 100;
        trc->mapColorCount = 16;
        trc->traceAvgCount = 1;
        trc->sumCountUpdateCount = 1;
        trc->mkrLineWidth = 10;
        trc->mkrIsAnnotVisible = 1;
        trc->mkrIsKeyEnable = 1;
        trc->mkrIsMouseEnable = 1;
        trc->IsUseMouseWheel = true;
        trc->IsUseKeyEvents = true;
        trc->DrawMutex = CreateMutexA(null, 0, null);
        return trc;
    }

    /// <summary>
    /// Frees what the record owns; the caller has already released its data traces.
    /// </summary>
    public static void OnTraceDestruct(TraceStruct* trc)
    {
        _bstr_t* texts = (_bstr_t*) &trc->g_Text;
        for (int i = 0; i < GridText.Count; i++)
        {
            TrcWrapper.stringToBstr(texts + i, null);
        }
        _bstr_t* strings = (_bstr_t*) (((byte*) trc) + 1720);
        for (int i = 0; i < 8; i++)
        {
            TrcWrapper.stringToBstr(strings + i, null);
        }
        MarkerPropAlloc(trc, 0);
        memfree(trc->rText);
        trc->rText = null;
        memfree(trc->rSegs);
        trc->rSegs = null;
        BufferFree(trc);
        if (trc->DrawMutex != null)
        {
            CloseHandle(trc->DrawMutex);
            trc->DrawMutex = null;
        }
        s_scanTimes.Remove(new IntPtr(trc));
    }

    /// <summary>
    /// The last graph control is gone: its thread's hooks are removed.
    /// </summary>
    public static void OnLastCtlRemoved()
    {
        if (DrawEngineCtl.s_oldKeyboard != IntPtr.Zero)
        {
            UnhookWindowsHookEx(DrawEngineCtl.s_oldKeyboard);
            DrawEngineCtl.s_oldKeyboard = IntPtr.Zero;
        }
        if (DrawEngineCtl.s_oldMsgFilter != IntPtr.Zero)
        {
            UnhookWindowsHookEx(DrawEngineCtl.s_oldMsgFilter);
            DrawEngineCtl.s_oldMsgFilter = IntPtr.Zero;
        }
    }

    #endregion

    #region Message hooks

    private const int WH_KEYBOARD = 2;
    private const int WH_GETMESSAGE = 3;
    private const uint WM_MOUSEWHEEL = 0x020A;
    private static HookProc s_keyboardProc = KeyboardProc;
    private static HookProc s_msgProc = MsgProc;
    private static HookProc s_textMsgProc = TextMsgProc;

    /// <summary>
    /// Hooks the thread of the first graph control: keys for the key-translation control and the
    /// mouse wheel for the focused control.
    /// </summary>
    public static void TrcMsgInit()
    {
        DrawEngineCtl.s_oldKeyboard = SetWindowsHookExW(WH_KEYBOARD, s_keyboardProc, IntPtr.Zero, GetCurrentThreadId());
        DrawEngineCtl.s_oldMsgFilter = SetWindowsHookExW(WH_GETMESSAGE, s_msgProc, IntPtr.Zero, GetCurrentThreadId());
    }

    /// <summary>
    /// The arrow, Home and End keys go to the key-translation control and are kept from the
    /// window; other keys pass on.
    /// </summary>
    private static IntPtr KeyboardProc(int code, IntPtr wParam, IntPtr lParam)
    {
        DrawEngineCtl ctl = DrawEngineCtl.s_focusTranslateCtl;
        if (code >= 0 && ctl != null)
        {
            Key key = KeyInterop.KeyFromVirtualKey(wParam.ToInt32());
            switch (key)
            {
                case Key.Left:
                case Key.Right:
                case Key.Up:
                case Key.Down:
                case Key.Home:
                case Key.End:
                    bool isControl = GetKeyState(0x11) < 0;
                    bool isShift = GetKeyState(0x10) < 0;
                    DrawEngineCtl.s_iOnKey = (uint) wParam.ToInt32();
                    DrawEngineCtl.s_keyModifier = (isControl ? 1 : 0) | (isShift ? 2 : 0);
                    ctl.OnKey(key, isControl, isShift, (lParam.ToInt64() & 0x80000000) == 0);
                    return new IntPtr(1);
            }
        }
        return CallNextHookEx(DrawEngineCtl.s_oldKeyboard, code, wParam, lParam);
    }

    private static IntPtr MsgProc(int code, IntPtr wParam, IntPtr lParam)
    {
        if (code >= 0)
        {
            MSG* msg = (MSG*) lParam.ToPointer();
            DrawEngineCtl ctl = DrawEngineCtl.s_focusCtl;
            if (msg->message == WM_MOUSEWHEEL && ctl != null)
            {
                ctl.MsgMouseWheel(msg->wParam, msg->lParam);
            }
        }
        return CallNextHookEx(DrawEngineCtl.s_oldMsgFilter, code, wParam, lParam);
    }

    /// <summary>
    /// The shared message filter of the text tables: the mouse wheel goes to the focused table.
    /// </summary>
    public static void TxtMsgInit()
    {
        TextTableCtl.s_oldTextMsgFilter = (HHOOK__*) SetWindowsHookExW(WH_GETMESSAGE, s_textMsgProc, IntPtr.Zero, GetCurrentThreadId()).ToPointer();
    }

    public static void TxtMsgCleanUp()
    {
        if (TextTableCtl.s_oldTextMsgFilter != null)
        {
            UnhookWindowsHookEx(new IntPtr(TextTableCtl.s_oldTextMsgFilter));
            TextTableCtl.s_oldTextMsgFilter = null;
        }
    }

    private static IntPtr TextMsgProc(int code, IntPtr wParam, IntPtr lParam)
    {
        if (code >= 0)
        {
            MSG* msg = (MSG*) lParam.ToPointer();
            TextTableCtl ctl = TextTableCtl.s_focusTextCtl;
            if (msg->message == WM_MOUSEWHEEL && ctl != null)
            {
                ctl.MsgMouseWheel(msg->wParam, msg->lParam);
            }
        }
        return CallNextHookEx(new IntPtr(TextTableCtl.s_oldTextMsgFilter), code, wParam, lParam);
    }

    #endregion

    #region Data

    public static int tracePoints(TraceStruct* trc, int inx)
    {
        return (inx >= 0 && inx < trc->nNumDataTraces) ? trc->rDataTrace[inx].nPoints : 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool isComplexData(TraceStruct* trc, int inx)
    {
        return inx >= 0 && inx < trc->nNumDataTraces && trc->rDataTrace[inx].bComplex != 0;
    }

    /// <summary>
    /// Sizes the table of data traces, keeping the traces that stay; at most 16.
    /// </summary>
    public static void DataTraceAlloc(TraceStruct* trc, int count)
    {
        count = Math.Max(0, Math.Min(count, MaxDataTraces));
        int old = trc->nNumDataTraces;
        for (int i = count; i < old; i++)
        {
            memfree(trc->rDataTrace[i].rValues);
        }
        DataTrace* table = (count > 0) ? (DataTrace*) memalloc(count * sizeof(DataTrace)) : null;
        for (int i = 0; i < count; i++)
        {
            if (i < old)
            {
                table[i] = trc->rDataTrace[i];
            }
            else
            {
                table[i].xDelta = 1.0;
            }
        }
        memfree(trc->rDataTrace);
        trc->rDataTrace = table;
        trc->nNumDataTraces = count;
    }

    /// <summary>
    /// Gives data trace inx a buffer for nPoints points of 1 to 3 values (x, real, imaginary) and
    /// returns it; 0 points frees it.
    /// </summary>
    public static double* DataTraceBuffer(TraceStruct* trc, int inx, int nPoints, bool bComplex, bool bX)
    {
        DataTrace* dt = trc->rDataTrace + inx;
        memfree(dt->rValues);
        dt->rValues = null;
        dt->nPoints = Math.Max(0, nPoints);
        dt->bComplex = (byte) (bComplex ? 1 : 0);
        dt->bX = (byte) (bX ? 1 : 0);
        if (dt->nPoints > 0)
        {
            dt->rValues = (double*) memalloc(dt->nPoints * ValuesPerPoint(dt) * sizeof(double));
        }
        return dt->rValues;
    }

    private static int ValuesPerPoint(DataTrace* dt)
    {
        return 1 + dt->bX + dt->bComplex;
    }

    private static Dictionary<IntPtr, List<double>> s_scanTimes = new Dictionary<IntPtr, List<double>>();

    /// <summary>
    /// New data arrived in trace inx: the extents, the bars and the scans follow it, markers that
    /// track the peak move to it and the others keep their point. The control then redraws.
    /// </summary>
    public static void OnTraceDataSet(TraceStruct* trc, int inx)
    {
        DataExtents(trc);
        trc->nBarCount = tracePoints(trc, 0);
        if (trc->resetOnNextOutput != 0)
        {
            trc->traceScanCol = 0;
            trc->traceScanLimit = 0;
            s_scanTimes.Remove(new IntPtr(trc));
            trc->resetOnNextOutput = 0;
        }
        if (inx == 0 && trc->allowNewScan != 0 && (trc->bNewScan != 0 || trc->mapType != (int) MapType.None))
        {
            List<double> times;
            if (!s_scanTimes.TryGetValue(new IntPtr(trc), out times))
            {
                times = new List<double>();
                s_scanTimes[new IntPtr(trc)] = times;
            }
            times.Add(Environment.TickCount / 1000.0);
            trc->traceScanCol++;
            trc->traceScanLimit = Math.Min(trc->traceScanCol, Math.Max(1, trc->mapMaxScans));
            trc->bNewScan = 0;
        }
        for (int i = 0; i < trc->nMkrCount; i++)
        {
            MarkerProp* m = trc->rMarkers + i;
            if (m->iTrace != inx)
            {
                continue;
            }
            if (m->isPeakSearch != 0)
            {
                MoveMarker(trc, i, PeakPnt(trc, inx, true), true);
            }
            else if (m->isOnDataPoint != 0)
            {
                PlaceMarker(trc, m, m->position);
            }
        }
        trc->IsDataChanged = true;
        trc->IsChanged = true;
        trc->IsUpdateDataTimerReq = true;
    }

    /// <summary>
    /// The smallest and largest x and real y over all traces.
    /// </summary>
    private static void DataExtents(TraceStruct* trc)
    {
        double xMin = double.MaxValue, xMax = double.MinValue, yMin = double.MaxValue, yMax = double.MinValue;
        for (int t = 0; t < trc->nNumDataTraces; t++)
        {
            int n = tracePoints(trc, t);
            for (int i = 0; i < n; i++)
            {
                double x = XPnt(trc, i, t), y = YPnt(trc, i, t);
                xMin = Math.Min(xMin, x);
                xMax = Math.Max(xMax, x);
                yMin = Math.Min(yMin, y);
                yMax = Math.Max(yMax, y);
            }
        }
        if (xMin > xMax)
        {
            xMin = xMax = yMin = yMax = 0;
        }
        trc->displayScanMemLeftX = xMin;
        trc->displayScanMemRightX = xMax;
        trc->displayScanMemBottomY = yMin;
        trc->displayScanMemTopY = yMax;
    }

    internal static double XPnt(TraceStruct* trc, int inx, int iTrace)
    {
        if (iTrace < 0 || iTrace >= trc->nNumDataTraces)
        {
            return 0;
        }
        DataTrace* dt = trc->rDataTrace + iTrace;
        if (dt->bX != 0 && inx >= 0 && inx < dt->nPoints)
        {
            return dt->rValues[inx * ValuesPerPoint(dt)];
        }
        return dt->xFirst + inx * dt->xDelta;
    }

    internal static double YPnt(TraceStruct* trc, int inx, int iTrace)
    {
        if (inx < 0 || inx >= tracePoints(trc, iTrace))
        {
            return 0;
        }
        DataTrace* dt = trc->rDataTrace + iTrace;
        return dt->rValues[inx * ValuesPerPoint(dt) + dt->bX];
    }

    public static short TraceBarPnt(TraceStruct* trc, int inx)
    {
        return (short) NativeMethods.TraceYAxisToPix(trc, YPnt(trc, inx, 0), true);
    }

    /// <summary>
    /// The segment of point inx of trace 0: from the table SegsSet gave, else the points split
    /// evenly into the trace's segments.
    /// </summary>
    public static short TraceSegPnt(TraceStruct* trc, int inx)
    {
        int n = tracePoints(trc, 0);
        if (inx < 0 || inx >= n)
        {
            return 0;
        }
        if (trc->rSegs != null)
        {
            return trc->rSegs[inx];
        }
        int segs = trc->rDataTrace[0].nSegCount;
        return (short) (segs > 0 ? (long) inx * segs / n : 0);
    }

    /// <summary>
    /// Takes one segment number per point of trace 0 from segs; null drops the table.
    /// </summary>
    public static void TraceSegsSet(TraceStruct* trc, short* segs)
    {
        memfree(trc->rSegs);
        trc->rSegs = null;
        int n = tracePoints(trc, 0);
        if (segs != null && n > 0)
        {
            trc->rSegs = (short*) memalloc(n * sizeof(short));
            for (int i = 0; i < n; i++)
            {
                trc->rSegs[i] = segs[i];
            }
        }
    }

    internal static double TimeAtScan(TraceStruct* trc, int scan)
    {
        List<double> times;
        if (!s_scanTimes.TryGetValue(new IntPtr(trc), out times) || scan < 0 || scan >= times.Count)
        {
            return 0;
        }
        return times[scan] - times[0];
    }

    #endregion

    #region Markers

    /// <summary>
    /// Sizes the marker table, at most 16; new markers are visible and sit on the first point.
    /// </summary>
    public static void MarkerPropAlloc(TraceStruct* trc, int count)
    {
        count = Math.Max(0, Math.Min(count, MaxMarkers));
        MarkerProp* table = (count > 0) ? (MarkerProp*) memalloc(count * sizeof(MarkerProp)) : null;
        for (int i = 0; i < count; i++)
        {
            if (i < trc->nMkrCount)
            {
                table[i] = trc->rMarkers[i];
            }
            else
            {
                table[i].isVisible = 1;
                table[i].isOnDataPoint = 1;
                PlaceMarker(trc, table + i, 0);
            }
        }
        memfree(trc->rMarkers);
        trc->rMarkers = table;
        trc->nMkrCount = count;
    }

    public static int MkrPosition(TraceStruct* trc, MarkerProp* mkr)
    {
        return mkr->position;
    }

    public static double MkrPositionSeg(TraceStruct* trc, MarkerProp* mkr)
    {
        return mkr->seg;
    }

    /// <summary>
    /// A marker's z is where it sits across the x axis, from 0 at the left to 1 at the right.
    /// </summary>
    public static double MkrPositionZ(TraceStruct* trc, MarkerProp* mkr)
    {
        return NativeMethods.XToRel(trc, mkr->x);
    }

    public static void TraceSetMkrPosition(TraceStruct* trc, int pos, int iMkr)
    {
        MoveMarker(trc, iMkr, pos, false);
    }

    /// <summary>
    /// A marker on a data point goes to the point nearest x; another takes x as it is.
    /// </summary>
    public static void TraceSetMkrX(TraceStruct* trc, double value, int iMkr)
    {
        MarkerProp* m = trc->rMarkers + iMkr;
        int pos = NativeMethods.TraceXAxisToPnt(trc, value, m->iTrace);
        if (m->isOnDataPoint != 0)
        {
            MoveMarker(trc, iMkr, pos, false);
            return;
        }
        m->position = Math.Max(pos, 0);
        m->x = value;
        m->isPeakSearch = 0;
        MarkerMoved(trc, iMkr);
    }

    public static void TraceSetMkrY(TraceStruct* trc, double value, int iMkr)
    {
        trc->rMarkers[iMkr].y = value;
        MarkerMoved(trc, iMkr);
    }

    public static void TraceSetMkrZ(TraceStruct* trc, double value, int iMkr)
    {
        TraceSetMkrX(trc, NativeMethods.RelToX(trc, value), iMkr);
    }

    public static void TraceSetMkrSeg(TraceStruct* trc, double value, int iMkr)
    {
        trc->rMarkers[iMkr].seg = value;
        MarkerMoved(trc, iMkr);
    }

    /// <summary>
    /// A map marker selects the scan at that time.
    /// </summary>
    public static void TraceSetMkrScanTime(TraceStruct* trc, double value, int iMkr)
    {
        trc->rMarkers[iMkr].scanTime = value;
        trc->mapMarkerScanSelect[0] = 1;
        MarkerMoved(trc, iMkr);
    }

    /// <summary>
    /// Peak search and steps on the marker's trace. Moving to the peak keeps the marker on the
    /// peak of later data; any other move ends that.
    /// </summary>
    public static void TraceSetMkrMove(TraceStruct* trc, MOVE_TYPE move, int iMkr)
    {
        MarkerProp* m = trc->rMarkers + iMkr;
        int n = tracePoints(trc, m->iTrace);
        if (n == 0)
        {
            return;
        }
        int pos = m->position;
        switch (move)
        {
            case MOVE_TYPE.Peak:
                pos = PeakPnt(trc, m->iTrace, true);
                break;
            case MOVE_TYPE.Minimum:
                pos = PeakPnt(trc, m->iTrace, false);
                break;
            case MOVE_TYPE.NextPeakLeft:
                for (int i = pos - 1; i >= 0; i--)
                {
                    if (IsLocalPeak(trc, m->iTrace, i, n))
                    {
                        pos = i;
                        break;
                    }
                }
                break;
            case MOVE_TYPE.NextPeakRight:
                for (int i = pos + 1; i < n; i++)
                {
                    if (IsLocalPeak(trc, m->iTrace, i, n))
                    {
                        pos = i;
                        break;
                    }
                }
                break;
            case MOVE_TYPE.Left:
                pos--;
                break;
            case MOVE_TYPE.Right:
                pos++;
                break;
            case MOVE_TYPE.First:
                pos = 0;
                break;
            case MOVE_TYPE.Last:
                pos = n - 1;
                break;
        }
        MoveMarker(trc, iMkr, pos, move == MOVE_TYPE.Peak);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool TraceGetMkrPeakSearch(TraceStruct* trc, int iMkr)
    {
        return trc->rMarkers[iMkr].isPeakSearch != 0;
    }

    private static bool IsLocalPeak(TraceStruct* trc, int iTrace, int i, int n)
    {
        double y = YPnt(trc, i, iTrace);
        return (i == 0 || y > YPnt(trc, i - 1, iTrace)) && (i == n - 1 || y >= YPnt(trc, i + 1, iTrace));
    }

    /// <summary>
    /// The point of the largest (or smallest) value, the first one where several are equal.
    /// </summary>
    private static int PeakPnt(TraceStruct* trc, int iTrace, bool isMax)
    {
        int n = tracePoints(trc, iTrace);
        int best = 0;
        for (int i = 1; i < n; i++)
        {
            double y = YPnt(trc, i, iTrace), b = YPnt(trc, best, iTrace);
            if (isMax ? y > b : y < b)
            {
                best = i;
            }
        }
        return best;
    }

    private static void PlaceMarker(TraceStruct* trc, MarkerProp* m, int pos)
    {
        int n = tracePoints(trc, m->iTrace);
        m->position = Math.Max(0, Math.Min(pos, n - 1));
        m->x = XPnt(trc, m->position, m->iTrace);
        m->y = YPnt(trc, m->position, m->iTrace);
    }

    private static void MoveMarker(TraceStruct* trc, int iMkr, int pos, bool isPeakSearch)
    {
        MarkerProp* m = trc->rMarkers + iMkr;
        PlaceMarker(trc, m, pos);
        m->isPeakSearch = (byte) (isPeakSearch ? 1 : 0);
        MarkerMoved(trc, iMkr);
    }

    /// <summary>
    /// Tells the control that owns the record: linked controls follow and the markers redraw.
    /// </summary>
    private static void MarkerMoved(TraceStruct* trc, int iMkr)
    {
        MarkerProp* m = trc->rMarkers + iMkr;
        m->isMoved = 1;
        DrawEngineCtl.CtlOnMoveMarker(new IntPtr(trc->TrcCtlWndFirstCtlInx), (short) iMkr, NativeMethods.XToRel(trc, m->x), m->seg);
    }

    #endregion

    #region Drawing

    private const uint SRCCOPY = 0x00CC0020;

    private static void BufferFree(TraceStruct* trc)
    {
        if (trc->MemDcDraw != null)
        {
            SelectObject(trc->MemDcDraw, trc->hBmpOld);
            DeleteObject(trc->hBmpDraw);
            DeleteDC(trc->MemDcDraw);
        }
        trc->MemDcDraw = null;
        trc->hBmpDraw = null;
        trc->bmpWidth = 0;
        trc->bmpHeight = 0;
    }

    private static void BufferAlloc(TraceStruct* trc, HDC__* hdc, int width, int height)
    {
        BufferFree(trc);
        HDC__* screen = (hdc == null) ? GetDC(IntPtr.Zero) : hdc;
        trc->MemDcDraw = CreateCompatibleDC(screen);
        trc->hBmpDraw = CreateCompatibleBitmap(screen, width, height);
        trc->hBmpOld = SelectObject(trc->MemDcDraw, trc->hBmpDraw);
        trc->bmpWidth = width;
        trc->bmpHeight = height;
        if (hdc == null)
        {
            ReleaseDC(IntPtr.Zero, screen);
        }
    }

    /// <summary>
    /// Draws the whole graph into the record's back buffer, raising the control's draw events at
    /// each stage, then copies the buffer to hdc (when there is one).
    /// </summary>
    public static void TraceDraw(TraceStruct* trc, HDC__* hdc)
    {
        int width = trc->ClientRect.right - trc->ClientRect.left;
        int height = trc->ClientRect.bottom - trc->ClientRect.top;
        if (width <= 0 || height <= 0)
        {
            return;
        }
        if (trc->IsSizeChanged || trc->MemDcDraw == null || trc->bmpWidth != width || trc->bmpHeight != height)
        {
            BufferAlloc(trc, hdc, width, height);
        }
        HDC__* dc = trc->MemDcDraw;
        DrawEngineCtl ctl = DrawEngineCtl.CtlFromThis(new IntPtr(trc->TrcCtlWndFirstCtlInx));
        IntPtr p = new IntPtr(trc), h = new IntPtr(dc);
        NativeMethods.Layout(trc);

        ctl.CtlOnDrawBeforeBackground(p, h, h);
        FillColor(dc, &trc->ClientRect, trc->BkClr);
        if (trc->isVisible != 0)
        {
            DrawGrid(trc, dc);
            DrawAnnotation(trc, dc);
        }
        ctl.CtlOnDrawBackground(p, h, h);
        if (trc->isVisible != 0)
        {
            ctl.CtlOnDrawBeforeData(p, h, h);
            ctl.CtlChainDrawData(p, h, h);
            TraceDrawData(trc, dc);
            ctl.CtlOnDrawData(p, h, h);
            ctl.CtlOnDrawBeforeMarker(p, h, h);
            DrawMarkers(trc, dc, ctl);
            if (trc->mkrIsCustom != 0)
            {
                ctl.CtlOnDrawCustomMarker(p, h, h);
            }
            ctl.CtlOnDrawMarker(p, h, h);
        }
        trc->IsChanged = false;
        trc->LayoutDirty = false;
        trc->IsDataChanged = false;
        trc->IsSizeChanged = false;
        trc->mapBitsInvalid = 0;
        if (hdc != null)
        {
            BitBlt(hdc, 0, 0, width, height, dc, 0, 0, SRCCOPY);
        }
    }

    /// <summary>
    /// Draws each data trace as a polyline into dc, between the control's trace events.
    /// </summary>
    public static void TraceDrawData(TraceStruct* trc, HDC__* dc)
    {
        DrawEngineCtl ctl = DrawEngineCtl.CtlFromThis(new IntPtr(trc->TrcCtlWndFirstCtlInx));
        IntPtr p = new IntPtr(trc), h = new IntPtr(dc);
        NativeMethods.Layout(trc);
        for (int t = 0; t < trc->nNumDataTraces; t++)
        {
            int n = tracePoints(trc, t);
            trc->ThisTrcInx = t;
            ctl.CtlOnDrawBeforeDataTrace(p, h, h);
            if (n > 0)
            {
                int color = trc->nDrawColors > 0 ? trc->rgbDraw[t % trc->nDrawColors] : 0x00FFFF;
                void* pen = CreatePen(0, TrcWrapper.getDrawPenTypeWidth(trc, t, PEN_TYPE.PEN_TYPE_TRACE), color);
                void* oldPen = SelectObject(dc, pen);
                tagPOINT* pts = (tagPOINT*) memalloc(Math.Max(n, 2) * sizeof(tagPOINT));
                for (int i = 0; i < n; i++)
                {
                    pts[i].x = NativeMethods.TraceXAxisToPix(trc, XPnt(trc, i, t), true);
                    pts[i].y = NativeMethods.TraceYAxisToPix(trc, YPnt(trc, i, t), true);
                }
                if (n == 1)
                {
                    pts[1].x = pts[0].x + 1;
                    pts[1].y = pts[0].y;
                }
                Polyline(dc, pts, Math.Max(n, 2));
                memfree(pts);
                SelectObject(dc, oldPen);
                DeleteObject(pen);
            }
            ctl.CtlOnDrawDataTrace(p, h, h);
        }
    }

    private static void FillColor(HDC__* dc, tagRECT* rc, int color)
    {
        void* brush = CreateSolidBrush(color);
        FillRect(dc, rc, brush);
        DeleteObject(brush);
    }

    private static void DrawGrid(TraceStruct* trc, HDC__* dc)
    {
        tagRECT rc = trc->graphRect;
        FillColor(dc, &rc, trc->rgbBackGridLine);
        void* pen = CreatePen(trc->xGridLineType == (int) GridDrawType.Dotted ? 2 : 0, TrcWrapper.getDrawPenTypeWidth(trc, 0, PEN_TYPE.PEN_TYPE_GRID), trc->rgbGridLine);
        void* oldPen = SelectObject(dc, pen);
        if (trc->xGridLineType != (int) GridDrawType.None)
        {
            for (int i = 1; i < trc->xGridLines; i++)
            {
                int x = rc.left + (rc.right - rc.left) * i / trc->xGridLines;
                MoveToEx(dc, x, rc.top, null);
                LineTo(dc, x, rc.bottom);
            }
        }
        if (trc->yGridLineType != (int) GridDrawType.None)
        {
            for (int i = 1; i < trc->yGridLines; i++)
            {
                int y = rc.top + (rc.bottom - rc.top) * i / trc->yGridLines;
                MoveToEx(dc, rc.left, y, null);
                LineTo(dc, rc.right, y);
            }
        }
        SelectObject(dc, oldPen);
        DeleteObject(pen);
        if (trc->boxType != (int) BorderType.None)
        {
            pen = CreatePen(0, TrcWrapper.getDrawPenTypeWidth(trc, 0, PEN_TYPE.PEN_TYPE_BOX), trc->rgbBoxGridLine);
            oldPen = SelectObject(dc, pen);
            void* oldBrush = SelectObject(dc, GetStockObject(5));
            Rectangle(dc, rc.left, rc.top, rc.right, rc.bottom);
            SelectObject(dc, oldBrush);
            SelectObject(dc, oldPen);
            DeleteObject(pen);
        }
    }

    private static void Text(HDC__* dc, int x, int y, string text)
    {
        if (!string.IsNullOrEmpty(text))
        {
            TextOutW(dc, x, y, text, text.Length);
        }
    }

    private static string Label(double value, _bstr_t* unit)
    {
        return new string(str_float(value, 5)) + " " + new string(TrcWrapper.bstrToString(unit));
    }

    /// <summary>
    /// The title, the axis limits with their units, the axis titles and the corner texts.
    /// </summary>
    private static void DrawAnnotation(TraceStruct* trc, HDC__* dc)
    {
        tagRECT rc = trc->graphRect;
        int line = NativeMethods.LineHeight(trc);
        void* oldFont = SelectObject(dc, trc->Hfont.ToPointer());
        SetBkMode(dc, 1);
        SetTextColor(dc, trc->FgClr);
        Text(dc, rc.left, trc->ClientRect.top, new string(TrcWrapper.bstrToString(&trc->Title)));
        if (trc->isYVisible != 0)
        {
            SetTextColor(dc, trc->xyIsForeColor != 0 ? trc->FgClr : trc->rgbYTextEtchText);
            Text(dc, trc->ClientRect.left + 2, rc.top, Label(trc->yAxisMax, &trc->yUnit));
            Text(dc, trc->ClientRect.left + 2, rc.bottom - line, Label(trc->yAxisMin, &trc->yUnit));
            Text(dc, trc->ClientRect.left + 2, (rc.top + rc.bottom - line) / 2, new string(TrcWrapper.bstrToString(&trc->szYText)));
        }
        if (trc->isXVisible != 0)
        {
            SetTextColor(dc, trc->xyIsForeColor != 0 ? trc->FgClr : trc->rgbXTextEtchText);
            Text(dc, rc.left, rc.bottom + 2, Label(trc->xAxisMin, &trc->xUnit));
            Text(dc, (rc.left + rc.right) / 2, rc.bottom + 2, new string(TrcWrapper.bstrToString(&trc->szXText)));
            string right = Label(trc->xAxisMax, &trc->xUnit);
            Text(dc, Math.Max(rc.left, rc.right - right.Length * line / 2), rc.bottom + 2, right);
        }
        SetTextColor(dc, trc->FgClr);
        string[] corners = TrcWrapper.CArr2StringArr((_bstr_t*) &trc->g_Text);
        Text(dc, rc.left + 2, rc.top + 2, corners[0]);
        Text(dc, rc.right - corners[1].Length * line / 2 - 2, rc.top + 2, corners[1]);
        Text(dc, rc.left + 2, rc.bottom - line - 2, corners[2]);
        Text(dc, rc.right - corners[3].Length * line / 2 - 2, rc.bottom - line - 2, corners[3]);
        SelectObject(dc, oldFont);
    }

    /// <summary>
    /// Each visible marker as a diamond at its point, numbered when marker annotation is on; its
    /// screen point is kept in the record.
    /// </summary>
    private static void DrawMarkers(TraceStruct* trc, HDC__* dc, DrawEngineCtl ctl)
    {
        IntPtr p = new IntPtr(trc), h = new IntPtr(dc);
        int size = 6;
        for (int i = 0; i < trc->nMkrCount; i++)
        {
            MarkerProp* m = trc->rMarkers + i;
            if (m->isVisible == 0)
            {
                continue;
            }
            ctl.CtlOnDrawBeforeMarkerInx(p, h, h, (short) i);
            double y = (m->isOnDataPoint != 0) ? YPnt(trc, m->position, m->iTrace) : m->y;
            m->ptX = (short) NativeMethods.TraceXAxisToPix(trc, m->x, true);
            m->ptY = (short) NativeMethods.TraceYAxisToPix(trc, y, true);
            void* pen = CreatePen(0, Math.Max(1, trc->mkrLineWidth / 10), m->rgb);
            void* oldPen = SelectObject(dc, pen);
            MoveToEx(dc, m->ptX, m->ptY - size, null);
            LineTo(dc, m->ptX + size, m->ptY);
            LineTo(dc, m->ptX, m->ptY + size);
            LineTo(dc, m->ptX - size, m->ptY);
            LineTo(dc, m->ptX, m->ptY - size);
            SelectObject(dc, oldPen);
            DeleteObject(pen);
            if (trc->mkrIsAnnotVisible != 0)
            {
                SetBkMode(dc, 1);
                SetTextColor(dc, m->rgb);
                Text(dc, m->ptX + size, m->ptY - 3 * size, (i + 1).ToString(CultureInfo.InvariantCulture));
            }
            if (m->isMoved != 0)
            {
                m->isMoved = 0;
                ctl.CtlOnDrawMoveMarkerInx(p, h, h, (short) i);
            }
            ctl.CtlOnDrawMarkerInx(p, h, h, (short) i);
        }
    }

    #endregion
}
