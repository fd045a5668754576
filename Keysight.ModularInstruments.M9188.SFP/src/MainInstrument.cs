/*
 * Adapts the instrument to the soft front panel host. The constructor starts a driver wrapper and
 * reads the model list from it. DoStartInstr then builds the Instr and the main menu and installs
 * the main panel. Refresh and MenuHandler forward to that Instr until CloseInstr releases it, and
 * the other overrides report fixed settings and where the help files are.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

using System.Diagnostics.CodeAnalysis;

using Keysight.ModularInstruments.Common.Sfp;


using Keysight.ModularInstruments.M9188.Sfp.Properties;
using System.IO;
using Microsoft.Win32;

namespace Keysight.ModularInstruments.M9188.SFP
{
    // Main instrument entry-point class.
    // Implements the ICommonInstrument interface.
    public class MainInstrument : CommonInstrument
    {
        /// <summary>
        /// Null until DoStartInstr runs and again after CloseInstr; Refresh and MenuHandler use it
        /// unchecked, so they need a started instrument.
        /// </summary>
        private Instr mInstr;
        private readonly GenericInstrument mGenericInstr;
        private DriverWrapper mDriver;
        private Keysight.ModularInstruments.Common.Sfp.Ivi.AgilentIviConfigStore mConfigStore;

        public MainInstrument(GenericInstrument gInstr, Keysight.ModularInstruments.Common.Sfp.Ivi.AgilentIviConfigStore configStore)
        {
            mGenericInstr = gInstr;
            mConfigStore = configStore;

            // The wrapper is started here, before DoStartInstr, so that SupportedModels can be
            // read from it during construction.
            mDriver = new DriverWrapper(mCommandLog);
            mDriver.Start();
            try
            {
                // Model names may be separated by commas or semicolons: "A,B;C" gives three
                // entries, and the empty piece in "A,,B" is kept.
                char[] delimiterChars = { ',', ';' };

                string model = mDriver.SupportedModels;
                SupportedModels = new List<string>(model.Split(delimiterChars));
            }
            catch (Exception e)
            {
                // If reading or splitting fails, the error is reported and the list falls back to
                // one default model.
                ErrorReporter.ReportError(e);
                SupportedModels = new List<string>(new string[] { "M9188A" });
            }

        }

        #region ICommonInstrument Implementation
        /// <summary>
        /// The main panel is installed only if Instr returns one, but true is returned either way.
        /// </summary>
        public override bool DoStartInstr()
        {
            // now the application as a whole is ready, so we load the system
            mInstr = new Instr(this, mDriver, mConfigStore);
            mMenu = new MainMenu(mGenericInstr, this);

            // update the GUI
            UserControl mainPanel = mInstr.GetMainPanel();
            if (mainPanel != null)
            {
                // Set main panel
                Globals.mainWindow.SetMainPanel(mainPanel);
            }

            return true;
        }

        public override void CloseInstr()
        {
            if (mInstr != null)
            {
                mInstr.Close();
                // Cleared so that a second CloseInstr skips the Instr and only runs the base
                // close.
                mInstr = null;
            }
            base.CloseInstr();
        }

        public override int MaxHistoryBufferSize
        {
            get
            {
                return 100;
            }
        }

        public override string Description
        {
            get
            {
                return Resources.Description;
            }
        }

        public override string HelpDirectory
        {
            get
            {
                // An assembly in X\bin resolves to X\Help; if that folder is absent, or the
                // assembly folder has no parent, the driver help folder is used.
                var helpDir = Directory.GetParent(GetType().Assembly.Location);
                if (helpDir.Parent != null)
                {
                    string path = Path.Combine(helpDir.Parent.FullName, "Help");

                    if (Directory.Exists(path))
                    {
                        return path;
                    }
                }
                return DriverHelpDirectory;
            }
        }

        public override string HelpFile
        {
            get
            {
                return "M9188A_SFP_Help.chm";
            }
        }

        public override string DriverHelpDirectory
        {
            get
            {
                string path;
                try
                {
                    // A missing key or value makes a later call here throw, and that or any other
                    // failure lands in the catch, which returns a fixed install path.
                    var installDir = Registry.LocalMachine.OpenSubKey("SOFTWARE\\IVI");
                    var value = installDir.GetValue("IviStandardRootDir");
                    path = Path.Combine(value.ToString(), "Drivers\\KtM9188");
                }
                catch (Exception)
                {
                    path = "C:\\Program Files\\IVI Foundation\\IVI\\Drivers\\KtM9188";
                }
                return path;
            }
        }

        public override string DriverHelpFile
        {
            get
            {
                return "KtM9188.chm";
            }
        }

        public override string SupportSite
        {
            get
            {
                return "http://www.agilent.com/find/M9188A";
            }
        }

        public override IInstr Driver
        {
            get
            {
                return mDriver;
            }
        }
        public override void Refresh()
        {
            mInstr.Refresh();
        }

        public override bool MenuHandler(MenuItem selectedItem)
        {
            return mInstr.MenuHandler(selectedItem);
        }

        public override bool IsMultiDevicesSupported { get { return false; } }
        public override bool ShowDevicesInSimulationEnabled { get { return false; } }
        public override bool ShowLogicalInstruments { get { return false; } }
        public override bool ShowAdvanceOptionsForConnection { get { return false; } }
        #endregion
        public override bool TraditionalTheme { get { return false; } }

    }
}
