/*
 * Checks whether newer releases of the main application and of the NSIS and Inno Setup compilers
 * exist, and reports them in message boxes. The constructor reads the installed compiler versions
 * from the registry and then hands itself to a VersionDownloader. OnGetLatestVersionFinished,
 * reached directly or through Invoke, takes the downloaded details for all three. It compares each
 * downloaded version with the installed one in its own try block and fills the message
 * placeholders through ReplaceVariables and then ReplaceVIVariables. It opens a download page when
 * the user asks. The remaining public methods forward to the downloader.
 */
using System;
using Microsoft.Win32;
using System.Windows.Forms;

namespace VisualInstaller
{
    /// <summary>
    /// Signature of the finish callback: a value that OnGetLatestVersionFinished casts to bool to
    /// decide whether dialogs appear, then the details for the main application, Inno Setup and
    /// NSIS, in that order.
    /// </summary>
    public delegate bool DelegateGetLatestVersionFinished(object withResult, DownloadInfo downloadInfo, DownloadInfo downloadInfoInoSetup, DownloadInfo downloadInfoNsis);

    public class ApplicationUpdater
    {
        /// <summary>
        /// Placeholders searched for in the downloaded message text; ReplaceVIVariables uses them
        /// bare for the main application.
        /// </summary>
        private string varName = "%NAME%";
        private string varDetail = "%DETAIL%";
        private string varPurchase = "%PURCHASE%";
        private string varLatestVersion = "%LATEST_VERSION%";
        private string varCurrentVersion = "%CURRENT_VERSION%";
        private string varDate = "%DATE%";
        private string varURL = "%URL%";
        private string varInstaller = "%INSTALLER%";
        private string varEmail = "%EMAIL%";

        /// <summary>
        /// A tool placeholder is a prefix joined to a bare one, e.g. %NSIS_ plus %NAME% gives
        /// %NSIS_%NAME%, which itself contains %NAME%; ReplaceVariables must run before
        /// ReplaceVIVariables, or that inner part would be replaced first.
        /// </summary>
        private string prefixNSIS = "%NSIS_";
        private string nameNSIS = "NSIS";

        private string prefixInnoSetup = "%INNO_";
        private string nameInnoSetup = "Inno Setup";
                
        private VersionDownloader versionDownloader = null;
        private Version currentVersion = null;
        private Version innoSetupVersion = null;
        private Version nsisVersion = null;

        public ApplicationUpdater(string xmlUrl, Version actualVersion)
        {
            // The installed versions are read before the downloader is created, so they are
            // already set when this instance is handed to it.
            currentVersion = actualVersion;
            innoSetupVersion = LoadInnoSetupVersion();
            nsisVersion = LoadNsisVersion();

            versionDownloader = new VersionDownloader(this, xmlUrl);
        }

        public ApplicationUpdater()
        {
            // Only the downloader is created; currentVersion and both tool versions stay null.
            versionDownloader = new VersionDownloader(this);
        }

        /// <summary>
        /// Returns true on 64 bit system.
        /// </summary>
        /// <returns></returns>
        static private bool Is64Bit()
        {
            // Tests the bitness of the running process, not of Windows: a 32-bit process on 64-bit
            // Windows gets false.
            return IntPtr.Size == 8;
        }

        /// <summary>
        /// Opens the web page (http or https address) in the default browser.
        /// </summary>
        /// <param name="url">Address of the page.</param>
        static private void OpenWebPage(string url)
        {
            Uri uri;
            // Anything that is not an absolute http or https address is ignored without feedback;
            // a valid one is passed to Process.Start, which opens it through the shell in the
            // default browser.
            if (Uri.TryCreate(url, UriKind.Absolute, out uri) &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                System.Diagnostics.Process.Start(uri.AbsoluteUri);
            }
        }

