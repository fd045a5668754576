using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using Keysight.ModularInstruments.Common.Sfp;
using System.Windows.Threading;
using System.Reflection;
using System.Runtime.Remoting;
using Keysight.KtM9188;

namespace Keysight.ModularInstruments.M9188.SFP
{
    /// <summary>
    /// This class is a MarshalByRefObject, so a host in another AppDomain can call it through a
    /// proxy. The WPF App runs on its own STA thread, and every window operation is dispatched onto
    /// that thread.
    /// </summary>
    public class LiveSfp : MarshalByRefObject, ILiveSfp
    {
        #region Fields and Events
        private App mApp = null;

        // synchronization events
        private readonly ManualResetEvent mRunning = new ManualResetEvent(false);
        /// <summary>
        /// mClosed starts signalled because no window is open yet. mDone starts signalled because
        /// no message loop is running. mRunning is set only while the loop runs.
        /// </summary>
        private readonly ManualResetEvent mClosed = new ManualResetEvent(true);
        private readonly ManualResetEvent mDone = new ManualResetEvent(true);
        private readonly ManualResetEvent mUser = new ManualResetEvent(false);
        /// <summary>
        /// This is an AutoResetEvent, so each Set releases one wait in the refresh thread. It is
        /// used to stop that thread or to refresh early.
        /// </summary>
        private readonly AutoResetEvent mWakeUp = new AutoResetEvent(false);
        private readonly object mLock = new object();

        // outstanding exception from App thread
        private Exception mCachedException = null;

        // thread to manage auto-refresh
        private Thread mAutoRefreshThread;

        // auto-refresh period in seconds
        private double mAutoRefreshPeriod = 0.0;

        // auto-refresh flag
        private bool mAutoRefreshEnabled = false;

        // set when the refresh thread is asked to stop, so its wake-up is not a refresh request
        private volatile bool mStopRefresh = false;

        #endregion


        #region ILiveSfp methods
        public void Open(string resourceDescriptor, string options)
        {
            // The message loop thread is created only once. Later calls to Open reuse it and only
            // create a new window.
            if (mApp == null)
            {
                // we are creating a new application thread, so reset all events
                mRunning.Reset();
                mClosed.Set();
                // mDone is reset so that a signal left over from an earlier loop is not read below
                // as a startup failure.
                mDone.Reset();

                // clear any previous cached exceptions
                lock (mLock)
                {
                    mCachedException = null;
                }

                // create a separate task to run the application
                Thread t = new Thread(new ThreadStart(this.RunApp))
                {
                    Name = string.Format("RunApp  for {0}", AppDomain.CurrentDomain.FriendlyName)
                };

                // rendering app requires single threaded apartment state
                t.SetApartmentState(ApartmentState.STA);
                t.Start();

                // wait until application has either started or cached an exception
                WaitHandle[] waitableEvents = new WaitHandle[2] { mRunning, mDone };
                // Index 0 means mRunning was set just before Run. Index 1 means mDone was set
                // because RunApp ended, normally after caching an exception. The wait gives up
                // after 30 seconds.
                switch (WaitHandle.WaitAny(waitableEvents, 30000))
                {
                    case 0:
                        // application has started
                        break;

                    case 1:
                        // cached exception
                        RethrowCachedException();
                        // If no exception was cached, execution falls through to the check below.
                        // That check throws, because mApp is null and mRunning has been reset.
                        break;

                    default:

                        // timeout waiting for application to start
                        throw new TimeoutException("Timed out waiting for SFP creation");
                }
            }

            // This check also runs when the thread already existed. Both a live App and a running
            // loop are needed to open a window.
            if ((mApp != null) && (mRunning.WaitOne(0)))
            {
                // A signalled mClosed means no window is open. A second Open while a window is up
                // is rejected.
                if (mClosed.WaitOne(0))
                {
                    // reset closed event before creating new application instance
                    mClosed.Reset();

                    try
                    {
                        // normalize the resource descriptor
                        string normResourceDescriptor = resourceDescriptor.Replace(',', ';');

                        // dispatch task into App thread
                        GenericDelegates.NoOutputTwoInputs<string, string> createSfpDelegate = CreateSfp;
                        // BeginInvoke is used instead of Invoke so this thread can poll mDone and
                        // mClosed every 100 ms while the App thread works.
                        DispatcherOperation task = mApp.Dispatcher.BeginInvoke(createSfpDelegate, normResourceDescriptor, options);
                        TimeSpan span = new TimeSpan(0, 0, 0, 0, 100);
                        DispatcherOperationStatus status;

                        // wait until App thread has completed
                        do
                        {
                            // check for caught exception from App thread
                            if (mDone.WaitOne(0) || mClosed.WaitOne(0))
                            {
                                RethrowCachedException();
                                break;
                            }
                            // The loop continues only while the operation is Pending or Executing.
                            // Completed or Aborted ends it.
                            status = task.Wait(span);
                        }
                        while ((status == DispatcherOperationStatus.Pending) ||
                            (status == DispatcherOperationStatus.Executing));

                        // a window creation that failed and completed the operation left its error
                        RethrowCachedException();
                    }
                    catch (TargetInvocationException e)
                    {
                        // This unwraps the exception raised inside the dispatched delegate, so the
                        // caller sees the real error.
                        throw e.InnerException ?? e;
                    }
                }
                else
                    throw new Exception("SFP is already open");
            }
            else
                throw new Exception("Cannot open SFP, error starting application message loop");


        }

