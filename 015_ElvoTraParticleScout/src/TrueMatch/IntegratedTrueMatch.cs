/*
 * Connects a set of spectra to the TrueMatch database search and turns each spectrum's search
 * outcome into a Material. The constructor builds one options view model, which is shared by
 * SearchSpectra, by every SearchSpectrum created later, and by the DatabaseCombined that is bound
 * to that SearchSpectra. SetSearchSpectra replaces the whole search list and raises
 * OnSearchSpectraChanged. For each spectrum, the result lookup takes the marked visible result if
 * there is one. Otherwise it takes the first visible result, or one of that result's component
 * sub-items. createMaterial then builds the caption and the HQI from the chosen result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;
using JetBrains.Annotations;
using ElvoTra.TrueMatch;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.ParticleScout.TrueMatch
{
    public class IntegratedTrueMatch
    {
        /// <summary>
        /// The same instance is passed to SearchSpectra and to every SearchSpectrum built in
        /// SetSearchSpectra, so all of them read one set of search options.
        /// </summary>
        private readonly DatabaseSearchOptionsVM searchOptionsVM;
        public event Action OnSearchSpectraChanged;

        public IntegratedTrueMatch( TrueMatchInfrastructure aTrueMatchInfrastructure )
        {
            TrueMatchInfrastructure = aTrueMatchInfrastructure;

            searchOptionsVM = new DatabaseSearchOptionsVM( TrueMatchInfrastructure.DefaultOptionsProvider.DefaultOptions );
            // SearchSpectra must exist before DatabaseCombined, because the combined database is
            // constructed around it.
            SearchSpectra = new SearchSpectra( searchOptionsVM );
            DatabaseCombined = new DatabaseCombined( TrueMatchInfrastructure.DatabaseManager, TrueMatchInfrastructure.DatabaseEditor, SearchSpectra );
            DatabaseCombinedVM = DatabaseCombined.VM;
            // The search list is replaced as a whole through SetSearchSpectra, so the combined
            // view is not allowed to delete single search spectra.
            DatabaseCombinedVM.IsDeleteSearchSpectrumAllowed = false;
        }


        public TrueMatchInfrastructure TrueMatchInfrastructure
        {
            [ItemNotNull]
            get;
        }

        public SearchSpectra SearchSpectra
        {
            get;
        }

        public DatabaseCombined DatabaseCombined
        {
            [ItemNotNull]
            get;
        }

        public DatabaseCombinedVM DatabaseCombinedVM
        {
            [ItemNotNull]
            get;
        }

        /// <summary>
        /// A null argument empties the list and returns early. In that case the configuration is
        /// not applied, the view is not navigated and OnSearchSpectraChanged is not raised.
        /// </summary>
        public void SetSearchSpectra( [ItemNotNull] List<ArbitrarySpacedRamanSpectrumDB> aSearchSpectraArbitrarySpaced )
        {
            if ( aSearchSpectraArbitrarySpaced == null )
            {
                SearchSpectra.SetSearchSpectra( new List<SearchSpectrum>() );
                return;
            }

            TrueMatchInfrastructure.DatabaseManager.ApplyLoadedConfigurationInitial();
            // Each spectrum is wrapped in order, so position i in the search list matches position
            // i in the argument; GetResultBySearchSpectrumIndex depends on this.
            List<SearchSpectrum> searchSpectra = aSearchSpectraArbitrarySpaced.Select( x => new SearchSpectrum( searchOptionsVM, x ) ).ToList();
            SearchSpectra.SetSearchSpectra( searchSpectra );
            DatabaseCombinedVM.SendNavigatedTo();

            OnSearchSpectraChanged?.Invoke();
        }

        public Guid? GetSelectedSpectrumIDOrNull()
        {
            return SearchSpectra.SelectedSearchSpectrumOrNull?.OriginalSpectrumArbitrarySpaced.Identifier.SpectrumID;
        }

        /// <summary>
        /// aIndex goes straight into SearchSpectrumList with no range check, so callers must use
        /// indices that line up with the list last passed to SetSearchSpectra.
        /// </summary>
        [CanBeNull]
        public Material GetResultBySearchSpectrumIndex( int aIndex, [CanBeNull] MultiComponentResultSettings aMultiComponentResultSettingsOrNull )
        {
            return getResultBySearchSpectrum( SearchSpectra.SearchSpectrumList[ aIndex ], aMultiComponentResultSettingsOrNull );
        }

        /// <summary>
        /// Returns null when there are no visible results, when no result can be picked, or when
        /// the picked component lies below the minimum weight percentage.
        /// </summary>
        [CanBeNull]
        private static Material getResultBySearchSpectrum( SearchSpectrum aSearchSpectrum, [CanBeNull] MultiComponentResultSettings aMultiComponentResultSettingsOrNull )
        {
            Material ret = null;
            if ( aSearchSpectrum.SearchResultsFilteredVisible?.Count > 0 )
            {
                SearchResultVM searchResultVM = getFirstFlaggedOrFirstInList( aSearchSpectrum, aMultiComponentResultSettingsOrNull );
                if ( searchResultVM != null )
                {
                    // Only sub-items are filtered. Example: a component at 2.5 % with
                    // MinimumWeightPercentage 3 yields null. With null settings the lifted
                    // comparison against null is false, so a material is always built.
                    if ( searchResultVM.IsSubItem && ( searchResultVM.MultiComponentPercentage < aMultiComponentResultSettingsOrNull?.MinimumWeightPercentage ) )
                    {
                        ret = null;
                    }
                    else
                    {
                        // Null settings count as "do not show percentages".
                        ret = createMaterial( searchResultVM, aMultiComponentResultSettingsOrNull?.ShowPercentages == true );
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// A marked result wins whatever the settings say. Without a mark, the first visible result
        /// is used, and Component1, Component2 and Component3 step into SubItems[0], [1] and [2];
        /// any other kind keeps the top-level result. Those indexes assume the result has that many
        /// sub-items.
        /// </summary>
        [CanBeNull]
        private static SearchResultVM getFirstFlaggedOrFirstInList( SearchSpectrum aSearchSpectrum, MultiComponentResultSettings aMultiComponentResultSettingsOrNull )
        {
            if ( ( aSearchSpectrum.SearchResultsFilteredVisible == null ) || ( !aSearchSpectrum.SearchResultsFilteredVisible.Any() ) )
            {
                return null;
            }

            SearchResultVM searchResultVM = aSearchSpectrum.SearchResultsFilteredVisible.FirstOrNull( x => x.IsMarked );
            if ( searchResultVM == null )
            {
                searchResultVM = aSearchSpectrum.SearchResultsFilteredVisible[ 0 ];
                if ( aMultiComponentResultSettingsOrNull != null )
                {
                    if ( aMultiComponentResultSettingsOrNull.ResultKind == MultiComponentResultKind.Component1 )
                    {
                        searchResultVM = searchResultVM.SubItems[ 0 ];
                    }
                    else if ( aMultiComponentResultSettingsOrNull.ResultKind == MultiComponentResultKind.Component2 )
                    {
                        searchResultVM = searchResultVM.SubItems[ 1 ];
                    }
                    else if ( aMultiComponentResultSettingsOrNull.ResultKind == MultiComponentResultKind.Component3 )
                    {
                        searchResultVM = searchResultVM.SubItems[ 2 ];
                    }
                }
            }

            return searchResultVM;
        }

        private static Material createMaterial( SearchResultVM aSearchResultVM, bool aShowPercentages )
        {
            SearchResultVM searchResultVM = aSearchResultVM;
            string caption = searchResultVM.Caption;
            // For a mixture, the caption is built only from the children's captions, joined with "
            // | ", instead of the parent's own caption.
            if ( searchResultVM.IsParent )
            {
                caption = "";
                string allPercentages = "";
                foreach ( SearchResultVM child in searchResultVM.SubItems )
                {
                    double percentage = child.MultiComponentPercentage;
                    string childCaption = child.Caption;
                    // A negative child percentage is shown as an "Unexplained" share with its sign
                    // dropped. Example: -37.5 becomes "Unexplained" and, formatted with "F2",
                    // "37.50%".
                    if ( percentage < 0 )
                    {
                        childCaption = "Unexplained";
                        percentage = -percentage;
                    }

                    allPercentages = StringHelper.Combine( allPercentages, " | ", new[] { percentage.ToStringInvariant( "F2" ) + "%" } );
                    caption = StringHelper.Combine( caption, " | ", new[] { childCaption } );
                }

                // Percentages are appended in parentheses after the joined captions only when
                // requested.
                if ( aShowPercentages )
                {
                    caption = caption + " (" + allPercentages + ")";
                }
            }

            // An empty or blank caption, for example a parent without children, falls back to
            // "Unknown".
            if ( string.IsNullOrWhiteSpace( caption ) )
            {
                caption = "Unknown";
            }

            double hqi = searchResultVM.BetterHQI;
            // A single component reports its parent's BetterHQI, so it carries the match quality
            // of the whole mixture result.
            if ( searchResultVM.IsSubItem && ( searchResultVM.ParentItem != null ) )
            {
                hqi = searchResultVM.ParentItem.BetterHQI;
            }

            return new Material( caption, new DatabaseSearchResult( searchResultVM.DatabaseResultID, hqi ) );
        }
    }
}
