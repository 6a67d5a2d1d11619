/*
 * Write side of custom properties: set or delete values by key, and commit them with
 * CommitChanges.
 */
namespace ElvoTra.TrueMatch
{
    public interface ICustomPropertyModifier : ICustomPropertyReader, IGetModifiableInterface<ICustomPropertyModifier>
    {
        void SetProperty(string Key, object Value);
        void DeleteProperty(string Key);

        void CommitChanges();
    }
}
