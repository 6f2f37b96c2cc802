/*
 * Shows a settings page of eight on/off options for the Inno Setup text editor and persists them
 * through SettingsManager under SettingsPath.InnoSetup. On Load each checkbox is filled from its
 * stored bool, and every checkbox's CheckedChanged sets WasChanged. SaveChanges writes all eight
 * values only when WasChanged is set, then always defers to the base class. Each "more details"
 * link opens a page under BaseWebsite with a section anchor.
 */
using System;
using System.Windows.Forms;

namespace VisualInstaller.Settings
{
    public partial class PageEditorInnoSetup : SettingsPage
    {
        /// <summary>
        /// Root address that every link handler extends with a page name and an anchor, for example
        /// "features.html#parameter-info".
        /// </summary>
        private const string BaseWebsite = "http://www.docs-portal.example/";

        public PageEditorInnoSetup(string caption, SettingsForm settingsForm)
            : base(caption)
        {
            // The controls must exist before the theme is applied to them and before the caption
            // label is changed below.
            InitializeComponent();
            ThemeManager.ApplyThemeForUserControl(this, settingsForm.ColorTheme);

            labelCaption.Text = Caption;
            // Set after the theme call, so this color replaces the designer's DodgerBlue and any
            // background the theme gave the caption label.
            labelCaption.BackColor = System.Drawing.Color.FromArgb(0, 153, 255);
            this.Category = SettingsCategory.TextEditorInnoSetup;
        }

        public override void SaveChanges()
        {
            // Writes all eight checkboxes together, not only the ones that moved; when nothing
            // changed, no value is written, but base.SaveChanges still runs.
            if (WasChanged)
            {
                SettingsManager.Instance.SaveBool(SettingsPath.InnoSetup, SettingsValues.MatchBraces, checkBoxMatchBraces.Checked);
                SettingsManager.Instance.SaveBool(SettingsPath.InnoSetup, SettingsValues.HighlightWordUnderCursor, checkBoxHighlightWordUnderCursor.Checked);
                SettingsManager.Instance.SaveBool(SettingsPath.InnoSetup, SettingsValues.AutomaticOutlining, checkBoxAutomaticOutliningRegions.Checked);
                SettingsManager.Instance.SaveBool(SettingsPath.InnoSetup, SettingsValues.ShowParameterInfo, checkBoxParameterInfo.Checked);
                SettingsManager.Instance.SaveBool(SettingsPath.InnoSetup, SettingsValues.ParametersInNavigationBars, checkBoxParamsInNavBars.Checked);
                SettingsManager.Instance.SaveBool(SettingsPath.InnoSetup, SettingsValues.CodePreviewInReferences, checkBoxTooltipsInReferences.Checked);
                SettingsManager.Instance.SaveBool(SettingsPath.InnoSetup, SettingsValues.VariableTypeInNavBars, checkBoxVariableTypesInNavBars.Checked);
                SettingsManager.Instance.SaveBool(SettingsPath.InnoSetup, SettingsValues.QuickActionsSection, checkBoxQuickActionsSection.Checked);
            }

            base.SaveChanges();
        }

        /// <summary>
        /// Shared handler wired to all eight checkboxes, so any toggle marks the whole page as
        /// changed.
        /// </summary>
        private void checkBoxInnoSetupSettings_CheckedChanged(object sender, EventArgs e)
        {
            WasChanged = true;
        }

        private void PageEditor_Load(object sender, EventArgs e)
        {
            // The designer's Checked defaults (six on, two off) only matter until these loads
            // replace them. Assigning a value that differs from the current one raises
            // CheckedChanged, which sets WasChanged during loading.
            checkBoxMatchBraces.Checked = SettingsManager.Instance.LoadBool(SettingsPath.InnoSetup, SettingsValues.MatchBraces);
            checkBoxHighlightWordUnderCursor.Checked = SettingsManager.Instance.LoadBool(SettingsPath.InnoSetup, SettingsValues.HighlightWordUnderCursor);
            checkBoxAutomaticOutliningRegions.Checked = SettingsManager.Instance.LoadBool(SettingsPath.InnoSetup, SettingsValues.AutomaticOutlining);
            checkBoxParameterInfo.Checked = SettingsManager.Instance.LoadBool(SettingsPath.InnoSetup, SettingsValues.ShowParameterInfo);
            checkBoxParamsInNavBars.Checked = SettingsManager.Instance.LoadBool(SettingsPath.InnoSetup, SettingsValues.ParametersInNavigationBars);
            checkBoxTooltipsInReferences.Checked = SettingsManager.Instance.LoadBool(SettingsPath.InnoSetup, SettingsValues.CodePreviewInReferences);
            checkBoxVariableTypesInNavBars.Checked = SettingsManager.Instance.LoadBool(SettingsPath.InnoSetup, SettingsValues.VariableTypeInNavBars);
            checkBoxQuickActionsSection.Checked = SettingsManager.Instance.LoadBool(SettingsPath.InnoSetup, SettingsValues.QuickActionsSection);
            
            // Called after all eight loads, so it runs after any WasChanged set by those
            // assignments.
            base.SaveChanges();
        }

        private void linkLabelBracesHighlighting_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Starts the full address string as a process; the anchor picks the section on the
            // features page.
            System.Diagnostics.Process.Start(BaseWebsite + "features.html#braces-matching");
        }

        private void linkLabelWordHighlight_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start(BaseWebsite + "features.html#word-highlighting");
        }

        private void linkLabelAutomaticOutlining_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start(BaseWebsite + "features.html#automatic-outlining");
        }

        private void linkLabelParameterInfo_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start(BaseWebsite + "features.html#parameter-info");
        }

        /// <summary>
        /// Uses the same anchor as the variable-types link, so both open the same section.
        /// </summary>
        private void linkLabelParamsInNavBars_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start(BaseWebsite + "features.html#navigation-bars");
        }

        private void linkLabelTooltipsInReferences_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start(BaseWebsite + "features.html#find-references");
        }

        private void linkLabelVariableTypesInNavBars_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start(BaseWebsite + "features.html#navigation-bars");
        }

        private void linkLabelQuickActionsSection_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start(BaseWebsite + "features.html#quick-actions");
        }
    }
}
