/*
 * Provides the NSIS script language service for the Visual Studio editor: colour items, scanners,
 * completion lists, parameter tips, hover tooltips, brace matching, F1 help, drop-down navigation
 * bars, and reference search, rename and goto. ParseSource is the hub. It builds a fresh
 * NSISAuthoringScope for each request and loads plugin and include declarations on the first
 * completion request. It stores hover results in mLastQuickInfo for the scope's GetDataTipText to
 * consume, and passes cached parameter tips between requests through mNsisMethods. Symbols defined
 * in the script come from the navigation bars, which exist only when the drop-down bar setting is
 * on, so the features that use them check mNavigationBars for null. A licensing result taken once
 * in the constructor decides whether declarations, snippets and F1 help are loaded and which
 * colour palette is used.
 */
namespace veldaTra.NSISLanguage
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using System.Drawing;
    using System.Reflection;
    using System.Globalization;
    using System.Diagnostics;

    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.Shell.Interop;
    using Microsoft.VisualStudio.TextManager.Interop;
    using Microsoft.VisualStudio.Package;
    using VSLangProj;
    using EnvDTE80;
    using EnvDTE;
    using VisualInstaller.Settings;
    using calleFen.Refactoring;
    using veldaTra.Common;
    using veldaTra.Helpers;
    using veldaTra.NSISProject;

    using veldaTra.NSISLanguage.Lexer;
    

    /// <summary>
    /// The Guid attribute gives the class its COM identity, and GetLanguagePreferences keys the
    /// stored preferences on typeof(NSISLanguageService).GUID, which is this same value.
    /// </summary>
    [Guid(GuidList.guidNSISLanguageService)]
    public class NSISLanguageService : LanguageService
    {
        #region Class variables

        /// <summary>
        /// Ten colour entries built once by the constructor. GetColorableItem serves them by a
        /// 1-based index, so entry 0 answers index 1 (Keyword) and entry 9 answers index 10
        /// (Label).
        /// </summary>
        ColorableItem[] mColorableItems;
        /// <summary>
        /// Created lazily on the first GetLanguagePreferences call and reused afterwards.
        /// </summary>
        LanguagePreferences mPreferences;
        /// <summary>
        /// Set only when CreateSource runs with parameter info turned on, and each such call
        /// replaces the previous source.
        /// </summary>
        LanguageSource mLanguageSource;
        /// <summary>
        /// Declarations from the language definition, plugins, include scripts and snippets. The
        /// constructor creates it even when the module is disabled, so it is not null, but it is
        /// filled only when the module is enabled.
        /// </summary>
        MemberDeclarations mMemberDeclarations;
        /// <summary>
        /// Parameter tips built by the scope's GetMethods and kept here, so the next MethodTip
        /// request can hand them to a new scope without rebuilding them.
        /// </summary>
        public NsisMethods mNsisMethods;
        /// <summary>
        /// The navigation bars of the view that most recently asked for them. It stays null while
        /// the drop-down bar setting is off, and every reader checks for that.
        /// </summary>
        NavigationBars mNavigationBars;

        public int LinesCount;
        /// <summary>
        /// Hover result written by the QuickInfo branch of ParseSource.
        /// NSISAuthoringScope.GetDataTipText reads it once and sets it back to null, so a result is
        /// shown for one tooltip only.
        /// </summary>
        NsisTokenInfo mLastQuickInfo;
        /// <summary>
        /// Becomes true once snippets are loaded, so OnParseComplete loads them at most once per
        /// service instance.
        /// </summary>
        bool mIsParseCompleted;
        /// <summary>
        /// Result of the licensing check in the constructor. Nothing in this class changes it
        /// afterwards.
        /// </summary>
        bool mModuleEnabled;
        /// <summary>
        /// Read once in the constructor, so changing the setting later has no effect on this
        /// instance.
        /// </summary>
        bool mMatchBraces;
        /// <summary>
        /// Read once in the constructor and used only to choose the colour palette.
        /// </summary>
        bool mDarkTheme;
        /// <summary>
        /// Created on the first F1 request and reused, so the NSIS directory it was given stays
        /// fixed from then on.
        /// </summary>
        private ChmHelpLibrary mChmHelpLibrary;
        /// <summary>
        /// Cleared after the first completion-type request loads plugins and includes. Those loads
        /// therefore happen once, using the directory of whichever file triggered them.
        /// </summary>
        bool mIsFirstTimeCall = true;

        #endregion


        #region Class properties
        /// <summary>
        /// Gets a value indicating whether project module is licensed (enabled) or not
        /// </summary>
        /// <returns>
        /// True/False is the module licensed or not
        /// </returns>
        public bool IsModuleEnabled()
        {
            return mModuleEnabled;
        }
        #endregion


        #region Class constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="NSISLanguageService"/> class.
        /// </summary>
        public NSISLanguageService()
        {
            // Trace output goes to the attached trace listeners and does not affect behaviour.
            Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "[NSISProject] Entering constructor for: {0}", this.ToString()));

            // The licensing check runs first because its result gates everything below:
            // declaration loading, the palette choice, and later the plugin and include loading,
            // snippet loading and F1 help.
            mModuleEnabled = AppProtector.AppProtectorInterface.IsModuleLicensed("Visual & Installer", AppProtector.LicenseProduct.enVisualAndInstaller, AppProtector.LicenseSubProduct.enVisualInstallerNSIS, "1.0.5.4", "LICENSE_KEY_PLACEHOLDER");
            // Get the matching braces property
            mMatchBraces = SettingsManager.Instance.LoadBool(SettingsPath.Nsis, SettingsValues.MatchBraces);
            // Get the preferences for declarations loading
            mMemberDeclarations = new MemberDeclarations(this);
            // Check if DarkTheme is used
            mDarkTheme = SettingsManager.Instance.LoadBool(SettingsPath.General, SettingsValues.DarkTheme);

            // Name is the overridden property returning a constant, so it is usable here during
            // construction. Every palette yields item names such as "<language name> - Keyword".
            if (IsModuleEnabled())
            {
                // Load project declarations
                mMemberDeclarations.LoadAllDeclarations();

                // Each palette lists the ten kinds in the same order, because GetColorableItem
                // picks an entry only by its position. In the dark palette, seven entries carry an
                // explicit foreground colour with an empty background colour. In the light palette
                // only String and Parameter do. The disabled palette makes every kind dark grey.
                if (mDarkTheme)
                {
                    // Create color settings
                    mColorableItems = new ColorableItem[]
                    {
                        new LanguageColorableItem(
                            Name + " - Keyword",
                            Name + " - Keyword",
                            COLORINDEX.CI_BLUE,
                            COLORINDEX.CI_USERTEXT_BK, 
                            ColorTranslator.FromHtml("#0078d4"),
                            Color.Empty,
                            FONTFLAGS.FF_DEFAULT),

                        new LanguageColorableItem(
                            Name + " - Comment",
                            Name + " - Comment",
                            COLORINDEX.CI_DARKGRAY,
                            COLORINDEX.CI_USERTEXT_BK),

                        new LanguageColorableItem(
                            Name + " - Identifier",
                            Name + " - Identifier",
                            COLORINDEX.CI_SYSPLAINTEXT_FG,
                            COLORINDEX.CI_USERTEXT_BK,
                            ColorTranslator.FromHtml("#e0e2e4"),
                            Color.Empty,
                            FONTFLAGS.FF_DEFAULT),

                        new LanguageColorableItem(
                            Name + " - String",
                            Name + " - String",
                            COLORINDEX.CI_MAROON,
                            COLORINDEX.CI_USERTEXT_BK,
                            ColorTranslator.FromHtml("#00c8c8"),
                            Color.Empty,
                            FONTFLAGS.FF_DEFAULT),

                        new LanguageColorableItem(
                            Name + " - Number",
                            Name + " - Number",
                            COLORINDEX.CI_LIGHTGRAY,
                            COLORINDEX.CI_USERTEXT_BK),

                        new LanguageColorableItem(
                            Name + " - Parameter",
                            Name + " - Parameter",
                            COLORINDEX.CI_PURPLE,
                            COLORINDEX.CI_USERTEXT_BK,
                            ColorTranslator.FromHtml("#ff8040"),
                            Color.Empty,
                            FONTFLAGS.FF_DEFAULT),

                        new LanguageColorableItem(
                            Name + " - Variable",
                            Name + " - Variable",
                            COLORINDEX.CI_MAROON,
                            COLORINDEX.CI_USERTEXT_BK,
                            ColorTranslator.FromHtml("#cc293d"),
                            Color.Empty,
                            FONTFLAGS.FF_DEFAULT),

                        new LanguageColorableItem(
                            Name + " - Preprocessor",
                            Name + " - Preprocessor",
                            COLORINDEX.CI_DARKGREEN,
                            COLORINDEX.CI_USERTEXT_BK,
                            ColorTranslator.FromHtml("#93c763"),
                            Color.Empty,
                            FONTFLAGS.FF_DEFAULT),

                        new LanguageColorableItem(
                            Name + " - Plugin",
                            Name + " - Plugin",
                            COLORINDEX.CI_PURPLE,
                            COLORINDEX.CI_USERTEXT_BK,
                            ColorTranslator.FromHtml("#a082bd"),
                            Color.Empty,
                            FONTFLAGS.FF_DEFAULT),

                        new LanguageColorableItem(
                            Name + " - Label",
                            Name + " - Label",
                            COLORINDEX.CI_BROWN,
                            COLORINDEX.CI_USERTEXT_BK),
                    };
                }
                else
                {
                    // Create color settings
                    mColorableItems = new ColorableItem[]
                    {
                        new LanguageColorableItem(
                            Name + " - Keyword",
                            Name + " - Keyword",
                            COLORINDEX.CI_BLUE,
                            COLORINDEX.CI_USERTEXT_BK),

                        new LanguageColorableItem(
                            Name + " - Comment",
                            Name + " - Comment",
                            COLORINDEX.CI_DARKGRAY,
                            COLORINDEX.CI_USERTEXT_BK),

                        new LanguageColorableItem(
                            Name + " - Identifier",
                            Name + " - Identifier",
                            COLORINDEX.CI_SYSPLAINTEXT_FG,
                            COLORINDEX.CI_USERTEXT_BK),

                        new LanguageColorableItem(
                            Name + " - String",
                            Name + " - String",
                            COLORINDEX.CI_MAROON,
                            COLORINDEX.CI_USERTEXT_BK,
                            ColorTranslator.FromHtml("#4a9595"),
                            Color.Empty,
                            FONTFLAGS.FF_DEFAULT),

                        new LanguageColorableItem(
                            Name + " - Number",
                            Name + " - Number",
                            COLORINDEX.CI_DARKBLUE,
                            COLORINDEX.CI_USERTEXT_BK),

                        new LanguageColorableItem(
                            Name + " - Parameter",
                            Name + " - Parameter",
                            COLORINDEX.CI_PURPLE,
                            COLORINDEX.CI_USERTEXT_BK,
                            ColorTranslator.FromHtml("#ff8040"),
                            Color.Empty,
                            FONTFLAGS.FF_DEFAULT),

                        new LanguageColorableItem(
                            Name + " - Variable",
                            Name + " - Variable",
                            COLORINDEX.CI_MAROON,
                            COLORINDEX.CI_USERTEXT_BK),

                        new LanguageColorableItem(
                            Name + " - Preprocessor",
                            Name + " - Preprocessor",
                            COLORINDEX.CI_DARKGREEN,
                            COLORINDEX.CI_USERTEXT_BK),

                        new LanguageColorableItem(
                            Name + " - Plugin",
                            Name + " - Plugin",
                            COLORINDEX.CI_PURPLE,
                            COLORINDEX.CI_USERTEXT_BK),

                        new LanguageColorableItem(
                            Name + " - Label",
                            Name + " - Label",
                            COLORINDEX.CI_BROWN,
                            COLORINDEX.CI_USERTEXT_BK),
                    };
                }
            }
            else 
            {
                // Create color settings
                mColorableItems = new ColorableItem[]
                {
                    new LanguageColorableItem(
                        Name + " - Keyword",
                        Name + " - Keyword",
                        COLORINDEX.CI_DARKGRAY,
                        COLORINDEX.CI_USERTEXT_BK),

                    new LanguageColorableItem(
                        Name + " - Comment",
                        Name + " - Comment",
                        COLORINDEX.CI_DARKGRAY,
                        COLORINDEX.CI_USERTEXT_BK),

                    new LanguageColorableItem(
                        Name + " - Identifier",
                        Name + " - Identifier",
                        COLORINDEX.CI_DARKGRAY,
                        COLORINDEX.CI_USERTEXT_BK),

                    new LanguageColorableItem(
                        Name + " - String",
                        Name + " - String",
                        COLORINDEX.CI_DARKGRAY,
                        COLORINDEX.CI_USERTEXT_BK),

                    new LanguageColorableItem(
                        Name + " - Number",
                        Name + " - Number",
                        COLORINDEX.CI_DARKGRAY,
                        COLORINDEX.CI_USERTEXT_BK),

                    new LanguageColorableItem(
                        Name + " - Parameter",
                        Name + " - Parameter",
                        COLORINDEX.CI_DARKGRAY,
                        COLORINDEX.CI_USERTEXT_BK),

                    new LanguageColorableItem(
                        Name + " - Variable",
                        Name + " - Variable",
                        COLORINDEX.CI_DARKGRAY,
                        COLORINDEX.CI_USERTEXT_BK),

                    new LanguageColorableItem(
                        Name + " - Preprocessor",
                        Name + " - Preprocessor",
                        COLORINDEX.CI_DARKGRAY,
                        COLORINDEX.CI_USERTEXT_BK),

                    new LanguageColorableItem(
                        Name + " - Plugin",
                        Name + " - Plugin",
                        COLORINDEX.CI_DARKGRAY,
                        COLORINDEX.CI_USERTEXT_BK),

                    new LanguageColorableItem(
                        Name + " - Label",
                        Name + " - Label",
                        COLORINDEX.CI_DARKGRAY,
                        COLORINDEX.CI_USERTEXT_BK),
                };
            }   
        }
        #endregion
        

        #region LanguageService handlers overrides
        /// <summary>
        /// Reports the length of the colour array, which is ten in every palette the constructor
        /// builds.
        /// </summary>
        public override int GetItemCount( out int count)
        {
            count = mColorableItems.Length;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Colour indices start at 1, so index n returns entry n-1: index 1 gives Keyword and index
        /// 10 gives Label. Index 0 or below throws ArgumentOutOfRangeException before the array is
        /// touched.
        /// </summary>
        public override int GetColorableItem(int index,out IVsColorableItem item)
        {
            if (index < 1)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            item = mColorableItems[index-1];

            return VSConstants.S_OK;
        }

        public override LanguagePreferences GetLanguagePreferences()
        {
            if(null == mPreferences)
            {
                // Site must already be set when this first runs. Init loads the stored preference
                // values for this language, identified by the class GUID and Name.
                mPreferences = new LanguagePreferences(this.Site, typeof(NSISLanguageService).GUID, this.Name);
                mPreferences.Init();
            }

            return mPreferences;
        }

        public override IScanner GetScanner( IVsTextLines buffer)
		{
            // ScannerFactory picks the scanner from the buffer's file path, so the path decides
            // the colouring rules used for that buffer.
            string filePath = FilePathUtilities.GetFilePath(buffer);

			return ScannerFactory.GetScanner(filePath);
		}

        public override Source CreateSource(IVsTextLines buffer)
        {
            // The setting is read on every source creation, so switching it affects only sources
            // created afterwards. With the setting on, the new LanguageSource is also kept in
            // mLanguageSource, replacing any earlier one.
            if (SettingsManager.Instance.LoadBool(SettingsPath.Nsis, SettingsValues.ShowParameterInfo))
            {
                mLanguageSource = new LanguageSource(this, buffer, this.GetColorizer(buffer));
                return mLanguageSource;
            }
            else
            {
                // With parameter info off, the plain Source from the package framework is used
                // with the same colorizer.
                return new Source(this, buffer, this.GetColorizer(buffer));
            }
        }

        /// <summary>
		/// Parses the source and returns an AuthoringScope object used for Intellisence
		/// </summary>
        public override AuthoringScope ParseSource(ParseRequest parseRequest)
        {
            // A new scope is created for every parse request. It holds only what the branches
            // below hand it, and it reads everything else straight from this service's fields.
            NSISLanguageService.NSISAuthoringScope NSISAuthScope = new NSISLanguageService.NSISAuthoringScope(this);

            switch (parseRequest.Reason)
            {
                // ********************************************************************
                // Gets information about a Member List. Used for "Complete Word"
                // intellisence, and the same list for "List Members" and member select.
                //********************************************************************
                #region Parse reason CompleteWord
                case ParseReason.DisplayMemberList:
                case ParseReason.MemberSelect:
                case ParseReason.CompleteWord:
                    // Have to initialize declarations
                    if (mIsFirstTimeCall && IsModuleEnabled())
                    {
                        // FileName is the script being edited, so its directory serves as the
                        // project directory for plugins and includes. The NSIS path comes from the
                        // loaded .nsisproj project: "C:\NSIS" gives "C:\NSIS\Include", and an
                        // empty path gives "\Include".
                        FileInfo projectFile = new FileInfo(parseRequest.FileName);
                        // Load plugins from NSIS installation path and project path
                        mMemberDeclarations.LoadPlugins(NSISAuthoringScope.GetNSISPathFromProjectTask(), string.Format("{0}\\", projectFile.DirectoryName));
                        // Load default include scripts from NSIS installation path
                        mMemberDeclarations.LoadIncludeFiles(string.Format("{0}\\Include", NSISAuthoringScope.GetNSISPathFromProjectTask()));
                        // Load project include scripts
                        mMemberDeclarations.LoadIncludeFiles(projectFile.DirectoryName);
                        // The flag is cleared only after all three loads finish, so an exception
                        // in one of them leaves it set and the next request runs the loads again.
                        mIsFirstTimeCall = false;
                    }
                    // Hands the shared service list to the scope by reference, so GetDeclarations
                    // sees everything loaded into it, including snippets loaded later.
                    NSISAuthScope.SetDeclaration(ref mMemberDeclarations);
                    break;
                #endregion

                // *********************************************************************
                // Gets information about function Parameters. Used for "Parameter Info" 
                // intellisence.
                // *********************************************************************
                #region Parse reason MethodTip
                case ParseReason.MethodTip:
                    // Passes the tips cached by an earlier GetMethods call, which is null before
                    // the first one. GetMethods reuses them when the name matches and rebuilds
                    // them otherwise.
                    NSISAuthScope.SetMethods(mNsisMethods);
                    break;
                #endregion
    
                // *********************************************************************
                // Get information about what should appear as ToolTip. Called when
                // the user hover over an identifier
                // *********************************************************************
                #region Parse reason QuickInfo
                case ParseReason.QuickInfo:
                    IVsTextLines buffer = null;
                    // The token lookup works on one line of text, so the whole request line is
                    // read from the view's buffer, from column 0 to the line's length.
                    parseRequest.View.GetBuffer(out buffer);
                    string lineText = string.Empty;
                    int length = 0;
                    buffer.GetLengthOfLine(parseRequest.Line, out length);
                    buffer.GetLineText(parseRequest.Line, 0, parseRequest.Line, length, out lineText);

                    NsisTokenInfo currentToken = NSISLanguageFormatHelper.GetTokenFromLine(lineText, parseRequest.Col);
                    // The helper only knows positions within the line, so the request line number
                    // is written into both ends of the span before the token can be kept as hover
                    // info.
                    currentToken.TextSpan.iStartLine = currentToken.TextSpan.iEndLine = parseRequest.Line;
   
                    // Only these token kinds can get a tooltip. For any other kind, mLastQuickInfo
                    // keeps whatever it held before, which is normally null after GetDataTipText.
                    if (currentToken.LanguageToken == LanguageToken.KEYWORD
                         || currentToken.LanguageToken == LanguageToken.PLUGIN
                         || currentToken.LanguageToken == LanguageToken.CONSTANT
                         || currentToken.LanguageToken == LanguageToken.VAR
                         || currentToken.LanguageToken == LanguageToken.FUNCTION
                         || currentToken.LanguageToken == LanguageToken.SECTION
                         || currentToken.LanguageToken == LanguageToken.PAGE
                         || currentToken.LanguageToken == LanguageToken.PREPROCESSOR
                         || currentToken.LanguageToken == LanguageToken.DIRECTIVE
                         || currentToken.LanguageToken == LanguageToken.VARIABLE
                         || currentToken.LanguageToken == LanguageToken.PARAMETER
                         || currentToken.LanguageToken == LanguageToken.IDENTIFIER
                         || currentToken.LanguageToken == LanguageToken.STRING_LITERAL)
                    {
                        // tokenName starts as the raw name and is stripped below for lookups. The
                        // raw name is still compared against loaded declarations as well.
                        string tokenName = currentToken.Name;
                        // Names of a single character are used unchanged.
                        if (currentToken.Name.Length > 1)
                        {
                            if (currentToken.Name[0] == '$' && currentToken.Name[1] != '{')
                            {
                                // "$Counter" becomes "Counter": the name has 8 characters, so
                                // Substring(1, 7) drops only the leading '$'.
                                tokenName = currentToken.Name.Substring(1, currentToken.Name.Length - 1);
                            }
                            else if (currentToken.Name[0] == '$' && currentToken.Name[1] == '{')
                            {
                                // "${FOO}" becomes "FOO": the name has 6 characters, so
                                // Substring(2, 3) drops the leading "${" and the closing "}".
                                tokenName = currentToken.Name.Substring(2, currentToken.Name.Length - 3);
                            }
                        }

                        // Script members from the navigation bars are also looked up only inside
                        // this check. With no loaded declarations, as when the module is disabled,
                        // no hover text is built, not even for symbols defined in the script.
                        if (mMemberDeclarations != null
                            && mMemberDeclarations.GetCount() > 0)
                        {
                            // Compares both the stripped and the raw name, so an entry named
                            // "Counter" or "$Counter" is found. The first match in list order
                            // wins.
                            for (int i = 0; i < mMemberDeclarations.GetCount(); i++)
                            {
                                if (tokenName == mMemberDeclarations.GetName(i)
                                    || currentToken.Name == mMemberDeclarations.GetName(i))
                                {
                                    // mLastQuickInfo refers to the same token object, so setting
                                    // MemberDeclaration on it fills the token that GetDataTipText
                                    // later reads.
                                    mLastQuickInfo = currentToken;
                                    mLastQuickInfo.MemberDeclaration = mMemberDeclarations.GetMember(i);
                                    break;
                                }
                            }

                            #region Member declaration from DropDownBar members
                            // The navigation-bar members describe symbols defined in the current
                            // script. When one matches, its tooltip overrides any loaded
                            // declaration found above. With the bars turned off there are none, as
                            // in Goto.
                            NSISDropDownMember member = null;
                            // Scans in drop-down order. The first member whose label equals
                            // tokenName ends the loop whatever its kind, and a later match never
                            // replaces it.
                            for (int i = 0; mNavigationBars != null && i < mNavigationBars.mDropDownMembers.Count; i++)
                            {
                                member = mNavigationBars.mDropDownMembers[i] as NSISDropDownMember;

                                // Check if token is variable
                                if (member.ImportanceToken == LanguageToken.VAR)
                                {
                                    // Prefixed label used as the declaration name: label "Counter"
                                    // becomes "$Counter".
                                    string memberLabel = string.Format("${0}", member.Label);
                                    // Variables are matched exactly, as the other kinds are, on
                                    // the token with its '$' stripped ("$Counter" or, inside a
                                    // string, "Counter").
                                    if (tokenName != member.Label)
                                    {
                                        continue;
                                    }

                                    // Get comment for function
                                    string calculatedComment = NSISLanguageFormatHelper.GetCommentForFunction(ref buffer, member.Span.iStartLine - 1);
                                    string definedComment = NSISLanguageFormatHelper.GetCommentForVariable(ref buffer, member.Span.iStartLine);
                                    mLastQuickInfo = currentToken;

                                    string description = string.Empty;
                                    // Four layouts follow, depending on which comments exist. The
                                    // location at the end uses the 1-based line, so a member at
                                    // iStartLine 11 ends with the file name followed by ": 12".
                                    if (string.IsNullOrEmpty(calculatedComment) && string.IsNullOrEmpty(definedComment))
                                    {
                                        // With no comments the tooltip reads "$Counter", a blank
                                        // line, "Counter (VAR)", a blank line, then the file and
                                        // line.
                                        description = string.Format("${0}\n\n{1} ({2})\n\n{3}: {4}", member.Label, member.Label, member.ImportanceToken.ToString(), parseRequest.FileName, member.Span.iStartLine + 1);
                                    }
                                    else if (string.IsNullOrEmpty(calculatedComment))
                                    {
                                        description = string.Format("${0}\n» {1}\n\n{2} ({3})\n\n{4}: {5}", member.Label, definedComment, member.Label, member.ImportanceToken.ToString(), parseRequest.FileName, member.Span.iStartLine + 1);
                                    }
                                    else if (string.IsNullOrEmpty(definedComment))
                                    {
                                        description = string.Format("${0}\n» {1}\n\n{2} ({3})\n\n{4}: {5}", member.Label, calculatedComment, member.Label, member.ImportanceToken.ToString(), parseRequest.FileName, member.Span.iStartLine + 1);
                                    }
                                    else
                                    {
                                        // With both comments, the definition-line comment comes
                                        // first and the comment from the line above second, each
                                        // after "» ".
                                        description = string.Format("${0}\n» {1}\n» {2}\n\n{3} ({4})\n\n{5}: {6}", member.Label, definedComment, calculatedComment, member.Label, member.ImportanceToken.ToString(), parseRequest.FileName, member.Span.iStartLine + 1);
                                    }

                                    mLastQuickInfo.MemberDeclaration = new MemberDeclaration(memberLabel, 0, "", description, member.ImportanceToken);
                                    break;
                                }
                                // Check if token is function
                                else if (member.ImportanceToken == LanguageToken.FUNCTION)
                                {
                                    if (tokenName != member.Label)
                                    {
                                        continue;
                                    }

                                    // Get comment for function
                                    string calculatedComment = NSISLanguageFormatHelper.GetCommentForFunction(ref buffer, member.Span.iStartLine - 1);
                                    string definedComment = NSISLanguageFormatHelper.GetCommentForVariable(ref buffer, member.Span.iStartLine);

                                    mLastQuickInfo = currentToken;

                                    string description = string.Empty;
                                    if (string.IsNullOrEmpty(calculatedComment) && string.IsNullOrEmpty(definedComment))
                                    {
                                        // Function layout with no comments: "Name (FUNCTION)", a
                                        // blank line, then the file and line.
                                        description = string.Format("{0} ({1})\n\n{2}: {3}", member.Label, member.ImportanceToken.ToString(), parseRequest.FileName, member.Span.iStartLine + 1);
                                    }
                                    else if (string.IsNullOrEmpty(calculatedComment))
                                    {
                                        description = string.Format("{0} ({1})\n» {2}\n\n{3}: {4}", member.Label, member.ImportanceToken.ToString(), definedComment, parseRequest.FileName, member.Span.iStartLine + 1);
                                    }
                                    else if (string.IsNullOrEmpty(definedComment))
                                    {
                                        description = string.Format("{0} ({1})\n» {2}\n\n{3}: {4}", member.Label, member.ImportanceToken.ToString(), calculatedComment, parseRequest.FileName, member.Span.iStartLine + 1);
                                    }
                                    else
                                    {
                                        description = string.Format("{0} ({1})\n» {2}\n» {3}\n\n{4}: {5}", member.Label, member.ImportanceToken.ToString(), definedComment, calculatedComment, parseRequest.FileName, member.Span.iStartLine + 1);
                                    }

                                    // Named with the bare label, unlike the variable case, which
                                    // uses the "$" form.
                                    mLastQuickInfo.MemberDeclaration = new MemberDeclaration(member.Label, 0, "", description, member.ImportanceToken);
                                    break;
                                }
                                // Check if token is macro
                                else if (member.ImportanceToken == LanguageToken.MACRO)
                                {
                                    if (tokenName != member.Label)
                                    {
                                        continue;
                                    }

                                    // "{{" and "}}" are escaped braces in the format string, so
                                    // label FOO gives "${FOO}".
                                    string macroLabel = string.Format("${{{0}}}", member.Label);

                                    // Get comment for function
                                    string calculatedComment = NSISLanguageFormatHelper.GetCommentForFunction(ref buffer, member.Span.iStartLine - 1);
                                    string definedComment = NSISLanguageFormatHelper.GetCommentForVariable(ref buffer, member.Span.iStartLine);

                                    mLastQuickInfo = currentToken;

                                    string description = string.Empty;
                                    string columnNameMeaning = string.Empty;
                                    // Looks up what the symbol is defined as, starting from its
                                    // definition line. The helper also fills columnNameMeaning,
                                    // which is printed before the label when a meaning is found.
                                    string definedMeaning = NSISLanguageFormatHelper.GetDefineOrMacroSymbolMeaning(ref buffer, tokenName, member.Span.iStartLine, out columnNameMeaning);
                                    if (string.IsNullOrEmpty(calculatedComment) && string.IsNullOrEmpty(definedComment))
                                    {
                                        // Macro layout with no comments: "${FOO}", a blank line,
                                        // "FOO (MACRO)", a blank line, then the file and line.
                                        description = string.Format("{0}\n\n{1} ({2})\n\n{3}: {4}", macroLabel, member.Label, member.ImportanceToken.ToString(), parseRequest.FileName, member.Span.iStartLine + 1);
                                    }
                                    else if (string.IsNullOrEmpty(calculatedComment))
                                    {
                                        description = string.Format("{0}\n» {1}\n\n{2} ({3})\n\n{4}: {5}", macroLabel, definedComment, member.Label, member.ImportanceToken.ToString(), parseRequest.FileName, member.Span.iStartLine + 1);
                                    }
                                    else if (string.IsNullOrEmpty(definedComment))
                                    {
                                        description = string.Format("{0}\n» {1}\n\n{2} ({3})\n\n{4}: {5}", macroLabel, calculatedComment, member.Label, member.ImportanceToken.ToString(), parseRequest.FileName, member.Span.iStartLine + 1);
                                    }
                                    else
                                    {
                                        description = string.Format("{0}\n» {1}\n» {2}\n\n{3} ({4})\n\n{5}: {6}", macroLabel, definedComment, calculatedComment, member.Label, member.ImportanceToken.ToString(), parseRequest.FileName, member.Span.iStartLine + 1);
                                    }

                                    // Appended only when a meaning was found, as
                                    // "<columnNameMeaning> FOO <meaning>" after a blank line.
                                    if (!string.IsNullOrEmpty(definedMeaning))
                                    {
                                        description += string.Format("\n\n{0} {1} {2}", columnNameMeaning, member.Label, definedMeaning);
                                    }

                                    mLastQuickInfo.MemberDeclaration = new MemberDeclaration(member.Label, 0, "", description, member.ImportanceToken);
                                    break;
                                }
                                // Nothing found, just display the label
                                else
                                {
                                    // Any other kind gets only its name, kind and location, and no
                                    // comment lookups are made.
                                    if (tokenName != member.Label)
                                    {
                                        continue;
                                    }

                                    mLastQuickInfo = currentToken;
                                    string description = string.Format("{0} ({1})\n\n{2}: {3}", member.Label, member.ImportanceToken.ToString(), parseRequest.FileName, member.Span.iStartLine + 1);
                                    mLastQuickInfo.MemberDeclaration = new MemberDeclaration(member.Label, 0, "", description, member.ImportanceToken);
                                    break;
                                }
                            }
                            #endregion
                        }
                    }
                    // Leaves the switch. Brace matching below still runs for this request.
                    break;
                #endregion

                default:
                    break;
            }
                    
            // brace matching, and only add the 'match pair' if these are braces
            if (parseRequest.Sink.BraceMatching && mMatchBraces)
            {
                // Runs after the switch for any parse reason, whenever the sink asks for brace
                // matching and the setting read in the constructor is on.
                IVsTextLines buffer = null;
                parseRequest.View.GetBuffer(out buffer);

                // The character at the line/col that we are looking at right now
                char leftChar = '\0';
                char curChar  = '\0';

                // Position i pairs leftBraceChars[i] with the partner rightBraceChars[i] and the
                // scan direction directionChars[i]. Opening braces scan forward and closing braces
                // scan backward. For example, ']' at position 3 pairs with '[' and scans backward.
                string leftBraceChars  = "{([])}";
                string rightBraceChars = "})][({";
                string directionChars  = "+++---";
                // Stays -1 (backward) unless the brace found is an opening one.
                int direction = -1;

                int startIdx;

                // Converts the caret's line and column to an absolute offset used to index
                // parseRequest.Text. This requires Text to hold the whole buffer so the offsets
                // agree.
                buffer.GetPositionOfLineIndex(parseRequest.Line, parseRequest.Col, out startIdx);
                // At offset 0 there is no character before the caret, so nothing is matched.
                if (startIdx > 0)
                {

                    // Get the character before where we are caret is.
                    startIdx--;
                    // The brace checked is the character just left of the caret, so matching
                    // starts right after a brace is typed or passed.
                    curChar = parseRequest.Text[startIdx];

                    int bracePos;

                    // Check if that character is any one of the brace characters (left brace chars).
                    bracePos = leftBraceChars.IndexOf(curChar);
                    // Despite its name, leftChar holds the partner brace being searched for, while
                    // curChar holds the brace found at the caret.
                    if (bracePos > -1)
                    {
                        // We are on the left brace (but not the whole pair)
                        leftChar = rightBraceChars[bracePos];
                        if (directionChars[bracePos] == '+')
                        {
                            direction = 1;
                        }
                    }
                }

                // If braces were found.
                if (leftChar != '\0')
                {
                    // leftBrace covers the single character just before the caret on the request
                    // line, from column Col-1 to Col.
                    TextSpan leftBrace = new TextSpan();
                    TextSpan rightBrace = new TextSpan();
                    // nCount reaches 2 only when a partner is found, and only then is a pair
                    // reported.
                    int nCount = 1;
                    leftBrace.iStartLine = parseRequest.Line;
                    leftBrace.iStartIndex = parseRequest.Col - 1;
                    leftBrace.iEndLine = parseRequest.Line;
                    leftBrace.iEndIndex = parseRequest.Col;
                    // Counts braces of the same type as curChar that must close before a partner
                    // can match.
                    int hangingBraces = 0;

                    // Start scanning in the direction specified above
                    // until we find an "opposite" brace, ignoring sets of hanging braces [{ }]
                    // stop if we reach start or end of file
                    // (left    <-> start of document. 
                    // right    <-> end of document)
                    // While we are within the textarea
                    while ((direction == -1 && startIdx > 0) || (direction == 1 && startIdx + 1 < parseRequest.Text.Length))
                    {
                        // Backward scans check down to offset 0, and forward scans up to
                        // Text.Length - 1. In "a(b(c)d)" with the caret after the first '(', the
                        // scan counts '(' at offset 3 (depth 1), takes ')' at 5 back to 0, and
                        // matches ')' at 7.
                        startIdx += direction;

                        // Every brace character counts here, including any inside strings or
                        // comments.
                        char peek = parseRequest.Text[startIdx];

                        // If we find the opposite char
                        if (peek == leftChar)
                        {
                            // If we have no hanging braces
                            if (hangingBraces == 0)
                            {
                                // Get the buffer positions for the hanging brace 
                                int ipLine;
                                int ipColumn;

                                // Converts the absolute offset back to a line and column for the
                                // partner's one-character span.
                                buffer.GetLineIndexOfPosition(startIdx, out ipLine, out ipColumn);

                                rightBrace = new TextSpan();
                                rightBrace.iStartLine = ipLine;
                                rightBrace.iStartIndex = ipColumn;
                                rightBrace.iEndLine = ipLine;
                                rightBrace.iEndIndex = ipColumn + 1;
                                ++nCount;

                                break;
                            }
                            // A partner seen while nested braces are still open closes one of them
                            // instead of matching.
                            --hangingBraces;
                        }

                        // Check for hanging braces {[(({  }))]}
                        if (peek == curChar)
                        {
                            // Checked after the partner test. curChar and leftChar always differ,
                            // so one character is never counted both ways.
                            ++hangingBraces;
                        }
                    }


                    if (nCount == 2)
                    {
                        // hangingBraces is always 0 here, since a match is taken only at zero
                        // depth, so the pair is reported with priority 0.
                        parseRequest.Sink.MatchPair(leftBrace, rightBrace, hangingBraces);
                    }
                }
            }

            // Return the NSIS authoring scope object (Contains intellisence methods)
            return NSISAuthScope;
        }
        
        /// <summary>
        /// Called when parsing is complete. Loads the snippets on the first check.
        /// </summary>
		public override void OnParseComplete(ParseRequest req)
		{
            // Snippets load at most once, on the first Check parse while the module is enabled.
            // Other reasons leave the flag false, so a later Check still loads them.
            if (!mIsParseCompleted)
            {
                if (ParseReason.Check == req.Reason && IsModuleEnabled())
                {
                    mMemberDeclarations.LoadSnippets(GetLanguageServiceGuid());
                    mIsParseCompleted = true;
                }
            }

			// The base call runs every time, whether or not snippets were loaded.
			base.OnParseComplete(req);
		}
        #endregion


        #region LanguageService overrides
        /// <summary>
        /// Creates the drop down helper that populates the drop down selection bars.
        /// </summary>
        /// <param name="textView"></param>
        /// <returns>The drop down helper</returns>
        public override TypeAndMemberDropdownBars CreateDropDownHelper(IVsTextView textView)
        {
            // The navigation bars exist only when the drop-down bar setting is on. Quick info,
            // completion lists, Goto, references and GetLoadedScanner read mNavigationBars, and
            // without it go on with what they know otherwise.
            if (NSISLanguageFormatHelper.GetDropDownBarProperty())
            {
                // Each view that asks replaces the field, so the bars of the most recently created
                // view serve later quick info, completion, goto and reference requests.
                mNavigationBars = new NavigationBars(this, ref textView);
                return mNavigationBars;
            }

            // With null, the base class shows no drop-down bars for this view.
            return null;
        }

        public override string GetFormatFilterList() 
        {
            return string.Empty;
        }
        #endregion


        #region Writable LanguageService properties
        /// <summary>
        /// Gets the name of the language
        /// </summary>
		public override string Name
		{
			// A constant, so the constructor can use it to build colour item names, and
			// GetLanguagePreferences passes it as the language name.
			get { return GuidList.nameNSISLanguage; }
		}

        public override ImageList GetImageList()
        {
            // The base list is kept first, and the embedded strip is appended after it, split into
            // images of the list's image size.
            ImageList imageList = base.GetImageList();
            Assembly asm = typeof(NSISLanguageService).Assembly;

            // The resource name must match the embedded bitmap's manifest name. The stream is read
            // by the Bitmap constructor.
            Stream s = asm.GetManifestResourceStream("veldaTra.NSISProject.Resources.IntelliSenseIcons.bmp");
            imageList.Images.AddStrip(new Bitmap(s));

            return imageList;
        }

        /// <summary>
        /// Updates the language context
        /// </summary>
        /// <param name="hint">context hint</param>
        /// <param name="buffer">Buffer Object</param>
        /// <param name="ptsSelection">Selection text</param>
        /// <param name="context">UserContext object</param>
        public override void UpdateLanguageContext(LanguageContextHint hint, IVsTextLines buffer, TextSpan[] ptsSelection, IVsUserContext context)
        {
            // Only F1 help is handled. Other hints do nothing.
            switch (hint)
            {
                case LanguageContextHint.LCH_F1_HELP:

                    if (IsModuleEnabled())
                    {
                        string selectedText = null;
                        // Uses only the first selection span and reads its start line from
                        // iStartIndex to iEndIndex, so for a selection across lines the end column
                        // is applied to the first line.
                        buffer.GetLineText(ptsSelection[0].iStartLine, ptsSelection[0].iStartIndex, ptsSelection[0].iStartLine, ptsSelection[0].iEndIndex, out selectedText);
                        
                        if (mChmHelpLibrary == null)
                        {
                            // The NSIS directory is taken from the loaded project at first use.
                            mChmHelpLibrary = new ChmHelpLibrary(NSISAuthoringScope.GetNSISPathFromProjectTask(), false);
                        }

                        // Surrounding spaces are trimmed before the keyword lookup.
                        mChmHelpLibrary.ShowHelpForKeyword(selectedText.Trim());
                    }
                    break;
            }
        }

        /// <summary>
        /// The scanner of the navigation bars, or one of its own when the bars are turned off.
        /// </summary>
        public Scanner GetLoadedScanner()
        {
            // Falls back to the default scanner from ScannerFactory, so callers get a scanner
            // whether or not navigation bars exist.
            return mNavigationBars != null ? mNavigationBars.GetScanner() : ScannerFactory.GetDefaultScanner().GetScanner();
        }

        public override int ValidateBreakpointLocation(IVsTextBuffer buffer, int line, int col, TextSpan[] pCodeSpan)
        {
            // Returns 0 (S_OK) for every location and leaves pCodeSpan unchanged.
            return 0;
        }

        #endregion


        #region Class helpers
        /// <summary>
        /// Finds all references in current document
        /// </summary>
        /// <param name="searchTerm">String to search for</param>
        /// <param name="refResults">References code list</param>
        /// <param name="refOptions">References options list</param>
        public void FindAllReferences(string searchTerm, ref List<RefactoringResult> refResults, ref RefactoringOptions refOptions)
        {
            // Without navigation bars no member is known to search for, as in Goto.
            if (LastActiveTextView == null || mNavigationBars == null)
            {
                // Returns with refResults untouched.
                return;
            }
            
            int iLine = 0;
            int iCol = 0;
            int lineLenght = 0;
            string lineText = null;

            IVsTextLines buffer = null;
            LastActiveTextView.GetBuffer(out buffer);

            try
            {
                // Only buffers whose path passes the Contains_IC check for ".nsi" or ".nsh" are
                // searched, and the file and editor tab size go into the options. An exception
                // while reading the path is swallowed, and the search goes on without those two
                // options set.
                FileInfo fileInfo = new FileInfo(FilePathUtilities.GetFilePath(buffer));
                if (fileInfo != null
                    && (fileInfo.FullName.Contains_IC(".nsi") || fileInfo.FullName.Contains_IC(".nsh")))
                {
                    refOptions.File = fileInfo.FullName;
                    refOptions.TabSize = GetLanguagePreferences().TabSize;
                }
                else
                {
                    // Other file types end the search with no results.
                    return;
                }
            }
            catch (Exception)
            { }

            // With no search term, the caret's line and column locate the member. With a term, the
            // term itself is used as the line text and column 1 picks the member in it.
            if (string.IsNullOrEmpty(searchTerm))
            {
                // A failed caret lookup ends the search with no results.
                int hr = LastActiveTextView.GetCaretPos(out iLine, out iCol);
                if (hr == VSConstants.S_OK)
                {
                    buffer.GetLengthOfLine(iLine, out lineLenght);
                    buffer.GetLineText(iLine, 0, iLine, lineLenght, out lineText);
                }
                else
                {
                    return;
                }
            }
            else
            {
                lineText = searchTerm;
                iCol = 1;
            }

            // Resolution goes through the navigation bars, so only members they list can be
            // searched for.
            NSISDropDownMember selectedMember = mNavigationBars.GetMemberFromLineAndPosition(lineText, iCol);
            if (selectedMember != null)
            {
                // The member's label, not the text at the caret, becomes the search string, and
                // its kind goes into Detail.
                refOptions.Search = selectedMember.Label;
                refOptions.Detail = selectedMember.ImportanceToken.ToString();

                int iStartLine = 0;
                int iEndLine = 0;

                buffer.GetLineCount(out iEndLine);

                refOptions.Scope = "<Script>";
                // The navigation bars append the matches to refResults.
                mNavigationBars.FindAllReferences(buffer, selectedMember, iStartLine, iEndLine, ref refResults);
            }
        }

        /// <summary>
        /// Rename reference across current document line by line
        /// </summary>
        /// <param name="renameTerm">String to rename all occurrences with</param>
        /// <param name="member">Member whose span is renamed</param>
        public void RenameReference(string renameTerm, DropDownMember member)
        {
            // Any exception, whether from the edit points or the casts, is swallowed, so a failed
            // rename reports nothing.
            try
            {
                // This strips a "${NAME}" form down to NAME: what stands between "${" and the
                // closing "}" at the end, as in "${FOO}", which becomes "FOO".
                int renameDollar = renameTerm.IndexOf("${");
                if (renameDollar > -1)
                {
                    renameTerm = renameTerm.Substring(renameDollar + 2, renameTerm.Length - renameDollar - 3);
                }

                // This strips the '$' of variables and what stands before it, so "$Dir" becomes
                // "Dir".
                renameDollar = renameTerm.IndexOf("$");
                // This also runs on the result of the first step, but a "${NAME}" form has no '$'
                // left by then.
                if (renameDollar > -1)
                {
                    renameTerm = renameTerm.Substring(renameDollar + 1);
                }

                IVsTextLines buffer = null;
                // Edits the last active view's buffer, so the member's span must come from that
                // document.
                LastActiveTextView.GetBuffer(out buffer);

                object o;

                // Both points use the member span's start line, so the text replaced lies on that
                // one line.
                buffer.CreateEditPoint(member.Span.iStartLine, member.Span.iStartIndex, out o);
                EditPoint start = (EditPoint)o;

                // For every token but LABEL the end point is one past iEndIndex. A span from
                // column 10 to 15 therefore loses columns 10 to 15 (six characters), while a LABEL
                // loses columns 10 to 14.
                buffer.CreateTextPoint(member.Span.iStartLine, member.Span.iEndIndex + ((member as NSISDropDownMember).Token == LanguageToken.LABEL ? 0 : 1), out o);
                TextPoint end = (TextPoint)o;

                // Delete removes the text between the edit point and end, and Insert then writes
                // the new name at the same position.
                start.Delete(end);
                start.Insert(renameTerm);
            }
            catch (Exception)
            { }
        }

        public void GoToReference(DropDownMember member)
        {
            // Acts on the active document's selection, so that document must be the one the
            // member's span belongs to.
            DTE dTE = GetService(typeof(SDTE)) as DTE;
            TextSelection textSelection = dTE.ActiveDocument.Selection as TextSelection;

            if (textSelection != null
                && member != null)
            {
                textSelection.MoveToLineAndOffset(member.Span.iStartLine + 1, member.Span.iStartIndex + 1, false);
                textSelection.MoveToLineAndOffset(member.Span.iEndLine + 1, member.Span.iEndIndex + 2, true);
                
                // Activating brings the document's window to the front with the new selection.
                dTE.ActiveDocument.Activate();
            }
        }
        #endregion


        #region NSISAuthoringScope
        /// <summary>
        /// Created for each parse request by ParseSource. It reads the service's private fields
        /// directly, which a nested class may do, and hands built parameter tips back to the
        /// service.
        /// </summary>
        public class NSISAuthoringScope : AuthoringScope
        {
            #region Class variables
            /// <summary>
            /// The service's declaration list, set by SetDeclaration during completion-type
            /// requests.
            /// </summary>
            MemberDeclarations mDeclarationsList;
            NSISLanguageService mNsisLanguageSevice;
            /// <summary>
            /// Tips handed over by a MethodTip request. GetMethods returns them when the name
            /// matches.
            /// </summary>
            NsisMethods mNsisMethods;
            #endregion


            #region Class constructor
            public NSISAuthoringScope(NSISLanguageService NsisLanguageSevice)
            {
                mNsisLanguageSevice = NsisLanguageSevice;
            }
            #endregion


            #region Class methods
            public override string GetDataTipText(int line, int col, out TextSpan span)
            {
                span = new TextSpan();
                string memberDescription = string.Empty;

                // Returns the description of the last hover result along with its span, then
                // clears the result. Without one, it returns an empty string and an empty span.
                if (mNsisLanguageSevice.mLastQuickInfo != null)
                {
                    span.iStartLine = mNsisLanguageSevice.mLastQuickInfo.TextSpan.iStartLine;
                    span.iEndLine = mNsisLanguageSevice.mLastQuickInfo.TextSpan.iEndLine;
                    span.iStartIndex = mNsisLanguageSevice.mLastQuickInfo.TextSpan.iStartIndex;
                    span.iEndIndex = mNsisLanguageSevice.mLastQuickInfo.TextSpan.iEndIndex;

                    // ShortDescription of the declaration that ParseSource attached to the token.
                    memberDescription = mNsisLanguageSevice.mLastQuickInfo.MemberDeclaration.ShortDescription;
                    mNsisLanguageSevice.mLastQuickInfo = null;
                }
                
                return memberDescription;
            }

            public void SetDeclaration(ref MemberDeclarations declarations)
            {
                // Set at most once. Since each request gets a new scope, the list passed first is
                // the one kept.
                if (mDeclarationsList == null && declarations != null)
                {
                    mDeclarationsList = declarations;
                }
            }

            public override Declarations GetDeclarations(IVsTextView textView, int line, int col, TokenInfo info, ParseReason reason)
            {
                // Create new declarations list
                MemberDeclarations memberDeclarations = new MemberDeclarations(mNsisLanguageSevice);
                MemberDeclarations functionMemberDeclarations = new MemberDeclarations(mNsisLanguageSevice);
                MemberDeclarations contextMemberDeclarations = new MemberDeclarations(mNsisLanguageSevice);
                MemberDeclarations macroMemberDeclarations = new MemberDeclarations(mNsisLanguageSevice);

                // Loop DropDownMembers (none with the bars turned off, as in Goto)
                NSISDropDownMember dropDownMember = null;
                // Builds the completion list in groups: script variables, then functions, then
                // macros, each sorted by name, then all loaded declarations in stored order.
                // Members of other kinds in the bars are not added.
                for (int i = 0; mNsisLanguageSevice.mNavigationBars != null && i < mNsisLanguageSevice.mNavigationBars.mDropDownMembers.Count; i++)
                {
                    dropDownMember = mNsisLanguageSevice.mNavigationBars.mDropDownMembers[i] as NSISDropDownMember;
                    
                    // Define generic description on member hover
                    string memberDescription = string.Format(
                        "{0} ({1})\r\n{2}",
                        ((dropDownMember.ImportanceToken == LanguageToken.VAR) ? "$" + dropDownMember.Label : dropDownMember.Label),
                        dropDownMember.ImportanceToken.ToString(),
                        "Accept with: <TAB> or <ENTER>");

                    // Check if member is function, if so change accepting status to function
                    if (dropDownMember.ImportanceToken == LanguageToken.FUNCTION)
                    {
                        // Functions get kind 4, or kind 17 when any custom page reports the
                        // function as one of its page functions. The numbers are passed to
                        // MemberDeclaration as they stand.
                        int memberKind = 4;

                        // An exception while checking the custom pages is swallowed, and the kind
                        // stays 4.
                        try
                        {
                            for (int j = 0; j < mNsisLanguageSevice.mNavigationBars.mCustomPages.Count; j++)
                            {
                                if (mNsisLanguageSevice.mNavigationBars.mCustomPages[j].IsPageFunction(dropDownMember.Label))
                                {
                                    memberKind = 17;
                                    break;
                                }
                            }
                        }
                        catch (Exception)
                        { }
                   
                        // Added to the function group, which is sorted and merged after the
                        // variables.
                        functionMemberDeclarations.AddDeclaration(new MemberDeclaration(dropDownMember.Label, memberKind, memberDescription, "", dropDownMember.ImportanceToken));
                    }

                    if (dropDownMember.ImportanceToken == LanguageToken.MACRO)
                    {
                        // Macros are listed by bare name with kind 9.
                        macroMemberDeclarations.AddDeclaration(new MemberDeclaration(dropDownMember.Label, 9, memberDescription, "", dropDownMember.ImportanceToken));
                    }
                    
                    // Check if member is variable, if so change accepting status
                    if (dropDownMember.ImportanceToken == LanguageToken.VAR)
                    {
                        // Variables are added with their "$" prefix, with kind 16 when the
                        // drop-down shows them in bold and 1 otherwise.
                        contextMemberDeclarations.AddDeclaration(new MemberDeclaration(("$" + dropDownMember.Label), (dropDownMember.FontAttr == DROPDOWNFONTATTR.FONTATTR_BOLD ? 16 : 1), memberDescription, "", dropDownMember.ImportanceToken));
                    }
                }
                // Sort generated declarations by name
                contextMemberDeclarations.SortMembersByName();
                // Add generated declarations into declaration list
                for (int i = 0; i < contextMemberDeclarations.GetCount(); i++)
                {
                    // Variables come first in the merged list.
                    memberDeclarations.AddDeclaration(contextMemberDeclarations.GetMember(i));
                }

                // Sort generated declarations by name
                functionMemberDeclarations.SortMembersByName();
                // Add generated declarations into declaration list
                for (int i = 0; i < functionMemberDeclarations.GetCount(); i++)
                {
                    memberDeclarations.AddDeclaration(functionMemberDeclarations.GetMember(i));
                }

                // Macros follow the functions and are sorted in the same way.
                macroMemberDeclarations.SortMembersByName();
                for (int i = 0; i < macroMemberDeclarations.GetCount(); i++)
                {
                    memberDeclarations.AddDeclaration(macroMemberDeclarations.GetMember(i));
                }
                
                // Loop NSIS plugins from plugin declaration loader list
                for (int j = 0; j < mDeclarationsList.GetCount(); j++)
                {
                    // mDeclarationsList must have been set by SetDeclaration before this runs. Its
                    // entries are added unsorted after all script members.
                    memberDeclarations.AddDeclaration(mDeclarationsList.GetMember(j));
                }

                // Return declarations
				return memberDeclarations;
            }

            /// <summary>
            /// Returns the method tips for the given keyword name
            /// </summary>
            /// <param name="line">Line number from which to take information</param>
            /// <param name="col">Column number from which to start</param>
            /// <param name="name">Name of the method</param>
            /// <returns>Methods - Intellisense method tips</returns>
            public override Methods GetMethods(int line, int col, string name)
			{
                // Reuses the tips from the previous request when their name matches the requested
                // name under Compare_IC.
                if (mNsisMethods != null && mNsisMethods.Name.Compare_IC(name))
                {
                    return mNsisMethods;
                }

                // Create new methods
                NsisMethods methods = new NsisMethods();
                MemberDeclaration decl = null;

                // Loop through NSIS intellisence items
                for (int i = 0; i < mNsisLanguageSevice.mMemberDeclarations.GetCount(); i++)
                {
                    // The first KEYWORD declaration whose name passes Match_IC against the
                    // requested name supplies the description and parameters, and the scan stops
                    // there.
                    decl = mNsisLanguageSevice.mMemberDeclarations.GetMember(i);
                    
                    // Check for command name
                    if (decl.languageToken == LanguageToken.KEYWORD && name.Match_IC(decl.Name))
                    {
                        methods.ProcessIntellisenseItem(name, decl.Description, decl.GetParamsDescription());

                        // Stop method loop
                        break;
                    }
                }

                // If parameter info is not empty, set tips
                if (methods.GetCount() > 0)
                {
                    // Cached on the service so the next MethodTip request can pass the tips back
                    // through SetMethods.
                    mNsisLanguageSevice.mNsisMethods = methods;
                    return methods;
                }

                // Nothing found
                return null;
			}

            /// <summary>
            /// Used to return method from config
            /// </summary>
            /// <param name="nsisMethods">NSIS Method tip</param>
            public void SetMethods(NsisMethods nsisMethods)
            {
                mNsisMethods = nsisMethods;
            }

            /// <summary>
            /// Opens an included file or returns the location of the member under the caret
            /// </summary>
            /// <param name="cmd">Command as description of goto action</param>
            /// <param name="textView">Visual Studio text editor view</param>
            /// <param name="line">Line in the document</param>
            /// <param name="column">Column in the document</param>
            /// <param name="span">Span of text</param>
            /// <returns>Location to open, or null</returns>
			public override string Goto(VSConstants.VSStd97CmdID cmd, IVsTextView textView, int line, int column, out TextSpan span)
			{
				span = new TextSpan();
                string openLocation = null;
                
                // Without navigation bars no member under the caret can be found, so there is
                // nowhere to go.
                if (mNsisLanguageSevice.mNavigationBars == null)
                    return null;

                IVsTextLines buffer = null;
                textView.GetBuffer(out buffer);

                string lineText = string.Empty;
                int length = 0;

                buffer.GetLengthOfLine(line, out length);
                buffer.GetLineText(line, 0, line, length, out lineText);

                // The member is located from the caret line's text and the column.
                NSISDropDownMember listMember = mNsisLanguageSevice.mNavigationBars.GetMemberFromLineAndPosition(lineText, column);
                if (listMember != null)
                {
                    // Preprocessor members hold include paths. In every branch below, the file is
                    // opened directly through DTE and null is returned, so the caller does no
                    // further navigation.
                    if (listMember.ImportanceToken == LanguageToken.PREPROCESSOR)
                    {
                        if (listMember.Label.Contains("${NSISDIR}"))
                        {
                            // The ${NSISDIR} token is replaced by the NSIS directory followed by a
                            // backslash, and the result is opened only if the file exists.
                            string nsisPath = NSISAuthoringScope.GetNSISPathFromProjectTask() + "\\";
                            openLocation = listMember.Label.Replace("${NSISDIR}", nsisPath);
                            if (File.Exists(openLocation))
                            {
                                DTE2 dte2 = Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(DTE)) as DTE2;
                                if (dte2 != null)
                                {
                                    // DTE2 comes from the global service. When it is unavailable,
                                    // the file is not opened and nothing is reported.
                                    dte2.ItemOperations.OpenFile(openLocation, EnvDTE.Constants.vsViewKindPrimary);
                                }

                                // Reset to null even after opening, so the caller is not also
                                // asked to navigate.
                                openLocation = null;
                            }
                            else
                            {
                                // Nothing found
                                openLocation = null;
                            }
                        }
                        else
                        {
                            // A relative include name is tried next to the current script, then in
                            // the NSIS Include folder, then in Include\Win, and the first existing
                            // file is opened. Path.Combine returns the label unchanged when it is
                            // already rooted.
                            FileInfo projectFile = new FileInfo(FilePathUtilities.GetFilePath(buffer));

                            // Generate include path to main project directory with script file name
                            string projectPath = projectFile.DirectoryName;
                            openLocation = Path.Combine(projectPath, listMember.Label);
                            if (File.Exists(openLocation))
                            {
                                DTE2 dte2 = Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(DTE)) as DTE2;
                                if (dte2 != null)
                                {
                                    dte2.ItemOperations.OpenFile(openLocation, EnvDTE.Constants.vsViewKindPrimary);
                                }

                                openLocation = null;
                            }
                            else
                            {
                                // Generate include path to default includes with script file name
                                projectPath = NSISAuthoringScope.GetNSISPathFromProjectTask() + "\\Include";
                                openLocation = Path.Combine(projectPath, listMember.Label);
                                if (File.Exists(openLocation))
                                {
                                    DTE2 dte2 = Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(DTE)) as DTE2;
                                    if (dte2 != null)
                                    {
                                        dte2.ItemOperations.OpenFile(openLocation, EnvDTE.Constants.vsViewKindPrimary);
                                    }

                                    openLocation = null;
                                }
                                else
                                {
                                    // Last resort, try Win include folder
                                    projectPath = NSISAuthoringScope.GetNSISPathFromProjectTask() + "\\Include\\Win";
                                    openLocation = Path.Combine(projectPath, listMember.Label);
                                    if (File.Exists(openLocation))
                                    {
                                        DTE2 dte2 = Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(DTE)) as DTE2;
                                        if (dte2 != null)
                                        {
                                            dte2.ItemOperations.OpenFile(openLocation, EnvDTE.Constants.vsViewKindPrimary);
                                        }

                                        openLocation = null;
                                    }
                                    else
                                    {
                                        // Nothing found
                                        openLocation = null;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Other members are in the current document: the member's span is returned
                        // with the file's absolute URI, and the caller moves there.
                        span = listMember.Span;
                        // UriKind.Absolute requires a rooted file path. AbsoluteUri then gives the
                        // file URI form.
                        Uri highlight = new Uri(FilePathUtilities.GetFilePath(buffer), UriKind.Absolute);
                        openLocation = highlight.AbsoluteUri;
                    }
                }

                return openLocation;
			}

            /// <summary>
            /// Gets the NSIS installation directory from the compile task of the loaded NSIS project
            /// </summary>
            /// <returns>
            /// The NSIS installation directory, or an empty string
            /// </returns>
            public static string GetNSISPathFromProjectTask()
            {
                string nsisPath = string.Empty;
                // Searches MSBuild's global project collection, so a result is found only while a
                // project whose path passes the ".nsisproj" check is loaded.
                foreach (var project in Microsoft.Build.Evaluation.ProjectCollection.GlobalProjectCollection.LoadedProjects)
                {
                    if (project.FullPath.Contains_IC(".nsisproj"))
                    {
                        // Once nsisPath is no longer empty, the next matching project ends the
                        // search. The first project that sets it, either to a value or to null
                        // after a failed lookup, decides the result.
                        if (nsisPath != string.Empty)
                        {
                            break;
                        }

                        // Get NSIS path from project
                        Microsoft.Build.Execution.ProjectTargetInstance compileTarget = null;
                        project.Targets.TryGetValue("Compile", out compileTarget);

                        foreach (var task in compileTarget.Tasks)
                        {
                            // Only the first task of the Compile target is read. When that task
                            // has no PathNSIS parameter, TryGetValue sets nsisPath to null.
                            task.Parameters.TryGetValue("PathNSIS", out nsisPath);
                            break;
                        }
                    }
                }

                FileInfo fileInfo;
                // PathNSIS names a file, and only its directory is returned:
                // "C:\NSIS\makensis.exe" gives "C:\NSIS". File.Exists returns false for null or
                // empty paths, so a missing value yields an empty string.
                if (File.Exists(nsisPath))
                {
                    fileInfo = new FileInfo(nsisPath);
                    return fileInfo.DirectoryName;
                }
                else
                {
                    return string.Empty;
                }
            }
            #endregion
        }
        #endregion
    }
}