        public void Close()
        {
            // Close acts only when the loop is running and a window is open. Otherwise it does
            // nothing.
            if ((mRunning.WaitOne(0)) && (!mClosed.WaitOne(0)) && (mApp != null))
            {
                try
                {
                    // make sure that no refresh thread is busy accessing the instrument
                    ManageRefreshThread(false);

                    // dispatch task into App thread
                    GenericDelegates.NoOutputNoInput closeDelegate = CloseDelegate;
                    DispatcherOperation task = mApp.Dispatcher.BeginInvoke(closeDelegate);
                    TimeSpan span = new TimeSpan(0, 0, 0, 0, 100);
                    DispatcherOperationStatus status;

                    // wait until App thread has completed
                    do
                    {
                        // check for caught exception from App thread
                        if (mDone.WaitOne(0) || mClosed.WaitOne(0))
                        {
                            RethrowCachedException();
                            break;
                        }
                        status = task.Wait(span);
                    }
                    while ((status == DispatcherOperationStatus.Pending) ||
                         (status == DispatcherOperationStatus.Executing));
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException ?? e;
                }

                // wait until the user closes the user interface
                WaitHandle[] waitableEvents = new WaitHandle[2] { mClosed, mDone };
                // mClosed is set by OnSfpClosed when the window's Closed event fires. If neither
                // event is set within 15 seconds, Close throws.
                if (WaitHandle.WaitAny(waitableEvents, 15000) == WaitHandle.WaitTimeout)
                    throw new Exception("Error closing SFP");
            }
        }

        public void Exit()
        {
            // Close runs before shutdown, so the window's Closed handler still executes while the
            // loop is alive.
            if (mRunning.WaitOne(0) && mApp != null)
            {
                // make sure that the SFP is closed first
                Close();

                try
                {
                    // request shutdown of the message loop associated with running thread
                    mApp.Dispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException ?? e;
                }

                // wait until application message loop has completed
                if (!mDone.WaitOne(15000))
                    throw new Exception("Error exiting SFP message loop");
            }
        }

        public void Refresh(bool WaitUntilDone)
        {
            if (mApp != null)
            {
                try
                {
                    // dispatch task into App thread
                    GenericDelegates.NoOutputNoInput task = RefreshDelegate;

                    // either wait until refresh has completed or return
                    if (WaitUntilDone)
                    {
                        DispatcherOperation runner = mApp.Dispatcher.BeginInvoke(task);
                        TimeSpan span = new TimeSpan(0, 0, 0, 0, 100);
                        DispatcherOperationStatus status;

                        // wait until App thread has completed
                        do
                        {
                            // check for caught exception from App thread
                            if (mDone.WaitOne(0) || mClosed.WaitOne(0))
                            {
                                RethrowCachedException();
                                break;
                            }
                            status = runner.Wait(span);
                        }
                        while ((status == DispatcherOperationStatus.Pending) ||
                            (status == DispatcherOperationStatus.Executing));
                    }
                    else
                        mApp.Dispatcher.BeginInvoke(task);
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException ?? e;
                }
            }
        }

