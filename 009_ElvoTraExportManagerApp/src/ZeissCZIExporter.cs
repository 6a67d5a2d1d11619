/*
 * Exports bitmaps to CZI files, either one file per bitmap in a chosen folder or all bitmaps in
 * one chosen file. Both paths run through the same validation first. Every bitmap must have a
 * rectilinear transformation, and after converting each to image parameters, none may be tilted
 * out of plane. The single-file path also requires all bitmaps to share one transformation. Every
 * failed check shows a warning and ends the export without writing; writing then happens inside a
 * progress task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ElvoTra.Base;
using ElvoTra.Base.ImageAlgorithm;
using ElvoTra.Base.Persistence.WipFileReader;

namespace ElvoTra.ExportManagerApp
{
    class ZeissCZIExporter
    {
        /// <summary>
        /// True only for a non-empty set where every object is a TDBitmap.
        /// </summary>
        public static bool CanExport(IEnumerable<ObjectBase> aObjects)
        {
            return aObjects.Any() && aObjects.All(x => x is TDBitmap);
        }

        public static void ExportZeissCZI(IEnumerable<TDBitmap> aBitmaps)
        {
            var vBitmapAndTrans = createWithTransformationsShowWarning(aBitmaps);
            if (vBitmapAndTrans == null)
            {
                return;
            }
            var vTargetRootPath = OpenFolderDialog.ShowAndGetFolderName("Select a target folder");
            if (vTargetRootPath == null)
            {
                return;
            }

            // Ensures the chosen folder exists before any file is written into it.
            Directory.CreateDirectory(vTargetRootPath);

            ProgressHelper.ShowRunTask("Saving CZI File(s)", () =>
            {
                foreach (var x in vBitmapAndTrans)
                {
                    // Each bitmap gets its own file, named from its caption.
                    var vZeissCZIfile = createValidFileName(vTargetRootPath, x.Bitmap.Caption, FileFilters.CZI_SuffixWithPointOnly);

                    writeBitmapToCZI(vZeissCZIfile, new[] { x.Bitmap }, x.ImageTrans);
                }
            });

            DialogHelper.ShowInformation("Export finished successfully.");
        }

        internal static void ExportZeissCZISingleFile(IEnumerable<TDBitmap> aBitmaps)
        {
            var vBitmapAndTrans = createWithTransformationsShowWarning(aBitmaps);
            if (vBitmapAndTrans == null)
            {
                return;
            }
            if (areTransNotEqualShowWarning(vBitmapAndTrans))
            {
                return;
            }
            var vTargetFile = SaveFileDialog.ShowAndGetFileNameOrNull("Select a CZI File Name", FileFilters.CZI, aInitialFileName: "Export.czi");
            if (vTargetFile == null)
            {
                return;
            }

            ProgressHelper.ShowRunTask("Saving CZI File", () =>
            {
                // All transformations were checked equal, so the first one stands for every bitmap
                // written into the single file.
                var vImgTrans = vBitmapAndTrans.First().ImageTrans;
                writeBitmapToCZI(vTargetFile, aBitmaps, vImgTrans);
            });

            DialogHelper.ShowInformation("Export finished successfully.");
        }

        /// <summary>
        /// Compares each item against the first and stops at the first mismatch, warning once.
        /// Assumes a non-empty sequence, since First throws on empty input.
        /// </summary>
        private static bool areTransNotEqualShowWarning(IEnumerable<BitmapAndTrans> aBitmapsAndTrans)
        {
            var first = aBitmapsAndTrans.First();
            foreach (var item in aBitmapsAndTrans.Skip(1).ToList())
            {
                if(item.ImageTrans != first.ImageTrans)
                {
                    DialogHelper.ShowWarning("Selected Images do not share the same spatial transformation!");
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null after showing a warning when either check fails; callers treat null as a
        /// cancelled export. The tilt check needs the converted rotation, so it can only run after
        /// every bitmap has been converted.
        /// </summary>
        private static BitmapAndTrans[] createWithTransformationsShowWarning(IEnumerable<TDBitmap> aBitmaps)
        {
            if(hasWrongSpaceTransShowWarning(aBitmaps))
            {
                return null;
            }
            var vBitmapsAndTrans = aBitmaps.Select(x => createBitmapAndTrans(x)).ToList();
            if(hasTiltedSpaceTransShowWarning(vBitmapsAndTrans))
            {
                return null;
            }
            return vBitmapsAndTrans.ToArray();
        }

        private static BitmapAndTrans createBitmapAndTrans(TDBitmap aBitmap)
        {
            var imageTrans = SpaceTransConverter.ToImageTrans(aBitmap.SpaceTrans, aBitmap.ImageSize);
            
            return new BitmapAndTrans(aBitmap, imageTrans);
        }

        private static bool hasWrongSpaceTransShowWarning(IEnumerable<TDBitmap> aBitmaps)
        {
            // A null transformation and any kind other than rectilinear are both rejected and
            // listed together by caption.
            var wrongSpaceTrans = aBitmaps.Where(x => x.SpaceTrans == null || x.SpaceTrans.Kind != TDSpaceTransformation.WYKind.RectilinearTransformation).ToList();
            if (wrongSpaceTrans.Any())
            {
                string noTransName = string.Join("\n", wrongSpaceTrans.Select(x => x.Caption));
                DialogHelper.ShowWarning("The following objects have no spatial transformation:\n\n" + noTransName);
                return true;
            }

            return false;
        }
        
        private static bool hasTiltedSpaceTransShowWarning(IEnumerable<BitmapAndTrans> aBitmapsAndTrans)
        {
            // Rotations of more than 0.1 degrees in alpha or beta count as tilted: for example,
            // 0.05 passes and 0.2 is rejected. Gamma is not checked, so it may take any value.
            var vTiltedTrans = aBitmapsAndTrans.Where(x => Math.Abs(x.ImageTrans.Rotation.AlphaDegrees) > 0.1 || Math.Abs(x.ImageTrans.Rotation.BetaDegrees) > 0.1).ToList();
            if (vTiltedTrans.Any())
            {
                string vTitleList = string.Join("\n", vTiltedTrans.Select(x => x.Bitmap.Caption));
                DialogHelper.ShowWarning("The following objects have a tilted spatial transformation\n\n" + vTitleList);
                return true;
            }

            return false;
        }

        private static void writeBitmapToCZI(string aFileName, IEnumerable<TDBitmap> aBitmaps, ImageTransAndPortableCS aImageTrans)
        {
            var vImageTrans = aImageTrans;
            var info = new ZeissCZIBitmapSaveInfo(
                Bitmaps: aBitmaps.Select(x => new BitmapAndName(Bitmap: wipBitmapToBitmapSource(x), Name: x.Caption)).ToList(),
                Trans: vImageTrans,
                FileName: aFileName);

            ZeissCZILoaderSaver.Save(info);
        }

        private static string createValidFileName(string aPath, string aCaption, string aSuffixWithPoint)
        {
            // Invalid characters are stripped from the caption, and a caption left blank falls
            // back to "Unnamed". Folder, name and suffix are joined by plain string concatenation,
            // with no separator added.
            var path = FileHelper.RemoveInvalidFileNameCharacters(aCaption);
            if (string.IsNullOrWhiteSpace(path))
                path = "Unnamed";
            return FileHelper.GetAlternativeFileNameIfExists(aPath + path + aSuffixWithPoint);
        }

        private static BitmapSource wipBitmapToBitmapSource(TDBitmap aBitmap)
        {
            // Pixels are read as packed 24-bit RGB, three bytes per pixel, so a 100-pixel-wide row
            // spans 300 bytes. The 96 dpi values are fixed and do not come from the
            // transformation.
            return BitmapSource.Create(
               pixelWidth: aBitmap.ImageSize.Width,
               pixelHeight: aBitmap.ImageSize.Height,
               dpiX: 96, dpiY: 96,
               pixelFormat: PixelFormats.Rgb24,
               palette: null,
               pixels: aBitmap.GetRGBDataOrLoad(),
               stride: aBitmap.ImageSize.Width * 3);
        }

        /// <summary>
        /// Pairs a bitmap with the image parameters computed from its transformation, so the
        /// conversion happens only once per bitmap.
        /// </summary>
        private record BitmapAndTrans(TDBitmap Bitmap, ImageTransAndPortableCS ImageTrans);
    }
}
