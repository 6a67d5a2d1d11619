/*
 * Stores a list of lists as one flat TableType plus the length of each inner list, so that GetNext
 * can cut the flat rows back into the original lists in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base.Persistence;

namespace ElvoTra.ParticleScout.Persistence.Classes
{
    [ElvoTraSave("BA632CCE-EF1B-4D5A-A676-EC4DB349547D")]
    abstract class Table2DBase<CreateType, TableType> where TableType : ICreateObject<CreateType> 
    {
        public Table2DBase()
        {
        }

        public Table2DBase(List<List<CreateType>> list2D)
        {
            NumberOfElements = list2D.Select(innerList => innerList.Count()).ToArray();
            Table = (ICreateObject<CreateType>)Activator.CreateInstance(typeof(TableType), list2D.SelectMany(x=>x).ToList());
        }

        [ElvoTraSave("4BC6725B-156B-46F8-8C0F-8B020E2E3F07")]
        public int[] NumberOfElements;

        [ElvoTraSave("8E100D70-4E47-4923-AE78-4A501738181B")]
        public ICreateObject<CreateType> Table;

        private int outerIndex = 0;
        private int innerIndex = 0;

        public List<CreateType> GetNext()
        {
            var innerCount = NumberOfElements[outerIndex];
            outerIndex++;
            // For counts [2, 0, 1] over flat rows a, b, c, successive calls return [a, b], then an
            // empty list, then [c], while innerIndex moves 0, 2, 2, 3.
            var result = Enumerable.Range(innerIndex, innerCount).Select(index => Table.Get(index)).ToList();
            innerIndex += innerCount;
            return result;
        }
    }
}
