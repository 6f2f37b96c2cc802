namespace calleFen.Refactoring
{
    using EnvDTE;
    using EnvDTE80;
    using Microsoft.VisualStudio.OLE.Interop;
    using Microsoft.VisualStudio.Package;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using Microsoft.VisualStudio.TextManager.Interop;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using veldaTra.NSISLanguage;
    using veldaTra.NSISProject;

    /// <summary>
    /// One found reference. Line is the text shown in the list, Member is where it sits, and
    /// Preview holds the optional lines shown in the preview.
    /// </summary>
    public class RefactoringResult
    {
        public string Line;
        public DropDownMember Member;
        public List<string> Preview;
    }

    /// <summary>
    /// Filled in by the language service during a search. Search is stored so that a refresh can
    /// run the same search again.
    /// </summary>
    public class RefactoringOptions
    {
        public string File;
        public string Search;
        public string Detail;
        public string Scope;
        public int TabSize;
    }

    /// <summary>
    /// Declare the events a User Control will use to publish any events.
    /// </summary>
    public class RefactoringEvents
    {
        /// <summary>
        /// Raised when an item is selected in the Package explorer.
        /// </summary>
        public event OnGoToHandler GoTo;

        /// <summary>
        /// Raised when a refactoring refresh should be done.
        /// </summary>
        public event OnRefreshHandler Refresh;

        /// <summary>
        /// Raised when a rename refactoring should be done.
        /// </summary>
        public event OnRenameHandler Rename;

        /// <summary>
        /// Does nothing when no handler is attached. The same holds for OnRefresh and OnRename.
        /// </summary>
        public void OnGoTo(DropDownMember member)
        {
            if (GoTo != null)
            {
                GoTo(member);
            }
        }

        public void OnRefresh()
        {
            if (Refresh != null)
            {
                Refresh();
            }
        }

        public void OnRename(string renameTo)
        {
            if (Rename != null)
            {
                Rename(renameTo);
            }
        }
        
    }

    /// <summary>
    /// This class implements the tool window exposed by this package and hosts a user control.
    ///
    /// In Visual Studio tool windows are composed of a frame (implemented by the shell) and a pane, 
    /// usually implemented by the package implementer.
    ///
    /// This class derives from the ToolWindowPane class provided from the MPF in order to use its 
    /// implementation of the IVsWindowPane interface.
    /// </summary>
    [Guid("045bdb20-bec8-4b49-b372-8ffc81b3cbd6")]
    public class RefactoringWindow : ToolWindowPane
    {
        private RefactoringWindowUserControl userControl;

        private LanguageService languageService;
        private List<RefactoringResult> listResults;
        private RefactoringOptions options;

        /// <summary>
        /// Standard constructor for the tool window.
        /// </summary>
        public RefactoringWindow() : 
            base(null)
        {
            // Set the window title reading it from the resources.
            this.Caption = Resources.FindReferencesWindow;
            // Set the image that will appear on the tab of the window frame
            // when docked with an other window
            // The resource ID correspond to the one defined in the resx file
            // while the Index is the offset in the bitmap strip. Each image in
            // the strip being 16x16.
            this.BitmapResourceID = 301;
            this.BitmapIndex = 0;

            // The user control raises these handlers for go-to, refresh and rename, so this pane
            // does the work for all three.
            userControl = new RefactoringWindowUserControl(new OnGoToHandler(GoTo), new OnRefreshHandler(RefreshReferences), new OnRenameHandler(RenameReferences));
        }

        #region Window Definition

        /// <summary>
        /// This property returns the handle to the user control that should
        /// be hosted in the Tool Window.
        /// </summary>
        override public IWin32Window Window
        {
            get
            {
                return userControl;
            }
        }

        #endregion // Window Definition

        #region Refactoring Functions

        /// <summary>
        /// Sets the language service to the tool window pane
        /// </summary>
        /// <param name="langService">LanguageService</param>
        public void SetService(LanguageService langService)
        {
            languageService = langService;
            // Each call to SetService starts with an empty result list and new default options,
            // which drops any earlier search.
            listResults = new List<RefactoringResult>();
            options = new RefactoringOptions();
        }

        /// <summary>
        /// Finds all the references for the specific term.
        /// </summary>
        /// <param name="searchTerm">Search term (can be null)</param>
        public void FindAllReferences(string searchTerm)
        {
            // The rename controls stay hidden until at least one reference is listed, so a rename
            // is never offered for an empty result set.
            userControl.ShowHideRenameControls(false);
            if (languageService != null)
            {

                if (languageService is NSISLanguageService)
                {
                    (languageService as NSISLanguageService).FindAllReferences(searchTerm, ref listResults, ref options);
                }

                userControl.ClearResults();
                userControl.SetFindText(options.Search, listResults.Count, options.Detail);
                if (listResults.Count > 0)
                {
                    userControl.AddRootItem(options.File);
                    // Progress indices run from 0 to Count - 1, and SetProgress(i) uses the same
                    // 0-based index. With 3 results, for example, the range is 0..2.
                    userControl.InitProgress(listResults.Count - 1);
                }

                for (int i = 0; i < listResults.Count; i++)
                {
                    userControl.SetProgress(i);
                    // Starts as null, so a result without preview lines passes a null preview to
                    // AddItem rather than an empty string.
                    string preview = null;

                    if (listResults[i].Preview != null)
                    {
                        for (int j = 0; j < listResults[i].Preview.Count; j++)
                        {
                            preview += listResults[i].Preview[j] + System.Environment.NewLine;
                        }
                        // Adds a blank line, then the file name and the reference's start line.
                        // For example, two preview lines give "a\r\nb\r\n\r\nFile.nsi: 12" when
                        // options.File is File.nsi and iStartLine is 12.
                        preview += String.Format("{0}{1}: {2}", System.Environment.NewLine, options.File, listResults[i].Member.Span.iStartLine);
                    }

                    userControl.AddItem(listResults[i].Line, options.Scope, listResults[i].Member, preview);
                }

                if (listResults.Count > 0)
                {
                    userControl.ShowHideRenameControls(true);
                }

                userControl.Expand();
            }
        }

        /// <summary>
        /// Refreshes the find all references window.
        /// </summary>
        public void RefreshReferences()
        {
            // options is null until SetService has run. In that case a refresh does nothing.
            if (options != null)
            {
                // Repeats the last search with the stored term, which also rebuilds the list after
                // a rename.
                FindAllReferences(options.Search);
            }
        }
        
        /// <summary>
        /// Renames all references.
        /// </summary>
        /// <param name="renameTerm">New term to be used</param>
        public void RenameReferences(string renameTerm)
        {
            userControl.ShowHideRenameControls(false);
            // Assumes the list still matches the items shown by the last FindAllReferences. Index
            // i is used both for listResults and for the checked state of the control item.
            userControl.InitProgress(listResults.Count - 1);
            // Counts the checked references. Unchecked ones are skipped and stay unchanged.
            int renamedCount = 0;
            if (languageService != null)
            {
                // back to front, so that renaming a reference does not move those before it on its line
                for (int i = listResults.Count - 1; i >= 0; i--)
                {
                    userControl.SetProgress(listResults.Count - 1 - i);
                    if (userControl.IsReferenceChecked(i))
                    {
                        if (languageService is NSISLanguageService)
                        {
                            (languageService as NSISLanguageService).RenameReference(renameTerm, listResults[i].Member);
                        }
                        ++renamedCount;
                    }
                }

                // Show the new references count
                userControl.SetRenameText(listResults[0].Member.Label, renameTerm, renamedCount, listResults.Count);
            }
        }

        /// <summary>
        /// Moves the cursor to the specific reference.
        /// </summary>
        /// <param name="member">Reference to move to</param>
        public void GoTo(DropDownMember member)
        {
            // Only the NSIS language service can move the caret. With any other service, or none,
            // this does nothing.
            if (languageService is NSISLanguageService)
            {
                (languageService as NSISLanguageService).GoToReference(member);
            }
        }

        #endregion // Refactoring Functions

    }
}
