namespace calleFen.AllProjects.Extensions
{
	partial class FileActionForm
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if(disposing && (this.components != null))
			{
				this.components.Dispose();
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileActionForm));
			this.labelSelect = new System.Windows.Forms.Label();
			this.buttonBrowse = new System.Windows.Forms.Button();
			this.labelFiles = new System.Windows.Forms.Label();
			this.labelDest = new System.Windows.Forms.Label();
			this.textBoxDest = new System.Windows.Forms.TextBox();
			this.checkBoxRelative = new System.Windows.Forms.CheckBox();
			this.checkBoxListFiles = new System.Windows.Forms.CheckBox();
			this.checkBoxRecursive = new System.Windows.Forms.CheckBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.buttonPreview = new System.Windows.Forms.Button();
			this.textBoxScript = new System.Windows.Forms.TextBox();
			this.checkBoxFollowDestDir = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// labelSelect
			// 
			this.labelSelect.AutoSize = true;
			this.labelSelect.Location = new System.Drawing.Point(13, 13);
			this.labelSelect.Name = "labelSelect";
			this.labelSelect.Size = new System.Drawing.Size(219, 13);
			this.labelSelect.TabIndex = 0;
			this.labelSelect.Text = "Select file(s) you want to add to your installer:";
			// 
			// buttonBrowse
			// 
			this.buttonBrowse.Location = new System.Drawing.Point(363, 8);
			this.buttonBrowse.Name = "buttonBrowse";
			this.buttonBrowse.Size = new System.Drawing.Size(36, 23);
			this.buttonBrowse.TabIndex = 1;
			this.buttonBrowse.Text = "...";
			this.buttonBrowse.UseVisualStyleBackColor = true;
			this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
			// 
			// labelFiles
			// 
			this.labelFiles.AutoSize = true;
			this.labelFiles.Location = new System.Drawing.Point(13, 37);
			this.labelFiles.Name = "labelFiles";
			this.labelFiles.Size = new System.Drawing.Size(241, 13);
			this.labelFiles.TabIndex = 2;
			this.labelFiles.Text = "Nothing is selected (move mouse over for details).";
			// 
			// labelDest
			// 
			this.labelDest.AutoSize = true;
			this.labelDest.Location = new System.Drawing.Point(13, 77);
			this.labelDest.Name = "labelDest";
			this.labelDest.Size = new System.Drawing.Size(106, 13);
			this.labelDest.TabIndex = 3;
			this.labelDest.Text = "Destination directory:";
			// 
			// textBoxDest
			// 
			this.textBoxDest.Location = new System.Drawing.Point(255, 74);
			this.textBoxDest.Name = "textBoxDest";
			this.textBoxDest.Size = new System.Drawing.Size(144, 20);
			this.textBoxDest.TabIndex = 4;
			this.textBoxDest.TextChanged += new System.EventHandler(this.textBoxDest_TextChanged);
			// 
			// checkBoxRelative
			// 
			this.checkBoxRelative.AutoSize = true;
			this.checkBoxRelative.Location = new System.Drawing.Point(16, 119);
			this.checkBoxRelative.Name = "checkBoxRelative";
			this.checkBoxRelative.Size = new System.Drawing.Size(247, 17);
			this.checkBoxRelative.TabIndex = 5;
			this.checkBoxRelative.Text = "&Convert path(s) to relative (to the current script)";
			this.checkBoxRelative.UseVisualStyleBackColor = true;
			this.checkBoxRelative.CheckedChanged += new System.EventHandler(this.checkBoxAnyOption_CheckedChanged);
			// 
			// checkBoxListFiles
			// 
			this.checkBoxListFiles.AutoSize = true;
			this.checkBoxListFiles.Location = new System.Drawing.Point(16, 142);
			this.checkBoxListFiles.Name = "checkBoxListFiles";
			this.checkBoxListFiles.Size = new System.Drawing.Size(178, 17);
			this.checkBoxListFiles.TabIndex = 6;
			this.checkBoxListFiles.Text = "&List files in the Folder individually";
			this.checkBoxListFiles.UseVisualStyleBackColor = true;
			this.checkBoxListFiles.CheckedChanged += new System.EventHandler(this.checkBoxListFiles_CheckedChanged);
			// 
			// checkBoxRecursive
			// 
			this.checkBoxRecursive.AutoSize = true;
			this.checkBoxRecursive.Location = new System.Drawing.Point(16, 165);
			this.checkBoxRecursive.Name = "checkBoxRecursive";
			this.checkBoxRecursive.Size = new System.Drawing.Size(74, 17);
			this.checkBoxRecursive.TabIndex = 7;
			this.checkBoxRecursive.Text = "&Recursive";
			this.checkBoxRecursive.UseVisualStyleBackColor = true;
			this.checkBoxRecursive.CheckedChanged += new System.EventHandler(this.checkBoxAnyOption_CheckedChanged);
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(324, 182);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 8;
			this.buttonOK.Text = "&OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// openFileDialog
			// 
			this.openFileDialog.Filter = "All files (*.*)|*.*";
			this.openFileDialog.Multiselect = true;
			this.openFileDialog.ShowHelp = true;
			// 
			// folderBrowserDialog
			// 
			this.folderBrowserDialog.ShowNewFolderButton = false;
			// 
			// buttonPreview
			// 
			this.buttonPreview.Location = new System.Drawing.Point(243, 182);
			this.buttonPreview.Name = "buttonPreview";
			this.buttonPreview.Size = new System.Drawing.Size(75, 23);
			this.buttonPreview.TabIndex = 9;
			this.buttonPreview.Text = "&Preview ⇊";
			this.buttonPreview.UseVisualStyleBackColor = true;
			this.buttonPreview.Click += new System.EventHandler(this.buttonPreview_Click);
			// 
			// textBoxScript
			// 
			this.textBoxScript.Location = new System.Drawing.Point(16, 219);
			this.textBoxScript.Multiline = true;
			this.textBoxScript.Name = "textBoxScript";
			this.textBoxScript.ReadOnly = true;
			this.textBoxScript.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBoxScript.Size = new System.Drawing.Size(383, 242);
			this.textBoxScript.TabIndex = 10;
			this.textBoxScript.WordWrap = false;
			// 
			// checkBoxFollowDestDir
			// 
			this.checkBoxFollowDestDir.AutoSize = true;
			this.checkBoxFollowDestDir.Location = new System.Drawing.Point(16, 188);
			this.checkBoxFollowDestDir.Name = "checkBoxFollowDestDir";
			this.checkBoxFollowDestDir.Size = new System.Drawing.Size(204, 17);
			this.checkBoxFollowDestDir.TabIndex = 11;
			this.checkBoxFollowDestDir.Text = "&Follow source hierarchy in Destination";
			this.checkBoxFollowDestDir.UseVisualStyleBackColor = true;
			this.checkBoxFollowDestDir.CheckedChanged += new System.EventHandler(this.checkBoxAnyOption_CheckedChanged);
			// 
			// FileActionForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(411, 217);
			this.Controls.Add(this.checkBoxFollowDestDir);
			this.Controls.Add(this.textBoxScript);
			this.Controls.Add(this.buttonPreview);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.checkBoxRecursive);
			this.Controls.Add(this.checkBoxListFiles);
			this.Controls.Add(this.checkBoxRelative);
			this.Controls.Add(this.textBoxDest);
			this.Controls.Add(this.labelDest);
			this.Controls.Add(this.labelFiles);
			this.Controls.Add(this.buttonBrowse);
			this.Controls.Add(this.labelSelect);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.HelpButton = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(16, 256);
			this.Name = "FileActionForm";
			this.Text = "Visual & Installer - Add File(s) / Folder(s)";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.Label labelSelect;
		private System.Windows.Forms.Button buttonBrowse;
		private System.Windows.Forms.Label labelFiles;
		private System.Windows.Forms.Label labelDest;
		private System.Windows.Forms.TextBox textBoxDest;
		private System.Windows.Forms.CheckBox checkBoxRelative;
		private System.Windows.Forms.CheckBox checkBoxListFiles;
		private System.Windows.Forms.CheckBox checkBoxRecursive;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
		private System.Windows.Forms.Button buttonPreview;
		private System.Windows.Forms.TextBox textBoxScript;
		private System.Windows.Forms.CheckBox checkBoxFollowDestDir;
	}
}
