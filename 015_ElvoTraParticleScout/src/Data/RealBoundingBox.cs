/*
 * Immutable pair of micron corner positions, stored as given with no check of their order.
 */
namespace ElvoTra.ParticleScout.Data
{
    public class RealBoundingBox
    {
        public RealBoundingBox(RealPositionMicrons leftTop, RealPositionMicrons rightBottom)
        {
            LeftTop = leftTop;
            RightBottom = rightBottom;
        }

        public RealPositionMicrons LeftTop { get; }

        public RealPositionMicrons RightBottom { get; }
    }
}
