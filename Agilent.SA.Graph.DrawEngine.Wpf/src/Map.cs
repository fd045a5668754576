using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Diagnostics;

namespace Agilent.SA.Graph.DrawEngine.Wpf
{
    /// <summary>
    /// MAP related API between control and drawing engine trace memory structures
    /// </summary>
    public class Map
    {
        /// <summary>
        /// Kept so colors set on the control, such as ScanColor and MkrColor, can be read back
        /// through this wrapper.
        /// </summary>
        private DrawEngineCtl m_trcCtl;
        private unsafe TraceStruct* m_trc;

        /// <summary>
        /// Delivers MAP related info from the drawing engine to the control.
        /// </summary>
        /// <param name="trcCtl">Drawing Engine control object</param>
        protected internal unsafe Map(DrawEngineCtl trcCtl)
        {
            m_trcCtl = trcCtl;
            // The pointer is taken once here, so every member of this wrapper reads and writes the
            // native trace memory directly; the wrapper must not outlive the trace that
            // DrawEngineCtl.Trace points at.
            m_trc = (TraceStruct*)trcCtl.Trace.ToPointer();
        }

        #region interfaces that restart the mapping process
        
        /// <summary>
        /// Clears all the scans from the map
        /// </summary>
        public unsafe void Clear()
        {
            // While new scans are held off, Clear does nothing, so the map keeps its scans until
            // AllowNewScan is set again.
            if (m_trc->allowNewScan != 0)
            {
                // Only a flag is set; the native engine does the actual reset when it next
                // produces output.
                m_trc->resetOnNextOutput = 1; // Make sure that a marker scan won't cause an error
            }
        }

        /// <summary>
        /// Clears the Map bits, but does not possibly reset the containing trace.
        /// </summary>
        public unsafe void ClearBits()
        {
            // Only the map bits are marked stale; unlike Clear, this does not ask the trace to
            // reset on its next output.
            m_trc->mapBitsInvalid = 1;
        }
        #endregion

        #region simple get/set interfaces

        /// <summary>
        /// Color at a particular Map intensity
        /// </summary>
        /// <param name="inx">Index, <paramref name="inx"/> not already validated</param>
        public unsafe Color ColorAt(int inx)
        {
            // The index goes to the native call unchecked, so any range rule on it is the native
            // engine's.
            return NativeMethods.HexColor((uint)NativeMethods.getMapColor(m_trc, inx));
        }

        /// <summary>
        /// returns true if showing a "live" scan as selected by the cursor
        /// </summary>
        public unsafe bool IsScanSelect { get { return m_trc->mapMarkerScanSelect[0] != 0; }}

        /// <summary>
        /// color used for the scan line
        /// </summary>
        public Color ScanColor { get { return  m_trcCtl.m_mapScanColor; } }

        /// <summary>
        /// color used for the marker line
        /// </summary>
        public Color MkrColor { get { return m_trcCtl.m_mapMkrColor; } }

        /// <summary>
        /// how user has defined coloring
        /// </summary>
        public unsafe Color[] UserColors 
        { get 
            {
                // A length of zero or less means there is no user coloring, and the getter returns
                // null rather than an empty array.
                int iLen = NativeMethods.TraceGetMapUserColorLength(m_trc);
                if (iLen <= 0)
                    return null;
                Color[] rc = new Color[iLen];
                int[] iArr = new int[iLen];
                // The managed array is pinned so the native call can fill it in place; the same
                // length is passed so it cannot write past the end.
                fixed (int* pI = iArr)
                {
                    NativeMethods.TraceGetMapUserColorArr(m_trc, pI, iLen, 3);
                    for (int iX = 0; iX < iLen; iX++)
                    {
                        // Each native entry is an integer color value that HexColor turns into a
                        // WPF Color.
                        rc[iX] = NativeMethods.HexColor((uint)iArr[iX]);
                    }
                }
                return rc;
            }
        }


        /// <summary>
        /// colors used
        /// </summary>
        public unsafe Color[] Colors
        {
            get
            {
                // Same pattern as UserColors: null when the engine reports no colors, otherwise a
                // pinned buffer filled by the native call.
                int iLen = NativeMethods.TraceGetMapColorLength(m_trc);
                if (iLen <= 0)
                    return null;
                Color[] rc = new Color[iLen];
                int[] iArr = new int[iLen];
                fixed (int* pI = iArr)
                {
                    NativeMethods.TraceGetMapColorArr(m_trc, pI, iLen, 3);
                    for (int iX = 0; iX < iLen; iX++)
                    {
                        rc[iX] = NativeMethods.HexColor((uint)iArr[iX]);
                    }
                }
                return rc;
            }
        }

        /// <summary>
        /// how the map is colored.
        /// </summary>
        public unsafe MapColorType ColorType
        {
            get
            {
                // The raw native model value is cast straight to the enum, so a value with no
                // matching member passes through unchecked.
                return (MapColorType)m_trc->mapColorModel;
            }
        }

        /// <summary>
        /// how many intensity colors
        /// </summary>
        public unsafe short ColorCount
        {
            get { return m_trc->mapColorCount; }
        }

        /// <summary>
        /// minimum hit value used for coloring
        /// </summary>
        public unsafe double Threshold
        {
            get { return m_trc->mapColorHitMin; }
        }

