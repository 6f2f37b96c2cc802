namespace VisualInstaller.Settings
{
    #region USING
    using System;
    using System.Windows.Forms;
    #endregion

    /// <summary>
    /// Settings Page Base Class
    /// </summary>
    public class SettingsPage : UserControl
    {
        /// <summary>
        /// This pages category
        /// </summary>
        public SettingsCategory Category;

        /// <summary>
        /// Tree view node name
        /// </summary>
        public string Caption;

        /// <summary>
        /// Tree view node index
        /// </summary>
        private int index;

        /// <summary>
        /// Changed data on page
        /// </summary>
        private bool changed;

        /// <summary>
        /// Static and shared by every page; while null, page changes do not touch any OK button.
        /// </summary>
        public static SettingsForm FormSettings = null;

        private PageTag PageTag;

        public bool WasChanged 
        { 
            get 
            {
                return changed;
            } 
            set 
            {
                changed = value;

                // Setting true enables OK; setting false leaves the button as it is, so
                // SaveChanges disables it explicitly.
                if (changed && FormSettings != null)
                {
                    FormSettings.buttonOK.Enabled = true;
                }
            }
        }

        /// <summary>
        /// MenuInfo index (used to lookup)
        /// </summary>
        public int Index 
        {
            get 
            {
                return this.index;
            } 
            set 
            {
                this.index = value;
                // The tag captures Caption and Category at this moment, so both must be set before
                // Index; later changes are not reflected. GetTag returns null until Index is set.
                this.PageTag = new PageTag(this.index, this.Caption, this.Category);
            }
        }

        /// <summary>
        /// Initialize blank
        /// </summary>
        public SettingsPage()
        {
            this.Category = SettingsCategory.Blank;
        }

        /// <summary>
        /// Custom initialize
        /// </summary>
        /// <param name="caption">Caption</param>
        public SettingsPage(string caption)
        {
            // Category is not assigned here and keeps the enum's default value.
            this.Caption = caption;
        }

        /// <summary>
        /// Custom initialize
        /// </summary>
        /// <param name="caption">Caption</param>
        public SettingsPage(string caption, SettingsCategory category)
        {
            this.Caption = caption;
            this.Category = category;
        }

        public PageTag GetTag()
        {
            return this.PageTag;
        }

        public bool IsBlank()
        {
            if (this.Category == SettingsCategory.Blank)
            {
                return true;
            }
            return false;
        }

        public virtual void SaveChanges()
        {
            if (FormSettings != null)
            {
                FormSettings.buttonOK.Enabled = false;
            }
            this.WasChanged = false;
        }
    }
}
