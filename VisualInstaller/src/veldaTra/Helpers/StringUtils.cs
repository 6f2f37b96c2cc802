using System;

namespace veldaTra.Helpers
{
    /// <summary>
    /// String comparisons shared by the add-in and the language services. The callers use both
    /// forms, StringUtils.X(a, b) and a.X(b), so every method is an extension method.
    /// _IC ignores case, _CS is case-sensitive.
    /// </summary>
    public static class StringUtils
    {
        /// <summary>
        /// True when value occurs anywhere in text, ignoring case.
        /// </summary>
        public static bool Contains_IC(this string text, string value)
        {
            return text != null && value != null && text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// True when both strings are equal, ignoring case.
        /// </summary>
        public static bool Compare_IC(this string text, string value)
        {
            return string.Equals(text, value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when the whole name matches, ignoring case.
        /// </summary>
        public static bool Match_IC(this string text, string value)
        {
            return string.Equals(text, value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when the whole name matches, case-sensitively.
        /// </summary>
        public static bool Match_CS(this string text, string value)
        {
            return string.Equals(text, value, StringComparison.Ordinal);
        }
    }
}
