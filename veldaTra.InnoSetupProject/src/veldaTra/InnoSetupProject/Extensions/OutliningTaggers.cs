/*
 * Computes fold regions for InnoSetup scripts and hands them to the editor as outlining tags. The
 * provider keeps one tagger per buffer. That tagger reparses the whole current snapshot when it is
 * built and after each change, and stores the regions together with the snapshot they were
 * computed on, which GetTags reads. Regions open at //region markers and, when automatic outlining
 * is enabled in settings, at section headers and procedure or function lines. A header line first
 * closes the innermost open region. After each reparse, TagsChanged covers the removed and new
 * region spans.
 */
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using VisualInstaller.Settings;

namespace veldaTra.InnoSetupProject.Extensions
{
    /// <summary>
    /// An opened region that is not yet closed. PartialParent points to the region that was
    /// innermost when this one started, so the chain forms a stack whose top is the deepest open
    /// region.
    /// </summary>
    class PartialRegion
    {
        public int StartLine { get; set; }
        public int StartOffset { get; set; }
        public int Level { get; set; }
        public PartialRegion PartialParent { get; set; }
    }

    /// <summary>
    /// A closed region. EndLine is the last line folded, and StartOffset is the column on StartLine
    /// where the fold begins.
    /// </summary>
    class Region : PartialRegion
    {
        public int EndLine { get; set; }
    }
    
#pragma warning disable 0169
    [Export(typeof(ITaggerProvider))]
    [ContentType("InnoSetup Language")]
    [TagType(typeof(IOutliningRegionTag))]
    internal sealed class OutliningTaggerProvider : ITaggerProvider
    {
        public ITagger<T> CreateTagger<T>(ITextBuffer buffer) where T : ITag
        {
            Func<ITagger<T>> sc = delegate()
            {
                return new OutliningTagger(buffer) as ITagger<T>;
            };
            // GetOrCreateSingletonProperty keeps one tagger in the buffer's properties, so
            // repeated requests share it and its single Changed subscription.
            return buffer.Properties.GetOrCreateSingletonProperty(sc);
        }
    }
#pragma warning restore 0169
    
    /// <summary>
    /// Tagger that provides the outlining regions of an InnoSetup script
    /// </summary>
    public sealed class OutliningTagger : ITagger<IOutliningRegionTag>
    {
        ITextBuffer mTextBuffer = null;
        ITextSnapshot mTextSnapshot = null;
        List<Region> mAllRegions = null;
        /// <summary>
        /// Searched in this order with ordinal, case-sensitive matching anywhere in a line; the
        /// first match wins. Entries 18 and 19, procedure and function, are the ones ReparseText
        /// picks out with currentTag &gt; 17.
        /// </summary>
        string[] coStartTags = new string[]{
            "[Setup]",
            "[Files]",
            "[Code]",
            "[Types]",
            "[Languages]",
            "[Messages]",
            "[CustomMessages]",
            "[Components]",
            "[Tasks]",
            "[Dirs]",
            "[Icons]",
            "[INI]",
            "[InstallDelete]",
            "[LangOptions]",
            "[Registry]",
            "[Run]",
            "[UninstallDelete]",
            "[UninstallRun]",
            "procedure ",
            "function "
        };
        string startHide = "//region";
        string endHide = "//endregion";
        string ellipsis = "...";
        string regionText = "Region";
        bool mEnabledAutomaticOutlining = false;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="buffer"></param>
        public OutliningTagger(ITextBuffer buffer)
        {
            mTextBuffer = buffer;
            mTextSnapshot = buffer.CurrentSnapshot;
            mAllRegions = new List<Region>();
            // Read only here, so a changed setting applies only to taggers built after the change.
            mEnabledAutomaticOutlining = SettingsManager.Instance.LoadBool(SettingsPath.InnoSetup, SettingsValues.AutomaticOutlining);

            ReparseText();

            //  this extension is activated whenever text changes
            mTextBuffer.Changed += BufferChanged;
        }

        /// <summary>
        /// Gets all outlinings in the current text
        /// </summary>
        /// <param name="spans"></param>
        /// <returns></returns>
        public IEnumerable<ITagSpan<IOutliningRegionTag>> GetTags(NormalizedSnapshotSpanCollection spans)
        {
            if (spans.Count == 0)
            {
                yield break;
            }
            
            //  cache in local variables to avoid race conditions
            List<Region> currentRegions = this.mAllRegions;
            ITextSnapshot currentSnapshot = this.mTextSnapshot;
            // The requested spans are merged into one range and moved onto the snapshot the
            // regions belong to, so their line numbers agree.
            SnapshotSpan entire = new SnapshotSpan(spans[0].Start, spans[spans.Count - 1].End).
                TranslateTo(currentSnapshot, SpanTrackingMode.EdgeExclusive);
            int startLineNumber = entire.Start.GetContainingLine().LineNumber;
            int endLineNumber = entire.End.GetContainingLine().LineNumber;
            
            foreach (Region region in currentRegions)
            {
                // Only regions wholly outside the requested lines are skipped; a region touching
                // either edge line is returned.
                if (region.StartLine > endLineNumber || region.EndLine < startLineNumber)
                {
                    continue;
                }

                ITextSnapshotLine startLine = currentSnapshot.GetLineFromLineNumber(region.StartLine);
                ITextSnapshotLine endLine = currentSnapshot.GetLineFromLineNumber(region.EndLine);

                // The hover text is the region's first line, cut to start at //region when the
                // marker is there; header regions show their whole line.
                regionText = startLine.GetText();
                int idx = regionText.IndexOf(startHide);
                if (idx > -1)
                {
                    regionText = regionText.Substring(idx);
                }

                // Both flags false means the region starts expanded and is not an implementation
                // fold; when collapsed, it shows the ellipsis.
                yield return new TagSpan<IOutliningRegionTag>(
                    new SnapshotSpan(startLine.Start + region.StartOffset, endLine.End),
                    new OutliningRegionTag(false, false, ellipsis, regionText));
            }
        }

