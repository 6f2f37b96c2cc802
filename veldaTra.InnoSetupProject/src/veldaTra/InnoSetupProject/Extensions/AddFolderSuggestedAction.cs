using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Operations;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.Imaging.Interop;
using Microsoft.VisualStudio.Package;

using calleFen.AllProjects;
using calleFen.AllProjects.Extensions;

namespace veldaTra.InnoSetupProject.Extensions
{
	/// <summary>
	/// Light bulb action that opens the folder dialog and inserts the generated entry after the
	/// files section header.
	/// </summary>
	class AddFolderSuggestedAction : ISuggestedAction
	{
		private ITrackingSpan mTrackingSpan; // track the text span this action is related to
		private ITextSnapshot mSnapshot; // track the version of text this action is related to
		private string mScriptDir;

		public bool HasActionSets { get { return false; } }
		public string DisplayText { get { return "Add Folder"; } }
		public ImageMoniker IconMoniker { get { return default(ImageMoniker); } }
		public string IconAutomationText { get { return null; } }
		public string InputGestureText { get { return null; } }
		public bool HasPreview { get { return true; } }

		/// <summary>
		/// Constructs an add folder suggested action.
		/// </summary>
		/// <param name="span">Tracking span of the text related to this action.</param>
		public AddFolderSuggestedAction(ITrackingSpan span, string scriptDir)
		{
			mTrackingSpan = span;
			// The insertion point is the header's end in the buffer as it is when the dialog
			// inserts, mapped through later edits by the tracking span.
			mSnapshot = span.TextBuffer.CurrentSnapshot;
			mScriptDir = scriptDir;
		}

		public Task<object> GetPreviewAsync(CancellationToken cancellationToken)
		{
			var textBlock = new TextBlock()
			{
				Padding = new Thickness(5)
			};
			textBlock.Inlines.Add(new Run() { Text = "Adds folder to [Files] section" });
			return Task.FromResult<object>(textBlock);
		}

		public Task<IEnumerable<SuggestedActionSet>> GetActionSetsAsync(CancellationToken cancellationToken)
		{
			return Task.FromResult<IEnumerable<SuggestedActionSet>>(null);
		}

		public void Invoke(CancellationToken cancellationToken)
		{
			// The dialog task is not awaited; the text is written only when the form calls
			// InsertScriptDelegate.
			_ = new FileActionForm(InsertScriptDelegate, AddMode.Folder, InstallerType.InnoSetup, mScriptDir).ShowDialogAsync();
		}

		private void InsertScriptDelegate(string script)
		{
			// A null or empty result, such as a cancelled dialog, leaves the buffer untouched.
			if (!String.IsNullOrEmpty(script))
			{
				// The leading newline puts the new entry on its own line directly after the header
				// instead of joining the header text.
				script = Environment.NewLine + script;

				mTrackingSpan.TextBuffer.Insert(mTrackingSpan.GetEndPoint(mTrackingSpan.TextBuffer.CurrentSnapshot).Position, script);
			}
		}

		public void Dispose()
		{
		}

		public bool TryGetTelemetryId(out Guid telemetryId)
		{
			// This action doesn't participate in LightBulb telemetry  
			telemetryId = Guid.Empty;
			return false;
		}
	}
}
