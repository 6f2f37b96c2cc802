// Stand-in for Visual Studio's editor as its MEF parts see it: the composition of the product's
// MEF components (System.ComponentModel.Composition, as the editor composes them) with the
// editor's own services that the parts import (text search, word navigation, classification
// types, the classifier aggregator with the language services' colouring), a text buffer and
// snapshot over a document's text, a view with its caret, and the content types. It holds no
// logic of the project.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.VisualStudio.Package;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Operations;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;

namespace VisualStudioStandIn
{
    /// <summary>A content type: the editor's own (text, code, output) and one per language service, based on code.</summary>
    public class ContentTypeStandIn : IContentType
    {
        private readonly IContentType[] mBaseTypes;

        public ContentTypeStandIn(string name, params IContentType[] baseTypes)
        {
            TypeName = name;
            mBaseTypes = baseTypes;
        }

        public string TypeName { get; private set; }
        public string DisplayName { get { return TypeName; } }
        public IEnumerable<IContentType> BaseTypes { get { return mBaseTypes; } }

        public bool IsOfType(string type)
        {
            return string.Equals(type, TypeName, StringComparison.OrdinalIgnoreCase) || mBaseTypes.Any(b => b.IsOfType(type));
        }
    }

    /// <summary>A text buffer over a document's text, as the document was when the buffer was made (edits: LightBulb.cs).</summary>
    public partial class TextBufferStandIn : StandInObject
    {
        public readonly DocumentStandIn Document;
        public TextSnapshotStandIn Snapshot { get; private set; }

        public TextBufferStandIn(DocumentStandIn document, IContentType contentType) : base(typeof(ITextBuffer))
        {
            Document = document;
            ContentType = contentType;
            Properties = new PropertyCollection();
            Snapshot = new TextSnapshotStandIn(this, document.Text.ToString());
        }

        public IContentType ContentType { get; private set; }
        public PropertyCollection Properties { get; private set; }
        public ITextSnapshot CurrentSnapshot { get { return (ITextSnapshot)Snapshot.Com; } }

        /// <summary>No change is raised on an edit: each command asks the parts over a buffer of its own.</summary>
        public event EventHandler<TextContentChangedEventArgs> Changed { add { } remove { } }
    }

    /// <summary>A snapshot: the text and its lines (a line break is \r\n, \n or \r).</summary>
    public partial class TextSnapshotStandIn : StandInObject
    {
        private readonly TextBufferStandIn mBuffer;
        private readonly string mText;
        private readonly List<SnapshotLineStandIn> mLines = new List<SnapshotLineStandIn>();

        public TextSnapshotStandIn(TextBufferStandIn buffer, string text) : base(typeof(ITextSnapshot))
        {
            mBuffer = buffer;
            mText = text;
            foreach (Match line in Regex.Matches(text, @"[^\r\n]*(\r\n|\n|\r|$)"))
            {
                int breakLength = line.Groups[1].Length;
                mLines.Add(new SnapshotLineStandIn(this, mLines.Count, line.Index, line.Length - breakLength, breakLength));
                if (breakLength == 0)
                    break;
            }
        }

        public ITextBuffer TextBuffer { get { return (ITextBuffer)mBuffer.Com; } }
        public IContentType ContentType { get { return mBuffer.ContentType; } }
        public int Length { get { return mText.Length; } }
        public int LineCount { get { return mLines.Count; } }
        public IEnumerable<ITextSnapshotLine> Lines { get { return mLines.Select(l => (ITextSnapshotLine)l.Com); } }
        public char this[int position] { get { return mText[position]; } }

        public string GetText() { return mText; }
        public string GetText(Span span) { return mText.Substring(span.Start, span.Length); }
        public string GetText(int startIndex, int length) { return mText.Substring(startIndex, length); }

        public SnapshotLineStandIn GetLineFromLineNumber(int lineNumber) { return mLines[lineNumber]; }
        public SnapshotLineStandIn GetLineFromPosition(int position) { return mLines[GetLineNumberFromPosition(position)]; }

