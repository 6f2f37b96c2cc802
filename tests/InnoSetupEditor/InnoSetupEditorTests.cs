/*
 * Tests the Inno Setup editor parts composed in a VisualStudioHost: outlining regions, glyphs on
 * section headers, the light-bulb actions on the [Files] header with their add dialog, and the
 * colouring of compiler output, plus FileActionForm on its own. Each test instance has its own
 * host in mHost. With changes a setting around a job and restores it in a finally block. Script
 * copies the sample beside a small tree of files and opens it with the caret placed. Add drives a
 * light-bulb action end to end by queuing the dialog answers before invoking it. Built runs
 * FileActionForm.BuildScript directly for Inno Setup and NSIS.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using calleFen.AllProjects.Extensions;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using VisualInstaller.Settings;
using VisualStudioStandIn;
using Xunit;

namespace VisualInstaller.Tests.InnoSetupEditor
{
    /// <summary>
    /// Issue 15: the Inno Setup editor's MEF parts (outlining, section glyphs, the light bulb on
    /// [Files] with its add dialog) and the output's colours, composed by the Visual Studio stand-in.
    /// </summary>
    public class InnoSetupEditorTests
    {
        /// <summary>The samples tests/InnoSetupEditor/Setup.iss ([Files] on line 11) and iscc.txt.</summary>
        private static readonly string Samples = Path.Combine(Path.GetDirectoryName(typeof(InnoSetupEditorTests).Assembly.Location), "InnoSetupEditor");

        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets a new host.
        /// </summary>
        private readonly VisualStudioHost mHost = new VisualStudioHost(null);

        public InnoSetupEditorTests()
        {
            TestEnvironment.InstallPath.ToString();
        }

        /// <summary>Runs a job with a setting changed, then puts the setting back.</summary>
        private static T With<T>(SettingsPath path, SettingsValues setting, bool value, Func<T> job)
        {
            // The old value is read before the change, and the finally block writes it back even
            // if the job throws.
            bool before = SettingsManager.Instance.LoadBool(path, setting);
            SettingsManager.Instance.SaveBool(path, setting, value);
            try { return job(); }
            finally { SettingsManager.Instance.SaveBool(path, setting, before); }
        }

        private static string Lines(SnapshotSpan span)
        {
            // Gives a 1-based "start-end" line range; for example, a span from line index 1 to
            // line index 4 gives "2-5".
            return (span.Start.GetContainingLine().LineNumber + 1) + "-" + (span.End.GetContainingLine().LineNumber + 1);
        }

        private List<string> Regions()
        {
            return Regions(Path.Combine(Samples, "Setup.iss"));
        }

        private List<string> Regions(string file)
        {
            // Each outlining region is shown as its line range followed by its collapsed hint
            // text.
            TextBufferStandIn buffer = mHost.OpenBuffer(file);
            return VisualStudioHost.Tags(mHost.Taggers<IOutliningRegionTag>(buffer), buffer).Select(t => Lines(t.Span) + " " + t.Tag.CollapsedHintForm).ToList();
        }

        /// <summary>
        /// A copy of the sample beside files/a.txt, files/b.dll and files/sub/c.txt, opened in the
        /// editor (the package loaded) with the caret at a line and column (1-based).
        /// </summary>
        private EditorViewStandIn Script(int line, int column, out string folder)
        {
            // Each call uses a new folder. This matters because File.Copy throws if the target
            // already exists, and some tests call Script several times.
            folder = TestEnvironment.NewFolder("lightbulb");
            // Creating files/sub also creates files.
            Directory.CreateDirectory(Path.Combine(folder, "files", "sub"));
            foreach (string file in new[] { "a.txt", "b.dll", "sub/c.txt" })
                File.WriteAllText(Path.Combine(folder, "files", file), file);
            File.Copy(Path.Combine(Samples, "Setup.iss"), Path.Combine(folder, "Setup.iss"));
            // The package is loaded before the buffer is opened.
            mHost.LoadPackage("veldaTra.InnoSetupProject");
            var view = new EditorViewStandIn(mHost.OpenBuffer(Path.Combine(folder, "Setup.iss")));
            // The 1-based line and column are turned into a buffer position; Script(11, 4) puts
            // the caret three characters into line index 10, which is the [Files] header.
            view.CaretStandIn.MoveTo(view.Buffer.CurrentSnapshot.GetLineFromLineNumber(line - 1).Start + column - 1);
            return view;
        }

        private List<ISuggestedAction> LightBulb(EditorViewStandIn view)
        {
            // QuickActionsSection is on only while the actions are collected.
            return With(SettingsPath.InnoSetup, SettingsValues.QuickActionsSection, true, () => mHost.SuggestedActions(view));
        }

        /// <summary>The user clicks the action, answers its file or folder dialog and the add dialog; the script's [Files] lines after.</summary>
        private string Add(string action, string[] chosen, out string folder, params string[] answer)
        {
            // The caret is placed inside the [Files] header, the one spot where the test below
            // expects the actions.
            EditorViewStandIn view = Script(11, 4, out folder);
            // An out parameter cannot be used inside a lambda, so the folder is copied into a
            // local first.
            string scriptFolder = folder;
            // The queued file dialog answers with the chosen paths made absolute under the
            // script's folder.
            mHost.AnswerNextFileDialog(chosen.Select(c => Path.Combine(scriptFolder, c)).ToArray());
            // The add dialog sets each "control=value" answer, then clicks Browse and then OK, in
            // that order.
            mHost.AnswerNextDialog(dialog =>
            {
                foreach (string value in answer)
                    VisualStudioHost.SetControl(dialog, value.Split('=')[0], value.Split('=')[1]);
                ((Button)dialog.Controls.Find("buttonBrowse", true).Single()).PerformClick();
                ((Button)dialog.Controls.Find("buttonOK", true).Single()).PerformClick();
            });
            // Single throws unless exactly one action has the given text.
            mHost.Invoke(LightBulb(view).Single(a => a.DisplayText == action));
            string[] lines = mHost.Dte.Active.Text.ToString().Split('\n');
            return string.Join("\n", lines.Skip(10).TakeWhile(l => !l.StartsWith("Source: \"app.exe\"")));
        }

        private static string Slash(string path)
        {
            // Expected paths are written with '/', and this turns them into the platform's
            // separator.
            return path.Replace('/', Path.DirectorySeparatorChar);
        }

        [Fact]
        public void OutliningFoldsSectionsRoutinesAndRegionsOnlyRegionsWithoutAutomaticOutlining()
        {
            // a region ends above the next header, before its blank lines and the comments over a routine
            Assert.Equal(new[] { "2-5 //region Defines", "6-9 [Setup]", "11-12 [Files]", "14-16 [Code]", "19-22 procedure Hello();", "24-27 function InitializeSetup(): Boolean;" },
                With(SettingsPath.InnoSetup, SettingsValues.AutomaticOutlining, true, Regions));
            // With automatic outlining off, only the explicit //region marker is folded.
            Assert.Equal(new[] { "2-5 //region Defines" }, With(SettingsPath.InnoSetup, SettingsValues.AutomaticOutlining, false, Regions));
        }

        [Fact]
        public void OutliningClosesAnEmptyRegionIntoItsParent()
        {
            string folder = TestEnvironment.NewFolder("outline");
            // "//region Top" has no closing marker, and no region is returned for it.
            File.WriteAllText(Path.Combine(folder, "Top.iss"), "//region Top\nprocedure Foo;\nbegin\nend;\n");
            // Two nested markers are each closed by their own //endregion.
            File.WriteAllText(Path.Combine(folder, "Nested.iss"), "//region Outer\n//region Inner\n[Setup]\nAppName=x\n//endregion\n//endregion\n");
            // a marker on the first line right above a routine: the scan for comments above it stops there
            Assert.Equal(new[] { "2-4 procedure Foo;" }, With(SettingsPath.InnoSetup, SettingsValues.AutomaticOutlining, true, () => Regions(Path.Combine(folder, "Top.iss"))));
            // a section right after an inner marker: the outer region stays open
            Assert.Equal(new[] { "3-5 [Setup]", "1-6 //region Outer" }, With(SettingsPath.InnoSetup, SettingsValues.AutomaticOutlining, true, () => Regions(Path.Combine(folder, "Nested.iss"))));
        }

        [Fact]
        public void GlyphsMarkTheBracketOfEachSectionHeader()
        {
            mHost.LoadPackage("veldaTra.InnoSetupProject");
            TextBufferStandIn buffer = mHost.OpenBuffer(Path.Combine(Samples, "Setup.iss"));
            // The tags cover the glyph taggers of the opened buffer.
            var tags = VisualStudioHost.Tags(mHost.Taggers<IGlyphTag>(buffer), buffer);
            Assert.Equal(new[] { "6:[=13", "11:[=13", "14:[=13" },
                tags.Select(t => Lines(t.Span).Split('-')[0] + ":" + t.Span.GetText() + "=" + t.Tag.GetType().GetField("ImageIndex").GetValue(t.Tag)));
        }

        [Fact]
        public void AddFilesInsertsASourceLineForEachFileAfterTheHeader()
        {
            string folder;
            // With checkBoxRelative set, the paths are relative to the script. Each file gets its
            // own Source line right after the header, and the default DestDir is "{app}/".
            Assert.Equal(Slash("[Files]\nSource: \"files/a.txt\"; DestDir: \"{app}/\"; Flags: ;\nSource: \"files/b.dll\"; DestDir: \"{app}/\"; Flags: ;\n"),
                Add("Add File(s)", new[] { "files/a.txt", "files/b.dll" }, out folder, "checkBoxRelative=true"));
        }

        [Fact]
        public void AddFolderInsertsTheFolderLine()
        {
            string folder;
            // checkBoxRelative is not set here, so the folder path stays absolute.
            string lines = Add("Add Folder", new[] { "files" }, out folder, "checkBoxRecursive=true");
            // the chosen folder ends in a separator before the line's own "\*"
            Assert.Equal("[Files]\nSource: \"" + Path.Combine(folder, "files") + Slash("/\\*\"; DestDir: \"{app}/\"; Flags: recursesubdirs;\n"), lines);
        }

        [Fact]
        public void LightBulbIsOfferedOnTheFilesHeaderOnly()
        {
            string folder;
            // The caret is on the [Files] header, and both actions are offered in this order; each
            // call below uses a new folder.
            Assert.Equal(new[] { "Add File(s)", "Add Folder" }, LightBulb(Script(11, 4, out folder)).Select(a => a.DisplayText));
            Assert.Empty(LightBulb(Script(12, 4, out folder)));  // on an entry
            Assert.Empty(LightBulb(Script(6, 4, out folder)));   // on [Setup]
            Assert.Empty(LightBulb(Script(11, 9, out folder)));  // after the header's ']': the word before the caret is ']'
            Assert.Empty(mHost.SuggestedActions(Script(11, 4, out folder)));  // QuickActionsSection off
        }

        [Fact]
        public void OutputOfIsccIsColouredByBothProvidersOnce()
        {
            // The sample is opened as "output" content, so the output classifiers are the ones
            // applied to it.
            TextBufferStandIn buffer = mHost.OpenBuffer(Path.Combine(Samples, "iscc.txt"), "output");
            var classifier = (AggregateClassifierStandIn)mHost.EditorParts.GetExportedValue<IClassifierAggregatorService>().GetClassifier((ITextBuffer)buffer.Com);
            Assert.Equal(2, classifier.Classifiers.Count);  // both packages' OutputClassifierProvider
            // For each line, the classification names are joined with the "VisualInstaller.Output"
            // prefix removed; a line with no classification gives "".
            var kinds = buffer.CurrentSnapshot.Lines.Select(l => string.Join(",", classifier.GetClassificationSpans(l.Extent).Select(c => c.ClassificationType.Classification.Replace("VisualInstaller.Output", "")))).ToList();
            Assert.Equal(Enumerable.Repeat("", 10).Concat(new[] { "Success" }).Concat(Enumerable.Repeat("", 6)).Concat(new[] { "Error", "Error", "" }), kinds);
        }

        /// <summary>The add dialog's lines (BuildScript) for a choice, its options set as the user sets them.</summary>
        private static List<string> Built(AddMode mode, InstallerType type, string scriptDir, Action<FileActionForm> choose, params string[] options)
        {
            // The callback does nothing, so only BuildScript's text is checked. Options are set
            // before the choice is made.
            using (var form = new FileActionForm(script => { }, mode, type, scriptDir))
            {
                foreach (string option in options)
                    VisualStudioHost.SetControl(form, option.Split('=')[0], option.Split('=')[1]);
                choose(form);
                // The text is split on Environment.NewLine, so a final newline leaves an empty
                // last element.
                return form.BuildScript().Split(new[] { Environment.NewLine }, StringSplitOptions.None).ToList();
            }
        }

        [Fact]
        public void FileLinesNameEachFileInnoWithItsDestinationNsisAfterSetOutPath()
        {
            string folder;
            // Script is called only to create the files tree inside a new folder.
            Script(1, 1, out folder);
            Action<FileActionForm> two = form => form.Files.AddRange(new[] { Path.Combine(folder, "files", "a.txt"), Path.Combine(folder, "files", "sub", "c.txt") });
            // Without checkBoxRelative the paths are absolute, and the destination typed as
            // "{app}/bin" gets a closing slash.
            Assert.Equal(new[] { "Source: \"" + Path.Combine(folder, "files", "a.txt") + Slash("\"; DestDir: \"{app}/bin/\"; Flags: ;"),
                "Source: \"" + Path.Combine(folder, "files", "sub", "c.txt") + Slash("\"; DestDir: \"{app}/bin/\"; Flags: ;"), "" },
                Built(AddMode.File, InstallerType.InnoSetup, folder, two, "textBoxDest={app}/bin"));
            // NSIS starts with a SetOutPath to the destination and then writes one File line for
            // each file, relative to the script.
            Assert.Equal(new[] { Slash("SetOutPath \"$INSTDIR/\""), Slash("File \"files/a.txt\""), Slash("File \"files/sub/c.txt\""), "" },
                Built(AddMode.File, InstallerType.Nsis, folder, two, "checkBoxRelative=true"));
        }

        [Fact]
        public void FolderLinesTakeTheFolderWholeOrEachOfItsFiles()
        {
            string folder;
            Script(1, 1, out folder);
            // The folder is given with a closing separator, as the dialog itself would give it.
            Action<FileActionForm> files = form => form.Folder = Path.Combine(folder, "files") + Path.DirectorySeparatorChar;
            Assert.Equal(new[] { "Source: \"" + Path.Combine(folder, "files") + Slash("/\\*\"; DestDir: \"{app}/\"; Flags: ;"), "" },
                Built(AddMode.Folder, InstallerType.InnoSetup, folder, files));
            // In NSIS a recursive folder is one "File /r" line with "*.*".
            Assert.Equal(new[] { Slash("SetOutPath \"$INSTDIR/\""), Slash("File /r \"files/*.*\""), "" },
                Built(AddMode.Folder, InstallerType.Nsis, folder, files, "checkBoxRelative=true", "checkBoxRecursive=true"));
            // listed: a line for each file, those of subfolders too when recursive
            Assert.Equal(new[] { "", Slash("Source: \"files/a.txt\"; DestDir: \"{app}/\"; Flags: ;"), Slash("Source: \"files/b.dll\"; DestDir: \"{app}/\"; Flags: ;"),
                Slash("Source: \"files/sub/c.txt\"; DestDir: \"{app}/\"; Flags: ;") },
                Built(AddMode.Folder, InstallerType.InnoSetup, folder, files, "checkBoxRelative=true", "checkBoxListFiles=true", "checkBoxRecursive=true").OrderBy(l => l));
            // Without checkBoxRecursive, sub/c.txt is left out.
            Assert.Equal(new[] { "", Slash("File \"files/a.txt\""), Slash("File \"files/b.dll\""), Slash("SetOutPath \"$INSTDIR/\"") },
                Built(AddMode.Folder, InstallerType.Nsis, folder, files, "checkBoxRelative=true", "checkBoxListFiles=true").OrderBy(l => l));
            // Preview or OK before a folder is chosen: no line
            Assert.Equal(new[] { "" }, Built(AddMode.Folder, InstallerType.InnoSetup, folder, form => { }, "checkBoxRelative=true"));
            Assert.Equal(new[] { "" }, Built(AddMode.Folder, InstallerType.Nsis, folder, form => { }, "checkBoxListFiles=true"));
        }

        [Fact]
        public void PreviewDoublesTheDialogsHeightAndHidingItHalvesItOnce()
        {
            using (var form = new FileActionForm(script => { }, AddMode.Folder, InstallerType.InnoSetup, TestEnvironment.Root))
            {
                // The form is shown so that Height is its real size while collapsed.
                form.Show();
                int collapsed = form.Height;
                Action<string> click = name => ((Button)form.Controls.Find(name, true).Single()).PerformClick();
                VisualStudioHost.SetControl(form, "textBoxDest", "{app}/bin");
                VisualStudioHost.SetControl(form, "checkBoxRecursive", "true");
                // Setting controls alone does not change the height.
                Assert.Equal(collapsed, form.Height);
                click("buttonPreview");
                // Preview doubles the height. Changing the destination then brings it back to the
                // collapsed height, and two more clicks open and close it again.
                Assert.Equal(2 * collapsed, form.Height);
                VisualStudioHost.SetControl(form, "textBoxDest", "{app}");
                Assert.Equal(collapsed, form.Height);
                click("buttonPreview");
                click("buttonPreview");
                Assert.Equal(collapsed, form.Height);
            }
        }

        [Fact]
        public void RelativePathsAreTakenFromTheScriptFolder()
        {
            // The script folder is given without a closing separator, and the result is the same
            // as when one is given.
            string script = Path.Combine(TestEnvironment.Root, "s");
            // a space comes back unescaped; the folder gets its closing separator
            Assert.Equal(Slash("f/a b.txt"), FileActionForm.GetRelativePath(Path.Combine(script, "f", "a b.txt"), script));
            // A file outside the script folder is reached by going up with "..".
            Assert.Equal(Slash("../o/a.txt"), FileActionForm.GetRelativePath(Path.Combine(TestEnvironment.Root, "o", "a.txt"), script + Path.DirectorySeparatorChar));
        }
    }
}
