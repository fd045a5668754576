// Stand-in for the instrument's driver interop and the instrument itself: a simulated 16-output
// D/A module. It only simulates: Initialize without simulate=true fails as a driver that finds no
// instrument would. A call the device refuses throws and queues an error that ErrorQuery drains.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Keysight.KtM9188.Interop
{
    public enum KtM9188OutputModeEnum
    {
        KtM9188OutputModeVoltage = 0,
        KtM9188OutputModeCurrent = 1,
    }

    public enum KtM9188StdWaveformEnum
    {
        KtM9188StdWaveformDC = 0,
        KtM9188StdWaveformSine = 1,
        KtM9188StdWaveformSquare = 2,
        KtM9188StdWaveformRamp = 3,
        KtM9188StdWaveformPulse = 4,
    }

    public enum KtM9188ChannelGroupEnum
    {
        KtM9188ChannelGroup1to4 = 0,
        KtM9188ChannelGroup5to8 = 1,
        KtM9188ChannelGroup9to12 = 2,
        KtM9188ChannelGroup13to16 = 3,
        KtM9188ChannelGroupAll = 4,
    }

    public enum KtM9188PlaybackModeEnum
    {
        KtM9188PlaybackModeContinuous = 0,
        KtM9188PlaybackModeBurst = 1,
    }

    public enum KtM9188OutputWaveformEnum
    {
        KtM9188OutputWaveformStandard = 0,
        KtM9188OutputWaveformArbitrary = 1,
    }

    public enum KtM9188TriggerSlopeEnum
    {
        KtM9188TriggerSlopePositive = 0,
        KtM9188TriggerSlopeNegative = 1,
    }

    public interface IKtM9188Identity
    {
        string InstrumentModel { get; }
        string Identifier { get; }
        string Revision { get; }
        string InstrumentFirmwareRevision { get; }
    }

    public interface IKtM9188System
    {
        string SerialNumber { get; }
    }

    public interface IKtM9188Utility
    {
        void Reset();
        void SelfTest(ref int result, ref string message);
        void ErrorQuery(ref int errorCode, ref string errorMessage);
    }

    public interface IKtM9188DriverOperation
    {
        bool Simulate { get; }
    }

    public interface IKtM9188StandardWaveform
    {
        void ConfigureFunction(KtM9188OutputModeEnum mode, KtM9188StdWaveformEnum function, double amplitude, double offsetLevel, double phaseShift, double frequency, double dutyCycleHigh);
        KtM9188StdWaveformEnum Function { get; set; }
        double Amplitude { get; set; }
        double OffsetLevel { get; set; }
        double Frequency { get; set; }
        double PhaseShift { get; set; }
        double DutyCycleHigh { get; set; }
    }

    public interface IKtM9188ArbitraryWaveform
    {
        void Create(ref double[] data);
        KtM9188PlaybackModeEnum PlaybackMode { get; set; }
        int BurstCount { get; set; }
        int SamplingPeriod { get; set; }
    }

    public interface IKtM9188Output
    {
        IKtM9188StandardWaveform StandardWaveform { get; }
        IKtM9188ArbitraryWaveform ArbitraryWaveform { get; }
        KtM9188OutputModeEnum OutputMode { get; set; }
        KtM9188OutputWaveformEnum OutputWaveform { get; }
        bool Enabled { get; set; }
    }

    public interface IKtM9188Outputs
    {
        IKtM9188Output this[string name] { get; }
        void GroupConfigureStdWaveform(KtM9188ChannelGroupEnum group, KtM9188OutputModeEnum mode, KtM9188StdWaveformEnum function, ref double[] amplitude, ref double[] offsetLevel, ref double[] phaseShift, ref double[] frequency, ref double[] dutyCycleHigh);
        void GroupEnable(KtM9188ChannelGroupEnum group, ref bool[] enabled);
    }

    public interface IKtM9188Trigger
    {
        string Source { get; set; }
        KtM9188TriggerSlopeEnum Slope { get; set; }
        void Initiate();
        void SendSoftwareTrigger();
    }

    public interface IKtM9188Event
    {
        string Destination { get; set; }
    }

    public interface KtM9188
    {
        void Initialize(string resourceName, bool idQuery, bool reset, string optionString);
        void Close();
        void GetReferenceClockSource(ref string source);
        void SetReferenceClockSource(string source);
        IKtM9188Identity Identity { get; }
        IKtM9188System System { get; }
        IKtM9188Utility Utility { get; }
        IKtM9188DriverOperation DriverOperation { get; }
        IKtM9188Outputs Outputs { get; }
        IKtM9188Trigger Trigger { get; }
        IKtM9188Event Event { get; }
    }

    /// <summary>
    /// The simulated module: sixteen outputs, the trigger and event paths (one at a time: an event
    /// destination makes the trigger source Software, and setting the trigger source turns the
    /// event destination OFF), the reference clock and the error queue.
    /// </summary>
    public class KtM9188Class : KtM9188, IKtM9188Identity, IKtM9188System, IKtM9188Utility, IKtM9188DriverOperation, IKtM9188Outputs, IKtM9188Trigger, IKtM9188Event
    {
        internal const int OutputCount = 16;
        private static readonly string[] ReferenceClockSources = { "Internal", "PXI", "External_IN", "External_OUT" };
        private static readonly Regex PxiLines = new Regex(@"^PXI[0-7](\+PXI[0-7])*$");

        private readonly Queue<KeyValuePair<int, string>> mErrors = new Queue<KeyValuePair<int, string>>();
        private readonly SimulatedOutput[] mOutputs = new SimulatedOutput[OutputCount];
        private bool mInitialized;
        private bool mSimulate;
        private string mModel = "";
        private string mSerialNumber = "";
        private string mReferenceClock;
        private string mTriggerSource;
        private KtM9188TriggerSlopeEnum mSlope;
        private string mEventDestination;
        private bool mArmed;

        public KtM9188Class()
        {
            for (int i = 0; i < OutputCount; i++)
            {
                mOutputs[i] = new SimulatedOutput(this);
            }
            ((IKtM9188Utility) this).Reset();
        }

        /// <summary>
        /// Opens a session. The option string is the driver's: comma-separated settings, such as
        /// simulate=true, then DriverSetup= with the setup of the rest of the string (Model=M9188A,
        /// ...). Only a simulated session can open.
        /// </summary>
        public void Initialize(string resourceName, bool idQuery, bool reset, string optionString)
        {
            string options = optionString ?? "";
            int setupAt = options.IndexOf("DriverSetup=", StringComparison.OrdinalIgnoreCase);
            string settings = setupAt < 0 ? options : options.Substring(0, setupAt);
            string setup = setupAt < 0 ? "" : options.Substring(setupAt + "DriverSetup=".Length);
            mSimulate = settings.Split(',').Select(s => s.Trim()).Any(s => s.Equals("simulate=true", StringComparison.OrdinalIgnoreCase));
            if (!mSimulate)
            {
                throw new COMException("Instrument not found at " + resourceName + ": no module answers there.", unchecked((int) 0x80004005));
            }
            mModel = setup.Split(',').Select(s => s.Trim())
                .Where(s => s.StartsWith("Model=", StringComparison.OrdinalIgnoreCase))
                .Select(s => s.Substring("Model=".Length)).DefaultIfEmpty("M9188A").First();
            mSerialNumber = "SIM" + ((uint) (resourceName ?? "").GetHashCode() % 100000000u).ToString("D8");
            mInitialized = true;
            if (reset)
            {
                ((IKtM9188Utility) this).Reset();
            }
        }

        public void Close()
        {
            mInitialized = false;
        }

        internal void CheckSession()
        {
            if (!mInitialized)
            {
                throw new COMException("The driver session is not initialized.", unchecked((int) 0x80004005));
            }
        }

        /// <summary>
        /// Refuses a call: the error is queued for ErrorQuery and thrown to the caller.
        /// </summary>
        internal Exception Refuse(int code, string message)
        {
            mErrors.Enqueue(new KeyValuePair<int, string>(code, message));
            return new COMException(message, code);
        }

        internal double Check(string name, double value, double min, double max)
        {
            if (double.IsNaN(value) || value < min || value > max)
            {
                throw Refuse(-222, string.Format("Data out of range; {0} {1} is not within {2} to {3}", name, value, min, max));
            }
            return value;
        }

        public void GetReferenceClockSource(ref string source)
        {
            CheckSession();
            source = mReferenceClock;
        }

        public void SetReferenceClockSource(string source)
        {
            CheckSession();
            string known = ReferenceClockSources.FirstOrDefault(s => s.Equals(source, StringComparison.OrdinalIgnoreCase));
            if (known == null)
            {
                throw Refuse(-224, "Illegal parameter value; reference clock source " + source);
            }
            mReferenceClock = known;
        }

        public IKtM9188Identity Identity { get { CheckSession(); return this; } }
        public IKtM9188System System { get { CheckSession(); return this; } }
        public IKtM9188Utility Utility { get { return this; } }
        public IKtM9188DriverOperation DriverOperation { get { return this; } }
        public IKtM9188Outputs Outputs { get { CheckSession(); return this; } }
        public IKtM9188Trigger Trigger { get { CheckSession(); return this; } }
        public IKtM9188Event Event { get { CheckSession(); return this; } }

        string IKtM9188Identity.InstrumentModel { get { return mModel; } }
        string IKtM9188Identity.Identifier { get { return "KtM9188"; } }
        string IKtM9188Identity.Revision { get { return "1.0.0 (simulated)"; } }
        string IKtM9188Identity.InstrumentFirmwareRevision { get { return "1.0 (simulated)"; } }
        string IKtM9188System.SerialNumber { get { return mSerialNumber; } }
        bool IKtM9188DriverOperation.Simulate { get { return mSimulate; } }

        /// <summary>
        /// Puts every setting back to its default; the error queue stays.
        /// </summary>
        void IKtM9188Utility.Reset()
        {
            foreach (SimulatedOutput output in mOutputs)
            {
                output.Reset();
            }
            mReferenceClock = "Internal";
            mTriggerSource = "Software";
            mSlope = KtM9188TriggerSlopeEnum.KtM9188TriggerSlopePositive;
            mEventDestination = "OFF";
            mArmed = false;
        }

        void IKtM9188Utility.SelfTest(ref int result, ref string message)
        {
            CheckSession();
            result = 0;
            message = "Self test passed";
        }

        /// <summary>
        /// The oldest queued error, or 0 when there is none.
        /// </summary>
        void IKtM9188Utility.ErrorQuery(ref int errorCode, ref string errorMessage)
        {
            CheckSession();
            if (mErrors.Count == 0)
            {
                errorCode = 0;
                errorMessage = "No error";
                return;
            }
            KeyValuePair<int, string> error = mErrors.Dequeue();
            errorCode = error.Key;
            errorMessage = error.Value;
        }

        IKtM9188Output IKtM9188Outputs.this[string name]
        {
            get
            {
                int channel;
                if (name == null || !name.StartsWith("Output") || !int.TryParse(name.Substring(6), out channel) || channel < 1 || channel > OutputCount)
                {
                    throw Refuse(-114, "Header suffix out of range; no output " + name);
                }
                return mOutputs[channel - 1];
            }
        }

        /// <summary>
        /// The outputs of a group, and for each the index of its values in the group's arrays.
        /// </summary>
        private IEnumerable<KeyValuePair<SimulatedOutput, int>> Group(KtM9188ChannelGroupEnum group, int arrayLength)
        {
            int first = (group == KtM9188ChannelGroupEnum.KtM9188ChannelGroupAll) ? 0 : 4 * (int) group;
            int count = (group == KtM9188ChannelGroupEnum.KtM9188ChannelGroupAll) ? OutputCount : 4;
            if (first < 0 || first + count > OutputCount)
            {
                throw Refuse(-224, "Illegal parameter value; channel group " + group);
            }
            if (arrayLength < count)
            {
                throw Refuse(-221, string.Format("Settings conflict; {0} values for a group of {1}", arrayLength, count));
            }
            return Enumerable.Range(0, count).Select(i => new KeyValuePair<SimulatedOutput, int>(mOutputs[first + i], i)).ToList();
        }

        void IKtM9188Outputs.GroupConfigureStdWaveform(KtM9188ChannelGroupEnum group, KtM9188OutputModeEnum mode, KtM9188StdWaveformEnum function, ref double[] amplitude, ref double[] offsetLevel, ref double[] phaseShift, ref double[] frequency, ref double[] dutyCycleHigh)
        {
            int length = new[] { amplitude, offsetLevel, phaseShift, frequency, dutyCycleHigh }.Min(a => a == null ? 0 : a.Length);
            var outputs = Group(group, length);
            foreach (var pair in outputs)
            {
                pair.Key.Validate(mode, amplitude[pair.Value], offsetLevel[pair.Value], phaseShift[pair.Value], frequency[pair.Value], dutyCycleHigh[pair.Value]);
            }
            foreach (var pair in outputs)
            {
                pair.Key.StandardWaveform.ConfigureFunction(mode, function, amplitude[pair.Value], offsetLevel[pair.Value], phaseShift[pair.Value], frequency[pair.Value], dutyCycleHigh[pair.Value]);
            }
        }

        void IKtM9188Outputs.GroupEnable(KtM9188ChannelGroupEnum group, ref bool[] enabled)
        {
            foreach (var pair in Group(group, enabled == null ? 0 : enabled.Length))
            {
                pair.Key.Enabled = enabled[pair.Value];
            }
        }

        /// <summary>
        /// Software, EXT, PXI Star, or PXI trigger lines joined with + (PXI0+PXI3). Any source
        /// turns the event destination OFF.
        /// </summary>
        string IKtM9188Trigger.Source
        {
            get { return mTriggerSource; }
            set
            {
                if (value != "Software" && value != "EXT" && value != "PXI Star" && !PxiLines.IsMatch(value ?? ""))
                {
                    throw Refuse(-224, "Illegal parameter value; trigger source " + value);
                }
                mTriggerSource = value;
                mEventDestination = "OFF";
            }
        }

        KtM9188TriggerSlopeEnum IKtM9188Trigger.Slope
        {
            get { return mSlope; }
            set
            {
                if (!Enum.IsDefined(typeof(KtM9188TriggerSlopeEnum), value))
                {
                    throw Refuse(-224, "Illegal parameter value; trigger slope " + (int) value);
                }
                mSlope = value;
            }
        }

        void IKtM9188Trigger.Initiate()
        {
            // Here arming only sets a flag that SendSoftwareTrigger requires and then clears, and
            // no waveform starts or changes. The driver's Initiate instead starts generation on
            // the module.
            mArmed = true;
        }

        void IKtM9188Trigger.SendSoftwareTrigger()
        {
            if (mTriggerSource != "Software")
            {
                throw Refuse(-221, "Settings conflict; the trigger source is " + mTriggerSource);
            }
            if (!mArmed)
            {
                throw Refuse(-211, "Trigger ignored; the module is not initiated");
            }
            mArmed = false;
        }

        /// <summary>
        /// OFF, EXT, or one PXI line (PXI0 to PXI7). A destination other than OFF makes the
        /// trigger source Software.
        /// </summary>
        string IKtM9188Event.Destination
        {
            get { return mEventDestination; }
            set
            {
                if (value != "OFF" && value != "EXT" && !Regex.IsMatch(value ?? "", @"^PXI[0-7]$"))
                {
                    throw Refuse(-224, "Illegal parameter value; event destination " + value);
                }
                mEventDestination = value;
                if (value != "OFF")
                {
                    mTriggerSource = "Software";
                }
            }
        }
    }

    /// <summary>
    /// One output of the simulated module with its standard and arbitrary waveform settings.
    /// </summary>
    internal class SimulatedOutput : IKtM9188Output, IKtM9188StandardWaveform, IKtM9188ArbitraryWaveform
    {
        private readonly KtM9188Class mDevice;
        private KtM9188OutputModeEnum mMode;
        private KtM9188OutputWaveformEnum mWaveform;
        private KtM9188StdWaveformEnum mFunction;
        private double mAmplitude, mOffset, mFrequency, mPhase, mDuty;
        private double[] mSamples;
        private KtM9188PlaybackModeEnum mPlayback;
        private int mBurstCount, mSamplingPeriod;
        private bool mEnabled;

        internal SimulatedOutput(KtM9188Class device)
        {
            mDevice = device;
        }

        internal void Reset()
        {
            mMode = KtM9188OutputModeEnum.KtM9188OutputModeVoltage;
            mWaveform = KtM9188OutputWaveformEnum.KtM9188OutputWaveformStandard;
            mFunction = KtM9188StdWaveformEnum.KtM9188StdWaveformDC;
            mAmplitude = 0;
            mOffset = 0;
            mFrequency = 1000;
            mPhase = 0;
            mDuty = 50;
            mSamples = new double[0];
            mPlayback = KtM9188PlaybackModeEnum.KtM9188PlaybackModeContinuous;
            mBurstCount = 1;
            mSamplingPeriod = 2;
            mEnabled = false;
        }

        /// <summary>
        /// The largest level of the mode: 30 V, or 20 mA.
        /// </summary>
        private static double MaxLevel(KtM9188OutputModeEnum mode)
        {
            return mode == KtM9188OutputModeEnum.KtM9188OutputModeCurrent ? 0.02 : 30;
        }

        internal void Validate(KtM9188OutputModeEnum mode, double amplitude, double offsetLevel, double phaseShift, double frequency, double dutyCycleHigh)
        {
            if (!Enum.IsDefined(typeof(KtM9188OutputModeEnum), mode))
            {
                throw mDevice.Refuse(-224, "Illegal parameter value; output mode " + (int) mode);
            }
            mDevice.Check("amplitude", amplitude, 0, MaxLevel(mode));
            mDevice.Check("offset level", offsetLevel, 0, MaxLevel(mode));
            mDevice.Check("phase shift", phaseShift, -360, 360);
            mDevice.Check("frequency", frequency, 1, 50000);
            mDevice.Check("duty cycle", dutyCycleHigh, 20, 80);
        }

        public IKtM9188StandardWaveform StandardWaveform { get { return this; } }
        public IKtM9188ArbitraryWaveform ArbitraryWaveform { get { return this; } }

        public KtM9188OutputModeEnum OutputMode
        {
            get { return mMode; }
            set
            {
                if (!Enum.IsDefined(typeof(KtM9188OutputModeEnum), value))
                {
                    throw mDevice.Refuse(-224, "Illegal parameter value; output mode " + (int) value);
                }
                mMode = value;
            }
        }

        public KtM9188OutputWaveformEnum OutputWaveform { get { return mWaveform; } }

        public bool Enabled
        {
            get { return mEnabled; }
            set { mEnabled = value; }
        }

        public void ConfigureFunction(KtM9188OutputModeEnum mode, KtM9188StdWaveformEnum function, double amplitude, double offsetLevel, double phaseShift, double frequency, double dutyCycleHigh)
        {
            Validate(mode, amplitude, offsetLevel, phaseShift, frequency, dutyCycleHigh);
            Function = function;
            mMode = mode;
            mAmplitude = amplitude;
            mOffset = offsetLevel;
            mPhase = phaseShift;
            mFrequency = frequency;
            mDuty = dutyCycleHigh;
        }

        /// <summary>
        /// Choosing a function plays the standard waveform.
        /// </summary>
        public KtM9188StdWaveformEnum Function
        {
            get { return mFunction; }
            set
            {
                if (!Enum.IsDefined(typeof(KtM9188StdWaveformEnum), value))
                {
                    throw mDevice.Refuse(-224, "Illegal parameter value; function " + (int) value);
                }
                mFunction = value;
                mWaveform = KtM9188OutputWaveformEnum.KtM9188OutputWaveformStandard;
            }
        }

        public double Amplitude
        {
            get { return mAmplitude; }
            set { mAmplitude = mDevice.Check("amplitude", value, 0, MaxLevel(mMode)); }
        }

        public double OffsetLevel
        {
            get { return mOffset; }
            set { mOffset = mDevice.Check("offset level", value, 0, MaxLevel(mMode)); }
        }

        public double Frequency
        {
            get { return mFrequency; }
            set { mFrequency = mDevice.Check("frequency", value, 1, 50000); }
        }

        public double PhaseShift
        {
            get { return mPhase; }
            set { mPhase = mDevice.Check("phase shift", value, -360, 360); }
        }

        public double DutyCycleHigh
        {
            get { return mDuty; }
            set { mDuty = mDevice.Check("duty cycle", value, 20, 80); }
        }

        /// <summary>
        /// Loads the samples and plays the arbitrary waveform.
        /// </summary>
        public void Create(ref double[] data)
        {
            if (data == null || data.Length == 0)
            {
                throw mDevice.Refuse(-224, "Illegal parameter value; an arbitrary waveform needs samples");
            }
            mSamples = (double[]) data.Clone();
            mWaveform = KtM9188OutputWaveformEnum.KtM9188OutputWaveformArbitrary;
        }

        public KtM9188PlaybackModeEnum PlaybackMode
        {
            get { return mPlayback; }
            set
            {
                if (!Enum.IsDefined(typeof(KtM9188PlaybackModeEnum), value))
                {
                    throw mDevice.Refuse(-224, "Illegal parameter value; playback mode " + (int) value);
                }
                mPlayback = value;
            }
        }

        public int BurstCount
        {
            get { return mBurstCount; }
            set { mBurstCount = (int) mDevice.Check("burst count", value, 1, 10000); }
        }

        /// <summary>
        /// Microseconds per sample.
        /// </summary>
        public int SamplingPeriod
        {
            get { return mSamplingPeriod; }
            set { mSamplingPeriod = (int) mDevice.Check("sampling period", value, 2, 512); }
        }
    }
}
