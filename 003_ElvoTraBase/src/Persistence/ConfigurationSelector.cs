/*
 * Defines the persisted types used to choose a configuration folder: an assembly-level marker
 * attribute, a wrapper that stores a DateTime as text, and the selector settings class.
 * ConfigurationLoader reads those settings from an XML file through PersistenceXMLLoader.
 */
using System;

namespace ElvoTra.Base.Persistence
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ElvoTraConfigurationAssemblyAttribute : Attribute {}

    [ElvoTraSave("E376FE68-1EE0-4F4D-B578-B7BE84939A11")]
    public class ElvoTraDateTimeConfig
    {
        /// <summary>
        /// Only this string carries the save attribute, so the date is stored as the formatted
        /// text, not as a DateTime value.
        /// </summary>
        [ElvoTraSave("D78DCDB1-8112-4C70-B997-F60AA7432BEF")]
        private string dateTimeString = "";

        /// <summary>
        /// Seven fraction digits match the 100-nanosecond tick size, so the text keeps every tick.
        /// No Kind or offset is written, so parsed values come back with DateTimeKind.Unspecified.
        /// </summary>
        readonly string format = "dd.MM.yyyy HH:mm:ss.fffffff";

        public ElvoTraDateTimeConfig()
        {
            DateTime = DateTime.Now;
        }

        public ElvoTraDateTimeConfig(DateTime aDateTime)
        {
            DateTime = aDateTime;
        }

        public DateTime DateTime
        {
            get
            {
                // Parses on every read; if the stored text does not match the format exactly,
                // ParseExact throws FormatException.
                return DateTime.ParseExact(dateTimeString, format, System.Globalization.CultureInfo.InvariantCulture);
            }
            set
            {
                dateTimeString = value.ToString(format, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }

    public class ConfigurationLoader
    {
        /// <summary>
        /// Registers only this type, on a new TypeFactory rather than the shared
        /// TypeFactory.Instance that the saver's default overloads use.
        /// </summary>
        public static ConfigurationSelectorConfiguration LoadConfiguration(string aConfiguratorConfigFileName)
        {
            var typeFactory = new TypeFactory();
            typeFactory.RegisterType<ConfigurationSelectorConfiguration>();

            return PersistenceXMLLoader.LoadConfigFromXmlFileOrCreate<ConfigurationSelectorConfiguration>(aConfiguratorConfigFileName, typeFactory);
        }
    }

    [ElvoTraSave("28E3C6EA-EB22-4135-99F6-AF5C0002F268", Version = 2)]
    public class ConfigurationSelectorConfiguration
    {
        [ElvoTraSave("40A04868-EEE0-495B-80F5-5518EC30D34F")]
        [ElvoTraDescription("Der Ordner-Name für zu ladende Konfiguration", "Dies kann z.B. \"RISE\" sein, oder NULL bzw. \"\", falls die Default-Konfiguration verwendet werden soll.\nDer tatsächliche Ordnername wird aber durch \"ConfigurationFolder RISE\" ergänzt !")]
        public string ConfigurationFolderStringWithoutPrefixOrNull;

        [ElvoTraSave("0DB216B8-3662-40B1-A4EF-510A930BEFE8", FirstVersion = 2)]
        public string DefaultConfigurationName = "Default";
    }
}
