/*
 * Exposes one trace's scaling state as properties that read straight from the native trace record
 * owned by the control. Most properties are read-only, while the data range, y limits, axis styles
 * and coordinate types also have setters. Each setter writes the record only when the new value
 * differs, and only then asks the control to redraw. Because the record pointer is taken once at
 * construction, the record must outlive this object.
 */
namespace Agilent.SA.Graph.DrawEngine.Wpf {
    /// <summary>
    /// Read-only view of the trace's scaling state, with the conversion and info helpers built once
    /// per instance and shared through CConvert and CInfo.
    /// </summary>
    public unsafe class Scale {
        #region Private Data

        /// <summary>
        /// Every property here except CConvert and CInfo dereferences this pointer directly on each
        /// access, so reads always show the record's current contents rather than a cached copy.
        /// </summary>
        TraceStruct* m_trc;
        DrawEngineCtl m_trcCtl;
        /// <summary>
        /// Created once in the constructor and never replaced, so each CConvert access returns this
        /// same instance and callers share whatever state it keeps.
        /// </summary>
        ScaleConvert m_cnv;
        /// <summary>
        /// Same lifetime as m_cnv: each CInfo access returns this one instance, built from the
        /// control rather than from the record pointer.
        /// </summary>
        ScaleInfo m_info;
        #endregion

        #region Constructors etc.

        protected internal Scale(DrawEngineCtl trcCtl) {
            m_trcCtl = trcCtl;
            // The pointer is captured once, as in Draw; the helpers get the control itself rather
            // than this pointer.
            m_trc = (TraceStruct*)m_trcCtl.Trace.ToPointer();
            m_cnv = new ScaleConvert(trcCtl);
            m_info = new ScaleInfo(trcCtl);
        }
        #endregion

        #region Public Methods
        #endregion

        #region Public Properties
        public ScaleConvert CConvert{
            get { return m_cnv; }
        }
        public ScaleInfo CInfo {
            get { return m_info; }
        }
        /// <summary>
        /// This returns YAxisType, not XAxisType, because it casts the stored x-axis style into the
        /// y-axis enum.
        /// </summary>
        public YAxisType XAxisStyle {
            get { return (YAxisType)m_trc->xAxisStyle; }
        }
        /// <summary>
        /// The stored double is returned as is, with no conversion or scaling applied here.
        /// </summary>
        public double YScaleFactor {
            get { return m_trc->yScaleFactor; }
        }
        public CodeOrderType CodeOrder {
            get { return (CodeOrderType)m_trc->codeOrder; }
        }
        public bool IsAvgCalc {
            get { return m_trc->doAvgCalc != 0; }
        }
        public BaseType YBaseStyle {
            get { return (BaseType)m_trc->yBaseStyle; }
        }
        public PeakType YPeakStyle {
            get { return (PeakType)m_trc->yPeakStyle; }
        }
        public double InputImpedance {
            get { return m_trc->inputImpedance; }
        }
        public float EyeLength {
            get { return m_trc->eyeLength; }
        }
        public double PhaseWrap {
            get { return m_trc->phaseWrap; }
        }
        public double PhaseOffset {
            get { return m_trc->phaseOffset; }
        }
        public double PhaseCenter {
            get { return m_trc->phaseCenter; }
        }
        public float AperturePct {
            get { return m_trc->aperturePct; }
        }
        public double PolarXCenter {
            get { return m_trc->polarXCenter; }
        }
        public double XDataMax {
            get { return m_trc->xDataMax; }
            set {
                // Exact double comparison, so assigning the stored value leaves the record
                // untouched and skips the redraw. A NaN never compares equal, so assigning NaN
                // always writes and redraws.
                if (m_trc->xDataMax != value) {
                    m_trc->xDataMax = value;
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public double XDataMin {
            get { return m_trc->xDataMin; }
            set {
                // Nothing here relates XDataMin to XDataMax, so setting both means two separate
                // compare-and-write steps and up to two redraw requests.
                if (m_trc->xDataMin != value) {
                    m_trc->xDataMin = value;
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public YAxisType YStyle {
            get { return (YAxisType)m_trc->yStyle; }
            set {
                // The comparison uses the raw int, so an int cast into YAxisType that the enum
                // does not name is still stored and compared as it stands.
                if (m_trc->yStyle != (int)value) {
                    m_trc->yStyle = (int)value;
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public double YMax {
            get { return m_trc->yMax; }
            set {
                // Changing both YMax and YMin leads to up to two invalidations, one per setter
                // whose value actually differed.
                if (m_trc->yMax != value) {
                    m_trc->yMax = value;
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public double YMin {
            get { return m_trc->yMin; }
            set {
                if (m_trc->yMin != value) {
                    m_trc->yMin = value;
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public XAxisType XStyle {
            get { return (XAxisType)m_trc->xStyle; }
            set {
                if (m_trc->xStyle != (int)value) {
                    m_trc->xStyle = (int)value;
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        /// <summary>
        /// XAxisMax and XAxisMin are separate record fields from XDataMax and XDataMin. This class
        /// only reads them and offers no setter.
        /// </summary>
        public double XAxisMax {
            get { return m_trc->xAxisMax; }
        }
        public double XAxisMin {
            get { return m_trc->xAxisMin; }
        }
        public YCoordType YCoordinate {
            get { return (YCoordType)m_trc->yCoordinate; }
            set {
                if (m_trc->yCoordinate != (int)value) {
                    m_trc->yCoordinate = (int)value;
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        public XCoordType XCoordinate {
            get { return (XCoordType)m_trc->xCoordinate; }
            set {
                if (m_trc->xCoordinate != (int)value) {
                    m_trc->xCoordinate = (int)value;
                    m_trcCtl.InvalidateControl();
                }
            }
        }
        /// <summary>
        /// Combines two independent native flags into one flags value. Valid and active map to
        /// LimitsValid | LimitsActive; active alone gives only LimitsActive; neither gives None.
        /// </summary>
        public ScaleLimitType LimitData {
            get {
                // Each flag counts as set when its byte is nonzero. The case of valid alone, with
                // limitValid 1 and limitsActive 0, yields LimitsValid without LimitsActive.
                return (m_trc->limitValid != 0
                            ? (m_trc->limitsActive == 0
                                  ? ScaleLimitType.LimitsValid
                                  : (ScaleLimitType.LimitsValid | ScaleLimitType.LimitsActive))
                            : (m_trc->limitsActive == 0
                                  ? ScaleLimitType.None
                                  : ScaleLimitType.LimitsActive));
            }
        }
        /// <summary>
        /// The real and imaginary parts each keep their own coordinate type in the record, and both
        /// are exposed read-only.
        /// </summary>
        public AxisCoordType YRealCoordinate {
            get { return (AxisCoordType)m_trc->yRealCoordinate; }
        }
        public AxisCoordType YImagCoordinate {
            get { return (AxisCoordType)m_trc->yImagCoordinate; }
        }
        public BaseType XAxisBaseStyle {
            get { return (BaseType)m_trc->xAxisBaseStyle; }
        }
        public PeakType XAxisPeakStyle {
            get { return (PeakType)m_trc->xAxisPeakStyle; }
        }
        public bool IsDbAutoAsPower {
            // Any nonzero byte in the record reads as true.
            get { return m_trc->isDbAutoAsPower != 0; }
        }
        #endregion
    }
}
