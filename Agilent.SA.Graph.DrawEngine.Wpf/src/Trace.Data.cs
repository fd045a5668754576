namespace Agilent.SA.Graph.DrawEngine.Wpf
{
    using System;
    using System.Runtime.InteropServices;

    public partial class Trace
    {
        /// <summary>
        /// Element type codes of the loaders: 4 is float and 5 is double.
        /// </summary>
        private const short ElementFloat = 4;
        private const short ElementDouble = 5;

        private unsafe DataTrace* Record
        {
            get { return this.m_trc->rDataTrace + this.m_inx; }
        }

        private unsafe bool IsSlot
        {
            get { return this.m_inx < this.m_trc->nNumDataTraces; }
        }

        /// <summary>
        /// Empties the trace and redraws.
        /// </summary>
        public unsafe void Clear()
        {
            if (this.IsSlot)
            {
                Module1.DataTraceBuffer(this.m_trc, this.m_inx, 0, false, false);
                this.DataChanged();
            }
        }

        public int Count
        {
            get { unsafe { return Module1.tracePoints(this.m_trc, this.m_inx); } }
        }

        public unsafe int SegCount
        {
            get { return this.IsSlot ? this.Record->nSegCount : 0; }
            set
            {
                if (this.IsSlot && this.Record->nSegCount != value)
                {
                    this.Record->nSegCount = value;
                    this.m_trcCtl.InvalidateControl();
                }
            }
        }

        public unsafe int NumTimeSegs
        {
            get { return this.IsSlot ? this.Record->nNumTimeSegs : 0; }
            set
            {
                if (this.IsSlot && this.Record->nNumTimeSegs != value)
                {
                    this.Record->nNumTimeSegs = value;
                    this.m_trcCtl.InvalidateControl();
                }
            }
        }

        public unsafe double TimeSegXDelta
        {
            get { return this.IsSlot ? this.Record->timeSegXDelta : 0.0; }
            set
            {
                if (this.IsSlot && this.Record->timeSegXDelta != value)
                {
                    this.Record->timeSegXDelta = value;
                    this.m_trcCtl.InvalidateControl();
                }
            }
        }

        /// <summary>
        /// X of the first point, for data without X values; the points follow XDelta apart.
        /// </summary>
        public unsafe double XFirst
        {
            get { return this.IsSlot ? this.Record->xFirst : 0.0; }
            set
            {
                if (this.IsSlot && this.Record->xFirst != value)
                {
                    this.Record->xFirst = value;
                    this.DataChanged();
                }
            }
        }

        public unsafe double XDelta
        {
            get { return this.IsSlot ? this.Record->xDelta : 0.0; }
            set
            {
                if (this.IsSlot && this.Record->xDelta != value)
                {
                    this.Record->xDelta = value;
                    this.DataChanged();
                }
            }
        }

        public unsafe bool IsMinMax
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return this.IsSlot && this.Record->bMinMax != 0; }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                if (this.IsSlot && (this.Record->bMinMax != 0) != value)
                {
                    this.Record->bMinMax = (byte) (value ? 1 : 0);
                    this.m_trcCtl.InvalidateControl();
                }
            }
        }

        public bool IsComplex
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { unsafe { return Module1.isComplexData(this.m_trc, this.m_inx); } }
        }

        /// <summary>
        /// True when the points carry their own X values.
        /// </summary>
        public unsafe bool IsX
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return this.IsSlot && this.Record->bX != 0; }
        }

        /// <summary>
        /// Loads points whose values lie one after another in arr, each point x (with bX), real,
        /// then imaginary (with bComplex). nCnt values are taken from nOffset on (all the rest when
        /// nCnt is 0 or less, and no more than there are); a partial last point is dropped.
        /// </summary>
        protected unsafe void DataSet(Array arrData, short elemType, [MarshalAs(UnmanagedType.U1)] bool bComplex, [MarshalAs(UnmanagedType.U1)] bool bX, int nCnt, int nOffset)
        {
            int perPoint = 1 + (bX ? 1 : 0) + (bComplex ? 1 : 0);
            int count = Available(arrData.Length, nCnt, nOffset);
            double* values = Module1.DataTraceBuffer(this.m_trc, this.m_inx, count / perPoint, bComplex, bX);
            for (int i = 0; i < count / perPoint * perPoint; i++)
            {
                values[i] = ValueAt(arrData, elemType, nOffset + i);
            }
            this.DataChanged();
        }

        /// <summary>
        /// Loads from native memory holding nFloats values of elemType, as the array loader does.
        /// </summary>
        protected unsafe void DataSet(void* arrData, int nFloats, short elemType, [MarshalAs(UnmanagedType.U1)] bool bComplex, [MarshalAs(UnmanagedType.U1)] bool bX, int nCnt, int nOffset)
        {
            int perPoint = 1 + (bX ? 1 : 0) + (bComplex ? 1 : 0);
            int count = Available(nFloats, nCnt, nOffset);
            double* values = Module1.DataTraceBuffer(this.m_trc, this.m_inx, count / perPoint, bComplex, bX);
            for (int i = 0; i < count / perPoint * perPoint; i++)
            {
                values[i] = (elemType == ElementFloat) ? ((float*) arrData)[nOffset + i] : ((double*) arrData)[nOffset + i];
            }
            this.DataChanged();
        }

        /// <summary>
        /// Loads nCnt points from nOffset on out of separate arrays: X (optional), real Y and
        /// imaginary Y (optional), each with its own element type.
        /// </summary>
        protected unsafe void DataXYSet(Array arrX, short xType, Array arrYReal, short yRealType, Array arrYImag, short yImagType, int nCnt, int nOffset)
        {
            int count = Available(arrYReal.Length, nCnt, nOffset);
            if (arrX != null)
            {
                count = Math.Min(count, Available(arrX.Length, nCnt, nOffset));
            }
            if (arrYImag != null)
            {
                count = Math.Min(count, Available(arrYImag.Length, nCnt, nOffset));
            }
            double* values = Module1.DataTraceBuffer(this.m_trc, this.m_inx, count, arrYImag != null, arrX != null);
            int v = 0;
            for (int i = nOffset; i < nOffset + count; i++)
            {
                if (arrX != null)
                {
                    values[v++] = ValueAt(arrX, xType, i);
                }
                values[v++] = ValueAt(arrYReal, yRealType, i);
                if (arrYImag != null)
                {
                    values[v++] = ValueAt(arrYImag, yImagType, i);
                }
            }
            this.DataChanged();
        }

        private static int Available(int length, int nCnt, int nOffset)
        {
            int rest = Math.Max(0, length - nOffset);
            return (nCnt <= 0) ? rest : Math.Min(nCnt, rest);
        }

        private static double ValueAt(Array arr, short elemType, int inx)
        {
            return (elemType == ElementFloat) ? ((float[]) arr)[inx] : ((double[]) arr)[inx];
        }

        /// <summary>
        /// The engine takes in the new data; the control then draws at once when it draws on each
        /// data set, and otherwise on its refresh timer.
        /// </summary>
        private unsafe void DataChanged()
        {
            Module1.OnTraceDataSet(this.m_trc, this.m_inx);
            if (this.m_trc->bDrawOnDataSet != 0)
            {
                this.m_trcCtl.Refresh(RefreshType.Data);
            }
            else
            {
                this.m_trcCtl.TimerRefreshStart();
            }
        }
    }
}
