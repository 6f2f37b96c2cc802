using System;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Package;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.Win32;
using veldaTra.InnoSetupLanguage;
using veldaTra.InnoSetupProject;
using VisualInstaller.Tests.InnoSetup;
using VisualStudioStandIn;
using Xunit;

namespace VisualInstaller.Tests.InnoSetupNavigation
{
    /// <summary>
    /// Issue 14: the Inno Setup navigation bars, Go To Definition, includes, and the service's
    /// reference calls, from the package's start in the Visual Studio stand-in. The licence
    /// refuses, so the bars' scan finds nothing; the tests of what rests on it begin behind that
    /// check (InnoSetupLanguageServiceTests.BehindTheCheck runs the scan it guards).
    /// </summary>
    public class InnoSetupNavigationTests
    {
        /// <summary>
        /// The sample tests/InnoSetupNavigation/Setup.iss (lines 0-based): two defines (0, 1), an
        /// include of Common.iss beside it (2) and one of the compiler's folder (3), [Setup] (4),
        /// [Files] (9), [Code] (12) with a type (14), variables (16, a tab before 17, three names
        /// in 18), Twice (20), CurStepChanged (25) with a local variable (27) and the uses (29-32).
        /// </summary>
        private static readonly string Sample = Path.Combine(Path.GetDirectoryName(typeof(InnoSetupNavigationTests).Assembly.Location), "InnoSetupNavigation");

        public InnoSetupNavigationTests()
        {
            // The value is dropped; the property is read only for what reading it sets up.
            TestEnvironment.InstallPath.ToString();
        }

        private static VisualStudioHost Editing(bool barsOff = false)
        {
            // A new folder for each host, so renames and edits never reach the sample.
            string folder = TestEnvironment.NewFolder("innonav");
            foreach (string file in new[] { "Setup.iss", "Common.iss" })
                File.Copy(Path.Combine(Sample, file), Path.Combine(folder, file));
            var host = new VisualStudioHost(null);
            host.LoadPackage("veldaTra.InnoSetupProject");
            // Tools/Options, Text Editor, InnoSetup Language: the navigation bar on or off
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\VisualStudio\17.0\Text Editor\InnoSetup Language"))
            {
                key.SetValue("Dropdown Bar", barsOff ? 0 : 1);
                host.Edit(Path.Combine(folder, "Setup.iss"));
                // The value is removed right after Edit. Only its state while the file opens
                // counts for the host returned.
                key.DeleteValue("Dropdown Bar");
            }
            return host;
        }

        private static string[] Entries(VisualStudioHost host, int combo)
        {
            uint count, type;
            IntPtr images;
            // Only the count is used; type and images are dropped.
            host.DropdownBar.Client.GetComboAttributes(combo, out count, out type, out images);
            return Enumerable.Range(0, (int)count).Select(i =>
            {
                string text;
                host.DropdownBar.Client.GetEntryText(combo, i, out text);
                return text;
            }).ToArray();
        }

        private static int[] Caret(VisualStudioHost host)
        {
            return new[] { host.View.CaretLine, host.View.CaretColumn };
        }

        /// <summary>Go To Definition at a position: the span it leads to (null when it leads nowhere).</summary>
        private static int[] Goto(VisualStudioHost host, int line, int col)
        {
            TextSpan span;
            string url = host.Parse(ParseReason.Goto, line, col).Goto(VSConstants.VSStd97CmdID.GotoDefn, (IVsTextView)host.View.Com, line, col, out span);
            // Go To Definition leads only into the script itself, or nowhere.
            Assert.True(url == null || url == new Uri(host.View.Buffer.Document.FullName).AbsoluteUri);
            // Unlike References, the end index here is one past the name: Twice at 9-13 gives 20,
            // 9, 20, 14.
            return url == null ? null : new[] { span.iStartLine, span.iStartIndex, span.iEndLine, span.iEndIndex };
        }

        /// <summary>The references FindAllReferences found at a position: line, start and end (inclusive) of each.</summary>
        private static int[][] References(VisualStudioHost host, int line, int col)
        {
            host.View.SetCaretPos(line, col);
            host.FindReferences("");
            // Each reference's end is inclusive.
            return Enumerable.Range(0, host.References.Count).Select(i => ((DropDownMember)host.ReferenceMember(i)).Span)
                .Select(s => new[] { s.iStartLine, s.iStartIndex, s.iEndIndex }).ToArray();
        }

        private static object Field(object o, string name)
        {
            return o.GetType().GetField(name).GetValue(o);
        }

