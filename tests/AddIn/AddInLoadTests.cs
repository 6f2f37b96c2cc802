/*
 * Loads the add-in into a VisualStudioHost and checks what its start builds and what its shutdown
 * removes: the command list, the menu placed after Tools, the toolbars and context-menu entries,
 * the toolbar layout kept across a restart, and the status each command reports. Each test creates
 * its own host, loads the add-in in a connect mode, reads the host's DTE bars and command list,
 * and ends with Shutdown. The layout test needs two hosts in a row, because the position is
 * expected to be written at one Shutdown and read back at the next load.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EnvDTE;
using Extensibility;
using Microsoft.VisualStudio.CommandBars;
using VisualStudioStandIn;
using Xunit;

namespace VisualInstaller.Tests.AddIn
{
    /// <summary>Issue 2: the add-in's start, its commands, menus and toolbars, their state.</summary>
    public class AddInLoadTests
    {
        /// <summary>
        /// Every test in the class reads this property first and throws the string away, so only
        /// what the getter does on access matters.
        /// </summary>
        public AddInLoadTests()
        {
            TestEnvironment.InstallPath.ToString();
        }

        /// <summary>
        /// Matches the menu by its caption, in which &amp;&amp; shows a single ampersand; Single
        /// fails the test if the menu is missing or was added more than once.
        /// </summary>
        internal static CommandBarPopupStandIn Menu(VisualStudioHost host)
        {
            return host.Dte.Bars.get_Item("MenuBar").ControlList.Items.OfType<CommandBarPopupStandIn>().Single(p => p.Caption == "Visual && &Installer");
        }

        /// <summary>
        /// Runs once for each connect mode, so the same commands and bars must appear whether the
        /// add-in loads with Visual Studio or after it has started.
        /// </summary>
        [Theory]
        [InlineData(ext_ConnectMode.ext_cm_Startup)]
        [InlineData(ext_ConnectMode.ext_cm_AfterStartup)]
        public void LoadCreatesCommandsMenusAndToolbars(ext_ConnectMode mode)
        {
            var host = new VisualStudioHost(null);
            host.LoadAddIn(mode);

            // 22 counts every command the add-in registered, so adding or removing a command must
            // change this number.
            Assert.Equal(22, host.Dte.CommandList.Items.Count);
            Assert.Contains(host.Dte.CommandList.Items, c => c.Name == "VisualInstaller.Connect.SettingsCommandVI");

            // the menu right after Tools, with the six commands and the two submenus
            var menuBar = host.Dte.Bars.get_Item("MenuBar").ControlList.Items;
            var menu = Menu(host);
            // The menu's index is Tools' index plus one: with Tools at index 5, the menu must be
            // at index 6.
            Assert.Equal(menuBar.FindIndex(c => c.Caption == "&Tools") + 1, menuBar.IndexOf(menu));
            Assert.Equal(new[] { "&Manual", "&Website", "&Show Tip of the Day", "&Report a Bug", "&Settings...", "&About...", "&NSIS", "&Inno Setup" },
                menu.Controls.Items.Select(c => c.Caption));
            // no wizard library is installed: both submenus are disabled, the NSIS toolbar hidden
            Assert.All(menu.Controls.Items.OfType<CommandBarPopupStandIn>(), p => Assert.False(p.Enabled));
            Assert.False(host.Dte.Bars.get_Item("Visual & Installer - NSIS").Visible);
            // The Inno Setup toolbar is checked by its count of six controls, while the NSIS
            // toolbar is checked for being hidden.
            Assert.Equal(6, host.Dte.Bars.get_Item("Visual & Installer - Inno Setup").ControlList.Count);

            Assert.Equal(new[] { "&Convert Setup project into Inno Setup", "&Convert Setup project into NSIS" },
                host.Dte.Bars.get_Item("Project").ControlList.Items.Select(c => c.Caption));
            Assert.Equal("&MessageBox designer", host.Dte.Bars.get_Item("Code Window").ControlList.Items.Single().Caption);
            Assert.Equal("&New Project from Script", host.Dte.Bars.get_Item("Solution").ControlList.Items.Single().Caption);

            // the trial notice path runs with the refused licence and shows nothing
            Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f.Text.Contains("Trial"));
            // menuBar is the same list that was read before Shutdown, so these checks see the menu
            // removed and the NSIS toolbar deleted by Shutdown itself.
            host.Shutdown();
            Assert.DoesNotContain(menu, menuBar);
            Assert.True(host.Dte.Bars.get_Item("Visual & Installer - NSIS").Deleted);
        }

        [Fact]
        public void ToolbarLayoutIsSavedAtShutdownAndRestoredAtNextStart()
        {
            var first = new VisualStudioHost(null);
            first.LoadAddIn(ext_ConnectMode.ext_cm_Startup);
            var bar = first.Dte.Bars.get_Item("Visual & Installer - Inno Setup");
            // The position and row are changed on the first host only; the second host must report
            // them after its own load.
            bar.Position = MsoBarPosition.msoBarLeft;
            bar.RowIndex = 3;
            first.Shutdown();

            var second = new VisualStudioHost(null);
            second.LoadAddIn(ext_ConnectMode.ext_cm_Startup);
            var restored = second.Dte.Bars.get_Item("Visual & Installer - Inno Setup");
            Assert.Equal(MsoBarPosition.msoBarLeft, restored.Position);
            Assert.Equal(3, restored.RowIndex);
            second.Shutdown();
        }

        [Fact]
        public void CommandStateFollowsLibrariesSelectionAndActiveDocument()
        {
            var host = new VisualStudioHost(null);
            host.LoadAddIn(ext_ConnectMode.ext_cm_Startup);
            // Supported and Enabled ORed together, so each Assert compares the whole flag value
            // and not just one bit.
            const vsCommandStatus enabled = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;

            Assert.Equal(enabled, host.QueryStatus("SettingsCommandVI"));
            // With no wizard library installed, the NSIS wizard and the Inno Setup about command
            // report unsupported.
            Assert.Equal(vsCommandStatus.vsCommandStatusUnsupported, host.QueryStatus("WizardNSIS"));
            Assert.Equal(vsCommandStatus.vsCommandStatusUnsupported, host.QueryStatus("AboutCommandInnoSetup"));

            // convert: only with a setup project selected
            string folder = TestEnvironment.NewFolder("status");
            Assert.Equal(vsCommandStatus.vsCommandStatusUnsupported, host.QueryStatus("ConvertVdProjectInnoSetup"));
            // No file is written at these paths before they are selected or opened; a .csproj
            // leaves convert unsupported, and only the .vdproj enables both convert commands.
            host.Select(Path.Combine(folder, "App.csproj"));
            Assert.Equal(vsCommandStatus.vsCommandStatusUnsupported, host.QueryStatus("ConvertVdProjectInnoSetup"));
            host.Select(Path.Combine(folder, "Setup.vdproj"));
            Assert.Equal(enabled, host.QueryStatus("ConvertVdProjectInnoSetup"));
            Assert.Equal(enabled, host.QueryStatus("ConvertVdProjectNSIS"));

            // the MessageBox designer: only with a script as the active document
            Assert.Equal(vsCommandStatus.vsCommandStatusUnsupported, host.QueryStatus("MessageBoxTemplate"));
            host.Dte.Open(Path.Combine(folder, "Program.cs"));
            Assert.Equal(vsCommandStatus.vsCommandStatusUnsupported, host.QueryStatus("MessageBoxTemplate"));
            // Each of the three script extensions, opened in turn as the active document, must
            // enable the designer.
            foreach (string script in new[] { "a.nsi", "b.nsh", "c.iss" })
            {
                host.Dte.Open(Path.Combine(folder, script));
                Assert.Equal(enabled, host.QueryStatus("MessageBoxTemplate"));
            }
            host.Shutdown();
        }
    }
}
