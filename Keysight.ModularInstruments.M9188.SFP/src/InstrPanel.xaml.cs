/*
 * Writes into controls go through Updating, which raises mUpdating so that the combo box and file
 * path handlers fired by those writes drop them instead of sending them to the instrument. A few
 * controls also follow the instrument's PropertyChanged. Two kinds of state are derived here: the
 * trigger/event Set button compares the selected type with the type last reported as sent plus an
 * edited flag, and the relay group switches are recomputed from the sixteen single switches. The
 * first Loaded event fills every control once the instrument can answer.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Keysight.ModularInstruments.M9188.SFP
{
    /// <summary>
    /// The instrument's main panel: the waveform, output relay, trigger/event, reference clock,
    /// sweep, self-calibration and demo panels, the waveform preview and the latest reading.
    /// Control changes call the instrument's setters; the Update methods put its getters into the
    /// controls. Nothing binds a control two ways to a getter that reads the instrument back, as
    /// that would undo a choice before Set sends it.
    /// </summary>
    public partial class InstrPanel : UserControl
    {
        /// <summary>
        /// Function numbers as CurrentSelectedChannelOutputFunction reports them; only these three
        /// change which rows are shown, and any other number gets all four standard rows.
        /// </summary>
        private const int FunctionDC = 0;
        private const int FunctionSquare = 2;
        private const int FunctionArbitrary = 4;

        private readonly Instr mInstr;
        /// <summary>
        /// Entry i is channel i + 1, so channels 1 to 16 are looked up at channel - 1; channels 1-8
        /// are entries 0-7 and 9-16 are entries 8-15.
        /// </summary>
        private readonly OnOffswitch[] mSingleSwitches;
        /// <summary>
        /// Entry 0 covers channels 1-8, entry 1 covers 9-16, entry 2 covers all sixteen.
        /// </summary>
        private readonly OnOffswitch[] mGroupSwitches;
        /// <summary>
        /// True while Updating runs; the combo box and file path handlers then send nothing.
        /// </summary>
        private bool mUpdating;
        private bool mLoaded;
        /// <summary>
        /// The channel whose settings the waveform controls last loaded; null forces the next
        /// UpdateWaveformSettingControlUI to reload them.
        /// </summary>
        private string mShownChannel;
        /// <summary>
        /// The type last given to TrigEventTypeSetEnabled; 0 until that setter first runs.
        /// </summary>
        private int mTrigEventTypeSet;
        /// <summary>
        /// Whether the edge or PXI lines changed since that type was recorded.
        /// </summary>
        private bool mTrigEventEdited;

        public InstrPanel(Instr instr)
        {
            InitializeComponent();
            mInstr = instr;
            TriggerandEventPanel trigger = TriggerEventPanel;
            RBEventPIXDestArray = new[] { trigger.RBPXI0, trigger.RBPXI1, trigger.RBPXI2, trigger.RBPXI3, trigger.RBPXI4, trigger.RBPXI5, trigger.RBPXI6, trigger.RBPXI7 };
            CheckBTriggerPXIArray = new[] { trigger.CheckBPXI0, trigger.CheckBPXI1, trigger.CheckBPXI2, trigger.CheckBPXI3, trigger.CheckBPXI4, trigger.CheckBPXI5, trigger.CheckBPXI6, trigger.CheckBPXI7 };
            OutputRelayPanel relays = RelayPanel;
            mSingleSwitches = new[] { relays.SwitchCh1, relays.SwitchCh2, relays.SwitchCh3, relays.SwitchCh4, relays.SwitchCh5, relays.SwitchCh6, relays.SwitchCh7, relays.SwitchCh8,
                relays.SwitchCh9, relays.SwitchCh10, relays.SwitchCh11, relays.SwitchCh12, relays.SwitchCh13, relays.SwitchCh14, relays.SwitchCh15, relays.SwitchCh16 };
            mGroupSwitches = new[] { relays.SwitchCh1to8, relays.SwitchCh9to16, relays.SwitchCh1to16 };

            WaveformPanel.DataSource = instr;
            RelayPanel.DataSource = instr;
            TriggerEventPanel.DataSource = instr;
            RefClkPanel.DataSource = instr;
            Sweep.DataSource = instr;
            SelfCal.Instrument = instr;
            Demo.setInstr(instr);
            WireWaveform();
            WireTrigger();
            RefClkPanel.CBRefClk.ItemsSource = instr.RefClkList;
            RefClkPanel.CBRefClk.SelectionChanged += (s, e) => Selected(s, value => mInstr.RefClkAttr = value);
            // Each sweep button carries its action tag, which the click handler reads back and
            // passes to OnAction with the clicked button.
            Sweep.SingleButton.Tag = ActionItemTags.ButtonSingle;
            Sweep.ContinuousButton.Tag = ActionItemTags.ButtonContinuous;
            Sweep.SingleButton.Click += (s, e) => mInstr.OnAction(Sweep.SingleButton.Tag, s);
            Sweep.ContinuousButton.Click += (s, e) => mInstr.OnAction(Sweep.ContinuousButton.Tag, s);
            ButtonOutputSet.Command = instr.ButtonOutputSet_ClickCommand;
            ButtonReset.Command = instr.ButtonReset_ClickCommand;
            instr.PropertyChanged += OnInstrPropertyChanged;
            // The instrument's getters reach back to this panel, so they are first read once the
            // instrument holds it.
            Loaded += (s, e) =>
            {
                // Loaded can fire again whenever the panel re-enters the visual tree, so this
                // guard makes the first refresh and initial states run once.
                if (!mLoaded)
                {
                    mLoaded = true;
                    DoRefresh();
                    SelfCal.SetInitialState();
                    Sweep.SetInitialState();
                }
            };
        }

        public RadioButton[] RBEventPIXDestArray { get; private set; }

        public CheckBox[] CheckBTriggerPXIArray { get; private set; }

        public TriggerandEventPanel TrigEventPanel
        {
            get { return TriggerEventPanel; }
        }

        public GraphPanel GraphViewPanel
        {
            get { return Graph; }
        }

        private void WireWaveform()
        {
            WaveformSettingPanel panel = WaveformPanel;
            panel.CBChannelSelect.ItemsSource = mInstr.ChannelNamelist;
            panel.CBOutModeSelect.ItemsSource = mInstr.OutputModeTypelist;
            panel.CBFunctionSelect.ItemsSource = mInstr.FunctionNamelist;
            panel.CBPlaybackModeSelect.ItemsSource = mInstr.PlaybackModelist;
            panel.CBChannelSelect.SelectionChanged += (s, e) => Selected(s, value => mInstr.ChannelNameAttr = value);
            panel.CBOutModeSelect.SelectionChanged += (s, e) => Selected(s, value => mInstr.OutputModeAttr = value);
            panel.CBFunctionSelect.SelectionChanged += (s, e) => Selected(s, value => mInstr.FunctionNameAttr = value);
            panel.CBPlaybackModeSelect.SelectionChanged += (s, e) => Selected(s, value => mInstr.PlaybackModeAttr = value);
            panel.inputVoltAmplitude.EditListener += state => mInstr.VoltAmplitude = panel.inputVoltAmplitude.Value;
            panel.inputCurrentAmplitude.EditListener += state => mInstr.CurrentAmplitude = panel.inputCurrentAmplitude.Value;
            panel.inputvoltOffSetLvL.EditListener += state => mInstr.VoltOffSetLvL = panel.inputvoltOffSetLvL.Value;
            panel.inputCurrentOffSetLvL.EditListener += state => mInstr.CurrentOffSetLvL = panel.inputCurrentOffSetLvL.Value;
            panel.inputFrequency.EditListener += state => mInstr.OutFrequency = panel.inputFrequency.Value;
            panel.inputPhaseShift.EditListener += state => mInstr.PhaseShift = panel.inputPhaseShift.Value;
            panel.inputDutyCycle.EditListener += state => mInstr.DutyCycle = panel.inputDutyCycle.Value;
            // Burst count and sample period are cast to int, which truncates, e.g. 2.9 sends 2.
            panel.inputBurstCount.EditListener += state => mInstr.BurstCount = (int) panel.inputBurstCount.Value;
            panel.inputSamplePeriod.EditListener += state => mInstr.SamplePeriod = (int) panel.inputSamplePeriod.Value;
            panel.FileInput.FilePathChanged += (s, e) =>
            {
                // Paths written by LoadWaveformSettings or the ArbFilePath notification arrive
                // here with mUpdating set and are not sent back.
                if (!mUpdating)
                {
                    mInstr.ArbFilePath = panel.FileInput.FilePath;
                }
            };
            panel.ButtonChannelSet.Command = mInstr.ButtonChannelSet_ClickCommand;
        }

        private void WireTrigger()
        {
            TriggerandEventPanel panel = TriggerEventPanel;
            panel.CBTriggerType.ItemsSource = mInstr.TriggerEventList;
            panel.CBTriggerEdge.ItemsSource = mInstr.TriggerEdgeList;
            panel.CBTriggerType.SelectionChanged += (s, e) => Selected(s, value => mInstr.TriggerEventAttr = value);
            // Changing the edge also marks the parameters as edited, which can enable Set again
            // for the same type.
            panel.CBTriggerEdge.SelectionChanged += (s, e) => Selected(s, value => { mInstr.TriggerEdgeAttr = value; EnableTrigEventSetButton(true); });
            // Radio buttons and check boxes both derive from ToggleButton, so one loop hooks all
            // sixteen PXI lines; Click is raised by user action, so the IsChecked writes in
            // UpdateTriggerEventParameterValue do not mark an edit.
            foreach (var line in RBEventPIXDestArray.Cast<System.Windows.Controls.Primitives.ToggleButton>().Concat(CheckBTriggerPXIArray))
            {
                line.Click += (s, e) => EnableTrigEventSetButton(true);
            }
            panel.ButtonTriggerEventSet.Command = mInstr.ButtonTriggerEventSet_ClickCommand;
        }

        private void Selected(object comboBox, Action<string> setter)
        {
            // No selection or a non-string item gives null and nothing is sent.
            string value = ((ComboBox) comboBox).SelectedItem as string;
            if (!mUpdating && value != null)
            {
                setter(value);
            }
        }

        /// <summary>
        /// Sets controls from the instrument without their changes going back to it.
        /// </summary>
        private void Updating(Action update)
        {
            // The earlier value is restored rather than cleared, so a nested call keeps the outer
            // guard until the outer call ends, and finally restores it even if the update throws.
            bool updating = mUpdating;
            mUpdating = true;
            try
            {
                update();
            }
            finally
            {
                mUpdating = updating;
            }
        }

        private static Visibility Show(bool isShown)
        {
            return isShown ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The readings arrive on the measuring thread.
        /// </summary>
        public void OnTimeDataEvent(double[] levels)
        {
            // The text is built and shown on the panel's dispatcher thread; e.g. levels {1.5,
            // 0.25} show "Output levels", " 1: 1.5" and " 2: 0.25" on three lines.
            Dispatcher.BeginInvoke((Action) delegate
            {
                StringBuilder text = new StringBuilder("Output levels");
                for (int i = 0; i < levels.Length; i++)
                {
                    text.AppendFormat(CultureInfo.InvariantCulture, "\n{0,2}: {1:G6}", i + 1, levels[i]);
                }
                TextReadings.Text = text.ToString();
            });
        }

        private void OnInstrPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "RefClkAttr":
                    Updating(() => RefClkPanel.CBRefClk.SelectedItem = mInstr.RefClkAttr);
                    break;
                case "ArbFilePath":
                    Updating(() => WaveformPanel.FileInput.FilePath = mInstr.ArbFilePath);
                    break;
                case "ContinuousMeasure":
                    // The continuous button shows Stop while a continuous measurement runs.
                    Sweep.ContinuousButton.Content = mInstr.ContinuousMeasure ? "Stop" : "Continuous";
                    break;
            }
        }

        /// <summary>
        /// Shows the rows the chosen function uses. A newly chosen channel first shows that
        /// channel's settings as the instrument holds them.
        /// </summary>
        public void UpdateWaveformSettingControlUI()
        {
            // Reloading only on a channel change keeps the controls of the same channel from being
            // overwritten each time this method runs.
            if (mInstr.ChannelNameAttr != mShownChannel)
            {
                mShownChannel = mInstr.ChannelNameAttr;
                LoadWaveformSettings();
            }
            int function = mInstr.CurrentSelectedChannelOutputFunction;
            // E.g. function 0 shows only amplitude; 2 shows amplitude, offset, frequency, phase
            // and duty cycle; 4 shows only the playback group.
            bool isStandard = function != FunctionArbitrary;
            WaveformSettingPanel panel = WaveformPanel;
            panel.SPAmplitude.Visibility = Show(isStandard);
            panel.SPOffSetLvl.Visibility = Show(isStandard && function != FunctionDC);
            panel.SPFrequency.Visibility = Show(isStandard && function != FunctionDC);
            panel.SPPhaseShift.Visibility = Show(isStandard && function != FunctionDC);
            panel.SPDutyCycle.Visibility = Show(function == FunctionSquare);
            panel.SPPlaybackGroup.Visibility = Show(!isStandard);
            UpdateOutputAmplitudeOffsetDecimalEntryBoxUI();
            UpdateOutputBurstCountDecimalEntryBoxUI();
        }

        private void LoadWaveformSettings()
        {
            WaveformSettingPanel panel = WaveformPanel;
            Updating(() =>
            {
                panel.CBChannelSelect.SelectedItem = mInstr.ChannelNameAttr;
                panel.CBOutModeSelect.SelectedItem = mInstr.OutputModeAttr;
                panel.CBFunctionSelect.SelectedItem = mInstr.FunctionNameAttr;
                // Mode 1 means current output, the same test that picks the visible boxes, so only
                // the pair being shown is loaded.
                if (mInstr.CurrentSelectedChannelOutputMode == 1)
                {
                    panel.inputCurrentAmplitude.Value = mInstr.CurrentAmplitude;
                    panel.inputCurrentOffSetLvL.Value = mInstr.CurrentOffSetLvL;
                }
                else
                {
                    panel.inputVoltAmplitude.Value = mInstr.VoltAmplitude;
                    panel.inputvoltOffSetLvL.Value = mInstr.VoltOffSetLvL;
                }
                panel.inputFrequency.Value = mInstr.OutFrequency;
                panel.inputPhaseShift.Value = mInstr.PhaseShift;
                panel.inputDutyCycle.Value = mInstr.DutyCycle;
                panel.CBPlaybackModeSelect.SelectedItem = mInstr.PlaybackModeAttr;
                panel.inputBurstCount.Value = mInstr.BurstCount;
                panel.inputSamplePeriod.Value = mInstr.SamplePeriod;
                panel.FileInput.FilePath = mInstr.ArbFilePath;
            });
            // The preview is redrawn after the controls are filled and mUpdating is back to its
            // earlier value.
            mInstr.PlotGraph(false);
        }

        public void UpdateOutputAmplitudeOffsetDecimalEntryBoxUI()
        {
            bool isCurrent = mInstr.CurrentSelectedChannelOutputMode == 1;
            WaveformSettingPanel panel = WaveformPanel;
            panel.inputCurrentAmplitude.Visibility = Show(isCurrent);
            panel.inputCurrentOffSetLvL.Visibility = Show(isCurrent);
            panel.inputVoltAmplitude.Visibility = Show(!isCurrent);
            panel.inputvoltOffSetLvL.Visibility = Show(!isCurrent);
        }

        /// <summary>
        /// The burst count is used in burst playback only.
        /// </summary>
        public void UpdateOutputBurstCountDecimalEntryBoxUI()
        {
            WaveformPanel.SPBurstCount.Visibility = Show(mInstr.CurrentSelectedChannelOutputPlaybackMode == 1);
        }

        /// <summary>
        /// The trigger/event type the instrument is set to (0 to 5).
        /// </summary>
        public int TrigEventTypeSetEnabled
        {
            // Recording a sent type clears the edited flag, so Set stays disabled until the type
            // or a parameter changes again; the property has no getter.
            set
            {
                mTrigEventTypeSet = value;
                mTrigEventEdited = false;
            }
        }

        /// <summary>
        /// Shows the parameters the type uses: the edge for trigger inputs, the PXI event line for
        /// a PXI bus output and the PXI trigger lines for a PXI bus input.
        /// </summary>
        public void UpdateTriggerEventTypeControlUI(string triggerEventType)
        {
            // Visibility follows the instrument's type, not the string, which only selects the
            // combo item under the guard so TriggerEventAttr is not set again. E.g. type 2 shows
            // the event line, 3 and 5 the edge, 4 the edge and the trigger lines, 0 and 1 none of
            // them.
            int type = mInstr.CurrentSelectedTriggerEventType;
            TriggerandEventPanel panel = TriggerEventPanel;
            Updating(() => panel.CBTriggerType.SelectedItem = triggerEventType);
            panel.SPTriggerEdge.Visibility = Show(type >= 3);
            panel.SPPXIEventBus.Visibility = Show(type == 2);
            panel.SPPXITriggerBus.Visibility = Show(type == 4);
            UpdateTrigEventSetButton();
        }

        /// <summary>
        /// Puts the instrument's edge, event line and trigger lines into the controls; with no event
        /// line set, PXI0 is offered.
        /// </summary>
        public void UpdateTriggerEventParameterValue()
        {
            string destination = mInstr.EventDestination;
            string[] sources = mInstr.TriggerSource.Split('+');
            int slope = mInstr.TriggerSlope;
            Updating(() =>
            {
                // The slope number is used directly as the edge combo index, so TriggerEdgeList
                // must be in slope order.
                TriggerEventPanel.CBTriggerEdge.SelectedIndex = slope;
                for (int i = 0; i < 8; i++)
                {
                    RBEventPIXDestArray[i].IsChecked = destination == "PXI" + i;
                    CheckBTriggerPXIArray[i].IsChecked = sources.Contains("PXI" + i);
                }
                if (!RBEventPIXDestArray.Any(r => r.IsChecked == true))
                {
                    RBEventPIXDestArray[0].IsChecked = true;
                }
            });
            UpdateTrigEventSetButton();
        }

        public void EnableTrigEventSetButton(bool isEdited)
        {
            mTrigEventEdited = isEdited;
            UpdateTrigEventSetButton();
        }

        /// <summary>
        /// Set is offered for a type or parameters not yet sent, once a PXI type has a line.
        /// </summary>
        public void UpdateTrigEventSetButton()
        {
            int type = mInstr.CurrentSelectedTriggerEventType;
            // E.g. type 4 with no trigger line checked keeps Set disabled; with last sent type 1,
            // selecting 3 enables it, and reselecting 1 disables it unless something was edited.
            bool isComplete = (type != 2 || RBEventPIXDestArray.Any(r => r.IsChecked == true))
                && (type != 4 || CheckBTriggerPXIArray.Any(c => c.IsChecked == true));
            TriggerEventPanel.ButtonTriggerEventSet.IsEnabled = isComplete && (type != mTrigEventTypeSet || mTrigEventEdited);
        }

        /// <summary>
        /// With a hardware trigger input the Output button only arms the outputs.
        /// </summary>
        public void UpdateOutputSetButtonUI()
        {
            // Reads the last sent type, not the selected one, so the label changes only once a
            // type is set; types 3 to 5 give Arm Output.
            ButtonOutputSet.Content = (mTrigEventTypeSet >= 3) ? "Arm Output" : "Output";
        }

        /// <summary>
        /// Puts each output's relay state into its switch, and the group switches in step.
        /// </summary>
        public void UpdateOutRelay()
        {
            // The group switches are recomputed from the single switches afterwards, not read from
            // the instrument.
            for (int channel = 1; channel <= mSingleSwitches.Length; channel++)
            {
                mSingleSwitches[channel - 1].OnOffCheck.IsChecked = mInstr.OutputEnabled(channel);
            }
            UpdateGroupSwitches();
        }

        /// <summary>
        /// A group switch (0: channels 1-8, 1: 9-16, 2: all) sets the switches of its outputs.
        /// </summary>
        public void UpdateSingleOutRelayCheckBoxByGroupRelay(int group, bool isOn)
        {
            // E.g. group 1 sets entries 8 to 15, group 2 all sixteen from 0, and any other number
            // acts like 0; the group switches themselves are not recomputed here.
            int first = (group == 1) ? 8 : 0;
            int count = (group == 2) ? 16 : 8;
            for (int i = first; i < first + count; i++)
            {
                mSingleSwitches[i].OnOffCheck.IsChecked = isOn;
            }
        }

        public void UpdateGroupOutRelayCheckBoxByGroupRelay(int group, bool isOn)
        {
            // UpdateGroupSwitches then recomputes all three group switches from the single ones,
            // so the value set here stays only if it agrees with them.
            mGroupSwitches[group].OnOffCheck.IsChecked = isOn;
            UpdateGroupSwitches();
        }

        public void UpdateGroupOutRelayCheckBoxBySingleRelay(int channel, bool isOn)
        {
            // channel runs from 1 to 16.
            mSingleSwitches[channel - 1].OnOffCheck.IsChecked = isOn;
            UpdateGroupSwitches();
        }

        /// <summary>
        /// A group switch is on when every output of its group is.
        /// </summary>
        private void UpdateGroupSwitches()
        {
            // Take(8) and Skip(8) split after channel 8; e.g. channels 1-8 on and 12 off turn
            // group 0 on and groups 1 and 2 off.
            bool low = mSingleSwitches.Take(8).All(s => s.OnOffCheck.IsChecked == true);
            bool high = mSingleSwitches.Skip(8).All(s => s.OnOffCheck.IsChecked == true);
            mGroupSwitches[0].OnOffCheck.IsChecked = low;
            mGroupSwitches[1].OnOffCheck.IsChecked = high;
            mGroupSwitches[2].OnOffCheck.IsChecked = low && high;
        }

        /// <summary>
        /// Shows the instrument's settings again, after a reset or a load.
        /// </summary>
        public void DoRefresh()
        {
            // Clearing mShownChannel forces the waveform controls to reload even when the channel
            // has not changed.
            mShownChannel = null;
            UpdateWaveformSettingControlUI();
            UpdateOutRelay();
            Updating(() => RefClkPanel.CBRefClk.SelectedItem = mInstr.RefClkAttr);
            // Assigning TriggerEventAttr its current value runs its setter again for the unchanged
            // selection.
            mInstr.TriggerEventAttr = mInstr.TriggerEventAttr;
            UpdateOutputSetButtonUI();
        }
    }
}
