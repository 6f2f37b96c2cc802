/*
 * Holds the three file extensions, each with its leading dot, that the NSIS language code
 * recognizes.
 */
namespace veldaTra.NSISLanguage
{
    public class LanguageSupportedExtensions
    {
        public const string NSIS_NSI = ".nsi";
        public const string NSIS_NSH = ".nsh";
        public const string NSIS_NSL = ".nsl";
    }
}
