/*
 * Persists bounding boxes as two position tables, one for the left-top corners and one for the
 * right-bottom corners, both filled in the same list order.
 */
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base.Persistence;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.Persistence.Classes
{
    [ElvoTraSave("D20AFFE9-0830-406D-9D16-0F3AC10B688B")]
    class BoundingBoxTable : ICreateObject<RealBoundingBox>
    {
        public BoundingBoxTable()
        {
        }

        public BoundingBoxTable(List<RealBoundingBox> boundingBox)
        {
            LeftTop = new RealPositionTable(boundingBox.Select(x => x.LeftTop).ToList());
            RightBottom = new RealPositionTable(boundingBox.Select(x => x.RightBottom).ToList());
        }

        [ElvoTraSave("A7B5DFB9-9A9C-4721-8F5D-FAD48E7B6B2B")]
        public RealPositionTable LeftTop;

        [ElvoTraSave("A0D96177-32C4-40C8-83EB-F14396CBA148")]
        public RealPositionTable RightBottom;

        public RealBoundingBox Get(int index)
        {
            // Reading index i from both corner tables pairs the corners of the i-th saved box, so
            // both tables must hold the same number of rows.
            return new RealBoundingBox(LeftTop.Get(index), RightBottom.Get(index));
        }
    }

    [ElvoTraSave("AA79C914-6FA7-4625-968E-1624F762B9E9")]
    class BoundingBoxTableNullable : NullableTableBase<RealBoundingBox, BoundingBoxTable>
    {
        public BoundingBoxTableNullable()
        {
        }

        /// <summary>
        /// Null boxes in aList are only flagged here; the remaining boxes go to BoundingBoxTable.
        /// </summary>
        public BoundingBoxTableNullable(List<RealBoundingBox> aList) : base(aList)
        {
        }
    }
}
