/*
 * Lets a read-only view report IsModifiable and return its modifiable counterpart.
 */
namespace ElvoTra.TrueMatch
{
    public interface IGetModifiableInterface<ModifiableInterface>
    {
        bool IsModifiable { get; }
        ModifiableInterface GetModifiableInterface();
    }
}
