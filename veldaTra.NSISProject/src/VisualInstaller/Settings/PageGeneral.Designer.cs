namespace VisualInstaller.Settings
{
    partial class PageGeneral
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
            this.linkLabelDarkTheme = new System.Windows.Forms.LinkLabel();
            this.checkBoxDarkTheme = new System.Windows.Forms.CheckBox();
            this.linkLabelColorizeErrors = new System.Windows.Forms.LinkLabel();
            this.checkBoxColorizeOutput = new System.Windows.Forms.CheckBox();
            this.buttonCheckNow = new System.Windows.Forms.Button();
            this.checkBoxCheckNewversion = new System.Windows.Forms.CheckBox();
            this.checkBoxShowTipOfTheDay = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelCaption
            // 
            this.labelCaption.BackColor = System.Drawing.Color.Black;
            this.labelCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelCaption.ForeColor = System.Drawing.Color.White;
            this.labelCaption.Location = new System.Drawing.Point(0, 0);
            this.labelCaption.Name = "labelCaption";
            this.labelCaption.Size = new System.Drawing.Size(402, 22);
            this.labelCaption.TabIndex = 0;
            this.labelCaption.Text = "General settings";
            this.labelCaption.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.linkLabelDarkTheme);
            this.groupBox1.Controls.Add(this.checkBoxDarkTheme);
            this.groupBox1.Controls.Add(this.linkLabelColorizeErrors);
            this.groupBox1.Controls.Add(this.checkBoxColorizeOutput);
            this.groupBox1.Controls.Add(this.buttonCheckNow);
            this.groupBox1.Controls.Add(this.checkBoxCheckNewversion);
            this.groupBox1.Controls.Add(this.checkBoxShowTipOfTheDay);
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(402, 317);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "groupBox1";
            // 
            // linkLabelDarkTheme
            // 
            this.linkLabelDarkTheme.AutoSize = true;
            this.linkLabelDarkTheme.Location = new System.Drawing.Point(296, 134);
            this.linkLabelDarkTheme.Name = "linkLabelDarkTheme";
            this.linkLabelDarkTheme.Size = new System.Drawing.Size(100, 13);
            this.linkLabelDarkTheme.TabIndex = 11;
            this.linkLabelDarkTheme.TabStop = true;
            this.linkLabelDarkTheme.Text = "more details (online)";
            this.linkLabelDarkTheme.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelDarkTheme_LinkClicked);
            // 
            // checkBoxDarkTheme
            // 
            this.checkBoxDarkTheme.AutoSize = true;
            this.checkBoxDarkTheme.Checked = true;
            this.checkBoxDarkTheme.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxDarkTheme.Location = new System.Drawing.Point(6, 133);
            this.checkBoxDarkTheme.Name = "checkBoxDarkTheme";
            this.checkBoxDarkTheme.Size = new System.Drawing.Size(281, 17);
            this.checkBoxDarkTheme.TabIndex = 10;
            this.checkBoxDarkTheme.Text = "&Apply Dark Theme colors to syntax highlighting and UI";
            this.checkBoxDarkTheme.UseVisualStyleBackColor = true;
            this.checkBoxDarkTheme.CheckedChanged += new System.EventHandler(this.checkBoxGeneral_CheckedChanged);
            // 
            // linkLabelColorizeErrors
            // 
            this.linkLabelColorizeErrors.AutoSize = true;
            this.linkLabelColorizeErrors.Location = new System.Drawing.Point(296, 102);
            this.linkLabelColorizeErrors.Name = "linkLabelColorizeErrors";
            this.linkLabelColorizeErrors.Size = new System.Drawing.Size(100, 13);
            this.linkLabelColorizeErrors.TabIndex = 9;
            this.linkLabelColorizeErrors.TabStop = true;
            this.linkLabelColorizeErrors.Text = "more details (online)";
            this.linkLabelColorizeErrors.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelColorizeErrors_LinkClicked);
            // 
            // checkBoxColorizeOutput
            // 
            this.checkBoxColorizeOutput.AutoSize = true;
            this.checkBoxColorizeOutput.Checked = true;
            this.checkBoxColorizeOutput.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxColorizeOutput.Location = new System.Drawing.Point(6, 101);
            this.checkBoxColorizeOutput.Name = "checkBoxColorizeOutput";
            this.checkBoxColorizeOutput.Size = new System.Drawing.Size(247, 17);
            this.checkBoxColorizeOutput.TabIndex = 8;
            this.checkBoxColorizeOutput.Text = "Colorize Errors and Warnings in &Output window";
            this.checkBoxColorizeOutput.UseVisualStyleBackColor = true;
            this.checkBoxColorizeOutput.CheckedChanged += new System.EventHandler(this.checkBoxGeneral_CheckedChanged);
            // 
            // buttonCheckNow
            // 
            this.buttonCheckNow.Location = new System.Drawing.Point(271, 65);
            this.buttonCheckNow.Name = "buttonCheckNow";
            this.buttonCheckNow.Size = new System.Drawing.Size(100, 23);
            this.buttonCheckNow.TabIndex = 7;
            this.buttonCheckNow.Text = "Check &now";
            this.buttonCheckNow.UseVisualStyleBackColor = true;
            this.buttonCheckNow.Click += new System.EventHandler(this.buttonCheckNow_Click);
            // 
            // checkBoxCheckNewversion
            // 
            this.checkBoxCheckNewversion.AutoSize = true;
            this.checkBoxCheckNewversion.Checked = true;
            this.checkBoxCheckNewversion.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxCheckNewversion.Location = new System.Drawing.Point(6, 69);
            this.checkBoxCheckNewversion.Name = "checkBoxCheckNewversion";
            this.checkBoxCheckNewversion.Size = new System.Drawing.Size(167, 17);
            this.checkBoxCheckNewversion.TabIndex = 6;
            this.checkBoxCheckNewversion.Text = "&Check new version on startup";
            this.checkBoxCheckNewversion.UseVisualStyleBackColor = true;
            this.checkBoxCheckNewversion.CheckedChanged += new System.EventHandler(this.checkBoxGeneral_CheckedChanged);
            // 
            // checkBoxShowTipOfTheDay
            // 
            this.checkBoxShowTipOfTheDay.AutoSize = true;
            this.checkBoxShowTipOfTheDay.Checked = true;
            this.checkBoxShowTipOfTheDay.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxShowTipOfTheDay.Location = new System.Drawing.Point(6, 37);
            this.checkBoxShowTipOfTheDay.Name = "checkBoxShowTipOfTheDay";
            this.checkBoxShowTipOfTheDay.Size = new System.Drawing.Size(203, 17);
            this.checkBoxShowTipOfTheDay.TabIndex = 5;
            this.checkBoxShowTipOfTheDay.Text = "&Show Tip Of the Day dialog at startup";
            this.checkBoxShowTipOfTheDay.UseVisualStyleBackColor = true;
            this.checkBoxShowTipOfTheDay.CheckedChanged += new System.EventHandler(this.checkBoxGeneral_CheckedChanged);
            // 
            // PageGeneral
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelCaption);
            this.Controls.Add(this.groupBox1);
            this.Name = "PageGeneral";
            this.Size = new System.Drawing.Size(402, 317);
            this.Load += new System.EventHandler(this.PageGeneral_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label labelCaption;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox checkBoxShowTipOfTheDay;
        private System.Windows.Forms.Button buttonCheckNow;
        private System.Windows.Forms.CheckBox checkBoxCheckNewversion;
        private System.Windows.Forms.CheckBox checkBoxColorizeOutput;
        private System.Windows.Forms.LinkLabel linkLabelColorizeErrors;
        private System.Windows.Forms.LinkLabel linkLabelDarkTheme;
        private System.Windows.Forms.CheckBox checkBoxDarkTheme;
    }
}
