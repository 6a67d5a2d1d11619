/*
 * Builds the view model for a report block that shows one row per result group, each row holding
 * up to 20 particle thumbnails and one spectrum plot. CalculateAndGetVM first filters the results
 * by display settings and may invert them. It then parses the optional sort expressions and, when
 * a sort expression is set, computes the expression variables for each row's particles on the
 * calling thread. Bitmaps and graph view models are created inside a synchronous dispatcher call.
 * The finished rows go into a ThumbnailWithSpectrumVM, with the size settings capped at 4000.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using OpenCvSharp.Extensions;
using ElvoTra.Base;
using ElvoTra.Base.UI.GraphViewer;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.Formula;
using ElvoTra.ParticleScout.Report.CategoryCounter;
using ElvoTra.ParticleScout.Report.XmlClasses;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.ParticleScout.Report {
    class ThumbnailWithSpectrum {
        /// <summary>
        /// Returns null when the first group of the filtered results holds no particle or there are
        /// no groups. Otherwise it returns one entry per group, up to NumberOfEntries.
        /// </summary>
        public static ThumbnailWithSpectrumVM CalculateAndGetVM(XmlThumbnail aXmlThumbnail, Results aResults, CancellationToken ct) {

            aResults = ResultsHelper.RemovePartsByDisplaySettings(aResults, aXmlThumbnail);
            if (aXmlThumbnail.InvertData) {
                aResults = ResultsHelper.Invert(aResults);
            }

            // Only the first group is checked here. If that group is empty, the method returns
            // null even when later groups contain particles.
            Particle particle = aResults.Groups.FirstOrNull()?.GroupObjects.Cast<Particle>().FirstOrNull();

            if (particle == null) {
                return null;
            }

            // The variable set is built from this one particle. Both sort expressions are parsed
            // against it, and it is reused to compute values for the particles of every group.
            var variables = FilterVariableCreator.Create(particle);

            DelegateWithExpression sortThumbnailsMethod = null;
            if (!string.IsNullOrWhiteSpace(aXmlThumbnail.SortThumbnailsByOrNull)) {
                var method = ElvoTra.Base.Basics.ExpressionParser.ExpressionParser.ParseExpression<IComparable>(aXmlThumbnail.SortThumbnailsByOrNull, variables);
                sortThumbnailsMethod = new DelegateWithExpression(method, aXmlThumbnail.SortThumbnailsByOrNull);
            }

            DelegateWithExpression sortSpectraMethod = null;
            if (!string.IsNullOrWhiteSpace(aXmlThumbnail.SortSpectraByOrNull)) {
                var method = ElvoTra.Base.Basics.ExpressionParser.ExpressionParser.ParseExpression<IComparable>(aXmlThumbnail.SortSpectraByOrNull, variables);
                sortSpectraMethod = new DelegateWithExpression(method, aXmlThumbnail.SortSpectraByOrNull);
            }

            var vmEntries = new List<ThumbnailWithSpectrumEntryVM>();
            // For example, NumberOfEntries 10 with 3 groups gives 3 rows, and 2 with 3 groups
            // gives 2 rows.
            var numEntries = Math.Min(aXmlThumbnail.NumberOfEntries, aResults.Groups.Count);

            // Per-particle values are computed only when at least one sort expression exists. They
            // are computed before the dispatcher call, so the cancellable work stays off the UI
            // thread.
            List<List<ValueObjectWithValues>> valueObjectsWithValuesList = null;
            if (sortThumbnailsMethod != null || sortSpectraMethod != null) {
                valueObjectsWithValuesList = new List<List<ValueObjectWithValues>>();
                for (int i = 0; i < numEntries; i++) {
                    var valueObjectsWithValues = ValueObjectWithValues.FromValueObjects(variables, aResults.Groups[i].GroupObjects, ct);
                    valueObjectsWithValuesList.Add(valueObjectsWithValues);
                }
            }

            // Invoke blocks until the delegate finishes on the UI thread, so vmEntries is complete
            // when the view model is assembled below.
            Application.Current.Dispatcher.Invoke(() => {
                for (int i = 0; i < numEntries; i++) {
                    var vmEntry = new ThumbnailWithSpectrumEntryVM();
                    vmEntries.Add(vmEntry);

                    vmEntry.Caption = aResults.Groups[i].GroupName;

                    List<Particle> sortedThumbnails = null;

                    if (sortThumbnailsMethod != null && valueObjectsWithValuesList != null) {
                        // The expression is evaluated on each particle's precomputed values, and
                        // particles are ordered with the highest value first.
                        sortedThumbnails = valueObjectsWithValuesList[i].Select(x => new { Comparable = (IComparable)sortThumbnailsMethod.Delegate.DynamicInvoke(x.Values), Particle = (Particle)x.ValueObject })
                            .ToList().OrderByDescending(p => p.Comparable).Select(x => x.Particle).ToList();
                    }
                    else {
                        sortedThumbnails = aResults.Groups[i].GroupObjects.Cast<Particle>().ToList();
                    }

                    // This writes the cap back into the settings object itself, so a setting of 50
                    // becomes 20 there. Repeating it for each row has no further effect.
                    aXmlThumbnail.NumberOfThumbnails = Math.Min(20, aXmlThumbnail.NumberOfThumbnails);

                    sortedThumbnails = sortedThumbnails.Take(aXmlThumbnail.NumberOfThumbnails).ToList();

                    // Particles without a preview image are dropped after Take. With 5 taken and 2
                    // lacking images, the row shows 3 thumbnails.
                    List<System.Windows.Media.Imaging.WriteableBitmap> images = sortedThumbnails.Select(x => x.PreviewImage).NotNull().ToList().Select(x => x.RgbMat.ToWriteableBitmap()).ToList();
                    vmEntry.Thumbnails = images;

                    Particle sortedSpectrum = null;

                    // Only the top-ranked particle's spectrum is plotted for the row.
                    if (sortSpectraMethod != null && valueObjectsWithValuesList != null) {
                        sortedSpectrum = valueObjectsWithValuesList[i].Select(x => new { Comparable = (IComparable)sortSpectraMethod.Delegate.DynamicInvoke(x.Values), Particle = (Particle)x.ValueObject })
                            .ToList().OrderByDescending(p => p.Comparable).Select(x => x.Particle).FirstOrNull();
                    }
                    else {
                        sortedSpectrum = aResults.Groups[i].GroupObjects.Cast<Particle>().FirstOrNull();
                    }

                    if (sortedSpectrum != null) {
                        // If the particle has no spectrum-and-material entry, the row's
                        // GraphViewerVM stays null.
                        var arbitrarySpectrumdb = sortedSpectrum.FirstSpectrumAndMaterial?.Spectrum;
                        if (arbitrarySpectrumdb != null) {
                            var spectrumWithCaption = new DisplaySpectrum() {
                            };

                            // The spectrum is resampled to equidistant points, then passed through
                            // the display preprocessing before being wrapped for the graph.
                            var EquidistantSpectrum = arbitrarySpectrumdb.CreateEquidistantRamanSpectrum();

                            EquidistantSpectrum = SpectrumPreProcessingForDisplay.Convert(EquidistantSpectrum);

                            spectrumWithCaption.Spectrum = EquidistantSpectrum.ToSpectrumWithCaption();

                            vmEntry.GraphViewerVM = new GraphViewerVM() {
                                IsExport = true,
                                ShowButtons = false,
                                ExportBackground = System.Windows.Media.Brushes.Transparent,
                                XAxisTitle = aXmlThumbnail.XAxisTitle,
                            };

                            var displayRange = SpectrumPreProcessingForDisplay.GetDisplayRange();
                            // The cast to object makes this a plain reference null check,
                            // bypassing any == operator defined on the range type.
                            if ((object)displayRange != null) {
                                vmEntry.GraphViewerVM.AutoZoomXAxisOnDataChange = false;
                                // A configured display range fixes the x axis, so auto zoom is
                                // turned off to keep it from being overridden when data is added.
                                vmEntry.GraphViewerVM.XAxisRange = new SciChart.Data.Model.DoubleRange(displayRange.Min, displayRange.Max);
                            }
                            else {
                                // Without a configured range, the axis follows the data instead.
                                vmEntry.GraphViewerVM.AutoZoomXAxisOnDataChange = true;
                                vmEntry.GraphViewerVM.SetIgnoreZoomRangeAndHideRayleigh();
                            }


                            vmEntry.GraphViewerVM.DataSeriesList.Add(spectrumWithCaption);
                        }
                    }
                }
            });

            // Each width and height is capped at 4000. XAxisTitle is not set on this object; the
            // title goes to each row's GraphViewerVM instead.
            var vm = new ThumbnailWithSpectrumVM() {
                Entries = vmEntries,
                SpectrumWidth = Math.Min(4000, aXmlThumbnail.SpectrumWidth),
                SpectrumHeight = Math.Min(4000, aXmlThumbnail.SpectrumHeight),
                ThumbnailWidth = Math.Min(4000, aXmlThumbnail.ThumbnailWidth),
                ShowXAxis = aXmlThumbnail.ShowXAxis,
                ShowYAxis = aXmlThumbnail.ShowYAxis,
            };

            return vm;


        }
    }


    /// <summary>
    /// Layout settings shared by all rows of the block, together with the row list.
    /// </summary>
    class ThumbnailWithSpectrumVM : VMBase {
        public List<ThumbnailWithSpectrumEntryVM> Entries { get; set; }
        public int ThumbnailWidth { get; set; }
        public int SpectrumWidth { get; set; }
        public int SpectrumHeight { get; set; }
        public bool ShowXAxis { get; set; }
        public bool ShowYAxis { get; set; }
        public string XAxisTitle { get; set; }
    }

    /// <summary>
    /// One row of the block: the group name, the thumbnail bitmaps, and a graph model that is null
    /// when no spectrum was available.
    /// </summary>
    class ThumbnailWithSpectrumEntryVM : VMBase {
        public string Caption { get; set; }
        public List<System.Windows.Media.Imaging.WriteableBitmap> Thumbnails { get; set; }
        public GraphViewerVM GraphViewerVM { get; set; }
    }
}
