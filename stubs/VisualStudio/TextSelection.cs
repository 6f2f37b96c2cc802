// Stand-in for Visual Studio's editor, as far as the automation model reaches it: a document's
// text (read from its file when first used) and the selection (TextSelection) that inserts at
// the caret. Visual Studio saves documents itself; the stand-in keeps the text in memory.
using System;
using System.IO;
using System.Text;
using EnvDTE;

namespace VisualStudioStandIn
{
    public partial class DocumentStandIn
    {
        private StringBuilder mText;
        private TextSelectionStandIn mSelection;

        public StringBuilder Text
        {
            get
            {
                if (mText == null)
                    mText = new StringBuilder(File.Exists(FullName) ? File.ReadAllText(FullName) : "");
                return mText;
            }
        }

        /// <summary>Offset of the caret in Text; a document opens with the caret at its start.</summary>
        public int Caret;

        public TextSelectionStandIn Selection
        {
            get { return mSelection ?? (mSelection = new TextSelectionStandIn(this)); }
        }

        /// <summary>Puts the caret at the start of a line (1-based); past the end, at the end.</summary>
        public void MoveToLine(int line)
        {
            string text = Text.ToString();
            Caret = 0;
            for (int i = 1; i < line && Caret < text.Length; i++)
            {
                int end = text.IndexOf('\n', Caret);
                Caret = end < 0 ? text.Length : end + 1;
            }
        }
    }

    /// <summary>An empty selection at the document's caret.</summary>
    public partial class TextSelectionStandIn : StandInObject
    {
        private readonly DocumentStandIn mDocument;

        public TextSelectionStandIn(DocumentStandIn document) : base(typeof(TextSelection))
        {
            mDocument = document;
        }

        /// <summary>Inserts at the caret; the caret follows the text (vsInsertFlagsCollapseToEnd).</summary>
        public void Insert(string text, int flags)
        {
            mDocument.Text.Insert(mDocument.Caret, text);
            mDocument.Caret += text.Length;
        }

        public void NewLine(int count)
        {
            for (int i = 0; i < count; i++)
                Insert(Environment.NewLine, (int)vsInsertFlags.vsInsertFlagsCollapseToEnd);
        }
    }

    public static partial class Program
    {
        [HostCommand("caret", "line [col]  put the caret of the active document at the start of a line (at a column of it)")]
        public static void Caret(VisualStudioHost host, string[] args)
        {
            host.Dte.Active.MoveToLine(int.Parse(args[0]));
            if (args.Length > 1)
                host.Dte.Active.Caret += int.Parse(args[1]) - 1;
        }

        [HostCommand("text", "print the active document's text (as the editor holds it)")]
        public static void Text(VisualStudioHost host, string[] args)
        {
            host.Out.WriteLine("--- " + host.Dte.Active.FullName);
            host.Out.WriteLine(host.Dte.Active.Text.ToString().TrimEnd('\r', '\n'));
            host.Out.WriteLine("---");
        }
    }
}
