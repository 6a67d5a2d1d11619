/*
 * Two-state hardware connectivity, with Offline as the zero default value.
 */
namespace ElvoTra.InstrumentationService.Contracts
    {
    public enum HardwareConnectionState
        {
        Offline = 0,
        Online = 1
        }
    }
