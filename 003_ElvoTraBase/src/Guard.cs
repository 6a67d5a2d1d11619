/*
 * Argument checks that throw ArgumentException when a condition fails. CallerArgumentExpression
 * fills the name parameters with the caller's source text, so LargerThan(count, 0) with count 0
 * reports "count = 0 but must be > 0 = 0". The default name strings apply only when that text is
 * not supplied. Most checks return the value they test, so they can wrap an expression inline, and
 * DebuggerStepThrough keeps the debugger from stepping into them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ElvoTra.Base
{
    [System.Diagnostics.DebuggerStepThrough]
    public static class Guard
    {
        /// <summary>
        /// Compares with aObj1.Equals, so a null first argument raises NullReferenceException
        /// instead of ArgumentException.
        /// </summary>
        public static void AreEqual(object aObj1, object aObj2, [CallerArgumentExpression("aObj1")] string aArgName1 = "aObj1", [CallerArgumentExpression("aObj2")] string aArgName2 = "aObj2")
        {
            if (aObj1.Equals(aObj2) == false)
            {
                throw new ArgumentException(aArgName1 + " = " + aObj1 + " is not equal to " + aArgName2 + " = " + aObj2);
            }
        }

        /// <summary>
        /// Null, empty and whitespace-only strings all fail; any other string is returned.
        /// </summary>
        public static string NotWhitespace(string aString, [CallerArgumentExpression("aString")] string aArgName = "aObj1")
        {
            if (string.IsNullOrWhiteSpace(aString))
            {
                throw new ArgumentException(aArgName + " must not have whitespace string");
            }
            return aString;
        }

        /// <summary>
        /// Uses the non-generic IComparable.CompareTo, so a value equal to the bound passes:
        /// LargerThanOrEqual(5, 5) returns 5, while LargerThan(5, 5) throws.
        /// </summary>
        public static T LargerThanOrEqual<T>(T aValue, T aToCompare, [CallerArgumentExpression("aValue")] string aArgName1 = "aValue", [CallerArgumentExpression("aToCompare")] string aArgName2 = "aToCompare")
                                where T : IComparable
        {
            if (aValue.CompareTo(aToCompare) < 0)
            {
                throw new ArgumentException(aArgName1 + " = " + aValue + " but must be >= " + aArgName2 + " = " + aToCompare);
            }
            return aValue;
        }

        public static T LargerThan<T>(T aValue, T aToCompare, [CallerArgumentExpression("aValue")] string aArgName1 = "aValue", [CallerArgumentExpression("aToCompare")] string aArgName2 = "aToCompare")
                                where T : IComparable
        {
            if (aValue.CompareTo(aToCompare) <= 0)
            {
                throw new ArgumentException(aArgName1 + " = " + aValue + " but must be > " + aArgName2 + " = " + aToCompare);
            }
            return aValue;
        }

        /// <summary>
        /// Strict upper bound: SmallerThan(5, 5) throws, while SmallerThanOrEqual(5, 5) returns 5.
        /// </summary>
        public static T SmallerThan<T>(T aValue, T aToCompare, [CallerArgumentExpression("aValue")] string aArgName1 = "aValue", [CallerArgumentExpression("aToCompare")] string aArgName2 = "aToCompare")
                                where T : IComparable
        {
            if (aValue.CompareTo(aToCompare) >= 0)
            {
                throw new ArgumentException(aArgName1 + " = " + aValue + " but must be < " + aArgName2 + " = " + aToCompare);
            }
            return aValue;
        }

        public static T SmallerThanOrEqual<T>(T aValue, T aToCompare, [CallerArgumentExpression("aValue")] string aArgName1 = "aValue", [CallerArgumentExpression("aToCompare")] string aArgName2 = "aToCompare")
                        where T : IComparable
        {
            if (aValue.CompareTo(aToCompare) > 0)
            {
                throw new ArgumentException(aArgName1 + " = " + aValue + " but must be <= " + aArgName2 + " = " + aToCompare);
            }
            return aValue;
        }

        /// <summary>
        /// Only the numeric types accepted by isNumericType pass the first test; other structs,
        /// including char and bool, throw before any comparison. The zero test goes through
        /// dynamic, so it is resolved at run time for the value's own type: 0.0 and 0m both fail,
        /// while 0.5 passes.
        /// </summary>
        public static T NotZero<T>(T aValue, [CallerArgumentExpression("aValue")] string aArgName = "aValue")
                        where T : struct
        {
            if (isNumericType(aValue) == false)
            {
                throw new ArgumentException(aArgName + " must be a numeric type to check for zero");
            }
            if ((dynamic)aValue == 0)
            {
                throw new ArgumentException(aArgName + " must not be zero");
            }
            return aValue;
        }

        /// <summary>
        /// Requests only the first element, so a lazy sequence is started but not fully enumerated;
        /// an empty sequence throws.
        /// </summary>
        public static T HasItems<T>(T aEnumerable, [CallerArgumentExpression("aEnumerable")] string aArgName = "aEnumerable")
                              where T : IEnumerable
        {
            if (aEnumerable.GetEnumerator().MoveNext() == false)
            {
                throw new ArgumentException(aArgName + " must have items");
            }
            return aEnumerable;
        }


        /// <summary>
        /// Compares the items themselves.
        /// </summary>
        public static void AllValuesEqual<T>(IEnumerable<T> aEnumerable, [CallerArgumentExpression("aEnumerable")] string aArgName = "aEnumerable")
        {
            AllValuesEqual(aEnumerable, x => x, aArgName);
        }

        /// <summary>
        /// An empty sequence passes. The first value comes from one enumerator, then a second full
        /// pass compares every item, the first included, so the index in the message is the item's
        /// position: for 2, 2, 3 it reports Value[2] = 3. The sequence is therefore enumerated
        /// twice, and a null projected value raises NullReferenceException at its Equals call.
        /// </summary>
        public static void AllValuesEqual<T>(IEnumerable<T> aEnumerable, Func<T, object> aGetValueFunc, [CallerArgumentExpression("aEnumerable")] string aArgName = "aEnumerable")
        {
            var enumerator = aEnumerable.GetEnumerator();
            if (enumerator.MoveNext() == false)
            {
                return;
            }
            var index = 0;
            object first = aGetValueFunc(enumerator.Current);
            foreach (var n in aEnumerable)
            {
                var value = aGetValueFunc(n);
                if (value.Equals(first) == false)
                {
                    throw new ArgumentException(aArgName + " not all values are equal.\n" + "First = " + first + ", Value[" + index + "] = " + value);
                }
                index++;
            }
        }

        /// <summary>
        /// Materializes every inner sequence, then checks each one against the first for equal
        /// length and element-wise Equals, reporting the first mismatch found. An empty outer
        /// sequence fails at enumArray[0] with IndexOutOfRangeException, and a single inner
        /// sequence always passes.
        /// </summary>
        public static void EnumerablesEqual<T>(IEnumerable<IEnumerable<T>> aEnumerables, [CallerArgumentExpression("aEnumerables")] string aArgName = "aEnumerables")
        {
            var enumArray = aEnumerables.Select(x => x.ToArray()).ToArray();
            var length = enumArray[0].Length;
            for (int i = 1; i < enumArray.Length; i++)
            {
                if (length != enumArray[i].Length)
                {
                    throw new ArgumentException("Arrays have different size.\n" + "Arrays[0].Length = " + length + ", Arrays[" + i + "].Length = " + enumArray[i].Length);
                }
                for (int j = 0; j < length; j++)
                {
                    var first = enumArray[0][j];
                    var other = enumArray[i][j];
                    if (first.Equals(other) == false)
                    {
                        throw new ArgumentException(aArgName + " not all arrays are equal.\nArray[0][" + j + "] = " + first + ", Array[" + i + "][" + j + "] = " + other);
                    }
                }
            }
        }

        /// <summary>
        /// Classifies the value by its TypeCode, so char, bool, DateTime and other structs report
        /// false.
        /// </summary>
        private static bool isNumericType(object o)
        {
            switch (Type.GetTypeCode(o.GetType()))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.Decimal:
                case TypeCode.Double:
                case TypeCode.Single:
                    return true;

                default:
                    return false;
            }
        }
    }
}
