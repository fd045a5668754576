/*
 * Builds the plug-in's two-level menu: a File menu of settings and connection actions and a
 * Configure menu of settings, data view and reset actions. The tagged Item overload makes a
 * clickable leaf whose Tag names its action. The params overload makes a header that only holds
 * its sub-items and carries no tag.
 */
using System.Windows.Controls;
using Keysight.ModularInstruments.Common.Sfp;
using SfpResources = Keysight.ModularInstruments.M9188.Sfp.Properties.Resources;

namespace Keysight.ModularInstruments.M9188.SFP
{
    /// <summary>
    /// The plug-in's menu. Each item carries the tag of its action; the framework's window hands a
    /// click to the instrument's MenuHandler, which runs it.
    /// </summary>
    public class MainMenu : Menu
    {
        public MainMenu(GenericInstrument gInstr, CommonInstrument instrument)
        {
            // The underscore in _File and _Configure marks the next letter as the WPF access key,
            // so Alt+F and Alt+C open these menus.
            Items.Add(Item("_File",
                Item("Save Settings...", ActionCommonItemTags.SaveSettings),
                Item("Load Settings...", ActionCommonItemTags.LoadSettings),
                Item("Save Connection...", ActionCommonItemTags.SaveConnection),
                Item("Delete Connection...", ActionCommonItemTags.DeleteConnection)));
            Items.Add(Item("_Configure",
                Item(SfpResources.MenuConfigureSettings1, ActionItemTags.ConfigureSettings1),
                Item(SfpResources.MenuViewData, ActionItemTags.ViewData),
                Item("Reset", ActionItemTags.Reset)));
        }

        private static MenuItem Item(string header, object tag)
        {
            return new MenuItem { Header = header, Tag = tag };
        }

        private static MenuItem Item(string header, params MenuItem[] items)
        {
            MenuItem item = new MenuItem { Header = header };
            foreach (MenuItem sub in items)
            {
                item.Items.Add(sub);
            }
            return item;
        }
    }
}
