// Stand-in for Visual Studio's code snippets: the text manager's expansion manager, which lists
// the snippet files (.snippet, the code snippet XML format) in the folders that the installed
// packages register for a language (ProvideLanguageCodeExpansion's search paths, %InstallRoot%
// being the stand-in's folder and %LCID% 1033) and finds one by its shortcut; and the buffer's
// IVsExpansion, which inserts a snippet's code (its literals at their defaults). It holds no
// logic of the project.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.TextManager.Interop;

namespace VisualStudioStandIn
{
    /// <summary>One snippet of a .snippet file.</summary>
    public class SnippetStandIn
    {
        private static readonly XNamespace Ns = "http://schemas.microsoft.com/VisualStudio/2005/CodeSnippet";
        public string Path, Title, Shortcut, Description, Code;

        public static IEnumerable<SnippetStandIn> Read(string path)
        {
            foreach (XElement snippet in XDocument.Load(path).Descendants(Ns + "CodeSnippet"))
            {
                XElement header = snippet.Element(Ns + "Header"), code = snippet.Descendants(Ns + "Code").First();
                string delimiter = (string)code.Attribute("Delimiter") ?? "$";
                string text = code.Value.Replace(delimiter + "end" + delimiter, "").Replace(delimiter + "selected" + delimiter, "");
                foreach (XElement literal in snippet.Descendants(Ns + "Literal").Concat(snippet.Descendants(Ns + "Object")))
                    text = text.Replace(delimiter + (string)literal.Element(Ns + "ID") + delimiter, (string)literal.Element(Ns + "Default"));
                yield return new SnippetStandIn
                {
                    Path = path,
                    Title = (string)header.Element(Ns + "Title"),
                    Shortcut = (string)header.Element(Ns + "Shortcut"),
                    Description = (string)header.Element(Ns + "Description"),
                    Code = text.Replace("\r\n", "\n"),
                };
            }
        }

        /// <summary>The snippets in the folders the installed packages register for a language.</summary>
        public static List<SnippetStandIn> ForLanguage(Guid language)
        {
            return VisualStudioHost.InstalledPackages
                .SelectMany(p => p.GetCustomAttributes(typeof(ProvideLanguageCodeExpansionAttribute), false).Cast<ProvideLanguageCodeExpansionAttribute>())
                .Where(a => a.LanguageServiceSid == language)
                .SelectMany(a => (a.SearchPaths ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                .Select(folder => folder.Replace("%InstallRoot%", VisualStudioHost.BinFolder).Replace("%LCID%", "1033").Replace('\\', System.IO.Path.DirectorySeparatorChar))
                .Where(Directory.Exists)
                .SelectMany(folder => Directory.GetFiles(folder, "*.snippet").OrderBy(f => f))
                .SelectMany(Read)
                .ToList();
        }
    }

    /// <summary>SVsTextManager: the editor's settings and its expansion manager.</summary>
    public partial class TextManagerStandIn : StandInObject
    {
        public TextManagerStandIn() : base(typeof(IVsTextManager), typeof(IVsTextManager2), typeof(IConnectionPointContainer)) { }

        public int GetExpansionManager(out IVsExpansionManager pExpansionManager)
        {
            pExpansionManager = (IVsExpansionManager)new ExpansionManagerStandIn().Com;
            return VSConstants.S_OK;
        }

        /// <summary>The user's editor settings are not kept: the languages' own preferences stand.</summary>
        public int GetUserPreferences2(VIEWPREFERENCES2[] pViewPrefs, FRAMEPREFERENCES2[] pFramePrefs, LANGPREFERENCES2[] pLangPrefs, FONTCOLORPREFERENCES2[] pColorPrefs)
        {
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>IConnectionPointContainer: the text manager's events (the stand-in raises none).</summary>
        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            ppCP = (IConnectionPoint)new ConnectionPointStandIn().Com;
        }
    }

    /// <summary>IVsExpansionManager (also the service SVsExpansionManager).</summary>
    public partial class ExpansionManagerStandIn : StandInObject
    {
        public static readonly Guid ServiceGuid = new Guid("4970C2BC-AF33-4a73-A34F-18B0584C40E4");

        public ExpansionManagerStandIn() : base(typeof(IVsExpansionManager)) { }

        public int EnumerateExpansions(Guid guidLang, int fShortCutOnly, string[] bstrTypes, int iCountTypes, int fIncludeNULLType, int fIncludeDuplicates, out IVsExpansionEnumeration pEnum)
        {
            pEnum = (IVsExpansionEnumeration)new ExpansionEnumerationStandIn(SnippetStandIn.ForLanguage(guidLang)).Com;
            return VSConstants.S_OK;
        }

        public int GetExpansionByShortcut(IVsExpansionClient pClient, Guid guidLang, string szShortcut, IVsTextView pView, TextSpan[] pts, int fShowUI, out string pszExpansionPath, out string pszTitle)
        {
            SnippetStandIn snippet = SnippetStandIn.ForLanguage(guidLang).FirstOrDefault(s => s.Shortcut == szShortcut);
            pszExpansionPath = snippet == null ? null : snippet.Path;
            pszTitle = snippet == null ? null : snippet.Title;
            return snippet == null ? VSConstants.E_FAIL : VSConstants.S_OK;
        }
    }

    /// <summary>IVsExpansionEnumeration: VsExpansion structures written where the caller asks.</summary>
    public partial class ExpansionEnumerationStandIn : StandInObject
    {
        private readonly List<SnippetStandIn> mSnippets;
        private int mNext;

        public ExpansionEnumerationStandIn(List<SnippetStandIn> snippets) : base(typeof(IVsExpansionEnumeration))
        {
            mSnippets = snippets;
        }

        public int GetCount(out uint pCount)
        {
            pCount = (uint)mSnippets.Count;
            return VSConstants.S_OK;
        }

        public int Next(uint celt, IntPtr[] rgelt, out uint pceltFetched)
        {
            for (pceltFetched = 0; pceltFetched < celt && mNext < mSnippets.Count; pceltFetched++, mNext++)
            {
                SnippetStandIn s = mSnippets[mNext];
                Marshal.StructureToPtr(new VsExpansion { path = s.Path, title = s.Title, shortcut = s.Shortcut, description = s.Description }, rgelt[pceltFetched], false);
            }
            return pceltFetched == celt ? VSConstants.S_OK : VSConstants.S_FALSE;
        }
    }

    public partial class TextLinesStandIn
    {
        /// <summary>IVsExpansion: a snippet's code in place of a span; no session is left to edit its fields.</summary>
        public int InsertNamedExpansion(string bstrTitle, string bstrPath, TextSpan tsInsertPos, IVsExpansionClient pExpansionClient, Guid guidLang, int fShowDisambiguationUI, out IVsExpansionSession pSession)
        {
            pSession = null;
            SnippetStandIn snippet = SnippetStandIn.Read(bstrPath).FirstOrDefault(s => s.Title == bstrTitle);
            if (snippet == null)
                return VSConstants.E_FAIL;
            IntPtr text = Marshal.StringToCoTaskMemUni(snippet.Code);
            ReplaceLines(tsInsertPos.iStartLine, tsInsertPos.iStartIndex, tsInsertPos.iEndLine, tsInsertPos.iEndIndex, text, snippet.Code.Length, null);
            Marshal.FreeCoTaskMem(text);
            return VSConstants.S_OK;
        }
    }

    public partial class VisualStudioHost
    {
        /// <summary>The package classes installed in this Visual Studio (what their registration wrote): those loaded so far.</summary>
        public static readonly HashSet<Type> InstalledPackages = new HashSet<Type>();
    }
}
