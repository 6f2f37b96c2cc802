using System;
using System.Linq;

namespace VisualInstaller.Settings
{
    /// <summary>
    /// SettingsPage connects to TreeView Node via tag to simplify things.
    /// </summary>
    public class PageTag
    {
        public int Index;
        public string Caption;
        public SettingsCategory Category;

        public PageTag(int index, string caption, SettingsCategory category)
        {
            Index = index;
            Caption = caption;
            Category = category;
        }

        /// <summary>
        /// Returns true if the current object is equals to another
        /// </summary>
        public static bool operator ==(PageTag a, PageTag b)
        {
            if (Object.ReferenceEquals(a, b))
                return true;

            if (((object)a == null) || ((object)b == null))
                return false;

            // Caption is ignored, so two tags with the same Index and Category are equal even if
            // their captions differ.
            return (a.Index == b.Index) && (a.Category == b.Category);
        }

        /// <summary>
        /// Returns false if the current object is equals to another
        /// </summary>
        public static bool operator !=(PageTag a, PageTag b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Returns true of the objects are equal
        /// </summary>
        public override bool Equals(object obj)
        {
            if (Object.ReferenceEquals(this, (PageTag)obj))
                return true;

            if ((PageTag)obj == null)
                return false;

            return (this.Index == (obj as PageTag).Index) && (this.Category == (obj as PageTag).Category);
        }

        /// <summary>
        /// Every tag hashes to the same value, so equal tags always share a hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }
    }
}
