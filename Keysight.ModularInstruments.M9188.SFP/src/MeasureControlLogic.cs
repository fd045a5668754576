using System;
using System.Linq;
using System.Threading;
using Keysight.ModularInstruments.Common.Sfp;

namespace Keysight.ModularInstruments.M9188.SFP
{
    /// <summary>
    /// Takes readings of the instrument: the level each output drives and the driver's error queue.
    /// While ContinuousMeasure is set a worker takes one reading a period; Exit ends it.
    /// </summary>
    public class MeasureControlLogic
    {
        public delegate void TimeDataHandler(double[] levels);

        public event TimeDataHandler TimeDataEvent;

        private const int OutputCount = 16;
        private const int PeriodMilliseconds = 1000;

        private readonly DriverWrapper mDriver;
        private readonly IStatus mStatus;
        private readonly AutoResetEvent mWakeUp = new AutoResetEvent(false);
        private readonly object mLock = new object();
        private Thread mWorker;
        private volatile bool mContinuous;
        private volatile bool mExit;

        public MeasureControlLogic(DriverWrapper driver, IStatus status)
        {
            mDriver = driver;
            mStatus = status;
        }

        public bool ContinuousMeasure
        {
            get { return mContinuous; }
            set
            {
                mContinuous = value;
                if (value && mWorker == null)
                {
                    mExit = false;
                    mWorker = new Thread(Run) { IsBackground = true, Name = "MeasureControlLogic" };
                    mWorker.Start();
                }
                mWakeUp.Set();
            }
        }

        /// <summary>
        /// One reading: each output's level (0 when it is off) goes to TimeDataEvent, and the
        /// errors the driver queued go to the status line.
        /// </summary>
        public void Measure()
        {
            double[] levels = new double[OutputCount];
            int count = 0;
            int[] codes = new int[DriverWrapper.MAX_ERRORS];
            string[] messages = new string[DriverWrapper.MAX_ERRORS];
            lock (mLock)
            {
                for (int channel = 1; channel <= OutputCount; channel++)
                {
                    levels[channel - 1] = Level(channel);
                }
                mDriver.GetErrors(ref count, ref codes, ref messages);
            }
            mStatus.ErrorStatus = count > 0;
            mStatus.InstrumentStatus = count > 0
                ? string.Join("; ", Enumerable.Range(0, count).Select(i => codes[i] + ": " + messages[i]))
                : "Reading at " + DateTime.Now.ToLongTimeString();
            TimeDataEvent?.Invoke(levels);
        }

        /// <summary>
        /// The level an output drives: a DC output its amplitude, any other its offset level.
        /// </summary>
        private double Level(int channel)
        {
            if (!mDriver.OutputEnabled(channel))
            {
                return 0;
            }
            return mDriver.GetChannelOutputFunction(channel) == 0
                ? mDriver.GetChannelOutputAmplitude(channel)
                : mDriver.GetChannelOutputOffsetLvl(channel);
        }

        public void Exit()
        {
            mExit = true;
            mContinuous = false;
            mWakeUp.Set();
            Thread worker = mWorker;
            if (worker != null)
            {
                worker.Join(2 * PeriodMilliseconds);
            }
            mWorker = null;
        }

        private void Run()
        {
            while (!mExit)
            {
                if (mContinuous)
                {
                    try
                    {
                        Measure();
                    }
                    catch (Exception e)
                    {
                        ErrorReporter.ReportError("Measurement failed. " + e.Message, e);
                    }
                }
                mWakeUp.WaitOne(PeriodMilliseconds);
            }
        }
    }
}
