// Stand-in for Visual Studio's editor as the light bulb sees it: the editor asks the suggested
// actions sources exported for a view's content type whether the caret has actions, lists them
// and runs the one the user clicks on its UI thread; an action edits the text buffer through a
// tracking span; the text manager (SVsTextManager) knows the active view. It holds no logic of
// the project.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;

namespace VisualStudioStandIn
{
    public partial class TextBufferStandIn
    {
        /// <summary>Inserts text: the document holds it, and a new snapshot of it is the current one.</summary>
        public ITextSnapshot Insert(int position, string text)
        {
            Document.Text.Insert(position, text);
            Snapshot = new TextSnapshotStandIn(this, Document.Text.ToString());
            return CurrentSnapshot;
        }
    }

    public partial class TextSnapshotStandIn
    {
        public ITrackingSpan CreateTrackingSpan(Span span, SpanTrackingMode trackingMode)
        {
            return (ITrackingSpan)new TrackingSpanStandIn(new SnapshotSpan((ITextSnapshot)Com, span)).Com;
        }
    }

    /// <summary>A span of a snapshot, asked about in that snapshot (the parts ask in no other).</summary>
    public partial class TrackingSpanStandIn : StandInObject
    {
        private readonly SnapshotSpan mSpan;

        public TrackingSpanStandIn(SnapshotSpan span) : base(typeof(ITrackingSpan)) { mSpan = span; }

        public ITextBuffer TextBuffer { get { return mSpan.Snapshot.TextBuffer; } }

        public SnapshotSpan GetSpan(ITextSnapshot snapshot)
        {
            if (snapshot != mSpan.Snapshot)
                throw new NotImplementedException("ITrackingSpan in another snapshot (stand-in)");
            return mSpan;
        }

        public string GetText(ITextSnapshot snapshot) { return GetSpan(snapshot).GetText(); }

        public SnapshotPoint GetEndPoint(ITextSnapshot snapshot) { return GetSpan(snapshot).End; }
    }

    /// <summary>SVsTextManager (Snippets.cs): the active view, a view of the active document.</summary>
    public partial class TextManagerStandIn
    {
        private readonly VisualStudioHost mHost;

        public TextManagerStandIn(VisualStudioHost host) : this() { mHost = host; }

        public int GetActiveView(int fMustHaveFocus, IVsTextBuffer pBuffer, out IVsTextView ppView)
        {
            ppView = mHost.Dte.Active == null ? null : (IVsTextView)new TextViewStandIn(new TextLinesStandIn(mHost.Dte.Active)).Com;
            return ppView == null ? VSConstants.E_FAIL : VSConstants.S_OK;
        }
    }

    public partial class VisualStudioHost
    {
        /// <summary>
        /// The light bulb at the caret, as the editor asks for it: each suggested actions source
        /// exported for the buffer's content type, made for the view, is asked whether it has
        /// actions for the caret, then for them. The categories are left out (null): no part reads them.
        /// </summary>
        public List<ISuggestedAction> SuggestedActions(EditorViewStandIn view)
        {
            var range = new SnapshotSpan(view.CaretStandIn.Position.BufferPosition, 0);
            var actions = new List<ISuggestedAction>();
            foreach (var provider in EditorParts.GetExports<ISuggestedActionsSourceProvider, IDictionary<string, object>>()
                .Where(p => ClassificationTypeRegistryStandIn.Metadata(p.Metadata, "ContentTypes").Any(view.Buffer.ContentType.IsOfType)))
            {
                ISuggestedActionsSource source = provider.Value.CreateSuggestedActionsSource((ITextView)view.Com, (ITextBuffer)view.Buffer.Com);
                if (source != null && source.HasSuggestedActionsAsync(null, range, CancellationToken.None).Result)
                    actions.AddRange(source.GetSuggestedActions(null, range, CancellationToken.None).SelectMany(set => set.Actions));
            }
            return actions;
        }

        /// <summary>
        /// Runs an action as the user's click does: on the UI thread, whose message loop then runs
        /// what the action handed to it, until all has run. Mono's WinForms would put a context of
        /// its own in place of the UI thread's with the first control the action makes (AutoInstall),
        /// one that posts to the thread that first used it: that is held off meanwhile.
        /// </summary>
        public void Invoke(ISuggestedAction action)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            WindowsFormsSynchronizationContext.AutoInstall = false;
            using (var ui = new UiThreadContext())
            {
                SynchronizationContext.SetSynchronizationContext(ui);
                try
                {
                    action.Invoke(CancellationToken.None);
                    SpinWait.SpinUntil(() => { Application.DoEvents(); return ui.Pending == 0; }, 60000);
                }
                finally
                {
                    SynchronizationContext.SetSynchronizationContext(context);
                    WindowsFormsSynchronizationContext.AutoInstall = true;
                }
            }
        }

        /// <summary>The UI thread's context: what is posted runs in this thread's message loop; what has not run yet is counted.</summary>
        private class UiThreadContext : SynchronizationContext, IDisposable
        {
            private readonly Control mLoop = new Control();
            public int Pending;

            public UiThreadContext()
            {
                // its window is this thread's: what BeginInvoke posts to it runs here
                mLoop.Handle.ToString();
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                Interlocked.Increment(ref Pending);
                mLoop.BeginInvoke((Action)(() => { try { d(state); } finally { Interlocked.Decrement(ref Pending); } }));
            }

            public void Dispose() { mLoop.Dispose(); }
        }
    }

    public static partial class Program
    {
        [HostCommand("lightbulb", "file line col [action]  the caret moves to line:col: the light bulb's actions there; the user clicks the named one (after 'package')")]
        public static void LightBulb(VisualStudioHost host, string[] args)
        {
            TextBufferStandIn buffer = host.OpenBuffer(args[0]);
            var view = new EditorViewStandIn(buffer);
            view.CaretStandIn.MoveTo(buffer.CurrentSnapshot.GetLineFromLineNumber(Number(args[1])).Start + Number(args[2]));
            List<ISuggestedAction> actions = host.SuggestedActions(view);
            host.Out.WriteLine("light bulb: {0}", actions.Count == 0 ? "none" : string.Join(", ", actions.Select(a => a.DisplayText + (a.HasPreview ? " (its preview is WPF: not shown)" : ""))));
            if (args.Length > 3)
                host.Invoke(actions.Single(a => a.DisplayText == string.Join(" ", args.Skip(3))));
        }
    }
}
