/*
 * Tests the Inno Setup lexer taken straight from ScannerFactory, with no editor, by turning each
 * line into "TOKEN[text]" strings, and then the helpers built on it: the token at a column, the
 * declaration tables, the TObject classes, the parameter tips from InnoMethods, and the comments
 * read above a declaration. Scan with a ref state carries the scanner state across lines and
 * across calls, so a test can feed a section header first and then see how the lines under it are
 * read. The overload without a state starts from 0 on every call. Only the last test opens a
 * buffer, through InnoSetupLanguageServiceTests.Editing.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.TextManager.Interop;
using veldaTra.InnoSetupLanguage;
using veldaTra.InnoSetupLanguage.Lexer;
using veldaTra.InnoSetupProject;
using Xunit;

namespace VisualInstaller.Tests.InnoSetup
{
    /// <summary>
    /// The rules of the Inno Setup lexer and the parsing the language-service jobs rest on
    /// (the declaration resources, the TObjects, the parameter tips, the comments above a
    /// declaration).
    /// </summary>
    public class InnoSetupScannerTests
    {
        public InnoSetupScannerTests()
        {
            // Reads TestEnvironment.InstallPath only so that its getter runs before each test.
            TestEnvironment.InstallPath.ToString();
        }

        /// <summary>Each line's tokens as "TOKEN[text]", the state carried from line to line as the colorizer does.</summary>
        private static List<string> Scan(ref int state, params string[] lines)
        {
            // Each call gets a new scanner, so no state leaks between calls except what the ref
            // state carries.
            Scanner scanner = ScannerFactory.GetDefaultScanner().GetScanner();
            var tokens = new List<string>();
            foreach (string line in lines)
            {
                // Each line is set with offset 0, but the state is not reset between lines; that
                // is what lets a comment continue onto the next line.
                scanner.SetSource(line, 0);
                int start, end;
                // The loop ends at EOF, and end is inclusive, hence end - start + 1.
                for (LanguageToken t; (t = (LanguageToken)scanner.GetNext(ref state, out start, out end)) != LanguageToken.EOF;)
                    tokens.Add(t + "[" + line.Substring(start, end - start + 1) + "]");
            }
            return tokens;
        }

        private static List<string> Scan(params string[] lines)
        {
            int state = 0;
            return Scan(ref state, lines);
        }

        [Fact]
        public void SectionHeadersDecideHowBracesAndSemicolonsReadBelowThem()
        {
            // One state runs through all four checks. Under [Files], a brace group is a single
            // CONSTANT even when nested, as in "{code:GetDir|{app}}", and a line that starts with
            // ';' is a comment.
            int state = 0;
            Assert.Equal(new[] { "SECTION[[Files]]", "PARAMETER[DestDir]", "UNDEFINED[:]", "CONSTANT[{code:GetDir|{app}}]", "UNDEFINED[;]", "COMMENT_LINE[; entries]" },
                Scan(ref state, "[Files]", "DestDir: {code:GetDir|{app}};", "; entries"));
            // Under [Code], '{' opens a comment that goes on to the next line and ';' is plain
            // punctuation, while "{#Name}" is still a constant.
            Assert.Equal(new[] { "SECTION[[Code]]", "COMMENT[{ a routine]", "COMMENT[over two lines }]", "UNDEFINED[;]", "CONSTANT[{#Name}]" },
                Scan(ref state, "[Code]", "{ a routine", "over two lines }", ";", "{#Name}"));
            // The state is still [Code] from the call above, so "(*" opens a comment that closes
            // on the next line, and x after it is an identifier.
            Assert.Equal(new[] { "COMMENT[(* open]", "COMMENT[*)]", "IDENTIFIER[x]" }, Scan(ref state, "(* open", "*) x"));
            // The [Run] header switches the reading back, and '{' is now a LEFT_BRACKET instead of
            // a comment.
            Assert.Equal(new[] { "SECTION[[Run]]", "LEFT_BRACKET[{]", "IDENTIFIER[a]" }, Scan(ref state, "[Run]", "{ a"));
        }

        [Fact]
        public void LiteralsStringsNumbersAndPreprocessorDirectives()
        {
            // Doubled quotes stay inside either kind of string. '$' marks a hex number and '#' a
            // character code, a decimal point makes a FLOAT, and "64bit", which starts with
            // digits, is read as a FLAG.
            Assert.Equal(new[] { "STRING_LITERAL['It''s']", "STRING_LITERAL[\"a\"\"b\"]", "NUMBER[$1F]", "FLOAT[2.5]", "NUMBER[#13]", "NUMBER[10]", "FLAG[64bit]" },
                Scan("'It''s' \"a\"\"b\" $1F 2.5 #13 10 64bit"));
            // A #define is split into its words, while a #include line is one PREPROCESSOR token
            // from '#' to the end of the line, with the leading spaces skipped.
            Assert.Equal(new[] { "DEFINE[#define]", "IDENTIFIER[public]", "IDENTIFIER[Name]", "STRING_LITERAL[\"x\"]", "PREPROCESSOR[#include \"a.iss\"]" },
                Scan("#define public Name \"x\"", "  #include \"a.iss\""));
            Assert.Equal(new[] { "COMMENT_LINE[// note]" }, Scan("// note"));
        }

        [Fact]
        public void DeclarationsAreToldFromEntriesWithoutTheLinesAbove()
        {
            // with no state (the navigation bars, quick info) a line is read alone
            Assert.Equal(new[] { "VAR[A, B:]", "IDENTIFIER[Integer]", "UNDEFINED[;]" }, Scan("  A, B: Integer;"));
            // Outside any section, a word followed by ':' reads as an entry's PARAMETER, while "A,
            // B:" above reads as a variable declaration.
            Assert.Equal(new[] { "PARAMETER[Source]", "UNDEFINED[:]", "STRING_LITERAL[\"a\"]" }, Scan("Source: \"a\""));
            // In "A := 1" the ':' and '=' come out as two separate tokens and A stays an
            // identifier.
            Assert.Equal(new[] { "IDENTIFIER[A]", "UNDEFINED[:]", "UNDEFINED[=]", "NUMBER[1]" }, Scan("A := 1"));
            // An indented "MAX = 5" reads as a TYPE token that includes the '='; after "const" it
            // is read the same way.
            Assert.Equal(new[] { "TYPE[MAX =]", "NUMBER[5]" }, Scan("  MAX = 5"));
            Assert.Equal(new[] { "PASCAL[const]", "TYPE[MAX =]", "NUMBER[5]" }, Scan("const MAX = 5"));
            Assert.Equal(new[] { "KEYWORD[AppName]", "UNDEFINED[=]", "IDENTIFIER[x]" }, Scan("AppName=x"));
            // A parameter in a routine header reads as VAR including its colon, and the routine's
            // name is an EVENT_FUNCTION.
            Assert.Equal(new[] { "PROCEDURE[procedure]", "EVENT_FUNCTION[CurStepChanged]", "LEFT_PARENTHESIS[(]", "VAR[CurStep:]", "IDENTIFIER[TSetupStep]", "RIGHT_PARENTHESIS[)]" },
                Scan("procedure CurStepChanged(CurStep: TSetupStep)"));

            // in [Code] a section's word names a variable
            int code = 0;
            // Only the state left by "[Code]" is kept; it turns "Name:" into a VAR.
            Scan(ref code, "[Code]");
            Assert.Equal(new[] { "VAR[Name:]", "IDENTIFIER[String]" }, Scan(ref code, "Name: String"));
        }

        [Fact]
        public void TheTokenUnderAColumnEndsAtTheEndOfTheLine()
        {
            // the loops over GetNext end at NONE, TOKEN_UNKNOWN or EOF: one value
            Assert.Equal("<EOF>", InnoSetupLanguageFormatHelper.GetTokenFromLine("  Count: Integer;", 40).Name);
            // Column 3 falls in "Count". The name comes back without the colon, but the span runs
            // from 2 to 7 and includes the ':' at index 7.
            InnoSetupTokenInfo var = InnoSetupLanguageFormatHelper.GetTokenFromLine("  Count: Integer;", 3);
            Assert.Equal(new object[] { "Count", LanguageToken.VAR, 2, 7 }, new object[] { var.Name, var.LanguageToken, var.TextSpan.iStartIndex, var.TextSpan.iEndIndex });
        }

        [Fact]
        public void DeclarationResourcesGiveEachEntryItsSectionAndDescription()
        {
            // With no service, only the tables loaded from the resources and the XML documentation
            // are checked.
            var declarations = new MemberDeclarations(null);
            declarations.LoadDefaultDeclarations();
            declarations.LoadSectionsDeclarations();
            declarations.UpdatePascalDeclarations(MemberDeclarations.LoadXMLdoc());
            // Members are read by index from 0 to GetCount()-1.
            var members = Enumerable.Range(0, declarations.GetCount()).Select(declarations.GetMember).ToList();

            MemberDeclaration app = members.Single(m => m.Name == "{app}");
            // {app} is a constant shown in every section.
            Assert.Equal(new object[] { LanguageToken.CONSTANT, DisplayTokenInSection.AllSections, 219 }, new object[] { app.Token, app.TokenInSection, app.TypeImageIndex });
            Assert.StartsWith("{app} - The application directory\n» Chosen by the user", app.ShortDescription);
            MemberDeclaration appName = members.Single(m => m.Name == "AppName");
            Assert.Equal(DisplayTokenInSection.Setup, appName.TokenInSection);
            // A [Setup] keyword's description ends with its help text after a blank line.
            Assert.EndsWith("\n\nRequired. The name of the application being installed.", appName.Description);
            Assert.StartsWith("function MsgBox(const Text: String;", members.Single(m => m.Name == "MsgBox").Description);
            // A Pascal keyword's description is its name, its kind in capitals and the accept
            // hint.
            Assert.Equal("begin (PASCAL)\nAccept with: <TAB> or <ENTER>", members.Single(m => m.Name == "begin").Description);

            // Flags and parameters are tied to the section they belong to, and "Root" appears only
            // under [Registry].
            Assert.Contains(members, m => m.Name == "recursesubdirs" && m.Token == LanguageToken.FLAG && m.TokenInSection == DisplayTokenInSection.Files);
            Assert.Contains(members, m => m.Name == "HKLM" && m.Token == LanguageToken.FLAG && m.TokenInSection == DisplayTokenInSection.Registry);
            Assert.Contains(members, m => m.Name == "Root" && m.Token == LanguageToken.PARAMETER && m.TokenInSection == DisplayTokenInSection.Registry);
            Assert.DoesNotContain(members, m => m.Name == "Root" && m.TokenInSection != DisplayTokenInSection.Registry);
        }

        [Fact]
        public void TObjectsInheritTheirParentsMembersAndGiveTheWizardFormsControls()
        {
            // LoadTObjects is given a real service instance, unlike the null used above.
            var declarations = new MemberDeclarations(new InnoSetupLanguageService());
            declarations.LoadTObjects();

            // TNewButton's parent is TButton, and it also has Create and Free from further up the
            // chain.
            TObject button = declarations.GetTObjectByName("TNewButton");
            Assert.Equal("TButton", button.ParentObject);
            // Members maps each name to a pair: Key is the declaration line as written and Value
            // is the member's kind.
            Assert.Equal(TObjectMemberType.Property, button.Members["Caption"].Value);
            Assert.Equal(TObjectMemberType.Constructor, button.Members["Create"].Value);
            Assert.Equal("  constructor Create(AOwner: TComponent);", button.Members["Create"].Key);
            Assert.Equal(TObjectMemberType.Procedure, button.Members["Free"].Value);
            Assert.Equal(TObjectMemberType.Property, declarations.GetTObjectByName("TStrings").Members["Strings"].Value);

            // Each static variable is an InnoSetupDropDownMember whose Label is "Form.Control" and
            // whose Data is the class name. ToDictionary throws if two of them share a label.
            var statics = declarations.mStaticVariables.Cast<InnoSetupDropDownMember>().ToDictionary(m => m.Label, m => m.Data);
            Assert.Equal("TNewButton", statics["WizardForm.NextButton"]);
            Assert.Equal("TNewProgressBar", statics["UninstallProgressForm.ProgressBar"]);
            Assert.False(statics.ContainsKey("WizardForm.CurPageID"));
        }

        [Fact]
        public void ParameterTipsComeFromPrototypesAndUserRoutines()
        {
            // Routines get indexes in the order they are added: Exec is 0 and Log2 is 1.
            var methods = new InnoMethods();
            methods.ProcessXmlFunction("Exec", MemberDeclarations.LoadXMLdoc()["Exec"]);
            methods.ProcessUserDefinedMethod("Log2", "Log2(var S: String; const A, B: Integer);");

            // Exec's prototype returns Boolean, so it is named "function". Log2 has no return
            // type, so it becomes "procedure".
            Assert.Equal(new[] { "function Exec", "procedure Log2" }, new[] { methods.GetName(0), methods.GetName(1) });
            Assert.Equal(": Boolean;", methods.GetType(0));
            Assert.Equal(6, methods.GetParameterCount(0));
            string name, display, description;
            // Parameter indexes are 0-based, so 5 is Exec's sixth parameter, ResultCode.
            methods.GetParameterInfo(0, 5, out name, out display, out description);
            Assert.Equal(new[] { "ResultCode", " ResultCode: Integer", "Parameter 6\r\n\r\nType: Integer" }, new[] { name, display, description });
            // "const A, B: Integer" is split into one parameter per name, so Log2's index 2 is B
            // (S is 0, A is 1).
            methods.GetParameterInfo(1, 2, out name, out display, out description);
            Assert.Equal(new[] { "B", " B: Integer" }, new[] { name, display });
        }

        [Fact]
        public void CommentsAboveADeclarationAreReadFromTheLinesThatExist()
        {
            var host = InnoSetupLanguageServiceTests.Editing("; Product name\n#define Name \"x\"\n[Setup]\n");
            IVsTextLines buffer = host.Buffer;
            Assert.Equal("Product name", InnoSetupLanguageFormatHelper.GetCommentForFunction(ref buffer, 0, true));
            // Line -1 lies before the buffer's first line, and the call returns null.
            Assert.Null(InnoSetupLanguageFormatHelper.GetCommentForFunction(ref buffer, -1, true));
        }
    }
}
