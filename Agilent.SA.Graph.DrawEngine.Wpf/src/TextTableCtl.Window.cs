/*
 * Gives TextTableCtl its native window and draws its text. PrintLine keeps one text item per cell
 * in m_textList. DrawTable renders every item into a back bitmap while holding m_hDrawMutex, and
 * runs both on a paint message (DoPaint) and on demand (Redraw). Each item is placed on a grid of
 * character cells measured from the current font, shifted up by the vertical scroll position, and
 * the area it covered is stored on the item.
 */
#pragma warning disable 1591
namespace Agilent.SA.Graph.DrawEngine.Wpf
{
	using System;
	using System.Runtime.InteropServices;

	public partial class TextTableCtl
	{
		private const int WS_CHILD = 0x40000000;
		private const int SS_NOTIFY = 0x0100;
		private const int OPAQUE = 2;
		private const int NULL_BRUSH = 5;

		protected override unsafe HandleRef BuildWindowCore(HandleRef hwndParent)
		{
			// Width and height are at least 1 pixel, so a control not yet laid out (ActualWidth 0)
			// still gets a window.
			IntPtr hwnd = Module1.CreateWindowExW(0, "STATIC", "", WS_CHILD | WS_VISIBLE | SS_NOTIFY, 0, 0, Math.Max(1, (int)this.ActualWidth), Math.Max(1, (int)this.ActualHeight), hwndParent.Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
			this._hwnd = (HWND__*)hwnd.ToPointer();
			return new HandleRef(this, hwnd);
		}

		/// <summary>
		/// Prints a line at the Row and Column cursor with the current text colour, ratio, border
		/// and inverted colours; a line printed at the same cell replaces the one there. With
		/// isNextRow the cursor moves to the row below the line (\n starts another line, and taller
		/// text takes more rows). Returns the row the line was printed at.
		/// </summary>
		public int PrintLine(string line, [MarshalAs(UnmanagedType.U1)] bool isNextRow)
		{
			TextItem tx = new TextItem();
			this.SetTextInfo(tx);
			tx.id = this.m_id++;
			tx.text = line ?? string.Empty;
			// The loop runs backwards so RemoveAt does not skip an item. Any item already at the
			// new item's cell is disposed and dropped, leaving the new one alone there.
			for (int i = this.m_textList.Count - 1; i >= 0; i--)
			{
				TextItem old = (TextItem)this.m_textList[i];
				if (old.pt == tx.pt)
				{
					old.Dispose();
					this.m_textList.RemoveAt(i);
				}
			}
			this.m_textList.Add(tx);
			int row = this.m_row;
			if (isNextRow)
			{
				// The cursor advances by line count times the ratio rounded up. For example,
				// "a\nb" at ratio 1.5 printed at row 3 moves Row to 3 + 2 × 2 = 7.
				this.Row = row + tx.text.Split('\n').Length * (int)Math.Ceiling(this.m_textRatio);
			}
			this.ScrollRepaint();
			return row;
		}

		/// <summary>
		/// Draws the table into the back buffer now and shows it.
		/// </summary>
		public virtual unsafe void Redraw()
		{
			// Before the window exists nothing is drawn; the first paint draws the table.
			if (this._hwnd != null)
			{
				IntPtr hwnd = new IntPtr(this._hwnd);
				HDC__* hdc = Module1.GetDC(hwnd);
				this.DrawTable(hdc);
				this.BitmapRelease(hdc);
				Module1.ReleaseDC(hwnd, hdc);
			}
		}

		private unsafe void DoPaint()
		{
			IntPtr hwnd = new IntPtr(this._hwnd);
			Module1.PAINTSTRUCT paint;
			HDC__* hdc = (HDC__*)Module1.BeginPaint(hwnd, out paint).ToPointer();
			this.DrawTable(hdc);
			this.BitmapRelease(hdc);
			Module1.EndPaint(hwnd, ref paint);
		}

		private unsafe HFONT__* NewFont(HDC__* hdc, int nTextRatio)
		{
			// nTextRatio is a percentage. For example, PixFontSize 16, m_sclFont 1 and ratio 150
			// give 24.5, which becomes 24. A height of 0 or less yields a null font.
			int height = (int)(this.PixFontSize * this.m_sclFont * nTextRatio / 100.0 + 0.5);
			if (height <= 0)
			{
				return null;
			}
			return (HFONT__*)Module1.NewGdiFont(height, this._fontWeight, this._fontStyle, this._fontFamily).ToPointer();
		}

		/// <summary>
		/// Renders the table into the back bitmap, rebuilt when the window's size changed: the
		/// background and border, then every text item at its cell, scrolled by ScrollPosY rows.
		/// </summary>
		private unsafe void DrawTable(HDC__* hdc)
		{
			// The mutex is held for the whole draw and released in finally, even on the early
			// return.
			Module1.WaitForSingleObject(this.m_hDrawMutex, 0xFFFFFFFF);
			try
			{
				tagRECT rc;
				Module1.GetClientRect(new IntPtr(this._hwnd), &rc);
				this.m_rcDraw = new System.Windows.Rect(0, 0, Math.Max(0, rc.right), Math.Max(0, rc.bottom));
				this.m_szDraw = this.m_rcDraw.Size;
				if (this.m_rcDraw.Width <= 0 || this.m_rcDraw.Height <= 0)
				{
					return;
				}
				this.ScrollBarRefresh();
				// The bitmap is rebuilt only when BitmapChanged reports it. m_szBitmap records the
				// size it was built for.
				if (this.BitmapChanged())
				{
					this.BitmapFree();
					this.m_hdcBitmap = Module1.CreateCompatibleDC(hdc);
					this.m_hBitmap = Module1.CreateCompatibleBitmap(hdc, rc.right, rc.bottom);
					Module1.SelectObject(this.m_hdcBitmap, this.m_hBitmap);
					this.m_szBitmap = this.m_rcDraw.Size;
				}
				HDC__* dc = this.m_hdcBitmap;
				void* brush = Module1.CreateSolidBrush((int)Module1.ColorToRgb(this.m_tblBackColor));
				Module1.FillRect(dc, &rc, brush);
				Module1.DeleteObject(brush);
				int border = (int)this._borderWidth;
				if (border > 0)
				{
					// A wide pen is centred on the outline, so insetting it by half the border
					// keeps the frame inside the client area. m_rcTblDraw then starts past the
					// full border.
					this.Frame(dc, new System.Windows.Rect(border / 2, border / 2, rc.right - border, rc.bottom - border), this._borderColor, border);
				}
				this.m_rcTblDraw = new System.Windows.Rect(border, border, Math.Max(0, rc.right - 2 * border), Math.Max(0, rc.bottom - 2 * border));

				this.InitFonts();
				this.SelectFont(dc, 100);
				Module1.SIZE size;
				// The extent of "0" at ratio 100 sets the cell size, at least 1×1, which every
				// item's position is multiplied by.
				Module1.GetTextExtentPoint32W(dc, "0", 1, out size);
				this.m_szChar = new System.Windows.Size(Math.Max(1, size.cx), Math.Max(1, size.cy));
				Module1.SetBkMode(dc, OPAQUE);
				foreach (TextItem tx in this.m_textList)
				{
					this.SelectFont(dc, (int)(tx.textRatio * 100 + 0.5));
					System.Windows.Media.Color fore = tx.isInvertColors ? this.m_tblBackColor : tx.foreColor;
					System.Windows.Media.Color back = tx.isInvertColors ? tx.foreColor : this.m_tblBackColor;
					Module1.SetTextColor(dc, (int)Module1.ColorToRgb(fore));
					Module1.SetBkColor(dc, (int)Module1.ColorToRgb(back));
					double x = this.m_rcTblDraw.Left + tx.pt.X * this.m_szChar.Width;
					// Rows above the scroll position get a negative y and fall outside the visible
					// area.
					double y = this.m_rcTblDraw.Top + (tx.pt.Y - this.m_scrollPosY) * this.m_szChar.Height;
					double width = 0, height = 0;
					foreach (string line in tx.text.Split('\n'))
					{
						Module1.GetTextExtentPoint32W(dc, line, line.Length, out size);
						// Each '\n' line is drawn below the previous one. rcText spans the widest
						// line and the summed heights.
						Module1.TextOutW(dc, (int)x, (int)(y + height), line, line.Length);
						width = Math.Max(width, size.cx);
						height += size.cy;
					}
					tx.rcText = new System.Windows.Rect(x, y, width, height);
					if (tx.isBorder)
					{
						this.Frame(dc, tx.rcText, fore, 1);
					}
				}
				this.ReleaseFonts(dc);
			}
			finally
			{
				Module1.ReleaseMutex(this.m_hDrawMutex);
			}
		}

		private unsafe void Frame(HDC__* dc, System.Windows.Rect rect, System.Windows.Media.Color color, int width)
		{
			void* pen = Module1.CreatePen(0, width, (int)Module1.ColorToRgb(color));
			void* oldPen = Module1.SelectObject(dc, pen);
			// The null brush makes Rectangle draw only the outline. The previous pen and brush are
			// restored before the pen is deleted.
			void* oldBrush = Module1.SelectObject(dc, Module1.GetStockObject(NULL_BRUSH));
			Module1.Rectangle(dc, (int)rect.Left, (int)rect.Top, (int)rect.Right, (int)rect.Bottom);
			Module1.SelectObject(dc, oldBrush);
			Module1.SelectObject(dc, oldPen);
			Module1.DeleteObject(pen);
		}

		/// <summary>
		/// Applies the vertical scroll settings to the window's scroll bar once they are dirty.
		/// </summary>
		private void ScrollBarRefresh()
		{
			// This runs only while the state is TSS_UNKNOWN. Afterwards the state records whether
			// the vertical bar scrolls.
			if (this.m_scrollState != TblScrollState.TSS_UNKNOWN)
			{
				return;
			}
			this.LimitScroll(SB_VERT, ref this.m_isScrollY, ref this.m_scrollCountY, ref this.m_scrollPageY, ref this.m_scrollPosY);
			unsafe
			{
				Module1.ScrollBarSet(new IntPtr(this._hwnd), SB_VERT, this.m_isScrollY, ref this.m_isShownScrollY, this.m_scrollCountY, this.m_scrollPageY, this.m_scrollPosY);
			}
			this.m_scrollState = this.m_isScrollY ? TblScrollState.TSS_SCROLL : TblScrollState.TSS_NOSCROLL;
		}
	}
}
#pragma warning restore 1591
