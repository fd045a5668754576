// Stand-in for the host's panel framework: its entry controls. A numeric entry takes a number with
// an optional unit from its unit list (5 mV), keeps it within Min and Max, rounds it to its
// resolution, shows it in its display unit, and reports each change through EditListener.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;

namespace Keysight.ModularInstruments.Common.Sfp
{
    /// <summary>
    /// A unit the user may type after a number, and what it multiplies the number by.
    /// </summary>
    public class UnitMultiplier
    {
        public static readonly UnitMultiplier UNIT_S = new UnitMultiplier("s", 1);
        public static readonly UnitMultiplier UNIT_MS = new UnitMultiplier("ms", 1e-3);
        public static readonly UnitMultiplier UNIT_V = new UnitMultiplier("V", 1);
        public static readonly UnitMultiplier UNIT_MV = new UnitMultiplier("mV", 1e-3);
        public static readonly UnitMultiplier UNIT_UV = new UnitMultiplier("uV", 1e-6);
        public static readonly UnitMultiplier UNIT_HZ = new UnitMultiplier("Hz", 1);
        public static readonly UnitMultiplier UNIT_KHZ = new UnitMultiplier("kHz", 1e3);
        public static readonly UnitMultiplier UNIT_MHZ = new UnitMultiplier("MHz", 1e6);
        public static readonly UnitMultiplier UNIT_GHZ = new UnitMultiplier("GHz", 1e9);

        public UnitMultiplier(string name)
            : this(name, 1)
        {
        }

        public UnitMultiplier(string name, double multiplier)
        {
            Name = name;
            Multiplier = multiplier;
        }

        public string Name { get; private set; }
        public double Multiplier { get; private set; }
    }

    /// <summary>
    /// The entry the numeric entries share; the value is kept as a decimal in base units.
    /// </summary>
    public class TextBoxNumber : TextBox
    {
        public delegate void EditChangedEventHandler(int state);

        public event EditChangedEventHandler EditListener;

        private decimal mValue;

