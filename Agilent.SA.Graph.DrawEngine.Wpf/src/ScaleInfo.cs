using System;

namespace Agilent.SA.Graph.DrawEngine.Wpf
{
    /// <summary>
    /// TRACE/GRAPH scale info that uses TraceStruct to do some calculations and get range info.
    /// Similar to ScaleConvert interface.
    /// </summary>
    public class ScaleInfo
    {
        private DrawEngineCtl m_trcCtl;
        private unsafe TraceStruct* m_trc;

        /// <summary>
        /// Creates a scale-info wrapper around the TraceStruct
        /// </summary>
        /// <param name="trcCtl">Drawing Engine control object</param>
        protected internal unsafe ScaleInfo(DrawEngineCtl trcCtl)
        {
            m_trcCtl = trcCtl;
            // Same rule as Map and ScaleConvert: this reads directly from the native trace memory
            // captured here.
            m_trc = (TraceStruct*)trcCtl.Trace.ToPointer();
        }

        /// <summary>
        /// Maximum X in data space
        /// </summary>
        public unsafe double XAxisMax { get { return m_trc->displayScanMemRightX; } }


        /// <summary>
        /// Minimum X in data space
        /// </summary>
        public unsafe double XAxisMin { get { return m_trc->displayScanMemLeftX; } }


        /// <summary>
        /// Maximum Y (amplitude if defined) in data space
        /// </summary>
        public unsafe double YAxisMax { get { return m_trc->displayScanMemTopY; } }


        /// <summary>
        /// Minimum Y (amplitude if defined) in data space
        /// </summary>
        public unsafe double YAxisMin { get { return m_trc->displayScanMemBottomY; } }

        /// <summary>
        /// Displayable scans
        /// </summary>
        public unsafe int ScanCount { get { return NativeMethods.DisplayScans( m_trc ); }  }


        /// <summary>
        /// Scan number at bottom of the display
        /// </summary>
        public unsafe int ScanBottom { get { return NativeMethods.DisplayScanBottom( m_trc ); } }


        /// <summary>
        /// Returns true if the trace contains map (waterfall) data
        /// </summary>
        public unsafe bool IsMap { get {  return NativeMethods.TraceIsMap( m_trc ); } }


        /// <summary>
        /// True if Y units are watts
        /// </summary>
        public unsafe bool IsYWatts { get { return NativeMethods.isCoordWatts( m_trc, AXIS_PART.PIX_TOP ); } }

        /// <summary>
        /// Number of averages in the calculation of averaged traces
        /// </summary>
        public unsafe int AvgCount { get { return m_trc->traceAvgCount; } }

        /// <summary>
        /// Returns true if the graph/scale is displaying two different Y axes one on
        /// each side of the graph.
        /// </summary>
        public unsafe bool IsDualY { get { return m_trc->dualYAxis != 0; } }

        /// <summary>
        /// For a given trace which is based on a specific set of data (which may have
        /// a specific X axis scaling, this tells you the scaling information.
        /// </summary>
        public unsafe double XDelta(int iTrace) { return NativeMethods.xDeltaData( m_trc, iTrace ); }

        /// <summary>
        /// For a given trace which is based on a specific set of data (which may have
        /// a specific X axis scaling, this tells you the starting value.
        /// </summary>
        public unsafe double XFirst(int iTrace) { return NativeMethods.xStartData( m_trc, iTrace ); }

        /// <summary>
        /// Primary axis is watts
        /// </summary>
        public unsafe bool IsYRealWatts { get { return NativeMethods.isCoordWatts( m_trc, AXIS_PART.PIX_LEFT ); } }

        /// <summary>
        /// Secondary axis is watts
        /// </summary>
        public unsafe bool IsYImagWatts { get { return NativeMethods.isCoordWatts( m_trc, AXIS_PART.PIX_RIGHT ); } }


    }
}
