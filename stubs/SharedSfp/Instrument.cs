// Stand-in for the host's panel framework: the instrument model a plug-in builds on, and the main
// window that shows the plug-in's menu, its main panel and a status line.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Keysight.ModularInstruments.Common.Sfp
{
    public interface IStatus
    {
        bool ErrorStatus { set; }
        string InstrumentStatus { set; }
    }

    /// <summary>
    /// The driver of an instrument, as the framework uses it.
    /// </summary>
    public interface IInstr
    {
        bool Initialize(string resourceDescriptor, bool id, bool reset, bool simulation, string[] simModels, string optional);
        void Close();
        string Id { get; }
        string DriverRev { get; }
        string HwRev { get; }
        string InstrumentModel { get; }
        string SerialNumber { get; }
        string SystemOptions { get; }
        string ResourceDescriptor { get; }
        bool SimulationMode { get; }
        void SelfTest(ref int result, ref string message);
        void GetErrors(ref int count, ref int[] errorCode, ref string[] errorMessage);
    }

    /// <summary>
    /// The plug-in's instrument: it starts its panel, answers its menu and reports its status.
    /// </summary>
    public abstract class CommonInstrument : IStatus
    {
        protected CommandHistory mCommandLog;
        protected Menu mMenu;
        private bool mErrorStatus;
        private string mInstrumentStatus = "";

        protected CommonInstrument()
        {
            mCommandLog = new CommandHistory();
            mCommandLog.MaxSize = MaxHistoryBufferSize;
        }

        public event EventHandler StatusChanged;

        public List<string> SupportedModels { get; set; }

        public Menu Menu
        {
            get { return mMenu; }
        }

        public bool ErrorStatus
        {
            get { return mErrorStatus; }
            set
            {
                mErrorStatus = value;
                StatusChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public string InstrumentStatus
        {
            get { return mInstrumentStatus; }
            set
            {
                mInstrumentStatus = value ?? "";
                StatusChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public abstract bool DoStartInstr();

        public virtual void CloseInstr()
        {
            Driver?.Close();
        }

        public virtual int MaxHistoryBufferSize
        {
            get { return 100; }
        }

        public abstract string Description { get; }
        public abstract string HelpDirectory { get; }
        public abstract string HelpFile { get; }
        public abstract string DriverHelpDirectory { get; }
        public abstract string DriverHelpFile { get; }
        public abstract string SupportSite { get; }
        public abstract IInstr Driver { get; }
        public abstract void Refresh();
        public abstract bool MenuHandler(MenuItem selectedItem);
        public virtual bool IsMultiDevicesSupported { get { return false; } }
        public virtual bool ShowDevicesInSimulationEnabled { get { return false; } }
        public virtual bool ShowLogicalInstruments { get { return false; } }
        public virtual bool ShowAdvanceOptionsForConnection { get { return false; } }
        public virtual bool TraditionalTheme { get { return true; } }
    }

    /// <summary>
    /// The framework's side of an instrument: the window reaches the plug-in's instrument here.
    /// </summary>
    public class GenericInstrument
    {
        public CommonInstrument Instrument { get; set; }

        public void doRefresh()
        {
            Instrument?.Refresh();
        }
    }

    public static class Globals
    {
        public static WindowMain mainWindow;
    }

    /// <summary>
    /// The main window: the plug-in's menu with the framework's Utilities and Help menus, the
    /// main panel, and a status line. Closing it closes the instrument.
    /// </summary>
    public class WindowMain : Window
    {
        private readonly DockPanel mDock = new DockPanel();
        private readonly ContentControl mPanelHost = new ContentControl();
        private readonly TextBlock mStatus = new TextBlock { Margin = new Thickness(4, 2, 4, 2) };

        public WindowMain(GenericInstrument instrument)
        {
            Instrument = instrument;
            CommonInstrument instr = instrument.Instrument;
            Title = instr.Description;
            Width = 900;
            Height = 700;
            DockPanel.SetDock(mStatus, Dock.Bottom);
            mDock.Children.Add(mStatus);
            mDock.Children.Add(mPanelHost);
            Content = mDock;
            instr.StatusChanged += (s, e) => Dispatcher.BeginInvoke((Action) ShowStatus);
            Closed += (s, e) => instr.CloseInstr();
        }

        public GenericInstrument Instrument { get; private set; }

        /// <summary>
        /// Shows the plug-in's panel under its menu; the menu's clicks go to the instrument.
        /// </summary>
        public void SetMainPanel(UserControl panel)
        {
            Menu menu = Instrument.Instrument.Menu ?? new Menu();
            if (!mDock.Children.Contains(menu))
            {
                menu.Items.Add(Item("_Utilities", null, Item("Self Test", SelfTest), Item("Error Query", ErrorQuery)));
                menu.Items.Add(Item("_Help", null, Item("Help", (s, e) => Open(Instrument.Instrument.HelpDirectory, Instrument.Instrument.HelpFile)),
                    Item("Driver Help", (s, e) => Open(Instrument.Instrument.DriverHelpDirectory, Instrument.Instrument.DriverHelpFile)),
                    Item("Support", (s, e) => Process.Start(Instrument.Instrument.SupportSite)), Item("About", About)));
                menu.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(OnMenuClick));
                DockPanel.SetDock(menu, Dock.Top);
                mDock.Children.Insert(0, menu);
            }
            mPanelHost.Content = panel;
        }

        private static MenuItem Item(string header, RoutedEventHandler click, params MenuItem[] items)
        {
            MenuItem item = new MenuItem { Header = header };
            if (click != null)
            {
                item.Click += click;
            }
            foreach (MenuItem sub in items)
            {
                item.Items.Add(sub);
            }
            return item;
        }

        private void OnMenuClick(object sender, RoutedEventArgs e)
        {
            MenuItem item = e.OriginalSource as MenuItem;
            if (item != null && item.Tag != null)
            {
                Instrument.Instrument.MenuHandler(item);
            }
        }

        private void ShowStatus()
        {
            mStatus.Text = Instrument.Instrument.InstrumentStatus;
            mStatus.Foreground = Instrument.Instrument.ErrorStatus ? Brushes.Red : Brushes.Black;
        }

        private void Open(string directory, string file)
        {
            string path = Path.Combine(directory ?? "", file ?? "");
            if (File.Exists(path))
            {
                Process.Start(path);
            }
            else
            {
                MessageBox.Show(this, "Help file not found: " + path, Title);
            }
        }

        private void SelfTest(object sender, RoutedEventArgs e)
        {
            int result = 0;
            string message = "";
            Instrument.Instrument.Driver.SelfTest(ref result, ref message);
            MessageBox.Show(this, string.Format("Self test {0}: {1}", result == 0 ? "passed" : "failed", message), Title);
        }

        private void ErrorQuery(object sender, RoutedEventArgs e)
        {
            int count = 0;
            int[] codes = new int[20];
            string[] messages = new string[20];
            Instrument.Instrument.Driver.GetErrors(ref count, ref codes, ref messages);
            StringBuilder text = new StringBuilder(count == 0 ? "No errors" : "");
            for (int i = 0; i < count; i++)
            {
                text.AppendLine(codes[i] + ": " + messages[i]);
            }
            MessageBox.Show(this, text.ToString(), Title);
        }

        private void About(object sender, RoutedEventArgs e)
        {
            CommonInstrument instr = Instrument.Instrument;
            IInstr driver = instr.Driver;
            MessageBox.Show(this, string.Join(Environment.NewLine, instr.Description,
                "Models: " + string.Join(", ", instr.SupportedModels ?? new List<string>()),
                "Instrument: " + driver.InstrumentModel + ", serial " + driver.SerialNumber + ", firmware " + driver.HwRev,
                "Options: " + driver.SystemOptions,
                "Driver: " + driver.Id + " " + driver.DriverRev + (driver.SimulationMode ? " (simulated)" : ""),
                "Resource: " + driver.ResourceDescriptor,
                "Support: " + instr.SupportSite), "About " + Title);
        }
    }
}
