/*
 * Declares the identifiers exchanged with the native licensing library: status codes, product and
 * sub-product selectors, product-data keys, and license kinds for several products. Every enum is
 * backed by UInt32, and the product and sub-product values are passed by value in the native
 * calls, so their numbers must stay as the library expects.
 */
using System;

namespace AppProtector
{
    //=====================================================================================
    public enum ResultCode : UInt32
    {
        /// <summary>
        /// ResultToBool treats only this value, 0, as success. The interface class compares raw
        /// Int32 results with 0 rather than with these names.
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
    
    //=====================================================================================
    public enum LicenseProduct : UInt32
    {
        /// <summary>
        /// The values 1, 2, 4 and 8 are followed by 10, which is not a power of two, so these are
        /// separate identifiers and not combinable flags.
        /// </summary>
        enDynamicDownloader  = 1,
        enInstallDesigner    = 2,
        enVisualAndInstaller = 4,
        enAutorunInstaller   = 8,
        enRadInstaller       = 10
    }
    
    //=====================================================================================
    public enum LicenseSubProduct : UInt32
    {
        /// <summary>
        /// The license checks use only the first two; in TrialModeMessage, any sub-product other
        /// than NSIS gets the Inno Setup suffix.
        /// </summary>
        enVisualInstallerNSIS        = 1,
        enVisualInstallerInnoSetup   = 2,
        enDynamicDownloaderFiles     = 3,
        enDynamicDownloaderProjects  = 4
    }
    
    //=====================================================================================
    public enum LicenseData : UInt32
    {
        /// <summary>
        /// Selects which value ReadProductData writes into its text buffer.
        /// </summary>
        enDynamicDownloaderMaxProjects      = 1,
        enDynamicDownloaderMaxUsers         = 2,
        enPrintingCostsMonitorMaxPrinters   = 3,
        enPrintingCostsMonitorMaxUsers      = 4
    }
    
    //=====================================================================================
    public enum VisualInstallerLicense : UInt32
    {
        enVisualInstallerPersonal       = 1,
        enVisualInstallerCommercial     = 2,
        enVisualInstallerMaintenance    = 3
    }
    
    //=====================================================================================
    public enum PrintingCostsMonitorLicense : UInt32
    {
        enPrintingCostsMonitorPersonal      = 1,
        enPrintingCostsMonitorCommercial    = 2,
        enPrintingCostsMonitorMaintenance   = 3
    }
    
    //=====================================================================================
    public enum DynamicDownloaderLicense : UInt32
    {
        enDynamicDownloaderRegular       = 1,
        enDynamicDownloaderMaintenance   = 2
    }
}
