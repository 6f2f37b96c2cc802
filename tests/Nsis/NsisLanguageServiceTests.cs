/*
 * Exercises the NSIS package through VisualStudioHost: its load, then the language service's
 * scanner, colours, completion, brace matching, commenting and parameter tips on a Setup.nsi
 * opened by Editing. The first tests check behaviour with the licence refused: grey colours, no
 * completions and no tips. The later tests reach the code the refusal keeps out of the editor
 * path. They call MemberDeclarations, NsisMethods, NSISLanguageFormatHelper and ChmHelpLibrary
 * directly, or set the service's mNsisMethods field. Each Editing call makes its own host, folder
 * and file, so tests share no editor state.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.Package;
using Microsoft.VisualStudio.TextManager.Interop;
using veldaTra.NSISLanguage;
using veldaTra.NSISProject;
using VisualStudioStandIn;
using Xunit;

namespace VisualInstaller.Tests.Nsis
{
    /// <summary>
    /// Issue 9: the NSIS package's start and its language service, through the Visual Studio
    /// stand-in; then, behind the licence check (which refuses here), the code it guards.
    /// </summary>
    public class NsisLanguageServiceTests
    {
        private const string Script =
            "!include \"MUI2.nsh\"\n" +
            "Var /GLOBAL Counter\n" +
            "Section \"Install\" SEC01\n" +
            "  MessageBox MB_OK \"Dir: $INSTDIR\" /SD IDOK ; tell\n" +
            "  nsDialogs::Create 1018\n" +
            "loop:\n" +
            "  ${If} $Counter == 0\n" +
            "SectionEnd\n";

        public NsisLanguageServiceTests()
        {
            TestEnvironment.InstallPath.ToString();
        }

        private static VisualStudioHost Editing(string text)
        {
            // A new folder for each call keeps the tests' files apart.
            string file = Path.Combine(TestEnvironment.NewFolder("nsis"), "Setup.nsi");
            File.WriteAllText(file, text);
            var host = new VisualStudioHost(null);
            host.LoadPackage("veldaTra.NSISProject");
            host.Edit(file);
            return host;
        }

        private static NSISLanguageService Service(VisualStudioHost host)
        {
            // The service is looked up by file extension only; the file name is arbitrary.
            return (NSISLanguageService)host.LanguageServiceFor("a.nsi");
        }

        [Fact]
        public void PackageLoadRegistersServiceCommandsAndFactory()
        {
            var host = new VisualStudioHost(null);
            var package = host.LoadPackage("veldaTra.NSISProject");

            Assert.NotNull(Service(host).Site);
            // Sorting the IDs makes the assert independent of registration order.
            var commands = VisualStudioHost.CommandsOf(package).Select(c => c.CommandID.ID).OrderBy(id => id);
            // no hidden Build command (368): the stand-in machine has neither Inno Setup nor NSIS installed
            Assert.Equal(new[] { 256, 257, 768, 769, 770, 771, 772, 773 }, commands);
            // The factory registered for the project type GUID must be NSISProjectFactory.
            Assert.Equal("veldaTra.NSISProject.NSISProjectFactory", host.ProjectTypes.Factories[new Guid("040ECBDE-118F-47B7-BE98-E6E3FFCE59D0")].GetType().FullName);
            // The package registers exactly one component with the component manager.
            Assert.Single(host.ComponentManager.Components);
        }

        [Fact]
        public void ColoursEachTokenUnlicensedInGrey()
        {
            var host = Editing(Script);
            IScanner scanner = Service(host).GetScanner(host.Buffer);
            var info = new TokenInfo();
            int state = 0;
            // One line scanned from the initial state 0, independent of the buffer's text.
            scanner.SetSource("  nsDialogs::Create $INSTDIR ; x", 0);
            var colours = new System.Collections.Generic.List<int>();
            // The loop ends when the scanner reports no further token, collecting one colour for
            // each token it returns.
            while (scanner.ScanTokenAndProvideInfoAboutIt(info, ref state))
                colours.Add((int)info.Color);
            // The scanner reported three tokens for this line.
            Assert.Equal(new[] { 9, 7, 2 }, colours);

            // the licence refuses: every colorable item is dark grey
            int count;
            // Colorable items are numbered from 1, so the loop runs from 1 to count inclusive.
            Service(host).GetItemCount(out count);
            Assert.Equal(10, count);
            for (int i = 1; i <= count; i++)
            {
                IVsColorableItem item;
                Service(host).GetColorableItem(i, out item);
                COLORINDEX[] fore = new COLORINDEX[1], back = new COLORINDEX[1];
                item.GetDefaultColors(fore, back);
                Assert.Equal(COLORINDEX.CI_DARKGRAY, fore[0]);
            }
        }

        [Fact]
        public void CompletionAndQuickInfoAreEmptyUnlicensed()
        {
            var host = Editing(Script);
            AuthoringScope scope = host.Parse(ParseReason.CompleteWord, 3, 4);
            Assert.Equal(0, scope.GetDeclarations((IVsTextView)host.View.Com, 3, 4, new TokenInfo(), ParseReason.CompleteWord).GetCount());
            // List Members (Edit.ListMembers) lists what Complete Word lists
            Assert.Equal(0, host.Parse(ParseReason.DisplayMemberList, 3, 4).GetDeclarations((IVsTextView)host.View.Com, 3, 4, new TokenInfo(), ParseReason.DisplayMemberList).GetCount());
            TextSpan span;
            // With no tip text, GetDataTipText returns an empty string rather than null.
            Assert.Equal("", host.Parse(ParseReason.QuickInfo, 3, 4).GetDataTipText(3, 4, out span));
        }

        [Fact]
        public void BraceMatchingPairsTheBraceBeforeTheCaret()
        {
            var host = Editing(Script);
            var sink = new BraceSinkStandIn(ParseReason.MatchBraces, 6, 4);
            host.Parse(ParseReason.MatchBraces, 6, 4, sink);
            TextSpan[] pair = sink.Pairs.Single();
            Assert.Equal(new[] { 6, 3, 6, 6 }, new[] { pair[0].iStartLine, pair[0].iStartIndex, pair[1].iStartLine, pair[1].iStartIndex });
        }

        [Fact]
        public void CommentAndUncommentTheSelectedLines()
        {
            var host = Editing(Script);
            var lines = new TextSpan { iStartLine = 2, iEndLine = 3, iEndIndex = 10 };
            host.Source.CommentSpan(lines);
            Assert.Equal(";Section \"Install\" SEC01", host.View.Buffer.Line(2));
            Assert.Equal("  ;MessageBox MB_OK \"Dir: $INSTDIR\" /SD IDOK ; tell", host.View.Buffer.Line(3));
            host.Source.UncommentSpan(lines);
            // Uncommenting restores the buffer exactly, including the script's own "; tell"
            // comment.
            Assert.Equal(Script, host.View.Buffer.Document.Text.ToString());
        }

        [Fact]
        public void ClosingParenthesisRewritesTheCallWithoutItsHelperCharacters()
        {
            var host = Editing("Section\n  MessageBox\nSectionEnd\n");
            // unlicensed there is no tip; the call is tidied when it is closed
            Assert.Equal(new[] { "'(': (no tip)", "',': (no tip)", "')': (no tip)" }, host.Type(1, 12, "(MB_OK@, \"Dir: ü\")"));
            Assert.Equal("  MessageBox MB_OK \"Dir: ü\"", host.View.Buffer.Line(1));
        }

        // behind the licence check

        [Fact]
        public void ParameterTipFollowsTheCurrentParameter()
        {
            var host = Editing("Section\n  MessageBox\nSectionEnd\n");
            var declarations = new MemberDeclarations(null);
            declarations.LoadAllDeclarations();
            // GetMember is passed as a method group to map each index to its declaration.
            MemberDeclaration messageBox = Enumerable.Range(0, declarations.GetCount()).Select(declarations.GetMember).First(m => m.Name == "MessageBox");
            // the tips the service found for the command last (what a licensed GetMethods keeps)
            Service(host).mNsisMethods = new NsisMethods();
            // The tip list is built from the declaration's description and its required and
            // optional parameter summary.
            Service(host).mNsisMethods.ProcessIntellisenseItem("MessageBox", messageBox.Description, messageBox.GetParamsDescription());

            // After '(' the first parameter is marked. Each ',' moves the marker on, so after the
            // second comma it is on the third parameter, [/SD_return].
            var tips = host.Type(1, 12, "(MB_OK, \"Hi\",");
            Assert.StartsWith("'(': MessageBox <mb_option_list> messagebox_text ", tips[0]);
            Assert.StartsWith("',': MessageBox mb_option_list <messagebox_text> ", tips[1]);
            Assert.Contains(" <[/SD_return]> ", tips[2]);
        }

        [Fact]
        public void QuickInfoCommentIsTheCommentBlockAboveTheDeclaration()
        {
            // ten ';' lines above A, a /* */ block of ten lines above B, a stray */ ten code lines below it
            var host = Editing("Name \"x\"\n" + string.Concat(Enumerable.Range(1, 10).Select(i => "; note " + i + "\n")) + "Function A\nFunctionEnd\n"
                + "/* first\n" + string.Concat(Enumerable.Range(2, 8).Select(i => i + "\n")) + "last */\nFunction B\nFunctionEnd\n"
                + string.Concat(Enumerable.Repeat("  Nop\n", 10)) + "*/\nFunction C\nFunctionEnd\n");
            IVsTextLines lines = host.Buffer;
            Assert.Equal(string.Join("\n", Enumerable.Range(1, 10).Select(i => "note " + i)), NSISLanguageFormatHelper.GetCommentForFunction(ref lines, 10));
            Assert.Equal("first\n2\n3\n4\n5\n6\n7\n8\n9\nlast", NSISLanguageFormatHelper.GetCommentForFunction(ref lines, 22));
            Assert.Null(NSISLanguageFormatHelper.GetCommentForFunction(ref lines, 35));
        }

        [Fact]
        public void DeclarationsLoadKeywordsWithParameterTips()
        {
            var declarations = new MemberDeclarations(null);
            declarations.LoadAllDeclarations();
            var names = Enumerable.Range(0, declarations.GetCount()).Select(declarations.GetName).ToList();
            Assert.Contains("MessageBox", names);
            Assert.Contains("!include", names);
            Assert.Contains(".onInit", names);
            Assert.Contains("$INSTDIR", names);

            MemberDeclaration messageBox = declarations.GetMember(names.IndexOf("MessageBox"));
            Assert.StartsWith("MessageBox mb_option_list messagebox_text", messageBox.Description);
            // Two required and five optional parameters give the seven GetParameterCount reports.
            Assert.Equal("2 required parameters  [5 optional parameters]", messageBox.GetParamsDescription());
            var methods = new NsisMethods();
            methods.ProcessIntellisenseItem("MessageBox", messageBox.Description, messageBox.GetParamsDescription());
            Assert.Equal(7, methods.GetParameterCount(0));
            string name, display, description;
            // Index 2 is zero-based, so it names the third parameter, described as Parameter 3.
            methods.GetParameterInfo(0, 2, out name, out display, out description);
            Assert.Equal("[/SD_return]", name);
            Assert.Equal("Parameter 3 [Optional]", description);
        }

        [Fact]
        public void PluginsComeFromMakensis()
        {
            string folder = TestEnvironment.NewFolder("plugins") + Path.DirectorySeparatorChar;
            var declarations = new MemberDeclarations(null);
            // Plugins are read from the NSIS folder given first; the second folder is a working
            // folder that must be left empty.
            declarations.LoadPlugins(Path.Combine(VisualStudioHost.BinFolder, "NSIS"), folder);
            var plugins = Enumerable.Range(0, declarations.GetCount()).Select(declarations.GetMember).ToList();
            Assert.Contains(plugins, p => p.Name == "nsDialogs::Create" && p.languageToken == veldaTra.NSISLanguage.Lexer.LanguageToken.PLUGIN);
            Assert.Empty(Directory.GetFiles(folder));
        }

        [Fact]
        public void F1LooksTheKeywordUpInTheCompilersHelpFile()
        {
            string log = Path.Combine(VisualStudioHost.BinFolder, "libhhctrl.log");
            // Deleting the log first means only this call's line is compared.
            File.Delete(log);
            string nsis = Path.Combine(VisualStudioHost.BinFolder, "NSIS");
            new veldaTra.Common.ChmHelpLibrary(nsis, false).ShowHelpForKeyword("MessageBox");
            Assert.Equal(new[] { "HtmlHelp(" + Path.Combine(nsis, "NSIS.chm") + ", command 0xd, keywords 'MessageBox')" }, File.ReadAllLines(log));
        }

        [Fact]
        public void SnippetsAreListedAndCommittingOneInsertsItsCode()
        {
            var host = Editing("Section\n  i\nSectionEnd\n");
            var declarations = new MemberDeclarations(Service(host));
            // Snippets are loaded for the service's language GUID and come back sorted by name.
            declarations.LoadSnippets(Service(host).GetLanguageServiceGuid());
            var snippets = Enumerable.Range(0, declarations.GetCount()).Select(declarations.GetMember).ToList();
            Assert.Equal(new[] { "for", "if", "macro", "section" }, snippets.Select(m => m.Name));
            Assert.All(snippets, m => Assert.Equal(veldaTra.NSISLanguage.Lexer.LanguageToken.SNIPPET, m.languageToken));
            // The description holds the title with (SNIPPET), a blank line, the summary and the
            // shortcut.
            Assert.StartsWith("If (SNIPPET)\n\nLogicLib ${If} block\nShortcut: if", snippets[1].Description);

            // "i" typed, "if" chosen from the list: the editor puts the shortcut in, then the snippet replaces it
            var extent = new TextSpan { iStartLine = 1, iStartIndex = 3, iEndLine = 1, iEndIndex = 3 };
            declarations.OnCommit((IVsTextView)host.View.Com, "i", '\t', 1, ref extent);
            // Adds the "f" the editor would insert to complete the "if" shortcut.
            host.View.Buffer.Document.Text.Insert("Section\n  i".Length, "f");
            declarations.OnAutoComplete((IVsTextView)host.View.Com, "if", '\t', 1);
            // The expanded snippet replaces the shortcut: a default $0 == 1 test and an indented
            // blank body line.
            Assert.Equal("Section\n  ${If} $0 == 1\n  \n${EndIf}\nSectionEnd\n", host.View.Buffer.Document.Text.ToString());
        }
    }
}
