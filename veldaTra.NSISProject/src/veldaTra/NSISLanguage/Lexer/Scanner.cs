/*
 * Turns one line of text into tokens on demand. SetSource fixes the text and starting column, then
 * each GetNext call skips whitespace and dispatches on the next character to a scanner for
 * comments, strings, variables, numbers, words or single punctuation. Every scanner advances the
 * shared position and reads its text back from the recorded token start. Between calls only the
 * position, token start and statement-start flag persist; whether a block comment is open lives in
 * the caller's ref state.
 */
using System;

namespace veldaTra.NSISLanguage.Lexer
{
    /// <summary>
    /// Tokenizer of NSIS script text, a line at a time. GetNext returns the next token's
    /// LanguageToken (EOF, 0, at the end) with its first and last column (end inclusive); the
    /// state carries a /* */ comment over to the next line (1 inside one, else 0). Words are
    /// named by the LanguageTokenProvider: commands and directives by their semantics, other
    /// words by GetTokenFromIdentifier.
    /// </summary>
    public class Scanner
    {
        private const int StateBlockComment = 1;

        private string mSource = string.Empty;
        /// <summary>
        /// Next unread column. After a token it sits one past its last character, which is why
        /// GetNext reports end as mPosition - 1.
        /// </summary>
        private int mPosition;
        private int mTokenStart;
        /// <summary>
        /// True only until the first token after SetSource, so a LABEL can only be the first token
        /// read.
        /// </summary>
        private bool mAtStatementStart;

        /// <summary>
        /// May be null. Semantics then gives UNDEFINED and Identifier gives IDENTIFIER, so every
        /// plain word becomes IDENTIFIER.
        /// </summary>
        public ILanguageTokenProvider LanguageTokenProvider;

        /// <summary>
        /// Resets the statement-start flag but leaves the block-comment state to the caller, who
        /// passes it back in on the next line.
        /// </summary>
        public void SetSource(string source, int offset)
        {
            mSource = source ?? string.Empty;
            mPosition = offset;
            mAtStatementStart = true;
        }

        public int GetNext(ref int state, out int start, out int end)
        {
            while (mPosition < mSource.Length && char.IsWhiteSpace(mSource[mPosition]))
                mPosition++;

            // At the end of the text start and end both equal the length and nothing is consumed,
            // so further calls keep returning EOF.
            start = mTokenStart = mPosition;
            end = mPosition;
            if (mPosition >= mSource.Length)
                return (int)LanguageToken.EOF;

            LanguageToken token = state == StateBlockComment ? ScanBlockComment(ref state) : ScanToken(ref state);
            // For "Foo(" the first call gives start 0 and end 2, the second start 3 and end 3.
            end = mPosition - 1;
            mAtStatementStart = false;
            return (int)token;
        }

        private char Peek(int ahead)
        {
            // The '\0' past the end is neither a word character nor a digit, so every scanning
            // loop stops at the line end.
            int i = mPosition + ahead;
            return i < mSource.Length ? mSource[i] : '\0';
        }

        private LanguageToken ScanToken(ref int state)
        {
            char c = mSource[mPosition];

            // Either character takes the rest of the line as one comment token, even in the middle
            // of a line.
            if (c == ';' || c == '#')
            {
                mPosition = mSource.Length;
                return LanguageToken.COMMENT_LINE;
            }
            if (c == '/' && Peek(1) == '*')
            {
                mPosition += 2;
                state = StateBlockComment;
                return ScanBlockComment(ref state);
            }
            if (c == '"' || c == '\'' || c == '`')
                return ScanString(c);
            if (c == '$')
                return ScanVariable();
            // The text looked up includes the '!'. Any "!word" the provider does not know comes
            // back as PREPROCESSOR.
            if (c == '!' && char.IsLetter(Peek(1)))
            {
                mPosition++;
                ScanWordChars();
                LanguageToken directive = Semantics(mSource.Substring(mTokenStart, mPosition - mTokenStart));
                return directive == LanguageToken.UNDEFINED ? LanguageToken.PREPROCESSOR : directive;
            }
            if (c == '/' && char.IsLetter(Peek(1)))
            {
                // a switch such as /SD or /REBOOTOK
                mPosition++;
                ScanWordChars();
                return Identifier(mSource.Substring(mTokenStart, mPosition - mTokenStart));
            }
            // Tested before IsWordChar, which also accepts digits, so a word never starts with a
            // digit.
            if (char.IsDigit(c))
                return ScanNumber();
            if (IsWordChar(c))
                return ScanWord();

            // Any other character is a token on its own. A comma comes back as UNDEFINED.
            mPosition++;
            switch (c)
            {
                case '{': return LanguageToken.LEFT_BRACKET;
                case '}': return LanguageToken.RIGHT_BRACKET;
                case '(': return LanguageToken.LEFT_PARENTHESIS;
                case ')': return LanguageToken.RIGHT_PARENTHESIS;
                case '[': return LanguageToken.LEFT_SQUARE_BRACKET;
                case ']': return LanguageToken.RIGHT_SQUARE_BRACKET;
                default: return LanguageToken.UNDEFINED;
            }
        }