        /// <summary>
        /// Returns correct subkey path.
        /// </summary>
        /// <param name="key">Source BLOCK subkey.</param>
        /// <returns>Correct subkey in case of 64-bit system.</returns>
        static private string GetSubkeyPath(string key)
        {
            // A 64-bit process sees the 64-bit registry view, so 32-bit installs are looked up
            // under Wow6432Node, e.g. SOFTWARE\Wow6432Node\NSIS; a 32-bit process is redirected
            // there by Windows and uses the key unchanged.
            if (Is64Bit())
            {
                return String.Format("Wow6432Node\\{0}", key);
            }
            else
            {
                return key;
            }
        }

        /// <summary>
        /// Loads the NSIS version... 
        /// </summary>
        /// <returns></returns>
        static private Version LoadNsisVersion()
        {
            Version actualVersion = null;

            try
            {
                // A missing NSIS key gives null; anything that throws gives 0.0.0.0. A missing
                // value makes GetValue return null and ToString throw, and a non-numeric one makes
                // Int32.Parse throw.
                RegistryKey softwareKey = Registry.LocalMachine.OpenSubKey("SOFTWARE");
                RegistryKey nsisKey = softwareKey.OpenSubKey(GetSubkeyPath("NSIS"));
                if (nsisKey != null)
                {
                    int major = 0;
                    int minor = 0; 
                    int build = 0; 
                    int revision = 0;


                    // Each part stays 0 when its value converts to an empty string; e.g. major 3,
                    // minor 9, build 0 and revision 0 give 3.9.0.0.
                    String data = nsisKey.GetValue("VersionMajor").ToString();
                    if (!String.IsNullOrEmpty(data))
                    {
                        major = Int32.Parse(data);
                    }

                    data = nsisKey.GetValue("VersionMinor").ToString();
                    if (!String.IsNullOrEmpty(data))
                    {
                        minor = Int32.Parse(data);
                    }

                    data = nsisKey.GetValue("VersionBuild").ToString();
                    if (!String.IsNullOrEmpty(data))
                    {
                        build = Int32.Parse(data);
                    }

                    data = nsisKey.GetValue("VersionRevision").ToString();
                    if (!String.IsNullOrEmpty(data))
                    {
                        revision = Int32.Parse(data);
                    }

                    actualVersion = new Version(major, minor, build, revision);
                }
                else
                {
                    actualVersion = null;
                }
            }
            catch(Exception)
            {
                actualVersion = new Version(0, 0, 0, 0);
            }

            return actualVersion;
        }

        /// <summary>
        /// Loads the Inno Setup version...
        /// </summary>
        /// <returns></returns>
        static private Version LoadInnoSetupVersion()
        {
            Version actualVersion = null;

            try
            {
                RegistryKey softwareKey = Registry.LocalMachine.OpenSubKey("SOFTWARE");
                RegistryKey microsoftKey = softwareKey.OpenSubKey(GetSubkeyPath("Microsoft"));
                RegistryKey windowsKey = microsoftKey.OpenSubKey("Windows");
                RegistryKey currentVersionKey = windowsKey.OpenSubKey("CurrentVersion");
                RegistryKey uninstallKey = currentVersionKey.OpenSubKey("Uninstall");
                RegistryKey innoSetupKey = uninstallKey.OpenSubKey("Inno Setup 6_is1");

                if (innoSetupKey != null)
                {
                    String subVersion = innoSetupKey.GetValue("DisplayVersion").ToString();
                    if (!String.IsNullOrEmpty(subVersion))
                    {
                        subVersion = subVersion + ".0";
                        actualVersion = new Version(subVersion);
                    }
                }
                else
                {
                    actualVersion = null;
                }
            }
            catch(Exception)
            {
                actualVersion = new Version(0, 0, 0, 0);
            }

            return actualVersion;
        }        

