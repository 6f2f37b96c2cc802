/*
 * Runs the add-in's convert commands from start to finish on a sample setup project. Sample copies
 * the project into a new folder, and Convert loads a host, selects the project, runs the command
 * and shuts the host down. Finish then finds the progress dialog among the application's open
 * forms, waits for its button, reads the messages and closes the dialog. All access to the form
 * goes through Invoke on the form's thread. The tests check the NSIS and Inno Setup scripts and
 * project files, compile the NSIS script with makensis, and check the error shown for an
 * unreadable project.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Extensibility;
using VisualStudioStandIn;
using Xunit;

namespace VisualInstaller.Tests.Converter
{
    /// <summary>
    /// Issue 7: a Visual Studio setup project selected in Solution Explorer, converted into NSIS
    /// or Inno Setup by the add-in's commands.
    /// </summary>
    public class ConvertJobTests
    {
        public ConvertJobTests()
        {
            // The value is discarded: the getter is read only for what TestEnvironment does on
            // first access.
            TestEnvironment.InstallPath.ToString();
        }

        /// <summary>The sample setup project (tests/Converter/Setup.vdproj) in a new folder.</summary>
        internal static string Sample()
        {
            // Each call gets its own folder, so the generated .nsi, .iss and project files of one
            // test never meet another's.
            string path = Path.Combine(TestEnvironment.NewFolder("convert"), "Setup.vdproj");
            // The sample is looked for in a Converter folder beside the test assembly.
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(ConvertJobTests).Assembly.Location), "Converter", "Setup.vdproj"), path);
            return path;
        }

        /// <summary>The project selected, the command run; the dialog's messages.</summary>
        private static string Convert(string project, string command)
        {
            var host = new VisualStudioHost(null);
            host.LoadAddIn(ext_ConnectMode.ext_cm_Startup);
            host.Select(project);
            Assert.True(host.Exec(command));
            host.Shutdown();
            // The dialog is waited for after Shutdown and is told apart from others by the project
            // path in its messages.
            return Finish(project);
        }

        private static T On<T>(Form form, Func<T> read)
        {
            // Invoke runs read on the thread that owns the form and returns its result as object,
            // which is cast back to T.
            return (T)form.Invoke(read);
        }

        private static string Messages(Form dialog)
        {
            // Single assumes the dialog has exactly one TextBox, and throws otherwise.
            return dialog.Controls.OfType<TextBox>().Single().Text;
        }

        private static bool Enabled(Form dialog)
        {
            return dialog.Controls.OfType<Button>().Single().Enabled;
        }

        /// <summary>
        /// The messages of the progress dialog that reports on the project, once its button is
        /// enabled (the conversion is over); the dialog is closed, and gone, before the next one opens.
        /// </summary>
        internal static string Finish(string project)
        {
            Form dialog = null;
            // Polls at most 200 times, 50 ms apart, for about 10 s in all; ToArray takes a
            // snapshot of OpenForms, and once the dialog is found, ?? keeps it while the loop
            // waits for the button.
            for (int wait = 0; wait < 200 && (dialog == null || !On(dialog, () => Enabled(dialog))); wait++, Thread.Sleep(50))
                dialog = dialog ?? Application.OpenForms.Cast<Form>().ToArray().FirstOrDefault(f =>
                    f.Text == "Visual & Installer - Setup Project Converter" && On(f, () => Messages(f).Contains(project)));
            // If the time ran out, whether or not the dialog was found, this line fails the test.
            Assert.True(On(dialog, () => Enabled(dialog)));
            string messages = On(dialog, () => Messages(dialog));
            dialog.Invoke(new Action(dialog.Close));
            // Waits until the closed dialog has left OpenForms, so the next Finish cannot pick it
            // up.
            for (int wait = 0; wait < 200 && Application.OpenForms.Cast<Form>().ToArray().Contains(dialog); wait++)
                Thread.Sleep(50);
            return messages;
        }

        [Fact]
        public void ConvertToNsisWritesTheScriptAndItsProject()
        {
            string project = Sample();
            string messages = Convert(project, "ConvertVdProjectNSIS");

            Assert.Contains("Conversion finished.", messages);
            // Line endings are normalised so the expected fragments can be written with \n.
            string script = File.ReadAllText(Path.ChangeExtension(project, ".nsi")).Replace("\r\n", "\n");
            Assert.Contains("!define PRODUCT_NAME \"Contoso Viewer\"\n!define PRODUCT_VERSION \"2.1.0\"\nName \"${PRODUCT_NAME} ${PRODUCT_VERSION}\"", script);
            Assert.Contains("InstallDir \"$PROGRAMFILES\\Contoso\\Contoso Viewer\"", script);
            Assert.Contains("  SetOutPath \"$INSTDIR\\bin\"\n  File \"Files\\app.ico\"\n  File \"Files\\Contoso.Core.dll\"\n  File \"App\\obj\\Release\\Viewer.exe\"\n", script);
            // The registry value's trailing backslash is kept after the path: the result is
            // $INSTDIR\.
            Assert.Contains("  WriteRegStr HKLM \"Software\\Contoso\\Contoso Viewer\" \"InstallPath\" \"$INSTDIR\\\"", script);
            // The quotes inside the quoted NSIS argument are escaped as $\".
            Assert.Contains("  SetOutPath \"$INSTDIR\"\n  CreateDirectory \"$SMPROGRAMS\\Contoso Viewer\"\n  CreateShortCut \"$SMPROGRAMS\\Contoso Viewer\\Contoso Viewer.lnk\" \"$INSTDIR\\bin\\Viewer.exe\" "
                + "\"/open $\\\"$INSTDIR\\readme.txt$\\\"\" \"$INSTDIR\\bin\\App.ico\" \"0\" SW_SHOWNORMAL \"\" \"Starts Contoso Viewer\"", script);
            Assert.Contains("<Compile Include=\"Setup.nsi\" />", File.ReadAllText(Path.ChangeExtension(project, ".nsisproj")));

            // the real NSIS compiler builds it, with the files the setup project names
            string folder = Path.GetDirectoryName(project);
            // Each file the setup project names is created with its own path as content, so
            // makensis finds every file the script includes.
            foreach (string file in new[] { "Files/readme.txt", "Files/app.ico", "Files/Contoso.Core.dll", "App/obj/Release/Viewer.exe" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, file)));
                File.WriteAllText(Path.Combine(folder, file), file);
            }
            // makensis must be on PATH; -V1 cuts its output down, and an exit code of 0 means the
            // script compiled.
            var makensis = Process.Start(new ProcessStartInfo("makensis", "-V1 \"" + Path.ChangeExtension(project, ".nsi") + "\"") { UseShellExecute = false });
            makensis.WaitForExit();
            Assert.Equal(0, makensis.ExitCode);
        }

        [Fact]
        public void ConvertToInnoSetupWritesTheScriptAndItsProject()
        {
            string project = Sample();
            Assert.Contains("Conversion finished.", Convert(project, "ConvertVdProjectInnoSetup"));

            string script = File.ReadAllText(Path.ChangeExtension(project, ".iss")).Replace("\r\n", "\n");
            // Inno Setup reads { as the start of a constant, so the AppId's opening brace is
            // doubled.
            Assert.Contains("[Setup]\nAppId={{4E5F6071-8293-44A4-B5C6-D7E8F90A1B2C}\nAppName=Contoso Viewer\nAppVersion=2.1.0\nAppPublisher=Contoso\n", script);
            Assert.Contains("DefaultDirName={autopf}\\Contoso\\Contoso Viewer\n", script);
            // Files bound for different folders each get their own DestDir.
            Assert.Contains("[Files]\nSource: \"Files\\readme.txt\"; DestDir: \"{app}\"\nSource: \"Files\\app.ico\"; DestDir: \"{app}\\bin\"\n", script);
            Assert.Contains("Source: \"App\\obj\\Release\\Viewer.exe\"; DestDir: \"{app}\\bin\"\n", script);
            // Quotes inside a quoted Inno Setup parameter are doubled.
            Assert.Contains("Name: \"{autoprograms}\\Contoso Viewer\\Contoso Viewer\"; Filename: \"{app}\\bin\\Viewer.exe\"; Parameters: \"/open \"\"{app}\\readme.txt\"\"\"; "
                + "WorkingDir: \"{app}\"; Comment: \"Starts Contoso Viewer\"; IconFilename: \"{app}\\bin\\App.ico\"; IconIndex: 0\n", script);
            Assert.Contains("Root: HKLM; Subkey: \"Software\\Contoso\\Contoso Viewer\"; ValueType: string; ValueName: \"InstallPath\"; ValueData: \"{app}\\\"\n", script);
            Assert.Contains("<Compile Include=\"Setup.iss\" />", File.ReadAllText(Path.ChangeExtension(project, ".innoproj")));
        }

        [Fact]
        public void UnreadableProjectGivesTheErrorInTheProgressDialog()
        {
            string project = Path.Combine(TestEnvironment.NewFolder("convert"), "Broken.vdproj");
            // Both blocks are left open, and each of the five lines ends with \n.
            File.WriteAllText(project, "\"DeployProject\"\n{\n\"VSVersion\" = \"3:800\"\n\"Deployable\"\n{\n");

            string messages = Convert(project, "ConvertVdProjectInnoSetup");

            Assert.Contains("Exception: Broken.vdproj(6): a quoted string expected, found the end of the file", messages);
            // When reading fails, no script is written.
            Assert.False(File.Exists(Path.ChangeExtension(project, ".iss")));
        }
    }
}
