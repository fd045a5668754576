/*
 * Saves and restores the module's settings through an XML file. Serialize_OutputFiles reads all
 * sixteen channels and the reference clock, trigger and event settings from the DriverWrapper,
 * adds each channel's ARB file path kept on Instr, and writes the result with XmlSerializer.
 * DeSerialize_InputFiles reads the same shape back, pushes each channel to the driver, then sets
 * the instrument-wide values. Both methods share Instr.mArbFilePath, indexed from 0 for channel 1.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Keysight.ModularInstruments.M9188.SFP
{
    /// <summary>
    /// Saves the instrument's settings to an XML file and puts them back: each output's mode,
    /// function, levels, frequency, phase, duty cycle, playback, burst count, sample period, ARB
    /// file and relay; the reference clock; the trigger and event.
    /// </summary>
    public class XMLSerialization
    {
        private const int OutputCount = 16;
        /// <summary>
        /// The function value that marks an arbitrary waveform; ConfigureStdWaveform is sent 0 in
        /// its place.
        /// </summary>
        private const int FunctionArbitrary = 4;
        private readonly Instr mInstr;
        private readonly DriverWrapper mDriver;

        public XMLSerialization(Instr instr, DriverWrapper driver)
        {
            mInstr = instr;
            mDriver = driver;
        }

        /// <summary>
        /// XmlSerializer writes only the public fields of public types that have a parameterless
        /// constructor, so these classes stay plain. A renamed field changes its element name, and
        /// older files then leave that field at its default.
        /// </summary>
        public class OutputSettings
        {
            public int Channel;
            public int OutputMode;
            public int Function;
            public double Amplitude;
            public double OffsetLevel;
            public double Frequency;
            public double PhaseShift;
            public double DutyCycle;
            public int PlaybackMode;
            public int BurstCount;
            public int SamplePeriod;
            public string ArbFilePath;
            public bool Enabled;
        }

        public class InstrumentSettings
        {
            /// <summary>
            /// Initialized here so that a file with no Outputs element gives an empty list, and
            /// restoring then changes no channel.
            /// </summary>
            public List<OutputSettings> Outputs = new List<OutputSettings>();
            public int ReferenceClock;
            public string TriggerSource;
            public int TriggerSlope;
            public string EventDestination;
        }

        public void Serialize_OutputFiles(string path)
        {
            InstrumentSettings settings = new InstrumentSettings();
            // Channels are numbered from 1 for the driver, while the ARB path array starts at 0,
            // hence channel - 1.
            for (int channel = 1; channel <= OutputCount; channel++)
            {
                settings.Outputs.Add(new OutputSettings
                {
                    Channel = channel,
                    OutputMode = mDriver.GetChannelOutputMode(channel),
                    Function = mDriver.GetChannelOutputFunction(channel),
                    Amplitude = mDriver.GetChannelOutputAmplitude(channel),
                    OffsetLevel = mDriver.GetChannelOutputOffsetLvl(channel),
                    Frequency = mDriver.GetChannelOutputFrequency(channel),
                    PhaseShift = mDriver.GetChannelOutputPhaseShift(channel),
                    DutyCycle = mDriver.GetChannelOutputDutyCycle(channel),
                    PlaybackMode = mDriver.GetChannelPlayBackMode(channel),
                    BurstCount = mDriver.GetChannelOutputBurstCount(channel),
                    SamplePeriod = mDriver.GetChannelOutputSamplingPeriod(channel),
                    ArbFilePath = mInstr.mArbFilePath[channel - 1],
                    Enabled = mDriver.OutputEnabled(channel),
                });
            }
            settings.ReferenceClock = mDriver.RefClockSource;
            settings.TriggerSource = mDriver.TriggerSource;
            settings.TriggerSlope = mDriver.TriggerSlope;
            settings.EventDestination = mDriver.EventDestination;
            using (StreamWriter writer = new StreamWriter(path))
            {
                new XmlSerializer(typeof(InstrumentSettings)).Serialize(writer, settings);
            }
        }

        /// <summary>
        /// An output whose function was an arbitrary waveform gets its samples again from its ARB file.
        /// </summary>
        public void DeSerialize_InputFiles(string path)
        {
            InstrumentSettings settings;
            using (StreamReader reader = new StreamReader(path))
            {
                settings = (InstrumentSettings) new XmlSerializer(typeof(InstrumentSettings)).Deserialize(reader);
            }
            foreach (OutputSettings output in settings.Outputs)
            {
                int channel = output.Channel;
                mDriver.SetChannelOutputMode(channel, output.OutputMode);
                // The standard waveform is set first, then playback, burst and sampling, then the
                // ARB data, and the output is enabled last. For an arbitrary channel, function 0
                // is sent so that this call still sets mode, levels and timing.
                mDriver.ConfigureStdWaveform(channel, output.OutputMode, output.Function == FunctionArbitrary ? 0 : output.Function,
                    output.Amplitude, output.OffsetLevel, output.PhaseShift, output.Frequency, output.DutyCycle);
                mDriver.SetChannelPlayBackMode(channel, output.PlaybackMode);
                mDriver.SetChannelOutputBurstCount(channel, output.BurstCount);
                mDriver.SetChannelOutputSamplingPeriod(channel, output.SamplePeriod);
                // A missing ArbFilePath element deserializes as null and is stored as an empty
                // string.
                mInstr.mArbFilePath[channel - 1] = output.ArbFilePath ?? string.Empty;
                // A result of 0 from ReadingDataFromFile is taken as success, after which ArbData
                // holds the samples. On any other result no ARB data is sent, and the channel
                // stays as configured above.
                if (output.Function == FunctionArbitrary && mInstr.ReadingDataFromFile(output.ArbFilePath) == 0)
                {
                    mDriver.ConfigureArbWaveform(channel, mInstr.ArbData.ToArray(), output.PlaybackMode, output.BurstCount, output.SamplePeriod);
                }
                mDriver.OutputEnable(channel, output.Enabled);
            }
            // The trigger source is written before the event destination. On the simulated module,
            // setting the source turns the destination OFF, and setting a destination forces the
            // source to Software.
            mDriver.RefClockSource = settings.ReferenceClock;
            mDriver.TriggerSource = settings.TriggerSource;
            mDriver.TriggerSlope = settings.TriggerSlope;
            if (settings.EventDestination != "OFF")
            {
                mDriver.EventDestination = settings.EventDestination;
            }
        }
    }
}
