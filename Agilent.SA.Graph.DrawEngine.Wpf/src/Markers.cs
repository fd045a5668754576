namespace Agilent.SA.Graph.DrawEngine.Wpf
{
    using System.Collections;
    using System.Windows.Input;
    using System.Windows.Media;
    using Agilent.SA.TekInstr.Wpf;

    /// <summary>
    /// The markers of the trace owned by a DrawEngineCtl, the counterpart of Data for markers. It
    /// keeps one Marker wrapper per native marker slot, with the list index equal to the slot.
    /// </summary>
    public unsafe class Markers
    {
        private DrawEngineCtl m_trcCtl;
        private TraceStruct* m_trc;
        private ArrayList m_markers;

        protected internal Markers(DrawEngineCtl trcCtl)
        {
            this.m_trcCtl = trcCtl;
            this.m_trc = (TraceStruct*) trcCtl.Trace.ToPointer();
            this.m_markers = new ArrayList();
        }

        public Marker this[int inx]
        {
            get { return (Marker) this.m_markers[inx]; }
        }

        public int Count
        {
            get { return this.m_markers.Count; }
            set
            {
                if (value < 0)
                {
                    value = 0;
                }
                // The engine sizes the native table; the wrappers then follow nMkrCount, and new
                // markers take the colours of their slots.
                Module1.MarkerPropAlloc(this.m_trc, value);
                while (this.m_markers.Count > this.m_trc->nMkrCount)
                {
                    this.m_markers.RemoveAt(this.m_markers.Count - 1);
                }
                while (this.m_markers.Count < this.m_trc->nMkrCount)
                {
                    int inx = this.m_markers.Count;
                    this.m_markers.Add(new Marker(this.m_trcCtl, inx));
                    this.m_trc->rMarkers[inx].rgb = (int) TraceHelper.DrawFgndColor(((Marker) this.m_markers[inx]).Color);
                }
                this.m_trcCtl.InvalidateControl();
            }
        }

        /// <summary>
        /// Sets the colour of every marker slot, present and future.
        /// </summary>
        public Color Color
        {
            get { return this.m_trcCtl.m_markerColors[0]; }
            set
            {
                for (int i = 0; i < this.m_trcCtl.m_markerColors.Length; i++)
                {
                    this.m_trcCtl.m_markerColors[i] = value;
                }
                for (int i = 0; i < this.m_trc->nMkrCount; i++)
                {
                    this.m_trc->rMarkers[i].rgb = (int) TraceHelper.DrawFgndColor(value);
                }
                this.m_trcCtl.InvalidateControl();
            }
        }

        public bool IsAnnotVisible
        {
            get { return this.m_trc->mkrIsAnnotVisible != 0; }
            set
            {
                if ((this.m_trc->mkrIsAnnotVisible != 0) != value)
                {
                    this.m_trc->mkrIsAnnotVisible = (byte) (value ? 1 : 0);
                    this.m_trcCtl.InvalidateControl();
                }
            }
        }

        public bool IsKeyEnable
        {
            get { return this.m_trc->mkrIsKeyEnable != 0; }
            set { this.m_trc->mkrIsKeyEnable = (byte) (value ? 1 : 0); }
        }

        public bool IsMouseEnable
        {
            get { return this.m_trc->mkrIsMouseEnable != 0; }
            set { this.m_trc->mkrIsMouseEnable = (byte) (value ? 1 : 0); }
        }

        public bool IsCustom
        {
            get { return this.m_trc->mkrIsCustom != 0; }
            set
            {
                if ((this.m_trc->mkrIsCustom != 0) != value)
                {
                    this.m_trc->mkrIsCustom = (byte) (value ? 1 : 0);
                    this.m_trcCtl.InvalidateControl();
                }
            }
        }

        /// <summary>
        /// Stored in tenths, as the other line widths.
        /// </summary>
        public float LineWidth
        {
            get { return (float) (this.m_trc->mkrLineWidth / 10.0); }
            set
            {
                int tenths = (int) (value * 10.0f + 0.5f);
                if (this.m_trc->mkrLineWidth != tenths)
                {
                    this.m_trc->mkrLineWidth = tenths;
                    this.m_trcCtl.InvalidateControl();
                }
            }
        }

        /// <summary>
        /// The marker currently moved by keys and the mouse.
        /// </summary>
        internal int Active
        {
            get { return this.m_trc->mkrActive; }
            set { this.m_trc->mkrActive = value; }
        }

        /// <summary>
        /// Moves the active marker for a key: Left and Right step one point, Home and End go to the
        /// first and last point, Up goes to the peak and Down to the minimum. With Control, Left
        /// and Right go to the next peak on that side and Tab picks the next marker. Returns true
        /// when the key was used.
        /// </summary>
        public bool KeyDown(Key key, bool isControl)
        {
            if (!this.IsKeyEnable || this.Count < 1)
            {
                return false;
            }
            if (this.Active >= this.Count)
            {
                this.Active = 0;
            }
            Marker marker = this[this.Active];
            switch (key)
            {
                case Key.Left:
                    marker.MoveTo(isControl ? MkrMoveType.NextPeakLeft : MkrMoveType.Left);
                    return true;
                case Key.Right:
                    marker.MoveTo(isControl ? MkrMoveType.NextPeakRight : MkrMoveType.Right);
                    return true;
                case Key.Home:
                    marker.MoveTo(MkrMoveType.First);
                    return true;
                case Key.End:
                    marker.MoveTo(MkrMoveType.Last);
                    return true;
                case Key.Up:
                    marker.MoveTo(MkrMoveType.Peak);
                    return true;
                case Key.Down:
                    marker.MoveTo(MkrMoveType.Minimum);
                    return true;
                case Key.Tab:
                    if (!isControl)
                    {
                        return false;
                    }
                    this.Active = (this.Active + 1) % this.Count;
                    return true;
                default:
                    return false;
            }
        }
    }
}
