using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Keysight.ModularInstruments.Common.Sfp;
using Keysight.ModularInstruments.Common.Sfp.Ivi;

namespace Keysight.ModularInstruments.M9188.SFP
{
    /// <summary>
    /// The plug-in's application: it opens the instrument and shows the framework's main window,
    /// with a button above it that a host waiting for the user can show.
    /// </summary>
    public class App : Application
    {
        private readonly Button mUserButton = new Button { Visibility = Visibility.Collapsed, Margin = new Thickness(4) };
        private ManualResetEvent mUserEvent;
        private UIElement mControls;

        public App()
        {
            mUserButton.Click += (s, e) =>
            {
                ManualResetEvent userEvent = mUserEvent;
                if (userEvent != null)
                {
                    userEvent.Set();
                }
            };
        }

        /// <summary>
        /// Opens the instrument at resourceDescriptor (options such as Simulate=true) and shows its
        /// window. The driver is initialized with idQuery and reset as given.
        /// </summary>
        public void AppStartup2(string resourceDescriptor, string options, bool idQuery, bool reset, bool showWindow)
        {
            GenericInstrument generic = new GenericInstrument();
            MainInstrument instrument = new MainInstrument(generic, new AgilentIviConfigStore());
            generic.Instrument = instrument;
            instrument.Driver.Initialize(resourceDescriptor, idQuery, reset, IsSimulation(options), instrument.SupportedModels.ToArray(), "");

            WindowMain window = new WindowMain(generic);
            Globals.mainWindow = window;
            MainWindow = window;
            instrument.DoStartInstr();

            mControls = (UIElement) window.Content;
            window.Content = null;
            DockPanel root = new DockPanel();
            Panel oldRoot = mUserButton.Parent as Panel;
            if (oldRoot != null)
            {
                oldRoot.Children.Remove(mUserButton);
            }
            DockPanel.SetDock(mUserButton, Dock.Top);
            root.Children.Add(mUserButton);
            root.Children.Add(mControls);
            window.Content = root;
            if (showWindow)
            {
                window.Show();
            }
        }

        private static bool IsSimulation(string options)
        {
            foreach (string option in (options ?? "").Split(',', ';'))
            {
                string[] pair = option.Split('=');
                bool value;
                if (pair.Length == 2 && pair[0].Trim().Equals("Simulate", StringComparison.OrdinalIgnoreCase) && bool.TryParse(pair[1].Trim(), out value))
                {
                    return value;
                }
            }
            return false;
        }

        /// <summary>
        /// Whether the user can use the window's controls (the host may take them away).
        /// </summary>
        public bool IsInLocal
        {
            get { return mControls != null && mControls.IsEnabled; }
            set
            {
                if (mControls != null)
                {
                    mControls.IsEnabled = value;
                }
            }
        }

        /// <summary>
        /// Shows a button with the text that sets userEvent when clicked; null removes it.
        /// </summary>
        public void SetUserEvent(ManualResetEvent userEvent, string text)
        {
            mUserEvent = userEvent;
            mUserButton.Content = text;
            mUserButton.Visibility = (userEvent == null) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
