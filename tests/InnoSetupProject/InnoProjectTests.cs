/*
 * Drives the Inno Setup project package through VisualStudioHost. Each test creates or opens a
 * project, edits its single property page through the grid, and saves. It then reads the values
 * back in one of three ways: from the page, from the project file's configuration PropertyGroup,
 * or from a diagnostic MSBuild run. Names, Stored and Values are parallel arrays: the i-th grid
 * property is saved as the i-th project-file element and gets the i-th sample value. Apply, Shown
 * and Group all rely on that shared order. The constructor loads the package before any test calls
 * NewProject or Page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell.Interop;
using MSBuildStandIn;
using VisualStudioStandIn;
using Xunit;

namespace VisualInstaller.Tests.InnoSetupProject
{
    /// <summary>
    /// Issue 16: the Inno Setup project type, from the package's start in the Visual Studio
    /// stand-in: a new project from the template, its property page and the build's IsccOptions;
    /// then the page's switch strings and binding.
    /// </summary>
    public class InnoProjectTests
    {
        /// <summary>
        /// The template's Script.iss sits in the same folder, and the first test compares the new
        /// project's script against it.
        /// </summary>
        private static readonly string Template = Path.Combine(VisualStudioHost.BinFolder, "ProjectTemplates", "InnoSetupProject", "InnoSetupProject.innoproj");
        /// <summary>
        /// Grid property names in the order Shown returns their values; index for index they must
        /// match Stored and Values.
        /// </summary>
        private static readonly string[] Names = { "Output", "BaseFileName", "SignTool", "Symbol", "Option", "ParseOption", "Include", "IncludeFile",
            "InlineStart", "InlineEnd", "LaunchToolBeforeBuild", "LaunchToolAfterBuild", "RunInstaller", "RunInstallerParameters" };
        /// <summary>
        /// Project-file element names, one per entry of Names; only the last four keep the grid
        /// property's name.
        /// </summary>
        private static readonly string[] Stored = { "CompilerOutput", "CompilerBaseFileName", "CompilerSignTool", "DirectivesSymbol", "DirectivesOption",
            "DirectivesParseOption", "DirectivesInclude", "DirectivesIncludeFile", "DirectivesInlineStart", "DirectivesInlineEnd",
            "LaunchToolBeforeBuild", "LaunchToolAfterBuild", "RunInstaller", "RunInstallerParameters" };
        /// <summary>
        /// One sample per property. The page adds the switch prefix in front of the value, so "{{"
        /// is saved as "/{#{{ " and "}}" as "/}}} ".
        /// </summary>
        private static readonly string[] Values = { "Setups/Out", "MySetup", "my=sign.exe $f", "APP=Demo VERSION=1.0", "c+", "p-", "Include/Dir", "Defs.iss",
            "{{", "}}", "before.cmd", "after.cmd", "Yes", "/SILENT" };
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own host with the
        /// package freshly loaded.
        /// </summary>
        private readonly VisualStudioHost host = new VisualStudioHost(null);

        public InnoProjectTests()
        {
            // The property is read and its value discarded, before the package is loaded.
            TestEnvironment.InstallPath.ToString();
            host.LoadPackage("veldaTra.InnoSetupProject");
        }

        private ProjectNode NewProject()
        {
            // CPF_CLONEFILE copies the template into a new folder under the name MySetup, which is
            // why the project file becomes MySetup.innoproj.
            return host.CreateProject(Template, TestEnvironment.NewFolder("innoproj"), "MySetup", __VSCREATEPROJFLAGS.CPF_CLONEFILE);
        }

        private SettingsPage Page(ProjectNode node, string configuration)
        {
            // Single also asserts that the configuration has exactly one property page.
            return host.OpenPropertyPages(node, configuration).Single();
        }

        private static void Apply(SettingsPage page, IEnumerable<string> names, IEnumerable<string> values)
        {
            // Zip stops at the shorter sequence, so passing one name and one value sets only that
            // property; Apply must then return S_OK.
            foreach (var assignment in names.Zip(values, (n, v) => new { n, v }))
                VisualStudioHost.SetGridValue(page, assignment.n, assignment.v);
            Assert.Equal(VSConstants.S_OK, page.Apply());
        }

        private static IEnumerable<string> Shown(SettingsPage page)
        {
            return Names.Select(name =>
            {
                PropertyDescriptor property = VisualStudioHost.GridProperties(page).Single(p => p.Name == name);
                // The value goes through the property's type converter, giving the text the grid
                // shows; for example, an unset RunInstaller shows "No".
                return VisualStudioHost.GridConverter(property).ConvertToString(property.GetValue(page));
            });
        }

        /// <summary>The configuration's properties as the project file holds them.</summary>
        private static IEnumerable<string> Group(string projectFile, string configuration)
        {
            // The Condition text must match exactly, including its leading and trailing spaces.
            // For "Debug" this finds " '$(Configuration)' == 'Debug' ". Single fails if the group,
            // or any Stored element in it, is missing or repeated.
            XElement group = XDocument.Load(projectFile).Root.Elements().Single(e => e.Name.LocalName == "PropertyGroup"
                && (string)e.Attribute("Condition") == " '$(Configuration)' == '" + configuration + "' ");
            return Stored.Select(name => group.Elements().Single(e => e.Name.LocalName == name).Value);
        }

        [Fact]
        public void NewProjectFromTheTemplateIsTheNodeWithItsScript()
        {
            ProjectNode node = NewProject();

            Assert.Equal("InnoSetupProjectNode", node.GetType().Name);
            Assert.Equal(new Guid("3B84926E-F739-4306-9FA2-3627D2E8779A"), node.ProjectGuid);
            Assert.Equal("InnoSetupProjectType", node.ProjectType);
            Assert.NotNull(node.Site);
            // its icon (NodeIcon.bmp) follows the hierarchy's
            Assert.Equal(node.ImageHandler.ImageList.Images.Count - 1, node.ImageIndex);
            string folder = Path.GetDirectoryName(node.FileName);
            // The template's file name was replaced by the project name given to CreateProject.
            Assert.Equal(Path.Combine(folder, "MySetup.innoproj"), node.FileName);
            Assert.Equal(new[] { Path.Combine(folder, "Script.iss") }, node.ItemFiles);
            // The script is copied unchanged from the template folder.
            Assert.Equal(File.ReadAllText(Path.Combine(Path.GetDirectoryName(Template), "Script.iss")), File.ReadAllText(node.ItemFiles.Single()));
            // The page CLSID list holds GeneralPropertyPage's GUID in braced "B" form.
            Assert.Equal(typeof(veldaTra.InnoSetupProject.GeneralPropertyPage).GUID.ToString("B"), node.GetProperty((int)__VSHPROPID2.VSHPROPID_PropertyPagesCLSIDList));
        }

        [Fact]
        public void SwitchesOfOneConfigurationComeBackAndReachIsccOptions()
        {
            ProjectNode node = NewProject();
            // Only Release is edited, so Debug serves as the untouched control below.
            Apply(Page(node, "Release"), Names, Values);
            Assert.Equal(VSConstants.S_OK, node.Save(null, 0, 0));

            // The project is reopened from disk, so the values shown must have come from the saved
            // file.
            ProjectNode reopened = host.CreateProject(node.FileName, null, null, __VSCREATEPROJFLAGS.CPF_OPENFILE);
            Assert.Equal(Values, Shown(Page(reopened, "Release")));
            // Debug still has the template defaults: twelve empty strings, "No" for RunInstaller
            // and an empty RunInstallerParameters.
            Assert.Equal(Enumerable.Repeat("", 12).Concat(new[] { "No", "" }), Shown(Page(reopened, "Debug")));

            // the MSBuild stand-in builds the Release configuration: the task gets the switches, then stops at the licence check
            var output = new StringWriter();
            var project = new ProjectFile(node.FileName, new Dictionary<string, string> { ["Configuration"] = "Release" });
            // Diagnostic logging prints each task parameter. The build returns false because the
            // task stops at the licence check after receiving its switches.
            Assert.False(project.Build(new BuildEngine(output) { Diagnostic = true }));
            // IsccOptions is the stored switch values joined in Stored order, each ending in a
            // space. Removing "\r" makes the trailing " \n" match on any line ending.
            Assert.Contains("Task Parameter:IsccOptions=/OSetups/Out /FMySetup /Smy=sign.exe $f /DAPP=Demo VERSION=1.0 /$c+ /Pp- /IInclude/Dir /JDefs.iss /{#{{ /}}} \n", output.ToString().Replace("\r", ""));
            Assert.Contains("Task Parameter:RunInstaller=Yes", output.ToString());
            Assert.Contains("error : Trial version has expired", output.ToString());
        }

        [Fact]
        public void EachPropertyIsStoredAsItsIsccSwitchAndClearedWhenEmpty()
        {
            ProjectNode node = NewProject();
            SettingsPage page = Page(node, "Debug");
            Apply(page, Names, Values);
            node.Save(null, 0, 0);
            // Each compiler or directive value is stored with its ISCC switch and a trailing
            // space, for example "Setups/Out" becomes "/OSetups/Out ". The two launch tools and
            // the two RunInstaller values are stored bare.
            Assert.Equal(new[] { "/OSetups/Out ", "/FMySetup ", "/Smy=sign.exe $f ", "/DAPP=Demo VERSION=1.0 ", "/$c+ ", "/Pp- ", "/IInclude/Dir ",
                "/JDefs.iss ", "/{#{{ ", "/}}} ", "before.cmd", "after.cmd", "Yes", "/SILENT" }, Group(node.FileName, "Debug"));

            // Clearing a property stores an empty element, not a bare switch such as "/O ".
            Apply(page, Names, Enumerable.Repeat("", 12).Concat(new[] { "No", "" }));
            node.Save(null, 0, 0);
            Assert.Equal(Enumerable.Repeat("", 12).Concat(new[] { "No", "" }), Group(node.FileName, "Debug"));
        }

        [Fact]
        public void AnotherConfigurationChosenOnThePageShowsAndKeepsItsOwnValues()
        {
            ProjectNode node = NewProject();
            SettingsPage page = Page(node, "Release");
            Apply(page, Names, Values);
            // the user picks Debug in the page's configuration list: the page is bound again
            page.SetObjects(1, new object[] { new ProjectConfig(node, "Debug") });
            // The Release values entered above do not carry over into Debug.
            Assert.Equal(Enumerable.Repeat("", 12).Concat(new[] { "No", "" }), Shown(page));
            Apply(page, new[] { "IncludeFile" }, new[] { "Defs.iss" });
            node.Save(null, 0, 0);
            // Only IncludeFile, the eighth property, was set for Debug.
            Assert.Equal(Enumerable.Repeat("", 7).Concat(new[] { "/JDefs.iss " }).Concat(Enumerable.Repeat("", 4)).Concat(new[] { "No", "" }), Group(node.FileName, "Debug"));
        }

        [Fact]
        public void BindingTrimsAndStripsOnlyTheLeadingSwitch()
        {
            string file = Path.Combine(TestEnvironment.NewFolder("innoproj"), "Hand.innoproj");
            // Hand-edited values with surrounding spaces and switch-like text inside them.
            // RunInstaller is removed entirely.
            File.WriteAllText(file, File.ReadAllText(Template)
                .Replace("<CompilerOutput></CompilerOutput>", "<CompilerOutput> /O/home/me/Out/Include </CompilerOutput>")
                .Replace("<DirectivesInclude></DirectivesInclude>", "<DirectivesInclude>/I$(MSBuildProjectDirectory)/Include </DirectivesInclude>")
                .Replace("<LaunchToolAfterBuild></LaunchToolAfterBuild>", "<LaunchToolAfterBuild> sign.cmd /D </LaunchToolAfterBuild>")
                .Replace("<RunInstaller>No</RunInstaller>", ""));
            SettingsPage page = Page(host.CreateProject(file, null, null, __VSCREATEPROJFLAGS.CPF_OPENFILE), "Debug");

            // Binding trims each value and strips only a leading "/O" or "/I", so the "/Include"
            // later in the same value survives. LaunchToolAfterBuild has no switch, so its "/D" is
            // kept. The missing RunInstaller shows "No".
            Assert.Equal(new[] { "/home/me/Out/Include", "", "", "", "", "", "$(MSBuildProjectDirectory)/Include", "", "", "", "", "sign.cmd /D", "No", "" }, Shown(page));
            // Loading the values into the page does not count as an edit.
            Assert.False(page.IsDirty);
        }
    }
}
