/*
 * Shows the latest readings as text: the caller hands an array of levels, and the view writes a
 * timestamp line and one numbered line per level into its text table.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using Agilent.SA.Graph.DrawEngine.Wpf;

namespace Keysight.ModularInstruments.M9188.SFP
{
    /// <summary>
    /// Lists the readings it is handed, one line per sample, in the graph library's text table.
    /// </summary>
    public class SampleDataView : UserControl
    {
        private readonly TextTableCtl mTable = new TextTableCtl();

        public SampleDataView()
        {
            Width = 320;
            Height = 420;
            Content = mTable;
        }

        public void OnTimeDataEvent(double[] levels)
        {
            // BeginInvoke queues the drawing on the control's UI thread, so this may be called
            // from any thread and returns before the table changes.
            Dispatcher.BeginInvoke((Action) delegate
            {
                mTable.Row = 0;
                mTable.Column = 0;
                mTable.PrintLine("Reading at " + DateTime.Now.ToLongTimeString());
                for (int i = 0; i < levels.Length; i++)
                {
                    // The invariant culture keeps a point as the decimal separator; for i = 0 and
                    // 1.5 the line reads "Output  1:          1.5".
                    mTable.PrintLine(string.Format(CultureInfo.InvariantCulture, "Output {0,2}: {1,12:G6}", i + 1, levels[i]));
                }
            });
        }
    }
}
