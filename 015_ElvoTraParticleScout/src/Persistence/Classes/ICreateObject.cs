/*
 * Returns an object of the generic type for a given index.
 */
namespace ElvoTra.ParticleScout.Persistence.Classes
{
    internal interface ICreateObject<CreateType>
    {
        CreateType Get(int index);
    }
}
