// Stand-in for the host's panel framework: its dialogs and the store of logical connection names
// (a plain XML file here). The calibration-options and hardware-service windows are plain windows
// that show what they were given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Keysight.ModularInstruments.Common.Sfp.Ivi;

namespace Keysight.ModularInstruments.Common.Sfp
{
    /// <summary>
    /// A dialog window of the framework.
    /// </summary>
    public class BaseDialog : Window
    {
        public BaseDialog()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
        }

        public BaseDialog(object content)
            : this()
        {
            Content = content;
        }

        protected void SetTitle(string title)
        {
            Title = title;
        }

        /// <summary>
        /// A row of OK and Cancel buttons; OK closes with DialogResult true when accept allows it.
        /// </summary>
        internal StackPanel Buttons(Func<bool> accept)
        {
            Button ok = new Button { Content = "OK", IsDefault = true, MinWidth = 75, Margin = new Thickness(4) };
            Button cancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 75, Margin = new Thickness(4) };
            ok.Click += (s, e) =>
            {
                if (accept())
                {
                    DialogResult = true;
                }
            };
            StackPanel row = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            row.Children.Add(ok);
            row.Children.Add(cancel);
            return row;
        }
    }
}

namespace Keysight.ModularInstruments.Common.Sfp.Ivi
{
    /// <summary>
    /// Logical instrument names with the connection each stands for, kept in an XML file.
    /// </summary>
    public class AgilentIviConfigStore
    {
        private XDocument mDocument = new XDocument(new XElement("LogicalNames"));
        private string mLocation;

        public string PreferredLocation
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "IviConfigurationStore.xml"); }
        }

        public IEnumerable<string> LogicalNames
        {
            get { return mDocument.Root.Elements("LogicalName").Select(e => (string) e.Attribute("Name")).ToList(); }
        }

        public void Load(string location)
        {
            mLocation = location;
            mDocument = File.Exists(location) ? XDocument.Load(location) : new XDocument(new XElement("LogicalNames"));
        }

        public void CreateOrReplaceLogicalInstrument(string logicalName, string description, string softwareModuleName, string resourceDescriptor, object instrumentConfiguration)
        {
            Find(logicalName)?.Remove();
            mDocument.Root.Add(new XElement("LogicalName",
                new XAttribute("Name", logicalName),
                new XAttribute("Description", description ?? ""),
                new XAttribute("SoftwareModule", softwareModuleName ?? ""),
                new XAttribute("ResourceDescriptor", resourceDescriptor ?? ""),
                Convert.ToString(instrumentConfiguration)));
            Save();
        }

        public void DeleteLogicalInstrument(string logicalName)
        {
            XElement entry = Find(logicalName);
            if (entry == null)
            {
                throw new ArgumentException("No logical name " + logicalName);
            }
            entry.Remove();
            Save();
        }

        private XElement Find(string logicalName)
        {
            return mDocument.Root.Elements("LogicalName").FirstOrDefault(e => (string) e.Attribute("Name") == logicalName);
        }

        private void Save()
        {
            string location = mLocation ?? PreferredLocation;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(location)));
            mDocument.Save(location);
        }
    }
}

namespace Keysight.ModularInstruments.Common.Sfp.Dialogs
{
    /// <summary>
    /// Asks for a logical name from the store, with a description.
    /// </summary>
    public class LogicalNameDialog : BaseDialog
    {
        private readonly ComboBox mName = new ComboBox { MinWidth = 200, Margin = new Thickness(4) };
        private readonly TextBox mDescription = new TextBox { MinWidth = 200, Margin = new Thickness(4) };

        protected LogicalNameDialog(string title, AgilentIviConfigStore store, bool isNew)
        {
            SetTitle(title);
            mName.ItemsSource = store.LogicalNames;
            mName.IsEditable = isNew;
            StackPanel panel = new StackPanel { Margin = new Thickness(8) };
            panel.Children.Add(new Label { Content = "Logical name:" });
            panel.Children.Add(mName);
            if (isNew)
            {
                panel.Children.Add(new Label { Content = "Description:" });
                panel.Children.Add(mDescription);
            }
            panel.Children.Add(Buttons(() => !string.IsNullOrWhiteSpace(LogicalName)));
            Content = panel;
        }

        public string LogicalName
        {
            get { return (mName.Text ?? "").Trim(); }
        }

        public string Description
        {
            get { return mDescription.Text; }
        }
    }

    public class SaveLogicalNameDialog : LogicalNameDialog
    {
        public SaveLogicalNameDialog(AgilentIviConfigStore store)
            : base("Save Connection", store, true)
        {
        }
    }

    public class DeleteLogicalNameDialog : LogicalNameDialog
    {
        public DeleteLogicalNameDialog(AgilentIviConfigStore store)
            : base("Delete Connection", store, false)
        {
        }
    }
}

namespace Keysight.ModularInstruments.Common.Sfp.Dialogs.DialogUtilities
{
    public static class InfoMessage
    {
        public static void ShowError(string message, Window owner)
        {
            if (owner != null)
            {
                MessageBox.Show(owner, message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}

namespace Keysight.ModularInstruments.Common.Sfp.Dialogs.CalibrationOptions
{
    public class CalibrationOptionsWrapper
    {
        public string SelectedCalModule { get; set; }
    }

    public class CalibrationModuleOptionsView : BaseDialog
    {
        public CalibrationModuleOptionsView(CalibrationOptionsWrapper wrapper)
        {
            SetTitle("Calibration Options");
            StackPanel panel = new StackPanel { Margin = new Thickness(8) };
            panel.Children.Add(new Label { Content = "Calibration module: " + wrapper.SelectedCalModule });
            panel.Children.Add(Buttons(() => true));
            Content = panel;
        }
    }
}

namespace Keysight.ModularInstruments.Common.Sfp.Dialogs.HardwareServiceWizard.Models
{
    public class HardwareServiceWrapper
    {
    }

    public class ModuleItemInfo
    {
        public string ModuleName { get; set; }
        public string SerialNumber { get; set; }
        public string ManufacturingNumber { get; set; }
        public string HostIdentifier { get; set; }
        public string NewSerialNumber { get; set; }
        public bool LicenseUpdate { get; set; }
    }
}

namespace Keysight.ModularInstruments.Common.Sfp.Dialogs.HardwareServiceWizard
{
    using Keysight.ModularInstruments.Common.Sfp.Dialogs.HardwareServiceWizard.Models;

    public class WizardWindow : BaseDialog
    {
        public WizardWindow(HardwareServiceWrapper wrapper, List<ModuleItemInfo> modules)
        {
            SetTitle("Hardware Service");
            StackPanel panel = new StackPanel { Margin = new Thickness(8) };
            foreach (ModuleItemInfo module in modules)
            {
                panel.Children.Add(new Label { Content = string.Format("{0}: serial {1}, host {2}", module.ModuleName, module.SerialNumber, module.HostIdentifier) });
            }
            panel.Children.Add(Buttons(() => true));
            Content = panel;
        }
    }
}
