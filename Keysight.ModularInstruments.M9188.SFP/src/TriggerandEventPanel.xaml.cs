/*
 * A WPF DockPanel that binds its XAML to the object given through DataSource and hides three of
 * its sections once built.
 */
using System.Windows;
using System.Windows.Controls;
using Keysight.ModularInstruments.Common.Sfp;
using Keysight.KtM9188;
using System.Windows.Threading;

namespace Keysight.ModularInstruments.M9188.SFP
{
    /// <summary>
    /// Interaction logic for TriggerandEventPanel.xaml
    /// </summary>
    public partial class TriggerandEventPanel : DockPanel
    {
        public TriggerandEventPanel()
        {
            // The named elements exist only after InitializeComponent builds the XAML, so the
            // hiding must follow this call.
            InitializeComponent();
            
            // UI adjustment
            SPTriggerEdge.Visibility = Visibility.Collapsed;
            // Collapsed, unlike Hidden, also frees the layout space these sections would take.
            SPPXIEventBus.Visibility = Visibility.Collapsed;
            SPPXITriggerBus.Visibility = Visibility.Collapsed;
        }

        public object DataSource
        {
            set { DataContext = value; }
        }     
        
        public void setInitialState()
        {
        }

    }
}
