/*
 * Loads a configuration of type T from the file named at construction, handing each request to the
 * XML loader's load-or-create call.
 */
namespace ElvoTra.Base.Persistence
{
    public class ConfigurationLoader<T> : IConfigurationLoader<T>
        where T : class, new()
    {
        private readonly string filename;

        public ConfigurationLoader(string aFileName)
        {
            this.filename = aFileName;
        }

        public T LoadConfigurationOrDefault()
        {
            return PersistenceXMLLoader.LoadConfigFromXmlFileOrCreate<T>(this.filename);
        }
    }
}
