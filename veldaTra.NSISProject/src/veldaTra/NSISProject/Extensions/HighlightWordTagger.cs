using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Operations;
using Microsoft.VisualStudio.Text.Editor;
using VisualInstaller.Settings;

namespace veldaTra.NSISProject.Extensions
{
    /// <summary>
    /// Exported under the same name that HighlightWordTag passes to its base; if the two strings
    /// differ, the tags get no colour.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))] /* identifies it as an editor format definition class */
    [Name("NsisMarkerFormatDefinition/NsisHighlightWordFormatDefinition")] /* gives the class a type name */
    [UserVisible(true)] /* makes it visible to the user */
    public class NsisHighlightWordFormatDefinition : MarkerFormatDefinition
    {
        public NsisHighlightWordFormatDefinition()
        {
            this.BackgroundColor = System.Windows.Media.Colors.LightBlue;
            this.ForegroundColor = System.Windows.Media.Colors.LightBlue;
            this.DisplayName = "Highlight Word";
            // Z-order decides which marker is drawn on top where this marker overlaps other text
            // markers.
            this.ZOrder = 5;
        }
    }

    public class HighlightWordTag : TextMarkerTag
    {
        /// <summary>
        /// This string must match the Name attribute on NsisHighlightWordFormatDefinition.
        /// </summary>
        public HighlightWordTag()
            : base("NsisMarkerFormatDefinition/NsisHighlightWordFormatDefinition")
        {
        }
    }

    /// <summary>
    /// Tags every whole-word, case-sensitive occurrence of the word at the caret. mAllWordSpans and
    /// mCurrentWord are always replaced together under mUpdateLock, and results for any request
    /// other than mRequestedPoint are discarded.
    /// </summary>
    public class HighlightWordTagger : ITagger<HighlightWordTag>
    {
        private ITextView mTextView { get; set; }
        private ITextBuffer mSourceBuffer { get; set; }
        private ITextSearchService mTextSearchService { get; set; }
        private ITextStructureNavigator mTextStructureNavigator { get; set; }
        private NormalizedSnapshotSpanCollection mAllWordSpans { get; set; }
        private SnapshotSpan? mCurrentWord { get; set; }
        private SnapshotPoint mRequestedPoint { get; set; }

        private object mUpdateLock = new object();

        public HighlightWordTagger(ITextView view, ITextBuffer sourceBuffer, ITextSearchService textSearchService, ITextStructureNavigator textStructureNavigator)
        {
            mTextView = view;
            mSourceBuffer = sourceBuffer;
            mTextSearchService = textSearchService;
            mTextStructureNavigator = textStructureNavigator;
            mAllWordSpans = new NormalizedSnapshotSpanCollection();
            mCurrentWord = null;

            mTextView.Caret.PositionChanged += CaretPositionChanged;
            mTextView.LayoutChanged += ViewLayoutChanged;
        }

        public IEnumerable<ITagSpan<HighlightWordTag>> GetTags(NormalizedSnapshotSpanCollection spans)
        {
            if (mCurrentWord == null)
            {
                yield break;
            }

            //Hold on to a "snapshot" of the word spans and current word, so that we maintain the same
            //collection throughout
            SnapshotSpan currentWord = mCurrentWord.Value;
            NormalizedSnapshotSpanCollection wordSpans = mAllWordSpans;

            // Checking for an empty collection here also keeps the wordSpans[0] access below in
            // range.
            if (spans.Count == 0 || mAllWordSpans.Count == 0)
            {
                yield break;
            }

            //If the requested snapshot differs from the one the words were found on, translate the spans to it
            if (spans[0].Snapshot != wordSpans[0].Snapshot)
            {
                // EdgeExclusive keeps text typed right against a word out of its span, so the
                // highlight does not grow with it.
                wordSpans = new NormalizedSnapshotSpanCollection(wordSpans.Select(span => span.TranslateTo(spans[0].Snapshot, SpanTrackingMode.EdgeExclusive)));
                currentWord = currentWord.TranslateTo(spans[0].Snapshot, SpanTrackingMode.EdgeExclusive);
            }

            // The caret's word first, when the ranges hold it (it comes again among the matches
            // below); then every occurrence in the ranges, whether or not they hold the caret's word.
            if (spans.OverlapsWith(new NormalizedSnapshotSpanCollection(currentWord)))
            {
                yield return new TagSpan<HighlightWordTag>(currentWord, new HighlightWordTag());
            }

            foreach (SnapshotSpan span in NormalizedSnapshotSpanCollection.Overlap(spans, wordSpans))
            {
                yield return new TagSpan<HighlightWordTag>(span, new HighlightWordTag());
            }
        }

        public event EventHandler<SnapshotSpanEventArgs> TagsChanged;

        private void ViewLayoutChanged(object sender, TextViewLayoutChangedEventArgs e)
        {
            // Scrolling and other layout passes without a text change are ignored; caret moves
            // arrive through CaretPositionChanged.
            if (e.NewSnapshot != e.OldSnapshot) /* re-highlight when the snapshot has changed */
            {
                UpdateAtCaretPosition(mTextView.Caret.Position);
            }
        }

        private void CaretPositionChanged(object sender, CaretPositionChangedEventArgs e)
        {
            UpdateAtCaretPosition(e.NewPosition);
        }

