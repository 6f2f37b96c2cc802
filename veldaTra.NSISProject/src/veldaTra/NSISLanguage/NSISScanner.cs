/*
 * Turns each line of an NSIS script into the colorizer's token information by wrapping a lexer
 * that asks the given token provider which words are keywords. SetSource hands a line and its
 * start offset to the lexer and keeps the line's text, so it must be called before that line is
 * scanned. ScanTokenAndProvideInfoAboutIt then pulls one token per call, passing the caller's
 * state through to the lexer. It maps the token kind to a colour, a token type and any brace or
 * parameter-tip trigger.
 */
using System;
using Microsoft.VisualStudio.Package;

namespace veldaTra.NSISLanguage
{
    /// <summary>
    /// The colorizer's scanner of NSIS scripts: the lexer's tokens as colours (the service's
    /// colorable items, 1-based), token types and triggers (brace matching, parameter tips).
    /// </summary>
    public class NSISScanner : IScanner
    {
        // Custom colorable items of the language service, after the stock ones.
        private const TokenColor ParameterColor = (TokenColor)6;
        /// <summary>
        /// Each value must match its item's position in the service's colorable item list, so
        /// reordering that list recolours these tokens.
        /// </summary>
        private const TokenColor VariableColor = (TokenColor)7;
        private const TokenColor PreprocessorColor = (TokenColor)8;
        private const TokenColor PluginColor = (TokenColor)9;
        private const TokenColor LabelColor = (TokenColor)10;

        /// <summary>
        /// Only a one-character UNDEFINED token equal to this is treated as an argument separator.
        /// </summary>
        private const char ParameterNextChar = ',';

        private string mName;
        private Lexer.Scanner mScanner;
        /// <summary>
        /// The text last given to SetSource, indexed by the lexer's start positions in the comma
        /// check.
        /// </summary>
        private string mCurrentLine;

        /// <summary>
        /// The provider is set before any source, so the lexer can always look up keywords.
        /// </summary>
        public NSISScanner(string name, Lexer.ILanguageTokenProvider tokenProvider)
        {
            mName = name;
            mScanner = new Lexer.Scanner();
            mScanner.LanguageTokenProvider = tokenProvider;
        }

        /// <summary>
        /// Returns the same lexer instance, so scanning through it moves the position this scanner
        /// reads from.
        /// </summary>
        public Lexer.Scanner GetScanner()
        {
            return mScanner;
        }

        public void SetSource(string source, int offset)
        {
            mScanner.SetSource(source, offset);
            mCurrentLine = source;
        }

