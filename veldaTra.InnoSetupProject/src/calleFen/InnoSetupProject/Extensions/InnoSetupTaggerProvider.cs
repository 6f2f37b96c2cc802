/*
 * Supplies the section glyph tagger to the editor through MEF for buffers of the "code" content
 * type. Each tagger is built over the classifier that the imported aggregator service returns for
 * the buffer.
 */
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using System;
using System.ComponentModel.Composition;

namespace calleFen.InnoSetupProject.Extensions
{
#pragma warning disable 0169
    [Export(typeof(ITaggerProvider))]
    [ContentType("code")]
    [TagType(typeof(InnoSetupTag))]
    internal class InnoSetupTaggerProvider : ITaggerProvider
    {
        [Import]
        internal IClassifierAggregatorService AggregatorService = null;

        public ITagger<T> CreateTagger<T>(ITextBuffer buffer) where T : ITag
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            // The as-cast yields null when the requested tag type T cannot take an InnoSetupTag
            // tagger.
            return new InnoSetupTagger(AggregatorService.GetClassifier(buffer)) as ITagger<T>;
        }
    }
#pragma warning restore 0169
}
