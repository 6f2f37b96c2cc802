#region Using directives

using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Package;
using Microsoft.VisualStudio.TextManager.Interop;
using veldaTra.NSISLanguage.Lexer;
using veldaTra.NSISProject;

#endregion

namespace veldaTra.NSISLanguage
{
    /// <summary>
    /// Editor source for installer scripts. It shows parameter tips for calls and tidies helper
    /// markers from a line once its call is closed.
    /// </summary>
    public class LanguageSource : Source
    {
        #region Private variables

        /// <summary>
        /// Kept from CreateMethodData so the parse callback can refresh the same tip window the
        /// base class created.
        /// </summary>
        private MethodData mMethodData = null;
        private NSISLanguageService mNSISLanguageService = null;

        #endregion

        #region Constructors

        public LanguageSource(LanguageService service, IVsTextLines textLines, Colorizer colorizer)
            : base(service, textLines, colorizer)
        {
            // Get the reference to the language service
            mNSISLanguageService = service as NSISLanguageService;
        }

        /// <summary>
        /// Stores the base instance before returning it, because HandleMethodTipResponse refreshes
        /// that stored instance.
        /// </summary>
        public override MethodData CreateMethodData()
        {
            // Get the method data
            mMethodData = base.CreateMethodData();

            // Return the data
            return mMethodData;
        }

        #endregion

        #region Overriden methods

        /// <summary>
        /// The tip is worked out in HandleMethodTipResponse once the parse finishes, not here.
        /// </summary>
        public override void MethodTip(IVsTextView textView, int line, int index, TokenInfo info)
        {
            // Start parsing the scope
            BeginParse(line, index, info, ParseReason.MethodTip, textView, HandleMethodTipResponse);
        }

        public void HandleMethodTipResponse(ParseRequest request)
        {
            // Check if the source or request is empty
            if (this.LanguageService == null || request == null || request.Timestamp != ChangeCount) return;

            try
            {
                // Get the text lines
                IVsTextLines textLines = null;
                // Rereads the whole request line. Tokens are taken only from this line, so a call
                // split over several lines gets no tip.
                request.View.GetBuffer(out textLines);

                // Get the ending col of the current line and only parse until that
                string line = string.Empty;
                int lineLen = 0;
                textLines.GetLengthOfLine(request.Line, out lineLen);
                textLines.GetLineText(request.Line, 0, request.Line, lineLen, out line);

                // Get the current token at the request col
                NsisTokenInfo currToken = NSISLanguageFormatHelper.GetTokenFromLine(line, request.Col - 1);

                // Check if the current token is a opening parenthesis
                if (currToken.LanguageToken == LanguageToken.LEFT_PARENTHESIS)
                {
                    // Get the previous token
                    NsisTokenInfo tokenInfo = NSISLanguageFormatHelper.GetTokenFromLine(line, request.Col - 2);

                    // Try to find the function related to the token.Name
                    NsisMethods nsisMethod = request.Scope.GetMethods(request.Line, request.Col, tokenInfo.Name) as NsisMethods;
                    // A just-typed '(' after a known name opens the tip on its first parameter.
                    if (nsisMethod != null)
                    {
                        // Display tooltip
                        TextSpan span = new TextSpan();
                        // Only the end of the span is set. The start keeps the struct default of
                        // line 0, column 0.
                        span.iEndLine = request.Line;
                        span.iEndIndex = request.Col;

                        // Refresh the method data
                        mMethodData.Refresh(request.View, nsisMethod, 0, span);
                        // Returning here skips the DismissCompletor call at the end.
                        return;
                    }
                }
                else if (currToken.LanguageToken == LanguageToken.UNDEFINED)
                {
                    // On a comma the whole line is scanned again from column 0 to find the call
                    // name and the active parameter.
                    if (currToken.Name == ",")
                    {
                        // Get the loaded scanner
                        Scanner scanner = mNSISLanguageService.GetLoadedScanner();

                        int state = 0;
                        int start = 0, end = 0, startOfCurrent = 0, endOfCurrent = 0;
                        bool firstParenthesis = false;
                        int paramCount = 0;
                        string function = string.Empty;

                        // Set the new scanner source
                        scanner.SetSource(line, 0);

                        // Get the first token from the line
                        LanguageToken currentToken = (LanguageToken)scanner.GetNext(ref state, out start, out end);

                        // Iterate over the tokens of the line
                        while (currentToken != LanguageToken.EOF)
                        {
                            // Keeps the bounds of the previous token, since the identifier before
                            // a '(' is only known once the '(' is read.
                            startOfCurrent = start;
                            endOfCurrent = end;

                            // Get the next token
                            currentToken = (LanguageToken)scanner.GetNext(ref state, out start, out end);

                            // Each '(' takes the identifier just before it as the call name, so
                            // the last one seen before a ')' wins.
                            if (currentToken == LanguageToken.LEFT_PARENTHESIS)
                            {
                                // We found the function name
                                function = NSISProject.NavigationBars.GetIdentifierFromLine(line, startOfCurrent, endOfCurrent);

                                firstParenthesis = true;
                            }
                            else if (currentToken == LanguageToken.UNDEFINED && firstParenthesis != false)
                            {
                                // start is the first column of the token just read.
                                char c = line[start];

                                // Check if there are commas in the parameters, up to the one
                                // just typed (those after the caret belong to later parameters)
                                if (c == ',' && start < request.Col)
                                {
                                    // For "Foo(a, b," this counts 2, which makes the third
                                    // parameter the current one in the tip.
                                    paramCount++;
                                }
                            }
                            else if (currentToken == LanguageToken.RIGHT_PARENTHESIS)
                            {
                                // The scan stops at the first ')'. Commas after it are not
                                // counted.
                                break;
                            }
                        }

                        // No '(' before the comma means there is no call to show a tip for.
                        if (firstParenthesis)
                        {
                            // Try to find the function related to the function var
                            NsisMethods nsisMethod = request.Scope.GetMethods(request.Line, request.Col, function) as NsisMethods;
                            if (nsisMethod != null)
                            {
                                // Display tooltip
                                TextSpan span = new TextSpan();
                                span.iEndLine = request.Line;
                                span.iEndIndex = request.Col;

                                // Refresh the method data
                                mMethodData.Refresh(request.View, nsisMethod, paramCount, span);
                                return;
                            }
                        }
                    }
                }
                else if (currToken.LanguageToken == LanguageToken.RIGHT_PARENTHESIS)
                {
                    // Dismiss the open completor list
                    Trace.WriteLine("[NSISProject] LanguageSource DismissCompletor(RIGHT)");
                    // The line is rewritten only after ')' closes the call.
                    DismissCompletor();

                    // Replace all the '@sign to empty string after the current
                    // NSIS line text has been parsed
                    ReplaceLineHelperChars(textLines, request.Line);
                }

                // Dismiss the open completor list
                DismissCompletor();
                Trace.WriteLine("[NSISProject] LanguageSource DismissCompletor()");
            }
            catch (Exception ex)
            {
                // Any failure is traced and swallowed, so it only costs the tip or the line
                // cleanup.
                Trace.WriteLine(string.Format("[NSISProject] LanguageSource HandleMethodTipResponse {0}", ex.Message));
            }
        }

