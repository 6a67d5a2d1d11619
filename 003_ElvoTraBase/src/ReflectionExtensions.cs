/*
 * Finds by reflection the objects of a requested reference type held in an object's fields;
 * ReturnFieldsOfType seeds a reference-based visited set, and collectFields walks the type chain,
 * collecting matches and recursing into field values and enumerable items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace ElvoTra.Base
{
    public static class ReflectionExtensions
    {
        /// <summary>
        /// The values of all instance fields (of any visibility, base classes included) that are a
        /// T. aRecursive also searches the objects and list items held in the fields; each object is
        /// searched once.
        /// </summary>
        public static List<T> ReturnFieldsOfType<T>(this object aObject, bool aRecursive) where T : class
        {
            var result = new List<T>();
            // Reference comparison keeps distinct objects with value equality, such as equal
            // records, apart and ends recursion on cycles.
            collectFields(aObject, aRecursive, result, new HashSet<object>(new ReferenceComparer()));
            return result;
        }

        private class ReferenceComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y) => ReferenceEquals(x, y);
            public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
        }

        private static void collectFields<T>(object aObject, bool aRecursive, List<T> aResult, HashSet<object> aVisited) where T : class
        {
            if (!aVisited.Add(aObject))
                return;
            // DeclaredOnly together with walking BaseType reaches private fields of base classes,
            // which GetFields on the runtime type alone does not return.
            for (var type = aObject.GetType(); type != null; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var value = field.GetValue(aObject);
                    if (value == null || value is string || value is Delegate || value.GetType().IsPrimitive || value.GetType().IsEnum)
                        continue;
                    // A value already in aVisited, such as aObject itself or, when recursive, an
                    // object searched earlier, is not added again.
                    if (value is T typedValue && !aVisited.Contains(value))
                        aResult.Add(typedValue);
                    if (!aRecursive)
                        continue;
                    if (value is IEnumerable enumerable)
                    {
                        foreach (var item in enumerable)
                        {
                            if (item == null || item is string || item.GetType().IsPrimitive)
                                continue;
                            if (item is T typedItem && !aVisited.Contains(item))
                                aResult.Add(typedItem);
                            // Items are searched as well, so nested lists are walked to any depth.
                            collectFields(item, true, aResult, aVisited);
                        }
                    }
                    else if (!value.GetType().IsValueType)
                    {
                        collectFields(value, true, aResult, aVisited);
                    }
                }
            }
        }
    }
}
