namespace SetupProjectConverter
{
    using System;
    using System.Linq;

    /// <summary>
    /// Folder properties of setup projects.
    /// </summary>
    public static class PropertyReference
    {
        /// <summary>
        /// A folder property as Windows Installer names it: "[programfilesfolder]" or
        /// " targetdir " give "ProgramFilesFolder" and "TARGETDIR". A property that is no system
        /// folder or component location (such as a custom folder's "_5F3B...") is returned as it is.
        /// </summary>
        public static string CheckFolderProperty(string property)
        {
            if (string.IsNullOrEmpty(property))
                return property;

            string name = property.Trim().TrimStart('[').TrimEnd(']');
            string known = Enum.GetNames(typeof(SystemFolderProperties))
                .Concat(Enum.GetNames(typeof(ComponentLocationProperties)))
                .FirstOrDefault(n => n != "_Count" && string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            return known ?? property;
        }
    }
}
