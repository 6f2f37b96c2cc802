/*
 * Wraps a native licensing library, AppProtector64.dll, behind static checks that return a plain
 * true, false or text result. Before any license query runs, InitAppProtectorModule reads the
 * install path from HKLM and makes it the DLL search directory. It then calls the native
 * Initialize and compares the library's reported checksum with a stored string. Native calls
 * report success as 0, which ResultToBool maps to true. The init flag, trial-mode flag, remaining
 * trial days and install path live in static fields shared by every caller. Exceptions are shown
 * in a message box and turned into false or null instead of being rethrown.
 */
using System;

using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Windows.Forms;

using Microsoft.Win32;

namespace AppProtector
{
    /// <summary>
    /// Holds the same Unicode char set that the DllImport declarations below spell out directly;
    /// those declarations do not read this constant.
    /// </summary>
    public class LibraryCharSet
    {
        public const CharSet mCharSet = CharSet.Unicode;
    }

    //=====================================================================================

    [SuppressUnmanagedCodeSecurity]
    public class AppProtectorInterface
    {
        #region "Private data stuff"
        //=================================================================================
        // DllImport function declarations:
        public const CharSet mCharSet = CharSet.Unicode;

        //---------------------------------------------------------------------------------
        [DllImport("AppProtector64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern Int32 Initialize(string productName, LicenseProduct licenseProduct, string version, string releaseDate);

        /// <summary>
        /// Writes the library's checksum text into the caller's buffer; InitAppProtectorModule
        /// passes a 512-character StringBuilder and compares the text with mLibraryCRC.
        /// </summary>
        [DllImport("AppProtector64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern Int32 GetLibraryChecksum(StringBuilder oChecksum);

        /// <summary>
        /// Opens the native library's own license dialog; only ShowLicenseInformation calls it, and
        /// only after initialization succeeds.
        /// </summary>
        [DllImport("AppProtector64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern Int32 ShowLicenseDialog();

        /// <summary>
        /// Callers here only test the result against 0 through ResultToBool, so any nonzero code
        /// counts as not licensed, whatever its reason.
        /// </summary>
        [DllImport("AppProtector64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern Int32 IsLicenseKeyValid(LicenseProduct licenseProduct, LicenseSubProduct licenseSubProduct, string version, string releaseDate);

        [DllImport("AppProtector64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern Int32 IsMaintenancePeriod(LicenseProduct licenseProduct, LicenseSubProduct licenseSubProduct, string version);

        /// <summary>
        /// Unlike the other imports, its result is read as a count of remaining trial days, not a
        /// status code; callers treat any value above 0 as an active trial.
        /// </summary>
        [DllImport("AppProtector64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern Int32 IsTrialModePeriod(LicenseProduct licenseProduct);

        [DllImport("AppProtector64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern Int32 ReadProductData(LicenseProduct licenseProduct, LicenseData licenseData, StringBuilder oReturnData);

        //-----------------------------------------------------------------------------
        private static bool ResultToBool(Int32 code)
        {
            // Zero maps to true and every other code, including negative ones, maps to false.
            if (code == 0)
                return true;
            else
                return false;
        }
        
        //-----------------------------------------------------------------------------
        private static bool Is64Bit()
        {
            // Pointer size is 8 bytes only in a 64-bit process, so this reports the bitness of the
            // running process rather than of the OS.
            return IntPtr.Size == 8;
        }

        //-----------------------------------------------------------------------------
        private static string GetSubkeyPath(string key)
        {
            // In a 64-bit process the key gets the Wow6432Node prefix, so "X" becomes
            // "Wow6432Node\X" under SOFTWARE; in a 32-bit process it is used unchanged.
            if (Is64Bit())
                return String.Format("Wow6432Node\\{0}", key);
            else
                return key;
        }

        //=================================================================================
        private static string ReadPathFromRegistry(string productName)
        {
            // Stays null when the product subkey is missing, which leads to the warning below.
            string appPath = null;

            try
            {
                // Opens HKLM\SOFTWARE, then the key from GetSubkeyPath, then the product's subkey,
                // disposing each in turn; if an intermediate key or the Path value is missing, the
                // resulting exception lands in the catch below.
                using (RegistryKey hklm = Registry.LocalMachine)
                using (RegistryKey software = hklm.OpenSubKey("SOFTWARE"))
                using (RegistryKey callefen = software.OpenSubKey(GetSubkeyPath("calleFen")))
                using (RegistryKey product = callefen.OpenSubKey(productName))
                {
                    if (product != null)
                    {
                        appPath = product.GetValue("Path").ToString();
                    }
                }

                // A missing or empty Path shows a warning and returns that value unchanged, so the
                // caller gets null or an empty string.
                if (String.IsNullOrEmpty(appPath))
                {
                    MessageBox.Show("Cannot read installation path from registry!\n" +
                        "Please reinstall " + productName + " or contact support!",
                        productName,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return appPath;
                }

                // Appending a backslash and then collapsing doubled ones leaves exactly one
                // trailing separator: "C:\App" and "C:\App\" both become "C:\App\".
                appPath = appPath + "\\";
                appPath = appPath.Replace("\\\\", "\\");
            }
            catch (Exception ex)
            {
                // Any registry failure is reported and yields an empty string, whereas the warning
                // path above can return null.
                MessageBox.Show("Exception in AppProtectorInterface.ReadPathFromRegistry():\n\n" +
                                ex.Message,
                                productName,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                return String.Empty;
            }
            return appPath;
        }

        //=================================================================================
        private static bool InitAppProtectorModule(string productName, LicenseProduct licenseProduct, string version, string releaseDate)
        {
            try
            {
                // The path is stored in mInstallPath and set as the DLL search directory before
                // the first call into AppProtector64.dll, when the runtime loads it. A failure
                // here is only reported, and the code still goes on to call Initialize.
                mInstallPath = ReadPathFromRegistry(productName);
                Win32NativeLibraryForAppProtector.SetDllDirectory(mInstallPath);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Exception in AppProtectorInterface.InitAppProtectorModule[SetDllDirectory('" + mInstallPath + "')):\n\n" +
                                ex.Message,
                                productName,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }

            try   {
                // The release date is trimmed before it reaches the library; the public checks
                // also trim it for IsLicenseKeyValid.
                Int32 result    = Initialize(productName, licenseProduct, version, releaseDate.Trim());

                StringBuilder checkSum = new StringBuilder(512);
                Int32 result2 = GetLibraryChecksum(checkSum);

                // Initialization counts as successful only if both native calls return 0 and the
                // checksum text equals mLibraryCRC exactly, so a library that reports another
                // checksum fails here even when it initializes.
                mModuleInitializedOK = ResultToBool(result) && ResultToBool(result2) && (checkSum.ToString() == mLibraryCRC);
                // The trial-mode flag takes the initialization result; IsModuleLicensed clears it
                // later when it finds a valid key.
                mRunningInTrialMode  = mModuleInitializedOK;
            }
            catch (System.Exception ex)  {
                MessageBox.Show("Exception in AppProtectorInterface.InitAppProtectorModule():\n\n" +
                                ex.Message,
                                productName,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                // Clearing the shared flag makes the next IsModuleLicensed call try initialization
                // again.
                mModuleInitializedOK = false;
            }
            // The result is also left in the shared field, which IsModuleLicensed reads to decide
            // whether to initialize again.
            return mModuleInitializedOK;
        }

        //=====================================================================================
        // PUBLIC functions/methods:
        public static bool IsModuleLicensed(string productName, LicenseProduct licenseProduct, LicenseSubProduct licenseSubProduct, string version, string releaseDate)
        {
            bool result = false;

            try   {
                /* only for covering errors where user does not call InitAppProtectorModule()! */
                if (!mModuleInitializedOK)  {
                    // While the flag is true this step is skipped, so initialization runs here at
                    // most until it first succeeds.
                    mModuleInitializedOK = InitAppProtectorModule(productName, licenseProduct, version, releaseDate.Trim());
                }
                if (mModuleInitializedOK)  {
                    // A valid key for this product and sub-product is enough, and the trial period
                    // is not consulted.
                    result = ResultToBool(IsLicenseKeyValid(licenseProduct, licenseSubProduct, version, releaseDate.Trim()));

                    if (result)  {
                        // A valid key ends trial mode for later reads of the shared flag.
                        mRunningInTrialMode = false;
                    }
                    else  {
                        // Without a valid key, the remaining days are stored in the shared field
                        // and decide the result. For example, 5 days left gives true with trial
                        // mode on, while 0 or a negative value gives false.
                        mTrialModeRemainingDays = IsTrialModePeriod(licenseProduct);
                        if (mTrialModeRemainingDays > 0)
                            result = true;
                        else
                            result = false;
                        mRunningInTrialMode = result;
                    }
                }
                else  {
                    // Initialization failed, so nothing in the library is asked.
                    result = false;
                }
            }
            catch(System.Exception ex) {
                MessageBox.Show("Exception in AppProtectorInterface.IsModuleLicensed():\n\n" +
                                ex.Message,
                                productName,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                // Any exception counts as unlicensed.
                result = false;
            }
            return result;
        }

        //=====================================================================================
        public static string TrialModeMessage(string productName, LicenseProduct licenseProduct, LicenseSubProduct licenseSubProduct, string version, String message, string releaseDate)
        {
            string result;
            try   {
                // Unlike IsModuleLicensed, this always initializes again. A message is built only
                // when initialization succeeds and the key is not valid, so a licensed copy or a
                // failed initialization returns null.
                if ((InitAppProtectorModule(productName, licenseProduct, version, releaseDate.Trim())) && (!ResultToBool(IsLicenseKeyValid(licenseProduct, licenseSubProduct, version, releaseDate.Trim()))))
                {
                    // The day count is read directly here and is not stored in
                    // mTrialModeRemainingDays.
                    int days = IsTrialModePeriod(licenseProduct);
                    if (days > 0)
                    {
                        String productNameInternal = productName;
                        // For the three installer products, the sub-product picks a suffix: NSIS
                        // adds " - NSIS Project", and every other sub-product adds " - Inno Setup
                        // Project". Any other product keeps its plain name.
                        switch (licenseProduct)
                        {
                            case LicenseProduct.enVisualAndInstaller:
                            case LicenseProduct.enRadInstaller:
                            case LicenseProduct.enInstallDesigner:
                                if (licenseSubProduct == LicenseSubProduct.enVisualInstallerNSIS)  {
                                    productNameInternal = productName + " - NSIS Project";
                                }
                                else  {
                                    productNameInternal = productName + " - Inno Setup Project";
                                }
                                break;
                        }
                        // The message is a format string with {0} for the name and {1} for the
                        // days. For example, "P - NSIS Project" with 12 days gives "P - NSIS
                        // Project (...) is running in Trial mode. This mode will end in 12
                        // days..."; a malformed format throws and ends in the catch below.
                        result = String.Format(message, productNameInternal, days);
                    }
                    else
                        result = null;
                }
                else
                    result = null;
            }
            catch(System.Exception ex) {
                MessageBox.Show("Exception in AppProtectorInterface.TrialModeMessage():\n\n" +
                                ex.Message,
                                productName,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                result = null;
            }
            return result;
        }

        //=====================================================================================
        public static void ShowLicenseInformation(string productName, LicenseProduct licenseProduct, string version, string releaseDate)
        {
            try
            {
                // The dialog opens only after initialization succeeds, and its return code is
                // ignored.
                if (InitAppProtectorModule(productName, licenseProduct, version, releaseDate.Trim()))
                    ShowLicenseDialog();
            }
            catch(System.Exception ex) {
                MessageBox.Show("Exception in AppProtectorInterface.ShowLicenseInformation():\n\n" +
                                ex.Message,
                                productName,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }
        }

        //=====================================================================================
        public static bool IsVisualInstallerProductLicensed(string productName, string version, string releaseDate)
        {
            try
            {
                // The product counts as licensed when a key is valid for either the NSIS or the
                // Inno Setup sub-product; trial days are not checked, so a copy running on trial
                // returns false. Initialize still gets a trimmed date, because
                // InitAppProtectorModule trims it.
                if (InitAppProtectorModule(productName, LicenseProduct.enVisualAndInstaller, version, releaseDate))  {
                    bool resultNSIS        = ResultToBool(IsLicenseKeyValid(LicenseProduct.enVisualAndInstaller, LicenseSubProduct.enVisualInstallerNSIS,      version, releaseDate.Trim()));
                    bool resultInnoSetup   = ResultToBool(IsLicenseKeyValid(LicenseProduct.enVisualAndInstaller, LicenseSubProduct.enVisualInstallerInnoSetup, version, releaseDate.Trim()));
                      return (resultNSIS || resultInnoSetup);
                }
                return false;
            }
            catch(System.Exception ex) {
                MessageBox.Show("Exception in AppProtectorInterface.IsVisualInstallerProductLicensed():\n\n" +
                                ex.Message,
                                productName,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                return false;
            }
        }

        // -----------------------------------------------------------------------------
        public static bool GetVisualInstallerProductLicensedDetails(string productName, string version, string releaseDate, out bool oNSIS, out bool oInnoSetup)
        {
            try
            {
                // Runs the same two key checks as IsVisualInstallerProductLicensed but reports
                // each sub-product through its own out value. C# requires out parameters to be
                // assigned on every path, so the failure and exception paths set both to false.
                if (InitAppProtectorModule(productName, LicenseProduct.enVisualAndInstaller, version, releaseDate))  {
                    oNSIS      = ResultToBool(IsLicenseKeyValid(LicenseProduct.enVisualAndInstaller, LicenseSubProduct.enVisualInstallerNSIS,      version, releaseDate.Trim()));
                    oInnoSetup = ResultToBool(IsLicenseKeyValid(LicenseProduct.enVisualAndInstaller, LicenseSubProduct.enVisualInstallerInnoSetup, version, releaseDate.Trim()));
                    return (oNSIS || oInnoSetup);
                }
                oNSIS = false;
                oInnoSetup = false;
                return false;
            }
            catch(System.Exception ex) {
                MessageBox.Show("Exception in AppProtectorInterface.GetVisualInstallerProductLicensedDetails():\n\n" +
                                ex.Message,
                                productName,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                oNSIS = false;
                oInnoSetup = false;
                return false;
            }
        }

        //=====================================================================================
        public static bool IsRADInstallerProductLicensed(string productName, string version, string releaseDate)
        {
            try
            {
                // Same pattern as IsVisualInstallerProductLicensed, but the keys are checked
                // against enRadInstaller.
                if (InitAppProtectorModule(productName, LicenseProduct.enRadInstaller, version, releaseDate))  {
                    bool resultNSIS      = ResultToBool(IsLicenseKeyValid(LicenseProduct.enRadInstaller, LicenseSubProduct.enVisualInstallerNSIS,      version, releaseDate.Trim()));
                    bool resultInnoSetup = ResultToBool(IsLicenseKeyValid(LicenseProduct.enRadInstaller, LicenseSubProduct.enVisualInstallerInnoSetup, version, releaseDate.Trim()));
                    return (resultNSIS || resultInnoSetup);
                }
                return false;
            }
            catch(System.Exception ex) {
                MessageBox.Show("Exception in AppProtectorInterface.IsRADInstallerProductLicensed():\n\n" +
                                ex.Message,
                                productName,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                return false;
            }
        }

        // -----------------------------------------------------------------------------
        public static bool GetRADlInstallerProductLicensedDetails(string productName, string version, string releaseDate, out bool oNSIS, out bool oInnoSetup)
        {
            try
            {
                // Per-sub-product variant for enRadInstaller; both out values are false whenever
                // initialization fails or an exception occurs.
                if (InitAppProtectorModule(productName, LicenseProduct.enRadInstaller, version, releaseDate))  {
                    oNSIS      = ResultToBool(IsLicenseKeyValid(LicenseProduct.enRadInstaller, LicenseSubProduct.enVisualInstallerNSIS,      version, releaseDate.Trim()));
                    oInnoSetup = ResultToBool(IsLicenseKeyValid(LicenseProduct.enRadInstaller, LicenseSubProduct.enVisualInstallerInnoSetup, version, releaseDate.Trim()));
                    return (oNSIS || oInnoSetup);
                }
                oNSIS = false;
                oInnoSetup = false;
                return false;
            }
            catch(System.Exception ex) {
                MessageBox.Show("Exception in AppProtectorInterface.GetRADlInstallerProductLicensedDetails():\n\n" +
                                ex.Message,
                                productName,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                oNSIS = false;
                oInnoSetup = false;
                return false;
            }
        }

        // -----------------------------------------------------------------------------
        public static bool IsInstallDesignerProductLicensed(string productName, string version, string releaseDate)
        {
            try
            {
                // Same pattern as IsVisualInstallerProductLicensed, but the keys are checked
                // against enInstallDesigner.
                if (InitAppProtectorModule(productName, LicenseProduct.enInstallDesigner, version, releaseDate))  {
                    bool resultNSIS      = ResultToBool(IsLicenseKeyValid(LicenseProduct.enInstallDesigner, LicenseSubProduct.enVisualInstallerNSIS,      version, releaseDate.Trim()));
                    bool resultInnoSetup = ResultToBool(IsLicenseKeyValid(LicenseProduct.enInstallDesigner, LicenseSubProduct.enVisualInstallerInnoSetup, version, releaseDate.Trim()));
                    return (resultNSIS || resultInnoSetup);
                }
                return false;
            }
            catch(System.Exception ex) {
                MessageBox.Show("Exception in AppProtectorInterface.IsInstallDesignerProductLicensed():\n\n" +
                                ex.Message,
                                productName,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                return false;
            }
        }

        // -----------------------------------------------------------------------------
        public static bool GetInstallDesignerProductLicensedDetails(string productName, string version, string releaseDate, out bool oNSIS, out bool oInnoSetup)
        {
            try
            {
                // Per-sub-product variant for enInstallDesigner; both out values are false
                // whenever initialization fails or an exception occurs.
                if (InitAppProtectorModule(productName, LicenseProduct.enInstallDesigner, version, releaseDate))  {
                    oNSIS      = ResultToBool(IsLicenseKeyValid(LicenseProduct.enInstallDesigner, LicenseSubProduct.enVisualInstallerNSIS,      version, releaseDate.Trim()));
                    oInnoSetup = ResultToBool(IsLicenseKeyValid(LicenseProduct.enInstallDesigner, LicenseSubProduct.enVisualInstallerInnoSetup, version, releaseDate.Trim()));
                    return (oNSIS || oInnoSetup);
                }
                oNSIS = false;
                oInnoSetup = false;
                return false;
            }
            catch(System.Exception ex) {
                MessageBox.Show("Exception in AppProtectorInterface.GetInstallDesignerProductLicensedDetails():\n\n" +
                                ex.Message,
                                productName,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                oNSIS = false;
                oInnoSetup = false;
                return false;
            }
        }
        #endregion"Private data stuff"

        //=====================================================================================
        // class data:
		private static bool    mModuleInitializedOK   = false;
		/// <summary>
		/// Starts true and is overwritten by InitAppProtectorModule and IsModuleLicensed.
		/// </summary>
		private static bool    mRunningInTrialMode    = true;
		/// <summary>
		/// Starts at 30 and is replaced only when IsModuleLicensed finds no valid key.
		/// </summary>
		private static Int32   mTrialModeRemainingDays = 30;
        /// <summary>
        /// Set from the registry by InitAppProtectorModule; it may be null or empty when the lookup
        /// fails.
        /// </summary>
        private static string  mInstallPath   = null;
        /// <summary>
        /// Expected checksum text, compared verbatim with what GetLibraryChecksum returns; if the
        /// library's reported checksum changes, this string must change with it, or initialization
        /// fails.
        /// </summary>
        private static string  mLibraryCRC = "133227227163231225235205201235225231111107095203219219097" +
                                             "133227227163231225235205201235225231095203219219193237223169213209223205203091" +
                                             "067233095067231095067225095075103099099101";
    }
}
