using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Text.RegularExpressions;
using System.Windows.Media;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;

namespace VisualInstaller.LanguageServices
{
    /// <summary>
    /// Colours the build output of the NSIS and Inno Setup compilers, a whole line at a time:
    /// errors (makensis "Error in script", ISCC "Error on line", "Compile aborted.", MSBuild
    /// "error :" and "Build FAILED."), warnings (makensis "warning 6001:", MSBuild "warning :")
    /// and success ("Successful compile", "compiled successfully", "Build succeeded.").
    /// </summary>
    public class OutputClassifier : IClassifier
    {
        public const string Error = "VisualInstaller.OutputError";
        public const string Warning = "VisualInstaller.OutputWarning";
        public const string Success = "VisualInstaller.OutputSuccess";

        /// <summary>
        /// The first of these words on a line decides its kind ("warning : Error occurred ..." is a
        /// warning); a count of 0 ("0 Warning(s)", "0 failed") is no such line.
        /// </summary>
        private static readonly Regex mKind = new Regex(@"(?<!\b0 )\b(?:(?<error>error|aborted|aborting|failed)|(?<warning>warning)|(?<success>succeeded|successful))",
            RegexOptions.IgnoreCase);

        private IClassificationType mError, mWarning, mSuccess;

        public OutputClassifier(IClassificationTypeRegistryService registry)
        {
            mError = registry.GetClassificationType(Error);
            mWarning = registry.GetClassificationType(Warning);
            mSuccess = registry.GetClassificationType(Success);
        }

        public event EventHandler<ClassificationChangedEventArgs> ClassificationChanged { add { } remove { } }

        public IList<ClassificationSpan> GetClassificationSpans(SnapshotSpan span)
        {
            var spans = new List<ClassificationSpan>();
            int last = span.End.GetContainingLine().LineNumber;
            for (int i = span.Start.GetContainingLine().LineNumber; i <= last; i++)
            {
                ITextSnapshotLine line = span.Snapshot.GetLineFromLineNumber(i);
                Match kind = mKind.Match(line.GetText());
                if (kind.Success)
                    spans.Add(new ClassificationSpan(line.Extent, kind.Groups["error"].Success ? mError : kind.Groups["warning"].Success ? mWarning : mSuccess));
            }
            return spans;
        }
    }

    /// <summary>The classification types of the output lines and their colours.</summary>
    internal static class OutputClassificationDefinitions
    {
        [Export(typeof(ClassificationTypeDefinition))]
        [Name(OutputClassifier.Error)]
        internal static ClassificationTypeDefinition OutputError = null;

        [Export(typeof(ClassificationTypeDefinition))]
        [Name(OutputClassifier.Warning)]
        internal static ClassificationTypeDefinition OutputWarning = null;

        [Export(typeof(ClassificationTypeDefinition))]
        [Name(OutputClassifier.Success)]
        internal static ClassificationTypeDefinition OutputSuccess = null;
    }

    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = OutputClassifier.Error)]
    [Name(OutputClassifier.Error)]
    [UserVisible(true)]
    internal sealed class OutputErrorFormat : ClassificationFormatDefinition
    {
        public OutputErrorFormat()
        {
            DisplayName = "Visual & Installer Output Error";
            ForegroundColor = Colors.Red;
        }
    }

    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = OutputClassifier.Warning)]
    [Name(OutputClassifier.Warning)]
    [UserVisible(true)]
    internal sealed class OutputWarningFormat : ClassificationFormatDefinition
    {
        public OutputWarningFormat()
        {
            DisplayName = "Visual & Installer Output Warning";
            ForegroundColor = Colors.DarkOrange;
        }
    }

    [Export(typeof(EditorFormatDefinition))]
    [ClassificationType(ClassificationTypeNames = OutputClassifier.Success)]
    [Name(OutputClassifier.Success)]
    [UserVisible(true)]
    internal sealed class OutputSuccessFormat : ClassificationFormatDefinition
    {
        public OutputSuccessFormat()
        {
            DisplayName = "Visual & Installer Output Success";
            ForegroundColor = Colors.Green;
        }
    }
}