        private LanguageToken ScanBlockComment(ref int state)
        {
            int close = mSource.IndexOf("*/", mPosition, StringComparison.Ordinal);
            if (close < 0)
            {
                mPosition = mSource.Length;
            }
            else
            {
                mPosition = close + 2;
                state = 0;
            }
            return LanguageToken.COMMENT;
        }

        /// <summary>A quoted string; $\" (and $\' $\`) inside it does not close it.</summary>
        private LanguageToken ScanString(char quote)
        {
            mPosition++;
            while (mPosition < mSource.Length)
            {
                char c = mSource[mPosition];
                // Escapes take three characters, so a quote inside one does not close the string.
                // An unclosed string runs to the line end.
                if (c == '$' && Peek(1) == '\\' && Peek(2) != '\0')
                {
                    mPosition += 3;
                    continue;
                }
                mPosition++;
                if (c == quote)
                    break;
            }
            return LanguageToken.STRING_LITERAL;
        }

        /// <summary>$name, ${define}, $(language string), $$ and $\x escapes.</summary>
        private LanguageToken ScanVariable()
        {
            char next = Peek(1);
            if (next == '{' || next == '(')
            {
                // Runs to the first closer with no nesting. Without one, the rest of the line is
                // taken.
                int close = mSource.IndexOf(next == '{' ? '}' : ')', mPosition + 2);
                mPosition = close < 0 ? mSource.Length : close + 1;
                return LanguageToken.VARIABLE;
            }
            if (next == '$' || next == '\\')
            {
                // "$$" takes two characters, "$\n" takes three, and a "$\" at the line end takes
                // two.
                mPosition += next == '\\' && Peek(2) != '\0' ? 3 : 2;
                return LanguageToken.VARIABLE;
            }
            mPosition++;
            // A '$' not followed by a name character is a one-character UNDEFINED token.
            if (!char.IsLetterOrDigit(Peek(0)) && Peek(0) != '_')
                return LanguageToken.UNDEFINED;
            while (char.IsLetterOrDigit(Peek(0)) || Peek(0) == '_')
                mPosition++;
            return LanguageToken.VARIABLE;
        }

        /// <summary>A decimal, hexadecimal (0x..) or decimal-point number; digits followed by letters are a word.</summary>
        private LanguageToken ScanNumber()
        {
            // Letters and dots are read too, so "3.14" is one chunk. It fails the decimal and hex
            // tests, and with its single inner dot removed gives "314", so it is a FLOAT. "1.2.3"
            // and "12ab" fall through to WordToken.
            ScanWordChars();
            string text = mSource.Substring(mTokenStart, mPosition - mTokenStart);
            int dot = text.IndexOf('.');
            if (IsNumber(text, 10))
                return LanguageToken.NUMBER;
            if (text.Length > 2 && (text.StartsWith("0x") || text.StartsWith("0X")) && IsNumber(text.Substring(2), 16))
                return LanguageToken.NUMBER;
            if (dot > 0 && dot < text.Length - 1 && text.IndexOf('.', dot + 1) < 0 && IsNumber(text.Remove(dot, 1), 10))
                return LanguageToken.FLOAT;
            return WordToken(text);
        }

        private static bool IsNumber(string text, int radix)
        {
            foreach (char c in text)
                if (!(char.IsDigit(c) || (radix == 16 && "abcdefABCDEF".IndexOf(c) >= 0)))
                    return false;
            return text.Length > 0;
        }

        /// <summary>A word: a plug-in call (name::function), a label (name: first on its line), or a word the provider names.</summary>
        private LanguageToken ScanWord()
        {
            ScanWordChars();
            // "nsExec::Exec" becomes one PLUGIN token spanning both names. The "::" must be
            // followed by a word character.
            if (Peek(0) == ':' && Peek(1) == ':' && IsWordChar(Peek(2)))
            {
                mPosition += 2;
                ScanWordChars();
                return LanguageToken.PLUGIN;
            }
            // "Done:" as the first token becomes a LABEL that includes its colon.
            if (Peek(0) == ':' && Peek(1) != ':' && mAtStatementStart)
            {
                mPosition++;
                return LanguageToken.LABEL;
            }
            return WordToken(mSource.Substring(mTokenStart, mPosition - mTokenStart));
        }

        private LanguageToken WordToken(string word)
        {
            // Semantics are tried first, so a word in both lists gets its semantics token.
            LanguageToken token = Semantics(word);
            return token != LanguageToken.UNDEFINED ? token : Identifier(word);
        }

        private LanguageToken Semantics(string text)
        {
            return LanguageTokenProvider == null ? LanguageToken.UNDEFINED : LanguageTokenProvider.GetTokenFromSemantics(text);
        }

        private LanguageToken Identifier(string text)
        {
            return LanguageTokenProvider == null ? LanguageToken.IDENTIFIER : LanguageTokenProvider.GetTokenFromIdentifier(text);
        }

        private void ScanWordChars()
        {
            while (IsWordChar(Peek(0)))
                mPosition++;
        }

        private static bool IsWordChar(char c)
        {
            // Dots count, so a dotted name such as "file.txt" reads as one word.
            return char.IsLetterOrDigit(c) || c == '_' || c == '.';
        }
    }
}
