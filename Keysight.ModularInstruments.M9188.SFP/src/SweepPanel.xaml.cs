/*
 * A WPF DockPanel whose XAML bindings read from the object given to DataSource; SetInitialState
 * only calls DoRefresh, whose body is empty.
 */
using System.Windows;
using System.Windows.Controls;
using Keysight.ModularInstruments.Common.Sfp;

namespace Keysight.ModularInstruments.M9188.SFP
{
    /// <summary>
    /// Interaction logic for SweepPanel.xaml
    /// </summary>
    public partial class SweepPanel : DockPanel
    {
        public SweepPanel()
        {
            InitializeComponent();
        }

        #region Properties

        /// <summary>
        /// There is no getter, so the bound object can only be read back through DataContext.
        /// </summary>
        public object DataSource
        {
            set { DataContext = value; }
        }     

        #endregion


        #region Methods

        public void SetInitialState()
        {

            DoRefresh();
        }

        public void DoRefresh()
        {

        }

        #endregion
    }
}
