/*
 * Maps a file's extension to one of two shared scanners, one built from the NSIS keyword resource
 * and one from the Nsl keyword resource. Init builds both on first use and fills the map by
 * reflecting over the public fields of LanguageSupportedExtensions. Every GetScanner overload ends
 * in the path-based one, which calls Init first.
 */
using Microsoft.VisualStudio.Package;
using Microsoft.VisualStudio.TextManager.Interop;
using System;

using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;



namespace veldaTra.NSISLanguage
{
    /// <summary>
    /// Defines an object that creates scanners.
    /// </summary>
    public class ScannerFactory
    {
        private static NSISScanner mNsisScanner = null;
        private static NSISScanner mNslScanner = null;
        /// <summary>
        /// Null until the first Init call, and its null state is the only marker that the scanners
        /// exist.
        /// </summary>
        private static Dictionary<string, NSISScanner> mMapExtensionToScanner = null;

        /// <summary>
        /// Lazy load the scanners and keyword provider
        /// </summary>
        private static void Init()
        {
            if (mMapExtensionToScanner == null)
            {
                mMapExtensionToScanner = new Dictionary<string, NSISScanner>();

                LanguageTokenProvider ltp = new LanguageTokenProvider("veldaTra.NSISProject.Resources.NSISKeywords.map");
                mNsisScanner = new NSISScanner(".nsi", ltp);

                ltp = new LanguageTokenProvider("veldaTra.NSISProject.Resources.NslKeywords.map");
                mNslScanner = new NSISScanner(".nsl", ltp);

                System.Reflection.FieldInfo[] lFields = typeof(LanguageSupportedExtensions).GetFields();

                foreach (System.Reflection.FieldInfo fi in lFields)
                {
                    Trace.WriteLine(string.Format("[NSISProject] Loading LanguageSupportedExtensions {0}", fi.GetValue(null).ToString()));

                    // Field names choose the scanner and field values become the keys, and a field
                    // matching neither suffix is only traced. Dictionary.Add throws on a repeated
                    // key, so each extension value must be distinct.
                    if (fi.Name.EndsWith("_NSH") || fi.Name.EndsWith("_NSI"))
                        mMapExtensionToScanner.Add(fi.GetValue(null).ToString(), mNsisScanner);

                    if (fi.Name.EndsWith("_NSL"))
                        mMapExtensionToScanner.Add(fi.GetValue(null).ToString(), mNslScanner);
                }
            }
        }

        public static NSISScanner GetScanner(string filepath)
        {
            Init();

            // The extension keeps its dot and is lower-cased, so "Setup.NSI" gives ".nsi", and a
            // path with no extension gives an empty string.
            string ext = System.IO.Path.GetExtension(filepath).ToLower();

            NSISScanner s = null;
            // Any extension missing from the map, including the empty one, gets the NSIS scanner.
            if (!mMapExtensionToScanner.TryGetValue(ext, out s))
                s = mNsisScanner; // Fall back

            Trace.WriteLine(string.Format("[NSISProject] NSISScanner GetScanner {0}", s.ToString()));

            return s;
        }

        public static NSISScanner GetScanner(IVsTextLines textLines)
        {
            return GetScanner(FilePathUtilities.GetFilePath(textLines));
        }

        public static NSISScanner GetDefaultScanner()
        {
            // Only the extension of this name matters.
            return ScannerFactory.GetScanner("dummy-script.nsi");
        }
    }
}
