using System;
using System.Collections.Generic;
using ElvoTra.Base;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// One row of a hit list: the database spectrum that matched a search spectrum, its score, and
    /// for a multi-component result the components as sub-items.
    /// </summary>
    public class SearchResultVM : VMBase
    {
        private bool isMarked;
        private bool isVisible = true;
        private bool isSelected;

        /// <summary>
        /// A result for one database spectrum; caption and identifier come from that spectrum.
        /// </summary>
        public SearchResultVM(EquidistantRamanSpectrum aDatabaseSpectrum)
        {
            Caption = aDatabaseSpectrum?.Caption;
            DatabaseResultID = aDatabaseSpectrum?.Identifier;
        }

        /// <summary>
        /// A parent result of a mixture, named by its caption; the components are its sub-items.
        /// </summary>
        public SearchResultVM(string aCaption)
        {
            Caption = aCaption;
        }

        public string Caption { get; set; }

        public DatabaseIdentifier DatabaseResultID { get; set; }

        public int SearchSpectrumIndex { get; set; }

        /// <summary>
        /// In a self search this is the index of the matched spectrum in the search spectrum list.
        /// </summary>
        public int SearchSpectrumIndexForSelfSearch { get; set; }

        public double OverlapWavenumbers { get; set; }

        /// <summary>
        /// The score as calculated; which direction is better depends on the HQI kind.
        /// </summary>
        public double? HQI { get; set; }

        /// <summary>
        /// The score that the lists sort by; every HQI kind is larger for a better match, and a
        /// result without a score counts as 0.
        /// </summary>
        public double BetterHQI => HQI ?? 0;

        /// <summary>
        /// BetterHQI scaled to 0..1 over all results of a search.
        /// </summary>
        public double HQINormalized { get; set; }

        public Shift.Result ShiftResultOrNull { get; set; }

        public float[] DemixingWeights { get; set; }

        public bool IsParent { get; set; }
        public bool IsSubItem { get; set; }
        public SearchResultVM ParentItem { get; set; }
        public List<SearchResultVM> SubItems { get; } = new List<SearchResultVM>();
        public double MultiComponentPercentage { get; set; }

        /// <summary>
        /// Position of a sub-item below its parent in a flat list.
        /// </summary>
        public bool IsFirstSubItem { get; set; }
        public bool IsMiddleSubItem { get; set; }
        public bool IsLastSubItem { get; set; }

        /// <summary>
        /// 1-based rank in its result list; set when the list is finished.
        /// </summary>
        public int ResultNumber { get; set; }

        public bool IsMarked
        {
            get => isMarked;
            set { if (isMarked != value) { isMarked = value; PropChanged(); } }
        }

        /// <summary>
        /// False once the user hid the result.
        /// </summary>
        public bool IsVisible
        {
            get => isVisible;
            set { if (isVisible != value) { isVisible = value; PropChanged(); } }
        }

        public bool IsSelected
        {
            get => isSelected;
            set { if (isSelected != value) { isSelected = value; PropChanged(); } }
        }

        /// <summary>
        /// Sorts the best result first.
        /// </summary>
        public static int SortByBetterHQIMethod(SearchResultVM a, SearchResultVM b) => b.BetterHQI.CompareTo(a.BetterHQI);

        public override string ToString() => Caption + " (" + BetterHQI.ToStringInvariant("F2") + ")";

        /// <summary>
        /// Design-time results of a simple search.
        /// </summary>
        public static List<SearchResultVM> GetDummyResultsSimple()
        {
            return new List<SearchResultVM>
            {
                new SearchResultVM(EquidistantHelper.GetDummy()) { HQI = 95.3, ResultNumber = 1 },
                new SearchResultVM(EquidistantHelper.GetDummy2()) { HQI = 71.8, ResultNumber = 2 }
            };
        }

        /// <summary>
        /// Design-time result of a two-component search: the mix followed by its parts.
        /// </summary>
        public static List<SearchResultVM> GetDummyResultsMulti()
        {
            var parent = new SearchResultVM("60.00% Dummy 1 | 40.00% Dummy 2") { IsParent = true, HQI = 97.1, ResultNumber = 1 };
            var first = new SearchResultVM(EquidistantHelper.GetDummy()) { ParentItem = parent, IsSubItem = true, IsFirstSubItem = true, IsMiddleSubItem = true, MultiComponentPercentage = 60 };
            var second = new SearchResultVM(EquidistantHelper.GetDummy2()) { ParentItem = parent, IsSubItem = true, IsLastSubItem = true, MultiComponentPercentage = 40 };
            parent.SubItems.Add(first);
            parent.SubItems.Add(second);
            return new List<SearchResultVM> { parent, first, second };
        }
    }
}
