/*
 * Offers lightbulb quick actions in Inno Setup editors when the caret sits just after the word
 * "Files", as in a [Files] section header. A MEF-exported provider creates one action source per
 * text view, but only while the quick-actions setting is on. The editor first asks the source
 * whether actions exist, which checks the word before the caret on a background task. It then asks
 * for the actions, which repeats that check and returns "Add File" and "Add Folder". Both actions
 * share a tracking span over the header's line and the directory of the active document.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;

using Microsoft.VisualStudio.Utilities;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Operations;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Package;
using Microsoft.VisualStudio.Shell;
using VisualInstaller.Settings;

using calleFen.AllProjects;

namespace veldaTra.InnoSetupProject.Extensions
{
	/// <summary>
	/// MEF discovers this export and asks it for a source for each view whose buffer has the
	/// "InnoSetup Language" content type.
	/// </summary>
	[Export(typeof(ISuggestedActionsSourceProvider))]
	[Name("Inno Setup Suggested Actions")]
	[ContentType("InnoSetup Language")]
	class InnoSetupSuggestedActionsSourceProvider : ISuggestedActionsSourceProvider
	{
		internal class InnoSetupSuggestedActionsSource : ISuggestedActionsSource
		{
			readonly InnoSetupSuggestedActionsSourceProvider mFactory;
			readonly ITextBuffer mTextBuffer;
			readonly ITextView mTextView;
			public event EventHandler<EventArgs> SuggestedActionsChanged;

			public InnoSetupSuggestedActionsSource(InnoSetupSuggestedActionsSourceProvider sourceProvider, ITextView textView, ITextBuffer textBuffer)
			{
				mFactory = sourceProvider;
				mTextBuffer = textBuffer;
				mTextView = textView;
			}

			/// <summary>
			/// Succeeds only when the word before the caret reads FILES in any letter case. A caret
			/// at buffer position 0 has no preceding character and fails at once.
			/// </summary>
			private bool TryGetWordUnderCaret(SnapshotSpan rangeSpan, out TextExtent textExtent, bool fromGet)
			{
				if (mTextView.Caret.Position.BufferPosition > 0)
				{
					// Step back one character so the word that ends at the caret is found: with
					// the caret right after "[Files", the point lands on the final 's'.
					var triggerPoint = mTextView.Caret.Position.BufferPosition - 1;
					ITextStructureNavigator navigator = mFactory.NavigatorService.GetTextStructureNavigator(mTextBuffer);
					textExtent = navigator.GetExtentOfWord(triggerPoint);
					ITrackingSpan tagSpan = rangeSpan.Snapshot.CreateTrackingSpan(textExtent.Span, SpanTrackingMode.EdgeInclusive);
					ITextSnapshot textSnapshot = tagSpan.TextBuffer.CurrentSnapshot;
					string text = tagSpan.GetText(textSnapshot).ToUpper();

					// The probe and the action request read the same extent: the bare word of the
					// header, without its brackets.
					if (text == "FILES" && !fromGet)
					{
						return true;
					}
					else if (text == "FILES" && fromGet)
					{
						return true;
					}
				}

				// On failure the extent is the default value, which is not significant, so
				// callers' IsSignificant checks also fail.
				textExtent = default(TextExtent);
				return false;
			}

			public Task<bool> HasSuggestedActionsAsync(ISuggestedActionCategorySet requestedActionCategories, SnapshotSpan range, CancellationToken cancellationToken)
			{
				// The editor awaits this probe, so the caret check runs as a task off the caller's
				// thread.
				return Task.Factory.StartNew(() =>
				{
					TextExtent extent;
					return TryGetWordUnderCaret(range, out extent, false) && extent.IsSignificant;
				});
			}

			public IEnumerable<SuggestedActionSet> GetSuggestedActions(ISuggestedActionCategorySet requestedActionCategories, SnapshotSpan range, CancellationToken cancellationToken)
			{
				TextExtent extent;
				// If any lookup below fails, dir stays null and both actions receive a null script
				// directory.
				string dir = null;
				if (TryGetWordUnderCaret(range, out extent, true) && extent.IsSignificant)
				{
					var tm = (IVsTextManager)Package.GetGlobalService(typeof(SVsTextManager));
					if (tm != null)
					{
						var viewTracker = (IVsTextManager2)tm;

						if (viewTracker != null)
						{
							IVsTextView view;
							// The first argument of 1 asks only for a view that has focus; the
							// result may be null.
							tm.GetActiveView(1, null, out view);
							if (view != null)
							{
								IVsTextLines buffer;
								view.GetBuffer(out buffer);
								if (buffer != null)
								{
									// The script directory is the folder that holds the active
									// view's file.
									var info = new FileInfo(FilePathUtilities.GetFilePath(buffer));
									if (info != null)
									{
										dir = info.DirectoryName;
									}
								}
							}
						}
					}

					// The span is the header's line (the word has no brackets), so insertion follows
					// the header's end; EdgeInclusive lets it grow with typing at its edges.
					var trackingSpan = range.Snapshot.CreateTrackingSpan(extent.Span.Start.GetContainingLine().Extent, SpanTrackingMode.EdgeInclusive);
					// Both actions share one tracking span and one directory, so either inserts
					// after the same header line.
					AddFileSuggestedAction addFileAction = new AddFileSuggestedAction(trackingSpan, dir);
					AddFolderSuggestedAction addFolderAction = new AddFolderSuggestedAction(trackingSpan, dir);

					// A single set places "Add File" before "Add Folder" in the lightbulb menu.
					return new SuggestedActionSet[]
					{
						new SuggestedActionSet(new ISuggestedAction[] { addFileAction, addFolderAction })
					};
				}

				// Off the header, or with the caret at the buffer start, an empty sequence means
				// no actions.
				return Enumerable.Empty<SuggestedActionSet>();
			}

			public void Dispose()
			{
			}

			public bool TryGetTelemetryId(out Guid telemetryId)
			{
				// This provider doesn't participate in LightBulb telemetry  
				telemetryId = Guid.Empty;
				return false;
			}
		}

		/// <summary>
		/// Supplied by MEF and used to find word extents in the buffer.
		/// </summary>
		[Import(typeof(ITextStructureNavigatorSelectorService))]
		internal ITextStructureNavigatorSelectorService NavigatorService { get; set; }

		public ISuggestedActionsSource CreateSuggestedActionsSource(ITextView textView, ITextBuffer textBuffer)
		{
			// With quick actions turned off in settings, returning null means this view gets no
			// lightbulb source.
			if(!SettingsManager.Instance.LoadBool(SettingsPath.InnoSetup, SettingsValues.QuickActionsSection))
			{
				return null;
			}

			if (textBuffer == null || textView == null)
			{
				return null;
			}
			return new InnoSetupSuggestedActionsSource(this, textView, textBuffer);
		}
	}
}
