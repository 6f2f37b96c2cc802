using System;

namespace VisualInstaller
{
    /// <summary>
    /// Graphical Installer Wizard for NSIS (viGiwNSIS.dll).
    /// </summary>
    internal static class DelphiLibraryNSIS
    {
        public static void ConfigureClick(int hwnd) { throw new NotImplementedException(); }
        public static bool WizardClick(int hwnd, out IntPtr scriptPath, string currentScript) { throw new NotImplementedException(); }
        public static void BlockFree(IntPtr block) { throw new NotImplementedException(); }
        public static void RunBitmapCutterClick(int hwnd) { throw new NotImplementedException(); }
        public static void ManualClick(int hwnd) { throw new NotImplementedException(); }
        public static void WebsiteClick(int hwnd) { throw new NotImplementedException(); }
        public static void AboutClick(int hwnd) { throw new NotImplementedException(); }
    }

    /// <summary>
    /// Graphical Installer Wizard for Inno Setup (viGiwInnoSetup.dll).
    /// </summary>
    internal static class DelphiLibraryInnoSetup
    {
        public static void ConfigureClick(int hwnd) { throw new NotImplementedException(); }
        public static bool WizardClick(int hwnd, out IntPtr scriptPath, string currentScript) { throw new NotImplementedException(); }
        public static void BlockFree(IntPtr block) { throw new NotImplementedException(); }
        public static void RunBitmapCutterClick(int hwnd) { throw new NotImplementedException(); }
        public static void ManualClick(int hwnd) { throw new NotImplementedException(); }
        public static void WebsiteClick(int hwnd) { throw new NotImplementedException(); }
        public static void AboutClick(int hwnd) { throw new NotImplementedException(); }
    }
}
