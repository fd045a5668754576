/*
 * Drives the front panel of a 16-channel output module. The Instr class creates its own InstrPanel
 * and gives it change-notifying properties and ICommand objects. Getters read the live setting for
 * the selected channel from the DriverWrapper and cache it. Setters store edits in cached fields,
 * and a Set command later sends those cached values to the driver. Combo-box labels map to driver
 * numbers through string-to-int dictionaries, and many setters redraw a preview waveform through
 * PlotGraph. Menu actions go through OnAction to save or load XML settings, manage IVI logical
 * names, open dialogs or control measurement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Controls;
using System.IO;
using System.Windows.Input;


using Keysight.ModularInstruments.Common.Sfp;
using Keysight.ModularInstruments.Common.Sfp.Ivi;
using Microsoft.Win32;
using Keysight.ModularInstruments.Common.Sfp.Dialogs;
using Keysight.ModularInstruments.Common.Sfp.Dialogs.DialogUtilities;
using Keysight.ModularInstruments.Common.Sfp.Dialogs.CalibrationOptions;
using Keysight.ModularInstruments.Common.Sfp.Dialogs.HardwareServiceWizard.Models;


using Agilent.SA.Graph.DrawEngine;
using System.Windows;
using System.Windows.Threading;


namespace Keysight.ModularInstruments.M9188.SFP
{
    /// <summary>
    /// Works as a view model for the panel. Every property change goes through OnPropertyChanged.
    /// The driver, status object and config store are passed in from outside, while the panel, XML
    /// serializer and measurement logic are created here and owned by this instance.
    /// </summary>
    public class Instr : INotifyPropertyChanged
    {
        /// <summary>
        /// Created in the constructor before anything else, so the getters and PlotGraph can write
        /// to it. Several of them call panel methods directly.
        /// </summary>
        private InstrPanel mPanel;

        private DriverWrapper mDriver;
        private IStatus mStatus;
        private MeasureControlLogic mMeasureControl;

        private AgilentIviConfigStore mConfigStore;
        private XMLSerialization mXmlSerialization;

        /// <summary>
        /// Guards DoDeleteConnection. It starts as true and nothing in this class changes it.
        /// </summary>
        private bool USE_IVI_CONFIG_STORE = true;

        #region AttributeChannel

        /// <summary>
        /// The values 1 to 16 are single channels. The values 17, 18 and 19 are channel groups.
        /// CurrentSelectedChannel and CurrentSelectedGroupChannel turn a group value back into a
        /// first channel or a group index, and OutputRelayEnableDisable uses the same 17 to 19
        /// numbers for the group relays.
        /// </summary>
        private Dictionary<string, int> ChannelName = new Dictionary<string, int> {
        {"Channel 1",1},
        {"Channel 2",2},
        {"Channel 3",3},
        {"Channel 4",4},
        {"Channel 5",5},
        {"Channel 6",6},
        {"Channel 7",7},
        {"Channel 8",8},
        {"Channel 9",9},
        {"Channel 10",10},
        {"Channel 11",11},
        {"Channel 12",12},
        {"Channel 13",13},
        {"Channel 14",14},
        {"Channel 15",15},
        {"Channel 16",16},
        {"Channel 1-8",17},
        {"Channel 9-16",18},
        {"Channel 1-16",19}
        };
        /// <summary>
        /// Holds the label of the selected channel, not its number. Every per-channel query looks
        /// the label up in ChannelName each time it is needed.
        /// </summary>
        private string ChannelNameState = "Channel 1";

        /// <summary>
        /// The numbers here also index mAmplitude and mOffSetLvL: 0 for voltage and 1 for current.
        /// They are passed to the driver as the output mode.
        /// </summary>
        private Dictionary<string, int> OutputModeType = new Dictionary<string, int> {
        {"Voltage",0},
        {"Current",1}
        };
        private string OutputModeState = "Voltage";

        /// <summary>
        /// The number for each label is the value that PlotGraph switches on and that ChannelSet
        /// passes to the driver. The value 4 selects the arbitrary-waveform path.
        /// </summary>
        private Dictionary<string, int> FunctionName = new Dictionary<string, int> {
        {"DC",0},
        {"Sine",1},
        {"Square",2},
        {"Triangle",3},
        {"Arbitrary",4}
        };
        private string FunctionNameState = "DC";
        /// <summary>
        /// Makes sure the first read of FunctionNameAttr forces the function to "DC" exactly once.
        /// It is cleared before the forcing setter runs, so the change notification that setter
        /// raises cannot trigger the forcing again.
        /// </summary>
        private bool OnFunctionNamestartInitializeFlag = true;

        /// <summary>
        /// Holds one arbitrary-waveform file path per channel, indexed by channel number minus 1. A
        /// group selection writes the same path into every slot of the group. An empty entry means
        /// no file is loaded for that channel.
        /// </summary>
        public string[] mArbFilePath = { string.Empty, string.Empty, string.Empty, string.Empty,
                                  string.Empty, string.Empty, string.Empty, string.Empty,
                                  string.Empty, string.Empty, string.Empty, string.Empty,
                                  string.Empty, string.Empty, string.Empty, string.Empty,};
        /// <summary>
        /// Replaced by each call to ReadingDataFromFile, so it always holds the samples of the most
        /// recently read file, whichever channel that file belongs to.
        /// </summary>
        public List<double> ArbData = new List<double>();

        private Dictionary<string, int> PlaybackModeType = new Dictionary<string, int> {
        {"Continuous",0},
        {"Burst",1}
        };
        private string PlaybackModeState = "Continuous";

        #endregion AttributeChannel


        #region AttributeRefClk

        /// <summary>
        /// RefClkAttr turns the driver's RefClockSource number back into a label by its position in
        /// this key list, and its setter looks the label up here to get the number.
        /// </summary>
        private Dictionary<string, int> RefClkType = new Dictionary<string, int> {
        {"Internal Clock",0},
        {"PXI",1},
        {"EXT In",2},
        {"Internal + EXT Out",3}
        };
        private string RefClckState = "Internal Clock";

        #endregion AttributeRefClk


        #region AttributeTrigEventConfig

        /// <summary>
        /// The numbers match the values assigned to the panel's TrigEventTypeSetEnabled in
        /// ConfigureTriggerEvent. OutputSet treats the values 3 to 5 as hardware-input sources that
        /// only need arming.
        /// </summary>
        private Dictionary<string, int> TriggerEventType = new Dictionary<string, int> {
        {"Immediate",0},
        {"Immediate + External Hardware Output",1},
        {"Immediate + PXI Bus Output Pulse",2},
        {"External Hardware Input",3},
        {"PXI Bus Input Pulse",4},
        {"PXI Star Trigger Input Pulse",5}
        };
        private string TriggerEventState = "Immediate";
        /// <summary>
        /// Makes the first read of TriggerEventAttr run the setter once, so the panel's trigger
        /// controls match the mode read from the hardware. It is cleared first so the setter's
        /// notification cannot repeat this step.
        /// </summary>
        private bool OnTriggerEventInitializeFlag = true;

        private Dictionary<string, int> TriggerEdgeType = new Dictionary<string, int> {
        {"Positive",0},
        {"Negative",1}
        };
        private string TriggerEdgeState = "Positive";

        #endregion AttributeTrigEventConfig


        //////////////////////////////////////
        /// Defined in private member variable for property call start section.
        //////////////////////////////////////
        private int mSampleCount = 1;
        private string mFilePath = string.Empty;

        private Dictionary<string, int> att1 = new Dictionary<string, int>
        {
                {"aaa", 1},
                {"bbb", 2}
        };
        private Dictionary<string, int> att2 = new Dictionary<string, int>
        {
                {"ccc", 1},
                {"ddd", 2}
        };
        private Dictionary<string, int> att3 = new Dictionary<string, int>
        {
                {"eee", 1},
                {"fff", 2}
        };
        private Dictionary<string, int> units1 = new Dictionary<string, int>
        {
                {"sec", 1},
                {"msec", 2}
        };

        // Local results that might have bearing on the instrument settings returned from the driver.
        private string[] state = { "aaa", "ccc", "eee" };
        //////////////////////////////////////
        /// Defined in private member variable for property call end section.
        //////////////////////////////////////

        private static decimal[] mAmplitude = new decimal[2];
        /// <summary>
        /// Uses the same index as mAmplitude: 0 holds the voltage offset and 1 the current offset.
        /// Both arrays are static, so every Instr instance in the process shares them.
        /// </summary>
        private static decimal[] mOffSetLvL = new decimal[2];
        /// <summary>
        /// These waveform fields are static as well. A value cached by one instance is seen by all
        /// of them, and ChannelSet and PlotGraph read these caches instead of querying the driver.
        /// </summary>
        private static decimal mOutFrequency = 1000m;
        private static decimal mPhaseShift = 0m;
        private static decimal mDutyCycle = 50m;
        private static int mBurstCount = 1;
        private static int mSamplePeriod = 2;
        private static decimal mFrequency = 50500000m;
        private static double mDelay = 1d;


        /// <summary>
        /// Stores the collaborators, then builds the panel and the serializer around this instance.
        /// It clears the error and status text on the shared status object and subscribes the panel
        /// to measurement data. The subscription is removed again in Close.
        /// </summary>
        public Instr(IStatus theMainInstrument, DriverWrapper driver, AgilentIviConfigStore configStore)
        {
            mDriver = driver;
            mStatus = theMainInstrument;
            mConfigStore = configStore;

            // Passing this lets the panel call back into the class. It is created before the
            // measurement logic so that its OnTimeDataEvent handler exists when it is subscribed
            // below.
            mPanel = new InstrPanel(this);

            mXmlSerialization = new XMLSerialization(this, driver);

            // Initialize other variables.
            mStatus.ErrorStatus = false;
            mStatus.InstrumentStatus = "";

            mMeasureControl = new MeasureControlLogic(mDriver, theMainInstrument);
            // Close removes this handler with a new delegate built from the same method. That
            // works because delegate equality compares target and method.
            mMeasureControl.TimeDataEvent += new MeasureControlLogic.TimeDataHandler(mPanel.OnTimeDataEvent);
        }		//public Instr(IStatus theMainInstrument, DriverWrapper driver, AgilentIviConfigStore configStore)


        #region AttributeWrapper_Channel

        /// <summary>
        /// Returns a fresh copy of the dictionary keys on each read, so callers can change the list
        /// without affecting the map.
        /// </summary>
        public List<string> ChannelNamelist
        {
            get
            {
                List<string> lst =
                    new List<string>(ChannelName.Keys);
                return lst;
            }
        }
        /// <summary>
        /// Switching channel changes which driver channel every per-channel getter queries. The
        /// setter therefore raises notifications for all of those properties so bound controls read
        /// the new channel's values.
        /// </summary>
        public string ChannelNameAttr
        {
            get
            {
                return ChannelNameState;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (ChannelNameState != value)
                    {
                        // The driver's TestString1 is written with the label and then read back.
                        // The cached state becomes whatever the read returns, not the value passed
                        // in.
                        mDriver.TestString1 = value;
                        ChannelNameState = mDriver.TestString1;
                    }
                    // Notifications are raised even when the label did not change, so reselecting
                    // the same channel still refreshes every dependent control and the preview.
                    OnPropertyChanged("ChannelNameAttr");
                    OnPropertyChanged("OutputModeAttr");
                    OnPropertyChanged("FunctionNameAttr");
                    OnPropertyChanged("ArbFilePath");
                    // Only the amplitude and offset pair for the cached output mode is notified.
                    // The mode is taken from OutputModeState as it stands at this point.
                    if (CurrentSelectedChannelOutputMode == 1)   ///Current
                    {
                        OnPropertyChanged("CurrentAmplitude");
                        OnPropertyChanged("CurrentOffSetLvL");
                    }
                    else      ///Voltage
                    {
                        OnPropertyChanged("VoltAmplitude");
                        OnPropertyChanged("VoltOffSetLvL");
                    }
                    OnPropertyChanged("OutFrequency");
                    OnPropertyChanged("PhaseShift");
                    OnPropertyChanged("DutyCycle");

                    OnPropertyChanged("PlaybackModeAttr");
                    OnPropertyChanged("BurstCount");
                    OnPropertyChanged("SamplePeriod");

                    mPanel.UpdateWaveformSettingControlUI();
                    PlotGraph(false);
                }
            }
        }		//public String ChannelNameAttr

		
        /// <summary>
        /// Turns a group selection into its first channel. "Channel 1-8" and "Channel 1-16" give 1,
        /// and "Channel 9-16" gives 9. Single channels pass through unchanged, so the result always
        /// falls in 1 to 16 for a known label.
        /// </summary>
        public int CurrentSelectedChannel
        {
            get
            {
                int CurrentSelectedChannelValue = 1;
                // If the label is not a key, TryGetValue sets the out value to 0. That overwrites
                // the initial 1, and a result of 0 would make the ArbFilePath getter index slot
                // -1.
                ChannelName.TryGetValue(ChannelNameState, out CurrentSelectedChannelValue);
                if (CurrentSelectedChannelValue == 17    // Channel 1-8
                 || CurrentSelectedChannelValue == 19)   // Channel 1-16
                {
                    CurrentSelectedChannelValue = 1;
                }
                else if (CurrentSelectedChannelValue == 18)   // Channel 9-16
                {
                    CurrentSelectedChannelValue = 9;
                }
                return CurrentSelectedChannelValue;
            }
        }
        /// <summary>
        /// Returns 0 for a single channel. For a group it returns the driver group number: 1 for
        /// channels 1-8, 2 for 9-16 and 3 for 1-16. ChannelSet and the ArbFilePath setter use it to
        /// choose how many channels to cover.
        /// </summary>
        public int CurrentSelectedGroupChannel
        {
            get
            {
                int CurrentSelectedChannelValue = 1;
                int CurrentSelectedGroupChannelValue = 0;
                ChannelName.TryGetValue(ChannelNameState, out CurrentSelectedChannelValue);
                if (CurrentSelectedChannelValue == 17)
                {
                    CurrentSelectedGroupChannelValue = 1;
                }
                else if (CurrentSelectedChannelValue == 18)
                {
                    CurrentSelectedGroupChannelValue = 2;
                }
                else if (CurrentSelectedChannelValue == 19)
                {
                    CurrentSelectedGroupChannelValue = 3;
                }
                else 
                {
                    CurrentSelectedGroupChannelValue = 0;
                }
                return CurrentSelectedGroupChannelValue;
            }
        }		//public int CurrentSelectedGroupChannel

        public void ChannelPropertyChange()
        {
            OnPropertyChanged("ChannelNameAttr");
        }
        #endregion AttributeWrapper_Channel

        
        #region AttributeWrapper_UnderChannelConfigure

        public List<string> OutputModeTypelist
        {
            get
            {
                List<string> lst =
                    new List<string>(OutputModeType.Keys);
                return lst;
            }
        }
        /// <summary>
        /// Reading this property replaces the cached OutputModeState with the driver's mode for the
        /// selected channel. A mode picked in the combo box but not yet applied is therefore lost
        /// whenever the getter runs again.
        /// </summary>
        public string OutputModeAttr
        {
            get
            {
                int result = mDriver.GetChannelOutputMode(CurrentSelectedChannel);
                List<string> lst = new List<string>(OutputModeType.Keys);
                // Maps the driver's number to a label by its position in the key list. Any value
                // other than 0 or 1 throws ArgumentOutOfRangeException.
                OutputModeState = lst[result];

                return OutputModeState;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (OutputModeState != value)
                    {
                        mDriver.TestString1 = value;
                        OutputModeState = mDriver.TestString1;
                    }
                    OnPropertyChanged("OutputModeAttr");
                    if (CurrentSelectedChannelOutputMode == 1)   ///Current 
                    {
                        OnPropertyChanged("CurrentAmplitude");
                        OnPropertyChanged("CurrentOffSetLvL");
                    }
                    else      ///Voltage
                    {
                        OnPropertyChanged("VoltAmplitude");
                        OnPropertyChanged("VoltOffSetLvL");
                    }
                    PlotGraph(false);
                    // The amplitude and offset entry boxes change their range or units with the
                    // mode, so the panel is told after the new mode is cached.
                    mPanel.UpdateOutputAmplitudeOffsetDecimalEntryBoxUI();
                }
            }
        }		//public string OutputModeAttr

        
        /// <summary>
        /// Gives the cached mode as 0 for voltage or 1 for current. That number also selects the
        /// entry used in mAmplitude and mOffSetLvL. An unknown label yields 0, because TryGetValue
        /// overwrites the initial 1.
        /// </summary>
        public int CurrentSelectedChannelOutputMode
        {
            get
            {
                int CurrentSelectedChannelOutputModeValue = 1;
                OutputModeType.TryGetValue(OutputModeState, out CurrentSelectedChannelOutputModeValue);
                return CurrentSelectedChannelOutputModeValue;
            }
        }		//public int CurrentSelectedChannelOutputMode

        
        public List<string> FunctionNamelist
        {
            get
            {
                List<string> lst =
                    new List<string>(FunctionName.Keys);
                return lst;
            }
        }
        /// <summary>
        /// Like OutputModeAttr, the getter reloads the cached function from the driver for the
        /// selected channel. The first read then forces the function to "DC" and draws the preview.
        /// </summary>
        public string FunctionNameAttr
        {
            get
            {
                int result = mDriver.GetChannelOutputFunction(CurrentSelectedChannel);
                List<string> lst = new List<string>(FunctionName.Keys);
                FunctionNameState = lst[result];

                // Runs once per instance. After the forcing setter runs, the getter returns
                // FunctionNameState as the setter left it, not the value just read from the
                // driver.
                if (OnFunctionNamestartInitializeFlag)
                {
                    OnFunctionNamestartInitializeFlag = false;
                    FunctionNameAttr = "DC";
                    PlotGraph(false);
                }

                return FunctionNameState;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (FunctionNameState != value)
                    {
                        mDriver.TestString1 = value;
                        FunctionNameState = mDriver.TestString1;
                    }
                    OnPropertyChanged("FunctionNameAttr");
                    // Standard shapes use amplitude and offset, while the arbitrary shape uses
                    // playback mode, burst count and sample period. Only the group that applies to
                    // the chosen function is notified.
                    if (CurrentSelectedChannelOutputFunction != 4)   ///Other Waveform not ARB
                    {
                        if (CurrentSelectedChannelOutputMode == 1)   ///Current  
                        {
                            OnPropertyChanged("CurrentAmplitude");
                            OnPropertyChanged("CurrentOffSetLvL");
                        }
                        else      ///Voltage
                        {
                            OnPropertyChanged("VoltAmplitude");
                            OnPropertyChanged("VoltOffSetLvL");
                        }
                    }
                    else    //ARB
                    {
                        OnPropertyChanged("PlaybackModeAttr");
                        OnPropertyChanged("BurstCount");
                        OnPropertyChanged("SamplePeriod");
                    }
                    PlotGraph(false);
                    mPanel.UpdateWaveformSettingControlUI();
                }
            }
        }		//public string FunctionNameAttr

        
        /// <summary>
        /// Returns 0 to 4 for the known labels. An unknown label yields 0, which makes PlotGraph
        /// draw DC.
        /// </summary>
        public int CurrentSelectedChannelOutputFunction
        {
            get
            {
                int CurrentSelectedChannelOutputFunctionValue = 1;
                FunctionName.TryGetValue(FunctionNameState, out CurrentSelectedChannelOutputFunctionValue);
                return CurrentSelectedChannelOutputFunctionValue;
            }
        }		//public int CurrentSelectedChannelOutputFunction


        /// <summary>
        /// For a group selection, both getter and setter work on the slot of the group's first
        /// channel. For "Channel 9-16" that is mArbFilePath[8].
        /// </summary>
        public String ArbFilePath
        {
            get
            {
                return mArbFilePath[CurrentSelectedChannel - 1];
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    // This is the number of consecutive channels that get the path. For "Channel
                    // 9-16", endChannel is 9 and the count is 8, so slots 8 to 15 (channels 9 to
                    // 16) are written.
                    int resultValue = 1;
                    int endChannel = CurrentSelectedChannel;
                    switch (CurrentSelectedGroupChannel)
                    {
                        case 0: resultValue = 1; break; // Single Channel
                        case 1: resultValue = 8; break; // Group1 channel 1~8
                        case 2: resultValue = 8; break; // Group2 channel 9~16
                        case 3: resultValue = 16; break; // Group1-2 channel 1~16
                        default: resultValue = 1; break;
                    }
                    // After handling channel number, then loading Arb data.
                    if (ReadingDataFromFile(value) == 0)
                    {
                        // Successfully loading Arb data, then recall Arb setting.
                        for (int i = 0; i < resultValue; i++)
                        {
                            // Paths are stored only after the file has parsed into at least one
                            // sample. A file that cannot be read leaves every slot unchanged.
                            mArbFilePath[((endChannel + i) - 1)] = value;
                        }
                        OnPropertyChanged("ArbFilePath");
                        PlotGraph(false);
                    }
                    else
                    {
                        // Restore UI back to previous selection.
                        Application.Current.Dispatcher.BeginInvoke((Action)delegate()
                        {
                            // Queued on the dispatcher so the control re-reads the old path after
                            // the current binding update has finished. This puts the combo box or
                            // text box back to the previous file.
                            OnPropertyChanged("ArbFilePath");
                        });
                    }
                }
            }
        }		//public string ArbFilePath


        /// <summary>
        /// Returns 0 on success and 1 on failure, and fills ArbData with one double per line. Only
        /// the text before the first comma of each line counts. Reading stops at the first line
        /// whose leading field does not parse, so a header line yields no data. Any exception,
        /// including the one thrown for an empty result, is reported through ErrorReporter instead
        /// of being rethrown. Example: the lines "0.5,x", "1.0", "end", "2" give [0.5, 1.0].
        /// </summary>
        public int ReadingDataFromFile(string FilePath)
        {
            int resultValue = 0;
            // A new list is made before opening the file, so a failed read leaves ArbData empty
            // instead of keeping older samples.
            ArbData = new List<double>();
            FileStream fs = null;
            StreamReader sr = null;
            try
            {
                 fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                 sr = new StreamReader(fs);
                while (sr.EndOfStream == false)
                {
                    string[] str = sr.ReadLine().Split(',');
                    double d = 0;
                    // A line with no comma is parsed whole, and an empty line fails to parse, so a
                    // blank line ends the data.
                    if (!double.TryParse(str[0], out d))
                    {
                        break;
                    }
                    ArbData.Add(d);
                }
                sr.Close();
                fs.Close();
                // if Data is invalid, count equal 0.
                if (ArbData.Count < 1)
                {
                    // Thrown into the catch block below so that an empty or fully unparsable file
                    // takes the same reporting path and returns 1, just like an I/O error.
                    string message = "It seem like empty data or unrecognized data format. ";
                    throw new Exception(message);
                }
                return resultValue;
            }
            catch (Exception e) 
            {
                resultValue = 1;
                string message = "Error in reading file. " + e.Message;
                ErrorReporter.ReportError(message, e);
            }
            return resultValue;
        }

        #endregion AttributeWrapper_UnderChannelConfigure


        #region AttributeWrapper_WaveformSetting
        //******** Volt Amplitude
        public decimal VoltAmplitude
        {
            get
            {
                // The getter queries the driver for the selected channel and overwrites the cached
                // value. The voltage and current properties call the same driver method and differ
                // only in which cache entry (0 or 1) they fill.
                double nquery = mDriver.GetChannelOutputAmplitude(CurrentSelectedChannel);
                mAmplitude[0] = (decimal)nquery;

                return mAmplitude[0];
            }
            set
            {
                // The setter only caches the value and redraws the preview. The value reaches the
                // hardware when ChannelSet sends the cached amplitude for the current mode.
                if (mAmplitude[0] != value)
                {
                    mDriver.TestString1 = value.ToString();
                    string unused = mDriver.TestString1;
                    mAmplitude[0] = value;
                }
                OnPropertyChanged("VoltAmplitude");
                PlotGraph(false);
            }
        }

        //******** Current Amplitude
        public decimal CurrentAmplitude
        {
            get
            {
                // Fills mAmplitude[1], the entry that ChannelSet and PlotGraph read when the
                // output mode is current.
                double nquery = mDriver.GetChannelOutputAmplitude(CurrentSelectedChannel);
                mAmplitude[1] = (decimal)nquery;
                return mAmplitude[1];
            }
            set
            {
                if (mAmplitude[1] != value)
                {
                    mDriver.TestString1 = value.ToString();
                    string unused = mDriver.TestString1;
                    mAmplitude[1] = value;
                }
                OnPropertyChanged("CurrentAmplitude");
                PlotGraph(false);
            }
        }

        //******** Volt OffSetLvL
        public decimal VoltOffSetLvL
        {
            get
            {
                // Offset follows the same pattern as amplitude. Index 0 is filled from the driver
                // for voltage, and the shared static cache is what ChannelSet sends.
                double nquery = mDriver.GetChannelOutputOffsetLvl(CurrentSelectedChannel);
                mOffSetLvL[0] = (decimal)nquery;
                return mOffSetLvL[0];
            }
            set
            {
                if (mOffSetLvL[0] != value)
                {
                    mDriver.TestString1 = value.ToString();
                    string unused = mDriver.TestString1;
                    mOffSetLvL[0] = value;
                }
                OnPropertyChanged("VoltOffSetLvL");
                PlotGraph(false);
            }
        }

        //******** Current OffSetLvL
        public decimal CurrentOffSetLvL
        {
            get
            {
                // Fills mOffSetLvL[1], the current-mode offset used by ChannelSet and PlotGraph
                // when the mode is 1.
                double nquery = mDriver.GetChannelOutputOffsetLvl(CurrentSelectedChannel);
                mOffSetLvL[1] = (decimal)nquery;
                return mOffSetLvL[1];
            }
            set
            {
                if (mOffSetLvL[1] != value)
                {
                    mDriver.TestString1 = value.ToString();
                    string unused = mDriver.TestString1;
                    mOffSetLvL[1] = value;
                }
                OnPropertyChanged("CurrentOffSetLvL");
                PlotGraph(false);
            }
        }
        /// <summary>
        /// Stored in the static mOutFrequency. PlotGraph uses it to work out points per cycle when
        /// it queries the sample period, and ChannelSet sends it as a double.
        /// </summary>
        public decimal OutFrequency
        {
            get
            {
                double nquery = mDriver.GetChannelOutputFrequency(CurrentSelectedChannel);
                mOutFrequency = (decimal)nquery;
                return mOutFrequency;
            }
            set
            {
                if (mOutFrequency != value)
                {
                    mDriver.TestString1 = value.ToString();
                    string unused = mDriver.TestString1;
                    mOutFrequency = value;
                }
                OnPropertyChanged("OutFrequency");
                PlotGraph(false);
            }
        }
        /// <summary>
        /// The value is in degrees. PlotGraph divides it by 360 to shift the preview as a fraction
        /// of one cycle.
        /// </summary>
        public decimal PhaseShift
        {
            get
            {
                double nquery = mDriver.GetChannelOutputPhaseShift(CurrentSelectedChannel);
                mPhaseShift = (decimal)nquery;
                return mPhaseShift;
            }
            set
            {       
                if (mPhaseShift != value)
                {
                    mDriver.TestString1 = value.ToString();
                    string unused = mDriver.TestString1;
                    mPhaseShift = value;
                }
                OnPropertyChanged("PhaseShift");
                PlotGraph(false);
            }
        }
        /// <summary>
        /// The value is a percentage of the period. PlotGraph uses it only for the square wave, to
        /// set how many points are high.
        /// </summary>
        public decimal DutyCycle
        {
            get
            {
                double nquery = mDriver.GetChannelOutputDutyCycle(CurrentSelectedChannel);
                mDutyCycle = (decimal)nquery;
                return mDutyCycle;
            }
            set
            {
                if (mDutyCycle != value)
                {
                    mDriver.TestString1 = value.ToString();
                    string unused = mDriver.TestString1;
                    mDutyCycle = value;
                }
                OnPropertyChanged("DutyCycle");
                PlotGraph(false);
            }
        }
        #endregion AttributeWrapper_WaveformSetting


        #region AttributeWrapper_ArbConfigSetting

        public List<string> PlaybackModelist
        {
            get
            {
                List<string> lst =
                    new List<string>(PlaybackModeType.Keys);
                return lst;
            }
        }
        /// <summary>
        /// The getter reloads the playback mode from the driver for the selected channel and maps
        /// it by key position, so any value other than 0 or 1 throws.
        /// </summary>
        public string PlaybackModeAttr
        {
            get
            {
                int result = mDriver.GetChannelPlayBackMode(CurrentSelectedChannel);
                List<string> lst = new List<string>(PlaybackModeType.Keys);
                PlaybackModeState = lst[result];

                return PlaybackModeState;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (PlaybackModeState != value)
                    {
                        mDriver.TestString1 = value;
                        PlaybackModeState = mDriver.TestString1;
                    }
                    OnPropertyChanged("PlaybackModeAttr");
                    // The burst count entry box depends on the playback mode, so the panel is told
                    // after every set, even when the mode did not change.
                    mPanel.UpdateOutputBurstCountDecimalEntryBoxUI();
                }
            }
        }		//public string PlaybackModeAttr


        /// <summary>
        /// Returns 0 for "Continuous" or 1 for "Burst". ChannelSet passes it straight to
        /// ConfigureArbWaveform. An unknown label yields 0.
        /// </summary>
        public int CurrentSelectedChannelOutputPlaybackMode
        {
            get
            {
                int CurrentSelectedChannelOutputPlaybackModeValue = 1;
                PlaybackModeType.TryGetValue(PlaybackModeState, out CurrentSelectedChannelOutputPlaybackModeValue);
                return CurrentSelectedChannelOutputPlaybackModeValue;
            }
        }		//public int CurrentSelectedChannelOutputPlaybackMode


        /// <summary>
        /// The getter refreshes the static mBurstCount from the driver. ChannelSet sends the cached
        /// mBurstCount, not a fresh query.
        /// </summary>
        public int BurstCount
        {
            get
            {
                int nquery = mDriver.GetChannelOutputBurstCount(CurrentSelectedChannel);
                mBurstCount = nquery;
                return mBurstCount;
            }
            set
            {
                if (mBurstCount != value)
                {
                    mDriver.TestString1 = value.ToString();
                    string unused = mDriver.TestString1;
                    mBurstCount = value;
                }
                OnPropertyChanged("BurstCount");
                PlotGraph(false);
            }
        }
        /// <summary>
        /// PlotGraph reads this property, which queries the driver, when it computes points per
        /// cycle. It treats the value as microseconds: a period of 2 gives a rate of 500000 samples
        /// per second.
        /// </summary>
        public int SamplePeriod
        {
            get
            {
                int nquery = mDriver.GetChannelOutputSamplingPeriod(CurrentSelectedChannel);
                mSamplePeriod = nquery;
                return mSamplePeriod;
            }
            set
            {
                if (mSamplePeriod != value)
                {
                    mDriver.TestString1 = value.ToString();
                    string unused = mDriver.TestString1;
                    mSamplePeriod = value;
                }
                OnPropertyChanged("SamplePeriod");
                PlotGraph(false);
            }
        }

        #endregion AttributeWrapper_ArbConfigSetting


        #region Button_Channel_Command

        private RelayCommand _ButtonChannelSet_ClickCommand;
        /// <summary>
        /// The RelayCommand is created on first access and reused afterwards, so the same instance
        /// is returned to every binding.
        /// </summary>
        public ICommand ButtonChannelSet_ClickCommand
        {
            get
            {
                if (_ButtonChannelSet_ClickCommand == null)
                {
                    _ButtonChannelSet_ClickCommand = new RelayCommand(ChannelSet);
                }
                return _ButtonChannelSet_ClickCommand;
            }
        }
        /// <summary>
        /// Sends the cached settings of the selected channel or group to the driver. For an
        /// arbitrary waveform, the file is parsed again and the samples are written to each covered
        /// channel one at a time. For a standard waveform, a single driver call covers either one
        /// channel or a whole group. The preview is then redrawn.
        /// </summary>
        private void ChannelSet()
        {
            int resultValue = 1;
            // For a group this is the first channel. The loop below adds 0 to 7, or 0 to 15, to
            // it.
            int endChannel = CurrentSelectedChannel;
            switch (CurrentSelectedGroupChannel)
            {
                case 0: resultValue = 1; break; // Single channel
                case 1: resultValue = 8; break; // Group1 channel 1~8
                case 2: resultValue = 8; break; // Group2 channel 9~16
                case 3: resultValue = 16; break; // Group1-2 channel 1~16
                default: resultValue = 1; break;
            }
            // Successfully loading Arb data, then recall Arb setting.
            if (CurrentSelectedChannelOutputFunction == 4)   // Arbitrary
            {
                // ArbFilePath gives the path stored for the first channel of the group. If the
                // file cannot be read, no channel is configured and only the preview is redrawn.
                if (ReadingDataFromFile(ArbFilePath) == 0) 
                {
                    for (int i = 0; i < resultValue; i++)
                    {
                        // The mode is set before the samples are loaded, and the same cached
                        // playback mode, burst count and sample period go to every channel in the
                        // range.
                        mDriver.SetChannelOutputMode(endChannel + i, CurrentSelectedChannelOutputMode);
                        mDriver.ConfigureArbWaveform(endChannel + i, ArbData.ToArray(),
                                                    CurrentSelectedChannelOutputPlaybackMode,
                                                    mBurstCount,
                                                    mSamplePeriod);
                    }
                }
            }
            else
            {
                // A group value of 0 means a single channel, addressed by number. Otherwise the
                // group number 1, 2 or 3 is passed to the driver's group call.
                if (CurrentSelectedGroupChannel == 0)
                {
                    // mAmplitude and mOffSetLvL are indexed by the output mode, so the voltage or
                    // current entry is sent to match the mode being set.
                    mDriver.ConfigureStdWaveform(endChannel, CurrentSelectedChannelOutputMode,
                                                    CurrentSelectedChannelOutputFunction,
                                                    (double)mAmplitude[CurrentSelectedChannelOutputMode],
                                                    (double)mOffSetLvL[CurrentSelectedChannelOutputMode],
                                                    (double)mPhaseShift,
                                                    (double)mOutFrequency,
                                                    (double)mDutyCycle);
                }
                else
                {
                    mDriver.GroupConfigureStdWaveform(CurrentSelectedGroupChannel, CurrentSelectedChannelOutputMode,
                                                    CurrentSelectedChannelOutputFunction,
                                                    (double)mAmplitude[CurrentSelectedChannelOutputMode],
                                                    (double)mOffSetLvL[CurrentSelectedChannelOutputMode],
                                                    (double)mPhaseShift,
                                                    (double)mOutFrequency,
                                                    (double)mDutyCycle);
                }
            }

            // Outside simulation the preview asks the driver for the sample period to size one
            // cycle. In simulation mode it uses the fixed 1500-point cycle.
            if (mDriver.SimulationMode)
            {
                PlotGraph(false);
            }
            else
            {
                // Fetch Sampling Period when open channel set.
                PlotGraph(true);
            }
        }

        #endregion Button_Channel_Command


        #region AttributeWrapper_RefClk

        public List<string> RefClkList
        {
            get
            {
                List<string> lst =
                    new List<string>(RefClkType.Keys);
                return lst;
            }
        }
        /// <summary>
        /// The getter reads RefClockSource from the driver and maps it to a label by key position.
        /// A source number of 4 or more throws ArgumentOutOfRangeException.
        /// </summary>
        public string RefClkAttr
        {
            get
            {
                int result = mDriver.RefClockSource;
                List<string> lst = new List<string>(RefClkType.Keys);
                RefClckState = lst[result];

                return RefClckState;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (RefClckState != value)
                    {
                        // Queued so that a second change notification arrives after the current
                        // binding update finishes. The control then re-reads the driver's actual
                        // source, in addition to the immediate notification raised below.
                        Application.Current.Dispatcher.BeginInvoke((Action)delegate()
                        {
                            RefclkOnPropertyChange();
                        });
                        int typevalue = 0;
                        // An unrecognised label leaves typevalue at 0, the internal clock.
                        RefClkType.TryGetValue(value, out typevalue);
                        mDriver.RefClockSource = typevalue;
                        RefClckState = value;
                    }
                    // Raised even when the label is unchanged, so the control always re-reads the
                    // source from the driver.
                    RefclkOnPropertyChange();
                }
            }
        }		
        public void RefclkOnPropertyChange()
        {
            OnPropertyChanged("RefClkAttr");
        }

        #endregion AttributeWrapper_RefClk, Refclk_Command


        #region AttributeWrapper_TrigEventConfig

        public List<string> TriggerEventList
        {
            get
            {
                List<string> lst =
                    new List<string>(TriggerEventType.Keys);
                return lst;
            }
        }
        /// <summary>
        /// Besides mapping the driver's mode number to a label by key position, the getter tells
        /// the panel which trigger type is active. On the first read it also runs the setter, which
        /// refreshes the trigger controls.
        /// </summary>
        public string TriggerEventAttr
        {
            get
            {
                int result = mDriver.GetModuleTriggerorEventMode;
                List<string> lst = new List<string>(TriggerEventType.Keys);
                TriggerEventState = lst[result];

                // The panel receives the raw driver number (0 to 5), the same values
                // ConfigureTriggerEvent assigns.
                mPanel.TrigEventTypeSetEnabled = result;

                if (OnTriggerEventInitializeFlag)
                {
                    OnTriggerEventInitializeFlag = false;
                    // The state already holds this label, so the setter skips the driver write. It
                    // is called only for its panel updates and notification.
                    TriggerEventAttr = TriggerEventState;
                }

                return TriggerEventState;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (TriggerEventState != value)
                    {
                        mDriver.TestString1 = value;
                        TriggerEventState = mDriver.TestString1;
                    }
                    // The panel updates use the label that was passed in, not the value read back
                    // from TestString1.
                    mPanel.UpdateTriggerEventTypeControlUI(value);
                    mPanel.UpdateTriggerEventParameterValue();
                    OnPropertyChanged("TriggerEventAttr");
                }
            }
        }
        public int GetHardwareTriggerEventMode
        {
            get
            {
                return mDriver.GetModuleTriggerorEventMode;
            }
        }
        public void TriggerEventPropertyChange()
        {
            OnPropertyChanged("TriggerEventAttr");
        }


        public List<string> TriggerEdgeList
        {
            get
            {
                List<string> lst =
                    new List<string>(TriggerEdgeType.Keys);
                return lst;
            }
        }
        /// <summary>
        /// Unlike the other selectors, this getter returns only the cached label and never reads
        /// the driver. The driver slope is set from the combo box index inside
        /// ConfigureTriggerEvent.
        /// </summary>
        public string TriggerEdgeAttr
        {
            get
            {
                return TriggerEdgeState;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (TriggerEdgeState != value)
                    {
                        mDriver.TestString1 = value;
                        TriggerEdgeState = mDriver.TestString1;
                        // A changed edge needs to be applied with the trigger Set button, so the
                        // button is enabled only when the label actually changes.
                        mPanel.EnableTrigEventSetButton(true);
                    }
                    OnPropertyChanged("TriggerEdgeAttr");
                }
            }
        }		//public string TriggerEdgeAttr
        #endregion AttributeWrapper_TrigEventConfig


        #region ButtonCommand_TriggerEventInterStarNumber

        private RelayCommand _ButtonTriggerEventSet_ClickCommand;
        public ICommand ButtonTriggerEventSet_ClickCommand
        {
            get
            {
                if (_ButtonTriggerEventSet_ClickCommand == null)
                {
                    _ButtonTriggerEventSet_ClickCommand = new RelayCommand(ConfigureTriggerEvent);
                }
                return _ButtonTriggerEventSet_ClickCommand;
            }
        }

        /// <summary>
        /// Returns 0 to 5 for the cached label, or 0 if the label is unknown. OutputSet uses it to
        /// decide whether to send a software trigger.
        /// </summary>
        public int CurrentSelectedTriggerEventType
        {
            get
            {
                int CurrentSelectedTriggerEventTypeValue = 0;
                TriggerEventType.TryGetValue(TriggerEventState, out CurrentSelectedTriggerEventTypeValue);
                return CurrentSelectedTriggerEventTypeValue;
            }
        }

        /// <summary>
        /// Sends the selected trigger or event routing to the driver, using labels that must match
        /// the TriggerEventType keys exactly. Each case also records the chosen type on the panel.
        /// The three panel updates at the end run for every case.
        /// </summary>
        private void ConfigureTriggerEvent()
        {
            switch (TriggerEventState)
            {
                case ("Immediate"):
                    //Immediate trigger event. Module is triggered immediately by the software (GPIB) 
                    mDriver.TriggerSource = "Software";
                    mPanel.TrigEventTypeSetEnabled = 0;
                    break;
                case ("Immediate + External Hardware Output"):
                    //Sends software trigger that produces a TTL pulse on a rear panel EXT Out connector.
                    mDriver.EventDestination = "EXT";
                    mPanel.TrigEventTypeSetEnabled = 1;
                    break;
                case ("Immediate + PXI Bus Output Pulse"):
                    //Sends an immediate software trigger to the instrument with the PXI line destination.
                    string destPXI = "";
                    for (int i = 0; i < 8; i++)
                    {
                        if (mPanel.RBEventPIXDestArray[i].IsChecked == true)
                        {
                            // The break stops the loop at the first match, so at most one PXI line
                            // is used as the destination.
                            destPXI = "PXI" + i;
                            break;
                        }
                    }
                    mDriver.EventDestination = destPXI;
                    mPanel.TrigEventTypeSetEnabled = 2;
                    break;
                case ("External Hardware Input"):
                    //Sends a device trigger from the instrument with rear panel Trig In connector as the source.                
                    mDriver.TriggerSource = "EXT";
                    mDriver.TriggerSlope = mPanel.TrigEventPanel.CBTriggerEdge.SelectedIndex;
                    mPanel.TrigEventTypeSetEnabled = 3;
                    break;
                case ("PXI Bus Input Pulse"):
                    //Sends a device trigger from the instrument with PXI line 0 to 7 as the source.                
                    string srcPXITrigger = "";
                    bool plus = false;
                    for (int i = 0; i < 8; i++)
                    {
                        if (mPanel.CheckBTriggerPXIArray[i].IsChecked == true)
                        {
                            if (plus == true)
                            {
                                srcPXITrigger = srcPXITrigger + "+";
                            }
                            srcPXITrigger = srcPXITrigger + "PXI" + i;
                            plus = true;
                        }
                    }
                    // The slope is set after the source, using the edge combo box index (0
                    // positive, 1 negative). That matches the order of TriggerEdgeType.
                    mDriver.TriggerSource = srcPXITrigger;
                    mDriver.TriggerSlope = mPanel.TrigEventPanel.CBTriggerEdge.SelectedIndex;
                    mPanel.TrigEventTypeSetEnabled = 4;
                    break;
                case ("PXI Star Trigger Input Pulse"):
                    //Sends a device trigger from the instrument with the PXI Star trigger line as the source.              
                    mDriver.TriggerSource = "PXI Star";
                    mDriver.TriggerSlope = mPanel.TrigEventPanel.CBTriggerEdge.SelectedIndex;
                    mPanel.TrigEventTypeSetEnabled = 5;
                    break;
                // Any label not listed falls back to software triggering and puts the trigger-type
                // combo box back to its first entry.
                default:
                    mPanel.TrigEventPanel.CBTriggerType.SelectedIndex = 0;
                    mDriver.TriggerSource = "Software";
                    mPanel.TrigEventTypeSetEnabled = 0;
                    break;
            }
            mPanel.UpdateTrigEventSetButton();
            mPanel.UpdateOutputSetButtonUI();
            mPanel.UpdateOutRelay();
        }		//private void ConfigureTriggerEvent()
        public string EventDestination
        {
            get
            {
                return mDriver.EventDestination;
            }
        }
        public string TriggerSource
        {
            get
            {
                return mDriver.TriggerSource;
            }
        }
        public int TriggerSlope
        {
            get
            {
                return mDriver.TriggerSlope;
            }
        }

        #endregion ButtonCommand_TriggerEventInterStarNumber


        #region ButtonCommand_ChannelOutput_ChannelOutputSetUp

        public bool OutputEnabled(int Channel)
        {
            return mDriver.OutputEnabled(Channel);
        }

        private ICommand _OnOffSwitch_OnClick;
        public ICommand OnOffSwitch_OnClick
        {
            get
            {
                if (_OnOffSwitch_OnClick == null)
                {
                    _OnOffSwitch_OnClick = new RelayCommandEx(OutputRelayEnableDisable);
                }
                return _OnOffSwitch_OnClick;
            }
        }
        /// <summary>
        /// Handles both single-channel and group relay switches. The command parameter must be an
        /// OnOffswitch: any other object makes the cast yield null and the next line throws. A null
        /// checked state makes .Value throw.
        /// </summary>
        private void OutputRelayEnableDisable(object DefinedChannel)
        {
            OnOffswitch _OnOffswitch = DefinedChannel as OnOffswitch;
            int outputChannel = _OnOffswitch.OutputChannel;
            bool outputStatus = _OnOffswitch.OnOffCheck.IsChecked.Value;
            // The group numbers 17, 18 and 19 match the ChannelName group values. They become
            // driver groups 1 to 3 and zero-based panel group indexes 0 to 2, and both the single
            // and the group check boxes are synchronised.
            if (outputChannel == 17)  // Group 1
            {
                mDriver.GroupOutputEnable(1, outputStatus);
                mPanel.UpdateSingleOutRelayCheckBoxByGroupRelay(0, outputStatus);
                mPanel.UpdateGroupOutRelayCheckBoxByGroupRelay(0, outputStatus);
            }
            else if (outputChannel == 18) // Group 2
            {
                mDriver.GroupOutputEnable(2, outputStatus);
                mPanel.UpdateSingleOutRelayCheckBoxByGroupRelay(1, outputStatus);
                mPanel.UpdateGroupOutRelayCheckBoxByGroupRelay(1, outputStatus);
            }
            else if (outputChannel == 19) // Group 3
            {
                mDriver.GroupOutputEnable(3, outputStatus);
                mPanel.UpdateSingleOutRelayCheckBoxByGroupRelay(2, outputStatus);
                mPanel.UpdateGroupOutRelayCheckBoxByGroupRelay(2, outputStatus);
            }
            else
            {
                // For a single channel, only the matching group check box is refreshed from the
                // new relay state.
                mDriver.OutputEnable(outputChannel, outputStatus);
                mPanel.UpdateGroupOutRelayCheckBoxBySingleRelay(outputChannel, outputStatus);
            }
        }

        #endregion ButtonCommnad_ChannelOutput_ChannelOutputSetUp


        #region ButtonCommand_OutPut_Command

        private RelayCommand _ButtonOutputSet_ClickCommand;
        public ICommand ButtonOutputSet_ClickCommand
        {
            get
            {
                if (_ButtonOutputSet_ClickCommand == null)
                {
                    _ButtonOutputSet_ClickCommand = new RelayCommand(OutputSet);
                }
                return _ButtonOutputSet_ClickCommand;
            }
        }
        /// <summary>
        /// Starts output according to the cached trigger type. Types 3 to 5 wait for an external,
        /// PXI or star trigger, so the driver is only armed. Types 0 to 2, or an unknown label, are
        /// armed and then triggered by software.
        /// </summary>
        private void OutputSet()
        {
            // Hardware trigger sources only need to be armed.
            if (CurrentSelectedTriggerEventType > 2
             && CurrentSelectedTriggerEventType < 6)
            {
                // Arming is the first step in both branches. Only the software-trigger branch adds
                // a second call.
                mDriver.TriggerIniate();
            }
            else
            {
                // Two step setting : 1) initiate 2)send software trigger
                // Step 1)
                mDriver.TriggerIniate();
                // Step 2)
                mDriver.SendSoftwareTrigger();
            }
        }

        #endregion ButtonCommand_OutPut_Command


        #region AttributeWrapper_Reset_Command

        private RelayCommand _ButtonReset_ClickCommand;
        public ICommand ButtonReset_ClickCommand
        {
            get
            {
                if (_ButtonReset_ClickCommand == null)
                {
                    _ButtonReset_ClickCommand = new RelayCommand(DoReset);
                }
                return _ButtonReset_ClickCommand;
            }
        }
        /// <summary>
        /// The panel is refreshed after the driver reset so that bound controls re-read the reset
        /// values.
        /// </summary>
        private void DoReset()
        {
            mDriver.Reset();
            mPanel.DoRefresh();
        }
        #endregion AttributeWrapper_Reset_Command


        /// <summary>
        /// Builds the preview samples for the selected function from the static caches and sends
        /// them to the panel graph. With nQuerySamplingPeriod set, one cycle gets
        /// (1/(SamplePeriod×1e-6))/frequency points: a period of 2 and 1000 Hz gives 500 points.
        /// Otherwise a cycle gets 1500 points. Amplitude is treated as peak-to-peak, so 2 V with a
        /// 0 V offset swings from -1 to +1.
        /// </summary>
        public void PlotGraph(bool nQuerySamplingPeriod)
        {
            // If no case fills the array, because of an unknown function or a missing or
            // unreadable arbitrary file, the graph receives this single zero sample.
            float[] points = new float[1];
            switch (CurrentSelectedChannelOutputFunction)
            {
                case 0: // DC
                    Array.Resize(ref points, 500);
                    for (int i = 0; i < 500; ++i)
                    {
                        // A DC preview is a flat line at the amplitude value. The offset is not
                        // used here.
                        points[i] = (float)mAmplitude[CurrentSelectedChannelOutputMode];
                    }
                    mPanel.GraphViewPanel.AutoScaleXAxis((double)mAmplitude[CurrentSelectedChannelOutputMode]);
                    break;
                case 1: // Sine
                    {
                        int numberOfPoints;
                        if (nQuerySamplingPeriod)
                        {
                            // The sample period is read through the property, which queries the
                            // driver and updates the cached value.
                            double sampleRate = (1 / (double)SamplePeriod) / (1e-06);
                            // fundamental frequency * N = sample rate
                            numberOfPoints = (int)(sampleRate / (double)mOutFrequency);
                        }
                        else
                        {
                            numberOfPoints = 1500;
                        }

                        float amplitude = (float)mAmplitude[CurrentSelectedChannelOutputMode] / 2.0f;
                        float offset = (float)mOffSetLvL[CurrentSelectedChannelOutputMode];

                        Array.Resize(ref points, numberOfPoints);
                        for (int i = 0; i < numberOfPoints; ++i)
                        {
                            // The phase is added as a fraction of a cycle: 90 degrees shifts by a
                            // quarter, so point 0 starts at the peak.
                            float delta = (float)Math.Sin(2 * Math.PI * (((double)i / (double)numberOfPoints) + ((double)mPhaseShift / 360)));
                            points[i] = offset + amplitude * delta;
                        }
                        mPanel.GraphViewPanel.AutoScaleXAxis((double)offset + (double)amplitude); 
                    }
                    break;

                case 2: // Square
                    {
                        int numberOfPoints;
                        if (nQuerySamplingPeriod)
                        {
                            double sampleRate = (1 / (double)SamplePeriod) / (1e-06);
                            // fundamental frequency * N = sample rate
                            numberOfPoints = (int)(sampleRate / (double)mOutFrequency);
                        }
                        else
                        {
                            numberOfPoints = 1500;
                        }

                        // phase shift 
                        int startPoint = -(int)((double)mPhaseShift / 360 * numberOfPoints);
                        // The start index wraps into 0 to numberOfPoints-1. For phase 90 and 1500
                        // points, the raw value -375 becomes 1125, so the high run covers 1125 to
                        // 1499 and then 0 to 374.
                        if (startPoint < 0)
                        {
                            startPoint = numberOfPoints + startPoint;
                        }
                        if (startPoint > numberOfPoints)
                        {
                            startPoint -= numberOfPoints;
                        }
                        if (startPoint == numberOfPoints)
                        {
                            startPoint = 0;
                        }
                        int start = startPoint;

                        // At 50 percent duty and 1500 points, 750 points are high and the
                        // remaining 750 are low. The write index wraps so the two runs fill every
                        // slot once.
                        int upperPoints = (int)(numberOfPoints * mDutyCycle / 100);

                        float amplitude = (float)mAmplitude[CurrentSelectedChannelOutputMode] / 2.0f;
                        float offset = (float)mOffSetLvL[CurrentSelectedChannelOutputMode];

                        Array.Resize(ref points, numberOfPoints);
                        for (int i = 0; i < upperPoints; ++i)
                        {
                            points[start] = offset + amplitude;
                            if (++start >= numberOfPoints) start = 0;
                        }
                        for (int i = 0; i < (numberOfPoints - upperPoints); ++i)
                        {
                            points[start] = offset - amplitude;
                            if (++start >= numberOfPoints) start = 0;
                        }
                        mPanel.GraphViewPanel.AutoScaleXAxis((double)offset + (double)amplitude); 
                    }
                    break;

                case 3: // Triangle
                    {
                        int numberOfPoints;
                        if (nQuerySamplingPeriod)
                        {
                            double sampleRate = (1 / (double)SamplePeriod) / (1e-06);
                            // fundamental frequency * N = sample rate
                            numberOfPoints = (int)(sampleRate / (double)mOutFrequency);
                        }
                        else
                        {
                            numberOfPoints = 1500;
                        }

                        // phase shift 
                        int startPoint = (int)((270 - (double)mPhaseShift) / 360 * numberOfPoints);
                        // The 270 degree base places the trough at the start index. With phase 0
                        // and 1500 points, the trough sits at 1125, so point 0 falls just after
                        // the midpoint of the rising ramp, like a sine at zero phase.
                        if (startPoint < 0)
                        {
                            startPoint = numberOfPoints + startPoint;
                        }
                        if (startPoint > numberOfPoints)
                        {
                            startPoint -= numberOfPoints;
                        }
                        if (startPoint == numberOfPoints)
                        {
                            startPoint = 0;
                        }
                        int start = startPoint;

                        // Two points are kept for the peak and the trough. For 1500 points, each
                        // ramp gets 749 points: 749 + 1 + 749 + 1 = 1500.
                        int upperPoints = (numberOfPoints - 2) / 2;
                        int lowerPoints = (numberOfPoints - 2) - upperPoints;

                        float amplitude = (float)mAmplitude[CurrentSelectedChannelOutputMode] / 2.0f;
                        float offset = (float)mOffSetLvL[CurrentSelectedChannelOutputMode];

                        Array.Resize(ref points, numberOfPoints);
                        // Each rising step adds amplitude×2/(upperPoints+1). The last ramp point
                        // ends one step below the peak, which is written next.
                        for (int i = 0; i < upperPoints; ++i)
                        {
                            points[start] = offset - amplitude + (i + 1) * amplitude * 2 / (upperPoints + 1);
                            if (++start >= numberOfPoints) start = 0;
                        }
                        points[start] = offset + amplitude;
                        if (++start >= numberOfPoints) start = 0;
                        for (int i = 0; i < lowerPoints; ++i)
                        {
                            points[start] = offset + amplitude - (i + 1) * amplitude * 2 / (lowerPoints + 1);
                            if (++start >= numberOfPoints) start = 0;
                        }
                        // The trough is written at the last index without advancing, which closes
                        // the cycle just before the start index.
                        points[start] = offset - amplitude;
                        mPanel.GraphViewPanel.AutoScaleXAxis((double)offset + (double)amplitude); 
                    }
                    break;

                case 4: // Arbitrary
                    // The file is parsed again on every redraw, which also replaces ArbData with
                    // its contents.
                    if (ArbFilePath != "")
                    {
                        if (ReadingDataFromFile(ArbFilePath) == 0)
                        {
                            double offset = 0;

                            // For data length constant. 
                            int upperPoints = 0;
                            // At most 1,000,000 samples go to the graph. Longer files are cut off
                            // there.
                            if (ArbData.Count > 1000000)
                            {
                                upperPoints = 1000000;
                            }
                            else
                            {
                                upperPoints = ArbData.Count;
                            }

                            if (upperPoints != 0)
                            {
                                Array.Resize(ref points, upperPoints);
                                // The scale value starts at the first sample and rises to the
                                // largest sample, so it is the data maximum and not an offset.
                                offset = ArbData[0];
                                for (int i = 0; i < upperPoints; ++i)
                                {
                                    points[i] = (float)ArbData[i];
                                    // Find Maximum voltage for auto scale
                                    if (ArbData[i] > offset)
                                    {
                                        offset = ArbData[i];
                                    }
                                }
                            }

                            // Determine the scale of Y Axis
                            // in current mode the max is 20mA
                            if(CurrentSelectedChannelOutputMode == 1)
                            {
                                // In current mode the scale is fixed at 0.02 whatever the data
                                // contains.
                                offset = 0.02;
                            }
                            mPanel.GraphViewPanel.AutoScaleXAxis(offset); 
                        }
                    }
                    break;
            }
            // SetTimeData runs for every function, including when no samples were built.
            mPanel.GraphViewPanel.SetTimeData(points);
        }



        #region Generic_Command

        public UserControl GetMainPanel()
        {
            return mPanel;
        }
        /// <summary>
        /// Unsubscribes the panel from measurement data before stopping the measurement logic, so
        /// the panel gets no callbacks while it shuts down.
        /// </summary>
        public void Close()
        {
            mMeasureControl.TimeDataEvent -= new MeasureControlLogic.TimeDataHandler(mPanel.OnTimeDataEvent);
            mMeasureControl.Exit();
        }

        public bool MenuHandler(MenuItem selectedItem)
        {
            return OnAction(selectedItem.Tag, selectedItem);
        }
        /// <summary>
        /// Runs the menu or toolbar action given by a tag. A null tag counts as handled. The common
        /// tags are tried first, then the module-specific tags. Any exception from a cast or a
        /// handler is reported and the method returns false, as it also does when no case matches.
        /// </summary>
        public bool OnAction(object action, object args)
        {
            if (action == null)
            {
                return true;
            }
            try
            {
                switch ((ActionCommonItemTags)action)
                {
                    case ActionCommonItemTags.SaveSettings:
                        DoSave();
                        return true;
                    case ActionCommonItemTags.LoadSettings:
                        DoLoad();
                        return true;
                    case ActionCommonItemTags.SaveConnection:
                        DoSaveConnection();
                        return true;
                    case ActionCommonItemTags.DeleteConnection:
                        DoDeleteConnection();
                        return true;
                }
                // Reached only when the tag did not match any common action.
                switch ((ActionItemTags)action)
                {
                    case ActionItemTags.ConfigureSettings1:      //"Configure New Sample Set");
                        DoConfig(0);
                        return true;
                    case ActionItemTags.ViewData:      //"Display Data");
                        StartDataDisplay();
                        return true;
                    case ActionItemTags.ButtonSingle:
                        mMeasureControl.Measure();
                        return true;
                    case ActionItemTags.ButtonContinuous:
                        // Toggles continuous measurement through the property, which also raises
                        // its change notification.
                        ContinuousMeasure = !ContinuousMeasure;
                        return true;
                    case ActionItemTags.Reset:
                        DoReset();
                        return true;
                }
            }
            catch (Exception e)
            {
                ErrorReporter.ReportError(string.Format("Error handling action: {0}", action), e);
            }
            return false;
        }
        /// <summary>
        /// Opens the sample configuration dialog modally, with this instance as both its data
        /// context and its Instr. The selection picks the dialog's starting state.
        /// </summary>
        private void DoConfig(int selection)
        {
            SampleConfigDialog sampleConfigDialog = new SampleConfigDialog();
            sampleConfigDialog.DataContext = this;
            sampleConfigDialog.Instr = this;
            sampleConfigDialog.Owner = Application.Current.MainWindow;
            sampleConfigDialog.setInitialState(selection);
            sampleConfigDialog.ShowDialog();
            sampleConfigDialog = null;
        }
        private void DoSaveConnection()
        {
            try
            {
                // The store is reloaded from its preferred location before the dialog opens, so
                // the dialog sees the current logical names.
                mConfigStore.Load(mConfigStore.PreferredLocation);
                LogicalNameDialog logicalNameDialog = new SaveLogicalNameDialog(mConfigStore);
                logicalNameDialog.Owner = Application.Current.MainWindow;
                if (logicalNameDialog.ShowDialog() == true)
                {
                    // An existing logical name is replaced, and the entry records the driver's
                    // module name, resource descriptor and configuration.
                    mConfigStore.CreateOrReplaceLogicalInstrument(logicalNameDialog.LogicalName,
                                                                    logicalNameDialog.Description,
                                                                    mDriver.SoftwareModuleName,
                                                                    mDriver.ResourceDescriptor,
                                                                    mDriver.InstrumentConfiguration);
                }
            }
            catch (Exception ex)
            {
                ErrorReporter.ReportError(ex);
                InfoMessage.ShowError(string.Format("Error during save connection:\n{0}", ex.Message),
                                        Application.Current.MainWindow);
            }
        }

        /// <summary>
        /// Writes the current settings to the XML file the user picks. Cancelling the dialog writes
        /// nothing. Failures are reported and shown over the main window.
        /// </summary>
        private void DoSave()
        {
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.FileName = "Configuration";
                saveFileDialog.DefaultExt = ".xml";
                saveFileDialog.Filter = "Data File (.xml)|*.xml";

                Nullable<bool> result = saveFileDialog.ShowDialog();
                string path;
                if (result == true)
                {
                    path = saveFileDialog.FileName;
                    mXmlSerialization.Serialize_OutputFiles(path);
                }
            }
            catch (Exception ex)
            {
                ErrorReporter.ReportError(ex);
                InfoMessage.ShowError(string.Format("Error during save:\n{0}", ex.Message),
                                        Application.Current.MainWindow);
            }
        }

        /// <summary>
        /// Loading resets the instrument first, so settings missing from the file end at reset
        /// values. The panel is refreshed after deserializing.
        /// </summary>
        private void DoLoad()
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.FileName = "Configuration";
                openFileDialog.DefaultExt = ".xml";
                openFileDialog.Filter = "Data File (.xml)|*.xml";

                Nullable<bool> result = openFileDialog.ShowDialog();
                string path;
                if (result == true)
                {
                    DoReset();
                    path = openFileDialog.FileName;
                    mXmlSerialization.DeSerialize_InputFiles(path);
                    mPanel.DoRefresh();
                }
            }
            catch (Exception ex)
            {
                // A failed load resets again, so the instrument is not left partly configured from
                // the file.
                DoReset();
                ErrorReporter.ReportError(ex);
                InfoMessage.ShowError(string.Format("Error during load:\n{0}", ex.Message),
                                        Application.Current.MainWindow);
            }
        }

        private void DoDeleteConnection()
        {
            try
            {
                // Deletion happens only when the config-store flag is set. Otherwise the method
                // does nothing.
                if (USE_IVI_CONFIG_STORE)
                {
                    mConfigStore.Load(mConfigStore.PreferredLocation);
                    LogicalNameDialog logicalNameDialog = new DeleteLogicalNameDialog(mConfigStore);
                    logicalNameDialog.Owner = Application.Current.MainWindow;
                    if (logicalNameDialog.ShowDialog() == true)
                    {
                        mConfigStore.DeleteLogicalInstrument(logicalNameDialog.LogicalName);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorReporter.ReportError(ex);
                InfoMessage.ShowError(string.Format("Error during delete:\n{0}", ex.Message),
                                        Application.Current.MainWindow);
            }
        }

        /// <summary>
        /// The data view is subscribed to measurement data only while its modal dialog is open. The
        /// finally block unsubscribes it even if the dialog throws.
        /// </summary>
        private void StartDataDisplay()
        {
            SampleDataView sdv = new SampleDataView();
            BaseDialog bd = new BaseDialog(sdv);
            bd.Owner = Application.Current.MainWindow;
            try
            {
                mMeasureControl.TimeDataEvent += new MeasureControlLogic.TimeDataHandler(sdv.OnTimeDataEvent);
                bd.ShowDialog();
            }
            finally
            {
                mMeasureControl.TimeDataEvent -= new MeasureControlLogic.TimeDataHandler(sdv.OnTimeDataEvent);
            }
        }

        /// <summary>
        /// Opens the calibration options dialog with a fixed module name. Errors are reported but
        /// not shown to the user.
        /// </summary>
        private void DoCalibrationOptions()
        {
            try
            {
                CalibrationModuleOptionsView caliView = new CalibrationModuleOptionsView(new CalibrationOptionsWrapper() { SelectedCalModule = "MxxxxA" });
                caliView.Owner = Application.Current.MainWindow;
                caliView.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorReporter.ReportError(ex);
            }
        }

        /// <summary>
        /// Builds a single module entry for the hardware service wizard. The module name comes from
        /// the driver, and the serial, host and manufacturing fields use the literals given here.
        /// </summary>
        private void StartHardwareServiceWizard()
        {
            HardwareServiceWrapper wrapper = new HardwareServiceWrapper();

            List<ModuleItemInfo> itemInfoList = new List<ModuleItemInfo>();
            string serialNumber = "US12345678";
            string hostIdentifier = "PCSERNO,BC28434699";
            string manufacturingNumber = "1234567890";
            // The license flag is set only when the serial number equals the manufacturing number.
            // With the literals given here they differ, so it stays false.
            bool hasFrontrentLicensed = false;
            if (serialNumber == manufacturingNumber)
                hasFrontrentLicensed = true;

            ModuleItemInfo itemInfo = new ModuleItemInfo() { ModuleName = mDriver.Id, LicenseUpdate = hasFrontrentLicensed, SerialNumber = serialNumber, ManufacturingNumber = manufacturingNumber, HostIdentifier = hostIdentifier, NewSerialNumber = "" };
            itemInfoList.Add(itemInfo);

            Keysight.ModularInstruments.Common.Sfp.Dialogs.HardwareServiceWizard.WizardWindow hardwareServiceWizard = new Keysight.ModularInstruments.Common.Sfp.Dialogs.HardwareServiceWizard.WizardWindow(wrapper, itemInfoList);
            hardwareServiceWizard.Owner = Application.Current.MainWindow;
            hardwareServiceWizard.ShowDialog();
        }

        #endregion Generic_Command


        #region Statements

        #region Required_Helpers        

        /// <summary>
        /// Only the ContinuousMeasure notification is raised, so bound controls re-read the
        /// measurement logic's state.
        /// </summary>
        public void Refresh()
        {
            OnPropertyChanged("ContinuousMeasure");
        }
        /// <summary>
        /// Always reports success (result 0) with a fixed message. No driver call is made.
        /// </summary>
        public void SelfCal(ref int result, ref string message)
        {
            result = 0;
            message = "Calibration complete";
        }
        /// <summary>
        /// Returns a fixed text with no driver query.
        /// </summary>
        public string GetCalInfo()
        {
            return "Calibration info, like count and string";
        }

        /// <summary>
        /// Unlike most setters, this one updates the cache before reading TestString1 back, and it
        /// does not redraw the preview.
        /// </summary>
        public int SampleCount
        {
            get
            {
                return mSampleCount;
            }
            set
            {
                if (mSampleCount != value)
                {
                    mDriver.TestString1 = value.ToString();
                    mSampleCount = value;
                    string unused = mDriver.TestString1;
                }
                OnPropertyChanged("SampleCount");
            }
        }
        /// <summary>
        /// Stores the path with no validation and no change notification.
        /// </summary>
        public string FilePath
        {
            get
            {
                return mFilePath;
            }
            set
            {
                mFilePath = value;
            }
        }
        #endregion Required_Helpers


        /// <summary>
        /// The static mFrequency starts at 50500000. Its getter returns the cache only, and the
        /// setter writes TestString1 before updating it.
        /// </summary>
        public decimal Frequency
        {
            get
            {
                return mFrequency;
            }
            set
            {
                if (mFrequency != value)
                {
                    mDriver.TestString1 = value.ToString();
                    string unused = mDriver.TestString1;
                    mFrequency = value;
                }
                OnPropertyChanged("Frequency");
            }
        }

        /// <summary>
        /// Follows the same pattern as Frequency: the getter returns the cache without querying the
        /// driver.
        /// </summary>
        public double Delay
        {
            get
            {
                return mDelay;
            }
            set
            {
                if (mDelay != value)
                {
                    mDriver.TestString1 = value.ToString();
                    string unused = mDriver.TestString1;
                    mDelay = value;
                }
                OnPropertyChanged("Delay");
            }
        }

        public List<string> Attributes2List
        {
            get
            {
                List<string> lst =
                    new List<string>(att2.Keys);
                return lst;
            }
        }

        /// <summary>
        /// Uses slot 1 of the state array, with labels from att2.
        /// </summary>
        public string Attribute2
        {
            get
            {
                return state[1];
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (state[1] != value)
                    {
                        mDriver.TestString1 = value;
                        state[1] = mDriver.TestString1;
                    }
                    OnPropertyChanged("Attribute2");
                }
            }
        }		//public String Attribute2

        public List<string> Attributes3List
        {
            get
            {
                List<string> lst =
                    new List<string>(att3.Keys);
                return lst;
            }
        }

        /// <summary>
        /// Uses slot 2 of the state array, with labels from att3.
        /// </summary>
        public string Attribute3
        {
            get
            {
                return state[2];
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (state[2] != value)
                    {
                        mDriver.TestString1 = value;
                        state[2] = mDriver.TestString1;
                    }
                    OnPropertyChanged("Attribute3");
                }
            }
        }		//public string Attribute3


        

        /// <summary>
        /// No state is kept here. Reads and writes go to the measurement logic, and the setter
        /// raises the notification whether or not the value changed.
        /// </summary>
        public bool ContinuousMeasure
        {
            get
            {
                return mMeasureControl.ContinuousMeasure;
            }
            set
            {
                mMeasureControl.ContinuousMeasure = value;
                OnPropertyChanged("ContinuousMeasure");
            }
        }

        #endregion Statements


        #region State_Reset
        /// <summary>
        /// Puts the state slots back to their first labels. It then assigns the slots to their own
        /// properties, which skips the driver write because the values are equal but still raises
        /// their change notifications. Continuous measurement is switched on.
        /// </summary>
        private void SimulateResetState()
        {
            state[0] = "aaa";
            state[1] = "ccc";
            state[2] = "eee";
            Attribute2 = state[1];
            Attribute3 = state[2];

            ContinuousMeasure = true;
        }

        #endregion State_Reset


        #region BoilerPlate 

        #region Events and Event Handlers

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copying the handler to a local means an unsubscribe that happens between the null check
        /// and the call cannot leave a null delegate to invoke.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler pce = PropertyChanged;

            if (pce != null)
            {
                pce(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion Events and Event Handlers

        #endregion BoilerPlate 
    }
}
