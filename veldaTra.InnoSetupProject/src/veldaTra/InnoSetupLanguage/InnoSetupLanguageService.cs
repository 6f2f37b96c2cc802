/*
 * Plugs an installer-script language (.iss files) into the Visual Studio managed package
 * framework: colour items, a scanner per buffer, a Source object, navigation bars and parse
 * handling for completion, method tips, quick info and brace matching. The constructor checks
 * module licensing and, when enabled, fills a MemberDeclarations instance that ParseSource later
 * hands to the authoring scope and searches for quick info. CreateDropDownHelper stores the
 * NavigationBars it builds, and quick info, reference search, renaming support and
 * GetLoadedScanner all read that field. CodeSectionLine, which this class only reads, bounds the
 * code-scope checks used by quick info, breakpoint validation and reference search.
 */
using AppProtector;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Package;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using calleFen.Refactoring;
using veldaTra.Common;
using veldaTra.Helpers;
using veldaTra.InnoSetupProject;
using veldaTra.InnoSetupLanguage.Lexer;
using VisualInstaller.Settings;

namespace veldaTra.InnoSetupLanguage
{
    // This is a generic guid for the language service.
    [Guid(GuidList.guidInnoSetupLanguageService)]
    public class InnoSetupLanguageService : Microsoft.VisualStudio.Package.LanguageService
    {
        #region Fields
        /// <summary>
        /// Colour table built once in the constructor; every branch fills the same 11 entries in
        /// the same order (Keyword, Comment, Identifier, String, Number, Parameter, Constant,
        /// Preprocessor, Pascal, Section, Flag), which is the order behind the 1-based indices
        /// GetColorableItem serves.
        /// </summary>
        private ColorableItem[] mColorableItems;
        /// <summary>
        /// Created on the first GetLanguagePreferences call and reused afterwards.
        /// </summary>
        private LanguagePreferences mPreferences;
        /// <summary>
        /// Assigned only when CreateSource runs with parameter info turned on, and then holds the
        /// most recently created source.
        /// </summary>
        private LanguageSource mLanguageSource;

        /// <summary>
        /// Created in the constructor whatever the licence state, so it is never null afterwards;
        /// used for completion, quick-info lookups and the object-member fallback.
        /// </summary>
        public MemberDeclarations mMemberDeclarations;
        /// <summary>
        /// Handed as is to the authoring scope for method tips; this class never assigns it.
        /// </summary>
        public InnoMethods mInnoMethods;
        /// <summary>
        /// Loaded only when the module is enabled, so it stays null otherwise.
        /// </summary>
        public Dictionary<string, string[]> mXmlDoc;
        /// <summary>
        /// Set by CreateDropDownHelper and null while the drop-down bar property is off; quick info
        /// and FindAllReferences check for null before using it.
        /// </summary>
        public NavigationBars mNavigationBars;
        /// <summary>
        /// Zero-based line used as a boundary: breakpoints before it count as code, and reference
        /// search and local-scope checks start from it.
        /// </summary>
        public int CodeSectionLine;
        public int LinesCount;

        /// <summary>
        /// Result of the last quick-info request; reset to null at the start of each one and left
        /// null when nothing matched.
        /// </summary>
        public InnoSetupTokenInfo mLastQuickInfo;

        /// <summary>
        /// Set once snippets are loaded, so OnParseComplete loads them at most once per instance.
        /// </summary>
        private bool mIsParseCompleted;
        /// <summary>
        /// Cached licensing result that decides whether declarations are loaded, which palette is
        /// used, and whether snippets and F1 help run.
        /// </summary>
        private bool mModuleEnabled;
        /// <summary>
        /// Read once in the constructor; a later change to the setting is not seen by this
        /// instance.
        /// </summary>
        private bool mMatchBraces;
        /// <summary>
        /// Also read once; it only chooses between the dark and light palettes when the module is
        /// enabled.
        /// </summary>
        private bool mDarkTheme;
        /// <summary>
        /// Created on the first F1 request and kept for later ones.
        /// </summary>
        private ChmHelpLibrary mChmHelpLibrary;
        #endregion Fields

