/*
 * Wraps a MigraDoc document that has one A4 section with 2 cm side margins. Callers write through
 * CurrentParagraph, which NewParagraph and NewParagraphBox replace with a fresh paragraph appended
 * to the section. Save renders the whole document to a PDF file. Header and footer go into the
 * section's primary header and footer. The static constructor gives MigraDoc an ImageSharp image
 * source, which it needs before images such as the header logo can be loaded.
 */
using System.IO;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;
using PdfSharpCore.Utils;
using SixLabors.ImageSharp.PixelFormats;
using MigraDocCore.Rendering;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// A PDF document in the making: one A4 section that the report helpers write into, paragraph
    /// by paragraph, and Save renders to a file.
    /// </summary>
    public class PDFReport
    {
        private readonly Document document = new Document();
        /// <summary>
        /// Public so callers can add section-level content directly, such as page breaks between
        /// report blocks.
        /// </summary>
        public readonly Section mainSection;

        /// <summary>
        /// The image source is set only when none is set yet, so one that is already present is
        /// kept.
        /// </summary>
        static PDFReport()
        {
            // MigraDoc reads images through ImageSharp.
            if (ImageSource.ImageSourceImpl == null)
                ImageSource.ImageSourceImpl = new ImageSharpImageSource<Rgba32>();
        }

        public PDFReport()
        {
            // All paragraphs inherit this 10 pt size unless they set their own.
            var normal = document.Styles[StyleNames.Normal];
            normal.Font.Size = 10;
            mainSection = document.AddSection();
            // The page setup is cloned so that setting format and margins here leaves the
            // document's default page setup unchanged.
            mainSection.PageSetup = document.DefaultPageSetup.Clone();
            mainSection.PageSetup.PageFormat = PageFormat.A4;
            mainSection.PageSetup.LeftMargin = Unit.FromCentimeter(2);
            mainSection.PageSetup.RightMargin = Unit.FromCentimeter(2);
            // Because the constructor creates a first paragraph, CurrentParagraph is never null
            // after construction.
            NewParagraph();
        }

        public Paragraph CurrentParagraph { get; private set; }

        /// <summary>
        /// The usable page width in points.
        /// </summary>
        public double PageSizeWithoutMargins
        {
            get
            {
                Unit width, height;
                // The width comes from the A4 format, not from the section's page setup, so this
                // assumes the section stays A4 portrait. A4 is about 595.3 pt wide; subtracting
                // two 2 cm margins of about 56.7 pt each leaves about 481.9 pt.
                PageSetup.GetPageSize(PageFormat.A4, out width, out height);
                return width.Point - mainSection.PageSetup.LeftMargin.Point - mainSection.PageSetup.RightMargin.Point;
            }
        }

        /// <summary>
        /// Each report gets its own 7 pt Font instance, which callers apply to text.
        /// </summary>
        public Font SmallFont { get; } = new Font { Size = 7 };

        public Paragraph NewParagraph()
        {
            // Earlier paragraphs stay in the section; they are just no longer current.
            CurrentParagraph = mainSection.AddParagraph();
            return CurrentParagraph;
        }

        /// <summary>
        /// A paragraph with a thin frame, for blocks of information.
        /// </summary>
        public Paragraph NewParagraphBox()
        {
            NewParagraph();
            // A 0.1 mm frame is drawn, with 2 mm between the text and the frame.
            CurrentParagraph.Format.Borders.Width = "0.1mm";
            CurrentParagraph.Format.Borders.Distance = "2mm";
            return CurrentParagraph;
        }

        /// <summary>
        /// Caption left and, when the file exists, the logo right on every page.
        /// </summary>
        public void CreateHeader(string aCaption, string aLogoFileNameOrNull)
        {
            var header = mainSection.Headers.Primary.AddParagraph();
            header.AddFormattedText(aCaption ?? "", TextFormat.Bold);
            // A missing or empty logo path is skipped without error, leaving the caption alone.
            if (!string.IsNullOrEmpty(aLogoFileNameOrNull) && File.Exists(aLogoFileNameOrNull))
            {
                header.AddTab();
                var logo = header.AddImage(ImageSource.FromFile(aLogoFileNameOrNull));
                // Only the height is fixed; the width follows because the aspect ratio is locked.
                logo.Height = "1cm";
                logo.LockAspectRatio = true;
            }
        }

        public void CreateFooter(string aDateText, string aUserName, bool aShowPageNumbers)
        {
            var footer = mainSection.Footers.Primary.AddParagraph();
            footer.Format.Font.Size = 8;
            // Null date or user text adds nothing, since string concatenation treats null as
            // empty.
            footer.AddText(aDateText + "   " + aUserName);
            if (aShowPageNumbers)
            {
                footer.AddText("   Page ");
                // The page and page-count fields are filled in when the document is rendered, for
                // example "Page 2 of 5".
                footer.AddPageField();
                footer.AddText(" of ");
                footer.AddNumPagesField();
            }
        }

        public static Color WindowsColorToMigraDocColor(System.Windows.Media.Color aColor)
        {
            // The WPF colour's bytes are passed alpha first, matching this MigraDoc Color
            // constructor's order.
            return new Color(aColor.A, aColor.R, aColor.G, aColor.B);
        }

        public void Save(string aFileName)
        {
            // The PdfDocument only exists after RenderDocument, so rendering must come before
            // Save.
            var renderer = new PdfDocumentRenderer(true) { Document = document };
            renderer.RenderDocument();
            renderer.PdfDocument.Save(aFileName);
        }
    }
}
