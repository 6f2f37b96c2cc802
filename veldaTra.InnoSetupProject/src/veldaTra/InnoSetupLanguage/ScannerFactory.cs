using Microsoft.VisualStudio.Package;
using Microsoft.VisualStudio.TextManager.Interop;

namespace veldaTra.InnoSetupLanguage
{
    /// <summary>
    /// Defines an object that creates scanners. Each caller gets a scanner of its own (the
    /// colorizer, the navigation bars and the parse thread scan at the same time); they share
    /// the keyword map, read once.
    /// </summary>
    public class ScannerFactory
    {
        private static LanguageTokenProvider mTokenProvider = null;

        public static InnoSetupScanner GetScanner(string filepath)
        {
            // Every script this service takes (LanguageSupportedExtensions.InnoSetup_ISS) is
            // scanned alike.
            if (mTokenProvider == null)
                mTokenProvider = new LanguageTokenProvider("veldaTra.InnoSetupProject.Resources.InnoSetupKeywords.map");

            return new InnoSetupScanner(filepath, mTokenProvider);
        }

        public static InnoSetupScanner GetScanner(IVsTextLines textLines)
        {
            return GetScanner(FilePathUtilities.GetFilePath(textLines));
        }

        public static InnoSetupScanner GetDefaultScanner()
        {
            return ScannerFactory.GetScanner("dummy-script" + LanguageSupportedExtensions.InnoSetup_ISS);
        }
    }
}
