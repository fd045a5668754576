namespace Keysight.ModularInstruments.M9188.SFP
{
    // Tags attached to menu items and buttons to identify the requested action.
    public enum ActionItemTags : int
    {
        /// <summary>
        /// The 1000 range keeps these tags apart from Reset, which has its own lower value.
        /// </summary>
        ViewData = 1000,
        ConfigureSettings1 = 1001,
        ConfigureSettings2 = 1002,
        ButtonSingle = 1003,
        ButtonContinuous = 1004,
        Reset = 10,
    }
}
