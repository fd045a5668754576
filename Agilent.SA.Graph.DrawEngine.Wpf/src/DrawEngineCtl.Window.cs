namespace Agilent.SA.Graph.DrawEngine.Wpf
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Threading;

    public partial class DrawEngineCtl
    {
        private const int WS_POPUP = unchecked((int) 0x80000000);
        private const int WS_CHILD = 0x40000000;
        private const int WS_VISIBLE = 0x10000000;
        private const int WS_DISABLED = 0x08000000;
        private const int WS_CLIPSIBLINGS = 0x04000000;
        private const int SS_NOTIFY = 0x0100;
        private const uint WM_SIZE = 0x0005;
        private const uint WM_PAINT = 0x000F;
        private const uint WM_ERASEBKGND = 0x0014;
        private const uint WM_HSCROLL = 0x0114;
        private const uint WM_VSCROLL = 0x0115;
        private const uint WM_MOUSEMOVE = 0x0200;
        private const uint WM_LBUTTONDOWN = 0x0201;
        private const uint WM_LBUTTONUP = 0x0202;
        private const uint WM_LBUTTONDBLCLK = 0x0203;
        private const uint WM_RBUTTONDOWN = 0x0204;
        private const uint WM_RBUTTONUP = 0x0205;
        private const uint WM_SIZING = 0x0214;
        private const int GWL_STYLE = -16;
        private const int SB_HORZ = 0;
        private const int SB_VERT = 1;
        private const int SB_LINEUP = 0;
        private const int SB_LINEDOWN = 1;
        private const int SB_PAGEUP = 2;
        private const int SB_PAGEDOWN = 3;
        private const int SB_THUMBPOSITION = 4;
        private const int SB_THUMBTRACK = 5;
        private const int SB_TOP = 6;
        private const int SB_BOTTOM = 7;
        private const int TRUE = 1;

        static DrawEngineCtl()
        {
            s_myTraceCtls = new ArrayList();
        }

        /// <summary>
        /// Creates the control's trace record with one data trace, registers the control in the
        /// shared table (the first control also hooks its thread's keys and mouse wheel) and builds
        /// the objects that wrap the record.
        /// </summary>
        public DrawEngineCtl()
        {
            unsafe
            {
                if (this.CtlCount == 0)
                {
                    Module1.TrcMsgInit();
                }
                this.m_trc = Module1.TraceNew();
                this.m_trc->TrcCtlWndFirstCtlInx = this.CtlAdd();
                Module1.DataTraceAlloc(this.m_trc, 1);
            }
            this.m_bMapRefreshLock = new Hashtable();
            this.tmrRefresh = new DispatcherTimer();
            this.tmrRefresh.Interval = TimeSpan.FromMilliseconds(50);
            this._eventArgsGraphics = new List<GraphicsInfo>();
            this._background = Brushes.Black;
            this._foreground = Brushes.White;
            this._fontFamily = new FontFamily("Segoe UI");
            this._fontSize = 12;
            this._fontStyle = FontStyles.Normal;
            this._fontWeight = FontWeights.Normal;
            this._scaleFactor = 1;
            this._tabIndex = 32767;
            this._isWindowEnabled = true;
            this.m_isFontDirty = true;
            this.m_reflectToObj = ReflectToObjectsType.All;
            this.Focusable = true;

            this.m_drawColor = new Color[] { Colors.Yellow, Colors.Cyan, Colors.Magenta, Colors.Lime };
            this.m_drawAltColor = new Color[] { Colors.Orange, Colors.LightBlue, Colors.Pink, Colors.LightGreen };
            this.m_drawMgnColor = new Color[] { Colors.Gray };
            this.m_drawSymColors = new Color[] { Colors.White, Colors.Yellow, Colors.Cyan, Colors.Magenta };
            this.m_markerColors = new Color[] { Colors.Red, Colors.Lime, Colors.Cyan, Colors.Yellow, Colors.Magenta, Colors.Orange, Colors.White, Colors.Pink,
                Colors.LightSkyBlue, Colors.Gold, Colors.Coral, Colors.SpringGreen, Colors.Violet, Colors.Khaki, Colors.Aquamarine, Colors.Salmon };
            this.m_markerCrossHairColors = (Color[]) this.m_markerColors.Clone();
            this.m_mapMkrColor = Colors.White;
            this.m_mapScanColor = Colors.Red;
            this.m_gridColor = Colors.Gray;
            this.m_gridBoxColor = Colors.Silver;
            this.m_gridBackColor = Colors.Black;
            this.m_annXColor = Colors.White;
            this.m_annYColor = Colors.White;
            this.m_drawAvgColor = Colors.White;

            this.SetCData(new Data(this));
            this.SetCDraw(new Draw(this));
            this.SetCGrid(new Grid(this));
            this.SetCAnnotation(new Annotation(this));
            this.SetCMap(new Map(this));
            this.SetCMarkers(new Markers(this));
            this.SetCScale(new Scale(this));
            this.m_draw.Color = this.m_drawColor;
            this.m_draw.AltColor = this.m_drawAltColor;
            this.m_draw.SymColor = this.m_drawSymColors[0];
            this.AddEvents();
        }

        /// <summary>
        /// Creates the control's window, a child of the host, and the hidden window that stands in
        /// for it where a window is needed before it exists or after it is gone.
        /// </summary>
        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            if (this._hwndHidden == IntPtr.Zero)
            {
                this._hwndHidden = Module1.CreateWindowExW(0, "STATIC", "", WS_POPUP, 0, 0, 1, 1, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            }
            int style = WS_CHILD | WS_VISIBLE | WS_CLIPSIBLINGS | SS_NOTIFY | (this._isWindowEnabled ? 0 : WS_DISABLED);
            this._hwnd = Module1.CreateWindowExW(0, "STATIC", "", style, 0, 0, Math.Max(1, (int) this.ActualWidth), Math.Max(1, (int) this.ActualHeight), hwndParent.Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            return new HandleRef(this, this._hwnd);
        }

        protected override void OnWindowPositionChanged(Rect rcBoundingBox)
        {
            base.OnWindowPositionChanged(rcBoundingBox);
            this.InvalidateControl();
        }

        /// <summary>
        /// Marks the trace changed and, unless refresh on change is off for this thread, redraws.
        /// </summary>
        public void InvalidateControl()
        {
            unsafe
            {
                if (this.m_trc == null)
                {
                    return;
                }
                this.m_trc->IsChanged = true;
                this.m_trc->LayoutDirty = true;
            }
            if (this.IsRefreshOnChanged)
            {
                this.RefreshIfChanged();
            }
        }

        /// <summary>
        /// Redraws: a window is invalidated and paints itself; a buffer-based output is drawn at
        /// once. A control stacked below another also refreshes that one, which draws its data.
        /// </summary>
        public void Refresh(RefreshType eRefresh)
        {
            unsafe
            {
                if (this.m_trc == null)
                {
                    return;
                }
                if (eRefresh == RefreshType.Map)
                {
                    this.m_trc->LayoutDirty = true;
                    this.m_trc->mapBitsInvalid = 1;
                }
                else if (eRefresh == RefreshType.Data)
                {
                    this.m_trc->IsDataChanged = true;
                }
                this.m_trc->IsUpdateDataTimerReq = false;
            }
            this.RefreshTrcMoveMarker(false);
            if (this.m_oTrcAbove != null)
            {
                this.m_oTrcAbove.Refresh(eRefresh);
            }
        }

        /// <summary>
        /// Redraws the control, at once when isNow is set.
        /// </summary>
        private unsafe void RefreshTrcMoveMarker(bool isNow)
        {
            if (this._hwnd != IntPtr.Zero)
            {
                Module1.InvalidateRect(this._hwnd, 0, 0);
                if (isNow)
                {
                    Module1.UpdateWindow(this._hwnd);
                }
            }
            else if (this.m_trc->Type != CORD_TYPE.WINDOW)
            {
                this.DrawBuffer(null);
            }
        }

        private void DoPaint()
        {
            Module1.PAINTSTRUCT paint;
            IntPtr hdc = Module1.BeginPaint(this._hwnd, out paint);
            if (this.m_scrollRepaintState == ScrollRepaintState.PostPaint)
            {
                this.m_scrollRepaintState = ScrollRepaintState.None;
            }
            unsafe
            {
                Module1.GetClientRect(this._hwnd, &this.m_trc->ClientRect);
                this.m_trc->ClientWidth = this.m_trc->ClientRect.right - this.m_trc->ClientRect.left;
                this.m_trc->ClientHeight = this.m_trc->ClientRect.bottom - this.m_trc->ClientRect.top;
                this.DrawBuffer((HDC__*) hdc.ToPointer());
            }
            Module1.EndPaint(this._hwnd, ref paint);
        }

        /// <summary>
        /// The engine draws into the back buffer, under the draw mutex of the top of the stack,
        /// and copies it to hdc when there is one.
        /// </summary>
        private unsafe void DrawBuffer(HDC__* hdc)
        {
            this.GetStockProp();
            if (this.m_trc->IsSizeChanged || this.m_trc->bmpWidth != this.m_trc->ClientWidth || this.m_trc->bmpHeight != this.m_trc->ClientHeight)
            {
                GraphicsInfo.Clear(this._eventArgsGraphics);
            }
            void* mutex = this.TopWindowDrawMutex;
            Module1.WaitForSingleObject(mutex, 0xFFFFFFFF);
            try
            {
                Module1.TraceDraw(this.m_trc, hdc);
            }
            finally
            {
                Module1.ReleaseMutex(mutex);
            }
        }

        /// <summary>
        /// Applies the scroll settings to the window's scroll bars once they are dirty. The bars
        /// send messages while they are set, so the settings are locked meanwhile.
        /// </summary>
        private void MyScrollRefresh()
        {
            if (this.m_scrollState != ScrollState.Invalid)
            {
                return;
            }
            this.LimitScroll(0, ref this.m_isScrollX, ref this.m_scrollCountX, ref this.m_scrollPageX, ref this.m_scrollPosX);
            this.LimitScroll(1, ref this.m_isScrollY, ref this.m_scrollCountY, ref this.m_scrollPageY, ref this.m_scrollPosY);
            if (this._hwnd != IntPtr.Zero)
            {
                this.m_scrollRepaintState = ScrollRepaintState.Locked;
                Module1.ScrollBarSet(this._hwnd, SB_HORZ, this.m_isScrollX, ref this.m_isShownScrollX, this.m_scrollCountX, this.m_scrollPageX, this.m_scrollPosX);
                Module1.ScrollBarSet(this._hwnd, SB_VERT, this.m_isScrollY, ref this.m_isShownScrollY, this.m_scrollCountY, this.m_scrollPageY, this.m_scrollPosY);
                this.m_scrollRepaintState = ScrollRepaintState.None;
            }
            this.m_scrollState = ScrollState.Valid;
            this.ScrollRepaint();
        }

        /// <summary>
        /// Builds the GDI font from the font properties and the scale factor.
        /// </summary>
        private void NewFont()
        {
            IntPtr old = this.m_hFont;
            this.m_hFont = Module1.NewGdiFont((int) (this._fontSize * this._scaleFactor + 0.5), this._fontWeight, this._fontStyle, this._fontFamily);
            if (old != IntPtr.Zero)
            {
                unsafe
                {
                    Module1.DeleteObject(old.ToPointer());
                }
            }
            unsafe
            {
                this.m_trc->Scale = this._scaleFactor;
            }
            this.m_isFontDirty = false;
        }

        /// <summary>
        /// A relative marker position (0 at the left of the x axis, 1 at the right) as an x value.
        /// </summary>
        private double MkrRelToAbs(double zRel)
        {
            unsafe
            {
                return NativeMethods.RelToX(this.m_trc, zRel);
            }
        }

        internal DrawTraceEventArgs NewDrawTraceEventArgs(IntPtr pTrc, IntPtr hdc, int index)
        {
            this.m_cntInTrcDraw++;
            DrawTraceEventArgs e = this._eventArgs;
            this._eventArgs = null;
            if (e == null)
            {
                e = new DrawTraceEventArgs();
            }
            System.Drawing.Font font = e.Font;
            if (font != null && e.Hfont != this.m_hFont)
            {
                font.Dispose();
                font = null;
            }
            if (font == null && this.m_hFont != IntPtr.Zero)
            {
                font = System.Drawing.Font.FromHfont(this.m_hFont);
            }
            bool printing;
            unsafe
            {
                printing = ((TraceStruct*) pTrc.ToPointer())->Type != CORD_TYPE.WINDOW;
            }
            e.Set(GraphicsInfo.For(this._eventArgsGraphics, hdc), font, this._scaleFactor, printing, index, this.m_hFont);
            return e;
        }

        /// <summary>
        /// While a button is held, the active marker follows the mouse.
        /// </summary>
        private void MsgMouseMove(uint wParam, int lParam)
        {
            int x = (short) lParam, y = (short) (lParam >> 16);
            if (this.m_bMouseDown)
            {
                this.MouseMoveMarker(x, y);
            }
            TraceMouseEventArgs e = this.NewTraceMouseEventArgs((TraceMouseButtons) wParam, 0, 0, x, y);
            this.OnTraceMouseMove(e);
        }

        /// <summary>
        /// Takes focus and the mouse; a click in the data area moves the active marker there.
        /// </summary>
        private void MsgMouseDown(uint wParam, int lParam)
        {
            int x = (short) lParam, y = (short) (lParam >> 16);
            this.m_bMouseDown = true;
            this.MouseCapture(true);
            if (!this.IsKeyboardFocused)
            {
                this.Focus();
            }
            if (this.m_grid.IsInClient(new Point(x, y)))
            {
                this.MouseMoveMarker(x, y);
            }
            TraceMouseEventArgs e = this.NewTraceMouseEventArgs((TraceMouseButtons) wParam, 1, 0, x, y);
            this.OnTraceMouseDown(e);
        }

        private void MouseMoveMarker(int x, int y)
        {
            if (this.m_markers.IsMouseEnable && this.m_markers.Count > 0)
            {
                int active = this.m_markers.Active < this.m_markers.Count ? this.m_markers.Active : 0;
                int pos = this.m_scale.CConvert.PntAtXYPix(new Point(x, y), 0);
                if (pos >= 0)
                {
                    this.m_markers[active].Position = pos;
                }
            }
        }

        internal static Perimeter PerimeterFromPerim(Perim perim)
        {
            return new Perimeter(perim.left, perim.top, perim.right, perim.bottom);
        }

        /// <summary>
        /// A linked control moved its marker: this control's marker of the same number follows to
        /// the same x (and segment), when both controls have x in the same unit.
        /// </summary>
        public void MoveMarker(short iMkr, double zPos, string zUnit, double segPos, string segUnit)
        {
            if (iMkr < 0 || iMkr >= this.m_markers.Count || zUnit != this.DataXUnit)
            {
                return;
            }
            Marker marker = this.m_markers[iMkr];
            marker.X = zPos;
            if (segUnit == this.m_data.SegUnit)
            {
                marker.Seg = segPos;
            }
        }

        /// <summary>
        /// The control above draws this control's data into its own: laid out in the same area at
        /// the same scale, followed by the controls further below. The engine draws the data as it
        /// stands, changed or not.
        /// </summary>
        public void DrawData(IntPtr hdc, IntPtr hdcQuery, bool isDataChanged, Rect rcClient, double scale)
        {
            unsafe
            {
                this.m_trc->ClientRect.left = (int) rcClient.Left;
                this.m_trc->ClientRect.top = (int) rcClient.Top;
                this.m_trc->ClientRect.right = (int) rcClient.Right;
                this.m_trc->ClientRect.bottom = (int) rcClient.Bottom;
                this.m_trc->Scale = scale;
                Module1.TraceDrawData(this.m_trc, (HDC__*) hdc.ToPointer());
            }
            this.CtlChainDrawData(this.Trace, hdc, hdcQuery);
        }

        /// <summary>
        /// The engine moved marker iMkr of the control in slot pThis: linked controls follow and
        /// the markers of the stack redraw.
        /// </summary>
        internal static void CtlOnMoveMarker(IntPtr pThis, short iMkr, double zPos, double segPos)
        {
            DrawEngineCtl ctl = CtlFromThis(pThis);
            if (ctl == null || ctl.IsDisposed() || ctl.m_data == null)
            {
                return;
            }
            ctl.ChainMoveMarker(iMkr, zPos, ctl.DataXUnit, segPos, ctl.m_data.SegUnit);
            ctl.RefreshMoveMarker();
        }
    }
}
