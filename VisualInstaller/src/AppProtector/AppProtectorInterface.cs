/*
 * Wraps the native licensing library AppProtector.dll so callers can ask whether a product, and
 * its NSIS or Inno Setup sub-product, is licensed or still in a trial period. Before any license
 * query, InitAppProtectorModule reads the install path from the HKLM registry and passes it to
 * SetDllDirectory. It then calls Initialize and compares the library's reported checksum with a
 * stored string, and the queries run only when all of these succeed. The outcome of
 * initialization, the trial flag and the remaining days are static fields shared by every caller.
 * Each public method catches exceptions, shows a message box and falls back to false, null or no
 * action. Most public methods re-run initialization on every call, while IsModuleLicensed skips it
 * once it has succeeded.
 */
namespace AppProtector
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Drawing;
    using System.Windows.Forms;
    using System.IO;
    using System.Text;
    using Microsoft.Win32;

    //*****************************************************
    // This class provides access to the AppProtector dll
    // Please do not change this file
    //*****************************************************

    #region AppProtectorInterface
    /// <summary>
    /// This class provides access to the AppProtector dll
    /// </summary>
    [System.Security.SuppressUnmanagedCodeSecurity]
	public class AppProtectorInterface {

        //-------------------------------------------------------------------------

        public const CharSet mCharSet = CharSet.Unicode;

        /// <summary>
        /// Strings are marshalled as UTF-16 because of mCharSet. The int result is a ResultCode
        /// value, and ResultToBool treats only enResOK as success.
        /// </summary>
        [DllImport("AppProtector.dll", CharSet = mCharSet, CallingConvention = CallingConvention.StdCall)]
        private static extern int Initialize(string productName, LicenseProduct licenseProduct, string version, string releaseDate);

        /// <summary>
        /// Writes the library's checksum text into the caller's StringBuilder;
        /// InitAppProtectorModule allocates it with a capacity of 512 characters.
        /// </summary>
        [DllImport("AppProtector.dll", CharSet = mCharSet, CallingConvention = CallingConvention.StdCall)]
        private static extern int GetLibraryChecksum(StringBuilder oChecksum);
    
        /// <summary>
        /// The returned code is ignored by ShowLicenseInformation.
        /// </summary>
        [DllImport("AppProtector.dll", CharSet = mCharSet, CallingConvention = CallingConvention.StdCall)]
        private static extern int ShowLicenseDialog();

        /// <summary>
        /// Checked once per sub-product by the product-specific methods; a key for either
        /// sub-product is enough for them to report licensed.
        /// </summary>
        [DllImport("AppProtector.dll", CharSet = mCharSet, CallingConvention = CallingConvention.StdCall)]
        private static extern int IsLicenseKeyValid(LicenseProduct licenseProduct, LicenseSubProduct licenseSubProduct, string version, string releaseDate);

        [DllImport("AppProtector.dll", CharSet = mCharSet, CallingConvention = CallingConvention.StdCall)]
        private static extern int IsMaintenancePeriod(LicenseProduct licenseProduct, LicenseSubProduct licenseSubProduct, string version);

        /// <summary>
        /// The result is used as a day count, not through ResultToBool: a value above zero means
        /// the trial is still running, and that value is the number of days left.
        /// </summary>
        [DllImport("AppProtector.dll", CharSet = mCharSet, CallingConvention = CallingConvention.StdCall)]
        private static extern int IsTrialModePeriod(LicenseProduct licenseProduct);
    
        [DllImport("AppProtector.dll", CharSet = mCharSet, CallingConvention = CallingConvention.StdCall)]
        private static extern int ReadProductData(LicenseProduct licenseProduct, LicenseData licenseData, StringBuilder oReturnData);

        //-------------------------------------------------------------------------

        private static bool mModuleInitializedOK = false;

        /// <summary>
        /// Set to true by every successful initialization, then lowered by IsModuleLicensed to
        /// false for a valid key, or to whether trial days remain.
        /// </summary>
        private static bool mRunningInTrialMode = true;

        /// <summary>
        /// Holds the raw IsTrialModePeriod result from the last IsModuleLicensed call, so it can be
        /// zero or negative once the trial has ended.
        /// </summary>
        private static int mTrialModeRemainingDays = 30;

        /// <summary>
        /// Overwritten by each initialization with the ReadPathFromRegistry result: a path ending
        /// in a backslash, null when the product key has no path, or empty after an exception.
        /// </summary>
        private static string mInstallPath = null;

        /// <summary>
        /// Initialization counts as successful only when the text returned by GetLibraryChecksum
        /// equals this string exactly.
        /// </summary>
        private static string mLibraryCRC = "133227227163231225235205201235225231095203219219097133227227163231225235205201235225231095203219219193237223169213209223205203091067233095067231095067225095075103099099101";

        //-------------------------------------------------------------------------

        private static bool ResultToBool(int code)
        {
            // Only enResOK maps to true; every other code, including values outside the enum, maps
            // to false.
            if (code == (int)ResultCode.enResOK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// IntPtr.Size is 8 only in a 64-bit process, so this reports the bitness of the running
        /// process, not of Windows; a 32-bit process on 64-bit Windows gets false.
        /// </summary>
        private static bool Is64Bit()
        {
            bool bIs64Bit = (IntPtr.Size == 8);
            return bIs64Bit;
        }

        /// <summary>
        /// In a 64-bit process, the key is read under the Wow6432Node branch, so a key name "K"
        /// becomes "Wow6432Node\K"; a 32-bit process uses the name unchanged.
        /// </summary>
        private static string GetSubkeyPath(string key)
        {
            if (Is64Bit())
            {
                return string.Format(@"Wow6432Node\{0}", key);
            }

            return key;
        }

        /// <summary>
        /// Returns the product's "Path" value with a trailing backslash. It warns the user and
        /// returns null when the product key is missing or the value is empty. Any exception, such
        /// as a missing company key or a missing "Path" value, results in an error box and an empty
        /// string.
        /// </summary>
        private static string ReadPathFromRegistry(string productName)
        {
            string tInstallDir = null;
            try
            {
                RegistryKey tRegistrySoftware = Registry.LocalMachine.OpenSubKey(@"SOFTWARE");
                // OpenSubKey returns null for a missing key, so a missing company key makes the
                // next line throw and land in the catch block.
                RegistryKey tRegistryCompany = tRegistrySoftware.OpenSubKey(GetSubkeyPath("calleFen"));

                RegistryKey tRegistryProduct = tRegistryCompany.OpenSubKey(productName);
                if (tRegistryProduct != null)
                {
                    // If "Path" is absent, GetValue returns null and ToString throws, which also
                    // ends in the catch block.
                    tInstallDir = tRegistryProduct.GetValue("Path").ToString();
                }

                if (string.IsNullOrEmpty(tInstallDir))
                {
                    MessageBox.Show("Cannot read installation path from registry!\nPlease reinstall " + productName + " or contact support!", productName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    // Appending first and then collapsing doubled backslashes gives one trailing
                    // separator either way: "C:\App" and "C:\App\" both become "C:\App\".
                    tInstallDir = tInstallDir + "\\";
                    tInstallDir = tInstallDir.Replace(@"\\", @"\");
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Exception in AppProtectorInterface.ReadPathFromRegistry():\n\n" + e.Message, productName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return string.Empty;
            }         

            return tInstallDir;
        }

        /// <summary>
        /// Two separate try blocks are used, so a failure while reading the path or setting the DLL
        /// directory still lets Initialize be attempted; the directory is set before the first
        /// native call of this method.
        /// </summary>
        private static bool InitAppProtectorModule(string productName, LicenseProduct licenseProduct, string version, string releaseDate)
        {
            try
            {
                mInstallPath = ReadPathFromRegistry(productName);

                Win32NativeLibraryForAppProtector.SetDllDirectory(mInstallPath);
            }
            catch (Exception e)
            {
                MessageBox.Show("Exception in AppProtectorInterface.InitAppProtectorModule[SetDllDirectory('" + mInstallPath + "')):\n\n" + e.Message, productName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            try
            {
                // The release date is trimmed here, so callers that pass it untrimmed still send
                // Initialize the trimmed text.
                bool initOK = ResultToBool(Initialize(productName, licenseProduct, version, releaseDate.Trim()));

                StringBuilder tStringBuilder = new StringBuilder(512);
                bool checkSumOK = ResultToBool(GetLibraryChecksum(tStringBuilder));
                // All three must hold: Initialize succeeded, the checksum call succeeded, and the
                // checksum text matches mLibraryCRC; any failure leaves the module uninitialized.
                mModuleInitializedOK = (initOK && (checkSumOK == true) && (tStringBuilder.ToString() == mLibraryCRC));

                // Trial mode starts as on whenever initialization succeeds; the license checks
                // that follow decide the final state.
                mRunningInTrialMode = mModuleInitializedOK;
            }
            catch (Exception e)
            {
                MessageBox.Show("Exception in AppProtectorInterface.InitAppProtectorModule():\n\n" + e.Message, productName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // A caught exception always leaves the module marked uninitialized, so
                // IsModuleLicensed will try again on its next call.
                mModuleInitializedOK = false;
            }

            return mModuleInitializedOK;
        }

        //-------------------------------------------------------------------------

        public static bool IsModuleLicensed(string productName, LicenseProduct licenseProduct, LicenseSubProduct licenseSubProduct, string version, string releaseDate)
        {
            // Defaults to unlicensed, so any path that sets nothing else reports false.
            bool licensed = false;

            try
            {
                // Initialization runs only until it first succeeds; after a failure it is retried
                // on every later call.
                if (mModuleInitializedOK == false)
                {
                    mModuleInitializedOK = InitAppProtectorModule(productName, licenseProduct, version, releaseDate.Trim());
                }

                if (mModuleInitializedOK == true)
                {
                    // A valid key takes priority, and the trial period is queried only when no key
                    // is valid.
                    bool valid = ResultToBool(IsLicenseKeyValid(licenseProduct, licenseSubProduct, version, releaseDate.Trim()));
                    if (valid == true)
                    {
                        //------------------------
                        //--- Registered user ----
                        //------------------------
                        licensed = valid;
                        mRunningInTrialMode = false;
                    }
                    else
                    {
                        //------------------------
                        //------ Trial mode ------
                        //------------------------
                        int trialModeResult = IsTrialModePeriod(licenseProduct);
                        // Stored before the check, so the field also keeps zero or negative
                        // results.
                        mTrialModeRemainingDays = trialModeResult;
                        // For example, a result of 12 gives licensed = true and trial mode on,
                        // while 0 or less gives licensed = false and trial mode off.
                        if (trialModeResult > 0)
                        {
                            licensed = true;
                        }
                        else
                        {
                            licensed = false;
                        }
                        mRunningInTrialMode = licensed;
                    }
                }
                else
                {
                    licensed = false;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Exception in AppProtectorInterface.IsModuleLicensed():\n\n" + e.Message, productName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                licensed = false;
            }

            return licensed;
        }

        //-------------------------------------------------------------------------

        /// <summary>
        /// Displays a warning dialog that the module is currently running in trial mode
        /// </summary>
        /// <returns></returns>
        public static string TrialModeMessage(string productName, LicenseProduct licenseProduct, LicenseSubProduct licenseSubProduct, string version, string message, string releaseDate)
        {
            // Returns null when initialization fails, when a valid key exists, when the trial has
            // ended, or after an exception. Only a running trial yields a formatted message. This
            // method always re-initializes, unlike IsModuleLicensed.
            try
            {
                if (InitAppProtectorModule(productName, licenseProduct, version, releaseDate.Trim()) == true)
                {
                    bool valid = ResultToBool(IsLicenseKeyValid(licenseProduct, licenseSubProduct, version, releaseDate.Trim()));
                    if (valid == true)
                    {
                        /// No message required, full version
                        return null;
                    }
                    else
                    {
                        int trialModeResult = IsTrialModePeriod(licenseProduct);
                        if (trialModeResult > 0)
                        {
                            string tMessageTitle = productName;

                            // Only these three products get a sub-product suffix in the title; any
                            // other product uses the plain product name.
                            if (licenseProduct == LicenseProduct.enVisualAndInstaller || licenseProduct == LicenseProduct.enRadInstaller || licenseProduct == LicenseProduct.enInstallDesigner)
                            {
                                // Any sub-product other than enVisualInstallerNSIS is titled as an
                                // Inno Setup project.
                                if (licenseSubProduct == LicenseSubProduct.enVisualInstallerNSIS)
                                {
                                    tMessageTitle = productName + " - NSIS Project";
                                }
                                else
                                {
                                    tMessageTitle = productName + " - Inno Setup Project";
                                }
                            }

                            // message is a composite format string where {0} is the title and {1}
                            // the days left. For example, "{0}: {1} days left" with title "P -
                            // NSIS Project" and 12 gives "P - NSIS Project: 12 days left". A
                            // placeholder index above 1 throws FormatException, which is caught
                            // below and results in null.
                            string tMessageFormatted = string.Format(message, tMessageTitle, trialModeResult);
                            return tMessageFormatted;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Exception in AppProtectorInterface.TrialModeMessage():\n\n" + e.Message, productName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }

        //-------------------------------------------------------------------------

		public static void ShowLicenseInformation(string productName, LicenseProduct licenseProduct, string version, string releaseDate)
		{
            // The dialog appears only after a successful initialization; a failed initialization
            // shows nothing further from this method.
            try
            {
                if (InitAppProtectorModule(productName, licenseProduct, version, releaseDate.Trim()) == true)
                {
                    ShowLicenseDialog();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Exception in AppProtectorInterface.ShowLicenseInformation():\n\n" + e.Message, productName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
		}

        //-----------------------------
        // Visual Installer
        //-----------------------------

        /// <summary>
        /// Return true if the Visual Installer module with NSIS OR Inno Setup subproduct begin checked is registered, false if trial
        /// Check throw the NSIS or the Inno Setup subprodut licence
        /// </summary>
        /// <returns></returns>
        public static bool IsVisualInstallerProductLicensed(string productName, string version, string releaseDate)
		{
            try
            {
                // releaseDate is passed untrimmed here; InitAppProtectorModule trims it before
                // calling Initialize.
                if (InitAppProtectorModule(productName, LicenseProduct.enVisualAndInstaller, version, releaseDate) == true)
                {
                    // Both sub-product keys are queried, and either one being valid counts as
                    // licensed. The trial period is never consulted, so a product in trial reports
                    // false.
                    bool tLicensed_1 = ResultToBool(IsLicenseKeyValid(LicenseProduct.enVisualAndInstaller, LicenseSubProduct.enVisualInstallerNSIS, version, releaseDate.Trim()));
                    bool tLicensed_2 = ResultToBool(IsLicenseKeyValid(LicenseProduct.enVisualAndInstaller, LicenseSubProduct.enVisualInstallerInnoSetup, version, releaseDate.Trim()));

                    if (tLicensed_1 == true || tLicensed_2 == true)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Exception in AppProtectorInterface.IsVisualInstallerProductLicensed():\n\n" + e.Message, productName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Check throw the NSIS or the Inno Setup subprodut licence, return true if one if the Licence is Ok, false if trial
        /// </summary>
        /// <returns></returns>
        public static bool GetVisualInstallerProductLicensedDetails(string productName, string version, string releaseDate, out bool oNSIS, out bool oInnoSetup)
        {
            try
            {
                // Each out flag reports its own sub-product's key, and the return value is their
                // OR. Every path assigns both flags, including failed initialization and
                // exceptions, as C# requires for out parameters.
                if (InitAppProtectorModule(productName, LicenseProduct.enVisualAndInstaller, version, releaseDate) == true)
                {
                    oNSIS = ResultToBool(IsLicenseKeyValid(LicenseProduct.enVisualAndInstaller, LicenseSubProduct.enVisualInstallerNSIS, version, releaseDate.Trim()));
                    oInnoSetup = ResultToBool(IsLicenseKeyValid(LicenseProduct.enVisualAndInstaller, LicenseSubProduct.enVisualInstallerInnoSetup, version, releaseDate.Trim()));

                    if (oNSIS == true || oInnoSetup == true)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    oNSIS = false;
                    oInnoSetup = false;
                    return false;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Exception in AppProtectorInterface.GetVisualInstallerProductLicensedDetails():\n\n" + e.Message, productName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                oNSIS = false;
                oInnoSetup = false;
                return false;
            }
        }

        //-----------------------------
        // RAD Visual Installer
        //-----------------------------

        public static bool IsRADInstallerProductLicensed(string productName, string version, string releaseDate)
        {
            try
            {
                // Same check as the first product-specific method but under enRadInstaller; the
                // sub-product values queried are still the enVisualInstaller* members.
                if (InitAppProtectorModule(productName, LicenseProduct.enRadInstaller, version, releaseDate) == true)
                {
                    bool tLicensed_1 = ResultToBool(IsLicenseKeyValid(LicenseProduct.enRadInstaller, LicenseSubProduct.enVisualInstallerNSIS, version, releaseDate.Trim()));
                    bool tLicensed_2 = ResultToBool(IsLicenseKeyValid(LicenseProduct.enRadInstaller, LicenseSubProduct.enVisualInstallerInnoSetup, version, releaseDate.Trim()));

                    if (tLicensed_1 == true || tLicensed_2 == true)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Exception in AppProtectorInterface.IsRADInstallerProductLicensed():\n\n" + e.Message, productName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Mirrors the details method above for enRadInstaller: per-sub-product flags, their OR as
        /// the result, and both flags false on any failure.
        /// </summary>
        public static bool GetRADlInstallerProductLicensedDetails(string productName, string version, string releaseDate, out bool oNSIS, out bool oInnoSetup)
        {
            try
            {
                if (InitAppProtectorModule(productName, LicenseProduct.enRadInstaller, version, releaseDate) == true)
                {
                    oNSIS = ResultToBool(IsLicenseKeyValid(LicenseProduct.enRadInstaller, LicenseSubProduct.enVisualInstallerNSIS, version, releaseDate.Trim()));
                    oInnoSetup = ResultToBool(IsLicenseKeyValid(LicenseProduct.enRadInstaller, LicenseSubProduct.enVisualInstallerInnoSetup, version, releaseDate.Trim()));

                    if (oNSIS == true || oInnoSetup == true)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    oNSIS = false;
                    oInnoSetup = false;
                    return false;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Exception in AppProtectorInterface.GetRADlInstallerProductLicensedDetails():\n\n" + e.Message, productName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                oNSIS = false;
                oInnoSetup = false;
                return false;
            }
        }

        //-----------------------------
        // RAD Install Designer
        //-----------------------------

        public static bool IsInstallDesignerProductLicensed(string productName, string version, string releaseDate)
        {
            try
            {
                // Same two-key check under enInstallDesigner, again with the enVisualInstaller*
                // sub-product values; trial status does not count as licensed.
                if (InitAppProtectorModule(productName, LicenseProduct.enInstallDesigner, version, releaseDate) == true)
                {
                    bool tLicensed_1 = ResultToBool(IsLicenseKeyValid(LicenseProduct.enInstallDesigner, LicenseSubProduct.enVisualInstallerNSIS, version, releaseDate.Trim()));
                    bool tLicensed_2 = ResultToBool(IsLicenseKeyValid(LicenseProduct.enInstallDesigner, LicenseSubProduct.enVisualInstallerInnoSetup, version, releaseDate.Trim()));

                    if (tLicensed_1 == true || tLicensed_2 == true)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Exception in AppProtectorInterface.IsInstallDesignerProductLicensed():\n\n" + e.Message, productName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Mirrors the other details methods for enInstallDesigner, with both out flags false when
        /// initialization fails or an exception is caught.
        /// </summary>
        public static bool GetInstallDesignerProductLicensedDetails(string productName, string version, string releaseDate, out bool oNSIS, out bool oInnoSetup)
		{
            try
            {
                if (InitAppProtectorModule(productName, LicenseProduct.enInstallDesigner, version, releaseDate) == true)
                {
                    oNSIS = ResultToBool(IsLicenseKeyValid(LicenseProduct.enInstallDesigner, LicenseSubProduct.enVisualInstallerNSIS, version, releaseDate.Trim()));
                    oInnoSetup = ResultToBool(IsLicenseKeyValid(LicenseProduct.enInstallDesigner, LicenseSubProduct.enVisualInstallerInnoSetup, version, releaseDate.Trim()));

                    if (oNSIS == true || oInnoSetup == true)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    oNSIS = false;
                    oInnoSetup = false;
                    return false;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Exception in AppProtectorInterface.GetInstallDesignerProductLicensedDetails():\n\n" + e.Message, productName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                oNSIS = false;
                oInnoSetup = false;
                return false;
            }
        }
    } //--- class
    #endregion

    //------------------------------------------------------------

} //--- namespace
