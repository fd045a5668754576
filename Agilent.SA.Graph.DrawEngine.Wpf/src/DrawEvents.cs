/*
 * Declares the argument types a drawing control hands to its mouse and draw-stage handlers, and a
 * per-device-context cache of Graphics objects that the draw arguments read from. A
 * DrawTraceEventArgs is filled by Set with a GraphicsInfo taken from GraphicsInfo.For on the
 * control's list, so every handler drawing on one device context shares a single Graphics.
 * GraphicsInfo.Clear must run when those device contexts go away, disposing the Graphics and
 * emptying the list. Set overwrites every field of both argument classes, so one instance can be
 * refilled for each event.
 */
namespace Agilent.SA.Graph.DrawEngine.Wpf
{
    using System;
    using System.Collections.Generic;

    public delegate void TraceMouseEventHandler(object sender, TraceMouseEventArgs e);
    /// <summary>
    /// All the draw-stage delegates from here down share one signature taking DrawTraceEventArgs,
    /// so one handler method can be attached to any of them.
    /// </summary>
    public delegate void DrawBeforeBackgroundEventHandler(object sender, DrawTraceEventArgs e);
    public delegate void DrawAfterBackgroundEventHandler(object sender, DrawTraceEventArgs e);
    public delegate void DrawBeforeDataEventHandler(object sender, DrawTraceEventArgs e);
    public delegate void DrawAfterDataEventHandler(object sender, DrawTraceEventArgs e);
    public delegate void DrawBeforeDataTraceEventHandler(object sender, DrawTraceEventArgs e);
    public delegate void DrawAfterDataTraceEventHandler(object sender, DrawTraceEventArgs e);
    public delegate void DrawBeforeMarkerEventHandler(object sender, DrawTraceEventArgs e);
    public delegate void DrawAfterMarkerEventHandler(object sender, DrawTraceEventArgs e);
    public delegate void DrawBeforeMarkerInxEventHandler(object sender, DrawTraceEventArgs e);
    public delegate void DrawAfterMarkerInxEventHandler(object sender, DrawTraceEventArgs e);
    public delegate void DrawMoveMarkerInxEventHandler(object sender, DrawTraceEventArgs e);
    public delegate void DrawCustomMarkerEventHandler(object sender, DrawTraceEventArgs e);

    /// <summary>
    /// A mouse event on a control: the buttons and keys held, the clicks, the wheel delta and the
    /// client position.
    /// </summary>
    public class TraceMouseEventArgs : EventArgs
    {
        /// <summary>
        /// Holds combined flags, so test one button by masking, e.g. (Button &amp;
        /// TraceMouseButtons.Left) != 0, since Left with Shift held is 0x05, not Left.
        /// </summary>
        private TraceMouseButtons m_button;
        private int m_clicks;
        private int m_delta;
        private int m_x;
        private int m_y;

        public TraceMouseEventArgs(TraceMouseButtons button, int clicks, int delta, int x, int y)
        {
            this.Set(button, clicks, delta, x, y);
        }

        public void Set(TraceMouseButtons button, int clicks, int delta, int x, int y)
        {
            this.m_button = button;
            this.m_clicks = clicks;
            this.m_delta = delta;
            this.m_x = x;
            this.m_y = y;
        }

        public TraceMouseButtons Button { get { return this.m_button; } }
        public int Clicks { get { return this.m_clicks; } }
        public int Delta { get { return this.m_delta; } }
        public int X { get { return this.m_x; } }
        public int Y { get { return this.m_y; } }
    }

    /// <summary>
    /// One stage of a draw: the device context drawn into (through Graphics), the control's font,
    /// and the index of the trace or marker being drawn.
    /// </summary>
    public class DrawTraceEventArgs : EventArgs, IDisposable
    {
        /// <summary>
        /// Null before the first Set and after Dispose; Hdc and Graphics then return IntPtr.Zero
        /// and null instead of throwing.
        /// </summary>
        private GraphicsInfo m_graphicsInfo;
        private System.Drawing.Font m_font;
        private double m_scaleFont;
        private bool m_printing;
        private int m_index;
        /// <summary>
        /// A native font handle stored beside the managed Font; this class never creates or deletes
        /// it.
        /// </summary>
        private IntPtr m_hfont;

