/*
 * Puts a glyph tag on the opening bracket of section headers. For each requested span, it asks the
 * classifier for classification spans and keeps those whose classification name contains "section"
 * in any case. It finds the first "[" in each kept span and tags that single character with image
 * index 13.
 */
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using System.Collections.Generic;

namespace calleFen.InnoSetupProject.Extensions
{
    class InnoSetupTagger : ITagger<InnoSetupTag>
    {
        IClassifier _Classifier;
        
        internal InnoSetupTagger(IClassifier classifier)
        {
            _Classifier = classifier;
        }

        IEnumerable<ITagSpan<InnoSetupTag>> ITagger<InnoSetupTag>.GetTags(NormalizedSnapshotSpanCollection spans)
        {
            foreach (SnapshotSpan span in spans)
            {
                foreach (ClassificationSpan cspan in _Classifier.GetClassificationSpans(span))
                {
                    if (cspan.ClassificationType.Classification.ToLower().Contains("section"))
                    {
                        // index counts from the start of the classification span, so it is added
                        // to cspan.Span.Start to reach the snapshot position. A span with no "["
                        // yields no tag.
                        int index = cspan.Span.GetText().ToLower().IndexOf("[");
                        if (index != -1)
                        {
                            yield return new TagSpan<InnoSetupTag>(new SnapshotSpan(cspan.Span.Start + index, 1), new InnoSetupTag(13));
                        }
                    }
                }
            }
        }

        public event System.EventHandler<SnapshotSpanEventArgs> TagsChanged;
    }

    class InnoSetupTag : IGlyphTag
    {
        public InnoSetupTag(int imageIndex)
        {
            ImageIndex = imageIndex;
        }

        public int ImageIndex;
    }
}
