/*
 * Collects files or a folder, a destination and a few options, and turns them into NSIS or Inno
 * Setup script lines for the callback given at construction. Browse runs the STA dialog wrappers
 * and stores the choice in Files or Folder, while the destination box keeps DestDir ending in a
 * separator. BuildScript reads those fields and the check boxes at the moment it is called. The
 * preview shows its output in the lower half of the form, which is revealed by doubling the height
 * and hidden by halving it. Browsing or changing any option or the destination collapses the
 * preview, so the next preview rebuilds the text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using VisualInstaller.Settings;

namespace calleFen.AllProjects.Extensions
{
	public partial class FileActionForm : Form
	{
        /// <summary>
        /// Picked from the dark-theme setting in the constructor and applied to this form there.
        /// </summary>
        public Theme ColorTheme;

		/// <summary>
		/// Chooses between file and folder mode for the labels, the visible options and
		/// BuildScript.
		/// </summary>
		private readonly AddMode mMode;
		/// <summary>
		/// Chooses NSIS or Inno Setup syntax in BuildScript and the default destination.
		/// </summary>
		private readonly InstallerType mType;
		/// <summary>
		/// Base folder for relative paths and the start folder given to the designer dialogs.
		/// </summary>
		private readonly string mScriptDir;
		// The designer's height is the expanded one, so the form starts as if the preview were shown.
		private bool mIsPreview = true;
		/// <summary>
		/// One tooltip shared by the relative-path check box and the selection label.
		/// </summary>
		private ToolTip mToolTip;

		/// <summary>
		/// Replaced as a whole on each successful file browse; only file mode reads it.
		/// </summary>
		public List<string> Files;
		/// <summary>
		/// Ends with a separator once set by a successful browse; null or empty makes BuildScript
		/// return an empty string in folder mode.
		/// </summary>
		public string Folder;
		/// <summary>
		/// Filled from the destination box on every text change and again on OK, always with a
		/// trailing separator.
		/// </summary>
		public string DestDir;

		public delegate void InsertScriptDelegate(string script);
		/// <summary>
		/// Receives the built script when OK is clicked.
		/// </summary>
		private InsertScriptDelegate _InsertScript;

		public FileActionForm(InsertScriptDelegate insertScript, AddMode mode, InstallerType type, string scriptDir)
		{
			// Must come first, because InitDialog sets properties on the designer controls.
			this.InitializeComponent();

			this._InsertScript = insertScript;

			this.mMode = mode;
			this.mType = type;
			this.mScriptDir = scriptDir;

			this.Files = new List<string>();

			// Runs after the mode, type and folder fields are stored, since it reads all three.
			this.InitDialog();

            this.ColorTheme = ThemeManager.GetTheme(SettingsManager.Instance.LoadBool(SettingsPath.General, SettingsValues.DarkTheme));
            ThemeManager.ApplyThemeForForm(this, this.ColorTheme);
		}

		private void InitDialog()
		{
			switch(this.mMode)
			{
				case AddMode.File:

					// File mode hides the three folder-only check boxes.
					this.Text               = "Visual & Installer - Add File(s)";
					this.labelSelect.Text   = "Select File(s) you want to add to your installer:";

					this.checkBoxListFiles.Visible  = false;
					this.checkBoxRecursive.Visible  = false;
					this.checkBoxFollowDestDir.Visible = false;

					this.openFileDialog.InitialDirectory = this.mScriptDir;

					break;

				case AddMode.Folder:

					// Folder mode shows listing and recursion; the hierarchy option appears only
					// when listing is checked.
					this.Text               = "Visual & Installer - Add Folder";
					this.labelSelect.Text   = "Select a Folder you want to add to your installer:";

					this.checkBoxListFiles.Visible  = true;
					this.checkBoxRecursive.Visible  = true;
					this.checkBoxFollowDestDir.Visible = false;

					this.folderBrowserDialog.SelectedPath = this.mScriptDir;

					break;
			}

			switch(this.mType)
			{
				case InstallerType.Nsis:

					// Setting the text raises TextChanged, which fills DestDir ("$INSTDIR" becomes
					// "$INSTDIR\") and makes the first HidePreview call that halves the form.
					this.textBoxDest.Text = "$INSTDIR";

					break;

				case InstallerType.InnoSetup:

					this.textBoxDest.Text = "{app}";

					break;
			}


			// Delays are in milliseconds: one second before showing, five seconds on screen.
			this.mToolTip = new ToolTip()
			{
				AutoPopDelay = 5000,
				InitialDelay = 1000,
				ReshowDelay  = 500,
				ShowAlways   = true
			};

			// Shows which folder relative paths will be computed against.
			this.mToolTip.SetToolTip(this.checkBoxRelative, string.Format("Script path: {0}", this.mScriptDir));

			// Halves the form only when neither type case changed the destination text; otherwise
			// the TextChanged handler already did and this call changes nothing.
			this.HidePreview();
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			// Normalised again here so the script uses exactly what the box holds now, e.g.
			// "{app}" becomes "{app}\" on Windows.
			this.DestDir = this.textBoxDest.Text;

			if(!this.DestDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				this.DestDir = this.DestDir + Path.DirectorySeparatorChar;
			}

			// The button's DialogResult, set in the designer, closes the form after this handler
			// returns.
			this._InsertScript(this.BuildScript());
		}

		public string[] ShowFileDialog()
		{
			// Copies the filter and title from the designer dialog and places the new one at this
			// form's top-left corner.
			OpenFileDialogSTA dialog = new OpenFileDialogSTA();

			dialog.Filter   = this.openFileDialog.Filter;
			dialog.Title    = this.openFileDialog.Title;
			dialog.StartupLocation = new Point(this.Location.X, this.Location.Y);

			// Any result other than OK, including a cancelled dialog, gives null.
			if(dialog.ShowDialog() != DialogResult.OK)
			{
				return null;
			}

		    return dialog.FilesPath;
		}

		public string ShowFolderDialog()
		{
		    // Opens at this form's top-left corner; any result other than OK gives null.
		    FolderBrowseDialogSTA dialog = new FolderBrowseDialogSTA();
		    dialog.StartupLocation = new Point(this.Location.X, this.Location.Y);

			if(dialog.ShowDialog() != DialogResult.OK)
			{
				return null;
			}

		    return dialog.SelectedPath;
		}

		private void buttonBrowse_Click(object sender, EventArgs e)
		{
			// Collapsed first, so a shown preview never refers to the previous selection.
			this.HidePreview();

			switch(this.mMode)
			{
				case AddMode.File:

					string[] files = this.ShowFileDialog();

					// A cancelled dialog leaves the earlier file list and label untouched.
					if(files != null)
					{
						this.Files.Clear();

						string tooltipText = string.Empty;

						foreach(string f in files)
						{
							this.Files.Add(f);

							// One path per line, listed under the "Files:" heading in the tooltip.
							tooltipText += f + Environment.NewLine;
						}

						this.labelFiles.Text = string.Format("{0} Files selected (move mouse over for details).", this.Files.Count);

						ToolTip toolTip = this.mToolTip;

						// The old text is cleared before the delays are reset and the new list is
						// set.
						toolTip.SetToolTip(this.labelFiles, null);

						toolTip.AutoPopDelay = 5000;
						toolTip.InitialDelay = 1000;
						toolTip.ReshowDelay  = 500;
						toolTip.ShowAlways   = true;
						toolTip.SetToolTip(this.labelFiles, string.Format("Files: {0}{1}", Environment.NewLine, tooltipText));
					}

					break;

				case AddMode.Folder:

					// A cancelled dialog sets Folder to null, so BuildScript returns an empty
					// string until another folder is chosen.
					this.Folder = this.ShowFolderDialog();

					if(!string.IsNullOrEmpty(this.Folder))
					{
						// "C:\data" becomes "C:\data\", which BuildScript relies on when it cuts
						// this prefix off file paths or appends a wildcard.
						if(!this.Folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
						{
							this.Folder = this.Folder + Path.DirectorySeparatorChar;
						}

						this.labelFiles.Text = string.Format("{0} Folder selected (move mouse over for details).", 1);

						ToolTip toolTip = this.mToolTip;

						toolTip.SetToolTip(this.labelFiles, null);

						toolTip.AutoPopDelay = 5000;
						toolTip.InitialDelay = 1000;
						toolTip.ReshowDelay  = 500;
						toolTip.ShowAlways   = true;
						toolTip.SetToolTip(this.labelFiles, string.Format("Folder: {0}", this.Folder));
					}

					break;
			}
		}

		private void HidePreview()
		{
			this.buttonPreview.Text             = "&Preview ⇊";

			// The form height is halved here, only while the preview is shown, and doubled in
			// ShowPreview. The first change in InitDialog collapses the designer's expanded size.
			if(this.mIsPreview)
			{
				this.Height          /= 2;
			}
			this.mIsPreview = false;
		}

		private void ShowPreview()
		{
			// Height is doubled so the read-only script box below the options comes into view.
			this.buttonPreview.Text             = "&Preview ⇈";

			this.mIsPreview = true;
			this.Height          *= 2;

			// Rebuilt on every show, so it reflects the options as they are now.
			this.textBoxScript.Text = this.BuildScript();
		}

		/// <summary>
		/// Builds the script text from the current fields. It returns an empty string for any mode
		/// or type not handled, and in folder mode while no folder is chosen.
		/// </summary>
		public string BuildScript()
		{
			// Every emitted line ends with a newline.
			string code = string.Empty;

			if(this.mMode == AddMode.Folder && string.IsNullOrEmpty(this.Folder))
			{
				return code;
			}

			switch(this.mType)
			{
				case InstallerType.Nsis:

					switch(this.mMode)
					{
						case AddMode.File:

							// One SetOutPath and then one File line per file; e.g. DestDir
							// "$INSTDIR\" and file "C:\a\b.txt" give SetOutPath "$INSTDIR\"
							// followed by File "C:\a\b.txt".
							code += string.Format("SetOutPath \"{0}\"", this.DestDir);
							code += Environment.NewLine;

							foreach(string f in this.Files)
							{
								code += string.Format("File \"{0}\"", this.checkBoxRelative.Checked ? GetRelativePath(f, this.mScriptDir) : f);
								code += Environment.NewLine;
							}

							break;

						case AddMode.Folder:

							code += string.Format("SetOutPath \"{0}\"", this.DestDir);
							code += Environment.NewLine;

							// Tracks the directory of the last SetOutPath written, so a new one is
							// emitted only when a file's target directory differs.
							var DestDirCurrent = this.DestDir;
							if(this.checkBoxListFiles.Checked)
							{
								var directoryFiles = Directory.GetFiles(this.Folder, "*.*", this.checkBoxRecursive.Checked ? System.IO.SearchOption.AllDirectories : System.IO.SearchOption.TopDirectoryOnly);
								var outputDir = this.DestDir;
								foreach (var filePath in directoryFiles)
								{
									if (this.checkBoxFollowDestDir.Checked)
									{
										// Keeps the file's subfolder under Folder: Folder
										// "C:\src\", DestDir "$INSTDIR\" and file
										// "C:\src\sub\x.dll" give "sub\x.dll", then "sub", then
										// "$INSTDIR\\sub".
										int IndexOfSourceFolder = filePath.IndexOf(this.Folder);
										if (IndexOfSourceFolder > -1)
										{
											IndexOfSourceFolder = IndexOfSourceFolder + this.Folder.Length;
											outputDir = filePath.Substring(IndexOfSourceFolder);
											IndexOfSourceFolder = outputDir.LastIndexOf('\\');
											if (IndexOfSourceFolder > -1)
											{
												outputDir = $"{this.DestDir}\\{(outputDir.Substring(0, outputDir.LastIndexOf('\\')))}";
											}
											else
											{
												outputDir = this.DestDir;
											}
										}
										else
										{
											outputDir = this.DestDir;
										}
									}
									else
									{
										outputDir = this.DestDir;
									}

									// Continuing the example, "$INSTDIR\\sub" becomes
									// "$INSTDIR\\sub\".
									if (!outputDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
									{
										outputDir = outputDir + Path.DirectorySeparatorChar;
									}
									// Collapses the doubled separator from the join, giving
									// "$INSTDIR\sub\"; a top-level file keeps DestDir and needs no
									// new SetOutPath.
									var outputFolderCleanup = outputDir.Replace(@"\\", Path.DirectorySeparatorChar.ToString());
									if(outputFolderCleanup != DestDirCurrent)
									{
										DestDirCurrent = outputFolderCleanup;
										// A blank line sets each new output directory group apart.
										code += Environment.NewLine;
										code += string.Format("SetOutPath \"{0}\"", DestDirCurrent);
										code += Environment.NewLine;
									}

									code += string.Format("File \"{0}\"", this.checkBoxRelative.Checked ? GetRelativePath(filePath, this.mScriptDir) : filePath);
									code += Environment.NewLine;
								}
							}
							else
							{
								// Without listing, one wildcard line covers the folder; e.g. File
								// /r "C:\src\*.*" when recursion is checked.
								code += string.Format("File{0} \"{1}*.*\"", this.checkBoxRecursive.Checked ? " /r" : "", this.checkBoxRelative.Checked ? GetRelativePath(this.Folder, this.mScriptDir) : this.Folder);
								code += Environment.NewLine;
							}
							

							break;
					}

					break;

				case InstallerType.InnoSetup:

					switch(this.mMode)
					{
						case AddMode.File:

							// One entry per file, each with the same DestDir and empty Flags.
							foreach(string f in this.Files)
							{
								code += string.Format("Source: \"{0}\"; DestDir: \"{1}\"; Flags: ;", this.checkBoxRelative.Checked ? GetRelativePath(f, this.mScriptDir) : f, this.DestDir);
								code += Environment.NewLine;
							}

							break;

						case AddMode.Folder:

							if(this.checkBoxListFiles.Checked)
							{
								string[] allFiles = Directory.GetFiles(this.Folder, "*.*", this.checkBoxRecursive.Checked ? System.IO.SearchOption.AllDirectories : System.IO.SearchOption.TopDirectoryOnly);
								// Each entry carries its own DestDir, so no grouping is tracked;
								// the earlier example gives "{app}\\sub\" here, since nothing
								// collapses separators.
								string DestDirCurrent = string.Empty;
								foreach (var filePath in allFiles)
								{
									if (this.checkBoxFollowDestDir.Checked)
									{
                                        int IndexOfSourceFolder = filePath.IndexOf(this.Folder);
                                        if (IndexOfSourceFolder > -1)
                                        {
                                            IndexOfSourceFolder = IndexOfSourceFolder + this.Folder.Length;
                                            DestDirCurrent = filePath.Substring(IndexOfSourceFolder);
                                            IndexOfSourceFolder = DestDirCurrent.LastIndexOf('\\');
                                            if (IndexOfSourceFolder > -1)
                                            {
                                                DestDirCurrent = $"{this.DestDir}\\{(DestDirCurrent.Substring(0, DestDirCurrent.LastIndexOf('\\')))}";
                                            }
                                            else
                                            {
                                                DestDirCurrent = this.DestDir;
                                            }
                                        }
                                        else
                                        {
                                            DestDirCurrent = this.DestDir;
                                        }
                                    }
									else
									{
										DestDirCurrent = this.DestDir;
									}
									if (!DestDirCurrent.EndsWith(Path.DirectorySeparatorChar.ToString()))
									{
										DestDirCurrent = DestDirCurrent + Path.DirectorySeparatorChar;
									}
								    code += string.Format("Source: \"{0}\"; DestDir: \"{1}\"; Flags: ;", this.checkBoxRelative.Checked ? GetRelativePath(filePath, this.mScriptDir) : filePath, DestDirCurrent);
									code += Environment.NewLine;
								}
							}
							else
							{
							    // A single wildcard entry; Flags holds recursesubdirs when
							    // recursion is checked and is otherwise empty.
							    code += string.Format(@"Source: ""{0}\*""; DestDir: ""{1}""; Flags: {2};", this.checkBoxRelative.Checked ? FileActionForm.GetRelativePath(this.Folder, this.mScriptDir) : this.Folder, this.DestDir, this.checkBoxRecursive.Checked ? "recursesubdirs" : "");
								code += Environment.NewLine;
							}

							break;
					}

					break;
			}

			return code;
		}

		private void buttonPreview_Click(object sender, EventArgs e)
		{
			// Toggles on the flag, so the height only ever alternates between halving and
			// doubling.
			if(!this.mIsPreview)
			{
				this.ShowPreview();
			}
			else
			{
				this.HidePreview();
			}
		}

		private void checkBoxAnyOption_CheckedChanged(object sender, EventArgs e)
		{
			// Shared by the relative-path, recursion and hierarchy check boxes.
			this.HidePreview();
		}

		private void textBoxDest_TextChanged(object sender, EventArgs e)
		{
			// Runs for every keystroke and also once during InitDialog.
			this.DestDir = this.textBoxDest.Text;

			if(!this.DestDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				this.DestDir = this.DestDir + Path.DirectorySeparatorChar;
			}

			this.HidePreview();
		}

		/// <summary>
		/// Both arguments must be absolute paths, because new Uri throws on a relative string.
		/// </summary>
		public static string GetRelativePath(string filespec, string folder)
		{
			Uri pathUri = new Uri(filespec);

			// Without the trailing separator, MakeRelativeUri would treat the folder's last
			// segment as a file name and resolve against its parent.
			if(!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				folder = folder + Path.DirectorySeparatorChar;
			}

			Uri folderUri = new Uri(folder);
			// E.g. folder "C:\proj\" and file "C:\proj\files\a b.txt" give "files/a%20b.txt",
			// which becomes "files\a b.txt".
			Uri relativeUri = folderUri.MakeRelativeUri(pathUri);
			// A file that has no path relative to the folder (another drive or share) keeps its own.
			return relativeUri.IsAbsoluteUri ? filespec : Uri.UnescapeDataString(relativeUri.ToString().Replace('/', Path.DirectorySeparatorChar));
		}

		private void checkBoxListFiles_CheckedChanged(object sender, EventArgs e)
		{
			this.HidePreview();
			// The hierarchy option only affects per-file listing, so it is visible only while
			// listing is checked.
			checkBoxFollowDestDir.Visible = this.checkBoxListFiles.Checked;
		}
	}
}
