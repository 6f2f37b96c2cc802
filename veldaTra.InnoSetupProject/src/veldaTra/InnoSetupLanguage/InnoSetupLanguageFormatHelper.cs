/*
 * Static helpers for an Inno Setup script editor in Visual Studio that read lines from an
 * IVsTextLines buffer and answer questions about a position. They find the token under a column,
 * the bracketed section a line belongs to, whether a line lies inside a procedure or function
 * body, and the comment text above or beside a declaration. Comment detection uses small
 * predicates that look for brace, paren-star, slash or semicolon markers anywhere in a line.
 * GetCommentForFunction and GetCommentForVariable pick a branch from those predicates and strip
 * the markers. TRACE keeps the Trace.WriteLine calls in the catch blocks compiled, and nothing is
 * kept between calls.
 */
#define TRACE
#define CODE_ANALYSIS
using System;
using System.Linq;
using veldaTra.InnoSetupLanguage.Lexer;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Microsoft.VisualStudio.TextManager.Interop;
using System.Windows.Forms;
using EnvDTE80;
using Microsoft.Build.Evaluation;
using veldaTra.Helpers;
using veldaTra.InnoSetupProject;

namespace veldaTra.InnoSetupLanguage
{
    /// <summary>
    /// Class that provides static support for formatting.
    /// </summary>
    public class InnoSetupLanguageFormatHelper
    {
        /// <summary>
        /// Maximum Comment lines for the same section.
        /// </summary>
        public const int mMaxCommentLines = 10;

        /// <summary>
        /// Gets the token at the specified location within the given line.
        /// </summary>
        /// <param name="source">The line to look in.</param>
        /// <param name="column">The column to look at.</param>
        /// <returns></returns>
        public static InnoSetupTokenInfo GetTokenFromLine(string source, int column)
        {
            InnoSetupTokenInfo tokenInfo = new InnoSetupTokenInfo();

            // Default result: when no token covers the column, or the scan ends before reaching
            // it, the caller gets the name "<EOF>" with an empty span.
            tokenInfo.Name = "<EOF>";

            // A scanner is taken from the factory on each call and fed only this one line from
            // offset 0, so start and end are indexes into source.
            InnoSetupScanner scanner = ScannerFactory.GetDefaultScanner();
            Scanner scan = scanner.GetScanner();
            scan.SetSource(source, 0);

            int err = 0;
            int start = 0;
            int end = 0;
            // The loop runs until the scanner returns TOKEN_UNKNOWN, which ends the search even if
            // later text could hold the column.
            LanguageToken type = (LanguageToken)scan.GetNext(ref err, out start, out end);
            while (type != LanguageToken.TOKEN_UNKNOWN)
            {
                // start and end are both inclusive (the length taken is end + 1 - start), so a
                // token at 4..9 matches columns 4 through 9.
                if (start <= column && column <= end)
                {
                    if (type == LanguageToken.VAR)
                    {
                        string textToken = source.Substring(start, end + 1 - start);
                        // For a VAR token only the text before the last colon is kept, so a token
                        // reading "Count: Integer" gives the name "Count".
                        int lastColon = textToken.LastIndexOf(':');
                        if (lastColon > -1)
                        {
                            tokenInfo.Name = textToken.Substring(0, lastColon).Trim();
                        }
                        else
                        {
                            tokenInfo.Name = textToken.Trim();
                        }

                        tokenInfo.LanguageToken = type;
                        tokenInfo.TextSpan.iStartIndex = start;
                        // iEndIndex points one past the name: start 4 and the name "Count" give 9.
                        tokenInfo.TextSpan.iEndIndex = start + tokenInfo.Name.Length;
                        break;
                    }
                    else
                    {
                        string textToken = source.Substring(start, end + 1 - start);
                        tokenInfo.Name = textToken.Trim();

                        tokenInfo.LanguageToken = type;
                        tokenInfo.TextSpan.iStartIndex = start;
                        tokenInfo.TextSpan.iEndIndex = start + tokenInfo.Name.Length;
                        break;
                    }
                }
                type = (LanguageToken)scan.GetNext(ref err, out start, out end);
            }

            return tokenInfo;
        }