        public LiveSfpPromptResults Prompt(string Message, string Title, LiveSfpPromptButtons Buttons, bool WaitForResults)
        {
            if (mApp != null)
            {
                // dispatch task into App thread
                GenericDelegates.OneOutputThreeInputs<LiveSfpPromptResults, string, string, LiveSfpPromptButtons> task = PrivateMessageBox;

                // either wait until message has completed or return
                if (WaitForResults)
                    return (LiveSfpPromptResults)mApp.Dispatcher.Invoke(task, Message, Title, Buttons);
                else
                    mApp.Dispatcher.BeginInvoke(task, Message, Title, Buttons);
            }

            // None is also returned when not waiting for results, or when no App exists.
            return LiveSfpPromptResults.None;
        }

        public bool WaitForUser(int Timeout)
        {
            try
            {
                // A user response, the loop exiting, or the window closing all end the wait. Only
                // a timeout returns false.
                WaitHandle[] waitableEvents = new WaitHandle[3] { mUser, mDone, mClosed };

                // reset event and register with app that we are waiting
                mUser.Reset();
                if (mApp != null)
                    mApp.Dispatcher.Invoke(new Action(() => mApp.SetUserEvent(mUser, "Continue")));

                // return true provided we didn't time out
                return (WaitHandle.WaitAny(waitableEvents, Timeout) != WaitHandle.WaitTimeout);
            }
            finally
            {
                // always clear the user event when we are returning
                if (mApp != null)
                    mApp.Dispatcher.Invoke(new Action(() => mApp.SetUserEvent(null, string.Empty)));
            }
        }
        #endregion


        #region ILiveSfp properties
        public bool ControlsEnabled
        {
            get
            {
                if (mApp != null)
                {
                    // IsInLocal is read on the App thread. Without an App the result is false.
                    Func<bool> task = () => { return mApp.IsInLocal; };
                    return (bool)mApp.Dispatcher.Invoke(task);
                }

                return false;
            }

            set
            {
                if (mApp != null)
                {
                    Action<bool> task = (state) => { mApp.IsInLocal = state; };
                    mApp.Dispatcher.Invoke(task, value);
                }
            }
        }

        public bool AutoRefresh
        {
            get
            {
                return mAutoRefreshEnabled;
            }

            set
            {
                mAutoRefreshEnabled = value;
                // Setting true starts the refresh thread if none exists. Setting false wakes the
                // thread to stop and joins it for up to one second.
                ManageRefreshThread(value);
            }
        }

        public double RefreshPeriod
        {
            get
            {
                return mAutoRefreshPeriod;
            }
            set
            {
                mAutoRefreshPeriod = value;
                // Setting the period also wakes the refresh thread. That triggers an immediate
                // refresh, and the next wait uses the new period.
                mWakeUp.Set();
            }
        }

        public bool IsVisible
        {
            get
            {
                // The result is false without an App or main window, and once the window closed.
                // Hidden and Collapsed both count as not visible. The window is read on the App
                // thread, which owns it.
                if ((mApp != null) && !mClosed.WaitOne(0))
                {
                    Func<bool> task = () => { return (mApp.MainWindow != null) && (mApp.MainWindow.Visibility == Visibility.Visible); };
                    return (bool)mApp.Dispatcher.Invoke(task);
                }

                return false;
            }

            set
            {
                if (mApp != null)
                {
                    try
                    {
                        // dispatch task into App thread
                        GenericDelegates.NoOutputOneInput<Visibility> task = VisibilityDelegate;
                        // true maps to Visible and false to Hidden. Hidden keeps the window's
                        // layout, unlike Collapsed.
                        DispatcherOperation runner = mApp.Dispatcher.BeginInvoke(task, value ? Visibility.Visible : Visibility.Hidden);
                        TimeSpan span = new TimeSpan(0, 0, 0, 0, 100);
                        DispatcherOperationStatus status;

                        // wait until App thread has completed
                        do
                        {
                            // check for caught exception from App thread
                            if (mDone.WaitOne(0) || mClosed.WaitOne(0))
                            {
                                RethrowCachedException();
                                break;
                            }
                            status = runner.Wait(span);
                        }
                        while ((status == DispatcherOperationStatus.Pending) ||
                            (status == DispatcherOperationStatus.Executing));
                    }
                    catch (TargetInvocationException e)
                    {
                        throw e.InnerException ?? e;
                    }
                }
            }
        }
        #endregion


