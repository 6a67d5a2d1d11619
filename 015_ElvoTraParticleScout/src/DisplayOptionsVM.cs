/*
 * Bindable parameters for display options: a background-subtraction toggle with a shape size, and
 * an X-axis range toggle with a range whose bounds are set very wide.
 */
using ElvoTra.Base;

namespace ElvoTra.ParticleScout
{
    public class DisplayOptionsVM : VMBase
    {
        public BoolParameter UseSubBG { get; } = new BoolParameter("Background Subtraction Size [1/cm]");

        public IntParameter ShapeSize { get; } = new IntParameter("Shape Size", 5, 5000, 100);

        public BoolParameter UseXAxis { get; } = new BoolParameter("X-Axis Range [1/cm]");

        public DoubleRangeParameter XRange { get; } = new DoubleRangeParameter("X-Axis Range", -1e10, 1e10);

        public DisplayOptionsVM()
        {
            XRange.SetIncrements(20, 100);
        }
    }
}