        /// <summary>
        /// Returns false at EOF, which ends the scan of the current line; state carries the lexer's
        /// state into the next call.
        /// </summary>
        public bool ScanTokenAndProvideInfoAboutIt(TokenInfo tokenInfo, ref int state)
        {
            int startPos;
            int endPos;

            // End positions are inclusive: a single character at index 5 gives start 5 and end 5.
            Lexer.LanguageToken token = (Lexer.LanguageToken)mScanner.GetNext(ref state, out startPos, out endPos);
            if (token == Lexer.LanguageToken.EOF)
                return false;

            tokenInfo.StartIndex = startPos;
            tokenInfo.EndIndex = endPos;
            // These defaults stay for every token kind the switch does not list, so such tokens
            // show as plain text with no trigger.
            tokenInfo.Trigger = TokenTriggers.None;
            tokenInfo.Color = TokenColor.Text;
            tokenInfo.Type = TokenType.Text;

            switch (token)
            {
                case Lexer.LanguageToken.KEYWORD:
                case Lexer.LanguageToken.DIRECTIVE:
                case Lexer.LanguageToken.VAR:
                case Lexer.LanguageToken.FUNCTION:
                case Lexer.LanguageToken.SECTION:
                case Lexer.LanguageToken.SECTION_GROUP:
                case Lexer.LanguageToken.PAGE:
                    tokenInfo.Color = TokenColor.Keyword;
                    tokenInfo.Type = TokenType.Keyword;
                    break;

                case Lexer.LanguageToken.COMMENT:
                    tokenInfo.Color = TokenColor.Comment;
                    tokenInfo.Type = TokenType.Comment;
                    break;
                // Line comments get their own type, apart from other comments.
                case Lexer.LanguageToken.COMMENT_LINE:
                    tokenInfo.Color = TokenColor.Comment;
                    tokenInfo.Type = TokenType.LineComment;
                    break;

                case Lexer.LanguageToken.IDENTIFIER:
                case Lexer.LanguageToken.CALLBACK:
                    tokenInfo.Color = TokenColor.Identifier;
                    tokenInfo.Type = TokenType.Identifier;
                    break;

                case Lexer.LanguageToken.STRING_LITERAL:
                    tokenInfo.Color = TokenColor.String;
                    tokenInfo.Type = TokenType.String;
                    break;

                case Lexer.LanguageToken.NUMBER:
                case Lexer.LanguageToken.FLOAT:
                    tokenInfo.Color = TokenColor.Number;
                    tokenInfo.Type = TokenType.Literal;
                    break;

                // The custom colours keep a stock token type, so features keyed on type still see
                // these tokens as identifiers or keywords.
                case Lexer.LanguageToken.PARAMETER:
                    tokenInfo.Color = ParameterColor;
                    tokenInfo.Type = TokenType.Identifier;
                    break;

                case Lexer.LanguageToken.VARIABLE:
                case Lexer.LanguageToken.CONSTANT:
                    tokenInfo.Color = VariableColor;
                    tokenInfo.Type = TokenType.Identifier;
                    break;

                case Lexer.LanguageToken.PREPROCESSOR:
                case Lexer.LanguageToken.MACRO:
                case Lexer.LanguageToken.INCLUDE:
                    tokenInfo.Color = PreprocessorColor;
                    tokenInfo.Type = TokenType.Keyword;
                    break;

                case Lexer.LanguageToken.PLUGIN:
                    tokenInfo.Color = PluginColor;
                    tokenInfo.Type = TokenType.Identifier;
                    break;

                case Lexer.LanguageToken.LABEL:
                    tokenInfo.Color = LabelColor;
                    tokenInfo.Type = TokenType.Identifier;
                    break;

                // Brackets keep the text colour and only start brace matching.
                case Lexer.LanguageToken.LEFT_BRACKET:
                case Lexer.LanguageToken.RIGHT_BRACKET:
                case Lexer.LanguageToken.LEFT_SQUARE_BRACKET:
                case Lexer.LanguageToken.RIGHT_SQUARE_BRACKET:
                    tokenInfo.Type = TokenType.Delimiter;
                    tokenInfo.Trigger = TokenTriggers.MatchBraces;
                    break;
                // Parentheses also open and close the parameter tip.
                case Lexer.LanguageToken.LEFT_PARENTHESIS:
                    tokenInfo.Type = TokenType.Delimiter;
                    tokenInfo.Trigger = TokenTriggers.MatchBraces | TokenTriggers.ParameterStart;
                    break;
                case Lexer.LanguageToken.RIGHT_PARENTHESIS:
                    tokenInfo.Type = TokenType.Delimiter;
                    tokenInfo.Trigger = TokenTriggers.MatchBraces | TokenTriggers.ParameterEnd;
                    break;

                case Lexer.LanguageToken.UNDEFINED:
                    // In "Foo(a, b)" the comma gives start = end = 5 and mCurrentLine[5] is ',',
                    // so it advances the tip to the next argument.
                    if (startPos == endPos && mCurrentLine[startPos] == ParameterNextChar)
                    {
                        tokenInfo.Type = TokenType.Delimiter;
                        tokenInfo.Trigger = TokenTriggers.ParameterNext;
                    }
                    break;
            }

            return true;
        }

        public override string ToString()
        {
            return string.Format("NSISScanner {0}", mName);
        }
    }
}
