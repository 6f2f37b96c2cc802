/*
 * Presents six NSIS editor options as check boxes, filling them from SettingsManager under
 * SettingsPath.Nsis when the page loads and writing them back under the same path from
 * SaveChanges. All six boxes share one CheckedChanged handler that sets the inherited WasChanged
 * flag, and SaveChanges writes only while that flag is set. The load handler calls
 * base.SaveChanges after filling the boxes, so it follows any change marks the load itself causes.
 * Each link label opens the same features help page at its own anchor.
 */
using System.Drawing;
using System.Windows.Forms;

namespace VisualInstaller.Settings
{
    public partial class PageEditorNsis : SettingsPage
    {
        //---------------------------------------------------

        //---------------------------------------------------
        public PageEditorNsis(string caption, SettingsForm settingsForm) : base(caption)
        {
            // This call is required by the designer.
            InitializeComponent();

            // Must follow InitializeComponent so that every designer-created control already
            // exists when the theme is applied.
            ThemeManager.ApplyThemeForUserControl(this, settingsForm.ColorTheme);

            labelCaption.Text = Caption;
            // Set after the theme call, so this fixed colour is what the caption label keeps,
            // replacing the designer's ForestGreen.
            labelCaption.BackColor = Color.FromArgb(246, 116, 51);

            Category = SettingsCategory.TextEditorNsis;
        }
        //---------------------------------------------------
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        //---------------------------------------------------
        public override void SaveChanges()
        {
            // With no change since the last reset nothing is written; otherwise all six values are
            // written, not only the changed ones.
            if (WasChanged)
            {
                SettingsManager.Instance.SaveBool(SettingsPath.Nsis, SettingsValues.MatchBraces, checkBoxMatchBraces.Checked);
                SettingsManager.Instance.SaveBool(SettingsPath.Nsis, SettingsValues.HighlightWordUnderCursor, checkBoxHighlightWordUnderCursor.Checked);
                SettingsManager.Instance.SaveBool(SettingsPath.Nsis, SettingsValues.AutomaticOutlining, checkBoxAutomaticOutliningRegions.Checked);
                SettingsManager.Instance.SaveBool(SettingsPath.Nsis, SettingsValues.ShowParameterInfo, checkBoxParameterInfo.Checked);
                SettingsManager.Instance.SaveBool(SettingsPath.Nsis, SettingsValues.CodePreviewInReferences, checkBoxTooltipsInReferences.Checked);
                SettingsManager.Instance.SaveBool(SettingsPath.Nsis, SettingsValues.QuickActionsSection, checkBoxQuickActionsSection.Checked);
            }
            // Runs whether or not anything was written, and always after the writes.
            base.SaveChanges();
        }
        //--------------------------------------------------
        private void checkBoxNsisSettings_CheckedChanged(object sender, System.EventArgs e)
        {
            // Only records that something changed; the values stay in the controls until
            // SaveChanges reads them.
            WasChanged = true;
        }
        //--------------------------------------------------
        private void PageEditor_Load(object sender, System.EventArgs e)
        {
            // Assigning Checked raises CheckedChanged whenever the stored value differs from the
            // designer default (four boxes start checked, two unchecked). For example, a stored
            // false for MatchBraces, whose default is checked, fires the shared handler and sets
            // WasChanged.
            checkBoxMatchBraces.Checked = SettingsManager.Instance.LoadBool(SettingsPath.Nsis, SettingsValues.MatchBraces);
            checkBoxHighlightWordUnderCursor.Checked = SettingsManager.Instance.LoadBool(SettingsPath.Nsis, SettingsValues.HighlightWordUnderCursor);
            checkBoxAutomaticOutliningRegions.Checked = SettingsManager.Instance.LoadBool(SettingsPath.Nsis, SettingsValues.AutomaticOutlining);
            checkBoxParameterInfo.Checked = SettingsManager.Instance.LoadBool(SettingsPath.Nsis, SettingsValues.ShowParameterInfo);
            checkBoxTooltipsInReferences.Checked = SettingsManager.Instance.LoadBool(SettingsPath.Nsis, SettingsValues.CodePreviewInReferences);
            checkBoxQuickActionsSection.Checked = SettingsManager.Instance.LoadBool(SettingsPath.Nsis, SettingsValues.QuickActionsSection);

            // reset
            base.SaveChanges();
        }
        //--------------------------------------------------
        private void linkLabelBracesHighlighting_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Appends the page name and anchor to the base address and passes the result to
            // Process.Start, which opens it through the shell.
            System.Diagnostics.Process.Start(string.Format("{0}features.html#braces-matching", "http://www.help-site.example/"));
        }
        //--------------------------------------------------
        private void linkLabelWordHighlight_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start(string.Format("{0}features.html#word-highlighting", "http://www.help-site.example/"));
        }
        //--------------------------------------------------
        private void linkLabelAutomaticOutlining_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start(string.Format("{0}features.html#automatic-outlining", "http://www.help-site.example/"));
        }
        //--------------------------------------------------------
        private void linkLabelTooltipsInReferences_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start(string.Format("{0}features.html#find-references", "http://www.help-site.example/"));
        }
        //--------------------------------------------------
        private void linkLabelParameterInfo_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start(string.Format("{0}features.html#parameter-info", "http://www.help-site.example/"));
        }
        //--------------------------------------------------------
        private void linkLabelQuickActionsSection_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Same pattern as the other links, with the quick-actions anchor.
            System.Diagnostics.Process.Start(string.Format("{0}features.html#quick-actions", "http://www.help-site.example/"));
        }
    }
}
