/*
 * Orders particles for sorting, either by a comparable value taken from each particle or by a
 * supplied comparison paired with a separate value getter. The constructor used decides which path
 * Compare and GetValue take.
 */
using System;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.ParticleManager
{
    // Creates a comparer for a given selector that should return an IComparable
    public class SortComparer : IComboBoxStringProvider
    {
        public SortComparer(string aName, Func<Particle, IComparable> aGetComparable)
        {
            Name = aName;
            getComparable = aGetComparable;
        }

        public SortComparer(string aName, Func<Particle,Particle,int> aComparer, Func<Particle, object> aGetValue)
        {
            Name = aName;
            comparer = aComparer;
            getValue = aGetValue;
        }

        readonly Func<Particle, IComparable> getComparable;
        readonly Func<Particle,Particle,int> comparer; 
        readonly Func<Particle, object> getValue;

        public string Name { get; }

        public bool Descending { get; set; }

        /// <summary>
        /// Null values sort last in both directions, because only the non-null comparison is
        /// negated when Descending is set. Descending with values 3 and 5 puts 5 first, and a null
        /// still comes after both. The comparer path ignores Descending.
        /// </summary>
        public int Compare(Particle p1, Particle p2)
        {
            if (getComparable != null)
            {
                var value1 = getComparable(p1);
                var value2 = getComparable(p2);
                if (value1 != null && value2 != null)
                {
                    var compare = value1.CompareTo(value2);
                    if (Descending)
                        compare = -compare;
                    return compare;
                }
                if (value1 == null && value2 != null)
                    return 1;
                if (value1 != null && value2 == null)
                    return -1;
                return 0;
            }
            return comparer(p1, p2);
        }

        public object GetValue(Particle p)
        {
            if(getComparable != null)
                return getComparable(p);
            return getValue(p);
        }
            
        public override string ToString() => Name;
        public string GetDisplayString() => Name;
    }
}
