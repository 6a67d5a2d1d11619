/*
 * Pairs a range mask with an editable default range, starting at 250 to 4000, which UseDefault can
 * restore.
 */
using System.Runtime.CompilerServices;

namespace ElvoTra.Base.UI.GraphViewer
{
    public class MaskAndDefaultVM : VMBase
    {
        public MaskAndDefaultVM(RangeMask aMask, string aRegionString = "Mask")
        {
           DefaultRange = new DoubleRangeParameter("Default " + aRegionString + " Range [1/cm]", -10000, 10000)
            {
                ValueMin = { Value = 250 },
                ValueMax = { Value = 4000 }
            };
           Mask = aMask;
        }

        public DoubleRangeParameter DefaultRange { get; }

        public RangeMask Mask { get; }

        /// <summary>
        /// Clears the mask first and then sets the range from the current DefaultRange values, for
        /// example 250 to 4000 if the user has not edited them.
        /// </summary>
        public void UseDefault()
        {
            Mask.ClearMask();
            Mask.SetMaskRange(new DoubleRange(DefaultRange.ValueMin.Value, DefaultRange.ValueMax.Value));
        }
    }
}
