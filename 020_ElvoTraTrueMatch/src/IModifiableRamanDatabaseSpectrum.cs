namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// Writable counterpart of a spectrum record, handed out by GetModifiableInterface.
    /// </summary>
    public interface IModifiableRamanDatabaseSpectrum : IRamanDatabaseSpectrum, IGetModifiableInterface<IModifiableRamanDatabaseSpectrum>
    {
    }
}
