/*
 * Declares hooks for work before and after a database change.
 */
namespace ElvoTra.TrueMatch
{
    public interface IDatabaseChange
    {
        void DoBeforeDBChange();
        void DoAfterDBChange();
    }
}
