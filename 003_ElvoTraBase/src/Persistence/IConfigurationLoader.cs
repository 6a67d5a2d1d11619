/*
 * Returns a loaded or default configuration; T must be a class with a parameterless constructor.
 */
namespace ElvoTra.Base.Persistence
{
	public interface IConfigurationLoader<T> where T : class, new()
	{
		T LoadConfigurationOrDefault();
    }
}
