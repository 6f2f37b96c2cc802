/*
 * Reads and writes per-user settings as registry values. The chain runs from HKCU\SOFTWARE to a
 * product key named by PackageHelpers.enUniCode (prefixed with Wow6432Node in a 64-bit process),
 * then to the enCaption key and its Settings key. General settings sit directly in Settings, while
 * NSIS and Inno Setup settings sit in subkeys of those names. Every save and load walks this chain
 * afresh and swallows any exception; the loads fall back to a built-in defaults table. A second
 * part finds the install folder from a Path value, HKLM first, caches it in a static field, and
 * checks there for the two helper DLLs.
 */
using System;
using Microsoft.Win32;
using System.Collections.Generic;

namespace VisualInstaller.Settings
{
    public sealed class SettingsManager
    {
        /// <summary>
        /// File names appended to the folder from ReadPathFromRegistry, which is expected to end in
        /// a backslash.
        /// </summary>
        private const string coViGiwNsisDll = "viGiwNSIS.dll";
        private const string coViGiwInnoSetupDll = "viGiwInnoSetup.dll";

        /// <summary>
        /// Created once when the type initialises. The private constructor leaves Instance as the
        /// only way to reach it.
        /// </summary>
        private static readonly SettingsManager instance = new SettingsManager();
        /// <summary>
        /// Default text for each setting, shared by the three GetDefault methods. The entries are
        /// "true" or "false" strings, which bool.Parse accepts.
        /// </summary>
        private Dictionary<SettingsValues, string> DefaultValues;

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

        public static SettingsManager Instance
        {
            get
            {
                return instance;
            }
        }

        private static bool Is64Bit()
        {
            // Pointer size reflects the running process, not the OS: 8 bytes in a 64-bit process,
            // 4 in a 32-bit one.
            return IntPtr.Size == 8; // 64-bit
        }

        private static string GetSubkeyPath(string key)
        {
            if (Is64Bit() == true)
            {
                // For example, a key name X becomes Wow6432Node\X in a 64-bit process and stays X
                // in a 32-bit one.
                return string.Format(@"Wow6432Node\{0}", key);
            }
            else
            {
                return key;
            }
        }
        
        public void SaveBool(SettingsPath path, SettingsValues key, bool value)
        {
            try
            {
                // Every key in the chain opens read-only except Settings, which opens writable. A
                // missing key before Settings yields null, so the next OpenSubKey call throws and
                // the catch ends the save with nothing written.
                using var userSettingsKey = Registry.CurrentUser.OpenSubKey("SOFTWARE");
                using var profilesKey = userSettingsKey.OpenSubKey(GetSubkeyPath(PackageHelpers.enUniCode));
                using var sideProfileKey = profilesKey.OpenSubKey(PackageHelpers.enCaption);
                using var settingsKey = sideProfileKey.OpenSubKey("Settings", true);

                // A missing Settings key returns null without an exception, so the save does
                // nothing.
                if (settingsKey != null)
                {
                    if (path == SettingsPath.General)
                    {

                        // Booleans are stored as DWORD 1 or 0, the form LoadBool checks first. The
                        // value name is the enum member's name.
                        settingsKey.SetValue(key.ToString(), value ? 1 : 0, RegistryValueKind.DWord);
                    }
                    else
                    {
                        string subKeyName = string.Empty;

                        // The section subkey is chosen by path: "NSIS" or "Inno Setup".
                        if (path == SettingsPath.Nsis)
                            subKeyName = "NSIS";
                        else if (path == SettingsPath.InnoSetup)
                            subKeyName = "Inno Setup";

                        using var innerSubKey = settingsKey.OpenSubKey(subKeyName, true);
                        // A missing section subkey is not created, and the value is dropped.
                        if (innerSubKey != null)
                        {
                            innerSubKey.SetValue(key.ToString(), value ? 1 : 0, RegistryValueKind.DWord);
                        }
                    }
                }
            }
            catch (Exception)
            { 

            }
        }

