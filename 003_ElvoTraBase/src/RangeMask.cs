/*
 * Keeps a set of numeric ranges that marks which values are selected; ranges are merged on insert
 * and kept sorted by Min. SetMaskRange adds a range and merges it with its neighbours.
 * ClearMaskRange cuts a range out and can split one range into two. OverwriteAllWithMask replaces
 * everything. Each of these raises OnMaskChanged for listeners. With AllowOnlyOneRange set, adding
 * replaces the whole list and clearing part of it does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace ElvoTra.Base
{
    public class RangeMask
    {
        private List<DoubleRange> ranges = new List<DoubleRange>();

        public RangeMask()
        {
        }

        /// <summary>
        /// AllowOnlyOneRange is still false here, so the initial range goes into an empty list; a
        /// zero-width range leaves the mask empty.
        /// </summary>
        public RangeMask(DoubleRange aInitialRange)
        {
            SetMaskRange(aInitialRange);
        }

        public bool AllowOnlyOneRange { get; set; }

        public ReadOnlyCollection<DoubleRange> Ranges => ranges.AsReadOnly();

        public event Action OnMaskChanged;

        public void ClearMask()
        {
            ranges.Clear();
            OnMaskChanged?.Invoke();
        }

        public void SetMaskRange(DoubleRange aRangeToSet)
        {
            // The range is rejected before anything changes, so the list and listeners stay
            // untouched.
            if (double.IsNaN(aRangeToSet.Min) || double.IsInfinity(aRangeToSet.Min) || double.IsNaN(aRangeToSet.Max) || double.IsInfinity(aRangeToSet.Max))
            {
                throw new Exception("Invalid Range");
            }

            // Zero-width ranges are dropped without raising OnMaskChanged.
            if (aRangeToSet.Diff == 0)
            {
                return;
            }

            if (AllowOnlyOneRange)
            {
                ranges.Clear();
                ranges.Add(aRangeToSet);
            }
            else
            {
                // Every stored range that overlaps or touches the new one is folded with it into
                // one range from the smallest Min to the largest Max; with [0,10] and [20,30]
                // stored, adding [5,25] leaves one range [0,30] when both report
                // OverlapsOrTouches.
                var lAdjacentRanges = ranges.Where(r => r.OverlapsOrTouches(aRangeToSet)).ToList();
                if (lAdjacentRanges.Count > 0)
                {
                    lAdjacentRanges.Add(aRangeToSet);
                    var lExtendedMin = lAdjacentRanges.Min(x => x.Min);
                    var lExtendedMax = lAdjacentRanges.Max(x => x.Max);
                    var lNewExtendedRange = new DoubleRange(lExtendedMin, lExtendedMax);

                    ranges = ranges.Except(lAdjacentRanges).ToList();
                    ranges.Add(lNewExtendedRange);
                }
                else
                {
                    ranges.Add(aRangeToSet);
                }

                // The merged range is added at the end of the list, so re-sorting is needed to
                // keep Ranges ordered by Min.
                ranges = ranges.OrderBy(x => x.Min).ToList();
            }

            OnMaskChanged?.Invoke();
        }

        public void ClearMaskRange(DoubleRange aRangeToClear)
        {
            // These three early returns come before the try, so they raise no OnMaskChanged.
            if (aRangeToClear.Diff == 0)
            {
                return;
            }

            if (ranges.Count == 0)
            {
                return;
            }

            if (AllowOnlyOneRange)
            {
                return;
            }

            try
            {
                // Ranges that lie fully inside the cleared range are removed before the overlap
                // pass.
                ranges.RemoveAll(r => aRangeToClear.Includes(r));

                var lOverlappingRanges = ranges.Where(r => r.Overlaps(aRangeToClear)).ToList();
                if (lOverlappingRanges.Count == 0)
                {
                    return; // nothing to change
                }

                foreach (var lOverlappingRange in lOverlappingRanges)
                {
                    // A range that contains the cleared one with room on both sides is split in
                    // two; [0,30] cleared with [10,20] becomes [0,10] and [20,30].
                    if (lOverlappingRange.IncludesWithGaps(aRangeToClear))
                    {
                        var lNewRange1 = new DoubleRange(lOverlappingRange.Min, aRangeToClear.Min);
                        var lNewRange2 = new DoubleRange(aRangeToClear.Max, lOverlappingRange.Max);
                        ranges.Add(lNewRange1);
                        ranges.Add(lNewRange2);

                        ranges.Remove(lOverlappingRange);
                    }
                    else
                    {

                        // Otherwise only the part outside the cleared range is kept: [0,10]
                        // cleared with [5,15] becomes [0,5], and [10,30] cleared with [5,15]
                        // becomes [15,30].
                        if (lOverlappingRange.Max <= aRangeToClear.Max)
                        {
                            var lNewRange1 = new DoubleRange(lOverlappingRange.Min, aRangeToClear.Min);
                            ranges.Add(lNewRange1);
                            ranges.Remove(lOverlappingRange);
                        }

                        if (lOverlappingRange.Min >= aRangeToClear.Min)
                        {
                            var lNewRange2 = new DoubleRange(aRangeToClear.Max, lOverlappingRange.Max);
                            ranges.Add(lNewRange2);
                            ranges.Remove(lOverlappingRange);
                        }
                    }
                }

                ranges = ranges.OrderBy(r => r.Min).ToList();
            }
            finally
            {
                // Runs on every exit from the try, including the "nothing to change" return and
                // any exception.
                OnMaskChanged?.Invoke();
            }
        }

        public bool MaskContains(double aValue)
        {
            return ranges.Any(r => r.IsValueInRange(aValue));
        }

        public DoubleRange GetExtentsOrNull()
        {
            if (ranges.Count == 0)
            {
                return null;
            }

            var lMin = ranges.Min(r => r.Min);
            var lMax = ranges.Max(r => r.Max);

            return new DoubleRange(lMin, lMax);
        }

        /// <summary>
        /// Copies AllowOnlyOneRange first, then replays each range through SetMaskRange, so in
        /// single-range mode only the last range survives; event subscribers are not copied.
        /// </summary>
        public RangeMask Clone()
        {
            var lNewRangeMask = new RangeMask();
            lNewRangeMask.AllowOnlyOneRange = AllowOnlyOneRange;
            foreach (var lRange in ranges)
            {
                lNewRangeMask.SetMaskRange(lRange);
            }
            return lNewRangeMask;
        }

        /// <summary>
        /// The incoming ranges are taken as they are, without merging, sorting or the NaN check; in
        /// single-range mode only the first one is kept.
        /// </summary>
        public void OverwriteAllWithMask(RangeMask aRangeMask)
        {
            if (AllowOnlyOneRange)
            {
                ranges = new List<DoubleRange>();
                var lNewRange = aRangeMask.Ranges.FirstOrNull();
                if (lNewRange != null)
                {
                    ranges.Add(lNewRange);
                }
            }
            else
            {
                ranges = aRangeMask.Ranges.ToList();
            }
            OnMaskChanged?.Invoke();
        }
    }
}
