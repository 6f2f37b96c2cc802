namespace veldaTra.InnoSetupLanguage
{
    /// <summary>
    /// Defines support static to define the supported extensions.
    /// </summary>
    public class LanguageSupportedExtensions
    {
        /// <summary>
        /// Inno Setup. Script.
        /// </summary>
        public const string InnoSetup_ISS = ".iss";
    } // class LanguageSupportedExtensions
} // namespace veldaTra.InnoSetupLanguage
