/*
 * Constant strings shared by the update and licensing code: the product name used as dialog
 * caption and license-check argument, trial-mode messages, online addresses and a file name, and
 * GUIDs kept as brace-wrapped strings.
 */
namespace VisualInstaller
{
    // used in ApplicationUpdater class...
    public static class EvaluationInfo
    {
        public const string coVisualInstaller = "Visual & Installer";

        // Dynamic Downloader...
        public const string coDynamicDownloader = "Dynamic Downloader";

        /// <summary>
        /// Passed unchanged as the last argument of the license checks in ApplicationUpdater.
        /// </summary>
        public const string coReleaseDate = "103099103105093099117093101115067103105119109117119109117";

        public const string trialExpirationString = "Trial version has expired, please purchase license.key to continue using the " + coVisualInstaller + "! ";
        public const string trialVisitWebsite = "Visit " + OnlineInfo.coWebsite + " for more information. ";
        /// <summary>
        /// Has two String.Format slots; the text puts the remaining day count in {1}, and the
        /// version is joined in from VersionInfo at compile time.
        /// </summary>
        public const string trialRunningString = "{0} (" + VersionInfo.versionString + ") is running in Trial mode. This mode will end in {1} days, then you will have to purchase license.key! ";
    }

    public static class OnlineInfo
    {
        public const string coWebsite = "http://www.product-site.example/";
		public const string coOnlinePath = "http://www.product-site.example/";
        public const string coXmlVersion = "version.xml";
        public const string coEmail = "customers@vendor.example";
        public const string coCallefenWeb = "http://www.vendor.example/";
    }

    public static class ProjectsGuids
    {
		public const string guidInnoSetupProject = "{3B84926E-F739-4306-9FA2-3627D2E8779A}";
		public const string guidNSISProject = "{040ECBDE-118F-47B7-BE98-E6E3FFCE59D0}";
		public const string guidVdSetupProject = "{54435603-DBB4-11D2-8724-00A0C9A8B90C}";
		public const string guidToolWindowInnoSetup = "{B2E3401C-6A08-4A24-BFCA-E7D46AF8E587}";
		public const string guidToolWindowNSIS = "{A455CB10-5954-4B75-81BA-AC351A23CC89}";
    }
}
