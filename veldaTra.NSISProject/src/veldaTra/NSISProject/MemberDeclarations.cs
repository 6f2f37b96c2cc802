/*
 * Builds and serves the entries of the NSIS completion list by feeding one shared ArrayList of
 * MemberDeclaration objects from four sources. These are a line-based embedded resource, plug-in
 * exports scraped from a makensis verbose log, .nsh files in a directory, and the editor's
 * registered snippets. The Declarations overrides read that list by index, so any sort or later
 * addition changes which entry an index names. OnCommit must run before OnAutoComplete: it stores
 * the span of the typed text in mSnippetSpan. OnAutoComplete then reads that span to replace the
 * typed shortcut with the chosen snippet.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Threading;

using Microsoft.VisualStudio.Package;
using Microsoft.VisualStudio.TextManager.Interop;

using veldaTra.NSISLanguage;
using LanguageToken = veldaTra.NSISLanguage.Lexer.LanguageToken;

namespace veldaTra.NSISProject
{
    public class MemberDeclarations : Declarations
    {
        private NSISLanguageService mLanguageService;
        /// <summary>
        /// Holds MemberDeclaration objects in insertion order until SortMembersByName reorders
        /// them; the indices handed to the Get* overrides and OnAutoComplete are positions in this
        /// list.
        /// </summary>
        private ArrayList mDeclarations; 
        /// <summary>
        /// Written by OnCommit and read, and possibly widened, by OnAutoComplete; it marks the
        /// editor text a snippet replaces.
        /// </summary>
        private TextSpan mSnippetSpan;

        #region texts
        public const string coAcceptString      =  "Accept with: <TAB> or <ENTER>";
        public const string coParam             =  "required parameter";
        public const string coOptParam          =  "optional parameter";
        public const string coParams            =  "required parameters";
        public const string coOptParams         =  "optional parameters";
        public const string coNoParams          =  "No parameters.";
        public const string coUnlimitedPar      =  " [Optional parameters may vary]";
        /// <summary>
        /// Marker searched for inside resource lines; whatever follows it on the line becomes the
        /// "Warning:" part of a keyword's description.
        /// </summary>
        public const string coComment           =  ".Comment:";
        #endregion

        #region ctors
        public MemberDeclarations(NSISLanguageService languageService)
        {
            mLanguageService = languageService;
            mDeclarations = new ArrayList();
        }

        public MemberDeclarations(NSISLanguageService languageService, int capacity)
        {
            mLanguageService = languageService;
            mDeclarations = new ArrayList(capacity);
        }
        #endregion ctors

        /// <summary>
        /// Appends without checking for duplicates, so loading the same source twice lists its
        /// entries twice.
        /// </summary>
        public void AddDeclaration(MemberDeclaration declaration)
        {
            mDeclarations.Add(declaration);
        }

        public override int GetCount()
        {
            return mDeclarations.Count;
        }

        /// <summary>
        /// Out-of-range indexes yield an empty string here, while GetDisplayText and GetName yield
        /// null and GetGlyph yields -1.
        /// </summary>
        public override string GetDescription(int index)
        {
            string text = "";
            if (index >= 0 && index < mDeclarations.Count)
            {
                text = ((MemberDeclaration)mDeclarations[index]).Description;
            }
            return text;
        }

        public override string GetDisplayText(int index)
        {
            string text = null;
            if (index >= 0 && index < mDeclarations.Count)
            {
                text = ((MemberDeclaration)mDeclarations[index]).Name;
            }
            return text;
        }

        public override int GetGlyph(int index)
        {
            int glyphIndex = -1;
            if (index >= 0 && index < mDeclarations.Count)
            {
                glyphIndex = ((MemberDeclaration)mDeclarations[index]).TypeImageIndex;
            }

            return glyphIndex;
        }

        public override string GetName(int index)
        {
            string text = null;
            if (index >= 0 && index < mDeclarations.Count)
            {
                text = ((MemberDeclaration)mDeclarations[index]).Name;
            }
            return text;
        }

        /// <summary>
        /// No range check: an index outside the list throws ArgumentOutOfRangeException from
        /// ArrayList.
        /// </summary>
        public MemberDeclaration GetMember(int index)
        {
            return (MemberDeclaration)mDeclarations[index];
        }

        /// <summary>
        /// Load keywords defined in an embedded resource.
        /// </summary>
        public void LoadAllDeclarations()
        {
            Assembly currentAssembly = typeof(NSISLanguageService).Assembly;
            Stream stream = currentAssembly.GetManifestResourceStream("veldaTra.NSISProject.Resources.IntelliSense.dat");

            if (stream == null)
            {
                Trace.WriteLine("[NSISProject] Error: Loading declarations failed");
            }
            else
            {
                Trace.WriteLine("[NSISProject] Declarations loaded");
            }

            // A missing resource is only traced; the reader is still built on the null stream.
            // The reader, and the stream with it, is closed at the method's end.
            using TextReader tr = new StreamReader(stream);
            string line = String.Empty;

            while ((line = tr.ReadLine()) != null)
            {
                // Checked before any indexing so that empty lines cannot reach line[0].
                if (0 == line.Length)
                {
                    continue;
                }

                if (line[0] == '/' && line[1] == '/')
                {
                    continue;
                }

                // Only lines with an '@' after at least one character are read; the text before
                // the first '@' must be the exact, case-sensitive name of a LanguageToken member
                // for Enum.Parse.
                if (line.IndexOf('@') > 0)
                {
                    int idxAt = line.IndexOf('@');
                    string enumName = line.Substring(0, idxAt);
                    LanguageToken token = (LanguageToken)Enum.Parse(typeof(LanguageToken), enumName);

                    // Token kinds without a case here are read but add nothing.
                    switch (token)
                    {
                        case LanguageToken.KEYWORD:
                        case LanguageToken.DIRECTIVE:
                            {
                                // Keyword lines have the layout
                                // TOKEN@image;name=caption#required^optional@ with an optional
                                // ".Comment:" note after the last '@'. For example,
                                // "KEYWORD@3;Foo=bar baz#2^1@" gives image 3, name "Foo", caption
                                // "bar baz", 2 required and 1 optional parameter. The fields are
                                // split at the first ';', '=', '#' and '^', so the name cannot
                                // hold '=' and the caption cannot hold '#'.
                                int idxEq = line.IndexOf('=');
                                int idxSemicolon = line.IndexOf(';');
                                int idxHash = line.IndexOf('#');
                                int idxCaret = line.IndexOf('^');
                                int commentIndex = line.IndexOf(coComment);
                                if (idxEq > 0 && idxAt > 0)
                                {
                                    try
                                    {
                                        // If the closing '@' is missing, LastIndexOf finds the
                                        // first one and the length goes negative, so the catch
                                        // below skips the line.
                                        int img = Int32.Parse(line.Substring(idxAt + 1, idxSemicolon - idxAt - 1));
                                        string name = line.Substring(idxSemicolon + 1, idxEq - idxSemicolon - 1).Trim();
                                        string caps = line.Substring(idxEq + 1, idxHash - idxEq - 1).Trim();
                                        int requiredCount = Int32.Parse(line.Substring(idxHash + 1, idxCaret - idxHash - 1));
                                        int optionalCount = Int32.Parse(line.Substring(idxCaret + 1, line.LastIndexOf('@') - idxCaret - 1));
                                        string requiredText = string.Empty;
                                        string optionalText = string.Empty;
                                        // Exactly 1 takes the singular text. With 2 required and 1
                                        // optional this gives "2 required parameters" plus " [1
                                        // optional parameter]".
                                        requiredText = requiredCount == 1 ? String.Format("{0} {1}", requiredCount, coParam) : String.Format("{0} {1}", requiredCount, coParams);
                                        if (requiredCount == 0)
                                        {
                                            requiredText = string.Empty;
                                        }
                                        optionalText = optionalCount == 1 ? String.Format(" [{0} {1}]", optionalCount, coOptParam) : String.Format(" [{0} {1}]", optionalCount, coOptParams);
                                        if (optionalCount == 0)
                                        {
                                            optionalText = string.Empty;
                                        }
                                        else if (optionalCount < 0)
                                        {
                                            optionalText = coUnlimitedPar;
                                        }

                                        // With both counts zero, the description says "No
                                        // parameters." instead of leaving both texts empty.
                                        if (requiredCount == 0 && optionalCount == 0)
                                        {
                                            requiredText = coNoParams;
                                            optionalText = string.Empty;
                                        }

                                        string desc2 = null;
                                        // add comment
                                        string desc;
                                        // desc carries the accept hint as its last line and desc2
                                        // is the same text without it; MemberDeclaration receives
                                        // both.
                                        if (commentIndex > 0)
                                        {
                                            string warning = line.Substring(commentIndex + coComment.Length);
                                            desc = String.Format("{0} {1}\n\n{2} ({3}): {4}{5}\n\nWarning: {6}\n{7}", name, caps, name, token.ToString(), requiredText, optionalText, warning, coAcceptString);
                                            desc2 = String.Format("{0} {1}\n\n{2} ({3}): {4}{5}\n\nWarning: {6}", name, caps, name, token.ToString(), requiredText, optionalText, warning);
                                        }
                                        else
                                        {
                                            desc = String.Format("{0} {1}\n\n{2} ({3}): {4}{5}\n{6}", name, caps, name, token.ToString(), requiredText, optionalText, coAcceptString);
                                            desc2 = String.Format("{0} {1}\n\n{2} ({3}): {4}{5}", name, caps, name, token.ToString(), requiredText, optionalText);
                                        }
                                        this.AddDeclaration(new MemberDeclaration(name, img, desc, desc2, token, requiredCount, optionalCount));
                                    }
                                    catch (Exception)
                                    {
                                        // Any malformed field, such as a non-numeric count or a
                                        // separator out of order, is traced here; the line is
                                        // skipped and loading goes on with the next one.
                                        Trace.WriteLine(String.Format(CultureInfo.CurrentCulture, "[NSISProject] Could not parse IntelliseSense KEYWORD line: '{0}'!", line));
                                    }
                                }
                                break;
                            }

                        case LanguageToken.CALLBACK:
                        case LanguageToken.PARAMETER:
                            {
                                // Callback and parameter lines are TOKEN@image;name, and the name
                                // runs to the end of the line. For example, "CALLBACK@5;.onFoo"
                                // gives image 5 and name ".onFoo".
                                int idxSemicolon = line.IndexOf(';');
                                if (idxSemicolon > 0 && idxAt > 0)
                                {
                                    try
                                    {
                                        string img    = line.Substring(idxAt + 1, idxSemicolon - idxAt - 1);
                                        string name   = line.Substring(idxSemicolon + 1, line.Length - idxSemicolon - 1).Trim();
                                        string desc   = String.Format("{0} ({1})\n{2}", name, token.ToString(), coAcceptString);
                                        string desc2  = String.Format("{0} ({1})", name, token.ToString());
                                        this.AddDeclaration(new MemberDeclaration(name, Int32.Parse(img), desc, desc2, token));
                                    }
                                    catch (Exception)
                                    {
                                        Trace.WriteLine(String.Format(CultureInfo.CurrentCulture, "[NSISProject] Could not parse IntelliseSense line: '{0}'!", line));
                                    }
                                }
                                break;
                            }

                        case LanguageToken.VARIABLE:
                        case LanguageToken.CONSTANT:
                            {
                                int idxSemicolon = line.IndexOf(';');
                                if (idxSemicolon > 0 && idxAt > 0)
                                {
                                    try
                                    {
                                        // Variable and constant lines are TOKEN@image;name=value.
                                        // Without '=', idxEq is -1, the name length goes negative
                                        // and the line is skipped by the catch.
                                        int idxEq      = line.IndexOf('=');
                                        string init    = line.Substring(idxEq + 1).Trim();
                                        string img     = line.Substring(idxAt + 1, idxSemicolon - idxAt - 1);
                                        string name    = line.Substring(idxSemicolon + 1, idxEq - idxSemicolon - 1).Trim();
                                        // The value after '=' is shown on its own line after a "»"
                                        // mark.
                                        string desc    = String.Format("{0} ({1})\n» {2}\n\n{3}", name, token.ToString(), init, coAcceptString);
                                        string desc2   = String.Format("{0}\n» {1} ({2})", name, init, token.ToString());
                                        this.AddDeclaration(new MemberDeclaration(name, Int32.Parse(img), desc, desc2, token));
                                    }
                                    catch (Exception)
                                    {
                                        Trace.WriteLine(String.Format(CultureInfo.CurrentCulture, "[NSISProject] Could not parse IntelliseSense line: '{0}'!", line));
                                    }
                                }
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Load Plug-ins defined in a directory.
        /// </summary>
        public void LoadPlugins(string nsisPath, string currentPath)
        {
            // nsisPath is the directory holding makensis.exe. currentPath is prefixed directly to
            // the temp file names, so it must already end with a path separator.
            if (string.IsNullOrEmpty(nsisPath))
            {
                return;
            }

            try
            {
                // The temporary script holds only an !addplugindir of the current directory, which
                // is enough for makensis to list the plug-ins it knows. File.Delete does not throw
                // when the file is absent.
                string file = currentPath + "~vi~nsis~temp~.nsi";
                File.Delete(file);
                File.WriteAllText(file, @"!addplugindir "".""", Encoding.ASCII);

                string logfile = currentPath + "~vi~temp.log";
                File.Delete(logfile);

                nsisPath += "\\makensis.exe";
                // /V4 sets the most verbose output and /O sends it to the log file read below;
                // both paths are quoted so spaces in them survive.
                string arguments = @"/V4 /O" + '\"' + logfile + '\"' + " " + '\"' + file + '\"';
                ProcessStartInfo startinfo = new ProcessStartInfo(nsisPath, arguments);
                startinfo.WindowStyle = ProcessWindowStyle.Hidden;
                startinfo.CreateNoWindow = true;
                Process process = Process.Start(startinfo);
                
                // Blocks the calling thread, polling every 500 ms, until makensis exits; the log
                // is complete only after that.
                while (!process.HasExited)
                {
                    Thread.Sleep(500);
                }
                
                string[] log = File.ReadAllLines(logfile);
                for (int i = 0; i < log.Length; i++)
                {
                    // Log lines containing "::" together with " - " or " + " are taken as exports,
                    // and their first three characters are dropped. For example, " - foo::Bar"
                    // becomes "foo::Bar", described as "Export from foo.dll plug-in".
                    if (log[i].Contains(" - ") && log[i].Contains("::") || log[i].Contains(" + ") && log[i].Contains("::"))
                    {
                        string export = log[i].Substring(3, log[i].Length - 3);
                        string desc   = "Export from " + export.Substring(0, export.IndexOf(':')) + ".dll plug-in";
                        string desc2  = String.Format("{0} ({1})\n\n{2}\n{3}", export, LanguageToken.PLUGIN.ToString(), desc, MemberDeclarations.coAcceptString);
                        string desc3  = String.Format("{0} ({1})\n\n{2}", export, LanguageToken.PLUGIN.ToString(), desc);
                        // Every plug-in export gets the same glyph index, 8.
                        this.AddDeclaration(new MemberDeclaration(export, 8, desc2, desc3, LanguageToken.PLUGIN));
                    }
                }

                // Reached only when nothing above throws; any failure ends the method through the
                // catch. Declarations added before the failure stay in the list.
                File.Delete(file);
                File.Delete(logfile);
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// ArrayList.Sort uses the elements' own comparison, so the order is whatever
        /// MemberDeclaration defines; any index taken before sorting no longer names the same
        /// entry.
        /// </summary>
        public void SortMembersByName()
        {
            mDeclarations.Sort();
        }

        /// <summary>
        /// Load include files defined in a directory.
        /// </summary>
        public void LoadIncludeFiles(string pathToSearch)
        {
            if (string.IsNullOrEmpty(pathToSearch))
            {
                return;
            }

            // search for NSIS headers
            string[] includes = System.IO.Directory.GetFiles(pathToSearch, "*.nsh");
            for (int i = 0; i < includes.Length; i++)
            {
                // Keeps only the file name after the last backslash; every header gets glyph 15.
                string name    = includes[i].Substring(includes[i].LastIndexOf('\\') + 1);
                string desc    = "NSIS header file " + name;
                string desc2   = String.Format("{0} ({1})\n\n{2}\n{3}", name, LanguageToken.INCLUDE.ToString(), desc, MemberDeclarations.coAcceptString);
                string desc3   = String.Format("{0} ({1})\n\n{2}", name, LanguageToken.INCLUDE.ToString(), desc);
                this.AddDeclaration(new MemberDeclaration(name, 15, desc2, desc3, LanguageToken.INCLUDE));
            }
        }

        /// <summary>
        /// Load user code snippets into the Declarations.
        /// </summary>
        public void LoadSnippets(Guid languageGuid)
        {
            IVsTextManager textManager = (IVsTextManager)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(SVsTextManager));
            if (textManager != null)
            {
                IVsTextManager2 textManager2 = (IVsTextManager2)textManager;
                if (textManager2 != null)
                {

                    IVsExpansionManager expansionManager = null;
                    textManager2.GetExpansionManager(out expansionManager);
                    if (expansionManager != null)
                    {
                        IVsExpansionEnumeration expansionEnum = null;
                        // Asks for the expansions of the given language; the resulting enumerator
                        // is read one item at a time below.
                        expansionManager.EnumerateExpansions(languageGuid, 0, null, 0, 0, 1, out expansionEnum);
                        if (expansionEnum != null)
                        {
                            uint count = 0;
                            uint fetched = 0;
                            VsExpansion vsExpansion = new VsExpansion();

                            // A single unmanaged buffer the size of a VsExpansion is reused for
                            // every Next call and freed once after the loop.
                            IntPtr[] p = new IntPtr[1];
                            p[0] = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(System.Runtime.InteropServices.Marshal.SizeOf(vsExpansion));

                            expansionEnum.GetCount(out count);
                            // Snippets are gathered in a separate list so they can be sorted among
                            // themselves. They are then appended after whatever this list already
                            // holds, leaving the earlier entries' order unchanged.
                            MemberDeclarations tmpMembers = new MemberDeclarations(this.mLanguageService, (int)count);
                            for (uint i = 0; i < count; ++i)
                            {
                                expansionEnum.Next(1, p, out fetched);
                                // If Next returns nothing, the item is skipped and the buffer
                                // keeps its previous contents unread.
                                if (fetched > 0)
                                {
                                    // Its four BSTR fields are read one by one: Mono's PtrToStructure has no BSTR conversion.
                                    IntPtr[] fields = new IntPtr[4];
                                    System.Runtime.InteropServices.Marshal.Copy(p[0], fields, 0, fields.Length);
                                    // A null field pointer becomes a null string instead of being
                                    // passed to PtrToStringBSTR.
                                    string[] texts = Array.ConvertAll(fields, f => f == IntPtr.Zero ? null : System.Runtime.InteropServices.Marshal.PtrToStringBSTR(f));
                                    vsExpansion.path = texts[0]; vsExpansion.title = texts[1]; vsExpansion.shortcut = texts[2]; vsExpansion.description = texts[3];

                                    // The shortcut is both the text shown in the list and the key
                                    // OnAutoComplete uses to find the snippet, so expansions
                                    // without one are left out.
                                    if (!string.IsNullOrEmpty(vsExpansion.shortcut))
                                    {
                                        string desc    = String.Format("{0} ({3})\n\n{1}\nShortcut: {2}\n{4}", vsExpansion.title, vsExpansion.description, vsExpansion.shortcut, LanguageToken.SNIPPET.ToString(), MemberDeclarations.coAcceptString);
                                        // Snippet entries get an empty second description.
                                        string desc2   = String.Format("");
                                        tmpMembers.AddDeclaration(new MemberDeclaration(vsExpansion.shortcut, 10, desc, desc2, LanguageToken.SNIPPET));
                                    }
                                }
                            }

                            // Sorting the temporary list before copying keeps the snippets grouped
                            // together in sorted order at the end of this list.
                            tmpMembers.SortMembersByName();

                            for (int i = 0; i < tmpMembers.GetCount(); i++)
                            {
                                this.AddDeclaration(tmpMembers.GetMember(i));
                            }
                            
                            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(p[0]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies initialExtent and moves its start back by the length of the already-typed text,
        /// clamping at column 0. For example, a start of 12 with "ab" typed gives 10, so the span
        /// covers the whole shortcut. The base result is returned unchanged.
        /// </summary>
        public override string OnCommit(IVsTextView textView, string textSoFar, char commitCharacter, int index, ref TextSpan initialExtent)
        {
            mSnippetSpan          = new TextSpan();
            mSnippetSpan.iStartLine  = initialExtent.iStartLine;
            mSnippetSpan.iEndLine    = initialExtent.iEndLine;
            mSnippetSpan.iStartIndex = initialExtent.iStartIndex;
            mSnippetSpan.iEndIndex   = initialExtent.iEndIndex;
            mSnippetSpan.iStartIndex = mSnippetSpan.iStartIndex - textSoFar.Length;
            if (mSnippetSpan.iStartIndex < 0)
            {
                mSnippetSpan.iStartIndex = 0;
            }

            return base.OnCommit(textView, textSoFar, commitCharacter, index, ref initialExtent);
        }

        public override char OnAutoComplete(IVsTextView textView, string committedText, char commitCharacter, int index)
        {
            // An index of -1 means no entry was selected; every path of this method returns '\0'.
            if (string.IsNullOrEmpty(committedText) || index == -1)
            {
                return '\0';
            }

            // The entry is looked up in the current list order, which must match the order shown
            // when the selection was made.
            MemberDeclaration tmpMember = mDeclarations[index] as MemberDeclaration;
            if (tmpMember != null && tmpMember.languageToken == LanguageToken.SNIPPET)
            {
                Source source = mLanguageService.GetSource(textView);
                if (source != null)
                {
                    ExpansionProvider ep = source.GetExpansionProvider();
                    if (ep != null)
                    {
                        // Widens the span stored by OnCommit when the committed text is longer.
                        // For example, a span from 10 to 12 (size 2) with "abcd" committed gets
                        // its end moved to 14.
                        int size = mSnippetSpan.iEndIndex - mSnippetSpan.iStartIndex;
                        if (size < committedText.Length)
                        {
                            mSnippetSpan.iEndIndex = mSnippetSpan.iEndIndex + (committedText.Length - size);
                        }

                        string path, title;
                        // Only a shortcut the expansion provider resolves leads to an insertion;
                        // the snippet then replaces the text inside mSnippetSpan.
                        if (ep.FindExpansionByShortcut(textView, committedText, mSnippetSpan, false, out path, out title) == Microsoft.VisualStudio.VSConstants.S_OK)
                        {
                            ep.InsertNamedExpansion(textView, path, title, mSnippetSpan, false);
                        }
                    }
                }
            }
            return '\0';
        }
    }
}
