/*
 * Supplies a Visual Studio language service with data tips, completion lists, parameter-hint
 * methods and go-to-definition for Inno Setup scripts. Each answer is read from state held on the
 * owning InnoSetupLanguageService at call time: the last quick-info, the navigation-bar drop-down
 * lists, the parsed static variables and object types, the XML function table and the line of the
 * [Code] section. The static keyword and constant list has to be handed in through SetDeclaration
 * before a CompleteWord request, because that branch reads it on every call. Completion lists are
 * built by gathering members into one temporary list per kind, sorting each, and then appending
 * the groups in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Package;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;

using veldaTra.Helpers;
using veldaTra.InnoSetupLanguage.Lexer;

namespace veldaTra.InnoSetupLanguage
{
    /// <summary>
    /// Keeps a reference to the language service and two optional caches. Nothing is computed at
    /// construction, so every answer reflects the service's state at the moment of the call.
    /// </summary>
    public class InnoSetupAuthoringScope : AuthoringScope
    {
        #region Private Members

        /// <summary>
        /// The language service to which this authoring belongs.
        /// </summary>
        private InnoSetupLanguageService mInnoSetupLanguageSevice;

        /// <summary>
        /// The list of declarations (parsed from the service).
        /// </summary>
        private veldaTra.InnoSetupProject.MemberDeclarations mDeclarationsList;

        /// <summary>
        /// The methods of this authoring scope.
        /// </summary>
        private veldaTra.InnoSetupProject.InnoMethods mInnoMethods;

        #endregion

        #region Constructor

        /// <summary>
        /// Only the service is stored; mDeclarationsList and mInnoMethods stay null until
        /// SetDeclaration and SetMethods assign them.
        /// </summary>
        public InnoSetupAuthoringScope(InnoSetupLanguageService InnoSetupLanguageSevice)
        {
            mInnoSetupLanguageSevice = InnoSetupLanguageSevice;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the informational text to be displayed for the name in a data tip.
        /// </summary>
        public override string GetDataTipText(int line, int col, out TextSpan span)
        {
            // Initialize output parameters.
            span = new TextSpan();
            // Starting from an empty string means the no-tip case returns an empty text with a
            // zero span, not null.
            string description = string.Empty;

            // The quick-info is produced elsewhere on the service; this method only consumes it.
            if (mInnoSetupLanguageSevice.mLastQuickInfo != null)
            {
                // The line and col arguments are not used; the span comes entirely from the stored
                // quick-info.
                span.iStartLine = mInnoSetupLanguageSevice.mLastQuickInfo.TextSpan.iStartLine;
                span.iEndLine = mInnoSetupLanguageSevice.mLastQuickInfo.TextSpan.iEndLine;
                span.iStartIndex = mInnoSetupLanguageSevice.mLastQuickInfo.TextSpan.iStartIndex;
                span.iEndIndex = mInnoSetupLanguageSevice.mLastQuickInfo.TextSpan.iEndIndex;
                description = mInnoSetupLanguageSevice.mLastQuickInfo.MemberDeclaration.ShortDescription;
                // Clearing the field makes each tip one-shot. A second call returns an empty
                // string until the service stores a new quick-info.
                mInnoSetupLanguageSevice.mLastQuickInfo = null;
            }
            return description;
        }

        /// <summary>
        /// The first non-null list wins. Later calls leave the field unchanged, even when they pass
        /// a different list, and a null argument is ignored. The ref parameter is never reassigned.
        /// </summary>
        public void SetDeclaration(ref veldaTra.InnoSetupProject.MemberDeclarations declarations)
        {
            if (this.mDeclarationsList == null && declarations != null)
            {
                this.mDeclarationsList = declarations;
            }
        }

        /// <summary>
        /// Only MemberSelect and CompleteWord build a list; every other ParseReason falls through
        /// to the null return at the end.
        /// </summary>
        public override Declarations GetDeclarations(IVsTextView view, int line, int col, TokenInfo info, ParseReason reason)
        {
            switch (reason)
            {
                // Lists the members of the object type behind the identifier before the
                // member-select character. It tries two lookups: first navigation-bar variables
                // matched by short name, then static variables matched by their full label text.
                case ParseReason.MemberSelect:
                    veldaTra.InnoSetupProject.MemberDeclarations tmpDeclarations = new veldaTra.InnoSetupProject.MemberDeclarations(mInnoSetupLanguageSevice);
                    IVsTextLines buffer = null;
                    view.GetBuffer(out buffer);
                    string lineText = string.Empty;
                    int lineLength = 0;
                    buffer.GetLengthOfLine(line, out lineLength);
                    buffer.GetLineText(line, 0, line, lineLength, out lineText);
                    // Steps two columns left of the caret so that the token read is the one before
                    // the select character. For example, on the line "  x." with the caret at
                    // column 4 (after the dot), index 2 is 'x'.
                    InnoSetupTokenInfo TInfo = InnoSetupLanguageFormatHelper.GetTokenFromLine(lineText, col - 2);
                    // The helper only sees the text of one line, so both line numbers are filled
                    // in here.
                    TInfo.TextSpan.iStartLine = TInfo.TextSpan.iEndLine = line;
                    // Only an identifier can name a variable. For any other token this lookup is
                    // skipped and only the static-variable fallback below can fill the list.
                    if (TInfo.LanguageToken == veldaTra.InnoSetupLanguage.Lexer.LanguageToken.IDENTIFIER)
                    {
                        veldaTra.InnoSetupProject.InnoSetupDropDownMember InnoSetupDDM = null;
                        // Each entry is cast with as and then dereferenced, so the list must hold
                        // only InnoSetupDropDownMember items or this throws a
                        // NullReferenceException. With the navigation bars turned off there are
                        // no entries.
                        for (int i = 0; mInnoSetupLanguageSevice.mNavigationBars != null && i < mInnoSetupLanguageSevice.mNavigationBars.mDropDownMembers.Count; i++)
                        {
                            // Data on the drop-down member is the name handed to GetTObjectByName
                            // to find the object type.
                            InnoSetupDDM = mInnoSetupLanguageSevice.mNavigationBars.mDropDownMembers[i] as veldaTra.InnoSetupProject.InnoSetupDropDownMember;
                            string name = TInfo.Name;
                            if (
                                InnoSetupDDM.ImportanceToken == veldaTra.InnoSetupLanguage.Lexer.LanguageToken.VAR       // its a variable 
                                && name == InnoSetupDDM.ShortName)                  // its the same variable
                            {
                                veldaTra.InnoSetupProject.TObject TmpTObject = mInnoSetupLanguageSevice.mMemberDeclarations.GetTObjectByName(InnoSetupDDM.Data);
                                if (TmpTObject != null)
                                {
                                    // imgID is declared outside the loop, so a member whose kind
                                    // matches none of the five cases keeps the glyph of the member
                                    // before it. The value 1 only holds until the first match.
                                    int imgID = 1; //TObject

                                    foreach (KeyValuePair<string, KeyValuePair<string, veldaTra.InnoSetupProject.TObjectMemberType>> v in TmpTObject.Members)
                                    {
                                        KeyValuePair<string, veldaTra.InnoSetupProject.TObjectMemberType> ks = v.Value;
                                        // Both Constructor and Destructor map to 5, Function and
                                        // Procedure map to 4, and Property maps to 13.
                                        switch (ks.Value)
                                        {
                                            case veldaTra.InnoSetupProject.TObjectMemberType.Constructor: imgID = 5;
                                                break;
                                            case veldaTra.InnoSetupProject.TObjectMemberType.Destructor: imgID = 5;
                                                break;
                                            case veldaTra.InnoSetupProject.TObjectMemberType.Function: imgID = 4;
                                                break;
                                            case veldaTra.InnoSetupProject.TObjectMemberType.Procedure: imgID = 4;
                                                break;
                                            case veldaTra.InnoSetupProject.TObjectMemberType.Property: imgID = 13;
                                                break;
                                        }
                                        // With an inner key "  X ", type name "TThing" and member
                                        // "Y", this gives "X\n\nTThing.Y\nAccept with: <TAB> or
                                        // <ENTER>".
                                        string desc = string.Format("{0}\n\n{1}.{2}\n{3}", ks.Key.Trim(), InnoSetupDDM.Data, v.Key, "Accept with: <TAB> or <ENTER>");

                                        // The same text is passed as both description arguments.
                                        // Each entry is tagged VAR and shown only in the Code
                                        // section.
                                        tmpDeclarations.AddDeclaration(new veldaTra.InnoSetupProject.MemberDeclaration(v.Key, imgID, desc, desc, veldaTra.InnoSetupLanguage.Lexer.LanguageToken.VAR, veldaTra.InnoSetupProject.DisplayTokenInSection.Code));
                                    }
                                    // The search stops at the first matching variable whose type
                                    // is known. A matching name whose type is not found lets the
                                    // loop keep looking.
                                    break;
                                }
                            }
                        }

                    }

                    // The fallback runs whenever the first lookup added nothing. That covers no
                    // navigation bars, a non-identifier token, no matching variable, or a type
                    // with no members.
                    if (tmpDeclarations.GetCount() == 0)
                    {
                        // Builds the dotted path as written: the text before the first occurrence
                        // of the name, trimmed, followed by the name. On "  A.B." with the name
                        // "B", this gives "A." + "B" = "A.B", which must equal a static variable's
                        // Label exactly.
                        string VarLine = lineText.Substring(0, lineText.IndexOf(TInfo.Name)).Trim();
                        VarLine += TInfo.Name;
                        veldaTra.InnoSetupProject.InnoSetupDropDownMember ddmember = null;
                        for (int i = 0; i < mInnoSetupLanguageSevice.mMemberDeclarations.mStaticVariables.Count; i++)
                        {
                            ddmember = mInnoSetupLanguageSevice.mMemberDeclarations.mStaticVariables[i] as veldaTra.InnoSetupProject.InnoSetupDropDownMember;
                            // Both checks use ordinal, case-sensitive string equality, and the
                            // variable must also carry the VAR token.
                            if (ddmember.ImportanceToken == veldaTra.InnoSetupLanguage.Lexer.LanguageToken.VAR && VarLine == ddmember.Label)
                            {
                                veldaTra.InnoSetupProject.TObject TmpTObject = mInnoSetupLanguageSevice.mMemberDeclarations.GetTObjectByName(ddmember.Data);
                                if (TmpTObject != null)
                                {
                                    int imgID = 1; //TObject

                                    foreach (KeyValuePair<string, KeyValuePair<string, veldaTra.InnoSetupProject.TObjectMemberType>> v in TmpTObject.Members)
                                    {
                                        KeyValuePair<string, veldaTra.InnoSetupProject.TObjectMemberType> ks = v.Value;
                                        switch (ks.Value)
                                        {
                                            case veldaTra.InnoSetupProject.TObjectMemberType.Constructor: imgID = 5;
                                                break;
                                            case veldaTra.InnoSetupProject.TObjectMemberType.Destructor: imgID = 5;
                                                break;
                                            case veldaTra.InnoSetupProject.TObjectMemberType.Function: imgID = 4;
                                                break;
                                            case veldaTra.InnoSetupProject.TObjectMemberType.Procedure: imgID = 4;
                                                break;
                                            case veldaTra.InnoSetupProject.TObjectMemberType.Property: imgID = 13;
                                                break;
                                        }
                                        string desc = string.Format("{0}\n\n{1}.{2}\n{3}", ks.Key.Trim(), ddmember.Data, v.Key, "Accept with: <TAB> or <ENTER>");

                                        tmpDeclarations.AddDeclaration(new veldaTra.InnoSetupProject.MemberDeclaration(v.Key, imgID, desc, desc, veldaTra.InnoSetupLanguage.Lexer.LanguageToken.VAR, veldaTra.InnoSetupProject.DisplayTokenInSection.Code));
                                    }
                                    break;
                                }
                            }
                        }
                    }

                    // The list is returned even when empty.
                    return tmpDeclarations;
                // Builds a word-completion list in two stages. First come script symbols from the
                // navigation bars, and only below the [Code] line. Then come the static
                // declarations filtered by section.
                case ParseReason.CompleteWord:
                    veldaTra.InnoSetupProject.MemberDeclarations declarations = new veldaTra.InnoSetupProject.MemberDeclarations(mInnoSetupLanguageSevice);
                    IVsTextLines tstBuffer = null;
                    view.GetBuffer(out tstBuffer);
                    TextSpan tSpan;

                    // tSpan bounds the local scope the helper found. Below, a member counts as
                    // local when its span lies entirely within tSpan.
                    bool isLocalScope = InnoSetupLanguageFormatHelper.IsLineInsideOfLocalScope(tstBuffer, mInnoSetupLanguageSevice.CodeSectionLine, line, out tSpan);

                    // Script-level symbols are offered only below the [Code] section line, and
                    // only with the navigation bars that list them; above it, only section
                    // keywords, parameters, flags and constants apply.
                    if (line > mInnoSetupLanguageSevice.CodeSectionLine && mInnoSetupLanguageSevice.mNavigationBars != null)
                    {
                        // There are four groups, later emitted in this order: variables,
                        // parameters, procedures and functions, then defines together with types.
                        veldaTra.InnoSetupProject.MemberDeclarations procFunc = new veldaTra.InnoSetupProject.MemberDeclarations(mInnoSetupLanguageSevice);
                        veldaTra.InnoSetupProject.MemberDeclarations tmpVariables = new veldaTra.InnoSetupProject.MemberDeclarations(mInnoSetupLanguageSevice);
                        veldaTra.InnoSetupProject.MemberDeclarations tmpIncludes = new veldaTra.InnoSetupProject.MemberDeclarations(mInnoSetupLanguageSevice);
                        veldaTra.InnoSetupProject.MemberDeclarations tmpParameters = new veldaTra.InnoSetupProject.MemberDeclarations(mInnoSetupLanguageSevice);
                        veldaTra.InnoSetupProject.InnoSetupDropDownMember ddmember = null;
                        // description and imageID are reused across iterations. Every branch
                        // rewrites description, and the routine branch resets imageID to 4 before
                        // adjusting it.
                        String description = null;
                        int imageID = 1;

                        for (int i = 0; i < mInnoSetupLanguageSevice.mNavigationBars.mDropDownMembers.Count; i++)
                        {
                            ddmember = mInnoSetupLanguageSevice.mNavigationBars.mDropDownMembers[i] as veldaTra.InnoSetupProject.InnoSetupDropDownMember;

							#region Procedures/Functions
							// The glyph is chosen in sequence: 4 for any routine, then 5 for an
							// event function, then 17 when the label contains "external" in any
							// case. A later match overrides an earlier one, so an external event
							// function ends up with 17.
							if (ddmember.ImportanceToken == veldaTra.InnoSetupLanguage.Lexer.LanguageToken.FUNCTION ||
																  ddmember.ImportanceToken == veldaTra.InnoSetupLanguage.Lexer.LanguageToken.PROCEDURE)
							{
								description = string.Format("{0}\n\n{1} ({2})\n{3}", ddmember.Label, ddmember.ShortName, ddmember.ImportanceToken.ToString(), "Accept with: <TAB> or <ENTER>");
								imageID = 4;
								if (ScannerFactory.GetDefaultScanner().IsEventFunction(ddmember.ShortName))
								{
									// Is an Event Function
									imageID = 5;
								}
								if (StringUtils.Contains_IC(ddmember.Label,"external"))
								{
									// External Call
									imageID = 17;
								}
								// Routines carry an empty second description; only the first one
								// holds the formatted tip.
								procFunc.AddDeclaration(new veldaTra.InnoSetupProject.MemberDeclaration(ddmember.ShortName, imageID, description, "", ddmember.ImportanceToken, veldaTra.InnoSetupProject.DisplayTokenInSection.Code));
							}
							#endregion


							#region Variables
							else if (ddmember.ImportanceToken == veldaTra.InnoSetupLanguage.Lexer.LanguageToken.VAR)
							{
								// Produces "ShortName: Data\n\nLabel (kind)" plus the accept hint.
								// A global variable's kind reads "Global VAR" and a local one
								// reads "VAR", from the enum name.
								description = String.Format("{0}: {1}\n\n{2} ({3})\n{4}",
									ddmember.ShortName,
									ddmember.Data,
									ddmember.Label,
									ddmember.Scope == veldaTra.InnoSetupProject.ScriptScope.GlobalScope ? String.Format("Global {0}", ddmember.ImportanceToken.ToString()) : ddmember.ImportanceToken.ToString(),
									"Accept with: <TAB> or <ENTER>");
								// A global variable is always listed. Its glyph is 2 when its span
								// sits exactly on the [Code] line, 1 when it lies inside the
								// caret's local scope, and 16 otherwise.
								if (ddmember.Scope == veldaTra.InnoSetupProject.ScriptScope.GlobalScope) // is Global Variable
								{
									if (ddmember.Span.iStartLine == mInnoSetupLanguageSevice.CodeSectionLine && ddmember.Span.iEndLine == mInnoSetupLanguageSevice.CodeSectionLine)
									{
										tmpVariables.AddDeclaration(new veldaTra.InnoSetupProject.MemberDeclaration(ddmember.ShortName, 2, description, "", ddmember.ImportanceToken, veldaTra.InnoSetupProject.DisplayTokenInSection.Code));
									}
									else if (ddmember.Span.iStartLine >= tSpan.iStartLine && ddmember.Span.iEndLine <= tSpan.iEndLine)
									{
										tmpVariables.AddDeclaration(new veldaTra.InnoSetupProject.MemberDeclaration(ddmember.ShortName, 1, description, "", ddmember.ImportanceToken, veldaTra.InnoSetupProject.DisplayTokenInSection.Code));
									}
									else
									{
										tmpVariables.AddDeclaration(new veldaTra.InnoSetupProject.MemberDeclaration(ddmember.ShortName, 16, description, "", ddmember.ImportanceToken, veldaTra.InnoSetupProject.DisplayTokenInSection.Code));
									}
								}
								else if (isLocalScope) // is Local Variable
								{
									if (ddmember.Span.iStartLine == mInnoSetupLanguageSevice.CodeSectionLine && ddmember.Span.iEndLine == mInnoSetupLanguageSevice.CodeSectionLine)
									{
										tmpVariables.AddDeclaration(new veldaTra.InnoSetupProject.MemberDeclaration(ddmember.ShortName, 2, description, "", ddmember.ImportanceToken, veldaTra.InnoSetupProject.DisplayTokenInSection.Code));
									}
									else if (ddmember.Span.iStartLine >= tSpan.iStartLine && ddmember.Span.iEndLine <= tSpan.iEndLine)
									{
										tmpVariables.AddDeclaration(new veldaTra.InnoSetupProject.MemberDeclaration(ddmember.ShortName, 1, description, "", ddmember.ImportanceToken, veldaTra.InnoSetupProject.DisplayTokenInSection.Code));
									}
								}
							}
							#endregion


							#region defines
							else if (ddmember.ImportanceToken == LanguageToken.DEFINE)
							{
								// The inserted text wraps the label as a preprocessor expansion,
								// so a label "AppName" becomes "{#AppName}". Because it is tagged
								// AllSections, it is not limited to code.
								description = string.Format("{0} ({1})\n{2}", "{#" + ddmember.Label + "}", ddmember.ImportanceToken.ToString(), "Accept with: <TAB> or <ENTER>");
								tmpIncludes.AddDeclaration(new veldaTra.InnoSetupProject.MemberDeclaration("{#" + ddmember.Label + "}", 9, description, "", ddmember.ImportanceToken, veldaTra.InnoSetupProject.DisplayTokenInSection.AllSections));
							
							} 
							#endregion
						}

						#region Types
						// Types come from the separate mDropDownTypes list, and only TYPE entries
						// are taken. They go into the same group as defines and are therefore
						// sorted together with them.
						for (int i = 0; i < mInnoSetupLanguageSevice.mNavigationBars.mDropDownTypes.Count; i++)
						{
						    ddmember = mInnoSetupLanguageSevice.mNavigationBars.mDropDownTypes[i] as veldaTra.InnoSetupProject.InnoSetupDropDownMember;
						    if (ddmember.ImportanceToken == LanguageToken.TYPE)
						    {
						        description = string.Format("{0} ({1})\n{2}", ddmember.Label, ddmember.ImportanceToken.ToString(), "Accept with: <TAB> or <ENTER>");
						        tmpIncludes.AddDeclaration(new veldaTra.InnoSetupProject.MemberDeclaration(ddmember.Label, 13, description, "", ddmember.ImportanceToken, veldaTra.InnoSetupProject.DisplayTokenInSection.Code));
						    }
						}
						#endregion

                        // Parameters are offered here only when the navigation bars do not show
                        // them. Even then, they appear only in local scope and only when their
                        // span lies within tSpan.
                        if (!mInnoSetupLanguageSevice.mNavigationBars.mShowParamsInNavBars)
                        {
                            for (int i = 0; i < mInnoSetupLanguageSevice.mNavigationBars.mDropDownParameters.Count; i++)
                            {
                                ddmember = mInnoSetupLanguageSevice.mNavigationBars.mDropDownParameters[i] as veldaTra.InnoSetupProject.InnoSetupDropDownMember;

                                description = String.Format("{0}: {1}\n\n{2} (Parameter - {3})\n{4}",
                                    ddmember.ShortName,
                                    ddmember.Data,
                                    ddmember.Label,
                                    ddmember.ImportanceToken.ToString(),
                                    "Accept with: <TAB> or <ENTER>");
                                if (isLocalScope && ddmember.Span.iStartLine >= tSpan.iStartLine && ddmember.Span.iEndLine <= tSpan.iEndLine)
                                {
                                    tmpParameters.AddDeclaration(new veldaTra.InnoSetupProject.MemberDeclaration(ddmember.ShortName, 1, description, "", ddmember.ImportanceToken, veldaTra.InnoSetupProject.DisplayTokenInSection.Code));
                                }
                            }
                        }

                        // Each group is sorted on its own and then appended. The groups keep their
                        // fixed order, and names are alphabetical only within a group.
                        tmpVariables.SortMembersByName();
                        for (int i = 0; i < tmpVariables.GetCount(); i++) { declarations.AddDeclaration(tmpVariables.GetMember(i)); }
                        tmpParameters.SortMembersByName();
                        for (int i = 0; i < tmpParameters.GetCount(); i++) { declarations.AddDeclaration(tmpParameters.GetMember(i)); }
                        procFunc.SortMembersByName();
                        for (int i = 0; i < procFunc.GetCount(); i++) { declarations.AddDeclaration(procFunc.GetMember(i)); }
                        tmpIncludes.SortMembersByName();
                        for (int i = 0; i < tmpIncludes.GetCount(); i++) { declarations.AddDeclaration(tmpIncludes.GetMember(i)); }

                    }

                    #region Parse line for section data
                    // This stage runs for every CompleteWord request, including when the
                    // script-symbol block above was skipped.
                    veldaTra.InnoSetupProject.MemberDeclaration member = null;
                    // caretSection is used only in the branch above the [Code] line; in code, the
                    // section is fixed to Code.
                    veldaTra.InnoSetupProject.DisplayTokenInSection caretSection = InnoSetupLanguageFormatHelper.GetCurrentSectionByLine(tstBuffer, line);

                    // In code, every static declaration tagged Code or AllSections is added.
                    // Constants are held back so they come last, and the others keep the order of
                    // the stored list without sorting.
                    if (line > mInnoSetupLanguageSevice.CodeSectionLine)
                    {
                        veldaTra.InnoSetupProject.MemberDeclarations tmpConsts = new veldaTra.InnoSetupProject.MemberDeclarations(mInnoSetupLanguageSevice);

                        // This reads mDeclarationsList directly, so SetDeclaration must have
                        // supplied a list before any completion request.
                        for (int i = 0; i < this.mDeclarationsList.GetCount(); i++)
                        {
                            member = this.mDeclarationsList.GetMember(i);

                            if (member.TokenInSection == veldaTra.InnoSetupProject.DisplayTokenInSection.Code || member.TokenInSection == veldaTra.InnoSetupProject.DisplayTokenInSection.AllSections)
                            {
                                if (member.Token == veldaTra.InnoSetupLanguage.Lexer.LanguageToken.CONSTANT)
                                {
                                    tmpConsts.AddDeclaration(member);
                                }
                                else
                                {
                                    declarations.AddDeclaration(member);
                                }
                            }
                        }
                        for (int x = 0; x < tmpConsts.GetCount(); x++) { declarations.AddDeclaration(tmpConsts.GetMember(x)); }
                    }
                    else
                    {
                        // Above the [Code] line, declarations are filtered by the caret's section
                        // (or AllSections) and split by token kind. Each kind is sorted and then
                        // appended as keywords, parameters, flags, defines and constants.
                        veldaTra.InnoSetupProject.MemberDeclarations tmpSymbols = new veldaTra.InnoSetupProject.MemberDeclarations(mInnoSetupLanguageSevice);
                        veldaTra.InnoSetupProject.MemberDeclarations tmpParams = new veldaTra.InnoSetupProject.MemberDeclarations(mInnoSetupLanguageSevice);
                        veldaTra.InnoSetupProject.MemberDeclarations tmpFlags = new veldaTra.InnoSetupProject.MemberDeclarations(mInnoSetupLanguageSevice);
                        veldaTra.InnoSetupProject.MemberDeclarations tmpPreproc = new veldaTra.InnoSetupProject.MemberDeclarations(mInnoSetupLanguageSevice);
                        veldaTra.InnoSetupProject.MemberDeclarations tmpConsts = new veldaTra.InnoSetupProject.MemberDeclarations(mInnoSetupLanguageSevice);

                        for (int i = 0; i < this.mDeclarationsList.GetCount(); i++)
                        {
                            member = this.mDeclarationsList.GetMember(i);

                            if (member.TokenInSection == caretSection || member.TokenInSection == veldaTra.InnoSetupProject.DisplayTokenInSection.AllSections)
                            {
                                switch (member.Token)
                                {
                                    case veldaTra.InnoSetupLanguage.Lexer.LanguageToken.KEYWORD:
                                        tmpSymbols.AddDeclaration(member);
                                        break;
                                    case veldaTra.InnoSetupLanguage.Lexer.LanguageToken.PARAMETER:
                                        tmpParams.AddDeclaration(member);
                                        break;
                                    case veldaTra.InnoSetupLanguage.Lexer.LanguageToken.FLAG:
                                        tmpFlags.AddDeclaration(member);
                                        break;
                                    case veldaTra.InnoSetupLanguage.Lexer.LanguageToken.DEFINE:
                                        tmpPreproc.AddDeclaration(member);
                                        break;
                                    case veldaTra.InnoSetupLanguage.Lexer.LanguageToken.CONSTANT:
                                        tmpConsts.AddDeclaration(member);
                                        break;
                                    default:
                                        // Any other token kind is only written to the trace output
                                        // and is left out of the list.
                                        System.Diagnostics.Trace.WriteLine(string.Format("[InnoSetupProject] Missing SYMBOL {0}", member.Name));
                                        break;
                                }
                            }
                        }
                        tmpSymbols.SortMembersByName();
                        for (int i = 0; i < tmpSymbols.GetCount(); i++) { declarations.AddDeclaration(tmpSymbols.GetMember(i)); }
                        tmpParams.SortMembersByName();
                        for (int i = 0; i < tmpParams.GetCount(); i++) { declarations.AddDeclaration(tmpParams.GetMember(i)); }
                        tmpFlags.SortMembersByName();
                        for (int i = 0; i < tmpFlags.GetCount(); i++) { declarations.AddDeclaration(tmpFlags.GetMember(i)); }
                        tmpPreproc.SortMembersByName();
                        for (int i = 0; i < tmpPreproc.GetCount(); i++) { declarations.AddDeclaration(tmpPreproc.GetMember(i)); }
                        tmpConsts.SortMembersByName();
                        for (int i = 0; i < tmpConsts.GetCount(); i++) { declarations.AddDeclaration(tmpConsts.GetMember(i)); }
                    }
                    #endregion

                    return declarations;
            }
            // Reached for every ParseReason other than MemberSelect and CompleteWord.
            return null;
        }

        /// <summary>
        /// Find a method based on name in Function and Procedures for Parameters Hints
        /// </summary>
        /// <param name="line"></param>
        /// <param name="col"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public override Methods GetMethods(int line, int col, string name)
        {
            // First check the cache
            if (mInnoMethods != null && StringUtils.Compare_IC(mInnoMethods.Name, name)) return mInnoMethods;

            // We have to loop user defined and xml based
            veldaTra.InnoSetupProject.InnoMethods returnMethods = new veldaTra.InnoSetupProject.InnoMethods();
            // A user routine is matched case-insensitively on its short name. Only the first match
            // is used, and its trimmed Label is handed to ProcessUserDefinedMethod.
            veldaTra.InnoSetupProject.InnoSetupDropDownMember ddmember = null;
            // user routines are those of the navigation bars, none when they are turned off
            for (int i = 0; mInnoSetupLanguageSevice.mNavigationBars != null && i < mInnoSetupLanguageSevice.mNavigationBars.mDropDownMembers.Count; i++)
            {
                ddmember = mInnoSetupLanguageSevice.mNavigationBars.mDropDownMembers[i] as veldaTra.InnoSetupProject.InnoSetupDropDownMember;
                if (ddmember.ImportanceToken == veldaTra.InnoSetupLanguage.Lexer.LanguageToken.FUNCTION ||
                                                      ddmember.ImportanceToken == veldaTra.InnoSetupLanguage.Lexer.LanguageToken.PROCEDURE)
                {
                    if (StringUtils.Compare_IC(name, ddmember.ShortName))
                    {
                        returnMethods.ProcessUserDefinedMethod(name, ddmember.Label.Trim());
                        break;
                    }
                }
            }
            // Process Xml
            if (mInnoSetupLanguageSevice.mXmlDoc.ContainsKey(name))
            {
                // The XML table is consulted even after a user routine matched. A user routine
                // that shares a built-in name therefore contributes to the same result as the XML
                // entry. Whether this key lookup ignores case depends on the dictionary's
                // comparer.
                string[] returnString;
                mInnoSetupLanguageSevice.mXmlDoc.TryGetValue(name, out returnString);
                returnMethods.ProcessXmlFunction(name, returnString);
            }
            // Done
            if (returnMethods.GetCount() > 0)
            {
                // Cache
                mInnoSetupLanguageSevice.mInnoMethods = returnMethods;
                return returnMethods;
            }
            // Null is returned when neither source produced any method.
            return null;
        }

        /// <summary>
        /// Replaces the cache unconditionally, so passing null clears it. GetMethods then returns
        /// this object only when its Name equals the requested name, ignoring case.
        /// </summary>
        public void SetMethods(veldaTra.InnoSetupProject.InnoMethods innoMethods)
        {
            this.mInnoMethods = innoMethods;
        }

        /// <summary>
        /// Either fills span and returns the current file's URI for a jump within the document, or
        /// opens an included file in its own editor and returns null.
        /// </summary>
        public override string Goto(VSConstants.VSStd97CmdID cmd, IVsTextView textView, int line, int column, out TextSpan span)
        {
            span = new TextSpan();
            string file = null;

            // The member under the caret is found through the navigation bars, so nothing can be
            // resolved without them.
            if (mInnoSetupLanguageSevice.mNavigationBars == null) return null;
            IVsTextLines buffer = null;
            textView.GetBuffer(out buffer);
            string lineText = string.Empty;
            int lineLength = 0;
            buffer.GetLengthOfLine(line, out lineLength);
            buffer.GetLineText(line, 0, line, lineLength, out lineText);

            // A null result, meaning no known member at this position, leaves span empty and
            // returns null.
            veldaTra.InnoSetupProject.InnoSetupDropDownMember member = mInnoSetupLanguageSevice.mNavigationBars.GetMemberFromLineAndPosition(ref buffer, lineText, line, column);

            if (member != null)
            {
                // if its preprocessor
                if (member.ImportanceToken == Lexer.LanguageToken.PREPROCESSOR)
                {
                    // First remove the define
                    string temp = member.Label.Replace("#include", "");
                    // Then the start "
                    temp = temp.Replace('"', ' ');
                    // last trim
                    temp = temp.Trim();
                    // The include target is cleaned in three steps: the directive is removed,
                    // quotes become spaces, and the result is trimmed. For example, "#include
                    // \"compiler:lib.iss\"" becomes "compiler:lib.iss" and then "lib.iss", with
                    // the flag set.
                    bool isCompilerInclude = false;
                    // The first nine characters must spell "compiler:" exactly, in this case.
                    // Shorter names skip the test, which avoids a Substring exception.
                    if (temp.Length >= 9 && temp.Substring(0, 9).Contains("compiler:"))
                    {
                        temp = temp.Substring(9);
                        isCompilerInclude = true;
                    }
                    // Get Directory of current file
                    System.IO.FileInfo fi = new System.IO.FileInfo(Microsoft.VisualStudio.Package.FilePathUtilities.GetFilePath(buffer));
                    string InnoSetupPath = fi.DirectoryName; // no trailing backslash
                    // Path.Combine returns temp unchanged when it is already rooted, so an
                    // absolute include path is used as written.
                    string IncludeFile = System.IO.Path.Combine(InnoSetupPath, temp);
                    // Final checks
                    if (System.IO.File.Exists(IncludeFile) && !isCompilerInclude)
                    {
                        EnvDTE80.DTE2 dte2 = Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(EnvDTE.DTE)) as EnvDTE80.DTE2;
                        if (dte2 != null)
                        {
                            // The file is opened through the DTE automation object, outside the
                            // Goto return path.
                            dte2.ItemOperations.OpenFile(IncludeFile, EnvDTE.Constants.vsViewKindTextView);
                        }
                        file = null; // We dont want a returned file, that would cause a temporary
                    }
                    else
                    {
                        // Try to the path of the Project Task...
                        InnoSetupPath = InnoSetupLanguageFormatHelper.GetInnoSetupPathFromProjectTask();
                        // Then try again
                        IncludeFile = System.IO.Path.Combine(InnoSetupPath, temp);
                        if (System.IO.File.Exists(IncludeFile))
                        {
                            EnvDTE80.DTE2 dte2 = Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(EnvDTE.DTE)) as EnvDTE80.DTE2;
                            if (dte2 != null)
                            {
                                dte2.ItemOperations.OpenFile(IncludeFile, EnvDTE.Constants.vsViewKindTextView);
                            }
                            file = null; // We dont want a returned file, that would cause a temporary
                        }
                        else
                        {
                            file = null;
                        }
                    }

                }
                else
                {
                    // Copies the member's declaration span. Adding one to the end index includes
                    // the final character in the selection.
                    span.iStartIndex = member.Span.iStartIndex;
                    span.iEndIndex = member.Span.iEndIndex + 1; // Select the last char too
                    span.iStartLine = member.Span.iStartLine;
                    span.iEndLine = member.Span.iEndLine;
                    Uri uri = new Uri(FilePathUtilities.GetFilePath(buffer), System.UriKind.Absolute);
                    file = uri.AbsoluteUri;
                }
            }


            // The result is null for includes, for unknown positions and when no member is found.
            // It is only set for a jump within the current file.
            return file;

        }

        #endregion

    }
}
