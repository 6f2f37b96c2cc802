using System;
using System.Diagnostics;
using System.IO;

namespace veldaTra.Common
{
    /// <summary>
    /// The script compiler's help file (NSIS.chm in the NSIS folder, ISetup.chm in the Inno
    /// Setup folder), opened at a keyword for F1.
    /// </summary>
    public class ChmHelpLibrary
    {
        private readonly string mHelpFile;

        public ChmHelpLibrary(string installDir, bool isInnoSetup)
        {
            mHelpFile = Path.Combine(installDir ?? string.Empty, isInnoSetup ? "ISetup.chm" : "NSIS.chm");
        }

        /// <summary>
        /// Opens the help file through its shell association with the keyword to look up; nothing
        /// happens without a help file or a keyword.
        /// </summary>
        public void ShowHelpForKeyword(string keyword)
        {
            if (string.IsNullOrEmpty(keyword) || !File.Exists(mHelpFile))
            {
                Trace.WriteLine(string.Format("[ChmHelpLibrary] No help for '{0}' in {1}", keyword, mHelpFile));
                return;
            }

            Process.Start(new ProcessStartInfo(mHelpFile, "\"" + keyword + "\""));
        }
    }
}
