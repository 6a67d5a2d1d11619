namespace ElvoTra.InstrumentationService.Contracts
{
    /// <summary>
    /// Adds a metadata base address input and access to the found MEX address on top of
    /// IEndpointResolver.
    /// </summary>
    public interface IResolveEndpointFromMexAddress : IEndpointResolver
    {
        /// <summary>
        /// Sets the base URI which will be contacted for resolving the MEX or MEX's.
        /// </summary>
        /// <param name="aMetadataAddress">the base URI</param>
        void SetMetadataAddress(string aMetadataAddress);

        /// <summary>
        /// Retrieves the FOUND mex address.
        /// </summary>
        /// <returns>A string representing the FOUND mex address.</returns>
        string GetMexAddress();
    }
}
