using System;

namespace veldaTra.InnoSetupLanguage.Lexer
{
    /// <summary>
    /// The kinds of token the Scanner returns. Values are implicit after the end value; the loops
    /// over GetNext test the end of the scan under three names, which are one value, 0.
    /// </summary>
    public enum LanguageToken
    {
        // The end of the scan
        EOF = 0, NONE = EOF, TOKEN_UNKNOWN = EOF,

        UNDEFINED,

        // Sections: directives, entry parameters and flags, {constants}, [Section] headers
        KEYWORD, PARAMETER, FLAG, CONSTANT, SECTION,

        // Preprocessor: #define and the other directives
        PREPROCESSOR, DEFINE,

        // [Code]: reserved words, declarations, routines
        PASCAL, VAR, TYPE, FUNCTION, PROCEDURE, EVENT_FUNCTION, IDENTIFIER, TOBJECT,

        // Scopes
        COMMENT, COMMENT_LINE, NUMBER, FLOAT, STRING_LITERAL,
        LEFT_BRACKET, RIGHT_BRACKET, // { }
        LEFT_PARENTHESIS, RIGHT_PARENTHESIS, // ( )
        LEFT_SQUARE_BRACKET, RIGHT_SQUARE_BRACKET, // [ ]

        // Code snippets
        SNIPPET
    }

    public interface ILanguageTokenProvider
    {
        /// <summary>
        /// Maps a word to a LanguageToken kind (IDENTIFIER for a word it does not know).
        /// </summary>
        LanguageToken GetTokenFromIdentifier(string text);
    }
}
