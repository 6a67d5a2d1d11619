/*
 * Provides static application identity text: a settable name, version strings read once from the
 * running build, and an optional flag suffix that depends on the beta setting.
 */
namespace ElvoTra.Base
{
    public class ElvoTraApplicationNameAndVersion
    {
        public static string ApplicationName { get; set; } = null;

        public static string ApplicationBuildFlags
        {
            get
            {
                string flags = "";
                if (isBeta)
                {
                    flags = StringHelper.Combine(flags, " ", "Beta");
                }
                return flags;
            }
        }

        /// <summary>
        /// Set once when the class is first initialized, so the value stays the same for the life
        /// of the process.
        /// </summary>
        public static string ApplicationShortVersion { get; } = VersionHelper.GetRunningVersionString(VersionHelper.VersionStringKind.Major_Minor);

        public static string ApplicationBuildVersion { get; } = VersionHelper.GetRunningVersionString(VersionHelper.VersionStringKind.Major_Minor_Build_Revision);

        public static string ApplicationBuildVersionAndOptionalFlags
        {
            get
            {
                string builderVersion = ApplicationBuildVersion;
                // The flags are appended as "<version> (<flags>)" only when they are non-empty.
                // Because isBeta is false, the getter returns the bare build version.
                if (ApplicationBuildFlags != "")
                {
                    builderVersion += " (" + ApplicationBuildFlags + ")";
                }
                return builderVersion;
            }
        }

        private static readonly bool isBeta = false;
    }
}
