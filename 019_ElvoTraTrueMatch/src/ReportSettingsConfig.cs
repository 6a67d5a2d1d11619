/*
 * Holds the report options as plain public fields marked with ElvoTraSave attributes. Each
 * attribute carries its own identifier, and most also carry a FirstVersion value beside the class
 * Version. The field initializers give the values a new instance starts with, and ReportSettings
 * copies them into its view model.
 */
using System.Collections.Generic;
using ElvoTra.Base.Persistence;

namespace ElvoTra.TrueMatch
{
    [ElvoTraSave("A24BC8A5-B401-4A7A-9784-8EBE5FB155B7", Version = 7)]
    public class ReportSettingsConfig
    {
        [ElvoTraSave("5760D403-05FD-4264-832C-08B0BC6687EE", FirstVersion = 4)]
        public bool ShowUserSpectrum = true;

        [ElvoTraSave("8F2FA144-C9A9-444B-AD06-7A76CB1CCE65", FirstVersion = 4)]
        public bool ShowDatabaseSpectrum = true;

        [ElvoTraSave("A5841738-EC9B-4F90-BFBF-07ADD9958ED8", FirstVersion = 4)]
        public bool ShowMixPartSpectra = true;

        /// <summary>
        /// This field has no initializer, so the hit list is off by default while the other Show
        /// flags start on.
        /// </summary>
        [ElvoTraSave("A3897E44-FCC0-4124-A8D1-6865ACF14783", FirstVersion = 6)]
        public bool ShowHitList;

        [ElvoTraSave("0F39EDB8-BE92-4AE6-94DD-AC698F4DF7D6", FirstVersion = 7)]
        public bool ShowSearchInfo = true;

        [ElvoTraSave("978323A9-6A56-46B0-8687-B701311DDBE6")]
        public bool UseHeader = true;

        [ElvoTraSave("426EDF15-92E3-4B0B-92D3-742FA17503DF")]
        public string Caption = "ElvoTra Database Report";

        [ElvoTraSave("91A4CD11-3DE9-4A4C-9414-12551341BDAD", FirstVersion = 3)]
        public string LogoFileName = "ElvoTraLogo.png";

        [ElvoTraSave("FBE334E5-70E8-40CA-B82C-8876DF5BDCB1")]
        public bool UseFooter = true;

        /// <summary>
        /// Starts as null. ReportSettings treats null as having no entries and fills in its
        /// defaults.
        /// </summary>
        [ElvoTraSave("CC862793-6A5E-4BDA-B153-E36E52A89D23")]
        public List<SamplePropertyReportEntryConfig> SamplePropertyReportEntries;

        [ElvoTraSave("14E393F1-CE5B-4957-BFD0-41ABF87B9356", FirstVersion = 2)]
        public PropertyDataKind PropertyDataReportKind = PropertyDataKind.All;
    }
}
