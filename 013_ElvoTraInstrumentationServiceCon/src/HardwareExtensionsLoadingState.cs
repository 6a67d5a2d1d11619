/*
 * Loading state of hardware extensions; NotLoaded is 0, so Loaded is 1 and Busy is 2.
 */
namespace ElvoTra.InstrumentationService.Contracts
{
    public enum HardwareExtensionsLoadingState
    {
        NotLoaded = 0,
        Loaded,
        Busy
    }
}
