/*
 * Gives managed access to one marker slot of the native trace, chosen by a fixed index. Every
 * member that touches the trace first checks that index against nMkrCount: reads past the count
 * return fixed defaults and writes do nothing. Moves and position, X, Y, Z, segment and scan-time
 * changes go through Module1 functions, while visibility, shape and on-point writes change the
 * MarkerProp entry directly and then invalidate the control. Colors come from arrays on the
 * control instead of the native struct.
 */
namespace Agilent.SA.Graph.DrawEngine.Wpf
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Media;

    public class Marker
    {
        /// <summary>
        /// Native trace shared with the control and the other wrappers; the marker data lives in
        /// its rMarkers array.
        /// </summary>
        private unsafe TraceStruct* m_trc;
        private DrawEngineCtl m_trcCtl;
        /// <summary>
        /// Slot index fixed at construction; nMkrCount can change later, so each member checks the
        /// index again on every call.
        /// </summary>
        private int m_inx;
        protected internal unsafe Marker(DrawEngineCtl trcCtl, int inx)
        {
            this.m_trcCtl = trcCtl;
            this.m_trc = (TraceStruct*) trcCtl.Trace.ToPointer();
            this.m_inx = inx;
        }

        public unsafe void MoveTo(MkrMoveType value)
        {
            if (this.m_inx < this.m_trc->nMkrCount)
            {
                // The managed MkrMoveType is cast directly to the native MOVE_TYPE.
                Module1.TraceSetMkrMove(this.m_trc, (MOVE_TYPE) value, this.m_inx);
            }
        }

        public unsafe bool IsTrackPeak
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // The && short-circuit skips the native call for a slot past nMkrCount and reports
                // false instead.
                return ((this.m_inx < this.m_trc->nMkrCount) && Module1.TraceGetMkrPeakSearch(this.m_trc, this.m_inx));
            }
        }

        public unsafe int Position
        {
            get
            {
                if (this.m_inx >= this.m_trc->nMkrCount)
                {
                    return 0;
                }
                // Pointer arithmetic selects this slot's entry in the native marker array, which
                // Module1.MkrPosition then reads.
                MarkerProp* mkrProp = this.m_trc->rMarkers + this.m_inx;
                return Module1.MkrPosition(this.m_trc, mkrProp);
            }
            set
            {
                if (this.m_inx < this.m_trc->nMkrCount)
                {
                    Module1.TraceSetMkrPosition(this.m_trc, value, this.m_inx);
                }
            }
        }

        /// <summary>
        /// Write-only: the value goes to the native setter with the slot index, and nothing here
        /// reads it back.
        /// </summary>
        public unsafe double ScanTime
        {
            set
            {
                if (this.m_inx < this.m_trc->nMkrCount)
                {
                    Module1.TraceSetMkrScanTime(this.m_trc, value, this.m_inx);
                }
            }
        }

        public unsafe double Seg
        {
            get
            {
                if (this.m_inx >= this.m_trc->nMkrCount)
                {
                    return 0.0;
                }
                MarkerProp* mkrProp = this.m_trc->rMarkers + this.m_inx;
                // An unused slot reads as 0.0, the same value a real marker could hold, so the
                // result alone cannot show whether the slot exists.
                return Module1.MkrPositionSeg(this.m_trc, mkrProp);
            }
            set
            {
                if (this.m_inx < this.m_trc->nMkrCount)
                {
                    Module1.TraceSetMkrSeg(this.m_trc, value, this.m_inx);
                }
            }
        }

        public unsafe double Z
        {
            get
            {
                if (this.m_inx >= this.m_trc->nMkrCount)
                {
                    return 0.0;
                }
                MarkerProp* mkrProp = this.m_trc->rMarkers + this.m_inx;
                return Module1.MkrPositionZ(this.m_trc, mkrProp);
            }
            set
            {
                if (this.m_inx < this.m_trc->nMkrCount)
                {
                    Module1.TraceSetMkrZ(this.m_trc, value, this.m_inx);
                }
            }
        }

        public unsafe double Y
        {
            set
            {
                if (this.m_inx < this.m_trc->nMkrCount)
                {
                    // X and Y are write-only; the values pass to the native setters unchanged.
                    Module1.TraceSetMkrY(this.m_trc, value, this.m_inx);
                }
            }
        }

        public unsafe double X
        {
            set
            {
                if (this.m_inx < this.m_trc->nMkrCount)
                {
                    Module1.TraceSetMkrX(this.m_trc, value, this.m_inx);
                }
            }
        }

        public Color Color
        {
            get
            {
                // Colors come from the control's per-slot tables, bounded by the table length
                // rather than by nMkrCount; they hold a colour for each of the 16 marker slots.
                if (this.m_inx < this.m_trcCtl.m_markerColors.Length)
                {
                    return this.m_trcCtl.m_markerColors[this.m_inx];
                }
                return Colors.Black;
            }
        }

        public Color CrossHairColor
        {
            get
            {
                // Bounded by the length of the crosshair table, not by nMkrCount, so a slot past
                // the marker count can still return a table color.
                if (this.m_inx < this.m_trcCtl.m_markerCrossHairColors.Length)
                {
                    return this.m_trcCtl.m_markerCrossHairColors[this.m_inx];
                }
                return Colors.Black;
            }
        }

        public unsafe bool IsOnDataPoint
        {
            get
            {
                if (this.m_inx >= this.m_trc->nMkrCount)
                {
                    // An unused slot reports true here, unlike IsVisible, which reports false for
                    // one.
                    return true;
                }
                return (this.m_trc->rMarkers[this.m_inx].isOnDataPoint != 0);
            }
            set
            {
                if (this.m_inx < this.m_trc->nMkrCount)
                {
                    // Stores the flag and invalidates even when the value is unchanged, unlike the
                    // Data setters, which compare first.
                    this.m_trc->rMarkers[this.m_inx].isOnDataPoint = (byte) (value ? 1 : 0);
                    this.m_trcCtl.InvalidateControl();
                }
            }
        }

        public unsafe MkrShapeType Shape
        {
            get
            {
                if (this.m_inx >= this.m_trc->nMkrCount)
                {
                    return MkrShapeType.Auto;
                }
                return (MkrShapeType) this.m_trc->rMarkers[this.m_inx].shape;
            }
            set
            {
                if (this.m_inx < this.m_trc->nMkrCount)
                {
                    // The enum is stored as its integer value; the getter casts it back without
                    // range checking.
                    this.m_trc->rMarkers[this.m_inx].shape = (int) value;
                    this.m_trcCtl.InvalidateControl();
                }
            }
        }

        public unsafe bool IsVisible
        {
            get
            {
                if (this.m_inx >= this.m_trc->nMkrCount)
                {
                    return false;
                }
                return (this.m_trc->rMarkers[this.m_inx].isVisible != 0);
            }
            set
            {
                if (this.m_inx < this.m_trc->nMkrCount)
                {
                    this.m_trc->rMarkers[this.m_inx].isVisible = (byte) (value ? 1 : 0);
                    this.m_trcCtl.InvalidateControl();
                }
            }
        }

        public unsafe Point Location
        {
            get
            {
                if (this.m_inx >= this.m_trc->nMkrCount)
                {
                    return new Point(0.0, 0.0);
                }
                MarkerProp* mkrProp = this.m_trc->rMarkers + this.m_inx;
                // Returns the point fields stored in the native entry as they are, with no
                // conversion on this side.
                return new Point(mkrProp->ptX, mkrProp->ptY);
            }
        }        
    }
}
