/*
 * Registers the Inno Setup project factory and language service with the shell, then keeps the
 * service fed with idle time. Initialize creates and sites the language service, adds it to the
 * package's service container and registers the package as an OLE component. The component manager
 * then calls FDoIdle, which looks up the service again and forwards the idle call to its OnIdle.
 * m_componentID links these steps: Initialize sets it, and Dispose revokes and clears it.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ComponentModel.Design;
using System.Globalization;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using veldaTra.InnoSetupLanguage;

namespace veldaTra.InnoSetupProject
{
    /// <summary>
    /// The Inno Setup package: it offers the Inno Setup language service for .iss scripts (and
    /// the folder of its code snippets), gives it idle time and registers the Inno Setup
    /// project type (*.innoproj).
    /// </summary>
    [ProvideAutoLoad(VSConstants.UICONTEXT.NoSolution_string)]
    [ProvideAutoLoad(VSConstants.UICONTEXT.SolutionExists_string)]
    [ProvideLanguageCodeExpansion(typeof(InnoSetupLanguageService), GuidList.nameInnoSetupLanguage, 0, GuidList.nameInnoSetupLanguage,
        @"%InstallRoot%\InnoSetup Language\Snippets\%LCID%\SnippetsIndex.xml",
        SearchPaths = @"%InstallRoot%\InnoSetup Language\Snippets\%LCID%\")]
    [ProvideService(typeof(InnoSetupLanguageService), ServiceName = GuidList.nameInnoSetupLanguageService)]
    [ProvideLanguageService(typeof(InnoSetupLanguageService),
                            GuidList.nameInnoSetupLanguage,
                            0,
                            CodeSense = true,
                            EnableAsyncCompletion = true,
                            EnableCommenting = true,
                            EnableLineNumbers = true,
                            MatchBraces = true,
                            MatchBracesAtCaret = true,
                            QuickInfo = true,
                            RequestStockColors = false,
                            ShowCompletion = true,
                            ShowDropDownOptions = true,
                            ShowMatchingBrace = true)]
    [ProvideLanguageExtension(typeof(InnoSetupLanguageService), LanguageSupportedExtensions.InnoSetup_ISS)]
    [ProvideObject(typeof(GeneralPropertyPage))]
    [Guid(GuidList.guidInnoSetupProjectPkgString)]
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [ProvideProjectFactory(typeof(InnoSetupProjectFactory), null, "Inno Setup Project Files (*.innoproj);*.innoproj", "innoproj", "innoproj",
        @".\NullPath", LanguageVsTemplate = GuidList.nameInnoSetupProject)]
    public sealed class InnoSetupProjectPackage : Microsoft.VisualStudio.Project.ProjectPackage, IOleComponent
    {
        // Cookie from FRegisterComponent; 0 means the package is not registered as a component.
        // Initialize registers only while it is 0, and Dispose revokes only when it is not 0.
        private uint m_componentID;

        public override string ProductUserContext
        {
            get { return null; }
        }

        public InnoSetupProjectPackage()
        {
            Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "[InnoSetupProject] Entering constructor for: {0}", ToString()));
        }

        protected override void Initialize()
        {
            Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "[InnoSetupProject] Entering Initialize() of: {0}", ToString()));

            // The base package sets itself up first. The factory and the language service are
            // added after it.
            base.Initialize();

            this.RegisterProjectFactory(new InnoSetupProjectFactory(this));

            // The language service, sited before it is offered to the shell
            IServiceContainer container = this;
            var lang = new InnoSetupLanguageService();
            lang.SetSite(this);
            // Passing true as promote asks the container to also offer the service to its parent,
            // so the shell can find it by type.
            container.AddService(typeof(InnoSetupLanguageService), lang, true);

            // Idle time for the language service
            var componentManager = GetService(typeof(SOleComponentManager)) as IOleComponentManager;
            // Without a component manager the package still works, but the language service never
            // gets idle calls.
            if (m_componentID == 0 && componentManager != null)
            {
                var crinfo = new OLECRINFO[1];
                crinfo[0].cbSize = (uint)Marshal.SizeOf(typeof(OLECRINFO));
                // The component asks for both plain and periodic idle time. Periodic calls come
                // about every uIdleTimeInterval milliseconds, so 1000 means roughly once a second.
                crinfo[0].grfcrf = (uint)_OLECRF.olecrfNeedIdleTime | (uint)_OLECRF.olecrfNeedPeriodicIdleTime;
                // These flags ask to be told when the host enters modal, redraw-off or
                // warnings-off states. OnEnterState is empty, so those notifications change
                // nothing.
                crinfo[0].grfcadvf = (uint)_OLECADVF.olecadvfModal | (uint)_OLECADVF.olecadvfRedrawOff | (uint)_OLECADVF.olecadvfWarningsOff;
                crinfo[0].uIdleTimeInterval = 1000;
                componentManager.FRegisterComponent(this, crinfo, out m_componentID);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (m_componentID != 0)
            {
                IOleComponentManager mgr = GetService(typeof(SOleComponentManager)) as IOleComponentManager;
                if (mgr != null)
                    mgr.FRevokeComponent(m_componentID);
                // Clearing the cookie means a second Dispose skips the revoke.
                m_componentID = 0;
            }

            base.Dispose(disposing);
        }

        #region IOleComponent Members

        // The periodic bit of grfidlef becomes OnIdle's argument. For example, a periodic idle
        // call runs OnIdle(true).
        public int FDoIdle(uint grfidlef)
        {
            bool bPeriodic = (grfidlef & (uint)_OLEIDLEF.oleidlefPeriodic) != 0;
            // The service is looked up on each call. If it is not found, the idle call does
            // nothing.
            var lang = GetService(typeof(InnoSetupLanguageService)) as Microsoft.VisualStudio.Package.LanguageService;
            if (lang != null)
                lang.OnIdle(bPeriodic);
            // Returning 0 tells the component manager that no further idle time is wanted right
            // away.
            return 0;
        }

        // Returning 1 lets the message loop keep running.
        public int FContinueMessageLoop(uint uReason, IntPtr pvLoopData, MSG[] pMsgPeeked) { return 1; }

        // Returning 0 leaves every message untranslated, so it goes on to normal dispatch.
        public int FPreTranslateMessage(MSG[] pMsg) { return 0; }

        // Returning 1 agrees to termination without asking the user.
        public int FQueryTerminate(int fPromptUser) { return 1; }

        public int FReserved1(uint dwReserved, uint message, IntPtr wParam, IntPtr lParam) { return 1; }

        // The component has no window of its own.
        public IntPtr HwndGetWindow(uint dwWhich, uint dwReserved) { return IntPtr.Zero; }

        public void OnActivationChange(IOleComponent pic, int fSameComponent, OLECRINFO[] pcrinfo, int fHostIsActivating, OLECHOSTINFO[] pchostinfo, uint dwReserved) { }

        public void OnAppActivate(int fActive, uint dwOtherThreadID) { }

        public void OnEnterState(uint uStateID, int fEnter) { }

        public void OnLoseActivation() { }

        public void Terminate() { }

        #endregion
    }
}