        public TextBoxNumber()
        {
            UnitList = new List<UnitMultiplier>();
            mMin = decimal.MinValue;
            mMax = decimal.MaxValue;
            Digits = 6;
            LostKeyboardFocus += (s, e) => Commit();
            KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    Commit();
                }
            };
        }

        public string FieldName { get; set; }
        public int Digits { get; set; }
        public List<UnitMultiplier> UnitList { get; set; }

        private UnitMultiplier mDisplayUnits;

        public UnitMultiplier DisplayUnits
        {
            get { return mDisplayUnits; }
            set
            {
                mDisplayUnits = value;
                Show();
            }
        }

        /// <summary>
        /// True when the last edit changed the value.
        /// </summary>
        public bool HasChanged { get; private set; }

        private decimal mMin;
        private decimal mMax;

        protected decimal MinDecimal
        {
            get { return mMin; }
            set
            {
                mMin = value;
                DecimalValue = mValue;
            }
        }

        protected decimal MaxDecimal
        {
            get { return mMax; }
            set
            {
                mMax = value;
                DecimalValue = mValue;
            }
        }

        protected decimal ResolutionDecimal { get; set; }

        protected decimal DecimalValue
        {
            get { return mValue; }
            set
            {
                mValue = Limit(value);
                Show();
            }
        }

        private decimal Limit(decimal value)
        {
            if (ResolutionDecimal > 0)
            {
                value = Math.Round(value / ResolutionDecimal) * ResolutionDecimal;
            }
            return Math.Max(mMin, Math.Min(mMax, value));
        }

        private void Show()
        {
            decimal multiplier = (decimal) (mDisplayUnits == null ? 1 : mDisplayUnits.Multiplier);
            decimal shown = Math.Round(mValue / multiplier, Math.Max(0, Math.Min(Digits, 28)));
            Text = shown.ToString("0.############################", CultureInfo.InvariantCulture)
                + (mDisplayUnits == null || mDisplayUnits.Name.Length == 0 ? "" : " " + mDisplayUnits.Name);
        }

        /// <summary>
        /// Reads the typed number and unit. Text that is not a number, or a unit not in the list,
        /// puts the value back; otherwise the value is limited and listeners are told.
        /// </summary>
        private void Commit()
        {
            decimal value;
            HasChanged = TryParse(Text, out value) && Limit(value) != mValue;
            if (HasChanged)
            {
                mValue = Limit(value);
            }
            Show();
            if (HasChanged)
            {
                EditListener?.Invoke(1);
            }
        }

        private bool TryParse(string text, out decimal value)
        {
            value = 0;
            string trimmed = (text ?? "").Trim();
            int end = 0;
            while (end < trimmed.Length && "+-.0123456789eE".IndexOf(trimmed[end]) >= 0)
            {
                end++;
            }
            double number;
            if (!double.TryParse(trimmed.Substring(0, end), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return false;
            }
            string unitName = trimmed.Substring(end).Trim();
            double multiplier = 1;
            if (unitName.Length > 0)
            {
                UnitMultiplier unit = UnitList.Concat(new[] { mDisplayUnits }).FirstOrDefault(u => u != null && u.Name == unitName);
                if (unit == null)
                {
                    return false;
                }
                multiplier = unit.Multiplier;
            }
            else if (mDisplayUnits != null)
            {
                multiplier = mDisplayUnits.Multiplier;
            }
            try
            {
                value = (decimal) number * (decimal) multiplier;
                return true;
            }
            catch (OverflowException)
            {
                return false;
            }
        }
    }

    public class TextBoxDouble : TextBoxNumber
    {
        public double Min { get { return (double) MinDecimal; } set { MinDecimal = (decimal) value; } }
        public double Max { get { return (double) MaxDecimal; } set { MaxDecimal = (decimal) value; } }
        public double Value { get { return (double) DecimalValue; } set { DecimalValue = (decimal) value; } }
    }

    public class DecimalEntry : TextBoxNumber
    {
        public decimal Min { get { return MinDecimal; } set { MinDecimal = value; } }
        public decimal Max { get { return MaxDecimal; } set { MaxDecimal = value; } }
        public decimal Value { get { return DecimalValue; } set { DecimalValue = value; } }
    }

    public class NumericEntry : TextBoxNumber
    {
        public double Min { get { return (double) MinDecimal; } set { MinDecimal = (decimal) value; } }
        public double Max { get { return (double) MaxDecimal; } set { MaxDecimal = (decimal) value; } }
        public double Resolution { get { return (double) ResolutionDecimal; } set { ResolutionDecimal = (decimal) value; } }
        public double Value { get { return (double) DecimalValue; } set { DecimalValue = (decimal) value; } }
    }
}

namespace Keysight.ModularInstruments.Common.Sfp.Controls.FileInputControl
{
    /// <summary>
    /// A file path with a button that browses for it.
    /// </summary>
    public class FileInputControl : DockPanel
    {
        private readonly TextBox mPath = new TextBox();

        public FileInputControl()
        {
            Button browse = new Button { Content = "...", MinWidth = 24 };
            browse.Click += (s, e) =>
            {
                OpenFileDialog dialog = new OpenFileDialog { FileName = FilePath };
                if (dialog.ShowDialog() == true)
                {
                    FilePath = dialog.FileName;
                }
            };
            DockPanel.SetDock(browse, Dock.Right);
            Children.Add(browse);
            Children.Add(mPath);
            mPath.LostKeyboardFocus += (s, e) => FilePathChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler FilePathChanged;

        /// <summary>
        /// When false the path can only come from the browse button.
        /// </summary>
        public bool IsEditable
        {
            get { return !mPath.IsReadOnly; }
            set { mPath.IsReadOnly = !value; }
        }

        public string FilePath
        {
            get { return mPath.Text; }
            set
            {
                if (mPath.Text != value)
                {
                    mPath.Text = value;
                    FilePathChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
