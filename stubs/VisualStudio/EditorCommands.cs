// Stand-in for Visual Studio's editor: the host commands that open a file in a language
// service's editor and do the editor's part of each job (see Editor.cs). Lines and columns are
// 1-based on the command line, as the editor shows them.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Package;
using Microsoft.VisualStudio.TextManager.Interop;

namespace VisualStudioStandIn
{
    /// <summary>The parse's sink that records the brace pairs the language service matches.</summary>
    public class BraceSinkStandIn : AuthoringSink
    {
        public readonly List<TextSpan[]> Pairs = new List<TextSpan[]>();

        public BraceSinkStandIn(ParseReason reason, int line, int col) : base(reason, line, col, 100) { }

        public override void MatchPair(TextSpan span, TextSpan endContext, int priority)
        {
            Pairs.Add(new[] { span, endContext });
            base.MatchPair(span, endContext, priority);
        }
    }

    public partial class VisualStudioHost
    {
        public TextViewStandIn View;
        public LanguageService Service;

        public Source Source;

        /// <summary>
        /// Opens a file in the editor of the language service its extension is registered to:
        /// the buffer, the service's Source for it (as Visual Studio's code window manager gets
        /// it), its view and the code window's navigation bars.
        /// </summary>
        public void Edit(string file)
        {
            Service = LanguageServiceFor(file);
            var buffer = new TextLinesStandIn(Dte.Open(file));
            ((IVsLanguageInfo)Service).GetColorizer((IVsTextLines)buffer.Com, out buffer.Colorizer);
            Source = Service.GetOrCreateSource((IVsTextLines)buffer.Com);
            View = new TextViewStandIn(buffer);
            AddDropdownBar(Service.CreateDropDownHelper((IVsTextView)View.Com));
            Service.OnActiveViewChanged((IVsTextView)View.Com);
        }

        public IVsTextLines Buffer { get { return (IVsTextLines)View.Buffer.Com; } }

        /// <summary>A parse as the editor requests it, at a position (0-based), run to its end.</summary>
        public AuthoringScope Parse(ParseReason reason, int line, int col, AuthoringSink sink = null)
        {
            var info = new TokenInfo();
            // Every request here is synchronous: ParseSource and OnParseComplete run directly on
            // the calling thread. Visual Studio's managed package framework sends requests that
            // are not synchronous to its background parse thread.
            var request = new ParseRequest(line, col, info, View.Buffer.Document.Text.ToString(), View.Buffer.Document.FullName, reason, (IVsTextView)View.Com,
                sink ?? new AuthoringSink(reason, line, col, 100), true);
            request.Scope = Service.ParseSource(request);
            Service.OnParseComplete(request);
            return request.Scope;
        }

        /// <summary>
        /// Types text at a position (0-based), as the user does: after each character that the
        /// scanner's token info marks as a method tip trigger ('(', ',', ')'), the editor calls
        /// the Source's MethodTip. Returns what the method tip window showed after each one.
        /// </summary>
        public List<string> Type(int line, int col, string text)
        {
            var shown = new List<string>();
            foreach (char c in text)
            {
                int position;
                View.Buffer.GetPositionOfLineIndex(line, col, out position);
                View.Buffer.Document.Text.Insert(position, c);
                View.CaretLine = line;
                View.CaretColumn = ++col;
                TokenInfo info = Source.GetTokenInfo(line, col);
                if ((info.Trigger & TokenTriggers.MethodTip) == 0)
                    continue;
                int tips = View.Tips.Count;
                // Visual Studio reaches MethodTip through the view filter's handling of the
                // typed-character command. Here it is called directly, once per inserted character
                // whose token carries the MethodTip trigger.
                Source.MethodTip((IVsTextView)View.Com, line, col, info);
                shown.Add(string.Format("'{0}': {1}", c, View.Tips.Count > tips ? View.Tips.Last() : "(no tip)"));
            }
            return shown;
        }
    }

    public static partial class Program
    {
        private static int Number(string text) { return int.Parse(text) - 1; }

        [HostCommand("edit", "file  open a file in the editor of its language service (after 'package')")]
        public static void Edit(VisualStudioHost host, string[] args)
        {
            host.Edit(args[0]);
            host.Out.WriteLine("editing {0} with {1}", host.View.Buffer.Document.FullName, host.Service.Name);
        }

        [HostCommand("colors", "the colorizer's tokens of each line: text, token type, colour index and colorable item")]
        public static void Colors(VisualStudioHost host, string[] args)
        {
            IScanner scanner = host.Service.GetScanner(host.Buffer);
            int count;
            host.Buffer.GetLineCount(out count);
            int state = 0;
            for (int line = 0; line < count; line++)
            {
                string text = host.View.Buffer.Line(line);
                scanner.SetSource(text, 0);
                var tokens = new List<string>();
                var info = new TokenInfo();
                while (scanner.ScanTokenAndProvideInfoAboutIt(info, ref state))
                {
                    string name = "Text";
                    if (info.Color != TokenColor.Text)
                    {
                        IVsColorableItem item;
                        host.Service.GetColorableItem((int)info.Color, out item);
                        item.GetDisplayName(out name);
                        COLORINDEX[] fore = new COLORINDEX[1], back = new COLORINDEX[1];
                        item.GetDefaultColors(fore, back);
                        name = name.Replace(host.Service.Name + " - ", "") + " " + fore[0];
                    }
                    tokens.Add(string.Format("[{0}] {1} {2} ({3})", text.Substring(info.StartIndex, info.EndIndex - info.StartIndex + 1), info.Type, (int)info.Color, name)
                        + (info.Trigger != TokenTriggers.None ? " " + info.Trigger : ""));
                }
                host.Out.WriteLine("  {0,3}: {1}", line + 1, string.Join("  ", tokens));
            }
        }

