// Stand-in for Visual Studio's code window as the navigation jobs see it: the drop-down bar
// above the editor (it lists what its client, the language service's drop-down helper, gives
// and shows the client's selection), the caret the view and the automation model share, Go To
// Definition, and the DTE's ItemOperations.OpenFile; the host commands that do the editor's
// part of these jobs and print what the service answered. It holds no logic of the project.
using System;
using System.Reflection;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Package;
using Microsoft.VisualStudio.TextManager.Interop;

namespace VisualStudioStandIn
{
    /// <summary>The code window's drop-down bar: two combos (types, members) filled by its client.</summary>
    public partial class DropdownBarStandIn : StandInObject
    {
        public readonly TypeAndMemberDropdownBars Client;
        public readonly int[] Selection = { -1, -1 };

        public DropdownBarStandIn(TypeAndMemberDropdownBars client) : base(typeof(IVsDropdownBar))
        {
            Client = client;
        }

        public int RefreshCombo(int iCombo, int iNewSelection)
        {
            Selection[iCombo] = iNewSelection;
            return VSConstants.S_OK;
        }

        public int GetCurrentSelection(int iCombo, out int piCurSel)
        {
            piCurSel = Selection[iCombo];
            return VSConstants.S_OK;
        }

        public int GetClient(out IVsDropdownBarClient ppClient)
        {
            ppClient = Client;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// The caret moved: the code window's manager has the client synchronize its lists with
        /// the caret (the SDK's TypeAndMemberDropdownBars.SynchronizeDropdowns, which the
        /// manager calls and which calls OnSynchronizeDropdowns, then RefreshCombo).
        /// </summary>
        public void Synchronize(IVsTextView view, int line, int col)
        {
            typeof(TypeAndMemberDropdownBars).GetMethod("SynchronizeDropdowns", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Client, new object[] { view, line, col });
        }

        /// <summary>One combo as the bar shows it: each entry's text, glyph, font; the selected one marked.</summary>
        public void Print(System.IO.TextWriter output, int combo)
        {
            uint entries, type;
            IntPtr images;
            Client.GetComboAttributes(combo, out entries, out type, out images);
            output.WriteLine("{0} ({1} entries):", combo == 0 ? "types" : "members", entries);
            for (int i = 0; i < entries; i++)
            {
                string text;
                int glyph;
                uint font;
                Client.GetEntryText(combo, i, out text);
                Client.GetEntryImage(combo, i, out glyph);
                Client.GetEntryAttributes(combo, i, out font);
                TextSpan span = Client.GetMember(combo, i).Span;
                output.WriteLine(" {0}{1,3} {2,-34} line {3,3}  glyph {4,3}  {5}", i == Selection[combo] ? "*" : " ", i, text, span.iStartLine + 1, glyph, (DROPDOWNFONTATTR)font);
            }
        }
    }

    /// <summary>The view's caret is the document's (the automation model's selection moves it too).</summary>
    public partial class TextViewStandIn
    {
        /// <summary>The caret's line; setting it puts the caret at the line's start.</summary>
        public int CaretLine
        {
            get { int line, col; Buffer.GetLineIndexOfPosition(Buffer.Document.Caret, out line, out col); return line; }
            set { SetCaretPos(value, 0); }
        }

        public int CaretColumn
        {
            get { int line, col; Buffer.GetLineIndexOfPosition(Buffer.Document.Caret, out line, out col); return col; }
            set { SetCaretPos(CaretLine, value); }
        }

        public int SetCaretPos(int iLine, int iColumn)
        {
            Buffer.GetPositionOfLineIndex(iLine, iColumn, out Buffer.Document.Caret);
            return VSConstants.S_OK;
        }

        public int CenterLines(int iTopLine, int iCount) { return VSConstants.S_OK; }

        public IntPtr GetWindowHandle() { return IntPtr.Zero; }

        public int SendExplicitFocus() { return VSConstants.S_OK; }
    }

    public partial class DocumentStandIn
    {
        /// <summary>A selection: from Anchor to the caret, while the caret stays at SelectedTo.</summary>
        public int Anchor, SelectedTo = -1;

        public void Activate() { DTE.Active = this; }

        /// <summary>A position of the text as the editor shows it: 1-based line and column.</summary>
        public string Position(int offset)
        {
            string before = Text.ToString(0, offset);
            return string.Format("{0}:{1}", before.Split('\n').Length, offset - before.LastIndexOf('\n'));
        }
    }