        public int GetLineNumberFromPosition(int position)
        {
            if (position < 0 || position > mText.Length)
                throw new ArgumentOutOfRangeException("position");
            return mLines.FindLastIndex(l => l.StartPosition <= position);
        }
    }

    public partial class SnapshotLineStandIn : StandInObject
    {
        private readonly TextSnapshotStandIn mSnapshot;
        public readonly int StartPosition;

        public SnapshotLineStandIn(TextSnapshotStandIn snapshot, int lineNumber, int start, int length, int lineBreakLength) : base(typeof(ITextSnapshotLine))
        {
            mSnapshot = snapshot;
            LineNumber = lineNumber;
            StartPosition = start;
            Length = length;
            LineBreakLength = lineBreakLength;
        }

        public ITextSnapshot Snapshot { get { return (ITextSnapshot)mSnapshot.Com; } }
        public int LineNumber { get; private set; }
        public int Length { get; private set; }
        public int LineBreakLength { get; private set; }
        public int LengthIncludingLineBreak { get { return Length + LineBreakLength; } }
        public SnapshotPoint Start { get { return new SnapshotPoint(Snapshot, StartPosition); } }
        public SnapshotPoint End { get { return Start + Length; } }
        public SnapshotPoint EndIncludingLineBreak { get { return Start + LengthIncludingLineBreak; } }
        public SnapshotSpan Extent { get { return new SnapshotSpan(Start, Length); } }
        public SnapshotSpan ExtentIncludingLineBreak { get { return new SnapshotSpan(Start, LengthIncludingLineBreak); } }
        public string GetText() { return mSnapshot.GetText(StartPosition, Length); }
        public string GetTextIncludingLineBreak() { return mSnapshot.GetText(StartPosition, LengthIncludingLineBreak); }
    }

    /// <summary>A view of a buffer with its caret; the stand-in draws nothing, so its layout never changes.</summary>
    public partial class EditorViewStandIn : StandInObject
    {
        public readonly TextBufferStandIn Buffer;
        public readonly CaretStandIn CaretStandIn;

        public EditorViewStandIn(TextBufferStandIn buffer) : base(typeof(ITextView))
        {
            Buffer = buffer;
            CaretStandIn = new CaretStandIn(this);
        }

        public ITextBuffer TextBuffer { get { return (ITextBuffer)Buffer.Com; } }
        public ITextSnapshot TextSnapshot { get { return Buffer.CurrentSnapshot; } }
        public ITextCaret Caret { get { return (ITextCaret)CaretStandIn.Com; } }
        public event EventHandler<TextViewLayoutChangedEventArgs> LayoutChanged { add { } remove { } }
    }

    /// <summary>The caret: the user moving it raises PositionChanged, as the editor does.</summary>
    public partial class CaretStandIn : StandInObject
    {
        private readonly EditorViewStandIn mView;

        public CaretStandIn(EditorViewStandIn view) : base(typeof(ITextCaret))
        {
            mView = view;
            Position = At(new SnapshotPoint(view.TextSnapshot, 0));
        }

        public CaretPosition Position { get; private set; }
        public event EventHandler<CaretPositionChangedEventArgs> PositionChanged;

        public void MoveTo(SnapshotPoint point)
        {
            CaretPosition old = Position;
            Position = At(point);
            if (PositionChanged != null)
                PositionChanged(mView.Com, new CaretPositionChangedEventArgs((ITextView)mView.Com, old, Position));
        }

        private static CaretPosition At(SnapshotPoint point)
        {
            return new CaretPosition(new VirtualSnapshotPoint(point), (IMappingPoint)new MappingPointStandIn(point).Com, PositionAffinity.Successor);
        }
    }

    /// <summary>A point of the view's buffer (there are no projection buffers here).</summary>
    public partial class MappingPointStandIn : StandInObject
    {
        private readonly SnapshotPoint mPoint;

        public MappingPointStandIn(SnapshotPoint point) : base(typeof(IMappingPoint)) { mPoint = point; }

        public SnapshotPoint? GetPoint(ITextBuffer targetBuffer, PositionAffinity affinity)
        {
            return mPoint.Snapshot.TextBuffer == targetBuffer ? mPoint : (SnapshotPoint?)null;
        }
    }

