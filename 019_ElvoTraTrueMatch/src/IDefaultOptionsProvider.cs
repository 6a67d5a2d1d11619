/*
 * Exposes the default application options configuration as one read-only property.
 */
namespace ElvoTra.TrueMatch
{
    public interface IDefaultOptionsProvider
    {
        DefaultApplicationOptionsConfiguration DefaultOptions { get; }
    }
}
