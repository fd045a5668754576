/*
 * Runs the instrument's self-calibration off the UI thread and shows its message. The Run button
 * starts a BackgroundWorker whose DoWork calls SelfCal, keeps the message in a field and reports
 * progress. The progress handler appends that message and restores the cursor. An Instr must be
 * set, by constructor or setter, before SetInitialState or a run.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Keysight.ModularInstruments.Common.Sfp;
using Keysight.ModularInstruments.M9188.Sfp.Properties;

namespace Keysight.ModularInstruments.M9188.SFP
{
    public partial class PanelSelfCal : DockPanel
    {
        /// <summary>
        /// Set either by the constructor or by the Instrument setter; the calibration runs through
        /// it.
        /// </summary>
        Instr mInstr;
        public PanelSelfCal()
        {
            DoInitialize();
        }
        public PanelSelfCal(Instr theInstr)
        {
            DoInitialize();
            mInstr = theInstr;
        }

        public Instr Instrument
        {
            set
            {
                mInstr = value;
            }
        }

        /// <summary>
        /// Wired once in DoInitialize; a BackgroundWorker runs one job at a time, so RunWorkerAsync
        /// throws if a run is still busy.
        /// </summary>
        BackgroundWorker bgw = new BackgroundWorker();
        public void DoInitialize()
        {
            InitializeComponent();
            bgw.WorkerReportsProgress = true;
            bgw.ProgressChanged += new ProgressChangedEventHandler(bgw_ReportProgress);
            bgw.DoWork += new DoWorkEventHandler(bgw_DoWork);
        }

        public void SetInitialState()
        {
            textBoxResults.Text = "";
            textBoxCalInfo.Text = mInstr.GetCalInfo();
        }
        private void buttonRun_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            textBoxResults.AppendText("Running Self Calibration...\n");
            this.Cursor = Cursors.Wait;
            bgw.RunWorkerAsync(this);
        }
        // This event handler updates the GUI.   
        string theMessage = "";
        /// <summary>
        /// ProgressChanged is raised through the synchronization context captured at
        /// RunWorkerAsync, so the click-started run can touch controls here.
        /// </summary>
        public void bgw_ReportProgress(object sender, ProgressChangedEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
            textBoxResults.AppendText(theMessage + '\n');
        }
        // This is where the time-consuming operation should go. 
        public void bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                int result = 0;
                string message = "";
                mInstr.SelfCal(ref result, ref message);
                // The message goes through a field because ReportProgress passes only a
                // percentage; the result code is not shown.
                theMessage = message;
                bgw.ReportProgress(100);
             }
            catch
            { 
            }
        }

    }

}