    /// <summary>The editor's find: every match of a string in a snapshot (whole word, match case, regular expression).</summary>
    [Export(typeof(ITextSearchService))]
    public class TextSearchStandIn : ITextSearchService
    {
        public System.Collections.ObjectModel.Collection<SnapshotSpan> FindAll(FindData findData)
        {
            string pattern = (findData.FindOptions & FindOptions.UseRegularExpressions) != 0 ? findData.SearchString : Regex.Escape(findData.SearchString);
            if ((findData.FindOptions & FindOptions.WholeWord) != 0)
                pattern = @"(?<![\w])" + pattern + @"(?![\w])";
            var options = (findData.FindOptions & FindOptions.MatchCase) != 0 ? RegexOptions.None : RegexOptions.IgnoreCase;
            ITextSnapshot snapshot = findData.TextSnapshotToSearch;
            return new System.Collections.ObjectModel.Collection<SnapshotSpan>(Regex.Matches(snapshot.GetText(), pattern, options).Cast<Match>()
                .Select(m => new SnapshotSpan(snapshot, m.Index, m.Length)).ToList());
        }

        public SnapshotSpan? FindNext(int startIndex, bool wraparound, FindData findData)
        {
            throw new NotImplementedException("ITextSearchService.FindNext (stand-in)");
        }
    }

    /// <summary>The editor's word navigation: words are letters, digits and _; white space is not significant; any other character is a word of its own.</summary>
    [Export(typeof(ITextStructureNavigatorSelectorService))]
    public class NavigatorSelectorStandIn : ITextStructureNavigatorSelectorService
    {
        public ITextStructureNavigator GetTextStructureNavigator(ITextBuffer textBuffer)
        {
            return (ITextStructureNavigator)new WordNavigatorStandIn().Com;
        }

        public ITextStructureNavigator CreateTextStructureNavigator(ITextBuffer textBuffer, IContentType contentType)
        {
            throw new NotImplementedException("ITextStructureNavigatorSelectorService.CreateTextStructureNavigator (stand-in)");
        }
    }

    public partial class WordNavigatorStandIn : StandInObject
    {
        public WordNavigatorStandIn() : base(typeof(ITextStructureNavigator)) { }

        public TextExtent GetExtentOfWord(SnapshotPoint currentPosition)
        {
            ITextSnapshotLine line = currentPosition.GetContainingLine();
            if (currentPosition == line.End)
                return new TextExtent(new SnapshotSpan(line.End, line.EndIncludingLineBreak), false);
            string text = line.GetText();
            int at = currentPosition - line.Start;
            Func<char, int> kind = c => char.IsLetterOrDigit(c) || c == '_' ? 0 : char.IsWhiteSpace(c) ? 1 : 2;
            int start = at, end = at + 1;
            if (kind(text[at]) != 2)
            {
                while (start > 0 && kind(text[start - 1]) == kind(text[at])) start--;
                while (end < text.Length && kind(text[end]) == kind(text[at])) end++;
            }
            return new TextExtent(new SnapshotSpan(line.Start + start, end - start), kind(text[at]) != 1);
        }
    }

    public class ClassificationTypeStandIn : IClassificationType
    {
        private readonly IClassificationType[] mBaseTypes;

        public ClassificationTypeStandIn(string name, IEnumerable<IClassificationType> baseTypes)
        {
            Classification = name;
            mBaseTypes = baseTypes.ToArray();
        }

        public string Classification { get; private set; }
        public IEnumerable<IClassificationType> BaseTypes { get { return mBaseTypes; } }

        public bool IsOfType(string type)
        {
            return string.Equals(type, Classification, StringComparison.OrdinalIgnoreCase) || mBaseTypes.Any(b => b.IsOfType(type));
        }
    }

    /// <summary>The classification types: those the parts define ([Export] ClassificationTypeDefinition) and those the editor creates.</summary>
    public partial class ClassificationTypeRegistryStandIn : StandInObject
    {
        private Dictionary<string, IClassificationType> mTypes;

        public ClassificationTypeRegistryStandIn() : base(typeof(IClassificationTypeRegistryService)) { }

