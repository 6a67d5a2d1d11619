namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// Storage-level access to one sample's custom properties, as made by
    /// IRamanDatabaseAccessorsFactory.CreatePropertiesAccessor.
    /// </summary>
    public interface IRamanDatabaseCustomPropertiesAccessor : ICustomPropertyModifier
    {
    }
}
