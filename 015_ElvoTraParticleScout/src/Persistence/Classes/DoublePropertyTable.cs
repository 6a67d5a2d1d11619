/*
 * Saves numeric properties as three parallel arrays of name, unit and value. Through the 2D base,
 * a list of property lists can be stored as one flat table together with a count for each inner
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base.Persistence;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.Persistence.Classes
{
    [ElvoTraSave("4A546491-DB51-456A-A5E9-9E9BA5EB0B88")]
    class DoublePropertyTable : ICreateObject<DoubleProperty>
    {
        public DoublePropertyTable()
        {
        }

        public DoublePropertyTable(List<DoubleProperty> propertyList)
        {
            // Name and unit are read from each property's PropertyDescription, and Get passes them
            // back separately to the DoubleProperty constructor.
            Name = propertyList.Select(x => x.PropertyDescription.Name).ToArray();
            Unit = propertyList.Select(x => x.PropertyDescription.Unit).ToArray();
            Value = propertyList.Select(x => x.Value).ToArray();
        }

        /// <summary>
        /// Because of the empty-array initializers, an instance made with the parameterless
        /// constructor reports zero rows instead of holding null arrays.
        /// </summary>
        [ElvoTraSave("B9B46383-635F-4D10-815A-1060039D4F65")]
        public string[] Name = new string[0];

        [ElvoTraSave("4DCA5A5E-6D76-4F26-B56B-6C9117181972")]
        public string[] Unit = new string[0];

        [ElvoTraSave("364C7FE3-0421-49B2-A8C1-A03CE7115CBE")]
        public double[] Value = new double[0];

        public DoubleProperty Get(int index)
        {
            return new DoubleProperty(Name[index], Unit[index], Value[index]);
        }
    }

    [ElvoTraSave("393B9791-D424-4662-8662-9D37739EC0C5")]
    class DoublePropertyTable2D : Table2DBase<DoubleProperty, DoublePropertyTable>
    {
        public DoublePropertyTable2D()
        {
        }

        public DoublePropertyTable2D(List<List<DoubleProperty>> list2D) : base(list2D)
        {
        }
    }
}
