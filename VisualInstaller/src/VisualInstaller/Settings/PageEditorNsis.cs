/*
 * Hosts the NSIS script editor options as one page of the settings dialog, backed by six boolean
 * values stored under SettingsPath.Nsis through SettingsManager.Instance. The Load handler copies
 * each stored value into its checkbox. Every checkbox's CheckedChanged sets WasChanged, and
 * SaveChanges writes all six values back only when that flag is set, then hands over to the base
 * page. Each "more details" link opens a page built from ProductWebsite plus a fixed anchor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VisualInstaller.Settings
{
    /// <summary>
    /// Settings dialog for NSIS script editor control
    /// </summary>
    public class PageEditorNsis : SettingsPage
    {
        /// <summary>
        /// Base address of the product website
        /// </summary>
        private const string ProductWebsite = "http://www.product-site.example/";

        // Control reference fields
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Caption strip at the top of the page; the constructor replaces its designer text and
        /// green background with Caption and an orange color.
        /// </summary>
        private System.Windows.Forms.Label labelCaption;
        private System.Windows.Forms.GroupBox groupBox1;
        /// <summary>
        /// The six checkboxes share checkBoxNsisSettings_CheckedChanged, and each one maps to one
        /// SettingsValues key; keep that pairing identical in PageEditor_Load and SaveChanges.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBoxMatchBraces;
        private System.Windows.Forms.CheckBox checkBoxHighlightWordUnderCursor;
        /// <summary>
        /// Each link label sits beside its checkbox at x=296 and opens its own anchor on the
        /// features page.
        /// </summary>
        private System.Windows.Forms.LinkLabel linkLabelAutomaticOutlining;
        private System.Windows.Forms.CheckBox checkBoxAutomaticOutliningRegions;
        private System.Windows.Forms.LinkLabel linkLabelWordHighlight;
        private System.Windows.Forms.LinkLabel linkLabelBracesHighlighting;
        private System.Windows.Forms.LinkLabel linkLabelTooltipsInReferences;
        private System.Windows.Forms.CheckBox checkBoxTooltipsInReferences;
        private System.Windows.Forms.LinkLabel linkLabelParameterInfo;
        private System.Windows.Forms.CheckBox checkBoxParameterInfo;
        private System.Windows.Forms.LinkLabel linkLabelQuickActionsSection;
        private System.Windows.Forms.CheckBox checkBoxQuickActionsSection;

        /// <summary>
        /// Construction method
        /// </summary>
        /// <param name="caption">string: Caption of settings page</param>
        /// <param name="settingsForm">Settings Form object</param>
        public PageEditorNsis(string caption, SettingsForm settingsForm)
            : base(caption)
        {
            #region Create controls
            // Create Main controls
            InitializeComponent();
            #endregion

            #region Apply theme
            // Apply theme
            ThemeManager.ApplyThemeForUserControl(this, settingsForm.ColorTheme);
            #endregion

            #region Set captions
            // Set captions
            this.labelCaption.Text = Caption;
            #endregion

            #region Line color
            // Line color
            this.labelCaption.BackColor = Color.FromArgb(246, 116, 51);
            #endregion

            #region Set category
            // Set category
            this.Category = SettingsCategory.TextEditorNsis;
            #endregion
        }

        /// <summary>
        /// Saves changes
        /// </summary>
        public override void SaveChanges()
        {
            #region Save changes
            // If any change was done
            if (WasChanged)
            {
                // All six values are written together, so changing a single box saves the current
                // state of every box.
                SettingsManager.Instance.SaveBool(SettingsPath.Nsis, SettingsValues.MatchBraces, checkBoxMatchBraces.Checked);
                SettingsManager.Instance.SaveBool(SettingsPath.Nsis, SettingsValues.HighlightWordUnderCursor, checkBoxHighlightWordUnderCursor.Checked);
                SettingsManager.Instance.SaveBool(SettingsPath.Nsis, SettingsValues.AutomaticOutlining, checkBoxAutomaticOutliningRegions.Checked);
                SettingsManager.Instance.SaveBool(SettingsPath.Nsis, SettingsValues.ShowParameterInfo, checkBoxParameterInfo.Checked);
                SettingsManager.Instance.SaveBool(SettingsPath.Nsis, SettingsValues.CodePreviewInReferences, checkBoxTooltipsInReferences.Checked);
                SettingsManager.Instance.SaveBool(SettingsPath.Nsis, SettingsValues.QuickActionsSection, checkBoxQuickActionsSection.Checked);
            }
            #endregion

            #region Save
            // Runs whether or not anything was written above, so the base page always gets its
            // save step.
            base.SaveChanges();
            #endregion
        }

        /// <summary>
        /// Settings value was changed
        /// </summary>
        private void checkBoxNsisSettings_CheckedChanged(object sender, EventArgs e)
        {
            // Raised by user clicks and also during PageEditor_Load whenever a loaded value
            // differs from a box's current state, so loading alone can set the flag.
            WasChanged = true;
        }

        /// <summary>
        /// Settings form was loaded.
        /// </summary>
        private void PageEditor_Load(object sender, EventArgs e)
        {
            // Assigning Checked raises CheckedChanged only when the value actually changes. For
            // example, MatchBraces starts checked from the designer, so a stored false fires the
            // handler and sets WasChanged, while a stored true does not.
            checkBoxMatchBraces.Checked = SettingsManager.Instance.LoadBool(SettingsPath.Nsis, SettingsValues.MatchBraces);
            checkBoxHighlightWordUnderCursor.Checked = SettingsManager.Instance.LoadBool(SettingsPath.Nsis, SettingsValues.HighlightWordUnderCursor);
            checkBoxAutomaticOutliningRegions.Checked = SettingsManager.Instance.LoadBool(SettingsPath.Nsis, SettingsValues.AutomaticOutlining);
            checkBoxParameterInfo.Checked = SettingsManager.Instance.LoadBool(SettingsPath.Nsis, SettingsValues.ShowParameterInfo);
            checkBoxTooltipsInReferences.Checked = SettingsManager.Instance.LoadBool(SettingsPath.Nsis, SettingsValues.CodePreviewInReferences);
            checkBoxQuickActionsSection.Checked = SettingsManager.Instance.LoadBool(SettingsPath.Nsis, SettingsValues.QuickActionsSection);
            // Called once per Load, after all six boxes have been filled from the stored settings.
            base.SaveChanges();
        }

        /// <summary>
        /// Highlight matched braces - more info link clicked
        /// </summary>
        private void linkLabelBracesHighlighting_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // string.Format yields ProductWebsite followed by "features.html#braces-matching", and
            // Process.Start hands that address to the shell's default handler.
            System.Diagnostics.Process.Start(string.Format("{0}features.html#braces-matching", ProductWebsite));
        }

        /// <summary>
        /// Word highlight info - more info link clicked
        /// </summary>
        private void linkLabelWordHighlight_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start(string.Format("{0}features.html#word-highlighting", ProductWebsite));
        }

        /// <summary>
        /// Automatic Outlining info - more info link clicked
        /// </summary>
        private void linkLabelAutomaticOutlining_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start(string.Format("{0}features.html#automatic-outlining", ProductWebsite));
        }

        /// <summary>
        /// Code Preview link clicked
        /// </summary>
        private void linkLabelTooltipsInReferences_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start(string.Format("{0}features.html#find-references", ProductWebsite));
        }

        /// <summary>
        /// Declaration Tip link clicked
        /// </summary>
        private void linkLabelParameterInfo_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start(string.Format("{0}features.html#parameter-info", ProductWebsite));
        }

        /// <summary>
        /// Quick Actions section link clicked
        /// </summary>
        private void linkLabelQuickActionsSection_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Follows the same pattern as the other links, using the quick-actions anchor.
            System.Diagnostics.Process.Start(string.Format("{0}features.html#quick-actions", ProductWebsite));
        }

        #region Component Designer generated code
        /// <summary>
        /// Disposes the designer container only on an explicit Dispose, when disposing is true, and
        /// then lets the base class release the control itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout is suspended while the twelve grouped controls are created and placed, then
        /// resumed at the end so only one layout pass runs. The boxes for braces, outlining,
        /// parameter info and references start checked and the other two start unchecked, until
        /// Load overwrites them.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelCaption = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.linkLabelQuickActionsSection = new System.Windows.Forms.LinkLabel();
            this.checkBoxQuickActionsSection = new System.Windows.Forms.CheckBox();
            this.linkLabelTooltipsInReferences = new System.Windows.Forms.LinkLabel();
            this.checkBoxTooltipsInReferences = new System.Windows.Forms.CheckBox();
            this.linkLabelWordHighlight = new System.Windows.Forms.LinkLabel();
            this.linkLabelBracesHighlighting = new System.Windows.Forms.LinkLabel();
            this.linkLabelAutomaticOutlining = new System.Windows.Forms.LinkLabel();
            this.checkBoxAutomaticOutliningRegions = new System.Windows.Forms.CheckBox();
            this.checkBoxHighlightWordUnderCursor = new System.Windows.Forms.CheckBox();
            this.checkBoxMatchBraces = new System.Windows.Forms.CheckBox();
            this.linkLabelParameterInfo = new System.Windows.Forms.LinkLabel();
            this.checkBoxParameterInfo = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelCaption
            // 
            this.labelCaption.BackColor = System.Drawing.Color.ForestGreen;
            this.labelCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelCaption.ForeColor = System.Drawing.Color.White;
            this.labelCaption.Location = new System.Drawing.Point(0, 0);
            this.labelCaption.Name = "labelCaption";
            this.labelCaption.Size = new System.Drawing.Size(402, 22);
            this.labelCaption.TabIndex = 0;
            this.labelCaption.Text = "NSIS settings";
            this.labelCaption.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.linkLabelQuickActionsSection);
            this.groupBox1.Controls.Add(this.checkBoxQuickActionsSection);
            this.groupBox1.Controls.Add(this.linkLabelTooltipsInReferences);
            this.groupBox1.Controls.Add(this.checkBoxTooltipsInReferences);
            this.groupBox1.Controls.Add(this.linkLabelWordHighlight);
            this.groupBox1.Controls.Add(this.linkLabelBracesHighlighting);
            this.groupBox1.Controls.Add(this.linkLabelAutomaticOutlining);
            this.groupBox1.Controls.Add(this.checkBoxAutomaticOutliningRegions);
            this.groupBox1.Controls.Add(this.checkBoxHighlightWordUnderCursor);
            this.groupBox1.Controls.Add(this.checkBoxMatchBraces);
            this.groupBox1.Controls.Add(this.linkLabelParameterInfo);
            this.groupBox1.Controls.Add(this.checkBoxParameterInfo);
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(402, 317);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "groupBox1";
            // 
            // linkLabelQuickActionsSection
            // 
            this.linkLabelQuickActionsSection.AutoSize = true;
            this.linkLabelQuickActionsSection.Location = new System.Drawing.Point(296, 198);
            this.linkLabelQuickActionsSection.Name = "linkLabelQuickActionsSection";
            this.linkLabelQuickActionsSection.Size = new System.Drawing.Size(100, 13);
            this.linkLabelQuickActionsSection.TabIndex = 20;
            this.linkLabelQuickActionsSection.TabStop = true;
            this.linkLabelQuickActionsSection.Text = "more details (online)";
            this.linkLabelQuickActionsSection.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelQuickActionsSection_LinkClicked);
            // 
            // checkBoxQuickActionsSection
            // 
            this.checkBoxQuickActionsSection.AutoSize = true;
            this.checkBoxQuickActionsSection.Location = new System.Drawing.Point(6, 197);
            this.checkBoxQuickActionsSection.Name = "checkBoxQuickActionsSection";
            this.checkBoxQuickActionsSection.Size = new System.Drawing.Size(193, 17);
            this.checkBoxQuickActionsSection.TabIndex = 19;
            this.checkBoxQuickActionsSection.Text = "Enable &Quick Actions for Section(s)";
            this.checkBoxQuickActionsSection.UseVisualStyleBackColor = true;
            this.checkBoxQuickActionsSection.CheckedChanged += new System.EventHandler(this.checkBoxNsisSettings_CheckedChanged);
            // 
            // linkLabelTooltipsInReferences
            // 
            this.linkLabelTooltipsInReferences.AutoSize = true;
            this.linkLabelTooltipsInReferences.Location = new System.Drawing.Point(296, 166);
            this.linkLabelTooltipsInReferences.Name = "linkLabelTooltipsInReferences";
            this.linkLabelTooltipsInReferences.Size = new System.Drawing.Size(100, 13);
            this.linkLabelTooltipsInReferences.TabIndex = 18;
            this.linkLabelTooltipsInReferences.TabStop = true;
            this.linkLabelTooltipsInReferences.Text = "more details (online)";
            this.linkLabelTooltipsInReferences.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelTooltipsInReferences_LinkClicked);
            // 
            // checkBoxTooltipsInReferences
            // 
            this.checkBoxTooltipsInReferences.AutoSize = true;
            this.checkBoxTooltipsInReferences.Checked = true;
            this.checkBoxTooltipsInReferences.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxTooltipsInReferences.Location = new System.Drawing.Point(6, 165);
            this.checkBoxTooltipsInReferences.Name = "checkBoxTooltipsInReferences";
            this.checkBoxTooltipsInReferences.Size = new System.Drawing.Size(286, 17);
            this.checkBoxTooltipsInReferences.TabIndex = 17;
            this.checkBoxTooltipsInReferences.Text = "&Show script preview in Find References dialog (tooltips)";
            this.checkBoxTooltipsInReferences.UseVisualStyleBackColor = true;
            this.checkBoxTooltipsInReferences.CheckedChanged += new System.EventHandler(this.checkBoxNsisSettings_CheckedChanged);
            // 
            // linkLabelWordHighlight
            // 
            this.linkLabelWordHighlight.AutoSize = true;
            this.linkLabelWordHighlight.Location = new System.Drawing.Point(296, 70);
            this.linkLabelWordHighlight.Name = "linkLabelWordHighlight";
            this.linkLabelWordHighlight.Size = new System.Drawing.Size(100, 13);
            this.linkLabelWordHighlight.TabIndex = 10;
            this.linkLabelWordHighlight.TabStop = true;
            this.linkLabelWordHighlight.Text = "more details (online)";
            this.linkLabelWordHighlight.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelWordHighlight_LinkClicked);
            // 
            // linkLabelBracesHighlighting
            // 
            this.linkLabelBracesHighlighting.AutoSize = true;
            this.linkLabelBracesHighlighting.Location = new System.Drawing.Point(296, 38);
            this.linkLabelBracesHighlighting.Name = "linkLabelBracesHighlighting";
            this.linkLabelBracesHighlighting.Size = new System.Drawing.Size(100, 13);
            this.linkLabelBracesHighlighting.TabIndex = 9;
            this.linkLabelBracesHighlighting.TabStop = true;
            this.linkLabelBracesHighlighting.Text = "more details (online)";
            this.linkLabelBracesHighlighting.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelBracesHighlighting_LinkClicked);
            // 
            // linkLabelAutomaticOutlining
            // 
            this.linkLabelAutomaticOutlining.AutoSize = true;
            this.linkLabelAutomaticOutlining.Location = new System.Drawing.Point(296, 102);
            this.linkLabelAutomaticOutlining.Name = "linkLabelAutomaticOutlining";
            this.linkLabelAutomaticOutlining.Size = new System.Drawing.Size(100, 13);
            this.linkLabelAutomaticOutlining.TabIndex = 8;
            this.linkLabelAutomaticOutlining.TabStop = true;
            this.linkLabelAutomaticOutlining.Text = "more details (online)";
            this.linkLabelAutomaticOutlining.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelAutomaticOutlining_LinkClicked);
            // 
            // checkBoxAutomaticOutliningRegions
            // 
            this.checkBoxAutomaticOutliningRegions.AutoSize = true;
            this.checkBoxAutomaticOutliningRegions.Checked = true;
            this.checkBoxAutomaticOutliningRegions.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxAutomaticOutliningRegions.Location = new System.Drawing.Point(6, 101);
            this.checkBoxAutomaticOutliningRegions.Name = "checkBoxAutomaticOutliningRegions";
            this.checkBoxAutomaticOutliningRegions.Size = new System.Drawing.Size(222, 17);
            this.checkBoxAutomaticOutliningRegions.TabIndex = 7;
            this.checkBoxAutomaticOutliningRegions.Text = "Automatic Outlining regions (Code folding)";
            this.checkBoxAutomaticOutliningRegions.UseVisualStyleBackColor = true;
            this.checkBoxAutomaticOutliningRegions.CheckedChanged += new System.EventHandler(this.checkBoxNsisSettings_CheckedChanged);
            // 
            // checkBoxHighlightWordUnderCursor
            // 
            this.checkBoxHighlightWordUnderCursor.AutoSize = true;
            this.checkBoxHighlightWordUnderCursor.Location = new System.Drawing.Point(6, 69);
            this.checkBoxHighlightWordUnderCursor.Name = "checkBoxHighlightWordUnderCursor";
            this.checkBoxHighlightWordUnderCursor.Size = new System.Drawing.Size(239, 17);
            this.checkBoxHighlightWordUnderCursor.TabIndex = 6;
            this.checkBoxHighlightWordUnderCursor.Text = "Highlight all occurences of &word under cursor";
            this.checkBoxHighlightWordUnderCursor.UseVisualStyleBackColor = true;
            this.checkBoxHighlightWordUnderCursor.CheckedChanged += new System.EventHandler(this.checkBoxNsisSettings_CheckedChanged);
            // 
            // checkBoxMatchBraces
            // 
            this.checkBoxMatchBraces.AutoSize = true;
            this.checkBoxMatchBraces.Checked = true;
            this.checkBoxMatchBraces.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxMatchBraces.Location = new System.Drawing.Point(6, 37);
            this.checkBoxMatchBraces.Name = "checkBoxMatchBraces";
            this.checkBoxMatchBraces.Size = new System.Drawing.Size(238, 17);
            this.checkBoxMatchBraces.TabIndex = 5;
            this.checkBoxMatchBraces.Text = "&Highlight matched braces \"( )\", \"{ }\" and \"[ ]\"";
            this.checkBoxMatchBraces.UseVisualStyleBackColor = true;
            this.checkBoxMatchBraces.CheckedChanged += new System.EventHandler(this.checkBoxNsisSettings_CheckedChanged);
            // 
            // linkLabelParameterInfo
            // 
            this.linkLabelParameterInfo.AutoSize = true;
            this.linkLabelParameterInfo.Location = new System.Drawing.Point(296, 134);
            this.linkLabelParameterInfo.Name = "linkLabelParameterInfo";
            this.linkLabelParameterInfo.Size = new System.Drawing.Size(100, 13);
            this.linkLabelParameterInfo.TabIndex = 14;
            this.linkLabelParameterInfo.TabStop = true;
            this.linkLabelParameterInfo.Text = "more details (online)";
            this.linkLabelParameterInfo.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelParameterInfo_LinkClicked);
            // 
            // checkBoxParameterInfo
            // 
            this.checkBoxParameterInfo.AutoSize = true;
            this.checkBoxParameterInfo.Checked = true;
            this.checkBoxParameterInfo.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxParameterInfo.Location = new System.Drawing.Point(6, 133);
            this.checkBoxParameterInfo.Name = "checkBoxParameterInfo";
            this.checkBoxParameterInfo.Size = new System.Drawing.Size(131, 17);
            this.checkBoxParameterInfo.TabIndex = 13;
            this.checkBoxParameterInfo.Text = "&Enable Parameter Info";
            this.checkBoxParameterInfo.UseVisualStyleBackColor = true;
            this.checkBoxParameterInfo.CheckedChanged += new System.EventHandler(this.checkBoxNsisSettings_CheckedChanged);
            // 
            // PageEditorNsis
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelCaption);
            this.Controls.Add(this.groupBox1);
            this.Name = "PageEditorNsis";
            this.Size = new System.Drawing.Size(402, 317);
            this.Load += new System.EventHandler(this.PageEditor_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
