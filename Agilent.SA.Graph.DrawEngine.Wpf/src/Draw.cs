/*
 * Exposes the drawing settings of one native trace record: per-trace colour, graph-type and
 * line-width tables, symbol, bar, point and shape styles, and the box rectangle. Like the
 * annotation and grid wrappers, it takes the record pointer from DrawEngineCtl once, so all three
 * objects made from one control write the same record. Scalar setters compare with the stored
 * value and call InvalidateControl only on a change, while the array setters always invalidate.
 * Colours live twice: as WPF Colors on the control, which the getters return, and as converted
 * ints in the record. The array getters hand out copies, so callers cannot edit the control's
 * arrays.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Media;
using Agilent.SA.TekInstr.Wpf;

namespace Agilent.SA.Graph.DrawEngine.Wpf {
    public unsafe class Draw {
        #region Private Data

        TraceStruct* m_trc;
        DrawEngineCtl m_trcCtl;

        #endregion

        #region Constructors etc.

        protected internal Draw(DrawEngineCtl trcCtl) {
            m_trcCtl = trcCtl;
            m_trc = (TraceStruct*)m_trcCtl.Trace.ToPointer();
        }

        #endregion

        #region Public Methods

        #endregion

        #region Public Properties

        public StateDrawType SymStateExtent {
            get { return (StateDrawType)m_trc->symStateExtent; }
            set {
                // The comparison works on the raw stored int, even for an enum value the record
                // holds but the enum does not name.
                if ((int)value != m_trc->symStateExtent) {
                    m_trc->symStateExtent = (int)value;
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public Color SegColorAt(int inx) {
            // The index goes to TraceSegColor unchecked; the int it returns is turned into a Color
            // by DrawRgb.
            return TraceHelper.DrawRgb(TrcWrapper.TraceSegColor(m_trc, inx));
        }
        public bool IsMinMaxConnect {
            get { return m_trc->isMinMaxConnect != 0; }
            set {
                // Flags are stored as bytes, 1 for true and 0 for false.
                if ((m_trc->isMinMaxConnect !=0) != value) {
                    m_trc->isMinMaxConnect = (byte)(value ? 1 : 0);
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public int BarBitRevMsb {
            // Read-only here; this class reports the bit-reversal settings but never writes them.
            get { return m_trc->barBitRevMsb; }
        }
        public bool IsBarBitRev {
            get { return m_trc->isBarBitRev != 0; }
        }
        public Color[] BarColors {
            get {
                int length = TrcWrapper.TraceGetBarColorLength(m_trc);
                // A non-positive length gives null, not an empty array, so callers must check for
                // null.
                if (length <= 0) {
                    return null;
                }
                int i;
                // Unmanaged buffer of length ints for the wrapper to fill, for example 12 bytes
                // for three colours. It is freed after the values are copied into the managed
                // array.
                int* pArray = (int*)Marshal.AllocHGlobal(length * sizeof(int)).ToPointer();
                TrcWrapper.TraceGetBarColorArr(m_trc, pArray, length);
                Color[] colArray = new Color[length];
                for (i = 0; i < length; i++) {
                    colArray[i] = TraceHelper.DrawRgb(pArray[i]);
                }
                Marshal.FreeHGlobal((IntPtr)pArray);
                return colArray;
            }
        }
        public Color[] SegColors {
            get {
                int length = TrcWrapper.TraceGetSegColorLength(m_trc);
                // Same pattern as BarColors: null when there are no segment colours, otherwise an
                // unmanaged buffer filled by the wrapper and freed after conversion.
                if (length <= 0) {
                    return null;
                }
                int i;
                int* pArray = (int*)Marshal.AllocHGlobal(length * sizeof(int)).ToPointer();
                TrcWrapper.TraceGetSegColorArr(m_trc, pArray, length);
                Color[] colArray = new Color[length];
                for (i = 0; i < length; i++) {
                    colArray[i] = TraceHelper.DrawRgb(pArray[i]);
                }
                Marshal.FreeHGlobal((IntPtr)pArray);
                return colArray;
            }
        }
        public bool IsOnlySymbols {
            get { return m_trc->isOnlySymbols != 0; }
            set {
                if ((m_trc->isOnlySymbols != 0) != value) {
                    m_trc->isOnlySymbols = (byte)(value ? 1 : 0);
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public bool IsVisible {
            get { return m_trc->isVisible != 0; }
            set {
                if ((m_trc->isVisible != 0) != value) {
                    m_trc->isVisible = (byte)(value ? 1 : 0);
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public int LineWidthPix(int iTrc) {
            // Width in pixels as the wrapper computes it for the trace pen of trace iTrc.
            return TrcWrapper.getDrawPenTypeWidth(m_trc, iTrc, PEN_TYPE.PEN_TYPE_TRACE);
        }
        public float AvgLineWidth {
            // Stored in tenths, so a stored 15 reads as 1.5.
            get { return (float)(m_trc->lineWidth_EtchAvgLine / 10.0); }
        }
        public Color AvgColor {
            get { return m_trcCtl.m_drawAvgColor; }
            set {
                m_trcCtl.m_drawAvgColor = value;
                if (m_trc->rgbFgndEtchAvgLine != (int)TraceHelper.DrawFgndColor(value)) {
                    m_trc->rgbFgndEtchAvgLine = (int)TraceHelper.DrawFgndColor(value);
                    // Unlike the other colour setters, this one also raises updateTemplt in the
                    // record along with the invalidation.
                    m_trc->updateTemplt = 1;
                    m_trcCtl.InvalidateControl();
                }

            }
        }
        public Color[] Color {
            get {
                // Copied element by element so the caller cannot change the control's array.
                Color[] col = m_trcCtl.m_drawColor;
                Color[] newColor = new Color[col.Length];
                for (int i = 0; i < col.Length; i++) {
                    newColor[i] = col[i];
                }
                return newColor;
            }
            set {
                // A null array throws here, before the record is touched; the clone keeps the
                // control's copy apart from the caller's array.
                m_trcCtl.m_drawColor = (Color[])value.Clone();
                // The record holds up to 8 trace colours; trace i is drawn in colour i modulo
                // their count.
                m_trc->nDrawColors = Math.Min(value.Length, 8);
                for (int i = 0; i < m_trc->nDrawColors; i++) {
                    m_trc->rgbDraw[i] = (int)TraceHelper.DrawFgndColor(value[i]);
                }
                // Invalidates even when the colours are unchanged.
                m_trcCtl.InvalidateControl();
            }
        }
        public Color[] AltColor {
            get {
                Color[] col = m_trcCtl.m_drawAltColor;
                Color[] newColor = new Color[col.Length];
                for (int i = 0; i < col.Length; i++) {
                    newColor[i] = col[i];
                }
                return newColor;
            }
            set {
                m_trcCtl.m_drawAltColor = (Color[])value.Clone();
                // No count is stored for the alternate colours. Record entries past the new
                // array's length, up to 8, keep their earlier values.
                for (int i = 0; i < Math.Min(value.Length, 8); i++) {
                    m_trc->rgbDrawAlt[i] = (int)TraceHelper.DrawFgndColor(value[i]);
                }
                m_trcCtl.InvalidateControl();
            }
        }
        /// <summary>
        /// One graph type per trace; trace i takes entry i modulo their count.
        /// </summary>
        public GraphDrawType[] GraphType {
            get {
                // Only the first nGraphTypes entries are returned, which is at most 8 after the
                // setter runs.
                GraphDrawType[] types = new GraphDrawType[m_trc->nGraphTypes];
                for (int i = 0; i < types.Length; i++) {
                    types[i] = (GraphDrawType)m_trc->graphType[i];
                }
                return types;
            }
            set {
                // An array of ten entries, for example, stores 8 and drops the last two.
                m_trc->nGraphTypes = Math.Min(value.Length, 8);
                for (int i = 0; i < m_trc->nGraphTypes; i++) {
                    m_trc->graphType[i] = (int)value[i];
                }
                m_trcCtl.InvalidateControl();
            }
        }
        /// <summary>
        /// One line width per trace, stored in tenths like the other widths.
        /// </summary>
        public float[] LineWidth {
            get {
                float[] widths = new float[m_trc->nLineWidths];
                for (int i = 0; i < widths.Length; i++) {
                    widths[i] = (float)(m_trc->lineWidth[i] / 10.0);
                }
                return widths;
            }
            set {
                m_trc->nLineWidths = Math.Min(value.Length, 8);
                for (int i = 0; i < m_trc->nLineWidths; i++) {
                    // Rounds to the nearest tenth: 1.25f gives 12.5 + 0.5 = 13, which reads back
                    // as 1.3.
                    m_trc->lineWidth[i] = (int)(value[i] * 10.0f + 0.5f);
                }
                m_trcCtl.InvalidateControl();
            }
        }
        public SymbolDrawType SymType {
            get { return (SymbolDrawType)m_trc->symType; }
            set {
                if (m_trc->symType != (int)value) {
                    m_trc->symType = (int)value;
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public Color[] MgnColor {
            get {
                // Read-only copy; nothing in this class writes these colours.
                Color[] col = m_trcCtl.m_drawMgnColor;
                Color[] newColor = new Color[col.Length];
                for (int i = 0; i < col.Length; i++) {
                    newColor[i] = col[i];
                }
                return newColor;
            }
        }
        public Color SymColor {
            // Entry 0 of the symbol colour table, mirrored into rgbDrawSym[0]; SymColors returns
            // the whole table.
            get { return m_trcCtl.m_drawSymColors[0]; }
            set {
                m_trcCtl.m_drawSymColors[0] = value;
                if (m_trc->rgbDrawSym[0] != (int)TraceHelper.DrawFgndColor(value)) {
                    m_trc->rgbDrawSym[0] = (int)TraceHelper.DrawFgndColor(value);
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public Color[] SymColors {
            get {
                Color[] col = m_trcCtl.m_drawSymColors;
                Color[] newColor = new Color[col.Length];
                for (int i = 0; i < col.Length; i++) {
                    newColor[i] = col[i];
                }
                return newColor;
            }
        }
        public float SymStateSize {
            get { return m_trc->stateSize; }
            set {
                // Exact float comparison, so any difference at all invalidates.
                if (m_trc->stateSize != value) {
                    m_trc->stateSize = value;
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public float SymPilotSize {
            get { return m_trc->pilotSize; }
            set {
                if (m_trc->pilotSize != value) {
                    m_trc->pilotSize = value;
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public StateType SymPilotShape {
            get { return (StateType)m_trc->pilotShape; }
            set {
                if (m_trc->pilotShape != (int)value) {
                    m_trc->pilotShape = (int)value;
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public StateType SymStateShape {
            get { return (StateType)m_trc->stateShape; }
            set {
                if (m_trc->stateShape != (int)value) {
                    m_trc->stateShape = (int)value;
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public BarDrawType BarType {
            get { return (BarDrawType)m_trc->barType; }          
            set {
                if (m_trc->barType != (int)value) {
                    m_trc->barType = (int)value;
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public PointDrawType PointType {
            get { return (PointDrawType)m_trc->pointType; }
            set {
                if (m_trc->pointType != (int)value) {
                    m_trc->pointType = (int)value;
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public int ShapeSize {
            get { return m_trc->shapeSize; }
            set {
                if (m_trc->shapeSize != value) {
                    m_trc->shapeSize = value;
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public ShapeDrawType ShapeType {
            get { return (ShapeDrawType)m_trc->shapeType; }
            set {
                // The record keeps the shape type as a short, so the enum is narrowed before
                // comparing.
                short st = (short)value;
                if (m_trc->shapeType != st) {
                    m_trc->shapeType = st;
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public DrawLimitType DrawLimit {
            get { return (DrawLimitType)m_trc->drawLimit; }
            set {
                if (m_trc->drawLimit != (int)value) {
                    m_trc->drawLimit = (int)value;
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public void BoxClear() {
            // The box counts as shown only when it is flagged valid and not collapsed to one
            // point; a rect with zero width but non-zero height still counts. This is computed
            // before the reset, so clearing an empty box does not invalidate, for example one
            // flagged valid with all edges at 5.
            bool changed = m_trc->isBoxRectValid != 0 && !(m_trc->boxRect.left == m_trc->boxRect.right && m_trc->boxRect.top == m_trc->boxRect.bottom);
            m_trc->isBoxRectValid = 0;
            m_trc->boxRect.right = 0;
            m_trc->boxRect.top = 0;
            m_trc->boxRect.left = 0;
            m_trc->boxRect.bottom = 0;
            if (changed) {
                m_trcCtl.InvalidateControl();
            }
        }
        public bool BoxVisible {
            get { return m_trc->isBoxRectValid != 0; }
            set {
                // Visibility is judged by the same test before and after the flag change. Turning
                // on a box whose rect is still a single point therefore flips the flag without
                // invalidating.
                bool wasVisible = m_trc->isBoxRectValid != 0 && !(m_trc->boxRect.left == m_trc->boxRect.right && m_trc->boxRect.top == m_trc->boxRect.bottom);
                m_trc->isBoxRectValid = (byte)(value ? 1 : 0);
                bool nowVisible = m_trc->isBoxRectValid != 0 && !(m_trc->boxRect.left == m_trc->boxRect.right && m_trc->boxRect.top == m_trc->boxRect.bottom);
                if (wasVisible != nowVisible) {
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public System.Windows.Rect BoxRectangle {
            // Converted from the record's boxRect by RectFromCRect; after BoxClear all its edges
            // are 0.
            get { return TraceHelper.RectFromCRect(m_trc->boxRect); }
        }
        #endregion
    }
}
