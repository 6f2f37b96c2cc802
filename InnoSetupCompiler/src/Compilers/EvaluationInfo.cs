/*
 * Collects compile-time constants for versions and licensing: the newest supported compiler
 * version, this tool's version strings, the license product and release-date string that the
 * license checks take, and the user-facing trial and upgrade messages. Several messages are built
 * from the other constants when the code is compiled.
 */
using AppProtector;

namespace Compilers
{
    public static class LatestInstallerVersion
    {
        public const string coCompilerName  = "Inno Setup";
        public const string coLatestVersion = "6.2.2.0";
    }

    public static class VersionInfo
    {
        public const string packageVersion = "1.0";
        public const string innerVersion   = "5.4";
        public const string assemblyVersion= "1.0.5.4";
        /// <summary>
        /// Spliced into trialRunningString when the code is compiled, so changing it also changes
        /// the trial message.
        /// </summary>
        public const string versionString  = "v1.0.5.4";
    }

    public static class EvaluationInfo
    {
        public const string         coVisualInstaller               = "Visual & Installer";
        /// <summary>
        /// Must be one of the LicenseProduct values that the native library accepts.
        /// </summary>
        public const LicenseProduct coLicense                       = LicenseProduct.enVisualAndInstaller;
        /// <summary>
        /// Opaque release-date string; the license checks trim it before passing it to the native
        /// library.
        /// </summary>
        public const string         coReleaseDate                   = "103099103105093099117093101115067103105119109117119109117";

        public const string         trialExpirationString           = "Trial version has expired, please purchase license.key to continue using the Visual & Installer! ";
        public const string         trialVisitWebsite               = "Visit http://www.setup-tool.example/ for more information. ";
        /// <summary>
        /// Format string for TrialModeMessage: {0} receives the product name with any sub-product
        /// suffix, and {1} the remaining trial days.
        /// </summary>
        public const string         trialRunningString              = "{0} (" + VersionInfo.versionString + ") is running in Trial mode. This mode will end in {1} days, then you will have to purchase license.key! ";
        /// <summary>
        /// Both upgrade messages take the compiler name from LatestInstallerVersion.coCompilerName.
        /// </summary>
        public const string         coUpgradeToLatestW              = "You are using a newer version of " + LatestInstallerVersion.coCompilerName + " than is supported in this version of Visual & Installer. Some features may not work correctly.";
        public const string         coUpgradeToLatestE              = "Please upgrade the Visual & Installer to the latest version to support the most recent " + LatestInstallerVersion.coCompilerName + " features and fixes. Visit http://www.setup-tool.example/ for more information. ";
    }
}
