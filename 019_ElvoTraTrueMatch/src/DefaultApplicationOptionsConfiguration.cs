/*
 * Holds the application's default option values and persists them as XML at the TrueMatch user
 * settings path. LoadFromFileOrCreate reads that file through the persistence loader or returns a
 * new instance, and SaveToFile writes the current object back to the same path. Each persisted
 * field carries its own ElvoTraSave GUID and a FirstVersion no higher than the class Version of
 * 20, and field initializers supply every value a new instance starts with.
 */
using ElvoTra.Base.Persistence;
using ElvoTra.Base.UI.GraphViewer;
using ElvoTra.Base.Persistence.SpectrumImporter;
using System;

namespace ElvoTra.TrueMatch
{
    [ElvoTraSave("2B678B0B-A8A1-473E-99FA-CFD5527DD23F", Version = 20)]
    public class DefaultApplicationOptionsConfiguration
    {
        /// <summary>
        /// Read once, when the class is first used; load and save both use this path, so they
        /// always target the same file.
        /// </summary>
        static readonly string configFileName = ElvoTraDirectories.Instance.TrueMatch.UserSettingsFile;

        public DefaultApplicationOptionsConfiguration()
        {

        }

        public static DefaultApplicationOptionsConfiguration LoadFromFileOrCreate()
        {
            // Hands the whole job to the generic persistence loader, typed to this class.
            return PersistenceXMLLoader.LoadConfigFromXmlFileOrCreateShowException<DefaultApplicationOptionsConfiguration>(configFileName);
        }

        public void SaveToFile()
        {
            // Writes every attributed field of this instance, not just the one a caller changed.
            PersistenceXMLSaver.SaveConfigToXMLFileShowException(configFileName, this);
        }

        [ElvoTraSave("B340B946-8880-42D5-A475-A6E0A9D10727", FirstVersion = 17)]
        public SearchOptionsConfiguration SearchOptions = new SearchOptionsConfiguration();

        [ElvoTraSave("3CD64684-B424-4825-B86B-893E88663F1E", FirstVersion = 4)]
        public double AddRegionStart = 100.0;

        [ElvoTraSave("77BDA478-F359-4144-A746-7BE601672E50", FirstVersion = 4)]
        public double AddRegionStop = 4000.0;

        [ElvoTraSave("06E95686-3738-44B5-A35A-094E2262080F")]
        public Guid LastSelectedDatabaseID = Guid.Empty;

        [ElvoTraSave("A99BA13B-4671-4738-B84B-EBF040F75319", FirstVersion = 2)]
        public ExportGraphOptions ExportGraphOptions = new ExportGraphOptions();

        [ElvoTraSave("966E6D65-A61A-480B-ABB9-791B46D8CDEA", FirstVersion = 6)]
        public ReportSettingsConfig ReportSettings = new ReportSettingsConfig();

        [ElvoTraSave("07774B18-C0D7-41D9-83C5-9C1A29508983", FirstVersion = 7)]
        public EditSamplePropertiesConfig SamplePropertyConfig = new EditSamplePropertiesConfig();

        /// <summary>
        /// Each PropertyDisplayConfiguration field gets its own instance, so editing one display
        /// setup leaves the others unchanged.
        /// </summary>
        [ElvoTraSave("522FD98E-656D-4F1B-8579-020AB58A2D01", FirstVersion = 19)]
        public PropertyDisplayConfiguration DatabasePropertyDisplayConfig = new PropertyDisplayConfiguration();

        [ElvoTraSave("02D095F0-C6E1-46E9-A102-B22C9A37EE88", FirstVersion = 19)]
        public PropertyDisplayConfiguration SearchSpectrumPropertyDisplayConfig = new PropertyDisplayConfiguration();

        [ElvoTraSave("D4EDD365-148C-45C4-99B7-20A69234D849", FirstVersion = 18)]
        public PropertyDisplayConfiguration WebSearchConfig = new PropertyDisplayConfiguration();

        [ElvoTraSave("795A13B8-48FB-42DC-B899-D0097F5B6250", FirstVersion = 14)]
        public bool ShowSearchSpectrumProperties = false;

        /// <summary>
        /// FirstVersion 20 equals the class Version, making this the most recently added field.
        /// </summary>
        [ElvoTraSave("D4FC1375-65A7-4548-B273-A66A5089EE7E", FirstVersion = 20)]
        public SpectrumImportOptionsConfig ImportOptions = new SpectrumImportOptionsConfig();
    }
}
