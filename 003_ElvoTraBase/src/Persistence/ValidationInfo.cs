using System.Collections.Generic;

namespace ElvoTra.Base.Persistence
{
    /// <summary>
    /// Collects the errors of all validators; valid while none was added.
    /// </summary>
    public class ValidationInfo : IValidationInfo, IValidationResult
    {
        private readonly List<string> errors = new List<string>();

        public void AddError(string errorString)
        {
            errors.Add(errorString);
        }

        public bool IsValid => errors.Count == 0;

        public string InfoString => string.Join("\n", errors);
    }
}
