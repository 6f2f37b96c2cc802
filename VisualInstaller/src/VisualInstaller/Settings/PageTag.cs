/*
 * Identifies a settings page by index and category so that tree nodes can be matched back to their
 * pages; two tags are equal when Index and Category match, whatever their Caption.
 */
using EnvDTE;
using System;
using System.Windows.Forms;

namespace VisualInstaller.Settings
{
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

        public static bool operator ==(PageTag a, PageTag b)
        {
            // Two null references are equal here.
            if (object.ReferenceEquals(a, b))
            {
                return true;
            }
            // The casts to object keep these null checks from calling this operator again.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }
            return ((a.Index == b.Index) && (a.Category == b.Category));
        }

        public static bool operator !=(PageTag a, PageTag b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(this, (PageTag)obj))
            {
                return true;
            }
            if ((PageTag)obj == null)
            {
                return false;
            }
            return (Index == (obj as PageTag).Index && Category == (obj as PageTag).Category);
        }

        /// <summary>
        /// A constant hash can never disagree with Equals, because it ignores every field.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }
    }
}
