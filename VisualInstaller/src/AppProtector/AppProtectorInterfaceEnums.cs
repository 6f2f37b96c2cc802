/*
 * Numeric codes used with the licensing interface: the products and subproducts to check, keys for
 * licensed limits, the result codes of a check and the license kinds of each product line. Every
 * member has an explicit uint value, so the number is what counts, not the position.
 * ApplicationUpdater passes LicenseProduct and LicenseSubProduct members to the license check.
 */
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Threading;

using VisualInstaller;

namespace AppProtector
{
    public enum LicenseProduct : uint
    {
        enDynamicDownloader = 1,
        enInstallDesigner = 2,
        enVisualAndInstaller = 4,
        enAutorunInstaller = 8,
        /// <summary>
        /// The earlier values are 1, 2, 4 and 8, but this one is 10, which equals enInstallDesigner
        /// | enAutorunInstaller, so the set can't be read as independent bit flags.
        /// </summary>
        enRadInstaller = 10
    }

    public enum LicenseSubProduct : uint
    {
        // Visual & Installer SubProducts..
        enVisualInstallerNSIS = 1,
        /// <summary>
        /// Subproduct numbers run 1 to 4 across both groups instead of restarting for each product,
        /// so every value is unique.
        /// </summary>
        enVisualInstallerInnoSetup = 2,

        // Dynamic Downloader SubProducts..
        enDynamicDownloaderFiles = 3,
        enDynamicDownloaderProjects = 4
    }

    public enum LicenseData : uint
    {   
        // Dynamic Downloader LicenseData..
        enDynamicDownloaderMaxProjects = 1,
        enDynamicDownloaderMaxUsers = 2,

        // Printing Costs Monitor LicenseData..
        enPrintingCostsMonitorMaxPrinters = 3,
        enPrintingCostsMonitorMaxUsers = 4
    }

    public enum ResultCode : uint
    {
        /// <summary>
        /// Only enResOK (0) means success; codes 9 to 11 concern the evaluation file and its date.
        /// </summary>
        enResOK = 0,
        enLicensekeyNotFound = 1,
        enWrongLicense = 2,
        enInsufficientVersion = 3,
        enWrongSubproduct = 4,
        enWrongHwdata = 5,
        enInitError = 6,
        enWrongDate = 7,
        enOutOfMaintenance = 8,
        // Evaluation...
        enTrialFileNotFound = 9,
        enTrialInvalidFile = 10,
        enTrialInvalidDate = 11,        
        enShowDialogError = 12, 
        enWrongChecksum = 13,
        enGenerateCreateError = 14,
        enGenerateWriteError = 15,
        enErrorReturningData = 16,
        enWrongLicenseData = 17,
        enLicenceFileError = 18
    }

    public enum VisualInstallerLicense : uint
    {
        enVisualInstallerPersonal   = 1,
        enVisualInstallerCommercial = 2,
        enVisualInstallerMaintenance = 3
    }

    public enum DynamicDownloaderLicense : uint
    {
        enDynamicDownloaderRegular = 1,
        enDynamicDownloaderMaintenance = 2
    }

    public enum PrintingCostsMonitorLicense : uint
    {
        enPrintingCostsMonitorPersonal = 1,
        enPrintingCostsMonitorCommercial = 2,
        enPrintingCostsMonitorMaintenance = 3
    }
}
