/*
 * Stores objects by index: Add returns an index that Get resolves back to the object.
 */
namespace ElvoTra.Base.Persistence.PersistenceBinary
{
    public interface IObjectWithIndexList
    {
        int Add(object aObject);
        object Get(int index);
    }
}