        [ImportMany]
        public IEnumerable<Lazy<ClassificationTypeDefinition, IDictionary<string, object>>> Definitions { get; set; }

        [Export(typeof(IClassificationTypeRegistryService))]
        public IClassificationTypeRegistryService Service { get { return (IClassificationTypeRegistryService)Com; } }

        public IClassificationType GetClassificationType(string type)
        {
            if (mTypes == null)
            {
                mTypes = new Dictionary<string, IClassificationType>(StringComparer.OrdinalIgnoreCase);
                foreach (var definition in Definitions)
                    CreateClassificationType((string)definition.Metadata["Name"], Metadata(definition.Metadata, "BaseDefinition").Select(b => GetClassificationType(b)).Where(b => b != null));
            }
            IClassificationType found;
            return mTypes.TryGetValue(type, out found) ? found : null;
        }

        public IClassificationType CreateClassificationType(string type, IEnumerable<IClassificationType> baseTypes)
        {
            return mTypes[type] = new ClassificationTypeStandIn(type, baseTypes);
        }

        /// <summary>A metadata value of a part's export given as one or more strings or types.</summary>
        public static IEnumerable<T> Metadata<T>(IDictionary<string, object> metadata, string name)
        {
            object value;
            if (!metadata.TryGetValue(name, out value) || value == null)
                return new T[0];
            return value is T ? new[] { (T)value } : ((System.Collections.IEnumerable)value).Cast<T>();
        }

        public static IEnumerable<string> Metadata(IDictionary<string, object> metadata, string name)
        {
            return Metadata<string>(metadata, name);
        }
    }

    /// <summary>The classifier of a buffer: every classifier provider exported for its content type.</summary>
    [Export(typeof(IClassifierAggregatorService))]
    public class ClassifierAggregatorStandIn : IClassifierAggregatorService
    {
        [ImportMany]
        public IEnumerable<Lazy<IClassifierProvider, IDictionary<string, object>>> Providers { get; set; }

        public IClassifier GetClassifier(ITextBuffer textBuffer)
        {
            return new AggregateClassifierStandIn(Providers.Where(p => ClassificationTypeRegistryStandIn.Metadata(p.Metadata, "ContentTypes").Any(textBuffer.ContentType.IsOfType))
                .Select(p => p.Value.GetClassifier(textBuffer)).Where(c => c != null).ToList());
        }
    }

    public class AggregateClassifierStandIn : IClassifier
    {
        public readonly List<IClassifier> Classifiers;

        public AggregateClassifierStandIn(List<IClassifier> classifiers) { Classifiers = classifiers; }

        public event EventHandler<ClassificationChangedEventArgs> ClassificationChanged { add { } remove { } }

        /// <summary>The classifiers' spans in order; one classification of one span is given once.</summary>
        public IList<ClassificationSpan> GetClassificationSpans(SnapshotSpan span)
        {
            return Classifiers.SelectMany(c => c.GetClassificationSpans(span)).GroupBy(c => Tuple.Create(c.Span, c.ClassificationType.Classification))
                .Select(g => g.First()).OrderBy(c => c.Span.Start.Position).ToList();
        }
    }

    /// <summary>
    /// The colouring of a language service (its colorizer, over the document's IVsTextLines) as
    /// classifications of the editor, named after the service's colorable items
    /// ("NSIS Language - Keyword", ...), for a document whose language service is loaded.
    /// </summary>
    [Export(typeof(IClassifierProvider))]
    [ContentType("code")]
    public class LanguageServiceClassifierProvider : IClassifierProvider
    {
        [Import]
        public IClassificationTypeRegistryService Registry { get; set; }

        [Import]
        public VisualStudioHost Host { get; set; }

        public IClassifier GetClassifier(ITextBuffer textBuffer)
        {
            DocumentStandIn document = StandInObject.From<TextBufferStandIn>(textBuffer).Document;
            LanguageService service;
            try { service = Host.LanguageServiceFor(document.FullName); }
            catch (InvalidOperationException) { return null; }
            return new LanguageServiceClassifier(service.GetColorizer((IVsTextLines)new TextLinesStandIn(document).Com), service, Registry);
        }
    }

