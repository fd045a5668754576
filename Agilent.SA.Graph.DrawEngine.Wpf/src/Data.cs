/*
 * Exposes a native trace structure, reached through the control's Trace pointer, as managed
 * properties and a list of per-trace wrappers. The constructor creates one Trace per native data
 * trace, and the Count setter keeps that list matched to nNumDataTraces after the native allocator
 * resizes it. The data-loading methods and the per-trace properties pass through to trace 0, so
 * they need at least one entry in the list. Most setters write straight into the native struct and
 * invalidate the control only when the stored value actually changes.
 */
namespace Agilent.SA.Graph.DrawEngine.Wpf
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using Agilent.SA.TekInstr.Wpf;

    public partial class Data
    {
        /// <summary>
        /// Owning control; setters call it to invalidate, and Count calls it to refresh after
        /// clearing traces.
        /// </summary>
        private DrawEngineCtl m_trcCtl;
        /// <summary>
        /// Points into native memory supplied by the control; every Trace built here is given the
        /// same control, so they all read and write this same struct.
        /// </summary>
        private unsafe TraceStruct* m_trc;
        /// <summary>
        /// Trace wrappers whose list position equals the data trace index each was built with;
        /// indexing and Count rely on that match.
        /// </summary>
        private ArrayList m_dataTraces;
        /// <summary>
        /// Builds wrappers only for the data traces that already exist natively; if nNumDataTraces
        /// is zero or negative the list stays empty, and every member that goes through this[0]
        /// then throws.
        /// </summary>
        protected internal unsafe Data(DrawEngineCtl trcCtl)
        {
            this.m_trcCtl = trcCtl;
            this.m_trc = (TraceStruct*) trcCtl.Trace.ToPointer();
            this.m_dataTraces = new ArrayList();
            // The guarded do-while works as a for loop: with nNumDataTraces of 3 it adds traces 0,
            // 1 and 2.
            int cnt = 0;
            if (0 < this.m_trc->nNumDataTraces)
            {
                do
                {
                    this.m_dataTraces.Add(new Trace(trcCtl, cnt));
                    cnt++;
                }
                while (cnt < this.m_trc->nNumDataTraces);
            }
        }

        /// <summary>
        /// Loads only trace 0; the other traces are loaded through the indexer, as in
        /// this[1].DataSet(...).
        /// </summary>
        public void DataSet(float[] arrData, [MarshalAs(UnmanagedType.U1)] bool bComplex, [MarshalAs(UnmanagedType.U1)] bool bX, int nCnt, int nOffset)
        {
            this[0].DataSet(arrData, bComplex, bX, nCnt, nOffset);
        }

        public void DataSet(double[] arrData, [MarshalAs(UnmanagedType.U1)] bool bComplex, [MarshalAs(UnmanagedType.U1)] bool bX, int nCnt, int nOffset)
        {
            this[0].DataSet(arrData, bComplex, bX, nCnt, nOffset);
        }

        /// <summary>
        /// Like DataSet, this loads only trace 0, passing the separate X, real and imaginary arrays
        /// through unchanged.
        /// </summary>
        public void DataXYSet(double[] arrX, float[] arrYReal, float[] arrYImag, int nCnt, int nOffset)
        {
            this[0].DataXYSet(arrX, arrYReal, arrYImag, nCnt, nOffset);
        }

        public void DataXYSet(double[] arrX, double[] arrYReal, double[] arrYImag, int nCnt, int nOffset)
        {
            this[0].DataXYSet(arrX, arrYReal, arrYImag, nCnt, nOffset);
        }

        /// <summary>
        /// Returns the backing list itself as an IEnumerable, not a copy, so callers iterate the
        /// returned collection and see later additions and removals.
        /// </summary>
        public IEnumerable GetEnumerator()
        {
            return this.m_dataTraces;
        }

        /// <summary>
        /// The getter reports the wrapper count; the setter resizes the native trace array and then
        /// brings the wrapper list into line with it.
        /// </summary>
        public unsafe int Count
        {
            get
            {
                return this.m_dataTraces.Count;
            }
            set
            {
                // Clamps to at least one trace, so trace 0, which the forwarding members depend
                // on, is kept; a request for 0 or -5 becomes 1.
                if (value < 1)
                {
                    value = 1;
                }
                int traceIdx;
                // When shrinking, the traces about to go are emptied first, from the last down to
                // the new count. Going from 4 to 2 clears traces 3 and 2, and only the ones that
                // hold points.
                if (this.m_dataTraces.Count > value)
                {
                    traceIdx = this.m_dataTraces.Count - 1;
                    if (traceIdx >= value)
                    {
                        do
                        {
                            if (this[traceIdx].Count > 0)
                            {
                                this[traceIdx].Clear();
                            }
                            traceIdx--;
                        }
                        while (traceIdx >= value);
                    }
                    // A single refresh after all the clears, not one per cleared trace.
                    this.m_trcCtl.RefreshIfChanged();
                }
                // The native allocator sets nNumDataTraces, and the steps below follow that field
                // rather than the requested value, so the list ends up matching whatever the
                // allocator produced.
                Module1.DataTraceAlloc(this.m_trc, value);
                int addIdx;
                // Removes wrappers from the end down to the native count; a list of 4 against a
                // native count of 2 loses index 3, then index 2.
                if (this.m_dataTraces.Count > this.m_trc->nNumDataTraces)
                {
                    int removeIdx = this.m_dataTraces.Count - 1;
                    int numTraces = this.m_trc->nNumDataTraces;
                    if (removeIdx >= numTraces)
                    {
                        do
                        {
                            this.m_dataTraces.RemoveAt(removeIdx);
                            removeIdx--;
                        }
                        while (removeIdx >= this.m_trc->nNumDataTraces);
                    }
                }
                else
                {
                    // Grows by appending wrappers with the next indices; going from 2 to 5 adds
                    // traces 2, 3 and 4, keeping position equal to index.
                    addIdx = this.m_dataTraces.Count;
                    if (addIdx < this.m_trc->nNumDataTraces)
                    {
                        do
                        {
                            this.m_dataTraces.Add(new Trace(this.m_trcCtl, addIdx));
                            addIdx++;
                        }
                        while (addIdx < this.m_trc->nNumDataTraces);
                    }
                }
            }
        }

        /// <summary>
        /// Read-only; an index outside the list throws from the ArrayList rather than returning
        /// null.
        /// </summary>
        public Trace this[int inx]
        {
            get
            {
                return (Trace) this.m_dataTraces[inx];
            }
        }

        /// <summary>
        /// This property and the ones after it, down to IsX, read or write trace 0 only.
        /// </summary>
        public int SegCount
        {
            get
            {
                return this[0].SegCount;
            }
            set
            {
                this[0].SegCount = value;
            }
        }

        public int NumTimeSegs
        {
            get
            {
                return this[0].NumTimeSegs;
            }
            set
            {
                this[0].NumTimeSegs = value;
            }
        }

        public double TimeSegXDelta
        {
            get
            {
                return this[0].TimeSegXDelta;
            }
            set
            {
                this[0].TimeSegXDelta = value;
            }
        }

        public double XFirst
        {
            get
            {
                return this[0].XFirst;
            }
            set
            {
                this[0].XFirst = value;
            }
        }

        public double XDelta
        {
            get
            {
                return this[0].XDelta;
            }
            set
            {
                this[0].XDelta = value;
            }
        }

        public bool IsMinMax
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this[0].IsMinMax;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this[0].IsMinMax = value;
            }
        }

        /// <summary>
        /// Number of points held in trace 0, taken from Trace.Count.
        /// </summary>
        public int DataCount
        {
            get
            {
                return this[0].Count;
            }
        }

        public bool IsComplex
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this[0].IsComplex;
            }
        }

        public bool IsX
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this[0].IsX;
            }
        }

        /// <summary>
        /// Reads and writes the native byte flag directly as 1 or 0, with no invalidate.
        /// </summary>
        public unsafe bool IsNewScan
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return (this.m_trc->bNewScan != 0);
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_trc->bNewScan = (byte) (value ? 1 : 0);
            }
        }

        /// <summary>
        /// Read-only values taken straight from the native struct; the managed code never sets
        /// them.
        /// </summary>
        public unsafe double XGapStart
        {
            get
            {
                return this.m_trc->xGapStart;
            }
        }

        public unsafe double XGapWidth
        {
            get
            {
                return this.m_trc->xGapWidth;
            }
        }

        public unsafe double XOffset
        {
            get
            {
                return this.m_trc->xOffset;
            }
        }

        public unsafe int BarCount
        {
            get
            {
                return this.m_trc->nBarCount;
            }
        }

        /// <summary>
        /// The index goes to the native function without a range check on this side.
        /// </summary>
        public unsafe short BarAt(int inx)
        {
            return Module1.TraceBarPnt(this.m_trc, inx);
        }

        public unsafe short BarBase
        {
            get
            {
                return this.m_trc->barBase;
            }
        }

        /// <summary>
        /// Writes and invalidates only on an actual change, so setting the current value does not
        /// trigger a redraw.
        /// </summary>
        public unsafe short XPointsPerSymbol
        {
            get
            {
                return this.m_trc->xPtsPerSym;
            }
            set
            {
                if (this.m_trc->xPtsPerSym != value)
                {
                    this.m_trc->xPtsPerSym = value;
                    this.m_trcCtl.InvalidateControl();
                }
            }
        }

        public unsafe short PointsPerSymbol
        {
            get
            {
                return this.m_trc->ptsPerSym;
            }
            set
            {
                if (this.m_trc->ptsPerSym != value)
                {
                    this.m_trc->ptsPerSym = value;
                    this.m_trcCtl.InvalidateControl();
                }
            }
        }

        /// <summary>
        /// The native order field is cast directly to CodeOrderType, with no check that it holds a
        /// defined member.
        /// </summary>
        public unsafe CodeOrderType CodeOrder
        {
            get
            {
                return (CodeOrderType) this.m_trc->llOrder;
            }
        }

        public unsafe short SegAt(int inx)
        {
            return Module1.TraceSegPnt(this.m_trc, inx);
        }

        /// <summary>
        /// Wraps the integer as an IntPtr and hands it to the IntPtr overload of SegsSet.
        /// </summary>
        public void SegsSet(int arrData)
        {
            IntPtr handle = new IntPtr(arrData);
            SegsSet(handle);
        }

        public unsafe string SegUnit
        {
            get
            {
                // Passes the address of the native segUnit field to Module1.afn, reads a char
                // pointer from the result and copies the null-terminated text into a new managed
                // string.
                return new string(*(char**) Module1.afn(&this.m_trc->segUnit));
            }
        }

        public unsafe double SegFirst
        {
            get
            {
                return this.m_trc->segFirst;
            }
            set
            {
                if (this.m_trc->segFirst != value)
                {
                    this.m_trc->segFirst = value;
                    this.m_trcCtl.InvalidateControl();
                }
            }
        }

        public unsafe double SegDelta
        {
            get
            {
                return this.m_trc->segDelta;
            }
            set
            {
                if (this.m_trc->segDelta != value)
                {
                    this.m_trc->segDelta = value;
                    this.m_trcCtl.InvalidateControl();
                }
            }
        }

        public unsafe double XBlankMax
        {
            get
            {
                return this.m_trc->xBlankMax;
            }
        }

        public unsafe double XBlankMin
        {
            get
            {
                return this.m_trc->xBlankMin;
            }
        }

        public unsafe bool IsXBlank
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return (this.m_trc->bXBlank != 0);
            }
        }

        public unsafe bool IsPower
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return (this.m_trc->bPower != 0);
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                if (this.m_trc->bPower != (value ? 1 : 0))
                {
                    this.m_trc->bPower = (byte) (value ? 1 : 0);
                    this.m_trcCtl.InvalidateControl();
                }
            }
        }

        public unsafe bool IsZoom
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return (this.m_trc->bZoom != 0);
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                if (this.m_trc->bZoom != (value ? 1 : 0))
                {
                    this.m_trc->bZoom = (byte) (value ? 1 : 0);
                    this.m_trcCtl.InvalidateControl();
                }
            }
        }

        public unsafe bool YUnitAutoOff
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return (this.m_trc->bYUnitAutoOff != 0);
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                if (this.m_trc->bYUnitAutoOff != (value ? 1 : 0))
                {
                    this.m_trc->bYUnitAutoOff = (byte) (value ? 1 : 0);
                    this.m_trcCtl.InvalidateControl();
                }
            }
        }

        /// <summary>
        /// Unlike the other flag setters, this one only stores the flag and does not invalidate the
        /// control.
        /// </summary>
        public unsafe bool IsDrawOnDataSet
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return (this.m_trc->bDrawOnDataSet != 0);
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                if (this.m_trc->bDrawOnDataSet != (value ? 1 : 0))
                {
                    this.m_trc->bDrawOnDataSet = (byte) (value ? 1 : 0);
                }
            }
        }

        public unsafe string XUnit
        {
            get
            {
                return new string(*(char**) Module1.afn(&this.m_trc->xUnit));
            }
            set
            {
                // Compares against the current text, read back through the getter, so an equal
                // string skips both the native string conversion and the redraw.
                if (this.XUnit != value)
                {
                    TrcWrapper.stringToBstr(&this.m_trc->xUnit, value);
                    this.m_trcCtl.InvalidateControl();
                }
            }
        }

        public unsafe string YUnit
        {
            get
            {
                return new string(*(char**) Module1.afn(&this.m_trc->yUnit));
            }
            set
            {
                // Writes the same yUnit field that YRealUnit reads.
                if (this.YUnit != value)
                {
                    TrcWrapper.stringToBstr(&this.m_trc->yUnit, value);
                    this.m_trcCtl.InvalidateControl();
                }
            }
        }

        public unsafe int XScrollPoints
        {
            get
            {
                return this.m_trc->xScrollPoints;
            }
            set
            {
                if (this.m_trc->xScrollPoints != value)
                {
                    this.m_trc->xScrollPoints = value;
                    this.m_trcCtl.InvalidateControl();
                }
            }
        }

        public unsafe double XScrollWidth
        {
            get
            {
                return this.m_trc->xScrollWidth;
            }
            set
            {
                // The value is stored with float precision, so reading it back can differ
                // slightly; 0.1 comes back as about 0.100000001.
                if (this.m_trc->xScrollWidth != value)
                {
                    this.m_trc->xScrollWidth = (float) value;
                    this.m_trcCtl.InvalidateControl();
                }
            }
        }

        public unsafe bool IsXScrollWidth
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return (this.m_trc->bXWidth != 0);
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                if (this.m_trc->bXWidth != (value ? 1 : 0))
                {
                    this.m_trc->bXWidth = (byte) (value ? 1 : 0);
                    this.m_trcCtl.InvalidateControl();
                }
            }
        }

        /// <summary>
        /// Reads the same native yUnit field as YUnit, but has no setter.
        /// </summary>
        public unsafe string YRealUnit
        {
            get
            {
                return new string(*(char**) Module1.afn(&this.m_trc->yUnit));
            }
        }

        public unsafe string YImagUnit
        {
            get
            {
                // The imaginary unit comes from its own native field, yImagUnit, not yUnit.
                return new string(*(char**) Module1.afn(&this.m_trc->yImagUnit));
            }
        }        
    }
}
