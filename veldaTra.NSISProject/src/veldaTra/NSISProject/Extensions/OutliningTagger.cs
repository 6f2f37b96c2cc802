/*
 * Produces collapsible outlining regions for NSIS Language buffers. The provider keeps one tagger
 * per buffer. That tagger parses the whole current snapshot when created, and again after each
 * change that reaches the newest snapshot. Parsing pairs start and end markers line by line, using
 * a linked stack of partial regions, and stores the finished regions together with their snapshot.
 * GetTags maps the stored regions onto the requested spans, and after each reparse TagsChanged is
 * raised over the range covering removed and new regions.
 */
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using VisualInstaller.Settings;

namespace veldaTra.NSISProject.Extensions
{
    /// <summary>
    /// An opened block that is not yet closed. PartialParent links to the enclosing open block,
    /// forming the stack that ReparseText pops back up.
    /// </summary>
    internal class PartialRegion
    {
        public int StartLine { get; set; }
        public int StartOffset { get; set; }
        public int Level { get; set; }
        public PartialRegion PartialParent { get; set; }
    }

    /// <summary>
    /// A block whose closing line is known. Its line numbers belong to the snapshot it was parsed
    /// from.
    /// </summary>
    internal class Region : PartialRegion
    {
        public int EndLine { get; set; }
    }

    [Export(typeof(ITaggerProvider))]
    [ContentType("NSIS Language")]
    [TagType(typeof(IOutliningRegionTag))]
    internal sealed class OutliningTaggerProvider : ITaggerProvider
    {
        public ITagger<T> CreateTagger<T>(ITextBuffer buffer) where T : ITag
        {
            // The buffer's property bag holds a single tagger, so every request for this buffer
            // shares it and its one Changed subscription.
            return buffer.Properties.GetOrCreateSingletonProperty(() => new OutliningTagger(buffer) as ITagger<T>);
        }
    }

    public sealed class OutliningTagger : ITagger<IOutliningRegionTag>
    {
        private ITextBuffer mTextBuffer;
        private ITextSnapshot mTextSnapshot;

        /// <summary>
        /// Replaced as a whole list after each parse rather than edited in place. GetTags copies
        /// the reference first, so an enumeration keeps the list it started with.
        /// </summary>
        private List<Region> mAllRegions;

        /// <summary>
        /// Start and end markers pair by index, and index 0 is the only pair used when automatic
        /// outlining is off. The trailing spaces keep "FunctionEnd" or "SectionEnd" from matching a
        /// start marker.
        /// </summary>
        private string[] startHide = new string[] { "#region", "Function ", "Section ", "SectionGroup ", "!macro " };
        private string[] endHide = new string[] { "#endregion", "FunctionEnd", "SectionEnd", "SectionGroupEnd", "!macroend" };

        private string ellipsis = "...";
        private string regionText = "Region ";
        /// <summary>
        /// Read once in the constructor, so later changes to the setting do not affect an existing
        /// tagger.
        /// </summary>
        private bool mEnabledAutomaticOutlining;

        public OutliningTagger(ITextBuffer buffer) {
            mTextBuffer = buffer;
            mTextSnapshot = buffer.CurrentSnapshot;
            mAllRegions = new List<Region>();
            mEnabledAutomaticOutlining = SettingsManager.Instance.LoadBool(SettingsPath.Nsis, SettingsValues.AutomaticOutlining);

            ReparseText();
            mTextBuffer.Changed += BufferChanged;
        }

        public IEnumerable<ITagSpan<IOutliningRegionTag>> GetTags(NormalizedSnapshotSpanCollection spans) {
            if (spans.Count == 0)
                yield break;

            List<Region> currentRegions = this.mAllRegions;
            ITextSnapshot currentSnapshot = this.mTextSnapshot;
            // The requested spans are joined from the first start to the last end and translated
            // onto the snapshot the regions came from, so region line numbers line up.
            SnapshotSpan entire = new SnapshotSpan(spans[0].Start, spans[spans.Count - 1].End).TranslateTo(currentSnapshot, SpanTrackingMode.EdgeExclusive);

            int startLineNumber = entire.Start.GetContainingLine().LineNumber;
            int endLineNumber = entire.End.GetContainingLine().LineNumber;

            foreach (var region in currentRegions) {
                // Regions lying wholly outside the requested lines are skipped. A region touching
                // either edge line is kept.
                if (region.StartLine > endLineNumber || region.EndLine < startLineNumber)
                    continue;

                var startLine = currentSnapshot.GetLineFromLineNumber(region.StartLine);
                var endLine = currentSnapshot.GetLineFromLineNumber(region.EndLine);

                // The hover text is the start line from the first marker found in startHide order;
                // for example, "  Section Install" gives "Section Install".
                regionText = startLine.GetText();

                int index = -1;
                for (int i = 0; i < startHide.Length; i++) {
                    index = regionText.IndexOf(startHide[i]);
                    if (index > -1)
                        break;
                }

                if (index > -1)
                    regionText = regionText.Substring(index);

                // The span begins at the marker's column rather than at the line start, and ends
                // at the end of the closing line.
                yield return new TagSpan<IOutliningRegionTag>(new SnapshotSpan(startLine.Start + region.StartOffset, endLine.End),
                            new OutliningRegionTag(false, false, ellipsis, regionText));
            }
        }

        public event EventHandler<SnapshotSpanEventArgs> TagsChanged;

        void BufferChanged(object sender, TextContentChangedEventArgs e) {
            // If this isn't the most up-to-date version of the buffer, then ignore it for now (we'll eventually get another change event).
            if (e.After != mTextBuffer.CurrentSnapshot)
                return;
            ReparseText();
        }

