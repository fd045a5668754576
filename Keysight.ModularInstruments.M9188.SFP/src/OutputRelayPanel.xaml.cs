/*
 * A WPF DockPanel whose XAML bindings read from whatever object is assigned through the write-only
 * DataSource property.
 */
using System.Windows;
using System.Windows.Controls;
using Keysight.ModularInstruments.Common.Sfp;
using Keysight.KtM9188;
using System.Windows.Threading;

namespace Keysight.ModularInstruments.M9188.SFP
{
    /// <summary>
    /// Interaction logic for OutputRelayPanel.xaml
    /// </summary>
    public partial class OutputRelayPanel : DockPanel
    {
        public OutputRelayPanel()
        {
            InitializeComponent();
        }

        public object DataSource
        {
            set { DataContext = value; }
        }     
        
        /// <summary>
        /// Has an empty body, so calling it changes no state.
        /// </summary>
        public void setInitialState()
        {
        }

    }
}
