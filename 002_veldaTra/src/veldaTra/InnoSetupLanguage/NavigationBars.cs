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
	public class LanguageColorableItem : ColorableItem
	{
		public LanguageColorableItem(string name, COLORINDEX foreColor, COLORINDEX backColor)
			: base(name, name, foreColor, backColor, System.Drawing.Color.Empty, System.Drawing.Color.Empty, 0)
		{
		}

		public LanguageColorableItem(string name, COLORINDEX foreColor, COLORINDEX backColor, FONTFLAGS fontFlags)
			: base(name, name, foreColor, backColor, System.Drawing.Color.Empty, System.Drawing.Color.Empty, fontFlags)
		{
		}

		public LanguageColorableItem(string name, string displayName, COLORINDEX foreColor, COLORINDEX backColor)
			: base(name, displayName, foreColor, backColor, System.Drawing.Color.Empty, System.Drawing.Color.Empty, 0)
		{
		}

		public LanguageColorableItem(string name, string displayName, COLORINDEX foreColor, COLORINDEX backColor, FONTFLAGS fontFlags)
			: base(name, displayName, foreColor, backColor, System.Drawing.Color.Empty, System.Drawing.Color.Empty, fontFlags)
		{
		}

		public LanguageColorableItem(string name, string displayName, COLORINDEX foreColor, COLORINDEX backColor, System.Drawing.Color hiForeColor, System.Drawing.Color hiBackColor, FONTFLAGS fontFlags)
			: base(name, displayName, foreColor, backColor, hiForeColor, hiBackColor, fontFlags)
		{
		}

		public override int GetMergingPriority(out int priority)
		{
			// A fixed merging priority decides how these colours combine with other classifiers
			// over the same text.
			priority = 8192;
			return VSConstants.S_OK;
		}

		/// <summary>
		/// Enhanced Syntax Highlighting Constants
		/// </summary>
		public const int clrLtGreen = -7092381;
		public const int clrDkWhite = -2039068;
		public const int clrYelGold = -13022;
		public const int clrLtPurple = -6257987;
		public const int clrLtMaroon = -6270419;
		public const int clrOrange = -32704;
		public const int clrTeal = -11889259;

		/// <summary>
		/// Keywords and Comments Constants
		/// </summary>
		public const int clrInnoKeyword_Dark = -16746284;
		public const int clrInnoParam_Dark = -16746284;
		public const int clrInnoPreproc_Dark = -3397315;
		public const int clrInnoString_Dark = -1734562;

		public const int clrInnoComment_Dark = -13395661;
		public const int clrInnoKeyword_Light = -16746284;
		public const int clrInnoParam_Light = -16746284;
		public const int clrInnoPreproc_Light = -3397315;
		public const int clrInnoString_Light = -1734562;
		public const int clrInnoComment_Light = -13395661;
	}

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
			// The method data is kept so later tip responses can refresh the same tip window
			// instead of creating a new one.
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
			// Parse results arrive asynchronously; a timestamp that no longer matches ChangeCount
			// means the buffer was edited since the request, so the stale result is dropped.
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
				// Parameter tips are offered only inside a local scope after the code section
				// line; outside it any open tip is closed.
				if (!InnoSetupLanguageFormatHelper.IsLineInsideOfLocalScope(buffer, mInnoSetupLanguageService.CodeSectionLine, request.Line, out localScopeSpan))
				{
					Trace.WriteLine("[InnoSetupProject] LanguageSource DismissCompletor(!!! localScopeSpan)");
					DismissCompletor();
					return;
				}

				// Col - 1 is the character just typed before the caret, which decides whether a
				// tip opens, updates or closes.
				InnoSetupTokenInfo currentToken = InnoSetupLanguageFormatHelper.GetTokenFromLine(line, request.Col - 1);
				if (currentToken.LanguageToken == LanguageToken.LEFT_PARENTHESIS)
				{
					// Col - 2 reads the token right before the parenthesis, taken as the called
					// method's name.
					InnoSetupTokenInfo tokenBeforeCurrent = InnoSetupLanguageFormatHelper.GetTokenFromLine(line, request.Col - 2);

					// method linked to this name?
					var methods = request.Scope.GetMethods(request.Line, request.Col, tokenBeforeCurrent.Name) as InnoMethods;
					if (methods != null)
					{
						// The span is cut at the caret so the tip covers the text from the scope
						// start up to the current position only.
						localScopeSpan.iEndLine = request.Line;
						localScopeSpan.iEndIndex = request.Col;
						// A freshly opened parenthesis always highlights the first parameter,
						// index 0.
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
						while (tok != LanguageToken.EOF)
						{
							// The previous token's span is kept because only the following token
							// reveals whether it was a method name, namely when a left parenthesis
							// comes next.
							int identifierStart = start;
							int identifierEnd = end;

							tok = (LanguageToken)scanner.GetNext(ref state, out start, out end);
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
					DismissCompletor();
				}

				// Every path that did not refresh the tip ends here, so any other character closes
				// it.
				DismissCompletor();
				Trace.WriteLine("[InnoSetupProject] LanguageSource DismissCompletor()");
			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("[InnoSetupProject] LanguageSource HandleMethodTipResponse {0}", ex.Message.ToString()));
			}
		}

		public override CommentInfo GetCommentFormat()
		{
			// Line comments use "//" and block comments "(* *)"; UseLineComments makes
			// comment-selection commands prefer the line form.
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

namespace veldaTra.InnoSetupProject
{
	public class MemberDeclaration : IComparable
	{
		/// <summary>
		/// Member Name Text Value; LanguageToken.TYPE; LanguageToken.PASCAL_CONSTANT
		/// </summary>
		public String Name;
		/// <summary>
		/// Image Index to be shown in front of Member Name; available to LanguageToken.TYPE; <example>216 - otPublicClass</example>; <example>LanguageToken.UNDEFINED</example>
		/// </summary>
		public Int32 TypeImageIndex;
		/// <summary>
		/// Special Description Text for Member Declaration, like [nsAutomatic, nsWizardShortcut, nsQuickLaunchShortcut, nsAlwaysCreate]; LanguageToken.PASCAL_CONSTANT
		/// </summary>
		public String Description;
		/// <summary>
		/// LanguageToken.TYPE; LanguageToken.PASCAL_CONSTANT
		/// </summary>
		public LanguageToken Token;
		/// <summary>
		/// LanguageToken.TYPE; LanguageToken.PASCAL_CONSTANT
		/// </summary>
		public String ShortDescription;
		/// <summary>
		/// Required to check if Member Declaration is present in member type
		/// </summary>
		public DisplayTokenInSection TokenInSection;

		/// <summary>
		/// LanguageToken.TYPE; LanguageToken.PASCAL_CONSTANT
		/// Initializes a Member Declaration with a Name, TypeImageIndex, Description, ShortDescription, LanguageToken and display Section
		/// </summary>
		public MemberDeclaration(String name, Int32 typeImageIndex, String description, String shortDescription, LanguageToken token, DisplayTokenInSection displaySection)
		{
			this.Name = name;
			// Callers pass an offset that is shifted into the image list by 216; an offset of 11
			// gives 227.
			this.TypeImageIndex = typeImageIndex + 216;
			this.Description = description;
			this.ShortDescription = shortDescription;
			this.Token = token;
			this.TokenInSection = displaySection;
		}

		public Int32 CompareTo(Object obj)
		{
			MemberDeclaration listedMember = (MemberDeclaration)obj;
			// Ordering is by Name only; an argument of another type makes the cast throw, and a
			// null Name throws here.
			return this.Name.CompareTo(listedMember.Name);
		}

		public override string ToString()
		{
			return string.Format("{0} {1} [{2}]", this.Name, Token.ToString(), TokenInSection.ToString());
		}
	}

	/// <summary>
	/// Object, provides [Name, ParentObject, TypeImageIndex, Description, LanguageToken and Dictionary of Members]
	/// </summary>
	public class TObject : IComparable
	{
		/// <summary>
		/// Constant Name of TObject
		/// </summary>
		public String Name;
		/// <summary>
		/// Constant Name of TObject Parent
		/// </summary>
		public String ParentObject;
		/// <summary>
		/// Image Index to be shown in front of TObject listed in TObjects TypeSection
		/// </summary>
		public Int32 TypeImageIndex;
		/// <summary>
		/// To be assigned Description of TObject; Not guaranteed to be true
		/// </summary>
		public String Description;
		/// <summary>
		/// LanguageToken.TOBJECT
		/// </summary>
		public LanguageToken Token;
		/// <summary>
		/// Dictionary collection of LanguageToken.PROPERTY in Class
		/// </summary>
		public Dictionary<String, KeyValuePair<String, TObjectMemberType>> Members;

		/// <summary>
		/// Initializes a TObject by providing a Name and the Name of its Parent Object
		/// </summary>
		public TObject(String name, String parentObject)
		{
			this.Name = name;
			this.ParentObject = parentObject;
			this.TypeImageIndex = 227; // 227 - otClass
			this.Token = LanguageToken.TOBJECT;
			this.Members = new Dictionary<String, KeyValuePair<String, TObjectMemberType>>();
		}

		public void SetDescription(String description)
		{
			this.Description = description;
		}

		public String GetDescription()
		{
			return this.Description;
		}

		/// <summary>
		/// Add a Member to the Member Dictionary
		/// </summary>
		public void AddMember(String name, String description, TObjectMemberType type)
		{
			// Map the member to the Members dictionary.          
			Members.Add(name, new KeyValuePair<String, TObjectMemberType>(description, type));
		}

		/// <summary>
		/// Fill Member Dictionary with Parents of TObject
		/// </summary>
		public void ProcessParentMembers(ref Dictionary<String, TObject> TObjects, ref TObject parent, ref Dictionary<String, KeyValuePair<String, TObjectMemberType>> MembersToFill)
		{
			// Existing keys are never overwritten, so a member already in the set, or taken from a
			// nearer ancestor, wins over the same name further up.
			foreach (var item in parent.Members)
			{
				if (!MembersToFill.ContainsKey(item.Key))
				{
					MembersToFill.Add(item.Key, item.Value);
				}
			}

			// Fill TObject also with parent's Parent Member
			TObject refObject = null;
			// The walk up the chain stops at an empty parent name or at a parent name not found in
			// TObjects.
			if (!String.IsNullOrEmpty(parent.ParentObject))
			{
				// Get parent parent
				if (TObjects.TryGetValue(parent.ParentObject, out refObject))
					parent.ProcessParentMembers(ref TObjects, ref refObject, ref MembersToFill);
			}
		}

		public override String ToString()
		{
			return Name;
		}

		public Int32 CompareTo(Object obj)
		{
			TObject listedObject = (TObject)obj;
			// Sorting and lookups of objects go by Name alone, with the same casting and null
			// rules as members.
			return this.Name.CompareTo(listedObject.Name);
		}
	}
}
