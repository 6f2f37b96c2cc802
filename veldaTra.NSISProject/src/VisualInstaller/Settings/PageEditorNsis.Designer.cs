namespace VisualInstaller.Settings
{
    partial class PageEditorNsis
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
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

        private System.Windows.Forms.Label labelCaption;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox checkBoxMatchBraces;
        private System.Windows.Forms.CheckBox checkBoxHighlightWordUnderCursor;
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
    }
}
