/*
 * Hooks for after-load and compatible-load processing, plus whether loaded objects must be valid.
 */
namespace ElvoTra.Base.Persistence
{
	public interface IAfterLoad
	{
		void AfterLoad();
	}

	public interface ILoadCompatible
	{
		void LoadCompatible(LoadCompatibleContent aDescription);
	}

	public enum ValidationLoadKind
	{
		MustBeValid,
		CanBeInvalid
	}
}
