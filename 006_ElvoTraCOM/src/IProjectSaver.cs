/*
 * Asynchronous contract for saving the project according to the given ProjectSaverSettings.
 */
using System.Threading.Tasks;


namespace ElvoTra.COM
{
	public interface IProjectSaver
	{
		Task SaveProject(ProjectSaverSettings aProjectSaverSettings);
    }
}
