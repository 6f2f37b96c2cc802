using System;

namespace veldaTra.NSISLanguage.Lexer
{
    /// <summary>
    /// maxParseToken sets the upper bound of the token range at Int32.MaxValue.
    /// </summary>
    public enum Tokens
    {
        EOF = 0,
        maxParseToken = Int32.MaxValue
    }
    /// <summary>
    /// Values are implicit, starting with EOF at 0 and UNDEFINED at 1. Inserting a member renumbers
    /// every member after it.
    /// </summary>
    public enum LanguageToken
    {
        // Special tokens
        EOF, UNDEFINED,
        
        // Preprocessor
        PREPROCESSOR,

        // Semantics
        KEYWORD, CALLBACK, DIRECTIVE,
        VARIABLE, IDENTIFIER, PARAMETER,

        // Scopes
        COMMENT_LINE, COMMENT, NUMBER, FLOAT, STRING_LITERAL,
        LEFT_BRACKET, RIGHT_BRACKET, // { }
        LEFT_PARENTHESIS, RIGHT_PARENTHESIS, // ( )
        LEFT_SQUARE_BRACKET, RIGHT_SQUARE_BRACKET, // [ ]

        // Identifiers
        PLUGIN, LABEL, CONSTANT, VAR, FUNCTION, SECTION, PAGE, SECTION_GROUP, MACRO, INCLUDE,

        // Code snippets
        SNIPPET,

        // The end of the scan, as the navigation loops name it
        DONE = EOF
    }
    public interface ILanguageTokenProvider
    {
        /// <summary>
        /// Maps semantic text to a LanguageToken kind.
        /// </summary>
        LanguageToken GetTokenFromSemantics(string text);
        /// <summary>
        /// Maps an identifier to a LanguageToken kind.
        /// </summary>
        LanguageToken GetTokenFromIdentifier(string text);
    }
}
