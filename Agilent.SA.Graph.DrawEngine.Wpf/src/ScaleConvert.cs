using System;
using System.Linq;
using System.Windows;

namespace Agilent.SA.Graph.DrawEngine.Wpf
{
    /// <summary>
    /// TRACE/GRAPH scale convert API that uses TraceStruct to do some calculations.
    /// </summary>
    public class ScaleConvert
    {
        private DrawEngineCtl m_trcCtl;
        private unsafe TraceStruct* m_trc;

        /// <summary>
        /// Creates the scale-convert wrapper around the TraceStruct in the Drawing Engine
        /// </summary>
        /// <param name="trcCtl">Drawing Engine control object</param>
        protected internal unsafe ScaleConvert( DrawEngineCtl trcCtl)
        {
            m_trcCtl = trcCtl;
            // Same rule as the other wrappers: the native trace pointer is captured once at
            // construction.
            m_trc = (TraceStruct*)trcCtl.Trace.ToPointer();
        }

        #region core scale convert

        /// <summary>
        /// Convert a pixel-position on the trace displayer to a density value.
        /// </summary>
        public unsafe double DensityAtXYPix( System.Windows.Point pnt )
        {
            // The pixel coordinates are truncated toward zero, so 12.9 becomes pixel 12.
            return NativeMethods.TraceXYPixToDensity( m_trc, (int)pnt.X, (int)pnt.Y );
        }

        /// <summary>
        /// Convert a density value (i.e. marker position) to x,y position.
        /// </summary>
        public unsafe double DensityAtXY( System.Windows.Point pnt )
        {
            // Unlike DensityAtXYPix, the coordinates go to the native call as doubles without
            // truncation.
            return NativeMethods.TraceXYToDensity( m_trc, pnt.X, pnt.Y );
        }

        /// <summary>
        /// Gets the Z coordinate of the specified point for the graphs that support segmented traces.
        /// </summary>
        public unsafe double SegAtPnt( int inx )
        {
            return NativeMethods.TraceZSegPnt( m_trc, inx );
        }

        /// <summary>
        /// Gets the Z value for a specific trace
        /// </summary>
        public unsafe double ZAtPnt( int inx, int iTrace )
        {
            return NativeMethods.TraceZPnt( m_trc, inx, iTrace );
        }
        /// <summary>
        /// Gets the Y value for a specific trace
        /// </summary>
        public unsafe double YAtPnt(int inx, int iTrace)
        {
            return NativeMethods.TraceYPnt( m_trc, inx, iTrace );
        }
        /// <summary>
        /// Gets the X value for a specific trace
        /// </summary>
        public unsafe double XAtPnt(int inx, int iTrace)
        {
            return NativeMethods.TraceXPnt( m_trc, inx, iTrace );
        }

        /// <summary>
        /// Converts from a presentation point (such as from the mouse) that the graph is
        /// presenting to the index in the data array for the given trace.
        /// </summary>
        public unsafe int PntAtXYPix(System.Windows.Point pnt, int iTrace)
        {
            // The presentation point is truncated to whole pixels before the native lookup, as in
            // DensityAtXYPix.
            return NativeMethods.TraceXYPixToPnt( m_trc, (int)pnt.X, (int)pnt.Y, iTrace );
        }

        /// <summary>
        /// Converts from a data axis value to a point index for a specific trace.
        /// </summary>
        public unsafe int PntAtX(double value, int iTrace)
        {
            return NativeMethods.TraceXAxisToPnt( m_trc, value, iTrace );
        }

        /// <summary>
        /// Converts from data axis to a pixel position on the display area.
        /// </summary>
        public unsafe int PixAtY(double value, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bGridLimit)
        {
            // The bool is marshaled as a single byte to match the native flag; bGridLimit is
            // handed to the native side as given.
            return NativeMethods.TraceYAxisToPix( m_trc, value, bGridLimit );
        }

        /// <summary>
        /// Converts from data axis to a pixel position on the display area.
        /// </summary>
        public unsafe int PixAtX(double value, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bGridLimit)
        {
            return NativeMethods.TraceXAxisToPix( m_trc, value, bGridLimit );
        }

        /// <summary>
        /// Converts from a pixel to a data axis value position on the display area.
        /// </summary>
        public unsafe double YAtPix(int value)
        {
            return NativeMethods.TraceYPixToAxis( m_trc, value );
        }

        /// <summary>
        /// Converts from a pixel to a data axis value position on the display area.
        /// </summary>
        public unsafe double XAtPix(int value)
        {
            return NativeMethods.TraceXPixToAxis( m_trc, value );
        }

        /// <summary>
        /// Converts from a data value to the coordinate.
        /// </summary>
        public unsafe double CoordAtY(double value)
        {
            // Y maps to the right axis part here, and CoordAtX maps to the left; the two must not
            // be swapped.
            return NativeMethods.coordYValAxis( m_trc, value, AXIS_PART.PIX_RIGHT ); // yes! weird old trace value is RIGHT
        }

        /// <summary>
        /// Converts from a data value to the coordinate.
        /// </summary>
        public unsafe double CoordAtX(double value)
        {
            // Both CoordAtX and CoordAtY call the same native Y-axis routine and differ only in
            // the axis part.
            return NativeMethods.coordYValAxis( m_trc, value, AXIS_PART.PIX_LEFT ); // yes! weird old trace value is LEFT
        }

        /// <summary>
        /// Converts from a pixel position to the trace scan
        /// </summary>
        public unsafe int ScanAtPix(int value)
        {
            return NativeMethods.DisplayScanAtPix( m_trc, value );
        }

        /// <summary>
        /// Converts from a scan number to the accumulated time of that scan
        /// </summary>
        public unsafe double TimeAtScan(int value)
        {
            return NativeMethods.CtlTimeAtScan( m_trc, value );
        }

        /// <summary>
        /// Converts from a scan number to the pixel position of that scan
        /// </summary>
        public unsafe int PixAtScan(int value)
        {
            return NativeMethods.DisplayPixAtScan( m_trc, value );
        }

        #endregion
    }
}
