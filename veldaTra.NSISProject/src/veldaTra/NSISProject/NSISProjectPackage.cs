/*
 * A Visual Studio package that plugs NSIS script support into the shell. Its attributes register a
 * language service for .nsi, .nsh and .nsl, a snippet index, a project factory, a refactoring tool
 * window and auto-load contexts. The constructor checks whether Inno Setup and NSIS are installed
 * before Initialize runs, and Initialize uses that result to decide whether to add the build
 * command. Initialize also proffers the language service, registers the package with the OLE
 * component manager for idle time and wires the menu commands. Through IOleComponent, idle time
 * reaches the language service's OnIdle, and Dispose revokes that registration.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.ComponentModel.Design;
using System.Globalization;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using EnvDTE80;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Text.Editor;
using veldaTra.NSISLanguage;
using VisualInstaller;

namespace veldaTra.NSISProject
{
    // These auto-load entries make the shell load the package when it enters any of the listed UI
    // contexts, so language and menu support is ready without the user first opening a project.
    [ProvideAutoLoad(VSConstants.UICONTEXT.NoSolution_string)]
    [ProvideAutoLoad(VSConstants.UICONTEXT.EmptySolution_string)]
    [ProvideAutoLoad("{93694FA0-0397-11D1-9F4E-00A0C911004F}")]
    [ProvideLanguageCodeExpansionAttribute(typeof(NSISLanguageService), 
        "NSIS Language",
        0, "NSIS Language", @"%InstallRoot%\NSIS Language\Snippets\%LCID%\SnippetsIndex.xml",
		        SearchPaths = @"%InstallRoot%\NSIS Language\Snippets\%LCID%\Conditions\;" +
				                        @"%InstallRoot%\NSIS Language\Snippets\%LCID%\Loops\;" +
				                        @"%InstallRoot%\NSIS Language\Snippets\%LCID%\General;" +
				                        @"%InstallRoot%\NSIS Language\Snippets\%LCID%\Macros\;" +
				                        @"%InstallRoot%\NSIS Language\Snippets\%LCID%\nsDialogs\;" +
				                        @"%InstallRoot%\NSIS Language\Snippets\%LCID%\Utils\;" +
				                        @"%InstallRoot%\NSIS Language\Snippets\%LCID%\Comments\;" +
				                        @"%InstallRoot%\NSIS Language\Snippets\%LCID%\User Defined\")]
    [ProvideService(typeof(NSISLanguageService), ServiceName = "NSIS Language Service")]
    [ProvideLanguageService(typeof(NSISLanguageService),
                            "NSIS Language",
                            0,
                            CodeSense = true, 
                            EnableAsyncCompletion = true,
                            EnableCommenting = true, 
                            EnableFormatSelection = true,
                            EnableLineNumbers = true, 
                            MatchBraces = true,
                            MatchBracesAtCaret = true, 
                            QuickInfo = true, 
                            RequestStockColors = false, 
                            ShowCompletion = true, 
                            ShowDropDownOptions = true,
                            ShowMatchingBrace = true)]
    [ProvideLanguageExtension(typeof(NSISLanguageService), ".nsi")]
    [ProvideLanguageExtension(typeof(NSISLanguageService), ".nsh")]
    [ProvideLanguageExtension(typeof(NSISLanguageService), ".nsl")]
    [ProvideObject(typeof(GeneralPropertyPage))]
    [InstalledProductRegistration("#110", "#112", "1.0", IconResourceID = 400)]
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [Guid(GuidList.guidNSISProjectPkgString)]
    [ProvideAutoLoad(VSConstants.UICONTEXT.SolutionExists_string)]
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [Microsoft.VisualStudio.Shell.ProvideAutoLoad("{10534154-102D-46E2-ABA8-A6BFA25BA0BE}")]
    [ProvideToolWindow(typeof(calleFen.Refactoring.RefactoringWindow),
                           Orientation = ToolWindowOrientation.Right,
                           Style = VsDockStyle.Tabbed,
                           Window = EnvDTE.Constants.vsWindowKindOutput,
                           MultiInstances = false,
                           Transient = true)]
    #region Project Inclusion

    [ProvideProjectFactory(typeof(NSISProjectFactory), null, "NSIS Project Files (*.nsisproj);*.nsisproj", "nsisproj", "nsisproj",
        @".\NullPath", LanguageVsTemplate = "NSISProject")]

    #endregion
    public sealed class NSISProjectPackage : Microsoft.VisualStudio.Project.ProjectPackage, IOleComponent
    {
        // Cookie returned by FRegisterComponent. Zero means not registered, which Initialize
        // checks so it registers only once and Dispose checks before revoking.
        private uint m_componentID;
        // Set once in the constructor and read by Initialize and BeforeQueryStatusCallback to
        // decide whether the build installer command is added and hidden.
        private bool mIsInnoAndNsisInstalled = true;

        public override string ProductUserContext
        {
            get { return null; }
        }

        // Runs before Initialize, so the installation flag is final by the time the menu commands
        // are wired.
        public NSISProjectPackage()
        {
            mIsInnoAndNsisInstalled = 
                VisualInstaller.ApplicationUpdater.IsInnoSetupAndNsisInstalled();

            Trace.WriteLine(string.Format(CultureInfo.CurrentCulture,
                                          "[NSISProject] Entering constructor for: {0}",
                                          ToString()));
        }

        // Instance 0 with create set to true returns the single refactoring window, creating it on
        // first use. If it or its frame is missing, the command throws rather than showing
        // nothing.
        private void ShowRefactoringlWindow(object sender, EventArgs e)
        {
            var toolWindow = FindToolWindow(typeof(calleFen.Refactoring.RefactoringWindow), 0, true);
            if ((null == toolWindow) || (null == toolWindow.Frame))
            {
                throw new NotSupportedException("Could not create Refactoring window!");
            }

            var windowFrame = (IVsWindowFrame)(toolWindow.Frame);
            ErrorHandler.ThrowOnFailure(windowFrame.Show());
        }

        protected override void Initialize()
        {
            Trace.WriteLine(string.Format(CultureInfo.CurrentCulture,
                                          "[NSISProject] Entering Initialize() of: {0}",
                                          ToString()));

            // Runs first so the package is sited and services such as the menu command service can
            // be fetched in the steps below.
            base.Initialize();

            // Added method and project type to project factory
            this.RegisterProjectFactory(new NSISProjectFactory(this));

            // Initializes Language Scanner and services
            IServiceContainer container = this;
            var lang = new NSISLanguageService();
            // The language service is sited before it is added. Passing true to AddService
            // promotes it beyond this package, so other components asking for NSISLanguageService
            // get this same instance.
            lang.SetSite(this);
            container.AddService(typeof(NSISLanguageService), lang, true);

            // Initializes idle processing
            var componentManager = GetService(typeof(SOleComponentManager)) as IOleComponentManager;
            // Registration happens only when no cookie is held yet and the component manager
            // exists. Without it FDoIdle would never be called and the language service would get
            // no idle work.
            if (m_componentID == 0 && componentManager != null)
            {
                var crinfo = new OLECRINFO[1];
                crinfo[0].cbSize = (uint)Marshal.SizeOf(typeof(OLECRINFO));
                // Asks for both plain idle time and periodic idle time, with periodic calls spaced
                // by uIdleTimeInterval, here 1000 milliseconds.
                crinfo[0].grfcrf = (uint)_OLECRF.olecrfNeedIdleTime |
                                          (uint)_OLECRF.olecrfNeedPeriodicIdleTime;
                // These advise flags request notice when the host enters modal, redraw-off and
                // warnings-off states, which arrive through OnEnterState.
                crinfo[0].grfcadvf = (uint)_OLECADVF.olecadvfModal |
                                          (uint)_OLECADVF.olecadvfRedrawOff |
                                          (uint)_OLECADVF.olecadvfWarningsOff;
                crinfo[0].uIdleTimeInterval = 1000;
                componentManager.FRegisterComponent(this, crinfo, out m_componentID);
            }

            // Initializes new toolbar command listeners
            var mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            // If the menu command service is unavailable, none of the commands below exist, though
            // the language service and idle registration above are still in place.
            if (null != mcs)
            {
                // Find References command right clicked in Language
                var findReferencesItemSetID = new CommandID(GuidList.guidFindReferencesCmdSet, (int)PkgCmdIDList.cmdidFindReferences);
                var fromMenuFindReferences = new MenuCommand(new EventHandler(FindReferencesCallback), findReferencesItemSetID);
                mcs.AddCommand(fromMenuFindReferences);

                // Find References command right clicked in Language to open Refactoring Window
                var refactoringWindowItemSetID = new CommandID(GuidList.guidFindReferencesCmdSet, (int)PkgCmdIDList.cmdidShowFindReferencesWnd);
                var fromMenuRefactoring = new MenuCommand(new EventHandler(ShowRefactoringlWindow), refactoringWindowItemSetID);
                mcs.AddCommand(fromMenuRefactoring);

                // Build installer command, kept hidden
                if (mIsInnoAndNsisInstalled)
                {
                    var buildItemSetID = new CommandID(GuidList.guidVisualInstallerCmdSet, (int)PkgCmdIDList.cmdVImenuCommand);
                    // Created with no Invoked handler, so it has no click action. It is only added
                    // when both tools are installed, and it is hidden both here and on every
                    // status query.
                    var buildCommand = new OleMenuCommand(null, buildItemSetID);
                    buildCommand.BeforeQueryStatus += new EventHandler(BeforeQueryStatusCallback);
                    mcs.AddCommand(buildCommand);
                    if (buildCommand != null)
                    {
                        buildCommand.Visible = false;
                    }
                }

                // Open Manual
                var manualItemSetID = new CommandID(GuidList.guidVisualInstallerCmdSet, (int)PkgCmdIDList.cmdManualCommand);
                // The manual, website, tip, bug report, settings and about commands are added
                // whatever the installation check found.
                var manualCommand = new MenuCommand(new EventHandler(CommandManualClick), manualItemSetID);
                mcs.AddCommand(manualCommand);
                // Open Website
                var websiteItemSetID = new CommandID(GuidList.guidVisualInstallerCmdSet, (int)PkgCmdIDList.cmdWebsiteCommand);
                var websiteCommand = new MenuCommand(new EventHandler(CommandWebsiteClick), websiteItemSetID);
                mcs.AddCommand(websiteCommand);
                // Show Tip of the Day
                var tipItemSetID = new CommandID(GuidList.guidVisualInstallerCmdSet, (int)PkgCmdIDList.cmdShowTipCommand);
                var tipCommand = new MenuCommand(new EventHandler(CommandShowTipClick), tipItemSetID);
                mcs.AddCommand(tipCommand);
                // Send bug report
                var reportbugItemSetID = new CommandID(GuidList.guidVisualInstallerCmdSet, (int)PkgCmdIDList.cmdReportBugCommand);
                var reportbugCommand = new MenuCommand(new EventHandler(CommandReportBugClick), reportbugItemSetID);
                mcs.AddCommand(reportbugCommand);
                // Open Settings
                var settingsItemSetID = new CommandID(GuidList.guidVisualInstallerCmdSet, (int)PkgCmdIDList.cmdSettingsCommand);
                var settingsCommand = new MenuCommand(new EventHandler(CommandSettingsClick), settingsItemSetID);
                mcs.AddCommand(settingsCommand);
                // Open About box
                var aboutItemSetID = new CommandID(GuidList.guidVisualInstallerCmdSet, (int)PkgCmdIDList.cmdAboutCommand);
                var aboutCommand = new MenuCommand(new EventHandler(CommandAboutClick), aboutItemSetID);
                mcs.AddCommand(aboutCommand);
            }
        }

        // Runs whenever the shell queries the build command's status. It re-hides that command
        // only when its set GUID and ID both match and the tools are installed. It then enables
        // the command in every case.
        private void BeforeQueryStatusCallback(object sender, EventArgs e)
        {
            OleMenuCommand command = (OleMenuCommand)sender;
            // Build installer command stays hidden
            if (mIsInnoAndNsisInstalled &&
                command.CommandID.Guid == GuidList.guidVisualInstallerCmdSet &&
                command.CommandID.ID == PkgCmdIDList.cmdVImenuCommand)
            {
                command.Visible = false;
                Trace.WriteLine(string
                    .Format("[NSISProject] BeforeQueryStatusCallback() guid: {0}, ID: {1}",
                    command.CommandID.Guid.ToString(),
                    command.CommandID.ID));
            }

            command.Enabled = true;
        }

        private void CommandManualClick(object sender, EventArgs e)
        {
            // The stored path is joined to the help file name by plain concatenation, so it must
            // end with a directory separator to point inside the folder.
            System.Diagnostics.Process.Start(
                VisualInstaller.Settings.SettingsManager.
                Instance.ReadPathFromRegistry() + "VisualInstaller.chm");
        }

        private void CommandWebsiteClick(object sender, EventArgs e)
        {
            // Hands the address to the shell, which opens it in the default browser.
            System.Diagnostics.Process.Start("http://www.product-site.example/");
        }

        private void CommandShowTipClick(object sender, EventArgs e)
        {
            // A fresh ApplicationUpdater is made for each click, so nothing is kept between tip
            // requests.
            ApplicationUpdater updater = new ApplicationUpdater();
            updater.ShowTipOfTheDay();
        }

        private void CommandReportBugClick(object sender, EventArgs e)
        {
            // The mailto address carries a preset subject and body, and the shell passes it to the
            // default mail client.
            System.Diagnostics.Process.Start("mailto:support@vendor.example?subject=Visual Installer bug report&body=I found a bug in your software. This happened:");
        }

        private void CommandSettingsClick(object sender, EventArgs e)
        {
            ApplicationUpdater updater = new ApplicationUpdater();
            updater.ShowSettingsDialog();
        }

        private void CommandAboutClick(object sender, EventArgs e)
        {
            // Shown modeless, so each click opens another About window while earlier ones stay
            // open.
            FormAbout about = new FormAbout();
            about.Show();
        }

        // Shows the refactoring window the same way ShowRefactoringlWindow does. It then hands the
        // window the package's language service before starting the search, because
        // FindAllReferences runs on the window after SetService.
        private void FindReferencesCallback(object sender, EventArgs e)
        {
            var toolWindow = FindToolWindow(typeof(calleFen.Refactoring.RefactoringWindow), 0, true);
            if ((null == toolWindow) || (null == toolWindow.Frame))
            {
                throw new NotSupportedException("Could not create Refactoring window!");
            }

            var windowFrame = (IVsWindowFrame)(toolWindow.Frame);
            ErrorHandler.ThrowOnFailure(windowFrame.Show());

            // Sets service and finds all references
            var lang = (NSISLanguageService)GetService(typeof(NSISLanguageService));
            ((toolWindow as calleFen.Refactoring.RefactoringWindow)).SetService(lang);
            ((toolWindow as calleFen.Refactoring.RefactoringWindow)).FindAllReferences(null);
        }

        // The idle component is revoked before base.Dispose, while GetService can still reach the
        // component manager. Clearing the cookie keeps a second Dispose from revoking it again.
        protected override void Dispose(bool disposing)
        {
            if (m_componentID != 0)
            {
                IOleComponentManager mgr = GetService(typeof(SOleComponentManager)) as IOleComponentManager;

                if (mgr != null)
                {
                    mgr.FRevokeComponent(m_componentID);
                }

                m_componentID = 0;
            }

            base.Dispose(disposing);
        }

        #region IOleComponent Members

        // The periodic flag tells the language service whether this is a timed periodic call or
        // plain idle time. Returning 0 tells the component manager that no more idle time is
        // needed for this pass.
        public int FDoIdle(uint grfidlef)
        {
            bool bPeriodic = (grfidlef & (uint)_OLEIDLEF.oleidlefPeriodic) != 0;
            Microsoft.VisualStudio.Package.LanguageService lang =
                GetService(typeof(NSISLanguageService)) as Microsoft.VisualStudio.Package.LanguageService;
                if (lang != null)
                {
                    lang.OnIdle(bPeriodic);
                }

            return 0;
        }

        // Returning 1 lets any message loop the component manager runs keep going.
        public int FContinueMessageLoop(uint uReason, IntPtr pvLoopData, MSG[] pMsgPeeked)
        {
            return 1;
        }

        // Returning 0 leaves every message untranslated, so it passes on to normal dispatch.
        public int FPreTranslateMessage(MSG[] pMsg)
        {
            return 0;
        }

        // Returning 1 agrees to termination without prompting the user.
        public int FQueryTerminate(int fPromptUser)
        {
            return 1;
        }

        public int FReserved1(uint dwReserved, uint message, IntPtr wParam, IntPtr lParam)
        {
            return 1;
        }

        // No window is associated with this component, so a zero handle is returned for any
        // request.
        public IntPtr HwndGetWindow(uint dwWhich, uint dwReserved)
        {
            return IntPtr.Zero;
        }

        // The activation and state notifications below need no response from this package and are
        // left empty.
        public void OnActivationChange(IOleComponent pic, int fSameComponent, OLECRINFO[] pcrinfo, int fHostIsActivating, OLECHOSTINFO[] pchostinfo, uint dwReserved)
        {

        }

        public void OnAppActivate(int fActive, uint dwOtherThreadID)
        {

        }

        public void OnEnterState(uint uStateID, int fEnter)
        {

        }

        public void OnLoseActivation()
        {

        }

        public void Terminate()
        {

        }

        #endregion
    }
}
