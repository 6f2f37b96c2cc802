/*
 * Tests the converter's individual rules through the SetupProjectConverter types. Project text is
 * written with ' for " and then either parsed by ReadVdProject into an XmlDocument or run through
 * SetupProjectConverterApp, whose script text is checked. The Product and AppFolder fragments
 * build minimal projects. Besides parse errors and refused projects, the tests cover folder paths,
 * registry values from .vdproj keys and from AiRegKey and IsleRegKey rows, shortcuts, product
 * information and the install scope. The progress dialog each conversion opens is closed through
 * ConvertJobTests.Finish.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using SetupProjectConverter;
using Xunit;

namespace VisualInstaller.Tests.Converter
{
    /// <summary>
    /// Issue 7: the rules the conversion rests on: reading the .vdproj, folder paths, registry
    /// values and their types, shortcuts, product information.
    /// </summary>
    public class ConvertRuleTests
    {
        /// <summary>
        /// Values carry a type prefix before the colon, such as '8:' or '11:'; InstallAllUsers
        /// FALSE is what the per-user expectations below rest on.
        /// </summary>
        private const string Product = @"'Product' { 'ProductName' = '8:Viewer' 'ProductVersion' = '8:1.0' 'Manufacturer' = '8:Contoso' 'InstallAllUsers' = '11:FALSE' }";
        /// <summary>
        /// Only the outer 'Folder' block is left open, so callers can add top-level folders beside
        /// _APP and must close it themselves, as AppFolder + " }" does.
        /// </summary>
        private const string AppFolder = @"'Folder' { '{3C67513D-01DD-4637-8A68-80971EB9504F}:_APP' { 'Name' = '8:#1925' 'Property' = '8:TARGETDIR' 'Folders' {
            '{9EF0B969-E518-4E46-987F-47570745A589}:_BIN' { 'Name' = '8:bin' 'Property' = '8:_P1' 'Folders' { } } } }";

        public ConvertRuleTests()
        {
            // The value is discarded; only the getter's first-use effects matter.
            TestEnvironment.InstallPath.ToString();
        }

        /// <summary>A .vdproj written from text with ' for ", in a new folder.</summary>
        private static string Write(string text)
        {
            string path = Path.Combine(TestEnvironment.NewFolder("rules"), "Rules.vdproj");
            // Every ' becomes ", so test text cannot hold a literal single quote.
            File.WriteAllText(path, text.Replace('\'', '"'));
            return path;
        }

        /// <summary>The script converted from the project; the progress dialog is closed again.</summary>
        private static string Convert(string project, OutputProject output)
        {
            var app = new SetupProjectConverterApp(project, InputProject.VdProject, output);
            try
            {
                // If ConvertProject throws, the exception still reaches the test after finally has
                // closed the dialog.
                app.ConvertProject();
            }
            finally
            {
                // as the command does when the conversion fails
                app.ProgressDialog.EnableButton(true);
                // Finish waits for an enabled button, so enabling it first lets Finish return even
                // after a failed conversion.
                ConvertJobTests.Finish(project);
            }
            // The output extension follows the target: .nsi for Nsis, .iss otherwise.
            return File.ReadAllText(Path.ChangeExtension(project, output == OutputProject.Nsis ? ".nsi" : ".iss")).Replace("\r\n", "\n");
        }

        private static string Convert(OutputProject output, string deployable, string product = Product)
        {
            // The fragments sit inside Deployable; the closing " } }" ends Deployable and
            // DeployProject, so a deployable fragment must close every block it opens.
            return Convert(Write("'DeployProject' { 'VSVersion' = '3:800' 'Deployable' { " + product + deployable + " } }"), output);
        }

        [Fact]
        public void VdProjectIsReadIntoElementsWithValueAndTypeAttributes()
        {
            XmlDocument document = SetupProjectConverterApp.ReadVdProject(ConvertJobTests.Sample());

            var version = (XmlElement)document.SelectSingleNode("/DeployProject/VSVersion");
            // An entry is split at its first colon: "3:800" gives type 3 and value 800.
            Assert.Equal("800", version.GetAttribute("value"));
            Assert.Equal("3", version.GetAttribute("type"));
            // "{GUID}:_KEY" blocks are named by the key the other entries refer to; doubled backslashes and quotes are unescaped
            Assert.Equal("Files\\readme.txt", document.SelectSingleNode("/DeployProject/Deployable/File/_0A1B2C3D4E5F40718293A4B5C6D7E8F9/SourcePath/@value").Value);
            Assert.Equal("/open \"[TARGETDIR]readme.txt\"", document.SelectSingleNode("//Shortcut/_48B3C4D5E6F7401829A3B4C5D6E7F809/Arguments/@value").Value);
            // An entry such as '8:' gives an empty value attribute.
            Assert.Equal("", document.SelectSingleNode("//Shortcut/_48B3C4D5E6F7401829A3B4C5D6E7F809/Feature/@value").Value);
        }

        [Theory]
        [InlineData("'DeployProject' {\n'VSVersion' '3:800' }", "Rules.vdproj(2): '=' expected, found \"3:800\"")]
        [InlineData("'DeployProject' {\n'VSVersion' = '3:800\n}", "Rules.vdproj(2): a quoted string expected, found \"")]
        [InlineData("'DeployProject'\n{\n'Deployable' {\n", "Rules.vdproj(4): a quoted string expected, found the end of the file")]
        [InlineData("'DeployProject' { }\n}", "Rules.vdproj(2): the end of the file expected, found }")]
        [InlineData("<?xml version='1.0'?>", "Rules.vdproj(1): a quoted string expected, found <")]
        public void UnreadableVdProjectTellsWhereAndWhat(string text, string message)
        {
            var error = Assert.Throws<FormatException>(() => SetupProjectConverterApp.ReadVdProject(Write(text)));
            Assert.Equal(message, error.Message);
        }

        [Fact]
        public void FolderPathsFollowTheTreeAndNormalisedProperties()
        {
            // The text before a colon, such as {x}, can be anything, since elements are named
            // after the key behind it.
            XmlDocument document = SetupProjectConverterApp.ReadVdProject(Write(@"'Folder' { '{x}:_APP' { 'Name' = '8:#1925' 'Property' = '8:TARGETDIR' 'Folders' {
                '{y}:_BIN' { 'Name' = '8:bin' 'Property' = '8:_P1' 'Folders' { } }
                '{y}:_CF' { 'Name' = '8:#1912' 'Property' = '8:[commonfilesfolder]' 'Folders' { } } } } }"));
            var folders = new List<BaseFolder>();
            // The root has no parent; the constructor walks the subtree and collects each folder
            // into the shared list.
            var app = new VdFolder(document.SelectSingleNode("/Folder/_APP"), ref folders, null);

            Assert.Equal("TARGETDIR", app.Path);
            Assert.True(app.IsAppDir);
            var bin = folders.Find(f => f.Id == "_BIN");
            // A child's path is its parent's path, a backslash and its Name: TARGETDIR plus bin
            // gives TARGETDIR\bin.
            Assert.Equal("TARGETDIR\\bin", bin.Path);
            Assert.True(bin.IsAppDir);
            // a folder named by a resource (#...) under a parent: the parent's path and its property
            Assert.Equal("TARGETDIR\\CommonFilesFolder", folders.Find(f => f.Id == "_CF").Path);
            // A property the converter does not know, such as _P1, comes back unchanged.
            Assert.Equal("_P1", PropertyReference.CheckFolderProperty("_P1"));
        }

        [Theory]
        [InlineData(OutputProject.Nsis, "  SetOutPath \"$INSTDIR\\bin\"\n  File \"src\\a.txt\"\n  File \"/oname=renamed.txt\" \"src\\d.txt\"\n",
            "  SetOutPath \"$INSTDIR\\Custom $$ {x}\"\n  File \"src\\b.txt\"\n", "  SetOutPath \"$NETHOOD\"\n  File \"src\\c.txt\"\n")]
        [InlineData(OutputProject.InnoSetup, "Source: \"src\\a.txt\"; DestDir: \"{app}\\bin\"\n", "Source: \"src\\d.txt\"; DestDir: \"{app}\\bin\"; DestName: \"renamed.txt\"\n",
            "Source: \"src\\b.txt\"; DestDir: \"{app}\\Custom $ {{x}\"\n", "Source: \"src\\c.txt\"; DestDir: \"{app}\\NetHoodFolder\"\n")]
        public void FilesGoIntoTheirFoldersAsTheScriptNamesThem(OutputProject output, params string[] expected)
        {
            // _CUSTOM and _NET are top-level folders beside _APP; _A keeps its own name, _B has an
            // empty TargetName and _C none, _D is renamed, and _E is excluded.
            string script = Convert(output, AppFolder + @"
                '{1}:_CUSTOM' { 'Name' = '8:Custom $ {x}' 'Property' = '8:NEWPROPERTY1' 'Folders' { } }
                '{1}:_NET' { 'Name' = '8:#1920' 'Property' = '8:NetHoodFolder' 'Folders' { } } }
                'File' {
                '{f}:_A' { 'SourcePath' = '8:src\\a.txt' 'TargetName' = '8:a.txt' 'Folder' = '8:_BIN' 'Exclude' = '11:FALSE' }
                '{f}:_B' { 'SourcePath' = '8:src\\b.txt' 'TargetName' = '8:' 'Folder' = '8:_CUSTOM' }
                '{f}:_C' { 'SourcePath' = '8:src\\c.txt' 'Folder' = '8:_NET' }
                '{f}:_D' { 'SourcePath' = '8:src\\d.txt' 'TargetName' = '8:renamed.txt' 'Folder' = '8:_BIN' }
                '{f}:_E' { 'SourcePath' = '8:src\\e.txt' 'TargetName' = '8:e.txt' 'Folder' = '8:_BIN' 'Exclude' = '11:TRUE' } }");

            // Each fragment must appear, but their order is not checked.
            foreach (string part in expected)
                Assert.Contains(part, script);
            // The excluded file leaves no trace at all, not even a comment line.
            Assert.DoesNotContain("e.txt", script);
        }

        /// <summary>The registry rows of AiRegKey and IsleRegKey: only a leading '#x', '#%' or '#' marks the type.</summary>
        [Theory]
        [InlineData("#x0A0B", RegValueType.REG_BINARY, "0A0B")]
        [InlineData("#%%PATH%", RegValueType.REG_EXPAND_SZ, "%PATH%")]
        [InlineData("#16", RegValueType.REG_DWORD, "16")]
        [InlineData("C#x Tools #1", RegValueType.REG_NONE, "C#x Tools #1")]
        public void RegistryRowValuesAreTypedByTheirLeadingMarker(string data, RegValueType type, string value)
        {
            var row = new XmlDocument();
            row.LoadXml("<ROW Registry='r' Root='1' Key='Software' Name='n'><td>r</td><td>1</td><td>Software</td><td>n</td><td/></ROW>");
            // The data goes both into the Value attribute and into the last cell, so each of the
            // two row classes finds it wherever it reads.
            row.DocumentElement.SetAttribute("Value", data);
            row.DocumentElement.LastChild.InnerText = data;
            var keys = new List<BaseRegKey>();
            new AiRegKey(ref keys, row.DocumentElement);
            new IsleRegKey(ref keys, row.DocumentElement);
            // Only the marker is cut off: "#%%PATH%" gives "%PATH%", while "C#x Tools #1" has no
            // leading marker and stays REG_NONE, untouched.
            Assert.All(keys, key => Assert.Equal(new { Type = type, Value = value }, new { key.Values[0].Type, key.Values[0].Value }));
        }

        /// <summary>
        /// [Manufacturer] and [ProductName] are replaced from the Product fragment, and
        /// [TARGETDIR]bin becomes $INSTDIR\bin or {app}\bin. In key names, NSIS doubles $ while
        /// Inno Setup doubles {. Binary data loses its spaces for WriteRegBin but keeps them for
        /// Inno Setup. The empty key gets a bare Subkey line in Inno Setup and no line in NSIS. An
        /// empty Name writes the key's default value.
        /// </summary>
        [Theory]
        [InlineData(OutputProject.Nsis, "  WriteRegStr HKCU \"Software\" \"Top\" \"yes\"\n"
            + "  WriteRegStr HKCU \"Software\\Contoso\\$$Cost{1}\" \"Path\" \"$INSTDIR\\bin\"\n"
            + "  WriteRegExpandStr HKCU \"Software\\Contoso\\$$Cost{1}\" \"Data\" \"%APPDATA%\\x\"\n"
            + "  WriteRegDWORD HKCU \"Software\\Contoso\\$$Cost{1}\" \"Count\" \"7\"\n"
            + "  WriteRegBin HKCU \"Software\\Contoso\\$$Cost{1}\" \"Blob\" \"010Aff\"\n"
            + "  WriteRegStr HKLM \"Software\\Viewer\" \"\" \"1.0\"\nSectionEnd")]
        [InlineData(OutputProject.InnoSetup, "Root: HKCU; Subkey: \"Software\"; ValueType: string; ValueName: \"Top\"; ValueData: \"yes\"\n"
            + "Root: HKCU; Subkey: \"Software\\Contoso\\$Cost{{1}\"; ValueType: string; ValueName: \"Path\"; ValueData: \"{app}\\bin\"\n"
            + "Root: HKCU; Subkey: \"Software\\Contoso\\$Cost{{1}\"; ValueType: expandsz; ValueName: \"Data\"; ValueData: \"%APPDATA%\\x\"\n"
            + "Root: HKCU; Subkey: \"Software\\Contoso\\$Cost{{1}\"; ValueType: dword; ValueName: \"Count\"; ValueData: \"7\"\n"
            + "Root: HKCU; Subkey: \"Software\\Contoso\\$Cost{{1}\"; ValueType: binary; ValueName: \"Blob\"; ValueData: \"01 0A ff\"\n"
            + "Root: HKCU; Subkey: \"Software\\Empty\"\n"
            + "Root: HKLM; Subkey: \"Software\\Viewer\"; ValueType: string; ValueName: \"\"; ValueData: \"1.0\"\n")]
        public void RegistryValuesKeepTheirTypesAndResolveProperties(OutputProject output, string expected)
        {
            // HKPU is the user's hive when the product is not installed for all users
            string script = Convert(output, AppFolder + @" } 'Registry' {
                'HKPU' { 'Keys' {
                    '{k}:_K1' { 'Name' = '8:Software' 'Values' { '{v}:_V0' { 'Name' = '8:Top' 'ValueTypes' = '3:1' 'Value' = '8:yes' } } 'Keys' { '{k}:_K2' { 'Name' = '8:[Manufacturer]\\$Cost{1}' 'Values' {
                        '{v}:_V1' { 'Name' = '8:Path' 'ValueTypes' = '3:1' 'Value' = '8:[TARGETDIR]bin' }
                        '{v}:_V2' { 'Name' = '8:Data' 'ValueTypes' = '3:2' 'Value' = '8:%APPDATA%\\x' }
                        '{v}:_V3' { 'Name' = '8:Count' 'ValueTypes' = '3:3' 'Value' = '3:7' }
                        '{v}:_V4' { 'Name' = '8:Blob' 'ValueTypes' = '3:5' 'Value' = '8:01 0A ff' } } } } }
                    '{k}:_K3' { 'Name' = '8:Software\\Empty' 'Keys' { } 'Values' { } } } }
                'HKLM' { 'Keys' { '{k}:_K4' { 'Name' = '8:Software\\[ProductName]' 'Values' {
                    '{v}:_V5' { 'Name' = '8:' 'ValueTypes' = '3:1' 'Value' = '8:[ProductVersion]' } } } } } }");

            // Each fragment is contiguous, so the test also checks order and missing lines; in
            // NSIS, the HKLM value is the last line before SectionEnd.
            Assert.Contains(expected, script);
        }

        [Theory]
        [InlineData(OutputProject.Nsis, "  CreateDirectory \"$DESKTOP\"\n  CreateShortCut \"$DESKTOP\\Contoso Viewer files.lnk\" \"$INSTDIR\\bin\" \"\" \"\" \"\" SW_SHOWNORMAL \"\" \"\"\n")]
        [InlineData(OutputProject.InnoSetup, "Name: \"{autodesktop}\\Contoso Viewer files\"; Filename: \"{app}\\bin\"\n")]
        public void ShortcutToAFolderTargetsTheFolder(OutputProject output, string expected)
        {
            // In the sample, a shortcut to a folder gets that folder as its target, with empty
            // arguments and icon.
            Assert.Contains(expected, Convert(ConvertJobTests.Sample(), output));
        }

        [Fact]
        public void ProductInformationComesFromTheProductNode()
        {
            XmlDocument document = SetupProjectConverterApp.ReadVdProject(ConvertJobTests.Sample());
            var product = new VdProduct(document.SelectSingleNode("//Product"));

            Assert.False(product.IsError);
            Assert.Equal("Contoso Viewer", product.GetValue(ProductInfo.ProductName));
            Assert.Equal("{4E5F6071-8293-44A4-B5C6-D7E8F90A1B2C}", product.GetValue(ProductInfo.ProductCode));
            // An entry with an empty value gives "", while an entry that is absent gives null.
            Assert.Equal("", product.GetValue(ProductInfo.ARPPRODUCTICON));
            Assert.Null(product.GetValue(ProductInfo.VSSolutionFolder));
            // The sample installs for all users; AtrToBool reads the value after the type prefix.
            Assert.True(VdProduct.AtrToBool(product.GetValue(ProductInfo.InstallAllUsers)));
            Assert.False(VdProduct.AtrToBool("11:FALSE"));
            // A missing Product node makes the object report an error instead of throwing.
            Assert.True(new VdProduct(null).IsError);
        }

        [Fact]
        public void InstallForTheUserOrForAllUsersFollowsInstallAllUsers()
        {
            // AppFolder + " }" closes the folder block of a project that uses the default Product,
            // where InstallAllUsers is FALSE, so it installs per user; the sample installs for all
            // users.
            Assert.Contains("  SetShellVarContext current\n", Convert(OutputProject.Nsis, AppFolder + " }"));
            Assert.Contains("PrivilegesRequired=lowest\n", Convert(OutputProject.InnoSetup, AppFolder + " }"));
            Assert.Contains("  SetShellVarContext all\n", Convert(ConvertJobTests.Sample(), OutputProject.Nsis));
            Assert.Contains("PrivilegesRequired=admin\n", Convert(ConvertJobTests.Sample(), OutputProject.InnoSetup));
        }

        [Theory]
        [InlineData("'DeployProject' { 'VSVersion' = '3:800' }", "Rules.vdproj is no Visual Studio setup project: it has no \"DeployProject\" with \"Deployable\" in it.")]
        [InlineData("'DeployProject' { 'Deployable' { 'File' { } } }", "Rules.vdproj has no \"Product\" information.")]
        public void ProjectWithoutDeployableOrProductIsRefused(string text, string message)
        {
            // The messages give only the file name, and the exception passes out of Convert after
            // the dialog has been closed.
            var error = Assert.Throws<FormatException>(() => Convert(Write(text), OutputProject.Nsis));
            Assert.Equal(message, error.Message);
        }
    }
}
