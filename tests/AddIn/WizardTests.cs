/*
 * Tests the add-in's wizard commands with the wizard libraries installed. xUnit builds a new
 * instance for each test: the constructor installs the libraries and loads the add-in into a fresh
 * host, and Dispose shuts the host down and uninstalls them. The tests check command status and
 * menus in both connect modes, and the projects the NSIS and Inno Setup wizards add to the
 * solution. They also check that each command reaches its library function, using the last line of
 * that library's log file.
 */
using System;
using System.IO;
using System.Linq;
using EnvDTE;
using Extensibility;
using VisualStudioStandIn;
using Xunit;

namespace VisualInstaller.Tests.AddIn
{
    /// <summary>
    /// Issue 6: the wizard libraries' commands, with the libraries (their stand-ins) installed by
    /// the setup stand-in's --giw, taken away again afterwards.
    /// </summary>
    public class WizardTests : IDisposable
    {
        /// <summary>
        /// A single host is shared by the constructor, the tests and Dispose of one instance.
        /// </summary>
        private readonly VisualStudioHost mHost = new VisualStudioHost(null);

        public WizardTests()
        {
            // The libraries are installed before LoadAddIn so they are in place when the add-in
            // loads.
            SetupStandIn.Setup.Install(TestEnvironment.InstallPath, true);
            mHost.LoadAddIn(ext_ConnectMode.ext_cm_Startup);
        }

        public void Dispose()
        {
            // The host is shut down before the libraries are removed, so the add-in is unloaded
            // first.
            mHost.Shutdown();
            SetupStandIn.Setup.Install(TestEnvironment.InstallPath, false);
        }

        private static string LastCall(string library)
        {
            // The last line of <library>.log in the install folder is the most recent call
            // recorded there.
            return File.ReadAllLines(Path.Combine(TestEnvironment.InstallPath, library + ".log")).Last();
        }

        [Fact]
        public void LibrariesEnableTheirCommandsAndMenusAtStartupAndAfterStartup()
        {
            var later = new VisualStudioHost(null);
            // A second host loaded after startup covers the other connect mode, because the
            // commands must be enabled in both.
            later.LoadAddIn(ext_ConnectMode.ext_cm_AfterStartup);
            try
            {
                foreach (var host in new[] { mHost, later })
                {
                    // The status must be exactly Supported plus Enabled, with no other flag set.
                    Assert.Equal(vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled, host.QueryStatus("WizardNSIS"));
                    Assert.Equal(vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled, host.QueryStatus("AboutCommandInnoSetup"));
                    // Every popup on the add-in's menu must be enabled, not only the commands.
                    Assert.All(AddInLoadTests.Menu(host).Controls.Items.OfType<CommandBarPopupStandIn>(), p => Assert.True(p.Enabled));
                }
            }
            finally
            {
                later.Shutdown();
            }
        }

        [Fact]
        public void NsisWizardOnTheActiveScriptMakesAProjectOfIt()
        {
            string folder = TestEnvironment.NewFolder("wizard-nsis");
            string script = Path.Combine(folder, "MyApp.nsi");
            File.WriteAllText(script, "Name \"MyApp\"\n");
            // Opening the script makes it the active document the NSIS wizard works on.
            mHost.Dte.Open(script);

            Assert.True(mHost.Exec("WizardNSIS"));

            // Single fails the test unless the wizard added exactly one project.
            var project = mHost.Dte.SolutionModel.ProjectList.Single();
            // The project file takes the script's name and folder: MyApp.nsi gives MyApp.nsisproj.
            Assert.Equal(Path.Combine(folder, "MyApp.nsisproj"), project.FullName);
            Assert.Equal("{040ECBDE-118F-47B7-BE98-E6E3FFCE59D0}", project.Kind);
            // The items are the existing script and the generated graphics include, in that order.
            Assert.Equal(new[] { script, Path.Combine(folder, "MyApp.graphics.nsh") }, project.ProjectItems.Items.Select(i => i.FullPath));
            Assert.True(File.Exists(project.FullName));
            // The wizard uses the open script, so it writes no Script.nsi of its own.
            Assert.False(File.Exists(Path.Combine(folder, "Script.nsi")));
            // The wizard prepends an include of the graphics file to the script.
            Assert.StartsWith("!include \"MyApp.graphics.nsh\"", File.ReadAllText(script));
        }

        [Fact]
        public void InnoSetupWizardWithoutAScriptMakesAProjectOfANewOne()
        {
            string folder = TestEnvironment.NewFolder("wizard-inno");
            string current = Directory.GetCurrentDirectory();
            // With no script open, the wizard works in the current directory; that directory is
            // process-wide, so it is restored in finally.
            Directory.SetCurrentDirectory(folder);
            try
            {
                Assert.True(mHost.Exec("WizardInnoSetup"));
            }
            finally
            {
                Directory.SetCurrentDirectory(current);
            }

            var project = mHost.Dte.SolutionModel.ProjectList.Single();
            // Without a script, the default name Setup is used for both the project and its files.
            Assert.Equal(Path.Combine(folder, "Setup.innoproj"), project.FullName);
            Assert.Equal("{3B84926E-F739-4306-9FA2-3627D2E8779A}", project.Kind);
            Assert.Equal(new[] { "Setup.iss", "Setup.graphics.iss" }, project.ProjectItems.Items.Select(i => i.Name));
            Assert.False(File.Exists(Path.Combine(folder, "Script.iss")));
        }

        [Fact]
        public void EachCommandReachesItsLibraryCall()
        {
            foreach (string language in new[] { "NSIS", "InnoSetup" })
            {
                foreach (var command in new[] { new[] { "Configure", "ConfigureClick" }, new[] { "BitmapCutter", "RunBitmapCutterClick" },
                    new[] { "UserManual", "ManualClick" }, new[] { "WebsiteCommand", "WebsiteClick" }, new[] { "AboutCommand", "AboutClick" } })
                {
                    // For example, ConfigureNSIS must leave a last line starting with
                    // "ConfigureClick(hwnd " in viGiwNSIS.log; this is repeated for both languages
                    // and all five commands.
                    Assert.True(mHost.Exec(command[0] + language));
                    Assert.StartsWith(command[1] + "(hwnd ", LastCall("viGiw" + language));
                }
            }
        }
    }
}
