/*
 * Exposes the grid settings of one native trace record: corner texts, line and border colours and
 * widths, tick counts and line types, and the client, data and graph rectangles. Like Annotation
 * and Draw, it takes the record pointer from DrawEngineCtl once. IsVisible reads the same
 * isVisible field as Draw.IsVisible, so for one control the two move together. Setters compare
 * with the stored value and invalidate only on a change, except Text, which always invalidates.
 * Hit tests go to TrcWrapper, and the tick spacing and division types are read-only here.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Agilent.SA.TekInstr.Wpf;


namespace Agilent.SA.Graph.DrawEngine.Wpf {
    public unsafe class Grid {
        TraceStruct* m_trc;
        DrawEngineCtl m_trcCtl;

        protected internal Grid(DrawEngineCtl trcCtl) {
            m_trcCtl = trcCtl;
            m_trc = (TraceStruct*)m_trcCtl.Trace.ToPointer();
        }

        public String[] Text {
            // The g_Text field is read as an array of _bstr_t and converted by CArr2StringArr.
            get { return TrcWrapper.CArr2StringArr((_bstr_t*)&m_trc->g_Text); }
            set {
                // One text per corner; missing entries clear theirs.
                _bstr_t* texts = (_bstr_t*)&m_trc->g_Text;
                for (int i = 0; i < GridText.Count; i++) {
                    // A two-entry array, for example, sets entries 0 and 1 and empties the rest up
                    // to GridText.Count; a null array empties them all.
                    TrcWrapper.stringToBstr(texts + i, (value != null && i < value.Length) ? value[i] : "");
                }
                m_trcCtl.InvalidateControl();
            }
        }

        public bool IsInGrid(Point pnt) {
            // Coordinates are cast to int, truncating toward zero, before TraceInGrid tests them.
            return TrcWrapper.TraceInGrid(m_trc, (int)pnt.X, (int)pnt.Y);
        }

        public Rect ClientRectangle {
            get {
                Point topLeft, bottomRight;
                topLeft = new Point(m_trc->ClientRect.left, m_trc->ClientRect.top);
                bottomRight = new Point(m_trc->ClientRect.right, m_trc->ClientRect.bottom);
                // Rect(Point, Point) builds the smallest rect holding both points, so the point
                // order does not matter. For example, left 10, top 20, right 110 and bottom 70
                // give X 10, Y 20, width 100 and height 50.
                return new Rect(bottomRight, topLeft);
            }
        }
        public bool IsVisible {
            // Same record field as Draw.IsVisible.
            get { return m_trc->isVisible != 0; }
            set {
                if ((m_trc->isVisible != 0) != value) {
                    m_trc->isVisible = (byte)(value ? 1 : 0);
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public Color BackColor {
            get { return m_trcCtl.m_gridBackColor; }
            set {
                // The control field always takes the new Color for the getter. The record int, and
                // the invalidation, change only when the converted value differs.
                m_trcCtl.m_gridBackColor = value;
                if (m_trc->rgbBackGridLine != (int)TraceHelper.DrawFgndColor(value)) {
                    m_trc->rgbBackGridLine = (int)TraceHelper.DrawFgndColor(value);
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public Color Color {
            get { return m_trcCtl.m_gridColor; }
            set {
                m_trcCtl.m_gridColor = value;
                if (m_trc->rgbGridLine != (int)TraceHelper.DrawFgndColor(value)) {
                    m_trc->rgbGridLine = (int)TraceHelper.DrawFgndColor(value);
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public Color BorderColor {
            get { return m_trcCtl.m_gridBoxColor; }
            set {
                m_trcCtl.m_gridBoxColor = value;
                if (m_trc->rgbBoxGridLine != (int)TraceHelper.DrawFgndColor(value)) {
                    m_trc->rgbBoxGridLine = (int)TraceHelper.DrawFgndColor(value);
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public float LineWidth {
            get { return (float)(m_trc->lineWidth_Grid / 10.0); }
            set {
                // Rounded to tenths before comparing, so 1.01 and 1.0 both give 10 and the second
                // set does not invalidate; 0.76 gives 8, which reads back as 0.8.
                int tenths = (int)(value * 10.0f + 0.5f);
                if (m_trc->lineWidth_Grid != tenths) {
                    m_trc->lineWidth_Grid = tenths;
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public float BorderLineWidth {
            get { return (float)(m_trc->lineWidthBox_Grid / 10.0); }
            set {
                // Same tenths rounding as LineWidth, applied to the border width.
                int tenths = (int)(value * 10.0f + 0.5f);
                if (m_trc->lineWidthBox_Grid != tenths) {
                    m_trc->lineWidthBox_Grid = tenths;
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public GridDrawType YLineType {
            get { return (GridDrawType)m_trc->yGridLineType; }
            set {
                if (m_trc->yGridLineType != (int)value) {
                    m_trc->yGridLineType = (int)value;
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public GridDrawType XLineType {
            get { return (GridDrawType)m_trc->xGridLineType; }
            set {
                if (m_trc->xGridLineType != (int)value) {
                    m_trc->xGridLineType = (int)value;
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public short YTicks {
            get { return (short)(m_trc->yGridLines); }
            set {
                // Compared and stored as the short given; the getter narrows the stored count back
                // to short.
                if (m_trc->yGridLines != value) {
                    m_trc->yGridLines = value;
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public short XTicks {
            get { return (short)m_trc->xGridLines; }
            set {
                if (m_trc->xGridLines != value) {
                    m_trc->xGridLines = value;
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public double XMaxDecades {
            get { return m_trc->xGridMaxDecadesLog; }
            set {
                // Exact double comparison, so any difference at all invalidates.
                if (m_trc->xGridMaxDecadesLog != value) {
                    m_trc->xGridMaxDecadesLog = value;
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public BorderType BorderStyle {
            get { return (BorderType)m_trc->boxType; }
            set {
                if (m_trc->boxType != (int)value) {
                    m_trc->boxType = (int)value;
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public Perimeter DataPerimeter {
            get {
                return DrawEngineCtl.PerimeterFromPerim(m_trc->dataPerim);  
            }
        }
        public bool IsInClient(Point pnt) {
            // Tested with TraceInData, not against the ClientRect that ClientRectangle reports.
            return TrcWrapper.TraceInData(m_trc, (int)pnt.X, (int)pnt.Y);
        }
        public Rect GridRectangle {
            get {
                double dLeft = m_trc->graphRect.left;
                double dBottom = m_trc->graphRect.bottom;
                double dRight = m_trc->graphRect.right;
                double dTop = m_trc->graphRect.top;
                Point topLeft, bottomRight;
                topLeft = new Point(dLeft, dTop);
                bottomRight = new Point(dRight, dBottom);
                // Built from graphRect and normalised by Rect(Point, Point), the same way as
                // ClientRectangle.
                return new Rect(bottomRight, topLeft);
            }
        }
        public XGridDivType XTickType {
            // Read-only: the division types and per-tick increments come from the record and are
            // not set through this class.
            get { return (XGridDivType)m_trc->xGridDivType; }
        }
        public YGridDivType YTickType {
            get { return (YGridDivType)m_trc->yGridDivType; }
        }
        public double XPerTick {
            get { return m_trc->xIncrPerDiv; }
        }
        public double YPerTick {
            get { return m_trc->yIncrPerDiv; }
        }
    }
}
