/*
 * Lists the two database kinds, HF5 and STJapan, as an enum.
 */
using ElvoTra.Base.Persistence;

namespace ElvoTra.TrueMatch
{
    public enum DatabaseType
    {
        HF5, 
        STJapan
    }
}
