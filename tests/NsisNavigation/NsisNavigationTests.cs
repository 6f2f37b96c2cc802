/*
 * Drives the NSIS package inside a VisualStudioHost to check the navigation bars, Go To
 * Definition, include lookup and the references window (find, preview, rename, next and previous,
 * copy, search, check all). Most tests open the sample script and fill the bars by running their
 * private per-line scan through reflection. They then act through the host's editor, parser and
 * tool window and read results back from the window's controls. The order matters: the bars' lists
 * are filled before Synchronize, Goto or a references search, because the tests show the script's
 * own members are found only through those lists. Parse, Goto, spans and caret line and column are
 * 0-based, while Line, MoveToLine and the displayed reference texts are 1-based.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Package;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.Win32;
using VisualStudioStandIn;
using Xunit;

namespace VisualInstaller.Tests.NsisNavigation
{
    /// <summary>
    /// Issue 10: the NSIS navigation bars, Go To Definition, includes and the refactoring window,
    /// from the package's start in the Visual Studio stand-in. The licence refuses, so the
    /// navigation scan finds nothing; the tests of what rests on it begin behind that check: they
    /// run the scan it guards, line by line, as ScanAllLinesAndFillDropDowns would.
    /// </summary>
    public class NsisNavigationTests
    {
        /// <summary>The sample tests/NsisNavigation/Setup.nsi, with Helpers.nsh beside it.</summary>
        private static readonly string Sample = Path.Combine(Path.GetDirectoryName(typeof(NsisNavigationTests).Assembly.Location), "NsisNavigation", "Setup.nsi");

        /// <summary>
        /// The value is discarded; the property is read only for what evaluating InstallPath does
        /// before any host is built.
        /// </summary>
        public NsisNavigationTests()
        {
            TestEnvironment.InstallPath.ToString();
        }

        /// <summary>
        /// Each call builds a new host with the package loaded and the file open, so no test shares
        /// editor state with another.
        /// </summary>
        private static VisualStudioHost Editing(string file)
        {
            var host = new VisualStudioHost(null);
            host.LoadPackage("veldaTra.NSISProject");
            host.Edit(file);
            return host;
        }

        /// <summary>The scan behind the licence check: each line's member into the bars' lists.</summary>
        private static void ScanBehindTheCheck(VisualStudioHost host)
        {
            // The bars' client is reached by reflection, because the scan method and both list
            // fields are non-public.
            object bars = host.DropdownBar.Client;
            MethodInfo scan = bars.GetType().GetMethod("ScanSingleLineAndGetMember", BindingFlags.Instance | BindingFlags.NonPublic);
            int count;
            host.Buffer.GetLineCount(out count);
            for (int line = 0; line < count; line++)
            {
                // Each buffer line is scanned with its 0-based index; a null result means the line
                // defines nothing.
                object member = scan.Invoke(bars, new object[] { host.View.Buffer.Line(line), line });
                // IsTypeMember picks the list. Type members, the sections and labels of the
                // sample, go to mDropDownTypes, which the tests read as combo 0; the rest go to
                // mDropDownMembers, read as combo 1.
                if (member != null)
                    ((ArrayList)bars.GetType().GetField((bool)member.GetType().GetProperty("IsTypeMember").GetValue(member) ? "mDropDownTypes" : "mDropDownMembers").GetValue(bars)).Add(member);
            }
        }

        private static string[] Entries(VisualStudioHost host, int combo)
        {
            uint count, type;
            IntPtr images;
            // Only the count is used; the type and image list are discarded, and each label is
            // then fetched by its index.
            host.DropdownBar.Client.GetComboAttributes(combo, out count, out type, out images);
            return Enumerable.Range(0, (int)count).Select(i => host.DropdownBar.Client.GetMember(combo, i).Label).ToArray();
        }

        private static TreeNodeCollection References(VisualStudioHost host)
        {
            // The references sit under the tree's first root node, not at the top level.
            return ((TreeView)host.ToolWindowControl("treeViewReferences")).Nodes[0].Nodes;
        }

        private static string Line(VisualStudioHost host, int line)
        {
            // Takes a 1-based line, the way the expected texts number them.
            return host.View.Buffer.Line(line - 1);
        }

        [Fact]
        public void NavigationBarsListTheScriptAndChoosingMovesTheCaret()
        {
            var host = Editing(Sample);
            ScanBehindTheCheck(host);
            // Synchronize at line index 10, column 2 sets the pair of selections checked below.
            host.DropdownBar.Synchronize((IVsTextView)host.View.Com, 10, 2);

            // Combo 0 holds sections and the label, and combo 1 holds functions, variables and the
            // macro.
            Assert.Equal(new[] { "Hidden", "Install", "Extras", "done:" }, Entries(host, 0));
            Assert.Equal(new[] { ".onInit", "CountUp", "Counter", "Target", "Greet" }, Entries(host, 1));
            // the bars follow the caret: the section and the member defined above line 11
            Assert.Equal(new[] { 1, 4 }, host.DropdownBar.Selection);

            // Choosing entry 1 of combo 1 (CountUp) puts the caret on its name: line index 19,
            // column 9, just after "Function ". The type bar then moves to entry 0.
            host.DropdownBar.Client.OnItemChosen(1, 1);
            Assert.Equal(new[] { 19, 9 }, new[] { host.View.CaretLine, host.View.CaretColumn });
            Assert.Equal(new[] { 0, 1 }, host.DropdownBar.Selection);
        }

        [Fact]
        public void UnlicensedTheBarsAreEmptyAndTheBarSettingOffHidesThem()
        {
            var host = Editing(Sample);
            // Without the scan, both lists stay empty and the combos report no entries.
            host.DropdownBar.Synchronize((IVsTextView)host.View.Com, 10, 2);
            Assert.Empty(Entries(host, 0));
            Assert.Empty(Entries(host, 1));

            // Tools/Options, Text Editor, NSIS Language: the navigation bar turned off
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\VisualStudio\17.0\Text Editor\NSIS Language"))
            {
                // The registry value exists only for the reopen and is deleted right after, so
                // other tests keep the default. Reopening the document is what makes the package
                // read it, after which no bar is created.
                key.SetValue("Dropdown Bar", 0);
                host.Edit(host.View.Buffer.Document.FullName);
                key.DeleteValue("Dropdown Bar");
            }
            Assert.Null(host.DropdownBar);
        }

        [Fact]
        public void WithTheBarsOffQuickInfoCompletionParameterInfoAndReferencesGoOnWithoutThem()
        {
            // An inline script in its own folder is used, for the services that do not need a bar.
            string file = Path.Combine(TestEnvironment.NewFolder("nobars"), "Setup.nsi");
            File.WriteAllText(file, "Var Counter\nSection\n  StrCpy $Counter 0\n  MessageBox\nSectionEnd\n");
            var host = new VisualStudioHost(null);
            host.LoadPackage("veldaTra.NSISProject");
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\VisualStudio\17.0\Text Editor\NSIS Language"))
            {
                // The same value, written and deleted around the open, as in the previous test.
                key.SetValue("Dropdown Bar", 0);
                host.Edit(file);
                key.DeleteValue("Dropdown Bar");
            }
            // behind the licence check: the keyword declarations it guards
            var service = host.LanguageServiceFor(file);
            ((veldaTra.NSISProject.MemberDeclarations)service.GetType().GetField("mMemberDeclarations", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(service)).LoadAllDeclarations();

            TextSpan span;
            Assert.StartsWith("StrCpy user_var", host.Parse(ParseReason.QuickInfo, 2, 3).GetDataTipText(2, 3, out span));
            // Completion at the same place lists keyword declarations, StrCpy among them.
            Declarations declarations = host.Parse(ParseReason.CompleteWord, 2, 3).GetDeclarations((IVsTextView)host.View.Com, 2, 3, new TokenInfo(), ParseReason.CompleteWord);
            Assert.Contains("StrCpy", Enumerable.Range(0, declarations.GetCount()).Select(declarations.GetName));
            // Typing "(MB_OK," at column 12, the end of "  MessageBox", raises parameter info;
            // element 1 of the returned texts is the one for the comma.
            Assert.StartsWith("',': MessageBox mb_option_list <messagebox_text> ", host.Type(3, 12, "(MB_OK,")[1]);
            // the script's own members are the bars': none to find references of, as Go To Definition has it
            host.Dte.Active.MoveToLine(3);
            host.Dte.Active.Caret += 11;
            // The search runs through Program.Invoke, and its outcome is read from labelSearch.
            Program.Invoke(host, new[] { "256" });
            Assert.Equal("No references found (Unrecognized token)", ((Label)host.ToolWindowControl("labelSearch")).Text);
            // Each test that searched closes the references window it opened.
            host.ToolWindow.Window.Close();
        }

        [Fact]
        public void GoToDefinitionOfAFunctionAndOpenAnInclude()
        {
            var host = Editing(Sample);
            ScanBehindTheCheck(host);
            TextSpan span;
            // Line index 9, column 8 is inside CountUp in "  Call CountUp".
            AuthoringScope scope = host.Parse(ParseReason.Goto, 9, 8);
            // Goto returns the document's path as a file URI and sets the span of the definition:
            // CountUp on line index 19, columns 9 to 16.
            string url = scope.Goto(VSConstants.VSStd97CmdID.GotoDefn, (IVsTextView)host.View.Com, 9, 8, out span);
            Assert.Equal(new Uri(host.View.Buffer.Document.FullName).AbsoluteUri, url);
            Assert.Equal(new[] { 19, 9, 19, 16 }, new[] { span.iStartLine, span.iStartIndex, span.iEndLine, span.iEndIndex });
            // a second lookup leads to the same span (the listed member keeps its own)
            scope.Goto(VSConstants.VSStd97CmdID.GotoDefn, (IVsTextView)host.View.Com, 23, 8, out span);
            // The lookup from the other call, on line index 23, also ends at column 16.
            Assert.Equal(16, span.iEndIndex);
            host.DropdownBar.Synchronize((IVsTextView)host.View.Com, 0, 0);
            // The listed member's span ends at 15 where Goto reported 16, so the lookups leave the
            // bar's entry unchanged.
            Assert.Equal(new TextSpan { iStartLine = 19, iStartIndex = 9, iEndLine = 19, iEndIndex = 15 }, host.DropdownBar.Client.GetMember(1, 1).Span);

            // an include beside the script opens in its editor; Goto itself leads nowhere
            Assert.Null(host.Parse(ParseReason.Goto, 0, 12).Goto(VSConstants.VSStd97CmdID.GotoDefn, (IVsTextView)host.View.Com, 0, 12, out span));
            Assert.Equal(Path.Combine(Path.GetDirectoryName(host.View.Buffer.Document.FullName), "Helpers.nsh"), host.Dte.Active.FullName);
        }

        [Fact]
        public void IncludesOpenFromTheProjectsNsisFolderThenItsWinFolder()
        {
            // The project's MakeNSIS task names the compiler under the host's bin folder, whose
            // Include folder the lookups below reach.
            string folder = TestEnvironment.NewFolder("nsisfolder");
            string project = Path.Combine(folder, "Setup.nsisproj");
            File.WriteAllText(project, "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><Target Name=\"Compile\"><MakeNSIS PathNSIS=\""
                + Path.Combine(VisualStudioHost.BinFolder, "NSIS", "makensis.exe") + "\" /></Target></Project>");
            // There are three includes: one under Include, one only under Include\Win, and one
            // that exists nowhere.
            File.WriteAllText(Path.Combine(folder, "Setup.nsi"), "!include \"MUI2.nsh\"\n!include \"WinUser.nsh\"\n!include \"Missing.nsh\"\n");
            var host = Editing(Path.Combine(folder, "Setup.nsi"));
            // ProjectCollection.GlobalProjectCollection is shared by the process, so projects are
            // unloaded before and after, letting this project file be read anew.
            Microsoft.Build.Evaluation.ProjectCollection.GlobalProjectCollection.UnloadAllProjects();
            host.CreateProject(project, null, null, __VSCREATEPROJFLAGS.CPF_OPENFILE);
            // The script's path is kept to check that a lookup that finds nothing leaves it
            // active.
            string script = host.Dte.Active.FullName;
            TextSpan span;

            // Missing.nsh is found nowhere, and the active document stays the script.
            host.Parse(ParseReason.Goto, 2, 12).Goto(VSConstants.VSStd97CmdID.GotoDefn, (IVsTextView)host.View.Com, 2, 12, out span);
            Assert.Equal(script, host.Dte.Active.FullName);
            host.Parse(ParseReason.Goto, 0, 12).Goto(VSConstants.VSStd97CmdID.GotoDefn, (IVsTextView)host.View.Com, 0, 12, out span);
            Assert.Equal(Path.Combine(VisualStudioHost.BinFolder, "NSIS", "Include", "MUI2.nsh"), host.Dte.Active.FullName);
            host.Parse(ParseReason.Goto, 1, 12).Goto(VSConstants.VSStd97CmdID.GotoDefn, (IVsTextView)host.View.Com, 1, 12, out span);
            Assert.Equal(Path.Combine(VisualStudioHost.BinFolder, "NSIS", "Include", "Win", "WinUser.nsh"), host.Dte.Active.FullName);
            Microsoft.Build.Evaluation.ProjectCollection.GlobalProjectCollection.UnloadAllProjects();
        }

        [Fact]
        public void FindReferencesListsThemWithPreviewRenamesAndGoesTo()
        {
            var host = Editing(Sample);
            ScanBehindTheCheck(host);
            host.Dte.Active.MoveToLine(10);
            host.Dte.Active.Caret += 8;
            Program.Invoke(host, new[] { "256" });

            // The count covers the definition and both calls.
            Assert.Equal("Found 3 references in 1 file to: 'CountUp' (FUNCTION)", ((Label)host.ToolWindowControl("labelSearch")).Text);
            Assert.Equal(new[] { "<Script> (10): ^  Call CountUp", "<Script> (20): ^Function CountUp", "<Script> (24): ^  Call CountUp" },
                References(host).Cast<TreeNode>().Select(n => n.Text));
            // the preview: three lines around the reference (0-based numbers), up to the script's last line
            Assert.Equal(new[] { "20:   IntOp $Counter $Counter + 1", "21: FunctionEnd", "22: Function .onInit", "23:   Call CountUp", "24: ", "", host.View.Buffer.Document.FullName + ": 23" },
                References(host)[2].ToolTipText.Split(new[] { Environment.NewLine }, StringSplitOptions.None));

            // go to: the reference selected in the editor
            Program.Node(host, new[] { "treeViewReferences", "2", "doubleclick" });
            // After the go to, the selection from anchor to caret holds exactly CountUp, with the
            // caret at its end.
            Assert.Equal(new[] { 19, 16 }, new[] { host.View.CaretLine, host.View.CaretColumn });
            Assert.Equal("CountUp", host.Dte.Active.Text.ToString(host.Dte.Active.Anchor, host.Dte.Active.Caret - host.Dte.Active.Anchor));

            // With every reference checked, the rename rewrites the definition and both calls.
            Program.Window(host, new[] { "textBoxRename=Tally", "buttonRename" });
            Assert.Equal("  Call Tally", Line(host, 10));
            Assert.Equal("Function Tally", Line(host, 20));
            Assert.Equal("  Call Tally", Line(host, 24));
            host.ToolWindow.Window.Close();
        }

        /// <summary>References of the member at a 1-based line and column, in the refactoring window.</summary>
        private static VisualStudioHost FindingReferences(int line, int col)
        {
            var host = Editing(Sample);
            ScanBehindTheCheck(host);
            host.Dte.Active.MoveToLine(line);
            // col is 1-based, so col - 1 characters are added to a caret at the line's start.
            host.Dte.Active.Caret += col - 1;
            Program.Invoke(host, new[] { "256" });
            return host;
        }

        [Fact]
        public void ReferencesAfterAStringWithAVariableAreFound()
        {
            string file = Path.Combine(TestEnvironment.NewFolder("strings"), "Setup.nsi");
            // $Counter appears both inside a quoted path and after it, and a label is used after
            // an empty string, so references must be found past strings.
            File.WriteAllText(file, "Var Counter\nSection\n  StrCpy $1 \"$INSTDIR\\$Counter\" $Counter\n  StrCmp \"$1\" \"\" done\ndone:\nSectionEnd\n");
            var host = Editing(file);
            ScanBehindTheCheck(host);
            host.Dte.Active.MoveToLine(1);
            host.Dte.Active.Caret += 5;
            Program.Invoke(host, new[] { "256" });
            // Spans are 0-based and start at the name, past its '$': the Var name at 4, $Counter
            // in the string at 23, and after it at 33.
            Assert.Equal(new[] { "0:4", "2:23", "2:33" }, References(host).Cast<TreeNode>().Select(n => ((DropDownMember)n.Tag).Span.iStartLine + ":" + ((DropDownMember)n.Tag).Span.iStartIndex));
            host.Dte.Active.MoveToLine(5);
            Program.Invoke(host, new[] { "256" });
            // The references are the jump target after "" at 3:17 and the label itself at 4:0.
            Assert.Equal(new[] { "3:17", "4:0" }, References(host).Cast<TreeNode>().Select(n => ((DropDownMember)n.Tag).Span.iStartLine + ":" + ((DropDownMember)n.Tag).Span.iStartIndex));
            host.ToolWindow.Window.Close();
        }

        [Fact]
        public void RenameSkipsUncheckedReferencesAndRenamesTwoOnOneLine()
        {
            var host = FindingReferences(3, 6);
            Assert.Equal(6, References(host).Count);
            // The unchecked node is left out of the rename, hence "5 of 6".
            Program.Node(host, new[] { "treeViewReferences", "4", "uncheck" });
            Program.Window(host, new[] { "textBoxRename=$N", "buttonRename" });

            Assert.Equal("Renamed 5 of 6 references of 'Counter' in 1 file to: '$N'", ((Label)host.ToolWindowControl("labelSearch")).Text);
            Assert.Equal("Var N", Line(host, 3));
            Assert.Equal("  IntCmp $N 1 done", Line(host, 11));
            Assert.Equal("  StrCpy $Target \"$INSTDIR\\$Counter\"", Line(host, 12));
            // Two references on one line are both rewritten.
            Assert.Equal("  IntOp $N $N + 1", Line(host, 21));
            host.ToolWindow.Window.Close();
        }

        [Fact]
        public void RenameTakesTheNameOutOfItsSigils()
        {
            var host = FindingReferences(11, 21);
            // ${finish} is reduced to finish, both at the jump and at the label.
            Program.Window(host, new[] { "textBoxRename=${finish}", "buttonRename" });
            Assert.Equal("  IntCmp $Counter 1 finish", Line(host, 11));
            Assert.Equal("finish:", Line(host, 13));

            host.Dte.Active.MoveToLine(3);
            host.Dte.Active.Caret += 5;
            Program.Invoke(host, new[] { "256" });
            // From "Dir$Count", only Count, the part after the '$', is kept.
            Program.Window(host, new[] { "textBoxRename=Dir$Count", "buttonRename" });
            Assert.Equal("Var Count", Line(host, 3));
            Assert.Equal("  IntOp $Count $Count + 1", Line(host, 21));
            host.ToolWindow.Window.Close();
        }

        [Fact]
        public void NextAndPreviousWithEveryReferenceDeletedStayWhereTheyAre()
        {
            var host = FindingReferences(3, 6);
            var tree = (TreeView)host.ToolWindowControl("treeViewReferences");
            // every reference deleted (Windows' tree takes each out of the root; Mono's Delete leaves it)
            References(host).Clear();
            Program.Window(host, new[] { "buttonNext", "buttonPrev" });
            // With no references, next and previous select nothing.
            Assert.Null(tree.SelectedNode);
            // Selecting node 0, the root itself, then pressing next and previous leaves the root
            // selected.
            Program.Node(host, new[] { "treeViewReferences", "0", "select" });
            Program.Window(host, new[] { "buttonNext", "buttonPrev" });
            Assert.Same(tree.Nodes[0], tree.SelectedNode);
            host.ToolWindow.Window.Close();
        }

        [Fact]
        public void NextPreviousCopyAndFindWalkTheReferences()
        {
            var host = FindingReferences(3, 6);
            var tree = (TreeView)host.ToolWindowControl("treeViewReferences");

            // previous from nothing selected: the last reference, shown in the editor
            Program.Window(host, new[] { "buttonPrev" });
            Assert.Equal(5, tree.SelectedNode.Index);
            // The last reference is the second $Counter on line index 20, and the caret sits at
            // the end of that name, column 25.
            Assert.Equal(new[] { 20, 25 }, new[] { host.View.CaretLine, host.View.CaretColumn });
            // next from the last: back to the first
            Program.Window(host, new[] { "buttonNext" });
            Assert.Equal(0, tree.SelectedNode.Index);
            // The first reference is Counter in "Var Counter" on line index 2, with the caret at
            // its end, column 11.
            Assert.Equal(new[] { 2, 11 }, new[] { host.View.CaretLine, host.View.CaretColumn });

            Program.Window(host, new[] { "copyToolStripMenuItem" });
            // Copy puts the selected node's text, the first reference, on the clipboard.
            Assert.Equal("<Script> (3): ^Var Counter", Clipboard.GetText());

            Program.Window(host, new[] { "findInResultsToolStripMenuItem", "textBoxSearch=target", "buttonSearch" });
            // The search for "target" ignores case and selects node 3.
            Assert.Equal(3, tree.SelectedNode.Index);
            Program.Window(host, new[] { "checkBoxSearchCaseSensitive=True", "findNextInResultsToolStripMenuItem" });
            // With case sensitivity on, find next still leaves node 3 selected.
            Assert.Equal(3, tree.SelectedNode.Index);

            Program.Window(host, new[] { "uncheckAllToolStripMenuItem" });
            // Uncheck all clears every reference node's check.
            Assert.DoesNotContain(References(host).Cast<TreeNode>(), n => n.Checked);
            Program.Window(host, new[] { "checkAllToolStripMenuItem" });
            // Check all sets every reference node's check again.
            Assert.All(References(host).Cast<TreeNode>(), n => Assert.True(n.Checked));
            host.ToolWindow.Window.Close();
        }
    }
}