        /// <summary>
        /// Determines whether the line given by the line index is inside of a local scope.
        /// </summary>
        /// <param name="textLines">The text lines.</param>
        /// <param name="codeLine">The code line.</param>
        /// <param name="line">The line.</param>
        /// <param name="localScopeSpan">The local scope span.</param>
        /// <returns>
        ///   <c>true</c> if [is line inside of local scope] [the specified text lines]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsLineInsideOfLocalScope(IVsTextLines textLines, int codeLine, int line, out TextSpan localScopeSpan)
        {
            // Works in two passes: it walks up from line towards codeLine to find a procedure or
            // function header. It then walks down from that header, counting begin/try/case
            // against end until they balance, and tests whether line falls within that span.
            bool bReturn = false;
            int lineCount = 0;
            int len = 0;
            int index = -1;
            string tempLine = null;

            textLines.GetLineCount(out lineCount);
            // The out span is zeroed first, so a false result or a caught exception leaves the
            // caller with an all-zero span.
            localScopeSpan.iEndLine = localScopeSpan.iStartLine = 0;
            localScopeSpan.iEndIndex = localScopeSpan.iStartIndex = 0;

            try
            {
                // line must be strictly below codeLine and inside the buffer; otherwise the method
                // returns false without reading any text.
                if (line > codeLine && line < lineCount)
                {
                    // The upward scan stops just before codeLine, so a header on codeLine itself
                    // is never found.
                    for (int i = line; i > codeLine; i--)
                    {
                        textLines.GetLengthOfLine(i, out len);
                        textLines.GetLineText(i, 0, i, len, out tempLine);
                        // Case-insensitive substring search; only the first occurrence on the line
                        // is tested, and it counts when it starts the line or follows a space, tab
                        // or vertical tab.
                        index = tempLine.IndexOf("procedure", StringComparison.OrdinalIgnoreCase);
                        if (index > -1)
                        {
                            if (index == 0 || IsWhiteSpaceChar(tempLine[index - 1]))
                            {
                                localScopeSpan.iStartLine = i;
                                localScopeSpan.iStartIndex = 0;
                                bReturn = true;
                                break;
                            }
                        }

                        index = tempLine.IndexOf("function", StringComparison.OrdinalIgnoreCase);
                        if (index > -1)
                        {
                            // If "function" is preceded by some other character, continue moves on
                            // to the next line up; otherwise, at index 0 or after whitespace, the
                            // header is taken.
                            if (index > 0)
                            {
                                if (!IsWhiteSpaceChar(tempLine[index - 1]))
                                {
                                    continue;
                                }

                                localScopeSpan.iStartLine = i;
                                localScopeSpan.iStartIndex = 0;
                                bReturn = true;
                                break;
                            }

                            localScopeSpan.iStartLine = i;
                            localScopeSpan.iStartIndex = 0;
                            bReturn = true;
                            break;
                        }
                    }

                    if (bReturn)
                    {
                        // Opening and closing keywords are counted from the line after the header
                        // onward; the header line itself is not counted.
                        int openParCount = 0;
                        int closeParCount = 0;
                        for (int i = localScopeSpan.iStartLine + 1; i < lineCount; i++)
                        {
                            textLines.GetLengthOfLine(i, out len);
                            textLines.GetLineText(i, 0, i, len, out tempLine);

                            #region Skip comments, after slash and single comment
                            // Lines with both ends of a brace or paren-star comment are skipped
                            // whole, including any keywords on them.
                            if (IsSingleLineComment(tempLine))
                            {
                                continue;
                            }

                            // A slash line is skipped only when it starts with // after trimming,
                            // so code followed by a trailing // comment is still counted.
                            // IsSlashComment guarantees at least two characters, which keeps the
                            // index 1 access in range.
                            if (IsSlashComment(tempLine))
                            {
                                string tempLineTrim = tempLine.Trim();
                                if (tempLineTrim[0] == '/' && tempLineTrim[1] == '/')
                                {
                                    continue;
                                }
                            }
                            #endregion

                            #region Increment begin
                            // Each keyword adds at most one per line, because only its first
                            // occurrence is checked; a line "begin x; end;" adds one to each
                            // count.
                            index = tempLine.IndexOf("begin", StringComparison.OrdinalIgnoreCase);
                            if (index > -1)
                            {
                                if (index > 0)
                                {
                                    if (IsWhiteSpaceChar(tempLine[index - 1]))
                                    {
                                        openParCount++;
                                    }
                                }
                                else
                                {
                                    openParCount++;
                                }
                            }
                            #endregion

                            #region Increment try
                            // try and case open blocks that are closed by end, so they raise the
                            // open count like begin does.
                            index = tempLine.IndexOf("try", StringComparison.OrdinalIgnoreCase);
                            if (index > -1)
                            {
                                if (index > 0)
                                {
                                    if (IsWhiteSpaceChar(tempLine[index - 1]))
                                    {
                                        openParCount++;
                                    }
                                }
                                else
                                {
                                    openParCount++;
                                }
                            }
                            #endregion

                            #region Increment case
                            index = tempLine.IndexOf("case", StringComparison.OrdinalIgnoreCase);
                            if (index > -1)
                            {
                                if (index > 0)
                                {
                                    if (IsWhiteSpaceChar(tempLine[index - 1]))
                                    {
                                        openParCount++;
                                    }
                                }
                                else
                                {
                                    openParCount++;
                                }
                            }
                            #endregion

                            #region Increment end
                            // Any "end" at line start or after whitespace closes one block,
                            // whatever opened it.
                            index = tempLine.IndexOf("end", StringComparison.OrdinalIgnoreCase);
                            if (index > -1)
                            {
                                if (index > 0)
                                {
                                    if (IsWhiteSpaceChar(tempLine[index - 1]))
                                    {
                                        closeParCount++;
                                    }
                                }
                                else
                                {
                                    closeParCount++;
                                }
                            }
                            #endregion

                            // Stops at the first line where the counts are equal and nonzero. For
                            // a header, then "begin" (1,0), then "x := 1;", then "end;" (1,1), the
                            // span ends on the "end;" line at its last character.
                            if ((openParCount == closeParCount) &&
                                (openParCount > 0 && closeParCount > 0))
                            {
                                localScopeSpan.iEndLine = i;
                                localScopeSpan.iEndIndex = len - 1;
                                break;
                            }
                        } // for

                        // If the counts never balance, iEndLine stays 0 and the test is false for
                        // any line above 0.
                        if (line >= localScopeSpan.iStartLine &&
                            line <= localScopeSpan.iEndLine)
                        {
                            bReturn = true;
                        }
                        else
                        {
                            bReturn = false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures from the buffer calls are only traced; the method returns whatever
                // bReturn held when the exception was thrown.
                Trace.WriteLine(string.Format("[InnoSetupProject] IsLineInsideOfLocalScope {0}", e.Message));
            }

            return bReturn;
        }

        /// <summary>
        /// Get when load the source code for InnoSetup should be have a property dropdown bar or not.
        /// </summary>
        /// <returns></returns>
        public static bool GetDropDownBarProperty()
        {
            // Without a DTE2 service the setting defaults to true, so the dropdown bar is shown.
            DTE2 dte2 = Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(EnvDTE.DTE)) as DTE2;

            if (dte2 != null)
            {
                string regRoot = dte2.RegistryRoot;
                // The hive name is the last segment of RegistryRoot, so
                // "Software\Microsoft\VisualStudio\X" gives "X".
                string hiveName = regRoot.Substring(regRoot.LastIndexOf('\\') + 1);

                if (!string.IsNullOrEmpty(hiveName))
                {

                    try
                    {
                        // A missing key gives a null Key, a missing value gives a null from
                        // GetValue, and text that is not a number fails Int32.Parse. Each of these
                        // lands in the catch and yields true.
                        Microsoft.Win32.RegistryKey Key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                            "Software\\Microsoft\\VisualStudio\\" + hiveName + "\\Text Editor\\InnoSetup Language");
                        string val = Key.GetValue("Dropdown Bar").ToString();
                        int valInt = Int32.Parse(val);
                        // Only a stored 0 hides the bar; any other integer shows it.
                        return valInt == 0 ? false : true;
                    }
                    catch (Exception)
                    {
                        return true;
                    }
                }

                return true;
            }

            return true;
        }

        /// <summary>
        /// Get the comment for the function given by start at the specific line.
        /// </summary>
        /// <param name="textLines">The text lines.</param>
        /// <param name="line">The line.</param>
        /// <returns></returns>
        public static string GetCommentForFunction(ref IVsTextLines textLines, int line, bool onlyDefine = false)
        {
            // line is the line just above the declaration. The branches are tried in order: a
            // one-line brace or paren-star comment, then a block comment ending on this line, then
            // a run of // lines, then a run of ';' lines when onlyDefine is set.
            string commentMethod = null;
            int tempLength = 0;
            string tempLine = null;

            // a declaration on the first line has no line above it
            if (line < 0)
                return null;

            textLines.GetLengthOfLine(line, out tempLength);
            textLines.GetLineText(line, 0, line, tempLength, out tempLine);
            tempLine = tempLine.Trim();
            bool newComment = InnoSetupLanguageFormatHelper.IsEndComment(tempLine);
            bool singleLineComment = InnoSetupLanguageFormatHelper.IsSingleLineComment(tempLine);
            bool slashComment = InnoSetupLanguageFormatHelper.IsSlashComment(tempLine);

            if (onlyDefine)
            {
                // onlyDefine stays true only when this line itself contains ';', so the semicolon
                // branch never runs for a line without one.
                onlyDefine = InnoSetupLanguageFormatHelper.IsDefineComment(tempLine);
            }

            // IsSingleLineComment needs spaces inside braces, so "{ note }" is handled here while
            // "{note}" falls to the block branch through IsEndComment.
            if (singleLineComment)
            {
                int idx = tempLine.IndexOf("{");
                // Check Style pascal bracket
                if (idx > -1)
                {
                    // Takes the text between the first "{" and the last "}": "{ Installs files }"
                    // gives "Installs files", and "{ }" gives an empty string, which becomes null
                    // at the end.
                    tempLine = tempLine.Substring(idx + 1, tempLine.LastIndexOf("}") - (idx + 1)).Trim();
                }

                // Check Style pascal bracket
                idx = tempLine.IndexOf("(*");
                if (idx > -1)
                {
                    tempLine = tempLine.Substring(idx + 2, tempLine.LastIndexOf("*)") - (idx + 2)).Trim();
                }

                commentMethod = tempLine;
            }
            else if (newComment)
            {
                // max 10 lines for comment
                string[] commentLines = new string[InnoSetupLanguageFormatHelper.mMaxCommentLines];
                // Reads the mMaxCommentLines lines that end at line, stored oldest first. With
                // line = 20, commentLines[0] holds line 11 and commentLines[9] holds line 20. Near
                // the top the slots of lines before the first stay empty.
                for (int i = 0; i < InnoSetupLanguageFormatHelper.mMaxCommentLines && i <= line; i++)
                {
                    textLines.GetLengthOfLine(line - i, out tempLength);
                    textLines.GetLineText(line - i, 0, line - i, tempLength, out commentLines[(InnoSetupLanguageFormatHelper.mMaxCommentLines - 1) - i]);
                }

                int idx = (InnoSetupLanguageFormatHelper.mMaxCommentLines - 1);
                // The post-decrement tests a slot and then steps up, so idx ends one above the
                // nearest slot containing "{" or "(*". A start in slot 7 leaves idx at 6, and
                // slots 7 to 9 are joined. If slots 9 down to 1 have no start, idx ends at 0 and
                // slots 1 to 9 are used.
                while (!InnoSetupLanguageFormatHelper.IsStartComment(commentLines[idx--]))
                {
                    if (idx == 0)
                    {
                        break;
                    }
                }

                if (idx < InnoSetupLanguageFormatHelper.mMaxCommentLines - 1)
                {
                    string temp = null;

                    for (int i = idx + 1; i < InnoSetupLanguageFormatHelper.mMaxCommentLines; i++)
                    {
                        temp = commentLines[i];

                        // Check Style pascal bracket
                        int innerIdx = temp.IndexOf("{");

                        // Each line loses everything up to "{" and from "}" on, then the same for
                        // "(*" and "*)". The lines "{ Copies files" and "to target }" give "Copies
                        // files\nto target".
                        if (innerIdx > -1)
                        {
                            temp = temp.Substring(innerIdx + 1).Trim();
                        }

                        // Check Style pascal bracket
                        innerIdx = temp.IndexOf("}");

                        if (innerIdx > -1)
                        {
                            temp = temp.Substring(0, innerIdx).Trim();
                        }

                        // Check Style pascal bracket
                        innerIdx = temp.IndexOf("(*");

                        if (innerIdx > -1)
                        {
                            temp = temp.Substring(innerIdx + 2).Trim();
                        }

                        // Check Style pascal bracket
                        innerIdx = temp.IndexOf("*)");

                        if (innerIdx > -1)
                        {
                            temp = temp.Substring(0, innerIdx).Trim();
                        }

                        commentMethod += temp + "\n";
                    }
                }
            }
            else if (slashComment)
            {
                // max 10 lines for comment
                string[] commentLines = new string[InnoSetupLanguageFormatHelper.mMaxCommentLines];
                for (int i = 0; i < InnoSetupLanguageFormatHelper.mMaxCommentLines && i <= line; i++)
                {
                    textLines.GetLengthOfLine(line - i, out tempLength);
                    textLines.GetLineText(line - i, 0, line - i, tempLength, out commentLines[(InnoSetupLanguageFormatHelper.mMaxCommentLines - 1) - i]);
                }

                int idx = (InnoSetupLanguageFormatHelper.mMaxCommentLines - 1);
                // Walks up while slots contain "//"; idx stops at the first other line, or at -1
                // when all ten are slash lines. Two lines "// a" and "// b" above the declaration
                // give "a\nb".
                while (idx >= 0 && InnoSetupLanguageFormatHelper.IsSlashComment(commentLines[idx])) { idx--; }

                if (idx < InnoSetupLanguageFormatHelper.mMaxCommentLines - 1)
                {
                    string temp = null;

                    for (int i = idx + 1; i < InnoSetupLanguageFormatHelper.mMaxCommentLines; i++)
                    {
                        temp = commentLines[i];

                        int innerIdx = temp.IndexOf("//");

                        if (innerIdx > -1)
                        {
                            // Keeps the text after the first "//" on each line.
                            temp = temp.Substring(innerIdx + 2).Trim();
                        }

                        commentMethod += temp + "\n";
                    }
                }
            }
            else if (onlyDefine)
            {
                // max 10 lines for comment
                string[] commentLines = new string[InnoSetupLanguageFormatHelper.mMaxCommentLines];
                for (int i = 0; i < InnoSetupLanguageFormatHelper.mMaxCommentLines && i <= line; i++)
                {
                    textLines.GetLengthOfLine(line - i, out tempLength);
                    textLines.GetLineText(line - i, 0, line - i, tempLength, out commentLines[(InnoSetupLanguageFormatHelper.mMaxCommentLines - 1) - i]);
                }

                int idx = (InnoSetupLanguageFormatHelper.mMaxCommentLines - 1);
                // Same upward walk as the slash branch, but over lines containing ';'.
                while (idx >= 0 && InnoSetupLanguageFormatHelper.IsDefineComment(commentLines[idx])) { idx--; }

                if (idx < InnoSetupLanguageFormatHelper.mMaxCommentLines - 1)
                {
                    string temp = null;

                    for (int i = idx + 1; i < InnoSetupLanguageFormatHelper.mMaxCommentLines; i++)
                    {
                        temp = commentLines[i];

                        int innerIdx = temp.IndexOf(";");

                        if (innerIdx > -1)
                        {
                            // Skips the ';'; a line that is only ';' gives an empty line.
                            temp = temp.Substring(innerIdx + 1).Trim();
                        }

                        commentMethod += temp + "\n";
                    }
                }
            }

            // An empty or missing result becomes null, and trailing newlines are cut, so "a\nb\n"
            // returns "a\nb".
            if (string.IsNullOrEmpty(commentMethod))
            {
                return null;
            }

            return commentMethod.TrimEnd('\n');
        }

        /// <summary>
        /// Gets the name of the current InnoSetup section.
        /// </summary>
        /// <param name="textLines">The text lines.</param>
        /// <param name="line">The line.</param>
        /// <returns>Name of section.</returns>
        public static DisplayTokenInSection GetCurrentSectionByLine(IVsTextLines textLines, int line)
        {
            // AllSections is returned when no known section header lies between line and the top
            // of the buffer, or when an exception occurs.
            DisplayTokenInSection section = DisplayTokenInSection.AllSections;

            try
            {
                int len = -1;
                int idxOpenSquareBracket = -1;
                int idxCloseSquareBracket = -1;
                string tempLine = null;

                for (int i = line; i >= 0; i--)
                {
                    textLines.GetLengthOfLine(i, out len);
                    // Empty lines are skipped before their text is fetched.
                    if (len == 0)
                    {
                        continue;
                    }

                    DisplayTokenInSection currSection = DisplayTokenInSection.Nowhere;

                    textLines.GetLineText(i, 0, i, len, out tempLine);
                    // Only lines starting at column 0 with ';', '#' or '/' are skipped; an
                    // indented comment line is still examined for brackets.
                    if (tempLine[0] == ';' || tempLine[0] == '#' || tempLine[0] == '/')
                    {
                        continue;
                    }

                    idxOpenSquareBracket = tempLine.IndexOf('[');
                    // The closing bracket is searched from the opening one, so a stray "]" earlier
                    // on the line is ignored.
                    idxCloseSquareBracket = tempLine.IndexOf(']', idxOpenSquareBracket < 0 ? 0 : idxOpenSquareBracket);
                    if (idxOpenSquareBracket < 0 ||
                        idxCloseSquareBracket < 0)
                    {
                        continue;
                    }

                    // The name keeps its brackets and is compared exactly and case-sensitively.
                    // "[code]" or any unlisted name such as "[Messages]" leaves Nowhere, and the
                    // search goes on upward.
                    string sectionName = tempLine.Substring(idxOpenSquareBracket, idxCloseSquareBracket + 1 - idxOpenSquareBracket);

                    if (sectionName == "[Code]")
                    {
                        currSection = DisplayTokenInSection.Code;
                    }
                    if (sectionName == "[Setup]")
                    {
                        currSection = DisplayTokenInSection.Setup;
                    }
                    if (sectionName == "[Types]")
                    {
                        currSection = DisplayTokenInSection.Types;
                    }
                    if (sectionName == "[Components]")
                    {
                        currSection = DisplayTokenInSection.Components;
                    }
                    if (sectionName == "[Tasks]")
                    {
                        currSection = DisplayTokenInSection.Tasks;
                    }
                    if (sectionName == "[Dirs]")
                    {
                        currSection = DisplayTokenInSection.Dirs;
                    }
                    if (sectionName == "[Files]")
                    {
                        currSection = DisplayTokenInSection.Files;
                    }
                    if (sectionName == "[Icons]")
                    {
                        currSection = DisplayTokenInSection.Icons;
                    }
                    if (sectionName == "[INI]")
                    {
                        currSection = DisplayTokenInSection.INI;
                    }
                    if (sectionName == "[Languages]")
                    {
                        currSection = DisplayTokenInSection.Languages;
                    }
                    if (sectionName == "[LangOptions]")
                    {
                        currSection = DisplayTokenInSection.LangOptions;
                    }
                    if (sectionName == "[Registry]")
                    {
                        currSection = DisplayTokenInSection.Registry;
                    }
                    if (sectionName == "[Run]")
                    {
                        currSection = DisplayTokenInSection.Run;
                    }
                    if (sectionName == "[UninstallRun]")
                    {
                        currSection = DisplayTokenInSection.UninstallRun;
                    }
                    if (sectionName == "[InstallDelete]")
                    {
                        currSection = DisplayTokenInSection.InstallDelete;
                    }
                    if (sectionName == "[UninstallDelete]")
                    {
                        currSection = DisplayTokenInSection.UninstallDelete;
                    }

                    if (currSection != DisplayTokenInSection.Nowhere)
                    {
                        section = currSection;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("[InnoSetupProject] IsLineInsideOfLocalScope {0}", e.Message));
            }

            return section;
        }

        /// <summary>
        /// Determines whether [is start single comment] [the specified line].
        /// </summary>
        /// <param name="line">The line.</param>
        /// <returns></returns>
        public static bool IsStartComment(string line)
        {
            // True when "{" or "(*" appears anywhere in a line of two or more characters, so a
            // lone "{" is not counted.
            if (string.IsNullOrEmpty(line) ||
                string.IsNullOrWhiteSpace(line))
            {
                return false;
            }

            if (line.Length < 2)
            {
                return false;
            }

            if (line.Contains("{"))
            {
                return true;
            }

            if (line.Contains("(*"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether [is end multiple line comment] [the specified line].
        /// </summary>
        /// <param name="line">The line.</param>
        /// <returns></returns>
        public static bool IsEndComment(string line)
        {
            // Mirrors IsStartComment with "}" and "*)"; a lone "}" returns false.
            if (string.IsNullOrEmpty(line) ||
                string.IsNullOrWhiteSpace(line))
            {
                return false;
            }

            if (line.Length < 2)
            {
                return false;
            }

            if (line.Contains("}"))
            {
                return true;
            }

            if (line.Contains("*)"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether [is slash comment] [the specified line].
        /// </summary>
        /// <param name="line">The line.</param>
        /// <returns></returns>
        public static bool IsSlashComment(string line)
        {
            // Matches "//" anywhere, so a code line with a trailing // comment also counts.
            if (string.IsNullOrEmpty(line) ||
                string.IsNullOrWhiteSpace(line))
            {
                return false;
            }

            if (line.Length < 2)
            {
                return false;
            }

            if (line.Contains("//"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether [is single line comment] [the specified line].
        /// </summary>
        /// <param name="line">The line.</param>
        /// <returns></returns>
        public static bool IsSingleLineComment(string line)
        {
            // Braces need inner spaces ("{ x }" matches, "{x}" does not), while "(*" with "*)"
            // matches without spaces.
            if (string.IsNullOrEmpty(line) ||
                string.IsNullOrWhiteSpace(line))
            {
                return false;
            }

            if (line.Length < 2)
            {
                return false;
            }

            if (line.Contains("{ ") && line.Contains(" }"))
            {
                return true;
            }

            if (line.Contains("(*") && line.Contains("*)"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether [is define comment] [the specified line].
        /// </summary>
        /// <param name="line">The line.</param>
        /// <returns></returns>
        public static bool IsDefineComment(string line)
        {
            // Matches ';' anywhere, so a statement such as "x := 1;" is also treated as a define
            // comment line.
            if (string.IsNullOrEmpty(line) ||
                string.IsNullOrWhiteSpace(line))
            {
                return false;
            }

            if (line.Length < 2)
            {
                return false;
            }

            if (line.Contains(";"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the comment for global, local variable
        /// </summary>
        /// <param name="textLines">The text lines.</param>
        /// <param name="line">The line.</param>
        /// <returns></returns>
        public static string GetCommentForVariable(ref IVsTextLines textLines, int line, bool onlyDefine = false)
        {
            // Reads only the given line, unlike GetCommentForFunction, and returns null when no
            // branch finds text.
            string comment = null;
            int tempLength = 0;
            string tempLine = null;

            textLines.GetLengthOfLine(line, out tempLength);
            textLines.GetLineText(line, 0, line, tempLength, out tempLine);
            tempLine = tempLine.Trim();
            bool singleLineComment = InnoSetupLanguageFormatHelper.IsSingleLineComment(tempLine);
            bool slashComment = InnoSetupLanguageFormatHelper.IsSlashComment(tempLine);

            if (onlyDefine)
            {
                onlyDefine = InnoSetupLanguageFormatHelper.IsDefineComment(tempLine);
            }

            // Brace markers are stripped first, then paren-star ones: "x: Integer; { items }"
            // gives "items".
            if (singleLineComment)
            {
                int idx = tempLine.IndexOf("{");
                // Check Style pascal bracket
                if (idx > -1)
                {
                    tempLine = tempLine.Substring(idx + 1).Trim();
                }

                idx = tempLine.IndexOf("}");
                if (idx > -1)
                {
                    tempLine = tempLine.Substring(0, idx).Trim();
                }

                // Check Style pascal bracket
                idx = tempLine.IndexOf("(*");
                if (idx > -1)
                {
                    tempLine = tempLine.Substring(idx + 2).Trim();
                }

                idx = tempLine.IndexOf("*)");
                if (idx > -1)
                {
                    tempLine = tempLine.Substring(0, idx).Trim();
                }

                comment = tempLine;
            }
            else if (slashComment)
            {
                // "x: Integer; // total" gives "total".
                int idx = tempLine.IndexOf("//");

                if (idx > -1)
                {
                    tempLine = tempLine.Substring(idx + 2).Trim();
                    comment = tempLine;
                }
            }
            else if (onlyDefine)
            {
                // Takes the text after the first ';', even when it is a statement terminator, so
                // "x: Integer;" yields an empty string rather than null.
                int idx = tempLine.IndexOf(";");

                if (idx > -1)
                {
                    tempLine = tempLine.Substring(idx + 1).Trim();
                    comment = tempLine;
                }
            }

            return comment;
        }

        /// <summary>
        /// Gets the meaning of a define symbol.
        /// </summary>
        /// <param name="textLines">The text lines.</param>
        /// <param name="defineSymbol">The define symbol.</param>
        /// <param name="line">The line.</param>
        /// <param name="whichSymbol">The kind of symbol found.</param>
        /// <returns></returns>
        public static string GetDefineOrMacroSymbolMeaning(ref IVsTextLines textLines, string defineSymbol, int line, out string whichSymbol)
        {
            int tempLength = 0;
            string tempLine = null;

            textLines.GetLengthOfLine(line, out tempLength);
            textLines.GetLineText(line, 0, line, tempLength, out tempLine);
            tempLine = tempLine.Trim();

            // Any line containing "#define" after trimming takes this branch, and whichSymbol is
            // set to "#define" even when the symbol is then not found and null is returned.
            if (tempLine.Contains("#define"))
            {
                whichSymbol = "#define";

                // Only the first occurrence of the symbol is used; the value is whatever follows
                // it on the line.
                int index = tempLine.IndexOf(defineSymbol);
                if (-1 < index)
                {
                    string sub = tempLine.Substring(index + defineSymbol.Length).Trim();
                    // The value is cut at the first ';' and then at the first '/' after its quoted
                    // string, if it starts with one. For example, #define AppName "Tool" ; name
                    // gives "Tool" with its quotes, and #define Url "http://a/b" the whole address.
                    int from = sub.StartsWith("\"") ? Math.Max(0, sub.IndexOf('"', 1)) : 0;
                    // When the opening quote has no partner, IndexOf gives -1 and Math.Max turns
                    // it into 0, so the search covers the whole remainder.
                    index = sub.IndexOf(";", from);

                    if (-1 < index)
                    {
                        return sub.Substring(0, index).Trim();
                    }

                    index = sub.IndexOf("/", from);
                    if (-1 < index)
                    {
                        return sub.Substring(0, index).Trim();
                    }

                    // With no ';' or '/' after the start point, the whole trimmed remainder is the
                    // value: "#define Ver 5" gives "5".
                    return sub;
                }

                return null;
            }

            // Lines without "#define" give an empty whichSymbol and a null meaning.
            whichSymbol = string.Empty;
            return null;
        }

        /// <summary>
        /// Determines whether [is valid identifier char] [the specified c].
        /// </summary>
        /// <param name="c">The c.</param>
        /// <returns>
        ///   <c>true</c> if [is valid identifier char] [the specified c]; otherwise, <c>false</c>.
        /// </returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "c")]
        protected static bool IsValidIdentifierChar(char c)
        {
            // Accepts ASCII letters, digits and underscore only; accented letters return false,
            // and digits are accepted in any position.
            if (c >= 'a' && c <= 'z')
            {
                return true;
            }

            if (c >= 'A' && c <= 'Z')
            {
                return true;
            }

            if (c == '_')
            {
                return true;
            }

            if (c >= '0' && c <= '9')
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified char is white space char.
        /// </summary>
        /// <param name="c">The char.</param>
        /// <returns>
        ///   <c>true</c> if [is white space char] [the specified char]; otherwise, <c>false</c>.
        /// </returns>
        protected static bool IsWhiteSpaceChar(char c)
        {
            // Only space, tab and vertical tab count; line breaks and other Unicode spaces return
            // false, so the keyword checks above do not treat them as separators.
            if (c == ' ')
            {
                return true;
            }

            if (c == '\t')
            {
                return true;
            }

            if (c == (char)0xb)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the inno setup path from project task.
        /// </summary>
        /// <returns>Inno Setup Path.</returns>
        public static string GetInnoSetupPathFromProjectTask()
        {
            // Scans the MSBuild global project collection for projects whose path contains
            // ".innoproj", as matched by Contains_IC, and reads the PathInnoSetup parameter of the
            // first task in their Compile target.
            string folderPath = string.Empty;
            foreach (Project project in ProjectCollection.GlobalProjectCollection.LoadedProjects)
            {
                if (project.FullPath.Contains_IC(".innoproj"))
                {
                    // Once folderPath has changed from the empty string, the next matching project
                    // ends the loop, so the value comes from the first matching project.
                    if (folderPath != string.Empty)
                    {
                        break;
                    }
                    Microsoft.Build.Execution.ProjectTargetInstance compileTarget = null;
                    project.Targets.TryGetValue("Compile", out compileTarget);

                    foreach (Microsoft.Build.Execution.ProjectTaskInstance task in compileTarget.Tasks)
                    {
                        // Only the first task of Compile is read; break leaves after it whether or
                        // not the parameter was present.
                        task.Parameters.TryGetValue("PathInnoSetup", out folderPath);
                        break;
                    }
                }
            }

            // The parameter must name an existing file, and its folder is returned:
            // "C:\Tools\X\compiler.exe" gives "C:\Tools\X". Otherwise, including when no project
            // matched, the result is an empty string.
            if (System.IO.File.Exists(folderPath))
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(folderPath);
                return fi.DirectoryName;
            }

            return string.Empty;
        }
    } // class InnoSetupLanguageFormatHelper 
} // namespace veldaTra.InnoSetupLanguage
