using System;
using Microsoft.VisualStudio.Package;
namespace veldaTra.InnoSetupLanguage
{
    public class InnoSetupScanner : IScanner
    {
		/// <summary>
		/// Compared only against single-character UNDEFINED tokens, to raise member-select and
		/// parameter triggers.
		/// </summary>
		private const char MemberSelectChar = '.';
		private const char ParameterNextChar = ',';

		// Custom colorable items of the language service.
		private const TokenColor ConstantColor = (TokenColor)7;
		private const TokenColor PreProcessorColor = (TokenColor)8;
		private const TokenColor PascalCodeColor = (TokenColor)9;
		private const TokenColor SectionColor = (TokenColor)10;
		private const TokenColor FlagColor = (TokenColor)11;

		private const TokenTriggers ParameterInfoTrigger = TokenTriggers.Parameter;

		private string mName;
        private Lexer.Scanner mScanner;
		private string mCurrentLine;

		/// <summary>
		/// Gets the scanner.
		/// </summary>
		/// <returns></returns>
		public Lexer.Scanner GetScanner()
		{
			return mScanner;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="InnoSetupScanner"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="tokenProvider">The token provider.</param>
		public InnoSetupScanner(string name, Lexer.ILanguageTokenProvider tokenProvider)
        {
            mName = name;
            mScanner = new Lexer.Scanner();
            mScanner.LanguageTokenProvider = tokenProvider;
        }

		/// <summary>
		/// Set the source for the scanner.
		/// </summary>
		/// <param name="source">The text lo lex.</param>
		/// <param name="offset">The zero-based offset from which to start scanning.</param>
		public void SetSource(string source, int offset)
        {
            mScanner.SetSource(source, offset);
			// The whole source is kept, not just the part from offset onward.
			mCurrentLine = source;
        }

		/// <summary>
		/// Scan the next token.
		/// </summary>
		/// <param name="tokenInfo">The structure to be filled in by the scanner.</param>
		/// <param name="state">This is an integer declared in IVsTextLines::CreateLineInfoArray that can be used to maintain state between
		///  the lexer and the parser. It is passed on to the lexer.</param>
		/// <returns>False if no more tokens exist, true if there are more tokens.</returns>
		public bool ScanTokenAndProvideInfoAboutIt(TokenInfo tokenInfo, ref int state)
        {
            // call yylex. returns token type or 0 on eof
            int startPos;
            int endPos;

            // The state is carried in and out by ref so that constructs spanning lines continue on
            // the next call. NONE marks the end of the source.
            Lexer.LanguageToken token = (Lexer.LanguageToken)mScanner.GetNext(ref state, out startPos, out endPos);
            if (token != Lexer.LanguageToken.NONE)
            {

                // Set out params
                tokenInfo.StartIndex = startPos;
                tokenInfo.EndIndex = endPos;

                // Is there a way to have different triggers depending upon context?  For example, 
                // for language X, space means something, but in language Y it is meaningless...
                tokenInfo.Trigger = TokenTriggers.None;

                // Map the token type to one of the pre-defined set of language elements

                switch (token)
                {
                    // Check for keywords
                    case Lexer.LanguageToken.KEYWORD:
                    case Lexer.LanguageToken.PARAMETER:
                    case Lexer.LanguageToken.VAR:
                        tokenInfo.Color = TokenColor.Keyword;
                        tokenInfo.Type = TokenType.Keyword;
                        break;

                    case Lexer.LanguageToken.TYPE:
                        tokenInfo.Color = TokenColor.Keyword;
                        tokenInfo.Type = TokenType.Keyword;
						// A TYPE token may hold "name=value". If the part before '=' is a known
						// keyword, only that part is colored. For example, "Source=x" at startPos
						// 4 gives i = 6 and EndIndex = 9, inclusive.
						int i = mScanner.yytext.IndexOf('=');
						// With i == 0 the keyword would be empty, and with -1 there is no '=', so
						// the full span is kept in both cases.
						if (i > 0)
						{
							string keyword = mScanner.yytext.Substring(0, i);
							if (mScanner.LanguageTokenProvider.GetTokenFromIdentifier(keyword) == Lexer.LanguageToken.KEYWORD)
							{
								tokenInfo.StartIndex = startPos;
								tokenInfo.EndIndex = startPos + keyword.Length - 1;
							}
						}
						break;

                    // Check for comments
                    case Lexer.LanguageToken.COMMENT:
                        tokenInfo.Color = TokenColor.Comment;
                        tokenInfo.Type = TokenType.Comment;
                        break;
                    case Lexer.LanguageToken.COMMENT_LINE:
                        tokenInfo.Color = TokenColor.Comment;
                        tokenInfo.Type = TokenType.LineComment;
                        break;

                    // Check for numbers
                    case Lexer.LanguageToken.NUMBER:
                    case Lexer.LanguageToken.FLOAT:
                        tokenInfo.Color = TokenColor.Number;
                        tokenInfo.Type = TokenType.Literal;
                        break;
                    case Lexer.LanguageToken.STRING_LITERAL:
                        tokenInfo.Color = TokenColor.String;
                        tokenInfo.Type = TokenType.Literal;
                        break;

                    // Check for constant
                    case Lexer.LanguageToken.CONSTANT:
                        tokenInfo.Color = ConstantColor;
                        tokenInfo.Type = TokenType.Identifier;
                        break;

					// Check for preprocessor
					case Lexer.LanguageToken.PREPROCESSOR:
					case Lexer.LanguageToken.DEFINE:
						tokenInfo.Color = PreProcessorColor;
						tokenInfo.Type = TokenType.Identifier;
						break;

					// Check for pascal
					case Lexer.LanguageToken.PASCAL:
                        tokenInfo.Color = PascalCodeColor;
                        tokenInfo.Type = TokenType.Identifier;
                        break;

                    // Check for section
                    case Lexer.LanguageToken.SECTION:
                        tokenInfo.Color = SectionColor;
                        tokenInfo.Type = TokenType.Identifier;
                        break;

					// Check for flag
					case Lexer.LanguageToken.FLAG:
						tokenInfo.Color = FlagColor;
						tokenInfo.Type = TokenType.Identifier;
						break;

					case Lexer.LanguageToken.FUNCTION:
					case Lexer.LanguageToken.PROCEDURE:
					case Lexer.LanguageToken.EVENT_FUNCTION:
						tokenInfo.Color = TokenColor.Keyword;
						tokenInfo.Type = TokenType.Keyword;
						break;

					// Check for delimiter
					case Lexer.LanguageToken.LEFT_BRACKET:
                    case Lexer.LanguageToken.RIGHT_BRACKET:
                    case Lexer.LanguageToken.LEFT_SQUARE_BRACKET:
                    case Lexer.LanguageToken.RIGHT_SQUARE_BRACKET:
                        tokenInfo.Color = TokenColor.Text;
                        tokenInfo.Type = TokenType.Text;
                        tokenInfo.Trigger = tokenInfo.Trigger | TokenTriggers.MatchBraces;
                        break;
					// An opening parenthesis both matches braces and starts parameter info.
					case Lexer.LanguageToken.LEFT_PARENTHESIS:
						tokenInfo.Color = TokenColor.Text;
						tokenInfo.Type = TokenType.Text;
						tokenInfo.Trigger = tokenInfo.Trigger | TokenTriggers.MatchBraces;
						tokenInfo.Trigger = tokenInfo.Trigger | TokenTriggers.ParameterStart;
						break;
					// A closing parenthesis both matches braces and ends parameter info.
					case Lexer.LanguageToken.RIGHT_PARENTHESIS:
						tokenInfo.Color = TokenColor.Text;
						tokenInfo.Type = TokenType.Text;
						tokenInfo.Trigger = tokenInfo.Trigger | TokenTriggers.MatchBraces;
						tokenInfo.Trigger = tokenInfo.Trigger | TokenTriggers.ParameterEnd;
						break;

					// Check for undefined
					case Lexer.LanguageToken.UNDEFINED:
						tokenInfo.Color = TokenColor.Text;
						tokenInfo.Type = TokenType.Text;
						// Only one-character tokens are checked for '.' or ','. GetString then
						// reads the single character at startPos.
						if (startPos == endPos)
						{
							string delim = mScanner.buffer.GetString(startPos, (endPos + 1));
							if (delim[0] == MemberSelectChar)
							{
								// The dot character is used for method/intellisense
								tokenInfo.Trigger = tokenInfo.Trigger | TokenTriggers.MemberSelect;
							}
							else if (delim[0] == ParameterNextChar)
							{
								// the comma char is used to separate parameters.
								tokenInfo.Trigger = tokenInfo.Trigger | TokenTriggers.ParameterNext;
								// A comma raises both the ParameterNext trigger and the Parameter
								// trigger together.
								tokenInfo.Trigger = tokenInfo.Trigger | ParameterInfoTrigger;
							}
						}
						break;

					// Check for everything else
					default:
                        tokenInfo.Color = TokenColor.Text;
                        tokenInfo.Type = TokenType.Text;
                        break;
                }

                // Any token other than NONE counts as a token, including ones that fall to the
                // default case.
                return true;
            }
            return false;
		}

		public bool IsEventFunction(string name)
        {
            // Only identifiers that the token provider maps to EVENT_FUNCTION return true. Other
            // identifiers, and unknown names, return false.
            Lexer.LanguageToken token = this.mScanner.LanguageTokenProvider.GetTokenFromIdentifier(name);			
			return token == Lexer.LanguageToken.EVENT_FUNCTION;
        }

    }
}
