/*
 * Supplies a classifier for output-window buffers when the colorize-output setting is on, and null
 * otherwise. The setting is re-read on every request. A single OutputClassifier, built from the
 * imported registry on first use, is shared by all buffers.
 */
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;
using System.ComponentModel.Composition;
using VisualInstaller.LanguageServices;
using VisualInstaller.Settings;

namespace veldaTra.NSISProject.Extensions
{
    /// <summary>
    /// For colorizing NSIS output
    /// </summary>
    [Export(typeof(IClassifierProvider)), ContentType("output")]
    public class OutputClassifierProvider : IClassifierProvider
    {
        [Import]
        internal IClassificationTypeRegistryService ClassificationRegistry = null;

        static OutputClassifier outputClassifier;

        public IClassifier GetClassifier(ITextBuffer buffer) {
            bool enabled = SettingsManager.Instance.LoadBool(SettingsPath.General, SettingsValues.ColorizeOutput);

            return enabled ? (outputClassifier ?? (outputClassifier = new OutputClassifier(ClassificationRegistry))) : null;
        }
    }
}
