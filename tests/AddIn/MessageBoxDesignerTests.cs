/*
 * Checks the MessageBox designer and New Project from Script. Design writes a script, opens it at
 * a line in a VisualStudioHost, answers the designer dialog with control values and a button, and
 * returns the document's text, which the tests compare with the expected inserted code. Other
 * tests drive MsgBoxForm directly to check the lines GetResultCode builds for NSIS and for Inno
 * Setup. The last test calls the private include scanners through reflection on a folder of empty
 * files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EnvDTE;
using Extensibility;
using VisualStudioStandIn;
using Xunit;

namespace VisualInstaller.Tests.AddIn
{
    /// <summary>Issue 8: the MessageBox designer and New Project from Script.</summary>
    public class MessageBoxDesignerTests
    {
        public MessageBoxDesignerTests()
        {
            TestEnvironment.InstallPath.ToString();
        }

        /// <summary>
        /// The script open at the line, the designer answered with the controls' values and the
        /// button: the document's text afterwards.
        /// </summary>
        private static string Design(string fileName, string script, int line, params string[] answer)
        {
            string path = Path.Combine(TestEnvironment.NewFolder("msgbox"), fileName);
            File.WriteAllText(path, script);
            var host = new VisualStudioHost(null);
            host.LoadAddIn(ext_ConnectMode.ext_cm_Startup);
            host.Dte.Open(path).MoveToLine(line);
            // The handler is registered before Exec runs. Every entry but the last is split at its
            // first '=' into control name and value, so a value may contain '='; the last entry
            // names the button to click.
            host.AnswerNextDialog(dialog =>
            {
                foreach (string value in answer.Take(answer.Length - 1))
                    VisualStudioHost.SetControl(dialog, value.Split('=')[0], value.Substring(value.IndexOf('=') + 1));
                ((Button)dialog.Controls.Find(answer.Last(), true).Single()).PerformClick();
            });
            Assert.True(host.Exec("MessageBoxTemplate"));
            host.Shutdown();
            // The text is read after Shutdown, and CRLF is turned into LF so the expected strings
            // can use plain newlines.
            return host.Dte.Active.Text.ToString().Replace("\r\n", "\n");
        }

        [Fact]
        public void NsisMessageBoxIsInsertedAtTheCaretAndCompiles()
        {
            string text = Design("setup.nsi", "Name \"Demo\"\nOutFile \"demo.exe\"\nRequestExecutionLevel user\nSection\ndone:\nSectionEnd\n", 5,
                "textBoxText=Install \"Demo\"?\r\nSure?", "comboBoxButtons=MB_YESNO", "comboBoxIcon=MB_ICONQUESTION",
                "comboBoxDefaultButton=MB_DEFBUTTON2", "comboBoxSilentDefault=IDYES", "checkBoxMB_TOPMOST=true", "checkBoxResult2=true", "textBoxLabel2=done", "buttonOK");

            Assert.Equal("Name \"Demo\"\nOutFile \"demo.exe\"\nRequestExecutionLevel user\nSection\n"
                + "MessageBox MB_YESNO|MB_ICONQUESTION|MB_DEFBUTTON2|MB_TOPMOST \"Install $\\\"Demo$\\\"?$\\r$\\nSure?\" /SD IDYES IDNO done\n"
                + "done:\nSectionEnd\n", text);
            // the script compiles with the real NSIS compiler
            string script = Path.Combine(TestEnvironment.NewFolder("makensis"), "setup.nsi");
            File.WriteAllText(script, text);
            // Runs makensis from the PATH directly, without the shell; exit code 0 means the
            // generated script compiled.
            var makensis = System.Diagnostics.Process.Start(new ProcessStartInfo("makensis", "-V1 \"" + script + "\"") { UseShellExecute = false });
            makensis.WaitForExit();
            Assert.Equal(0, makensis.ExitCode);
        }

        [Fact]
        public void InnoSetupMsgBoxIsInsertedAtTheCaret()
        {
            // Inno Setup escapes: the apostrophe is doubled and the CRLF becomes #13#10 between
            // quoted pieces; results one and three of MB_YESNOCANCEL, IDYES and IDCANCEL, each get
            // a begin/end branch of a case statement.
            string text = Design("setup.iss", "[Code]\nfunction InitializeSetup(): Boolean;\nbegin\n  Result := True;\nend;\n", 4,
                "textBoxText=Isn't it\r\nfine?", "comboBoxButtons=MB_YESNOCANCEL", "comboBoxIcon=mbConfirmation",
                "checkBoxMB_SETFOREGROUND=true", "checkBoxResult1=true", "checkBoxResult3=true", "buttonOK");

            Assert.Equal("[Code]\nfunction InitializeSetup(): Boolean;\nbegin\n"
                + "case MsgBox('Isn''t it'#13#10'fine?', mbConfirmation, MB_YESNOCANCEL or MB_SETFOREGROUND) of\n"
                + "  IDYES:\n    begin\n    end;\n  IDCANCEL:\n    begin\n    end;\nend;\n"
                + "  Result := True;\nend;\n", text);
        }

        [Fact]
        public void CancelInsertsNothing()
        {
            // Cancel must leave the document unchanged even though text was entered.
            Assert.Equal("Section\nSectionEnd\n", Design("setup.nsh", "Section\nSectionEnd\n", 2, "textBoxText=Hello", "buttonCancel"));
        }

        [Fact]
        public void NsisJumpsAtMostOnTwoLabelledResults()
        {
            using (var form = new MsgBoxForm())
            {
                form.InitializeAsNSIS();
                VisualStudioHost.SetControl(form, "comboBoxButtons", "MB_ABORTRETRYIGNORE");
                foreach (string box in new[] { "checkBoxResult1", "checkBoxResult2", "checkBoxResult3" })
                    VisualStudioHost.SetControl(form, box, "true");
                // With all three boxes ticked, the third stays unchecked, so at most two results
                // can be set; a blank label one then gets no jump, and only IDRETRY with the label
                // retry is left.
                Assert.False(((CheckBox)form.Controls.Find("checkBoxResult3", true).Single()).Checked);
                VisualStudioHost.SetControl(form, "textBoxLabel1", " ");
                Assert.Equal(new[] { "MessageBox MB_ABORTRETRYIGNORE \"\" IDRETRY retry" }, form.GetResultCode());
            }
        }

        [Fact]
        public void InnoSetupCodeFollowsTheHandledResultsAndTheSuppressedDefault()
        {
            using (var form = new MsgBoxForm())
            {
                form.InitializeAsInnoSetup();
                VisualStudioHost.SetControl(form, "textBoxText", "Hello");
                // With only the text set, the defaults give a plain MsgBox with mbInformation and
                // MB_OK.
                Assert.Equal(new[] { "MsgBox('Hello', mbInformation, MB_OK);" }, form.GetResultCode());

                VisualStudioHost.SetControl(form, "comboBoxButtons", "MB_OKCANCEL");
                VisualStudioHost.SetControl(form, "comboBoxDefaultButton", "MB_DEFBUTTON2");
                VisualStudioHost.SetControl(form, "comboBoxSilentDefault", "IDCANCEL");
                VisualStudioHost.SetControl(form, "checkBoxResult1", "true");
                // A silent default switches to SuppressibleMsgBox with IDCANCEL as its last
                // argument, and a single handled result gives an if on IDOK instead of a case
                // statement.
                Assert.Equal(new[] { "if SuppressibleMsgBox('Hello', mbInformation, MB_OKCANCEL or MB_DEFBUTTON2, IDCANCEL) = IDOK then", "begin", "end;" },
                    form.GetResultCode());
            }
        }

        [Fact]
        public void NewProjectFromScriptDoesNothingWithoutALicence()
        {
            var host = new VisualStudioHost(null);
            host.LoadAddIn(ext_ConnectMode.ext_cm_Startup);
            bool dialogOpened = false;
            using (host.AnswerNextDialog(dialog => { dialogOpened = true; dialog.Close(); }))
                Assert.True(host.Exec("CreateProjectFromScript"));
            // DoEvents lets any dialog queued by Exec appear before dialogOpened is checked; the
            // solution must also stay without projects.
            Application.DoEvents();
            Assert.False(dialogOpened);
            Assert.Empty(host.Dte.SolutionModel.ProjectList);
            host.Shutdown();
        }

        [Fact]
        public void IncludeScannersAddTheIncludedFilesThatExistBesideTheScript()
        {
            string folder = TestEnvironment.NewFolder("includes");
            Directory.CreateDirectory(Path.Combine(folder, "inc"));
            foreach (string file in new[] { "a.nsh", "b.nsh", "c.nsh", "d.nsh", "inc/e.nsh", "a.iss", "inc/b.iss" })
                File.WriteAllText(Path.Combine(folder, file), "");
            // Covers double quotes, upper-case !INCLUDE with flags and single quotes, backticks,
            // no quotes, a subfolder path, MUI2.nsh absent from the folder, a commented line and a
            // missing file; only the five files that exist are expected, named without their
            // subfolder.
            File.WriteAllText(Path.Combine(folder, "setup.nsi"), string.Join("\n", "!include \"a.nsh\"", "  !INCLUDE /NONFATAL /CHARSET=UTF8 'b.nsh'",
                "!include `c.nsh`", "!include d.nsh", "!include \"inc\\e.nsh\"", "!include MUI2.nsh", "; !include \"a.iss\"", "!include \"missing.nsh\""));
            // For Inno Setup, only the quoted includes that exist count; the commented line and
            // the angle-bracket form add nothing.
            File.WriteAllText(Path.Combine(folder, "setup.iss"), string.Join("\n", "#include \"a.iss\"", "#include \"inc\\b.iss\"", "; #include \"a.nsh\"", "#include <b.nsh>"));

            foreach (var scan in new[] { new { Method = "ScanNsiFileForIncludes", Script = "setup.nsi", Expected = new[] { "a.nsh", "b.nsh", "c.nsh", "d.nsh", "e.nsh" } },
                                         new { Method = "ScanIssFileForIncludes", Script = "setup.iss", Expected = new[] { "a.iss", "b.iss" } } })
            {
                var project = new ProjectStandIn(Path.Combine(folder, "Setup.nsisproj"), "");
                // The scanners are non-public static methods, so reflection calls them with the
                // script's path and the project's Com object.
                typeof(ConnectUtilities).GetMethod(scan.Method, BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { Path.Combine(folder, scan.Script), project.Com });
                // The items must follow the order of the include lines, and each item's full path
                // must point at a file that exists.
                Assert.Equal(scan.Expected, project.ProjectItems.Items.Select(i => i.Name));
                Assert.All(project.ProjectItems.Items, i => Assert.True(File.Exists(i.FullPath)));
            }
        }
    }
}
