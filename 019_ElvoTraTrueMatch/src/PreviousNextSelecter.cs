/*
 * Steps the shared SelectedSearchSpectrumVM of a SearchSpectraVM through its spectra. The
 * constructor fills a PreviousNextSelecterVM with six commands: four move one position in the
 * unsorted or sorted list, and two jump between material groups in the sorted list. Each enable
 * predicate rereads the shared VM whenever it is queried. Every move only assigns
 * SelectedSearchSpectrumVM, so the selecter keeps no selection of its own.
 */
using System;
using System.Linq;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch
{
    public class PreviousNextSelecter
    {
        /// <summary>
        /// Set once in the constructor; every command reads and writes the selection and lists of
        /// this VM.
        /// </summary>
        private readonly SearchSpectraVM searchSpectraVM;

        public PreviousNextSelecter(SearchSpectraVM aSearchSpectraVM)
        {
            searchSpectraVM = aSearchSpectraVM;
            VM = new PreviousNextSelecterVM();

            // Enabled only past the first position; with the second of three spectra selected,
            // IndexOf gives 1.
            VM.SelectPreviousCommand = new ActionCommand(() =>
            {
                SelectPrevious();
            }, () =>
            {
                return searchSpectraVM != null && searchSpectraVM.SelectedSearchSpectrumVM != null && searchSpectraVM.SearchSpectrumVMList.IndexOf(searchSpectraVM.SelectedSearchSpectrumVM) > 0;
            });
            // Enabled while the index is below Count - 1: with the last of three spectra selected,
            // 2 < 2 fails. A selection absent from the list gives -1 and passes.
            VM.SelectNextCommand = new ActionCommand(() =>
            {
                SelectNext();
            }, () =>
            {
                return searchSpectraVM.SearchSpectrumVMList != null && searchSpectraVM.SelectedSearchSpectrumVM != null && searchSpectraVM.SearchSpectrumVMList.IndexOf(searchSpectraVM.SelectedSearchSpectrumVM) < searchSpectraVM.SearchSpectrumVMList.Count - 1;
            });

            // The same index rules are applied to the sorted list, whose order can differ from the
            // unsorted one.
            VM.SelectPreviousSortedCommand = new ActionCommand(() =>
            {
                SelectPreviousSorted();
            }, () =>
            {
                return searchSpectraVM.SearchSpectrumVMListSorted != null && searchSpectraVM.SelectedSearchSpectrumVM != null && searchSpectraVM.SearchSpectrumVMListSorted.IndexOf(searchSpectraVM.SelectedSearchSpectrumVM) > 0;
            });
            VM.SelectNextSortedCommand = new ActionCommand(() =>
            {
                SelectNextSorted();
            }, () =>
            {
                return searchSpectraVM.SearchSpectrumVMListSorted != null && searchSpectraVM.SelectedSearchSpectrumVM != null && searchSpectraVM.SearchSpectrumVMListSorted.IndexOf(searchSpectraVM.SelectedSearchSpectrumVM) < searchSpectraVM.SearchSpectrumVMListSorted.Count - 1;
            });

            // Material jumps only require the sorted list to exist.
            VM.SelectPreviousMaterialCommand = new ActionCommand(() =>
            {
                SelectPreviousMaterial();
            }, () =>
            {
                return searchSpectraVM.SearchSpectrumVMListSorted != null;
            });
            VM.SelectNextMaterialCommand = new ActionCommand(() =>
            {
              SelectNextMaterial();
            }, () =>
            {
                return searchSpectraVM.SearchSpectrumVMListSorted != null;
            });
        }

        public PreviousNextSelecterVM VM { get; }

        /// <summary>
        /// At the end of the list the selection stays. For an empty list, Count - 1 and IndexOf
        /// both give -1, so it returns without indexing.
        /// </summary>
        public void SelectNext()
        {
            int indexOfCurrentSpectrum = searchSpectraVM.SearchSpectrumVMList.IndexOf(searchSpectraVM.SelectedSearchSpectrumVM);

            if (indexOfCurrentSpectrum == searchSpectraVM.SearchSpectrumVMList.Count - 1)
            {
                return;
            }

            searchSpectraVM.SelectedSearchSpectrumVM = searchSpectraVM.SearchSpectrumVMList[indexOfCurrentSpectrum + 1];
        }

        /// <summary>
        /// Index 0 keeps the first spectrum selected.
        /// </summary>
        public void SelectPrevious()
        {
            int indexOfCurrentSpectrum = searchSpectraVM.SearchSpectrumVMList.IndexOf(searchSpectraVM.SelectedSearchSpectrumVM);

            if (indexOfCurrentSpectrum == 0)
        {
                return;
            }

            searchSpectraVM.SelectedSearchSpectrumVM = searchSpectraVM.SearchSpectrumVMList[indexOfCurrentSpectrum - 1];
        }

        /// <summary>
        /// Steps in the current sort order rather than the loaded order.
        /// </summary>
        public void SelectNextSorted()
        {
            int indexOfCurrentSpectrum = searchSpectraVM.SearchSpectrumVMListSorted.IndexOf(searchSpectraVM.SelectedSearchSpectrumVM);

            if (indexOfCurrentSpectrum == searchSpectraVM.SearchSpectrumVMListSorted.Count - 1)
            {
                return;
            }

            searchSpectraVM.SelectedSearchSpectrumVM = searchSpectraVM.SearchSpectrumVMListSorted[indexOfCurrentSpectrum + 1];
        }

        public void SelectPreviousSorted()
        {
            int indexOfCurrentSpectrum = searchSpectraVM.SearchSpectrumVMListSorted.IndexOf(searchSpectraVM.SelectedSearchSpectrumVM);

            if (indexOfCurrentSpectrum == 0)
            {
                return;
            }

            searchSpectraVM.SelectedSearchSpectrumVM = searchSpectraVM.SearchSpectrumVMListSorted[indexOfCurrentSpectrum - 1];
        }

        public void SelectPreviousMaterial()
        {
            // The key maps a null material name to an empty string, so spectra without results
            // share one key. The selection changes only when an item is returned.
            var previous = searchSpectraVM.SearchSpectrumVMListSorted.GetPreviousFirstItemWithDifferentValueOrFirst(searchSpectraVM.SelectedSearchSpectrumVM, x => GetMaterialNameOfSearchSpectrum(x) ?? "");
            if (previous != null)
            {
                searchSpectraVM.SelectedSearchSpectrumVM = previous;
            }
        }

        public void SelectNextMaterial()
        {
            var next = searchSpectraVM.SearchSpectrumVMListSorted.GetNextItemWithDifferentValueOrLast(searchSpectraVM.SelectedSearchSpectrumVM, x => GetMaterialNameOfSearchSpectrum(x) ?? "");
            if (next != null)
            {
                searchSpectraVM.SelectedSearchSpectrumVM = next;
            }
        }

        /// <summary>
        /// Gives null for a null spectrum or one without results. Otherwise it gives the caption of
        /// the top result's first sub item, or the top result's own caption when there are no sub
        /// items. SearchSpectra groups spectra by this value when sorting by material.
        /// </summary>
        public static string GetMaterialNameOfSearchSpectrum(SearchSpectrumVM aSearchSpectrumVMOrNull)
        {
            //Don't use the default SortingMaterial from SearchSpectraVM because we want to check the individual SearchSpectra. In case it is an aggregated RS-Lib, this can be different.
            if (aSearchSpectrumVMOrNull == null)
            {
                return null;
            }

            if (!aSearchSpectrumVMOrNull.HasSearchResults)
            {
                return null;
            }

            var first = aSearchSpectrumVMOrNull.SearchResults[0];
            if (first.SubItems.Any())
            {
                return first.SubItems[0].Caption;
            }
            else
            {
                return first.Caption;
            }
        }

    }
}
