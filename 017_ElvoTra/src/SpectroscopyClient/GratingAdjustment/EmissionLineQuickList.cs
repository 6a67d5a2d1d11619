/*
 * Keeps a user-built list of emission-line wavelengths that the view can add to, clear or step
 * through. Stepping asks the owner for the current working wavelength through
 * OnGetWorkingWavelength and picks the entry after the matching one, wrapping to the start, or the
 * first entry when none matches. It then highlights that entry and passes its value back through
 * OnUseWorkingWavelength. The list is replaced with a new array rather than changed in place, so
 * the view model's reference check sees each change.
 */
using System;
using System.Linq;
using ElvoTra.Base;

namespace ElvoTra.SpectroscopyClient.GratingAdjustment
{
    public class EmissionLineQuickList
    {
        public event Action<double> OnUseWorkingWavelength;
        public event Func<double> OnGetWorkingWavelength;
        public EmissionLineQuickListVM VM { get; } = new EmissionLineQuickListVM();

        public EmissionLineQuickList()
        {
            VM.AddWavelengthToQuickListCommand = new ActionCommand<WavelengthVM>(aVM => { addWavelengthToQuickList(aVM); });

            // Stepping and clearing are tied to a check that the list has entries.
            VM.UseNextWavelengthFromQuickListCommand = new ActionCommand(() => { useNextWavelengthFromQuickList(); }, () => { return VM.EmissionLinesQuickList.Any(); });

            VM.ClearWavelengthQuickListCommand = new ActionCommand(() => { ClearWavelengthQuickList(); }, () => { return VM.EmissionLinesQuickList.Any(); });
        }

        private void addWavelengthToQuickList(WavelengthVM aVM)
        {
            // Adding an entry already in the list appends a new entry at twice its wavelength
            // instead, unless that doubled value is already present; e.g. adding 404.66 twice
            // gives 404.66 and 809.32, and a third add changes nothing.
            if (VM.EmissionLinesQuickList.Contains(aVM))
            {
                double doubleWavelength = aVM.Wavelength * 2;
                if (VM.EmissionLinesQuickList.Any(x => Math.Abs(x.Wavelength - doubleWavelength) < 1e-10))
                    return;

                aVM = new WavelengthVM(doubleWavelength);
            }

            VM.EmissionLinesQuickList = VM.EmissionLinesQuickList.Append(aVM).ToArray();
        }

        public void ClearWavelengthQuickList()
        {
            VM.EmissionLinesQuickList.ForEach(x => x.IsHighlighted = false);
            VM.EmissionLinesQuickList = new WavelengthVM[] { };
        }

        private void useNextWavelengthFromQuickList()
        {
            // Without a handler for the current wavelength nothing happens; with several handlers
            // the delegate call returns the last one's value.
            if (OnGetWorkingWavelength == null)
                return;

            VM.EmissionLinesQuickList.ForEach(x => x.IsHighlighted = false);
            var aCurrentWavelength = OnGetWorkingWavelength();
            var wavelengths = VM.EmissionLinesQuickList.ToList();
            if (wavelengths.Any() == false)
                return;

            int nextWavelengthIndex = 0;
            var wavelengthVM = wavelengths.FirstOrNull(x => Math.Abs(x.Wavelength - aCurrentWavelength) < 1e-10);
            if (wavelengthVM != null)
            {
                nextWavelengthIndex = wavelengths.IndexOf(wavelengthVM);
                nextWavelengthIndex++;
                // E.g. with three entries and the current wavelength matching the third, the index
                // becomes 3 and wraps to 0.
                if (nextWavelengthIndex >= wavelengths.Count)
                    nextWavelengthIndex = 0;
            }

            var nextWavelength = wavelengths[nextWavelengthIndex];
            nextWavelength.IsHighlighted = true;

            OnUseWorkingWavelength?.Invoke(nextWavelength.Wavelength);
        }
    }

    public class EmissionLineQuickListVM : VMBase
    {
        public ActionCommand<WavelengthVM> AddWavelengthToQuickListCommand { get; set; }
        public ActionCommand UseNextWavelengthFromQuickListCommand { get; set; }
        public ActionCommand ClearWavelengthQuickListCommand { get; set; }

        private System.Collections.Generic.IEnumerable<WavelengthVM> emissionLineQuickList = new System.Collections.Generic.List<WavelengthVM>();
        public System.Collections.Generic.IEnumerable<WavelengthVM> EmissionLinesQuickList
        {
            get { return emissionLineQuickList; }
            set
            {
                // Only a new reference raises PropChanged; editing the existing collection would
                // not notify.
                if (emissionLineQuickList != value)
                {
                    emissionLineQuickList = value; PropChanged();
                }
            }
        }
    }
}
