using System;
using System.Windows.Controls;
using Agilent.SA.Graph.DrawEngine.Wpf;

namespace Keysight.ModularInstruments.M9188.SFP
{
    /// <summary>
    /// The waveform preview, drawn in the graph library's control: one period of samples against
    /// the sample number.
    /// </summary>
    public class GraphPanel : UserControl
    {
        private readonly DrawEngineCtl mGraph = new DrawEngineCtl();

        public GraphPanel()
        {
            MinHeight = 200;
            MinWidth = 300;
            mGraph.AnnXTitle = "Sample";
            mGraph.AnnYTitle = "Level";
            Content = mGraph;
        }

        /// <summary>
        /// Sets the amplitude axis to show levels up to peak, both sides of zero.
        /// </summary>
        public void AutoScaleXAxis(double peak)
        {
            double top = (peak == 0) ? 1.0 : Math.Abs(peak) * 1.1;
            mGraph.SclYMax = top;
            mGraph.SclYMin = -top;
        }

        public void SetTimeData(float[] points)
        {
            mGraph.CData.XFirst = 0;
            mGraph.CData.XDelta = 1;
            mGraph.CData.DataSet(points, false, false, points.Length, 0);
        }
    }
}
