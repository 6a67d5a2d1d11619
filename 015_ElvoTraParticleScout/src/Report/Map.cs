/*
 * Renders a particle map for a report. CalculateAndGetVM filters and regroups the results, turns
 * each colored group into BGRA-colored contours plus a legend entry, and derives the output size
 * from the clamped XML width, the scale factor and the source aspect ratio. If a background image
 * is given, it is resized to that size, and a mask is drawn from the contours in real coordinates;
 * without an image, the coordinates and source size come from the contours. createVM copies the
 * display settings, parses the scale bar alignments and turns both mats into WPF bitmaps on the UI
 * thread.
 */
using OpenCvSharp;
using OpenCvSharp.Extensions;
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.Report.CategoryCounter;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Report.XmlClasses;
using ElvoTra.ParticleScout.ImageViewer.Helper;
using ElvoTra.ParticleScout.ParticleManager;
using Size = OpenCvSharp.Size;

namespace ElvoTra.ParticleScout.Report
{
    static class Map
    {
        public static MapVM CalculateAndGetVM(RgbImageWithCoordinates aImageOrNull, XmlMap aXmlMap, Results aResults, double aScaleFactor, CancellationToken ct)
        {
            aResults = ResultsHelper.RemovePartsByDisplaySettings(aResults, aXmlMap);

            // Invert and CombineLastGroups exclude each other: CombineLastGroups with the name
            // "Others" runs only when InvertData is false.
            if (aXmlMap.InvertData)
            {
                aResults = ResultsHelper.Invert(aResults);
            }
            else
            {
                aResults = ResultsHelper.CombineLastGroups(aResults, "Others");
            }

            var legendEntries = new List<LegendEntryVM>();
            // createParticleColorList fills legendEntries as a side effect, with one entry per
            // colored group, in the same order as the contour list.
            var particleColorList = createParticleColorList(aXmlMap, aResults, legendEntries);

            ImageCoordinates imageRealCoordinates = null;
            var imageSize = new Size();

             // With no image, the real coordinates come from all contours of all colored groups,
             // and the pixel size for that micron extent is requested from ImageResizer with a
             // target of 1000000 pixels.
             if (aImageOrNull == null)
            {
                imageRealCoordinates = ParticlesMaskCreator.CalcTransformationFromContourPoints(particleColorList.SelectMany(x => x.Contours).ToList());
                imageSize = ImageResizer.ResizeToRequestedNumberOfPixel(new Size(imageRealCoordinates.WidthInMicrons, imageRealCoordinates.HeightInMicrons), 1000000);
            }
            else
            {
                imageRealCoordinates = aImageOrNull.ImageCoordinates;
                imageSize = aImageOrNull.RgbMat.Size();
            }

            // The clamp is written back into aXmlMap, so the caller's settings change too; for
            // example, 5000 becomes 4000 and 0 becomes 4. The scale factor is applied only after
            // clamping.
            aXmlMap.Width = Math.Max(4, Math.Min(4000, aXmlMap.Width)); // avoid memory issues
            var width = aXmlMap.Width * aScaleFactor;
            var mapSize = getImageSize(imageSize, width);

            // Both mats are disposed when the block ends, which is only after createVM has copied
            // them into bitmaps; the using statement accepts a null resizedImage when there is no
            // background.
            using (var resizedImage = createResizedImageOrNull(aImageOrNull, mapSize))
            using (var maskImage = createMask(imageRealCoordinates, mapSize, particleColorList, ct))
            {
                var vm = createVM(aXmlMap, legendEntries, resizedImage, maskImage.RgbaMat);
                vm.WidthInMicrons = imageRealCoordinates.WidthInMicrons;
                return vm;
            }
        }