        /// <summary>
        /// Same key walk and failure handling as SaveBool. The int is written unchanged as a DWORD.
        /// </summary>
        public void SaveInt(SettingsPath path, SettingsValues key, int value)
        {
            try
            {
                using var userSettingsKey = Registry.CurrentUser.OpenSubKey("SOFTWARE");
                using var profilesKey = userSettingsKey.OpenSubKey(GetSubkeyPath(PackageHelpers.enUniCode));
                using var sideProfileKey = profilesKey.OpenSubKey(PackageHelpers.enCaption);
                using var settingsKey = sideProfileKey.OpenSubKey("Settings", true);

                if (settingsKey != null)
                {
                    if (path == SettingsPath.General)
                    {

                        settingsKey.SetValue(key.ToString(), value, RegistryValueKind.DWord);
                    }
                    else
                    {
                        string subKeyName = string.Empty;

                        if (path == SettingsPath.Nsis)
                            subKeyName = "NSIS";
                        else if (path == SettingsPath.InnoSetup)
                            subKeyName = "Inno Setup";

                        using var innerSubKey = settingsKey.OpenSubKey(subKeyName, true);
                        if (innerSubKey != null)
                        {
                            innerSubKey.SetValue(key.ToString(), value, RegistryValueKind.DWord);
                        }
                    }
                }
            }
            catch (Exception)
            { 

            }
        }

