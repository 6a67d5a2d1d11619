/*
 * Builds the result part of a PDF report for a Raman spectrum database search by appending
 * MigraDoc text, images and tables to the report's current paragraph and main section.
 * CreateDatabaseResult writes a search spectrum label and then a database spectrum label. It then
 * adds either the matched entry's metadata or, for a fitted component mix, an overlay image of the
 * mix parts followed by each part's name and metadata. CreateDatabaseResultWithHitList adds a
 * hit-list table after that. Label and part-name colours are taken from the graph viewers, so text
 * matches the plotted lines. Everything is written in call order into the report's
 * CurrentParagraph or main section, so the order of calls sets the layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using ImageSource = MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes.ImageSource;
using ElvoTra.Base;
using ElvoTra.Base.UI.GraphViewer;
using ElvoTra.TrueMatch.Contracts;
using Color = System.Windows.Media.Color;
using Colors = MigraDocCore.DocumentObjectModel.Colors;

namespace ElvoTra.TrueMatch
{
    public static class PDFReportTrueMatchHelper
    {
        /// <summary>
        /// aReportSettings must not be null here, because the hit-list step reads ShowHitList from
        /// it without a null check.
        /// </summary>
        public static void CreateDatabaseResultWithHitList(PDFReport aPDFReport, DatabaseManager aDatabaseManager, ComparisonResult aComparisonResult, ReportSettings aReportSettings, SearchSpectra aSearchSpectra, SearchResultVM aResult)
        {
            CreateDatabaseResult(aPDFReport, aDatabaseManager, aComparisonResult, aReportSettings, aResult);
            createHitListIfConfigured(aPDFReport, aDatabaseManager.MetaDataProvider, aSearchSpectra, aReportSettings, aResult);
        }

        /// <summary>
        /// The graph viewer is created first so that its series colours can tint the two labels.
        /// When it comes back null, both captions keep the default text colour.
        /// </summary>
        public static void CreateDatabaseResult(PDFReport aPDFReport, DatabaseManager aDatabaseManager, ComparisonResult aComparisonResult, ReportSettings aReportSettings, SearchResultVM aResult)
        {
            var graphViewerOrNull = PDFReportGraphViewerHelper.CreateGraphViewerOrNull(aPDFReport, ((IDefaultOptionsProvider)aDatabaseManager).DefaultOptions.ExportGraphOptions, aComparisonResult.DatabaseSpectrum, aComparisonResult.SearchSpectrum, aReportSettings);
            createSearchSpectrumLabel(aPDFReport, aComparisonResult.SearchSpectrum, graphViewerOrNull?.SearchSpectrumColor);
            createDatabaseSpectrumLabel(aPDFReport, aComparisonResult.DatabaseSpectrum, aResult, graphViewerOrNull?.DatabaseSpectrumColor);
            createMetaDataOrBasisSpectraViewerWithInfos(aPDFReport, aDatabaseManager, aComparisonResult.DatabaseSpectrum, aReportSettings, aResult);
        }

        /// <summary>
        /// Describes a single database spectrum with no search behind it. It passes no search
        /// spectrum, settings or result, so the label reads "Name:" with no score, and the metadata
        /// step prints every key and value.
        /// </summary>
        public static void CreateDatabaseSpectrumWithInfos(PDFReport aPDFReport, DatabaseManager aDatabaseManager, EquidistantRamanSpectrum aDatabaseSpectrum)
        {
            var graphViewerOrNull = PDFReportGraphViewerHelper.CreateGraphViewerOrNull(aPDFReport, ((IDefaultOptionsProvider)aDatabaseManager).DefaultOptions.ExportGraphOptions, aDatabaseSpectrum, null, null);
            createDatabaseSpectrumLabel(aPDFReport, aDatabaseSpectrum, null, graphViewerOrNull?.DatabaseSpectrumColor);
            createMetaDataOrBasisSpectraViewerWithInfos(aPDFReport, aDatabaseManager, aDatabaseSpectrum, null, null);
        }

        /// <summary>
        /// Parent results, which represent a fitted mix, get the "Fitted Component Mix: " prefix
        /// instead of "Name: ". The caption is bold and coloured like its plotted line when a
        /// colour is given.
        /// </summary>
        private static void createDatabaseSpectrumLabel(PDFReport aPDFReport, EquidistantRamanSpectrum aDatabaseSpectrum, SearchResultVM aResult, Color? aTextColorOrNull)
        {
            var preCaption = "Name: ";
            if ((aResult != null) && aResult.IsParent)
                preCaption = "Fitted Component Mix: ";

            aPDFReport.CurrentParagraph.AddFormattedText(preCaption);

            var databaseSpectraText = aPDFReport.CurrentParagraph.AddFormattedText(aDatabaseSpectrum.Caption, TextFormat.Bold);

            if (aTextColorOrNull != null)
                databaseSpectraText.Color = PDFReport.WindowsColorToMigraDocColor(aTextColorOrNull.Value);

            // Sub items are parts of a mix and their score belongs to the parent, so only
            // top-level results print a score. For example, a BetterHQI of 87.456 is printed as
            // "Score / HQI: 87.46" in the current culture's number format.
            if ((aResult != null) && !aResult.IsSubItem)
            {
                aPDFReport.CurrentParagraph.AddFormattedText("\nScore / HQI: " + aResult.BetterHQI.ToString("F2"));
                if (aResult.ShiftResultOrNull != null)
                    aPDFReport.CurrentParagraph.AddFormattedText("\n" + aResult.ShiftResultOrNull.InfoText);
            }
        }

        /// <summary>
        /// Writes "Search Spectrum: " and then the bold caption. The caption is coloured like the
        /// search spectrum line when the viewer supplied a colour.
        /// </summary>
        private static void createSearchSpectrumLabel(PDFReport aPDFReport, EquidistantRamanSpectrum aSearchSpectrum, Color? aTextColorOrNull)
        {
            aPDFReport.CurrentParagraph.AddFormattedText("Search Spectrum: ");
            var searchSpectraText = aPDFReport.CurrentParagraph.AddFormattedText(aSearchSpectrum.Caption + "\n", TextFormat.Bold);

            if (aTextColorOrNull != null)
                searchSpectraText.Color = PDFReport.WindowsColorToMigraDocColor(aTextColorOrNull.Value);

            // A second line break in the small font adds a gap that is narrower than a normal
            // blank line.
            aPDFReport.CurrentParagraph.AddFormattedText("\n", aPDFReport.SmallFont.Clone());
        }

        private static void createMetaDataOrBasisSpectraViewerWithInfos(PDFReport aPDFReport, DatabaseManager aDatabaseManager, EquidistantRamanSpectrum aDatabaseSpectrumOrNull, ReportSettings aReportSettings, SearchResultVM aResult)
        {
            aPDFReport.CurrentParagraph.AddText("\n\n");

            // A missing result or a plain hit gets the metadata of the one database spectrum. A
            // mix parent instead gets the mix-part image and then a name-plus-metadata block per
            // part.
            if ((aResult == null) || !aResult.IsParent)
            {
                if (aDatabaseSpectrumOrNull != null)
                {
                    addMetaDataToParagraph(aDatabaseManager.MetaDataProvider, aPDFReport.CurrentParagraph, aDatabaseSpectrumOrNull.Identifier, aReportSettings);
                }
            }
            else
            {
                var graphViewerVMOrNull = CreateBasisSpectraViewerOrNull(aPDFReport, aDatabaseManager, aReportSettings, aResult);
                createBasisSpectraNamesWithMetaData(aPDFReport, aDatabaseManager, aReportSettings, aResult, graphViewerVMOrNull);
            }
        }

        /// <summary>
        /// Part i is paired with DataSeriesList[i] to take its line colour. This relies on the
        /// viewer having added exactly one series per sub item, in the same order. When no viewer
        /// was created, the names stay uncoloured.
        /// </summary>
        private static void createBasisSpectraNamesWithMetaData(PDFReport aPDFReport, DatabaseManager aDatabaseManager, ReportSettings aReportSettings, SearchResultVM aResult, GraphViewerVM aBasisGraphViewerVMOrNull)
        {
            for (var i = 0; i < aResult.SubItems.Count; i++)
            {
                var subItem = aResult.SubItems[i];

                aPDFReport.CurrentParagraph.AddFormattedText("Mix Part Name: ");
                var basisNamesText = aPDFReport.CurrentParagraph.AddFormattedText(subItem.Caption + "\n");
                basisNamesText.Bold = true;

                var colorOrNull = aBasisGraphViewerVMOrNull?.DataSeriesList[i].LineColor;
                if (colorOrNull != null)
                    basisNamesText.Color = PDFReport.WindowsColorToMigraDocColor(colorOrNull.Value);

                addMetaDataToParagraph(aDatabaseManager.MetaDataProvider, aPDFReport.CurrentParagraph, subItem.DatabaseResultID, aReportSettings);

                // Puts a small-font spacer between parts but not after the last one.
                if (i < (aResult.SubItems.Count - 1))
                    aPDFReport.CurrentParagraph.AddFormattedText("\n", aPDFReport.SmallFont.Clone());
            }
        }

        /// <summary>
        /// Returns null when the settings turn off mix-part spectra or when none of the parts'
        /// spectra can be loaded. Otherwise it renders all parts into one plot and exports it to a
        /// temporary PNG. The image is inserted at full text width, and the view model is returned
        /// so the caller can reuse its line colours. Null settings count as showing the image.
        /// </summary>
        private static GraphViewerVM CreateBasisSpectraViewerOrNull(PDFReport aPDFReport, DatabaseManager aDatabaseManager, ReportSettings aReportSettings, SearchResultVM aResult)
        {
            GraphViewerVM graphViewerVM = null;
            if ((aReportSettings == null) || aReportSettings.VM.ShowMixPartSpectra.Value)
            {
                // This list is used only to decide whether at least one part has a spectrum. The
                // series themselves are fetched again below.
                var basisSpectrumList = aResult.SubItems
                    .Select(x => aDatabaseManager.DatabaseSpectraProvider.GetUnpreparedSearchSpectrumFromCacheOrDatabaseByIdentifierOrNull(x.DatabaseResultID))
                    .Where(x => x != null)
                    .ToList();

                if (!basisSpectrumList.Any())
                    return null;

                var graphViewerView = new GraphViewerView();
                graphViewerView.EnableRenderingIfNeverShown();

                graphViewerVM = new GraphViewerVM();
                graphViewerVM.ExportGraphOptions = ((IDefaultOptionsProvider)aDatabaseManager).DefaultOptions.ExportGraphOptions;
                graphViewerVM.ExportLicensed = false;
                graphViewerVM.SetIgnoreZoomRangeAndHideRayleigh();
                graphViewerView.DataContext = graphViewerVM;
                graphViewerView.YAxes.SetCurrentYAxisMode(YAxisMode.Overlay, false);
                graphViewerView.ShowYAxes = false;

                // A series is added for every sub item, even one whose spectrum loaded as null.
                // This keeps the series indices equal to the sub-item indices used for colouring.
                foreach (var result in aResult.SubItems)
                {
                    var displaySpectrum = new DisplaySpectrum();
                    var searchSpectrumOrNull = aDatabaseManager.DatabaseSpectraProvider.GetUnpreparedSearchSpectrumFromCacheOrDatabaseByIdentifierOrNull(result.DatabaseResultID);
                    displaySpectrum.Spectrum = searchSpectrumOrNull?.ToSpectrumWithCaption();
                    graphViewerVM.DataSeriesList.Add(displaySpectrum);
                }
                // AutoZoomXY may be unset, so it is invoked only if present. It fits the axes to
                // the added spectra before export.
                graphViewerVM.AutoZoomXY?.Invoke();
                aPDFReport.CurrentParagraph.AddFormattedText("\n");
                var basisImage = aPDFReport.CurrentParagraph.AddImage(ImageSource.FromFile(graphViewerVM.ExportToTemporaryPNGAndGetFileName()));
                basisImage.Width = aPDFReport.PageSizeWithoutMargins;
                aPDFReport.CurrentParagraph.AddFormattedText("\n");
            }

            return graphViewerVM;
        }

        /// <summary>
        /// Three modes apply. With PropertyDataKind.None nothing is written. With Custom only the
        /// configured entries are written. In every other case, including null settings, every key
        /// and value from the provider is written in provider order. Nothing is written when the
        /// provider has no metadata for the identifier.
        /// </summary>
        private static void addMetaDataToParagraph(IMetaDataProvider aMetaDataProvider, Paragraph aPara, DatabaseIdentifier aIdentifier, ReportSettings aReportSettings)
        {
            if ((aReportSettings != null) && (aReportSettings.VM.PropertyDataReportKind.Value == PropertyDataKind.None))
                return;

            var metaDataListOrNull = aMetaDataProvider.GetMetaDataWithKeysAsStringsAndCategoriesByIdentifier(aIdentifier);
            if (metaDataListOrNull == null)
                return;

            if ((aReportSettings != null) && (aReportSettings.VM.PropertyDataReportKind.Value == PropertyDataKind.Custom))
            {
                foreach (var reportEntry in aReportSettings.VM.SamplePropertyReportEntries)
                {
                    if (!string.IsNullOrWhiteSpace(reportEntry.KeyNames.Value))
                    {
                        // KeyNames holds several metadata keys separated by ';'. They are trimmed
                        // and matched case-insensitively, and the values of all of them are
                        // gathered under one caption. That caption is DisplayString, or the first
                        // key when DisplayString is blank.
                        var metaDataKeys = reportEntry.KeyNames.Value.Split(';').Select(x => x.Trim()).ToList();
                        if (metaDataKeys.Count >= 1)
                        {
                            var caption = reportEntry.DisplayString.Value;
                            if (string.IsNullOrWhiteSpace(caption))
                            {
                                caption = metaDataKeys[0];
                            }

                            var metaDataValues = new List<string>();
                            foreach (var metaDataKey in metaDataKeys)
                            {
                                foreach (var metaDataEntry in metaDataListOrNull)
                                {
                                    if (metaDataEntry.Key.EqualsIgnoreCase(metaDataKey))
                                    {
                                        metaDataValues.Add(metaDataEntry.Value);
                                    }
                                }
                            }

                            // When no key matched, the configured EmptyString is printed as a
                            // placeholder. If none is set, the entry is left out entirely.
                            if (metaDataValues.Count == 0)
                            {
                                if (!string.IsNullOrWhiteSpace(reportEntry.EmptyString.Value))
                                {
                                    aPara.AddText(caption + ": " + reportEntry.EmptyString.Value + "\n");
                                }
                            }
                            else
                            {
                                // Each value gets its own line. For example, with KeyNames "CAS;
                                // Formula" and a blank DisplayString, values A and B produce "CAS:
                                // A" and then "CAS: B".
                                for (var i = 0; i < metaDataValues.Count; i++)
                                {
                                    var formattedText = aPara.AddFormattedText(caption + ": ");
                                    
                                    // On lines after the first, the caption is printed
                                    // transparent. It still takes up its width, so the values line
                                    // up under the first one while the caption appears only once.
                                    if (i != 0)
                                        formattedText.Color = Colors.Transparent;

                                    aPara.AddFormattedText(metaDataValues[i] + "\n");
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (var metaData in metaDataListOrNull)
                {
                    aPara.AddText(metaData.Key + ": " + metaData.Value + "\n");
                }
            }
        }

        /// <summary>
        /// Lists the visible, filtered results of the same search spectrum that the selected result
        /// belongs to. Mix parents are skipped as rows. Their score is shown on the row of their
        /// first sub item instead.
        /// </summary>
        private static void createHitListIfConfigured(PDFReport aPDFReport, IMetaDataProvider aMetaDataProvider, SearchSpectra aSearchSpectra, ReportSettings aReportSettings, SearchResultVM aSelectedResult)
        {
            if (aReportSettings.VM.ShowHitList.Value)
            {
                var table = createTable(aPDFReport);

                var foundResults = aSearchSpectra.SearchSpectrumList[aSelectedResult.SearchSpectrumIndex].SearchResultsFilteredVisible;

                foreach (var resultForHitList in foundResults)
                {
                    if (resultForHitList.IsParent)
                        continue;

                    createRow(aMetaDataProvider, aSelectedResult, table, resultForHitList);
                }
            }
        }

        /// <summary>
        /// Builds one hit-list row. The score column shows the parent's score on a mix's first sub
        /// item, stays empty on later sub items, and shows the hit's own score for a plain hit.
        /// Sub-item names are prefixed with their share, so 42.5 gives "42.50% Caption".
        /// </summary>
        private static void createRow(IMetaDataProvider aMetaDataProvider, SearchResultVM aSelectedResult, Table aTable, SearchResultVM aResultForHitList)
        {
            var row = aTable.AddRow();

            Paragraph scoreParagraph = null;
            if (aResultForHitList.IsFirstSubItem)
                scoreParagraph = row.Cells[0].AddParagraph(aResultForHitList.ParentItem.BetterHQI.ToStringInvariant("F2"));
            else if (!aResultForHitList.IsSubItem)
                scoreParagraph = row.Cells[0].AddParagraph(aResultForHitList.BetterHQI.ToStringInvariant("F2"));

            var name = aResultForHitList.Caption;
            if (aResultForHitList.IsSubItem)
                name = aResultForHitList.MultiComponentPercentage.ToStringInvariant("F2") + "% " + aResultForHitList.Caption;

            var namePara = row.Cells[1].AddParagraph(name);

            // This is a reference comparison, so only the exact view-model instance that the
            // report is about is shown in bold.
            if (aResultForHitList == aSelectedResult)
            {
                if (scoreParagraph != null)
                    scoreParagraph.Format.Font.Bold = true;

                namePara.Format.Font.Bold = true;
            }

            // The database column stays empty when the provider cannot name the database of this
            // hit.
            var databaseMetaDataEntryOrNull = getDatabaseMetaDataEntry(aMetaDataProvider, aResultForHitList.DatabaseResultID.DatabaseID);
            if (databaseMetaDataEntryOrNull != null)
                row.Cells[2].AddParagraph(databaseMetaDataEntryOrNull.Value.Value);

            // A gray rule under the last sub item closes off the group of rows that belongs to one
            // mix.
            if (aResultForHitList.IsLastSubItem)
            {
                row.Borders.Bottom.Width = "0.2mm";
                row.Borders.Bottom.Color = Colors.Gray;
            }
        }

        /// <summary>
        /// Returns null when the database ID has no known name. Otherwise it wraps the name as a
        /// "Database" metadata entry.
        /// </summary>
        private static MetaDataString? getDatabaseMetaDataEntry(IMetaDataProvider aMetaDataProvider, Guid aDatabaseID)
        {
            var databaseNameOrNull = aMetaDataProvider.GetDatabaseNameByIDOrNull(aDatabaseID);

            if (databaseNameOrNull == null)
                return null;

            return new MetaDataString("Database", databaseNameOrNull);
        }

        /// <summary>
        /// The three columns take 10%, 60% and 30% of the usable page width, so together they fill
        /// the full width.
        /// </summary>
        private static Table createTable(PDFReport aPDFReport)
        {
            aPDFReport.NewParagraph(); // Tabelle erzwingen
            aPDFReport.CurrentParagraph.AddText("\n");

            var table = aPDFReport.mainSection.AddTable();
            var widthScore = 0.1 * aPDFReport.PageSizeWithoutMargins;
            var widthFileName = 0.6 * aPDFReport.PageSizeWithoutMargins;
            var widthDatabaseName = 0.3 * aPDFReport.PageSizeWithoutMargins;

            table.AddColumn(widthScore);
            table.AddColumn(widthFileName);
            table.AddColumn(widthDatabaseName);

            var headerRow = table.AddRow();
            // In MigraDoc, a heading-format row is repeated at the top of each page the table
            // continues onto.
            headerRow.HeadingFormat = true;

            headerRow.Cells[0].AddParagraph("Score");
            headerRow.Cells[1].AddParagraph("Caption");
            headerRow.Cells[2].AddParagraph("Database");

            headerRow.Borders = new Borders() { Bottom = new Border() { Color = Colors.Black, Style = BorderStyle.Single, Width = "0.1mm" } };

            // An empty row with a 3-point font leaves a thin gap between the header rule and the
            // first hit.
            var spaceRow = table.AddRow();
            spaceRow.Format.Font.Size = "3";

            return table;
        }

        /// <summary>
        /// Writes a boxed paragraph only when search info is enabled and a last search exists. When
        /// the detail description is null, string concatenation adds just the line break. The
        /// trailing NewParagraph makes later content start outside the box.
        /// </summary>
        public static void CreateInfoTextFromLastSearchInfo(ReportSettings aReportSettings, PDFReport aReport, SearchInformation aLastSearchInfo)
        {
            if (aReportSettings.VM.ShowSearchInfo.Value && aLastSearchInfo != null)
            {
                aReport.NewParagraphBox();
                aReport.CurrentParagraph.AddFormattedText("Search Method: " + ElvoTraDescriptionAttribute.GetDescriptionOrToString(aLastSearchInfo.SearchKind));
                aReport.CurrentParagraph.AddFormattedText("\n" + ElvoTraDescriptionAttribute.GetDetailDescriptionOrNull(aLastSearchInfo.SearchKind));
                aReport.CurrentParagraph.AddFormattedText("\n\nHQI Algorithm: " + ElvoTraDescriptionAttribute.GetDescriptionOrToString(aLastSearchInfo.HQIAlgorithm));

                aReport.NewParagraph();
                aReport.CurrentParagraph.AddFormattedText("\n\n");
            }
        }

        /// <summary>
        /// The header takes the configured caption and logo file. The footer shows today's date in
        /// the current culture's short date format and the configured user name.
        /// </summary>
        public static void CreateHeaderAndFooterFromSettings(ReportSettings aReportSettings, PDFReport aReport)
        {
            if (aReportSettings.VM.UseHeader.Value)
            {
                aReport.CreateHeader(aReportSettings.VM.Caption, aReportSettings.VM.LogoFileName.Value);
            }

            if (aReportSettings.VM.UseFooter.Value)
            {
                aReport.CreateFooter(DateTime.Now.ToShortDateString(), aReportSettings.VM.UserName.Value, true);
            }
        }
    }
}