        private static MapVM createVM(XmlMap aXmlMap, List<LegendEntryVM> aLegendEntries, Mat aBackgroundImageOrNull, Mat aMaskImage)
        {
            var vm = new MapVM
            {
                Background = ColorHelper.FromStringOrNull(aXmlMap.BackgroundOrNull),
                ImageOpacity = aXmlMap.ImageOpacity,
                MaskOpacity = aXmlMap.MaskOpacity,
                ShowScaleBar = aXmlMap.ShowScaleBar,
                ScaleBarBackground = ColorHelper.FromStringOrNull(aXmlMap.ScaleBarBackground),
                ScaleBarForeground = ColorHelper.FromStringOrNull(aXmlMap.ScaleBarForeground),
                WidthInPixels = aXmlMap.Width
            };

            vm.LegendVM = LegendVM.CreateOrNull(aXmlMap.LegendType, aLegendEntries);

            try
            {
                // Alignment strings are parsed with the WPF type converters, for example "Bottom"
                // or "Right". Any parse failure is raised as a ElvoTraParseException.
                vm.ScaleBarVerticalAlignment = (VerticalAlignment)TypeDescriptor.GetConverter(typeof(VerticalAlignment)).ConvertFromString(aXmlMap.ScaleBarVerticalAlignment);
                vm.ScaleBarHorizontalAlignment = (HorizontalAlignment)TypeDescriptor.GetConverter(typeof(HorizontalAlignment)).ConvertFromString(aXmlMap.ScaleBarHorizontalAlignment);
            }
            catch (Exception ex)
            {
                throw new Base.ElvoTraParseException("Can't convert ScaleBarVerticalAlignment / ScaleBarHorizontalAlignment:\n" + ex.Message);
            }

            // Invoke runs the lambda synchronously on the WPF UI thread, so the bitmaps belong to
            // that thread and are already set when vm is returned.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                vm.Image = (aBackgroundImageOrNull == null) ? null : aBackgroundImageOrNull.ToWriteableBitmap();
                vm.Mask = aMaskImage.ToWriteableBitmap();
            });
            return vm;
        }

        private static List<ContoursWithColor> createParticleColorList(XmlMap aXmlMap, Results aResults, List<LegendEntryVM> aLegendEntryVMs)
        {
            var particleColorList = new List<ContoursWithColor>();

            for (int i = 0; i < aResults.Groups.Count; i++)
            {
                var group = aResults.Groups[i];

                if (group.ColorOrNull != null)
                {
                    // IndexOf returns the first position of this group object, which equals i
                    // unless the same object appears earlier in the list; it selects the entry in
                    // the category's GroupCounts.
                    var sortGroupIndex = aResults.Groups.IndexOf(group);
                    // Duplicates are removed before counting, so the value without a category is
                    // the number of distinct objects; Cast throws if an object is not a Particle.
                    var groupObjects = group.GroupObjects.Distinct().Cast<Particle>().ToList();
                    var color = new Scalar(group.ColorOrNull.Value.B, group.ColorOrNull.Value.G, group.ColorOrNull.Value.R, group.ColorOrNull.Value.A);
                    var contours = groupObjects.Select(x => x.Contour).NotNull().ToList();
                    var particlesWithColor = new ContoursWithColor(color, contours);
                    particleColorList.Add(particlesWithColor);

                    var valueStringFormat = aXmlMap.ValueStringFormatOrNull;
                    double value = 0;

                    if (string.IsNullOrWhiteSpace(aXmlMap.ValueCategoryOrNull))
                    {
                        value = groupObjects.Count;
                    }
                    else
                    {
                        var category = aResults.GetCategoryByNameOrThrow(aXmlMap.ValueCategoryOrNull);
                        value = category.GroupCounts[sortGroupIndex].Count;

                        // An explicit ValueStringFormatOrNull takes priority; the category's own
                        // format is used only when the XML gives none.
                        if (string.IsNullOrWhiteSpace(valueStringFormat))
                        {
                            valueStringFormat = category.StringFormatOrNull;
                        }
                    }

                    var legendEntry = new LegendEntryVM { Name = group.GroupName, Color = group.ColorOrNull.Value, ValueString = value.ToStringInvariant(valueStringFormat) };
                    aLegendEntryVMs.Add(legendEntry);
                }
            }

            return particleColorList;
        }

        /// <summary>
        /// Keeps the source aspect ratio: a 1000 x 500 image with desired width 801.5 gives a ratio
        /// of 2 and a height of 400.75, stored by the Size constructor as 801 x 400. Widths below 2
        /// throw, which scaling can cause, e.g. width 4 with scale 0.25.
        /// </summary>
        static OpenCvSharp.Size getImageSize(OpenCvSharp.Size aImageSize, double aDesiredWidth)
        {
            double aspectRatio = (double)aImageSize.Width / aImageSize.Height;

            if (aDesiredWidth < 2) { throw new ElvoTra.Base.ElvoTraParseException("XmlMap Width is too small"); }
            var height = aDesiredWidth / aspectRatio;

            return new OpenCvSharp.Size(aDesiredWidth, height);
        }

        static Mat createResizedImageOrNull(RgbImageWithCoordinates aImageOrNull, Size aSize)
        {
            if(aImageOrNull == null) { return null; }

            var resizedImage = new Mat();
            Cv2.Resize(aImageOrNull.RgbMat, resizedImage, aSize, 0, 0, InterpolationFlags.Linear);
            return resizedImage;
        }
        
        /// <summary>
        /// Blocks on the asynchronous mask creation; GetResult rethrows a failure or cancellation
        /// as its original exception rather than a wrapped one.
        /// </summary>
        static RgbaImageWithCoordinates createMask(ImageCoordinates aImageRealCoordinates, Size aSize, List<ContoursWithColor> aContoursWithColorList, CancellationToken ct)
        {
            return ParticlesMaskCreator.CreateParticleRgbaImage(aContoursWithColorList, aImageRealCoordinates, aSize, ct).GetAwaiter().GetResult();
        }
    }
}
