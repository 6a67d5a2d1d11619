/*
 * Turns one spectrum's metadata into display rows, each made of a key label, a value and an
 * optional web search view model. Setting MetaData, setting SpectrumOrNull or closing the user
 * popup calls UpdateMetaDataVMList, which rebuilds the rows from scratch. The caption row comes
 * first, then one row per metadata match for each display configuration line in line order, then,
 * when allowed, every other metadata entry. Two PropertyDisplayVM configurations mirror the
 * configuration objects passed in, and their OnChange handlers write edits back to those objects.
 * A configuration that fails to parse shows a warning and yields null settings instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.TrueMatch.Contracts;


namespace ElvoTra.TrueMatch
{
    public class MetaDataDisplayVM : VMBase
    {
        /// <summary>
        /// Starts empty, so bindings see an empty list before the first rebuild.
        /// </summary>
        List<SamplePropertyDisplayVM> metaDataVMList = new List<SamplePropertyDisplayVM>();
        private List<MetaDataString> metaData;
        private EquidistantRamanSpectrum spectrumOrNull;
        private bool userPopupOpen = false;

        public MetaDataDisplayVM(string aCaption, PropertyDisplayConfiguration aConfig, PropertyDisplayConfiguration aWebSearchConfig)
        {
            Caption = aCaption;

            // The command can run only while some handler is subscribed to OnListAllProperties.
            ListAllPropertyKeysCommand = new ActionCommand(() => OnListAllProperties?.Invoke(), () => OnListAllProperties != null);

            Configuration = new PropertyDisplayVM();
            Configuration.ConfigString = aConfig.ConfigString;
            Configuration.DisplayKind.Value = aConfig.DisplayKind;
            // Copies every edit back into the caller's aConfig object, so that object keeps the
            // current string and display kind.
            Configuration.OnChange += () =>
            {
                aConfig.ConfigString = Configuration.ConfigString;
                aConfig.DisplayKind = Configuration.DisplayKind.Value;
            };

            WebSearchConfiguration = new PropertyDisplayVM();
            WebSearchConfiguration.ConfigString = aWebSearchConfig.ConfigString;
            WebSearchConfiguration.DisplayKind.Value = aWebSearchConfig.DisplayKind;
            WebSearchConfiguration.OnChange += () =>
            {
                aWebSearchConfig.ConfigString = WebSearchConfiguration.ConfigString;
                aWebSearchConfig.DisplayKind = WebSearchConfiguration.DisplayKind.Value;
            };

            // Each line has a search name, a semicolon and a URL template containing $VALUE$, in
            // the same two-part format the parser below requires.
            WebSearchConfiguration.DefaultConfigString =
                "Google        ; https://www.google.com/search?q=$VALUE$" + '\n' +
                "Sigma Aldrich ; http://www.sigmaaldrich.com/catalog/search?interface=All&term=$VALUE$&N=0&focus=product" + '\n' +
                "PubChem       ; https://www.ncbi.nlm.nih.gov/pcsubstance?term=\"$VALUE$\"";
        }

        public string Caption { get; private set; }
        public PropertyDisplayVM Configuration { get; private set; }
        public PropertyDisplayVM WebSearchConfiguration { get; private set; }

        public List<SamplePropertyDisplayVM> MetaDataVMList
        {
            get { return metaDataVMList; }
            set
            {
                if (metaDataVMList != value)
                {
                    metaDataVMList = value;
                    PropChanged(nameof(MetaDataVMList));
                }
            }
        }

        public List<MetaDataString> MetaData
        {
            get { return metaData; }
            set
            {
                if (metaData != value)
                {
                    metaData = value;
                    PropChanged(nameof(MetaData));
                    // The setter compares references, so changing the same list in place triggers
                    // no rebuild; assign a new list to refresh the rows.
                    UpdateMetaDataVMList();
                }
            }
        }

        public EquidistantRamanSpectrum SpectrumOrNull
        {
            get { return spectrumOrNull; }
            set
            {
                if (spectrumOrNull != value)
                {
                    spectrumOrNull = value;
                    PropChanged(nameof(SpectrumOrNull));
                    UpdateMetaDataVMList();
                }
            }
        }

        public bool UserPopupOpen
        {
            get { return userPopupOpen; }
            set
            {
                if (userPopupOpen != value)
                {
                    userPopupOpen = value;
                    PropChanged(nameof(UserPopupOpen));

                    // Rows are rebuilt when the popup goes from open to closed, not when it opens.
                    if (!userPopupOpen)
                        UpdateMetaDataVMList();
                }
            }
        }

        public void UpdateMetaDataVMList()
        {
            var displayType = Configuration.DisplayKind.Value;

            // With no spectrum or with display kind None, the result is an empty list and not even
            // the caption row is shown.
            if (SpectrumOrNull == null || displayType == PropertyDataKind.None)
            {
                MetaDataVMList = new List<SamplePropertyDisplayVM>();
                return;
            }

            var metaDataDisplayVMList = new List<SamplePropertyDisplayVM>();

            // This is null if the web search configuration failed to parse, and it is passed on as
            // null to every CreateVMOrNull call below.
            var webSearchSettings = getWebSearchSettingsFromConfigOrNullShowWarning();
            var webSearchVMCaption = WebSearchVM.CreateVMOrNull(webSearchSettings, SpectrumOrNull.Caption);
            var captionVM = new SamplePropertyDisplayVM("Caption", null, SpectrumOrNull.Caption, webSearchVMCaption);
            metaDataDisplayVMList.Add(captionVM);

            // Without metadata, only the caption row is shown.
            if (MetaData != null)
            {
                // This is null after a parse error; then no configured rows are built, and
                // remaining rows appear only when the display kind is All.
                var settingsList = getDisplaySettingsFromConfigOrNullShowWarning();

                var displayVMList = createVMListFromDisplaySettings(webSearchSettings, settingsList);
                metaDataDisplayVMList.AddRange(displayVMList);

                var remainingVMList = createRemainingVMList(displayType, webSearchSettings, settingsList);
                metaDataDisplayVMList.AddRange(remainingVMList);
            }

            MetaDataVMList = metaDataDisplayVMList;
        }

        private List<WebSearchSetting> getWebSearchSettingsFromConfigOrNullShowWarning()
        {
            List<WebSearchSetting> webSearchSettings = null;

            try
            {
                var settingsStringList = WebSearchConfiguration.ParseConfigString();
                // A single line with fewer than two parts rejects the whole configuration: the
                // warning is shown and null is returned.
                if (settingsStringList.Any(x => x.Length < 2))
                    throw new Exception("Wrong format. Lines must have the following format:\nSearchName ; SearchURL");

                // Only the first line is marked as the default; for example, with two lines the
                // first has IsDefault true and the second false.
                webSearchSettings = settingsStringList.Select((x, i) => new WebSearchSetting(x[0], x[1], i == 0)).ToList();

                // An empty but valid configuration falls back to a single built-in search entry,
                // which is marked as the default.
                if (webSearchSettings.Count == 0)
                    webSearchSettings.Add(new WebSearchSetting("Google", "https://www.google.com/search?q=$VALUE$", true));
            }
            catch (Exception ex)
            {
                // webSearchSettings is still null whenever an exception reaches this point,
                // because the assignment above does not complete if parsing or building fails.
                DialogHelper.ShowWarning("Error parsing Web Search Settings:\n\n" + ex.Message, "ElvoTra Warning", null);
            }

            return webSearchSettings;
        }

        private List<string[]> getDisplaySettingsFromConfigOrNullShowWarning()
        {
            List<string[]> settingsList = null;

            try
            {
                settingsList = Configuration.ParseConfigString();
            }
            catch (Exception ex)
            {
                DialogHelper.ShowWarning("Error parsing Property Display Settings:\n\n" + ex.Message, "ElvoTra Warning", null);
            }

            return settingsList;
        }

        private List<SamplePropertyDisplayVM> createRemainingVMList(PropertyDataKind aSamplePropertyDisplayKind, List<WebSearchSetting> aWebSearchSettings, List<string[]> aDisplaySettingsList)
        {
            var metaDataDisplayVMList = new List<SamplePropertyDisplayVM>();

            // Example: display kind Configured with three parsed lines skips the remaining rows;
            // zero parsed lines shows them whatever the kind; a null list gives null == 0, which
            // is false, so only All shows them.
            var showRemainingMetaData = aSamplePropertyDisplayKind == PropertyDataKind.All || aDisplaySettingsList?.Count == 0;
            if (showRemainingMetaData)
            {
                if (MetaData != null)
                {
                    foreach (var aMetaData in MetaData)
                    {
                        // The duplicate check runs against the list being built here and against
                        // the keys of the display settings, so entries already shown from the
                        // display settings are not listed a second time.
                        var existsAlready = metaDataDisplayVMList.Any(x => x.OriginalKey.EqualsIgnoreCase(aMetaData.Key.Trim()))
                            || (aDisplaySettingsList != null && aDisplaySettingsList.Any(x => x[0].EqualsIgnoreCase(aMetaData.Key.Trim())));

                        if (!existsAlready)
                        {
                            var keyString = aMetaData.Key;
                            // The raw key is used both as the original key and as the label; the
                            // first entry for a key wins, and later entries whose keys differ only
                            // in case or surrounding whitespace are skipped.
                            var valueString = keyString;

                            var metaDataDisplayVM = new SamplePropertyDisplayVM(keyString, valueString, aMetaData.Value, WebSearchVM.CreateVMOrNull(aWebSearchSettings, aMetaData.Value));
                            metaDataDisplayVMList.Add(metaDataDisplayVM);
                        }
                    }
                }
            }
            return metaDataDisplayVMList;
        }

        private List<SamplePropertyDisplayVM> createVMListFromDisplaySettings(List<WebSearchSetting> aWebSearchSettings, List<string[]> aConfigStringListOrNull)
        {
            var metaDataDisplayVMList = new List<SamplePropertyDisplayVM>();

            if (aConfigStringListOrNull != null)
            {
                foreach (var configStringArray in aConfigStringListOrNull)
                {
                    var aOriginalKey = configStringArray[0];
                    var valueString = aOriginalKey;

                    // Example: "Formula ; Sum formula" gives the label "Sum formula"; "Formula" or
                    // "Formula ;  " keeps "Formula"; "Formula ; _" gives an empty label, so the
                    // row shows only its value.
                    if (configStringArray.Length > 1 && !string.IsNullOrWhiteSpace(configStringArray[1]))
                        valueString = configStringArray[1];

                    if (configStringArray.Length > 1 && configStringArray[1] == "_")
                        valueString = "";

                    // MetaData is non-null here because the only caller checks it first; every
                    // entry whose trimmed key matches gets its own row, in metadata order, so
                    // repeated keys produce several rows.
                    var matchingMetaDataList = MetaData.Where(x => x.Key.Trim().EqualsIgnoreCase(aOriginalKey)).ToList();

                    foreach (var aMetaData in matchingMetaDataList)
                    {
                        var metaDataDisplayVM = new SamplePropertyDisplayVM(aOriginalKey, valueString, aMetaData.Value, WebSearchVM.CreateVMOrNull(aWebSearchSettings, aMetaData.Value));
                        metaDataDisplayVMList.Add(metaDataDisplayVM);
                    }
                }
            }

            return metaDataDisplayVMList;
        }

        public ActionCommand ListAllPropertyKeysCommand { get; }
        public event Action OnListAllProperties;
    }

    /// <summary>
    /// An immutable entry holding one search name, its URL template and whether it is the default
    /// entry.
    /// </summary>
    public class WebSearchSetting
    {
        public WebSearchSetting(string aCaption, string aURLToParse, bool aIsDefault)
        {
            Caption = aCaption;
            URLToParse = aURLToParse;
            IsDefault = aIsDefault;
        }

        public string Caption { get; }
        public string URLToParse { get; }
        public bool IsDefault { get; }
    }

    public class SamplePropertyDisplayVM : VMBase
    {
        public SamplePropertyDisplayVM(string aOriginalKey, string aKeyString, string aValueString, WebSearchVM aWebSearchVM)
        {
            OriginalKey = aOriginalKey;
            KeyString = aKeyString;
            ValueString = aValueString;
            WebSearchVM = aWebSearchVM;
        }

        public string OriginalKey { get; }
        public string KeyString { get; }
        public string ValueString { get; }

        public string KeyValueString
        {
            get
            {
                // Example: key "Mass" with value "5" gives "Mass: 5", while an empty or whitespace
                // key gives just "5".
                if (string.IsNullOrWhiteSpace(KeyString))
                    return ValueString;
                else
                    return KeyString + ": " + ValueString;
            }
        }

        public WebSearchVM WebSearchVM { get; }
    }
}