        private void UpdateAtCaretPosition(CaretPosition caretPosition)
        {
            // Maps the caret from the view's buffer into the source buffer; there is no point when
            // the caret sits in text outside that buffer.
            SnapshotPoint? point = caretPosition.Point.GetPoint(mSourceBuffer, caretPosition.Affinity);

            if (!point.HasValue)
            {
                return;
            }

            // If the new caret position is still within the current word (and on the same snapshot), we don't need to check it
            if (mCurrentWord.HasValue
                && mCurrentWord.Value.Snapshot == mTextView.TextSnapshot
                && point.Value >= mCurrentWord.Value.Start
                && point.Value <= mCurrentWord.Value.End)
            {
                return;
            }

            // Recorded before searching so that a newer request can supersede this one.
            mRequestedPoint = point.Value;
            UpdateWordAdornments();
        }

        private void UpdateWordAdornments()
        {
            SnapshotPoint currentRequest = mRequestedPoint;
            List<SnapshotSpan> wordSpans = new List<SnapshotSpan>();
            //Find all words in the buffer like the one the caret is on
            TextExtent word = mTextStructureNavigator.GetExtentOfWord(currentRequest);
            bool foundWord = true;

            //If we've selected something not worth highlighting, we might have missed a "word" by a little bit
            if (!WordExtentIsValid(currentRequest, word))
            {
                //Before we retry, make sure it is worthwhile 
                if (word.Span.Start != currentRequest || currentRequest == currentRequest.GetContainingLine().Start || Char.IsWhiteSpace((currentRequest - 1).GetChar()))
                {
                    foundWord = false;
                }
                else
                {
                    // Try again, one character previous.  
                    //If the caret is at the end of a word, pick up the word.
                    word = mTextStructureNavigator.GetExtentOfWord(currentRequest - 1);

                    //If the word still isn't valid, we're done 
                    if (!WordExtentIsValid(currentRequest, word))
                    {
                        foundWord = false;
                    }
                }
            }

            if (!foundWord)
            {
                //We couldn't find a word, so clear out the current state
                SynchronousUpdate(currentRequest, new NormalizedSnapshotSpanCollection(), null);
                return;
            }

            SnapshotSpan currentWord = word.Span;
            //If this is the same word we currently have, we're done (e.g. caret moved within a word).
            if (mCurrentWord.HasValue && currentWord == mCurrentWord)
            {
                return;
            }

            //Find the new spans
            FindData findData = new FindData(currentWord.GetText(), currentWord.Snapshot);
            // "Var" therefore matches neither "var" nor "Variable".
            findData.FindOptions = FindOptions.WholeWord | FindOptions.MatchCase;

            wordSpans.AddRange(mTextSearchService.FindAll(findData));

            //If another change hasn't happened, do a real update
            if (currentRequest == mRequestedPoint)
            {
                SynchronousUpdate(currentRequest, new NormalizedSnapshotSpanCollection(wordSpans), currentWord);
            }
        }

        /// <summary>
        /// A word counts only if it is significant (not whitespace) and holds at least one letter,
        /// so "123" or "==" are never highlighted.
        /// </summary>
        static bool WordExtentIsValid(SnapshotPoint currentRequest, TextExtent word)
        {
            return word.IsSignificant
                && currentRequest.Snapshot.GetText(word.Span).Any(c => Char.IsLetter(c));
        }

        void SynchronousUpdate(SnapshotPoint currentRequest, NormalizedSnapshotSpanCollection newSpans, SnapshotSpan? newCurrentWord)
        {
            lock (mUpdateLock)
            {
                // Checked again under the lock so that an older request cannot overwrite a newer
                // one.
                if (currentRequest != mRequestedPoint)
                {
                    return;
                }
                mAllWordSpans = newSpans;
                mCurrentWord = newCurrentWord;

                var tempEvent = TagsChanged;
                if (tempEvent != null)
                {
                    // Old and new occurrences can be anywhere, so the whole current snapshot is
                    // reported as changed.
                    tempEvent(this, new SnapshotSpanEventArgs(new SnapshotSpan(mSourceBuffer.CurrentSnapshot, 0, mSourceBuffer.CurrentSnapshot.Length)));
                }
            }
        }
    }

    [Export(typeof(IViewTaggerProvider))]
    [ContentType("NSIS Language")]
    [TagType(typeof(TextMarkerTag))]
    public class HighlightWordTaggerProvider : IViewTaggerProvider
    {
        [Import]
        internal ITextSearchService TextSearchService { get; set; }

        [Import]
        internal ITextStructureNavigatorSelectorService TextStructureNavigatorSelector { get; set; }

        #region IViewTaggerProvider Members

        /// <summary>
        /// Returns null for buffers other than the view's top buffer and when the setting is off.
        /// The setting is read only when a tagger is created.
        /// </summary>
        public ITagger<T> CreateTagger<T>(ITextView textView, ITextBuffer buffer) where T : ITag
        {
            //provide highlighting only on the source buffer
            if (textView.TextBuffer != buffer)
                return null;

            // Get the current setting for word highlighting.
            bool highlightWord = SettingsManager.Instance.LoadBool(SettingsPath.Nsis, SettingsValues.HighlightWordUnderCursor);

            if (highlightWord)
            {
                ITextStructureNavigator textStructureNavigator = TextStructureNavigatorSelector.GetTextStructureNavigator(buffer);

                // The cast yields null if T is not compatible with HighlightWordTag.
                return new HighlightWordTagger(textView, buffer, TextSearchService, textStructureNavigator) as ITagger<T>;
            }

            return null;
        }
        #endregion
    }
}
