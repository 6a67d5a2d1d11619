/*
 * Binds a report configuration to its view model in both directions. The constructor first copies
 * config values into the VM. It then attaches handlers so that later VM edits are written back to
 * the config, and wires the commands for adding and deleting sample-property entries and choosing
 * a logo. Entry edits reach the config two ways: list changes through CollectionChanged and field
 * edits through each entry's OnChanged. Both rebuild the config list from the VM.
 */
using System.Linq;
using ElvoTra.TrueMatch.Contracts;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch
{
    public class ReportSettings
    {
        private readonly ReportSettingsConfig config;

        public ReportSettingsVM VM { get; } = new ReportSettingsVM();

        public ReportSettings(ReportSettingsConfig aConfig)
        {
            config = aConfig;
            if (config.SamplePropertyReportEntries != null)
            {
                // Entries whose KeyNames are null, empty or whitespace are removed from the config
                // itself before loading, so they never reach the VM.
                config.SamplePropertyReportEntries = config.SamplePropertyReportEntries.Where(x => !string.IsNullOrWhiteSpace(x.KeyNames)).ToList();
                VM.SamplePropertyReportEntries.Clear();
                config.SamplePropertyReportEntries.ForEach(x => VM.SamplePropertyReportEntries.Add(new SamplePropertyReportEntryVM(x.DisplayString, x.KeyNames, x.EmptyString)));
            }
            // These copies happen before the change handlers below are attached, so none of them
            // writes back into the config.
            VM.ShowUserSpectrum.ValueSilent = config.ShowUserSpectrum;
            VM.ShowDatabaseSpectrum.ValueSilent = config.ShowDatabaseSpectrum;
            VM.ShowMixPartSpectra.ValueSilent = config.ShowMixPartSpectra;
            VM.ShowHitList.ValueSilent = config.ShowHitList;
            VM.ShowSearchInfo.ValueSilent = config.ShowSearchInfo;
            VM.UseHeader.ValueSilent = config.UseHeader;
            VM.Caption = config.Caption;
            VM.LogoFileName.ValueSilent = config.LogoFileName;
            VM.UseFooter.ValueSilent = config.UseFooter;
            VM.PropertyDataReportKind.ValueSilent = config.PropertyDataReportKind;
            VM.AddSamplePropertyReportEntryCommand = new ActionCommand(() => addEntry());
            VM.DeleteEntryCommand = new ActionCommand<SamplePropertyReportEntryVM>(p => deleteEntry(p));
            VM.ChangeLogoFileNameCommand = new ActionCommand(() => changeLogoFileName());
            // The command is enabled only while a different logo file name is set.
            VM.UseElvoTraLogoCommand = new ActionCommand(() => useElvoTraLogo(), () => VM.LogoFileName.Value != "ElvoTraLogo.png");
            VM.ShowUserSpectrum.OnParameterChanged += () => config.ShowUserSpectrum = VM.ShowUserSpectrum.Value;
            VM.ShowDatabaseSpectrum.OnParameterChanged += () => config.ShowDatabaseSpectrum = VM.ShowDatabaseSpectrum.Value;
            VM.ShowMixPartSpectra.OnParameterChanged += () => config.ShowMixPartSpectra = VM.ShowMixPartSpectra.Value;
            VM.ShowHitList.OnParameterChanged += () => config.ShowHitList = VM.ShowHitList.Value;
            VM.ShowSearchInfo.OnParameterChanged += () => config.ShowSearchInfo = VM.ShowSearchInfo.Value;
            VM.UseHeader.OnParameterChanged += () => config.UseHeader = VM.UseHeader.Value;
            VM.OnCaptionChange += () => config.Caption = VM.Caption;
            VM.LogoFileName.OnParameterChanged += () => config.LogoFileName = VM.LogoFileName.Value;
            VM.UseFooter.OnParameterChanged += () => config.UseFooter = VM.UseFooter.Value;
            VM.PropertyDataReportKind.OnParameterChanged += () => config.PropertyDataReportKind = VM.PropertyDataReportKind.Value;
            // This handler is attached before the defaults are added, so each default Add below
            // also rewrites the config list.
            VM.SamplePropertyReportEntries.CollectionChanged += (s, e) => updateEntriesInConfig();
            // When the config held no usable entries, four defaults are created: one blank entry
            // and three with display names. The chemical-name entry has a key string listing three
            // names and a fallback text.
            if (!VM.SamplePropertyReportEntries.Any())
            {
                VM.SamplePropertyReportEntries.Add(new SamplePropertyReportEntryVM());
                VM.SamplePropertyReportEntries.Add(new SamplePropertyReportEntryVM("Database Name", "Database"));
                VM.SamplePropertyReportEntries.Add(new SamplePropertyReportEntryVM("Chemical Name", "Chemical_Name_1;Chemical_Name_2;Trade_Name", "<Not Found>"));
                VM.SamplePropertyReportEntries.Add(new SamplePropertyReportEntryVM("Location of Sample", "Locality"));
            }
            registerEntryChanges();
        }

        private void registerEntryChanges()
        {
            // Removing first makes the call repeatable. Removing a handler that isn't attached
            // does nothing, so each entry ends up with exactly one subscription, however often
            // this runs.
            VM.SamplePropertyReportEntries.ForEach(x => x.OnChanged -= entry_OnChanged);
            VM.SamplePropertyReportEntries.ForEach(x => x.OnChanged += entry_OnChanged);
        }

        /// <summary>
        /// This is a named method rather than a lambda, so the -= in registerEntryChanges and
        /// deleteEntry detaches the same delegate that was attached.
        /// </summary>
        private void entry_OnChanged() => updateEntriesInConfig();

        /// <summary>
        /// Replaces the config list with a fresh copy of all VM entries, turning null strings into
        /// empty ones.
        /// </summary>
        private void updateEntriesInConfig() => config.SamplePropertyReportEntries = VM.SamplePropertyReportEntries.Select(x => new SamplePropertyReportEntryConfig { DisplayString = x.DisplayString.Value ?? "", KeyNames = x.KeyNames.Value ?? "", EmptyString = x.EmptyString.Value ?? "" }).ToList();

        private void changeLogoFileName()
        {
            var lthumbnailFile = OpenFileDialog.ShowAndGetFileNameOrNull("Select a Logo File Name", FileFilters.Images_DotNetSupported, null);
            // A cancelled dialog returns null and leaves the logo unchanged.
            if (lthumbnailFile == null) return;
            VM.LogoFileName.Value = lthumbnailFile;
        }

        private void useElvoTraLogo()
        {
            var lThumbnailFile = "ElvoTraLogo.png";
            if (DialogHelper.ShowYesNo("Really use the ElvoTra Logo ?", "ElvoTra Question", ElvoTraDialogIcon.Question, ElvoTraDialogResult.Yes).IsNoOrCancel()) return;
            VM.LogoFileName.Value = lThumbnailFile;
        }

        private void addEntry()
        {
            VM.SamplePropertyReportEntries.Add(new SamplePropertyReportEntryVM());
            registerEntryChanges();
        }

        private void deleteEntry(SamplePropertyReportEntryVM aEntryToDelete)
        {
            // Removal triggers CollectionChanged, which rewrites the config without this entry.
            // The entry's handler is detached afterwards.
            if (DialogHelper.ShowOKCancel("Really delete this Meta Key ?", "ElvoTra Question", ElvoTraDialogIcon.Question, ElvoTraDialogResult.OK).IsNoOrCancel()) return;
            VM.SamplePropertyReportEntries.Remove(aEntryToDelete);
            aEntryToDelete.OnChanged -= entry_OnChanged;
        }
    }
}