        #region Local methods


        private void RunApp()
        {
            try
            {
                // create new application instance associated with win application type
                mApp = new App();
                // With explicit shutdown, closing the window leaves the message loop alive for the
                // next Open. Only Exit ends the loop.
                mApp.ShutdownMode = ShutdownMode.OnExplicitShutdown;

                // Ensure the Common SFP has been loaded
                System.Reflection.Assembly.Load("Keysight.ModularInstruments.Core.SharedSfp");

                // load the template and style dictionary for SFPs
                Application.Current.Resources.MergedDictionaries.Add(Application.LoadComponent(new Uri("/Keysight.ModularInstruments.Core.SharedSfp;component/Resources/TemplateAndStyleDictionary.xaml", UriKind.RelativeOrAbsolute)) as ResourceDictionary);

                // load the application specific dictionary
                Application.Current.Resources.MergedDictionaries.Add(Application.LoadComponent(new Uri("/KtM9188SFP;component/Dictionary.xaml", UriKind.RelativeOrAbsolute)) as ResourceDictionary);

                // start application message loop
                mRunning.Set();
                mApp.Run();
            }
            catch (Exception ex)
            {
                // cache the exception to hand back to main thread
                lock (mLock)
                    mCachedException = ex;
            }

            // This cleanup runs after both a normal shutdown and a failure. mDone is set last, so
            // waiters already see mApp as null and mRunning as reset.
            mApp = null;
            mRunning.Reset();
            mDone.Set();
        }

        private void ManageRefreshThread(bool startThread)
        {
            lock (mLock)
            {
                if (startThread)
                {
                    mStopRefresh = false;

                    // only spawn a new thread is one doesn't already exist
                    if (mAutoRefreshThread == null)
                    {
                        // reset wake-up event before spawning new thread
                        mWakeUp.Reset();

                        mAutoRefreshThread = new Thread(new ThreadStart(this.RunRefresh))
                        {
                            Name = string.Format("RunRefresh  for {0}", AppDomain.CurrentDomain.FriendlyName)
                        };
                        mAutoRefreshThread.Start();
                    }
                }
                else if (mAutoRefreshThread != null)
                {
                    // wake-up the existing refresh thread and have it stop
                    mStopRefresh = true;
                    mWakeUp.Set();

                    // wait for refresh thread to complete while we are not holding the synchronization lock
                    Monitor.Exit(mLock);
                    mAutoRefreshThread.Join(1000);
                    Monitor.Enter(mLock);
                }
            }
        }

        private void RunRefresh()
        {
            try
            {
                WaitHandle[] waitableEvents = new WaitHandle[3] { mWakeUp, mClosed, mDone };

                // The loop ends when AutoRefresh is cleared or the thread is asked to stop, or when
                // the window closes or the loop exits. If auto-refresh is enabled while no window
                // is open, the thread ends at once because mClosed is set.
                while (AutoRefresh == true)
                {
                    // require minimum refresh period so SFP always behaves responsively
                    int period = Math.Max((int)(1000 * RefreshPeriod), 250);

                    // wait for a wakeup or expiration of refresh period
                    int stat = WaitHandle.WaitAny(waitableEvents, period);

                    // if signal was wakeup or timeout, refresh acquisition results, unless asked to stop
                    if (((stat == 0) || (stat == WaitHandle.WaitTimeout)) && !mStopRefresh)
                        Refresh(true);
                    else
                        break;
                }
            }
            catch (Exception ex)
            {
                // cache the exception to hand back to main thread
                lock (mLock)
                    mCachedException = ex;
            }
            finally
            {
                lock (mLock)
                    mAutoRefreshThread = null;
            }
        }

