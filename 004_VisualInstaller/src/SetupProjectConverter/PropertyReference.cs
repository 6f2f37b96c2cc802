namespace SetupProjectConverter
{
    /// <summary>
    /// Folder properties of setup projects.
    /// </summary>
    public static class PropertyReference
    {
        public static string CheckFolderProperty(string property)
        {
            return property;
        }
    }
}