        /// <summary>
        /// Returns true only when the main application is outdated, dialogs are enabled and the
        /// user answers Yes; every other outcome returns false. The three sections have separate
        /// try blocks, so an exception (a null installed version, a malformed message) silently
        /// ends only its own section.
        /// </summary>
        public bool OnGetLatestVersionFinished(object withResultBool, DownloadInfo downloadInfo, DownloadInfo downloadInfoInnoSetup, DownloadInfo downloadInfoNsis)
        {
            // This cast is outside every try block, so a first argument that isn't a bool throws
            // to the caller; Invoke catches that and returns false.
            bool showChanges = (bool)withResultBool;
            bool showChangeLog = false;

            // Visual & Installer Application Updater
            try
            {
                // error while downloading...
                if (downloadInfo.version == null || downloadInfo.isError || downloadInfo.installer.Length == 0)
                {
                    // With dialogs off, errors and up-to-date results pass silently. Only this
                    // section counts an empty installer field as a failed download; the tool
                    // sections test just version and isError.
                    if (showChanges)
                    {
                        MessageBox.Show("Error while looking for the newest version!", EvaluationInfo.coVisualInstaller,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {                    
                    // same or newer version we have...
                    if (currentVersion.CompareTo(downloadInfo.version) >= 0)
                    {
                        if (showChanges)
                        {
                            MessageBox.Show(String.Format("{0} is up to date.", EvaluationInfo.coVisualInstaller), EvaluationInfo.coVisualInstaller,
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                    else // older version we have... Ask for Changes
                    {
                        // The message is built even when dialogs are off.
                        string changes = ReplaceVIVariables(downloadInfo, downloadInfo.text);

                        if (showChanges)
                        {
                            // Yes makes the method return true, No opens the download page, Cancel
                            // does nothing.
                            DialogResult result = MessageBox.Show(changes, EvaluationInfo.coVisualInstaller, 
                                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Information);

                            if (result == DialogResult.Yes)
                            {
                                showChangeLog = true;
                            }
                            else if (result == DialogResult.No)
                            {
                                OpenWebPage(downloadInfo.url);
                            }
                        }
                    }                    
                }
            }
            catch(Exception)
            {
            }       
    
            // NSIS downloading...
            try
            {
                bool licensedNsis = AppProtector.AppProtectorInterface.IsModuleLicensed(EvaluationInfo.coVisualInstaller,
                             AppProtector.LicenseProduct.enVisualAndInstaller,
                             AppProtector.LicenseSubProduct.enVisualInstallerNSIS, "1.0.5.4", EvaluationInfo.coReleaseDate);

                if (licensedNsis)
                {
                    // error while downloading...
                    if (downloadInfoNsis.version == null || downloadInfoNsis.isError)
                    {
                        if (showChanges)
                        {
                            MessageBox.Show("Error while looking for the NSIS details!", EvaluationInfo.coVisualInstaller + " - " + nameNSIS,
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    else
                    {
                        // same or newer version we have...
                        if (nsisVersion.CompareTo(downloadInfoNsis.version) >= 0)
                        {
                            if (showChanges)
                            {
                                MessageBox.Show(String.Format("{0} is up to date.", nameNSIS), EvaluationInfo.coVisualInstaller + " - " + nameNSIS,
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                        }
                        else // older version we have... Ask for Changes
                        {
                            // The downloaded NSIS text may also use the bare main-application
                            // placeholders, which the second pass fills.
                            string changes = ReplaceVariables(false, prefixNSIS, downloadInfoNsis, downloadInfoNsis.text);
                            changes = ReplaceVIVariables(downloadInfo, changes);

                            if (showChanges)
                            {
                                // OK opens the NSIS download page; neither answer changes the
                                // return value.
                                DialogResult result = MessageBox.Show(changes,EvaluationInfo.coVisualInstaller + " - " + nameNSIS,
                                        MessageBoxButtons.OKCancel, MessageBoxIcon.Information);

                                if (result == DialogResult.OK)
                                {
                                    OpenWebPage(downloadInfoNsis.url);
                                }
                            }
                        }                    
                    }
                }
            }
            catch(Exception)
            {
            }

            // Inno Setup downloading...
            try
            {
                bool licensedInnoSetup = AppProtector.AppProtectorInterface.IsModuleLicensed(EvaluationInfo.coVisualInstaller,
                             AppProtector.LicenseProduct.enVisualAndInstaller,
                             AppProtector.LicenseSubProduct.enVisualInstallerInnoSetup, "1.0.5.4", EvaluationInfo.coReleaseDate);

                if (licensedInnoSetup)
                {
                    // error while downloading...
                    if (downloadInfoInnoSetup.version == null || downloadInfoInnoSetup.isError)
                    {
                        if (showChanges)
                        {
                            MessageBox.Show("Error while looking for the Inno Setup details!", EvaluationInfo.coVisualInstaller + " - " + nameInnoSetup,
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    else
                    {
                        // same or newer version we have...
                        if (innoSetupVersion.CompareTo(downloadInfoInnoSetup.version) >= 0)
                        {
                            // Same comparison as for NSIS, using the Inno Setup version padded to
                            // four parts by LoadInnoSetupVersion.
                            if (showChanges)
                            {
                                MessageBox.Show(String.Format("{0} is up to date.", nameInnoSetup), EvaluationInfo.coVisualInstaller + " - " + nameInnoSetup,
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                        }
                        else // older version we have... Ask for Changes
                        {
                            // isInnoSetup true selects the Inno Setup name and installed version
                            // for %INNO_%NAME% and %INNO_%CURRENT_VERSION%.
                            string changes = ReplaceVariables(true, prefixInnoSetup, downloadInfoInnoSetup, downloadInfoInnoSetup.text);
                            changes = ReplaceVIVariables(downloadInfo, changes);

                            if (showChanges)
                            {
                                DialogResult result = MessageBox.Show(changes, EvaluationInfo.coVisualInstaller + " - " + nameInnoSetup,
                                        MessageBoxButtons.OKCancel, MessageBoxIcon.Information);

                                if (result == DialogResult.OK)
                                {
                                    OpenWebPage(downloadInfoInnoSetup.url);
                                }
                            }
                        }                    
                    }
                }
            }
            catch(Exception)
            {
            }
                        
            return showChangeLog;
        }

        /// <summary>
        /// Replaces all the Visual & Installer variables with actual data...
        /// </summary>
        /// <param name="downloadInfo"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        private string ReplaceVIVariables(DownloadInfo downloadInfo, string message)
        {
            // Needs currentVersion and downloadInfo.version to be set; the callers check the
            // downloaded version first.
            message = message.Replace(varName, EvaluationInfo.coVisualInstaller);
            message = message.Replace(varCurrentVersion, currentVersion.ToString());
            message = message.Replace(varDetail, downloadInfo.detail);
            message = message.Replace(varLatestVersion, downloadInfo.version.ToString());
            string regInfo = String.Empty;
            // With no downloaded release value %PURCHASE% becomes empty; otherwise the license is
            // checked against the new version and release, and one of two notices, each opening
            // with a blank line, takes its place.
            if (!String.IsNullOrEmpty(downloadInfo.release))
            {
                if (AppProtector.AppProtectorInterface.IsVisualInstallerProductLicensed(EvaluationInfo.coVisualInstaller,
                                                 downloadInfo.version.ToString(), downloadInfo.release))
                {
                    regInfo = "\r\n\r\nYour License.key is valid for new version (You can use it without any restrictions).";
                }
                else
                {
                    regInfo = "\r\n\r\nYour License.key is out of Maintenance Period! You have to purchase new license (Maintenance renewal or Personal license) to use new version!";
                }
            }
            message = message.Replace(varPurchase, regInfo);
            // The date is written in the current culture's short date format.
            message = message.Replace(varDate, downloadInfo.date.ToShortDateString());
            message = message.Replace(varURL, downloadInfo.url);
            message = message.Replace(varInstaller, downloadInfo.installer);            
            message = message.Replace(varEmail, downloadInfo.email);            
            
            // HTML TEXT
            message = message.Replace("<br>", "{0}");
            // Line breaks become {0} marks for String.Format: <br> and a literal backslash-n pair
            // are marked, then a literal backslash-r left before a mark is dropped, so text
            // holding backslash-r backslash-n between a and b becomes a{0}b and ends as a, one
            // newline, b. Any other brace in the text makes String.Format throw, which the
            // caller's try block swallows.
            message = message.Replace("\\n", "{0}");
            message = message.Replace("\\r{0}", "{0}");

            return String.Format(message, Environment.NewLine);
        }

        /// <summary>
        /// Replaces all the variables...
        /// </summary>
        /// <param name="isInnoSetup"></param>
        /// <param name="prefix"></param>
        /// <param name="downloadInfo"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        private string ReplaceVariables(bool isInnoSetup, string prefix, DownloadInfo downloadInfo, string message)
        {
            // Only placeholders that carry the given prefix are replaced; the bare ones are left
            // for ReplaceVIVariables.
            if (isInnoSetup)
            {
                message = message.Replace(prefix + varName, nameInnoSetup);
                message = message.Replace(prefix + varCurrentVersion, innoSetupVersion.ToString());
            }
            else
            {
                message = message.Replace(prefix + varName, nameNSIS);
                message = message.Replace(prefix + varCurrentVersion, nsisVersion.ToString());
            }
            
            message = message.Replace(prefix + varDetail, downloadInfo.detail);
            message = message.Replace(prefix + varLatestVersion, downloadInfo.version.ToString());
            message = message.Replace(prefix + varDate, downloadInfo.date.ToShortDateString());
            message = message.Replace(prefix + varURL, downloadInfo.url);
            message = message.Replace(prefix + varInstaller, downloadInfo.installer);
            message = message.Replace(prefix + varEmail, downloadInfo.email);

            // HTML TEXT
            message = message.Replace("<br>", "{0}");
            message = message.Replace("\\n", "{0}");
            // Same line-break handling as ReplaceVIVariables, so the text reaches the second pass
            // with its newlines already in place.
            message = message.Replace("\\r{0}", "{0}");

            return String.Format(message, Environment.NewLine);
        }

        /// <summary>
        /// Stop the thread...
        /// </summary>
        public void Stop()
        {
            // Forwards to the downloader created in the constructor, as do the public methods
            // below.
            versionDownloader.StopThread();
        }

        /// <summary>
        /// Check for update (it can be called more times during application run...)
        /// </summary>
        /// <returns></returns>
        public void CheckForUpdate(bool withResult)
        {
            versionDownloader.OnGetLatestVersion(withResult);
        }

        /// <summary>
        /// Shows the Tip dialog for the user...
        /// </summary>
        public void ShowTipOfTheDay()
        {
            versionDownloader.OnShowTipOfTheDay();
        }

        /// <summary>
        /// Shows the Settings dialog for the user...
        /// </summary>
        public void ShowSettingsDialog()
        {
            versionDownloader.OnShowSettingsDialog();
        }

		/// <summary>
		/// Shows the trial upgrade dialog for the user...
		/// </summary>
		public void ShowTrialMessage(string trialMessage)
		{
			versionDownloader.OnShowTrialMessage(trialMessage);
		}

        /// <summary>
        /// Selects the possibility to invoke synchronously the download methods... 
        /// </summary>
        /// <param name="delegateGetLatestVersionFinished"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public bool Invoke(DelegateGetLatestVersionFinished delegateGetLatestVersionFinished, params object[] parameters)
        {
            try
            {
                // The delegate argument is never called; OnGetLatestVersionFinished runs directly
                // on the calling thread. Parameters must be the bool, then the main, Inno Setup
                // and NSIS details. Fewer than four, or a first one that isn't a bool, end in
                // false. A later one that isn't a DownloadInfo becomes null.
                return OnGetLatestVersionFinished(parameters[0], parameters[1] as DownloadInfo, parameters[2] as DownloadInfo, parameters[3] as DownloadInfo);
            }
            catch(Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// True when both compilers are installed: a version above 0.0.0.0 (what a failed read
        /// gives) is read from the registry for each.
        /// </summary>
        public static bool IsInnoSetupAndNsisInstalled()
        {
            var none = new Version(0, 0, 0, 0);
            Version innoSetup = LoadInnoSetupVersion(), nsis = LoadNsisVersion();
            // The null checks cover an absent key, which the loaders report as null rather than
            // 0.0.0.0.
            return innoSetup != null && innoSetup > none && nsis != null && nsis > none;
        }
    }
}