        [Fact]
        public void NavigationBarsListTheScriptAndChoosingMovesTheCaret()
        {
            var host = Editing();
            InnoSetupLanguageServiceTests.BehindTheCheck(host);
            host.DropdownBar.Synchronize((IVsTextView)host.View.Com, 29, 2);

            // Sections then types, each sorted. In the second combo come routines, then variables,
            // then defines.
            Assert.Equal(new[] { "[Code]", "[Files]", "[Setup]", "TMode" }, Entries(host, 0));
            Assert.Equal(new[]
            {
                "CurStepChanged(CurStep: TSetupStep);", "Twice(Value: Integer): Integer;",
                "Counter: Integer", "First: Boolean", "Local: Integer", "Second: Boolean", "Tabbed: String", "Third: Boolean",
                "MyAppName", "MyVersion"
            }, Entries(host, 1));

            host.DropdownBar.Client.OnItemChosen(1, 1);
            // Twice's entry puts the caret at its name, after "function " (column 9).
            Assert.Equal(new[] { 20, 9 }, Caret(host));
            // the third name of a declaration; a name after a tab
            host.DropdownBar.Client.OnItemChosen(1, 7);
            Assert.Equal(new[] { 18, 17 }, Caret(host));
            host.DropdownBar.Client.OnItemChosen(1, 6);
            // The tab counts as one column, so the name starts at column 1.
            Assert.Equal(new[] { 17, 1 }, Caret(host));
            host.DropdownBar.Client.OnItemChosen(0, 1);
            Assert.Equal(new[] { 9, 0 }, Caret(host));
        }

        [Fact]
        public void ARoutineWhoseParametersHaveNoTypeYetIsListed()
        {
            var host = InnoSetupLanguageServiceTests.Editing("[Code]\nprocedure Hello(Name);\nbegin\nend;\n");
            InnoSetupLanguageServiceTests.BehindTheCheck(host);
            host.DropdownBar.Synchronize((IVsTextView)host.View.Com, 2, 0);
            Assert.Contains("Hello(Name);", Entries(host, 1));
        }

        [Fact]
        public void GoToDefinitionOfARoutineOrVariableAndOpenAnIncludeBesideTheScript()
        {
            var host = Editing();
            // unlicensed the bars know no member; an include needs none
            Assert.Null(Goto(host, 29, 14));
            // The include opens beside the script, but Goto itself returns null.
            Assert.Null(Goto(host, 2, 12));
            Assert.Equal(Path.Combine(Path.GetDirectoryName(host.View.Buffer.Document.FullName), "Common.iss"), host.Dte.Active.FullName);

            // A new host, this time with the scan run.
            host = Editing();
            InnoSetupLanguageServiceTests.BehindTheCheck(host);
            Assert.Equal(new[] { 20, 9, 20, 14 }, Goto(host, 29, 14));
            Assert.Equal(new[] { 18, 9, 18, 15 }, Goto(host, 31, 21));
            // on a declaration, at its name's end
            Assert.Equal(new[] { 16, 2, 16, 9 }, Goto(host, 16, 8));
            // "{#MyAppName}" leads to the define's name: "#define " is 8 characters, and the
            // 9-character name ends before 17.
            Assert.Equal(new[] { 0, 8, 0, 17 }, Goto(host, 32, 24));
        }

        [Fact]
        public void IncludesOpenFromTheInnoSetupFolderThatTheProjectsCompileTargetNames()
        {
            string inno = TestEnvironment.NewFolder("innosetup");
            File.Copy(Path.Combine(VisualStudioHost.BinFolder, "Inno Setup", "ISCC.exe"), Path.Combine(inno, "ISCC.exe"));
            File.WriteAllText(Path.Combine(inno, "Common.iss"), "");
            File.WriteAllText(Path.Combine(inno, "ISPPBuiltins.iss"), "");
            var host = Editing();
            string folder = Path.GetDirectoryName(host.View.Buffer.Document.FullName), script = host.View.Buffer.Document.FullName;
            // Common.iss now exists only in the Inno Setup folder, so opening it beside the script
            // fails.
            File.Delete(Path.Combine(folder, "Common.iss"));
            // A copy beside the script, which "compiler:" must not take.
            File.WriteAllText(Path.Combine(folder, "ISPPBuiltins.iss"), "");
            Func<int, string> open = line =>
            {
                host.Edit(script);
                Goto(host, line, 12);
                return host.Dte.Active.FullName;
            };
            var projects = Microsoft.Build.Evaluation.ProjectCollection.GlobalProjectCollection;
            try
            {
                // the template's form: MSBuild hands the task's parameter unevaluated, "$(PathInnoSetup)", no path
                projects.UnloadAllProjects();
                projects.LoadProject(Path.Combine(VisualStudioHost.BinFolder, "ProjectTemplates", "InnoSetupProject", "InnoSetupProject.innoproj"));
                // With no path found, the script stays the active document.
                Assert.Equal(script, open(2));

                string project = Path.Combine(folder, "Setup.innoproj");
                // A Compile target whose task names the ISCC.exe in the folder made above.
                File.WriteAllText(project, "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><Target Name=\"Compile\">" +
                    "<InnoSetupCompilerCompileTask PathInnoSetup=\"" + Path.Combine(inno, "ISCC.exe") + "\" /></Target></Project>");
                projects.UnloadAllProjects();
                projects.LoadProject(project);
                Assert.Equal(Path.Combine(inno, "Common.iss"), open(2));
                // "compiler:" names the Inno Setup folder only
                Assert.Equal(Path.Combine(inno, "ISPPBuiltins.iss"), open(3));
            }
            finally
            {
                // GlobalProjectCollection is shared, so its projects are unloaded even when a
                // check fails.
                projects.UnloadAllProjects();
            }
        }