        /// <summary>
        /// Same walk again, storing the text as a string (REG_SZ) value.
        /// </summary>
        public void SaveString(SettingsPath path, SettingsValues key, string value)
        {
            try
            {
                using var userSettingsKey = Registry.CurrentUser.OpenSubKey("SOFTWARE");
                using var profilesKey = userSettingsKey.OpenSubKey(GetSubkeyPath(PackageHelpers.enUniCode));
                using var sideProfileKey = profilesKey.OpenSubKey(PackageHelpers.enCaption);
                using var settingsKey = sideProfileKey.OpenSubKey("Settings", true);

                if (settingsKey != null)
                {
                    if (path == SettingsPath.General)
                    {

                        settingsKey.SetValue(key.ToString(), value, RegistryValueKind.String);
                    }
                    else
                    {
                        string subKeyName = string.Empty;

                        if (path == SettingsPath.Nsis)
                            subKeyName = "NSIS";
                        else if (path == SettingsPath.InnoSetup)
                            subKeyName = "Inno Setup";

                        using var innerSubKey = settingsKey.OpenSubKey(subKeyName, true);
                        if (innerSubKey != null)
                        {
                            innerSubKey.SetValue(key.ToString(), value, RegistryValueKind.String);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }        
        
        public bool LoadBool(SettingsPath path, SettingsValues key)
        {
            string subValue = string.Empty;

            try
            {
                using var userSettingsKey = Registry.CurrentUser.OpenSubKey("SOFTWARE");
                using var profilesKey = userSettingsKey.OpenSubKey(GetSubkeyPath(PackageHelpers.enUniCode));
                using var sideProfileKey = profilesKey.OpenSubKey(PackageHelpers.enCaption);
                // Unlike in the saves, Settings opens read-only here.
                using var settingsKey = sideProfileKey.OpenSubKey("Settings");

                if (settingsKey != null)
                {
                    if (path == SettingsPath.General)
                    {
                        // A missing value makes GetValue return null, so ToString throws and the
                        // catch supplies the default text.
                        subValue = settingsKey.GetValue(key.ToString()).ToString();
                    }
                    else
                    {
                        string subKeyName = string.Empty;

                        if (path == SettingsPath.Nsis)
                            subKeyName = "NSIS";
                        else if (path == SettingsPath.InnoSetup)
                            subKeyName = "Inno Setup";

                        using var innerSubKey = settingsKey.OpenSubKey(subKeyName);
                        if (innerSubKey != null)
                        {
                            subValue = innerSubKey.GetValue(key.ToString()).ToString();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure along the chain, including a missing product key or value, replaces
                // the text with this key's default.
                subValue = GetDefaultBoolValue(key);
            }

            // The text stays empty when Settings or the section subkey is missing, because no
            // exception occurs then. The default is parsed instead; for example, MatchBraces gives
            // true.
            if (string.IsNullOrEmpty(subValue))
            {
                return bool.Parse(GetDefaultBoolValue(key));
            }
            else if (subValue == "1")
            {
                // A DWORD 1 read back through ToString gives "1", so the form SaveBool writes maps
                // straight to true.
                return true;
            }
            else if (subValue == "0")
            {
                return false;
            }
            else
            {
                // Other text goes through bool.TryParse. "True" or "false" in any case parse,
                // while anything else, such as "yes" or "2", gives false.
                bool myBool = false;
                bool.TryParse(subValue, out myBool);
                return myBool; 
            }
        }

        public int LoadInt(SettingsPath path, SettingsValues key)
        {
            string subValue = string.Empty;

            try
            {
                using var userSettingsKey = Registry.CurrentUser.OpenSubKey("SOFTWARE");
                using var profilesKey = userSettingsKey.OpenSubKey(GetSubkeyPath(PackageHelpers.enUniCode));
                using var sideProfileKey = profilesKey.OpenSubKey(PackageHelpers.enCaption);
                using var settingsKey = sideProfileKey.OpenSubKey("Settings");

                if (settingsKey != null)
                {
                    if (path == SettingsPath.General)
                    {
                        subValue = settingsKey.GetValue(key.ToString()).ToString();
                    }
                    else
                    {
                        string subKeyName = string.Empty;

                        if (path == SettingsPath.Nsis)
                            subKeyName = "NSIS";
                        else if (path == SettingsPath.InnoSetup)
                            subKeyName = "Inno Setup";

                        using var innerSubKey = settingsKey.OpenSubKey(subKeyName);
                        if (innerSubKey != null)
                        {
                            subValue = innerSubKey.GetValue(key.ToString()).ToString();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Falls back to the default text, which is "0" for keys absent from the table.
                subValue = GetDefaultIntValue(key);
            }

            // int.Parse runs outside the try, so a stored or default text that isn't an integer
            // throws to the caller.
            if (string.IsNullOrEmpty(subValue))
            {
                return int.Parse(GetDefaultIntValue(key));
            }
            else
            {
                return int.Parse(subValue);
            }
        }

        public string LoadString(SettingsPath path, SettingsValues key)
        {
            string subValue = string.Empty;

            try
            {
                using var userSettingsKey = Registry.CurrentUser.OpenSubKey("SOFTWARE");
                using var profilesKey = userSettingsKey.OpenSubKey(GetSubkeyPath(PackageHelpers.enUniCode));
                using var sideProfileKey = profilesKey.OpenSubKey(PackageHelpers.enCaption);
                using var settingsKey = sideProfileKey.OpenSubKey("Settings");

                if (settingsKey != null)
                {
                    if (path == SettingsPath.General)
                    {
                        subValue = settingsKey.GetValue(key.ToString()).ToString();
                    }
                    else
                    {
                        string subKeyName = string.Empty;

                        if (path == SettingsPath.Nsis)
                            subKeyName = "NSIS";
                        else if (path == SettingsPath.InnoSetup)
                            subKeyName = "Inno Setup";

                        using var innerSubKey = settingsKey.OpenSubKey(subKeyName);
                        if (innerSubKey != null)
                        {
                            subValue = innerSubKey.GetValue(key.ToString()).ToString();
                        }
                    }
                }
            }
            catch (Exception)
            {
                subValue = GetDefaultStringValue(key);
            }

            // Unlike LoadBool and LoadInt, an empty result is returned as is when Settings or the
            // section subkey is missing; the default is used only after an exception.
            return subValue;
        }

        /// <summary>
        /// The three default getters read the same table. They differ only in the text returned for
        /// keys not in it: "0", "false" or the empty string.
        /// </summary>
        public string GetDefaultIntValue(SettingsValues key)
        {
            string value;
            if (DefaultValues.TryGetValue(key, out value))
            {
                return value;
            }
            else
            {
                return "0";
            }
        }

        public string GetDefaultBoolValue(SettingsValues key)
        {
            string value;
            if (DefaultValues.TryGetValue(key, out value))
            {
                return value;
            }
            else
            {
                return "false";
            }
        }

        public string GetDefaultStringValue(SettingsValues key)
        {
            string value;
            if (DefaultValues.TryGetValue(key, out value))
            {
                return value;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Install folder shared by both DLL checks and all callers. It stays empty until a lookup
        /// succeeds, and each check reads the registry again while it is empty.
        /// </summary>
        private static string mPath = string.Empty;

        public bool IsGIWforNSISLoaded()
        {
            if (string.IsNullOrEmpty(mPath))
            {
                mPath = ReadPathFromRegistry();
            }

            // Finding no folder in either hive means the DLL check fails at once.
            if (string.IsNullOrEmpty(mPath))
                return false;

            string fullPathToDllFile = mPath + coViGiwNsisDll;

            bool viGiwNSIS_dll = System.IO.File.Exists(fullPathToDllFile);

            if (viGiwNSIS_dll == true)
            {
                // The folder is passed to SetDllDirectory only when the DLL file exists there.
                AppProtector.Win32NativeLibraryForAppProtector.SetDllDirectory(mPath);
            }

            return viGiwNSIS_dll;
        }        
        
        /// <summary>
        /// Same steps as the NSIS check, for the Inno Setup DLL.
        /// </summary>
        public bool IsGIWforInnoSetupLoaded()
        {
            if (string.IsNullOrEmpty(mPath))
            {
                mPath = ReadPathFromRegistry();
            }

            if (string.IsNullOrEmpty(mPath))
                return false;

            string fullPathToDllFile = mPath + coViGiwInnoSetupDll;

            bool viGiwInnoSetup_dll = System.IO.File.Exists(fullPathToDllFile);

            if (viGiwInnoSetup_dll == true)
            {
                AppProtector.Win32NativeLibraryForAppProtector.SetDllDirectory(mPath);
            }

            return viGiwInnoSetup_dll;
        }

        public string ReadPathFromRegistry()
        {
            string path = null;

            try
            {
                // HKLM is tried first. A missing product key makes the next OpenSubKey throw, and
                // a missing Path value makes ToString throw; both end in an empty path.
                using var userSettingsKey = Registry.LocalMachine.OpenSubKey("SOFTWARE");
                using var profilesKey = userSettingsKey.OpenSubKey(GetSubkeyPath(PackageHelpers.enUniCode));
                using var sideProfileKey = profilesKey.OpenSubKey(PackageHelpers.enCaption);

                if (sideProfileKey != null)
                {
                    path = sideProfileKey.GetValue("Path").ToString();
                    // A backslash is appended unless one is already there. For example, "C:\A" and
                    // "C:\A\" both become "C:\A\", and a share's "\\server\A" keeps its "\\".
                    if (!path.EndsWith("\\"))
                        path = path + "\\";
                }
            }
            catch (Exception)
            {
                path = string.Empty;
            }

            // The HKCU lookup runs only when HKLM gave nothing.
            if (string.IsNullOrEmpty(path))
            {
                try
                {
                    using var userSettingsKey = Registry.CurrentUser.OpenSubKey("SOFTWARE");
                    using var profilesKey = userSettingsKey.OpenSubKey(GetSubkeyPath(PackageHelpers.enUniCode));
                    using var sideProfileKey = profilesKey.OpenSubKey(PackageHelpers.enCaption);

                    if (sideProfileKey != null)
                    {
                        path = sideProfileKey.GetValue("Path").ToString();
                        path = path + "\\";
                    }
                }
                catch (Exception)
                {
                    path = string.Empty;
                }
            }

            // Stores the result, empty or not, in the cache read by both DLL checks.
            mPath = path;

            return path;
        }
    }
}
