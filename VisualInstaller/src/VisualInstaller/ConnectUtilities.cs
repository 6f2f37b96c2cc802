/*
 * Helpers for a Visual Studio add-in that work on command bars, the Solution Explorer selection
 * and the active document through EnvDTE. They convert a selected .vdproj setup project to an Inno
 * Setup or NSIS script and insert message-box code into .nsi, .nsh or .iss documents. They also
 * create a project around an existing script and add the files that script includes. Command bar
 * placement is kept in application settings under keys derived from the bar's name. Most commands
 * report failures by trace output or message boxes rather than throwing.
 */
namespace VisualInstaller
{
    using System;
    using System.Collections.Generic;
    using EnvDTE;
    using System.Windows.Forms;
    using Microsoft.VisualStudio.CommandBars;
    using EnvDTE80;
    using SetupProjectConverter;
    using veldaTra.Helpers;
    using VisualInstaller.Properties;
    using System.IO;
    using System.Diagnostics;
    using System.Linq;
    using System.Text.RegularExpressions;

    public static class ConnectUtilities
    {
        /// <summary>
        /// Writes diagnostics to the trace: for every control whose caption contains the search
        /// text, it logs the bar's name and all captions on that bar. A bar with several matching
        /// controls is logged once per match. Any exception only has its message traced.
        /// </summary>
        public static void GetCommandBarNameByControlCaption(ref DTE applicationObject, string captionToSearch)
        {
            Solution2 solution = (Solution2)applicationObject.Solution;
            DTE2 _applicationObject = (DTE2)solution.DTE;
            Microsoft.VisualStudio.CommandBars.CommandBars _commandBars = (CommandBars)applicationObject.CommandBars;
            try
            {
                foreach (CommandBar cBar in _commandBars)
                {
                    foreach (CommandBarControl ctrl in cBar.Controls)
                    {
                        if ((ctrl.Caption == captionToSearch) || (ctrl.Caption.Contains(captionToSearch)))
                        {
                            Trace.WriteLine("[VisualInstaller] GetCommandBarNameByControlCaption()");
                            Trace.WriteLine("Candidate CommandBar Name: '" + cBar.Name + "'");
                            Trace.WriteLine("Captions on this command bar:");
                            foreach (CommandBarControl ctrl2 in cBar.Controls)
                            {
                                Trace.WriteLine(" '" + ctrl2.Caption + "'");
                            }
                        }
                    }
                }
            }
            catch(Exception exc)
            {
                Trace.WriteLine(exc.Message);
            }
        }

        public static void ShowTipOfTheDay()
        {
            ApplicationUpdater updater = new ApplicationUpdater();
            updater.ShowTipOfTheDay();
        }

        public static void ShowSettings()
        {
            ApplicationUpdater updater = new ApplicationUpdater();
            updater.ShowSettingsDialog();
        }

