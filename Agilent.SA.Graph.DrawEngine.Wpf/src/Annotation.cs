/*
 * Exposes the annotation settings of one native trace record as WPF-typed properties: text
 * colours, axis titles, number types, visibility flags and the placement of text blocks. Each
 * property reads or writes a field through the record pointer taken from the owning DrawEngineCtl
 * at construction. Setters call InvalidateControl only when the stored value changes. Colour
 * setters keep the WPF Color on the control, which the getters return, and store a converted int
 * in the record. The text-block methods pass straight through to TrcWrapper, casting TextType to
 * TEXT_TYPE by number.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Agilent.SA.TekInstr.Wpf;

namespace Agilent.SA.Graph.DrawEngine.Wpf {
    public unsafe class Annotation {
        #region Private Data

        /// <summary>
        /// Points into the control's native trace record; every property below reads and writes it
        /// in place.
        /// </summary>
        TraceStruct* m_trc;
        DrawEngineCtl m_trcCtl;
        #endregion

        #region Constructors etc.

        protected internal Annotation(DrawEngineCtl trcCtl) {
            m_trcCtl = trcCtl;
            // The pointer is taken once here, so this object keeps addressing the record the
            // control held at construction.
            m_trc = (TraceStruct*)m_trcCtl.Trace.ToPointer();
        }
        #endregion

        #region Public Methods
        #endregion

        #region Public Properties
        public bool XYIsForeColor {
            // The record stores flags as bytes, written as 1 or 0; any non-zero byte reads as
            // true.
            get { return m_trc->xyIsForeColor != 0; }
            set {
                if ((m_trc->xyIsForeColor != 0) != value) {
                    m_trc->xyIsForeColor = (byte)(value ? 1 : 0);
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public System.Windows.Media.Color YColor {
            get { return m_trcCtl.m_annYColor; }
            set {
                // The control field always takes the new Color, so the getter returns exactly what
                // was set. The record int, and the invalidation, change only when the converted
                // value differs from the stored one.
                m_trcCtl.m_annYColor = value;
                if (m_trc->rgbYTextEtchText != (int)TraceHelper.DrawFgndColor(value)) {
                    m_trc->rgbYTextEtchText = (int)TraceHelper.DrawFgndColor(value);
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public System.Windows.Media.Color XColor {
            get { return m_trcCtl.m_annXColor; }
            set {
                m_trcCtl.m_annXColor = value;
                if (m_trc->rgbXTextEtchText != (int)TraceHelper.DrawFgndColor(value)) {
                    m_trc->rgbXTextEtchText = (int)TraceHelper.DrawFgndColor(value);
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public string Title {
            // Delegates to the control's own Title; nothing is stored in the record here.
            get { return m_trcCtl.Title; }
            set { m_trcCtl.Title = value; }
        }
        public System.Windows.Media.Color BackColor {
            // Read-only and converted from the record's int by DrawRgb, unlike XColor and YColor,
            // which come from control fields.
            get { return TraceHelper.DrawRgb(m_trc->rgbBackText); }
        }
        public System.Windows.Media.Color Color {
            get { return TraceHelper.DrawRgb(m_trc->rgbFgndText); }
        }
        public System.Windows.Rect ClientRectangle {
            get { return TraceHelper.RectFromCRect(m_trc->traceRect); }
        }
        public NumberType YNumberType {
            get { return (NumberType)m_trc->yNumberType; }
            set {
                if (m_trc->yNumberType != (int)value) {
                    m_trc->yNumberType = (int)value;
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public NumberType XNumberType {
            get { return (NumberType)m_trc->xNumberType; }
            set {
                if (m_trc->xNumberType != (int)value) {
                    m_trc->xNumberType = (int)value;
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public String YTitle {
            get { return new String(TrcWrapper.bstrToString(&m_trc->szYText)); }
            set {
                // Compares against the getter, which rebuilds the string from the record, and
                // writes through stringToBstr only on a difference.
                if (YTitle != value) {
                    TrcWrapper.stringToBstr(&m_trc->szYText, value);
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public String XTitle {
            get { return new String(TrcWrapper.bstrToString(&m_trc->szXText)); }
            set {
                if (XTitle != value) {
                    TrcWrapper.stringToBstr(&m_trc->szXText, value);
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public bool YVisible {
            get { return m_trc->isYVisible != 0; }
            set {
                if ((m_trc->isYVisible != 0) != value) {
                    m_trc->isYVisible = (byte)(value ? 1 : 0);
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public bool XVisible {
            get { return m_trc->isXVisible != 0; }
            set {
                if ((m_trc->isXVisible != 0) != value) {
                    m_trc->isXVisible = (byte)(value ? 1 : 0);
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public bool IsLinesTopAuto {
            get { return m_trc->isLinesTopAuto != 0; }
            set {
                if ((m_trc->isLinesTopAuto != 0) != value) {
                    m_trc->isLinesTopAuto = (byte)(value ? 1 : 0);
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public Perimeter TextPerimeter {
            get {
                // Converted by the control's static PerimeterFromPerim.
                return DrawEngineCtl.PerimeterFromPerim(m_trc->textPerim);
            }
        }
        public TextType TextActive {
            get { return (TextType)m_trc->anTextActive; }
        }
        public void TextGroupBegin(TextType textType) {
            // TextType and TEXT_TYPE are converted by numeric value, so both enums must keep the
            // same numbering.
            TrcWrapper.startTextGroup(m_trc, (TEXT_TYPE)textType);
        }
        public void TextGroupEnd() {
            TrcWrapper.endTextGroup(m_trc);
        }
        public bool TextMark(TextType textType, Rect rect) {
            // Rect coordinates are truncated to short and passed in left, right, top, bottom
            // order; the result is whatever markTextWindow returns.
            return TrcWrapper.markTextWindow(m_trc, (TEXT_TYPE)textType,
                (short)rect.Left, (short)rect.Right, (short)rect.Top, (short)rect.Bottom);
        }
        public TextType TextAtPoint(Point pt) {
            TEXT_BLOCK* block = TrcWrapper.ptInTextWindow(m_trc, (short)pt.X, (short)pt.Y);
            // A point over no text block yields TextType.None.
            return (block == null ? TextType.None : (TextType)block->textType);
        }
        public Point PointAtText(TextType textType) {
            TEXT_BLOCK* block = TrcWrapper.findText(m_trc, (TEXT_TYPE)textType);
            Point rv;
            // Missing text yields (0, 0), which a caller cannot tell from text at the origin;
            // IsTextVisible answers whether the block exists.
            if (block == null) {
                rv = new Point(0.0, 0.0);
            } else {
                rv = new Point(block->leftTop.x, block->leftTop.y);
            }
            return rv;
        }
        public bool IsTextVisible(TextType textType) {
            return TrcWrapper.findText(m_trc, (TEXT_TYPE)textType) != null;
        }
        #endregion
    }
}
