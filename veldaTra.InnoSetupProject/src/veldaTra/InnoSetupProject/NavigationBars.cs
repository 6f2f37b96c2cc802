/*
 * Builds the two navigation dropdowns of the Inno Setup editor and resolves the entry under the
 * caret, by running a shared scanner over buffer lines. The type list keeps sections and type
 * declarations; the member list keeps functions, procedures, variables and defines. The
 * constructor scans the whole buffer into cached lists. OnSynchronizeDropdowns sorts those lists
 * and copies them into the editor's lists on its first call, rescans everything when the buffer's
 * line count differs from the one saved on the language service, and otherwise reparses only the
 * caret line to replace one entry. ScanSingleLineAndGetMember is the per-line parser for the
 * dropdowns and the caret lookups, and ScanLineForReference is a parallel parser for
 * FindAllReferences. All scans share one Scanner and the language service's CodeSectionLine, which
 * a [Code] line updates and which the local-scope tests read.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Package;
using Microsoft.VisualStudio.TextManager.Interop;
using veldaTra.Helpers;
using veldaTra.InnoSetupLanguage;
using veldaTra.InnoSetupLanguage.Lexer;
using calleFen.Refactoring;
using VisualInstaller.Settings;

#endregion

namespace veldaTra.InnoSetupProject
{
    /// <summary>
    /// Keeps the parsed entries between editor calls in three ArrayLists that the scans fill and
    /// OnSynchronizeDropdowns copies. Every item must be an InnoSetupDropDownMember, because
    /// readers cast with as and use the result directly. An unnamed function gets coUnnamedFunction
    /// followed by " (line N)" as its label, with N the zero-based buffer line.
    /// </summary>
    public class NavigationBars : TypeAndMemberDropdownBars
    {
        #region Constants

        // ReSharper disable once InconsistentNaming
        public const string coUnnamedFunction = "<Unnamed function>";

        #endregion Constants

        // ReSharper disable once InconsistentNaming
        private InnoSetupLanguageService mInnoSetupLanguageService;

        // ReSharper disable once InconsistentNaming
        private Scanner mScanner;

        // ReSharper disable once InconsistentNaming
        private bool mWasInitialized = false;

        // ReSharper disable once InconsistentNaming
        public bool mShowParamsInNavBars = false; 

        // ReSharper disable once InconsistentNaming
        public bool mVariableTypeInNavBars = false; 

        // ReSharper disable once InconsistentNaming
        public ArrayList mDropDownTypes;

        /// <summary>
        /// Holds the function, procedure, variable and define entries for the second dropdown, plus
        /// the three built-in form variables added at the start of each full scan. After each copy
        /// in OnSynchronizeDropdowns its order matches the editor's member list, which lets that
        /// method replace an entry at the same index in both.
        /// </summary>
        public ArrayList mDropDownMembers;
        
        /// <summary>
        /// Receives parameter entries only while mShowParamsInNavBars is false; with it true they
        /// go to mDropDownMembers instead. This class clears and fills the list but copies nothing
        /// from it into the editor's lists.
        /// </summary>
        public ArrayList mDropDownParameters;       // optional, for preference option

        #region Construction

        /// <summary>
        /// Takes the buffer behind textView and scans it fully, so the cached lists are filled
        /// before the first OnSynchronizeDropdowns call, which then only sorts and copies them.
        /// textView is passed by ref, but only GetBuffer is called on it.
        /// </summary>
        public NavigationBars(InnoSetupLanguageService innoSetupLanguageService, ref IVsTextView textView)
            : base(innoSetupLanguageService)
        {
            mInnoSetupLanguageService = innoSetupLanguageService;

            mDropDownTypes = new ArrayList();
            mDropDownMembers = new ArrayList();
            mDropDownParameters = new ArrayList();

            // Stays false until the first OnSynchronizeDropdowns call has copied the scanned lists
            // into the editor's lists.
            mWasInitialized = false;

            // Both display flags are read once per instance, so a later settings change reaches
            // only new instances. The parameter flag decides at scan time which list parameters
            // join, and the type flag is copied into each variable entry's ShowTypeInLabel.
            mShowParamsInNavBars =
                SettingsManager.Instance.LoadBool(SettingsPath.InnoSetup, SettingsValues.ParametersInNavigationBars);
            mVariableTypeInNavBars =
                SettingsManager.Instance.LoadBool(SettingsPath.InnoSetup, SettingsValues.VariableTypeInNavBars);

            // This single scanner is reused by every scan method here and is handed out by
            // GetScanner, so each method resets it with SetSource before it reads tokens.
            mScanner = ScannerFactory.GetDefaultScanner().GetScanner();

            IVsTextLines textLines = null;
            textView.GetBuffer(out textLines);

            ScanAllLinesAndFillDropDowns(ref textLines);
        }

        #endregion Construction

        /// <summary>
        /// Passes the choice on to the base class but catches any exception: the message goes to
        /// the trace output and S_OK is returned, so the editor sees a failed jump as a success.
        /// </summary>
        public override int OnItemChosen(int combo, int entry)
        {
            try
            {
                return base.OnItemChosen(combo, entry);
            }
            catch (Exception e)
            {
                Trace.WriteLine("[InnoSetupProject] OnItemChosen(): " + e.Message);
                return VSConstants.S_OK;
            }
        }

        /// <summary>
        /// Rebuilds all three lists from the whole buffer. Lines are parsed in buffer order, and
        /// the order matters: a [Code] section line moves CodeSectionLine, and the local-scope test
        /// for every later line reads the new value.
        /// </summary>
        private void ScanAllLinesAndFillDropDowns(ref IVsTextLines textLines)
        {
            int lineCount = 0;
            string lineText = string.Empty;
            int len = 0;

            textLines.GetLineCount(out lineCount);

            // The clearing and the saving of the line count both come before the module check.
            // With the module disabled, the dropdowns therefore end up empty, and
            // OnSynchronizeDropdowns sees no change until the line count moves.
            mDropDownTypes.Clear();
            mDropDownMembers.Clear();
            mDropDownParameters.Clear();

            // OnSynchronizeDropdowns compares the buffer's current line count with this value to
            // decide whether a full rescan is needed.
            mInnoSetupLanguageService.LinesCount = lineCount;

            // Returning here leaves even the built-in form entries out of the lists.
            if (!mInnoSetupLanguageService.IsModuleEnabled())
                return;

            TextSpan span;
            span = new TextSpan();
            span.iStartIndex = 0;
            // The built-in entries point at columns 0 to 5 of the [Code] line known before this
            // scan starts. A [Code] line found later in the same scan updates CodeSectionLine but
            // not these spans.
            span.iStartLine = span.iEndLine = mInnoSetupLanguageService.CodeSectionLine;
            span.iEndIndex = 5;

            InnoSetupDropDownMember member = null;
            // Adds built-in global variables that the script does not declare. Each is VAR/VAR
            // with bold font, global scope and Data holding its type name, so the sort files them
            // among the declared variables.
            member = new InnoSetupDropDownMember(LanguageToken.VAR, LanguageToken.VAR, "MainForm", span,
                218,
                DROPDOWNFONTATTR.FONTATTR_BOLD);
            member.ShowTypeInLabel = mVariableTypeInNavBars;
            member.Data = "TMainForm";
            member.Scope = ScriptScope.GlobalScope;
            this.mDropDownMembers.Add(member);

            member = new InnoSetupDropDownMember(LanguageToken.VAR, LanguageToken.VAR, "WizardForm", span,
                218,
                DROPDOWNFONTATTR.FONTATTR_BOLD);
            member.ShowTypeInLabel = mVariableTypeInNavBars;
            member.Data = "TWizardForm";
            member.Scope = ScriptScope.GlobalScope;
            this.mDropDownMembers.Add(member);

            member = new InnoSetupDropDownMember(LanguageToken.VAR, LanguageToken.VAR, "UninstallProgressForm", span,
                218,
                DROPDOWNFONTATTR.FONTATTR_BOLD);
            member.ShowTypeInLabel = mVariableTypeInNavBars;
            member.Data = "TUninstallProgressForm";
            member.Scope = ScriptScope.GlobalScope;
            this.mDropDownMembers.Add(member);

            // Each line is scanned on its own with fresh scanner state, so a declaration or header
            // spread over several lines is seen only through the text of each single line.
            for (int i = 0; i < lineCount; i++)
            {
                textLines.GetLengthOfLine(i, out len);
                textLines.GetLineText(i, 0, i, len, out lineText);

                // Declared inside the loop because ScanSingleLineAndGetMember assigns it only when
                // a line has extra names or parameters; null here means there are none.
                InnoSetupDropDownMember[] tmpMembers = null;

                InnoSetupDropDownMember newMember = ScanSingleLineAndGetMember(textLines, lineText, i, ref tmpMembers);
                if (newMember != null)
                {
                    // IsTypeMember picks the dropdown. SortClearAndFillDropDownTypes later keeps
                    // only the SECTION and TYPE entries of the type list.
                    if (newMember.IsTypeMember)
                        this.mDropDownTypes.Add(newMember);
                    else
                        this.mDropDownMembers.Add(newMember);
                }

                // Extra entries are either the second and later names of a multi-name var
                // declaration or the parameters of a function or procedure header.
                if (tmpMembers != null)
                {
                    for (int j = 0; j < tmpMembers.Length; j++)
                    {
                        if (tmpMembers[j].IsTypeMember)
                            this.mDropDownTypes.Add(tmpMembers[j]);
                        else
                        {
                            // Parameters are VAR entries, so when they are shown
                            // SortClearAndFillDropDownMembers files them together with the
                            // variables.
                            if (this.mShowParamsInNavBars)
                                this.mDropDownMembers.Add(tmpMembers[j]);
                            else
                            {
                                // When parameters are hidden, only entries that look like
                                // parameters go to mDropDownParameters. Those are VAR/VAR, local
                                // and italic, exactly as ScanSingleLineAndGetMember builds them. A
                                // local variable declared with plain or bold font still goes to the
                                // members list.
                                if ((tmpMembers[j].Token == LanguageToken.VAR) &&
                                    (tmpMembers[j].ImportanceToken == LanguageToken.VAR) &&
                                    (tmpMembers[j].Scope == ScriptScope.LocalScope) &&
                                    (tmpMembers[j].FontAttr == DROPDOWNFONTATTR.FONTATTR_ITALIC))
                                    this.mDropDownParameters.Add(tmpMembers[j]);
                                else
                                    this.mDropDownMembers.Add(tmpMembers[j]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills refResults with every place in lines startLine to endLine - 1 that
        /// ScanLineForReference reports for the name of searchMember. That scan returns candidates,
        /// and type and define entries come back without any name test, so the ordinal ==
        /// comparison below is the real filter. refResults must not be null, and it is cleared
        /// first, so results never build up across calls.
        /// </summary>
        public void FindAllReferences(IVsTextLines textLines,
            InnoSetupDropDownMember searchMember,
            int startLine, int endLine,
            ref List<RefactoringResult> refResults)
        {
            string line = null;
            int len = 0;

            refResults.Clear();

            // For PROCEDURE, FUNCTION and VAR entries the search text is ShortName. For a function
            // this is the bare name, because its Label holds the header text.
            string searchName = searchMember.Label;
            if ((searchMember.ImportanceToken == LanguageToken.PROCEDURE) ||
                (searchMember.ImportanceToken == LanguageToken.FUNCTION) ||
                (searchMember.ImportanceToken == LanguageToken.VAR))
            {
                searchName = searchMember.ShortName;
            }

            // The preview setting is read once per call, so a change applies from the next search
            // on.
            bool shouldPreview = SettingsManager.Instance.LoadBool(SettingsPath.InnoSetup, SettingsValues.CodePreviewInReferences);
            for (int i = startLine; i < endLine; i++)
            {
                textLines.GetLengthOfLine(i, out len);
                textLines.GetLineText(i, 0, i, len, out line);

                // Empty lines are skipped without scanning.
                if (!string.IsNullOrEmpty(line))
                {
                    // A new list is made for each line, so each line's candidates are checked only
                    // once.
                    List<InnoSetupDropDownMember> tmpMembers = new List<InnoSetupDropDownMember>();

                    ScanLineForReference(textLines, line, i, searchName, ref tmpMembers);

                    for (int j = 0; j < tmpMembers.Count; j++)
                    {
                        // Functions and procedures that are found compare by ShortName, and every
                        // other entry compares by Label. Variables are compared by Label, which
                        // ScanLineForReference sets to the single variable name.
                        string foundName = tmpMembers[j].Label;
                        if (tmpMembers[j].ImportanceToken == LanguageToken.PROCEDURE ||
                            tmpMembers[j].ImportanceToken == LanguageToken.FUNCTION)
                        {
                            foundName = tmpMembers[j].ShortName;
                        }

                        // One line can produce several results, for example a parameter and a
                        // local variable with the same name. Each result takes the current value
                        // of line as its text.
                        if (foundName == searchName)
                        {
                            var result = new RefactoringResult {Line = line, Member = tmpMembers[j]};

                            if (shouldPreview)
                            {
                                var preview = new List<String>(7);
                                // The preview holds up to three lines before and after the hit,
                                // clipped at line 0 and at the line before endLine. That is at
                                // most 7 lines, matching the capacity. A hit on line 1 gives lines
                                // 0..4, shown as "1:" to "5:".
                                for (int k = Math.Max(i - 3, 0), n = Math.Min(i + 3, endLine - 1); k <= n; ++k)
                                {
                                    textLines.GetLengthOfLine(k, out len);
                                    textLines.GetLineText(k, 0, k, len, out line);
                                    preview.Add(String.Format("{0}: {1}", k + 1, line));
                                }

                                result.Preview = preview;
                            }

                            refResults.Add(result);
                            // The preview loop above reuses line for the neighbouring lines. So
                            // when more candidates were found on this line, line is read again;
                            // otherwise a later hit on the same line would record the text of the
                            // last preview line.
                            if (tmpMembers.Count > 1)
                            {
                                textLines.GetLengthOfLine(i, out len);
                                textLines.GetLineText(i, 0, i, len, out line);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tokenizes one line with the shared scanner and appends the entries that may refer to
        /// search, with spans on lineIndex. Identifiers, variables, parameters, function and
        /// procedure names and #undef/#ifdef/#ifndef names are tested with Match_CS before they are
        /// added. Type declarations and #define entries are added without a test and are left for
        /// FindAllReferences to filter. Scanning stops after the first named function or procedure,
        /// so nothing past its parameter list is searched.
        /// </summary>
        private void ScanLineForReference(IVsTextLines textLines,
                                          string line, int lineIndex, string search,
                                          ref List<InnoSetupDropDownMember> foundReferences)
        {
            int state = 0;
            int start = 0;
            int end = 0;

            // Scanner state starts at 0 on every call, so no token state carries over from one
            // line to the next.
            mScanner.SetSource(line, 0);
            LanguageToken lt = (LanguageToken) mScanner.GetNext(ref state, out start, out end);

            bool isFunctionFound = false;
            while (lt != LanguageToken.EOF)
            {
                // importanceToken keeps the token that opened the construct. For functions and
                // defines, lt moves on to the name token, and both tokens are stored in the entry.
                LanguageToken importanceToken = lt;
                switch (lt)
                {
                    // Every matching identifier becomes an entry with the constant icon and plain
                    // font, whatever it names. Its span is the token's own start and end columns.
                    case LanguageToken.IDENTIFIER:
                        {
                            TextSpan span = new TextSpan();
                            DROPDOWNFONTATTR fontAttr = DROPDOWNFONTATTR.FONTATTR_PLAIN;

                            string name = GetIdentifierFromLine(line, start, end);

                            span.iStartLine = lineIndex;
                            span.iEndLine = lineIndex;
                            span.iStartIndex = start;
                            span.iEndIndex = end;

                            if (name.Match_CS(search))
                            {
                                InnoSetupDropDownMember newMember = new InnoSetupDropDownMember(importanceToken, lt, name, span, (int) VariableIconIndex.ImageListConstant, fontAttr);
                                foundReferences.Add(newMember);
                            }
                        }
                        break;
                    // The text of the VAR token is treated as a whole declaration such as "a, b:
                    // Integer": GetVariables splits the names before ':', and
                    // GetVariableTypeFromLine reads the type after it from the full line.
                    // Declarations outside a local scope, as IsLineInsideOfLocalScope reports it,
                    // get bold font, GlobalScope and an image index 15 above the local one.
                    case LanguageToken.VAR:
                        {
                            int imageIndex = (int) StandardIconIndex.ImageListItem;

                            bool isLocalVariable =
                                InnoSetupLanguageFormatHelper.IsLineInsideOfLocalScope(textLines,
                                                                                       mInnoSetupLanguageService.CodeSectionLine,
                                                                                       lineIndex, 
                                                                                       out var codeSectionSpan);

                            DROPDOWNFONTATTR fontAttr = DROPDOWNFONTATTR.FONTATTR_PLAIN;
                            if (!isLocalVariable)
                                fontAttr |= DROPDOWNFONTATTR.FONTATTR_BOLD;

                            string type = GetVariableTypeFromLine(line);
                            string[] items = GetVariables(GetIdentifierFromLine(line, start, end), lineIndex, start, out TextSpan span);

                            // The span starts where the token does: after the indent (a tab is one
                            // character of the line) or after "var ". For a three-letter name
                            // after one tab it is 1..3, inclusive.
                            span.iStartIndex = start;
                            span.iEndIndex = span.iStartIndex + items[0].Length - 1;

                            imageIndex = GetImageIndex(lt);
                            if (!isLocalVariable)
                                imageIndex += 15;

                            // A match on the type text adds an entry named after the first
                            // declared variable, with Data set to the type.
                            if (type.Match_CS(search))
                            {
                                InnoSetupDropDownMember newMember = new InnoSetupDropDownMember(importanceToken, lt, items[0], span, imageIndex, fontAttr);
                                newMember.Data = type;

                                if (!isLocalVariable)
                                    newMember.Scope = ScriptScope.GlobalScope;

                                foundReferences.Add(newMember);
                            }

                            if (items.Length > 0)
                            {
                                for (int i = 0; i < items.Length; ++i)
                                {
                                    // For "a, b, c: Integer" after one tab, a is at 1..1. Then b
                                    // is searched from column 2 and found at 4..4, and c is
                                    // searched from 5 and found at 7..7.
                                    if (i > 0)
                                    {
                                        // Each later name is found in the line after the end of
                                        // the one before it.
                                        span.iStartIndex = line.IndexOf(items[i], span.iEndIndex + 1);
                                        span.iEndIndex = span.iStartIndex + items[i].Length - 1;
                                    }

                                    if (items[i].Match_CS(search))
                                    {
                                        InnoSetupDropDownMember newMember = new InnoSetupDropDownMember(importanceToken, lt, items[i], span, imageIndex, fontAttr);
                                        newMember.Data = type;

                                        if (!isLocalVariable)
                                            newMember.Scope = ScriptScope.GlobalScope;

                                        foundReferences.Add(newMember);
                                    }
                                }
                            }
                        }
                        break;
                    // GetTypesAndConsts cuts the token text at '=', so "TMyRec = record" gives
                    // TMyRec. The entry is added without comparing it with search.
                    case LanguageToken.TYPE:
                        {
                            string name = GetTypesAndConsts(GetIdentifierFromLine(line, start, end), lineIndex, start, out TextSpan span);
                            InnoSetupDropDownMember newMember =
                                    new InnoSetupDropDownMember(importanceToken, lt, name, span, GetImageIndex(lt));
                            foundReferences.Add(newMember);
                        }
                        break;
                    // For a header, the entry's Label is the whole trimmed line and its ShortName
                    // is the bare name, which is what FindAllReferences compares. Procedures get
                    // italic font.
                    case LanguageToken.FUNCTION:
                    case LanguageToken.PROCEDURE:
                        {
                            int iconIndex = (int) StandardIconIndex.ImageListItem;

                            DROPDOWNFONTATTR fontAttr = DROPDOWNFONTATTR.FONTATTR_PLAIN;

                            if (lt == LanguageToken.PROCEDURE)
                                fontAttr |= DROPDOWNFONTATTR.FONTATTR_ITALIC;

                            // The token after the keyword is taken as the name. If it is none of
                            // the four name kinds, no entry is made, the function flag stays
                            // false, and scanning resumes with the token after it.
                            lt = (LanguageToken) mScanner.GetNext(ref state, out start, out end);
                            switch (lt)
                            {
                                case LanguageToken.IDENTIFIER:
                                case LanguageToken.STRING_LITERAL:
                                case LanguageToken.PASCAL:
                                case LanguageToken.EVENT_FUNCTION:
                                    string label = GetIdentifierFromLine(line, start, end);
                                    if (string.IsNullOrEmpty(label))
                                        label = $"{coUnnamedFunction} (line {lineIndex})";

                                    iconIndex = GetImageIndex(importanceToken);
                                    // IsEventFunction is asked of the default scanner from
                                    // ScannerFactory, not of mScanner. Event functions get
                                    // underline and the event icon.
                                    if (ScannerFactory.GetDefaultScanner().IsEventFunction(label))
                                    {
                                        fontAttr |= DROPDOWNFONTATTR.FONTATTR_UNDERLINE;
                                        iconIndex = (int) FunctionIconIndex.ImageListEvent;
                                    }
                                    if (importanceToken == LanguageToken.PROCEDURE ||
                                        importanceToken == LanguageToken.FUNCTION)
                                    {
                                        if (label.Match_CS(search))
                                        {
                                            // Label is the trimmed full line and ShortName is the
                                            // name, and the span covers only the name token.
                                            InnoSetupDropDownMember newMember =
                                                new InnoSetupDropDownMember(importanceToken, lt, line.Trim(),
                                                    GetTextSpanFromLine(lineIndex, start, end), iconIndex, fontAttr);
                                            newMember.ShortName = label;
                                            foundReferences.Add(newMember);
                                        }
                                    }
                                    else
                                    {
                                        if (label.Match_CS(search))
                                        {
                                            InnoSetupDropDownMember newMember =
                                                new InnoSetupDropDownMember(importanceToken, lt, label,
                                                    GetTextSpanFromLine(lineIndex, start, end), iconIndex, fontAttr);
                                            foundReferences.Add(newMember);
                                        }
                                    }

                                    // Reads one token past the name. Parameters are parsed only
                                    // when '(' comes directly next.
                                    lt = (LanguageToken) mScanner.GetNext(ref state, out start, out end);
                                    if (lt == LanguageToken.LEFT_PARENTHESIS)
                                    {
                                        // The parameter text runs from after '(' to the first ')'
                                        // on this line, and with no ')' on the line no parameters
                                        // are parsed. For "function F(A: Integer): Boolean;" '('
                                        // is at 10, ')' is at 21, and the text is "A: Integer".
                                        int right_paren = line.IndexOf(')', start + 1);
                                        if (right_paren != -1)
                                        {
                                            string functionParameters = line.Substring(start + 1, right_paren - start - 1);
                                            if (functionParameters != string.Empty &&
                                                functionParameters != "(" &&
                                                functionParameters != ")")
                                            {
                                                List<KeyValuePair<string, string>> items =
                                                    ProcessFunctionParameters(functionParameters);
                                                if (items.Count > 0)
                                                {
                                                    TextSpan span = new TextSpan();
                                                    span.iStartLine = span.iEndLine = lineIndex;
                                                    span.iStartIndex = start + 1;
                                                    span.iEndIndex = right_paren - 1;
                                                    for (int i = 0; i < items.Count; ++i)
                                                    {
                                                        // Every matching parameter shares one span over the
                                                        // whole text between the parentheses, from start + 1
                                                        // to right_paren - 1. It is entered as VAR/VAR in
                                                        // italic, with Data set to its type.
                                                        if (items[i].Key.Match_CS(search))
                                                        {
                                                            fontAttr = DROPDOWNFONTATTR.FONTATTR_ITALIC;
                                                            InnoSetupDropDownMember newMember = new InnoSetupDropDownMember(LanguageToken.VAR, LanguageToken.VAR, items[i].Key, span, GetImageIndex(LanguageToken.VAR), fontAttr);
                                                            newMember.Data = items[i].Value;
                                                            foundReferences.Add(newMember);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Ends the token loop after this switch.
                                    isFunctionFound = true;
                                    break;
                            }
                        }
                        break;
                    // After #define the next token is the name. If that text contains "public" as
                    // tested by Contains_IC, the token after it is used as the name instead.
                    // Neither form is compared with search here.
                    case LanguageToken.DEFINE:
                        {
                            lt = (LanguageToken) mScanner.GetNext(ref state, out start, out end);
                            switch (lt)
                            {
                                case LanguageToken.IDENTIFIER:
                                case LanguageToken.STRING_LITERAL:
                                case LanguageToken.KEYWORD:
                                    {
                                        string keyName = GetIdentifierFromLine(line, start, end);

                                        if (keyName.Contains_IC("public"))
                                        {
                                            lt = (LanguageToken)mScanner.GetNext(ref state, out start, out end);
                                            switch (lt)
                                            {
                                                case LanguageToken.IDENTIFIER:
                                                case LanguageToken.STRING_LITERAL:
                                                case LanguageToken.KEYWORD:
                                                    {
                                                        InnoSetupDropDownMember newMember = new InnoSetupDropDownMember(importanceToken, lt, GetIdentifierFromLine(line, start, end), GetTextSpanFromLine(lineIndex, start, end), GetImageIndex(importanceToken));
                                                        foundReferences.Add(newMember);
                                                    }
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            // An empty name falls back to the unnamed-function
                                            // label with the zero-based line index.
                                            if (keyName == string.Empty)
                                                keyName = string.Format("{0} (line {1})", coUnnamedFunction, lineIndex);

                                            InnoSetupDropDownMember newMember =
                                                new InnoSetupDropDownMember(importanceToken, lt, keyName, GetTextSpanFromLine(lineIndex, start, end), GetImageIndex(importanceToken));
                                            foundReferences.Add(newMember);
                                        }
                                    }
                                    break;
                            }
                        }
                        break;
                    // Only lines that contain #undef, #ifdef or #ifndef somewhere are handled. The
                    // text after the first space of the trimmed line becomes both line and the
                    // scanner source, so the rest of this loop reads tokens from that name alone.
                    case LanguageToken.PREPROCESSOR:
                        {
                            if (line.Contains_IC("#undef") || line.Contains_IC("#ifdef") || line.Contains_IC("#ifndef"))
                            {
                                string tmp = line.Trim();
                                string fullLine = line;
                                // If the trimmed line has no space, IndexOf gives -1 and keyStart
                                // becomes 0, so the whole trimmed line is taken as the name.
                                int keyStart = tmp.IndexOf(' ') + 1;

                                line = tmp.Substring(keyStart, tmp.Length - keyStart).Trim();

                                mScanner.SetSource(line, 0);
                                lt = (LanguageToken) mScanner.GetNext(ref state, out start, out end);

                                // find offset, so def will be mark precisely
                                keyStart = fullLine.IndexOf(line);

                                TextSpan span = new TextSpan();
                                DROPDOWNFONTATTR fontAttr = DROPDOWNFONTATTR.FONTATTR_PLAIN;

                                span.iStartLine = lineIndex;
                                span.iEndLine = lineIndex;
                                // Token columns come from the shortened source and are shifted by
                                // the name's offset in the full line. For "  #ifdef DEBUG" the
                                // name is at column 9, so a token reported at 0..4 becomes 9..13.
                                span.iStartIndex = start + keyStart;
                                span.iEndIndex = end + keyStart;

                                // The whole remaining name is compared with search, not the token
                                // alone.
                                if (line.Match_CS(search))
                                {
                                    InnoSetupDropDownMember newMember =
                                        new InnoSetupDropDownMember(importanceToken, lt, line, span, (int) VariableIconIndex.ImageListConstant, fontAttr);
                                    foundReferences.Add(newMember);
                                }
                            }
                        }
                        break;
                    case LanguageToken.STRING_LITERAL:
                        break;
                } // switch (lt)

                // Set only after a named function or procedure header.
                if (isFunctionFound)
                    break;

                lt = (LanguageToken) mScanner.GetNext(ref state, out start, out end);
            }
        }

        /// <summary>
        /// Parses one line and returns the entry it declares, or null. Further entries from the
        /// same line, meaning the later names of a var list or the parameters of a header, go into
        /// newFoundMembers, which is left untouched when there are none. The loop keeps scanning
        /// after a match, except after a function name, so when a line yields several declarations
        /// the last one built is returned. A [Code] line also moves the language service's
        /// CodeSectionLine.
        /// </summary>
        public InnoSetupDropDownMember ScanSingleLineAndGetMember(IVsTextLines textLines, string line, int lineIndex, ref InnoSetupDropDownMember[] newFoundMembers)
        {
            InnoSetupDropDownMember member = null;

            int state = 0;
            int start = 0;
            int end = 0;

            // Scanner state starts at 0, as in the reference scan.
            mScanner.SetSource(line, 0);
            LanguageToken lt = (LanguageToken) mScanner.GetNext(ref state, out start, out end);

            bool isFunctionFound = false;
            while (lt != LanguageToken.EOF)
            {
                LanguageToken importanceToken = lt;
                switch (lt)
                {
                    // Unlike the reference scan, the first name always becomes the returned entry.
                    // Global declarations get bold font, GlobalScope and the image index plus 15,
                    // and Data holds the type text after ':'.
                    case LanguageToken.VAR:
                        {
                            int imageIndex = (int) StandardIconIndex.ImageListItem;

                            bool isLocalVariable =
                                InnoSetupLanguageFormatHelper.IsLineInsideOfLocalScope(textLines,
                                    mInnoSetupLanguageService.CodeSectionLine,
                                    lineIndex,
                                    out var codeSectionSpan);

                            DROPDOWNFONTATTR fontAttr = DROPDOWNFONTATTR.FONTATTR_PLAIN;
                            string type = GetVariableTypeFromLine(line);
                            string[] items = GetVariables(GetIdentifierFromLine(line, start, end), lineIndex, start, out TextSpan span);

                            // As in the reference scan, the span starts where the token does, and
                            // the end is inclusive, so "  abc" gives 2..4.
                            span.iStartIndex = start;
                            span.iEndIndex = span.iStartIndex + items[0].Length - 1;

                            imageIndex = GetImageIndex(lt);
                            if (!isLocalVariable)
                            {
                                fontAttr |= DROPDOWNFONTATTR.FONTATTR_BOLD;
                                imageIndex += 15;
                            }

                            member = new InnoSetupDropDownMember(importanceToken, lt, items[0], span, imageIndex, fontAttr);

                            if (!isLocalVariable)
                                member.Scope = ScriptScope.GlobalScope;

                            member.ShowTypeInLabel = this.mVariableTypeInNavBars;
                            member.Data = type;

                            // Each name after the first fills one slot of newFoundMembers with the
                            // same font, icon, type and scope. For "x, y, z: String", x is
                            // returned and y and z fill two slots.
                            if (items.Length > 1)
                            {
                                // do not recreate the variable from line #0, because
                                // it has already been created
                                newFoundMembers = new InnoSetupDropDownMember[items.Length - 1];
                                // varSpan starts as a copy of the first name's span, because
                                // TextSpan is a struct. Each search for a name therefore begins
                                // after the end of the name before it.
                                TextSpan varSpan = span;
                                for (int i = 1; i < items.Length; ++i)
                                {
                                    // Each extra variable is found in the line after the end of
                                    // the one before it.
                                    varSpan.iStartIndex = line.IndexOf(items[i], varSpan.iEndIndex + 1);
                                    varSpan.iStartLine = varSpan.iEndLine = lineIndex;
                                    varSpan.iEndIndex = varSpan.iStartIndex + items[i].Length - 1;
                                    newFoundMembers[i - 1] = new InnoSetupDropDownMember(importanceToken, lt, items[i],
                                        varSpan, imageIndex, fontAttr);
                                    newFoundMembers[i - 1].ShowTypeInLabel = this.mVariableTypeInNavBars;
                                    newFoundMembers[i - 1].Data = type;
                                    if (!isLocalVariable)
                                        newFoundMembers[i - 1].Scope = member.Scope;
                                }
                            }
                        }
                        break;
                    // The span runs from the token's start column to the offset of '=' inside the
                    // token text, not to a line column.
                    case LanguageToken.TYPE:
                        {
                            string fullLabel = GetTypesAndConsts(GetIdentifierFromLine(line, start, end), lineIndex, start, out TextSpan span);

                            // If the token provider reports the text before '=' as a KEYWORD, no
                            // type entry is made.
                            if (mScanner.LanguageTokenProvider.GetTokenFromIdentifier(fullLabel) != LanguageToken.KEYWORD)
                                member = new InnoSetupDropDownMember(importanceToken, lt, fullLabel, span, GetImageIndex(importanceToken));
                        }
                        break;
                    // A header becomes the returned entry. Its span is the name token, its
                    // ShortName is the bare name, and procedures get italic font.
                    case LanguageToken.FUNCTION:
                    case LanguageToken.PROCEDURE:
                        {
                            DROPDOWNFONTATTR fontAttr = DROPDOWNFONTATTR.FONTATTR_PLAIN;

                            int iconIndex = (int) StandardIconIndex.ImageListItem;
                            if (lt == LanguageToken.PROCEDURE)
                                fontAttr |= DROPDOWNFONTATTR.FONTATTR_ITALIC;

                            lt = (LanguageToken) mScanner.GetNext(ref state, out start, out end);
                            switch (lt)
                            {
                                case LanguageToken.IDENTIFIER:
                                case LanguageToken.STRING_LITERAL:
                                case LanguageToken.PASCAL:
                                case LanguageToken.EVENT_FUNCTION:
                                    string label = GetIdentifierFromLine(line, start, end);
                                    if (string.IsNullOrEmpty(label))
                                        label = $"{coUnnamedFunction} (line {lineIndex})";

                                    iconIndex = GetImageIndex(importanceToken);
                                    if (ScannerFactory.GetDefaultScanner().IsEventFunction(label))
                                    {
                                        fontAttr |= DROPDOWNFONTATTR.FONTATTR_UNDERLINE;
                                        iconIndex = (int) FunctionIconIndex.ImageListEvent;
                                    }
                                    // The whole line is tested, and a match replaces even the
                                    // event icon chosen just above.
                                    if (line.Contains_IC("external"))
                                    {
                                        iconIndex = (int) FunctionIconIndex.ImageListLibrary;
                                    }

                                    if (importanceToken == LanguageToken.PROCEDURE ||
                                        importanceToken == LanguageToken.FUNCTION)
                                    {
                                        // Only the lowercase keyword that opened the header is
                                        // removed, every occurrence of it, because string.Replace
                                        // is ordinal. So "function Foo(A: Integer): Boolean;"
                                        // gives the Label "Foo(A: Integer): Boolean;".
                                        string shortName = string.Empty;
                                        if (importanceToken == LanguageToken.PROCEDURE)
                                            shortName = line.Replace("procedure", "");

                                        if (importanceToken == LanguageToken.FUNCTION)
                                            shortName = line.Replace("function", "");

                                        member = new InnoSetupDropDownMember(importanceToken, lt, shortName.Trim(),
                                            GetTextSpanFromLine(lineIndex, start, end), iconIndex, fontAttr);
                                        // ShortName keeps the bare name, and the lookups in
                                        // GetMemberFromLineAndPosition match against it.
                                        member.ShortName = label;
                                    }
                                    else
                                    {
                                        member = new InnoSetupDropDownMember(importanceToken, lt, label,
                                            GetTextSpanFromLine(lineIndex, start, end), iconIndex, fontAttr);
                                    }

                                    // Reads one token past the name. Parameters are parsed only
                                    // when '(' comes directly next, and the text runs to the first
                                    // ')' on the line.
                                    lt = (LanguageToken) mScanner.GetNext(ref state, out start, out end);
                                    if (lt == LanguageToken.LEFT_PARENTHESIS)
                                    {
                                        int right_paren = line.IndexOf(')', start + 1);
                                        if (right_paren != -1)
                                        {
                                            string functionParameters = line.Substring(start + 1, right_paren - start - 1);
                                            if (functionParameters != string.Empty &&
                                                functionParameters != "(" &&
                                                functionParameters != ")")
                                            {
                                                List<KeyValuePair<string, string>> items =
                                                    ProcessFunctionParameters(functionParameters);
                                                if (items.Count > 0)
                                                {
                                                    TextSpan span = new TextSpan();
                                                    span.iStartLine = span.iEndLine = lineIndex;
                                                    span.iStartIndex = start + 1;
                                                    span.iEndIndex = right_paren - 1;
                                                    // One slot per parameter. Each is VAR/VAR with the
                                                    // VAR icon, Data set to its type, and a span
                                                    // covering the whole parameter text.
                                                    newFoundMembers = new InnoSetupDropDownMember[items.Count];
                                                    for (int i = 0; i < items.Count; ++i)
                                                    {
                                                        // Parameters are always italic. That font is the
                                                        // marker the filter in ScanAllLinesAndFillDropDowns
                                                        // relies on.
                                                        fontAttr = DROPDOWNFONTATTR.FONTATTR_ITALIC;
                                                        newFoundMembers[i] = new InnoSetupDropDownMember(LanguageToken.VAR, LanguageToken.VAR, items[i].Key, span, GetImageIndex(LanguageToken.VAR), fontAttr);
                                                        newFoundMembers[i].ShowTypeInLabel = this.mVariableTypeInNavBars;
                                                        newFoundMembers[i].Data = items[i].Value;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Stops the token loop once a named header has been parsed, so
                                    // the function entry is what gets returned.
                                    isFunctionFound = true;
                                    break;
                            }
                        }
                        break;
                    // "#define NAME" gives a plain entry. "#define public NAME", or any name text
                    // that contains "public", gives a bold entry named by the following token. If
                    // that following token is not a name kind, no entry is built for it.
                    case LanguageToken.DEFINE:
                        {
                            lt = (LanguageToken)mScanner.GetNext(ref state, out start, out end);
                            switch (lt)
                            {
                                case LanguageToken.IDENTIFIER:
                                case LanguageToken.STRING_LITERAL:
                                case LanguageToken.KEYWORD:
                                    {
                                        string keyName = GetIdentifierFromLine(line, start, end);

                                        if (keyName.Contains_IC("public"))
                                        {
                                            lt = (LanguageToken)mScanner.GetNext(ref state, out start, out end);
                                            switch (lt)
                                            {
                                                case LanguageToken.IDENTIFIER:
                                                case LanguageToken.STRING_LITERAL:
                                                case LanguageToken.KEYWORD:
                                                    {
                                                        member = new InnoSetupDropDownMember(importanceToken, lt, GetIdentifierFromLine(line, start, end), GetTextSpanFromLine(lineIndex, start, end), GetImageIndex(importanceToken), DROPDOWNFONTATTR.FONTATTR_BOLD);
                                                    }
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            // An empty name falls back to the unnamed-function
                                            // label with the zero-based line index.
                                            if (keyName == string.Empty)
                                                keyName = string.Format("{0} (line {1})", coUnnamedFunction, lineIndex);

                                            member = new InnoSetupDropDownMember(importanceToken, lt, keyName, GetTextSpanFromLine(lineIndex, start, end), GetImageIndex(importanceToken));
                                        }
                                    }
                                    break;
                            }
                        }
                        break;
                    // Every section line becomes a type-list entry labelled with the section text.
                    // "[code]" in any letter case, compared through ToUpper, also records this
                    // line as CodeSectionLine, so with two such lines the later one wins.
                    case LanguageToken.SECTION:
                        {
                            string sectionName = GetIdentifierFromLine(line, start, end);

                            // right scope for line
                            if (sectionName.ToUpper() == "[CODE]")
                            {
                                mInnoSetupLanguageService.CodeSectionLine = lineIndex;
                            }

                            member = new InnoSetupDropDownMember(importanceToken, lt, sectionName, GetTextSpanFromLine(lineIndex, start, end), GetImageIndex(importanceToken));
                        }
                        break;
                } // switch (lt)

                if (isFunctionFound)
                    break;

                lt = (LanguageToken) mScanner.GetNext(ref state, out start, out end);
            }

            return member;
        }

        /// <summary>
        /// Splits a parameter list into (name, type) pairs in order: groups are split at ';' and
        /// names within a group at ','. For "const A, B: Integer; var C: String" the result is (A,
        /// Integer), (B, Integer), (C, String). Only lowercase "var " and "const " are removed,
        /// because string.Replace is ordinal; any other modifier stays part of the name.
        /// </summary>
        public static List<KeyValuePair<string, string>> ProcessFunctionParameters(string functionParameters)
        {
            List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>(12);
            string[] items = functionParameters.Split(new char[] { ';' });
            for (int i = 0; i < items.Length; ++i)
            {
                // The type is read first. Without ':', GetVariableTypeFromLine returns the whole
                // trimmed group, which is why the ':' test is needed besides the empty check.
                string type = GetVariableTypeFromLine(items[i]);
                // Groups with no ':' or no type after it are skipped, as while the header is typed.
                if (type == string.Empty || string.IsNullOrEmpty(items[i]) || items[i].IndexOf(':') < 0) continue;

                string shrink = items[i].Substring(0, items[i].IndexOf(':')).Trim();
                string[] varz = shrink.Split(new char[] { ',' });
                for (int j = 0; j < varz.Length; ++j)
                {
                    // Replacing with a space keeps the name separate until Trim, so "const A"
                    // becomes " A" and then "A".
                    varz[j] = varz[j].Replace("var ", " ");
                    varz[j] = varz[j].Replace("const ", " ");
                    parameters.Add(new KeyValuePair<string, string>(varz[j].Trim(), type));
                }
            }

            return parameters;
        }

        /// <summary>
        /// Splits a declaration's text at ',' before the first ':', or along its whole length when
        /// there is no ':', and trims each name, so "a , b:Integer" gives a and b. String.Split
        /// returns at least one element, so items[0] exists for callers, though it may be empty.
        /// The out span has the given line and start, and its end is the offset of ':' within this
        /// text, -1 without one. Callers overwrite both columns.
        /// </summary>
        private string[] GetVariables(string line, int lineIndex, int startIndex, out TextSpan span)
        {
            string str = line;
            if (line.IndexOf(':') > -1)
                str = line.Substring(0, line.IndexOf(':'));

            string[] res = str.Split(new char[] { ',' });

            TextSpan tmpSpan;
            tmpSpan.iStartLine  = tmpSpan.iEndLine = lineIndex;
            tmpSpan.iStartIndex = startIndex;
            tmpSpan.iEndIndex   = line.IndexOf(':');
            span                = tmpSpan;

            // left trim all members
            for (int i = 0; i < res.Length; i++)
                res[i] = res[i].Trim();

            return res;
        }

        /// <summary>
        /// Static, and used both for whole declaration lines and for single parameter groups from
        /// ProcessFunctionParameters. When the text has no ':', IndexOf gives -1, so the whole
        /// trimmed text comes back as the type.
        /// </summary>
        private static string GetVariableTypeFromLine(string line)
        {
            // line == MyVariable: Longint;
            // extract datatype from it
            string tokenLine = line.Substring(line.IndexOf(':') + 1).Trim();

            // for processing (MyFunction: Boolean; const MyOtherSuChe: Integer);
            int extractIndex = tokenLine.IndexOf(';');
            // Only an index above 0 cuts, so with ';' first, as in "x: ;", the result is ";".
            if (extractIndex > 0)
                return tokenLine.Substring(0, extractIndex).Trim();

            return tokenLine;
        }

        /// <summary>
        /// Returns the trimmed text before the first '=', so "TMyRec = record" gives TMyRec. Text
        /// without '=' makes Substring(0, -1) throw ArgumentOutOfRangeException. The out span
        /// starts at startIndex and ends at the offset of '=' inside this text.
        /// </summary>
        private string GetTypesAndConsts(string line, int lineIndex, int startIndex, out TextSpan span)
        {
            string str = line.Substring(0, line.IndexOf('='));

            TextSpan tmpSpan;
            tmpSpan.iStartLine = tmpSpan.iEndLine = lineIndex;
            tmpSpan.iStartIndex = startIndex;
            tmpSpan.iEndIndex = line.IndexOf('=');
            span = tmpSpan;

            return str.Trim();
        }

        /// <summary>
        /// Maps the opening token to an icon index. Functions and procedures share the public icon,
        /// and any token not listed, such as IDENTIFIER, gets the standard item icon. Callers add
        /// 15 for global variables and replace the index for event or external functions.
        /// </summary>
        private int GetImageIndex(LanguageToken importanceToken)
        {
            switch (importanceToken)
            {
                case LanguageToken.VAR:
                    {
                        return (int) VariableIconIndex.ImageListVariable;
                    }

                case LanguageToken.FUNCTION:
                    return (int) FunctionIconIndex.ImageListPublic;
                case LanguageToken.PROCEDURE:
                    return (int) FunctionIconIndex.ImageListPublic;

                case LanguageToken.DEFINE:
                    return (int) EventIconIndex.ImageListEnum;

                case LanguageToken.TYPE:
                    return (int) ClassIconIndex.ImageListClass;

                case LanguageToken.SECTION:
                    return (int) SectionIconIndex.ImageListSection;

                default:
                    return (int) StandardIconIndex.ImageListItem;
            }
        }

        /// <summary>
        /// Builds a span on one line. end is stored as given, and the scan methods treat it as
        /// inclusive.
        /// </summary>
        private TextSpan GetTextSpanFromLine(int lineIndex, int start, int end)
        {
            TextSpan span;
            span.iStartIndex = start;
            span.iEndIndex = end;
            span.iEndLine = span.iStartLine = lineIndex;

            return span;
        }

        /// <summary>
        /// Cuts from start to end inclusive, so start 2 and end 4 give three characters, then
        /// passes the text through CleanIdentifier.
        /// </summary>
        public static string GetIdentifierFromLine(string line, int start, int end)
        {
            return CleanIdentifier(line.Substring(start, end - start + 1));
        }
        
        /// <summary>
        /// Walks outwards from column to the nearest stop character on each side and returns the
        /// text between them. For "Hello World" and column 7 the result is World. With column on a
        /// stop character the result is empty. Characters below 32, such as a tab, never stop the
        /// walk. column must be a valid index into identifier.
        /// </summary>
        private string GetStringIdentifierFromLine(string identifier, int column)
        {
            char[] allStopChars =
            {
                ' ',
                '!',
                '\"',
                '#',
                '$',
                '%',
                '&',
                '\'',
                '(',
                ')',
                '*',
                '+',
                '-',
                '/',
                '\\',
                ',',
                '.',
                ':',
                ';',
                '<',
                '=',
                '>',
                '?',
                '[',
                ']',
                '^',
                '`',
                '{',
                '|',
                '}',
                '~'
            };

            int left = column;
            int right = column;
            while (!IsChStopChar(allStopChars, identifier[left]))
            {
                left--;
                if (left < 0) break;
            }
            // left stopped on a stop character or at -1, so one step to the right is the first
            // character of the word.
            left++; // move to next char

            while (!IsChStopChar(allStopChars, identifier[right]))
            {
                right++;
                if (right > (identifier.Length - 1)) break;
            }

            string strRes = string.Empty;
            if (right > left)
                strRes = identifier.Substring(left, right - left);

            return strRes;
        }

        /// <summary>
        /// Checks the character against the table one entry at a time. Any character below 32
        /// returns false before the search starts.
        /// </summary>
        private bool IsChStopChar(char[] allStopChars, char ch)
        {
            if (ch < (char)32) return false;

            bool bRes = false;
            for (int i = 0; i < allStopChars.Length; i++)
            {
                if (ch == allStopChars[i])
                {
                    bRes = true;
                    break;
                }
            }
            return bRes;
        }

        /// <summary>
        /// Turns every double quote into a space, trims, and drops one trailing ':'. A token
        /// written as "Foo:" with its quotes becomes Foo, while a quote inside the text becomes a
        /// space rather than being removed.
        /// </summary>
        private static string CleanIdentifier(string identifier)
        {
            string s_res = identifier.Replace('"', ' ');
            s_res = s_res.Trim();

            if ((s_res.Length > 0) && (s_res[s_res.Length - 1] == ':'))
                return s_res.Substring(0, s_res.Length - 1);

            return s_res;
        }

        /// <summary>
        /// Rebuilds mDropDownTypes as all SECTION entries, sorted, followed by all TYPE entries,
        /// sorted. Entries with any other opening token are dropped, and only a trace message notes
        /// it. ArrayList.Sort orders by the entries' own IComparable implementation and is not
        /// stable.
        /// </summary>
        public void SortClearAndFillDropDownTypes()
        {
            ArrayList tmpSect = new ArrayList();
            ArrayList tmpKeywords = new ArrayList();

            for (int i = 0; i < mDropDownTypes.Count; i++)
            {
                InnoSetupDropDownMember member = mDropDownTypes[i] as InnoSetupDropDownMember;

                if (member.ImportanceToken == LanguageToken.SECTION)
                    tmpSect.Add(member);

                if (member.ImportanceToken == LanguageToken.TYPE)
                    tmpKeywords.Add(member);
            }

            if ((tmpSect.Count + tmpKeywords.Count) != mDropDownTypes.Count)
                Trace.WriteLine("[InnoSetupProject] SortClearAndFillDropDownTypes() - some item is missing!");

            tmpSect.Sort();
            tmpKeywords.Sort();

            mDropDownTypes.Clear();

            for (int i = 0; i < tmpSect.Count; i++)
            {
                InnoSetupDropDownMember member = tmpSect[i] as InnoSetupDropDownMember;
                mDropDownTypes.Add(member);
            }

            for (int i = 0; i < tmpKeywords.Count; i++)
            {
                InnoSetupDropDownMember member = tmpKeywords[i] as InnoSetupDropDownMember;
                mDropDownTypes.Add(member);
            }
        }

        /// <summary>
        /// Rebuilds mDropDownMembers as functions and procedures sorted together, then variables
        /// (including parameters put here), then defines. Entries with any other opening token are
        /// dropped. Because this changes the list order, OnSynchronizeDropdowns calls it just
        /// before each copy, so the cached list and the editor's list line up index for index.
        /// </summary>
        public void SortClearAndFillDropDownMembers()
        {
            ArrayList tmpFuctions = new ArrayList();
            ArrayList tmpVars = new ArrayList();
            ArrayList tmpDefines = new ArrayList();

            for (int i = 0; i < mDropDownMembers.Count; i++)
            {
                InnoSetupDropDownMember member = mDropDownMembers[i] as InnoSetupDropDownMember;

                if (member.ImportanceToken == LanguageToken.FUNCTION ||
                    member.ImportanceToken == LanguageToken.PROCEDURE)
                    tmpFuctions.Add(member);

                if (member.ImportanceToken == LanguageToken.VAR)
                    tmpVars.Add(member);

                if (member.ImportanceToken == LanguageToken.DEFINE)
                    tmpDefines.Add(member);
            }

            // A count mismatch means some entries had an opening token other than the three kinds
            // kept here. They are lost, and this trace line is the only sign of it.
            if ((tmpFuctions.Count + tmpVars.Count + tmpDefines.Count) != mDropDownMembers.Count)
                Trace.WriteLine("[InnoSetupProject] SortClearAndFillDropDownMembers() - some item is missing!");

            tmpFuctions.Sort();
            tmpVars.Sort();
            tmpDefines.Sort();

            mDropDownMembers.Clear();

            for (int i = 0; i < tmpFuctions.Count; i++)
            {
                InnoSetupDropDownMember member = tmpFuctions[i] as InnoSetupDropDownMember;
                mDropDownMembers.Add(member);
            }

            for (int i = 0; i < tmpVars.Count; i++)
            {
                InnoSetupDropDownMember member = tmpVars[i] as InnoSetupDropDownMember;
                mDropDownMembers.Add(member);
            }

            for (int i = 0; i < tmpDefines.Count; i++)
            {
                InnoSetupDropDownMember member = tmpDefines[i] as InnoSetupDropDownMember;
                mDropDownMembers.Add(member);
            }
        }


        /// <summary>
        ///   Allows members of an optional member list to be selected to
        ///   correspond to the current caret position.  
        /// </summary>
        /// <param name = "languageService">
        ///   Language service containing the information that is consulted
        ///   in determining what dropdown members to select.
        /// </param>
        /// <param name = "textView">
        ///   Is the interface for the current VsTextView.  
        /// </param>
        /// <param name = "line">Zero-based line number of text insertion point.</param>
        /// <param name = "column">Zero-based column number of text insertion point.</param>
        /// <param name = "dropDownTypes">List of current available types, or null if no types are to be supported.</param>
        /// <param name = "dropDownMembers">Collection of current available members based on the insertion point of the current caret position.</param>
        /// <param name = "selectedType">Index of the type that will be selected initially. Index is based on the dropDownTypes array. The editor will then call GetDropDownTypes.Type () to fill the type dropdown and select the initial item in the dropdown.</param>
        /// <param name = "selectedMember">Index of the member that will be selected initially. Index is based on the dropDownMember array. The editor will then call GetDropDownMembers.Member () to fill the member dropdown and select the initial item.</param>
        public override bool OnSynchronizeDropdowns(LanguageService languageService, IVsTextView textView, int line, int column,
            ArrayList dropDownTypes, ArrayList dropDownMembers,
            ref int selectedType, ref int selectedMember)
        {
            bool synchronizationPerformed = false;

            // On the first call the lists scanned by the constructor are sorted and appended to
            // the editor's lists, which are not cleared first. true is returned without looking at
            // the caret.
            if (!mWasInitialized)
            {
                this.SortClearAndFillDropDownTypes();
                for (int i = 0; i < mDropDownTypes.Count; i++)
                {
                    dropDownTypes.Add(this.mDropDownTypes[i]);
                }

                this.SortClearAndFillDropDownMembers();
                for (int i = 0; i < mDropDownMembers.Count; i++)
                {
                    dropDownMembers.Add(this.mDropDownMembers[i]);
                }

                mWasInitialized = true;
                return mWasInitialized;
            }

            // *** not first init

            IVsTextLines textLines = null;
            // Later calls read the caret line and the buffer's line count.
            textView.GetBuffer(out textLines);

            string lineText = string.Empty;
            int len = 0;
            int lineCount = 0;

            textLines.GetLengthOfLine(line, out len);
            textLines.GetLineText(line, 0, line, len, out lineText);
            textLines.GetLineCount(out lineCount);

            // if we added/deleted some lines, .. refresh our navbars
            if (lineCount != mInnoSetupLanguageService.LinesCount)
            {
                // A change in line count triggers a full rescan, then the editor's lists are
                // cleared and refilled. Edits that keep the count leave the lists as they are,
                // apart from the caret-line refresh below.
                this.ScanAllLinesAndFillDropDowns(ref textLines);

                dropDownTypes.Clear();
                dropDownMembers.Clear();

                this.SortClearAndFillDropDownTypes();
                for (int i = 0; i < mDropDownTypes.Count; i++)
                {
                    dropDownTypes.Add(this.mDropDownTypes[i]);
                }

                this.SortClearAndFillDropDownMembers();
                for (int i = 0; i < mDropDownMembers.Count; i++)
                {
                    dropDownMembers.Add(this.mDropDownMembers[i]);
                }
                return true;
            }

            // The caret line is parsed again to find the entry under the caret.
            InnoSetupDropDownMember member = GetImportanceTokenFromLinePosition(textLines, lineText, line, column);

            InnoSetupDropDownMember tmpMember = null;

            if (member != null)
            {
                if (member.IsTypeMember)
                {
                    for (int i = 0; i < mDropDownTypes.Count; ++i)
                    {
                        tmpMember = mDropDownTypes[i] as InnoSetupDropDownMember;
                        // The cached entry to refresh is the one whose span lies on the caret line
                        // and covers the caret column, inclusive at both ends.
                        if ((tmpMember.Span.iStartLine == line) &&
                            ((tmpMember.Span.iStartIndex <= column) && (column <= tmpMember.Span.iEndIndex)))
                        {
                            // With the same label nothing changes. Otherwise the entry is replaced
                            // at the same index in both lists, which relies on the two lists
                            // having the same order. Renaming a variable on the caret line from
                            // Foo to Bar replaces the Foo entry with Bar.
                            if (member.Label == tmpMember.Label)
                                break;

                            mDropDownTypes[i] = member;
                            dropDownTypes[i] = member;
                            synchronizationPerformed = true;
                            break;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < this.mDropDownMembers.Count; ++i)
                    {
                        tmpMember = mDropDownMembers[i] as InnoSetupDropDownMember;
                        if ((tmpMember.Span.iStartLine == line) &&
                            ((tmpMember.Span.iStartIndex <= column) && (column <= tmpMember.Span.iEndIndex)))
                        {
                            if (member.Label == tmpMember.Label)
                                break;

                            mDropDownMembers[i] = member;
                            dropDownMembers[i] = member;
                            synchronizationPerformed = true;
                            break;
                        }
                    }
                }
            }
            // true only when an entry was replaced.
            return synchronizationPerformed;
        }

        /// <summary>
        /// Parses the caret line with ScanSingleLineAndGetMember and returns whichever resulting
        /// entry has a span that holds column. The main entry is checked first and then the extras
        /// in order; null means none matched. A [Code] line under the caret also sets
        /// CodeSectionLine again, as in a full scan.
        /// </summary>
        public InnoSetupDropDownMember GetImportanceTokenFromLinePosition(IVsTextLines textLines,
                                                                          string line,
                                                                          int lineIndex,
                                                                          int column)
        {
            InnoSetupDropDownMember[] tmpMembers = null;
            InnoSetupDropDownMember member = ScanSingleLineAndGetMember(textLines, line, lineIndex, ref tmpMembers);
            if ((member == null) && (tmpMembers == null))
                return null;

            if ((member != null) && (member.Span.iStartIndex <= column && column <= member.Span.iEndIndex))
                return member;

            if (tmpMembers != null)
            {
                // Parameters share one span over the whole parameter text, so a caret anywhere
                // between the parentheses returns the first parameter.
                for (int i = 0; i < tmpMembers.Length; i++)
                {
                    if (tmpMembers[i].Span.iStartIndex <= column && column <= tmpMembers[i].Span.iEndIndex)
                        return tmpMembers[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the dropdown entry that the token at (line, column) refers to. Only the first
        /// token whose inclusive range holds column is examined, and the method returns from there;
        /// it returns null if no token covers column. {cm:, {reg: and {ini: lead to their section
        /// entries, and {code: leads to the named function or else to the [Code] section. Names
        /// lead to functions, to variables (preferring ones declared in the caret's local scope),
        /// or to other member entries.
        /// </summary>
        public InnoSetupDropDownMember GetMemberFromLineAndPosition(ref IVsTextLines textLines, string lineText, int line, int column)
        {
            int state = 0;
            int start = 0;
            int end = 0;

            mScanner.SetSource(lineText, 0);
            LanguageToken lt = (LanguageToken) mScanner.GetNext(ref state, out start, out end);
            while (lt != LanguageToken.EOF)
            {
                // #undef, #ifdef and #ifndef lines are rewritten as "#define NAME" and rescanned,
                // so "#ifdef DEBUG" becomes "#define DEBUG". Tokens and their columns then come
                // from the rewritten text, and those are compared with the caret column.
                if (lt == LanguageToken.PREPROCESSOR)
                {
                    if (lineText.Contains_IC("#undef") || lineText.Contains_IC("#ifdef") || lineText.Contains_IC("#ifndef"))
                    {
                        string tmp = lineText.Trim();

                        int keyStart = tmp.IndexOf(' ') + 1;
                        lineText = string.Format("#define {0}", tmp.Substring(keyStart, tmp.Length - keyStart));

                        mScanner.SetSource(lineText, 0);
                        lt = (LanguageToken) mScanner.GetNext(ref state, out start, out end);
                    }
                }
                if (start <= column && column <= end)
                {
                    string ident = null;
                    if (lt == LanguageToken.STRING_LITERAL)
                    {
                        string tmpIdent = lineText.Substring(start, end - start + 1);
                        // A literal holding a {cm:, {code:, {ini: or {reg: constant is kept whole.
                        // In any other literal only the word at the caret is used, with column
                        // made relative to the start of the literal.
                        if (tmpIdent.Contains("{cm:") || tmpIdent.Contains("{code:") || tmpIdent.Contains("{ini:") || tmpIdent.Contains("{reg:"))
                            ident = tmpIdent;
                        else
                            ident = this.GetStringIdentifierFromLine(tmpIdent, column - start);
                    }
                    else if (lt == LanguageToken.VAR)
                    {
                        // itemEnd starts at the token's start, so the first name is searched from
                        // there.
                        int itemStart = -1;
                        int itemEnd = start;

                        // variable could be a statement like: "a,b,c,d: Integer"
                        string[] items = GetVariables(GetIdentifierFromLine(lineText, start, end), 0, start, out TextSpan span);
                        if (items != null)
                        {
                            for (int i = 0; i < items.Length; ++i)
                            {
                                // Each name is found in the line after the one before it, the
                                // first at the token's start. For "  a, bb: Integer" this gives a
                                // at 2..3 and bb at 5..7, compared with the caret column.
                                itemStart = lineText.IndexOf(items[i], itemEnd);
                                itemEnd   = itemStart + items[i].Length;

                                // itemEnd is one past the name, so a caret just after a name, as
                                // on its comma, still selects it.
                                if (itemStart <= column && column <= itemEnd)
                                {
                                    // we found variable in multivariable defintion
                                    // check it out and select it if it exists
                                    for (int j = 0; j < this.mDropDownMembers.Count; ++j)
                                    {
                                        InnoSetupDropDownMember member = mDropDownMembers[j] as InnoSetupDropDownMember;
                                        // Matching is by ShortName with Match_IC against the
                                        // cached members. The first VAR entry found wins, whatever
                                        // its scope.
                                        if ((member.ImportanceToken == LanguageToken.VAR) && member.ShortName.Match_IC(items[i]))
                                            return member;
                                    }
                                }
                            }
                        }

                        // A caret on a var declaration with no matching cached entry gives null,
                        // without trying the later checks.
                        return null;
                    }
                    else
                        ident = GetIdentifierFromLine(lineText, start, end);

                    if (string.IsNullOrEmpty(ident))
                        return null;

                    // identifier / token
                    string identifier_clean = ident;

                    // {cm:, {reg: and {ini: go to the first type entry labelled [CustomMessages],
                    // [Registry] or [INI], compared with Compare_IC. When that section is absent,
                    // the code falls through to the .iss and name checks below.
                    if (identifier_clean.Contains("{cm:"))
                    {
                        for (int i = 0; i < mDropDownTypes.Count; ++i)
                        {
                            InnoSetupDropDownMember member = mDropDownTypes[i] as InnoSetupDropDownMember;
                            if (member.Label.Compare_IC("[CustomMessages]"))
                                return member;
                        }
                    }
                    else if (identifier_clean.Contains("{reg:"))
                    {
                        for (int i = 0; i < mDropDownTypes.Count; ++i)
                        {
                            InnoSetupDropDownMember member = mDropDownTypes[i] as InnoSetupDropDownMember;
                            if (member.Label.Compare_IC("[Registry]"))
                                return member;
                        }
                    }
                    else if (identifier_clean.Contains("{ini:"))
                    {
                        for (int i = 0; i < mDropDownTypes.Count; ++i)
                        {
                            InnoSetupDropDownMember member = mDropDownTypes[i] as InnoSetupDropDownMember;
                            if (member.Label.Compare_IC("[INI]"))
                                return member;
                        }
                    }
                    else if (identifier_clean.Contains("{code:"))
                    {
                        // The function name is read from index 7. For a literal written as a
                        // quote, {code:GetDir}, quote, index 7 is the G, and the walk stops at ':'
                        // and '}', giving GetDir. Members match by Label or ShortName, and the
                        // [Code] section is the fallback.
                        string functionName = GetStringIdentifierFromLine(identifier_clean, 7);
                        for (int i = 0; i < mDropDownMembers.Count; ++i)
                        {
                            InnoSetupDropDownMember member = mDropDownMembers[i] as InnoSetupDropDownMember;
                            if (member.Label.Compare_IC(functionName) || member.ShortName.Compare_IC(functionName))
                                return member;
                        }

                        for (int i = 0; i < mDropDownTypes.Count; ++i)
                        {
                            InnoSetupDropDownMember member = mDropDownTypes[i] as InnoSetupDropDownMember;
                            if (member.Label.Compare_IC("[Code]"))
                                return member;
                        }
                    }
                    else if (identifier_clean.Length > 2)
                    {
                        // An inline {#...} constant is unwrapped: "{#AppName}" gives AppName, and
                        // "{#AppName}\bin" first gives "AppName}\bi", which is then cut at '}' to
                        // AppName. The cleaned form is used only for variable and other entries;
                        // functions match on ident.
                        if (identifier_clean[0] == '{' && identifier_clean[1] == '#')
                            identifier_clean = ident.Substring(2, ident.Length - 3);

                        if (identifier_clean.IndexOf('}') > 0)
                            identifier_clean = identifier_clean.Substring(0, identifier_clean.IndexOf('}'));
                    }

                    if (ident.Contains_IC(".iss"))
                    {
                        TextSpan includeSpan;
                        includeSpan.iStartLine = includeSpan.iEndLine = 0;
                        includeSpan.iStartIndex = 0;
                        includeSpan.iEndIndex = 1;
                        return new InnoSetupDropDownMember(LanguageToken.PREPROCESSOR, LanguageToken.PREPROCESSOR, ident, includeSpan, 0);
                    }

                    // localCandidate keeps the last local variable of this name that was declared
                    // outside the caret's local scope. It is returned only if nothing better turns
                    // up.
                    InnoSetupDropDownMember localCandidate = null;
                    bool isInsideLocalScope =
                        InnoSetupLanguageFormatHelper.IsLineInsideOfLocalScope(textLines,
                            mInnoSetupLanguageService.CodeSectionLine,
                            line,
                            out TextSpan localScopeSpan);

                    for (int i = 0; i < mDropDownMembers.Count; ++i)
                    {
                        InnoSetupDropDownMember member = mDropDownMembers[i] as InnoSetupDropDownMember;

                        if (member.ImportanceToken == LanguageToken.PROCEDURE ||
                            member.ImportanceToken == LanguageToken.FUNCTION)
                        {
                            if (member.ShortName.Match_IC(ident))
                                return member;
                        }
                        else if (member.ImportanceToken == LanguageToken.VAR)
                        {
                            // A global variable matches at once. A local one matches at once when
                            // the caret is outside any local scope, or when its declaration line
                            // lies within the scope around the caret; otherwise it becomes the
                            // candidate and the search goes on.
                            if (member.ShortName.Match_IC(ident) || member.ShortName.Match_IC(identifier_clean))
                            {
                                if (member.Scope == ScriptScope.GlobalScope)
                                    return member;

                                if (member.Scope == ScriptScope.LocalScope)
                                {
                                    if (isInsideLocalScope)
                                    {
                                        if (member.Span.iStartLine >= localScopeSpan.iStartLine &&
                                            member.Span.iEndLine <= localScopeSpan.iEndLine)
                                            return member;

                                        localCandidate = member;
                                    }
                                    else
                                        return member;
                                }
                                else
                                    return member;
                            }
                        }
                        else if (member.Label.Match_IC(ident) || member.Label.Match_IC(identifier_clean))
                            return member;
                    }

                    // null when nothing matched and no local candidate was seen.
                    return localCandidate;
                }

                // Tokens whose range does not hold column are skipped.
                lt = (LanguageToken) mScanner.GetNext(ref state, out start, out end);
            }
            return null;
        }

        /// <summary>
        /// Returns the shared scanner itself. A caller that calls SetSource on it replaces the
        /// source under any scan in progress here, and each scan in this class resets it when it
        /// starts.
        /// </summary>
        public Scanner GetScanner()
        {
            return mScanner;
        }

    }
}
