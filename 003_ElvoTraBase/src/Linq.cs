/*
 * Extension helpers for LINQ sequences, predicate expressions, lists and observable collections.
 * The sequence helpers return null instead of default or throwing where a reference or nullable
 * result allows it. The list and collection editors change the given instance in place rather than
 * returning a copy, so a bound ObservableCollection sees single Remove, Insert, Move and Replace
 * changes instead of a reset. The stepping helpers walk a list by runs of items whose projected
 * values are equal.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;

namespace ElvoTra.Base
{
    public static class ExpressionExtensions
    {
        public static Expression<Func<T, bool>> Not<T>(this Expression<Func<T, bool>> aExpression)
        {
            // Reuses the original parameter objects, so the negated body still binds to the same
            // ParameterExpression; x => x.Active becomes x => !x.Active.
            return Expression.Lambda<Func<T, bool>>(Expression.Not(aExpression.Body), aExpression.Parameters);
        }
    }

    public static class LinqNullableExtensions
    {
        public static IEnumerable<T> NotNull<T>(this IEnumerable<T> aEnumerable) where T : class
        {
            return aEnumerable.Where(x => x != null);
        }

        public static IEnumerable<T> NotNull<T>(this IEnumerable<T?> aEnumerable) where T : struct
        {
            // Drops the nullables without a value and unwraps the rest, so the result type is T
            // rather than T?.
            return aEnumerable.Where(x => x.HasValue).Select(x => x.Value);
        }

        /// <summary>
        /// Null when the key is missing.
        /// </summary>
        public static TValue GetValueOrNull<TKey, TValue>(this IDictionary<TKey, TValue> aDictionary, TKey aKey) where TValue : class
        {
            return aDictionary.TryGetValue(aKey, out var value) ? value : null;
        }

        /// <summary>
        /// Throws, like SingleOrDefault, when more than one element is present; an empty sequence
        /// gives null.
        /// </summary>
        /// <summary>
        /// Keeps the first element of each key, in order.
        /// </summary>
        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> aEnumerable, Func<T, TKey> aKeySelector)
        {
            var seen = new HashSet<TKey>();
            // The set is created once per call and captured by the lazy Where. The first item with
            // each key passes, and later ones fail Add. A second enumeration of the same result
            // shares the already filled set and yields nothing.
            return aEnumerable.Where(x => seen.Add(aKeySelector(x)));
        }

        public static T SingleOrNull<T>(this IEnumerable<T> aEnumerable) where T : class
        {
            return aEnumerable.SingleOrDefault();
        }

        public static T SingleOrNull<T>(this IEnumerable<T> aEnumerable, Func<T, bool> aPredicate) where T : class
        {
            return aEnumerable.SingleOrDefault(aPredicate);
        }

        public static T FirstOrNull<T>(this IEnumerable<T> aEnumerable) where T : class
        {
            return aEnumerable.FirstOrDefault();
        }
        public static T? FirstOrNullStruct<T>(this IEnumerable<T> aEnumerable) where T : struct
        {
            // Any and First each start an enumeration, so the source is read twice. An empty
            // source gives null rather than default(T), which keeps a missing item apart from a
            // zero value.
            if (aEnumerable.Any())
            {
                return aEnumerable.First();
            }
            else
            {
                return null;
            }
        }

        public static T FirstOrNull<T>(this IEnumerable<T> aEnumerable, Func<T, bool> aPredicate) where T : class
        {
            return aEnumerable.FirstOrDefault(aPredicate);
        }

        public static T LastOrNull<T>(this IEnumerable<T> aEnumerable) where T : class
        {
            return aEnumerable.LastOrDefault();
        }

        public static T LastOrNull<T>(this IEnumerable<T> aEnumerable, Func<T, bool> aPredicate) where T : class
        {
            return aEnumerable.LastOrDefault(aPredicate);
        }
    }

    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> aEnumerable, Action<T> aAction)
        {
            foreach (var item in aEnumerable)
                aAction(item);
        }

        /// <summary>
        /// Each item of aItems is looked up with Contains on aEnumerable, so duplicates are not
        /// counted and an empty aItems gives true.
        /// </summary>
        public static bool ContainsAll<T>(this IEnumerable<T> aEnumerable, IEnumerable<T> aItems) => aItems.All(aEnumerable.Contains);

        /// <summary>aAction gets each item with its index.</summary>
        public static void ForEach<T>(this IEnumerable<T> aEnumerable, Action<T, int> aAction)
        {
            int index = 0;
            foreach (var item in aEnumerable)
                aAction(item, index++);
        }

        /// <summary>Same items, each as often, in any order.</summary>
        public static bool EqualsIgnoreOrder<T>(this IEnumerable<T> aEnumerable, IEnumerable<T> aOther)
        {
            var left = aEnumerable.ToList();
            var right = aOther.ToList();
            // Once the totals match, each distinct left value must occur equally often in the
            // right list (compared with object.Equals), which makes both lists the same multiset.
            // Example: [1,1,2] against [2,1,1] passes; [1,1,2] against [1,2,2] fails because 1
            // occurs only once on the right.
            return left.Count == right.Count && left.GroupBy(x => x).All(g => right.Count(x => Equals(x, g.Key)) == g.Count());
        }

        /// <summary>
        /// A PLINQ query that ends with OperationCanceledException once the token is cancelled.
        /// </summary>
        public static ParallelQuery<T> AsElvoTraParallel<T>(this IEnumerable<T> aEnumerable, System.Threading.CancellationToken aCancellationToken) => aEnumerable.AsParallel().WithCancellation(aCancellationToken);
    }

    public static class ListExtensions
    {
        /// <summary>
        /// Index of the item closest to aValue; the first of equally close items wins.
        /// </summary>
        public static int IndexOfNearest(this IList<int> aList, double aValue)
        {
            // OrderBy is a stable sort, so ties keep the lower index. Example: [1,5,9] with 7
            // gives distances 6, 2 and 2 and returns 1. An empty list makes First throw.
            return Enumerable.Range(0, aList.Count).OrderBy(i => Math.Abs(aList[i] - aValue)).First();
        }

        /// <summary>
        /// Makes two passes with aComparison. First, target entries with no match in the source are
        /// removed; then source entries with no match in the target are appended at the end.
        /// Matched entries keep the target's object and position, and the source order is not
        /// applied. Each pass snapshots its items with ToList before changing aTarget, and removal
        /// goes through IList.Remove, which finds the item by the item's own equality.
        /// </summary>
        public static void MergeFrom<T>(this IList<T> aTarget, IList<T> aSource, EqualityComparison<T> aComparison) where T : class
        {
            // remove the entries in the target that are not in the source
            aTarget.Where(aEntry => !aSource.Any(x => aComparison(aEntry, x))).ToList().ForEach(x => aTarget.Remove(x));

            // add new entries in the source to the target
            aSource.Where(aNewEntry => !aTarget.Any(aExisting => aComparison(aExisting, aNewEntry))).ToList().ForEach(aNewEntry => aTarget.Add(aNewEntry));
        }


        /// <summary>
        /// Makes the collection equal to aNewItems, in their order: entries the comparison finds in both are
        /// replaced by the new entry in place, others are removed or inserted, so unchanged rows stay.
        /// </summary>
        public static void MergeListIntoObservableCollection<T>(this ObservableCollection<T> aCollection, IList<T> aNewItems, Func<T, T, bool> aIsSameEntry)
        {
            // Removal comes first so that every remaining entry has a counterpart in aNewItems;
            // ToList takes the items to remove before the collection changes.
            aCollection.Where(x => !aNewItems.Any(y => aIsSameEntry(x, y))).ToList().ForEach(x => aCollection.Remove(x));
            for (int i = 0; i < aNewItems.Count; i++)
            {
                // Positions below i already hold aNewItems[0..i-1], so the search starts at i; -1
                // means no matching entry remains.
                int index = aCollection.Select((x, n) => (x, n)).Where(x => x.n >= i && aIsSameEntry(x.x, aNewItems[i])).Select(x => x.n).DefaultIfEmpty(-1).First();
                if (index < 0)
                {
                    aCollection.Insert(i, aNewItems[i]);
                    continue;
                }
                if (index != i)
                {
                    aCollection.Move(index, i);
                }
                // Example: collection [A,B,C] with new items [C,A'], where A' matches A. B is
                // removed, giving [A,C]. At i=0, C is found at 1, moved to 0 giving [C,A], and
                // replaced. At i=1, A is found at 1 and replaced with A'.
                aCollection[i] = aNewItems[i];
            }
        }

        /// <summary>
        /// Every item of aSortedList must be in the collection, or IndexOf gives -1 and Move
        /// throws. Moving item i to position i in turn puts the listed items first, in the list's
        /// order, and collection items that are not listed end up after them.
        /// </summary>
        public static void SortByOtherList<T>(this ObservableCollection<T> aCollection, IList<T> aSortedList)
        {
            for (int i = 0; i < aSortedList.Count; i++)
            {
                aCollection.Move(aCollection.IndexOf(aSortedList[i]), i);
            }
        }

        public enum ListMoveDirection
        {
            Up,
            Down
        }

        /// <summary>
        /// Swaps the item with its neighbour above (lower index) or below; at the first or last
        /// position, in that direction, the call does nothing.
        /// </summary>
        public static void MoveItemUpDown<T>(this IList<T> aList, int aIndexToMove, ListMoveDirection aMoveDirection)
        {
            if (aMoveDirection == ListMoveDirection.Up)
            {
                if (aIndexToMove == 0)
                {
                    return;
                }

                var temp = aList[aIndexToMove - 1];
                aList[aIndexToMove - 1] = aList[aIndexToMove];
                aList[aIndexToMove] = temp;
            }
            else
            {
                if (aIndexToMove == aList.Count - 1)
                {
                    return;
                }

                var temp = aList[aIndexToMove + 1];
                aList[aIndexToMove + 1] = aList[aIndexToMove];
                aList[aIndexToMove] = temp;
            }
        }

        /// <summary>
        /// Returns the first item after aSelectedItem whose projected value differs by
        /// object.Equals, or the last item when all remaining items share the value. A null or
        /// absent selection gives the first item (null for an empty list), and a selected last item
        /// is returned as is. Example: with values [A,A,B] and the selection at 0, the result is
        /// index 2.
        /// </summary>
        public static T GetNextItemWithDifferentValueOrLast<T>(this IList<T> aItems, T aSelectedItem, Func<T, object> aValueComparer) where T : class
        {
            var selectedIndex = aSelectedItem is null ? -1 : aItems.IndexOf(aSelectedItem);

            if (selectedIndex == -1)
            {
                return aItems.FirstOrNull();
            }

            if (selectedIndex == aItems.Count - 1)
            {
                return aSelectedItem;
            }

            int index = -1;
            var value = aValueComparer(aSelectedItem);

            for (int i = selectedIndex + 1; i < aItems.Count; i++)
            {
                var currentItem = aItems[i];
                var currentValue = aValueComparer(currentItem);

                if (!Equals(currentValue, value))
                {
                    index = i;
                    break;
                }
            }

            if (index == -1)
            {
                return aItems[aItems.Count - 1];
            }

            return aItems[index];
        }

        /// <summary>
        /// Walks back to the start of a run of equal values. If the item just before the selection
        /// differs, its value becomes the one to match and the walk goes on, so the result is the
        /// first item of the preceding run; otherwise the result is the first item of the
        /// selection's own run. Example: with values [A,A,B,B,C] and the selection at 4, index 3
        /// differs and sets B, and index 1 differs again, giving index 2.
        /// </summary>
        public static T GetPreviousFirstItemWithDifferentValueOrFirst<T>(this IList<T> aItems, T aSelectedItem, Func<T, object> aValueComparer) where T : class
        {
            var selectedIndex = aSelectedItem is null ? -1 : aItems.IndexOf(aSelectedItem);

            if (selectedIndex == -1)
            {
                return aItems.FirstOrNull();
            }

            if (selectedIndex == 0)
            {
                return aSelectedItem;
            }

            var value = aValueComparer(aSelectedItem);
            int index = -1;

            for (int i = selectedIndex - 1; i >= 0; i--)
            {
                var currentItem = aItems[i];
                var currentValue = aValueComparer(currentItem);

                if (!Equals(currentValue, value))
                {
                    if (i != selectedIndex - 1)
                    {
                        index = i + 1;
                        break;
                    }
                    else
                    {
                        value = currentValue;
                    }
                }
            }

            if (index == -1)
            {
                // No later change was found, so the run extends to the start of the list and the
                // first item is its start.
                return aItems[0];
            }

            return aItems[index];
        }
    }
}
