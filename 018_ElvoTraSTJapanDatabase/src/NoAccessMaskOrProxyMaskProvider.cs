namespace ElvoTra.STJapanDatabase
{
    /// <summary>
    /// Grants no access (mask 0) until a provider is set; then passes that provider's mask on.
    /// </summary>
    public class NoAccessMaskOrProxyMaskProvider : IAdjustableMaskProvider
    {
        private IAccessMaskProvider Provider;

        public void SetProvider(IAccessMaskProvider aProvider)
        {
            Provider = aProvider;
        }

        public ulong ProvideAccessMask()
        {
            return Provider?.ProvideAccessMask() ?? 0;
        }
    }
}