        /// <summary>
        /// color enhancement setting
        /// </summary>
        public unsafe short Enhance
        {
            get { return m_trc->mapColorEnhance; }
        }

        /// <summary>
        /// How the image is displayed
        /// </summary>
        public unsafe MapType Appearance
        {
            get { return (MapType)m_trc->mapType; }
        }

        /// <summary>
        /// True if the height of the map is fixed/variable
        /// </summary>
        public unsafe bool IsHeightFixed { get { return m_trc->mapHeightModel != 0; } }

        /// <summary>
        /// Height of the waterfall in pixels.
        /// </summary>
        public unsafe double Height { get { return m_trc->mapGridHeightPix; } }


        /// <summary>
        /// True if the first displayed scan is fixed
        /// </summary>
        public unsafe bool IsFirstScanFixed { get { return m_trc->mapFirstScanModel != 0; } }

        /// <summary>
        /// index of displayed first scan (only when it is visible/used)
        /// </summary>
        public unsafe int FirstScan { get { return m_trc->mapFirstScan; } }


        /// <summary>
        /// index of displayed last scan
        /// </summary>
        public unsafe int LastScan { get { return m_trc->traceScanCol - m_trc->traceScanLimit; } }

        /// <summary>
        /// number of scans that the map will try to collect
        /// </summary>
        public unsafe int MaxScans { get { return m_trc->mapMaxScans; } }


        /// <summary>
        /// Max intensity for Sum line
        /// </summary>
        public unsafe int SumScaleMax { get { return (int)m_trc->mapSumScaleTopVal; } }

        /// <summary>
        /// Min intensity for Sum line
        /// </summary>
        public unsafe int SumScaleMin { get { return (int)m_trc->mapSumScaleBottomVal; } }

        /// <summary>
        /// True then the SumScaleMin and SumScaleMax are being controlled by auto-scaling
        /// </summary>
        public unsafe bool IsSumScaleAuto { get { return m_trc->mapSumScaleModelAuto != 0; } }

        /// <summary>
        /// True if providing a continuous intensity graph, False if provides by using stairsteps
        /// </summary>
        public unsafe bool IsSumContinuous { get { return m_trc->sumContinuous != 0; } }

        /// <summary>
        /// how many bytes of data is in the sum data
        /// </summary>
        public unsafe short SumDataBytes
        { 
            // Sum data is one byte per count when the short-count flag is set, and four bytes
            // otherwise.
            get { return (m_trc->sumShortCountIntegers != 0) ? (short)1 : (short)4; } 
        }

        /// <summary>
        /// Size of the Sum graph
        /// </summary>
        public unsafe System.Windows.Size SumCountSize
        {
            get { return new System.Windows.Size(m_trc->sumCountSizeDx, m_trc->sumCountSizeDy); }
            set
            {
                // Rounds half up to whole pixels, for example 10.5 becomes 11 and 10.4 becomes 10.
                m_trc->sumCountSizeDx = (int)Math.Floor(value.Width + 0.5);
                m_trc->sumCountSizeDy = (int)Math.Floor(value.Height + 0.5);
            }
        } 

        /// <summary>
        /// Scaling to data coordinates for the Sum Graph
        /// </summary>
        public unsafe System.Windows.Rect SumCountScale
        {
            get 
            { 
                // The getter passes Bottom as the first corner and Top as the second, and Rect
                // normalizes the two points itself.
                return new System.Windows.Rect
                    (new System.Windows.Point(m_trc->sumCountLeft, m_trc->sumCountBottom),
                    new System.Windows.Point(m_trc->sumCountRight, m_trc->sumCountTop)); 
            }
            set 
            {
                m_trc->sumCountLeft = value.Left;
                m_trc->sumCountRight = value.Right;
                // Whatever order the Rect comes in, the larger of Top and Bottom is stored as the
                // native top and the smaller as the native bottom.
                if (value.Top > value.Bottom)
                    m_trc->sumCountTop = value.Top;
                else
                    m_trc->sumCountTop = value.Bottom;
                if (value.Top < value.Bottom)
                    m_trc->sumCountBottom = value.Top;
                else
                    m_trc->sumCountBottom = value.Bottom;
            }
        }


        /// <summary>
        /// Scans accumulate between tickets
        /// </summary>
        public unsafe int SumCount
        {
            get {  return m_trc->sumCountUpdateCount; }
            // Negative counts are clamped to zero, so -5 is stored as 0.
            set {  m_trc->sumCountUpdateCount = (value <= 0) ? 0 : value; }
        }


        /// <summary>
        /// Index for left side of the left-most bucket
        /// </summary>
        public unsafe int SumXPointOffset { get { return m_trc->sumCountXPoint; } set { m_trc->sumCountXPoint = value; } }

        /// <summary>
        /// Count of buckets
        /// </summary>
        public unsafe int SumXPointCount { get { return m_trc->sumCountXCount; } set { m_trc->sumCountXCount = value; } }

        /// <summary>
        /// false when there is a holdoff on collecting map/sum
        /// </summary>
        public unsafe bool AllowNewScan { get { return m_trc->allowNewScan != 0; } set { m_trc->allowNewScan = (byte)(value ? 1 : 0); } }

        #endregion
    }
}
