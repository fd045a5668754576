namespace Agilent.SA.Graph.DrawEngine.Wpf
{
    using System;

    public partial class Data
    {
        /// <summary>
        /// Sets the segment of each point of trace 0 from a native table of shorts, one per
        /// point; a null pointer drops the table, and the points then fall evenly into SegCount
        /// segments.
        /// </summary>
        public unsafe void SegsSet(IntPtr arrData)
        {
            Module1.TraceSegsSet(this.m_trc, (short*) arrData.ToPointer());
            this.m_trcCtl.InvalidateControl();
        }
    }
}
