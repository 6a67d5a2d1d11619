/*
 * Contract for applying ConfigureProjectSaverSettings to a project saver.
 */
namespace ElvoTra.COM
{
	public interface IConfigureProjectSaver
	{
		void Configure(ConfigureProjectSaverSettings aSettings);
	}
}
