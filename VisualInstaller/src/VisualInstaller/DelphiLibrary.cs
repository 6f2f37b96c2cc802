using System;
using System.Runtime.InteropServices;

namespace VisualInstaller
{
    /// <summary>
    /// A wizard library (viGiw*.dll: Delphi, stdcall exports), bound when first called:
    /// LoadLibrary by its bare name finds it in the install folder, which
    /// SettingsManager.IsGIWfor*Loaded hands to SetDllDirectory once it has seen the file there.
    /// </summary>
    internal class DelphiLibrary
    {
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void Click(int hwnd);

        /// <summary>
        /// Shows the wizard (opened with the current script, when one is given); true when it
        /// generated a script, whose path it hands back as an ANSI string the caller frees with
        /// BlockFree.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate bool WizardClick(int hwnd, out IntPtr scriptPath, string currentScript);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void BlockFree(IntPtr block);

        private readonly string mLibraryName;
        private IntPtr mModule = IntPtr.Zero;

        public DelphiLibrary(string libraryName)
        {
            mLibraryName = libraryName;
        }

        /// <summary>
        /// The exported function of that name, as a delegate of type T.
        /// </summary>
        public T Function<T>(string name) where T : class
        {
            if (mModule == IntPtr.Zero)
                mModule = Win32NativeLibrary.LoadLibrary(mLibraryName);
            return (T)(object)Marshal.GetDelegateForFunctionPointer(Win32NativeLibrary.GetProcAddress(mModule, name), typeof(T));
        }
    }

    /// <summary>
    /// Graphical Installer Wizard for NSIS (viGiwNSIS.dll).
    /// </summary>
    internal static class DelphiLibraryNSIS
    {
        private static readonly DelphiLibrary sLibrary = new DelphiLibrary("viGiwNSIS.dll");

        public static void ConfigureClick(int hwnd) { sLibrary.Function<DelphiLibrary.Click>("ConfigureClick")(hwnd); }
        public static bool WizardClick(int hwnd, out IntPtr scriptPath, string currentScript) { return sLibrary.Function<DelphiLibrary.WizardClick>("WizardClick")(hwnd, out scriptPath, currentScript); }
        public static void BlockFree(IntPtr block) { sLibrary.Function<DelphiLibrary.BlockFree>("BlockFree")(block); }
        public static void RunBitmapCutterClick(int hwnd) { sLibrary.Function<DelphiLibrary.Click>("RunBitmapCutterClick")(hwnd); }
        public static void ManualClick(int hwnd) { sLibrary.Function<DelphiLibrary.Click>("ManualClick")(hwnd); }
        public static void WebsiteClick(int hwnd) { sLibrary.Function<DelphiLibrary.Click>("WebsiteClick")(hwnd); }
        public static void AboutClick(int hwnd) { sLibrary.Function<DelphiLibrary.Click>("AboutClick")(hwnd); }
    }

    /// <summary>
    /// Graphical Installer Wizard for Inno Setup (viGiwInnoSetup.dll).
    /// </summary>
    internal static class DelphiLibraryInnoSetup
    {
        private static readonly DelphiLibrary sLibrary = new DelphiLibrary("viGiwInnoSetup.dll");

        public static void ConfigureClick(int hwnd) { sLibrary.Function<DelphiLibrary.Click>("ConfigureClick")(hwnd); }
        public static bool WizardClick(int hwnd, out IntPtr scriptPath, string currentScript) { return sLibrary.Function<DelphiLibrary.WizardClick>("WizardClick")(hwnd, out scriptPath, currentScript); }
        public static void BlockFree(IntPtr block) { sLibrary.Function<DelphiLibrary.BlockFree>("BlockFree")(block); }
        public static void RunBitmapCutterClick(int hwnd) { sLibrary.Function<DelphiLibrary.Click>("RunBitmapCutterClick")(hwnd); }
        public static void ManualClick(int hwnd) { sLibrary.Function<DelphiLibrary.Click>("ManualClick")(hwnd); }
        public static void WebsiteClick(int hwnd) { sLibrary.Function<DelphiLibrary.Click>("WebsiteClick")(hwnd); }
        public static void AboutClick(int hwnd) { sLibrary.Function<DelphiLibrary.Click>("AboutClick")(hwnd); }
    }
}
