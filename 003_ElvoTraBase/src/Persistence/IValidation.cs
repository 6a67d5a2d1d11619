/*
 * Validation contracts: an object reports problems by adding error strings to IValidationInfo, and
 * a result exposes validity plus an info text.
 */
namespace ElvoTra.Base.Persistence
{
	/// <summary>
	/// Only for loaded files
	/// </summary>
	public interface IValidation
	{
		void Validate(IValidationInfo info);
    }

	public interface IValidationInfo
	{
		void AddError(string errorString);
    }

	public interface IValidationResult
	{
		bool IsValid { get; }
		string InfoString { get; }
	}
}
