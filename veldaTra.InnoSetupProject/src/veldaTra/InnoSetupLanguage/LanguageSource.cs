/*
 * Extends Source for Inno Setup buffers with method tips and a comment format. MethodTip queues a
 * parse with HandleMethodTipResponse as its callback. The callback reads the caret's line, finds
 * the call the caret is in, and refreshes the MethodData kept by CreateMethodData with that call's
 * methods and current parameter index, or dismisses the tip. CreateMethodData has to run before a
 * response can show a tip, since the refresh goes through the stored field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Package;
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using veldaTra.InnoSetupLanguage.Lexer;
using veldaTra.InnoSetupProject;
using Microsoft.VisualStudio.Utilities;
using System.Windows;
using System.Windows.Threading;
using TextSpan = Microsoft.VisualStudio.TextManager.Interop.TextSpan;
using System.ComponentModel.Design;

namespace veldaTra.InnoSetupLanguage
{
	public class LanguageSource : Source
	{
		private MethodData mMethodData = null;
		private InnoSetupLanguageService mInnoSetupLanguageService = null; // The language service instance that owns this source.

		public LanguageSource(LanguageService service, IVsTextLines textLines, Colorizer colorizer)
			: base(service, textLines, colorizer)
		{
			// Save the service.
			mInnoSetupLanguageService = service as InnoSetupLanguageService;
		}

		public override MethodData CreateMethodData()
		{
			// The instance the base creates is kept so that the parse callback can refresh it
			// later.
			mMethodData = base.CreateMethodData();

			return mMethodData;
		}

		// Method Tip
		public override void MethodTip(IVsTextView textView, int line, int index, TokenInfo info)
		{
			BeginParse(line, index, info, ParseReason.MethodTip, textView, HandleMethodTipResponse);
		}

		public void HandleMethodTipResponse(ParseRequest request)
		{
			// A response whose timestamp differs from the current change count was parsed from
			// older text and is dropped.
			if (LanguageService == null || request == null || request.Timestamp != ChangeCount)
				return;

			try
			{
				// get text buffer
				IVsTextLines buffer = null;
				request.View.GetBuffer(out buffer);
            
				// get line text
				string line = String.Empty;
				int lineLength = 0;
				buffer.GetLengthOfLine(request.Line, out lineLength);
				buffer.GetLineText(request.Line, 0, request.Line, lineLength, out line);

				TextSpan localScopeSpan = new TextSpan();
				// Tips appear only inside a local scope found from the code section line; that
				// span, with its end moved to the caret, becomes the tip's span.
				if (!InnoSetupLanguageFormatHelper.IsLineInsideOfLocalScope(buffer, mInnoSetupLanguageService.CodeSectionLine, request.Line, out localScopeSpan))
				{
					Trace.WriteLine("[InnoSetupProject] LanguageSource DismissCompletor(!!! localScopeSpan)");
					DismissCompletor();
					return;
				}

				// Col - 1 is the character just before the caret; for a '(' there, Col - 2 gives
				// the name in front of it.
				InnoSetupTokenInfo currentToken = InnoSetupLanguageFormatHelper.GetTokenFromLine(line, request.Col - 1);
				if (currentToken.LanguageToken == LanguageToken.LEFT_PARENTHESIS)
				{
					InnoSetupTokenInfo tokenBeforeCurrent = InnoSetupLanguageFormatHelper.GetTokenFromLine(line, request.Col - 2);

					// method linked to this name?
					var methods = request.Scope.GetMethods(request.Line, request.Col, tokenBeforeCurrent.Name) as InnoMethods;
					if (methods != null)
					{
						localScopeSpan.iEndLine = request.Line;
						localScopeSpan.iEndIndex = request.Col;
						// A '(' just typed starts the first parameter, so index 0 is shown.
						mMethodData.Refresh(request.View, methods, 0, localScopeSpan);
						return;
					}
				}
				else if (currentToken.LanguageToken == LanguageToken.UNDEFINED)
				{
					// After a comma the line is rescanned from column 0 up to the caret to recover
					// both the call open there and how many of its commas precede the caret.
					if (currentToken.Name == ",")
					{
						Scanner scanner = mInnoSetupLanguageService.GetLoadedScanner();
						int state = 0;
						int start;
						int end;
						int parameterNumber = 0;
						string functionName = String.Empty;
						// The calls around the one being read, each with its commas so far.
						var outerCalls = new Stack<KeyValuePair<string, int>>();

						bool leftParenthesisFound = false;
						scanner.SetSource(line, 0);
						LanguageToken tok = (LanguageToken)scanner.GetNext(ref state, out start, out end);
						// For "Foo(a, Bar(b, c), d," Bar's '(' pushes Foo with 1, Bar's comma
						// counts for Bar, its ')' restores Foo at 1, and the two later commas
						// bring Foo to 3.
						while (tok != LanguageToken.EOF)
						{
							// Each pass keeps the previous token's span, so when the next token is
							// '(' the name just before it is at hand.
							int identifierStart = start;
							int identifierEnd = end;

							tok = (LanguageToken)scanner.GetNext(ref state, out start, out end);
							// Tokens starting at or past the caret are not read.
							if (start >= request.Col)
								break;

							if (tok == LanguageToken.LEFT_PARENTHESIS)
							{
								// A call inside another one: the outer call waits until its ')'.
								if (leftParenthesisFound)
									outerCalls.Push(new KeyValuePair<string, int>(functionName, parameterNumber));
								functionName = NavigationBars.GetIdentifierFromLine(line, identifierStart, identifierEnd);
								parameterNumber = 0;
								leftParenthesisFound = true;
							}
							else if (tok == LanguageToken.UNDEFINED && leftParenthesisFound != false)
							{
								char charAt = line[start];
								// Commas count only while a call is open.
								if (charAt == ',')
									parameterNumber++;
							}
							else if (tok == LanguageToken.RIGHT_PARENTHESIS)
							{
								// The call is closed; the one around it, if any, goes on.
								leftParenthesisFound = outerCalls.Count > 0;
								if (leftParenthesisFound)
								{
									KeyValuePair<string, int> outer = outerCalls.Pop();
									functionName = outer.Key;
									parameterNumber = outer.Value;
								}
							}
						}
						// With no call open at the caret there is none to describe, and
						// execution falls through to dismissal.
						if (leftParenthesisFound)
						{
							var methods = request.Scope.GetMethods(request.Line, request.Col, functionName) as InnoMethods;
							if (methods != null)
							{
								localScopeSpan.iEndLine = request.Line;
								localScopeSpan.iEndIndex = request.Col;
								mMethodData.Refresh(request.View, methods, parameterNumber, localScopeSpan);
								return;
							}
						}
					}
				}
				else if (currentToken.LanguageToken == LanguageToken.RIGHT_PARENTHESIS)
				{
					Trace.WriteLine("[InnoSetupProject] LanguageSource DismissCompletor(RIGHT)");
					// A ')' closes the call, so the tip goes away.
					DismissCompletor();
				}

				DismissCompletor();
				Trace.WriteLine("[InnoSetupProject] LanguageSource DismissCompletor()");
			}
			catch (Exception ex)
			{
				// Any failure while reading the buffer or scanning is only traced, and the tip is
				// not dismissed.
				Trace.WriteLine(string.Format("[InnoSetupProject] LanguageSource HandleMethodTipResponse {0}", ex.Message));
			}
		}

		public override CommentInfo GetCommentFormat()
		{
			// Line comments start with //, block comments sit between (* and *), and commenting
			// selected lines uses the line form.
			return new CommentInfo
			{
				LineStart = "//",
				BlockStart = "(*",
				BlockEnd = "*)",
				UseLineComments = true
			};
		}
	}
}
