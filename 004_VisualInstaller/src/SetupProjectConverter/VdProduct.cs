namespace SetupProjectConverter
{
    using System;

    /// <summary>
    /// Product information of a Visual Studio setup project (.vdproj).
    /// </summary>
    public class VdProduct : BaseProduct
    {
        /// <summary>
        /// A .vdproj boolean ("11:TRUE", "11:FALSE", or without the type prefix) as bool.
        /// Missing or anything else is false.
        /// </summary>
        public static bool AtrToBool(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;
            int colon = value.IndexOf(':');
            if (colon >= 0)
                value = value.Substring(colon + 1);
            return string.Equals(value.Trim(), "TRUE", StringComparison.OrdinalIgnoreCase);
        }
    }
}
