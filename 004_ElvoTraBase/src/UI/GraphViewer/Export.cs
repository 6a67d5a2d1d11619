/*
 * Drives graph export by turning physical settings (millimeters, points, dpi) into pixel sizes on
 * a GraphViewerVM, then rendering that viewer to a bitmap for a file or the clipboard. The
 * constructor loads each setting from the viewer's ExportGraphOptions into bounded parameters and
 * hooks each one to adjustElementToExportSize. That method writes all values back into the same
 * options object and then recomputes sizes, fonts and line widths. The legend position flows back
 * into the options through OnLegendPosChanged. Rendering needs a view bound to the viewer, so
 * CreateBitmapFromSciChart builds a hidden one when none exists.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ElvoTra.Base.Persistence;

namespace ElvoTra.Base.UI.GraphViewer
{
    public class Export
    {
        public ExportVM VM { get; } = new ExportVM();

        public Export(GraphViewerVM aGraphViewerVM)
        {
            // The options object belongs to the viewer, so every value written into it later is
            // also seen through aGraphViewerVM.ExportGraphOptions.
            options = aGraphViewerVM.ExportGraphOptions;
            VM.GraphViewerVM = aGraphViewerVM;
            VM.Ratio.SetMinMax(0.2, 10);
            VM.Ratio.Value = options.Ratio;
            VM.Ratio.OnParameterChanged += adjustElementToExportSize;

            VM.DPI.SetMinMax(50, 1000);
            VM.DPI.Value = options.DPI;
            VM.DPI.OnParameterChanged += adjustElementToExportSize;
            VM.WidthMillis.SetMinMax(2, 1000);
            VM.WidthMillis.Value = options.WidthMillis;
            VM.WidthMillis.OnParameterChanged += adjustElementToExportSize;
            VM.LineWidthMillis.SetMinMax(0.0001, 1000);
            VM.LineWidthMillis.SetIncrements(0.01, 0.1);
            VM.LineWidthMillis.Value = options.LineWidthMillis;
            VM.LineWidthMillis.OnParameterChanged += adjustElementToExportSize;
            VM.UseAntiAliasing.Value = options.UseAntiAliasing;
            VM.UseAntiAliasing.OnParameterChanged += adjustElementToExportSize;
            VM.FontSizePt.SetMinMax(2, 500);
            VM.FontSizePt.Value = options.FontSizePt;
            VM.FontSizePt.OnParameterChanged += adjustElementToExportSize;
            VM.LegendFontSizePt.SetMinMax(2, 500);
            VM.LegendFontSizePt.Value = options.LegendFontSizePt;
            VM.LegendFontSizePt.OnParameterChanged += adjustElementToExportSize;
            // The saved name is matched against all names of each family; with no match the
            // selection is null and Verdana is used.
            VM.SelectedFontFamily = VM.FontFamilies.FirstOrNull(x => x.Family.FamilyNames.Any(y => y.Value == options.FontFamilyString));
            VM.CallOnChanged(nameof(VM.SelectedFontFamily), () => adjustElementToExportSize());
            VM.AxisLineWidthMillis.SetMinMax(0.0001, 1000);
            VM.AxisLineWidthMillis.SetIncrements(0.01, 0.1);
            VM.AxisLineWidthMillis.Value = options.AxisLineWidthMillis;
            VM.AxisLineWidthMillis.OnParameterChanged += adjustElementToExportSize;
            ((Parameter)VM.PreviewFullResolution).OnParameterChanged += adjustElementToExportSize;

            VM.ExportToFileCommand = new ActionCommand(() => ExportToFileAskUser());
            VM.ExportToClipboardCommand = new ActionCommand(() => ExportBitmapToClipboard());
            aGraphViewerVM.LegendRelativePosX = options.LegendRelativePosX;
            aGraphViewerVM.LegendRelativePosY = options.LegendRelativePosY;
            aGraphViewerVM.OnLegendPosChanged += () =>
            {
                options.LegendRelativePosX = aGraphViewerVM.LegendRelativePosX;
                options.LegendRelativePosY = aGraphViewerVM.LegendRelativePosY;
            };

            VM.GraphViewerVM.ShowLegend = options.ShowLegend;
            VM.GraphViewerVM.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(VM.GraphViewerVM.ShowLegend))
                    adjustElementToExportSize();
            };


            // Applies the loaded settings once, because the handlers above only run on later
            // changes.
            adjustElementToExportSize();
        }

        readonly ExportGraphOptions options;


        void adjustElementToExportSize()
        {
            var vm = VM.GraphViewerVM;
            

            // Every setting is saved back before any size is computed, so the options always hold
            // the dialog's latest values.
            options.Ratio = VM.Ratio.Value;
            options.DPI = VM.DPI.Value;
            options.WidthMillis = VM.WidthMillis.Value;
            options.LineWidthMillis = VM.LineWidthMillis.Value;
            options.UseAntiAliasing = VM.UseAntiAliasing.Value;
            options.FontSizePt = VM.FontSizePt.Value;
            options.LegendFontSizePt = VM.LegendFontSizePt.Value;
            options.ShowLegend = VM.GraphViewerVM.ShowLegend;
            options.FontFamilyString = VM.SelectedFontFamily?.Family.FamilyNames.First().Value ?? "Verdana";
            options.AxisLineWidthMillis = VM.AxisLineWidthMillis.Value;

            double dpi = VM.DPI.Value;
            double widthMillis = VM.WidthMillis.Value;
            double ratio = VM.Ratio.Value;
            // Dividing by 25.4 mm per inch turns millimeters into pixels. For example, 300 dpi and
            // 150 mm give 1771.65, truncated to 1771 px, and a ratio of 3 gives a height of 590
            // px.
            int width = (int)((dpi / 25.4) * widthMillis);
            int height = (int)((width / ratio));

            // Counts 4 bytes per pixel, so 1771 x 590 x 4 bytes shows as 3.99 Mb.
            float megaBytes = (float)width * height * 4f / 1024 / 1024;
            VM.CurrentSizeString = "Size [px]: " + width + " x " + height + "\nSize [Mb]: " + megaBytes.ToStringInvariant("F2");

            VM.GraphViewerWidth = width;
            VM.GraphViewerHeight = height;

            double lineWidthMillis = VM.LineWidthMillis.Value;
            // The line is never thinner than one pixel; 0.3 mm at 300 dpi gives 3.54, truncated to
            // 3 px.
            int lineWidthPixel = Math.Max(1, (int)(dpi / 25.4 * lineWidthMillis));
            VM.GraphViewerVM.AntiAliasing = VM.UseAntiAliasing.Value;

            // Set line width
            foreach (var spectrum in VM.GraphViewerVM.DataSeriesList)
            {
                spectrum.StrokeThickness = lineWidthPixel;
            }

            // SciChart renders Fonts larger by 96/72 because of some legacy support. We skip this by multiplying with 72/96
            // Furthermore, the resolution of the screen is 96dpi, but the BitmapSourceExporter from SciChart seems to export at 72dpi.
            // But, we want to render it at the desired dpi, therefore we have to compensate that as well.
            double fontSizePt = VM.FontSizePt.Value;
            // For example, 9 pt becomes 9 * 96 / 72 = 12 px, then 12 * 300 / 96 = 37.5 px at 300
            // dpi.
            double fontSizePx = (fontSizePt * 96.0 / 72.0);
            fontSizePx *= (dpi / 96.0);
            double legendFontSizePt = VM.LegendFontSizePt.Value;
            double legendFontSizePx = (legendFontSizePt * 96.0 / 72.0);
            legendFontSizePx *= (dpi / 96.0);

            double axisLineWidthMillis = VM.AxisLineWidthMillis.Value;
            double axisLineWidthPixel = dpi / 25.4 * axisLineWidthMillis;
            // Tick length is twice the axis line width, so both grow together with dpi.
            double axisTicksSizeMillis = VM.AxisLineWidthMillis.Value * 2;
            double axisTicksSizePixel = dpi / 25.4 * axisTicksSizeMillis;

            vm.AxisTickLength = axisTicksSizePixel;
            vm.AxisTickFontSize = fontSizePx;
            vm.AxisTitleFontSize = fontSizePx;
            vm.AxisLineWidth = axisLineWidthPixel;
            vm.FontFamily = VM.SelectedFontFamily?.Family ?? GraphViewerVM.GetFontFamilyByNameOrDefault("Verdana");
            vm.LegendFontSize = legendFontSizePx;

            double resolutionScale = 1.0;
            // Without a full-resolution preview the view is scaled by 96 / dpi, for example 0.32
            // at 300 dpi, so the large export canvas fits at screen size.
            if (!VM.PreviewFullResolution.Value)
                resolutionScale = 96.0 / VM.DPI.Value;

            VM.DisplayScale = resolutionScale;
        }

        public void ExportToFileAskUser()
        {
            string filter = "Windows Bitmap|*.bmp|Portable Network Graphics|*.png";
            string initialDirectoryOrNull = ElvoTraDirectories.Instance.TrueMatch.InitialExportDirectory;
            // A null result means the user cancelled, and nothing is written.
            string fileNameOrNull = SaveFileDialog.ShowAndGetFileNameOrNull("Save File", filter, initialDirectoryOrNull, "DatabaseExport");

            if (fileNameOrNull == null)
            {
                return;
            }

            ElvoTraDirectories.Instance.TrueMatch.InitialExportDirectory = Path.GetDirectoryName(fileNameOrNull);

            string extension = Path.GetExtension(fileNameOrNull);
            // The bitmap is rendered before the extension is checked, so an unknown extension
            // still renders before the warning appears.
            var bitmap = CreateBitmapFromSciChart();
            if (string.Equals(extension, ".bmp", StringComparison.OrdinalIgnoreCase))
                ExportBitmapToFile(fileNameOrNull, new BmpBitmapEncoder(), bitmap);
            else if (string.Equals(extension, ".png", StringComparison.OrdinalIgnoreCase))
                ExportBitmapToFile(fileNameOrNull, new PngBitmapEncoder(), bitmap);
            else
                DialogHelper.ShowWarning("Unknown Format \"" + extension + "\" !", "ElvoTra Warning");
        }

        public BitmapSource CreateBitmapFromSciChart()
        {
            // Until a view is bound there is no render delegate. An ExportView gets this VM as its
            // DataContext, and the empty dispatcher call at ApplicationIdle lets queued binding
            // and layout work run before the delegate is read below.
            if (VM.GraphViewerVM.CreateBitmapSource == null)
            {
                var max = new ExportView();
                max.DataContext = VM;
                Application.Current.Dispatcher.Invoke(delegate { }, DispatcherPriority.ApplicationIdle);
            }

            BitmapSource result = VM.GraphViewerVM.CreateBitmapSource?.Invoke();
            if (result == null)
            {
                throw new Exception("GraphViewerVM not bound to View");
            }

            double dpi = VM.DPI.Value;
            int width = result.PixelWidth;
            int height = result.PixelHeight;
            int stride = width * 4; // 4 bytes per pixel, because Bgra32
            byte[] pixels = new byte[stride * height];
            result.CopyPixels(pixels, stride, 0);
            // The pixels are copied into a new Bgra32 bitmap whose metadata carries the chosen
            // dpi, so saved files report the export resolution.
            return BitmapSource.Create(width, height, dpi, dpi, System.Windows.Media.PixelFormats.Bgra32, null, pixels, stride);
        }

        public static void ExportBitmapToFile(string aFileName, BitmapEncoder aEncoder, BitmapSource aBitmap)
        {
            // FileMode.Create overwrites an existing file, and the using block closes the stream
            // even if encoding throws.
            using (FileStream fileStream = new FileStream(aFileName, FileMode.Create))
            {
                // The frame is added to the encoder passed in, so each call needs a fresh encoder,
                // as ExportToFileAskUser provides.
                aEncoder.Frames.Add(BitmapFrame.Create(aBitmap));
                aEncoder.Save(fileStream);
            }
        }

        public void ExportBitmapToClipboard()
        {
            ClipboardHelper.SetImageShowException(CreateBitmapFromSciChart());
        }
    }
}
