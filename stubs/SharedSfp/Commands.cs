// Stand-in for the host's panel framework: commands and the tags of its common menu items.
using System;
using System.Windows.Input;

namespace Keysight.ModularInstruments.Common.Sfp
{
    public class RelayCommand : RelayCommandEx
    {
        public RelayCommand(Action execute)
            : base(parameter => execute())
        {
        }
    }

    /// <summary>
    /// A command that hands its parameter to the action.
    /// </summary>
    public class RelayCommandEx : ICommand
    {
        private readonly Action<object> mExecute;

        public RelayCommandEx(Action<object> execute)
        {
            mExecute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            mExecute(parameter);
        }
    }

    /// <summary>
    /// Tags of the framework's common menu items. The values stay clear of a plug-in's own tags.
    /// </summary>
    public enum ActionCommonItemTags : int
    {
        SaveSettings = 100,
        LoadSettings = 101,
        SaveConnection = 102,
        DeleteConnection = 103,
    }
}