        [HostCommand("complete", "line col  complete word: the declarations the service lists")]
        public static void Complete(VisualStudioHost host, string[] args)
        {
            int line = Number(args[0]), col = Number(args[1]);
            AuthoringScope scope = host.Parse(ParseReason.CompleteWord, line, col);
            Declarations declarations = scope.GetDeclarations((IVsTextView)host.View.Com, line, col, new TokenInfo(), ParseReason.CompleteWord);
            host.Out.WriteLine("completion: {0} items", declarations.GetCount());
            for (int i = 0; i < declarations.GetCount(); i++)
                host.Out.WriteLine("  {0,-40} glyph {1,3}  {2}", declarations.GetDisplayText(i), declarations.GetGlyph(i), declarations.GetDescription(i).Split('\n')[0]);
        }

        [HostCommand("quickinfo", "line col  the tooltip of the word under the mouse")]
        public static void QuickInfo(VisualStudioHost host, string[] args)
        {
            int line = Number(args[0]), col = Number(args[1]);
            TextSpan span;
            string tip = host.Parse(ParseReason.QuickInfo, line, col).GetDataTipText(line, col, out span);
            host.Out.WriteLine(string.IsNullOrEmpty(tip) ? "quick info: (none)" : string.Format("quick info ({0}:{1}-{2}):\n  {3}", span.iStartLine + 1, span.iStartIndex + 1, span.iEndIndex + 1, tip.Replace("\n", "\n  ")));
        }

        [HostCommand("braces", "line col  brace matching at the caret: the pairs the service matched")]
        public static void Braces(VisualStudioHost host, string[] args)
        {
            int line = Number(args[0]), col = Number(args[1]);
            var sink = new BraceSinkStandIn(ParseReason.MatchBraces, line, col);
            host.Parse(ParseReason.MatchBraces, line, col, sink);
            host.Out.WriteLine("braces: {0} pair(s)", sink.Pairs.Count);
            foreach (TextSpan[] pair in sink.Pairs)
                host.Out.WriteLine("  {0}:{1} - {2}:{3}", pair[0].iStartLine + 1, pair[0].iStartIndex + 1, pair[1].iStartLine + 1, pair[1].iStartIndex + 1);
        }

        [HostCommand("f1", "line col1 col2  F1 on the selected word: the language context the service updates")]
        public static void F1(VisualStudioHost host, string[] args)
        {
            int line = Number(args[0]);
            var selection = new[] { new TextSpan { iStartLine = line, iEndLine = line, iStartIndex = Number(args[1]), iEndIndex = Number(args[2]) + 1 } };
            // The user context argument is null here, where Visual Studio passes the help context
            // the service is to update for F1.
            host.Service.UpdateLanguageContext(LanguageContextHint.LCH_F1_HELP, host.Buffer, selection, null);
            host.Out.WriteLine("F1 on '{0}' done", host.View.Buffer.Line(line).Substring(selection[0].iStartIndex, selection[0].iEndIndex - selection[0].iStartIndex));
        }

        [HostCommand("type", "line col text...  type text at a position: the method tip shown after each '(' ',' ')' (parameter info), then the line")]
        public static void Type(VisualStudioHost host, string[] args)
        {
            int line = Number(args[0]);
            foreach (string tip in host.Type(line, Number(args[1]), string.Join(" ", args.Skip(2))))
                host.Out.WriteLine("parameter info after {0}", tip);
            host.Out.WriteLine("  {0,3}: {1}", line + 1, host.View.Buffer.Line(line));
        }

        [HostCommand("comment", "line1 line2  comment the selected lines (Edit.CommentSelection); print them")]
        public static void Comment(VisualStudioHost host, string[] args)
        {
            host.Source.CommentSpan(SelectedLines(host, args));
            PrintLines(host, args);
        }

        [HostCommand("uncomment", "line1 line2  uncomment the selected lines (Edit.UncommentSelection); print them")]
        public static void Uncomment(VisualStudioHost host, string[] args)
        {
            host.Source.UncommentSpan(SelectedLines(host, args));
            PrintLines(host, args);
        }

        private static TextSpan SelectedLines(VisualStudioHost host, string[] args)
        {
            int last = Number(args[1]);
            return new TextSpan { iStartLine = Number(args[0]), iEndLine = last, iEndIndex = host.View.Buffer.Line(last).Length };
        }

        private static void PrintLines(VisualStudioHost host, string[] args)
        {
            for (int line = Number(args[0]); line <= Number(args[1]); line++)
                host.Out.WriteLine("  {0,3}: {1}", line + 1, host.View.Buffer.Line(line));
        }
    }
}