        public InnoSetupLanguageService()
        {
            System.Diagnostics.Trace.WriteLine(string.Format(System.Globalization.CultureInfo.CurrentCulture, "[InnoSetupProject] Entering constructor for: {0}", this.ToString()));
            // The licensing call runs once per instance; its result decides everything below and
            // later behaviour.
            mModuleEnabled = AppProtectorInterface.IsModuleLicensed("Visual & Installer", LicenseProduct.enVisualAndInstaller, LicenseSubProduct.enVisualInstallerInnoSetup, "1.0.5.4", "<LICENSE_KEY>");
            mMatchBraces = VisualInstaller.Settings.SettingsManager.Instance.LoadBool(VisualInstaller.Settings.SettingsPath.InnoSetup, VisualInstaller.Settings.SettingsValues.MatchBraces);
            
            // Declarations are created before the enabled check so later code can call into them
            // even when the module is not licensed.
            mMemberDeclarations = new MemberDeclarations(this);

            mDarkTheme = VisualInstaller.Settings.SettingsManager.Instance.LoadBool(VisualInstaller.Settings.SettingsPath.General, VisualInstaller.Settings.SettingsValues.DarkTheme);

            if (IsModuleEnabled())
            {
                mMemberDeclarations.LoadDefaultDeclarations();
                mMemberDeclarations.LoadSectionsDeclarations();
                // The XML documentation is loaded before UpdatePascalDeclarations, which takes it
                // as input; reversing these two lines would pass a null dictionary.
                mXmlDoc = MemberDeclarations.LoadXMLdoc();
                mMemberDeclarations.UpdatePascalDeclarations(mXmlDoc);
                mMemberDeclarations.LoadTObjects();

                // Dark palette: most items get explicit foreground colours in addition to the
                // COLORINDEX fallbacks.
                if (mDarkTheme == true)
                {
                    mColorableItems = new ColorableItem[]
                    {
                        new LanguageColorableItem(Name + " - Keyword", Name + " - Keyword", COLORINDEX.CI_BLUE, COLORINDEX.CI_USERTEXT_BK, Color.FromArgb(LanguageColorableItem.clrInnoKeyword_Dark), Color.Empty, FONTFLAGS.FF_DEFAULT),
                        new LanguageColorableItem(Name + " - Comment", Name + " - Comment", COLORINDEX.CI_DARKGREEN, COLORINDEX.CI_USERTEXT_BK, Color.FromArgb(LanguageColorableItem.clrInnoComment_Dark), Color.Empty, FONTFLAGS.FF_DEFAULT),
                        new LanguageColorableItem(Name + " - Identifier", Name + " - Identifier", COLORINDEX.CI_SYSPLAINTEXT_FG, COLORINDEX.CI_USERTEXT_BK, Color.FromArgb(LanguageColorableItem.clrDkWhite), Color.Empty, FONTFLAGS.FF_DEFAULT),
                        new LanguageColorableItem(Name + " - String", Name + " - String", COLORINDEX.CI_MAROON, COLORINDEX.CI_USERTEXT_BK, Color.FromArgb(LanguageColorableItem.clrInnoString_Dark), Color.Empty, FONTFLAGS.FF_DEFAULT),
                        new LanguageColorableItem(Name + " - Number", Name + " - Number", COLORINDEX.CI_LIGHTGRAY, COLORINDEX.CI_USERTEXT_BK),
                        new LanguageColorableItem(Name + " - Parameter", Name + " - Parameter", COLORINDEX.CI_BLUE, COLORINDEX.CI_USERTEXT_BK, Color.FromArgb(LanguageColorableItem.clrInnoParam_Dark), Color.Empty, FONTFLAGS.FF_DEFAULT),
                        new LanguageColorableItem(Name + " - Constant", Name + " - Constant", COLORINDEX.CI_MAROON, COLORINDEX.CI_USERTEXT_BK, Color.FromArgb(LanguageColorableItem.clrLtMaroon), Color.Empty, FONTFLAGS.FF_DEFAULT),
                        new LanguageColorableItem(Name + " - Preprocessor", Name + " - Preprocessor", COLORINDEX.CI_RED, COLORINDEX.CI_USERTEXT_BK, Color.FromArgb(LanguageColorableItem.clrInnoPreproc_Dark), Color.Empty, FONTFLAGS.FF_DEFAULT),
                        new LanguageColorableItem(Name + " - Pascal", Name + " - Pascal", COLORINDEX.CI_BLUE, COLORINDEX.CI_USERTEXT_BK, Color.FromArgb(LanguageColorableItem.clrLtPurple), Color.Empty, FONTFLAGS.FF_DEFAULT),
                        new LanguageColorableItem(Name + " - Section", Name + " - Section", COLORINDEX.CI_DARKGRAY, COLORINDEX.CI_USERTEXT_BK, FONTFLAGS.FF_BOLD),
                        new LanguageColorableItem(Name + " - Flag", Name + " - Flag", COLORINDEX.CI_BLACK, COLORINDEX.CI_USERTEXT_BK, Color.FromArgb(LanguageColorableItem.clrOrange), Color.Empty, FONTFLAGS.FF_DEFAULT)
                    };
                }
                else
                {
                    // Light palette: same 11 items in the same order, with some items left on
                    // their COLORINDEX colours only.
                    mColorableItems = new ColorableItem[]
                    {
                        new LanguageColorableItem(Name + " - Keyword", Name + " - Keyword", COLORINDEX.CI_BLUE, COLORINDEX.CI_USERTEXT_BK, Color.FromArgb(LanguageColorableItem.clrInnoKeyword_Light), Color.Empty, FONTFLAGS.FF_DEFAULT),
                        new LanguageColorableItem(Name + " - Comment", Name + " - Comment", COLORINDEX.CI_DARKGREEN, COLORINDEX.CI_USERTEXT_BK, Color.FromArgb(LanguageColorableItem.clrInnoComment_Light), Color.Empty, FONTFLAGS.FF_DEFAULT),
                        new LanguageColorableItem(Name + " - Identifier", Name + " - Identifier", COLORINDEX.CI_SYSPLAINTEXT_FG, COLORINDEX.CI_USERTEXT_BK),
                        new LanguageColorableItem(Name + " - String", Name + " - String", COLORINDEX.CI_MAROON, COLORINDEX.CI_USERTEXT_BK, Color.FromArgb(LanguageColorableItem.clrInnoString_Light), Color.Empty, FONTFLAGS.FF_DEFAULT),
                        new LanguageColorableItem(Name + " - Number", Name + " - Number", COLORINDEX.CI_DARKBLUE, COLORINDEX.CI_USERTEXT_BK),
                        new LanguageColorableItem(Name + " - Parameter", Name + " - Parameter", COLORINDEX.CI_BLUE, COLORINDEX.CI_USERTEXT_BK, Color.FromArgb(LanguageColorableItem.clrInnoParam_Light), Color.Empty, FONTFLAGS.FF_DEFAULT),
                        new LanguageColorableItem(Name + " - Constant", Name + " - Constant", COLORINDEX.CI_MAROON, COLORINDEX.CI_USERTEXT_BK),
                        new LanguageColorableItem(Name + " - Preprocessor", Name + " - Preprocessor", COLORINDEX.CI_RED, COLORINDEX.CI_USERTEXT_BK, Color.FromArgb(LanguageColorableItem.clrInnoPreproc_Light), Color.Empty, FONTFLAGS.FF_DEFAULT),
                        new LanguageColorableItem(Name + " - Pascal", Name + " - Pascal", COLORINDEX.CI_BLUE, COLORINDEX.CI_USERTEXT_BK),
                        new LanguageColorableItem(Name + " - Section", Name + " - Section", COLORINDEX.CI_BLACK, COLORINDEX.CI_USERTEXT_BK, FONTFLAGS.FF_BOLD),
                        new LanguageColorableItem(Name + " - Flag", Name + " - Flag", COLORINDEX.CI_BLACK, COLORINDEX.CI_USERTEXT_BK, Color.FromArgb(LanguageColorableItem.clrOrange), Color.Empty, FONTFLAGS.FF_DEFAULT)
                    };
                }
            }
            else
            {
                // Unlicensed palette: every item shares one colour, so all tokens look alike while
                // keeping the 11-entry layout GetColorableItem expects.
                mColorableItems = new ColorableItem[]
                {
                    new LanguageColorableItem(Name + " - Keyword", Name + " - Keyword", COLORINDEX.CI_DARKGREEN, COLORINDEX.CI_USERTEXT_BK),
                    new LanguageColorableItem(Name + " - Comment", Name + " - Comment", COLORINDEX.CI_DARKGREEN, COLORINDEX.CI_USERTEXT_BK),
                    new LanguageColorableItem(Name + " - Identifier", Name + " - Identifier", COLORINDEX.CI_DARKGREEN, COLORINDEX.CI_USERTEXT_BK),
                    new LanguageColorableItem(Name + " - String", Name + " - String", COLORINDEX.CI_DARKGREEN, COLORINDEX.CI_USERTEXT_BK),
                    new LanguageColorableItem(Name + " - Number", Name + " - Number", COLORINDEX.CI_DARKGREEN, COLORINDEX.CI_USERTEXT_BK),
                    new LanguageColorableItem(Name + " - Parameter", Name + " - Parameter", COLORINDEX.CI_DARKGREEN, COLORINDEX.CI_USERTEXT_BK),
                    new LanguageColorableItem(Name + " - Constant", Name + " - Constant", COLORINDEX.CI_DARKGREEN, COLORINDEX.CI_USERTEXT_BK),
                    new LanguageColorableItem(Name + " - Preprocessor", Name + " - Preprocessor", COLORINDEX.CI_DARKGREEN, COLORINDEX.CI_USERTEXT_BK),
                    new LanguageColorableItem(Name + " - Pascal", Name + " - Pascal", COLORINDEX.CI_DARKGREEN, COLORINDEX.CI_USERTEXT_BK),
                    new LanguageColorableItem(Name + " - Section", Name + " - Section", COLORINDEX.CI_DARKGREEN, COLORINDEX.CI_USERTEXT_BK, FONTFLAGS.FF_BOLD),
                    new LanguageColorableItem(Name + " - Flag", Name + " - Flag", COLORINDEX.CI_DARKGREEN, COLORINDEX.CI_USERTEXT_BK)
                };
            }
        }

