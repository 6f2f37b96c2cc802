/*
 * Builds the two navigation dropdowns of an NSIS editor window from its text buffer, and keeps
 * them current, using one lexer scanner picked by the file's path. The constructor scans every
 * line once. Each line gives at most one NSISDropDownMember, which goes to the type list or the
 * member list as its IsTypeMember says; Page lines with callbacks only add to mCustomPages.
 * OnSynchronizeDropdowns copies the sorted lists into the caller's lists on its first call,
 * rescans the whole buffer whenever the line count differs from the count kept on the language
 * service, and otherwise only swaps an entry renamed under the caret. FindAllReferences and
 * GetMemberFromLineAndPosition reuse the same scanner and lists to search for references and to
 * resolve the word at a column.
 */
namespace veldaTra.NSISProject
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel.Design;
    using System.Diagnostics;
    using System.Windows.Forms;

    using VisualInstaller.Settings;

    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.Shell.Interop;
    using Microsoft.VisualStudio.TextManager.Interop;
    using Microsoft.VisualStudio.Package;

    using calleFen.Refactoring;

    using veldaTra.Helpers;
    using veldaTra.NSISLanguage;
    using veldaTra.NSISLanguage.Lexer;

    using calleFen;

    /// <summary>
    /// The caller's lists passed to OnSynchronizeDropdowns are filled from mDropDownTypes and
    /// mDropDownMembers in the same order. The in-place replacement there depends on this, because
    /// it writes the same index into both the private list and the caller's list.
    /// </summary>
    class NavigationBars : TypeAndMemberDropdownBars
    {
        public const string coUnnamedInvisibleSection = "<Unnamed invisible section>";
        public const string coUnnamedSection = "<Unnamed section>";
        public const string coUnnamedFunction = "<Unnamed function>";

        private NSISLanguageService mNsisLanguageService = null;
        /// <summary>
        /// One scanner serves every scan in this class. Each scanning method calls SetSource and
        /// reads to DONE, so no scanner state carries from one call to the next, and a nested scan
        /// must restore the outer line before the outer loop goes on.
        /// </summary>
        private Scanner mScanner = null;
        /// <summary>
        /// Stays false until the first OnSynchronizeDropdowns call, which fills the caller's
        /// still-unfilled lists. Every later call takes the rescan path or the rename path instead.
        /// </summary>
        private bool mWasInitialized = false;

        /// <summary>
        /// Each element is cast with "as" and then used at once by the sort and lookup methods, so
        /// only NSISDropDownMember instances may be stored here.
        /// </summary>
        public ArrayList mDropDownTypes;
        public ArrayList mDropDownMembers;
        /// <summary>
        /// Filled in buffer order during a full scan and read by the FUNCTION case of
        /// ScanSingleLineAndGetMember. A function therefore gets the page glyph only when its Page
        /// line sits above it in the file.
        /// </summary>
        public List<CustomPage> mCustomPages;

        public NavigationBars(NSISLanguageService NsisLanguageService, ref IVsTextView textView)
            : base(NsisLanguageService)
        {
            mNsisLanguageService = NsisLanguageService;

            mDropDownTypes = new ArrayList();
            mDropDownMembers = new ArrayList();
            mCustomPages = new List<CustomPage>();
            mWasInitialized = false;

            IVsTextLines lines = null;
            // The buffer behind the view supplies both the file path that selects the scanner and
            // the text for the first scan. mScanner has to be assigned before
            // ScanAllLinesAndFillDropDowns runs, because every line scan uses it.
            textView.GetBuffer(out lines);
            mScanner = ScannerFactory.GetScanner(FilePathUtilities.GetFilePath(lines)).GetScanner();

            ScanAllLinesAndFillDropDowns(ref lines);
        }

        /// <summary>
        /// Select the requested member on the object drop down and move the
        /// cursor location to that member. Overridden to catch exceptions.
        /// </summary>
        /// <param name="combo">The combo to set the member selection on</param>
        /// <param name="entry">The id of the member to select</param>
        /// <returns>S_OK on success</returns>
        public override int OnItemChosen(int combo, int entry)
        {
            // Any exception from the base navigation is written to the trace and swallowed. S_OK
            // is then returned, so the IDE sees success even when the caret did not move.
            try
            {
                return base.OnItemChosen(combo, entry);
            }
            catch (Exception exception)
            {
                Trace.WriteLine("[NSISProject] OnItemChosen(): " + exception.Message);
            }

            return VSConstants.S_OK;
        }

        private void ScanAllLinesAndFillDropDowns(ref IVsTextLines textLines)
        {
            int lineCount = 0;
            string NSISLine = string.Empty;
            int length = 0;

            textLines.GetLineCount(out lineCount);

            // clear our lists
            mDropDownTypes.Clear();
            mDropDownMembers.Clear();
            mCustomPages.Clear();

            // reset the recent line count to current state
            mNsisLanguageService.LinesCount = lineCount;

            // scan all lines
            if (mNsisLanguageService.IsModuleEnabled() == false)
            {
                // LinesCount is already stored and the lists are already empty at this point. With
                // the module disabled, the dropdowns stay empty and OnSynchronizeDropdowns rescans
                // only when the line count changes.
                return;
            }

            for (int line = 0; line < lineCount; line++)
            {
                textLines.GetLengthOfLine(line, out length);
                textLines.GetLineText(line, 0, line, length, out NSISLine);
                // The line is stored only through what ScanSingleLineAndGetMember returns, which
                // is the last construct it recognised on that line. Pages found on this line are
                // added to mCustomPages as a side effect, ready for functions on later lines.
                NSISDropDownMember member = ScanSingleLineAndGetMember(NSISLine, line);

                if (member != null)
                {
                    if (member.IsTypeMember)
                    {
                        mDropDownTypes.Add(member);
                    }
                    else
                    {
                        mDropDownMembers.Add(member);
                    }
                }
            }
        }

        public void FindAllReferences(IVsTextLines textLines, NSISDropDownMember searchMember, int startLine, int endLine, ref List<RefactoringResult> refResults)
        {
            string line = null;
            int length = 0;

            // Results from any earlier call are dropped. Lines from startLine up to endLine - 1
            // are searched, so endLine is exclusive.
            refResults.Clear();

            // strip the trailing colon of labels
            string search = searchMember.Label;
            if (searchMember.ImportanceToken == LanguageToken.LABEL)
            {
                // Label entries keep the trailing colon they were scanned with, for example
                // "done:". Removing the last character gives "done", the form ScanLineForReference
                // produces after it strips the colon from label tokens.
                search = searchMember.Label.Substring(0, searchMember.Label.Length - 1);
            }

            // get the preview always in the same way
            var preview = SettingsManager.Instance.LoadBool(SettingsPath.Nsis, SettingsValues.CodePreviewInReferences);

            // iterate over all lines, find something that resembles our member and add it to a list
            for (int i = startLine; i < endLine; i++)
            {
                textLines.GetLengthOfLine(i, out length);
                textLines.GetLineText(i, 0, i, length, out line);
                if (String.IsNullOrEmpty(line)) continue;

                var membersInLine = new List<NSISDropDownMember>();
                // Each line starts at depth 0 and column 0 with a fresh list, so spans count from
                // the start of this line and results never mix between lines.
                ScanLineForReference(line, i, search, ref membersInLine, 0, 0);

                for (int j = 0; j < membersInLine.Count; j++)
                {
                    // ScanLineForReference has already filtered with Match_CS. This plain equality
                    // keeps only the entries whose label equals search exactly.
                    if (membersInLine[j].Label != search) continue;

                    var entry = new RefactoringResult { Line = line, Member = membersInLine[j] };

                    // add preview?
                    if (preview)
                    {
                        var content = new List<string>(7);

                        for (int k = Math.Max(i - 3, 0), l = Math.Min(i + 3, endLine - 1); k <= l; k++)
                        {
                            textLines.GetLengthOfLine(k, out length);
                            textLines.GetLineText(k, 0, k, length, out line);
                            content.Add(String.Format("{0}: {1}", k, line));
                        }

                        entry.Preview = content;
                    }
                    refResults.Add(entry);

                    // re-scan this particularly interesting line so we can re-get our unchanged members for the next iteration of the loop
                    if (membersInLine.Count > 1)
                    {
                        // The preview loop reuses the variable line for the neighbouring text.
                        // When this line holds further members, reading line i again restores
                        // line, so the next RefactoringResult from the same line records line i's
                        // text and not the last preview line.
                        textLines.GetLengthOfLine(i, out length);
                        textLines.GetLineText(i, 0, i, length, out line);
                    }
                }
            }
        }

        /// <summary>
        /// Collects every token on the line that matches search, and descends into string literals
        /// that contain '$', up to depth 3. At depth above 0, column shifts the VAR and VARIABLE
        /// spans back to positions in the enclosing line. Inside the loop, continue and break both
        /// lead to the next token. fontAttributes is never reset, so attributes from one construct
        /// carry over to later ones on the same line.
        /// </summary>
        private void ScanLineForReference(string line, int lineIndex, string search, ref List<NSISDropDownMember> foundReferences, int depth, int column)
        {
            int state = 0;
            int startIndex;
            int endIndex;

            DROPDOWNFONTATTR fontAttributes = DROPDOWNFONTATTR.FONTATTR_PLAIN;

            mScanner.SetSource(line, 0);
            for (LanguageToken token = (LanguageToken)mScanner.GetNext(ref state, out startIndex, out endIndex); token != LanguageToken.DONE;
                    token = (LanguageToken)mScanner.GetNext(ref state, out startIndex, out endIndex))
            {
                LanguageToken importanceToken = token;

                switch (token)
                {
                    #region var global "$0" 10
                    case LanguageToken.VAR:
                        {
                            token = (LanguageToken)mScanner.GetNext(ref state, out startIndex, out endIndex);
                            // After VAR, a word containing /GLOBAL is a flag, so the token after
                            // it is the name to compare. Otherwise the first word itself is
                            // compared. Both spans are shifted by column.
                            if (token == LanguageToken.IDENTIFIER || token == LanguageToken.STRING_LITERAL)
                            {
                                string valueOrFlag = GetIdentifierFromLine(line, startIndex, endIndex);
                                if (valueOrFlag.Contains_IC("/GLOBAL"))
                                {
                                    token = (LanguageToken)mScanner.GetNext(ref state, out startIndex, out endIndex);
                                }

                                if (valueOrFlag.Contains_IC("/GLOBAL"))
                                {
                                    string value = GetIdentifierFromLine(line, startIndex, endIndex);
                                    if (value.Match_CS(search))
                                    {
                                        var reference = new NSISDropDownMember(importanceToken, token, value, GetTextSpanFromLine(lineIndex, startIndex + column, endIndex + column),
                                            GetImageIndex(importanceToken));
                                        foundReferences.Add(reference);
                                    }
                                }
                                else if (valueOrFlag.Match_CS(search))
                                {
                                    var reference = new NSISDropDownMember(importanceToken, token, valueOrFlag, GetTextSpanFromLine(lineIndex, startIndex + column, endIndex + column),
                                        GetImageIndex(importanceToken));
                                    foundReferences.Add(reference);
                                }
                            }
                            // Any token other than PARAMETER ends VAR handling here. After a
                            // PARAMETER, the next token is compared, and a match gets glyph 232 in
                            // bold. That is the same value ScanSingleLineAndGetMember builds as
                            // GetImageIndex(VAR) + 15 for global variables. This span is not
                            // shifted by column.
                            if (token != LanguageToken.PARAMETER) continue;

                            // a variable cannot be a lexer's parameter
                            token = (LanguageToken)mScanner.GetNext(ref state, out startIndex, out endIndex);
                            string identifier = GetIdentifierFromLine(line, startIndex, endIndex);
                            if (!identifier.Match_CS(search)) continue;

                            var member = new NSISDropDownMember(importanceToken, token, identifier, GetTextSpanFromLine(lineIndex, startIndex, endIndex), 232, DROPDOWNFONTATTR.FONTATTR_BOLD);
                            foundReferences.Add(member);
                            break;
                        }
                    #endregion
                    #region function 9
                    case LanguageToken.FUNCTION:
                        {
                            token = (LanguageToken)mScanner.GetNext(ref state, out startIndex, out endIndex);
                            switch (token)
                            {
                                case LanguageToken.IDENTIFIER:
                                case LanguageToken.STRING_LITERAL:
                                case LanguageToken.CALLBACK:
                                    break;
                                default:
                                    continue;
                            }
                            
                            string functionName = GetIdentifierFromLine(line, startIndex, endIndex);
                            // An empty name becomes the unnamed-function placeholder for
                            // comparing. The member created on a match takes its label from the
                            // token text again, not from functionName.
                            if (functionName == String.Empty)
                            {
                                functionName = String.Format("{0} (line {1})", coUnnamedFunction, lineIndex);
                            }

                            if (functionName.Length > 0 && functionName[0] == '.')
                            {
                                fontAttributes = DROPDOWNFONTATTR.FONTATTR_UNDERLINE;
                            }
                            if (functionName.Contains("un."))
                            {
                                fontAttributes |= DROPDOWNFONTATTR.FONTATTR_ITALIC;
                            }

                            if (!functionName.Match_CS(search)) continue;

                            // A CALLBACK token gets the fixed glyph 221. Any other token gets the
                            // glyph that GetImageIndex returns for FUNCTION.
                            var scope = new NSISDropDownMember(importanceToken, token, GetIdentifierFromLine(line, startIndex, endIndex), GetTextSpanFromLine(lineIndex, startIndex, endIndex),
                                token == LanguageToken.CALLBACK ? 221 : GetImageIndex(importanceToken), fontAttributes);
                            foundReferences.Add(scope);
                            break;
                        }
                    #endregion
                    #region macro mymacro 11
                    case LanguageToken.MACRO:
                        {
                            token = (LanguageToken)mScanner.GetNext(ref state, out startIndex, out endIndex);
                            switch (token)
                            {
                                case LanguageToken.IDENTIFIER:
                                case LanguageToken.STRING_LITERAL:
                                case LanguageToken.CALLBACK:
                                    break;
                                default:
                                    continue;
                            }

                            string macroName = GetIdentifierFromLine(line, startIndex, endIndex);
                            if (!macroName.Match_CS(search)) continue;

                            var macro = new NSISDropDownMember(importanceToken, token, macroName, GetTextSpanFromLine(lineIndex, startIndex, endIndex),
                                GetImageIndex(importanceToken));
                            foundReferences.Add(macro);
                            break;
                        }
                    #endregion
                    #region label  10
                    case LanguageToken.LABEL:
                        {
                            string label = GetIdentifierFromLine(line, startIndex, endIndex);
                            if (label.Length > 0 && label[0] == '.')
                            {
                                fontAttributes = DROPDOWNFONTATTR.FONTATTR_BOLD;
                            }
                            if (label.Contains("un."))
                            {
                                fontAttributes |= DROPDOWNFONTATTR.FONTATTR_ITALIC;
                            }

                            // A label definition such as "done:" is compared as "done", while the
                            // span still covers the whole token, colon included.
                            if (label[label.Length - 1] == ':') label = label.Substring(0, label.Length - 1);
                            if (label.Match_CS(search))
                            {
                                var jumpLabel = new NSISDropDownMember(importanceToken, token, label, GetTextSpanFromLine(lineIndex, startIndex, endIndex), GetImageIndex(importanceToken), fontAttributes);
                                foundReferences.Add(jumpLabel);
                            }
                            break;
                        }
                    #endregion
                    #region ${_MY_BEAUTIFUL_VARIABLE} 12
                    case LanguageToken.VARIABLE:
                        {
                            int offset = 0;
                            int endOffset = 0;

                            string variable = GetIdentifierFromLine(line, startIndex, endIndex);
                            // "${VERSION}" found at startIndex s has endIndex s + 9. The word
                            // taken around its position 2 is "VERSION", and the span runs from s +
                            // 2 to s + 8, leaving out the "${" and the closing "}". "$INSTDIR"
                            // becomes "INSTDIR", with a span from s + 1 to its end.
                            if (variable.Contains("${"))
                            {
                                variable = GetStringIdentifierFromLine(variable, 2);
                                offset = 2;
                                endOffset = 1;
                            }
                            else
                            {
                                variable = variable.Substring(1);
                                offset = 1;
                            }

                            if (variable.Match_CS(search))
                            {
                                // Inside a string (depth above 0) the glyph is 241. At depth 0,
                                // GetImageIndex has no VARIABLE case and returns its default of 1.
                                var variableFound = new NSISDropDownMember(importanceToken, token, variable, GetTextSpanFromLine(lineIndex, startIndex + column + offset, endIndex + column - endOffset),
                                    depth > 0 ? 241 : GetImageIndex(importanceToken));
                                foundReferences.Add(variableFound);
                            }
                            break;
                        }
                    #endregion
                    #region "String lexems"
                    case LanguageToken.STRING_LITERAL:
                        {
                            string testSource = GetIdentifierFromLine(line, startIndex, endIndex);
                            if (testSource.Match_CS(search))
                            {
                                var found = new NSISDropDownMember(importanceToken, token, testSource, GetTextSpanFromLine(lineIndex, startIndex, endIndex), 241);
                                foundReferences.Add(found);
                            }
                            else if (testSource.Contains("$") || testSource.Contains("${"))
                            {
                                // A string that contains '$' but does not match as a whole is
                                // scanned again as its own source, at most three levels deep. Its
                                // cleaned text starts after the opening quote, so column =
                                // startIndex + 1 maps inner position 0 back into this line. The
                                // recursion replaces the shared scanner's source, so the outer
                                // line is set again from endIndex + 1 to carry on after the
                                // string.
                                if (depth < 3)
                                {
                                    ScanLineForReference(testSource, lineIndex, search, ref foundReferences, depth + 1, startIndex + 1);
                                    // the shared scanner read the string: this line goes on after it
                                    mScanner.SetSource(line, endIndex + 1);
                                }
                            }
                            break;
                        }
                    #endregion
                    #region identifier
                    case LanguageToken.IDENTIFIER:
                        {
                            string test = GetIdentifierFromLine(line, startIndex, endIndex);
                            // A /GLOBAL word is skipped so that the following name is compared. At
                            // depth 0 a match is recorded with glyph 241. Inside a string, the
                            // first identifier match is not recorded; instead, depth for the rest
                            // of this call drops to 0, so later identifier matches are recorded,
                            // and later variable matches take GetImageIndex's default glyph.
                            if (test.Contains_IC("/GLOBAL"))
                            {
                                token = (LanguageToken)mScanner.GetNext(ref state, out startIndex, out endIndex);
                                test = GetIdentifierFromLine(line, startIndex, endIndex);
                            }
                            if (test.Match_CS(search))
                            {
                                if (depth == 0)
                                {
                                    var found = new NSISDropDownMember(importanceToken, token, test, GetTextSpanFromLine(lineIndex, startIndex, endIndex), 241);
                                    foundReferences.Add(found);
                                }
                                else
                                {
                                    depth = 0;
                                    continue;
                                }
                            }
                            break;
                        }
                        #endregion
                }
            }
        }

        /// <summary>
        /// Produces the one dropdown entry a line defines, or null. Each recognised construct
        /// overwrites nsisMember, so when a line has several, the last one wins. Page lines with a
        /// PARAMETER after the keyword create no entry and only add a CustomPage. fontAttributes
        /// builds up across tokens of the line.
        /// </summary>
        private NSISDropDownMember ScanSingleLineAndGetMember(string line, int lineIndex)
        {
            NSISDropDownMember nsisMember = null;

            int state = 0;
            int startIndex;
            int endIndex;
            DROPDOWNFONTATTR fontAttributes = DROPDOWNFONTATTR.FONTATTR_PLAIN;

            mScanner.SetSource(line, 0);
            for (LanguageToken token = (LanguageToken)mScanner.GetNext(ref state, out startIndex, out endIndex); token != LanguageToken.DONE;
                    token = (LanguageToken)mScanner.GetNext(ref state, out startIndex, out endIndex))
            {
                LanguageToken importanceToken = token;

                switch (token)
                {
                    #region var global "$0" 10
                    case LanguageToken.VAR:
                        {
                            token = (LanguageToken)mScanner.GetNext(ref state, out startIndex, out endIndex);
                            if (token == LanguageToken.IDENTIFIER || token == LanguageToken.STRING_LITERAL)
                            {
                                string globality = GetIdentifierFromLine(line, startIndex, endIndex);
                                // "Var /GLOBAL name" records the token after the flag, with glyph
                                // GetImageIndex(VAR) + 15 = 232, in bold. A plain "Var name" gets
                                // 217, not bold.
                                if (globality.Contains_IC("/GLOBAL"))
                                {
                                    token = (LanguageToken)mScanner.GetNext(ref state, out startIndex, out endIndex);
                                    nsisMember = new NSISDropDownMember(importanceToken, token, GetIdentifierFromLine(line, startIndex, endIndex),
                                        GetTextSpanFromLine(lineIndex, startIndex, endIndex), GetImageIndex(importanceToken) + 15, DROPDOWNFONTATTR.FONTATTR_BOLD);
                                }
                                else
                                {
                                    nsisMember = new NSISDropDownMember(importanceToken, token, globality, GetTextSpanFromLine(lineIndex, startIndex, endIndex),
                                        GetImageIndex(importanceToken));
                                }
                            }
                            // When the token after the name is not a PARAMETER, the entry already
                            // built stands. Otherwise the token after the PARAMETER replaces it as
                            // a bold entry with glyph 232.
                            if (token != LanguageToken.PARAMETER) continue;

                            // a variable cannot be a lexer's parameter
                            token = (LanguageToken)mScanner.GetNext(ref state, out startIndex, out endIndex);
                            nsisMember = new NSISDropDownMember(importanceToken, token, GetIdentifierFromLine(line, startIndex, endIndex), GetTextSpanFromLine(lineIndex, startIndex, endIndex),
                                GetImageIndex(importanceToken) + 15, DROPDOWNFONTATTR.FONTATTR_BOLD);
                            break;
                        }
                    #endregion
                    #region function 9
                    case LanguageToken.FUNCTION:
                        {
                            token = (LanguageToken)mScanner.GetNext(ref state, out startIndex, out endIndex);
                            switch (token)
                            {
                                case LanguageToken.IDENTIFIER:
                                case LanguageToken.STRING_LITERAL:
                                case LanguageToken.CALLBACK:
                                    break;
                                default:
                                    continue;
                            }

                            string functionName = GetIdentifierFromLine(line, startIndex, endIndex);
                            if (functionName == String.Empty)
                            {
                                functionName = String.Format("{0} (line {1})", coUnnamedFunction, lineIndex);
                            }

                            if (functionName.Length > 0 && functionName[0] == '.')
                            {
                                fontAttributes = DROPDOWNFONTATTR.FONTATTR_UNDERLINE;
                            }
                            if (functionName.Contains("un."))
                            {
                                fontAttributes |= DROPDOWNFONTATTR.FONTATTR_ITALIC;
                            }

                            // handle page icon for page functions
                            var imageIndex = (token == LanguageToken.CALLBACK ? 221 : GetImageIndex(importanceToken));

                            // The first CustomPage whose IsPageFunction accepts the name switches
                            // the glyph to GetImageIndex(PAGE) = 233, and adds italic when that
                            // page is Uninst. Only pages from lines above this one are in the list
                            // during a full scan.
                            for (int i = 0; i < mCustomPages.Count; i++)
                            {
                                if (mCustomPages[i].IsPageFunction(functionName))
                                {
                                    imageIndex = GetImageIndex(LanguageToken.PAGE);

                                    if (!mCustomPages[i].Uninst) break;
                                    fontAttributes |= DROPDOWNFONTATTR.FONTATTR_ITALIC;
                                    break;
                                }
                            }

                            nsisMember = new NSISDropDownMember(importanceToken, token, functionName, GetTextSpanFromLine(lineIndex, startIndex, endIndex), imageIndex, fontAttributes);
                            break;
                        }
                    #endregion
                    #region macro mymacro 11
                    case LanguageToken.MACRO:
                        {
                            token = (LanguageToken)mScanner.GetNext(ref state, out startIndex, out endIndex);
                            switch (token)
                            {
                                case LanguageToken.IDENTIFIER:
                                case LanguageToken.STRING_LITERAL:
                                case LanguageToken.CALLBACK:
                                    break;
                                default:
                                    continue;
                            }

                            // The test is on the whole line text, so a line with "!macro" anywhere
                            // makes the entry italic. "!insertmacro" does not contain that
                            // substring.
                            if (line.Contains("!macro"))
                            {
                                fontAttributes |= DROPDOWNFONTATTR.FONTATTR_ITALIC;
                            }

                            string macroName = GetIdentifierFromLine(line, startIndex, endIndex);
                            nsisMember = new NSISDropDownMember(importanceToken, token, macroName, GetTextSpanFromLine(lineIndex, startIndex, endIndex),
                                GetImageIndex(importanceToken), fontAttributes);

                            break;
                        }
                    #endregion
                    #region label  10
                    case LanguageToken.LABEL:
                        {
                            string label = GetIdentifierFromLine(line, startIndex, endIndex);
                            if (label.Length > 0 && label[0] == '.')
                            {
                                fontAttributes = DROPDOWNFONTATTR.FONTATTR_BOLD;
                            }
                            if (label.Contains("un."))
                            {
                                fontAttributes |= DROPDOWNFONTATTR.FONTATTR_ITALIC;
                            }

                            // The label keeps the trailing colon of the token. FindAllReferences
                            // and GetMemberFromLineAndPosition both work around this form.
                            nsisMember = new NSISDropDownMember(importanceToken, token, label, GetTextSpanFromLine(lineIndex, startIndex, endIndex), GetImageIndex(importanceToken), fontAttributes);
                            break;
                        }
                    #endregion
                    #region section() 18
                    case LanguageToken.SECTION:
                        {
                            token = (LanguageToken)mScanner.GetNext(ref state, out startIndex, out endIndex);
                            if (!(token == LanguageToken.IDENTIFIER || token == LanguageToken.STRING_LITERAL || token == LanguageToken.CALLBACK ||
                                token == LanguageToken.UNDEFINED))
                                continue;


                            string sectionName = GetIdentifierFromLine(line, startIndex, endIndex);
                            // An UNDEFINED "-" token is joined with the token after it, so
                            // "Section -Post" gives "-Post". The dash handling further down then
                            // strips it to "Post" and grays the entry.
                            if (token == LanguageToken.UNDEFINED && sectionName == "-")
                            {
                                token = (LanguageToken)mScanner.GetNext(ref state, out startIndex, out endIndex);
                                sectionName += GetIdentifierFromLine(line, startIndex, endIndex);
                            }

                            if (token == LanguageToken.IDENTIFIER)
                            {
                                // The /o flag is skipped and the next token becomes the name. The
                                // span then covers that name token.
                                if (sectionName == "/o" ||
                                    sectionName == "/O")
                                {
                                    // parameter
                                    token = (LanguageToken)mScanner.GetNext(ref state, out startIndex, out endIndex);
                                    sectionName = GetIdentifierFromLine(line, startIndex, endIndex);
                                }
                            }

                            // Worked cases: an empty name gives the gray "<Unnamed section> (line
                            // N)". "-" alone gives "<Unnamed invisible section> (line N)", in
                            // gray. "-Post" gives "Post", in gray. "!Core" gives "Core", in bold.
                            // ".onInit" stays as it is, in bold. The checks run in this order on
                            // the name as it stands after each step, so "-!X" becomes "X" in bold.
                            if (sectionName == String.Empty)
                            {
                                sectionName = String.Format("{0} (line {1})", coUnnamedSection, lineIndex);
                                fontAttributes = DROPDOWNFONTATTR.FONTATTR_GRAY;
                            }

                            if (sectionName.Length > 0 && sectionName[0] == '-')
                            {
                                if (sectionName.Length == 1)
                                {
                                    sectionName = String.Format("{0} (line {1})", coUnnamedInvisibleSection, lineIndex);
                                }
                                else
                                {
                                    sectionName = sectionName.Substring(1, sectionName.Length - 1);
                                }
                                fontAttributes = DROPDOWNFONTATTR.FONTATTR_GRAY;
                            }

                            if (sectionName.Length > 0 && sectionName[0] == '!')
                            {
                                sectionName = sectionName.Substring(1, sectionName.Length - 1);
                                fontAttributes = DROPDOWNFONTATTR.FONTATTR_BOLD;
                            }

                            if (sectionName.Length > 0 && sectionName[0] == '.')
                            {
                                fontAttributes = DROPDOWNFONTATTR.FONTATTR_BOLD;
                            }

                            // Italic is added on top of the earlier attributes when the final name
                            // contains "un.", or when Contains_IC finds "uninstall" in it.
                            if (sectionName.Contains("un.") || sectionName.Contains_IC("uninstall"))
                            {
                                fontAttributes |= DROPDOWNFONTATTR.FONTATTR_ITALIC;
                            }

                            // The span is that of the last token read, which is the name token
                            // after any "-" or /o token.
                            nsisMember = new NSISDropDownMember(importanceToken, token, sectionName, GetTextSpanFromLine(lineIndex, startIndex, endIndex), GetImageIndex(importanceToken), fontAttributes);
                            break;
                        }
                    #endregion
                    #region SectionGroup 18
                    case LanguageToken.SECTION_GROUP:
                        {
                            token = (LanguageToken)mScanner.GetNext(ref state, out startIndex, out endIndex);
                            switch (token)
                            {
                                case LanguageToken.IDENTIFIER:
                                case LanguageToken.STRING_LITERAL:
                                case LanguageToken.CALLBACK:
                                    break;
                                default:
                                    continue;
                            }

                            nsisMember = new NSISDropDownMember(importanceToken, token, GetIdentifierFromLine(line, startIndex, endIndex), GetTextSpanFromLine(lineIndex, startIndex, endIndex),
                                GetImageIndex(importanceToken));
                            break;
                        }
                    #endregion
                    #region custom pages 5
                    case LanguageToken.PAGE:
                        {
                            string page = GetIdentifierFromLine(line, startIndex, endIndex);
                            token = (LanguageToken)mScanner.GetNext(ref state, out startIndex, out endIndex);
                            // When a PARAMETER follows the Page keyword, the next two tokens, when
                            // they are identifiers or strings, become CreatorFunction and
                            // LeaveFunction. Each token is consumed whether or not it qualifies. A
                            // keyword that Match_IC finds equal to "UninstPage" marks the page
                            // Uninst. No dropdown entry comes from this form.
                            if (token == LanguageToken.PARAMETER)
                            {
                                var cp = new CustomPage();
                                token = (LanguageToken)mScanner.GetNext(ref state, out startIndex, out endIndex);
                                if (token == LanguageToken.IDENTIFIER || token == LanguageToken.STRING_LITERAL)
                                {
                                    cp.CreatorFunction = GetIdentifierFromLine(line, startIndex, endIndex);
                                }

                                token = (LanguageToken)mScanner.GetNext(ref state, out startIndex, out endIndex);
                                if (token == LanguageToken.IDENTIFIER || token == LanguageToken.STRING_LITERAL)
                                {
                                    cp.LeaveFunction = GetIdentifierFromLine(line, startIndex, endIndex);
                                }

                                if (page.Match_IC("UninstPage"))
                                {
                                    cp.Uninst = true;
                                }

                                mCustomPages.Add(cp);
                            }
                            else
                            {
                                // Otherwise the token is the page name and becomes the entry. Here
                                // a name containing "un." sets italic outright instead of adding
                                // it to earlier attributes.
                                switch (token)
                                {
                                    case LanguageToken.IDENTIFIER:
                                    case LanguageToken.STRING_LITERAL:
                                    case LanguageToken.CALLBACK:
                                        break;
                                    default:
                                        continue;
                                }

                                page = GetIdentifierFromLine(line, startIndex, endIndex);
                                if (page.Contains("un."))
                                {
                                    fontAttributes = DROPDOWNFONTATTR.FONTATTR_ITALIC;
                                }

                                nsisMember = new NSISDropDownMember(importanceToken, token, page, GetTextSpanFromLine(lineIndex, startIndex, endIndex),
                                    GetImageIndex(importanceToken), fontAttributes);
                            }
                            break;
                        }
                        #endregion
                }
            }

            // Null means the line defines nothing listed. This holds for blank lines, lines the
            // scan loop skips, and the custom Page form.
            return nsisMember;
        }

        public static List<string> ProcessFunctionParameters(string functionParameters)
        {
            var returnVal = new List<string>(12);
            // Splits on single spaces only, so runs of spaces yield empty entries. For example, "a
            // b" gives "a", "", "b". Each piece is trimmed of other whitespace such as tabs.
            string[] tmpParameters = functionParameters.Split(' ');
            for (int i = 0; i < tmpParameters.Length; i++)
            {
                returnVal.Add(tmpParameters[i].Trim());
            }
            return returnVal;
        }

        private int GetImageIndex(LanguageToken importanceToken)
        {
            // Any token without its own case, including VARIABLE, gets 1.
            // ScanSingleLineAndGetMember adds 15 to the VAR value for global variables.
            switch (importanceToken)
            {
                case LanguageToken.VAR:
                    return 217;
                case LanguageToken.FUNCTION:
                    return 220;
                case LanguageToken.LABEL:
                    return 227;
                case LanguageToken.SECTION:
                    return 230;
                case LanguageToken.PAGE:
                    return 233;
                case LanguageToken.SECTION_GROUP:
                    return 228;
                case LanguageToken.MACRO:
                    return 225;
                default:
                    return 1;
            }
        }

        private TextSpan GetTextSpanFromLine(int lineIndex, int start, int end)
        {
            TextSpan tSpan;
            tSpan.iStartIndex = start;
            tSpan.iEndIndex = end;
            // Spans never cross lines. The end index is the scanner's inclusive end, passed on
            // unchanged apart from any offset the caller adds.
            tSpan.iEndLine = tSpan.iStartLine = lineIndex;

            return tSpan;
        }

        public static string GetIdentifierFromLine(string line, int start, int end)
        {
            // The scanner's end index is inclusive, hence the + 1. The token "My App" including
            // its quotes becomes " My App " and then "My App"; quotes inside the token also turn
            // into spaces.
            var identifier = line.Substring(start, end - start + 1);
            return CleanIdentifier(identifier);
        }

        private static readonly string[] coStopChars = { " ", "!", "\"", "#", "$", "%", "&", "'", "(", ")", "*", "+", "-", "/", "\\", ",", ".", ":", ";", "<", "=", ">", "?", "[", "]", "^", "`", "{", "|", "}", "~" };

        private string GetStringIdentifierFromLine(string identifier, int column)
        {
            int start = column;
            int end = column;

            var stopChars = new char[coStopChars.Length];
            for (int c = 0; c < coStopChars.Length; c++) stopChars[c] = coStopChars[c][0];

            // Grows the word from column until a stop character is hit on each side. For
            // "$INSTDIR\app" at column 3, the left walk stops on '$' at 0 and start becomes 1; the
            // right walk stops on '\' at 8. The result is "INSTDIR". Letters, digits, underscores
            // and anything IsChStopChar rejects do not end the word.
            while (!IsChStopChar(stopChars, identifier[start]))
            {
                start--;
                if (start < 0) break;
            }
            start++;

            while (!IsChStopChar(stopChars, identifier[end]))
            {
                end++;
                if (end > identifier.Length - 1) break;
            }

            var value = String.Empty;
            // When the character at column is itself a stop character, start ends at column + 1
            // and end at column, and the empty string is returned.
            if (end > start)
            {
                value = identifier.Substring(start, end - start);
            }
            return value;
        }

        private bool IsChStopChar(char[] allStopChars, char ch)
        {
            // Characters below a space, such as tabs, never count as stop characters, so they stay
            // inside a word.
            if (ch < ' ') return false;

            bool found = false;
            for (int i = 0; i < allStopChars.Length; i++)
            {
                if (ch == allStopChars[i])
                {
                    found = true;
                    break;
                }
            }

            return found;
        }

        private static string CleanIdentifier(string identifier)
        {
            return identifier.Replace('"', ' ').Trim();
        }

        public void SortClearAndFillDropDownTypes()
        {
            var sortedLabels = new ArrayList();
            var sortedGroups = new ArrayList();
            var sortedSections = new ArrayList();

            NSISDropDownMember value = null;

            // separate all found tokens into sorted arrays 
            for (int i = 0; i < mDropDownTypes.Count; i++)
            {
                // Entries are split by ImportanceToken. An entry with any other token fits none of
                // the three lists, and when the list is rebuilt it is dropped; only the count
                // mismatch is traced.
                value = mDropDownTypes[i] as NSISDropDownMember;
                if (value.ImportanceToken == LanguageToken.LABEL) sortedLabels.Add(value);
                if (value.ImportanceToken == LanguageToken.SECTION_GROUP) sortedGroups.Add(value);
                if (value.ImportanceToken == LanguageToken.SECTION) sortedSections.Add(value);
            }

            if ((sortedLabels.Count + sortedGroups.Count + sortedSections.Count) != mDropDownTypes.Count)
            {
                Trace.WriteLine("[NSISProject] SortClearAndFillDropDownTypes() - some item is missing!");
            }

            // sort individually the sorted arrays
            sortedLabels.Sort();
            sortedGroups.Sort();
            sortedSections.Sort();

            // clear and fill the list with the sorted arrays
            mDropDownTypes.Clear();
            // Each group is ordered by the elements' own comparison. The list is then rebuilt as
            // sections first, then groups, then labels.
            for (int i = 0; i < sortedSections.Count; i++)
            {
                value = sortedSections[i] as NSISDropDownMember;
                mDropDownTypes.Add(value);
            }
            for (int i = 0; i < sortedGroups.Count; i++)
            {
                value = sortedGroups[i] as NSISDropDownMember;
                mDropDownTypes.Add(value);
            }
            for (int i = 0; i < sortedLabels.Count; i++)
            {
                value = sortedLabels[i] as NSISDropDownMember;
                mDropDownTypes.Add(value);
            }
        }

        public void SortClearAndFillDropDownMembers()
        {
            var sortedFunctions = new ArrayList();
            var sortedVariables = new ArrayList();
            var sortedMacros = new ArrayList();
            NSISDropDownMember value = null;

            // separate all found tokens into sorted arrays 
            for (int i = 0; i < mDropDownMembers.Count; i++)
            {
                // Same scheme as for the types: functions first, then variables, then macros, each
                // group sorted. Entries with other tokens are dropped after the trace line.
                value = mDropDownMembers[i] as NSISDropDownMember;
                if (value.ImportanceToken == LanguageToken.FUNCTION) sortedFunctions.Add(value);
                if (value.ImportanceToken == LanguageToken.VAR) sortedVariables.Add(value);
                if (value.ImportanceToken == LanguageToken.MACRO) sortedMacros.Add(value);
            }

            if ((sortedFunctions.Count + sortedVariables.Count + sortedMacros.Count) != mDropDownMembers.Count)
            {
                Trace.WriteLine("[NSISProject] SortClearAndFillDropDownMembers() - some item is missing!");
            }

            // sort individually the sorted arrays
            sortedFunctions.Sort();
            sortedVariables.Sort();
            sortedMacros.Sort();

            mDropDownMembers.Clear();
            for (int i = 0; i < sortedFunctions.Count; i++)
            {
                value = sortedFunctions[i] as NSISDropDownMember;
                mDropDownMembers.Add(value);
            }
            for (int i = 0; i < sortedVariables.Count; i++)
            {
                value = sortedVariables[i] as NSISDropDownMember;
                mDropDownMembers.Add(value);
            }
            for (int i = 0; i < sortedMacros.Count; i++)
            {
                value = sortedMacros[i] as NSISDropDownMember;
                mDropDownMembers.Add(value);
            }
        }

        // Process the supplied buffer and populate the two combo boxes in this case
        //  by parsing the text for instances of a labeled construct.
        public override bool OnSynchronizeDropdowns(LanguageService languageService, IVsTextView textView, int line, int column, ArrayList dropDownTypes, ArrayList dropDownMembers, ref int selectedType, ref int selectedMember)
        {
            // Returning true forces the dropdowns to refresh. On the first call, or when the line
            // count changed, the lists are rebuilt and true is returned. Otherwise only an entry
            // renamed under the caret is swapped, and the result is true when that happened or
            // when the selection moved.
            bool bForceUpdate = false;

            if (mWasInitialized == false)
            {
                // this is first line
                SortClearAndFillDropDownTypes();
                // The caller's lists are appended to without clearing. They receive the sorted
                // private lists in the same order, which keeps indices matched for later
                // replacements.
                for (int i = 0; i < mDropDownTypes.Count; i++)
                {
                    dropDownTypes.Add(mDropDownTypes[i]);
                }
                SortClearAndFillDropDownMembers();
                for (int i = 0; i < mDropDownMembers.Count; i++)
                {
                    dropDownMembers.Add(mDropDownMembers[i]);
                }


                mWasInitialized = true;
                bForceUpdate = mWasInitialized;
                SelectAtLine(dropDownTypes, dropDownMembers, line, ref selectedType, ref selectedMember);
                return bForceUpdate;
            }
            
            // get the whole buffer, and the current line of buffer
            IVsTextLines textlinesBuffer = null;
            textView.GetBuffer(out textlinesBuffer);
            string currentLine = string.Empty;
            int length = 0;
            int linesCount = 0;

            textlinesBuffer.GetLengthOfLine(line, out length);
            // get the current line that user is editing
            textlinesBuffer.GetLineText(line, 0, line, length, out currentLine);
            // count all lines in textView
            textlinesBuffer.GetLineCount(out linesCount);

            // are the number of lines same as last time ? (only 1 dropdown member/type will change at any given time, unless number of lines changes)
            if (linesCount != mNsisLanguageService.LinesCount)
            {
                // hmm, number of lines changed - completely rescan all lines
                
                ScanAllLinesAndFillDropDowns(ref textlinesBuffer);

                // clear our two dropdowns, and fill them with updated info from above scan
                dropDownTypes.Clear();
                // The line count differs from the count stored by the last full scan, so positions
                // may have shifted. Everything is scanned, sorted and copied again, and the
                // refresh is forced.
                dropDownMembers.Clear();

                SortClearAndFillDropDownTypes();
                for (int i = 0; i < mDropDownTypes.Count; i++)
                {
                    dropDownTypes.Add(mDropDownTypes[i]);
                }
                SortClearAndFillDropDownMembers();
                for (int i = 0; i < mDropDownMembers.Count; i++)
                {
                    dropDownMembers.Add(mDropDownMembers[i]);
                }

                // we need to force update, because we are not 100% sure that our special token (which triggered the change)
                // is exactly the same as we are sending to the OnSynchronizeDropbox()
                SelectAtLine(dropDownTypes, dropDownMembers, line, ref selectedType, ref selectedMember);
                return true;
            }


            // Our number of lines is still the same, we just need to process the latest line change
            // if there are any concrete changes, we just replace an entry on the appropriate list

            // get importance and token of current line
            var lineMember = GetImportanceTokenFromLinePosition(currentLine, line, column);
            NSISDropDownMember member = null;

            // With the line count unchanged, only a construct whose new span covers the caret is
            // considered. It replaces the entry on the same line whose old span also covers the
            // caret, and only when the label differs. A construct typed where no entry existed is
            // not added until the line count changes.
            if (lineMember != null)
            {
                // the current line contains an important keyword at the cursor position
                if (lineMember.IsTypeMember)
                {
                    // look for the type entry on this line
                    for (int i = 0; i < mDropDownTypes.Count; i++)
                    {
                        member = mDropDownTypes[i] as NSISDropDownMember;
                        if (member.Span.iStartLine == line && (member.Span.iStartIndex <= column) && column <= member.Span.iEndIndex)
                        {
                            // in case label's name was edited, replace it with new value
                            if (lineMember.Label != member.Label)
                            {
                                // The same index is written into both lists, which relies on them
                                // having been filled in the same order. The replaced entry stays
                                // in its old sorted place until the next full rescan.
                                mDropDownTypes[i] = lineMember;
                                dropDownTypes[i] = lineMember;
                                bForceUpdate = true;
                            }
                            break;
                        }
                    }
                }
                else
                {
                    // we need to check whether this is the member we should be updating
                    for (int i = 0; i < mDropDownMembers.Count; i++)
                    {
                        member = mDropDownMembers[i] as NSISDropDownMember;
                        if (member.Span.iStartLine == line && (member.Span.iStartIndex <= column) && column <= member.Span.iEndIndex)
                        {
                            // in case name was edited, replace it with new value
                            if (lineMember.Label != member.Label)
                            {
                                mDropDownMembers[i] = lineMember;
                                dropDownMembers[i] = lineMember;
                                bForceUpdate = true;
                            }
                            break;
                        }
                    }
                }
            }
            // || evaluates its left side first, so SelectAtLine always runs and updates both
            // selections, even when a replacement already forces the refresh.
            return SelectAtLine(dropDownTypes, dropDownMembers, line, ref selectedType, ref selectedMember) || bForceUpdate;
        }

        // select in each list the entry defined nearest above the caret's line; true when the selection changed
        private static bool SelectAtLine(ArrayList dropDownTypes, ArrayList dropDownMembers, int line, ref int selectedType, ref int selectedMember)
        {
            // Each list gets the entry defined nearest above or on the caret line, or -1 when none
            // is. Changed is true when either index differs from what the caller passed in.
            int type = GetEntryAboveLine(dropDownTypes, line);
            int member = GetEntryAboveLine(dropDownMembers, line);
            bool changed = type != selectedType || member != selectedMember;
            selectedType = type;
            selectedMember = member;
            return changed;
        }

        private static int GetEntryAboveLine(ArrayList dropDownList, int line)
        {
            int entry = -1;
            for (int i = 0; i < dropDownList.Count; i++)
            {
                int startLine = (dropDownList[i] as NSISDropDownMember).Span.iStartLine;
                if (startLine <= line && (entry == -1 || startLine > (dropDownList[entry] as NSISDropDownMember).Span.iStartLine))
                {
                    entry = i;
                }
            }
            return entry;
        }

        // Only the line and some context is known...
        public NSISDropDownMember GetImportanceTokenFromLinePosition(string line, int lineIndex, int column)
        {
            NSISDropDownMember nsisMember = ScanSingleLineAndGetMember(line, lineIndex);
            if (nsisMember == null)
            {
                return null;
            }

            // The entry counts only when the caret column lies inside its inclusive span, so a
            // caret elsewhere on a defining line gives null.
            if (nsisMember.Span.iStartIndex <= column && column <= nsisMember.Span.iEndIndex)
            {
                return nsisMember;
            }

            return null;
        }

        /// <summary>
        /// Resolves the token under column to a listed member, or to a PREPROCESSOR entry for an
        /// included file name. Tokens whose inclusive span does not cover column are skipped, and
        /// the first successful lookup ends the scan. Returned members are copies from
        /// WithDollarSign.
        /// </summary>
        public NSISDropDownMember GetMemberFromLineAndPosition(string line, int column)
        {
            NSISDropDownMember nsisMember = null;

            int state = 0, startIndex, endIndex;

            bool found = false;
            var word = string.Empty;

            mScanner.SetSource(line, 0);

            // will process the tokens of the line and resolve the one at the column WHERE user clicked
            for (LanguageToken token = (LanguageToken)mScanner.GetNext(ref state, out startIndex, out endIndex); token != LanguageToken.DONE;
                    token = (LanguageToken)mScanner.GetNext(ref state, out startIndex, out endIndex))
            {
                // check that a valid column was provided by caller, and that we don't exceed it
                if (!(startIndex <= column && column <= endIndex)) continue;

                string value;
                // For a string naming an .nsh or .nsi file, the whole cleaned string is the word.
                // For any other string, only the word around the caret inside the raw text is
                // taken, so in "Path ${VERSION}" with the caret on VERSION the word is "VERSION",
                // without the "${".
                if (token == LanguageToken.STRING_LITERAL)
                {
                    value = line.Substring(startIndex, endIndex - startIndex + 1);
                    if (value.Contains_IC(".nsh") || value.Contains_IC(".nsi"))
                    {
                        word = GetIdentifierFromLine(line, startIndex, endIndex);
                    }
                    else
                    {
                        word = GetStringIdentifierFromLine(value, (column - startIndex));
                    }
                }
                else
                {
                    word = GetIdentifierFromLine(line, startIndex, endIndex);
                }

                // unlikely, but just in case
                if (string.IsNullOrEmpty(word))
                {
                    return null;
                }

                string variable = null;
                // A second form of the word is derived for lookup. "$INSTDIR" gives "INSTDIR", and
                // "${VERSION}" (length 10) gives Substring(2, 7) = "VERSION". A VARIABLE token
                // then uses that stripped form as the word itself.
                if (word.Length > 1)
                {
                    if (word[0] == '$' &&
                        word[1] != '{')
                    {
                        variable = word.Substring(1, word.Length - 1);
                    }
                    else if (word[0] == '$' &&
                        word[1] == '{')
                    {
                        variable = word.Substring(2, word.Length - 3);
                    }
                    if (token == LanguageToken.VARIABLE) word = variable;
                    if (token == LanguageToken.LABEL) variable = word.Substring(0, word.Length - 1);
                    // A label token "done:" is also tried as "done". A plain identifier such as
                    // "done" is tried as "done:", which matches label entries because they keep
                    // their colon.
                    if (token == LanguageToken.IDENTIFIER && string.IsNullOrEmpty(variable)) variable = word + ":";
                }

                if (word.Contains_IC(".nsh") || word.Contains_IC(".nsi"))
                {
                    TextSpan ts;

                    ts.iStartLine = ts.iEndLine = 0;
                    ts.iStartIndex = 0;
                    ts.iEndIndex = 1;
                    nsisMember = new NSISDropDownMember(LanguageToken.PREPROCESSOR, LanguageToken.PREPROCESSOR, word, ts, 0);
                    break;
                }

                // iterate over all defined code members (functions/macros/logicalTokens) and check if this is one of them
                for (int i = 0; i < mDropDownMembers.Count; i++)
                {
                    // Members are tried before types, and within each list the first Match_IC hit
                    // wins. Types are searched only when a second form of the word exists, and for
                    // them the second form is tried before the word itself.
                    if (((mDropDownMembers[i] as NSISDropDownMember).Label).Match_IC(word))
                    {
                        nsisMember = WithDollarSign(mDropDownMembers[i] as NSISDropDownMember);

                        found = true;
                        break;
                    }
                    else if (!string.IsNullOrEmpty(variable) && ((mDropDownMembers[i] as NSISDropDownMember).Label).Match_IC(variable))
                    {
                        nsisMember = WithDollarSign(mDropDownMembers[i] as NSISDropDownMember);

                        found = true;
                        break;
                    }
                }

                if (found == false && string.IsNullOrEmpty(variable) == false)
                {
                    for (int i = 0; i < mDropDownTypes.Count; i++)
                    {
                        if (((mDropDownTypes[i] as NSISDropDownMember).Label).Match_IC(variable))
                        {
                            nsisMember = WithDollarSign(mDropDownTypes[i] as NSISDropDownMember);

                            found = true;
                            break;
                        }
                        else if (((mDropDownTypes[i] as NSISDropDownMember).Label).Match_IC(word))
                        {
                            nsisMember = WithDollarSign(mDropDownTypes[i] as NSISDropDownMember);

                            found = true;
                            break;
                        }
                    }
                }
                if (found)
                {
                    break;
                }
            }

            return nsisMember;
        }

        // increase by 1 so that we can take into account the possible dollar sign, in a copy: the listed member keeps its span
        private static NSISDropDownMember WithDollarSign(NSISDropDownMember member)
        {
            TextSpan e = member.Span;
            e.iEndIndex = e.iEndIndex + 1;
            return new NSISDropDownMember(member.ImportanceToken, member.Token, member.Label, e, member.Glyph, member.FontAttr);
        }

        /// <summary>
        /// Gives out the same scanner these methods use. Any scan made here replaces its source, so
        /// a caller holding it across such calls finds it on another line.
        /// </summary>
        public Scanner GetScanner()
        {
            return mScanner;
        }
    }
}
