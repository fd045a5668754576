/*
 * Tests of DriverWrapper against a simulated M9188A. Each test opens its own instance through
 * Open, so no state passes between tests. A test configures outputs, the reference clock, triggers
 * or errors, then checks the result through the matching getters. Channel-level calls take the
 * channel first, and group-level calls take the group code first. Bad channel numbers and a
 * trigger sent too early are not thrown but queued, and GetErrors hands them back in batches of at
 * most twenty.
 */
using System;
using System.Linq;
using Keysight.ModularInstruments.Common.Sfp;
using Keysight.ModularInstruments.M9188.SFP;
using Xunit;

namespace KtM9188SFP.Tests
{
    /// <summary>
    /// The plug-in's driver wrapper on the simulated module. Codes as the panel's lists: output
    /// mode Voltage 0, Current 1; function DC 0, Sine 1, Square 2, Triangle 3, Arbitrary 4;
    /// playback Continuous 0, Burst 1; group 1 is channels 1-8, 2 is 9-16, 3 all sixteen.
    /// </summary>
    public class DriverWrapperTests
    {
        /// <summary>
        /// The resource passed to every Initialize; ResourceDescriptor is expected to read it back
        /// unchanged.
        /// </summary>
        private const string Resource = "PXI0::CHASSIS1::SLOT2::INDEX0::INSTR";

        /// <summary>
        /// Builds a wrapper and calls Start, then Initialize through the IInstr interface with the
        /// model list and an empty option string. The fourth flag is true here, which the
        /// Initialize test shows is needed for the call to succeed.
        /// </summary>
        private static DriverWrapper Open()
        {
            DriverWrapper driver = new DriverWrapper(new CommandHistory());
            driver.Start();
            ((IInstr) driver).Initialize(Resource, true, true, true, new[] { "M9188A" }, "");
            return driver;
        }

        [Fact]
        public void StandardWaveform_IsConfiguredOnOneOutputAndReadBack()
        {
            DriverWrapper driver = Open();
            // Arguments traced from the checks below: channel 3, mode 1, function 2, amplitude
            // 0.01, offset 0.005, phase 90, frequency 2000, duty cycle 40.
            driver.ConfigureStdWaveform(3, 1, 2, 0.01, 0.005, 90, 2000, 40);

            Assert.Equal(1, driver.GetChannelOutputMode(3));
            Assert.Equal(2, driver.GetChannelOutputFunction(3));
            Assert.Equal(0.01, driver.GetChannelOutputAmplitude(3));
            Assert.Equal(0.005, driver.GetChannelOutputOffsetLvl(3));
            Assert.Equal(90, driver.GetChannelOutputPhaseShift(3));
            Assert.Equal(2000, driver.GetChannelOutputFrequency(3));
            Assert.Equal(40, driver.GetChannelOutputDutyCycle(3));
            // Channel 4 still reads the default codes, so the call touched only the output it
            // named.
            Assert.Equal(0, driver.GetChannelOutputMode(4));
            Assert.Equal(0, driver.GetChannelOutputFunction(4));
        }

        [Fact]
        public void GroupWaveform_ChangesOnlyTheOutputsOfItsGroup()
        {
            DriverWrapper driver = Open();
            // Group 2 with function 1 and amplitude 5: channels 9 to 16 must read 1 and 5, while
            // channels 1 to 8 keep 0 and 0.
            driver.GroupConfigureStdWaveform(2, 0, 1, 5, 2, 0, 300, 50);
            for (int channel = 1; channel <= 16; channel++)
            {
                Assert.Equal(channel >= 9 ? 1 : 0, driver.GetChannelOutputFunction(channel));
                Assert.Equal(channel >= 9 ? 5 : 0, driver.GetChannelOutputAmplitude(channel));
            }

            // A later call on group 1 sets channels 1 to 8 to function 3 and must leave the Sine
            // already on 9 to 16 in place.
            driver.GroupConfigureStdWaveform(1, 0, 3, 4, 1, 0, 100, 50);
            Assert.All(Enumerable.Range(1, 8), channel => Assert.Equal(3, driver.GetChannelOutputFunction(channel)));
            Assert.All(Enumerable.Range(9, 8), channel => Assert.Equal(1, driver.GetChannelOutputFunction(channel)));
        }

