// Stand-in for Visual Studio's editor: the host commands that open a file in the editor's MEF
// composition (see Mef.cs) and print what the product's parts give there: the outlining
// regions, the words the caret's word highlights, the margin's glyph tags, the colours of a
// build output. Lines and columns are 1-based, as the editor shows them.
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;

namespace VisualStudioStandIn
{
    public static partial class Program
    {
        private static string Where(SnapshotSpan span)
        {
            ITextSnapshotLine start = span.Start.GetContainingLine(), end = span.End.GetContainingLine();
            return string.Format("{0}:{1}-{2}:{3}", start.LineNumber + 1, span.Start - start.Start + 1, end.LineNumber + 1, span.End - end.Start + 1);
        }

        [HostCommand("outline", "file  the outlining regions of a file (start line:col - end line:col, collapsed text, hover text)")]
        public static void Outline(VisualStudioHost host, string[] args)
        {
            TextBufferStandIn buffer = host.OpenBuffer(args[0]);
            var tags = VisualStudioHost.Tags(host.Taggers<IOutliningRegionTag>(buffer), buffer);
            host.Out.WriteLine("outlining regions ({0}): {1}", buffer.ContentType.TypeName, tags.Count);
            foreach (var tag in tags)
                host.Out.WriteLine("  {0,-14} {1} [{2}]", Where(tag.Span), tag.Tag.CollapsedForm, tag.Tag.CollapsedHintForm);
        }

        [HostCommand("highlight", "file line col  the caret moves to line:col; the spans the word under it highlights")]
        public static void Highlight(VisualStudioHost host, string[] args)
        {
            TextBufferStandIn buffer = host.OpenBuffer(args[0]);
            var view = new EditorViewStandIn(buffer);
            var taggers = host.Taggers<ITextMarkerTag>(buffer, view);
            ITextSnapshotLine line = buffer.CurrentSnapshot.GetLineFromLineNumber(Number(args[1]));
            view.CaretStandIn.MoveTo(line.Start + Number(args[2]));
            var tags = VisualStudioHost.Tags(taggers, buffer);
            host.Out.WriteLine("highlighted: {0}", tags.Count == 0 ? "none" : tags.Count.ToString());
            foreach (var tag in tags)
                host.Out.WriteLine("  {0,-14} {1} ({2})", Where(tag.Span), tag.Span.GetText(), tag.Tag.Type);
        }

        [HostCommand("glyphs", "file  the glyph tags of the margin (after 'package', whose language service colours the file)")]
        public static void Glyphs(VisualStudioHost host, string[] args)
        {
            TextBufferStandIn buffer = host.OpenBuffer(args[0]);
            var tags = VisualStudioHost.Tags(host.Taggers<IGlyphTag>(buffer), buffer);
            host.Out.WriteLine("glyph tags ({0}): {1}", buffer.ContentType.TypeName, tags.Count);
            foreach (var tag in tags)
                host.Out.WriteLine("  {0,-14} {1,-10} {2} {3}", Where(tag.Span), tag.Span.GetText(), tag.Tag.GetType().Name,
                    string.Join(" ", tag.Tag.GetType().GetFields().Select(f => f.Name + "=" + f.GetValue(tag.Tag))));
            // the glyph factories draw the tags with WPF, which Mono lacks: named, not created
            foreach (var factory in host.EditorParts.Catalog.Parts.SelectMany(p => p.ExportDefinitions).Where(e => e.ContractName == typeof(IGlyphFactoryProvider).FullName))
                host.Out.WriteLine("  glyph factory for {0}: {1} (builds WPF images: not run here)",
                    string.Join(", ", ClassificationTypeRegistryStandIn.Metadata<System.Type>(factory.Metadata, "TagTypes").Select(t => t.Name)),
                    string.Join(", ", ClassificationTypeRegistryStandIn.Metadata(factory.Metadata, "Name")));
        }

        [HostCommand("output", "file  a build output in the Output window: each line with its classifications")]
        public static void Output(VisualStudioHost host, string[] args)
        {
            TextBufferStandIn buffer = host.OpenBuffer(args[0], "output");
            IClassifier classifier = host.EditorParts.GetExportedValue<IClassifierAggregatorService>().GetClassifier((ITextBuffer)buffer.Com);
            foreach (ITextSnapshotLine line in buffer.CurrentSnapshot.Lines)
            {
                var classes = classifier.GetClassificationSpans(line.Extent).Select(c => c.ClassificationType.Classification).ToList();
                host.Out.WriteLine("  {0,3}: {1,-30} {2}", line.LineNumber + 1, classes.Count == 0 ? "-" : string.Join(",", classes), line.GetText());
            }
        }
    }
}
