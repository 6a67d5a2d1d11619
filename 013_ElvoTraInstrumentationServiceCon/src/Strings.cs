/*
 * Holds the control codes and the service display name; the codes start at 128, so
 * UpdateExtensions is 129 and UpdateExtensionInstances is 130.
 */
namespace ElvoTra.InstrumentationService.Contracts
{
    public enum WITInstrSvcControlCode
    {
        wisccReleaseExtensions = 128,
        wisccUpdateExtensions,
        wisccUpdateExtensionInstances
    }

    public static class ElvoTraInstrumentationServiceStrings
    {
        public const string ServiceName = "ElvoTra Instrumentation Service";
    }
}