        /// <summary>
        /// The field is cleared before throwing, so each cached exception is reported only once.
        /// </summary>
        private void RethrowCachedException()
        {
            lock (mLock)
            {
                Exception ex = mCachedException;
                if (ex != null)
                {
                    mCachedException = null;
                    throw ex;
                }
            }
        }

        private void CreateSfp(string resourceDescriptor, string options)
        {
            try
            {
                // try to create new WPF application instance
                mApp.AppStartup2(resourceDescriptor, options, false, false, true);
                // The Closed handler is attached only if a window was actually created.
                if (mApp.MainWindow != null)
                    mApp.MainWindow.Closed += new EventHandler(OnSfpClosed);

                // window has been shown so reset closed event
                mClosed.Reset();
            }
            catch (Exception ex)
            {
                // cache the exception first, so that Open finds it at the closed event or the completed operation
                lock (mLock)
                    mCachedException = ex;

                // failed to open the application so reset closed event
                // so that WaitForAny() function works correctly
                mClosed.Set();
                throw;
            }
        }

        /// <summary>
        /// This runs on the App thread when the window closes. The handler is detached from the
        /// closed window.
        /// </summary>
        private void OnSfpClosed(object sender, EventArgs args)
        {
            try
            {
                if ((this.mApp != null) && (this.mApp.MainWindow != null))
                    this.mApp.MainWindow.Closed -= new EventHandler(OnSfpClosed);
            }
            catch (Exception e)
            {
                // cache the exception to hand back to main thread
                lock (mLock)
                    mCachedException = e;
            }

            // always signal closed state
            mClosed.Set();
        }

        private void VisibilityDelegate(Visibility value)
        {
            this.mApp.MainWindow.Visibility = value;
        }


        private void CloseDelegate()
        {
            if ((mApp != null) && (mApp.MainWindow != null))
                mApp.MainWindow.Close();
        }

        private void RefreshDelegate()
        {
            if (mApp != null && mApp.MainWindow != null)
            {
                // Only a WindowMain is refreshed. Any other window type is ignored.
                WindowMain sfp = mApp.MainWindow as WindowMain;

                // inform SFP that a refresh is required
                if (sfp != null) sfp.Instrument.doRefresh();
            }
        }

        private LiveSfpPromptResults PrivateMessageBox(string message, string title, LiveSfpPromptButtons buttons)
        {
            // convert LiveSfpPromptButtons to their equivalent MessageBoxButton type
            MessageBoxButton mbButtons;
            switch (buttons)
            {
                case LiveSfpPromptButtons.Ok: mbButtons = MessageBoxButton.OK; break;
                case LiveSfpPromptButtons.OkCancel: mbButtons = MessageBoxButton.OKCancel; break;
                case LiveSfpPromptButtons.YesNo: mbButtons = MessageBoxButton.YesNo; break;
                // Any other button value throws before anything is shown.
                default: throw new Exception("Invalid button type");
            }

            // display the message box to the user and
            Window mainWindow = (mApp == null) ? null : mApp.MainWindow;
            // Without a main window, None is returned and no box is shown.
            if (mainWindow == null) return LiveSfpPromptResults.None;

            // determine what was picked by the user and return equivalent type
            MessageBoxResult mbResults = MessageBox.Show(mainWindow, message, title, mbButtons);
            switch (mbResults)
            {
                case MessageBoxResult.OK: return LiveSfpPromptResults.Ok;
                // Yes maps to Ok, so a YesNo prompt reports either Ok or No.
                case MessageBoxResult.Yes: return LiveSfpPromptResults.Ok;
                case MessageBoxResult.Cancel: return LiveSfpPromptResults.Cancel;
                case MessageBoxResult.No: return LiveSfpPromptResults.No;
                default: return LiveSfpPromptResults.None;
            }
        }

        #endregion
    }
}