        public void Set(GraphicsInfo graphicsInfo, System.Drawing.Font font, double scaleFont, bool printing, int index, IntPtr hfont)
        {
            this.m_graphicsInfo = graphicsInfo;
            this.m_font = font;
            this.m_scaleFont = scaleFont;
            this.m_printing = printing;
            this.m_index = index;
            this.m_hfont = hfont;
        }

        public IntPtr Hdc { get { return this.m_graphicsInfo == null ? IntPtr.Zero : this.m_graphicsInfo.Hdc; } }
        /// <summary>
        /// Reading this creates the shared Graphics for the device context on first use, so a
        /// handler that only uses Hdc never makes one.
        /// </summary>
        public System.Drawing.Graphics Graphics { get { return this.m_graphicsInfo == null ? null : this.m_graphicsInfo.Graphics; } }
        public System.Drawing.Font Font { get { return this.m_font; } }
        public double ScaleFont { get { return this.m_scaleFont; } }
        public bool Printing { get { return this.m_printing; } }
        public int Index { get { return this.m_index; } }
        public IntPtr Hfont { get { return this.m_hfont; } }

        /// <summary>
        /// Drops references only: the Graphics stays in the control's list until GraphicsInfo.Clear
        /// disposes it, Font is not disposed, and Hfont, Index, ScaleFont and Printing keep their
        /// values until the next Set.
        /// </summary>
        public void Dispose()
        {
            this.m_graphicsInfo = null;
            this.m_font = null;
        }
    }

    /// <summary>
    /// A device context that draw events hand out, with the Graphics made on it when first asked.
    /// The control keeps one per device context and clears them when it is released.
    /// </summary>
    public class GraphicsInfo
    {
        private System.Drawing.Graphics m_graphics;

        /// <summary>
        /// Private so instances come only from For, which keeps at most one per device context in a
        /// list.
        /// </summary>
        private GraphicsInfo(IntPtr hdc)
        {
            this.Hdc = hdc;
        }

        public IntPtr Hdc { get; private set; }

        public System.Drawing.Graphics Graphics
        {
            get
            {
                // A zero Hdc never gets a Graphics; the getter keeps returning null for it.
                if (this.m_graphics == null && this.Hdc != IntPtr.Zero)
                {
                    this.m_graphics = System.Drawing.Graphics.FromHdc(this.Hdc);
                }
                return this.m_graphics;
            }
        }

        internal static GraphicsInfo For(List<GraphicsInfo> list, IntPtr hdc)
        {
            // Linear search by handle: asking again for the same hdc returns the first instance
            // and its Graphics, while a new hdc adds one entry.
            GraphicsInfo info = list.Find(g => g.Hdc == hdc);
            if (info == null)
            {
                info = new GraphicsInfo(hdc);
                list.Add(info);
            }
            return info;
        }

        public static void Clear(List<GraphicsInfo> list)
        {
            foreach (GraphicsInfo info in list)
            {
                // Every Graphics is disposed before the list is emptied, so a later For on a
                // reused handle value starts with a fresh entry instead of a Graphics bound to a
                // released device context.
                if (info.m_graphics != null)
                {
                    info.m_graphics.Dispose();
                    info.m_graphics = null;
                }
            }
            list.Clear();
        }
    }

    /// <summary>
    /// The edges of an area of the control, in pixels.
    /// </summary>
    public class Perimeter
    {
        public Perimeter(double left, double top, double right, double bottom)
        {
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }

        public double Left { get; private set; }
        public double Top { get; private set; }
        public double Right { get; private set; }
        public double Bottom { get; private set; }
    }
}
