/*
 * Adapts an IVI-COM driver object to the IInstr interface and to flat integer, double and string
 * calls. Start must run first: it creates the driver on a dedicated MTA thread and stores it in
 * mDriver, which most other members read, and IInstr.Initialize then opens the session with a
 * setup string built from the simulation flags. Most setters and actions write an entry to the
 * shared CommandHistory before calling the driver. They turn an integer channel into an "OutputN"
 * key and integer codes into driver enums. Some members catch driver failures and pass them to
 * ErrorReporter or return fallback text, while the per-channel getters and setters let exceptions
 * reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.IO;
using System.Xml.Serialization;
using Keysight.ModularInstruments.Common.Sfp;

namespace Keysight.ModularInstruments.M9188.SFP
{
    /// <summary>
    /// "Instrument" object which is a wrapper the SFP driver.
    /// "Instrument" object model is based on IVI-COM instrument model.
    /// LabVIEW SFP and Python use the "Instrument" object to control instrument and the "Instrument" object is exposed to LabVIEW through IVI-Dotnet driver.
    /// However, MATLAB uses IVI-COM driver and the adaptation layer between SFP and MATLAB is not dotnet but IVI-COM.
    /// DriverWrapper class implements the translation of the method and the property of IVI-COM that can not be called directly from MATLAB or the Keysight new style object (like SCPI object).
    /// </summary>
    /// <remarks>The methods and the properties of IVI are leave in case of necessity.
    /// </remarks>
    public class DriverWrapper : IInstr
    {
        /// <summary>
        /// Driver object created by Start through CreateDriver and null until then. Members that
        /// read it without a try block throw NullReferenceException if called earlier, while the
        /// identity properties fall back to their default text.
        /// </summary>
        public Keysight.KtM9188.Interop.KtM9188 mDriver;
        /// <summary>
        /// Set by IInstr.Initialize before any driver call, so ResourceDescriptor returns the
        /// passed value even when initialization then fails; it is null until Initialize runs.
        /// </summary>
        private string mResourceDescriptor;
        //private SFP logger
        private Keysight.ModularInstruments.Common.Sfp.CommandHistory mCommandLog;
        /// <summary>
        /// Upper bound on ErrorQuery calls in one GetErrors run, and so on the number of slots
        /// GetErrors may write into the caller's arrays. It is static and not readonly, so changing
        /// it affects every instance.
        /// </summary>
        internal static int MAX_ERRORS = 20;

        /// <summary>
        /// Only stores the log; no driver exists until Start is called.
        /// </summary>
        public DriverWrapper(CommandHistory theCommandLog)
        {   // inetialize the CommandHistory
            this.mCommandLog = theCommandLog;
        }

        /// <summary>
        /// Blocks until driver creation finishes; a failure reaches the caller as an exception
        /// rather than through a return value.
        /// </summary>
        public void Start()
        {
            Exception error = null;
            // The lambda captures the local error, so an exception from the worker thread is
            // handed back to this thread instead of escaping the thread unhandled, which would end
            // the process.
            Thread t = new Thread(() => { try { CreateDriver(); } catch (Exception e) { error = e; } });
            // The apartment state must be set before the thread starts; it cannot be changed once
            // the thread is running.
            t.SetApartmentState(ApartmentState.MTA); //run driver in thread MTA as IVI requires
            t.Start();
            // Join blocks the caller until the driver object exists or creation has thrown, so
            // mDriver is set when Start returns. An exception thrown inside CreateDriver is kept
            // and thrown to the caller after Join.
            t.Join();
            // The thrown object is the one CreateDriver built, whose InnerException holds the
            // original driver error.
            if (error != null)
                throw error;
        }

        /// <summary>
        /// Creates the COM object only on an MTA thread. Start always runs this on one, so the else
        /// branch is reached only if the method is called from another thread.
        /// </summary>
        private void CreateDriver()
        {
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.MTA)
            {
                try
                {
                    // Assigning the field here makes the driver visible to the Start caller after
                    // Join; if construction throws, mDriver keeps its earlier value (null on the
                    // first call).
                    mDriver = new Keysight.KtM9188.Interop.KtM9188Class();
                }
                catch (Exception e)
                {
                    string s = "Driver initialization failed. " + e.Message;
                    ErrorReporter.ReportError(s, e);
                    // The exception is reported, then thrown again. Start throws it to its caller.
                    throw new Exception(s, e);
                }
            }
            else
                throw new Exception("Please create IVI-COM driver in a thread with ApartmentState.MTA");
        }

        //**********************************
        //Properties required by IInstr Interface for SFP, same as SCPI Driver

        public String SoftwareModuleName
        {
            // Unlike InstrumentModel, this getter has no try block, so it throws when the driver
            // is missing or the identity query fails.
            get { return mDriver.Identity.InstrumentModel; }
        }

        //Get instrument Id from driver
        public String Id
        {
            // Any exception, including a NullReferenceException before Start, yields the fixed
            // fallback text instead of propagating.
            get
            {
                try
                {
                    return mDriver.Identity.Identifier;
                }
                catch
                {
                    return "KtM9188";
                }
            }
        }

        //Get driver Revision
        public String DriverRev
        {
            // Same fallback pattern as Id, with "Unknown" as the default; HwRev, InstrumentModel
            // and SerialNumber below follow it too.
            get
            {
                try
                {
                    return mDriver.Identity.Revision;
                }
                catch
                {
                    return "Unknown";
                }
            }
        }


        public String HwRev
        {
            get
            {
                try
                {
                    return mDriver.Identity.InstrumentFirmwareRevision;
                }
                catch
                {
                    return ("Unknown");
                }
            }
        }


        public String InstrumentModel
        {
            get
            {
                try
                {
                    return mDriver.Identity.InstrumentModel;
                }
                catch
                {
                    return ("Unknown");
                }
            }
        }

        //  Show System Options
        public String SystemOptions
        {
            get
            {
                // Fixed text; no driver query is made.
                return "Unknown";
            }
        }

        /// <summary>
        /// Expression-bodied property, so each read builds a new dictionary and a caller's changes
        /// to the returned map are not kept. This class reads only its values, in SupportedModels.
        /// </summary>
        public static Dictionary<string, string> VidPidToModelMap => new Dictionary<string, string> { { "15BC:12CD", "M9188A" } };



        public String SupportedModels
        {
            get
            {
                try
                {
                    // Collects the model names in the map's enumeration order and joins them with
                    // commas and no spaces; with the single entry the result is "M9188A". Any
                    // exception yields an empty string.
                    var models = new List<string>();
                    foreach (KeyValuePair<string, string> o in VidPidToModelMap)
                    {
                        models.Add(o.Value);
                    }
                    return string.Join(",", models.ToArray());
                }
                catch
                {
                    return "";
                }
            }
        }

        public String SerialNumber
        {
            get
            {
                try
                {
                    // Reads from the driver's System interface rather than Identity.
                    return mDriver.System.SerialNumber;
                }
                catch
                {
                    return "Unknown";
                }
            }
        }

        //*********************************
        //functions required by IInstr Interface for SFP, same as SCPI Driver
        /// <summary>
        /// Driver Reset
        /// </summary>
        public void Reset()
        {
            try
            {
                // Logged before the call, so the history shows the reset even when it fails. A
                // failure is reported, not thrown, so the caller gets no signal from this method.
                mCommandLog.AddComCall("Utility.Reset");
                mDriver.Utility.Reset();
            }
            catch (Exception e)
            {
                ErrorReporter.ReportError("Driver reset failed. " + e.Message, e);
            }
        }

        /// <summary>
        /// Drive selftest
        /// </summary>
        /// <param name="result">0-Pass, 1-Fail</param>
        /// <param name="message"></param>
        public void SelfTest(ref int result, ref string message)
        {
            // The outputs are cleared before the driver call. A call that fails returns 1 (Fail)
            // and is reported through ErrorReporter.
            result = 0;
            message = "";
            try
            {
                mCommandLog.AddComCall("Utility.SelfTest", "TestResult", "TestMessage");
                // The driver fills both outputs by reference, and its values are passed back
                // unchanged when the call succeeds.
                mDriver.Utility.SelfTest(ref result, ref message);
            }
            catch (Exception e)
            {
                result = 1;
                ErrorReporter.ReportError("Driver selfTest failed. " + e.Message, e);
            }
        }

        /// <summary>
        /// Driver GetErrors
        /// </summary>
        /// <param name="count"></param>
        /// <param name="errorCode"></param>
        /// <param name="errorMessage"></param>
        public void GetErrors(ref int count, ref int[] errorCode, ref string[] errorMessage)
        {
            // count doubles as the write index into the caller's arrays, which must hold one slot
            // per error returned, up to MAX_ERRORS. Example: two queued errors then code 0 give
            // three ErrorQuery calls, count 2, and slots 0 and 1 filled.
            count = 0;
            int nErrorCode = 0;
            string strErrorMessage = "";

            try
            {
                // One log entry covers the whole loop, however many queries follow.
                mCommandLog.AddComCall("Utility.ErrorQuery", "ErrorCode", "ErrorMessage");
                for (int i = 0; i < MAX_ERRORS; i++)
                {
                    mDriver.Utility.ErrorQuery(ref nErrorCode, ref strErrorMessage);
                    // Code 0 ends the read, and that zero entry itself is not stored.
                    if (nErrorCode == 0)    // No error
                    {
                        break;
                    }

                    errorCode[count] = nErrorCode;
                    errorMessage[count++] = strErrorMessage;
                }
            }
            catch (Exception e)
            {
                // On an exception, any entries already collected are replaced by a single entry in
                // slot 0 with code 1 and the exception message.
                count = 1;
                errorCode[0] = 1;
                errorMessage[0] = e.Message;
            }
        }

        /// <summary>
        /// Explicit interface implementation, so it is reachable only through an IInstr reference.
        /// Start must have run first: with a null driver no driver call is made and true is still
        /// returned.
        /// </summary>
        bool IInstr.Initialize(string resourceDescriptor, bool id, bool reset, bool simulation, string[] simModels, string optional)
        {
            bool result = false;

            StringBuilder driverSetup = new StringBuilder();
            StringBuilder modelParms = new StringBuilder();
            // Simulate driver and the Model sims.

            this.mResourceDescriptor = resourceDescriptor;

            try
            {

                if (mDriver != null)
                {
                    // Example: simulation true, simModels {"M9188A"}, optional "X=1" gives
                    // "simulate=true,DriverSetup=Model=M9188A, X=1". Model and optional parts are
                    // joined by ", " and appended after a bare comma.
                    driverSetup.Append(simulation ? "simulate=true" : "simulate=false");
                    // Only the first model is used, and an empty array leaves Model out.
                    // modelParms is still empty at this point, so its separator check adds
                    // nothing.
                    if (simModels.Length > 0)
                    {
                        if (modelParms.Length > 0)
                            modelParms.Append(", ");
                        modelParms.Append("Model=").Append(simModels[0]);
                    }
                    if (!string.IsNullOrEmpty(optional))
                    {
                        if (modelParms.Length > 0)
                            modelParms.Append(", ");
                        modelParms.Append(optional);
                    }
                    // DriverSetup is added only when there is a model or optional text. With
                    // neither, the whole string is "simulate=true" or "simulate=false".
                    if (modelParms.Length > 0)
                    {
                        if (driverSetup.Length > 0)
                            driverSetup.Append(",");
                        driverSetup.Append("DriverSetup=");
                        driverSetup.Append(modelParms);
                    }

                    // The id and reset flags go straight to the driver; the driver reads
                    // simulation only through the setup string.
                    mDriver.Initialize(resourceDescriptor, id, reset, driverSetup.ToString());
                }

                result = true;
            }
            catch (Exception e)
            {
                // The failure is both reported and thrown, with the original exception as the
                // inner one.
                ErrorReporter.ReportError("Driver initialization failed. " + e.Message, e);
                throw new Exception("Driver initialization failed. " + e.Message, e);
            }
            return result;
        }


        /// <summary>
        /// All exceptions, including a NullReferenceException before Start, are swallowed, so Close
        /// can be called in any state.
        /// </summary>
        public void Close()
        {
            try
            {
                mDriver.Close();
            }
            catch
            {
                // do nothing
            }
        }

        public String ResourceDescriptor
        {
            get { return mResourceDescriptor; }
        }

        // This property indicates whether or not the driver is actually in simulation mode.
        public bool SimulationMode
        {
            // Asks the driver each time instead of keeping the simulation flag given to
            // Initialize; it throws if the driver was never created.
            get { return mDriver.DriverOperation.Simulate; }
        }

        private string TestString;
        private int TestInt;
        /// <summary>
        /// TestString1 and TestInt1 only store the value and print it through Debug.Print; they
        /// never touch the driver.
        /// </summary>
        public string TestString1
        {
            set
            {
                TestString = value;
                Keysight.ModularInstruments.Common.Sfp.Debug.Print("Wrapper TestString1 method, value=" + value);
            }
            get { return TestString; }
        }

        public int TestInt1
        {
            set
            {
                TestInt = value;
                Keysight.ModularInstruments.Common.Sfp.Debug.Print("Wrapper TestInt1 method, value=" + value);
            }
            get { return TestInt; }
        }

        // Returns a fixed description of the instrument configuration.
        public object InstrumentConfiguration
        {
            // Fixed text; no driver query is made.
            get { return "Example configuration information"; }
        }

        //***************************************************
        //Python call methods to select applications
        //Device configuration
        //configure function
        /// <summary>
        /// Configure standard waveform
        /// </summary>
        /// <param name="Channel"></param>
        /// <param name="nOutputMode">V or I</param>
        /// <param name="nOutputFunction">DC, Sine, Square, Pulse, or Ramp</param>
        /// <param name="dAmplitude"></param>
        /// <param name="dOffSetLvl"></param>
        /// <param name="dPhaseShift"></param>
        /// <param name="dFrequency"></param>
        /// <param name="dDutyCycle"></param>
        /// <returns></returns>
        public bool ConfigureStdWaveform(int Channel, int nOutputMode, int nOutputFunction, double dAmplitude, double dOffSetLvl, double dPhaseShift, double dFrequency, double dDutyCycle)
        {
            // result is never set to false. Driver failures are not caught here and propagate to
            // the caller.
            bool result = true;

            Keysight.KtM9188.Interop.KtM9188OutputModeEnum nMode;
            Keysight.KtM9188.Interop.KtM9188StdWaveformEnum nFunction;
            // The channel number becomes the driver's output key, e.g. Channel 3 gives "Output3",
            // with no range check here. For the mode below, 1 selects current and every other
            // value selects voltage.
            string output = "Output" + Channel;

            //convert mode
            if (nOutputMode == 1)
                nMode = Keysight.KtM9188.Interop.KtM9188OutputModeEnum.KtM9188OutputModeCurrent;
            else
                nMode = Keysight.KtM9188.Interop.KtM9188OutputModeEnum.KtM9188OutputModeVoltage;

            //convert Funtion
            switch (nOutputFunction)
            {
                // Each case maps the integer to the enum member with the same value, so known
                // codes pass through unchanged and any other code falls back to Sine.
                case (int)Keysight.KtM9188.Interop.KtM9188StdWaveformEnum.KtM9188StdWaveformDC:
                    nFunction = Keysight.KtM9188.Interop.KtM9188StdWaveformEnum.KtM9188StdWaveformDC;
                    break;
                case (int)Keysight.KtM9188.Interop.KtM9188StdWaveformEnum.KtM9188StdWaveformSine:
                    nFunction = Keysight.KtM9188.Interop.KtM9188StdWaveformEnum.KtM9188StdWaveformSine;
                    break;
                case (int)Keysight.KtM9188.Interop.KtM9188StdWaveformEnum.KtM9188StdWaveformSquare:
                    nFunction = Keysight.KtM9188.Interop.KtM9188StdWaveformEnum.KtM9188StdWaveformSquare;
                    break;
                case (int)Keysight.KtM9188.Interop.KtM9188StdWaveformEnum.KtM9188StdWaveformPulse:
                    nFunction = Keysight.KtM9188.Interop.KtM9188StdWaveformEnum.KtM9188StdWaveformPulse;
                    break;
                case (int)Keysight.KtM9188.Interop.KtM9188StdWaveformEnum.KtM9188StdWaveformRamp:
                    nFunction = Keysight.KtM9188.Interop.KtM9188StdWaveformEnum.KtM9188StdWaveformRamp;
                    break;
                default:
                    nFunction = Keysight.KtM9188.Interop.KtM9188StdWaveformEnum.KtM9188StdWaveformSine;
                    break;
            }

            // Logged before the driver call, with the enum names rather than their numbers.
            mCommandLog.AddComCall("Outputs.get_Item(\"" + output + "\").StandardWaveform.ConfigureFunction",
                        nMode.ToString(), nFunction.ToString(), dAmplitude, dOffSetLvl, dPhaseShift, dFrequency, dDutyCycle);
            mDriver.Outputs[output].StandardWaveform.ConfigureFunction(nMode, nFunction, dAmplitude, dOffSetLvl,
                        dPhaseShift, dFrequency, dDutyCycle);

            return result;
        }

        /// <summary>
        /// Configure standard waveform channel group
        /// </summary>
        /// <param name="nGroup"></param>
        /// <param name="nOutputMode"></param>
        /// <param name="nOutputFunction"></param>
        /// <param name="dAmplitude"></param>
        /// <param name="dOffSetLvl"></param>
        /// <param name="dPhaseShift"></param>
        /// <param name="dFrequency"></param>
        /// <param name="dDutyCycle"></param>
        /// <returns></returns>
        public bool GroupConfigureStdWaveform(int nGroup, int nOutputMode, int nOutputFunction, double dAmplitude, double dOffSetLvl, double dPhaseShift, double dFrequency, double dDutyCycle)
        {
            // result is never set to false; driver exceptions propagate, and any group call
            // already made stays applied.
            bool result = true;

            // Every slot of these 16-element arrays holds the same scalar, and the same arrays are
            // handed to each group call below.
            double[] dAmplitude_Arr = new double[16];
            double[] dOffSetLvl_Arr = new double[16];
            double[] dPhaseShift_Arr = new double[16];
            double[] dFrequency_Arr = new double[16];
            double[] dDutyCycle_Arr = new double[16];

            Keysight.KtM9188.Interop.KtM9188OutputModeEnum nMode;
            Keysight.KtM9188.Interop.KtM9188StdWaveformEnum nFunction;
            int i;

            //convert mode
            if (nOutputMode == 1)
                nMode = Keysight.KtM9188.Interop.KtM9188OutputModeEnum.KtM9188OutputModeCurrent;
            else
                nMode = Keysight.KtM9188.Interop.KtM9188OutputModeEnum.KtM9188OutputModeVoltage;

            //convert Funtion
            switch (nOutputFunction)
            {
                case (int)Keysight.KtM9188.Interop.KtM9188StdWaveformEnum.KtM9188StdWaveformDC:
                    nFunction = Keysight.KtM9188.Interop.KtM9188StdWaveformEnum.KtM9188StdWaveformDC;
                    break;
                case (int)Keysight.KtM9188.Interop.KtM9188StdWaveformEnum.KtM9188StdWaveformSine:
                    nFunction = Keysight.KtM9188.Interop.KtM9188StdWaveformEnum.KtM9188StdWaveformSine;
                    break;
                case (int)Keysight.KtM9188.Interop.KtM9188StdWaveformEnum.KtM9188StdWaveformSquare:
                    nFunction = Keysight.KtM9188.Interop.KtM9188StdWaveformEnum.KtM9188StdWaveformSquare;
                    break;
                case (int)Keysight.KtM9188.Interop.KtM9188StdWaveformEnum.KtM9188StdWaveformPulse:
                    nFunction = Keysight.KtM9188.Interop.KtM9188StdWaveformEnum.KtM9188StdWaveformPulse;
                    break;
                case (int)Keysight.KtM9188.Interop.KtM9188StdWaveformEnum.KtM9188StdWaveformRamp:
                    nFunction = Keysight.KtM9188.Interop.KtM9188StdWaveformEnum.KtM9188StdWaveformRamp;
                    break;
                default:
                    nFunction = Keysight.KtM9188.Interop.KtM9188StdWaveformEnum.KtM9188StdWaveformSine;
                    break;
            }

            //Convert Array
            for (i = 0; i < 16; i++)
            {
                dAmplitude_Arr[i] = dAmplitude;
                dOffSetLvl_Arr[i] = dOffSetLvl;
                dPhaseShift_Arr[i] = dPhaseShift;
                dFrequency_Arr[i] = dFrequency;
                dDutyCycle_Arr[i] = dDutyCycle;
            }

            // nGroup 2 makes two calls, for 9to12 and 13to16; 3 makes one call for All; any other
            // value, including 0 and 1, makes two calls, for 1to4 and 5to8. Example: nGroup 2
            // configures outputs 9 to 16 in two steps.
            switch (nGroup)
            {
                case 2:
                    mCommandLog.AddComCall("Outputs.GroupConfigureStdWaveform",
                    "KtM9188ChannelGroup9to12", nMode.ToString(), nFunction.ToString(), dAmplitude + "[4]", dOffSetLvl + "[4]", dPhaseShift + "[4]", dFrequency + "[4]", dDutyCycle + "[4]");
                    // Each driver call gets its own locals for the ref parameters, and they all
                    // refer to the arrays built above.
                    double[] pdAmplitude1 = dAmplitude_Arr;
                    double[] pdOffSetLvl1 = dOffSetLvl_Arr;
                    double[] pdPhaseShift1 = dPhaseShift_Arr;
                    double[] pdFrequency1 = dFrequency_Arr;
                    double[] pdDutyCycle1 = dDutyCycle_Arr;
                    mDriver.Outputs.GroupConfigureStdWaveform(Keysight.KtM9188.Interop.KtM9188ChannelGroupEnum.KtM9188ChannelGroup9to12, nMode, nFunction, ref pdAmplitude1, ref pdOffSetLvl1, ref pdPhaseShift1, ref pdFrequency1, ref pdDutyCycle1);
                    mCommandLog.AddComCall("Outputs.GroupConfigureStdWaveform",
                    "KtM9188ChannelGroup13to16", nMode.ToString(), nFunction.ToString(), dAmplitude + "[4]", dOffSetLvl + "[4]", dPhaseShift + "[4]", dFrequency + "[4]", dDutyCycle + "[4]");
                    double[] pdAmplitude2 = dAmplitude_Arr;
                    double[] pdOffSetLvl2 = dOffSetLvl_Arr;
                    double[] pdPhaseShift2 = dPhaseShift_Arr;
                    double[] pdFrequency2 = dFrequency_Arr;
                    double[] pdDutyCycle2 = dDutyCycle_Arr;
                    // If the first group call threw, this second call and its log entry are
                    // skipped.
                    mDriver.Outputs.GroupConfigureStdWaveform(Keysight.KtM9188.Interop.KtM9188ChannelGroupEnum.KtM9188ChannelGroup13to16, nMode, nFunction, ref pdAmplitude2, ref pdOffSetLvl2, ref pdPhaseShift2, ref pdFrequency2, ref pdDutyCycle2);
                    break;
                case 3:
                    mCommandLog.AddComCall("Outputs.GroupConfigureStdWaveform",
                    "KtM9188ChannelGroupAll", nMode.ToString(), nFunction.ToString(), dAmplitude + "[16]", dOffSetLvl + "[16]", dPhaseShift + "[16]", dFrequency + "[16]", dDutyCycle + "[16]");
                    double[] pdAmplitude = dAmplitude_Arr;
                    double[] pdOffSetLvl = dOffSetLvl_Arr;
                    double[] pdPhaseShift = dPhaseShift_Arr;
                    double[] pdFrequency = dFrequency_Arr;
                    double[] pdDutyCycle = dDutyCycle_Arr;
                    mDriver.Outputs.GroupConfigureStdWaveform(Keysight.KtM9188.Interop.KtM9188ChannelGroupEnum.KtM9188ChannelGroupAll, nMode, nFunction, ref pdAmplitude, ref pdOffSetLvl, ref pdPhaseShift, ref pdFrequency, ref pdDutyCycle);
                    break;
                default:
                    mCommandLog.AddComCall("Outputs.GroupConfigureStdWaveform",
                    "KtM9188ChannelGroup1to4", nMode.ToString(), nFunction.ToString(), dAmplitude + "[4]", dOffSetLvl + "[4]", dPhaseShift + "[4]", dFrequency + "[4]", dDutyCycle + "[4]");
                    double[] pdAmplitude3 = dAmplitude_Arr;
                    double[] pdOffSetLvl3 = dOffSetLvl_Arr;
                    double[] pdPhaseShift3 = dPhaseShift_Arr;
                    double[] pdFrequency3 = dFrequency_Arr;
                    double[] pdDutyCycle3 = dDutyCycle_Arr;
                    // Same two-step pattern for the lower outputs; a throw here skips the 5to8
                    // call.
                    mDriver.Outputs.GroupConfigureStdWaveform(Keysight.KtM9188.Interop.KtM9188ChannelGroupEnum.KtM9188ChannelGroup1to4, nMode, nFunction, ref pdAmplitude3, ref pdOffSetLvl3, ref pdPhaseShift3, ref pdFrequency3, ref pdDutyCycle3);
                    mCommandLog.AddComCall("Outputs.GroupConfigureStdWaveform",
                    "KtM9188ChannelGroup5to8", nMode.ToString(), nFunction.ToString(), dAmplitude + "[4]", dOffSetLvl + "[4]", dPhaseShift + "[4]", dFrequency + "[4]", dDutyCycle + "[4]");
                    double[] pdAmplitude4 = dAmplitude_Arr;
                    double[] pdOffSetLvl4 = dOffSetLvl_Arr;
                    double[] pdPhaseShift4 = dPhaseShift_Arr;
                    double[] pdFrequency4 = dFrequency_Arr;
                    double[] pdDutyCycle4 = dDutyCycle_Arr;
                    mDriver.Outputs.GroupConfigureStdWaveform(Keysight.KtM9188.Interop.KtM9188ChannelGroupEnum.KtM9188ChannelGroup5to8, nMode, nFunction, ref pdAmplitude4, ref pdOffSetLvl4, ref pdPhaseShift4, ref pdFrequency4, ref pdDutyCycle4);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Set Arbitrary waveform Data
        /// </summary>
        /// <param name="Channel"></param>
        /// <param name="ArbitraryData"></param>
        /// <returns></returns>
        public bool SetArbWaveformData(int Channel, double[] ArbitraryData)
        {
            bool result = true;

            string output = "Output" + Channel;

            // Logs only the sample count, e.g. "[1024]" for a 1024-point array, not the data. A
            // null array throws here, before any driver call.
            mCommandLog.AddComSetProperty("Outputs.get_Item(" + output + ").ArbitraryWaveform.Create", "[" + ArbitraryData.Length.ToString() + "]");
            double[] pnArbitraryData = ArbitraryData;
            // The caller's array goes through a local because the driver takes it by ref.
            mDriver.Outputs[output].ArbitraryWaveform.Create(ref pnArbitraryData);

            return result;
        }

        /// <summary>
        /// Configure Arbitrary waveform
        /// </summary>
        /// <param name="Channel"></param>
        /// <param name="ArbitraryData"></param>
        /// <param name="nPlaybackMode"></param>
        /// <param name="nBurstCount"></param>
        /// <param name="nSamplePeriod"></param>
        /// <returns></returns>
        public bool ConfigureArbWaveform(int Channel, double[] ArbitraryData, int nPlaybackMode, int nBurstCount, int nSamplePeriod)
        {
            // Runs in a fixed order: data, playback mode, burst count only in burst mode, then
            // sampling period. An exception at any step leaves the earlier steps applied and skips
            // the rest.
            bool result = true;

            string output = "Output" + Channel;

            //Create arbitrary waveform.
            SetArbWaveformData(Channel, ArbitraryData);

            //set output waveform playback mode
            mCommandLog.AddComSetProperty("Outputs.get_Item(" + output + ").ArbitraryWaveform.PlaybackMode", Enum.GetName(typeof(Keysight.KtM9188.Interop.KtM9188PlaybackModeEnum), nPlaybackMode));
            // Enum.GetName returns null for a code with no enum member, so the log shows nothing
            // for it. The cast itself does not check the value.
            mDriver.Outputs[output].ArbitraryWaveform.PlaybackMode = (Keysight.KtM9188.Interop.KtM9188PlaybackModeEnum)nPlaybackMode;

            //Only set burst count if in burst mode..
            if (nPlaybackMode == (int)Keysight.KtM9188.Interop.KtM9188PlaybackModeEnum.KtM9188PlaybackModeBurst)
            {
                // In any other mode nBurstCount is ignored, and no log entry is written for it.
                mCommandLog.AddComSetProperty("Outputs.get_Item(" + output + ").ArbitraryWaveform.BurstCount", nBurstCount);
                mDriver.Outputs[output].ArbitraryWaveform.BurstCount = nBurstCount;
            }

            //set output waveform sample period
            mCommandLog.AddComSetProperty("Outputs.get_Item(" + output + ").ArbitraryWaveform.SamplingPeriod", nSamplePeriod);
            // Sampling period is an integer here and is passed to the driver unchanged.
            mDriver.Outputs[output].ArbitraryWaveform.SamplingPeriod = nSamplePeriod;

            return result;
        }

        //Channel output mode
        public bool SetChannelOutputMode(int Channel, int nOutputMode)
        {
            // The integer is cast to the enum without a check. The log shows the enum name, or
            // nothing when the code matches no member.
            bool result = true;
            string output = "Output" + Channel;

            mCommandLog.AddComSetProperty("Outputs.get_Item(" + output + ").OutputMode", Enum.GetName(typeof(Keysight.KtM9188.Interop.KtM9188OutputModeEnum), nOutputMode));
            mDriver.Outputs[output].OutputMode = (Keysight.KtM9188.Interop.KtM9188OutputModeEnum)nOutputMode;

            return result;
        }

        public int GetChannelOutputMode(int Channel)
        {
            string output = "Output" + Channel;
            // Returns the enum's numeric value, the same code SetChannelOutputMode accepts.
            Keysight.KtM9188.Interop.KtM9188OutputModeEnum nOutputMode = mDriver.Outputs[output].OutputMode;

            return (int)nOutputMode;
        }

        //Channel output function
        public void SetChannelOutputFunction(int Channel, int nOutputFunction)
        {
            string output = "Output" + Channel;

            mCommandLog.AddComSetProperty("Outputs.get_Item(\"" + output + "\").StandardWaveform.Function", Enum.GetName(typeof(Keysight.KtM9188.Interop.KtM9188StdWaveformEnum), nOutputFunction));
            // Unchecked cast, as in SetChannelOutputMode. This sets the standard function alone,
            // unlike ConfigureStdWaveform, which sets all its parameters in one call.
            mDriver.Outputs[output].StandardWaveform.Function = (Keysight.KtM9188.Interop.KtM9188StdWaveformEnum)nOutputFunction;
        }

        public int GetChannelOutputFunction(int Channel)
        {
            int nOutput;
            string output = "Output" + Channel;
            // Arbitrary output is reported as 4 without reading the standard function. Otherwise
            // the standard function's enum value is returned, so the caller gets one code for both
            // cases.
            Keysight.KtM9188.Interop.KtM9188OutputWaveformEnum nOutputFunc = mDriver.Outputs[output].OutputWaveform;

            if (nOutputFunc == Keysight.KtM9188.Interop.KtM9188OutputWaveformEnum.KtM9188OutputWaveformArbitrary)
            {
                nOutput = 4;    // Arbitrary
            }
            else
            {
                Keysight.KtM9188.Interop.KtM9188StdWaveformEnum nFunction = mDriver.Outputs[output].StandardWaveform.Function;
                nOutput = (int)nFunction;
            }

            return nOutput;
        }

        //Channel output amplitude
        public void SetChannelOutputAmplitude(int Channel, double dAmplitude)
        {
            // The setter and getter pairs below share one pattern: the write is logged, then the
            // driver property is set. There is no catch, so driver errors propagate, and reads are
            // not logged.
            string output = "Output" + Channel;

            mCommandLog.AddComSetProperty("Outputs.get_Item(\"" + output + "\").StandardWaveform.Amplitude", dAmplitude);
            mDriver.Outputs[output].StandardWaveform.Amplitude = dAmplitude;
        }

        public double GetChannelOutputAmplitude(int Channel)
        {
            string output = "Output" + Channel;
            double dAmplitude = mDriver.Outputs[output].StandardWaveform.Amplitude;

            return dAmplitude;
        }

        //Channel output offset
        public void SetChannelOutputOffsetLvl(int Channel, double dOffsetLevel)
        {
            string output = "Output" + Channel;

            mCommandLog.AddComSetProperty("Outputs.get_Item(\"" + output + "\").StandardWaveform.OffsetLevel", dOffsetLevel);
            mDriver.Outputs[output].StandardWaveform.OffsetLevel = dOffsetLevel;
        }

        public double GetChannelOutputOffsetLvl(int Channel)
        {
            double dOffsetLvl;
            string output = "Output" + Channel;

            dOffsetLvl = mDriver.Outputs[output].StandardWaveform.OffsetLevel;

            return dOffsetLvl;
        }

        //Channel output Frequency
        public void SetChannelOutputFrequency(int Channel, double dFrequency)
        {
            string output = "Output" + Channel;
            mCommandLog.AddComSetProperty("Outputs.get_Item(\"" + output + "\").StandardWaveform.Frequency", dFrequency);
            mDriver.Outputs[output].StandardWaveform.Frequency = dFrequency;
        }

        public double GetChannelOutputFrequency(int Channel)
        {
            double dFrequency;
            string output = "Output" + Channel;

            dFrequency = mDriver.Outputs[output].StandardWaveform.Frequency;

            return dFrequency;
        }

        //Channel output PhaseShift
        public void SetChannelOutputPhaseShift(int Channel, double dPhaseShift)
        {
            string output = "Output" + Channel;
            mCommandLog.AddComSetProperty("Outputs.get_Item(\"" + output + "\").StandardWaveform.PhaseShift", dPhaseShift);
            mDriver.Outputs[output].StandardWaveform.PhaseShift = dPhaseShift;
        }

        public double GetChannelOutputPhaseShift(int Channel)
        {
            double dPhaseShift;
            string output = "Output" + Channel;

            dPhaseShift = mDriver.Outputs[output].StandardWaveform.PhaseShift;

            return dPhaseShift;
        }

        //Channel output duty cycle
        public void SetChannelOutputDutyCycle(int Channel, double dDutyCycle)
        {
            string output = "Output" + Channel;
            mCommandLog.AddComSetProperty("Outputs.get_Item(\"" + output + "\").StandardWaveform.DutyCycleHigh", dDutyCycle);
            // Duty cycle maps to the driver's DutyCycleHigh property.
            mDriver.Outputs[output].StandardWaveform.DutyCycleHigh = dDutyCycle;
        }

        public double GetChannelOutputDutyCycle(int Channel)
        {
            double dDutyCycle;
            string output = "Output" + Channel;

            dDutyCycle = mDriver.Outputs[output].StandardWaveform.DutyCycleHigh;

            return dDutyCycle;
        }

        // command OUTP[1|2]:ARB:MODE
        //Please note that the module has a second playback mode entitled, "Enable",
        //but according to the programming manual, it is very similar to the KtM9180 series instrument
        //"Burst" mode so is not included by this driver and is undocumented in this manual.
        public void SetChannelPlayBackMode(int Channel, int nPlaybackMode)
        {
            string output = "Output" + Channel;
            mCommandLog.AddComSetProperty("Outputs.get_Item(\"" + output + "\").ArbitraryWaveform.PlaybackMode", nPlaybackMode);
            // Logs the raw integer, not the enum name that ConfigureArbWaveform logs for the same
            // property.
            mDriver.Outputs[output].ArbitraryWaveform.PlaybackMode = (Keysight.KtM9188.Interop.KtM9188PlaybackModeEnum)nPlaybackMode;
        }

        public int GetChannelPlayBackMode(int Channel)
        {
            string output = "Output" + Channel;
            // Returns the enum's numeric value, the code SetChannelPlayBackMode accepts.
            int nPlaybackMode = (int)mDriver.Outputs[output].ArbitraryWaveform.PlaybackMode;

            return nPlaybackMode;
        }

        public void SetChannelOutputBurstCount(int Channel, int nBurstCount)
        {
            string output = "Output" + Channel;
            mCommandLog.AddComSetProperty("Outputs.get_Item(\"" + output + "\").ArbitraryWaveform.BurstCount", nBurstCount);
            // Writes the burst count whatever the playback mode is, unlike ConfigureArbWaveform.
            mDriver.Outputs[output].ArbitraryWaveform.BurstCount = nBurstCount;
        }

        public int GetChannelOutputBurstCount(int Channel)
        {
            string output = "Output" + Channel;
            int nBurstCount = mDriver.Outputs[output].ArbitraryWaveform.BurstCount;

            return nBurstCount;
        }

        public void SetChannelOutputSamplingPeriod(int Channel, int nSamplingPeriod)
        {
            string output = "Output" + Channel;
            mCommandLog.AddComSetProperty("Outputs.get_Item(\"" + output + "\").ArbitraryWaveform.SamplingPeriod", nSamplingPeriod);
            mDriver.Outputs[output].ArbitraryWaveform.SamplingPeriod = nSamplingPeriod;
        }

        public int GetChannelOutputSamplingPeriod(int Channel)
        {
            string output = "Output" + Channel;
            int nSamplingPeriod = mDriver.Outputs[output].ArbitraryWaveform.SamplingPeriod;

            return nSamplingPeriod;
        }

        //chassis REF_CLK
        //0---"Internal", 1---"PXI", 2---"External_IN", Deprecated: 3---"External_Out"
        // Updated -- never gets set 3 anymore, just 0-2; always use this to read; never returns 3 but must check for it still
        public int RefClockSource
        {
            get
            {
                string strSource = "";

                // The driver fills strSource by reference. Reads are not logged.
                mDriver.GetReferenceClockSource(ref strSource);
                // The match ignores case through ToUpper, e.g. "External_In" gives 2. Unknown or
                // empty text gives 0, the same as Internal.
                switch (strSource.ToUpper())
                {
                    case "INTERNAL":
                        return 0;
                    case "PXI":
                        return 1;
                    case "EXTERNAL_IN":
                        return 2;
                    case "EXTERNAL_OUT":        // Deprecated value--never should get this.
                        return 3;
                    default:
                        return 0;
                }

            }

            set
            {
                string strSource = "";

                // Values outside 0 to 3, e.g. -1 or 7, select "Internal".
                switch (value)
                {
                    case 0:
                        strSource = "Internal";
                        break;
                    case 1:
                        strSource = "PXI";
                        break;
                    case 2:
                        strSource = "External_IN";
                        break;
                    case 3:
                        strSource = "External_OUT"; // Deprecated -- should never get this.
                        break;
                    default:
                        strSource = "Internal";
                        break;
                }

                // Logged before the attempt. A failure is reported, not thrown.
                mCommandLog.AddComCall("Outputs.SetReferenceClockSource", strSource);
                try
                {
                    mDriver.SetReferenceClockSource(strSource);
                }
                catch (Exception e)
                {
                    string str = "Unable to set reference clock source. " + e.Message;
                    ErrorReporter.ReportError(str, e);
                }
            }
        }

        //Outputs Enabled
        public void OutputEnable(int Channel, bool bEnabled)
        {
            string output = "Output" + Channel;
            // Logged before the try, so an entry is written even when the driver rejects the
            // change. The failure is reported, not thrown.
            mCommandLog.AddComSetProperty("Outputs.get_Item(\"" + output + "\").Enabled", bEnabled);
            try
            {
                mDriver.Outputs[output].Enabled = bEnabled;
            }
            catch (Exception e)
            {
                string s = "Unable to perform Outputs Enable. " + e.Message;
                ErrorReporter.ReportError(s, e);
            }
        }

        public bool OutputEnabled(int Channel)
        {
            string output = "Output" + Channel;

            // No catch here, so a driver failure propagates, unlike OutputEnable.
            return mDriver.Outputs[output].Enabled;
        }

        //GroupEnable
        public void GroupOutputEnable(int nGroup, bool bEnabled)
        {
            // Every one of the 16 entries gets the same value, so each addressed group is enabled
            // or disabled as a whole.
            var enableList = new bool[16];

            for (var i = 0; i < 16; i++)
                enableList[i] = bEnabled;

            try
            {
                // Same group mapping as GroupConfigureStdWaveform. Both calls of a pair are in one
                // try: if the first throws, the second is skipped and a single error is reported.
                switch (nGroup)
                {
                    case 2:     // ChannelGroup9to16 in this one function but channels needs to be input to driver as 2 groups of 4
                        mCommandLog.AddComCall("Outputs.GroupEnable", "KtM9188ChannelGroup9to12", bEnabled);
                        var enabledChannels9to12 = enableList;
                        mDriver.Outputs.GroupEnable(Keysight.KtM9188.Interop.KtM9188ChannelGroupEnum.KtM9188ChannelGroup9to12, ref enabledChannels9to12);
                        mCommandLog.AddComCall("Outputs.GroupEnable", "KtM9188ChannelGroup13to16", bEnabled);
                        var enabledChannels13to16 = enableList;
                        mDriver.Outputs.GroupEnable(Keysight.KtM9188.Interop.KtM9188ChannelGroupEnum.KtM9188ChannelGroup13to16, ref enabledChannels13to16);

                        break;
                    case 3:     //All
                        mCommandLog.AddComCall("Outputs.GroupEnable", "KtM9188ChannelGroupAll", bEnabled);
                        var enabledChannels = enableList;
                        mDriver.Outputs.GroupEnable(Keysight.KtM9188.Interop.KtM9188ChannelGroupEnum.KtM9188ChannelGroupAll, ref enabledChannels);
                        break;
                    default:    // Default none input case (0, or 1) -- group 1to8 needs to be 2 seperate calls
                        mCommandLog.AddComCall("Outputs.GroupEnable", "KtM9188ChannelGroup1to4", bEnabled);
                        var enabledChannels1to4 = enableList;
                        mDriver.Outputs.GroupEnable(Keysight.KtM9188.Interop.KtM9188ChannelGroupEnum.KtM9188ChannelGroup1to4, ref enabledChannels1to4);
                        mCommandLog.AddComCall("Outputs.GroupEnable", "KtM9188ChannelGroup5to8", bEnabled);
                        var enabledChannels5to8 = enableList;
                        mDriver.Outputs.GroupEnable(Keysight.KtM9188.Interop.KtM9188ChannelGroupEnum.KtM9188ChannelGroup5to8, ref enabledChannels5to8);
                        break;
                }
            }
            catch (Exception e)
            {
                string str = "Unable to perform GroupEnable. " + e.Message;
                ErrorReporter.ReportError(str, e);
            }
        }

        //0---Both Trigger and Event input or output are disabled; 1---trigger input enable; 2---event output enable
        //3---Trigger input from external; 4---cannot select EXTunderSFP; 5---trigger input from PXI star
        public int GetModuleTriggerorEventMode
        {
            get
            {
                // Reads both driver properties on each access and compares them exactly, with
                // case. Examples: trigger "EXT" gives 3; any trigger except "Software", "EXT" and
                // "PXI Star" gives 4; trigger "Software" with event "EXT" gives 1; trigger
                // "Software" with event "OFF" gives 0.
                int OutMode = 0;
                string strTriggerSource = TriggerSource;
                string strEventDestination = EventDestination;

                if (strTriggerSource != "Software")
                {
                    if (strTriggerSource == "EXT")
                        OutMode = 3;
                    else if (strTriggerSource == "PXI Star")
                        OutMode = 5;
                    else
                        OutMode = 4;
                }
                else if (strTriggerSource == "Software" && strEventDestination != "OFF")
                {
                    if (strEventDestination == "EXT")
                        OutMode = 1;
                    else
                        OutMode = 2;
                }
                else
                    OutMode = 0;

                return OutMode;
            }
        }

        //Event Destination Get and Set Settings
        public string EventDestination
        {
            // The getter is not logged. The setter logs, then passes the text unchanged, so only
            // values that match the strings compared in GetModuleTriggerorEventMode produce its
            // specific codes.
            get { return mDriver.Event.Destination; }
            set
            {
                mCommandLog.AddComSetProperty("Event.Destination", value);
                mDriver.Event.Destination = value;
            }
        }

        //trigger source get and set
        public string TriggerSource
        {
            // Same pattern as EventDestination: reads are not logged, writes are logged and then
            // passed through unchanged.
            get { return mDriver.Trigger.Source; }
            set
            {
                mCommandLog.AddComSetProperty("Trigger.Source", value);
                mDriver.Trigger.Source = value;
            }
        }

        //trigger edge get and set 0---Positive (rising) Slope, 1---Negative (falling) Slope
        public int TriggerSlope
        {
            // Returns the enum's numeric value. The setter casts without a check and logs the enum
            // name, or nothing for an unknown code.
            get { return (int)mDriver.Trigger.Slope; }
            set
            {
                mCommandLog.AddComSetProperty("Trigger.Slope", Enum.GetName(typeof(Keysight.KtM9188.Interop.KtM9188TriggerSlopeEnum), value));
                mDriver.Trigger.Slope = (Keysight.KtM9188.Interop.KtM9188TriggerSlopeEnum)value;
            }
        }

        //trigger intiate
        public void TriggerIniate()
        {
            // Logged before the try. A failure is reported, not thrown.
            mCommandLog.AddComCall("Trigger.Initiate");
            try
            {
                mDriver.Trigger.Initiate();
            }
            catch (Exception e)
            {
                string s = "Unable to initiate. " + e.Message;
                ErrorReporter.ReportError(s, e);
            }
        }

        //SendSoftwareTrigger
        public void SendSoftwareTrigger()
        {
            // Logged before the try. A failure is reported, not thrown, so the caller cannot tell
            // that the trigger was not sent.
            mCommandLog.AddComCall("Trigger.SendSoftwareTrigger");
            try
            {
                mDriver.Trigger.SendSoftwareTrigger();
            }
            catch (Exception e)
            {
                string s = "Unable to send SoftwareTrigger. " + e.Message;
                ErrorReporter.ReportError(s, e);
            }
        }

    }
}
