using System;
using System.Resources;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.TextManager.Interop;

namespace veldaTra.NSISLanguage
{
    /// <summary>
    /// Token under the cursor. The default is EOF with the name "&lt;EOF&gt;" when nothing is
    /// found.
    /// </summary>
    public class NsisTokenInfo
    {
        public string Name;
        public TextSpan TextSpan;
        public NSISProject.MemberDeclaration MemberDeclaration;
        public Lexer.LanguageToken LanguageToken;

        public NsisTokenInfo()
        {
            LanguageToken = Lexer.LanguageToken.EOF;
            TextSpan = new TextSpan();
        }
    }

    public class NSISLanguageFormatHelper
    {
        /// <summary>
        /// The maximum number of lines, counting the current one, searched upward for a comment
        /// block.
        /// </summary>
        public const int mMaxCommentLines = 10; // How many lines to catch comments about function definition, macros, defines
        /// <summary>
        /// Scans one line and returns the token whose inclusive [start, end] range contains the
        /// column.
        /// </summary>
        public static NsisTokenInfo GetTokenFromLine(string source, int column)
        {
            NsisTokenInfo tokenInfo = new NsisTokenInfo();
            tokenInfo.Name = "<EOF>";

            NSISScanner scannerWrapper = ScannerFactory.GetDefaultScanner();
            Lexer.Scanner lexerScanner = scannerWrapper.GetScanner();

            // Tell our NSIS scanner object the source string
            lexerScanner.SetSource(source, 0);

            int line = 0;
            int start; // The start-index of the last token returned by the lexer
            int end;   // The end-index of the last token returned by the lexer

            // Get the next token from the scanner
            Lexer.LanguageToken token = (Lexer.LanguageToken)lexerScanner.GetNext(ref line, out start, out end);
            while (token != Lexer.LanguageToken.EOF)
            {
                // Is this the token that is at the user's position?
                if (start <= column && column <= end)
                {
                    // If yes, return this token's name
                    tokenInfo.Name = source.Substring(start, end + 1 - start).Trim();
                    tokenInfo.LanguageToken = token;
                    tokenInfo.TextSpan.iStartIndex = start;
                    // The span end is exclusive, while the lexer's end is inclusive.
                    tokenInfo.TextSpan.iEndIndex = end + 1;

                    if (token == Lexer.LanguageToken.STRING_LITERAL)
                    {
                        int s, e;
                        // Inside a string, narrow the result to the variable or define at the
                        // cursor. Its offsets are relative to the token, so start is added back;
                        // they are the delimiters around the name, so the name begins after s.
                        tokenInfo.Name = NSISLanguageFormatHelper.GetCleanIndentifierFromLine(tokenInfo.Name, column - start, out s, out e); // There might be a variable inside!
                        if (s > -1 && e > -1)
                        {
                            tokenInfo.TextSpan.iStartIndex = s + 1 + start;
                            tokenInfo.TextSpan.iEndIndex = e + start;
                        }
                    }

                    break;
                }

                // In case the user clicked at a position where the token is whitespace (no token found at all) ...
                if (start > end)
                {
                    // Return empty token info
                    break;
                }

                // Get the next token
                token = (Lexer.LanguageToken)lexerScanner.GetNext(ref line, out start, out end);
            }
            return tokenInfo;
        }

