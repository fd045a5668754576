namespace Agilent.SA.Graph.DrawEngine.Wpf
{
    using System;
    using System.Windows;

    /// <summary>
    /// The back buffer a control draws into, for callers that draw on it themselves.
    /// </summary>
    public interface IBufferDeviceContext
    {
        IntPtr BufferDeviceContext { get; }
        Size BufferDeviceContextSize { get; }
        void BufferDeviceContextRefresh();
    }

    /// <summary>
    /// A control that follows the marker moves of another.
    /// </summary>
    public interface IMarkerLink
    {
        void MoveMarker(short iMkr, double zPos, string zUnit, double segPos, string segUnit);
    }

    /// <summary>
    /// The control drawn on top of a stack: the controls below draw their data into it.
    /// </summary>
    public unsafe interface ITraceAbove
    {
        void InvalidateControl();
        void Refresh(RefreshType eRefresh);
        bool IsTopWindowVisible { get; }
        void* TopWindowDrawMutex { get; }
        void RefreshMoveMarker();
    }

    /// <summary>
    /// A control below another in a stack.
    /// </summary>
    public interface ITraceBelow
    {
        ITraceAbove TraceAbove { set; }
        void RefreshMoveMarker();
        void DrawData(IntPtr hdc, IntPtr hdcQuery, bool isDataChanged, Rect rcClient, double scale);
    }

    public interface IDataScan
    {
    }

    public interface IUnitConvert
    {
    }
}
