/*
 * Offers an "Add File(s)" light-bulb action in the Visual Studio editor that opens the add-files
 * form in Inno Setup file mode. Invoke starts the form without waiting for it. When OK is clicked,
 * the form passes its script to InsertScriptDelegate, which inserts it after the end of the
 * tracked span in the buffer's current snapshot. The action has no nested action sets, no icon and
 * no telemetry id, and its preview is a fixed line of text.
 */
using Microsoft.VisualStudio.Imaging.Interop;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Application = System.Windows.Application;

using calleFen.AllProjects.Extensions;

namespace veldaTra.InnoSetupProject.Extensions
{
	internal class AddFileSuggestedAction : ISuggestedAction
	{
		/// <summary>
		/// Keeps the insert point valid across edits made while the dialog is open.
		/// </summary>
		private ITrackingSpan mTrackingSpan;
		private ITextSnapshot mSnapshot;

		/// <summary>
		/// Passed to the form as the base for relative paths.
		/// </summary>
		private string mScriptDir;

		public bool HasActionSets
		{
			get { return false; }
		}

		public string DisplayText
		{
			get { return "Add File(s)"; }
		}

		public ImageMoniker IconMoniker
		{
			get
			{
				return default(ImageMoniker);
			}
		}

		public string IconAutomationText
		{
			get
			{
				return null;
			}
		}

		public string InputGestureText
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// True makes the light bulb call GetPreviewAsync for the fixed description.
		/// </summary>
		public bool HasPreview
		{
			get
			{
				return true;
			}
		}

		public AddFileSuggestedAction(ITrackingSpan span, string scriptDir)
		{
			this.mTrackingSpan = span;
			// The insert position is the span's end resolved in the buffer's snapshot at insertion,
			// so edits made meanwhile are mapped by the tracking span.
			this.mSnapshot = span.TextBuffer.CurrentSnapshot;
			this.mScriptDir = scriptDir;
		}

		public Task<object> GetPreviewAsync(CancellationToken cancellationToken)
		{
			TextBlock textBlock = new TextBlock();
			textBlock.Padding = new Thickness(5);
			textBlock.Inlines.Add(new Run() { Text = "Adds file(s) to [Files] section" });
			return Task.FromResult<object>(textBlock);
		}

		public Task<IEnumerable<SuggestedActionSet>> GetActionSetsAsync(CancellationToken cancellationToken)
		{
			// Null matches HasActionSets being false.
			return Task.FromResult<IEnumerable<SuggestedActionSet>>(null);
		}

		public void Invoke(CancellationToken cancellationToken)
		{
            // The returned task is not awaited, so Invoke returns at once and the dialog opens
            // afterwards. The form gets the script's folder.
            DialogExt.ShowDialogAsync(new FileActionForm(this.InsertScriptDelegate, AddMode.File, InstallerType.InnoSetup, this.mScriptDir));
		}

		private void InsertScriptDelegate(string script)
		{
			// An empty script, e.g. Inno folder mode with no folder chosen, makes no edit.
			if(!string.IsNullOrEmpty(script))
			{
				// The leading newline puts the first entry on its own line after the span's end.
				script = Environment.NewLine + script;
				this.mTrackingSpan.TextBuffer.Insert(this.mTrackingSpan.GetEndPoint(this.mTrackingSpan.TextBuffer.CurrentSnapshot).Position, script);
			}
		}

		public void Dispose()
		{ }

		public bool TryGetTelemetryId(out Guid telemetryId)
		{
			telemetryId = Guid.Empty;
			// False tells the caller that no telemetry id is provided.
			return false;
		}
	}
}
