using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;
using System.ComponentModel.Composition;

using VisualInstaller.LanguageServices;
using VisualInstaller.Settings;

namespace veldaTra.InnoSetupProject.Extensions
{
    /// <summary>
    /// Classifier provider. This class offers the IClassifier for the give text buffer. The MEF composition pattern
    /// is used to bring in an instance of <see cref="IClassificationTypeRegistryService"/>.
    /// </summary>
    [Export(typeof(IClassifierProvider))]
    [ContentType("output")]
    public class OutputClassifierProvider : IClassifierProvider
    {
        [Import]
        internal IClassificationTypeRegistryService ClassificationRegistry = null;
        
        /// <summary>
        /// Static, so one classifier is shared by all output buffers and built on first use.
        /// </summary>
        private static OutputClassifier outputClassifier = null;
        
        public IClassifier GetClassifier(ITextBuffer buffer)
        {
            bool enabled = SettingsManager.Instance.LoadBool(SettingsPath.General, SettingsValues.ColorizeOutput);
            // Returns null while output colouring is disabled, which leaves the output window
            // uncoloured; the setting is read again on every call.
            return enabled ? outputClassifier ?? (outputClassifier = new OutputClassifier(this.ClassificationRegistry)) : null;
        }
    }
}