        [Fact]
        public void Dc_IsSentAsDcNotAsSine()
        {
            DriverWrapper driver = Open();
            // Sine then DC on one channel, then the same pair on all sixteen through group 3. If
            // DC were sent as Sine, the function would read 1, not 0.
            driver.ConfigureStdWaveform(1, 0, 1, 2, 1, 0, 1000, 50);
            driver.ConfigureStdWaveform(1, 0, 0, 3, 0, 0, 1000, 50);
            driver.GroupConfigureStdWaveform(3, 0, 1, 2, 1, 0, 1000, 50);
            driver.GroupConfigureStdWaveform(3, 0, 0, 2, 1, 0, 1000, 50);

            Assert.All(Enumerable.Range(1, 16), channel => Assert.Equal(0, driver.GetChannelOutputFunction(channel)));
        }

        [Fact]
        public void ArbitraryWaveform_SetsTheBurstCountOnlyInBurstMode()
        {
            DriverWrapper driver = Open();
            double[] samples = { 0, 0.5, 1, 0.5 };
            // Channel 5 in playback 1 with burst count 7 and sampling period 4; channel 6 in
            // playback 0 with burst count 9 and period 8.
            driver.ConfigureArbWaveform(5, samples, 1, 7, 4);
            driver.ConfigureArbWaveform(6, samples, 0, 9, 8);

            Assert.Equal(4, driver.GetChannelOutputFunction(5));
            Assert.Equal(1, driver.GetChannelPlayBackMode(5));
            Assert.Equal(7, driver.GetChannelOutputBurstCount(5));
            Assert.Equal(4, driver.GetChannelOutputSamplingPeriod(5));
            Assert.Equal(0, driver.GetChannelPlayBackMode(6));
            // In continuous playback the 9 passed is not applied and the count reads 1, while the
            // sampling period of 8 still is.
            Assert.Equal(1, driver.GetChannelOutputBurstCount(6));
            Assert.Equal(8, driver.GetChannelOutputSamplingPeriod(6));
        }

        [Fact]
        public void OutputEnable_SwitchesOneOutputOrAGroup()
        {
            DriverWrapper driver = Open();
            // OutputEnabled serves as the filter, so each check lists exactly the enabled channels
            // in ascending order.
            driver.OutputEnable(4, true);
            Assert.Equal(new[] { 4 }, Enumerable.Range(1, 16).Where(driver.OutputEnabled));

            driver.GroupOutputEnable(2, true);
            // Group 2 adds channels 9 to 16 and leaves channel 4 on.
            Assert.Equal(new[] { 4 }.Concat(Enumerable.Range(9, 8)), Enumerable.Range(1, 16).Where(driver.OutputEnabled));

            // Group 3 off clears all sixteen, channel 4 too, before group 1 turns on 1 to 8.
            driver.GroupOutputEnable(3, false);
            driver.GroupOutputEnable(1, true);
            Assert.Equal(Enumerable.Range(1, 8), Enumerable.Range(1, 16).Where(driver.OutputEnabled));
        }

        [Theory]
        [InlineData(1, 1)]
        [InlineData(2, 2)]
        [InlineData(3, 3)]
        [InlineData(7, 0)]
        public void ReferenceClock_IsSetAndReadBack(int source, int readBack)
        {
            DriverWrapper driver = Open();
            // Starting from 2 means each case moves away from a known earlier value. A source
            // outside 1 to 3, 7 here, reads back 0, not the 2 left from before.
            driver.RefClockSource = 2;
            driver.RefClockSource = source;
            Assert.Equal(readBack, driver.RefClockSource);
        }

        [Fact]
        public void TriggerOrEventMode_ReadsBackEachType()
        {
            DriverWrapper driver = Open();
            // The mode code follows the trigger and event settings: 0 with nothing set, 1 and 2
            // for an EXT or a PXI event destination, 3 for an EXT trigger, and 4 and 5 for the PXI
            // line pair and PXI Star.
            Assert.Equal(0, driver.GetModuleTriggerorEventMode);
            driver.EventDestination = "EXT";
            Assert.Equal(1, driver.GetModuleTriggerorEventMode);
            driver.EventDestination = "PXI3";
            Assert.Equal(2, driver.GetModuleTriggerorEventMode);
            // Setting a trigger source turns the event destination back to OFF while keeping the
            // slope. Later, setting an event destination turns the trigger source back to
            // Software, so the two do not stay set together in these steps.
            driver.TriggerSource = "EXT";
            driver.TriggerSlope = 1;
            Assert.Equal(3, driver.GetModuleTriggerorEventMode);
            Assert.Equal("OFF", driver.EventDestination);
            Assert.Equal(1, driver.TriggerSlope);
            driver.TriggerSource = "PXI0+PXI3";
            Assert.Equal(4, driver.GetModuleTriggerorEventMode);
            driver.TriggerSource = "PXI Star";
            Assert.Equal(5, driver.GetModuleTriggerorEventMode);
            driver.EventDestination = "PXI1";
            Assert.Equal("Software", driver.TriggerSource);
            // Software as the source brings the code back to 0.
            driver.TriggerSource = "Software";
            Assert.Equal(0, driver.GetModuleTriggerorEventMode);
        }

