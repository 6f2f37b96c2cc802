/*
 * Keeps user settings in the current user's registry and finds the folder of the GIW helper DLLs
 * in the machine or user registry. The static constructor creates one shared instance. Each Save
 * and Load call opens and disposes the whole key chain SOFTWARE, vendor key, product key, Settings
 * on its own. General settings sit directly under Settings, while NSIS and Inno Setup settings sit
 * in subkeys of those names. Loads fall back to the DefaultValues table when nothing can be read,
 * saves swallow every failure, and the DLL folder is cached in a static field shared by both GIW
 * checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using AppProtector;

namespace VisualInstaller.Settings
{
	/// <summary>
    /// Singleton trieda ktorá obsahuje nastavenia z Registrov.
	/// </summary>
    public sealed class SettingsManager
    {
        /// <summary>
        /// File names appended to the cached folder to form the full DLL paths that the GIW checks
        /// test for on disk.
        /// </summary>
        private const string coViGiwNsisDll = "viGiwNSIS.dll";
        private const string coViGiwInnoSetupDll = "viGiwInnoSetup.dll";
        private static readonly SettingsManager instance;
        /// <summary>
        /// Default text for each listed setting, used when a Load call finds nothing. Every entry
        /// is a bool string, so the int and string defaults for these keys are also "true" or
        /// "false".
        /// </summary>
        private Dictionary<SettingsValues, string> DefaultValues;
        /// <summary>
        /// Cached DLL folder shared by both GIW checks. An empty string means not read yet or not
        /// found, and the checks then query the registry again.
        /// </summary>
        private static string mPath;

        /// <summary>
        /// The runtime runs the static constructor once, before the first use of any member, so
        /// Instance returns one object without any locking of its own.
        /// </summary>
        static SettingsManager()
        {
            instance = new SettingsManager();
            mPath = string.Empty;
        }

        /// <summary>
        /// Konštruktor triedy.
        /// </summary>
        private SettingsManager()
        {
            DefaultValues = new Dictionary<SettingsValues, string>();
            DefaultValues.Add(SettingsValues.HighlightWordUnderCursor, "false");
            DefaultValues.Add(SettingsValues.MatchBraces, "true");
            DefaultValues.Add(SettingsValues.ShowTipOfTheDay, "true");
            DefaultValues.Add(SettingsValues.CheckForNewVersion, "true");
            DefaultValues.Add(SettingsValues.ColorizeOutput, "true");
            DefaultValues.Add(SettingsValues.AutomaticOutlining, "true");
            DefaultValues.Add(SettingsValues.ShowParameterInfo, "true");
            DefaultValues.Add(SettingsValues.ParametersInNavigationBars, "false");
            DefaultValues.Add(SettingsValues.CodePreviewInReferences, "true");
            DefaultValues.Add(SettingsValues.VariableTypeInNavBars, "true");
            DefaultValues.Add(SettingsValues.DarkTheme, "false");
            DefaultValues.Add(SettingsValues.QuickActionsSection, "false");
        }

        /// <summary>
        /// Statická inštancia triedy.
        /// </summary>
        public static SettingsManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// A pointer size of 8 means a 64-bit process. In that case GetSubkeyPath puts the vendor
        /// key under Wow6432Node, so a key name "X" becomes "Wow6432Node\X"; in a 32-bit process it
        /// stays "X".
        /// </summary>
        private static bool Is64Bit() { return System.IntPtr.Size == 8; }
        private static string GetSubkeyPath(string key) { return Is64Bit() ? string.Format("Wow6432Node\\{0}", key) : key; }

        #region Save Methods

        /// <summary>
        /// Uloží aktuálne informácie do registrov.
        /// </summary>
        public void SaveBool(SettingsPath path, SettingsValues key, bool value)
        {
            // A denied write or any other exception ends the save silently in the empty catch, and
            // the caller gets no result to check.
            try
            {
                // Opens HKCU\SOFTWARE\[Wow6432Node\]calleFen\Visual & Installer\Settings, with
                // only Settings writable. A missing intermediate key gives null, and the next call
                // throws into the catch.
                using RegistryKey SOFTWARE = Registry.CurrentUser.OpenSubKey("SOFTWARE");
                using RegistryKey calleFen = SOFTWARE.OpenSubKey(GetSubkeyPath("calleFen"));
                using RegistryKey visualInstaller = calleFen.OpenSubKey("Visual & Installer");
                using RegistryKey settings = visualInstaller.OpenSubKey("Settings", true);

                if (settings != null)
                {
                    if (path == SettingsPath.General)
                    {
                        // Bools are stored as DWORD 1 or 0, which LoadBool reads back through its
                        // "1" and "0" checks.
                        settings.SetValue(key.ToString(), value ? 1 : 0, RegistryValueKind.DWord);
                    }
                    else
                    {
                        string subKeyName = string.Empty;

                        // Only Nsis and InnoSetup map to subkey names; any other non-General path
                        // leaves the name empty.
                        if (path == SettingsPath.Nsis) subKeyName = "NSIS"; else if (path == SettingsPath.InnoSetup) subKeyName = "Inno Setup";

                        using RegistryKey child = settings.OpenSubKey(subKeyName, true);
                        // The subkey is opened for writing but never created, so when it does not
                        // exist the value is not written.
                        if (child != null)
                        {
                            child.SetValue(key.ToString(), value ? 1 : 0, RegistryValueKind.DWord);
                        }
                    }

                }
            }
            catch (Exception)
            {
                // captures exception if something bad happens.
                // lets do this to catch permissions problems.
            }
        }

        /// <summary>
        /// Uloží aktuálne informácie do registrov.
        /// </summary>
        public void SaveInt(SettingsPath path, SettingsValues key, int value)
        {
            // Uses the same key chain and path choice as SaveBool; the int is written as a DWORD
            // unchanged.
            try
            {
                using RegistryKey SOFTWARE = Registry.CurrentUser.OpenSubKey("SOFTWARE");
                using RegistryKey calleFen = SOFTWARE.OpenSubKey(GetSubkeyPath("calleFen"));
                using RegistryKey visualInstaller = calleFen.OpenSubKey("Visual & Installer");
                using RegistryKey settings = visualInstaller.OpenSubKey("Settings", true);

                if (settings != null)
                {
                    if (path == SettingsPath.General)
                    {
                        settings.SetValue(key.ToString(), value, RegistryValueKind.DWord);
                    }
                    else
                    {
                        string subKeyName = string.Empty;

                        if (path == SettingsPath.Nsis) subKeyName = "NSIS"; else if (path == SettingsPath.InnoSetup) subKeyName = "Inno Setup";

                        using RegistryKey child = settings.OpenSubKey(subKeyName, true);
                        if (child != null)
                        {
                            child.SetValue(key.ToString(), value, RegistryValueKind.DWord);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // captures exception if something bad happens.
                // lets do this to catch permissions problems.
            }
        }

        /// <summary>
        /// Uloží aktuálne informácie do registrov.
        /// </summary>
        public void SaveString(SettingsPath path, SettingsValues key, string value)
        {
            // Uses the same key chain and path choice as SaveBool, but the text is written as a
            // string value.
            try
            {
                using RegistryKey SOFTWARE = Registry.CurrentUser.OpenSubKey("SOFTWARE");
                using RegistryKey calleFen = SOFTWARE.OpenSubKey(GetSubkeyPath("calleFen"));
                using RegistryKey visualInstaller = calleFen.OpenSubKey("Visual & Installer");
                using RegistryKey settings = visualInstaller.OpenSubKey("Settings", true);

                if (settings != null)
                {
                    if (path == SettingsPath.General)
                    {
                        settings.SetValue(key.ToString(), value, RegistryValueKind.String);
                    }
                    else
                    {
                        string subKeyName = string.Empty;

                        if (path == SettingsPath.Nsis) subKeyName = "NSIS"; else if (path == SettingsPath.InnoSetup) subKeyName = "Inno Setup";

                        using RegistryKey child = settings.OpenSubKey(subKeyName, true);
                        if (child != null)
                        {
                            child.SetValue(key.ToString(), value, RegistryValueKind.String);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // captures exception if something bad happens.
                // lets do this to catch permissions problems.
            }
        }

        #endregion

        #region Load Methods

        /// <summary>
        /// Nahrá aktuálne informácie z registrov.
        /// </summary> 
        public bool LoadBool(SettingsPath path, SettingsValues key)
        {
            // Starts empty so that an absent Settings key or subkey, which leaves value untouched,
            // ends in the default branch below.
            string value = string.Empty;

            try
            {
                using RegistryKey SOFTWARE = Registry.CurrentUser.OpenSubKey("SOFTWARE");
                using RegistryKey calleFen = SOFTWARE.OpenSubKey(GetSubkeyPath("calleFen"));
                using RegistryKey visualInstaller = calleFen.OpenSubKey("Visual & Installer");
                using RegistryKey settings = visualInstaller.OpenSubKey("Settings");

                if (settings != null)
                {
                    if (path == SettingsPath.General)
                    {
                        // GetValue returns null for a missing value name. Calling ToString on that
                        // null throws into the catch, which supplies the default.
                        value = settings.GetValue(key.ToString()).ToString();
                    }
                    else
                    {
                        string subKeyName = string.Empty;

                        if (path == SettingsPath.Nsis) subKeyName = "NSIS"; else if (path == SettingsPath.InnoSetup) subKeyName = "Inno Setup";

                        using RegistryKey child = settings.OpenSubKey(subKeyName);
                        if (child != null)
                        {
                            value = child.GetValue(key.ToString()).ToString();
                        }
                    }

                }
            }
            catch (Exception)
            {
                // captures exception if something bad happens.
                // if key is missing write in default value
                value = GetDefaultBoolValue(key);
            }
            

            // Empty text comes from an absent Settings key or subkey, and is replaced by the table
            // default parsed as a bool. A key without an entry gets "false".
            if (string.IsNullOrEmpty(value))
            {
                return bool.Parse(GetDefaultBoolValue(key));
            }

            // for backward compatibility
            if (value == "1")
                return true;
            // Values written by SaveBool come back from the DWORD as "1" or "0". Text such as
            // "True" or "false" is handled by TryParse below.
            if (value == "0")
                return false;

            // Any other text, such as "yes", fails TryParse and leaves result false.
            bool result = false;
            bool.TryParse(value, out result);

            return result;
        }

        /// <summary>
        /// Nahrá aktuálne informácie z registrov.
        /// </summary> 
        public int LoadInt(SettingsPath path, SettingsValues key)
        {
            // Same lookup as LoadBool. A missing value throws in ToString, and the catch takes the
            // int default, which is "0" for a key not in the table.
            string value = string.Empty;

            try
            {
                using RegistryKey SOFTWARE = Registry.CurrentUser.OpenSubKey("SOFTWARE");
                using RegistryKey calleFen = SOFTWARE.OpenSubKey(GetSubkeyPath("calleFen"));
                using RegistryKey visualInstaller = calleFen.OpenSubKey("Visual & Installer");
                using RegistryKey settings = visualInstaller.OpenSubKey("Settings");

                if (settings != null)
                {
                    if (path == SettingsPath.General)
                    {
                        value = settings.GetValue(key.ToString()).ToString();
                    }
                    else
                    {
                        string subKeyName = string.Empty;

                        if (path == SettingsPath.Nsis) subKeyName = "NSIS"; else if (path == SettingsPath.InnoSetup) subKeyName = "Inno Setup";

                        using RegistryKey child = settings.OpenSubKey(subKeyName);
                        if (child != null)
                        {
                            value = child.GetValue(key.ToString()).ToString();
                        }
                    }

                }
            }
            catch (Exception)
            {
                // captures exception if something bad happens.
                // if key is missing write in default value
                value = GetDefaultIntValue(key);
            }

            if (string.IsNullOrEmpty(value))
            {
                return int.Parse(GetDefaultIntValue(key));
            }

            // Parsing happens outside the try, so stored text that is not a decimal integer makes
            // int.Parse throw to the caller.
            return int.Parse(value);
        }

        /// <summary>
        /// Nahrá aktuálne informácie z registrov.
        /// </summary> 
        public string LoadString(SettingsPath path, SettingsValues key)
        {
            // Same lookup as LoadBool, but the text is returned as read, with no parsing.
            string value = string.Empty;

            try
            {
                using RegistryKey SOFTWARE = Registry.CurrentUser.OpenSubKey("SOFTWARE");
                using RegistryKey calleFen = SOFTWARE.OpenSubKey(GetSubkeyPath("calleFen"));
                using RegistryKey visualInstaller = calleFen.OpenSubKey("Visual & Installer");
                using RegistryKey settings = visualInstaller.OpenSubKey("Settings");

                if (settings != null)
                {
                    if (path == SettingsPath.General)
                    {
                        // A missing value throws in ToString and yields the table default, or an
                        // empty string for a key without an entry. An absent Settings key or
                        // subkey returns the initial empty string instead.
                        value = settings.GetValue(key.ToString()).ToString();
                    }
                    else
                    {
                        string subKeyName = string.Empty;

                        if (path == SettingsPath.Nsis) subKeyName = "NSIS"; else if (path == SettingsPath.InnoSetup) subKeyName = "Inno Setup";

                        using RegistryKey child = settings.OpenSubKey(subKeyName);
                        if (child != null)
                        {
                            value = child.GetValue(key.ToString()).ToString();
                        }
                    }

                }
            }
            catch (Exception)
            {
                // captures exception if something bad happens.
                // just reads default value from Dictionary
                value = GetDefaultStringValue(key);
            }

            return value;
        }

        #endregion

        #region Default Value Methods

        /// <summary>
        /// Vráti predvolenú hodnotu pre daný kľúč ako int.
        /// </summary>
        public string GetDefaultIntValue(SettingsValues key)
        {
            // Returns the table text when the key has an entry, otherwise "0".
            string value = string.Empty;
            if (DefaultValues.TryGetValue(key, out value))
                return value;

            return "0";
        }

        /// <summary>
        /// Vráti predvolenú hodnotu pre daný kľúč ako boolean.
        /// </summary>
        public string GetDefaultBoolValue(SettingsValues key)
        {
            // Returns the table text, or "false" when there is no entry, so the bool.Parse in
            // LoadBool gets parseable text for any key.
            string value = string.Empty;
            if (DefaultValues.TryGetValue(key, out value))
                return value;

            return "false";
        }

        /// <summary>
        /// Vráti predvolenú hodnotu pre daný kľúč ako string.
        /// </summary>
        public string GetDefaultStringValue(SettingsValues key)
        {
            // Returns the table text, or an empty string when the key has no entry.
            string value = string.Empty;
            if (DefaultValues.TryGetValue(key, out value))
                return value;

            return string.Empty;
        }

        #endregion

        #region GIW Section

        /// <summary>
        /// Vráti informáciu o nahraní GIW pre NSIS DLL knižnice.
        /// </summary>
        public bool IsGIWforNSISLoaded()
        {
            // mPath is read lazily and read again whenever it is empty, so a folder that appears
            // in the registry after an earlier failed check is found on a later call.
            if (string.IsNullOrEmpty(mPath))
            {
                // nenacital sa z registra, nieje v registry, alebo je str. adresa chybna?, precitame znovu..
                mPath = ReadPathFromRegistry();
            }

            if (string.IsNullOrEmpty(mPath))
                return false;

            // The machine-registry lookup ends the folder with a backslash, so plain concatenation
            // gives a full path such as "C:\Tools\viGiwNSIS.dll".
            string fullPath = mPath + coViGiwNsisDll;            

            // The folder is passed to Win32NativeLibraryForAppProtector.SetDllDirectory only when
            // the DLL file exists. The returned flag reflects only this file check.
            bool isLoaded = File.Exists(fullPath);
            if (isLoaded)
            {
                // Set the DLL path
                Win32NativeLibraryForAppProtector.SetDllDirectory(mPath);
            }

            return isLoaded;
        }

        /// <summary>
        /// Vráti informáciu o nahraní GIW pre Inno Setup DLL knižnice.
        /// </summary>
        public bool IsGIWforInnoSetupLoaded()
        {
            // Same lazy lookup through the shared mPath as IsGIWforNSISLoaded, but it tests for
            // the Inno Setup DLL instead.
            if (string.IsNullOrEmpty(mPath))
            {
                // nenacital sa z registra, nieje v registry, alebo je str. adresa chybna?, precitame znovu..
                mPath = ReadPathFromRegistry();
            }

            if (string.IsNullOrEmpty(mPath))
                return false;

            string fullPath = mPath + coViGiwInnoSetupDll;

            bool isLoaded = File.Exists(fullPath);
            if (isLoaded)
            {
                // Set the DLL path
                Win32NativeLibraryForAppProtector.SetDllDirectory(mPath);
            }

            return isLoaded;
        }

        /// <summary>
        /// Načíta umiestnenie DLL giw z registra Machine alebo v prípade chyby aj User.
        /// </summary>
        public string ReadPathFromRegistry()
        {
            // Reads the product key's Path value from HKEY_LOCAL_MACHINE first. When that yields
            // nothing, it reads the same value from HKEY_CURRENT_USER.
            string path = null;

            // A missing key at any level makes the next OpenSubKey call throw on null. A missing
            // Path value makes ToString throw. In both cases the catch sets an empty path.
            try
            {
                // PRIMARY. skontrolujeme 32 biit machinu
                using RegistryKey SOFTWARE = Registry.LocalMachine.OpenSubKey("SOFTWARE");
                using RegistryKey calleFen = SOFTWARE.OpenSubKey(GetSubkeyPath("calleFen"));
                using RegistryKey visualInstaller = calleFen.OpenSubKey("Visual & Installer");

                if (visualInstaller != null)
                {
                    path = visualInstaller.GetValue("Path").ToString();
                    // A backslash is appended unless one is already there: "C:\Tools" and
                    // "C:\Tools\" both give "C:\Tools\", and a share's "\\server\Tools" keeps its "\\".
                    if (!path.EndsWith("\\"))
                        path += "\\";
                }
            }
            catch (Exception)
            {
                // ked sa nenajde cesta tak dame cestu ako prazdny string
                path = string.Empty;
            }

            // The current-user lookup runs only when the machine lookup left path null or empty.
            // That includes the case where the product key is absent and path stays null.
            if (string.IsNullOrEmpty(path))
            {
                // Ďalej skontrolujeme pre 32 bit user verziu :(
                try
                {
                    using RegistryKey SOFTWARE = Registry.CurrentUser.OpenSubKey("SOFTWARE");
                    using RegistryKey calleFen = SOFTWARE.OpenSubKey(GetSubkeyPath("calleFen"));
                    using RegistryKey visualInstaller = calleFen.OpenSubKey("Visual & Installer");

                    if (visualInstaller != null)
                    {
                        path = visualInstaller.GetValue("Path").ToString();
                        path += "\\";
                    }
                }
                catch (Exception)
                {
                    // ked sa nenajde cesta tak dame cestu ako prazdny string
                    path = string.Empty;
                }
            }

            // The result is stored in the shared static field even when this method is called
            // directly. It is empty when neither hive holds a path, and it replaces any earlier
            // value.
            mPath = path;

            return path;
        }

        #endregion
    }
}
