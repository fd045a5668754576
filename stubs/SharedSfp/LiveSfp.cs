// Stand-in for the host's panel framework: the contracts between a host program and a live panel.
namespace Keysight.ModularInstruments.Common.Sfp
{
    public enum LiveSfpPromptResults
    {
        None,
        Ok,
        Cancel,
        No,
    }

    public enum LiveSfpPromptButtons
    {
        Ok,
        OkCancel,
        YesNo,
    }

    /// <summary>
    /// A panel that a host program drives.
    /// </summary>
    public interface ILiveSfp
    {
        void Open(string resourceDescriptor, string options);
        void Close();
        void Exit();
        void Refresh(bool WaitUntilDone);
        LiveSfpPromptResults Prompt(string Message, string Title, LiveSfpPromptButtons Buttons, bool WaitForResults);
        bool WaitForUser(int Timeout);
        bool ControlsEnabled { get; set; }
        bool AutoRefresh { get; set; }
        double RefreshPeriod { get; set; }
        bool IsVisible { get; set; }
    }

    public interface ILiveSfpFactory
    {
        ILiveSfp Create(int instanceId);
        void Unload(int instanceId);
    }

    public static class GenericDelegates
    {
        public delegate void NoOutputNoInput();
        public delegate void NoOutputOneInput<T>(T input);
        public delegate void NoOutputTwoInputs<T1, T2>(T1 input1, T2 input2);
        public delegate TR OneOutputThreeInputs<TR, T1, T2, T3>(T1 input1, T2 input2, T3 input3);
    }
}
