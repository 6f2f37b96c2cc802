/*
 * Version constants; assemblyVersion joins packageVersion and innerVersion, and versionString
 * prefixes it with v.
 */
namespace VisualInstaller
{
	public static class VersionInfo
    {
		public const string packageVersion = "1.0";
        public const string innerVersion = "5.4";
        public const string assemblyVersion = "1.0.5.4";
		public const string versionString = "v1.0.5.4";
    }
}
