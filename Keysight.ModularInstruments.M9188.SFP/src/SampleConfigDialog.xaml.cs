using System.Windows;
using System.Windows.Controls;
using Keysight.ModularInstruments.Common.Sfp;

namespace Keysight.ModularInstruments.M9188.SFP
{
    /// <summary>
    /// Interaction logic for SampleConfigDialog.xaml
    /// </summary>
    public partial class SampleConfigDialog : BaseDialog
    {
        #region Constructors

        public SampleConfigDialog()
        {
            InitializeComponent();
            // The field initializer runs before the constructor body, so the title is "Configure
            // Settings".
            SetTitle(mTitle);
        }

        #endregion


        #region Fields

        private string mTitle = "Configure Settings";
        private Instr mInstr;

        #endregion


        #region Properties

        /// <summary>
        /// This property is write-only. The value becomes the DataContext for the tab's panel
        /// bindings.
        /// </summary>
        public object DataSource
        {
            set { DataContext = value; }
        }

        /// <summary>
        /// This property is write-only. The value is stored in mInstr and handed to the settings
        /// panel.
        /// </summary>
        public Instr Instr
        {
            set
            {
                mInstr = value;
                displaySettings.Instrument = value;
            }
        }

        public void setInitialState(int index)
        {
            tabControl1.SelectedIndex = index;
        }      

        #endregion
        
    }
}
