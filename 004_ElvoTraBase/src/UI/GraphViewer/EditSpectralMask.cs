/*
 * Runs a modal dialog where the user edits a spectral mask either by drawing ranges in a graph
 * viewer or by typing a mask string. GetMaskFromUserOrNull builds the view model, loads example
 * spectra from a folder and then wires the two editors together. Graph mask changes are written
 * into the string parameter, and accepted string edits are parsed and replayed into the graph
 * mask. The caption of the last chosen spectrum is kept in a static field, so the next dialog
 * opens on the same spectrum.
 */
using System;
using System.IO;
using System.Linq;
using ElvoTra.Base.Persistence;
using ElvoTra.Base.Persistence.SpectrumImporter;

namespace ElvoTra.Base.UI.GraphViewer
{
    public class EditSpectralMask
    {
        public static RangeMask GetMaskFromUserOrNull(string aCaption, RangeMask aInitialMaskOrNull, DoubleRange aDefaultRange)
        {
            var view = new EditSpectralMaskView();
            var vm = createVM(aCaption, aInitialMaskOrNull, aDefaultRange);
            loadSpectraFromFiles(vm);
            view.DataContext = vm;

            MaskAndDefaultVM maskVM = vm.GraphViewerVM.MaskVM;
            // Fills the text field once before the dialog opens, because the subscription below
            // only reacts to later changes.
            useMaskFromGraphViewer(maskVM.Mask, vm);
            maskVM.Mask.OnMaskChanged += () => onMaskInGraphViewerChanged(maskVM.Mask, vm);
            // Typed strings are checked first, and a rejected string shows an info dialog instead
            // of reaching the graph.
            vm.SpectralMask.OnIsNewValueAllowed += isSpectralMaskChangeAllowed;
            vm.SpectralMask.OnParameterChanged += () => onMaskInEditorChanged(vm.SpectralMask.Value, vm.GraphViewerVM);

            var result = DialogHelper.ShowDialog(view, aCaption, ElvoTraDialogResults.OKCancel, 1000, 400, null, ElvoTraDialogIcon.ElvoTraLogo, DialogHelper.FocusKind.DefaultButton, nameof(GetMaskFromUserOrNull));
            // This is stored before the result check, so the choice is remembered even when the
            // user cancels.
            lastSpectrumNameOrNull = vm.SelectedSpectrum?.Caption;
            if (result.IsNoOrCancel())
                return null;
            // A clone is returned so the caller does not get the mask object that is still wired
            // to this dialog's handlers.
            return maskVM.Mask.Clone();
        }

        static private bool isSpectralMaskChangeAllowed(string aNewValue)
        {
            return RangeMaskHelper.CheckMaskStringAndShowInfoDialogIfWrong(aNewValue);
        }

        static private void onMaskInGraphViewerChanged(RangeMask aMask, EditSpectralMaskVM aEditSpectralMaskVM)
        {
            useMaskFromGraphViewer(aMask, aEditSpectralMaskVM);
        }

        static private void useMaskFromGraphViewer(RangeMask aMask, EditSpectralMaskVM aEditSpectralMaskVM)
        {
            var maskString = RangeMaskHelper.RangeMaskToMaskString(aMask);
            aEditSpectralMaskVM.SpectralMask.ValueSilent = maskString;
        }

        static private void onMaskInEditorChanged(string aMask, GraphViewerVM aGraphViewerVM)
        {
            var rangeMask = RangeMaskHelper.MaskStringToRangeMask(aMask);
            setRangeMaskInGraphViewer(aGraphViewerVM, rangeMask);
        }

        static private void setRangeMaskInGraphViewer(GraphViewerVM aGraphViewerVM, RangeMask rangeMask)
        {
            // Clearing first makes ranges that were removed from the string disappear from the
            // graph; then each parsed range is added.
            aGraphViewerVM.MaskVM?.Mask.ClearMask();
            foreach (var range in rangeMask.Ranges)
            {
                aGraphViewerVM.MaskVM?.Mask.SetMaskRange(range);
            }
        }

        static private EditSpectralMaskVM createVM(string aCaption, RangeMask aInitialMaskOrNull, DoubleRange aDefaultRange)
        {
            if (aInitialMaskOrNull == null)
                aInitialMaskOrNull = new RangeMask(aDefaultRange);

            var graphViewerVM = new GraphViewerVM();
            graphViewerVM.ExportLicensed = false;
            graphViewerVM.XAxisMinimumZoomRange = new DoubleRange(0, 4000);
            graphViewerVM.SetIgnoreZoomRangeAroundZeroRamanWavenumbers();
            graphViewerVM.ShowHideRayleigh = true;
            graphViewerVM.ConsiderMaskOnZoomChanged = true;
            var maskVM = new MaskAndDefaultVM(aInitialMaskOrNull, "Mask");
            graphViewerVM.MaskVM = maskVM;
            // Redraws the mask in the viewer whenever the mask object changes, whichever editor
            // made the change.
            maskVM.Mask.OnMaskChanged += () => graphViewerVM.UpdateMask();
            graphViewerVM.SetCurrentMouseMode(MouseMode.SetMask);

            var vm = new EditSpectralMaskVM(aCaption, graphViewerVM);
            // The series object stays the same and only its Spectrum is replaced, so adding it
            // once is enough for later selections to appear in the plot.
            graphViewerVM.DataSeriesList.Add(vm.RamanSeries);
            return vm;
        }

        static void loadSpectraFromFiles(EditSpectralMaskVM aVM)
        {
            var exampleSpectraPath = ElvoTraDirectories.Instance.SpectraForMaskPath;
            try
            {
                // If the folder is missing, Spectra is left unset and nothing is selected.
                if (Directory.Exists(exampleSpectraPath))
                {
                    var spectraFiles = FileLister.GetAllFileNames(exampleSpectraPath, FileLister.FileListMode.OnlyRootPath);
                    var spectrumImportResults = SpectrumImporterHelper.ImportShowExceptions(spectraFiles);
                    var spectra = new System.Collections.Generic.List<SpectrumVM>();
                    if (spectrumImportResults != null)
                    {
                        spectra = spectrumImportResults.Select(x => new SpectrumVM(x)).ToList();
                    }
                    aVM.Spectra = spectra;
                    var firstSpectrum = aVM.Spectra.FirstOrNull();
                    // A remembered caption replaces the first-spectrum default; if no spectrum has
                    // that caption, the selection becomes null instead of falling back to the
                    // first spectrum.
                    if (!string.IsNullOrWhiteSpace(lastSpectrumNameOrNull))
                        firstSpectrum = aVM.Spectra.FirstOrNull(x => x.Caption == lastSpectrumNameOrNull);
                    aVM.SelectedSpectrum = firstSpectrum;
                }
            }
            catch (Exception ex)
            {
                // A failure while listing or importing only shows a warning, and the dialog still
                // opens.
                DialogHelper.ShowWarning("Could not import Spectra for Mask Editor:\n\n" + ex.Message, "ElvoTra Warning", ex.ToString());
            }
        }


        /// <summary>
        /// Being static, it lasts across dialog calls and stays null until the first dialog closes.
        /// </summary>
        static string lastSpectrumNameOrNull;
    }
}