        public event System.EventHandler<SnapshotSpanEventArgs> TagsChanged;

        void BufferChanged(object sender, TextContentChangedEventArgs e)
        {
            // Only the event that produced the buffer's current snapshot triggers a reparse, so
            // notifications for older snapshots do no work.
            if (e.After != mTextBuffer.CurrentSnapshot)
            {
                return;
            }

            // Any edit can add or remove a marker or header, within a line too.
            ReparseText();
        }

        /// <summary>
        /// Rebuilds all regions in one pass over the current snapshot's lines, holding open regions
        /// on the PartialParent stack. It then swaps in the new list and snapshot and reports the
        /// changed range.
        /// </summary>
        void ReparseText()
        {
            ITextSnapshot newSnapshot = mTextBuffer.CurrentSnapshot;
            List<Region> newRegions = new List<Region>();

            //keep the current (deepest) partial region, which will have
            // references to any parent partial regions.
            PartialRegion currentRegion = null;

            //Loop through every line, building up our set of lines
            bool foundStartTag = false;
            // foundStartTag turns true at the first //region or header line when automatic
            // outlining is on. After that, each header line closes the innermost open region
            // before opening its own. currentTag holds the index of the latest header match.
            int currentTag = -1;
            
            // With automatic outlining off, the header loop runs zero times and only //region
            // markers count.
            int check = this.mEnabledAutomaticOutlining ? coStartTags.Length : 0;
            foreach (ITextSnapshotLine line in newSnapshot.Lines)
            {
                //get the current line
                string lineText = line.GetText();

                //if we have hit the beginning of a region or procedure
                int startTagPos = lineText.IndexOf(startHide, StringComparison.Ordinal);
                // "//endregion" does not contain "//region", so an end marker never also opens a
                // region.
                int endTagPos = lineText.IndexOf(endHide, StringComparison.Ordinal);
                
                int tempPos = -1;
                bool tagFound = false;

                for (int ii = 0; ii < check; ii++)
                {
                    tempPos = lineText.IndexOf(coStartTags[ii], StringComparison.Ordinal);
                    if (tempPos > -1)
                    {
                        // A header match replaces a //region position on the same line, so the
                        // region starts at the header's column.
                        startTagPos = tempPos;
                        tagFound = true;
                        currentTag = ii;
                        break;
                    }   
                }

                if (startTagPos != -1)
                {
                    if (tagFound && foundStartTag)
                    {
                        if (currentRegion != null)
                        {
                            int lineNumber = line.LineNumber - 1;
                            string str = newSnapshot.GetLineFromLineNumber(lineNumber).GetText();
                            
                            // Before a procedure or function, comment lines and blank lines above
                            // it are skipped, so any leading comment block stays outside the
                            // previous region; the skip stops at that region's first line.
                            if (currentTag > 17)
                            {
                                while (lineNumber > currentRegion.StartLine && (string.IsNullOrEmpty(str) || str.Contains("//") || str.Contains("{") || str.Contains("(*") || str.Contains("*)") || str.Contains("}")))
                                {
                                    lineNumber--;
                                    str = newSnapshot.GetLineFromLineNumber(lineNumber).GetText();
                                }
                            }

                            // Blank lines are skipped upward; the loop ends no lower than the
                            // region's own start line, which holds a marker and so is not empty.
                            while (string.IsNullOrEmpty(str))
                            {
                                lineNumber--;
                                str = newSnapshot.GetLineFromLineNumber(lineNumber).GetText();
                            }

                            //add region
                            if (currentRegion.StartLine < lineNumber)
                            {
                                // The region is kept only if its end lies below its start line,
                                // since a one-line fold would hide nothing. Only the innermost
                                // open region is closed here.
                                newRegions.Add(new Region() { Level = currentRegion.Level, StartLine = currentRegion.StartLine, StartOffset = currentRegion.StartOffset, EndLine = lineNumber });
                                currentRegion = currentRegion.PartialParent;
                            }
                            else
                            {
                                // A region without lines of its own is dropped; the enclosing ones stay open.
                                currentRegion = currentRegion.PartialParent;
                            }
                        }
                    }
                    else
                    {
                        foundStartTag = this.mEnabledAutomaticOutlining;
                    }

                    // Each start line pushes a new open region, at the column of the marker or
                    // header, whose parent is the previous innermost one.
                    currentRegion = new PartialRegion()
                    {
                        Level = 2,
                        StartLine = line.LineNumber,
                        StartOffset = startTagPos,
                        PartialParent = currentRegion
                    };
                    
                }

                // An //endregion closes the innermost open region, of either kind, at this very
                // line, and is ignored when nothing is open. If the same line also opened a
                // region, that new region is popped at once, because its start equals this line.
                if (endTagPos != -1)
                {
                    if (currentRegion != null)
                    {
                        if (currentRegion.StartLine < line.LineNumber)
                        {
                            newRegions.Add(new Region() { Level = currentRegion.Level, StartLine = currentRegion.StartLine, StartOffset = currentRegion.StartOffset, EndLine = line.LineNumber });
                            currentRegion = currentRegion.PartialParent;
                        }
                        else
                        {
                            currentRegion = currentRegion.PartialParent;
                        }
                    }
                }
            }

            // At the end of the text, only the innermost open region is closed, at the last
            // non-blank line; any regions further up the stack produce no Region.
            if (currentRegion != null)
            {
                int lineNumber = newSnapshot.LineCount - 1;
                string str = newSnapshot.GetLineFromLineNumber(lineNumber).GetText();
                while (string.IsNullOrEmpty(str))
                {
                    lineNumber--;
                    str = newSnapshot.GetLineFromLineNumber(lineNumber).GetText();
                }

                //add region
                if (currentRegion.StartLine < lineNumber)
                {
                    newRegions.Add(new Region() { Level = currentRegion.Level, StartLine = currentRegion.StartLine, StartOffset = currentRegion.StartOffset, EndLine = lineNumber });
                    currentRegion = currentRegion.PartialParent;
                }
                else
                {
                    currentRegion = null;
                }
            }

            try
            {
                //determine the changed span, and send a changed event with the new spans
                var oldSpans = new List<Span>(this.mAllRegions.Select(r => AsSnapshotSpan(r, this.mTextSnapshot)
                    .TranslateTo(newSnapshot, SpanTrackingMode.EdgeExclusive)
                    .Span));
                var newSpans = new List<Span>(newRegions.Select(r => AsSnapshotSpan(r, newSnapshot).Span));

                NormalizedSpanCollection oldSpanCollection = new NormalizedSpanCollection(oldSpans);
                NormalizedSpanCollection newSpanCollection = new NormalizedSpanCollection(newSpans);

                //the changed regions are regions that appear in one set or the other, but not both.
                NormalizedSpanCollection removed = NormalizedSpanCollection.Difference(oldSpanCollection, newSpanCollection);

                // int.MaxValue and -1 mean no change, so with both sets empty changeStart exceeds
                // changeEnd and no event is raised. For example, removed spans [10,40) and new
                // spans [5,20) and [50,90) give a reported range from 5 to 90. Every new region
                // lies inside the reported range, changed or not.
                int changeStart = int.MaxValue, changeEnd = -1;
                if (removed.Count > 0)
                {
                    changeStart = removed[0].Start;
                    changeEnd = removed[removed.Count - 1].End;
                }

                if (newSpanCollection.Count > 0)
                {
                    // The new spans come out in the order their regions close; the normalized
                    // collection's first and last give the whole range.
                    changeStart = Math.Min(changeStart, newSpanCollection[0].Start);
                    changeEnd = Math.Max(changeEnd, newSpanCollection[newSpanCollection.Count - 1].End);
                }

                
                // Both are replaced only after the old spans were built from the old snapshot. If
                // anything above throws, the catch leaves the previous regions and snapshot in
                // place.
                this.mTextSnapshot = newSnapshot;
                this.mAllRegions = newRegions;

                if (changeStart <= changeEnd)
                {
                    if (this.TagsChanged != null)
                    {
                        this.TagsChanged(this, new SnapshotSpanEventArgs(
                        new SnapshotSpan(this.mTextSnapshot, Span.FromBounds(changeStart, changeEnd))));
                    }
                }
            }
            catch (Exception e)
            {
                // Errors during the update are written to the trace output and not rethrown into
                // the buffer's Changed event.
                Trace.WriteLine("[VisualInstaller]: OutliningTaggerInnoSetup: " + e.Message);
            }
        }

        /// <summary>
        /// Turns a line-based region into a character span on the given snapshot. If a line number
        /// is out of range there, the error is traced and an empty default span is returned.
        /// </summary>
        static SnapshotSpan AsSnapshotSpan(Region region, ITextSnapshot snapshot)
        {
            try
            {
                ITextSnapshotLine startLine = snapshot.GetLineFromLineNumber(region.StartLine);
                ITextSnapshotLine endLine = snapshot.GetLineFromLineNumber(region.EndLine);
                return new SnapshotSpan(startLine.Start + region.StartOffset, endLine.End);
            }
            catch (Exception e)
            {
                Trace.WriteLine("[VisualInstaller]: AsSnapshotSpanInnoSetup: " + e.Message);
                return new SnapshotSpan();
            }
        }
    }
}
