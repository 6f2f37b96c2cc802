/*
 * Drives the NSIS project package end to end through VisualStudioHost: each test creates or opens
 * a project, edits its single property page, saves, and checks either the configuration's
 * PropertyGroup in the project file or the value the page shows. NewProject, Page and Apply form
 * the write path. Group and Stored read the saved XML, and Shown reads a value back through the
 * grid's own converter. xUnit builds a new instance for every test, so each test gets a fresh host
 * with the package already loaded by the constructor.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell.Interop;
using veldaTra.NSISProject;
using VisualStudioStandIn;
using Xunit;

namespace VisualInstaller.Tests.NsisProject
{
    /// <summary>
    /// Issue 12: the NSIS project type, from the package's start in the Visual Studio stand-in:
    /// a new project from the template, its property page; then the page's switch strings and
    /// its converters.
    /// </summary>
    public class NsisProjectTests
    {
        /// <summary>
        /// The template sits beside the host binaries; NewProject clones it, and some tests read or
        /// rewrite a copy of it.
        /// </summary>
        private static readonly string Template = Path.Combine(VisualStudioHost.BinFolder, "ProjectTemplates", "NSISProject", "NSISProject.nsisproj");
        private readonly VisualStudioHost host = new VisualStudioHost(null);

        public NsisProjectTests()
        {
            // Reading InstallPath runs TestEnvironment's static constructor before the package
            // loads, so the registry and ProgramData already point under the test root and the
            // product is installed.
            TestEnvironment.InstallPath.ToString();
            host.LoadPackage("veldaTra.NSISProject");
        }

        private ProjectNode NewProject(string template = null)
        {
            // CPF_CLONEFILE copies the template into a folder from NewFolder under the name
            // MySetup, so the project file is MySetup.nsisproj and no two tests share files.
            return host.CreateProject(template ?? Template, TestEnvironment.NewFolder("nsisproj"), "MySetup", __VSCREATEPROJFLAGS.CPF_CLONEFILE);
        }

        private SettingsPage Page(ProjectNode node, string configuration)
        {
            // Single requires exactly one page for the configuration and throws otherwise.
            return host.OpenPropertyPages(node, configuration).Single();
        }

        private static void Apply(SettingsPage page, params string[] assignments)
        {
            // Only the first '=' separates name from value, so "Define (/D)=VERSION=1.0" sets
            // "Define (/D)" to "VERSION=1.0", and "Define=" sets an empty value.
            foreach (string assignment in assignments)
                VisualStudioHost.SetGridValue(page, assignment.Split('=')[0], assignment.Substring(assignment.IndexOf('=') + 1));
            // Values reach the project only when Apply commits them; any result but S_OK fails the
            // test here.
            Assert.Equal(VSConstants.S_OK, page.Apply());
        }

        private static string Shown(SettingsPage page, string name)
        {
            PropertyDescriptor property = VisualStudioHost.GridProperties(page).Single(p => p.Name == name);
            // Converting through the property's converter gives the text the grid displays, such
            // as "/P4" or "Yes", rather than the raw enum value.
            return VisualStudioHost.GridConverter(property).ConvertToString(property.GetValue(page));
        }

        /// <summary>The configuration's properties as the project file holds them.</summary>
        private static XElement Group(string projectFile, string configuration)
        {
            // LocalName ignores the MSBuild namespace, and the Condition must match the template's
            // exact spacing; Single fails if the group is missing or repeated.
            return XDocument.Load(projectFile).Root.Elements().Single(e => e.Name.LocalName == "PropertyGroup"
                && (string)e.Attribute("Condition") == " '$(Configuration)' == '" + configuration + "' ");
        }

        private static string Stored(XElement group, string name)
        {
            // The value comes back untrimmed, so the trailing space of a stored switch reaches the
            // assertions.
            return group.Elements().Single(e => e.Name.LocalName == name).Value;
        }

        [Fact]
        public void NewProjectFromTheTemplateIsTheNodeWithItsScript()
        {
            ProjectNode node = NewProject();

            Assert.Equal("NSISProjectNode", node.GetType().Name);
            Assert.Equal(new Guid("040ECBDE-118F-47B7-BE98-E6E3FFCE59D0"), node.ProjectGuid);
            Assert.Equal("NSISProjectType", node.ProjectType);
            Assert.Equal("MySetup", node.Caption);
            Assert.NotNull(node.Site);
            // its icon (NodeIcon.bmp) follows the hierarchy's
            Assert.Equal(node.ImageHandler.ImageList.Images.Count - 1, node.ImageIndex);
            string folder = Path.GetDirectoryName(node.FileName);
            Assert.Equal(Path.Combine(folder, "MySetup.nsisproj"), node.FileName);
            Assert.Equal(new[] { Path.Combine(folder, "Script.nsi") }, node.ItemFiles);
            Assert.Equal(File.ReadAllText(Path.Combine(Path.GetDirectoryName(Template), "Script.nsi")), File.ReadAllText(node.ItemFiles.Single()));
            // The node lists one property page class, as a braced GUID string.
            Assert.Equal(typeof(GeneralPropertyPage).GUID.ToString("B"), node.GetProperty((int)__VSHPROPID2.VSHPROPID_PropertyPagesCLSIDList));
            // loaded where the language service reads the makensis path of the Compile target
            var loaded = Microsoft.Build.Evaluation.ProjectCollection.GlobalProjectCollection.LoadedProjects.Single(p => p.FullPath == node.FileName);
            // Only the first task of the Compile target is checked for a PathNSIS parameter.
            Assert.Contains("PathNSIS", loaded.Targets["Compile"].Tasks.First().Parameters.Keys);
        }

        [Fact]
        public void PropertyPageAppliesSwitchesToOneConfigurationAndReadsThemBack()
        {
            ProjectNode node = NewProject();
            Apply(Page(node, "Release"), "/NOCD=Yes", "CompilerPriority=/P4", "Define (/D)=VERSION=1.0", "RunInstaller=Yes");
            Assert.Equal(VSConstants.S_OK, node.Save(null, 0, 0));

            XElement release = Group(node.FileName, "Release");
            // A switch is stored as its makensis text plus a trailing space, while RunInstaller is
            // stored as plain Yes.
            Assert.Equal("/NOCD ", Stored(release, "CompilerNoCD"));
            Assert.Equal("/P4 ", Stored(release, "CompilerPriority"));
            Assert.Equal("/DVERSION=1.0 ", Stored(release, "UserSymbolsDefine"));
            Assert.Equal("Yes", Stored(release, "RunInstaller"));
            // Values applied to Release leave the Debug group with no elements at all.
            Assert.Empty(Group(node.FileName, "Debug").Elements());

            // reopened from the file
            ProjectNode reopened = host.CreateProject(node.FileName, null, null, __VSCREATEPROJFLAGS.CPF_OPENFILE);
            SettingsPage page = Page(reopened, "Release");
            // Reading back strips the switch text: "/NOCD " shows as Yes and "/DVERSION=1.0 " as
            // VERSION=1.0, while Raw, never set, shows No.
            Assert.Equal(new[] { "Yes", "/P4", "VERSION=1.0", "Yes", "No" }, new[] { "NoCD", "CompilerPriority", "Define", "RunInstaller", "Raw" }.Select(n => Shown(page, n)));
            page = Page(reopened, "Debug");
            Assert.Equal(new[] { "No", "/P2", "", "No" }, new[] { "NoCD", "CompilerPriority", "Define", "RunInstaller" }.Select(n => Shown(page, n)));
        }

        /// <summary>Issue 19: the project built by MSBuild (the template's Compile target): the page's
        /// switches reach makensis, the tools run before and after it, then the installer it wrote.</summary>
        [Fact]
        public void BuildHandsThePageSwitchesToMakensisBetweenTheTools()
        {
            ProjectNode node = NewProject();
            // Priority stays at its default, so the command line checked below must carry /P2
            // ahead of /D.
            Apply(Page(node, "Release"), "Define (/D)=VER=2.0", "LaunchToolBeforeBuild=echo tool-before", "LaunchToolAfterBuild=echo tool-after",
                "RunInstaller=Yes", "RunInstallerParameters=/S");
            node.Save(null, 0, 0);
            string folder = Path.GetDirectoryName(node.FileName);
            // The script stops with an error when VER is undefined and names its output after VER,
            // so Setup-2.0.exe exists only if /DVER=2.0 reached makensis.
            File.WriteAllText(Path.Combine(folder, "Script.nsi"), "!ifndef VER\n!error \"no VER\"\n!endif\nOutFile \"Setup-${VER}.exe\"\nSection\nSectionEnd\n");
            File.WriteAllText(node.FileName, File.ReadAllText(node.FileName).Replace(@"C:\Program Files (x86)\NSIS\makensis.exe", Path.Combine(VisualStudioHost.BinFolder, "NSIS", "makensis.exe")));

            // Normal verbosity writes the tool commands and the makensis output to the log, and
            // nodeReuse:false leaves no MSBuild node running after the build.
            var msbuild = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("dotnet", "msbuild \"" + node.FileName + "\" /p:Configuration=Release /v:n /nodeReuse:false")
                { UseShellExecute = false, RedirectStandardOutput = true });
            // Reading the output to its end before WaitForExit keeps a full pipe from blocking the
            // child process.
            string output = msbuild.StandardOutput.ReadToEnd();
            msbuild.WaitForExit();

            string installer = Path.Combine(folder, "Setup-2.0.exe");
            Assert.True(File.Exists(installer), output);
            Assert.Contains("makensis.exe /P2 /DVER=2.0 \"", output);
            // These are the positions of the before-tool, the makensis output line, the after-tool
            // and the installer launched with /S, in the order they must appear.
            int[] order = { output.IndexOf("tool-before"), output.IndexOf("Output: \""), output.IndexOf("tool-after"), output.IndexOf("\"" + installer + "\" /S") };
            // A sorted copy equals the array only if the positions rise; a missing later marker
            // gives -1, which sorts ahead and breaks equality, and order[0] >= 0 covers a missing
            // first one.
            Assert.True(order[0] >= 0 && order.SequenceEqual(order.OrderBy(i => i)), output);
        }

        [Fact]
        public void EachPropertyIsStoredAsItsMakensisSwitchAndClearedWithNo()
        {
            ProjectNode node = NewProject();
            SettingsPage page = Page(node, "Debug");
            // Sets thirteen properties of the Debug configuration in one Apply.
            Apply(page, "NoCD=Yes", "NoConfig=Yes", "Raw=Yes", "WarningsX=Yes", "PPO=Yes", "SafePPO=Yes", "CompilerPriority=/P0",
                "Define=A=1 B", "Execute=OutFile x.exe", "LaunchToolBeforeBuild=before.cmd", "LaunchToolAfterBuild=after.cmd",
                "RunInstaller=Yes", "RunInstallerParameters=/S");
            node.Save(null, 0, 0);
            XElement debug = Group(node.FileName, "Debug");
            string[] names = { "CompilerNoCD", "CompilerNoConfig", "CompilerRaw", "CompilerWarningsX", "CompilerPPO", "CompilerSafePPO", "CompilerPriority",
                "UserSymbolsDefine", "UserSymbolsExecute", "LaunchToolBeforeBuild", "LaunchToolAfterBuild", "RunInstaller", "RunInstallerParameters" };
            // Yes/No switches and priority become their makensis switch plus a space, Define and
            // Execute get /D and /X in front of the typed text, and tool commands, RunInstaller
            // and its parameters are stored as typed.
            Assert.Equal(new[] { "/NOCD ", "/NOCONFIG ", "/RAW ", "/WX ", "/PPO ", "/SAFEPPO ", "/P0 ", "/DA=1 B ", "/XOutFile x.exe ", "before.cmd", "after.cmd", "Yes", "/S" },
                names.Select(n => Stored(debug, n)));

            // No and empty values clear the stored text; priority has no off value, so /P5 is
            // written in its place.
            Apply(page, "NoCD=No", "NoConfig=No", "Raw=No", "WarningsX=No", "PPO=No", "SafePPO=No", "CompilerPriority=/P5",
                "Define=", "Execute=", "LaunchToolBeforeBuild=", "LaunchToolAfterBuild=", "RunInstaller=No", "RunInstallerParameters=");
            node.Save(null, 0, 0);
            debug = Group(node.FileName, "Debug");
            // Cleared elements stay in the group with empty text, since Stored finds each of them.
            Assert.Equal(new[] { "", "", "", "", "", "", "/P5 ", "", "", "", "", "No", "" }, names.Select(n => Stored(debug, n)));
        }

        [Fact]
        public void SwitchingTheConfigurationOnTheOpenPageShowsThatConfigurationsValues()
        {
            ProjectNode node = NewProject();
            SettingsPage page = Page(node, "Release");
            Apply(page, "RunInstallerParameters=/S");
            // the dialog's configuration list: Visual Studio hands the same page the other configuration
            page.SetObjects(1, new object[] { new ProjectConfig(node, "Debug") });
            Assert.Equal("", Shown(page, "RunInstallerParameters"));
        }

        [Fact]
        public void BindingReadsSwitchesWrittenByHandAndDefaultsMissingOnes()
        {
            string folder = TestEnvironment.NewFolder("nsisproj");
            string file = Path.Combine(folder, "Hand.nsisproj");
            // The template's empty Debug group is replaced by an unconditioned group and a
            // hand-written Debug group; the search text must match the template exactly or nothing
            // changes.
            File.WriteAllText(file, File.ReadAllText(Template).Replace("<PropertyGroup Condition=\" '$(Configuration)' == 'Debug' \" />",
                "<PropertyGroup><CompilerWarningsX>/WX </CompilerWarningsX></PropertyGroup>" +
                "<PropertyGroup Condition=\" '$(Configuration)' == 'Debug' \"><CompilerPriority>/P1 </CompilerPriority><UserSymbolsExecute> /XName x </UserSymbolsExecute></PropertyGroup>"));
            SettingsPage page = Page(host.CreateProject(file, null, null, __VSCREATEPROJFLAGS.CPF_OPENFILE), "Debug");

            // a property of no condition holds for every configuration; the text around a switch is trimmed
            Assert.Equal(new[] { "Yes", "/P1", "Name x", "No", "", "" }, new[] { "WarningsX", "CompilerPriority", "Execute", "NoCD", "LaunchToolAfterBuild", "RunInstallerParameters" }.Select(n => Shown(page, n)));
            // Loading values must not mark the page as changed.
            Assert.False(page.IsDirty);
        }

        [Fact]
        public void ConvertersShowTheEnumTextAndTakeItOrTheNameBack()
        {
            var yesNo = new YesNoTypeConverter();
            var priority = new Values0To5TypeConverter();

            Assert.Equal("No", yesNo.ConvertToString(YesNoType.No));
            Assert.Equal(YesNoType.Yes, yesNo.ConvertFromString("yes"));
            Assert.Equal("/P3", priority.ConvertToString(CompilerPriorityType.P3));
            Assert.Equal(new[] { "/P0", "/P1", "/P2", "/P3", "/P4", "/P5" }, priority.GetStandardValues().Cast<object>().Select(v => priority.ConvertToString(v)));
            // Input is trimmed and case is ignored, so "/p1 " reads as P1; the bare enum name "P5"
            // is also accepted.
            Assert.Equal(CompilerPriorityType.P1, priority.ConvertFromString("/p1 "));
            Assert.Equal(CompilerPriorityType.P5, priority.ConvertFromString("P5"));
            // Text outside /P0 to /P5, or anything other than Yes or No, throws FormatException.
            Assert.Throws<FormatException>(() => priority.ConvertFromString("/P9"));
            Assert.Throws<FormatException>(() => yesNo.ConvertFromString("Maybe"));
        }

        [Fact]
        public void TemplateFilesHaveTheirTokensReplaced()
        {
            string templateFolder = TestEnvironment.NewFolder("template");
            string template = Path.Combine(templateFolder, "NSISProject.nsisproj");
            // The copy lets the test replace Script.nsi without touching the shared template.
            File.Copy(Template, template);
            File.WriteAllText(Path.Combine(templateFolder, "Script.nsi"), "; $className$ of $nameSpace$\n");

            ProjectNode node = NewProject(template);

            // $className$ becomes Script and $nameSpace$ becomes MySetup, the project name that
            // NewProject gives.
            Assert.Equal("; Script of MySetup\n", File.ReadAllText(node.ItemFiles.Single()));
        }
    }
}