    public class LanguageServiceClassifier : IClassifier
    {
        private readonly Colorizer mColorizer;
        private readonly LanguageService mService;
        private readonly IClassificationTypeRegistryService mRegistry;

        public LanguageServiceClassifier(Colorizer colorizer, LanguageService service, IClassificationTypeRegistryService registry)
        {
            mColorizer = colorizer;
            mService = service;
            mRegistry = registry;
        }

        public event EventHandler<ClassificationChangedEventArgs> ClassificationChanged { add { } remove { } }

        /// <summary>Each line is coloured from the top (the colorizer's state runs on); a run of one colour is one span.</summary>
        public IList<ClassificationSpan> GetClassificationSpans(SnapshotSpan span)
        {
            var spans = new List<ClassificationSpan>();
            int state;
            mColorizer.GetStartState(out state);
            foreach (ITextSnapshotLine line in span.Snapshot.Lines.TakeWhile(l => l.Start <= span.End))
            {
                string text = line.GetText();
                var attributes = new uint[text.Length + 1];
                IntPtr chars = Marshal.StringToHGlobalUni(text);
                state = mColorizer.ColorizeLine(line.LineNumber, text.Length, chars, state, attributes);
                Marshal.FreeHGlobal(chars);
                for (int start = 0, end; start < text.Length; start = end)
                {
                    int color = (int)(attributes[start] & 0xffff);
                    for (end = start + 1; end < text.Length && (attributes[end] & 0xffff) == color; end++) { }
                    var run = new SnapshotSpan(line.Start + start, end - start);
                    if (color != 0 && run.IntersectsWith(span))
                        spans.Add(new ClassificationSpan(run, ClassificationOf(color)));
                }
            }
            return spans;
        }

        private IClassificationType ClassificationOf(int color)
        {
            IVsColorableItem item;
            string name;
            mService.GetColorableItem(color, out item);
            item.GetDisplayName(out name);
            return mRegistry.GetClassificationType(name) ?? mRegistry.CreateClassificationType(name, new IClassificationType[0]);
        }
    }

    public partial class VisualStudioHost
    {
        /// <summary>The MEF components of the product (the packages' assemblies).</summary>
        public static readonly string[] MefComponents = { "veldaTra.NSISProject", "veldaTra.InnoSetupProject" };

        private CompositionContainer mEditorParts;
        private Dictionary<string, ContentTypeStandIn> mContentTypes;
        public readonly List<Type> PartsNotComposed = new List<Type>();

        /// <summary>
        /// The editor's WPF side, which Mono lacks: format definitions (colours) and glyph
        /// factories. Their types are left out unread: a type that fails to load leaves its
        /// assembly's types unreadable (Assembly.GetTypes throws) for the rest of the process.
        /// </summary>
        private static readonly Type[] WpfBound = { typeof(EditorFormatDefinition), typeof(IGlyphFactory) };

        /// <summary>
        /// The editor's composition: the product's MEF components with the editor's services;
        /// the parts built on WPF are left out and listed.
        /// </summary>
        public CompositionContainer EditorParts
        {
            get
            {
                if (mEditorParts == null)
                {
                    var catalog = new AggregateCatalog(new TypeCatalog(typeof(TextSearchStandIn), typeof(NavigatorSelectorStandIn), typeof(ClassificationTypeRegistryStandIn),
                        typeof(ClassifierAggregatorStandIn), typeof(LanguageServiceClassifierProvider)));
                    foreach (Assembly assembly in ComponentAssemblies())
                        foreach (Type type in LoadableTypes(assembly))
                        {
                            if (WpfBound.Any(t => BuiltOn(type, t)))
                                PartsNotComposed.Add(type);
                            else
                                catalog.Catalogs.Add(new TypeCatalog(type));
                        }
                    mEditorParts = new CompositionContainer(catalog);
                    mEditorParts.ComposeExportedValue(this);
                }
                return mEditorParts;
            }
        }

