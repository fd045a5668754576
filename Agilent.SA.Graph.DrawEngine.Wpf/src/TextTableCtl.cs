/*
 * Hosts a native window inside WPF, turns its Win32 messages into paint, scroll and mouse events,
 * and keeps a GDI memory DC and bitmap that drawing code reaches through BufferDeviceContext. Each
 * instance is added to the static s_myTextCtls list. Module1.TxtMsgInit runs when a control is
 * built while no other live one exists, and TxtMsgCleanUp runs when the last one is disposed. Text
 * position and style properties are copied into a TextItem by SetTextInfo. Scroll setters clamp
 * their values and mark the scroll state dirty. OnScroll clamps the position to [0, count - page],
 * moves the native bar and posts a repaint.
 */
#pragma warning disable 1591
namespace Agilent.SA.Graph.DrawEngine.Wpf
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Runtime.ExceptionServices;
	using System.Runtime.InteropServices;
	public partial class TextTableCtl : System.Windows.Interop.HwndHost, Agilent.SA.Graph.DrawEngine.Wpf.IBufferDeviceContext
	{
		/// <summary>
		/// Unnamed Win32 mutex handle created in the constructor, exposed through DrawMutex and
		/// closed in Release.
		/// </summary>
		private unsafe void* m_hDrawMutex;
		/// <summary>
		/// Its size is compared with m_szBitmap to decide whether the back bitmap must be
		/// recreated, and it sets the blit extent in BitmapRelease.
		/// </summary>
		private System.Windows.Rect m_rcDraw;
		// Size of client rect passed into draw
		private System.Windows.Size m_szDraw;
		// the rect in which the text is placed
		private System.Windows.Rect m_rcTblDraw;
		/// <summary>
		/// Memory DC and bitmap pair; if either is null, BitmapChanged reports that the bitmap must
		/// be recreated, and BitmapFree deletes both.
		/// </summary>
		private unsafe HDC__* m_hdcBitmap;
		private unsafe HBITMAP__* m_hBitmap;
		private System.Windows.Size m_szBitmap;
		private int m_id;
		private int m_page;
		private System.Windows.Size m_szChar;
		/// <summary>
		/// Native window handle; WndProc compares incoming handles against it, ScrollRepaint skips
		/// work while it is null, and DestroyWindowCore clears it.
		/// </summary>
		private unsafe HWND__* _hwnd;
		private System.Windows.Media.Brush _background;
		private System.Windows.Media.Brush _foreground;
		private double _fontSize;
		private System.Windows.FontWeight _fontWeight;
		private System.Windows.FontStyle _fontStyle;
		private System.Windows.Media.FontFamily _fontFamily;
		private double _borderWidth;
		private double _scaleFactor;
		private int _tabIndex;
		private int _index;
		private ArrayList m_textList;
		private int m_row;
		private int m_column;
		private double m_textRatio;
		private bool m_isTextBorder;
		private bool m_isInvertColors;
		private System.Windows.Media.Color m_tblBackColor;
		private System.Windows.Media.Color m_tblForeColor;
		private System.Windows.Media.Color m_ctlBackColor;
		private System.Windows.Media.Color m_ctlForeColor;
		private System.Windows.Media.Color _borderColor;
		/// <summary>
		/// Font swap state: m_nSelTextRatio holds the ratio of the font currently selected (0 means
		/// none), and m_hOldFont holds the DC's original font, saved on the first swap so
		/// ReleaseFonts can restore it.
		/// </summary>
		private bool m_bOldFont;
		private unsafe HFONT__* m_hOldFont;
		private short m_nSelTextRatio;
		private double m_sclFont;
		/// <summary>
		/// One args object is reused for every mouse message (see NewTraceMouseEventArgs).
		/// </summary>
		private TraceMouseEventArgs _mouseEventArgs;
		/// <summary>
		/// Vertical scroll model: count of lines, lines per page and current top position;
		/// m_isScrollY says whether a scroll range currently exists.
		/// </summary>
		private int m_scrollCountY;
		private int m_scrollPageY;
		private int m_scrollPosY;
		private bool m_isScrollY;
		private bool m_isShownScrollY;
		private TblScrollState m_scrollState;
		private uint m_dwThreadId;
		/// <summary>
		/// Win32 message, scroll-code and style values compared against raw message parameters in
		/// MyWndProc and OnScroll.
		/// </summary>
		private const uint WM_PAINT = 0x000F;
		private const uint WM_ERASEBKGND = 0x0014;
		private const uint WM_VSCROLL = 0x0115;
		private const uint WM_MOUSEMOVE = 0x0200;
		private const uint WM_LBUTTONDOWN = 0x0201;
		private const uint WM_LBUTTONUP = 0x0202;
		private const uint WM_LBUTTONDBLCLK = 0x0203;
		private const uint WM_RBUTTONDOWN = 0x0204;
		private const uint WM_RBUTTONUP = 0x0205;
		private const uint SRCCOPY = 0x00CC0020;
		private const int GWL_STYLE = -16;
		private const int WS_VISIBLE = 0x10000000;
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
		/// <summary>
		/// s_myTextCtls holds one slot per constructed control; slots are set to null on release
		/// rather than removed, so the stored _index of every other control keeps pointing at its
		/// own slot.
		/// </summary>
		internal static unsafe HHOOK__* s_oldTextMsgFilter;
		internal static TextTableCtl s_focusTextCtl;
		internal static ArrayList s_myTextCtls;
		public unsafe TextTableCtl()
			: base()
		{
			// If any step below throws before the flag is set, the finally block disposes the base
			// host; on success it does nothing.
			bool isConstructed = false;
			try
			{
				this._background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.DarkBlue);
				this._foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
				this._borderColor = System.Windows.Media.Colors.DarkBlue;
				this._fontSize = 16;
				this._fontWeight = System.Windows.FontWeights.Normal;
				this._fontStyle = System.Windows.FontStyles.Normal;
				this._fontFamily = new System.Windows.Media.FontFamily("Segoe UI");
				this._scaleFactor = 1;
				this._tabIndex = 32767;
				this._borderWidth = 2;
				this._mouseEventArgs = null;
				this.m_id = 0;
				this.m_page = 0;
				this.m_sclFont = 1;
				this.m_column = 0;
				this.m_row = 0;
				this.m_textRatio = 1;
				this.m_isInvertColors = false;
				this.m_isTextBorder = false;
				// Second argument 0 means the mutex is not owned initially.
				this.m_hDrawMutex = Module1.CreateMutexA(null, 0, null);
				// The getter returns the DarkBlue brush assigned above, so the control and table
				// colors start as DarkBlue on White.
				this.m_ctlBackColor = Module1.BrushToColor(this.Background);
				this.m_tblBackColor = this.m_ctlBackColor;
				this.m_ctlForeColor = Module1.BrushToColor(this.Foreground);
				this.m_tblForeColor = this.m_ctlForeColor;
				this.m_szChar = new System.Windows.Size(1, 1);
				this.m_szDraw = new System.Windows.Size(0, 0);
				this.m_textList = new ArrayList();
				// CtlCount is read before this instance is added, so initialization runs whenever
				// no other live control exists, including after all earlier ones were released.
				if (this.CtlCount == 0)
				{
					Module1.TxtMsgInit();
				}
				s_myTextCtls.Add(this);
				// Add appends, so the new slot is the last one; Release later clears exactly this
				// slot.
				this._index = s_myTextCtls.Count - 1;
				this.m_scrollPosY = 0;
				this.m_scrollPageY = 0;
				this.m_scrollCountY = 0;
				this.m_isShownScrollY = false;
				this.m_isScrollY = false;
				this.m_scrollState = TblScrollState.TSS_NOSCROLL;
				this.m_dwThreadId = Module1.GetCurrentThreadId();
				isConstructed = true;
			}
			finally
			{
				if (!isConstructed)
					base.Dispose(true);
			}
		}
		/// <summary>
		/// Counts the non-null slots, so released controls are skipped; for example [a, null, c]
		/// gives 2.
		/// </summary>
		private int CtlCount
		{
			get
			{
				int count = 0;
				int i = 0;
				if (0 < s_myTextCtls.Count)
				{
					do
					{
						if (s_myTextCtls[i] != null)
						{
							count++;
						}
						i++;
					} while (i < s_myTextCtls.Count);
				}
				return count;
			}
		}
		/// <summary>
		/// Copies the current cursor and style into the item; Column becomes the point's X and Row
		/// its Y.
		/// </summary>
		private void SetTextInfo(Agilent.SA.Graph.DrawEngine.Wpf.TextItem tx)
		{
			tx.pt = new System.Windows.Point(this.m_column, this.m_row);
			tx.isInvertColors = this.m_isInvertColors;
			tx.isBorder = this.m_isTextBorder;
			tx.foreColor = this.m_tblForeColor;
			tx.textRatio = this.m_textRatio;
		}
		/// <summary>
		/// Adding 0.5 before the cast rounds positive values to the nearest pixel: 16 * 1.25 = 20.0
		/// gives 20, and 10.3 * 1.5 = 15.45 becomes 15.95, giving 15.
		/// </summary>
		private int PixFontSize
		{
			get
			{
				return (int)((this.FontSize * this.ScaleFactor) + 0.5);
			}
		}
		/// <summary>
		/// Ratio 0 marks that no font is selected, so the next SelectFont call with a nonzero ratio
		/// creates one.
		/// </summary>
		private unsafe void InitFonts()
		{
			this.m_nSelTextRatio = 0;
			this.m_hOldFont = null;
			this.m_bOldFont = false;
		}
		/// <summary>
		/// Selects the saved original font back into hdc; SelectObject returns the font selected
		/// until then, which is the last one created by SelectFont, and that font is deleted.
		/// </summary>
		private unsafe void ReleaseFonts(HDC__* hdc)
		{
			if (this.m_bOldFont)
			{
				Module1.DeleteObject(Module1.SelectObject(hdc, (void*)this.m_hOldFont));
			}
		}
		/// <summary>
		/// Does nothing when the ratio is already selected, or when NewFont returns null; in both
		/// cases the DC and m_nSelTextRatio are left as they were.
		/// </summary>
		private unsafe void SelectFont(HDC__* hdc, int nTextRatio)
		{
			if (nTextRatio != this.m_nSelTextRatio)
			{
				// New font
				HFONT__* hfont = this.NewFont(hdc, nTextRatio);
				if (hfont != null)
				{
					this.m_nSelTextRatio = (short)nTextRatio;
					// Now previous font
					hfont = (HFONT__*)Module1.SelectObject(hdc, (void*)hfont);
					// Save pointer to original font. We always 
					// need to restore it
					if (!this.m_bOldFont)
					{
						this.m_hOldFont = hfont;
						this.m_bOldFont = true;
					}
					else
					{
						// The font displaced here was created by an earlier SelectFont call, so it
						// is deleted; only the DC's original font is kept.
						Module1.DeleteObject((void*)hfont);
					}
				}
			}
		}
		/// <summary>
		/// Example: with a 400x300 bitmap and a 400x320 m_rcDraw, the heights differ and the result
		/// is true.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool BitmapChanged()
		{
			// If current back bitmap is good, return false
			if (this.m_hdcBitmap != null && this.m_hBitmap != null)
			{
				// Check size change
				return !(this.m_szBitmap.Width == this.m_rcDraw.Width
						&& this.m_szBitmap.Height == this.m_rcDraw.Height);
			}
			else
			{
				return true;
			}
		}
		/// <summary>
		/// Nulling both handles makes the next BitmapChanged call return true, so a new bitmap is
		/// built before the next use.
		/// </summary>
		private unsafe void BitmapFree()
		{
			if (this.m_hdcBitmap != null)
			{
				Module1.DeleteDC(this.m_hdcBitmap);
			}
			this.m_hdcBitmap = null;
			if (this.m_hBitmap != null)
			{
				Module1.DeleteObject(this.m_hBitmap);
			}
			this.m_hBitmap = null;
			this.m_szBitmap = System.Windows.Size.Empty;  // Remember

		}
		// Blits the rect bitmap to the screen. We don't do anything to free our 
		// bitmap, because this is likely to be called from DoPaint in between
		// draw and paint events.
		// When hdc = background bitmap, we do nothing and just return.
		private unsafe void BitmapRelease(HDC__* hdc)
		{
			// The extents come from m_rcDraw, truncated to int, and both source and destination
			// start at 0,0.
			var windowSize = this.m_rcDraw.Size;
			// width and height (we always start at 0,0)
			// Blit memory DC to hdc
			HDC__* hdcBitmap = this.m_hdcBitmap;
			if (hdcBitmap != null && hdc != hdcBitmap)
			{
				Module1.BitBlt(hdc, 0, 0, (int)windowSize.Width, (int)windowSize.Height, hdcBitmap, 0, 0, SRCCOPY);
			}
		}
		/// <summary>
		/// The same instance is returned on every call, so a handler that keeps e will see it
		/// overwritten by the next mouse message.
		/// </summary>
		private TraceMouseEventArgs NewTraceMouseEventArgs(TraceMouseButtons button, int clicks, int delta, int x, int y)
		{
			if (this._mouseEventArgs is null)
			{
				this._mouseEventArgs = new TraceMouseEventArgs(button, clicks, delta, x, y);
			}
			else
			{
				this._mouseEventArgs.Set(button, clicks, delta, x, y);
			}
			return this._mouseEventArgs;
		}
		private void MsgMouseDown(uint wParam, int lParam)
		{
			if (!this.IsKeyboardFocused)
			{
				// Taking focus here fires OnGotKeyboardFocus, which makes this control
				// s_focusTextCtl.
				_ = this.Focus();
			}
			// wParam's key-state flags become the buttons; lParam's low word is x and its high
			// word is y, so 0x00640032 gives x = 50, y = 100.
			var e = this.NewTraceMouseEventArgs((TraceMouseButtons)wParam, 1, 0, lParam & 65535, (int)((uint)lParam >> 16));
			this.OnTraceMouseDown(e);

		}
		private void MsgMouseDoubleClick(uint wParam, int lParam)
		{
			var e = this.NewTraceMouseEventArgs((TraceMouseButtons)wParam, 2, 0, lParam & 65535, (int)((uint)lParam >> 16));
			this.OnTraceMouseDoubleClick(e);
		}
		private void MsgMouseMove(uint wParam, int lParam)
		{
			var e = this.NewTraceMouseEventArgs((TraceMouseButtons)wParam, 0, 0, lParam & 65535, (int)((uint)lParam >> 16));
			this.OnTraceMouseMove(e);
		}
		private void MsgMouseUp(uint wParam, int lParam)
		{
			var e = this.NewTraceMouseEventArgs((TraceMouseButtons)wParam, 1, 0, lParam & 65535, (int)((uint)lParam >> 16));
			this.OnTraceMouseUp(e);
		}
		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool IsMyWindowVisible()
		{
			// True only while the handle is a valid window and its style has WS_VISIBLE set.
			return Module1.IsWindow(this._hwnd) != 0 && (Module1.GetWindowLongA(this._hwnd, GWL_STYLE) & WS_VISIBLE) != 0;
		}
		[return: MarshalAs(UnmanagedType.U1)]
		internal bool MyWndProc(uint msg, uint wParam, int lParam)
		{
			switch (msg)
			{
				case WM_MOUSEMOVE:
					this.MsgMouseMove(wParam, lParam);
					return true;
				case WM_PAINT:
					this.DoPaint();
					return true;
				case WM_ERASEBKGND:
					return true;
				case WM_VSCROLL:
					// wParam's low word is the scroll code and its high word, read as signed, is
					// the thumb position.
					this.OnVScroll((int)(wParam & 65535u), (short)(wParam >> 16));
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
				default:
					return false;
			}
		}

		/// <summary>
		/// The wheel delta is the signed high word of wParam. For example, 0xFF880000 gives -120.
		/// The low word holds the key-state flags, reported as the buttons.
		/// </summary>
		internal void MsgMouseWheel(uint wParam, int lParam)
		{
			var e = this.NewTraceMouseEventArgs((TraceMouseButtons)(wParam & 65535u), 0, (short)(wParam >> 16), lParam & 65535, (int)((uint)lParam >> 16));
			this.OnTraceMouseWheel(e);
		}
		/// <summary>
		/// Invalidates the whole client area without erasing it (last argument 0), then posts
		/// WM_PAINT, which MyWndProc routes to DoPaint.
		/// </summary>
		internal unsafe void ScrollRepaint()
		{
			if (this._hwnd != null)
			{
				_ = Module1.InvalidateRect(this._hwnd, null, 0);
				_ = Module1.PostMessageA(this._hwnd, WM_PAINT, 0, 0);
			}
		}
		/// <summary>
		/// Example: count 100 and page 20 give nMaxPos 80; PAGEDOWN from 75 gives 95, clamped to
		/// 80, and LINEUP from 0 gives -1, clamped to 0. If the count is below the page, nMaxPos is
		/// negative and the clamps leave 0. Unknown codes return without touching scrollPos or the
		/// bar.
		/// </summary>
		internal unsafe void OnScroll(int nBar, int nScrollCode, short nPos, [MarshalAs(UnmanagedType.U1)] bool isScroll, int scrollCount, int scrollPage, ref int scrollPos)
		{
			if (isScroll) // Just do nothing if we're trying to use bogus scroll controls
			{
				int nMaxPos = scrollCount - scrollPage;
				switch (nScrollCode)
				{
					case SB_LINEUP:                  // Scroll up one line
						scrollPos -= 1;
						break;
					case SB_LINEDOWN:                // Scroll down one line
						scrollPos += 1;
						break;
					case SB_PAGEUP:            // Scroll up one page
						scrollPos -= scrollPage;
						break;
					case SB_PAGEDOWN:       // Scroll down one page

						scrollPos += scrollPage;
						break;
					case SB_THUMBTRACK:     // Dragging thumb...
					case SB_THUMBPOSITION:
						scrollPos = nPos;
						break;
					case SB_TOP:         // Scroll to top
						scrollPos = 0;
						break;
					case SB_BOTTOM:    // Scroll to bottom
						scrollPos = nMaxPos;
						break;
					default:
						return;
				}
				scrollPos = System.Math.Min(scrollPos, nMaxPos);
				scrollPos = Math.Max(scrollPos, 0);

				_ = Module1.SetScrollPos(this._hwnd, nBar, scrollPos, TRUE);
				this.ScrollRepaint();
			}
		}
		internal void OnVScroll(int nScrollCode, short nPos)
		{
			// m_scrollPosY is passed by ref, so OnScroll writes the clamped position straight into
			// the field.
			this.OnScroll(SB_VERT, nScrollCode, nPos, this.m_isScrollY, this.m_scrollCountY, this.m_scrollPageY, ref this.m_scrollPosY);
		}
		/// <summary>
		/// Example: count 50 with page 60 means no scroll range; if isScroll was true, the position
		/// resets to 0 and isScroll becomes false. When both flags are true, the position is
		/// clamped into [0, count - page]. Count and page are never changed.
		/// </summary>
		internal void LimitScroll(int nBar, ref bool isScroll, ref int scrollCount, ref int scrollPage, ref int scrollPos)
		{
			bool isNewScroll = scrollCount > scrollPage;        // Is there scroll range so we may scroll?
			int maxPos = scrollCount - scrollPage;              // Max range
			if (!isScroll && !isNewScroll)
			{
				scrollPos = 0;
			}
			else if (isScroll != isNewScroll)
			{
				scrollPos = 0;
				isScroll = isNewScroll;
			}
			else
			{
				if (scrollPos > maxPos)
				{
					scrollPos = maxPos;
				}
				if (scrollPos < 0)
				{
					scrollPos = 0;
				}
			}
		}
		/// <summary>
		/// The scroll setters call this only when a value actually changes.
		/// </summary>
		internal void SetScrollDirty()
		{
			this.m_scrollState = TblScrollState.TSS_UNKNOWN;
		}
		public int PrintLine(string line)
		{
			return this.PrintLine(line, true);
		}
		public virtual void BufferDeviceContextRefresh()
		{
			this.Redraw();
		}
		public System.Windows.Media.Brush Background
		{
			get
			{
				return this._background;
			}
			set
			{
				this._background = value;
				// The table color tracks the control color, so any earlier TextColor setting is
				// replaced.
				this.m_ctlBackColor = Module1.BrushToColor(value);
				this.m_tblBackColor = this.m_ctlBackColor;  // Same as m_ctlBackColor for GDI drawing
			}
		}
		public System.Windows.Media.Brush Foreground
		{
			get
			{
				return this._foreground;
			}
			set
			{
				this._foreground = value;
				this.m_ctlForeColor = Module1.BrushToColor(value);
				this.m_tblForeColor = this.m_ctlForeColor;
			}
		}
		public double FontSize
		{
			get
			{
				return this._fontSize;
			}
			set
			{
				this._fontSize = value;
			}
		}
		public System.Windows.FontWeight FontWeight
		{
			get
			{
				return this._fontWeight;
			}
			set
			{
				this._fontWeight = value;
			}
		}
		public System.Windows.FontStyle FontStyle
		{
			get
			{
				return this._fontStyle;
			}
			set
			{
				this._fontStyle = value;
			}
		}
		public System.Windows.Media.FontFamily FontFamily
		{
			get
			{
				return this._fontFamily;
			}
			set
			{
				this._fontFamily = value;
			}
		}
		public double BorderWidth
		{
			get
			{
				return this._borderWidth;
			}
			set
			{
				this._borderWidth = value;
			}
		}
		public double ScaleFactor
		{
			get
			{
				return this._scaleFactor;
			}
			set
			{
				this._scaleFactor = value;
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
		public unsafe int DrawMutex
		{
			get
			{
				return (int)this.m_hDrawMutex;
			}
		}
		public int Page
		{
			get
			{
				return this.m_page;
			}
			set
			{
				this.m_page = value;
			}
		}
		/// <summary>
		/// The memory DC handle; it is zero while no bitmap exists, for example after BitmapFree.
		/// </summary>
		public virtual unsafe nint BufferDeviceContext
		{
			get
			{
				return new IntPtr(this.m_hdcBitmap);
			}
		}
		/// <summary>
		/// Reports the size passed to the last draw, not the bitmap's own size.
		/// </summary>
		public virtual System.Windows.Size BufferDeviceContextSize
		{
			get
			{
				return this.m_szDraw;
			}
		}
		[Category("Text")]
		[Description("")]
		public bool IsInvertColors
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.m_isInvertColors;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.m_isInvertColors = value;
			}
		}
		[Category("Text")]
		[Description("")]
		public bool IsTextBorder
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.m_isTextBorder;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.m_isTextBorder = value;
			}
		}
		[Category("Text")]
		[Description("")]
		public double TextRatio
		{
			get
			{
				return this.m_textRatio;
			}
			set
			{
				// Ratios below 1 are raised to 1; for example 0.5 is stored as 1.
				if (value < 1)
				{
					value = 1;
				}
				this.m_textRatio = value;
			}
		}
		[Category("Text")]
		[Description("")]
		public System.Windows.Media.Color TextColor
		{
			get
			{
				return this.m_tblForeColor;
			}
			set
			{
				this.m_tblForeColor = value;
			}
		}
		[Category("Text")]
		[Description("")]
		public int Row
		{
			get
			{
				return this.m_row;
			}
			set
			{
				// Negative rows are stored as 0; Column below follows the same rule.
				if (value < 0)
				{
					value = 0;
				}
				this.m_row = value;
			}
		}
		[Category("Text")]
		[Description("")]
		public int Column
		{
			get
			{
				return this.m_column;
			}
			set
			{
				if (value < 0)
				{
					value = 0;
				}
				this.m_column = value;
			}
		}
		[Category("Appearance")]
		[Description("")]
		public event TraceMouseEventHandler TraceMouseDown;

		protected void raise_TraceMouseDown(object sender, Agilent.SA.Graph.DrawEngine.Wpf.TraceMouseEventArgs e)
		{
			// The handler is copied to a local first, so a handler removed between the null check
			// and the call cannot leave a null delegate to invoke; every raise_ method follows
			// this pattern.
			Agilent.SA.Graph.DrawEngine.Wpf.TraceMouseEventHandler raise = TraceMouseDown;

			if (raise is not null)
			{
				raise(sender, e);
			}
		}

		[Category("Appearance")]
		[Description("")]
		public event TraceMouseEventHandler TraceMouseUp;

		protected void raise_TraceMouseUp(object sender, Agilent.SA.Graph.DrawEngine.Wpf.TraceMouseEventArgs e)
		{
			Agilent.SA.Graph.DrawEngine.Wpf.TraceMouseEventHandler raise = TraceMouseUp;

			if (raise is not null)
			{
				raise(sender, e);
			}
		}

		[Category("Appearance")]
		[Description("")]
		public event TraceMouseEventHandler TraceMouseDoubleClick;

		protected void raise_TraceMouseDoubleClick(object sender, Agilent.SA.Graph.DrawEngine.Wpf.TraceMouseEventArgs e)
		{
			Agilent.SA.Graph.DrawEngine.Wpf.TraceMouseEventHandler raise = TraceMouseDoubleClick;

			if (raise is not null)
			{
				raise(sender, e);
			}
		}

		[Category("Appearance")]
		[Description("")]
		public event TraceMouseEventHandler TraceMouseMove;

		protected void raise_TraceMouseMove(object sender, Agilent.SA.Graph.DrawEngine.Wpf.TraceMouseEventArgs e)
		{
			Agilent.SA.Graph.DrawEngine.Wpf.TraceMouseEventHandler raise = TraceMouseMove;

			if (raise is not null)
			{
				raise(sender, e);
			}
		}

		[Category("Appearance")]
		[Description("")]
		public event TraceMouseEventHandler TraceMouseWheel;

		protected void raise_TraceMouseWheel(object sender, Agilent.SA.Graph.DrawEngine.Wpf.TraceMouseEventArgs e)
		{
			Agilent.SA.Graph.DrawEngine.Wpf.TraceMouseEventHandler raise = TraceMouseWheel;

			if (raise is not null)
			{
				raise(sender, e);
			}
		}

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
				// Negative counts are stored as 0. The setter does not re-clamp ScrollPosY; it
				// only marks the state unknown.
				if (value < 0)
				{
					value = 0;
				}
				if (this.m_scrollCountY != value)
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
				if (value < 0)
				{
					value = 0;
				}
				if (this.m_scrollPageY != value)
				{
					this.m_scrollPageY = value;
					this.SetScrollDirty();
				}
			}
		}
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
				if (value < 0)
				{
					value = 0;
				}
				if (this.m_scrollPosY != value)
				{
					this.m_scrollPosY = value;
					this.SetScrollDirty();
				}
			}
		}
		protected virtual void OnTraceMouseDown(TraceMouseEventArgs e)
		{
			this.raise_TraceMouseDown(this, e);
		}
		protected virtual void OnTraceMouseUp(TraceMouseEventArgs e)
		{
			this.raise_TraceMouseUp(this, e);
		}
		protected virtual void OnTraceMouseDoubleClick(TraceMouseEventArgs e)
		{
			this.raise_TraceMouseDoubleClick(this, e);
		}
		protected virtual void OnTraceMouseMove(TraceMouseEventArgs e)
		{
			this.raise_TraceMouseMove(this, e);
		}
		protected virtual void OnTraceMouseWheel(TraceMouseEventArgs e)
		{
			this.raise_TraceMouseWheel(this, e);
		}
		protected override void OnGotKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{
			// Only one control is recorded as focused at a time; losing focus clears the record
			// only if it still points here.
			s_focusTextCtl = this;
			base.OnGotKeyboardFocus(e);
		}
		protected override void OnLostKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{
			if (s_focusTextCtl == this)
			{
				s_focusTextCtl = null;
			}
			base.OnLostKeyboardFocus(e);
		}
		/// <summary>
		/// Closes the mutex, drops any focus record, clears this control's list slot, and calls
		/// TxtMsgCleanUp if that leaves no live control.
		/// </summary>
		private unsafe void Release()
		{
			if (this.m_hDrawMutex != null)
			{
				_ = Module1.CloseHandle(this.m_hDrawMutex);
			}
			if (s_focusTextCtl == this)
			{
				s_focusTextCtl = null;
			}
			// Release it...
			s_myTextCtls[this._index] = null;
			if (this.CtlCount == 0)
			{
				Module1.TxtMsgCleanUp();
			}
		}
		protected override unsafe void DestroyWindowCore(System.Runtime.InteropServices.HandleRef hwnd)
		{
			// Clearing the handle makes ScrollRepaint a no-op and stops WndProc from matching
			// messages for the destroyed window.
			_ = Module1.DestroyWindow(hwnd.Handle);
			this._hwnd = null;
		}
		/// <summary>
		/// Only messages for this control's own window are routed to MyWndProc. What it consumes is
		/// marked handled, so the window's default procedure does not see it; anything else falls
		/// through to the base host.
		/// </summary>
		protected override unsafe System.IntPtr WndProc(System.IntPtr hwnd, int msg, System.IntPtr wParam, System.IntPtr lParam, ref bool handled)
		{
			if (hwnd.ToPointer() == this._hwnd)
			{
				if (this.MyWndProc((uint)msg, (uint)wParam.ToPointer(), (int)lParam.ToPointer()))
				{
					handled = true;
					return System.IntPtr.Zero;  // handled
				}
			}

			return base.WndProc(hwnd, msg, wParam, lParam, ref handled);
		}
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// When disposing, base.Dispose(true) runs in finally even if Release throws, and the
			// return skips base.Dispose(false). Without disposing, Release is never called, so the
			// list slot and the mutex stay in place.
			if (disposing)
			{
				try
				{
					this.Release();
					return;
				}
				finally
				{
					base.Dispose(true);
				}
			}
			base.Dispose(false);
		}
		/// <summary>
		/// Sets up the shared list before any instance constructor runs, since every instance
		/// constructor adds to it.
		/// </summary>
		static unsafe TextTableCtl()
		{
			s_oldTextMsgFilter = null;
			s_focusTextCtl = null;
			s_myTextCtls = new ArrayList();
		}
	}
}
#pragma warning restore 1591
