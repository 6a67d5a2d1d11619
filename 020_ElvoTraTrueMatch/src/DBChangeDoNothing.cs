/*
 * Implements IDatabaseChange with empty before- and after-change hooks, so using it adds no action
 * around a database change.
 */
using System.Diagnostics.CodeAnalysis;

namespace ElvoTra.TrueMatch
{
    [ExcludeFromCodeCoverage]
    public class DBChangeDoNothing : IDatabaseChange
    {
        #region IDatabaseChange Members

        public void DoAfterDBChange()
        { }

        public void DoBeforeDBChange()
        { }
        #endregion
    }
}