        [Fact]
        public void Reset_PutsTheDefaultsBack()
        {
            DriverWrapper driver = Open();
            driver.ConfigureStdWaveform(2, 0, 1, 2, 1, 0, 300, 50);
            driver.OutputEnable(2, true);
            driver.RefClockSource = 1;
            driver.TriggerSource = "EXT";

            // One Reset must undo a waveform, an enabled output, the clock source and the trigger
            // source.
            driver.Reset();

            Assert.Equal(0, driver.GetChannelOutputFunction(2));
            Assert.Equal(0, driver.GetChannelOutputAmplitude(2));
            Assert.False(driver.OutputEnabled(2));
            Assert.Equal(0, driver.RefClockSource);
            Assert.Equal(0, driver.GetModuleTriggerorEventMode);
        }

        [Fact]
        public void SelfTest_ReportsAPassOrAFailure()
        {
            DriverWrapper driver = Open();
            int result = -1;
            string message = null;
            // The result starts at -1, so a call that left it untouched would fail. An open module
            // passes with 0 and the fixed message.
            driver.SelfTest(ref result, ref message);
            Assert.Equal(0, result);
            Assert.Equal("Self test passed", message);

            // After Close the self test reports 1 instead of throwing.
            driver.Close();
            driver.SelfTest(ref result, ref message);
            Assert.Equal(1, result);
        }

        [Fact]
        public void GetErrors_DrainsTheQueueTwentyAtATime()
        {
            DriverWrapper driver = Open();
            for (int i = 0; i < 25; i++)
            {
                // Channel 17 is past the sixteen outputs, so each of the 25 calls queues an error
                // rather than throwing.
                driver.OutputEnable(17, true);
            }
            int count = 0;
            int[] codes = new int[20];
            string[] messages = new string[20];

            // Each call fills at most twenty entries of the arrays, so 25 errors come back as 20,
            // then 5, then 0. The twentieth message names Output17.
            driver.GetErrors(ref count, ref codes, ref messages);
            Assert.Equal(20, count);
            Assert.Contains("Output17", messages[19]);
            driver.GetErrors(ref count, ref codes, ref messages);
            Assert.Equal(5, count);
            driver.GetErrors(ref count, ref codes, ref messages);
            Assert.Equal(0, count);
        }

        [Fact]
        public void Initialize_BuildsTheSetupStringAndRefusesARealInstrument()
        {
            DriverWrapper driver = Open();
            Assert.Equal("M9188A", driver.InstrumentModel);
            Assert.True(driver.SimulationMode);
            Assert.Equal(Resource, driver.ResourceDescriptor);
            driver.OutputEnable(4, true);
            ((IInstr) driver).Initialize(Resource, true, false, true, new[] { "M9188A" }, "");
            Assert.True(driver.OutputEnabled(4));

            DriverWrapper real = new DriverWrapper(new CommandHistory());
            real.Start();
            // The fourth flag is false here; Open sets it true, after which SimulationMode reads
            // true. With it false, Initialize throws a plain Exception whose message starts with
            // the fixed text.
            Exception e = Assert.Throws<Exception>(() => ((IInstr) real).Initialize(Resource, true, true, false, new[] { "M9188A" }, ""));
            Assert.StartsWith("Driver initialization failed.", e.Message);
        }

        [Fact]
        public void SoftwareTriggerWithoutInitiate_IsReportedNotThrown()
        {
            DriverWrapper driver = Open();
            // Before TriggerIniate, the trigger is not thrown but queued as one error with code
            // -211.
            driver.SendSoftwareTrigger();
            int count = 0;
            int[] codes = new int[20];
            string[] messages = new string[20];
            driver.GetErrors(ref count, ref codes, ref messages);
            Assert.Equal(1, count);
            Assert.Equal(-211, codes[0]);

            driver.TriggerIniate();
            driver.SendSoftwareTrigger();
            // After TriggerIniate the same trigger queues nothing. The earlier GetErrors already
            // drained the first error, so a count of 0 means no new one.
            driver.GetErrors(ref count, ref codes, ref messages);
            Assert.Equal(0, count);
        }
    }
}
