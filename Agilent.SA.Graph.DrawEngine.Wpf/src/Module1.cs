/*
 * Turns WPF values into what GDI and the engine expect: a brush into one colour, a colour into a
 * COLORREF, font settings into a GDI font handle, doubles into culture-independent text. The
 * change handlers mark a sending control for redraw, and ScrollBarSet keeps a window's scroll bar
 * and a caller-held visibility flag in step. Several native functions are declared twice through
 * EntryPoint, once taking IntPtr and once taking typed pointer handles, so callers holding either
 * kind can call them without conversion.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using Agilent.SA.Graph.DrawEngine.Wpf;
using Agilent.SA.TekInstr.Wpf;

/// <summary>
/// The assembly's module functions: the helpers the controls share and the Win32 calls they make.
/// The trace engine's own functions are the other half of this class.
/// </summary>
internal static unsafe partial class Module1
{
    #region Module functions

    /// <summary>
    /// A font property of a control changed: its font is rebuilt before the next draw.
    /// </summary>
    public static void OnFontChanged(object sender, EventArgs e)
    {
        // A sender that is not a DrawEngineCtl is ignored, so the handler can be attached to any
        // change event without failing.
        DrawEngineCtl ctl = sender as DrawEngineCtl;
        if (ctl != null)
        {
            ctl.m_isFontDirty = true;
            ctl.InvalidateControl();
        }
    }

    /// <summary>
    /// Unlike OnFontChanged, leaves the font as it is and only asks for a repaint.
    /// </summary>
    public static void OnBackgroundChanged(object sender, EventArgs e)
    {
        DrawEngineCtl ctl = sender as DrawEngineCtl;
        if (ctl != null)
        {
            ctl.InvalidateControl();
        }
    }

    /// <summary>
    /// The single colour a brush stands for: a solid brush's colour, a gradient's first stop, and
    /// black for anything else.
    /// </summary>
    public static Color BrushToColor(Brush brush)
    {
        SolidColorBrush solid = brush as SolidColorBrush;
        if (solid != null)
        {
            return solid.Color;
        }
        GradientBrush gradient = brush as GradientBrush;
        // A null brush falls through both casts, and a gradient with no stops is not indexed; both
        // give black.
        if (gradient != null && gradient.GradientStops.Count > 0)
        {
            return gradient.GradientStops[0].Color;
        }
        return Colors.Black;
    }

    /// <summary>
    /// A GDI COLORREF: red in the low byte, then green, then blue.
    /// </summary>
    public static uint ColorToRgb(Color color)
    {
        // Alpha is dropped; e.g. orange (R 255, G 128, B 0) gives 0xFF | 0x8000 | 0 = 0x0080FF.
        return (uint) (color.R | (color.G << 8) | (color.B << 16));
    }

    public static string FormatDouble(double value)
    {
        // The round-trip format with the invariant culture always uses a period, e.g. 0.1 gives
        // "0.1", and the text parses back to the same double.
        return value.ToString("R", GetNumberFormat());
    }

    /// <summary>
    /// All number text here goes through this one provider, so changing it changes FormatDouble
    /// everywhere.
    /// </summary>
    public static IFormatProvider GetNumberFormat()
    {
        return CultureInfo.InvariantCulture;
    }

    public static Rect RectFromTagRect(tagRECT rc)
    {
        return TraceHelper.RectFromCRect(rc);
    }

    public static char* BstrToChars(_bstr_t* bstr)
    {
        return TrcWrapper.bstrToString(bstr);
    }

    /// <summary>
    /// A GDI font of the WPF font settings, pixelHeight high.
    /// </summary>
    public static IntPtr NewGdiFont(int pixelHeight, FontWeight weight, FontStyle style, FontFamily family)
    {
        // The height is negated because a negative CreateFontW height asks for a character height
        // in pixels rather than a cell height, e.g. 12 becomes -12. The weight passes as its
        // OpenType number (400 Normal, 700 Bold), any style other than Normal sets the italic
        // flag, and a null family falls back to a fixed face name. The returned handle must be
        // freed with DeleteObject.
        return CreateFontW(-pixelHeight, 0, 0, 0, weight.ToOpenTypeWeight(), style == FontStyles.Normal ? 0u : 1u, 0, 0, 1, 0, 0, 0, 0,
            family == null ? "Segoe UI" : family.Source);
    }

    /// <summary>
    /// Sets a window's scroll bar: shown when isScroll, with count positions, page size and
    /// position; isShown follows it.
    /// </summary>
    public static void ScrollBarSet(IntPtr hwnd, int bar, bool isScroll, ref bool isShown, int count, int page, int pos)
    {
        // ShowScrollBar runs only when the wanted state differs from isShown, so the caller must
        // keep isShown true to the real bar or a show or hide is skipped.
        if (isScroll != isShown)
        {
            ShowScrollBar(hwnd, bar, isScroll ? 1 : 0);
            isShown = isScroll;
        }
        // A hidden bar keeps its earlier range and position.
        if (isScroll)
        {
            // The range runs from nMin, left at 0, to count - 1; e.g. count 100 and page 10 give
            // range 0 to 99 with a 10-position thumb, and the highest position a user can reach is
            // 90.
            SCROLLINFO info = new SCROLLINFO();
            info.cbSize = (uint) Marshal.SizeOf(typeof(SCROLLINFO));
            info.fMask = 0x7;
            info.nMax = count - 1;
            info.nPage = (uint) page;
            info.nPos = pos;
            SetScrollInfo(hwnd, bar, ref info, 1);
        }
    }

    #endregion

    #region Win32

    /// <summary>
    /// Field order and sizes must match the native structure for BeginPaint and EndPaint; the fixed
    /// 32-byte buffer requires an unsafe context.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PAINTSTRUCT
    {
        public IntPtr hdc;
        public int fErase;
        public tagRECT rcPaint;
        public int fRestore;
        public int fIncUpdate;
        public fixed byte rgbReserved[32];
    }

    /// <summary>
    /// cbSize must be set to the marshalled size before use, as ScrollBarSet does.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SCROLLINFO
    {
        public uint cbSize;
        public uint fMask;
        public int nMin;
        public int nMax;
        public uint nPage;
        public int nPos;
        public int nTrackPos;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SIZE
    {
        public int cx;
        public int cy;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MSG
    {
        public IntPtr hwnd;
        public uint message;
        public uint wParam;
        public int lParam;
        public uint time;
        public int ptX;
        public int ptY;
    }

    public struct SECURITY_ATTRIBUTES
    {
        public int nLength;
        public void* lpSecurityDescriptor;
        public int bInheritHandle;
    }

    /// <summary>
    /// A delegate passed to SetWindowsHookExW must stay referenced for as long as the hook is
    /// installed, because the native side holds only a function pointer the garbage collector does
    /// not track.
    /// </summary>
    public delegate IntPtr HookProc(int code, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll")]
    public static extern int IsWindow(IntPtr hwnd);
    [DllImport("user32.dll", EntryPoint = "IsWindow")]
    public static extern int IsWindow(HWND__* hwnd);
    [DllImport("user32.dll")]
    public static extern int GetWindowLongA(IntPtr hwnd, int index);
    [DllImport("user32.dll", EntryPoint = "GetWindowLongA")]
    public static extern int GetWindowLongA(HWND__* hwnd, int index);
    /// <summary>
    /// Passing 0 as rect gives a null rectangle, which invalidates the whole client area.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern int InvalidateRect(IntPtr hwnd, int rect, int erase);
    [DllImport("user32.dll", EntryPoint = "InvalidateRect")]
    public static extern int InvalidateRect(HWND__* hwnd, tagRECT* rect, int erase);
    [DllImport("user32.dll")]
    public static extern int PostMessageA(IntPtr hwnd, uint msg, uint wParam, void* lParam);
    [DllImport("user32.dll", EntryPoint = "PostMessageA")]
    public static extern int PostMessageA(HWND__* hwnd, uint msg, uint wParam, int lParam);
    [DllImport("user32.dll")]
    public static extern int SetScrollPos(IntPtr hwnd, int bar, int pos, int redraw);
    [DllImport("user32.dll", EntryPoint = "SetScrollPos")]
    public static extern int SetScrollPos(HWND__* hwnd, int bar, int pos, int redraw);
    [DllImport("user32.dll")]
    public static extern int SetScrollInfo(IntPtr hwnd, int bar, ref SCROLLINFO info, int redraw);
    [DllImport("user32.dll")]
    public static extern int ShowScrollBar(IntPtr hwnd, int bar, int show);
    [DllImport("user32.dll")]
    public static extern IntPtr SetCapture(IntPtr hwnd);
    [DllImport("user32.dll")]
    public static extern int ReleaseCapture();
    [DllImport("user32.dll")]
    public static extern int DestroyWindow(IntPtr hwnd);
    [DllImport("user32.dll")]
    public static extern int GetClientRect(IntPtr hwnd, tagRECT* rect);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern IntPtr CreateWindowExW(int exStyle, string className, string windowName, int style, int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);
    /// <summary>
    /// Each BeginPaint must be matched by EndPaint on the same window with the same PAINTSTRUCT.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern IntPtr BeginPaint(IntPtr hwnd, out PAINTSTRUCT paint);
    [DllImport("user32.dll")]
    public static extern int EndPaint(IntPtr hwnd, ref PAINTSTRUCT paint);
    [DllImport("user32.dll")]
    public static extern int UpdateWindow(IntPtr hwnd);
    /// <summary>
    /// A device context from GetDC must be returned with ReleaseDC on the same window.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern HDC__* GetDC(IntPtr hwnd);
    [DllImport("user32.dll")]
    public static extern int ReleaseDC(IntPtr hwnd, HDC__* hdc);
    [DllImport("user32.dll")]
    public static extern int FillRect(HDC__* hdc, tagRECT* rect, void* brush);
    [DllImport("user32.dll")]
    public static extern short GetKeyState(int key);
    [DllImport("user32.dll")]
    public static extern IntPtr SetWindowsHookExW(int idHook, HookProc proc, IntPtr module, uint threadId);
    [DllImport("user32.dll")]
    public static extern int UnhookWindowsHookEx(IntPtr hook);
    [DllImport("user32.dll")]
    public static extern IntPtr CallNextHookEx(IntPtr hook, int code, IntPtr wParam, IntPtr lParam);

    [DllImport("gdi32.dll")]
    public static extern int DeleteObject(void* obj);
    [DllImport("gdi32.dll")]
    public static extern void* SelectObject(HDC__* hdc, void* obj);
    [DllImport("gdi32.dll")]
    public static extern int DeleteDC(HDC__* hdc);
    [DllImport("gdi32.dll")]
    public static extern int BitBlt(HDC__* hdc, int x, int y, int cx, int cy, HDC__* hdcSrc, int x1, int y1, uint rop);
    /// <summary>
    /// A DC and bitmap made here are freed with DeleteDC and DeleteObject, after the bitmap is
    /// selected out of the DC.
    /// </summary>
    [DllImport("gdi32.dll")]
    public static extern HDC__* CreateCompatibleDC(HDC__* hdc);
    [DllImport("gdi32.dll")]
    public static extern HBITMAP__* CreateCompatibleBitmap(HDC__* hdc, int cx, int cy);
    [DllImport("gdi32.dll")]
    public static extern void* CreateSolidBrush(int color);
    [DllImport("gdi32.dll")]
    public static extern void* CreatePen(int style, int width, int color);
    [DllImport("gdi32.dll")]
    public static extern void* GetStockObject(int index);
    [DllImport("gdi32.dll")]
    public static extern int MoveToEx(HDC__* hdc, int x, int y, void* point);
    [DllImport("gdi32.dll")]
    public static extern int LineTo(HDC__* hdc, int x, int y);
    [DllImport("gdi32.dll")]
    public static extern int Polyline(HDC__* hdc, tagPOINT* points, int count);
    [DllImport("gdi32.dll")]
    public static extern int Rectangle(HDC__* hdc, int left, int top, int right, int bottom);
    [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
    public static extern int TextOutW(HDC__* hdc, int x, int y, string text, int count);
    [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
    public static extern int GetTextExtentPoint32W(HDC__* hdc, string text, int count, out SIZE size);
    [DllImport("gdi32.dll")]
    public static extern int SetTextColor(HDC__* hdc, int color);
    [DllImport("gdi32.dll")]
    public static extern int SetBkColor(HDC__* hdc, int color);
    [DllImport("gdi32.dll")]
    public static extern int SetBkMode(HDC__* hdc, int mode);
    [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
    public static extern IntPtr CreateFontW(int height, int width, int escapement, int orientation, int weight, uint italic, uint underline, uint strikeOut, uint charSet, uint outPrecision, uint clipPrecision, uint quality, uint pitchAndFamily, string faceName);

    [DllImport("kernel32.dll")]
    public static extern void* CreateMutexA(SECURITY_ATTRIBUTES* attributes, int initialOwner, sbyte* name);
    [DllImport("kernel32.dll")]
    public static extern int CloseHandle(void* handle);
    [DllImport("kernel32.dll")]
    public static extern uint GetCurrentThreadId();
    /// <summary>
    /// A mutex acquired through WaitForSingleObject is released with ReleaseMutex on the same
    /// thread, and its handle closed with CloseHandle.
    /// </summary>
    [DllImport("kernel32.dll")]
    public static extern uint WaitForSingleObject(void* handle, uint milliseconds);
    [DllImport("kernel32.dll")]
    public static extern int ReleaseMutex(void* handle);

    #endregion
}