        [Fact]
        public void ReferencesOfARoutineRenameThemAndGoToOne()
        {
            var host = Editing();
            InnoSetupLanguageServiceTests.BehindTheCheck(host);
            Assert.Equal(new[] { new[] { 20, 9, 13 }, new[] { 29, 13, 17 }, new[] { 30, 11, 15 } }, References(host, 20, 11));
            object options = host.FindReferences("");
            Assert.Equal(new[] { "Twice", "FUNCTION", "[Code]" }, new[] { "Search", "Detail", "Scope" }.Select(f => Field(options, f)));
            var preview = (System.Collections.Generic.List<string>)Field(host.References[1], "Preview");
            Assert.Equal(new[] { "27: var", "28:   Local: Integer;", "29: begin", "30:   Counter := Twice(Counter);", "31:   Local := Twice(1);", "32:   Third := First or Second;", "33:   Tabbed := Tabbed + '{#MyAppName}';" }, preview);

            // GoToReference is reached by reflection.
            host.Service.GetType().GetMethod("GoToReference").Invoke(host.Service, new[] { host.ReferenceMember(2) });
            Assert.Equal("Twice", host.Dte.Active.Text.ToString(host.Dte.Active.Anchor, host.Dte.Active.Caret - host.Dte.Active.Anchor));
            // The name is selected from anchor to caret, and the caret ends after it: Twice at
            // 11-15, caret at 16.
            Assert.Equal(new[] { 30, 16 }, Caret(host));

            host.RenameReferences("Double");
            Assert.Equal("function Double(Value: Integer): Integer;", host.View.Buffer.Line(20));
            Assert.Equal("  Counter := Double(Counter);", host.View.Buffer.Line(29));
            Assert.Equal("  Local := Double(1);", host.View.Buffer.Line(30));
        }

        [Fact]
        public void ReferencesOfAVariableFindEachNameOfItsLineAndPreviewUpToTheLastLine()
        {
            var host = Editing();
            InnoSetupLanguageServiceTests.BehindTheCheck(host);

            Assert.Equal(new[] { new[] { 18, 17, 21 }, new[] { 31, 2, 6 } }, References(host, 31, 3));
            Assert.Equal(new[] { new[] { 17, 1, 6 }, new[] { 32, 2, 7 }, new[] { 32, 12, 17 } }, References(host, 32, 3));
            Assert.Equal("35: ", ((System.Collections.Generic.List<string>)Field(host.References[2], "Preview")).Last());
        }

        [Fact]
        public void RenameToADefinesFormWritesTheNameBetweenItsBraces()
        {
            var host = Editing();
            InnoSetupLanguageServiceTests.BehindTheCheck(host);
            // This sets the references that the rename below works on.
            References(host, 0, 10);

            host.RenameReferences(" {#AppTitle}");
            Assert.Equal("#define AppTitle \"My App\"", host.View.Buffer.Line(0));
        }

        [Fact]
        public void WithTheBarsOffCompletionQuickInfoAndParameterInfoKeepTheirOtherSources()
        {
            var host = Editing(barsOff: true);
            // With the bar off in the options, no dropdown bar is made.
            Assert.Null(host.DropdownBar);
            // behind the licence check: the declarations and documentation it guards
            InnoSetupLanguageService service = (InnoSetupLanguageService)host.Service;
            service.mMemberDeclarations.LoadDefaultDeclarations();
            service.mMemberDeclarations.LoadSectionsDeclarations();
            // mXmlDoc is set before UpdatePascalDeclarations takes it, as the scanner test does.
            service.mXmlDoc = MemberDeclarations.LoadXMLdoc();
            service.mMemberDeclarations.UpdatePascalDeclarations(service.mXmlDoc);

            Declarations declarations = host.Parse(ParseReason.CompleteWord, 29, 2).GetDeclarations((IVsTextView)host.View.Com, 29, 2, new TokenInfo(), ParseReason.CompleteWord);
            Assert.Contains("MsgBox", Enumerable.Range(0, declarations.GetCount()).Select(declarations.GetDisplayText));
            Assert.DoesNotContain("Twice", Enumerable.Range(0, declarations.GetCount()).Select(declarations.GetDisplayText));
            TextSpan span;
            Assert.StartsWith("ignoreversion (FLAG)", host.Parse(ParseReason.QuickInfo, 10, 55).GetDataTipText(10, 55, out span));
            // A tip comes at '(' and at ',', with the current parameter in angle brackets. '\r' is
            // removed before comparing.
            Assert.Equal(new[] { "'(': function MsgBox(<Text>;Typ;Buttons)  -- Parameter 1 /  / Type: String", "',': function MsgBox(Text;<Typ>;Buttons)  -- Parameter 2 /  / Type: TMsgBoxType" },
                host.Type(31, 27, " MsgBox('Hi', ").Select(t => t.Replace("\r", "")));
            // the script's own members are the bars': none, as Go To Definition has it
            Assert.Null(Goto(host, 29, 14));
            Assert.Empty(References(host, 20, 11));
        }
    }
}