        public override CommentInfo GetCommentFormat()
        {
            CommentInfo info = new CommentInfo();

            info.LineStart = ";";
            info.BlockStart = "/*";
            info.BlockEnd = "*/";
            info.UseLineComments = true;

            return info;
        }

        #endregion

        #region Helper functions

        /// <summary>
        /// Rewrites the whole line with call punctuation and '@' helper markers stripped. The order
        /// of the replacements matters.
        /// </summary>
        private void ReplaceLineHelperChars(IVsTextLines textLines, int line)
        {
            // Get the current line
            string lineText = string.Empty;
            int lineLength = 0;
            textLines.GetLengthOfLine(line, out lineLength);
            textLines.GetLineText(line, 0, line, lineLength, out lineText);

            // Replace the function parentheses
            string newLineText = lineText.Replace('(', ' ');

            // First replace the @sign stuff
            newLineText = newLineText.Replace("@,", string.Empty);
            // Marker pairs must go before single commas turn into spaces. Otherwise "@," would
            // leave "@ " and then a stray space.
            newLineText = newLineText.Replace("@)", string.Empty);

            // Remove additional commas and paranthesis
            newLineText = newLineText.Replace(',', ' ');
            // Example: "Foo(a@,b@)" gives "Foo ab", and "Foo(a,b)" gives "Foo a b".
            newLineText = newLineText.Replace("@", string.Empty);
            newLineText = newLineText.Replace(")", string.Empty);

            // Create objects for replacing lines
            TextSpan[] ts1 = new TextSpan[1];
            // UTF-16, as ReplaceLines reads it, matching the character count passed to it.
            IntPtr stringPtr = Marshal.StringToHGlobalUni(newLineText);

            try
            {
                // Replace the line
                textLines.ReplaceLines(line, 0, line, lineLength, stringPtr, newLineText.Length, ts1);
            }
            finally
            {
                // The native buffer is released whether or not ReplaceLines throws.
                Marshal.FreeHGlobal(stringPtr);
            }
        }

        #endregion
    }
}
