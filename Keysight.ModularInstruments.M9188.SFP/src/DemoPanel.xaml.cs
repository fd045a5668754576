using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Keysight.ModularInstruments.Common.Sfp;

namespace Keysight.ModularInstruments.M9188.SFP
{
    /// <summary>
    /// Interaction logic for demopanel.xaml
    /// </summary>
    public partial class DemoPanel : DockPanel
    {
        private Instr instr;
        private List<string> mRanges = new List<string>();
        private List<string> mFunctions = new List<string>();
        private List<string> mTimes = new List<string>();

        /// <summary>
        /// Builds a sample panel whose fixed lists feed the combo boxes through bindings on this
        /// same object.
        /// </summary>
        public DemoPanel()
        {
            InitializeComponent();

            // Set up the limits - these are arbitrary for this panel.
            inputDouble.Min = -999999; // min value
            inputDouble.Max = 999999; // max limit
            // Digits shows 4 decimals, or more when a value needs them.
            inputDouble.Digits = 4;   // 4 digits after decimal point or as many are needed for a value


            inputDouble1.Min = -1000; // min value
            inputDouble1.Max = 1000; // max limit
            inputDouble1.Digits = 4;   // 4 digits after decimal point or as many are needed for a value

            inputDouble2.Min = -1000; // min value
            inputDouble2.Max = 1000; // max limit
            inputDouble2.Digits = 4;   // 4 digits after decimal point or as many are needed for a value

            // Time Entry fields.
            string DELAY_NAME = "Delay";

            labelDelay.Content = DELAY_NAME + ":";
            inputDouble.FieldName = DELAY_NAME;
            inputDouble.UnitList = new List<UnitMultiplier>();
            inputDouble.UnitList.Add(UnitMultiplier.UNIT_S);
            // All three entries share one listener, which checks HasChanged on each to find the
            // edited one.
            inputDouble.EditListener += new TextBoxNumber.EditChangedEventHandler(EditorListener);

            inputDouble1.EditListener += new TextBoxNumber.EditChangedEventHandler(EditorListener);
            inputDouble2.EditListener += new TextBoxNumber.EditChangedEventHandler(EditorListener);

            // The value is in seconds; shown with the seconds unit this reads as 0.0123 s.
            inputDouble.Value = 0.0123; // set an initial value
            inputDouble.DisplayUnits = UnitMultiplier.UNIT_S; // when displayed, use this units
            inputDouble1.Value = 1;
            inputDouble2.Value = 0;


            // The panel binds to itself, so the XAML bindings find FunctionList, Function and the
            // rest as its own properties; setting DataSource later replaces this.
            this.DataContext = this;

            // The lists are filled after DataContext is set; the combo boxes show them because
            // each list is the same List instance the getters return.
            mRanges.Add("Auto");
            mRanges.Add("100 mV");
            mRanges.Add("1 V");

            mFunctions.Add("DC Volts");
            mFunctions.Add("AC Volts");
            mFunctions.Add("2w Ohms");
            mFunctions.Add("4w Ohms");
            mFunctions.Add("Frequency");
            mFunctions.Add("Period");

            mTimes.Add(".02 PLC");
            mTimes.Add(".2 PLC");
            mTimes.Add("1 PLC");
            mTimes.Add("2 PLC");
            mTimes.Add("10 PLC");
            mTimes.Add("20 PLC");

        }
        public void setInstr(Instr myInstr)
        {
            instr = myInstr;
        }


        /// <summary>
        /// TextBox Listener where editor calls us back on any user changes.  We can optionally bounds check user input and revert it
        /// back if out of range.
        /// </summary>
        public void EditorListener(int state)
        {
            if (inputDouble.HasChanged)
            {
                // Value is in SI units whatever the display unit, e.g. 10.8 us typed in reads as
                // 1.08E-5.
                double val = inputDouble.Value;
                Debug.Print("New Value: " + val);  // new value in SI units e.g. 1.08E-5
                double newval = val; // put in the bounds check here if desired, e.g. if value out of range, set to min or max.
                // Writing the value back is where a clamped value would replace the user's input.
                inputDouble.Value = newval;
            }
            if (inputDouble1.HasChanged)
            {
                double val = inputDouble1.Value;
                double newval = val; // put in the bounds check here if desired, e.g. if value out of range, set to min or max.
                inputDouble1.Value = newval;
            }
            if (inputDouble2.HasChanged)
            {
                double val = inputDouble2.Value;
                double newval = val; // put in the bounds check here if desired, e.g. if value out of range, set to min or max.
                inputDouble2.Value = newval;
            }

        }
        public List<string> FunctionList
        {
            get
            {
                return mFunctions;
            }
        }
        /// <summary>
        /// The getter always returns the first function and the setter drops the choice, so the
        /// selection the binding reads back is always "DC Volts".
        /// </summary>
        public string Function
        {
            get
            {
                return mFunctions[0];
            }
            set
            {
            }
        }
        public List<string> RangeList
        {
            get
            {
                return mRanges;
            }
        }
        /// <summary>
        /// Always "Auto"; choices are not kept.
        /// </summary>
        public string Range
        {
            get
            {
                return mRanges[0];
            }
            set
            {
            }
        }

        public List<string> IntegrationTimes
        {
            get
            {
                return mTimes;
            }
        }
        /// <summary>
        /// Always the third entry, "1 PLC"; choices are not kept.
        /// </summary>
        public string Time
        {
            get
            {
                return mTimes[2];
            }
            set
            {
            }
        }


        public object DataSource
        {
            set
            {
                DataContext = value;
            }
        }

        public void setInitialState()
        {
        }
    }
}
