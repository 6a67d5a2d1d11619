/*
 * Lets a list containing nulls be persisted: IsNull keeps one flag per entry, and the non-null
 * entries go into a TableType created by reflection, which needs a public constructor taking
 * List<CreateType>. GetNext walks the flags in order; for [a, null, b] it returns a, null, b while
 * reading stored values 0 and 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base.Persistence;

namespace ElvoTra.ParticleScout.Persistence.Classes
{
    [ElvoTraSave("5E185749-8127-44FB-9416-171C330E73ED")]
    abstract class NullableTableBase<CreateType, TableType> where CreateType : class where TableType : ICreateObject<CreateType>
    {
        public NullableTableBase()
        {
        }

        public NullableTableBase(List<CreateType> aListWithNulls)
        {
            IsNull = aListWithNulls.Select(x => x == null).ToArray();
            List<CreateType> notNullList = aListWithNulls.Where(x => x != null).ToList();
            ValueTable = (ICreateObject<CreateType>)Activator.CreateInstance(typeof(TableType), notNullList);
        }

        [ElvoTraSave("50972369-3834-4E56-A76F-7E7FEBEAEE7F")]
        public bool[] IsNull;

        [ElvoTraSave("899133A3-7251-4155-8353-39EABF641D76")]
        public ICreateObject<CreateType> ValueTable;

        /// <summary>
        /// Both cursors only advance, so an instance can be read through once; calling GetNext more
        /// times than IsNull has entries throws IndexOutOfRangeException.
        /// </summary>
        private int notNullIndex = 0;
        private int currentIndex = 0;

        public CreateType GetNext()
        {
            int index = currentIndex;
            currentIndex++;
            if (IsNull[index])
            {
                return null;
            }
            var result = ValueTable.Get(notNullIndex);
            notNullIndex++;
            return result;
        }
    }
}
