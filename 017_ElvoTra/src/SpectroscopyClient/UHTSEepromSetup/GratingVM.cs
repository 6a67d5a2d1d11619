/*
 * Pairs a SetupGrating with the name shown in selection lists, and ToString returns that name.
 * Setup passes a null grating for its not-configured entry.
 */
using ElvoTra.Base;

namespace ElvoTra.SpectroscopyClient.UHTSEepromSetup
{
    public class GratingVM : VMBase
    {
        public readonly SetupGrating Grating;

        public GratingVM(string aDisplayName, SetupGrating aGrating = null)
        {
            DisplayName = aDisplayName;
            Grating = aGrating;
        }

        public string DisplayName { get; }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
