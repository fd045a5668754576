namespace Agilent.SA.Graph.DrawEngine.Wpf
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Wraps one marker slot of the trace owned by a DrawEngineCtl. Every native access first
    /// checks the slot index against nMkrCount, so a wrapper kept after the marker count drops
    /// reads defaults and ignores writes instead of indexing past rMarkers.
    /// </summary>
    public class Marker
    {
        /// <summary>
        /// Points into native memory owned by the control; it stays valid only while the control
        /// keeps that trace alive.
        /// </summary>
        private unsafe TraceStruct* m_trc;
        private DrawEngineCtl m_trcCtl;
        /// <summary>
        /// Zero-based slot index, fixed at construction; it is never checked against the count
        /// here, only on each access.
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
            TraceStruct* trcStruct = this.m_trc;
            int mkrIdx = this.m_inx;
            // Requests for a slot at or past nMkrCount are dropped silently.
            if (mkrIdx < trcStruct->nMkrCount)
            {
                Module1.TraceSetMkrMove(trcStruct, (MOVE_TYPE) value, mkrIdx);
            }
        }

        public unsafe bool IsTrackPeak
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                TraceStruct* trcStruct = this.m_trc;
                int mkrIdx = this.m_inx;
                // The short-circuit keeps the native peak-search query from running for a slot
                // that no longer exists, so a missing marker reports false.
                return ((mkrIdx < trcStruct->nMkrCount) && Module1.TraceGetMkrPeakSearch(trcStruct, mkrIdx));
            }
        }

        public unsafe int Position
        {
            get
            {
                TraceStruct* trcStruct = this.m_trc;
                int mkrIdx = this.m_inx;
                if (mkrIdx >= trcStruct->nMkrCount)
                {
                    // A missing marker reads as position 0, which a caller cannot tell apart from
                    // a real position of 0.
                    return 0;
                }
                MarkerProp* mkrProp = trcStruct->rMarkers + mkrIdx;
                return Module1.MkrPosition(trcStruct, mkrProp);
            }
            set
            {
                TraceStruct* trcStruct = this.m_trc;
                int mkrIdx = this.m_inx;
                if (mkrIdx < trcStruct->nMkrCount)
                {
                    Module1.TraceSetMkrPosition(trcStruct, value, mkrIdx);
                }
            }
        }

        /// <summary>
        /// Write-only; the scan time is passed to the native side and cannot be read back here.
        /// </summary>
        public unsafe double ScanTime
        {
            set
            {
                TraceStruct* trcStruct = this.m_trc;
                int mkrIdx = this.m_inx;
                if (mkrIdx < trcStruct->nMkrCount)
                {
                    Module1.TraceSetMkrScanTime(trcStruct, value, mkrIdx);
                }
            }
        }

        public unsafe double Seg
        {
            get
            {
                TraceStruct* trcStruct = this.m_trc;
                int mkrIdx = this.m_inx;
                if (mkrIdx >= trcStruct->nMkrCount)
                {
                    return 0.0;
                }
                MarkerProp* mkrProp = trcStruct->rMarkers + mkrIdx;
                return Module1.MkrPositionSeg(trcStruct, mkrProp);
            }
            set
            {
                TraceStruct* trcStruct = this.m_trc;
                int mkrIdx = this.m_inx;
                if (mkrIdx < trcStruct->nMkrCount)
                {
                    Module1.TraceSetMkrSeg(trcStruct, value, mkrIdx);
                }
            }
        }

        public unsafe double Z
        {
            get
            {
                TraceStruct* trcStruct = this.m_trc;
                int mkrIdx = this.m_inx;
                if (mkrIdx >= trcStruct->nMkrCount)
                {
                    return 0.0;
                }
                MarkerProp* mkrProp = trcStruct->rMarkers + mkrIdx;
                return Module1.MkrPositionZ(trcStruct, mkrProp);
            }
            set
            {
                TraceStruct* trcStruct = this.m_trc;
                int mkrIdx = this.m_inx;
                if (mkrIdx < trcStruct->nMkrCount)
                {
                    Module1.TraceSetMkrZ(trcStruct, value, mkrIdx);
                }
            }
        }

        /// <summary>
        /// Y and X are write-only; the marker's screen point is read through Location instead.
        /// </summary>
        public unsafe double Y
        {
            set
            {
                TraceStruct* trcStruct = this.m_trc;
                int mkrIdx = this.m_inx;
                if (mkrIdx < trcStruct->nMkrCount)
                {
                    Module1.TraceSetMkrY(trcStruct, value, mkrIdx);
                }
            }
        }

        public unsafe double X
        {
            set
            {
                TraceStruct* trcStruct = this.m_trc;
                int mkrIdx = this.m_inx;
                if (mkrIdx < trcStruct->nMkrCount)
                {
                    Module1.TraceSetMkrX(trcStruct, value, mkrIdx);
                }
            }
        }

        public Color Color
        {
            get
            {
                // Colors come from the control's per-slot tables, bounded by the table length
                // rather than by nMkrCount; they hold a colour for each of the 16 marker slots.
                Color[] colorArray = this.m_trcCtl.m_markerColors;
                int mkrIdx = this.m_inx;
                if (mkrIdx < colorArray.Length)
                {
                    return this.m_trcCtl.m_markerColors[mkrIdx];
                }
                return Colors.Black;
            }
        }

        public Color CrossHairColor
        {
            get
            {
                Color[] colorArray = this.m_trcCtl.m_markerCrossHairColors;
                int mkrIdx = this.m_inx;
                if (mkrIdx < colorArray.Length)
                {
                    return this.m_trcCtl.m_markerCrossHairColors[mkrIdx];
                }
                return Colors.Black;
            }
        }

        public unsafe bool IsOnDataPoint
        {
            get
            {
                TraceStruct* trcStruct = this.m_trc;
                int mkrIdx = this.m_inx;
                if (mkrIdx >= trcStruct->nMkrCount)
                {
                    return true;
                }
                return (trcStruct->rMarkers[mkrIdx].isOnDataPoint != 0);
            }
            set
            {
                TraceStruct* trcStruct = this.m_trc;
                int mkrIdx = this.m_inx;
                if (mkrIdx < trcStruct->nMkrCount)
                {
                    trcStruct->rMarkers[mkrIdx].isOnDataPoint = (byte) (value ? 1 : 0);
                    this.m_trcCtl.InvalidateControl();
                }
            }
        }

        public unsafe MkrShapeType Shape
        {
            get
            {
                TraceStruct* trcStruct = this.m_trc;
                int mkrIdx = this.m_inx;
                if (mkrIdx >= trcStruct->nMkrCount)
                {
                    return MkrShapeType.Auto;
                }
                return (MkrShapeType) trcStruct->rMarkers[mkrIdx].shape;
            }
            set
            {
                TraceStruct* trcStruct = this.m_trc;
                int mkrIdx = this.m_inx;
                if (mkrIdx < trcStruct->nMkrCount)
                {
                    trcStruct->rMarkers[mkrIdx].shape = (int) value;
                    this.m_trcCtl.InvalidateControl();
                }
            }
        }

        public unsafe bool IsVisible
        {
            get
            {
                TraceStruct* trcStruct = this.m_trc;
                int mkrIdx = this.m_inx;
                if (mkrIdx >= trcStruct->nMkrCount)
                {
                    return false;
                }
                return (trcStruct->rMarkers[mkrIdx].isVisible != 0);
            }
            set
            {
                TraceStruct* trcStruct = this.m_trc;
                int mkrIdx = this.m_inx;
                if (mkrIdx < trcStruct->nMkrCount)
                {
                    trcStruct->rMarkers[mkrIdx].isVisible = (byte) (value ? 1 : 0);
                    this.m_trcCtl.InvalidateControl();
                }
            }
        }

        public unsafe Point Location
        {
            get
            {
                TraceStruct* trcStruct = this.m_trc;
                int mkrIdx = this.m_inx;
                if (mkrIdx >= trcStruct->nMkrCount)
                {
                    Point point = new Point(0.0, 0.0);
                    return point;
                }
                MarkerProp* mkrProp = trcStruct->rMarkers + mkrIdx;
                // The screen point is two shorts, x then y, stored at byte offset 142 of the
                // native marker record. This offset is tied to that record's native layout.
                short* mkrPoint = (short*) (((byte*) mkrProp) + 142);
                Point newPoint = new Point(mkrPoint[0], mkrPoint[1]);
                return newPoint;
            }
        }        
    }
}
