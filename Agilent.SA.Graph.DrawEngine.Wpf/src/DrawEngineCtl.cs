namespace Agilent.SA.Graph.DrawEngine.Wpf
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Threading;

    public partial class DrawEngineCtl : HwndHost, IBufferDeviceContext, IKeyboardInputSink, IMarkerLink, ITraceAbove, ITraceBelow
    {
        /// <summary>
        /// Shared registry of controls in this process; released controls leave a null slot that
        /// CtlAdd reuses, so the index of every other control stays the same and CtlFromThis can
        /// keep resolving it.
        /// </summary>
        private static ArrayList s_myTraceCtls;
        /// <summary>
        /// Control that most recently received keyboard focus; reset to null when that control
        /// loses focus or is released.
        /// </summary>
        internal static DrawEngineCtl s_focusCtl;
        /// <summary>
        /// Like s_focusCtl, but set only when the focused control had key translation enabled at
        /// the moment it got focus; also reset when translation is switched off.
        /// </summary>
        internal static DrawEngineCtl s_focusTranslateCtl;
        internal static uint s_iOnKey;
        internal static IntPtr s_oldKeyboard;
        internal static IntPtr s_oldMsgFilter;
        internal static int s_keyModifier;
        private Annotation m_ann;
        private Brush _background;
        private static string PERF_CATEGORY;
        private static string PERF_DRAWRATE;
        private static string PERF_DRAWTIME;
        /// <summary>
        /// Cached draw-event arguments, kept by FreeDrawTraceEventArgs when the outermost draw
        /// callback finishes.
        /// </summary>
        internal DrawTraceEventArgs _eventArgs;
        internal List<GraphicsInfo> _eventArgsGraphics;
        private FontFamily _fontFamily;
        private double _fontSize;
        private FontStyle _fontStyle;
        private FontWeight _fontWeight;
        private Brush _foreground;
        /// <summary>
        /// Draw mutex supplied through CustomDrawMutex; when nonzero and no control sits above,
        /// TopWindowDrawMutex returns it instead of the trace's own DrawMutex.
        /// </summary>
        private IntPtr _hCustomDrawMutex;
        /// <summary>
        /// Main window handle; GetHwnd returns it when nonzero and otherwise falls back to the
        /// hidden window below.
        /// </summary>
        private IntPtr _hwnd;
        private IntPtr _hwndHidden;
        /// <summary>
        /// When true, IsTopWindowVisible reports visible for a top control even while WPF says it
        /// is not visible.
        /// </summary>
        private bool _isForceTopWindowVisible;
        private bool _isWindowEnabled;
        private PerformanceCounter _pcDrawRate;
        private PerformanceCounter _pcDrawTime;
        private long _drawTimeStart;
        private double _scaleFactor;
        private int _tabIndex;
        private Data m_data;
        private bool m_bDisposed;
        /// <summary>
        /// Set the first time IsOnDrawEnable succeeds on an STA thread; after that the apartment
        /// check is skipped.
        /// </summary>
        private bool m_bFirstDraw;
        /// <summary>
        /// Maps a thread id to a lock flag for IsRefreshOnChanged; every access happens inside
        /// Monitor.Enter/Exit on this control.
        /// </summary>
        private Hashtable m_bMapRefreshLock;
        private bool m_bMouseCapture;
        private bool m_bMouseDown;
        /// <summary>
        /// Re-entrancy guard for ChainMoveMarker, so a marker move echoed back through a cycle of
        /// linked controls stops instead of recursing.
        /// </summary>
        private bool m_bInMoveMarker;
        /// <summary>
        /// Nesting depth of draw callbacks; FreeDrawTraceEventArgs decrements it and keeps the args
        /// for reuse only when it reaches zero or less.
        /// </summary>
        internal int m_cntInTrcDraw;
        internal Color m_annXColor;
        internal Color m_annYColor;
        internal Color m_drawAvgColor;
        internal Color m_gridColor;
        internal Color m_gridBoxColor;
        internal Color m_gridBackColor;
        /// <summary>
        /// Set by every font-related property setter and by ScaleFactor; GetStockProp rebuilds the
        /// GDI font through NewFont when it is set.
        /// </summary>
        internal bool m_isFontDirty;
        internal Color m_mapMkrColor;
        internal Color m_mapScanColor;
        internal Color[] m_markerColors;
        internal Color[] m_markerCrossHairColors;
        private Markers m_markers;
        private Draw m_draw;
        internal Color[] m_drawAltColor;
        internal Color[] m_drawColor;
        internal Color[] m_drawMgnColor;
        internal Color[] m_drawSymColors;
        private Grid m_grid;
        private Map m_map;
        private IDataScan m_oDataScan;
        private IUnitConvert m_oUnitConvert;
        private bool m_isKeyTranslateEnable;
        /// <summary>
        /// GDI font handle shared with the trace through its Hfont field; created lazily in
        /// IsOnDrawEnable and deleted in ReleaseTrace.
        /// </summary>
        private IntPtr m_hFont;
        private Scale m_scale;
        internal int m_scrollCountX;
        internal int m_scrollCountY;
        internal int m_scrollPageX;
        internal int m_scrollPageY;
        internal int m_scrollPosX;
        internal int m_scrollPosY;
        /// <summary>
        /// ScrollRepaint posts a paint only while this is None and then sets PostPaint; Locked
        /// makes the scroll setters and ScrollRefresh ignore changes.
        /// </summary>
        internal ScrollRepaintState m_scrollRepaintState;
        /// <summary>
        /// Marked Invalid by SetScrollDirty whenever a scroll count, page or position setter
        /// accepts a new value.
        /// </summary>
        internal ScrollState m_scrollState;
        private string m_title;
        private DispatcherTimer tmrRefresh;
        /// <summary>
        /// Native trace record; most properties dereference it without a null check, so they rely
        /// on it being set, and ReleaseTrace nulls it after freeing the memory.
        /// </summary>
        private unsafe TraceStruct* m_trc;
        /// <summary>
        /// Control stacked above this one; when set, visibility and the draw mutex come from it.
        /// </summary>
        private ITraceAbove m_oTrcAbove;
        /// <summary>
        /// Control stacked below this one; CtlChainDrawData draws its data into this control's
        /// device context.
        /// </summary>
        private ITraceBelow m_oTrcBelow;
        /// <summary>
        /// Single mouse-args object reused for every mouse event, so a handler that keeps a
        /// reference sees it change on the next event.
        /// </summary>
        private TraceMouseEventArgs _mouseEventArgs;
        internal bool m_isScrollX;
        internal bool m_isScrollY;
        internal bool m_isShownScrollX;
        internal bool m_isShownScrollY;
        /// <summary>
        /// Partner that receives marker moves through ChainMoveMarker.
        /// </summary>
        private IMarkerLink m_oMkrLink;
        /// <summary>
        /// Bit flags tested by the Do* properties; a clear bit makes that group's setters ignore
        /// writes while its getters still read.
        /// </summary>
        private ReflectToObjectsType m_reflectToObj;

        /// <summary>
        /// Registers the static font and background change handlers and the timer tick;
        /// RemoveEvents removes the same handlers, so tmrRefresh must already exist when this runs.
        /// </summary>
        private void AddEvents()
        {
            DependencyPropertyDescriptor.FromProperty(Control.FontFamilyProperty, typeof(Control)).AddValueChanged(this, new EventHandler(Module1.OnFontChanged));
            DependencyPropertyDescriptor.FromProperty(Control.FontSizeProperty, typeof(Control)).AddValueChanged(this, new EventHandler(Module1.OnFontChanged));
            DependencyPropertyDescriptor.FromProperty(Control.FontWeightProperty, typeof(Control)).AddValueChanged(this, new EventHandler(Module1.OnFontChanged));
            DependencyPropertyDescriptor.FromProperty(Control.FontStyleProperty, typeof(Control)).AddValueChanged(this, new EventHandler(Module1.OnFontChanged));
            DependencyPropertyDescriptor.FromProperty(Control.BackgroundProperty, typeof(Control)).AddValueChanged(this, new EventHandler(Module1.OnBackgroundChanged));
            this.tmrRefresh.Tick += new EventHandler(this.tmrRefresh_Tick);
        }

        /// <summary>
        /// Forwards a marker move to the linked control after converting the position with
        /// MkrRelToAbs. If A links to B and B back to A, the move arriving back at A finds
        /// m_bInMoveMarker set and returns, which ends the loop.
        /// </summary>
        private void ChainMoveMarker(short iMkr, double zPos, string zUnit, double segPos, string segUnit)
        {
            if(this.m_bInMoveMarker)
            {
                return;
            }
            this.m_bInMoveMarker = true;
            if(this.m_oMkrLink != null)
            {
                this.m_oMkrLink.MoveMarker(iMkr, this.MkrRelToAbs(zPos), zUnit, segPos, segUnit);
            }
            this.m_bInMoveMarker = false;
        }

        /// <summary>
        /// Reuses the first null slot before growing the list. With [A, null, C] a new control goes
        /// to index 1 and 1 is returned; with [A, B] it is appended and 2 is returned.
        /// </summary>
        private int CtlAdd()
        {
            int index = 0;
            while(index < s_myTraceCtls.Count)
            {
                if(s_myTraceCtls[index] == null)
                {
                    s_myTraceCtls[index] = this;
                    return index;
                }
                index++;
            }
            s_myTraceCtls.Add(this);
            return (s_myTraceCtls.Count - 1);
        }

        /// <summary>
        /// Counts only occupied slots, since released controls leave nulls and s_myTraceCtls.Count
        /// includes them; [A, null, C] gives 2.
        /// </summary>
        private int CtlCount
        {
            get
            {
                int count = 0;
                int index = 0;
                while(index < s_myTraceCtls.Count)
                {
                    if(s_myTraceCtls[index] != null)
                    {
                        count++;
                    }
                    index++;
                }
                return count;
            }
        }

        /// <summary>
        /// Only the bitmap, image, EMF and SVG trace types react to a size change, by setting
        /// IsSizeChanged on the trace; any other type leaves the trace untouched.
        /// </summary>
        private unsafe void DoSize()
        {
            switch(this.m_trc->Type)
            {
                case CORD_TYPE.BITMAP:
                case CORD_TYPE.IMAGE:
                case CORD_TYPE.EMF:
                case CORD_TYPE.SVG:
                    this.m_trc->IsSizeChanged = true;
                    return;
            }
        }

        /// <summary>
        /// Calls the native capture functions only when the requested state differs from
        /// m_bMouseCapture, so repeated calls with the same value do nothing.
        /// </summary>
        private void MouseCapture(bool isCapture)
        {
            if(isCapture != this.m_bMouseCapture)
            {
                if(isCapture)
                {
                    Module1.SetCapture(this._hwnd);
                }
                else
                {
                    Module1.ReleaseCapture();
                }
                this.m_bMouseCapture = isCapture;
            }
        }

        /// <summary>
        /// HwndHost calls this when the hosted window is torn down; CloseHwnd destroys both the
        /// main and the hidden window.
        /// </summary>
        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            this.CloseHwnd();
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            // The finally block makes sure base.Dispose(true) runs even if releasing the native
            // trace throws; the finalizer path (false) does not call ReleaseTrace.
            if(disposing)
            {
                try
                {
                    this.ReleaseTrace();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }

        /// <summary>
        /// Frees the native trace and everything tied to it, then clears focus statics, the
        /// graphics list and the windows. The native part runs only while m_trc is non-null, so a
        /// second call skips it, and the later steps only reset values that are already reset.
        /// </summary>
        private unsafe void ReleaseTrace()
        {
            if(this.m_trc != null)
            {
                // The registry index lives inside the native record, so it is read before memfree
                // below releases that memory.
                int index = this.m_trc->TrcCtlWndFirstCtlInx;
                // The trace data is sized to zero, the trace destruct hook runs and the memory is
                // freed, in that order; m_trc is then nulled so no later call dereferences the
                // freed block.
                Module1.DataTraceAlloc(this.m_trc, 0);
                Module1.OnTraceDestruct(this.m_trc);
                Module1.memfree((void*) this.m_trc);
                this.m_trc = null;
                if(this.m_hFont != IntPtr.Zero)
                {
                    Module1.DeleteObject(this.m_hFont.ToPointer());
                }
                this.m_hFont = IntPtr.Zero;
                // RemoveEvents detaches the timer tick, which must happen while tmrRefresh is
                // still set, before it is nulled below.
                this.RemoveEvents();
                if(this.tmrRefresh != null)
                {
                    this.tmrRefresh.Stop();
                    IDisposable disposable = this.tmrRefresh as IDisposable;
                    if(disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
                this.tmrRefresh = null;
                // The slot is nulled rather than removed so the indexes held for other controls
                // remain valid.
                s_myTraceCtls[index] = null;
                // OnLastCtlRemoved runs only when this release emptied the last occupied slot;
                // with [A, null] releasing A gives a count of 0 and triggers it.
                if(this.CtlCount == 0)
                {
                    Module1.OnLastCtlRemoved();
                }
            }
            // The focus statics are cleared whether or not the native trace was still alive, so
            // neither keeps pointing at a released control.
            if(s_focusCtl == this)
            {
                s_focusCtl = null;
            }
            if(s_focusTranslateCtl == this)
            {
                s_focusTranslateCtl = null;
            }
            if(this._eventArgsGraphics != null)
            {
                GraphicsInfo.Clear(this._eventArgsGraphics);
            }
            this._eventArgsGraphics = null;
            this.CloseHwnd();
            this.m_bDisposed = true;
        }

        /// <summary>
        /// DoAnn, DoData, DoDraw, DoGrid, DoMkr, DoMkrs and DoScl each test one
        /// ReflectToObjectsType bit in m_reflectToObj and gate the setters of the matching property
        /// group.
        /// </summary>
        private bool DoAnn
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return ((this.m_reflectToObj & ReflectToObjectsType.Annotation) != 0);
            }
        }

        private bool DoData
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return ((this.m_reflectToObj & ReflectToObjectsType.Data) != 0);
            }
        }

        private bool DoDraw
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return ((this.m_reflectToObj & ReflectToObjectsType.Draw) != 0);
            }
        }

        private bool DoGrid
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return ((this.m_reflectToObj & ReflectToObjectsType.Grid) != 0);
            }
        }

        /// <summary>
        /// DoMkr gates the single-marker properties (MkrColor, MkrShape and the like); DoMkrs below
        /// gates the marker-collection properties (MkrsCount and the like).
        /// </summary>
        private bool DoMkr
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return ((this.m_reflectToObj & ReflectToObjectsType.Marker) != 0);
            }
        }

        private bool DoMkrs
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return ((this.m_reflectToObj & ReflectToObjectsType.Markers) != 0);
            }
        }

        private bool DoScl
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return ((this.m_reflectToObj & ReflectToObjectsType.Scale) != 0);
            }
        }

        /// <summary>
        /// Ends one draw callback. When the nesting count is still above zero, this args object
        /// belongs to an inner callback, so its font and the object itself are disposed; otherwise
        /// it becomes the cached _eventArgs. For two nested callbacks, the inner free drops the
        /// count from 2 to 1 and disposes, and the outer free drops it to 0 and caches.
        /// </summary>
        internal void FreeDrawTraceEventArgs(DrawTraceEventArgs e)
        {
            --this.m_cntInTrcDraw;
            if(this.m_cntInTrcDraw > 0)
            {
                IDisposable font = e.Font as IDisposable;
                if(font != null)
                {
                    font.Dispose();
                }
                if(e != null)
                {
                    (e as IDisposable).Dispose();
                }
            }
            else
            {
                // At depth zero the args are kept for reuse rather than disposed.
                this._eventArgs = e;
            }
            // The cached args are passed back to Set with null in the first position and their own
            // font, scale font, printing flag, index and font handle, so only that first value is
            // cleared between draws.
            if(this._eventArgs != null)
            {
                this._eventArgs.Set(null, this._eventArgs.Font, this._eventArgs.ScaleFont, this._eventArgs.Printing, this._eventArgs.Index, this._eventArgs.Hfont);
            }
        }

        /// <summary>
        /// Copies the WPF background, foreground and font into the native trace and returns true if
        /// any of them differed. Called from another thread than the trace's Tid, it returns false
        /// without touching anything. If only the background turned from white to black, BkClr is
        /// updated and the result is true.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool GetStockProp()
        {
            unsafe
            {
                if(this.m_trc->Tid != Module1.GetCurrentThreadId())
                {
                    return false;
                }
                // Brushes are reduced to a single colour and then to an RGB integer for comparison
                // with the value the trace already holds.
                int color = (int) Module1.ColorToRgb(Module1.BrushToColor(this.Background));
                bool changed = false;
                if(this.m_trc->BkClr != color)
                {
                    this.m_trc->BkClr = color;
                    changed = true;
                }
                color = (int) Module1.ColorToRgb(Module1.BrushToColor(this.Foreground));
                if(this.m_trc->FgClr != color)
                {
                    this.m_trc->FgClr = color;
                    changed = true;
                }
                if(this.m_isFontDirty)
                {
                    this.NewFont();
                }
                // NewFont above may have produced a new handle, so the handle comparison comes
                // after it.
                if(this.m_trc->Hfont != this.m_hFont)
                {
                    this.m_trc->Hfont = this.m_hFont;
                    changed = true;
                }
                return changed;
            }
        }

        /// <summary>
        /// Lets callers obtain a usable window even before the main window exists or after it was
        /// zeroed, by falling back to the hidden window.
        /// </summary>
        internal IntPtr GetHwnd()
        {
            IntPtr hwnd = this._hwnd;
            if(hwnd == IntPtr.Zero)
            {
                hwnd = this._hwndHidden;
            }
            return hwnd;
        }

        /// <summary>
        /// Destroys the hidden window first, then the main one, zeroing each handle, so calling it
        /// twice does nothing the second time.
        /// </summary>
        internal void CloseHwnd()
        {
            if(this._hwndHidden != IntPtr.Zero)
            {
                Module1.DestroyWindow(this._hwndHidden);
                this._hwndHidden = IntPtr.Zero;
            }
            if(this._hwnd != IntPtr.Zero)
            {
                Module1.DestroyWindow(this._hwnd);
                this._hwnd = IntPtr.Zero;
            }
        }

        /// <summary>
        /// The explicit ITraceAbove members route through these public virtual methods, so a
        /// derived class can override what the interface calls do.
        /// </summary>
        public virtual void ITraceAbove_InvalidateControl()
        {
            this.InvalidateControl();
        }

        void ITraceAbove.InvalidateControl()
        {
            this.ITraceAbove_InvalidateControl();
        }

        public virtual void ITraceAbove_Refresh(RefreshType eRefresh)
        {
            this.Refresh(eRefresh);
        }

        void ITraceAbove.Refresh(RefreshType eRefresh)
        {
            this.ITraceAbove_Refresh(eRefresh);
        }

        /// <summary>
        /// Answers for the stack as a whole, since the public property defers to the control above
        /// when there is one.
        /// </summary>
        bool ITraceAbove.IsTopWindowVisible
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.IsTopWindowVisible;
            }
        }

        /// <summary>
        /// Returns the stack-wide draw mutex chosen by the public TopWindowDrawMutex property.
        /// </summary>
        unsafe void* ITraceAbove.TopWindowDrawMutex
        {
            get
            {
                return this.TopWindowDrawMutex;
            }
        }

        /// <summary>
        /// Set by the control above through its CtlBelow setter so that this one knows who sits on
        /// top of it.
        /// </summary>
        ITraceAbove ITraceBelow.TraceAbove
        {
            set
            {
                this.TraceAbove = value;
            }
        }

        /// <summary>
        /// Walks down the stack: the control below refreshes first, and through its own call the
        /// one below it, and then this control redraws its moving marker.
        /// </summary>
        public virtual void ITraceBelow_RefreshMoveMarker()
        {
            if(this.m_oTrcBelow != null)
            {
                this.m_oTrcBelow.RefreshMoveMarker();
            }
            this.RefreshTrcMoveMarker(false);
        }

        void ITraceBelow.RefreshMoveMarker()
        {
            this.ITraceBelow_RefreshMoveMarker();
        }

        /// <summary>
        /// Does nothing unless the trace is flagged as changed; a dirty layout asks for a Map
        /// refresh, any other change only for an Annot refresh.
        /// </summary>
        public void RefreshIfChanged()
        {
            unsafe
            {
                if(this.m_trc->IsChanged)
                {
                    if(this.m_trc->LayoutDirty)
                    {
                        this.Refresh(RefreshType.Map);
                    }
                    else
                    {
                        this.Refresh(RefreshType.Annot);
                    }
                }
            }
        }

        /// <summary>
        /// Walks up the stack: the control above is asked first, if there is one, then this control
        /// redraws its moving marker.
        /// </summary>
        public virtual void RefreshMoveMarker()
        {
            if(this.m_oTrcAbove != null)
            {
                this.m_oTrcAbove.RefreshMoveMarker();
            }
            this.RefreshTrcMoveMarker(false);
        }

        /// <summary>
        /// Skipped entirely while the scroll repaint state is Locked.
        /// </summary>
        public void ScrollRefresh()
        {
            if(!this.IsScrollLocked())
            {
                this.MyScrollRefresh();
            }
        }

        /// <summary>
        /// Any repaint requested through the buffer device context interface is an annotation
        /// refresh.
        /// </summary>
        public virtual void BufferDeviceContextRefresh()
        {
            this.Refresh(RefreshType.Annot);
        }

        /// <summary>
        /// Each SetC* method ignores null, so these setters can replace a helper object but never
        /// clear one.
        /// </summary>
        protected void SetCAnnotation(Annotation value)
        {
            if(value != null)
            {
                this.m_ann = value;
            }
        }

        protected void SetCData(Data value)
        {
            if(value != null)
            {
                this.m_data = value;
            }
        }

        protected void SetCDraw(Draw value)
        {
            if(value != null)
            {
                this.m_draw = value;
            }
        }

        protected void SetCGrid(Grid value)
        {
            if(value != null)
            {
                this.m_grid = value;
            }
        }

        protected void SetCMap(Map value)
        {
            if(value != null)
            {
                this.m_map = value;
            }
        }

        protected void SetCMarkers(Markers value)
        {
            if(value != null)
            {
                this.m_markers = value;
            }
        }

        protected void SetCScale(Scale value)
        {
            if(value != null)
            {
                this.m_scale = value;
            }
        }

        /// <summary>
        /// One-shot timer: it stops itself before anything else, and the data refresh runs only if
        /// the trace still requests it when the tick arrives.
        /// </summary>
        private void tmrRefresh_Tick(object sender, EventArgs e)
        {
            this.tmrRefresh.Stop();
            unsafe
            {
                if(this.m_trc->IsUpdateDataTimerReq)
                {
                    this.Refresh(RefreshType.Data);
                }
            }
        }

        /// <summary>
        /// Native draw callback for the stage before the background. Every CtlOnDraw* method first
        /// checks IsOnDrawEnable, then creates args from the trace pointer and device context,
        /// raises one event and returns the args through FreeDrawTraceEventArgs.
        /// </summary>
        internal void CtlOnDrawBeforeBackground(IntPtr trc, IntPtr hdc, IntPtr hdcQuery)
        {
            if(this.IsOnDrawEnable)
            {
                DrawTraceEventArgs e = this.NewDrawTraceEventArgs(trc, hdc);
                this.OnDrawBeforeBackground(e);
                this.FreeDrawTraceEventArgs(e);
            }
        }

        /// <summary>
        /// Raises DrawAfterBackground; the callback name omits the word After.
        /// </summary>
        internal void CtlOnDrawBackground(IntPtr trc, IntPtr hdc, IntPtr hdcQuery)
        {
            if(this.IsOnDrawEnable)
            {
                DrawTraceEventArgs e = this.NewDrawTraceEventArgs(trc, hdc);
                this.OnDrawAfterBackground(e);
                this.FreeDrawTraceEventArgs(e);
            }
        }

        internal void CtlOnDrawBeforeData(IntPtr trc, IntPtr hdc, IntPtr hdcQuery)
        {
            if(this.IsOnDrawEnable)
            {
                DrawTraceEventArgs e = this.NewDrawTraceEventArgs(trc, hdc);
                this.OnDrawBeforeData(e);
                this.FreeDrawTraceEventArgs(e);
            }
        }

        /// <summary>
        /// Raises DrawAfterData; CtlOnDrawMarker below follows the same naming.
        /// </summary>
        internal void CtlOnDrawData(IntPtr trc, IntPtr hdc, IntPtr hdcQuery)
        {
            if(this.IsOnDrawEnable)
            {
                DrawTraceEventArgs e = this.NewDrawTraceEventArgs(trc, hdc);
                this.OnDrawAfterData(e);
                this.FreeDrawTraceEventArgs(e);
            }
        }

        /// <summary>
        /// The trace index comes from this control's own trace, not from the trc argument.
        /// </summary>
        internal void CtlOnDrawBeforeDataTrace(IntPtr trc, IntPtr hdc, IntPtr hdcQuery)
        {
            unsafe
            {
                if(this.IsOnDrawEnable)
                {
                    DrawTraceEventArgs e = this.NewDrawTraceEventArgs(trc, hdc, this.m_trc->ThisTrcInx);
                    this.OnDrawBeforeDataTrace(e);
                    this.FreeDrawTraceEventArgs(e);
                }
            }
        }

        internal void CtlOnDrawDataTrace(IntPtr trc, IntPtr hdc, IntPtr hdcQuery)
        {
            unsafe
            {
                if(this.IsOnDrawEnable)
                {
                    DrawTraceEventArgs e = this.NewDrawTraceEventArgs(trc, hdc, this.m_trc->ThisTrcInx);
                    this.OnDrawAfterDataTrace(e);
                    this.FreeDrawTraceEventArgs(e);
                }
            }
        }

        internal void CtlOnDrawCustomMarker(IntPtr trc, IntPtr hdc, IntPtr hdcQuery)
        {
            if(this.IsOnDrawEnable)
            {
                DrawTraceEventArgs e = this.NewDrawTraceEventArgs(trc, hdc);
                this.OnDrawCustomMarker(e);
                this.FreeDrawTraceEventArgs(e);
            }
        }

        internal void CtlOnDrawMarker(IntPtr trc, IntPtr hdc, IntPtr hdcQuery)
        {
            if(this.IsOnDrawEnable)
            {
                DrawTraceEventArgs e = this.NewDrawTraceEventArgs(trc, hdc);
                this.OnDrawAfterMarker(e);
                this.FreeDrawTraceEventArgs(e);
            }
        }

        internal void CtlOnDrawBeforeMarker(IntPtr trc, IntPtr hdc, IntPtr hdcQuery)
        {
            if(this.IsOnDrawEnable)
            {
                DrawTraceEventArgs e = this.NewDrawTraceEventArgs(trc, hdc);
                this.OnDrawBeforeMarker(e);
                this.FreeDrawTraceEventArgs(e);
            }
        }

        /// <summary>
        /// For the marker-index callbacks the marker number iMkr is passed as the args index, so
        /// handlers can tell which marker is being drawn.
        /// </summary>
        internal void CtlOnDrawMarkerInx(IntPtr trc, IntPtr hdc, IntPtr hdcQuery, short iMkr)
        {
            if(this.IsOnDrawEnable)
            {
                DrawTraceEventArgs e = this.NewDrawTraceEventArgs(trc, hdc, iMkr);
                this.OnDrawAfterMarkerInx(e);
                this.FreeDrawTraceEventArgs(e);
            }
        }

        internal void CtlOnDrawBeforeMarkerInx(IntPtr trc, IntPtr hdc, IntPtr hdcQuery, short iMkr)
        {
            if(this.IsOnDrawEnable)
            {
                DrawTraceEventArgs e = this.NewDrawTraceEventArgs(trc, hdc, iMkr);
                this.OnDrawBeforeMarkerInx(e);
                this.FreeDrawTraceEventArgs(e);
            }
        }

        internal void CtlOnDrawMoveMarkerInx(IntPtr trc, IntPtr hdc, IntPtr hdcQuery, short iMkr)
        {
            if(this.IsOnDrawEnable)
            {
                DrawTraceEventArgs e = this.NewDrawTraceEventArgs(trc, hdc, iMkr);
                this.OnDrawMoveMarkerInx(e);
                this.FreeDrawTraceEventArgs(e);
            }
        }

        /// <summary>
        /// Asks the control below to draw its data into this control's device context. The
        /// changed-data flag comes from the trace passed in, while the client rectangle and scale
        /// come from this control's trace, so the lower data lines up with this control's axes.
        /// </summary>
        internal unsafe void CtlChainDrawData(IntPtr trc, IntPtr hdc, IntPtr hdcQuery)
        {
            if(this.m_oTrcBelow != null)
            {
                TraceStruct* chainTrc = (TraceStruct*) trc.ToPointer();
                this.m_oTrcBelow.DrawData(hdc, hdcQuery, chainTrc->IsDataChanged, Module1.RectFromTagRect(this.m_trc->ClientRect), this.m_trc->Scale);
            }
        }

        /// <summary>
        /// The Draw* events are raised from the CtlOnDraw* native callbacks through the matching
        /// On* and raise_* methods; they fire only when IsOnDrawEnable is true.
        /// </summary>
        [Category("Appearance")]
        [Description("")]
        public event DrawAfterBackgroundEventHandler DrawAfterBackground;

        [Category("Appearance")]
        [Description("")]
        public event DrawAfterDataEventHandler DrawAfterData;

        [Category("Appearance")]
        [Description("")]
        public event DrawAfterDataTraceEventHandler DrawAfterDataTrace;

        [Category("Appearance")]
        [Description("")]
        public event DrawAfterMarkerEventHandler DrawAfterMarker;

        [Category("Appearance")]
        [Description("")]
        public event DrawAfterMarkerInxEventHandler DrawAfterMarkerInx;

        [Category("Appearance")]
        [Description("")]
        public event DrawBeforeBackgroundEventHandler DrawBeforeBackground;

        [Category("Appearance")]
        [Description("")]
        public event DrawBeforeDataEventHandler DrawBeforeData;

        [Category("Appearance")]
        [Description("")]
        public event DrawBeforeDataTraceEventHandler DrawBeforeDataTrace;

        [Category("Appearance")]
        [Description("")]
        public event DrawBeforeMarkerEventHandler DrawBeforeMarker;

        [Category("Appearance")]
        [Description("")]
        public event DrawBeforeMarkerInxEventHandler DrawBeforeMarkerInx;

        [Category("Appearance")]
        [Description("")]
        public event DrawCustomMarkerEventHandler DrawCustomMarker;

        [Category("Appearance")]
        [Description("")]
        public event DrawMoveMarkerInxEventHandler DrawMoveMarkerInx;

        /// <summary>
        /// The TraceMouse* events are raised from the window message handlers and all share one
        /// reused args object.
        /// </summary>
        [Category("Appearance")]
        [Description("")]
        public event TraceMouseEventHandler TraceMouseDown;

        [Category("Appearance")]
        [Description("")]
        public event TraceMouseEventHandler TraceMouseUp;

        [Category("Appearance")]
        [Description("")]
        public event TraceMouseEventHandler TraceMouseDoubleClick;

        [Category("Appearance")]
        [Description("")]
        public event TraceMouseEventHandler TraceMouseMove;

        [Category("Appearance")]
        [Description("")]
        public event TraceMouseEventHandler TraceMouseWheel;

        /// <summary>
        /// Background and Foreground are plain fields; the native trace sees them only when
        /// GetStockProp copies them across.
        /// </summary>
        public Brush Background
        {
            get
            {
                return this._background;
            }
            set
            {
                this._background = value;
            }
        }

        public Brush Foreground
        {
            get
            {
                return this._foreground;
            }
            set
            {
                this._foreground = value;
            }
        }

        /// <summary>
        /// Each font setter only stores the value and marks the font dirty; the GDI font is rebuilt
        /// at the next GetStockProp.
        /// </summary>
        public double FontSize
        {
            get
            {
                return this._fontSize;
            }
            set
            {
                this._fontSize = value;
                this.m_isFontDirty = true;
            }
        }

        public FontWeight FontWeight
        {
            get
            {
                return this._fontWeight;
            }
            set
            {
                this._fontWeight = value;
                this.m_isFontDirty = true;
            }
        }

        public FontStyle FontStyle
        {
            get
            {
                return this._fontStyle;
            }
            set
            {
                this._fontStyle = value;
                this.m_isFontDirty = true;
            }
        }

        public FontFamily FontFamily
        {
            get
            {
                return this._fontFamily;
            }
            set
            {
                this._fontFamily = value;
                this.m_isFontDirty = true;
            }
        }

        public int TabIndex
        {
            get
            {
                return this._tabIndex;
            }
            set
            {
                this._tabIndex = value;
            }
        }

        /// <summary>
        /// Changing the scale factor also marks the font dirty, so the font is rebuilt at the new
        /// scale.
        /// </summary>
        public double ScaleFactor
        {
            get
            {
                return this._scaleFactor;
            }
            set
            {
                this._scaleFactor = value;
                this.m_isFontDirty = true;
            }
        }

        /// <summary>
        /// Reads the trace's BSTR debug name into a new managed string on every call.
        /// </summary>
        [Category("Debug")]
        [Description("")]
        public string DebugName
        {
            get
            {
                unsafe
                {
                    return new string(Module1.BstrToChars(&this.m_trc->DebugCtlName));
                }
            }
        }

        /// <summary>
        /// The mask is stored in the trace as a short and a change invalidates the control.
        /// </summary>
        [Category("Debug")]
        [Description("")]
        public int DebugMask
        {
            get
            {
                unsafe
                {
                    return this.m_trc->Debug;
                }
            }
            set
            {
                // Bit 0 sets the shared Module1.debugFlag, which applies beyond this control, and
                // it is written even when the mask itself is unchanged.
                Module1.debugFlag = (value & 1) != 0;
                unsafe
                {
                    // Only the low 16 bits are kept; 0x12345 is stored as 0x2345.
                    short mask = (short) value;
                    if(this.m_trc->Debug != mask)
                    {
                        this.m_trc->Debug = mask;
                        this.InvalidateControl();
                    }
                }
            }
        }

        /// <summary>
        /// Draw callbacks with no trace or marker index use index 0.
        /// </summary>
        internal DrawTraceEventArgs NewDrawTraceEventArgs(IntPtr pTrc, IntPtr hdc)
        {
            return this.NewDrawTraceEventArgs(pTrc, hdc, 0);
        }

        /// <summary>
        /// The pointer argument carries a registry index, not an address: a value of 3 returns the
        /// control in slot 3, and a released slot gives null.
        /// </summary>
        internal static DrawEngineCtl CtlFromThis(IntPtr pThis)
        {
            int index = pThis.ToInt32();
            return s_myTraceCtls[index] as DrawEngineCtl;
        }

        /// <summary>
        /// Creates the shared mouse-args object on first use and overwrites its fields on every
        /// later call, returning the same instance each time.
        /// </summary>
        internal TraceMouseEventArgs NewTraceMouseEventArgs(TraceMouseButtons button, int clicks, int delta, int x, int y)
        {
            if(this._mouseEventArgs == null)
            {
                this._mouseEventArgs = new TraceMouseEventArgs(button, clicks, delta, x, y);
            }
            else
            {
                this._mouseEventArgs.Set(button, clicks, delta, x, y);
            }
            return this._mouseEventArgs;
        }

        /// <summary>
        /// The horizontal position field is passed by reference so OnScroll updates it in place.
        /// </summary>
        internal void OnHScroll(int nScrollCode, short nPos)
        {
            this.OnScroll(SB_HORZ, nScrollCode, nPos, this.m_isScrollX, this.m_scrollCountX, this.m_scrollPageX, ref this.m_scrollPosX);
        }

        /// <summary>
        /// Brings a scroll position back into range after the count or page changed. If no
        /// scrolling is needed and none is on, the position is 0. If the need changed, the position
        /// resets to 0 and isScroll follows the need. Otherwise it is clamped to [0, count - page].
        /// </summary>
        internal void LimitScroll(int nBar, ref bool isScroll, ref int scrollCount, ref int scrollPage, ref int scrollPos)
        {
            // Scrolling is needed only when the content count exceeds the visible page: count 20
            // with page 30 needs none.
            bool needScroll = scrollCount > scrollPage;
            int max = (scrollCount - scrollPage);
            if(!isScroll && !needScroll)
            {
                scrollPos = 0;
            }
            else if(isScroll != needScroll)
            {
                // For example, with scrolling on, count 20 and page 30, the position becomes 0 and
                // isScroll becomes false.
                scrollPos = 0;
                isScroll = needScroll;
            }
            else
            {
                // With count 100 and page 30 the maximum is 70, so a position of 85 becomes 70.
                if(scrollPos > max)
                {
                    scrollPos = max;
                }
                if(scrollPos < 0)
                {
                    scrollPos = 0;
                }
            }
        }

        /// <summary>
        /// Double-clicks always report two clicks and no wheel delta; x and y are the signed low
        /// and high words of lParam.
        /// </summary>
        private void MsgMouseDoubleClick(uint wParam, int lParam)
        {
            TraceMouseEventArgs e = this.NewTraceMouseEventArgs((TraceMouseButtons) wParam, 2, 0, (short) lParam, (short) (lParam >> 16));
            this.OnTraceMouseDoubleClick(e);
        }

        /// <summary>
        /// The button-down flag and mouse capture are cleared before the event is raised, so a
        /// TraceMouseUp handler already sees the capture released.
        /// </summary>
        private void MsgMouseUp(uint wParam, int lParam)
        {
            this.m_bMouseDown = false;
            this.MouseCapture(false);
            TraceMouseEventArgs e = this.NewTraceMouseEventArgs((TraceMouseButtons) wParam, 1, 0, (short) lParam, (short) (lParam >> 16));
            this.OnTraceMouseUp(e);
        }

        /// <summary>
        /// Maps raw window messages to handlers. A true result means the message was consumed and
        /// WndProc marks it handled and returns zero, so neither the base HwndHost procedure nor
        /// the window's default procedure sees it. A false result lets them see the message too.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal bool MyWndProc(uint msg, uint wParam, int lParam)
        {
            switch(msg)
            {
                // Size messages only flag the trace for resizing and return false, so normal
                // window processing still runs.
                case WM_SIZE:
                case WM_SIZING:
                    this.DoSize();
                    return false;

                // DoPaint draws the content, and the message is consumed so nothing else paints
                // over it.
                case WM_PAINT:
                    this.DoPaint();
                    return true;

                // Consumed without erasing anything; the content comes from DoPaint.
                case WM_ERASEBKGND:
                    return true;

                // For scroll messages the low word of wParam is the scroll code and the high word,
                // read as signed, is the thumb position.
                case WM_HSCROLL:
                    this.OnHScroll((ushort) wParam, (short) (wParam >> 16));
                    return true;

                case WM_VSCROLL:
                    this.OnVScroll((ushort) wParam, (short) (wParam >> 16));
                    return true;

                // Mouse messages are turned into TraceMouse* events and consumed.
                case WM_MOUSEMOVE:
                    this.MsgMouseMove(wParam, lParam);
                    return true;

                case WM_LBUTTONDOWN:
                case WM_RBUTTONDOWN:
                    this.MsgMouseDown(wParam, lParam);
                    return true;

                case WM_LBUTTONUP:
                case WM_RBUTTONUP:
                    this.MsgMouseUp(wParam, lParam);
                    return true;

                case WM_LBUTTONDBLCLK:
                    this.MsgMouseDoubleClick(wParam, lParam);
                    return true;

                // Any other message returns false and continues to the base window procedure.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only messages for this control's own main or hidden window go to MyWndProc; the
        /// unchecked casts keep the low 32 bits of the 64-bit handles' values.
        /// </summary>
        protected override IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if(hwnd == this._hwnd || hwnd == this._hwndHidden)
            {
                if(this.MyWndProc((uint) msg, unchecked((uint) wParam.ToInt64()), unchecked((int) lParam.ToInt64())))
                {
                    handled = true;
                    return IntPtr.Zero;
                }
            }
            // Messages MyWndProc did not consume, and messages for other windows, reach the
            // HwndHost procedure.
            return base.WndProc(hwnd, msg, wParam, lParam, ref handled);
        }

        /// <summary>
        /// When the trace uses the mouse wheel, each full notch moves the markers by one Right or
        /// Left key press; the wheel event is then raised either way.
        /// </summary>
        internal void MsgMouseWheel(uint wParam, int lParam)
        {
            unsafe
            {
                if(this.m_trc->IsUseMouseWheel)
                {
                    // A notch is a delta of 120 and integer division rounds toward zero: 240 gives
                    // 2 Right presses, -360 gives 3 Left presses, and 60 gives none.
                    int notches = (short) (wParam >> 16) / 120;
                    if(notches > 0)
                    {
                        do
                        {
                            this.m_markers.KeyDown(Key.Right, false);
                            notches--;
                        }
                        while(notches > 0);
                    }
                    if(notches < 0)
                    {
                        uint steps = (uint) -notches;
                        do
                        {
                            this.m_markers.KeyDown(Key.Left, false);
                            steps--;
                        }
                        while(steps > 0);
                    }
                }
            }
            // The wheel event reports 0 clicks and the unscaled delta, and the key-state flags of
            // the low word of wParam as the buttons. x and y are the signed low and high words of
            // lParam.
            TraceMouseEventArgs e = this.NewTraceMouseEventArgs((TraceMouseButtons) (wParam & 0xFFFF), 0, (short) (wParam >> 16), (short) lParam, (short) (lParam >> 16));
            this.OnTraceMouseWheel(e);
        }

        /// <summary>
        /// Only key-down is forwarded to the markers, with the Control state; shift and key-up are
        /// ignored.
        /// </summary>
        internal void OnKey(Key key, bool isControl, bool isShift, bool isDown)
        {
            if(isDown)
            {
                this.m_markers.KeyDown(key, isControl);
            }
        }

        /// <summary>
        /// Applies one scroll-bar action to the position, clamps it to [0, count - page], pushes it
        /// to the native scroll bar and schedules a repaint. Nothing happens when this bar's
        /// scrolling is off or the code is not one handled below.
        /// </summary>
        internal void OnScroll(int nBar, int nScrollCode, short nPos, bool isScroll, int scrollCount, int scrollPage, ref int scrollPos)
        {
            if(!isScroll)
            {
                return;
            }
            // Example: count 100, page 30, position 65 and a page-down give 95, which the clamp
            // reduces to 70.
            int maxPos = scrollCount - scrollPage;
            switch(nScrollCode)
            {
                case SB_LINEUP:
                    scrollPos--;
                    break;

                case SB_LINEDOWN:
                    scrollPos++;
                    break;

                case SB_PAGEUP:
                    scrollPos -= scrollPage;
                    break;

                case SB_PAGEDOWN:
                    scrollPos += scrollPage;
                    break;

                // Dragging and releasing the thumb both take the reported position directly.
                case SB_THUMBPOSITION:
                case SB_THUMBTRACK:
                    scrollPos = nPos;
                    break;

                case SB_TOP:
                    scrollPos = 0;
                    break;

                case SB_BOTTOM:
                    scrollPos = maxPos;
                    break;

                // Unknown codes return before any clamp, scroll-bar update or repaint.
                default:
                    return;
            }
            // The upper clamp runs before the lower one, so when count is below page the negative
            // maximum is followed by a reset to 0.
            if(scrollPos > maxPos)
            {
                scrollPos = maxPos;
            }
            if(scrollPos < 0)
            {
                scrollPos = 0;
            }
            // The final argument asks the scroll bar to redraw; ScrollRepaint then schedules the
            // content repaint.
            Module1.SetScrollPos(this._hwnd, nBar, scrollPos, TRUE);
            this.ScrollRepaint();
        }

        internal void OnVScroll(int nScrollCode, short nPos)
        {
            this.OnScroll(SB_VERT, nScrollCode, nPos, this.m_isScrollY, this.m_scrollCountY, this.m_scrollPageY, ref this.m_scrollPosY);
        }

        /// <summary>
        /// The On* draw methods are virtual so a derived class can intercept an event before, or
        /// instead of, raising it.
        /// </summary>
        protected virtual void OnDrawAfterBackground(DrawTraceEventArgs e)
        {
            this.raise_DrawAfterBackground(this, e);
        }

        protected virtual void OnDrawAfterData(DrawTraceEventArgs e)
        {
            this.raise_DrawAfterData(this, e);
        }

        protected virtual void OnDrawAfterDataTrace(DrawTraceEventArgs e)
        {
            this.raise_DrawAfterDataTrace(this, e);
        }

        protected virtual void OnDrawAfterMarker(DrawTraceEventArgs e)
        {
            this.raise_DrawAfterMarker(this, e);
        }

        protected virtual void OnDrawAfterMarkerInx(DrawTraceEventArgs e)
        {
            this.raise_DrawAfterMarkerInx(this, e);
        }

        protected virtual void OnDrawBeforeBackground(DrawTraceEventArgs e)
        {
            this.raise_DrawBeforeBackground(this, e);
        }

        protected virtual void OnDrawBeforeData(DrawTraceEventArgs e)
        {
            this.raise_DrawBeforeData(this, e);
        }

        protected virtual void OnDrawBeforeDataTrace(DrawTraceEventArgs e)
        {
            this.raise_DrawBeforeDataTrace(this, e);
        }

        protected virtual void OnDrawBeforeMarker(DrawTraceEventArgs e)
        {
            this.raise_DrawBeforeMarker(this, e);
        }

        protected virtual void OnDrawBeforeMarkerInx(DrawTraceEventArgs e)
        {
            this.raise_DrawBeforeMarkerInx(this, e);
        }

        protected virtual void OnDrawCustomMarker(DrawTraceEventArgs e)
        {
            this.raise_DrawCustomMarker(this, e);
        }

        protected virtual void OnDrawMoveMarkerInx(DrawTraceEventArgs e)
        {
            this.raise_DrawMoveMarkerInx(this, e);
        }

        /// <summary>
        /// Focus sets s_focusTranslateCtl only when key translation is enabled at that moment;
        /// otherwise it is cleared.
        /// </summary>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            s_focusTranslateCtl = this.m_isKeyTranslateEnable ? this : null;
            s_focusCtl = this;
            base.OnGotKeyboardFocus(e);
        }

        /// <summary>
        /// When the trace uses key events, the markers get the key first; Control counts only when
        /// it is the sole modifier, so Ctrl+Shift is passed as false.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            unsafe
            {
                if(this.m_trc->IsUseKeyEvents)
                {
                    // If the markers handled the key, the base handler is skipped.
                    if(this.m_markers.KeyDown(e.Key, e.KeyboardDevice.Modifiers == ModifierKeys.Control))
                    {
                        return;
                    }
                }
                base.OnKeyDown(e);
            }
        }

        /// <summary>
        /// Each static is cleared only if it still points at this control, so a value already taken
        /// over by another control is kept.
        /// </summary>
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            if(s_focusTranslateCtl == this)
            {
                s_focusTranslateCtl = null;
            }
            if(s_focusCtl == this)
            {
                s_focusCtl = null;
            }
            base.OnLostKeyboardFocus(e);
        }

        /// <summary>
        /// The mouse On* methods are virtual hooks in front of the raise_* methods.
        /// </summary>
        protected virtual void OnTraceMouseDoubleClick(TraceMouseEventArgs e)
        {
            this.raise_TraceMouseDoubleClick(this, e);
        }

        protected virtual void OnTraceMouseDown(TraceMouseEventArgs e)
        {
            this.raise_TraceMouseDown(this, e);
        }

        protected virtual void OnTraceMouseMove(TraceMouseEventArgs e)
        {
            this.raise_TraceMouseMove(this, e);
        }

        protected virtual void OnTraceMouseUp(TraceMouseEventArgs e)
        {
            this.raise_TraceMouseUp(this, e);
        }

        protected virtual void OnTraceMouseWheel(TraceMouseEventArgs e)
        {
            this.raise_TraceMouseWheel(this, e);
        }

        /// <summary>
        /// Every raise_* method copies the delegate into a local before testing it, so a handler
        /// removed between the null test and the call cannot cause a null invocation.
        /// </summary>
        protected void raise_DrawAfterBackground(object sender, DrawTraceEventArgs e)
        {
            DrawAfterBackgroundEventHandler handler = this.DrawAfterBackground;
            if(handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_DrawAfterData(object sender, DrawTraceEventArgs e)
        {
            DrawAfterDataEventHandler handler = this.DrawAfterData;
            if(handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_DrawAfterDataTrace(object sender, DrawTraceEventArgs e)
        {
            DrawAfterDataTraceEventHandler handler = this.DrawAfterDataTrace;
            if(handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_DrawAfterMarker(object sender, DrawTraceEventArgs e)
        {
            DrawAfterMarkerEventHandler handler = this.DrawAfterMarker;
            if(handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_DrawAfterMarkerInx(object sender, DrawTraceEventArgs e)
        {
            DrawAfterMarkerInxEventHandler handler = this.DrawAfterMarkerInx;
            if(handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_DrawBeforeBackground(object sender, DrawTraceEventArgs e)
        {
            DrawBeforeBackgroundEventHandler handler = this.DrawBeforeBackground;
            if(handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_DrawBeforeData(object sender, DrawTraceEventArgs e)
        {
            DrawBeforeDataEventHandler handler = this.DrawBeforeData;
            if(handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_DrawBeforeDataTrace(object sender, DrawTraceEventArgs e)
        {
            DrawBeforeDataTraceEventHandler handler = this.DrawBeforeDataTrace;
            if(handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_DrawBeforeMarker(object sender, DrawTraceEventArgs e)
        {
            DrawBeforeMarkerEventHandler handler = this.DrawBeforeMarker;
            if(handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_DrawBeforeMarkerInx(object sender, DrawTraceEventArgs e)
        {
            DrawBeforeMarkerInxEventHandler handler = this.DrawBeforeMarkerInx;
            if(handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_DrawCustomMarker(object sender, DrawTraceEventArgs e)
        {
            DrawCustomMarkerEventHandler handler = this.DrawCustomMarker;
            if(handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_DrawMoveMarkerInx(object sender, DrawTraceEventArgs e)
        {
            DrawMoveMarkerInxEventHandler handler = this.DrawMoveMarkerInx;
            if(handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_TraceMouseDoubleClick(object sender, TraceMouseEventArgs e)
        {
            TraceMouseEventHandler handler = this.TraceMouseDoubleClick;
            if(handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_TraceMouseDown(object sender, TraceMouseEventArgs e)
        {
            TraceMouseEventHandler handler = this.TraceMouseDown;
            if(handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_TraceMouseMove(object sender, TraceMouseEventArgs e)
        {
            TraceMouseEventHandler handler = this.TraceMouseMove;
            if(handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_TraceMouseUp(object sender, TraceMouseEventArgs e)
        {
            TraceMouseEventHandler handler = this.TraceMouseUp;
            if(handler != null)
            {
                handler(sender, e);
            }
        }

        protected void raise_TraceMouseWheel(object sender, TraceMouseEventArgs e)
        {
            TraceMouseEventHandler handler = this.TraceMouseWheel;
            if(handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Creates new delegates for the same static methods and the same tick handler; delegate
        /// equality matches them to the ones added in AddEvents, so removal works.
        /// </summary>
        private void RemoveEvents()
        {
            DependencyPropertyDescriptor.FromProperty(Control.FontFamilyProperty, typeof(Control)).RemoveValueChanged(this, new EventHandler(Module1.OnFontChanged));
            DependencyPropertyDescriptor.FromProperty(Control.FontSizeProperty, typeof(Control)).RemoveValueChanged(this, new EventHandler(Module1.OnFontChanged));
            DependencyPropertyDescriptor.FromProperty(Control.FontWeightProperty, typeof(Control)).RemoveValueChanged(this, new EventHandler(Module1.OnFontChanged));
            DependencyPropertyDescriptor.FromProperty(Control.FontStyleProperty, typeof(Control)).RemoveValueChanged(this, new EventHandler(Module1.OnFontChanged));
            DependencyPropertyDescriptor.FromProperty(Control.BackgroundProperty, typeof(Control)).RemoveValueChanged(this, new EventHandler(Module1.OnBackgroundChanged));
            this.tmrRefresh.Tick -= new EventHandler(this.tmrRefresh_Tick);
        }

        /// <summary>
        /// Coalesces repaint requests: only the first call while the state is None does anything,
        /// and later calls are dropped until the state is set back to None elsewhere.
        /// </summary>
        internal void ScrollRepaint()
        {
            unsafe
            {
                if((this._hwnd != IntPtr.Zero) && this.m_scrollRepaintState == ScrollRepaintState.None)
                {
                    // A null rectangle invalidates the whole client area, and the zero erase flag
                    // leaves the background unerased.
                    Module1.InvalidateRect(this._hwnd, 0, 0);
                    // Message 15 is posted to the control's own window, so the repaint is queued
                    // rather than run inside the scroll handler.
                    Module1.PostMessageA(this._hwnd, 15, 0, (void*) 0);
                    this.m_scrollRepaintState = ScrollRepaintState.PostPaint;
                }
            }
        }

        internal void SetScrollDirty()
        {
            this.m_scrollState = ScrollState.Invalid;
        }

        /// <summary>
        /// Stopping before starting restarts the full interval, so repeated calls postpone the tick
        /// instead of stacking ticks.
        /// </summary>
        internal void TimerRefreshStart()
        {
            this.tmrRefresh.Stop();
            this.tmrRefresh.Start();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal bool IsDisposed()
        {
            return this.m_bDisposed;
        }

        /// <summary>
        /// True only if the handle still names a window and that window has the WS_VISIBLE style
        /// bit.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool IsMyWindowVisible()
        {
            return (Module1.IsWindow(this._hwnd) != 0) && (0 != (Module1.GetWindowLongA(this._hwnd, GWL_STYLE) & WS_VISIBLE));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool IsScrollLocked()
        {
            return (this.m_scrollRepaintState == ScrollRepaintState.Locked);
        }

        /// <summary>
        /// Gate for every native draw callback. It returns false after disposal, and false on
        /// non-STA threads until one STA call has succeeded. It also creates the font lazily and
        /// hands it to the trace, so reading it has side effects.
        /// </summary>
        internal bool IsOnDrawEnable
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if(this.m_bDisposed)
                {
                    return false;
                }
                unsafe
                {
                    // Once a call from an STA thread has passed, the apartment check is skipped
                    // for good.
                    if(!this.m_bFirstDraw)
                    {
                        if(Thread.CurrentThread.ApartmentState != ApartmentState.STA)
                        {
                            return false;
                        }
                        this.m_bFirstDraw = true;
                    }
                    // The first permitted draw creates the GDI font if none exists and stores the
                    // handle in the trace so native drawing can use it.
                    if(this.m_hFont == IntPtr.Zero)
                    {
                        this.NewFont();
                        this.m_trc->Hfont = this.m_hFont;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// The Ann* properties read the annotation object directly and write to it only when DoAnn
        /// is set; otherwise a set does nothing.
        /// </summary>
        [Category("Annotation")]
        [Description("")]
        public bool AnnIsLinesTopAuto
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_ann.IsLinesTopAuto;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                if(this.DoAnn)
                {
                    this.m_ann.IsLinesTopAuto = value;
                }
            }
        }

        [Category("Annotation")]
        [Description("")]
        public Color AnnXColor
        {
            get
            {
                return this.m_ann.XColor;
            }
            set
            {
                if(this.DoAnn)
                {
                    this.m_ann.XColor = value;
                }
            }
        }

        [Category("Annotation")]
        [Description("")]
        public NumberType AnnXNumberType
        {
            get
            {
                return this.m_ann.XNumberType;
            }
            set
            {
                if(this.DoAnn)
                {
                    this.m_ann.XNumberType = value;
                }
            }
        }

        [Category("Annotation")]
        [Description("")]
        public string AnnXTitle
        {
            get
            {
                return this.m_ann.XTitle;
            }
            set
            {
                if(this.DoAnn)
                {
                    this.m_ann.XTitle = value;
                }
            }
        }

        [Category("Annotation")]
        [Description("")]
        public bool AnnXVisible
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_ann.XVisible;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                if(this.DoAnn)
                {
                    this.m_ann.XVisible = value;
                }
            }
        }

        [Category("Annotation")]
        [Description("")]
        public bool AnnXYIsForeColor
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_ann.XYIsForeColor;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                if(this.DoAnn)
                {
                    this.m_ann.XYIsForeColor = value;
                }
            }
        }

        [Category("Annotation")]
        [Description("")]
        public Color AnnYColor
        {
            get
            {
                return this.m_ann.YColor;
            }
            set
            {
                if(this.DoAnn)
                {
                    this.m_ann.YColor = value;
                }
            }
        }

        [Category("Annotation")]
        [Description("")]
        public NumberType AnnYNumberType
        {
            get
            {
                return this.m_ann.YNumberType;
            }
            set
            {
                if(this.DoAnn)
                {
                    this.m_ann.YNumberType = value;
                }
            }
        }

        [Category("Annotation")]
        [Description("")]
        public string AnnYTitle
        {
            get
            {
                return this.m_ann.YTitle;
            }
            set
            {
                if(this.DoAnn)
                {
                    this.m_ann.YTitle = value;
                }
            }
        }

        [Category("Annotation")]
        [Description("")]
        public bool AnnYVisible
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_ann.YVisible;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                if(this.DoAnn)
                {
                    this.m_ann.YVisible = value;
                }
            }
        }

        /// <summary>
        /// The border style is kept in the native trace, and a change invalidates the control.
        /// </summary>
        [Category("Appearance")]
        [Description("")]
        public BorderType BorderStyle
        {
            get
            {
                unsafe
                {
                    return this.m_trc->BorderStyle;
                }
            }
            set
            {
                unsafe
                {
                    if(this.m_trc->BorderStyle != value)
                    {
                        this.m_trc->BorderStyle = value;
                        this.InvalidateControl();
                    }
                }
            }
        }

        /// <summary>
        /// The C* properties expose the helper objects assigned through the SetC* methods.
        /// </summary>
        [Category("Objects")]
        [Description("")]
        public Data CData
        {
            get
            {
                return this.m_data;
            }
        }

        [Category("Objects")]
        [Description("")]
        public Draw CDraw
        {
            get
            {
                return this.m_draw;
            }
        }

        [Category("Objects")]
        [Description("")]
        public Annotation CAnnotation
        {
            get
            {
                return this.m_ann;
            }
        }

        [Category("Objects")]
        [Description("")]
        public Grid CGrid
        {
            get
            {
                return this.m_grid;
            }
        }

        [Category("Objects")]
        [Description("")]
        public Map CMap
        {
            get
            {
                return this.m_map;
            }
        }

        [Category("Objects")]
        [Description("")]
        public Markers CMarkers
        {
            get
            {
                return this.m_markers;
            }
        }

        [Category("Objects")]
        [Description("")]
        public Scale CScale
        {
            get
            {
                return this.m_scale;
            }
        }

        /// <summary>
        /// Links this control to one below it in a stack, whose data is then drawn into this
        /// control by CtlChainDrawData.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DrawEngineCtl CtlBelow
        {
            get
            {
                return (this.m_oTrcBelow as DrawEngineCtl);
            }
            // The control below learns that this one is above it, so that it draws its data here.
            set
            {
                // The previous lower control's back link is cleared first, so it no longer treats
                // this control as its top.
                if(this.m_oTrcBelow != null)
                {
                    this.m_oTrcBelow.TraceAbove = null;
                }
                this.m_oTrcBelow = value;
                if(value != null)
                {
                    ((ITraceBelow) value).TraceAbove = this;
                }
                this.InvalidateControl();
            }
        }

        /// <summary>
        /// Exposes the trace's memory device context used for drawing.
        /// </summary>
        public virtual IntPtr BufferDeviceContext
        {
            get
            {
                unsafe
                {
                    return new IntPtr(this.m_trc->MemDcDraw);
                }
            }
        }

        /// <summary>
        /// Sizes are read from and written to the trace's client width and height.
        /// </summary>
        public virtual Size BufferDeviceContextSize
        {
            get
            {
                unsafe
                {
                    return new Size(this.m_trc->ClientWidth, this.m_trc->ClientHeight);
                }
            }
            set
            {
                unsafe
                {
                    // Size holds doubles, so the int casts below truncate: a width of 300.7 is
                    // stored as 300.
                    if(this.m_trc->ClientWidth != value.Width || this.m_trc->ClientHeight != value.Height)
                    {
                        this.m_trc->ClientWidth = (int) value.Width;
                        this.m_trc->ClientHeight = (int) value.Height;
                        // Only when both width and height are zero or negative is the window's
                        // real client rectangle used; a width of 0 with a height of 50 takes the
                        // branch below.
                        if(this.m_trc->ClientWidth <= 0 && this.m_trc->ClientHeight <= 0)
                        {
                            Module1.GetClientRect(this.GetHwnd(), &this.m_trc->ClientRect);
                        }
                        else
                        {
                            // Right and bottom are rebuilt from the existing left and top: left 10
                            // with width 200 gives right 210.
                            this.m_trc->ClientRect.right = this.m_trc->ClientRect.left + this.m_trc->ClientWidth;
                            this.m_trc->ClientRect.bottom = (this.m_trc->ClientHeight + this.m_trc->ClientRect.top);
                        }
                        this.DoSize();
                    }
                }
            }
        }

        /// <summary>
        /// Set by a control above through ITraceBelow.TraceAbove, which its CtlBelow setter uses.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ITraceAbove TraceAbove
        {
            get
            {
                return this.m_oTrcAbove;
            }
            set
            {
                this.m_oTrcAbove = value;
            }
        }

        /// <summary>
        /// Partner that receives marker moves through ChainMoveMarker; null means moves are not
        /// forwarded.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IMarkerLink MarkerLink
        {
            get
            {
                return this.m_oMkrLink;
            }
            set
            {
                this.m_oMkrLink = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IDataScan DataScan
        {
            get
            {
                return this.m_oDataScan;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IUnitConvert UnitConvert
        {
            get
            {
                return this.m_oUnitConvert;
            }
        }

        /// <summary>
        /// Chooses which helper-object groups the wrapper setters reach; see the Do* properties.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ReflectToObjectsType ReflectToObjects
        {
            get
            {
                return this.m_reflectToObj;
            }
            set
            {
                if(this.m_reflectToObj != value)
                {
                    this.m_reflectToObj = value;
                }
            }
        }

        /// <summary>
        /// Per-thread switch: setting it false blocks only the calling thread, so if thread A sets
        /// false, thread B still reads true. A thread that never set it reads true.
        /// </summary>
        [Category("Behavior")]
        [Description("")]
        public bool IsRefreshOnChanged
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool isLocked = false;
                uint currentThreadId = Module1.GetCurrentThreadId();
                // The Hashtable is accessed only under the lock on this control, because several
                // threads may read and write it.
                Monitor.Enter(this);
                if(this.m_bMapRefreshLock.ContainsKey(currentThreadId))
                {
                    isLocked = Convert.ToBoolean(this.m_bMapRefreshLock[currentThreadId]);
                }
                Monitor.Exit(this);
                return !isLocked;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                uint currentThreadId = Module1.GetCurrentThreadId();
                Monitor.Enter(this);
                bool isLocked = !value;
                this.m_bMapRefreshLock[currentThreadId] = isLocked;
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Reports whether the trace still has a data-refresh request pending for the timer.
        /// </summary>
        public bool IsRefreshInProgress
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                unsafe
                {
                    return this.m_trc->IsUpdateDataTimerReq;
                }
            }
        }

        /// <summary>
        /// A plain flag on the trace; RefreshIfChanged reads it to decide whether to refresh.
        /// </summary>
        [Category("Behavior")]
        [Description("")]
        public bool IsChanged
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                unsafe
                {
                    return this.m_trc->IsChanged;
                }
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                unsafe
                {
                    if(this.m_trc->IsChanged != value)
                    {
                        this.m_trc->IsChanged = value;
                    }
                }
            }
        }

        /// <summary>
        /// In a stack the question goes up to the topmost control: the bottom asks the middle, the
        /// middle asks the top, and only the top looks at its own visibility.
        /// </summary>
        [Category("Linkages")]
        [Description("")]
        public bool IsTopWindowVisible
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if(this.m_oTrcAbove != null)
                {
                    return this.m_oTrcAbove.IsTopWindowVisible;
                }
                // A top control counts as visible when WPF says so or when visibility is forced.
                return this.IsVisible || this._isForceTopWindowVisible;
            }
        }

        /// <summary>
        /// Chooses the mutex that serializes drawing for the whole stack: the one above wins, then
        /// a custom mutex, then the trace's own DrawMutex.
        /// </summary>
        [Category("Linkages")]
        [Description("")]
        public unsafe void* TopWindowDrawMutex
        {
            get
            {
                // The field is read once into a local so the null test and the call use the same
                // object.
                ITraceAbove above = this.m_oTrcAbove;
                if(above != null)
                {
                    return above.TopWindowDrawMutex;
                }
                if(this._hCustomDrawMutex != IntPtr.Zero)
                {
                    return this._hCustomDrawMutex.ToPointer();
                }
                return (void*) this.m_trc->DrawMutex;
            }
        }

        public bool IsWindowEnabled
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this._isWindowEnabled;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this._isWindowEnabled = value;
            }
        }

        /// <summary>
        /// Turning translation off while this control holds s_focusTranslateCtl clears it at once;
        /// turning it on takes effect at the next focus.
        /// </summary>
        [Category("Behavior")]
        [Description("Whether some special keys are translated for internal use.")]
        public bool IsKeyTranslateEnable
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_isKeyTranslateEnable;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                if(this.m_isKeyTranslateEnable != value)
                {
                    this.m_isKeyTranslateEnable = value;
                    // Only the disable case touches the static.
                    if(!value && (s_focusTranslateCtl == this))
                    {
                        s_focusTranslateCtl = null;
                    }
                }
            }
        }

        /// <summary>
        /// Text view of trace 0's data: one value per line, or real and imaginary parts separated
        /// by a tab for complex data.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Data")]
        [Description("")]
        public string[] DataAsStrings
        {
            get
            {
                Trace trace = this.m_data[0];
                double[] values = trace.DataAsSet;
                // With no data the getter returns one empty line rather than an empty array.
                if(values == null)
                {
                    return new string[] { "" };
                }
                bool isComplex = trace.IsComplex;
                // Complex data is stored as pairs, so [1, 2, 3, 4] gives two lines, "1\t2" and
                // "3\t4"; with an odd length of 5 the last value is not shown.
                int lineCount = isComplex ? (values.Length / 2) : values.Length;
                string[] lines = new string[lineCount];
                int index = 0;
                int line = 0;
                if(0 < lineCount)
                {
                    do
                    {
                        lines[line] = Module1.FormatDouble(values[index]);
                        index++;
                        if(isComplex)
                        {
                            // The second value of each pair follows the first on the same line
                            // after a tab.
                            lines[line] += "\t" + Module1.FormatDouble(values[index]);
                            index++;
                        }
                        line++;
                    } while(line < lineCount);
                }
                return lines;
            }
            set
            {
                // Parses text into trace 0, first counting non-blank lines and deciding whether
                // the data is complex, then parsing. Writes are ignored unless DoData is set.
                if(this.DoData)
                {
                    Trace trace = this.m_data[0];
                    bool isComplex = false;
                    int lineCount = 0;
                    if(value != null)
                    {
                        int index = 0;
                        while(index < value.Length)
                        {
                            // Entries are trimmed in place, so the caller's array is changed too.
                            value[index] = value[index].Trim();
                            if(value[index].Length > 0)
                            {
                                lineCount++;
                                // One space or tab on any non-blank line makes the whole set
                                // complex, and every line then gets two slots.
                                isComplex |= value[index].IndexOfAny(" \t".ToCharArray()) >= 0;
                            }
                            index++;
                        }
                    }
                    // No non-blank line clears the trace instead of storing an empty set.
                    if(lineCount <= 0)
                    {
                        trace.Clear();
                        return;
                    }
                    double[] values = new double[(isComplex ? 2 : 1) * lineCount];
                    int valueIndex = 0;
                    int lineIndex = 0;
                    while(lineIndex < value.Length)
                    {
                        if(value[lineIndex].Length > 0)
                        {
                            // The first space or tab splits the real part from the rest of the
                            // line.
                            int separator = value[lineIndex].IndexOfAny(" \t".ToCharArray());
                            string str = value[lineIndex];
                            if(separator >= 0)
                            {
                                str = str.Substring(0, separator);
                            }
                            try
                            {
                                values[valueIndex] = Convert.ToDouble(str, Module1.GetNumberFormat());
                                valueIndex++;
                            }
                            catch(Exception ex)
                            {
                                // Line numbers in the message are 1-based positions in the input
                                // array, blank lines included.
                                throw new ArgumentException(string.Format("Invalid double '{0}' on line {1}", str, (lineIndex + 1)), ex);
                            }
                            if(isComplex)
                            {
                                double imag = 0;
                                // In a complex set a line without a separator gets an imaginary
                                // part of 0: ["1", "2 3"] becomes [1, 0, 2, 3].
                                if(separator >= 0)
                                {
                                    // Everything after the first separator is trimmed and parsed
                                    // as one number, so "1 2 3" fails on "2 3".
                                    str = value[lineIndex].Substring(separator + 1).Trim();
                                    try
                                    {
                                        imag = Convert.ToDouble(str, Module1.GetNumberFormat());
                                    }
                                    catch(Exception ex)
                                    {
                                        throw new ArgumentException(string.Format("Invalid double '{0}' on line {1}", str, (lineIndex + 1)), ex);
                                    }
                                }
                                values[valueIndex] = imag;
                                valueIndex++;
                            }
                        }
                        lineIndex++;
                    }
                    // The full array length is passed as the count, which is 2 × lines for complex
                    // data.
                    trace.DataSet(values, isComplex, false, values.Length, 0);
                }
            }
        }

        /// <summary>
        /// Setting the count goes to the data object only when DoData is set.
        /// </summary>
        [DefaultValue(1)]
        [Category("Data")]
        [Description("")]
        public int DataCount
        {
            get
            {
                return this.m_data.Count;
            }
            set
            {
                if(this.DoData)
                {
                    this.m_data.Count = value;
                }
            }
        }

        /// <summary>
        /// The unit strings are passed straight to the data object when DoData is set.
        /// </summary>
        [Category("Data")]
        [Description("")]
        public string DataXUnit
        {
            get
            {
                return this.m_data.XUnit;
            }
            set
            {
                if(this.DoData)
                {
                    this.m_data.XUnit = value;
                }
            }
        }

        [Category("Data")]
        [Description("")]
        public string DataYUnit
        {
            get
            {
                return this.m_data.YUnit;
            }
            set
            {
                if(this.DoData)
                {
                    this.m_data.YUnit = value;
                }
            }
        }

        /// <summary>
        /// The Draw* properties with per-trace arrays read element 0 and replace the whole array
        /// with a one-element array on set, so a set drops values kept for other traces. All writes
        /// require DoDraw.
        /// </summary>
        [Category("Draw")]
        [Description("")]
        public System.Windows.Media.Color DrawAltColor
        {
            get
            {
                return this.m_draw.AltColor[0];
            }
            set
            {
                if(this.DoDraw)
                {
                    this.m_draw.AltColor = new System.Windows.Media.Color[] { value };
                }
            }
        }

        [Category("Draw")]
        [Description("")]
        public System.Windows.Media.Color DrawColor
        {
            get
            {
                return this.m_draw.Color[0];
            }
            set
            {
                if(this.DoDraw)
                {
                    this.m_draw.Color = new System.Windows.Media.Color[] { value };
                }
            }
        }

        [Category("Draw")]
        [Description("")]
        public GraphDrawType DrawGraphType
        {
            get
            {
                return this.m_draw.GraphType[0];
            }
            set
            {
                if(this.DoDraw)
                {
                    this.m_draw.GraphType = new GraphDrawType[] { value };
                }
            }
        }

        [Category("Draw")]
        [Description("")]
        public BarDrawType DrawBarType
        {
            get
            {
                return this.m_draw.BarType;
            }
            set
            {
                if(this.DoDraw)
                {
                    this.m_draw.BarType = value;
                }
            }
        }

        [Category("Draw")]
        [Description("")]
        public float DrawLineWidth
        {
            get
            {
                return this.m_draw.LineWidth[0];
            }
            set
            {
                if(this.DoDraw)
                {
                    this.m_draw.LineWidth = new float[] { value };
                }
            }
        }

        [Category("Draw")]
        [Description("")]
        public PointDrawType DrawPointType
        {
            get
            {
                return this.m_draw.PointType;
            }
            set
            {
                if(this.DoDraw)
                {
                    this.m_draw.PointType = value;
                }
            }
        }

        [Category("Draw")]
        [Description("")]
        public int DrawShapeSize
        {
            get
            {
                return this.m_draw.ShapeSize;
            }
            set
            {
                if(this.DoDraw)
                {
                    this.m_draw.ShapeSize = value;
                }
            }
        }

        [Category("Draw")]
        [Description("")]
        public ShapeDrawType DrawShapeType
        {
            get
            {
                return this.m_draw.ShapeType;
            }
            set
            {
                if(this.DoDraw)
                {
                    this.m_draw.ShapeType = value;
                }
            }
        }

        [Category("Draw")]
        [Description("")]
        public System.Windows.Media.Color DrawSymColor
        {
            get
            {
                return this.m_draw.SymColor;
            }
            set
            {
                if(this.DoDraw)
                {
                    this.m_draw.SymColor = value;
                }
            }
        }

        [Category("Draw")]
        [Description("")]
        public StateType DrawSymPilotShape
        {
            get
            {
                return this.m_draw.SymPilotShape;
            }
            set
            {
                if(this.DoDraw)
                {
                    this.m_draw.SymPilotShape = value;
                }
            }
        }

        [Category("Draw")]
        [Description("")]
        public float DrawSymPilotSize
        {
            get
            {
                return this.m_draw.SymPilotSize;
            }
            set
            {
                if(this.DoDraw)
                {
                    this.m_draw.SymPilotSize = value;
                }
            }
        }

        [Category("Draw")]
        [Description("")]
        public StateType DrawSymStateShape
        {
            get
            {
                return this.m_draw.SymStateShape;
            }
            set
            {
                if(this.DoDraw)
                {
                    this.m_draw.SymStateShape = value;
                }
            }
        }

        [Category("Draw")]
        [Description("")]
        public float DrawSymStateSize
        {
            get
            {
                return this.m_draw.SymStateSize;
            }
            set
            {
                if(this.DoDraw)
                {
                    this.m_draw.SymStateSize = value;
                }
            }
        }

        [Category("Draw")]
        [Description("")]
        public SymbolDrawType DrawSymType
        {
            get
            {
                return this.m_draw.SymType;
            }
            set
            {
                if(this.DoDraw)
                {
                    this.m_draw.SymType = value;
                }
            }
        }

        [Category("Draw")]
        [Description("")]
        public DrawLimitType DrawLimit
        {
            get
            {
                return this.m_draw.DrawLimit;
            }
            set
            {
                if(this.DoDraw)
                {
                    this.m_draw.DrawLimit = value;
                }
            }
        }

        /// <summary>
        /// Raw address of the native trace, null once ReleaseTrace has run.
        /// </summary>
        internal IntPtr Trace
        {
            get
            {
                unsafe
                {
                    return new IntPtr((void*) this.m_trc);
                }
            }
        }

        /// <summary>
        /// The Grid* properties read the grid object directly and write to it only when DoGrid is
        /// set.
        /// </summary>
        [Category("Grid")]
        [Description("")]
        public System.Windows.Media.Color GridBackColor
        {
            get
            {
                return this.m_grid.BackColor;
            }
            set
            {
                if(this.DoGrid)
                {
                    this.m_grid.BackColor = value;
                }
            }
        }

        [Category("Grid")]
        [Description("")]
        public BorderType GridBorderStyle
        {
            get
            {
                return this.m_grid.BorderStyle;
            }
            set
            {
                if(this.DoGrid)
                {
                    this.m_grid.BorderStyle = value;
                }
            }
        }

        [Category("Grid")]
        [Description("")]
        public System.Windows.Media.Color GridColor
        {
            get
            {
                return this.m_grid.Color;
            }
            set
            {
                if(this.DoGrid)
                {
                    this.m_grid.Color = value;
                }
            }
        }

        [Category("Grid")]
        [Description("")]
        public System.Windows.Media.Color GridBorderColor
        {
            get
            {
                return this.m_grid.BorderColor;
            }
            set
            {
                if(this.DoGrid)
                {
                    this.m_grid.BorderColor = value;
                }
            }
        }

        [Category("Grid")]
        [Description("")]
        public float GridLineWidth
        {
            get
            {
                return this.m_grid.LineWidth;
            }
            set
            {
                if(this.DoGrid)
                {
                    this.m_grid.LineWidth = value;
                }
            }
        }

        [Category("Grid")]
        [Description("")]
        public float GridBorderLineWidth
        {
            get
            {
                return this.m_grid.BorderLineWidth;
            }
            set
            {
                if(this.DoGrid)
                {
                    this.m_grid.BorderLineWidth = value;
                }
            }
        }

        /// <summary>
        /// Grid text is exposed as the grid object's own string array.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Grid")]
        [Description("")]
        public string[] GridText
        {
            get
            {
                return this.m_grid.Text;
            }
            set
            {
                if(this.DoGrid)
                {
                    this.m_grid.Text = value;
                }
            }
        }

        [Category("Grid")]
        [Description("")]
        public bool GridVisible
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_grid.IsVisible;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                if(this.DoGrid)
                {
                    this.m_grid.IsVisible = value;
                }
            }
        }

        [Category("Grid")]
        [Description("")]
        public GridDrawType GridXLineType
        {
            get
            {
                return this.m_grid.XLineType;
            }
            set
            {
                if(this.DoGrid)
                {
                    this.m_grid.XLineType = value;
                }
            }
        }

        [Category("Grid")]
        [Description("")]
        public short GridXTicks
        {
            get
            {
                return this.m_grid.XTicks;
            }
            set
            {
                if(this.DoGrid)
                {
                    this.m_grid.XTicks = value;
                }
            }
        }

        [Category("Grid")]
        [Description("")]
        public double GridXMaxDecades
        {
            get
            {
                return this.m_grid.XMaxDecades;
            }
            set
            {
                if(this.DoGrid)
                {
                    this.m_grid.XMaxDecades = value;
                }
            }
        }

        [Category("Grid")]
        [Description("")]
        public GridDrawType GridYLineType
        {
            get
            {
                return this.m_grid.YLineType;
            }
            set
            {
                if(this.DoGrid)
                {
                    this.m_grid.YLineType = value;
                }
            }
        }

        [Category("Grid")]
        [Description("")]
        public short GridYTicks
        {
            get
            {
                return this.m_grid.YTicks;
            }
            set
            {
                if(this.DoGrid)
                {
                    this.m_grid.YTicks = value;
                }
            }
        }

        /// <summary>
        /// The Mkr* properties describe the first marker. Getters return a default when there are
        /// no markers, and setters create one marker first if needed; writes require DoMkr.
        /// </summary>
        [Category("Marker")]
        [Description("")]
        public System.Windows.Media.Color MkrColor
        {
            get
            {
                if(this.m_markers.Count < 1)
                {
                    // With no markers the colour reads as Red.
                    return System.Windows.Media.Colors.Red;
                }
                return this.m_markers[0].Color;
            }
            set
            {
                if(this.DoMkr)
                {
                    if(this.m_markers.Count < 1)
                    {
                        this.m_markers.Count = 1;
                    }
                    // The colour is applied through the collection's Color property, not on marker
                    // 0 as the other Mkr* setters do.
                    this.m_markers.Color = value;
                }
            }
        }

        /// <summary>
        /// With no markers this reads as true.
        /// </summary>
        [Category("Marker")]
        [Description("")]
        public bool MkrIsOnDataPoint
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if(this.m_markers.Count < 1)
                {
                    return true;
                }
                return this.m_markers[0].IsOnDataPoint;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                if(this.DoMkr)
                {
                    if(this.m_markers.Count < 1)
                    {
                        this.m_markers.Count = 1;
                    }
                    // The setter changes only marker 0 after making sure it exists.
                    this.m_markers[0].IsOnDataPoint = value;
                }
            }
        }

        [Category("Marker")]
        [Description("")]
        public MkrShapeType MkrShape
        {
            get
            {
                if(this.m_markers.Count < 1)
                {
                    return MkrShapeType.Auto;
                }
                return this.m_markers[0].Shape;
            }
            set
            {
                if(this.DoMkr)
                {
                    if(this.m_markers.Count < 1)
                    {
                        this.m_markers.Count = 1;
                    }
                    this.m_markers[0].Shape = value;
                }
            }
        }

        /// <summary>
        /// With no markers this reads as false, and setting it creates one marker.
        /// </summary>
        [Category("Marker")]
        [Description("")]
        public bool MkrVisible
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if(this.m_markers.Count < 1)
                {
                    return false;
                }
                return this.m_markers[0].IsVisible;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                if(this.DoMkr)
                {
                    if(this.m_markers.Count < 1)
                    {
                        this.m_markers.Count = 1;
                    }
                    this.m_markers[0].IsVisible = value;
                }
            }
        }

        /// <summary>
        /// The Mkrs* properties act on the marker collection and write only when DoMkrs is set.
        /// </summary>
        [Category("Markers")]
        [DefaultValue(1)]
        [Description("")]
        public int MkrsCount
        {
            get
            {
                return this.m_markers.Count;
            }
            set
            {
                if(this.DoMkrs)
                {
                    this.m_markers.Count = value;
                }
            }
        }

        [DefaultValue(true)]
        [Description("")]
        [Category("Markers")]
        public bool MkrsIsAnnotVisible
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_markers.IsAnnotVisible;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                if(this.DoMkrs)
                {
                    this.m_markers.IsAnnotVisible = value;
                }
            }
        }

        [Description("")]
        [DefaultValue(true)]
        [Category("Markers")]
        public bool MkrsIsKeyEnable
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_markers.IsKeyEnable;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                if(this.DoMkrs)
                {
                    this.m_markers.IsKeyEnable = value;
                }
            }
        }

        [Description("")]
        [DefaultValue(true)]
        [Category("Markers")]
        public bool MkrsIsMouseEnable
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_markers.IsMouseEnable;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                if(this.DoMkrs)
                {
                    this.m_markers.IsMouseEnable = value;
                }
            }
        }

        /// <summary>
        /// Line width passes straight through to the marker collection.
        /// </summary>
        [Category("Markers")]
        [Description("")]
        [DefaultValue(0f)]
        public float MkrsLineWidth
        {
            get
            {
                return this.m_markers.LineWidth;
            }
            set
            {
                if(this.DoMkrs)
                {
                    this.m_markers.LineWidth = value;
                }
            }
        }

        [Description("")]
        [Category("Markers")]
        [DefaultValue(false)]
        public bool MkrsIsCustom
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_markers.IsCustom;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                if(this.DoMkrs)
                {
                    this.m_markers.IsCustom = value;
                }
            }
        }

        /// <summary>
        /// The Scl* properties read the scale object directly and write to it only when DoScl is
        /// set.
        /// </summary>
        [Category("Scale")]
        [Description("")]
        public XCoordType SclXCoordinate
        {
            get
            {
                return this.m_scale.XCoordinate;
            }
            set
            {
                if(this.DoScl)
                {
                    this.m_scale.XCoordinate = value;
                }
            }
        }

        [Category("Scale")]
        [Description("")]
        public double SclXDataMax
        {
            get
            {
                return this.m_scale.XDataMax;
            }
            set
            {
                if(this.DoScl)
                {
                    this.m_scale.XDataMax = value;
                }
            }
        }

        [Category("Scale")]
        [Description("")]
        public double SclXDataMin
        {
            get
            {
                return this.m_scale.XDataMin;
            }
            set
            {
                if(this.DoScl)
                {
                    this.m_scale.XDataMin = value;
                }
            }
        }

        [Category("Scale")]
        [Description("")]
        public XAxisType SclXStyle
        {
            get
            {
                return this.m_scale.XStyle;
            }
            set
            {
                if(this.DoScl)
                {
                    this.m_scale.XStyle = value;
                }
            }
        }

        [Category("Scale")]
        [Description("")]
        public YCoordType SclYCoordinate
        {
            get
            {
                return this.m_scale.YCoordinate;
            }
            set
            {
                if(this.DoScl)
                {
                    this.m_scale.YCoordinate = value;
                }
            }
        }

        [Category("Scale")]
        [Description("")]
        public double SclYMax
        {
            get
            {
                return this.m_scale.YMax;
            }
            set
            {
                if(this.DoScl)
                {
                    this.m_scale.YMax = value;
                }
            }
        }

        [Category("Scale")]
        [Description("")]
        public double SclYMin
        {
            get
            {
                return this.m_scale.YMin;
            }
            set
            {
                if(this.DoScl)
                {
                    this.m_scale.YMin = value;
                }
            }
        }

        [Category("Scale")]
        [Description("")]
        public YAxisType SclYStyle
        {
            get
            {
                return this.m_scale.YStyle;
            }
            set
            {
                if(this.DoScl)
                {
                    this.m_scale.YStyle = value;
                }
            }
        }

        /// <summary>
        /// Read by IsTopWindowVisible only when this control has no control above it.
        /// </summary>
        [Category("Linkages")]
        [Description("")]
        public bool IsForceTopWindowVisible
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this._isForceTopWindowVisible;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this._isForceTopWindowVisible = value;
            }
        }

        /// <summary>
        /// The title lives in the trace as a BSTR and is copied into a new string on every read.
        /// </summary>
        [Category("Text")]
        [Description("Sets the Text above the grid")]
        public string Title
        {
            get
            {
                unsafe
                {
                    return new string(Module1.BstrToChars(&this.m_trc->Title));
                }
            }
            set
            {
                unsafe
                {
                    // The current title is compared first so an unchanged value neither rewrites
                    // the BSTR nor invalidates the control.
                    if(this.Title != value)
                    {
                        Agilent.SA.TekInstr.Wpf.TrcWrapper.stringToBstr(&this.m_trc->Title, value);
                        this.InvalidateControl();
                    }
                }
            }
        }

        /// <summary>
        /// Stored as a handle built from an int; a nonzero value takes precedence over the trace's
        /// own mutex in TopWindowDrawMutex when no control sits above.
        /// </summary>
        [Category("Linkages")]
        [Description("")]
        public int CustomDrawMutex
        {
            get
            {
                return this._hCustomDrawMutex.ToInt32();
            }
            set
            {
                this._hCustomDrawMutex = new IntPtr(value);
            }
        }

        /// <summary>
        /// The Scroll* setters turn negative values into 0 and do nothing when the value is
        /// unchanged or scrolling is Locked. An accepted value only marks the scroll state Invalid,
        /// and the position is not checked against count and page here.
        /// </summary>
        [Category("Scroll")]
        [Description("")]
        public int ScrollCountX
        {
            get
            {
                return this.m_scrollCountX;
            }
            set
            {
                if(value < 0)
                {
                    value = 0;
                }
                if((this.m_scrollCountX != value) && !this.IsScrollLocked())
                {
                    this.m_scrollCountX = value;
                    this.SetScrollDirty();
                }
            }
        }

        [Category("Scroll")]
        [Description("")]
        public int ScrollPageX
        {
            get
            {
                return this.m_scrollPageX;
            }
            set
            {
                if(value < 0)
                {
                    value = 0;
                }
                if((this.m_scrollPageX != value) && !this.IsScrollLocked())
                {
                    this.m_scrollPageX = value;
                    this.SetScrollDirty();
                }
            }
        }

        /// <summary>
        /// A position beyond count minus page is kept as given here; OnScroll and LimitScroll are
        /// where clamping happens.
        /// </summary>
        [Category("Scroll")]
        [Description("")]
        public int ScrollPosX
        {
            get
            {
                return this.m_scrollPosX;
            }
            set
            {
                if(value < 0)
                {
                    value = 0;
                }
                if((this.m_scrollPosX != value) && !this.IsScrollLocked())
                {
                    this.m_scrollPosX = value;
                    this.SetScrollDirty();
                }
            }
        }

        /// <summary>
        /// The vertical setters follow the same rules as the horizontal ones above.
        /// </summary>
        [Category("Scroll")]
        [Description("")]
        public int ScrollCountY
        {
            get
            {
                return this.m_scrollCountY;
            }
            set
            {
                if(value < 0)
                {
                    value = 0;
                }
                if((this.m_scrollCountY != value) && !this.IsScrollLocked())
                {
                    this.m_scrollCountY = value;
                    this.SetScrollDirty();
                }
            }
        }

        [Category("Scroll")]
        [Description("")]
        public int ScrollPageY
        {
            get
            {
                return this.m_scrollPageY;
            }
            set
            {
                if(value < 0)
                {
                    value = 0;
                }
                if((this.m_scrollPageY != value) && !this.IsScrollLocked())
                {
                    this.m_scrollPageY = value;
                    this.SetScrollDirty();
                }
            }
        }

        /// <summary>
        /// Like ScrollPosX, a new vertical position only marks the scroll state dirty and is not
        /// clamped here.
        /// </summary>
        [Category("Scroll")]
        [Description("")]
        public int ScrollPosY
        {
            get
            {
                return this.m_scrollPosY;
            }
            set
            {
                if(value < 0)
                {
                    value = 0;
                }
                if((this.m_scrollPosY != value) && !this.IsScrollLocked())
                {
                    this.m_scrollPosY = value;
                    this.SetScrollDirty();
                }
            }
        }
    }
}
