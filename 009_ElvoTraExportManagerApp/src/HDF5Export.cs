/*
 * Gathers objects selected in the main application into a view model and writes them to an HDF5
 * file. The constructor binds each view-model command to a private handler. Slot handlers check
 * the current selection and either store it or show a warning. Component handlers apply rules
 * across components: spectra must have matching X-axes, image stacks must agree in count, size and
 * space transformation, and no object may be reused. Export drops empty components, builds an
 * HDF5Data record and passes it to HDF5Exporter. Rule violations travel as
 * SelectionNotAllowedException and are shown as dialogs, while OperationCanceledException ends an
 * action silently.
 */
using ElvoTra.Base;
using ElvoTra.Base.Persistence.WipFileReader;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ElvoTra.ExportManagerApp
{
    class HDF5Export
    {
        /// <summary>
        /// Supplies the current selection through GetSelectedObjectVMs, which every set and add
        /// handler reads.
        /// </summary>
        private readonly Main main;
        public HDF5ExportVM VM { get; } = new();

        public HDF5Export(Main aMain)
        {
            main = aMain;
            VM.OverviewBitmapsVM.SetCommand = new ActionCommand(() => setBitmaps());
            VM.TopographyImageVM.SetCommand = new ActionCommand(() => setTopographyImage());
            VM.SpectraVM.SetCommand = new ActionCommand(() => setSingleSpectra());
            VM.AddComponentCommand = new ActionCommand(() => addComponentVM());
            VM.AddMultipleComponentsCommand = new ActionCommand(() => addMultipleComponents());
            // A cancelled file dialog ends the export without a message, and rule violations
            // appear as a warning. Any other exception leaves the handler; canExportComponents
            // decides whether the command is enabled.
            VM.ExportCommand = new ActionCommand(() =>
            {
                try
                {
                    exportComponents();
                }
                catch (OperationCanceledException) { }
                catch (SelectionNotAllowedException ex)
                {
                    DialogHelper.ShowWarning(ex.Message, "ElvoTra Warning");
                }
            }, () => canExportComponents());
        }

        /// <summary>
        /// Clears every stored selection but keeps the component entries, so their names and
        /// commands survive.
        /// </summary>
        internal void ClearVM()
        {
            VM.OverviewBitmapsVM.Objects = null;
            VM.TopographyImageVM.Objects = null;
            VM.SpectraVM.Objects = null;
            VM.ComponentVMs.ForEach(x => x.Images.Objects = null);
            VM.ComponentVMs.ForEach(x => x.Spectrum.Objects = null);
        }

        /// <summary>
        /// Export is possible as soon as any top-level slot is filled, or when at least one
        /// component holds images or a spectrum.
        /// </summary>
        private bool canExportComponents()
        {
            if (VM.OverviewBitmapsVM.Objects == null
                && VM.TopographyImageVM.Objects == null
                && VM.SpectraVM.Objects == null)
            {
                return VM.ComponentVMs.Any(x => x.Images.Objects != null || x.Spectrum.Objects != null);
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// All checks run before the file name is requested, so an invalid selection throws before
        /// any save dialog opens.
        /// </summary>
        private void exportComponents()
        {
            var components = getNotEmptyComponents();
            throwIfNotAllSpectraSetOrUnset(components);
            throwIfNotAllImagesSetOrUnset(components);
            var data = createDataFromVM(components);
            var fileName = getHDF5FileNameFromUserOrThrow();
            HDF5Exporter.CreateComponentsAndBitmapHDF5File(data, fileName);
            DialogHelper.ShowInformation("Successfully exported HDF5 file", "ElvoTra Information");
        }

        /// <summary>
        /// A component that has a name but neither images nor a spectrum is left out of the export
        /// without a message.
        /// </summary>
        private HDF5ComponentVM[] getNotEmptyComponents()
        {
            return VM.ComponentVMs.Where(x => x.Images.Objects != null || x.Spectrum.Objects != null).ToArray();
        }

        /// <summary>
        /// With two components where only one has a spectrum, this throws; if neither or both have
        /// one, it passes, and an empty array also passes.
        /// </summary>
        private static void throwIfNotAllSpectraSetOrUnset(HDF5ComponentVM[] aComps)
        {
            var anyHasSpectrum = aComps.Any(x => x.Spectrum.Objects != null);
            var anyHasNoSpectrum = aComps.Any(x => x.Spectrum.Objects == null);
            if (anyHasSpectrum && anyHasNoSpectrum)
            {
                throw new SelectionNotAllowedException("All components must contain a spectrum (or none of them)");
            }
        }

        private static void throwIfNotAllImagesSetOrUnset(HDF5ComponentVM[] aComps)
        {
            var anyHasImages = aComps.Any(x => x.Images.Objects != null);
            var anyHasNoImages = aComps.Any(x => x.Images.Objects == null);
            if (anyHasImages && anyHasNoImages)
            {
                throw new SelectionNotAllowedException("All components must contain images (or none of them)");
            }
        }

        /// <summary>
        /// The null-conditional selects keep an unset slot as null rather than an empty array. Only
        /// the first spectrum object of each component is read, and only the first topography
        /// object.
        /// </summary>
        private HDF5Exporter.HDF5Data createDataFromVM(HDF5ComponentVM[] aComps)
        {
            TDBitmap[] overviewBitmaps = VM.OverviewBitmapsVM.Objects?.Select(x => (TDBitmap)x.Object).ToArray();
            TDGraph[] singleSpectra = VM.SpectraVM.Objects?.Select(x => (TDGraph)x.Object).ToArray();
            TDImage topography = (TDImage)VM.TopographyImageVM.Objects?.FirstOrNull()?.Object;
            var components = aComps.Select(x =>
            {
                var name = x.Name.Value;
                TDGraph spectrum = (TDGraph)x.Spectrum.Objects?[0].Object;
                var images = x.Images.Objects?.Select(i => (TDImage)i.Object).ToArray();
                return new HDF5Exporter.HDF5Component(name, spectrum, images);
            }).ToArray();
            var data = new HDF5Exporter.HDF5Data(
                Bitmaps: overviewBitmaps,
                TopoImage: topography,
                SingleSpectra: singleSpectra,
                Components: components);
            return data;
        }

        /// <summary>
        /// A developer flag that is set replaces the dialog; a null result means the user cancelled
        /// and becomes OperationCanceledException, which the export command swallows.
        /// </summary>
        private static string getHDF5FileNameFromUserOrThrow()
        {
            var fileName = DeveloperFlags.ExportManager.ExportFileName
                ?? SaveFileDialog.ShowAndGetFileNameOrNull("Select a ElvoTra HDF5 File Name", FileFilters.H5OIWT, null, "Export");
            if (fileName == null)
            {
                throw new OperationCanceledException();
            }
            return fileName;
        }

        /// <summary>
        /// Replaces all components with new ones built from the selection, pairing graphs and
        /// images by index. With three graphs and three images, component i gets graph i and image
        /// i; with two graphs and no images, two spectrum-only components are made. Errors here
        /// appear as error dialogs, not warnings.
        /// </summary>
        private void addMultipleComponents()
        {
            try
            {
                throwIfCanceled();
                var objects = main.GetSelectedObjectVMs();
                var graphs = objects.Where(x => x.Object is TDGraph).ToList();
                var images = objects.Where(x => x.Object is TDImage).ToList();
                throwIfWrongCountForMultipleAdd(graphs, images);
                createMultipleComponentVMs(graphs, images);
                addMultipleGraphs(graphs);
                addMultipleImages(images);
            }
            catch (OperationCanceledException) { }
            catch (SelectionNotAllowedException ex)
            {
                DialogHelper.ShowError(ex.Message, "ElvoTra Error");
            }
        }

        /// <summary>
        /// Asks for confirmation only when components already exist; answering no or cancel aborts
        /// through OperationCanceledException.
        /// </summary>
        private void throwIfCanceled()
        {
            if (VM.ComponentVMs.Any() && DialogHelper.ShowOKCancel("Current components will be removed. Continue?", "ElvoTra Question", ElvoTraDialogIcon.Question).IsNoOrCancel())
            {
                throw new OperationCanceledException();
            }
        }

        /// <summary>
        /// The counts must match only when both kinds are selected; graphs alone or images alone
        /// are accepted in any number.
        /// </summary>
        private static void throwIfWrongCountForMultipleAdd(List<ObjectVM> aGraphs, List<ObjectVM> aImages)
        {
            if (!aGraphs.Any() && !aImages.Any())
            {
                throw new SelectionNotAllowedException("Graphs and/or Images must be selected");
            }
            if (aGraphs.Any() && aImages.Any()
                && aGraphs.Count != aImages.Count)
            {
                throw new SelectionNotAllowedException("Number of Graphs must match Number of Images");
            }
        }

        /// <summary>
        /// Makes enough empty components for the longer list: zero graphs and four images give four
        /// components.
        /// </summary>
        private void createMultipleComponentVMs(List<ObjectVM> aGraphs, List<ObjectVM> aImages)
        {
            var count = Math.Max(aGraphs.Count, aImages.Count);
            VM.ComponentVMs.Clear();
            for (int i = 0; i < count; i++)
            {
                addComponentVM();
            }
        }

        /// <summary>
        /// Each graph is checked as its own one-item selection. The X-axis check compares against
        /// the first component that already holds a spectrum, so from the second graph on, that is
        /// component 0. Any name already present is overwritten with the graph's caption.
        /// </summary>
        private void addMultipleGraphs(List<ObjectVM> aGraphs)
        {
            if (!aGraphs.Any())
            {
                return;
            }
            for (int i = 0; i < aGraphs.Count; i++)
            {
                var objectVMs = new ObjectVM[] { aGraphs[i] };
                var spectrum = getComponentSpectrumOrThrow(objectVMs);
                throwIfComponentSpectrumNotEqualSpectralTrans(spectrum);
                var componentVM = VM.ComponentVMs[i];
                componentVM.Spectrum.Objects = objectVMs;
                componentVM.Name.Value = objectVMs[0].Object.Caption;
            }
        }

        /// <summary>
        /// Each image becomes a one-layer stack. From the second image on, it is compared with
        /// component 0's image for size and space transformation. The name is set only when no
        /// graph has filled it already.
        /// </summary>
        private void addMultipleImages(List<ObjectVM> aImages)
        {
            if (!aImages.Any())
            {
                return;
            }
            for (int i = 0; i < aImages.Count; i++)
            {
                var objectVMs = new ObjectVM[] { aImages[i] };
                var images = getImagesFromSelectionOrThrow(objectVMs);
                var existingImages = getFirstExistingComponentImages();
                if (existingImages != null)
                {
                    throwIfExistingHasDifferentSizeOrSpaceTrans(images, existingImages);
                }
                var componentVM = VM.ComponentVMs[i];
                componentVM.Images.Objects = objectVMs;
                if (string.IsNullOrWhiteSpace(componentVM.Name.Value))
                {
                    componentVM.Name.Value = objectVMs[0].Object.Caption;
                }
            }
        }

        /// <summary>
        /// The lambdas capture this instance, so its remove command deletes exactly this entry and
        /// its set commands fill this component.
        /// </summary>
        private void addComponentVM()
        {
            var vm = new HDF5ComponentVM();
            vm.RemoveComponentCommand = new ActionCommand(() => VM.ComponentVMs.Remove(vm));
            vm.Spectrum.SetCommand = new ActionCommand(() => setComponentSpectrum(vm));
            vm.Images.SetCommand = new ActionCommand(() => setComponentImages(vm));
            VM.ComponentVMs.Add(vm);
        }

        /// <summary>
        /// An empty selection is rejected, and so is any selected object that is not a bitmap with
        /// a space transformation. On rejection the slot keeps its previous value.
        /// </summary>
        private void setBitmaps()
        {
            var objects = main.GetSelectedObjectVMs();
            if (!objects.Any() || !objects.All(x => x.Object is TDBitmap i && i.SpaceTrans != null))
            {
                DialogHelper.ShowWarning("Only Bitmaps with spatial transformation can be used", "ElvoTra Warning");
                return;
            }
            VM.OverviewBitmapsVM.Objects = objects;
        }

        /// <summary>
        /// Requires exactly one selected object, and it must be an image with a space
        /// transformation for which IsTopography is true.
        /// </summary>
        private void setTopographyImage()
        {
            var objects = main.GetSelectedObjectVMs();
            if (objects.Length != 1 || objects[0].Object is not TDImage i || i.SpaceTrans == null || !i.IsTopography)
            {
                DialogHelper.ShowWarning("Single Image with unit \"nm\" or \"µm\" and spatial transformation must be selected", "ElvoTra Warning");
                return;
            }
            VM.TopographyImageVM.Objects = objects;
        }

        /// <summary>
        /// Every selected object must be a graph with a space transformation; an empty selection is
        /// rejected.
        /// </summary>
        private void setSingleSpectra()
        {
            var objects = main.GetSelectedObjectVMs();
            if (!objects.Any()
                || !objects.All(x => x.Object is TDGraph i && i.SpaceTrans != null))
            {
                DialogHelper.ShowWarning("Only single spectra with position information can be used", "ElvoTra Warning");
                return;
            }
            VM.SpectraVM.Objects = objects;
        }

        /// <summary>
        /// The order is: one valid spectrum, not yet used by any component, then an X-axis match.
        /// The used-check also covers aVM itself, so setting the same spectrum again on the same
        /// component is rejected. A name is filled in only when blank.
        /// </summary>
        private void setComponentSpectrum(HDF5ComponentVM aVM)
        {
            try
            {
                var objectVMs = main.GetSelectedObjectVMs();
                var graph = getComponentSpectrumOrThrow(objectVMs);
                throwIfComponentSpectrumAlreadyUsed(graph);
                throwIfComponentSpectrumNotEqualSpectralTrans(graph);
                aVM.Spectrum.Objects = objectVMs;
                if (string.IsNullOrWhiteSpace(aVM.Name.Value))
                {
                    aVM.Name.Value = objectVMs[0].Object.Caption;
                }
            }
            catch (SelectionNotAllowedException ex)
            {
                DialogHelper.ShowWarning(ex.Message, "ElvoTra Warning");
            }
        }

        /// <summary>
        /// A graph is accepted only when it has both SpectralXTrans and SpectralXInt.
        /// </summary>
        private static TDGraph getComponentSpectrumOrThrow(ObjectVM[] aObjectVMs)
        {
            if (aObjectVMs.Length != 1
                || aObjectVMs[0].Object is not TDGraph g
                || g.SpectralXTrans == null
                || g.SpectralXInt == null)
            {
                throw new SelectionNotAllowedException("Single Spectrum must be selected");
            }
            return (TDGraph)aObjectVMs[0].Object;
        }

        private void throwIfComponentSpectrumAlreadyUsed(TDGraph aGraph)
        {
            if (VM.ComponentVMs.Any(x => aGraph.ID == x.Spectrum.Objects?[0].Object.ID))
            {
                throw new SelectionNotAllowedException("Spectrum already used for another component");
            }
        }

        /// <summary>
        /// The first spectrum set on any component is accepted as it is and becomes the reference
        /// for all later ones.
        /// </summary>
        private void throwIfComponentSpectrumNotEqualSpectralTrans(TDGraph aGraph)
        {
            var existing = VM.ComponentVMs.FirstOrNull(x => x.Spectrum.Objects != null);
            if (existing == null)
            {
                return;
            }
            var existingTrans = ((TDGraph)existing.Spectrum.Objects[0].Object).SpectralXTrans;
            if (!isSpectralTransEqual(aGraph.SpectralXTrans, existingTrans))
            {
                throw new SelectionNotAllowedException("All component spectra must have equal X-Axes");
            }
        }

        /// <summary>
        /// Transforms match only when polynomial length and start and stop bins agree. Without a
        /// stop bin, the coefficients must be exactly equal. Otherwise each coefficient difference
        /// is weighted by stopBin^i and divided by the mean of the two linear terms, and the sum
        /// must stay at or below 0.0001. Example: [100, 2] against [100.0001, 2] with stop bin 1000
        /// gives 0.0001/4*2 = 0.00005, so they are equal.
        /// </summary>
        private static bool isSpectralTransEqual(TDSpectralTransformation aTrans1, TDSpectralTransformation aTrans2)
        {
            bool isEqual = aTrans1.Polynom.Length == aTrans2.Polynom.Length
                && aTrans1.PolynomStartBin == aTrans2.PolynomStartBin
                && aTrans1.PolynomStopBin == aTrans2.PolynomStopBin;
            if (!isEqual)
            {
                return false;
            }
            if (aTrans1.PolynomStopBin == null)
            {
                return aTrans1.Polynom.SequenceEqual(aTrans2.Polynom);
            }
            else
            {
                double error = 0;
                for (int i = 0; i < aTrans1.Polynom.Length; i++)
                {
                    var diff = aTrans1.Polynom[i] - aTrans2.Polynom[i];
                    // Polynom[1] is read here, so this branch needs at least two coefficients.
                    // Dividing by the sum and multiplying by 2 is the same as dividing by the
                    // mean.
                    var e = Math.Abs(diff * Math.Pow((double)aTrans1.PolynomStopBin, i) / (aTrans1.Polynom[1] + aTrans2.Polynom[1]) * 2);
                    error += e;
                }
                if (error > 0.0001)
                {
                    isEqual = false;
                }
            }

            return isEqual;
        }

        /// <summary>
        /// Images are first put in ascending Z order, which may show a displacement warning. The
        /// stack checks follow. The stored list and the default name both follow that Z order, so
        /// the lowest layer names the component.
        /// </summary>
        private void setComponentImages(HDF5ComponentVM aVM)
        {
            try
            {
                var objectVMs = main.GetSelectedObjectVMs();
                var images = getImagesFromSelectionOrThrow(objectVMs);
                throwIfComponentImagesAlreadyUsed(images);
                var imagesZ = createImagesWithZOrderedShowWarning(images);
                // Finds each ordered image's ObjectVM by reference, so the stored objects follow
                // the Z order and not the selection order.
                var newObjectVMs = imagesZ
                    .Select(x => objectVMs.Single(y => y.Object == x.Image))
                    .ToArray();
                throwIfComponentImagesNotAllowed(imagesZ);

                aVM.Images.Objects = newObjectVMs;
                if (string.IsNullOrWhiteSpace(aVM.Name.Value))
                {
                    aVM.Name.Value = newObjectVMs[0].Object.Caption;
                }
            }
            catch (SelectionNotAllowedException ex)
            {
                DialogHelper.ShowWarning(ex.Message, "ElvoTra Warning");
            }
        }

        /// <summary>
        /// Every selected object must be an image with both a space transformation and a Z
        /// interpretation; an empty selection is rejected.
        /// </summary>
        private static TDImage[] getImagesFromSelectionOrThrow(ObjectVM[] aObjectVMs)
        {
            if (!aObjectVMs.Any()
                || !aObjectVMs.All(x => x.Object is TDImage i
                    && i.SpaceTrans != null && i.ZInterpretation != null))
            {
                throw new SelectionNotAllowedException("Float Image(s) must be selected");
            }

            return aObjectVMs.Select(x => (TDImage)x.Object).ToArray();
        }

        /// <summary>
        /// Rejects the selection when any selected image ID already appears in any component,
        /// including the one being set.
        /// </summary>
        private void throwIfComponentImagesAlreadyUsed(TDImage[] aObjects)
        {
            if (VM.ComponentVMs.Any(x =>
                x.Images.Objects?.Any(y => aObjects.Any(z => z.ID == y.Object.ID)) == true))
            {
                throw new SelectionNotAllowedException("Image(s) must be different for each component");
            }
        }

        /// <summary>
        /// Z separation and equal size are hard errors, while uneven spacing only warns. Then,
        /// against the first component that has images, the layer count is checked before the
        /// per-layer size and position.
        /// </summary>
        private void throwIfComponentImagesNotAllowed(ImageWithZ[] aObjectsZ)
        {
            throwIfNoDistanceBetweenImages(aObjectsZ);
            var images = aObjectsZ.Select(x => x.Image).ToArray();
            throwIfStackNotSameSize(images);
            warnIfStackNotEquidistant(aObjectsZ);
            TDImage[] possibleExisting = getFirstExistingComponentImages();
            if (possibleExisting != null)
            {
                throwIfExistingImageCountIsDifferent(images, possibleExisting);
                throwIfExistingHasDifferentSizeOrSpaceTrans(images, possibleExisting);
            }
        }

        /// <summary>
        /// Returns the image list of the first component that has images, in stored order, or null
        /// when no component has any.
        /// </summary>
        private TDImage[] getFirstExistingComponentImages()
        {
            return VM.ComponentVMs
                .Select(x => x.Images.Objects?.Select(y => (TDImage)y.Object).ToArray())
                .NotNull()
                .FirstOrNull();
        }

        /// <summary>
        /// A single image always passes. A stack fails only when every Z lies within 0.001 of the
        /// first layer. So Z values [0, 0.0005] throw, while [0, 0, 5] pass.
        /// </summary>
        private static void throwIfNoDistanceBetweenImages(ImageWithZ[] aObjectsZ)
        {
            if (aObjectsZ.Count() > 1)
            {
                if (!aObjectsZ.Any(x => Math.Abs(x.ZPixel) > 0.001))
                {
                    throw new SelectionNotAllowedException("Image Stack Layers must be on different positions");
                }
            }
        }

        /// <summary>
        /// ZPixel is the layer's offset along the first image's model Z axis, as computed in
        /// createImagesWithZOrderedShowWarning.
        /// </summary>
        record ImageWithZ(TDImage Image, double ZPixel);

        /// <summary>
        /// The first image is the reference at Z 0. For each other image, three corners of its
        /// plane, (0,0), (iw,0) and (iw,ih), are mapped to world coordinates and then into the
        /// first image's model space. If X or Y move by more than 0.01, the displacement warning is
        /// shown once. The first image's size is used for every image; equal sizes are checked
        /// later.
        /// </summary>
        private ImageWithZ[] createImagesWithZOrderedShowWarning(TDImage[] aImages)
        {
            var aImagesWithZ = new List<ImageWithZ>();
            var aFirstImage = aImages.First();
            aImagesWithZ.Add(new ImageWithZ(aFirstImage, 0));
            var aFirstVP = SpaceTransConverter.SpaceTransToViewPort3D(aFirstImage.SpaceTrans);
            var aDisplaceWarningShown = false;
            // The Select is lazy, so the corner mapping and any warning run during AddRange. The
            // captured flag limits the warning to one per call.
            var aRemainingImagesWithZ = aImages.Skip(1).ToList().Select(x =>
            {
                var imageVP = SpaceTransConverter.SpaceTransToViewPort3D(x.SpaceTrans);
                var iw = aFirstImage.ImageSize.Width;
                var ih = aFirstImage.ImageSize.Height;
                var m1 = imageVP.ModelToWorld(0, 0, 0);
                var m2 = imageVP.ModelToWorld(iw, 0, 0);
                var m3 = imageVP.ModelToWorld(iw, ih, 0);
                var w1 = aFirstVP.WorldToModel(m1);
                var w2 = aFirstVP.WorldToModel(m2);
                var w3 = aFirstVP.WorldToModel(m3);
                var tolerance = 0.01;
                if (Math.Abs(w1.X - 0) > tolerance
                    || Math.Abs(w1.Y - 0) > tolerance
                    || Math.Abs(w2.X - iw) > tolerance
                    || Math.Abs(w2.Y - 0) > tolerance
                    || Math.Abs(w3.X - iw) > tolerance
                    || Math.Abs(w3.Y - ih) > tolerance)
                {
                    if (!aDisplaceWarningShown)
                    {
                        DialogHelper.ShowWarning("Warning: Image Planes are displaced", "ElvoTra Warning");
                        aDisplaceWarningShown = true;
                    }
                }

                // The sign is flipped: if an image's origin lands at model Z -3 in the first
                // image's space, its ZPixel is 3.
                var z = -w1.Z;
                return new ImageWithZ(x, z);
            });
            aImagesWithZ.AddRange(aRemainingImagesWithZ);

            // Sorting is ascending, so the reference image is not always first in the result.
            return aImagesWithZ.OrderBy(x => x.ZPixel).ToArray();
        }

        /// <summary>
        /// Compares layers index by index, so aExisting must be at least as long as aObjects. The
        /// component path checks counts first, and the bulk path passes one image at a time.
        /// </summary>
        private static void throwIfExistingHasDifferentSizeOrSpaceTrans(TDImage[] aObjects, TDImage[] aExisting)
        {
            for (int i = 0; i < aObjects.Length; i++)
            {
                var size = aObjects[i].ImageSize != aExisting[i].ImageSize;
                var spaceTrans = !spaceTransIsEqual(aObjects[i].SpaceTrans, aExisting[i].SpaceTrans);
                if (size || spaceTrans)
                {
                    throw new SelectionNotAllowedException("Components must have the same image sizes and positions");
                }
            }
        }

        /// <summary>
        /// All parts are compared exactly, without tolerance, including the coordinate-system
        /// string.
        /// </summary>
        private static bool spaceTransIsEqual(TDSpaceTransformation x1, TDSpaceTransformation x2)
        {
            return x1.ModelOrigin.SequenceEqual(x2.ModelOrigin)
                && x1.WorldOrigin.SequenceEqual(x2.WorldOrigin)
                && x1.ScaleMatrix.SequenceEqual(x2.ScaleMatrix)
                && x1.RotationMatrix.SequenceEqual(x2.RotationMatrix)
                && x1.PortableCSString == x2.PortableCSString;
        }

        private static void throwIfExistingImageCountIsDifferent(TDImage[] aImages, TDImage[] aExisting)
        {
            if (aExisting.Count() != aImages.Count())
            {
                throw new SelectionNotAllowedException("Components must have the same number of images");
            }
        }

        /// <summary>
        /// Every layer must match the first layer's size exactly.
        /// </summary>
        private void throwIfStackNotSameSize(TDImage[] aImages)
        {
            var aFirst = aImages.First();
            if (!aImages.All(x =>
                x.ImageSize == aFirst.ImageSize))
            {
                throw new SelectionNotAllowedException("Images must have the same size");
            }
        }

        /// <summary>
        /// The gap between the first two layers is the reference, and each later gap must match it
        /// within 1e-6. Z values [0, 2, 4, 7] give gaps 2, 2, 3 and one warning; the stack is still
        /// accepted.
        /// </summary>
        private void warnIfStackNotEquidistant(ImageWithZ[] aObjectsZ)
        {
            if (aObjectsZ.Count() < 2)
            {
                return;
            }
            var d = Math.Abs(aObjectsZ[1].ZPixel - aObjectsZ[0].ZPixel);
            for (int i = 1; i < aObjectsZ.Length; i++)
            {
                var diff = aObjectsZ[i].ZPixel - aObjectsZ[i - 1].ZPixel;
                var tolerance = 0.000001;
                var isNotEquiD = Math.Abs(Math.Abs(diff) - d) > tolerance;
                if (isNotEquiD)
                {
                    DialogHelper.ShowWarning("Z-Distances of Images in Stack is not equidistant", "ElvoTra Warning");
                    return;
                }
            }
        }

        /// <summary>
        /// Signals a broken selection rule; its message is what the catching handler shows to the
        /// user.
        /// </summary>
        private class SelectionNotAllowedException : Exception
        {
            public SelectionNotAllowedException(string aMessage)
                : base(aMessage)
            {
            }
        }
    }
}
