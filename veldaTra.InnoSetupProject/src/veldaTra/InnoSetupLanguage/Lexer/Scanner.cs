using System;

namespace veldaTra.InnoSetupLanguage.Lexer
{
    /// <summary>
    /// Tokenizer of Inno Setup script text, a line at a time. GetNext returns the next token's
    /// LanguageToken (EOF, 0, at the end) with its first and last column (end inclusive).
    /// The state carries over to the next line what this one leaves open: a { } or (* *) comment
    /// (the low bits), and the kind of section the lines above opened (a section of entries, or
    /// [Code]); 0 knows nothing of the lines above, and the rules then read the line alone.
    /// Words are named by the LanguageTokenProvider.
    /// </summary>
    public class Scanner
    {
        private const int StateBraceComment = 1;
        private const int StateParenComment = 2;
        private const int StateComment = 3;
        private const int StateSection = 4;
        private const int StateCode = 8;

        private string mSource = string.Empty;
        private int mPosition;
        private int mTokenStart;
        private bool mAtLineStart;
        private string mLastWord;

        public ILanguageTokenProvider LanguageTokenProvider;

        /// <summary>The line being scanned.</summary>
        public ScanBuff buffer = new ScanBuff(string.Empty);

        /// <summary>The text of the last token.</summary>
        public string yytext
        {
            get { return mSource.Substring(mTokenStart, mPosition - mTokenStart); }
        }

        public void SetSource(string source, int offset)
        {
            mSource = source ?? string.Empty;
            buffer = new ScanBuff(mSource);
            mPosition = offset;
            mAtLineStart = true;
            mLastWord = null;
        }

        public int GetNext(ref int state, out int start, out int end)
        {
            while (mPosition < mSource.Length && char.IsWhiteSpace(mSource[mPosition]))
                mPosition++;

            start = mTokenStart = mPosition;
            end = mPosition;
            if (mPosition >= mSource.Length)
                return (int)LanguageToken.EOF;

            LanguageToken token = (state & StateComment) != 0 ? ScanComment(ref state) : ScanToken(ref state);
            end = mPosition - 1;
            mAtLineStart = false;
            return (int)token;
        }

        /// <summary>The line's text from a token's start to the line's end, as ScanBuff.GetString reads it.</summary>
        public class ScanBuff
        {
            private readonly string mText;

            public ScanBuff(string text)
            {
                mText = text;
            }

            /// <summary>The text from begin up to limit (exclusive).</summary>
            public string GetString(int begin, int limit)
            {
                return mText.Substring(begin, limit - begin);
            }
        }

        private char Peek(int ahead)
        {
            int i = mPosition + ahead;
            return i < mSource.Length ? mSource[i] : '\0';
        }