        /// <summary>
        /// Reads the "Dropdown Bar" value from the current hive's NSIS editor settings. It returns
        /// true whenever the key or value is missing or not a number, and false only for 0.
        /// </summary>
        public static bool GetDropDownBarProperty()
        {
            EnvDTE80.DTE2 DTE = Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(EnvDTE.DTE)) as EnvDTE80.DTE2;
            if (DTE != null)
            {
                string registryRoot = DTE.RegistryRoot;
                // The hive is the last segment of DTE.RegistryRoot.
                string hive = registryRoot.Substring(registryRoot.LastIndexOf('\\') + 1);

                if (!string.IsNullOrEmpty(hive))
                {
                    try
                    {
                        Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\VisualStudio\\" + hive + "\\Text Editor\\NSIS Language");
                        string val  = rk.GetValue("Dropdown Bar").ToString();
                        int num     = Int32.Parse(val);
                        return num == 0 ? false : true;
                    }
                    catch (Exception)
                    {
                        return true;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Test is line is part of a function (must be at the beginning of a function definition)
        /// Return description
        /// </summary>
        public static string GetCommentForFunction(ref IVsTextLines textLines, int line)
        {
            string ret_val = null;
            int pLength    = 0;
            string textLine = null;

            // get line
            textLines.GetLengthOfLine(line, out pLength);
            textLines.GetLineText(line, 0, line, pLength, out textLine);
            textLine = textLine.Trim();
            
            bool is_end_comment    = NSISLanguageFormatHelper.IsEndComment(textLine);
            bool is_single_comment = NSISLanguageFormatHelper.IsSingleLineComment(textLine);
            bool is_slash_comment  = NSISLanguageFormatHelper.IsSlashComment(textLine);
            if (is_single_comment)
            {
                // Remove tags if any
                int st = textLine.IndexOf("/*");
                if (st > -1)
                {
                    textLine = textLine.Substring(st + 2, textLine.LastIndexOf("*/") - (st + 2)).Trim();
                }
                ret_val = textLine;
            }
            // Else find a end comment, if any ...
            else if (is_end_comment)
            {
                string[] line_contents = new string[mMaxCommentLines];

                // Max 9 lines, no comment
                for (int i = 0; i < mMaxCommentLines; i++)
                {
                    // Line i lines up goes into slot 9 - i, so the array runs top to bottom and
                    // the current line is last. Near the top of the buffer, line - i becomes
                    // negative.
                    textLines.GetLengthOfLine(line - i, out pLength);
                    textLines.GetLineText(line - i, 0, line - i, pLength, out line_contents[mMaxCommentLines - 1 - i]);
                }

                // we search a comment start and keep count; maximum will be "mMaxCommentLines" evaluation loops
                int start = mMaxCommentLines - 1;
                while (!NSISLanguageFormatHelper.IsStartComment(line_contents[start--]))
                {
                    // slot 0 checked too; with no comment start in reach nothing is extracted
                    if (start < 0)
                    {
                        start = mMaxCommentLines - 1;
                        break;
                    }
                }

                if (start < mMaxCommentLines - 1) // extract comment
                {
                    string actual = null;
                    for (int i = start + 1; i < mMaxCommentLines; i++) // now loop from start comment pos to end comment pos
                    {
                        actual = line_contents[i];
                        int tag_pos = actual.IndexOf("/*");
                        if (tag_pos > -1)
                        {
                            actual = actual.Substring(tag_pos + 2).Trim();
                        }

                        tag_pos = actual.IndexOf("*/");
                        if (tag_pos > -1)
                        {
                            actual = actual.Substring(0, tag_pos).Trim();
                        }

                        ret_val = ret_val + actual + "\n";
                    }
                }
            }
            // Else find a semicolon or a hash comment, if any ...
            else if (is_slash_comment)
            {
                string[] line_contents = new string[mMaxCommentLines];

                // Max 9 lines, no comment
                for (int i = 0; i < mMaxCommentLines; i++)
                {
                    textLines.GetLengthOfLine(line - i, out pLength);
                    textLines.GetLineText(line - i, 0, line - i, pLength, out line_contents[mMaxCommentLines - 1 - i]);
                }

                // we search a comment start and keep count; maximum will be "mMaxCommentLines" evaluation loops
                int start = mMaxCommentLines - 1;
                // Walks up while the lines hold ';' or '#', down to index 0 at most: ten comment
                // lines in a row are all taken.
                while (start >= 0 && NSISLanguageFormatHelper.IsSlashComment(line_contents[start]))
                {
                    start--;
                }

                if (start < mMaxCommentLines - 1) // extract comment
                {
                    string actual = null;
                    for (int i = start + 1; i < mMaxCommentLines; i++) // now loop from start comment pos to end comment pos
                    {
                        actual = line_contents[i];
                        int tag_pos = actual.IndexOf(";");
                        if (tag_pos > -1)
                        {
                            actual = actual.Substring(tag_pos + 1).Trim();
                        }

                        // After ';' is stripped, a '#' in the rest is also treated as a comment
                        // marker.
                        tag_pos = actual.IndexOf("#");
                        if (tag_pos > -1)
                        {
                            actual = actual.Substring(tag_pos + 1).Trim();
                        }

                        ret_val = ret_val + actual + "\n";
                    }
                }
            }

            if (string.IsNullOrEmpty(ret_val))
            {
                return null;
            }
            return ret_val.TrimEnd('\n');
        }

        public static bool IsStartComment(string line)
        {
            // IsNullOrWhiteSpace already covers the empty check.
            if (string.IsNullOrEmpty(line) || string.IsNullOrWhiteSpace(line))
            {
                return false;
            }

            if (line.Length < 2)
            {
                return false;
            }

            if (line.Contains("/*"))
            {
                return true;
            }

            return false;
        }

        public static bool IsEndComment(string line)
        {
            if (string.IsNullOrEmpty(line) || string.IsNullOrWhiteSpace(line))
            {
                return false;
            }

            if (line.Length < 2)
            {
                return false;
            }

            if (line.Contains("*/"))
            {
                return true;
            }

            return false;
        }

        public static bool IsSlashComment(string line)
        {
            if (string.IsNullOrEmpty(line) || string.IsNullOrWhiteSpace(line))
            {
                return false;
            }

            if (line.Length < 1)
            {
                return false;
            }

            if (line.Contains(";"))
            {
                return true;
            }

            if (line.Contains("#"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Test if comment is single line /* ... */
        /// </summary>
        public static bool IsSingleLineComment(string line)
        {
            if (string.IsNullOrEmpty(line) || string.IsNullOrWhiteSpace(line))
            {
                return false;
            }

            if (line.Length < 2)
            {
                return false;
            }

            if (line.Contains("/*") && line.Contains("*/"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Test if line is part of variable or constant definition
        /// </summary>
        public static string GetCommentForVariable(ref IVsTextLines textLines, int line)
        {
            string ret_val = null;
            int pLength    = 0;
            string textLine = null;

            textLines.GetLengthOfLine(line, out pLength);
            textLines.GetLineText(line, 0, line, pLength, out textLine);
            textLine = textLine.Trim();

            // Region markers start with '#' and would otherwise be read as a '#' comment.
            if (textLine == "#region" || textLine == "#endregion")
            {
                return null;
            }
            
            bool is_single_comment = NSISLanguageFormatHelper.IsSingleLineComment(textLine);
            bool is_slash_comment  = NSISLanguageFormatHelper.IsSlashComment(textLine);
            if (is_single_comment)
            {
                int st = textLine.IndexOf("/*");
                if (st > -1)
                {
                    textLine = textLine.Substring(st + 2).Trim();
                }

                st = textLine.IndexOf("*/");
                if (st > -1)
                {
                    textLine = textLine.Substring(0, st).Trim();
                }
                ret_val = textLine;
            }
            else if (is_slash_comment)
            {
                int st = textLine.IndexOf(";");
                if (st > -1) // don't return on failure!
                {
                    textLine = textLine.Substring(st + 1).Trim();
                    ret_val = textLine;
                }

                st = textLine.IndexOf("#");
                if (st > -1) // don't return on failure!
                {
                    textLine = textLine.Substring(st + 1).Trim();
                    ret_val = textLine;
                }
            }
            return ret_val;
        }

        /// <summary>
        /// Test if line is part of a !define or !macro section
        /// </summary>
        public static string GetDefineOrMacroSymbolMeaning(ref IVsTextLines textLines, string defineSymbol, int line, out string whichSymbol)
        {
            int PLength     = 0;
            string textLine = null;

            textLines.GetLengthOfLine(line, out PLength);
            textLines.GetLineText(line, 0, line, PLength, out textLine);
            textLine = textLine.Trim();
            if (textLine.Contains("!define"))
            {
                whichSymbol = "!define";
                // This is the first occurrence anywhere in the line, so a symbol that also appears
                // inside "!define" or an earlier word matches there.
                int i = textLine.IndexOf(defineSymbol);
                if (i > -1)
                {
                    string tmp = textLine.Substring(i + defineSymbol.Length).Trim();
                    i = tmp.IndexOf(";");
                    if (i > -1)
                    {
                        return tmp.Substring(0, i).Trim();
                    }
                    else
                    {
                        i = tmp.IndexOf("#");
                        if (i > -1)
                        {
                            return tmp.Substring(0, i).Trim();
                        }
                        return tmp;
                    }
                }
                return null;
            }
            else if (textLine.Contains("!macro"))
            {
                whichSymbol = "!macro";
                int i = textLine.IndexOf(defineSymbol);
                if (i > -1)
                {
                    string tmp = textLine.Substring(i + defineSymbol.Length).Trim();
                    i = tmp.IndexOf(";");
                    if (i > -1)
                    {
                        return tmp.Substring(0, i).Trim();
                    }
                    else
                    {
                        i = tmp.IndexOf("#");
                        if (i > -1)
                        {
                            return tmp.Substring(0, i).Trim();
                        }
                        return tmp;
                    }
                }
                return null;
            }

            whichSymbol = string.Empty;
            return null;
        }

        /// <summary>
        /// Finds the identifier around the column in text that contains '$', including ${name} and
        /// $(name) forms. start and end are the exclusive bounds, and -1 means nothing was
        /// extracted.
        /// </summary>
        public static string GetCleanIndentifierFromLine(string line, int column, out int start, out int end)
        {
            if (line.Contains("$"))
            {
                try
                {
                    int s = column, e = column;

                    // skip over leading quote
                    if (line[s] == '\"')
                    {
                        s++;
                        e++;
                    }

                    // skip over leading "}" or the end of the line
                    if (s >= line.Length || line[s] == '}')
                    {
                        s--;
                        e--;
                        s--;
                        e--;
                    }

                    // eat chars left
                    while (IsValidIdentifierChar(line[s]))
                    {
                        s--;
                    }

                    // eat chars right
                    while (IsValidIdentifierChar(line[e]))
                    {
                        e++;
                    }

                    // eat "${", "$("
                    bool found_var = false;
                    start = s;
                    end   = e;
                    // If the cursor sat on a non-identifier character such as '$', '{' or '(',
                    // step forward onto the name and scan again.
                    if (s == e)
                    {
                        if (line[s] == '$' && line[s + 1] == '{' || line[s] == '$' && line[s + 1] == '(')
                        {
                            s += 2;
                            e += 2;
                            found_var = true;
                        }
                        else if (line[s] == '{' && IsValidIdentifierChar(line[s + 1]) || line[s] == '(' && IsValidIdentifierChar(line[s + 1]))
                        {
                            s++;
                            e++;
                            found_var = true;
                        }
                    }

                    // if found, repeat identifier eating
                    if (found_var)
                    {
                        while (IsValidIdentifierChar(line[s]))
                        {
                            s--;
                        }

                        // eat chars right
                        while (IsValidIdentifierChar(line[e]))
                        {
                            e++;
                        }

                        // finally remember
                        start = s;
                        end   = e;
                    }


                    // s and e stop on the delimiters, so the name lies strictly between them.
                    return line.Substring(s + 1, e - (s + 1)).Trim();
                }
                catch (Exception)
                {
                    start = -1;
                    end   = -1;
                    return line;
                }
            }
            start = -1;
            end   = -1;
            return line;
        }

        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "c")]
        protected static bool IsValidIdentifierChar(char c)
        {
            // Only ASCII letters, digits and '_' are accepted.
            if (c >= 'a' && c <= 'z') return true; // is smallcase letter char, continue
            if (c >= 'A' && c <= 'Z') return true; // is bigcase letter char, continue
            if (c == '_') return true;             // is valid identifier char, continue
            if (c >= '0' && c <= '9') return true; // is numeric char, continue
            return false;                          // no other valid chars found --> stop
        }
    }
}
