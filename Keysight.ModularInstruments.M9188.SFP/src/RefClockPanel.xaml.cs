/*
 * Hosts a XAML-defined panel whose bindings read from the object passed to DataSource.
 */
using System.Windows;
using System.Diagnostics.CodeAnalysis;
using Keysight.ModularInstruments.Common.Sfp;
using System.Windows.Controls;

namespace Keysight.ModularInstruments.M9188.SFP
{
    public partial class RefClockPanel : DockPanel
    {
        public RefClockPanel()
        {
            InitializeComponent();
        }

        public object DataSource
        {
            set { 
                // The XAML bindings of this panel and its children resolve against this object.
                this.DataContext = value;

            }
           
            
        }

        public void setInitialState()
        {
        }
    }
}
