using System.Windows.Forms;

namespace VisualInstaller
{
    /// <summary>
    /// Each value is a braced GUID string. Changing one makes it a different identifier, so
    /// anything stored or registered with the old value no longer matches.
    /// </summary>
    public static class ProjectsGuids
    {
        #region Attributes

        /// <summary>
        /// Identifiers for the three project types this extension handles.
        /// </summary>
        public const string guidInnoSetupProject = "{3B84926E-F739-4306-9FA2-3627D2E8779A}";
        public const string guidNSISProject = "{040ECBDE-118F-47B7-BE98-E6E3FFCE59D0}";
        public const string guidVdSetupProject = "{54435603-DBB4-11D2-8724-00A0C9A8B90C}";

        /// <summary>
        /// Identifiers for the two tool windows, one per script language.
        /// </summary>
        public const string guidToolWindowInnoSetup = "{B2E3401C-6A08-4A24-BFCA-E7D46AF8E587}";
        public const string guidToolWindowNSIS = "{A455CB10-5954-4B75-81BA-AC351A23CC89}";

        #endregion
    }
    public static class VersionInfo
    {
        #region Attributes

        // package version number
        public const string packageVersion = "1.0";

        // inner version
        public const string innerVersion = "5.4";

        // assembly version number
        public const string assemblyVersion = "1.0.5.4";

        // version string
        public const string versionString = "v1.0.5.4";

        #endregion
    }
    /// <summary>
    /// coWebsite and coOnlinePath hold the same text but are separate constants, so each can change
    /// without the other.
    /// </summary>
    public static class OnlineInfo
    {
        #region Attributes

        // website of Visual & InnoSetup software
        public const string coWebsite = "http://www.setup-tools.example/";

        // path to project online pages (for assistance, free scripts)
        public const string coOnlinePath = "http://www.setup-tools.example/";

        // xml file that holds version information about the product
        public const string coXmlVersion = "version.xml";

        // contact email
        public const string coEmail = "customers@vendor.example";

        // company website
        public const string coCallefenWeb = "http://www.vendor.example/";

        #endregion
    }
    public static class EvaluationInfo
    {
        #region Attributes

        // project name
        public const string coVisualInstaller = "Visual & Installer";
        public const string coDynamicDownloader = "Dynamic Downloader";

        // release date, its coded so random hacking software wont find it
        public const string coReleaseDate = "103" + "099" + "103" + "105" + "093" + 
										   "099" + "117" + "093" + "101" + "115" + 
										   "067" + "103" + "105" + "119" + "109" + 
										   "117" + "119" + "109" + "117";

        // expired message
        public const string trialExpirationString = "Trial version has expired, " +
                                                    "please purchase license.key to continue using the Visual & Installer! ";

        // visit website
        public const string trialVisitWebsite = "Visit http://www.setup-tools.example/ " +
                                                "for more information. ";

        // trial message
        public const string trialRunningString = "{0} (" + VersionInfo.versionString + ") is running in Trial mode. " +
                                                 "This mode will end in {1} days, then you will " +
                                                 "have to purchase license.key! ";

        #endregion
    }

    //
    // Download events
    //
    // Used to get acknowledged when Downloading thread has found current version
    public delegate bool DelegateGetLatestVersionFinished(object withResult, DownloadInfo downloadInfo, DownloadInfo downloadInfoInoSetup, DownloadInfo downloadInfoNsis);
}
