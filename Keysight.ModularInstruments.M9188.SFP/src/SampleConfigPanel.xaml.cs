using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Keysight.ModularInstruments.Common.Sfp;

namespace Keysight.ModularInstruments.M9188.SFP
{
    /// <summary>
    /// Interaction logic for sampleconfigpanel.xaml
    /// </summary>
    public partial class SampleConfigPanel : DockPanel
    {
        Instr mInstr;

        /// <summary>
        /// Fixes the count, rate and delay limits; the rate is entered in Hz with GHz, MHz, kHz or
        /// Hz multipliers.
        /// </summary>
        public SampleConfigPanel()
        {
            InitializeComponent();

            // One name feeds both the label text and the entry's field name, so the two always
            // match.
            string DELAY_NAME = "Delay Time";

            inputDelay.Min = 0;
            inputDelay.Max = 10;
            inputDelay.Digits = 4;

            // Count.

            inputCount.FieldName = "Count";
            inputCount.Min = 0;
            inputCount.Max = 5000;
            // The count has a single unit, so it shows a "Samples" suffix and offers no choice.
            UnitMultiplier UNIT_COUNT = new UnitMultiplier("Samples");
            inputCount.DisplayUnits = UNIT_COUNT;


            // Setup the Delay

            labelDelay.Content = DELAY_NAME + ":";

            // Time.  Measurement always shows units because from user pov it is always in seconds, but could be ms, us, seconds
            inputDelay.FieldName = DELAY_NAME;
            inputDelay.UnitList = new List<UnitMultiplier>();
            inputDelay.UnitList.Add(UnitMultiplier.UNIT_MS);
            inputDelay.UnitList.Add(UnitMultiplier.UNIT_S);
            inputDelay.DisplayUnits = UnitMultiplier.UNIT_MS;

            // Rate.  Using a Decimal Entry.
            inputDecimalRate.FieldName = "Rate";
            // Limits are in Hz: 50,000,000 to 26,500,000,000, shown by default as 50 to 26500 MHz.
            inputDecimalRate.Min = 50000000;  //50 Mhz
            inputDecimalRate.Max = 26500000000;//26.5 Ghz
            inputDecimalRate.Digits = 50; // no limit (we will show what the user put in)
            inputDecimalRate.UnitList = new List<UnitMultiplier>();
            inputDecimalRate.UnitList.Add(UnitMultiplier.UNIT_GHZ);
            inputDecimalRate.UnitList.Add(UnitMultiplier.UNIT_MHZ);
            inputDecimalRate.UnitList.Add(UnitMultiplier.UNIT_KHZ);
            inputDecimalRate.UnitList.Add(UnitMultiplier.UNIT_HZ);
            inputDecimalRate.DisplayUnits = UnitMultiplier.UNIT_MHZ;  

            // Edits go to the instrument.
            inputCount.EditListener += state => mInstr.SampleCount = (int)inputCount.Value;
            inputDecimalRate.EditListener += state => mInstr.Frequency = inputDecimalRate.Value;
            inputDelay.EditListener += state => mInstr.Delay = inputDelay.Value;

           
        }

        /// <summary>
        /// Write-only; the entries show the instrument's settings and edit them.
        /// </summary>
        public Instr Instrument
        {
            set
            {
                mInstr = value;
                inputCount.Value = mInstr.SampleCount;
                inputDecimalRate.Value = mInstr.Frequency;
                inputDelay.Value = mInstr.Delay;
            }
        }
    }
}
