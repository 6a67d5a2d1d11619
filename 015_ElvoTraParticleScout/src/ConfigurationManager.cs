/*
 * Holds the ParticleScout settings tree that is persisted as XML. The root class groups one
 * configuration object per work area, and each persisted class and field carries an attribute with
 * a fixed GUID, plus an optional FirstVersion. ConfigurationManager reads the whole tree from one
 * file path when it is constructed. It writes the same tree back to that path when
 * SaveConfiguration is called.
 */
using ElvoTra.Base.Persistence;

namespace ElvoTra.ParticleScout
{
    /// <summary>
    /// Version 6 equals the largest FirstVersion used by the fields below, the one on
    /// DisplayOptionsConfig.
    /// </summary>
    [ElvoTraSave("2EDD05A6-4645-4FD9-94CD-1A3749F81A4C", Version = 6)]
    public class ParticleScoutConfiguration
    {
        [ElvoTraSave("A1611460-CDCC-43F7-A7C9-C68B017CB3F3", FirstVersion = 4)]
        public Report.Configuration ReportConfiguration = new Report.Configuration();

        [ElvoTraSave("62B8F994-654A-4699-8F5A-030F78F43F65")]
        public Formula.QuickFilterConfiguration ParticleListQuickFilterConfiguration = new Formula.QuickFilterConfiguration();

        [ElvoTraSave("764C56FF-07A2-4EED-B404-F9E30C6B216A", FirstVersion = 3)]
        public Formula.QuickFilterConfiguration FindParticlesQuickFilterConfiguration = new Formula.QuickFilterConfiguration();

        [ElvoTraSave("E42DAB88-5E8D-42A9-82AC-E213A836DED2")]
        public FindParticles.FindParticlesConfiguration FindParticlesConfiguration = new FindParticles.FindParticlesConfiguration();

        [ElvoTraSave("A67248ED-B674-4A5D-AD01-D5CDC6E7DA62", FirstVersion = 2)]
        public Measurement.Configuration MeasurementConfiguration = new Measurement.Configuration();

        [ElvoTraSave("EBC185A7-5F7F-402E-84BD-E65C4CC7B6CD", FirstVersion = 5)]
        public TrueMatch.TrueMatchConfiguration TrueMatchConfiguration = new TrueMatch.TrueMatchConfiguration();

        [ElvoTraSave("15C5024C-8187-4285-AB74-7B771A281751", FirstVersion = 6)]
        public DisplayOptionsConfig DisplayOptionsConfig = new DisplayOptionsConfig();
    }

    [ElvoTraSave("477E0A54-A066-46C9-898D-E0B5D1FC83C9")]
    public class DisplayOptionsConfig
    {
        [ElvoTraSave("2F556211-3846-4EB8-B70E-8212BFBB501D")]
        public bool UseSubBG = false;

        [ElvoTraSave("01C2DF06-8987-4976-8166-61840602360C")]
        public int BackgroundSubtractionSize = 100;

        [ElvoTraSave("14210300-2891-4FE4-AB2C-5C9BFC434F19")]
        public bool UseXAxisRange = false;

        [ElvoTraSave("F3559B5F-C3E1-4F75-AF3E-23D2FF9967B9")]
        public DoubleRangeConfig XAxisRange = new DoubleRangeConfig(100, 4000);
    }

    public class ConfigurationManager
    {
        /// <summary>
        /// The initializer's default object is replaced in the constructor by the loaded one.
        /// Because the property is getter-only, the instance is fixed after construction, so
        /// callers change its fields and then call SaveConfiguration.
        /// </summary>
        public ParticleScoutConfiguration CurrentConfig { get; } = new ParticleScoutConfiguration();

        /// <summary>
        /// Resolved once per manager, so loading and saving always use the same path.
        /// </summary>
        private readonly string fileName = Base.Persistence.ElvoTraDirectories.Instance.TrueMatch.ParticleScoutConfigurationFile;

        public ConfigurationManager()
        {
            CurrentConfig = PersistenceXMLLoader.LoadConfigFromXmlFileOrCreateShowException<ParticleScoutConfiguration>(fileName);
        }

        public void SaveConfiguration()
        {
            PersistenceXMLSaver.SaveConfigToXMLFile(fileName, CurrentConfig);
        }
    }
}
