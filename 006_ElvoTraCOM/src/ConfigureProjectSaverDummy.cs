/*
 * Accepts project saver settings and does nothing with them.
 */
namespace ElvoTra.COM
{
    public class ConfigureProjectSaverDummy : IConfigureProjectSaver
    {
        public void Configure(ConfigureProjectSaverSettings aSettings)
        {
        }
    }
}
