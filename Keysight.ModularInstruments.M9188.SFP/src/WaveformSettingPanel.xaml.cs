/*
 * Sets up the numeric entry fields of a waveform settings panel in its constructor, giving each
 * one a name, range, digit count, starting value and unit choices. The current amplitude and
 * current offset fields share ampere units built here, while the voltage and frequency fields use
 * the predefined units. The phase, duty cycle and sample period fields each get a single unit
 * built here. DataSource only replaces the panel's DataContext.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Keysight.ModularInstruments.Common.Sfp;

namespace Keysight.ModularInstruments.M9188.SFP
{
    /// <summary>
    /// Interaction logic for waveformsettingpanel.xaml
    /// </summary>
    public partial class WaveformSettingPanel : DockPanel
    {
        public WaveformSettingPanel()
        {
            InitializeComponent();
            FileInput.IsEditable = false;
            // The second argument is the factor against the ampere: 1, 0.001 and 0.000001.
            UnitMultiplier UNIT_A = new UnitMultiplier("A", 1);
            UnitMultiplier UNIT_MA = new UnitMultiplier("mA", 0.001);
            UnitMultiplier UNIT_UA = new UnitMultiplier("uA", 0.000001);

            UnitMultiplier UNIT_DEGREE = new UnitMultiplier("˚", 1);

            UnitMultiplier UNIT_PERCENTAGE = new UnitMultiplier("%", 1);

            // The us unit has factor 1, so the sample period's bounds of 2 to 512 are values in
            // that unit with no scaling.
            UnitMultiplier UNIT_US = new UnitMultiplier("us", 1);

            inputVoltAmplitude.FieldName = "Volts";
            inputVoltAmplitude.Min = 0;
            inputVoltAmplitude.Max = 30;
            inputVoltAmplitude.Digits = 50;
            inputVoltAmplitude.Value = 1;
            // Each field gets its own new list before units are added, so no list is shared
            // between fields.
            inputVoltAmplitude.UnitList = new List<UnitMultiplier>();
            inputVoltAmplitude.UnitList.Add (UnitMultiplier.UNIT_V);
            inputVoltAmplitude.UnitList.Add (UnitMultiplier.UNIT_MV);
            inputVoltAmplitude.UnitList.Add (UnitMultiplier.UNIT_UV);
            inputVoltAmplitude.DisplayUnits = UnitMultiplier.UNIT_MV;

            inputCurrentAmplitude.FieldName = "Ampheres";
            inputCurrentAmplitude.Min = 0;
            // The bounds are decimal literals; with A at factor 1, a Max of 0.02 is 20 on the mA
            // display chosen below.
            inputCurrentAmplitude.Max = 0.02m;
            inputCurrentAmplitude.Digits = 50;
            inputCurrentAmplitude.Value = 0.00000001m;
            inputCurrentAmplitude.UnitList = new List<UnitMultiplier>(); 
            inputCurrentAmplitude.UnitList.Add (UNIT_A);
            inputCurrentAmplitude.UnitList.Add (UNIT_MA);
            inputCurrentAmplitude.UnitList.Add (UNIT_UA);
            inputCurrentAmplitude.DisplayUnits = UNIT_MA ;

            inputvoltOffSetLvL.FieldName = "Volts";
            inputvoltOffSetLvL.Min = 0;
            inputvoltOffSetLvL.Max = 30;
            inputvoltOffSetLvL.Digits = 50;
            inputvoltOffSetLvL.Value = 0.00000001m;
            inputvoltOffSetLvL.UnitList = new List<UnitMultiplier>();
            inputvoltOffSetLvL.UnitList.Add(UnitMultiplier.UNIT_V);
            inputvoltOffSetLvL.UnitList.Add(UnitMultiplier.UNIT_MV);
            inputvoltOffSetLvL.UnitList.Add(UnitMultiplier.UNIT_UV);
            inputvoltOffSetLvL.DisplayUnits = UnitMultiplier.UNIT_MV;

            inputCurrentOffSetLvL.FieldName = "Ampheres";
            inputCurrentOffSetLvL.Min = 0;
            inputCurrentOffSetLvL.Max = 0.02m;
            inputCurrentOffSetLvL.Digits = 50;
            inputCurrentOffSetLvL.Value = 0.00000001m;
            inputCurrentOffSetLvL.UnitList = new List<UnitMultiplier>(); 
            inputCurrentOffSetLvL.UnitList.Add (UNIT_A);
            inputCurrentOffSetLvL.UnitList.Add (UNIT_MA);
            inputCurrentOffSetLvL.UnitList.Add (UNIT_UA);
            inputCurrentOffSetLvL.DisplayUnits = UNIT_MA ;

            inputFrequency.FieldName = "Rate";
            inputFrequency.Min = 1;
            // 50 * 1000 is 50000, the upper bound set in the same way as the other Max values in
            // this constructor.
            inputFrequency.Max = 50 * 1000;
            inputFrequency.Digits = 50;
            inputFrequency.Value = 1;
            inputFrequency.UnitList = new List<UnitMultiplier>();
            inputFrequency.UnitList.Add (UnitMultiplier.UNIT_KHZ);
            inputFrequency.UnitList.Add (UnitMultiplier.UNIT_HZ);
            inputFrequency.DisplayUnits = UnitMultiplier.UNIT_KHZ;

            inputPhaseShift.FieldName = "Degree";
            // Allows up to a full turn of phase in either direction.
            inputPhaseShift.Min = -360;
            inputPhaseShift.Max = 360;
            inputPhaseShift.Digits = 50;
            inputPhaseShift.Value = 0.0000001m;
            inputPhaseShift.UnitList = new List<UnitMultiplier>();
            inputPhaseShift.UnitList.Add(UNIT_DEGREE);
            inputPhaseShift.DisplayUnits = UNIT_DEGREE;

            inputDutyCycle.FieldName = "Percentage";
            // The % unit has factor 1, so the value is the percentage itself, kept between 20 and
            // 80.
            inputDutyCycle.Min = 20;
            inputDutyCycle.Max = 80;
            inputDutyCycle.Digits = 50;
            inputDutyCycle.Value = 50.0001m;
            inputDutyCycle.UnitList = new List<UnitMultiplier>();
            inputDutyCycle.UnitList.Add(UNIT_PERCENTAGE);
            inputDutyCycle.DisplayUnits = UNIT_PERCENTAGE;


            // Burst count sets only Resolution, Min and Max here; it gets no field name, unit
            // list, display unit or starting value in this constructor.
            inputBurstCount.Resolution = 1;
            inputBurstCount.Min = 1;
            inputBurstCount.Max = 10000;

            // The bounds of 2 to 512 and the starting value of 4 are all multiples of the
            // Resolution of 2.
            inputSamplePeriod.Resolution = 2;
            inputSamplePeriod.FieldName = "Rate";
            inputSamplePeriod.Min = 2;
            inputSamplePeriod.Max = 512;
            inputSamplePeriod.Value = 4;
            inputSamplePeriod.UnitList = new List<UnitMultiplier>();
            inputSamplePeriod.UnitList.Add(UNIT_US);
            inputSamplePeriod.DisplayUnits = UNIT_US;
        }
        /// <summary>
        /// Write-only; the assigned object becomes the DataContext that the panel's bindings
        /// resolve against.
        /// </summary>
        public object DataSource
        {
            set
            {
              
                DataContext = value;
            }
        }

        /// <summary>
        /// The body is empty, so calling this changes nothing on the panel.
        /// </summary>
        public void setInitialState()
        {
            
        }
    }
}
