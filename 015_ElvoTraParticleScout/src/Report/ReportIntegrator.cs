/*
 * Connects the loaded particles and the selected configuration script to the report view model.
 * SetData, configuration changes, scale factor changes and spectrum preprocessing changes all call
 * Trigger on calculateTriggerHelper, which was given updateAnalysis to run. updateAnalysis strips
 * '#' comment lines from the script and parses it as XML. On a background task, calculateAsync
 * builds results for each Data element and one view model for each of its display elements.
 * createVMRecursive then groups those view models into rows by their SideBySide flag. Script
 * errors go to VM.ErrorString and are copied to the selected configuration entry's settings error
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.Formula;
using ElvoTra.ParticleScout.Report.CategoryCounter;
using static ElvoTra.ParticleScout.Report.CategoryCounter.ResultsHelper;
using static ElvoTra.ParticleScout.Report.CategoryCounter.ResultSorter;
using ElvoTra.ParticleScout.Report.XmlClasses;

namespace ElvoTra.ParticleScout.Report
{
    public class ReportIntegrator
    {
        /// <summary>
        /// Built with updateAnalysis as its work; every recalculation request goes through its
        /// Trigger, and CleanUp stops it.
        /// </summary>
        private readonly MultipleTriggerExecuteLast calculateTriggerHelper;

        /// <summary>
        /// May be null; it is only passed on to the map calculation.
        /// </summary>
        private RgbImageWithCoordinates imageOrNull;
        /// <summary>
        /// Starts empty, so the spectrum preprocessing handler does nothing until SetData has
        /// supplied particles.
        /// </summary>
        private List<Particle> particles = new List<Particle>();

        /// <summary>
        /// Set by SetData so that the first run after new data skips the one-second delay in
        /// updateAnalysis; later runs wait it out.
        /// </summary>
        private bool firstCalculation;

        public ReportIntegrator(Configuration aConfiguration)
        {
            ConfigurationEditor = new ConfigurationEditor(aConfiguration);
            ConfigurationEditor.OnChanged += () => configurationEditor_OnChanged();

            calculateTriggerHelper = new MultipleTriggerExecuteLast(updateAnalysis, false);
            VM = new ReportVM(ConfigurationEditor.VM);

            VM.ConfigurationEditorVM.SelectedConfigurationEntryVM.UpdateVMFromEntry(ConfigurationEditor.SelectedConfigurationEntry);
            // The command is disabled while VM.Updating is true; updateAnalysis calls
            // InvalidateRequerySuggested each time it changes that flag, so WPF re-checks this
            // condition.
            VM.ReportItemsVM.ExportBitmapCommand = new ActionCommand<FrameworkElement>(aElementToExport => exportBitmap(aElementToExport), _ => !VM.Updating);

            // The scale factor is passed into Map.CalculateAndGetVM, so a change requires a full
            // recalculation.
            VM.ReportItemsVM.ScaleFactor.OnParameterChanged += () => calculateTriggerHelper.Trigger();

            SpectrumPreProcessingForDisplay.OnChanged += () =>
            {
                if (!particles.Any())
                    return;

                calculateTriggerHelper.Trigger();
            };
        }

        private void configurationEditor_OnChanged()
        {
            calculateTriggerHelper.Trigger();
        }

        public ReportVM VM { get; }

        public ConfigurationEditor ConfigurationEditor { get; }


        /// <summary>
        /// The filter variables come from the first particle only; FirstOrNull hands null to the
        /// creator when the list is empty. The list is kept by reference, so CleanUp's Clear also
        /// empties the caller's list object.
        /// </summary>
        public void SetData(List<Particle> aParticles, RgbImageWithCoordinates aImageOrNull)
        {
            var variables = FilterVariableCreator.Create(aParticles.FirstOrNull());
            ConfigurationEditor.SetPossibleFilterVariables(variables);

            imageOrNull = aImageOrNull;
            particles = aParticles;

            firstCalculation = true;
            calculateTriggerHelper.Trigger();
        }

        /// <summary>
        /// Stops any pending or running calculation behind a progress display, then drops the
        /// particles and the shown items and closes the user popup.
        /// </summary>
        public void CleanUp()
        {
            ProgressHelper.ShowCatchOCE("Stopping ...",
                _ => calculateTriggerHelper.Stop());

            particles.Clear();
            VM.ReportItemsVM.Items = new List<List<ReportItemVM>>();
            VM.ConfigurationEditorVM.IsUserPopupOpen = false;
        }

        private async Task updateAnalysis(CancellationToken ct)
        {
            if (!firstCalculation)//analysis repeation after clicking on something return after a second to ensure no new clicks can happen in the meantime
                await Task.Delay(1000, ct);//analysis repeation after clicking on something return after a second to ensure no new clicks can happen in the meantime
            firstCalculation = false;

            // The finally block resets both Updating flags and copies the error text on every
            // return path, including the early returns for an empty script and parse errors.
            try
            {
                VM.Updating = true;
                CommandManager.InvalidateRequerySuggested();
                VM.ConfigurationEditorVM.SelectedConfigurationEntryVM.Updating = true;

                var scriptText = ConfigurationEditor.Configuration.SelectedEntry.ScriptText;
                // Comments are stripped before the emptiness check, so a script made only of '#'
                // lines counts as no script.
                scriptText = removeCommentLines(scriptText);

                if (string.IsNullOrWhiteSpace(scriptText))
                {
                    VM.ErrorString = "No script defined. Please edit the configuration.";
                    VM.ReportItemsVM.Items = new List<List<ReportItemVM>>();
                    return;
                }

                try
                {
                    var xmlRoot = XmlRoot.FromElvoTraXml(scriptText);
                    // When AllDataElements is null, null == 0 is false, so this branch is not
                    // taken.
                    if (xmlRoot.AllDataElements?.Count == 0)
                    {
                        VM.ErrorString = "At least one <Data> Tag must be defined.";
                        VM.ReportItemsVM.Items = new List<List<ReportItemVM>>();
                        return;
                    }

                    var calculatedItems = await calculateAsync(xmlRoot, ct);
                    // A null result means the calculation was cancelled inside calculateAsync; the
                    // previously shown items stay in place.
                    if (calculatedItems == null)
                    {
                        VM.ErrorString = null;
                        return;
                    }
                    VM.ReportItemsVM.Items = calculatedItems;
                    VM.ErrorString = null;
                    // The style is applied only after a successful calculation, so a failed parse
                    // keeps the previous styling.
                    updateStyle(xmlRoot.XmlStyle);
                    return;
                }
                catch (ElvoTraParseException e)
                {
                    VM.ErrorString = "Error in Script: " + e.Message;
                    return;
                }
                catch (SortCategoryNotFoundException e)
                {
                    VM.ErrorString = "Error in Script: " + e.Message;
                    return;
                }
                catch (NameToRemoveNotFoundException e)
                {
                    VM.ErrorString = "Error in Script: HideCategory Name not found: " + e.Message;
                    return;
                }
                catch (OperationCanceledException)
                {
                    VM.ErrorString = null;
                    return;
                }
            }
            finally
            {
                VM.ConfigurationEditorVM.SelectedConfigurationEntryVM.SettingsErrorText = VM.ErrorString;
                VM.ConfigurationEditorVM.SelectedConfigurationEntryVM.Updating = false;

                VM.Updating = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Copies the parsed script style onto the report items view model. Colour strings go
        /// through ColorHelper.FromStringOrNull, so the colour properties can become null. The
        /// border thickness uses Thickness(0) as its fallback.
        /// </summary>
        private void updateStyle(XmlStyle aStyle)
        {
            VM.ReportItemsVM.ShowCaptions = aStyle.ShowCaptions;
            VM.ReportItemsVM.ScaleFactor.Value = aStyle.ScaleFactor;
            VM.ReportItemsVM.CaptionBackground = ColorHelper.FromStringOrNull(aStyle.CaptionBackgroundOrNull);
            VM.ReportItemsVM.CaptionFontSize = aStyle.CaptionFontSize;
            VM.ReportItemsVM.CaptionPlacementIsTop = aStyle.CaptionPlacement == XmlTopOrBottom.Top;
            VM.ReportItemsVM.CaptionBorderThickness = aStyle.CaptionBorderThickness.ConvertStringToThicknessOrDefault(new Thickness(0));
            VM.ReportItemsVM.CaptionBorderColor = ColorHelper.FromStringOrNull(aStyle.CaptionBorderColorOrNull);
            VM.ReportItemsVM.ElementBackground = ColorHelper.FromStringOrNull(aStyle.ElementBackgroundOrNull);

            VM.ReportItemsVM.CanvasBackground = ColorHelper.FromStringOrNull(aStyle.CanvasBackgroundOrNull);
        }

        /// <summary>
        /// Drops every line whose trimmed text starts with '#' and joins the rest with CRLF. For
        /// example, "&lt;A&gt;", "  # note", "&lt;/A&gt;" becomes "&lt;A&gt;\r\n&lt;/A&gt;". A '#'
        /// that follows other text on the same line is kept.
        /// </summary>
        private static string removeCommentLines(string aScriptText)
        {
            aScriptText = StringHelper.StringListToString(StringHelper
                    .SplitNewLine(aScriptText)
                    .Where(x => !x.Trim().StartsWith("#"))
                    .ToArray()
                , "\r\n");
            return aScriptText;
        }

        /// <summary>
        /// Pairs each calculated view model with the display element it came from, so
        /// createVMRecursive can read SideBySide and CaptionOrNull.
        /// </summary>
        private class VMWithXmlElement
        {
            public VMWithXmlElement(XmlDisplayBase aXmlDisplayElement, object aVM)
            {
                XmlDisplayElement = aXmlDisplayElement;
                VM = aVM;
            }

            public XmlDisplayBase XmlDisplayElement { get; }

            public object VM { get; }
        }

        /// <summary>
        /// Runs on the thread pool and reads the particles and imageOrNull fields from there.
        /// Results are computed once per Data element and shared by all of its display elements.
        /// The output keeps the script order. Returns null when cancelled.
        /// </summary>
        private Task<List<List<ReportItemVM>>> calculateAsync(XmlRoot aList, CancellationToken ct)
        {
            return Task.Run(() =>
            {
                try
                {
                    var allElements = aList
                        .AllDataElements
                        .SelectMany(
                            aXmlDataElement =>
                            {
                                var results = CategoryCounterParticles.CreateResults(particles, aXmlDataElement, ct);

                                return aXmlDataElement
                                    .DisplayElements
                                    .Select(aXmlDisplayElement =>
                                    {
                                        var vm = calculateAndGetVMForSetting(aXmlDisplayElement, results, imageOrNull, ct);
                                        return new VMWithXmlElement(aXmlDisplayElement, vm);
                                    })
                                    .ToList();
                            }
                        )
                        .ToList();

                    return createVMRecursive(allElements);
                }
                catch (OperationCanceledException)
                {
                    return null;
                }
            });
        }

        /// <summary>
        /// Dispatches on the concrete display type. Only Map also gets the current scale factor,
        /// and only Map and Thumbnail get the cancellation token. Any other type throws.
        /// </summary>
        private object calculateAndGetVMForSetting(XmlDisplayBase aDisplayElement, Results aResults, RgbImageWithCoordinates aImageOrNull, CancellationToken ct)
        {
            if (aDisplayElement is XmlTable table)
                return Table.CalculateAndGetVM(table, aResults);
            if (aDisplayElement is XmlMap map)
                return Map.CalculateAndGetVM(aImageOrNull, map, aResults, VM.ReportItemsVM.ScaleFactor.Value, ct);
            if (aDisplayElement is XmlBars bars)
                return Bars.CalculateAndGetVM(bars, aResults);
            if (aDisplayElement is XmlPie pie)
                return Pie.CalculateAndGetVM(pie, aResults);
            if (aDisplayElement is XmlThumbnail thumbnail)
                return ThumbnailWithSpectrum.CalculateAndGetVM(thumbnail, aResults, ct);
            throw new Exception("Type not yet implemented");
        }

        /// <summary>
        /// Single pass: an element without SideBySide closes the current row and starts a new one.
        /// For example, A(false), B(true), C(true), D(false) gives [[A,B,C],[D]]. The first
        /// element's flag has no effect because the row is still empty.
        /// </summary>
        private List<List<ReportItemVM>> createVMRecursive(List<VMWithXmlElement> aAllElements)
        {
            var targetList = new List<List<ReportItemVM>>();
            var currentSamePlace = new List<ReportItemVM>();

            for (var i = 0; i < aAllElements.Count; i++)
            {
                var xmlWithVM = aAllElements[i];
                var xmlDisplayElement = xmlWithVM.XmlDisplayElement;

                if (currentSamePlace.Count != 0 && !xmlDisplayElement.SideBySide)
                {
                    targetList.Add(currentSamePlace);
                    currentSamePlace = new List<ReportItemVM>();
                }

                // The caption may be null when the script gives none.
                var reportItemVM = new ReportItemVM { ItemVM = xmlWithVM.VM, Caption = xmlDisplayElement.CaptionOrNull };
                currentSamePlace.Add(reportItemVM);
            }

            if (currentSamePlace.Count > 0)
            {
                targetList.Add(currentSamePlace);
            }

            return targetList;
        }

        /// <summary>
        /// Every item is switched into export mode before rendering and switched back in finally,
        /// even if rendering or the clipboard call throws. Nothing happens while Items is null.
        /// </summary>
        private void exportBitmap(FrameworkElement aElementToExport)
        {
            if (VM.ReportItemsVM.Items == null)
                return;
            try
            {
                VM.ReportItemsVM.Items.ForEach(x => x.ForEach(y => y.ExportMode = true));
                Clipboard.SetImage((BitmapSource)BitmapHelper.RenderUiToBitmapSource(aElementToExport));
            }
            finally
            {
                VM.ReportItemsVM.Items.ForEach(x => x.ForEach(y => y.ExportMode = false));
            }
        }
    }
}
