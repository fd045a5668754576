using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Keysight.ModularInstruments.M9188.SFP
{
    /// <summary>
    /// The on/off switch of an output relay: OutputChannel 1 to 16 is one output, 17 channels 1-8,
    /// 18 channels 9-16 and 19 all sixteen. A click runs the instrument's OnOffSwitch_OnClick
    /// command (from the DataContext) with the switch as its parameter.
    /// </summary>
    public class OnOffswitch : StackPanel
    {
        private static readonly string[] GroupNames = { "1-8", "9-16", "1-16" };
        private int mOutputChannel;

        public OnOffswitch()
        {
            OnOffCheck = new CheckBox { Margin = new System.Windows.Thickness(4) };
            OnOffCheck.SetBinding(ButtonBase.CommandProperty, new Binding("OnOffSwitch_OnClick"));
            OnOffCheck.CommandParameter = this;
            Children.Add(OnOffCheck);
        }

        public CheckBox OnOffCheck { get; private set; }

        public int OutputChannel
        {
            get { return mOutputChannel; }
            set
            {
                mOutputChannel = value;
                OnOffCheck.Content = value > 16 ? GroupNames[value - 17] : value.ToString();
            }
        }
    }
}