    public partial class TextSelectionStandIn
    {
        /// <summary>Moves the caret to a 1-based line and offset; extending keeps the anchor, selecting the text between.</summary>
        public void MoveToLineAndOffset(int Line, int Offset, bool Extend)
        {
            var buffer = new TextLinesStandIn(mDocument);
            buffer.GetPositionOfLineIndex(Line - 1, Offset - 1, out mDocument.Caret);
            if (!Extend)
                mDocument.Anchor = mDocument.Caret;
            mDocument.SelectedTo = mDocument.Caret;
        }
    }

    public partial class DteStandIn
    {
        public ItemOperationsStandIn ItemOperations { get { return new ItemOperationsStandIn(this); } }
    }

    /// <summary>DTE.ItemOperations: opening a file in its editor.</summary>
    public partial class ItemOperationsStandIn : StandInObject
    {
        private readonly DteStandIn mDte;

        public ItemOperationsStandIn(DteStandIn dte) : base(typeof(EnvDTE.ItemOperations)) { mDte = dte; }

        public WindowStandIn OpenFile(string FileName, string ViewKind)
        {
            return new WindowStandIn(mDte.Open(FileName));
        }
    }

    public partial class VisualStudioHost
    {
        public DropdownBarStandIn DropdownBar;

        /// <summary>
        /// The code window shows the drop-down bar when the language service made a helper for
        /// the view (CreateDropDownHelper: null when the user turned the bar off).
        /// </summary>
        public void AddDropdownBar(TypeAndMemberDropdownBars helper)
        {
            DropdownBar = helper == null ? null : new DropdownBarStandIn(helper);
            if (helper != null)
                helper.SetDropdownBar((IVsDropdownBar)DropdownBar.Com);
        }

        public void PrintCaret()
        {
            DocumentStandIn document = Dte.Active;
            Out.WriteLine("caret {0} in {1}{2}", document.Position(document.Caret), document.FullName,
                document.SelectedTo == document.Caret && document.Anchor != document.Caret ? " (selected from " + document.Position(document.Anchor) + ": \"" + document.Text.ToString(Math.Min(document.Anchor, document.Caret), Math.Abs(document.Caret - document.Anchor)) + "\")" : "");
        }
    }

    public static partial class Program
    {
        [HostCommand("navbars", "[line col]  the caret moves (to line col); the navigation bars follow it: print their two lists, the selected entry marked *")]
        public static void NavigationBars(VisualStudioHost host, string[] args)
        {
            if (host.DropdownBar == null)
            {
                host.Out.WriteLine("no navigation bars (the editor's \"Dropdown Bar\" setting is off)");
                return;
            }
            if (args.Length == 2)
                ((IVsTextView)host.View.Com).SetCaretPos(Number(args[0]), Number(args[1]));
            host.DropdownBar.Synchronize((IVsTextView)host.View.Com, host.View.CaretLine, host.View.CaretColumn);
            host.DropdownBar.Print(host.Out, 0);
            host.DropdownBar.Print(host.Out, 1);
        }

        [HostCommand("choose", "types|members index  choose an entry of a navigation bar (0-based, as 'navbars' lists it); print the caret")]
        public static void Choose(VisualStudioHost host, string[] args)
        {
            host.DropdownBar.Client.OnItemChosen(args[0] == "types" ? 0 : 1, int.Parse(args[1]));
            host.PrintCaret();
        }

        [HostCommand("goto", "line col  Go To Definition at line col: print where it leads (or the file it opened)")]
        public static void GoToDefinition(VisualStudioHost host, string[] args)
        {
            int line = Number(args[0]), col = Number(args[1]);
            DocumentStandIn active = host.Dte.Active;
            TextSpan span;
            string url = host.Parse(ParseReason.Goto, line, col).Goto(VSConstants.VSStd97CmdID.GotoDefn, (IVsTextView)host.View.Com, line, col, out span);
            if (url != null)
            {
                // Visual Studio shows the definition: the document at the url, its span selected
                if (new Uri(url).LocalPath != host.View.Buffer.Document.FullName)
                    host.Edit(new Uri(url).LocalPath);
                var selection = host.Dte.Active.Selection;
                selection.MoveToLineAndOffset(span.iStartLine + 1, span.iStartIndex + 1, false);
                selection.MoveToLineAndOffset(span.iEndLine + 1, span.iEndIndex + 1, true);
                host.Out.WriteLine("definition: {0} {1}:{2}-{3}", url, span.iStartLine + 1, span.iStartIndex + 1, span.iEndIndex + 1);
                host.PrintCaret();
            }
            else if (host.Dte.Active != active)
            {
                host.Out.WriteLine("opened {0}", host.Dte.Active.FullName);
                host.Edit(host.Dte.Active.FullName);
            }
            else
                host.Out.WriteLine("definition: (none)");
        }
    }
}