        /// <summary>Whether a type derives from or implements another, read without loading either (IsAssignableFrom would).</summary>
        private static bool BuiltOn(Type type, Type baseType)
        {
            for (Type t = type; t != null; t = t.BaseType)
                if (t == baseType || t.GetInterfaces().Contains(baseType))
                    return true;
            return false;
        }

        private static IEnumerable<Assembly> ComponentAssemblies()
        {
            return MefComponents.Select(name => Path.Combine(BinFolder, name + ".dll")).Where(File.Exists).Select(Assembly.LoadFrom);
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        /// <summary>
        /// The content type of a file: the language its extension is registered to by a package
        /// (ProvideLanguageExtension, ProvideLanguageService), based on "code"; else "text".
        /// </summary>
        public IContentType ContentType(string nameOrFile)
        {
            if (mContentTypes == null)
            {
                var text = new ContentTypeStandIn("text");
                var code = new ContentTypeStandIn("code", text);
                mContentTypes = new Dictionary<string, ContentTypeStandIn>(StringComparer.OrdinalIgnoreCase) { { "text", text }, { "code", code }, { "output", new ContentTypeStandIn("output", text) } };
                foreach (Type package in ComponentAssemblies().SelectMany(LoadableTypes))
                {
                    var languages = package.GetCustomAttributes(typeof(ProvideLanguageServiceAttribute), false).Cast<ProvideLanguageServiceAttribute>().ToList();
                    foreach (ProvideLanguageExtensionAttribute extension in package.GetCustomAttributes(typeof(ProvideLanguageExtensionAttribute), false))
                        foreach (var language in languages.Where(l => l.LanguageServiceSid == extension.LanguageService))
                            mContentTypes[extension.Extension] = mContentTypes.ContainsKey(language.LanguageName) ? mContentTypes[language.LanguageName]
                                : (mContentTypes[language.LanguageName] = new ContentTypeStandIn(language.LanguageName, code));
                }
            }
            ContentTypeStandIn type;
            return mContentTypes.TryGetValue(nameOrFile, out type) || mContentTypes.TryGetValue(Path.GetExtension(nameOrFile), out type) ? type : mContentTypes["text"];
        }

        /// <summary>A buffer over a document (opened as the active one), of the given content type or that of its file.</summary>
        public TextBufferStandIn OpenBuffer(string file, string contentType = null)
        {
            return new TextBufferStandIn(Dte.Open(file), ContentType(contentType ?? file));
        }

        /// <summary>
        /// The taggers of a buffer (and its view) for a tag type, as the editor's tag aggregator
        /// takes them: the tagger providers exported for its content type with a tag type of that kind.
        /// </summary>
        public List<ITagger<T>> Taggers<T>(TextBufferStandIn buffer, EditorViewStandIn view = null) where T : ITag
        {
            var buf = (ITextBuffer)buffer.Com;
            Func<IDictionary<string, object>, bool> applies = m => ClassificationTypeRegistryStandIn.Metadata(m, "ContentTypes").Any(buffer.ContentType.IsOfType)
                && ClassificationTypeRegistryStandIn.Metadata<Type>(m, "TagTypes").Any(t => typeof(T).IsAssignableFrom(t));
            var taggers = EditorParts.GetExports<ITaggerProvider, IDictionary<string, object>>().Where(p => applies(p.Metadata)).Select(p => p.Value.CreateTagger<T>(buf)).ToList();
            if (view != null)
                taggers.AddRange(EditorParts.GetExports<IViewTaggerProvider, IDictionary<string, object>>().Where(p => applies(p.Metadata))
                    .Select(p => p.Value.CreateTagger<T>((ITextView)view.Com, buf)));
            return taggers.Where(t => t != null).ToList();
        }

        /// <summary>The tags of the whole buffer.</summary>
        public static List<ITagSpan<T>> Tags<T>(List<ITagger<T>> taggers, TextBufferStandIn buffer) where T : ITag
        {
            ITextSnapshot snapshot = buffer.CurrentSnapshot;
            return taggers.SelectMany(t => t.GetTags(new NormalizedSnapshotSpanCollection(new SnapshotSpan(snapshot, 0, snapshot.Length)))).ToList();
        }
    }
}
