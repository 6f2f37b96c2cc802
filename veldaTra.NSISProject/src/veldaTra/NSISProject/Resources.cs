namespace veldaTra.NSISProject
{
    /// <summary>
    /// The package's texts.
    /// </summary>
    internal static class Resources
    {
        internal const string FindReferencesWindow = "Find References";
    }
}
