// The host's part: it loads the plug-in through its LiveSfpFactory, opens the panel on an
// instrument and waits while the panel is shown.
using System.Threading;
using Keysight.ModularInstruments.Common.Sfp;
using Keysight.ModularInstruments.M9188.SFP;

namespace SfpHost
{
    public static class Program
    {
        private const string SimulatedResource = "PXI0::CHASSIS1::SLOT2::INDEX0::INSTR";

        /// <summary>
        /// SfpHost [resource descriptor]: opens the panel, simulated, on the instrument named (a
        /// simulated slot by default) and returns when the panel is closed.
        /// </summary>
        public static int Main(string[] args)
        {
            string resource = args.Length > 0 ? args[0] : SimulatedResource;
            LiveSfpFactory factory = new LiveSfpFactory();
            ILiveSfp sfp = factory.Create(1);
            try
            {
                sfp.Open(resource, "Simulate=true");
                while (sfp.IsVisible)
                {
                    Thread.Sleep(250);
                }
                sfp.Exit();
                return 0;
            }
            finally
            {
                factory.Unload(1);
            }
        }
    }
}
