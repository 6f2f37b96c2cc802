/*
 * Composes the NSIS editor's taggers and the output classifier through a VisualStudioHost and
 * checks what they report for sample files or inline text. Helpers open a buffer, gather tags over
 * the whole snapshot and render them as 1-based line numbers and columns, so each assertion
 * compares a short list of strings. Settings that switch a feature on or off are changed through
 * With, which restores the earlier value even when an assertion inside fails. This keeps one
 * test's settings from leaking into the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using VisualInstaller.Settings;
using VisualStudioStandIn;
using Xunit;

namespace VisualInstaller.Tests.NsisEditor
{
    /// <summary>
    /// Issue 11: the NSIS editor's MEF parts (outlining, highlight word, glyphs) and the build
    /// output's colours, composed by the Visual Studio stand-in as the editor composes them.
    /// </summary>
    public class NsisEditorTests
    {
        /// <summary>The samples tests/NsisEditor/Setup.nsi and build.txt.</summary>
        private static readonly string Samples = Path.Combine(Path.GetDirectoryName(typeof(NsisEditorTests).Assembly.Location), "NsisEditor");

        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own host and its own
        /// buffers.
        /// </summary>
        private readonly VisualStudioHost mHost = new VisualStudioHost(null);

        public NsisEditorTests()
        {
            // The value is discarded; the property is read only for what evaluating InstallPath
            // does before any buffer is opened.
            TestEnvironment.InstallPath.ToString();
        }

        /// <summary>A sample, or a new file of the given text.</summary>
        private TextBufferStandIn Open(string sampleOrText, string contentType = null)
        {
            // A name found in the samples folder opens that file. Any other text is taken as a
            // script, written to Script.nsi in a new folder and opened from there, so inline
            // scripts still open from a real path.
            string file = Path.Combine(Samples, sampleOrText);
            if (!File.Exists(file))
                File.WriteAllText(file = Path.Combine(TestEnvironment.NewFolder("editor"), "Script.nsi"), sampleOrText);
            return mHost.OpenBuffer(file, contentType);
        }

        /// <summary>Runs a job with a setting changed, then puts the setting back.</summary>
        private static T With<T>(SettingsPath path, SettingsValues setting, bool value, Func<T> job)
        {
            // The old value is read before the save so that the finally block can put it back.
            bool before = SettingsManager.Instance.LoadBool(path, setting);
            SettingsManager.Instance.SaveBool(path, setting, value);
            try { return job(); }
            finally { SettingsManager.Instance.SaveBool(path, setting, before); }
        }

        private static string Lines(SnapshotSpan span)
        {
            // Renders a span as its first and last 1-based lines: a span from line index 0 to
            // index 4 gives "1-5".
            return (span.Start.GetContainingLine().LineNumber + 1) + "-" + (span.End.GetContainingLine().LineNumber + 1);
        }

        private List<string> Regions(string text)
        {
            TextBufferStandIn buffer = Open(text);
            // Each region becomes its line range followed by the collapsed hint text.
            return VisualStudioHost.Tags(mHost.Taggers<IOutliningRegionTag>(buffer), buffer).Select(t => Lines(t.Span) + " " + t.Tag.CollapsedHintForm).ToList();
        }

        /// <summary>The highlights the editor gets for the lines in view, from fromLine to the end.</summary>
        private List<string> Highlighted(int line, int column, int fromLine = 1)
        {
            TextBufferStandIn buffer = Open("Setup.nsi");
            var view = new EditorViewStandIn(buffer);
            var taggers = mHost.Taggers<ITextMarkerTag>(buffer, view);
            // Line and column are 1-based, so the caret goes to the line's start plus column - 1.
            view.CaretStandIn.MoveTo(buffer.CurrentSnapshot.GetLineFromLineNumber(line - 1).Start + column - 1);
            var inView = new NormalizedSnapshotSpanCollection(new SnapshotSpan(buffer.CurrentSnapshot.GetLineFromLineNumber(fromLine - 1).Start, buffer.CurrentSnapshot.GetLineFromLineNumber(buffer.CurrentSnapshot.LineCount - 1).End));
            // Each tag becomes "line:column", both 1-based; Distinct drops a position reported by
            // more than one tagger.
            return taggers.SelectMany(t => t.GetTags(inView)).Select(t => Lines(t.Span).Split('-')[0] + ":" + (t.Span.Start - t.Span.Start.GetContainingLine().Start + 1)).Distinct().ToList();
        }

        private List<string> Output(string text)
        {
            TextBufferStandIn buffer = Open(text, "output");
            // Classifies through the aggregator service, as the editor does, so every classifier
            // for the output content type takes part.
            IClassifier classifier = mHost.EditorParts.GetExportedValue<IClassifierAggregatorService>().GetClassifier((ITextBuffer)buffer.Com);
            // Per line, the classification names are joined with commas, with the
            // VisualInstaller.Output prefix removed. An unclassified line gives "" and an error
            // line gives "Error".
            return buffer.CurrentSnapshot.Lines.Select(l => string.Join(",", classifier.GetClassificationSpans(l.Extent).Select(c => c.ClassificationType.Classification.Replace("VisualInstaller.Output", "")))).ToList();
        }

        /// <summary>
        /// The ranges are inclusive and 1-based, each followed by its collapsed text.
        /// </summary>
        [Fact]
        public void OutliningFoldsRegionsAndBlocks()
        {
            // the commented "; !macro Old" in Section "Main" opens nothing
            Assert.Equal(new[] { "1-5 #region Settings", "7-9 !macro Greet who", "11-20 Section \"Main\" SecMain", "22-26 SectionGroup \"Extras\"", "28-30 Function Helper" },
                With(SettingsPath.Nsis, SettingsValues.AutomaticOutlining, true, () => Regions("Setup.nsi")));
        }

        [Fact]
        public void OutliningWithoutAutomaticOutliningFoldsOnlyRegions()
        {
            // With automatic outlining off, only the #region marker folds.
            Assert.Equal(new[] { "1-5 #region Settings" }, With(SettingsPath.Nsis, SettingsValues.AutomaticOutlining, false, () => Regions("Setup.nsi")));
        }

        [Fact]
        public void OutliningKeywordsCountAtColumnZeroOnlyAndEndsCloseTheInnermostBlock()
        {
            // an indented block keyword (!macro as well) opens nothing; a block left open gives no region
            Assert.Equal(new[] { "2-4 !macro Inner", "1-6 Function Outer" },
                With(SettingsPath.Nsis, SettingsValues.AutomaticOutlining, true,
                    () => Regions("Function Outer\n!macro Inner\n  !macro Indented\n!macroend\n  Section \"In\"\nFunctionEnd\nSection \"Open\"\n")));
        }

        [Fact]
        public void HighlightWordMarksEveryWholeWordMatchOfTheCaretsWord()
        {
            // the caret's word first; case-sensitive whole words: not $counter or $Counters (line 18)
            Assert.Equal(new[] { "15:10", "4:5", "13:11", "15:19", "16:11", "29:16", "29:28" },
                With(SettingsPath.Nsis, SettingsValues.HighlightWordUnderCursor, true, () => Highlighted(15, 10)));
            // With the setting off, the same caret gives no highlights at all.
            Assert.Empty(With(SettingsPath.Nsis, SettingsValues.HighlightWordUnderCursor, false, () => Highlighted(15, 10)));
            // scrolled down: the lines in view hold matches but not the caret's word
            Assert.Equal(new[] { "29:16", "29:28" }, With(SettingsPath.Nsis, SettingsValues.HighlightWordUnderCursor, true, () => Highlighted(15, 10, 27)));
        }

        [Fact]
        public void HighlightWordTakesTheWordBeforeTheCaretAndSkipsWordsWithoutLetters()
        {
            // One With call holds the setting on for all three checks; the returned 0 only
            // satisfies its Func<T>.
            With(SettingsPath.Nsis, SettingsValues.HighlightWordUnderCursor, true, () =>
            {
                Assert.Equal(new[] { "28:10", "19:8" }, Highlighted(28, 16)); // at the end of the line, after "Helper"
                Assert.Empty(Highlighted(13, 19));                          // on "0"
                Assert.Empty(Highlighted(14, 6));                           // after "loop:"
                return 0;
            });
        }

        [Fact]
        public void GlyphsMarkSectionKeywordsAndLabels()
        {
            // Loads the NSIS package before the buffer opens, which the other editor tests here do
            // not do.
            mHost.LoadPackage("veldaTra.NSISProject");
            TextBufferStandIn buffer = Open("Setup.nsi");
            // Each glyph is shown as its 1-based line, its tagged text and its ImageIndex field,
            // which is read by reflection so the tag's type is never named.
            var tags = VisualStudioHost.Tags(mHost.Taggers<IGlyphTag>(buffer), buffer);
            // not SectionEnd, SectionGroup or SectionGroupEnd
            Assert.Equal(new[] { "11:Section=13", "14:loop=10", "17:done=10", "23:Section=13" },
                tags.Select(t => Lines(t.Span).Split('-')[0] + ":" + t.Span.GetText() + "=" + t.Tag.GetType().GetField("ImageIndex").GetValue(t.Tag)));
        }

        [Fact]
        public void OutputLinesAreColouredByTheirKind()
        {
            // One entry per line of build.txt; an empty string is a line with no classification.
            Assert.Equal(new[] { "", "", "", "Warning", "", "Warning", "", "", "", "Error", "Error", "", "Success", "Success", "Error", "Error", "", "Error", "Error", "" },
                Output("build.txt"));
            // With ColorizeOutput off, every line gets no classification at all.
            Assert.All(With(SettingsPath.General, SettingsValues.ColorizeOutput, false, () => Output("build.txt")), Assert.Empty);
        }

        [Fact]
        public void OutputLineKindIsItsFirstKeywordAndZeroCountsAreNone()
        {
            // The first keyword decides the kind: a warning line that also mentions "Error" is a
            // Warning, "0 Warning(s)" is none, "1 Error(s)" is Error, and a summary with 0
            // succeeded is Error. "Terrors" does not count as a keyword.
            Assert.Equal(new[] { "Warning", "", "Error", "Error", "" },
                Output("Setup.innoproj(1,1): warning : Error occurred during running 'LaunchToolBeforeBuild'\n    0 Warning(s)\n    1 Error(s)\n" +
                       "========== Build: 0 succeeded, 1 failed ==========\nTerrors: 0"));
        }
    }
}
