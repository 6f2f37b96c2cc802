using System;
using System.IO;
using System.Runtime.InteropServices;

namespace veldaTra.Common
{
    /// <summary>
    /// The script compiler's help file (NSIS.chm in the NSIS folder, ISetup.chm in the Inno
    /// Setup folder), opened at a keyword for F1 through the HTML Help API (hhctrl.ocx).
    /// </summary>
    public class ChmHelpLibrary
    {
        private const uint HH_KEYWORD_LOOKUP = 0x000D;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct HH_AKLINK
        {
            public int cbStruct;
            public bool fReserved;
            public string pszKeywords;
            public string pszUrl;
            public string pszMsgText;
            public string pszMsgTitle;
            public string pszWindow;
            public bool fIndexOnFail;
        }

        [DllImport("hhctrl.ocx", CharSet = CharSet.Unicode, EntryPoint = "HtmlHelpW")]
        private static extern IntPtr HtmlHelp(IntPtr hwndCaller, string pszFile, uint uCommand, ref HH_AKLINK link);

        private readonly string mHelpFile;

        public ChmHelpLibrary(string installDir, bool isInnoSetup)
        {
            mHelpFile = Path.Combine(installDir ?? string.Empty, isInnoSetup ? "ISetup.chm" : "NSIS.chm");
        }

        /// <summary>
        /// Opens the help file at the keyword's index entry (at the index when no entry matches).
        /// </summary>
        public void ShowHelpForKeyword(string keyword)
        {
            HH_AKLINK link = new HH_AKLINK();
            link.cbStruct = Marshal.SizeOf(typeof(HH_AKLINK));
            link.pszKeywords = keyword;
            link.fIndexOnFail = true;
            HtmlHelp(IntPtr.Zero, mHelpFile, HH_KEYWORD_LOOKUP, ref link);
        }
    }
}