        /// <summary>
        /// Derives the settings prefix from the bar name. For example, "Visual Installer - My Bar"
        /// becomes "My_Bar", because +2 skips the "- " after the dash. A name without '-' gives
        /// IndexOf -1, so only the first character is dropped. Each of the three keys must exist as
        /// a defined setting.
        /// </summary>
        public static void SaveCommandBarSettings(ref CommandBar commandBar)
        {
            // get command bar name
            string commandBarName = commandBar.Name.Substring(commandBar.Name.IndexOf('-') + 2).Replace(' ', '_');
            // save it's (1) visibility status, (2) position and (3) row index
            Properties.Settings.Default[commandBarName + "_CommandBar_Visible"] = commandBar.Visible;
            Properties.Settings.Default[commandBarName + "_CommandBar_Position"] = (int)commandBar.Position;
            Properties.Settings.Default[commandBarName + "_CommandBar_RowIndex"] = commandBar.RowIndex;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Uses the same name-to-key rule as SaveCommandBarSettings, so a bar saved there is
        /// restored here.
        /// </summary>
        public static void LoadCommandBarSettings(ref CommandBar commandBar)
        {
            // get command bar name
            string commandBarName = commandBar.Name.Substring(commandBar.Name.IndexOf('-') + 2).Replace(' ', '_');
            // restore it's (1) position, (2) row index and (3) visibility status 
            MsoBarPosition position = (MsoBarPosition)(Properties.Settings.Default[commandBarName + "_CommandBar_Position"]);
            commandBar.Position = position;
            int rowIndex = Convert.ToInt32(Properties.Settings.Default[commandBarName + "_CommandBar_RowIndex"]);
            commandBar.RowIndex = rowIndex;
            bool visible = Convert.ToBoolean(Properties.Settings.Default[commandBarName + "_CommandBar_Visible"]);
            commandBar.Visible = visible;
        }

        /// <summary>
        /// Searches only the direct popup controls of the parent bar and returns the first whose
        /// sub-bar name matches exactly, or null if none does.
        /// </summary>
        public static CommandBar GetCommandBarByName(ref CommandBar parentCommandBar, string commandBarName)
        {
            CommandBar commandBar = null;
            CommandBarPopup popup = null;
            foreach (CommandBarControl cbControl in parentCommandBar.Controls)
            {
                if (cbControl.Type == MsoControlType.msoControlPopup)
                {
                    popup = (CommandBarPopup)cbControl;
                    if (popup.CommandBar.Name == commandBarName)
                    {
                        commandBar = popup.CommandBar;
                        break;
                    }
                }
            }
            return commandBar;
        }

        /// <summary>
        /// Returns the first direct button whose caption equals the given text exactly, or null if
        /// none does. Other control types are ignored.
        /// </summary>
        public static CommandBarButton GetCommandBarButtonByCaption(ref CommandBar parentCommandBar, string buttonCaption)
        {
            CommandBarButton btn = null;
            CommandBarButton tmpBtn = null;
            foreach (CommandBarControl ctrl in parentCommandBar.Controls)
            {
                if (ctrl.Type == MsoControlType.msoControlButton)
                {
                    tmpBtn = (CommandBarButton)ctrl;
                    if (tmpBtn.Caption == buttonCaption)
                    {
                        btn = tmpBtn;
                        break;
                    }
                }
            }
            return btn;
        }

        /// <summary>
        /// Finds the path of a setup project from the Solution Explorer selection and runs the
        /// converter on it, producing Inno Setup output when isInnoSetup is true and NSIS output
        /// otherwise. Conversion starts only when a path was found and the file exists.
        /// </summary>
        public static void ExecConvertVdProjectCommand(ref DTE applicationObject, bool isInnoSetup)
        {
            string selectedProjectPath = null;
            try
            {
                Window w = applicationObject.Windows.Item(EnvDTE.Constants.vsWindowKindSolutionExplorer);
                if (w != null)
                {
                    UIHierarchy hier = (UIHierarchy)w.Object;
                    if (hier != null)
                    {
                        object[] items = (object[])hier.SelectedItems;
                        foreach (UIHierarchyItem item in items)
                        {
                            // Visual Installer Project Selected from Add Existing Projects                                                        
                            if (item.Object is Project)
                            {
                                Project project = item.Object as Project;
                                // A project counts as a setup project if either name has
                                // Contains_IC ".vdproj" or its Kind equals the setup project GUID.
                                if (project.FullName.Contains_IC(".vdproj") ||
                                    project.UniqueName.Contains_IC(".vdproj") ||
                                    (string.Compare(project.Kind, ProjectsGuids.guidVdSetupProject, true) == 0))
                                {
                                    selectedProjectPath = project.FullName;
                                    // found an existing vdproj?
                                    if (selectedProjectPath.Contains_IC(".vdproj") == true)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        // When FullName does not show the .vdproj file, the path
                                        // is rebuilt from the solution folder. For example,
                                        // C:\Src\App.sln with UniqueName "Setup\Setup.vdproj"
                                        // gives C:\Src\Setup\Setup.vdproj.
                                        Solution2 _solution = (Solution2)applicationObject.Solution;
                                        FileInfo fi = new FileInfo(_solution.FullName);
                                        selectedProjectPath = fi.DirectoryName + "\\" + project.UniqueName;
                                        break;
                                    }
                                }

                            }
                            else if (!(item.Object is ProjectItem))
                            {
                                // A selected node that is neither a Project nor a ProjectItem is
                                // matched against unmodeled solution projects by name. The break
                                // leaves only the project loop, so a later selected item can still
                                // replace the path.
                                Solution2 _solution = (Solution2)applicationObject.Solution;
                                foreach (Project project in _solution.Projects)
                                {
                                    if (project.Kind == EnvDTE.Constants.vsProjectKindUnmodeled)
                                    {
                                        if (project.Name.Contains(item.Name))
                                        {
                                            if (project.Name.Contains_IC(".vdproj") || project.UniqueName.Contains_IC(".vdproj"))
                                            {
                                                FileInfo fi = new FileInfo(_solution.FullName);
                                                selectedProjectPath = fi.DirectoryName + "\\" + project.UniqueName;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if ((string.IsNullOrEmpty(selectedProjectPath) == false) && (System.IO.File.Exists(selectedProjectPath)))
                {
                    SetupProjectConverterApp app = new SetupProjectConverterApp(selectedProjectPath, InputProject.VdProject, isInnoSetup ? OutputProject.InnoSetup : OutputProject.Nsis);
                    try
                    {
                        // On failure the message is added to the converter's progress dialog and
                        // its button is enabled, so the dialog can still be closed.
                        app.ConvertProject();
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("[VisualInstaller] ExecConvertVdProjectCommand() - ConvertProject: " + ex.Message);
                        app.ProgressMessageAppend("Exception: " + ex.Message);
                        app.ProgressDialog.EnableButton(true);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[VisualInstaller] ExecConvertVdProjectCommand(): " + e.Message);
            }
        }

        /// <summary>
        /// Chooses the NSIS or Inno Setup form from the active document's extension. Other
        /// documents, or a cancelled form, leave the text untouched.
        /// </summary>
        public static void ExecMessageBoxTemplateCommand(ref DTE applicationObject)
        {
            Solution2 _solution = (Solution2)applicationObject.Solution;
            DTE2 _applicationObject = (DTE2)_solution.DTE;
            if (_applicationObject == null) return;
            if (_applicationObject.ActiveDocument == null) return;
            string[] result = null;

            if (string.IsNullOrEmpty(_applicationObject.ActiveDocument.FullName) == false)
            {
                if (_applicationObject.ActiveDocument.FullName.Contains_IC(".nsi") || _applicationObject.ActiveDocument.FullName.Contains_IC(".nsh"))
                {
                    MsgBoxForm form = new MsgBoxForm();
                    form.InitializeAsNSIS();
                    if (form.ShowDialog() == DialogResult.OK)
                    {
                        result = form.GetResultCode();
                    }
                }
                else if (_applicationObject.ActiveDocument.FullName.Contains_IC(".iss"))
                {
                    MsgBoxForm form = new MsgBoxForm();
                    form.InitializeAsInnoSetup();
                    if (form.ShowDialog() == DialogResult.OK)
                    {
                        result = form.GetResultCode();
                    }
                }

                if (result != null)
                {
                    TextSelection tSel = (TextSelection)_applicationObject.ActiveDocument.Selection;
                    if (tSel != null)
                    {
                        // Each returned line is inserted at the caret and followed by a new line.
                        // CollapseToEnd keeps the caret after the inserted text, so lines appear
                        // in order.
                        foreach (string line in result)
                        {
                            tSel.Insert(line, (int)vsInsertFlags.vsInsertFlagsCollapseToEnd);
                            tSel.NewLine(1);
                        }
                    }
                }
            }
        }

        public static void ExecCreateProjectFromScriptCommand(ref DTE applicationObject, bool isInnoSetup, bool isNsis)
        {
            Solution2 _solution = (Solution2)applicationObject.Solution;
            DTE2 _applicationObject = (DTE2)_solution.DTE;

            System.Windows.Forms.OpenFileDialog fd = new System.Windows.Forms.OpenFileDialog();
            fd.Multiselect = false;
            // If neither flag is set, Filter keeps its default value.
            if (isInnoSetup && isNsis)
                fd.Filter = "Inno Setup Scripts (*.iss)|*.iss|NSIS Scripts (*.nsi)|*.nsi";
            else
            {
                if (isInnoSetup)
                    fd.Filter = "Inno Setup Scripts (*.iss)|*.iss";

                if (isNsis)
                    fd.Filter = "NSIS Scripts (*.nsi)|*.nsi";
            }

            if (fd.ShowDialog() == DialogResult.OK)
            {
                string path = fd.FileName;
                bool theNsis = false;
                // Paths that lack ".nsi" are handled as Inno Setup scripts.
                if (path.Contains_IC(".nsi"))
                {
                    theNsis = true;
                    FileInfo fi = new FileInfo(path);
                    // The template project contains its own "Script.nsi", which is removed and
                    // deleted after the user's script is added. A user script with that name would
                    // be the one removed.
                    if (fi.Name.Compare_IC("Script.nsi") == true)
                    {
                        MessageBox.Show("'Script.nsi' is not valid script file name. Please use different name (e.g. rename file to 'Script1.nsi') and open the file again.", "Visual & Installer", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                }
                else
                {
                    FileInfo fi = new FileInfo(path);
                    if (fi.Name.Compare_IC("Script.iss") == true)
                    {
                        MessageBox.Show("'Script.iss' is not valid script file name. Please use different name (e.g. rename file to 'Script1.iss') and open the file again.", "Visual & Installer", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                }

                string template = string.Empty;
                try
                {
                    // GetProjectTemplate locates the zipped project template by its file name and
                    // language. If it fails, the template stays empty and no project is created.
                    if (theNsis)
                        template = _solution.GetProjectTemplate("NSISProject.zip", "nsisproj");
                    else
                        template = _solution.GetProjectTemplate("InnoSetupProject.zip", "innoproj");
                }
                catch (Exception exc)
                {
                    template = string.Empty;
                    MessageBox.Show("Cannot load the Project template!\nReason: " + exc.Message, "Visual & Installer",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                }


                if ((string.IsNullOrEmpty(path) == false) &&
                    (string.IsNullOrEmpty(template) == false))
                {
                    FileInfo fi = new FileInfo(path);
                    // Drops the last four characters, which assumes a dot plus a three-letter
                    // extension. For example, "Setup.iss" becomes the project name "Setup".
                    string projName = fi.Name.Substring(0, fi.Name.Length - 4);

                    try
                    {
                        // Creates the project in the script's own folder. After a failure here,
                        // the loop below only acts if a project with this name and kind already
                        // exists.
                        _solution.AddFromTemplate(template, fi.DirectoryName, projName, false);
                    }
                    catch (Exception exc)
                    {
                        MessageBox.Show("Cannot create new Project!\nReason: " + exc.Message, "Visual & Installer",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    // Finds the new project by name and kind GUID. The user's script is added
                    // first, then the template's placeholder script is removed from the project
                    // and its file deleted from disk. get_FileNames is 1-based.
                    foreach (Project projItem in _solution.Projects)
                    {
                        if (theNsis)
                        {
                            if ((projItem.Name == projName) &&
                                (string.Compare(projItem.Kind, ProjectsGuids.guidNSISProject, true) == 0))
                            {
                                projItem.ProjectItems.AddFromFile(path);
                                ProjectItem item = projItem.ProjectItems.Item("Script.nsi");
                                string scriptfile = item.get_FileNames(1);
                                item.Remove();
                                File.Delete(scriptfile);
                                ScanNsiFileForIncludes(path, projItem);
                                break;
                            }
                        }
                        else
                        {
                            if ((projItem.Name == projName) &&
                                (string.Compare(projItem.Kind, ProjectsGuids.guidInnoSetupProject, true) == 0))
                            {
                                projItem.ProjectItems.AddFromFile(path);
                                ProjectItem item = projItem.ProjectItems.Item("Script.iss");
                                string scriptfile = item.get_FileNames(1);
                                item.Remove();
                                File.Delete(scriptfile);
                                ScanIssFileForIncludes(path, projItem);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the files the script's #include "file" lines name (the Inno Setup preprocessor).
        /// </summary>
        private static void ScanIssFileForIncludes(string scriptFile, EnvDTE.Project project)
        {
            // For example, the line #include "common.iss" captures common.iss. A name in angle
            // brackets does not match.
            AddIncludedFiles(scriptFile, project, new Regex(@"^\s*#include\s+""([^""]+)""", RegexOptions.IgnoreCase));
        }

        /// <summary>
        /// Adds the files the script's !include [/NONFATAL] [/CHARSET=...] file lines name; the file
        /// may be quoted with ", ' or `.
        /// </summary>
        private static void ScanNsiFileForIncludes(string scriptFile, EnvDTE.Project project)
        {
            // For example, !include /NONFATAL "lib\x.nsh" captures lib\x.nsh through the first
            // group, and !include Sections.nsh is caught by the last, unquoted group.
            AddIncludedFiles(scriptFile, project, new Regex(@"^\s*!include(?:\s+/\S+)*\s+(?:""([^""]+)""|'([^']+)'|`([^`]+)`|([^\s""'`;#]\S*))", RegexOptions.IgnoreCase));
        }

        /// <summary>
        /// Each file an include line names, relative to the script's folder, is added to the project
        /// when it exists there; the compiler finds the others in its own include folders.
        /// </summary>
        private static void AddIncludedFiles(string scriptFile, EnvDTE.Project project, Regex includeLine)
        {
            string folder = Path.GetDirectoryName(scriptFile);
            // Reads the whole script at once. The files found are not scanned for their own
            // includes.
            foreach (string line in File.ReadAllLines(scriptFile))
            {
                Match match = includeLine.Match(line);
                if (!match.Success)
                    continue;
                // Skip(1) passes over group 0, the whole match, and takes whichever quoting
                // alternative matched. A rooted captured path makes Path.Combine ignore the
                // folder.
                string includeFile = Path.Combine(folder, match.Groups.Cast<Group>().Skip(1).First(g => g.Success).Value);
                if (File.Exists(includeFile))
                    project.ProjectItems.AddFromFile(includeFile);
            }
        }
    }
}