        public bool IsModuleEnabled()
        {
            return mModuleEnabled;
        }

        /// <summary>
        /// The count is 11 in every constructor branch.
        /// </summary>
        public override int GetItemCount(out int count)
        {
            count = mColorableItems.Length;

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Colour indices from the editor are 1-based, so index 1 maps to mColorableItems[0]
        /// (Keyword) and index 11 to the Flag entry; values below 1 throw.
        /// </summary>
        public override int GetColorableItem(int index, out IVsColorableItem item)
        {
            if (index < 1)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            item = mColorableItems[index - 1];

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Preferences are keyed by this class's GUID and Name and initialised once; later calls
        /// return the same object.
        /// </summary>
        public override LanguagePreferences GetLanguagePreferences()
        {
            if (mPreferences == null)
            {
                mPreferences = new LanguagePreferences(this.Site, typeof(InnoSetupLanguageService).GUID, this.Name);
                mPreferences.Init();
            }

            return mPreferences;
        }

        /// <summary>
        /// The scanner is chosen by the buffer's file path, so the factory decides per file which
        /// scanner to use.
        /// </summary>
        public override IScanner GetScanner(IVsTextLines buffer)
        {
            string fileName = FilePathUtilities.GetFilePath(buffer);
            return ScannerFactory.GetScanner(fileName);
        }

        /// <summary>
        /// The setting is read on every call; with it on, a LanguageSource is made and kept in
        /// mLanguageSource, otherwise a plain Source is returned and the field is left as it was.
        /// </summary>
        public override Microsoft.VisualStudio.Package.Source CreateSource(IVsTextLines buffer)
        {
            if (SettingsManager.Instance.LoadBool(SettingsPath.InnoSetup, SettingsValues.ShowParameterInfo) == true)
            {
                mLanguageSource = new LanguageSource(this, buffer, GetColorizer(buffer));

                return mLanguageSource;
            }

            return new Microsoft.VisualStudio.Package.Source(this, buffer, GetColorizer(buffer));
        }

        /// <summary>
        /// A new authoring scope is built per request and filled according to the reason; reasons
        /// not handled below get it back empty.
        /// </summary>
        public override Microsoft.VisualStudio.Package.AuthoringScope ParseSource(Microsoft.VisualStudio.Package.ParseRequest parseRequest)
        {
            InnoSetupAuthoringScope authoringScope = new InnoSetupAuthoringScope(this);

            switch (parseRequest.Reason)
            {
                case ParseReason.CompleteWord:
                    // The shared declarations object is passed by reference, so completion always
                    // sees the instance loaded in the constructor.
                    authoringScope.SetDeclaration(ref mMemberDeclarations);
                    break;

                case ParseReason.MethodTip:
                    authoringScope.SetMethods(mInnoMethods);
                    break;

                case ParseReason.QuickInfo:
                    mLastQuickInfo = null;  // Reset last quick info member object, and search below if any member found with given text at mouse tool tip position

                    IVsTextLines buffer = null;
                    // The whole text of the request line is read so the helper can find the token
                    // under the column.
                    parseRequest.View.GetBuffer(out buffer);
                    
                    string lineText = String.Empty;
                    int strLen = 0;
                    buffer.GetLengthOfLine(parseRequest.Line, out strLen);
                    buffer.GetLineText(parseRequest.Line, 0, parseRequest.Line, strLen, out lineText);
                    
                    InnoSetupTokenInfo tokenInfo = InnoSetupLanguageFormatHelper.GetTokenFromLine(lineText, parseRequest.Col);
                    // The helper only sees one line of text, so the token span's start and end
                    // lines are set here to the request line.
                    tokenInfo.TextSpan.iStartLine = tokenInfo.TextSpan.iEndLine = parseRequest.Line;

                    // Only these token kinds are looked up in the built-in declarations; other
                    // kinds go straight to the navigation-bar search.
                    if (tokenInfo.LanguageToken == LanguageToken.KEYWORD
                        || tokenInfo.LanguageToken == LanguageToken.PROCEDURE
                        || tokenInfo.LanguageToken == LanguageToken.CONSTANT
                            || tokenInfo.LanguageToken == LanguageToken.FLAG
                                || tokenInfo.LanguageToken == LanguageToken.FUNCTION
                                    || tokenInfo.LanguageToken == LanguageToken.PARAMETER
                                        || tokenInfo.LanguageToken == LanguageToken.IDENTIFIER)
                    {
                        string word = tokenInfo.Name;

                        if (mMemberDeclarations != null && mMemberDeclarations.GetCount() > 0)
                        {
                            // Linear search with exact, case-sensitive name comparison; the first
                            // match wins, and a later navigation-bar match below can still replace
                            // it.
                            for (int i = 0; i < mMemberDeclarations.GetCount(); ++i)
                            {
                                if (word == mMemberDeclarations.GetName(i))
                                {
                                    mLastQuickInfo = tokenInfo;
                                    mLastQuickInfo.MemberDeclaration = mMemberDeclarations.GetMember(i);
                                    break;
                                }
                            }
                        }
                    }

                    // member holds the variable being examined; memberLocal remembers a local
                    // variable declared outside the request's scope, used only if no better match
                    // ends the loop.
                    InnoSetupDropDownMember currentDropDownItem = null;
                    MemberDeclaration member = null;
                    MemberDeclaration memberLocal = null;

                    TextSpan localScopeTextSpan;
                    // Tells whether the request line lies in a local scope at or after
                    // CodeSectionLine and, if so, gives that scope's span, which the VAR branch
                    // uses to prefer variables declared in the same scope.
                    bool isLocalScope = InnoSetupLanguageFormatHelper.IsLineInsideOfLocalScope(buffer, CodeSectionLine, parseRequest.Line, out localScopeTextSpan);

                    // This runs on every quick-info request over the members of the navigation
                    // bars; with the bars turned off there are none, as in Goto.
                    for (int i = 0; mNavigationBars != null && i < mNavigationBars.mDropDownMembers.Count; ++i)
                    {
                        currentDropDownItem = mNavigationBars.mDropDownMembers[i] as InnoSetupDropDownMember;
                        String word = tokenInfo.Name;

                        // Functions and procedures listed as identifiers or event functions are
                        // matched by their short name.
                        if ((currentDropDownItem.ImportanceToken == LanguageToken.FUNCTION || currentDropDownItem.ImportanceToken == LanguageToken.PROCEDURE)
                            && (currentDropDownItem.Token == LanguageToken.IDENTIFIER || currentDropDownItem.Token == LanguageToken.EVENT_FUNCTION))
                        {
                            if (word == currentDropDownItem.ShortName)
                            {
                                // The comment is read from the line just above the declaration
                                // (start line minus one).
                                string comment = InnoSetupLanguageFormatHelper.GetCommentForFunction(ref buffer, currentDropDownItem.Span.iStartLine - 1, false);
                                string label = String.Empty;

                                mLastQuickInfo = tokenInfo;

                                // Some user's code may not have any comments
                                if (string.IsNullOrEmpty(comment) == true)
                                {
                                    label = string.Format("{0}\n\n{1} ({2})\n\n{3}: {4}", currentDropDownItem.Label, currentDropDownItem.ShortName, currentDropDownItem.ImportanceToken.ToString(), parseRequest.FileName, currentDropDownItem.Span.iStartLine + 1);
                                }
                                else
                                {
                                    label = string.Format("{0}\n» {1}\n\n{2} ({3})\n\n{4}: {5}", currentDropDownItem.Label, comment, currentDropDownItem.ShortName, currentDropDownItem.ImportanceToken.ToString(), parseRequest.FileName, currentDropDownItem.Span.iStartLine + 1);
                                }

                                // The quick info for a script function is tied to the Code
                                // section.
                                mLastQuickInfo.MemberDeclaration = new MemberDeclaration(currentDropDownItem.Label, 0, "", label, currentDropDownItem.ImportanceToken, DisplayTokenInSection.Code);
                                break;
                            }
                        }
                        else if (currentDropDownItem.ImportanceToken == LanguageToken.DEFINE)
                        {
                            // A define named MyAppName is matched both as "{#MyAppName}" and as
                            // the bare name.
                            String defineConst = "{#" + currentDropDownItem.Label + "}";

                            // Search for a symbol or const especified, example: {#MyAppName} or MyAppName
                            if (word.Contains(defineConst) || word == currentDropDownItem.Label)
                            {
                                // Two comment sources: the line above the define (first call) and
                                // a comment on the define's own line (second call).
                                string comment = InnoSetupLanguageFormatHelper.GetCommentForFunction(ref buffer, currentDropDownItem.Span.iStartLine - 1, true);
                                string symbolComment = InnoSetupLanguageFormatHelper.GetCommentForVariable(ref buffer, currentDropDownItem.Span.iStartLine, true);
                                mLastQuickInfo = tokenInfo;

                                string sectionDelimitedBy = String.Empty;
                                // The helper also returns how the define is delimited, which is
                                // put in front of the name when the meaning is appended below.
                                string symbolOrMacroMeaning = InnoSetupLanguageFormatHelper.GetDefineOrMacroSymbolMeaning(ref buffer, currentDropDownItem.Label, currentDropDownItem.Span.iStartLine, out sectionDelimitedBy);
                                string label = String.Empty;

                                // Some user's code may not have any comments
                                if (string.IsNullOrEmpty(comment) && string.IsNullOrEmpty(symbolComment))
                                {
                                    label = string.Format("{0}\n\n{1} ({2})\n\n{3}: {4}", defineConst, currentDropDownItem.Label, currentDropDownItem.ImportanceToken.ToString(), parseRequest.FileName, currentDropDownItem.Span.iStartLine + 1);
                                }
                                else if (string.IsNullOrEmpty(comment))
                                {
                                    label = string.Format("{0}\n» {1}\n\n{2} ({3})\n\n{4}: {5}", defineConst, symbolComment, currentDropDownItem.Label, currentDropDownItem.ImportanceToken.ToString(), parseRequest.FileName, currentDropDownItem.Span.iStartLine + 1);
                                }
                                else if (string.IsNullOrEmpty(symbolComment))
                                {
                                    label = string.Format("{0}\n» {1}\n\n{2} ({3})\n\n{4}: {5}", defineConst, comment, currentDropDownItem.Label, currentDropDownItem.ImportanceToken.ToString(), parseRequest.FileName, currentDropDownItem.Span.iStartLine + 1);
                                }
                                else
                                {
                                    label = string.Format("{0}\n» {1}\n» {2}\n\n{3} ({4})\n\n{5}: {6}", defineConst, symbolComment, comment, currentDropDownItem.Label, currentDropDownItem.ImportanceToken.ToString(), parseRequest.FileName, currentDropDownItem.Span.iStartLine + 1);
                                }

                                // The define's meaning is appended only when the helper found one.
                                if (string.IsNullOrEmpty(symbolOrMacroMeaning) == false)
                                {
                                    label += string.Format("\n\n{0} {1} {2}", sectionDelimitedBy, currentDropDownItem.Label, symbolOrMacroMeaning);
                                }

                                // Defines are shown in all sections, unlike functions and
                                // variables, which are tied to Code.
                                mLastQuickInfo.MemberDeclaration = new MemberDeclaration(defineConst, 0, "", label, currentDropDownItem.ImportanceToken, DisplayTokenInSection.AllSections);
                                break;
                            }
                        }
                        else if (currentDropDownItem.ImportanceToken == LanguageToken.VAR)
                        {
                            if (word == currentDropDownItem.ShortName)
                            {
                                // Same two comment sources as for defines: the line above the
                                // variable and a comment on its own line.
                                string comment = InnoSetupLanguageFormatHelper.GetCommentForFunction(ref buffer, currentDropDownItem.Span.iStartLine - 1, false);
                                string symbolComment = InnoSetupLanguageFormatHelper.GetCommentForVariable(ref buffer, currentDropDownItem.Span.iStartLine, false);
                                string label = string.Empty;

                                // Some user's code may not have any comments
                                if (string.IsNullOrEmpty(symbolComment) && string.IsNullOrEmpty(comment))
                                {
                                    // Data is shown after the colon, so a variable i with Data
                                    // "Integer" reads "i: Integer" on the first line.
                                    label = string.Format("{0}: {1}\n\n{2} ({3})\n\n{4}: {5}", currentDropDownItem.ShortName, currentDropDownItem.Data, currentDropDownItem.ShortName, currentDropDownItem.ImportanceToken.ToString(), parseRequest.FileName, currentDropDownItem.Span.iStartLine + 1);
                                }
                                else if (string.IsNullOrEmpty(comment))
                                {
                                    label = string.Format("{0}: {1}\n» {2}\n\n{3} ({4})\n\n{5}: {6}", currentDropDownItem.ShortName, currentDropDownItem.Data, symbolComment, currentDropDownItem.ShortName, currentDropDownItem.ImportanceToken.ToString(), parseRequest.FileName, currentDropDownItem.Span.iStartLine + 1);
                                }
                                else if (string.IsNullOrEmpty(symbolComment))
                                {
                                    label = string.Format("{0}: {1}\n» {2}\n\n{3} ({4})\n\n{5}: {6}", currentDropDownItem.ShortName, currentDropDownItem.Data, comment, currentDropDownItem.ShortName, currentDropDownItem.ImportanceToken.ToString(), parseRequest.FileName, currentDropDownItem.Span.iStartLine + 1);
                                }
                                else
                                {
                                    label = string.Format("{0}: {1}\n» {2}\n» {3}\n\n{4} ({5})\n\n{6}: {7}", currentDropDownItem.ShortName, currentDropDownItem.Data, symbolComment, comment, currentDropDownItem.ShortName, currentDropDownItem.ImportanceToken.ToString(), parseRequest.FileName, currentDropDownItem.Span.iStartLine + 1);
                                }

                                // The member is built before the scope check so it can either be
                                // used now or kept in memberLocal.
                                member = new MemberDeclaration(currentDropDownItem.ShortName, 0, "", label, currentDropDownItem.ImportanceToken, DisplayTokenInSection.Code);

                                mLastQuickInfo = tokenInfo;

                                // A global variable with the matching name ends the search at once
                                // and discards any remembered local one.
                                if (currentDropDownItem.Scope == ScriptScope.GlobalScope)
                                {
                                    mLastQuickInfo.MemberDeclaration = member;
                                    memberLocal = null;
                                    break;
                                }
                                else if (currentDropDownItem.Scope == ScriptScope.LocalScope)
                                {
                                    if (isLocalScope == true)
                                    {
                                        // A local variable declared inside the request's own scope
                                        // span is the best match and ends the search.
                                        if (currentDropDownItem.Span.iStartLine >= localScopeTextSpan.iStartLine && currentDropDownItem.Span.iEndLine <= localScopeTextSpan.iEndLine)
                                        {
                                            mLastQuickInfo.MemberDeclaration = member;
                                            memberLocal = null;

                                            break;
                                        }
                                        else
                                        {
                                            // A same-named local variable from another scope is
                                            // remembered and the search goes on; a later match of
                                            // the same kind overwrites it, so the last one seen is
                                            // kept.
                                            memberLocal = member;
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        // When the request line is not in any local scope, the
                                        // first matching local variable is used.
                                        mLastQuickInfo.MemberDeclaration = member;
                                        memberLocal = null;
                                        break;
                                    }
                                }
                                else
                                {
                                    // Variables with any other scope value are used as soon as
                                    // their name matches.
                                    mLastQuickInfo.MemberDeclaration = member;
                                    memberLocal = null;
                                    break;
                                }
                            }
                        }
                        else if (word == currentDropDownItem.Label)
                        {
                            mLastQuickInfo = tokenInfo;

                            string label = string.Format("{0} ({1})\n\n{2}: {3}", currentDropDownItem.Label, currentDropDownItem.ImportanceToken.ToString(), parseRequest.FileName, currentDropDownItem.Span.iStartLine + 1);
                            mLastQuickInfo.MemberDeclaration = new MemberDeclaration(currentDropDownItem.Label, 0, "", label, currentDropDownItem.ImportanceToken, DisplayTokenInSection.Code);
                            break;
                        }
                    }

                    // Reached when the loop ended without a better match after remembering an
                    // out-of-scope local variable; that last remembered variable becomes the
                    // answer.
                    if (memberLocal != null)
                    {
                        mLastQuickInfo.MemberDeclaration = memberLocal;
                    }
                    
                    // Fallback for object member access, tried only when nothing above matched and
                    // the token is not the end-of-file marker.
                    if (tokenInfo.Name.Compare_IC("<EOF>") == false && mLastQuickInfo == null)
                    {
                        // Rebuilds the text up to and including the token: for the line "
                        // MyForm.Show;" with token "Show", the part before it trims to "MyForm."
                        // and the result is "MyForm.Show".
                        string guessTObjectMemberAccess = lineText.Substring(0, lineText.IndexOf(tokenInfo.Name)).Trim();
                        guessTObjectMemberAccess += tokenInfo.Name;

                        TObject tObject;
                        InnoSetupDropDownMember declItem = null;

                        for (int i = 0; i < mMemberDeclarations.mStaticVariables.Count; ++i)
                        {
                            declItem = mMemberDeclarations.mStaticVariables[i] as InnoSetupDropDownMember;

                            if (declItem.ImportanceToken == LanguageToken.VAR && guessTObjectMemberAccess == declItem.Label)
                            {
                                // The variable's Data is used as the object type name to look up.
                                tObject = mMemberDeclarations.GetTObjectByName(declItem.Data);

                                if (tObject != null)
                                {
                                    // The loop body breaks after its first pass, so only the first
                                    // member of the object supplies the name of the quick-info
                                    // entry.
                                    foreach (KeyValuePair<string, KeyValuePair<string, TObjectMemberType>> tObjectMember in tObject.Members)
                                    {
                                        mLastQuickInfo = tokenInfo;
                                        string label = string.Format("{0}: {1}\n\n{2} ({3})\n\n{4}: {5}", guessTObjectMemberAccess, declItem.Data, guessTObjectMemberAccess, LanguageToken.VAR.ToString(), parseRequest.FileName, declItem.Span.iStartLine + 1);

                                        mLastQuickInfo.MemberDeclaration = new MemberDeclaration(tObjectMember.Key, 0, label, label, LanguageToken.TOBJECT, DisplayTokenInSection.Code);
                                        break;
                                    }

                                    // The search stops at the first matching variable whose object
                                    // type is known.
                                    break;
                                }
                            }
                        }
                    }
                    break;

                case ParseReason.HighlightBraces:
                case ParseReason.MemberSelectAndHighlightBraces:
                case ParseReason.MatchBraces:
                    // Matching runs only if the sink supports brace matching and the user setting
                    // is on.
                    if (parseRequest.Sink.BraceMatching && mMatchBraces == true)
                    {
                        IVsTextLines buff = null;
                        parseRequest.View.GetBuffer(out buff);

                        // The three strings are aligned by position: braces[i] pairs with
                        // matchingBraces[i] and direction[i] tells which way to scan, so '(' at
                        // index 1 scans forward for ')' and ']' at index 3 scans backward for '['.
                        const string braces = "{([])}";
                        const string matchingBraces = "})][({";
                        const string direction = "+++---";

                        char matchingBrace = (char)0;
                        char c = (char)0;
                        // The scan goes backward unless the brace before the caret is an opening
                        // one, which sets this to 1.
                        int adjustPos = -1;
                        int index;

                        // Converts the request line and column into a position in the request
                        // text.
                        buff.GetPositionOfLineIndex(parseRequest.Line, parseRequest.Col, out index);

                        // Adjust position for location before the current char
                        // Note: We really ought to get the line here and make sure
                        // index doesn't go before the beginning of the line, but we
                        // just assume that people don't put braces in column 1.
                        if (index > 0)
                        {
                            index--;
                            // The character checked is the one just before the caret.
                            c = parseRequest.Text[index];

                            int found = braces.IndexOf(c);
                            if (found != -1)
                            {
                                matchingBrace = matchingBraces[found];
                                if (direction[found] == '+')
                                    adjustPos = 1;
                            }
                        }

                        // If we have a brace that needs to be matched..
                        if (matchingBrace != (char)0)
                        {
                            // Start at the current position
                            TextSpan start = new TextSpan();
                            TextSpan end = new TextSpan();
                            // count becomes 2 only when the partner brace is found, which is the
                            // condition for reporting a pair.
                            int count = 1;

                            start.iStartLine = parseRequest.Line;
                            // The start span covers the single character just before the caret.
                            start.iStartIndex = parseRequest.Col - 1;
                            start.iEndLine = parseRequest.Line;
                            start.iEndIndex = parseRequest.Col;

                            // Tracks nested braces of the same kind: in "((a))" with the caret
                            // after the first '(', the scan sees '(' (depth 1), ')' (back to 0),
                            // then matches the final ')'.
                            int negCount = 0;
                            // The two conditions keep index inside the text whichever way the scan
                            // moves.
                            while (((adjustPos == -1) && (index > 0)) ||
                                   ((adjustPos == 1) && (index + 1 < parseRequest.Text.Length)))
                            {
                                index += adjustPos;
                                char b = parseRequest.Text[index];

                                if (b == matchingBrace)
                                {
                                    if (negCount == 0)
                                    {
                                        int line, col;
                                        // The found position is turned back into line and column
                                        // for the end span.
                                        buff.GetLineIndexOfPosition(index, out line, out col);
                                        end = new TextSpan();
                                        end.iStartLine = line;
                                        end.iStartIndex = col;
                                        end.iEndLine = line;
                                        end.iEndIndex = col + 1;
                                        count++;
                                        break;
                                    }
                                    else
                                    {
                                        negCount--;
                                    }
                                }
                                else if (b == c)
                                {
                                    negCount++;
                                }
                            }

                            if (count == 2)
                            {
                                // A pair is only reported after the break above, so negCount is 0
                                // here.
                                parseRequest.Sink.MatchPair(start, end, negCount);
                            }
                        }
                    }
                    break;

                case ParseReason.MemberSelect:
                    break;
            }

            return authoringScope;
        }

        /// <summary>
        /// Snippets are loaded on the first Check parse while the module is enabled; the flag is
        /// set only when they load, so an unlicensed instance keeps skipping this step.
        /// </summary>
        public override void OnParseComplete(Microsoft.VisualStudio.Package.ParseRequest request)
        {
            if (mIsParseCompleted == false)
            {
                if (request.Reason == ParseReason.Check)
                {
                    if (IsModuleEnabled() == true)
                    {
                        mMemberDeclarations.LoadSnippets(base.GetLanguageServiceGuid());
                        mIsParseCompleted = true;
                    }
                }
            }

            // The base handling runs after every parse, whether or not snippets were loaded.
            base.OnParseComplete(request);
        }

        /// <summary>
        /// Bars are built only when the drop-down bar property is on; each call replaces
        /// mNavigationBars, so quick info and reference search use the bars from the latest call.
        /// </summary>
        public override TypeAndMemberDropdownBars CreateDropDownHelper(IVsTextView textView)
        {
            if (InnoSetupLanguageFormatHelper.GetDropDownBarProperty() == true)
            {
                mNavigationBars = new NavigationBars(this, ref textView);
                return mNavigationBars;
            }

            return null;
        }

        public override string GetFormatFilterList()
        {
            return "";
        }

        /// <summary>
        /// This name also prefixes every colour item, giving entries such as "&lt;Name&gt; -
        /// Keyword".
        /// </summary>
        public override string Name
        {
            get
            {
                return GuidList.nameInnoSetupLanguage;
            }
        }

        /// <summary>
        /// The embedded bitmap is added as a strip, which the image list cuts into icons of its own
        /// image width and appends after the base images.
        /// </summary>
        public override ImageList GetImageList()
        {
            ImageList imageList = base.GetImageList();

            Assembly thisAssembly = typeof(InnoSetupLanguageService).Assembly;
            Stream imageStream = thisAssembly.GetManifestResourceStream("veldaTra.InnoSetupProject.Resources.IntelliSenseIcons.bmp");
            imageList.Images.AddStrip(new Bitmap(imageStream));

            return imageList;
        }

        /// <summary>
        /// F1 takes the text of the first selection span, on its start line from start index to end
        /// index, and looks it up in the help library.
        /// </summary>
        public override void UpdateLanguageContext(LanguageContextHint hint, IVsTextLines buffer, TextSpan[] ptsSelection, IVsUserContext context)
        {
            if (hint == LanguageContextHint.LCH_F1_HELP)
            {
                if (IsModuleEnabled() == true)
                {
                    string word = null;
                    buffer.GetLineText(ptsSelection[0].iStartLine, ptsSelection[0].iStartIndex, ptsSelection[0].iStartLine, ptsSelection[0].iEndIndex, out word);

                    if (mChmHelpLibrary == null)
                    {
                        // The help library is created on first use from the path the project task
                        // reports.
                        mChmHelpLibrary = new ChmHelpLibrary(InnoSetupLanguageFormatHelper.GetInnoSetupPathFromProjectTask(), true);
                    }

                    mChmHelpLibrary.ShowHelpForKeyword(word.Trim());
                }
            }
        }

        /// <summary>
        /// The scanner of the navigation bars, or one of its own when the bars are turned off.
        /// </summary>
        public Scanner GetLoadedScanner()
        {
            return mNavigationBars != null ? mNavigationBars.GetScanner() : ScannerFactory.GetDefaultScanner().GetScanner();
        }

        /// <summary>
        /// Returns 0 for a line that can hold a breakpoint and 1 for a blank or non-code line,
        /// reporting a zero-width span at the given position.
        /// </summary>
        public override int ValidateBreakpointLocation(IVsTextBuffer buffer, int line, int col, TextSpan[] pCodeSpan)
        {
            const int NORMALCODE = 0;
            const int BLANKLINE_OR_COMMENTOUT = 1;

            int retValue = BLANKLINE_OR_COMMENTOUT;

            if (pCodeSpan != null)
            {
                pCodeSpan[0].iStartLine = line;
                pCodeSpan[0].iStartIndex = col;
                pCodeSpan[0].iEndLine = line;
                pCodeSpan[0].iEndIndex = col;
            }

            // A null buffer or one that is not IVsTextLines leaves the result at 1.
            if (buffer != null)
            {
                IVsTextLines lines = buffer as IVsTextLines;

                if (lines != null)
                {
                    string lineText = string.Empty;
                    int lenOfLine = 0;

                    // Retrieve the current line contents
                    lines.GetLengthOfLine(line, out lenOfLine);
                    lines.GetLineText(line, 0, line, lenOfLine, out lineText);

                    // Return BLANKLINE_OR_COMMENTOUT for empty lines
                    if (String.IsNullOrEmpty(lineText) == true)
                    {
                        return retValue;
                    }

                    // Every non-empty line before CodeSectionLine is accepted; after it, only
                    // lines inside a local scope are.
                    if (line < CodeSectionLine)
                    {
                        retValue = NORMALCODE;
                    }
                    else
                    {
                        TextSpan ts;
                        bool isLocalScope = InnoSetupLanguageFormatHelper.IsLineInsideOfLocalScope(lines, CodeSectionLine, line, out ts);

                        if (isLocalScope == true)
                        {
                            retValue = NORMALCODE;
                        }
                    }
                }
            }

            return retValue;
        }

        /// <summary>
        /// Resolves the symbol under the caret, or the given search term, to a navigation-bar
        /// member and collects its references within a line range that depends on the member kind.
        /// </summary>
        public void FindAllReferences(string searchTerm, ref List<RefactoringResult> refResults, ref RefactoringOptions refOptions)
        {
            // Without navigation bars no member is known to search for, as in Goto.
            if (base.LastActiveTextView == null || mNavigationBars == null)
            {
                return;
            }

            int line = 0;
            int index = 0;
            int strLen = 0;
            string textLine = null;

            IVsTextLines buffer = null;
            
            base.LastActiveTextView.GetBuffer(out buffer);

            FileInfo fileName;

            try
            {
                // Only files whose path contains ".iss" set the file and tab size and go on; a
                // failure to read the path is ignored and the search continues with the options
                // unchanged.
                fileName = new FileInfo(FilePathUtilities.GetFilePath(buffer));

                if (fileName != null)
                {
                    if (fileName.FullName.Contains_IC(".iss") == true)
                    {
                        refOptions.File = fileName.FullName;
                        refOptions.TabSize = this.GetLanguagePreferences().TabSize;
                    }
                    else
                    {
                        return;
                    }
                }
            }
            catch (Exception)
            {

            }

            if (string.IsNullOrEmpty(searchTerm) == true)
            {
                if (base.LastActiveTextView.GetCaretPos(out line, out index) == VSConstants.S_OK)
                {
                    buffer.GetLengthOfLine(line, out strLen);
                    buffer.GetLineText(line, 0, line, strLen, out textLine);
                }
                else
                {
                    return;
                }
            }
            else
            {
                textLine = searchTerm;
                index = 1;
            }

            InnoSetupDropDownMember member = mNavigationBars.GetMemberFromLineAndPosition(ref buffer, textLine, line, index);

            if (member != null)
            {
                // Procedures and functions are searched by short name, every other member by its
                // full label.
                if (member.ImportanceToken == LanguageToken.PROCEDURE || member.ImportanceToken == LanguageToken.FUNCTION)
                {
                    refOptions.Search = member.ShortName;
                }
                else
                {
                    refOptions.Search = member.Label;
                }
                
                refOptions.Detail = member.ImportanceToken.ToString();

                int startLn = CodeSectionLine;
                int lnCount = 0;
                buffer.GetLineCount(out lnCount);

                if (member.ImportanceToken == LanguageToken.DEFINE)
                {
                    startLn = 0;
                }

                if (member.ImportanceToken == LanguageToken.VAR)
                {
                    TextSpan ts = new TextSpan();

                    // A variable declared in a local scope narrows the range to that scope's start
                    // and end lines, and lnCount then holds the end line rather than the line
                    // count.
                    if (InnoSetupLanguageFormatHelper.IsLineInsideOfLocalScope(buffer, CodeSectionLine, member.Span.iStartLine, out ts) == true)
                    {
                        startLn = ts.iStartLine;
                        lnCount = ts.iEndLine;

                        buffer.GetLengthOfLine(ts.iStartLine, out strLen);
                        buffer.GetLineText(ts.iStartLine, 0, ts.iStartLine, strLen, out textLine);

                        InnoSetupDropDownMember[] scopeItems = null;
                        // The scope's first line is scanned on its own to name the enclosing
                        // procedure or function for the results.
                        InnoSetupDropDownMember m = mNavigationBars.ScanSingleLineAndGetMember(buffer, textLine, ts.iStartLine, ref scopeItems);

                        if (m != null)
                        {
                            if (m.ImportanceToken == LanguageToken.PROCEDURE || m.ImportanceToken == LanguageToken.FUNCTION)
                            {
                                refOptions.Scope = m.ShortName;
                            }
                            else
                            {
                                refOptions.Scope = "<Unknown scope>";
                            }
                        }
                        else
                        {
                            refOptions.Scope = "<Unknown scope>";
                        }
                    }
                    else
                    {
                        // Variables outside any local scope and all other member kinds are
                        // reported under "[Code]".
                        refOptions.Scope = "[Code]";
                    }
                }
                else
                {
                    refOptions.Scope = "[Code]";
                }

                mNavigationBars.FindAllReferences(buffer, member, startLn, lnCount, ref refResults);
            }
        }

        /// <summary>
        /// Replaces the member's text span in the active view's buffer with the new name; any
        /// exception is caught and ignored, so the caller gets no signal.
        /// </summary>
        public void RenameReference(string renameTerm, DropDownMember member)
        {
            try
            {
                // A term in the define form is cut down: "{#MyAppName}" has length 12 with "{#" at
                // 0, so Substring(2, 9) gives "MyAppName".
                int symbolPos = renameTerm.IndexOf("{#");

                if (symbolPos > -1)
                {
                    // A term given in the define form "{#...}" is reduced to the text between
                    // "{#" and the closing brace before it is written.
                    renameTerm = renameTerm.Substring(symbolPos + 2, renameTerm.Length - symbolPos - 3);
                }

                IVsTextLines buffer = null;
                base.LastActiveTextView.GetBuffer(out buffer);

                object editPnt;
                // The edit point starts at the member's first character.
                buffer.CreateEditPoint(member.Span.iStartLine, member.Span.iStartIndex, out editPnt);
                EditPoint ep = (EditPoint)editPnt;

                // The end point is one past iEndIndex, so the deleted range includes the character
                // at iEndIndex.
                buffer.CreateTextPoint(member.Span.iStartLine, member.Span.iEndIndex + 1, out editPnt);
                TextPoint tp = (TextPoint)editPnt;

                ep.Delete(tp);
                ep.Insert(renameTerm);
            }
            catch(Exception)
            {

            }
        }

        /// <summary>
        /// Selects the member's span in the active document and activates it; the +1 offsets
        /// convert zero-based spans to one-based positions.
        /// </summary>
        public void GoToReference(DropDownMember member)
        {
            DTE ide = GetService(typeof(SDTE)) as DTE;
            TextSelection ts = ide.ActiveDocument.Selection as TextSelection;

            if (ts != null && member != null)
            {
                ts.MoveToLineAndOffset(member.Span.iStartLine + 1, member.Span.iStartIndex + 1);
                // The end offset adds 2, one for one-based columns and one to include the
                // character at iEndIndex, matching the range RenameReference deletes.
                ts.MoveToLineAndOffset(member.Span.iEndLine + 1, member.Span.iEndIndex + 2, true);
                ide.ActiveDocument.Activate();
            }
        }
    }
}
