/*
 * Loads data into one data trace of the shared native trace struct and reads it back. The public
 * DataSet and DataXYSet overloads reject a missing main array by clearing the trace and throwing.
 * Otherwise they pass the arrays on to lower-level overloads, together with element type codes.
 * DataAsSet copies the native value buffer into a new double array sized from the point count and
 * the layout of the data. The index m_inx picks this trace's entry in rDataTrace.
 */
namespace Agilent.SA.Graph.DrawEngine.Wpf
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    public partial class Trace
    {
        private DrawEngineCtl m_trcCtl;
        private unsafe TraceStruct* m_trc;
        /// <summary>
        /// Index into the native data trace array; DataAsSet checks it against nNumDataTraces
        /// because that count can shrink after the wrapper is built.
        /// </summary>
        private int m_inx;

        public void DataXYSet(double[] arrX, float[] arrYReal, float[] arrYImag, int nCnt, int nOffset)
        {
            // Only the real Y array is checked; arrX and arrYImag pass on unchecked. A null real
            // array leaves the trace cleared before the exception.
            if (arrYReal == null)
            {
                this.Clear();
                throw new Exception("Trace::DataXYSet");
            }
            // The element type codes passed to the native loader: X is always coded as double, and
            // Y as float here and as double in the overload below.
            this.DataXYSet(arrX, ElementDouble, arrYReal, ElementFloat, arrYImag, ElementFloat, nCnt, nOffset);
        }

        public void DataXYSet(double[] arrX, double[] arrYReal, double[] arrYImag, int nCnt, int nOffset)
        {
            if (arrYReal == null)
            {
                this.Clear();
                throw new Exception("Trace::DataXYSet");
            }
            this.DataXYSet(arrX, ElementDouble, arrYReal, ElementDouble, arrYImag, ElementDouble, nCnt, nOffset);
        }

        /// <summary>
        /// The raw buffer is always coded as float, so it must hold nFloats float values.
        /// </summary>
        public unsafe void DataSet(IntPtr arrData, int nFloats, [MarshalAs(UnmanagedType.U1)] bool bComplex, [MarshalAs(UnmanagedType.U1)] bool bX, int nCnt, int nOffset)
        {
            void* data = arrData.ToPointer();
            // An IntPtr.Zero argument gives a null pointer, which clears the trace and throws.
            if (data == null)
            {
                this.Clear();
                throw new Exception("TraceSetData");
            }
            else
            {
                this.DataSet(data, nFloats, ElementFloat, bComplex, bX, nCnt, nOffset);
            }
        }

        public void DataSet(float[] arrData, [MarshalAs(UnmanagedType.U1)] bool bComplex, [MarshalAs(UnmanagedType.U1)] bool bX, int nCnt, int nOffset)
        {
            if (arrData == null)
            {
                this.Clear();
                throw new Exception("Trace::DataSet");
            }
            else
            {
                this.DataSet(arrData, ElementFloat, bComplex, bX, nCnt, nOffset);
            }
        }

        public void DataSet(double[] arrData, [MarshalAs(UnmanagedType.U1)] bool bComplex, [MarshalAs(UnmanagedType.U1)] bool bX, int nCnt, int nOffset)
        {
            if (arrData == null)
            {
                this.Clear();
                throw new Exception("Trace::DataSet");
            }
            else
            {
                this.DataSet(arrData, ElementDouble, bComplex, bX, nCnt, nOffset);
            }
        }

        protected internal unsafe Trace(DrawEngineCtl trcCtl, int inx)
        {
            this.m_trcCtl = trcCtl;
            this.m_trc = (TraceStruct*) trcCtl.Trace.ToPointer();
            this.m_inx = inx;
        }

        public unsafe double[] DataAsSet
        {
            get
            {
                // A wrapper whose index is at or past the native count yields null, not an empty
                // array.
                if (this.m_inx >= this.m_trc->nNumDataTraces)
                {
                    return null;
                }
                DataTrace* dataTrace = this.m_trc->rDataTrace + this.m_inx;
                double* dataPtr = dataTrace->rValues;
                // The point count and complex flag both come from native functions for this index.
                int pointCount = Module1.tracePoints(this.m_trc, this.m_inx);
                int valuesPerPoint = 1;
                bool bComplex = Module1.isComplexData(this.m_trc, this.m_inx);
                if ((dataPtr != null) && (pointCount > 0))
                {
                    if (dataTrace->bX != 0)
                    {
                        // X values mean two values per point; complex data adds one more. For
                        // example, 100 points with X values and complex data give 300 doubles.
                        valuesPerPoint = 2;
                    }
                    if (bComplex)
                    {
                        valuesPerPoint++;
                    }
                    pointCount *= valuesPerPoint;
                    double[] values = new double[pointCount];
                    int cnt = 0;
                    // Copies element by element from native memory into the managed array; the
                    // result is a separate copy, so later native updates do not affect it.
                    if (0 < pointCount)
                    {
                        do
                        {
                            values[cnt] = dataPtr[cnt];
                            cnt++;
                        }
                        while (cnt < pointCount);
                    }
                    return values;
                }
                // A missing buffer or a point count of zero or less also yields null.
                return null;
            }
        }
    }
}
