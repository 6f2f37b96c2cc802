/*
 * Feeds single lines through the default NSIS scanner and checks the kind and text of each token
 * it reports. It also checks the comment state carried from one line to the next, and the token
 * the format helper picks under a caret. Each test compares lists of "KIND:text" strings built by
 * Tokens, so a change in how the lexer classifies or splits a word shows up as a differing entry.
 */
using System.Collections.Generic;
using veldaTra.NSISLanguage;
using veldaTra.NSISLanguage.Lexer;
using Xunit;

namespace VisualInstaller.Tests.Nsis
{
    /// <summary>Issue 9: the lexer's rules, which colouring, tips and the navigation scans rest on.</summary>
    public class NsisScannerTests
    {
        /// <summary>
        /// Scans one line with a fresh scanner and renders each token as its LanguageToken name, a
        /// colon and the source text it covers. The state is passed by reference, so a block
        /// comment opened on one line is still open on the next call.
        /// </summary>
        private static List<string> Tokens(string line, ref int state)
        {
            Scanner scanner = ScannerFactory.GetDefaultScanner().GetScanner();
            scanner.SetSource(line, 0);
            var tokens = new List<string>();
            int start, end, token;
            // GetNext reports an inclusive end index, hence the +1: a token from start 0 to end 9
            // covers ten characters. The loop stops at DONE, and the expected lists show that
            // spaces produce no entry.
            while ((token = scanner.GetNext(ref state, out start, out end)) != (int)LanguageToken.DONE)
                tokens.Add((LanguageToken)token + ":" + line.Substring(start, end - start + 1));
            return tokens;
        }

        /// <summary>
        /// Starts in state 0, outside any comment, for checks of a single line.
        /// </summary>
        private static List<string> Tokens(string line)
        {
            int state = 0;
            return Tokens(line, ref state);
        }

        [Fact]
        public void WordsAreNamedByTheKeywordMap()
        {
            // The '|' joining two MessageBox flags comes out as UNDEFINED, and a word the map does
            // not name, such as done, falls back to IDENTIFIER.
            Assert.Equal(new[] { "KEYWORD:MessageBox", "PARAMETER:MB_OK", "UNDEFINED:|", "PARAMETER:MB_ICONSTOP", "STRING_LITERAL:\"x\"", "PARAMETER:/SD", "PARAMETER:IDOK", "IDENTIFIER:done" },
                Tokens("MessageBox MB_OK|MB_ICONSTOP \"x\" /SD IDOK done"));
            Assert.Equal(new[] { "FUNCTION:function", "CALLBACK:un.onInit" }, Tokens("function un.onInit"));
            Assert.Equal(new[] { "VAR:Var", "PARAMETER:/GLOBAL", "IDENTIFIER:Counter" }, Tokens("Var /GLOBAL Counter"));
            Assert.Equal(new[] { "SECTION:Section", "IDENTIFIER:/o", "STRING_LITERAL:\"A\"" }, Tokens("Section /o \"A\""));
            Assert.Equal(new[] { "SECTION:Section", "UNDEFINED:-", "IDENTIFIER:Post" }, Tokens("Section -Post"));
            // An unknown '!' directive is still PREPROCESSOR, while !macro gets its own MACRO
            // kind.
            Assert.Equal(new[] { "MACRO:!macro", "IDENTIFIER:Hello", "PREPROCESSOR:!insertmacro", "PREPROCESSOR:!unknown" }, Tokens("!macro Hello !insertmacro !unknown"));
        }

        [Fact]
        public void LabelsOnlyStartAStatementAndPluginsJoinTheirName()
        {
            Assert.Equal(new[] { "LABEL:loop:", "KEYWORD:Goto", "IDENTIFIER:loop" }, Tokens("loop: Goto loop"));
            // A colon after an operand makes no label; it is split off as UNDEFINED.
            Assert.Equal(new[] { "KEYWORD:Goto", "IDENTIFIER:loop", "UNDEFINED::" }, Tokens("Goto loop:"));
            // Leading spaces are skipped, and the names on both sides of '::' stay one PLUGIN
            // token.
            Assert.Equal(new[] { "PLUGIN:nsDialogs::Create", "NUMBER:1018" }, Tokens("  nsDialogs::Create 1018"));
        }

        [Fact]
        public void VariablesStringsAndNumbers()
        {
            // A lone '$' before a space is UNDEFINED while '$$' is a variable; the backslash ends
            // $INSTDIR, so the file name after it is a separate identifier.
            Assert.Equal(new[] { "VARIABLE:$INSTDIR", "UNDEFINED:\\", "IDENTIFIER:x.txt", "VARIABLE:${NSISDIR}", "VARIABLE:$(^Name)", "VARIABLE:$R0", "VARIABLE:$$", "UNDEFINED:$" },
                Tokens("$INSTDIR\\x.txt ${NSISDIR} $(^Name) $R0 $$ $ "));
            // The escaped quote $\" does not end the string, and a backtick string with no closing
            // backtick runs to the end of the line.
            Assert.Equal(new[] { "STRING_LITERAL:\"a $\\\" b\"", "STRING_LITERAL:'c'", "STRING_LITERAL:`d" }, Tokens("\"a $\\\" b\" 'c' `d"));
            // 1st begins with a digit yet is an identifier, so a number has to end at a word
            // boundary.
            Assert.Equal(new[] { "NUMBER:0x1F", "FLOAT:1.5", "IDENTIFIER:1st", "NUMBER:10" }, Tokens("0x1F 1.5 1st 10"));
            Assert.Equal(new[] { "LEFT_PARENTHESIS:(", "UNDEFINED:,", "RIGHT_PARENTHESIS:)", "LEFT_SQUARE_BRACKET:[", "RIGHT_BRACKET:}" }, Tokens("( , ) [ }"));
        }

        [Fact]
        public void CommentsCarryTheirStateOverLines()
        {
            // One state variable is threaded through every call, as colouring line by line would
            // do.
            int state = 0;
            Assert.Equal(new[] { "KEYWORD:Nop", "COMMENT_LINE:; a # b" }, Tokens("Nop ; a # b", ref state));
            Assert.Equal(new[] { "COMMENT_LINE:# c" }, Tokens("# c", ref state));
            Assert.Equal(new[] { "KEYWORD:Nop", "COMMENT:/* open" }, Tokens("Nop /* open", ref state));
            Assert.Equal(1, state);
            Assert.Empty(Tokens("   ", ref state));
            Assert.Equal(new[] { "COMMENT:still */", "KEYWORD:Quit" }, Tokens("  still */ Quit", ref state));
            Assert.Equal(0, state);
        }

        [Fact]
        public void TheTokenUnderTheCaretNarrowsToTheVariableInAString()
        {
            // Index 18 falls inside $INSTDIR within the quoted string; the kind stays
            // STRING_LITERAL, but the name is the variable without its '$'.
            NsisTokenInfo token = NSISLanguageFormatHelper.GetTokenFromLine("  StrCpy $0 \"x $INSTDIR y\"", 18);
            Assert.Equal(LanguageToken.STRING_LITERAL, token.LanguageToken);
            Assert.Equal("INSTDIR", token.Name);
            // Index 4 is inside StrCpy, outside any string, so the whole keyword is the token.
            Assert.Equal(LanguageToken.KEYWORD, NSISLanguageFormatHelper.GetTokenFromLine("  StrCpy $0", 4).LanguageToken);
        }
    }
}