        private LanguageToken ScanToken(ref int state)
        {
            char c = mSource[mPosition];
            bool code = (state & StateCode) != 0;
            bool section = (state & StateSection) != 0;

            if (c == '[' && mAtLineStart && IsSectionHeader())
            {
                string name = mSource.Substring(mPosition + 1, mSource.IndexOf(']', mPosition) - mPosition - 1);
                mPosition = mSource.IndexOf(']', mPosition) + 1;
                state = string.Equals(name, "Code", StringComparison.OrdinalIgnoreCase) ? StateCode : StateSection;
                return LanguageToken.SECTION;
            }
            if ((c == ';' && mAtLineStart && !code) || (c == '/' && Peek(1) == '/'))
            {
                mPosition = mSource.Length;
                return LanguageToken.COMMENT_LINE;
            }
            if (c == '#' && mAtLineStart && char.IsLetter(Peek(1)))
            {
                mPosition++;
                ScanWordChars();
                mLastWord = yytext;
                LanguageToken directive = Word(yytext);
                // #include "File.iss": the file the directive names is part of its token
                if (IsWord(mLastWord, "#include"))
                    mPosition = mSource.Length;
                return directive == LanguageToken.DEFINE ? directive : LanguageToken.PREPROCESSOR;
            }
            if (c == '#' && (char.IsDigit(Peek(1)) || Peek(1) == '$'))
            {
                // a Pascal character code, #13 or #$0D
                mPosition += 2;
                ScanWordChars();
                return LanguageToken.NUMBER;
            }
            if (c == '{')
            {
                // {app}, {#Define}, {code:Func|{app}} in the sections; a comment in [Code]
                if (Peek(1) == '#' || section || (!code && !char.IsWhiteSpace(Peek(1)) && mSource.IndexOf('}', mPosition) > 0))
                    return ScanConstant();
                mPosition++;
                state |= StateBraceComment;
                return ScanComment(ref state);
            }
            if (c == '(' && Peek(1) == '*' && !section)
            {
                mPosition += 2;
                state |= StateParenComment;
                return ScanComment(ref state);
            }
            if (c == '"' || (c == '\'' && !section))
                return ScanString(c);
            if (char.IsDigit(c) || (c == '$' && !section && Uri.IsHexDigit(Peek(1))))
                return ScanNumber();
            if (char.IsLetter(c) || c == '_')
                return ScanWord(code, section);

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

        /// <summary>A line holding only [Name] (and a comment).</summary>
        private bool IsSectionHeader()
        {
            int i = mPosition + 1;
            while (i < mSource.Length && (char.IsLetterOrDigit(mSource[i]) || mSource[i] == '_'))
                i++;
            if (i == mPosition + 1 || i >= mSource.Length || mSource[i] != ']')
                return false;
            string rest = mSource.Substring(i + 1).Trim();
            return rest.Length == 0 || rest[0] == ';' || rest.StartsWith("//");
        }

        /// <summary>The comment the state holds open, to its end or to the line's end.</summary>
        private LanguageToken ScanComment(ref int state)
        {
            bool brace = (state & StateComment) == StateBraceComment;
            int close = mSource.IndexOf(brace ? "}" : "*)", mPosition, StringComparison.Ordinal);
            if (close < 0)
            {
                mPosition = mSource.Length;
            }
            else
            {
                mPosition = close + (brace ? 1 : 2);
                state &= ~StateComment;
            }
            return LanguageToken.COMMENT;
        }

        /// <summary>A {constant} to its closing brace, braces inside it nested; a lone { is a bracket.</summary>
        private LanguageToken ScanConstant()
        {
            int depth = 0;
            for (int i = mPosition; i < mSource.Length; i++)
            {
                if (mSource[i] == '{')
                    depth++;
                else if (mSource[i] == '}' && --depth == 0)
                {
                    mPosition = i + 1;
                    return LanguageToken.CONSTANT;
                }
            }
            mPosition++;
            return LanguageToken.LEFT_BRACKET;
        }

        /// <summary>A quoted string; the quote doubled inside it does not close it.</summary>
        private LanguageToken ScanString(char quote)
        {
            mPosition++;
            while (mPosition < mSource.Length)
            {
                if (mSource[mPosition++] == quote)
                {
                    if (Peek(0) != quote)
                        break;
                    mPosition++;
                }
            }
            return LanguageToken.STRING_LITERAL;
        }

        /// <summary>A decimal, $hexadecimal or decimal-point number; digits followed by letters are a word.</summary>
        private LanguageToken ScanNumber()
        {
            mPosition++;
            ScanWordChars();
            string text = yytext;
            if (Peek(0) == '.' && char.IsDigit(Peek(1)) && IsNumber(text, false))
            {
                mPosition++;
                ScanWordChars();
                return IsNumber(yytext.Replace(".", ""), false) ? LanguageToken.FLOAT : LanguageToken.IDENTIFIER;
            }
            if (IsNumber(text, false) || (text[0] == '$' && IsNumber(text.Substring(1), true)))
                return LanguageToken.NUMBER;
            return Word(text);
        }

        private static bool IsNumber(string text, bool hex)
        {
            foreach (char c in text)
                if (!(char.IsDigit(c) || (hex && Uri.IsHexDigit(c))))
                    return false;
            return text.Length > 0;
        }

        /// <summary>
        /// A word. Where it is followed by ':' it is an entry's parameter (Source: "...") or, in
        /// [Code], a declaration of one or more names (A, B: Integer) whose token runs to the
        /// colon; a word first on its line followed by '=' in [Code] declares a type or constant
        /// (TPoint = record), its token running to the '='. Words of the sections count as
        /// identifiers in [Code]; with no state, a declaration's line is told by its colon or
        /// by its indent.
        /// </summary>
        private LanguageToken ScanWord(bool code, bool section)
        {
            bool first = mAtLineStart;
            string lastWord = mLastWord;
            ScanWordChars();
            string word = yytext;
            mLastWord = word;
            LanguageToken token = Word(word);

            // the name a #define (public, private or protected) defines
            if (IsWord(lastWord, "#define") || (IsDefineScope(lastWord) && mSource.TrimStart().StartsWith("#define", StringComparison.OrdinalIgnoreCase)))
                return LanguageToken.IDENTIFIER;
            if (section)
                return token;
            if (code && (token == LanguageToken.KEYWORD || token == LanguageToken.PARAMETER || token == LanguageToken.FLAG))
                token = LanguageToken.IDENTIFIER;

            int colon = DeclarationColon();
            if (colon > 0 && (token == LanguageToken.IDENTIFIER))
            {
                mPosition = colon + 1;
                return LanguageToken.VAR;
            }

            bool indented = mTokenStart > 0;
            bool declares = (first && (code || indented)) || IsWord(lastWord, "const") || IsWord(lastWord, "type");
            int equals = SkipSpaces(mPosition);
            if (declares && token == LanguageToken.IDENTIFIER && equals < mSource.Length && mSource[equals] == '=')
            {
                mPosition = equals + 1;
                return LanguageToken.TYPE;
            }
            return token;
        }

        /// <summary>The column of the ':' after a list of names (", name" repeated), not ':='; else -1.</summary>
        private int DeclarationColon()
        {
            int i = SkipSpaces(mPosition);
            while (i < mSource.Length && mSource[i] == ',')
            {
                i = SkipSpaces(i + 1);
                int name = i;
                while (i < mSource.Length && IsWordChar(mSource[i]))
                    i++;
                if (i == name)
                    return -1;
                i = SkipSpaces(i);
            }
            if (i < mSource.Length && mSource[i] == ':' && (i + 1 == mSource.Length || mSource[i + 1] != '='))
                return i;
            return -1;
        }

        private int SkipSpaces(int i)
        {
            while (i < mSource.Length && (mSource[i] == ' ' || mSource[i] == '\t'))
                i++;
            return i;
        }

        private static bool IsDefineScope(string word)
        {
            return IsWord(word, "public") || IsWord(word, "private") || IsWord(word, "protected");
        }

        private static bool IsWord(string word, string expected)
        {
            return string.Equals(word, expected, StringComparison.OrdinalIgnoreCase);
        }

        private LanguageToken Word(string text)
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
            return char.IsLetterOrDigit(c) || c == '_';
        }
    }
}