        void ReparseText() {
            var newSnapshot = mTextBuffer.CurrentSnapshot;
            var newRegions = new List<Region>();

            //keep the current (deepest) partial region, which will have references to any parent partial regions.
            PartialRegion currentRegion = null;
            // With automatic outlining off, only "#region" and "#endregion" are tried.
            int pairCount = (mEnabledAutomaticOutlining ? this.startHide.Length : 1);

            foreach (var line in newSnapshot.Lines) {
                int start = -1, blockEnd = -1;

                var lineText = line.GetText();

                // "#region" may start anywhere on the line, but the other start markers count only
                // at column 0. An indented "  Function foo" opens nothing.
                for (int i = 0; i < pairCount; i++) {
                    start = lineText.IndexOf(startHide[i], StringComparison.Ordinal);
                    if (i > 0) {
                        if (start == 0) {
                            if (lineText.IndexOf(endHide[i], StringComparison.Ordinal) == 0)
                                start = -1;
                            else
                                break;
                        } else
                            start = -1;
                    } else {
                        if (start > -1)
                            break;
                    }
                }

                // End markers follow the same rule: "#endregion" is found anywhere, and the others
                // only at column 0.
                for (int i = 0; i < pairCount; i++) {
                    blockEnd = lineText.IndexOf(endHide[i], StringComparison.Ordinal);
                    if (i > 0) {
                        if (blockEnd == 0) {
                            if (lineText.IndexOf(startHide[i], StringComparison.Ordinal) == 0)
                                blockEnd = -1;
                            else
                                break;
                        } else
                            blockEnd = -1;
                    } else {
                        if (blockEnd > -1)
                            break;
                    }
                }

                // The start is pushed before the end is checked. A line that both opens and closes
                // therefore hits the else branch below, which drops that block and returns to the
                // enclosing one.
                if (start != -1) {
                    // Level is always 2 and is copied into the region but not read here.
                    currentRegion = new PartialRegion {Level = 2, StartLine = line.LineNumber, StartOffset = start, PartialParent = currentRegion};
                }

                // An end marker with no open block is ignored. Blocks still open at the last line
                // produce no region.
                if (blockEnd != -1 && currentRegion != null) {
                    if ((currentRegion.StartLine < line.LineNumber)) {
                        //create a full region with references to any parent partial regions.
                        newRegions.Add(new Region
                        {
                            Level = currentRegion.Level,
                            StartLine = currentRegion.StartLine,
                            StartOffset = currentRegion.StartOffset,
                            EndLine = line.LineNumber
                        });

                        // Any end marker closes the innermost open block whatever its kind, so
                        // "SectionEnd" closes an open "Function" block.
                        currentRegion = currentRegion.PartialParent;
                    } else {
                        currentRegion = currentRegion.PartialParent;
                    }
                }
            }

            // An exception here is written to trace output. If it happens before the swap below,
            // the previous snapshot and regions stay in place.
            try {
                // Old regions are rebuilt on their own snapshot and translated forward, so old and
                // new spans share one coordinate space.
                var oldRegions = new List<Span>(from r in this.mAllRegions select AsSnapshotSpan(r, this.mTextSnapshot).TranslateTo(newSnapshot, SpanTrackingMode.EdgeExclusive).Span);
                var newRegionsConverted = new List<Span>(from r in newRegions select AsSnapshotSpan(r, newSnapshot).Span);

                var oldSpans = new NormalizedSpanCollection(oldRegions);
                var newSpans = new NormalizedSpanCollection(newRegionsConverted);

                // the changed regions are regions that appear in one set or the other, but not both.
                var removed = NormalizedSpanCollection.Difference(oldSpans, newSpans);

                // The raised range runs from the earliest start to the latest end over removed and
                // new spans. For example, removed 10..50 and new 30..90 give 10..90. If both sets
                // are empty, changeStart stays at int.MaxValue and no event is raised.
                int changeStart = int.MaxValue;
                int changeEnd = -1;

                if (removed.Count > 0) {
                    changeStart = removed[0].Start;
                    changeEnd = removed[removed.Count - 1].End;
                }

                if (newSpans.Count > 0) {
                    changeStart = Math.Min(changeStart, newSpans[0].Start);
                    changeEnd = Math.Max(changeEnd, newSpans[newSpans.Count - 1].End);
                }

                // Swapped before TagsChanged fires, so handlers that call GetTags see the new
                // regions.
                this.mTextSnapshot = newSnapshot;
                this.mAllRegions = newRegions;

                if (changeStart <= changeEnd && TagsChanged != null) {
                    this.TagsChanged(this, new SnapshotSpanEventArgs(new SnapshotSpan(mTextSnapshot, Span.FromBounds(changeStart, changeEnd))));
                }
            } catch (Exception e) { Trace.WriteLine("[VisualInstaller] OutliningTaggerNSIS: " + e.Message); }
        }

        /// <summary>
        /// Turns a stored start line, offset and end line into a span. A line number out of range
        /// for the snapshot is traced, and an empty default span is returned.
        /// </summary>
        private static SnapshotSpan AsSnapshotSpan(Region region, ITextSnapshot snapshot) {
            try {
                var startLine = snapshot.GetLineFromLineNumber(region.StartLine);
                var endLine = (region.StartLine == region.EndLine) ? startLine : snapshot.GetLineFromLineNumber(region.EndLine);

                return new SnapshotSpan(startLine.Start + region.StartOffset, endLine.End);
            } catch (Exception e) { Trace.WriteLine("[VisualInstaller]: AsSnapshotSpanNSIS: " + e.Message); }
            return new SnapshotSpan();
        }
    }
}
