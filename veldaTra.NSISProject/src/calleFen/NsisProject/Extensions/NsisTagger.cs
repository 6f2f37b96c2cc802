/*
 * Marks NSIS section headers and labels with glyph tags, working from the classifications already
 * computed for a buffer. The provider is exported for any "code" content type; it gets a
 * classifier for the buffer from the aggregator service and passes it to the tagger. GetTags walks
 * the classification spans of each requested span. A keyword span whose text has "section"
 * followed by a space becomes a tag over that word, and a label span containing a colon becomes a
 * tag over the text before the colon. TagsChanged is never raised here, so tags change only when
 * the editor asks for them again.
 */
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace calleFen.NsisProject.Extensions
{
    internal class NsisTagger : ITagger<NsisTag>
    {
        IClassifier _Classifier;

        public event EventHandler<SnapshotSpanEventArgs> TagsChanged;

        internal NsisTagger(IClassifier classifier)
        {
            this._Classifier = classifier;
        }

        /// <summary>
        /// Each keyword span is handled by the section branch and then left with continue, so a
        /// keyword is never also tested as a label. Classification names are matched as lowercase
        /// substrings.
        /// </summary>
        IEnumerable<ITagSpan<NsisTag>> ITagger<NsisTag>.GetTags(NormalizedSnapshotSpanCollection spans) {
            foreach (SnapshotSpan span in spans) {
                foreach (ClassificationSpan classificationSpan in _Classifier.GetClassificationSpans(span)) {
                    if (classificationSpan.ClassificationType.Classification.ToLower().Contains("keyword")) {
                        // The search is case-insensitive, so "Section" and "SECTION" both match.
                        // The index is relative to the span's own text, which is why it is added
                        // to Span.Start below.
                        int section = classificationSpan.Span.GetText().ToLower().IndexOf("section");
                        if (section == -1)
                            continue;

                        bool isSection = false;
                        try {
                            // "section" is 7 characters, so this reads the character right after
                            // it in the text (the keyword's span ends at the word). "Section Foo"
                            // qualifies, but "SectionEnd" does not ('E'). At the end of the text
                            // this throws and the span is skipped.
                            if ((classificationSpan.Span.Start + section + 7).GetChar() == ' ')
                                isSection = true;
                        } catch (Exception) { }

                        if (!isSection)
                            continue;

                        // The tag covers only the seven characters of the word itself, not the
                        // section name after it.
                        yield return new TagSpan<NsisTag>(
                            new SnapshotSpan(classificationSpan.Span.Start + section, "section".Length),
                            new NsisTag(13)
                        );
                        continue;
                    }

                    if (!classificationSpan.ClassificationType.Classification.ToLower().Contains("label"))
                        continue;

                    // A label span "Done:" starting at position 40 gives a tag over 40 to 44, the
                    // four characters before the colon. A colon at index 0 gives an empty span.
                    int colon = classificationSpan.Span.GetText().IndexOf(":");
                    if (colon == -1)
                        continue;

                    yield return new TagSpan<NsisTag>(
                        new SnapshotSpan(classificationSpan.Span.Start, colon),
                        new NsisTag(10)
                    );
                }
            }
        }
    }

    /// <summary>
    /// A glyph tag whose only data is the image index chosen by the tagger.
    /// </summary>
    internal class NsisTag : IGlyphTag
    {
        public int ImageIndex;

        public NsisTag(int imageIndex)
        {
            this.ImageIndex = imageIndex;
        }
    }

    [Export(typeof(ITaggerProvider))]
    [ContentType("code")]
    [TagType(typeof(NsisTag))]
    internal class NsisTaggerProvider : ITaggerProvider
    {
        [Import]
        internal IClassifierAggregatorService AggregatorService = null;

        public ITagger<T> CreateTagger<T>(ITextBuffer buffer) where T : ITag
        {
            if (buffer == null)
                throw new ArgumentNullException("buffer");

            // Each call builds a new classifier lookup and a new tagger, and nothing is cached per
            // buffer.
            return new NsisTagger(AggregatorService.GetClassifier(buffer)) as ITagger<T>;
        }
    }
}
