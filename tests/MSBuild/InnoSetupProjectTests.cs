/*
 * Builds an Inno Setup project with ProjectFile and BuildEngine, checking the logged warnings and
 * errors. It also calls non-public members of InnoSetupCompilerCompileTask through reflection,
 * which reaches the task logic a full build never gets to past the licence error. NewProject
 * copies the package template into a fresh folder and adds a second script. CompileTask creates
 * the task declared first in the Compile target. Call and Set find non-public instance methods and
 * fields by name, so renaming them breaks these tests only at run time.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using InnoSetupCompiler;
using Microsoft.Build.Framework;
using MSBuildStandIn;
using Xunit;

namespace VisualInstaller.Tests.MSBuild
{
    /// <summary>Issue 3: an Inno Setup project built by the MSBuild stand-in with InnoSetupCompiler's tasks; the
    /// code behind the licence check called directly.</summary>
    public class InnoSetupProjectTests
    {
        /// <summary>
        /// NewProject climbs two folders up from here to find the package's template folder.
        /// </summary>
        private static readonly string Bin = Path.GetDirectoryName(typeof(ProjectFile).Assembly.Location);

        public InnoSetupProjectTests()
        {
            TestEnvironment.InstallPath.ToString();
        }

        /// <summary>The project template with a second script, Other.iss.</summary>
        private static string NewProject()
        {
            string folder = TestEnvironment.NewFolder("innoproj");
            // Copies every template file, including InnoSetupProject.innoproj and Script.iss.
            foreach (string file in Directory.GetFiles(Path.Combine(Bin, "..", "..", "veldaTra.InnoSetupProject", "Templates", "InnoSetupProject")))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            File.Copy(Path.Combine(folder, "Script.iss"), Path.Combine(folder, "Other.iss"));
            string project = Path.Combine(folder, "Setup.innoproj");
            // The saved project lists two Compile items, which the first test's "2 .iss files"
            // warning counts.
            File.WriteAllText(project, File.ReadAllText(Path.Combine(folder, "InnoSetupProject.innoproj"))
                .Replace("<Compile Include=\"Script.iss\" />", "<Compile Include=\"Script.iss\" /><Compile Include=\"Other.iss\" />"));
            return project;
        }

        private static string Build(ProjectFile project, out bool built, params string[] targets)
        {
            var output = new StringWriter();
            // built carries Build's result; with no targets given, the project's default targets
            // run.
            built = project.Build(new BuildEngine(output), targets);
            return output.ToString();
        }

        private static InnoSetupCompilerCompileTask CompileTask(ProjectFile project, StringWriter output)
        {
            // The cast throws if the Compile target's first task is not the compile task.
            return (InnoSetupCompilerCompileTask)project.CreateTask(project.Targets["Compile"].Tasks[0], new BuildEngine(output));
        }

        private static object Call(object task, string method, params object[] arguments)
        {
            // GetMethod returns null for an unknown name, so Invoke then throws; an overloaded
            // name throws AmbiguousMatchException.
            return task.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(task, arguments);
        }

        private static void Set(object task, string field, object value)
        {
            task.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(task, value);
        }

        [Fact]
        public void CompileStopsAtTheRefusedLicenceOrAnEmptyCompilerPath()
        {
            string project = NewProject();
            // The default build warns about the two scripts, then fails at the licence check
            // before any Output folder is made.
            string output = Build(new ProjectFile(project), out bool built);
            Assert.False(built);
            Assert.Contains("Visual & Installer(1,1): warning : 2 .iss files found in InnoSetupProject.", output);
            Assert.Contains("Visual & Installer(1,1): error : Trial version has expired, please purchase license.key", output);
            Assert.False(Directory.Exists(Path.Combine(Path.GetDirectoryName(project), "Output")));

            // The empty compiler path is reported instead of the licence message, so that check
            // comes first.
            output = Build(new ProjectFile(project, new Dictionary<string, string> { ["PathInnoSetup"] = "" }), out built);
            Assert.False(built);
            Assert.Contains("Visual & Installer(1,1): error : Path to Inno Setup compiler [iscc.exe] is not configured correctly!", output);
            Assert.DoesNotContain("Trial version", output);
        }

        [Fact]
        public void CleanAndTheDummyTaskSucceed()
        {
            string output = Build(new ProjectFile(NewProject()), out bool built, "Clean", "ResolveAssemblyReferences");
            Assert.True(built);
            // Both targets succeed and log only their names.
            Assert.Equal("Clean:\nResolveAssemblyReferences:\n", output.Replace("\r", ""));
        }

        [Fact]
        public void CancelKillsTheRunningCompiler()
        {
            var project = new ProjectFile(NewProject());
            // the compiler waits on a script that nobody writes
            string script = Path.Combine(Path.GetDirectoryName(project.FullPath), "Pipe.iss");
            // A named pipe: opening it for reading blocks until a writer appears, so iscc keeps
            // running.
            Process.Start("mkfifo", "\"" + script + "\"").WaitForExit();
            var iscc = Process.Start(new ProcessStartInfo(project.Properties["PathInnoSetup"], "\"" + script + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                // Waits up to 50 × 100 ms, or five seconds, for the iscc process to be listed.
                for (int i = 0; i < 50 && !Process.GetProcessesByName("iscc").Any(p => p.Id == iscc.Id); i++)
                    Thread.Sleep(100);
                var output = new StringWriter();
                ((ICancelableTask)CompileTask(project, output)).Cancel();
                Assert.True(iscc.WaitForExit(5000));
                Assert.Equal("Compilation canceled.", output.ToString().Trim());
            }
            finally
            {
                // Keeps a failed test from leaving the blocked compiler running.
                if (!iscc.HasExited)
                    iscc.Kill();
            }
        }

        [Fact]
        public void SymbolsOfTheProjectReachTheBuildTools()
        {
            // VERSION's value is quoted and contains a space, and each property ends in a space as
            // the page stores it.
            var project = new ProjectFile(NewProject(), new Dictionary<string, string> { ["DirectivesSymbol"] = "/DAPP=Demo VERSION=\"1.2 beta\" ", ["CompilerOutput"] = "/OSetups " });
            var output = new StringWriter();
            var task = CompileTask(project, output);
            // The symbol dictionary starts empty. The echo output below shows that RunExternalTool
            // substitutes {#APP} and {#VERSION} from symbols defined by the formatting call.
            Set(task, "mDefinedSymbols", new Dictionary<string, string>());

            // The single /D value becomes one /D per symbol; the quoted value stays whole and the
            // trailing spaces are dropped.
            Assert.Equal("/OSetups /DAPP=Demo /DVERSION=\"1.2 beta\"", Call(task, "FormatIsccOptions", task.IsccOptions));
            Call(task, "RunExternalTool", "LaunchToolAfterBuild", "echo {#APP} {#VERSION}");
            Assert.Contains("\n  Demo 1.2 beta\n", output.ToString().Replace("\r", ""));
        }

        [Fact]
        public void CompilerOutputGivesTheInstallerOrTheErrorsFileAndLine()
        {
            var project = new ProjectFile(NewProject());
            string folder = Path.GetDirectoryName(project.FullPath);
            File.WriteAllText(Path.Combine(folder, "Part.iss"), "[Tasks]\n\n[Unknown]\n");
            File.AppendAllText(Path.Combine(folder, "Other.iss"), "#include \"Part.iss\"\n");
            var task = CompileTask(project, new StringWriter());
            foreach (string script in new[] { "Script.iss", "Other.iss" })
            {
                // ISCC run as the task runs it; its standard error follows its output
                var iscc = Process.Start(new ProcessStartInfo(task.PathInnoSetup, string.Format("\"{0}\\{1}\" /DVISUAL_INSTALLER=VISUAL_INSTALLER", folder, script)) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
                string log = iscc.StandardOutput.ReadToEnd() + iscc.StandardError.ReadToEnd();
                iscc.WaitForExit();
                // The task's log parsers work on the non-empty lines of the output.
                Set(task, "mCleanLog", log.Split('\n').Where(l => l != "").ToArray());
                if (script == "Script.iss")
                {
                    object[] installer = { null };
                    Assert.True((bool)Call(task, "WasCompileSuccesfull"));
                    Assert.True((bool)Call(task, "GetInstallerNameFromLog", installer));
                    // The installer path is read from the log, and the file it names must exist.
                    Assert.Equal(Path.Combine(folder, "Output", "Setup.exe"), installer[0]);
                    Assert.True(File.Exists((string)installer[0]));
                }
                else
                {
                    Assert.False((bool)Call(task, "WasCompileSuccesfull"));
                    // The error is expected on the last but one log line; " in " separates the
                    // message from its file and line number.
                    string error = (string)Call(task, "GetLastButOneLogLine");
                    Assert.Equal(3, Call(task, "ParseErrorLineNumber", error, " in "));
                    Assert.Equal(Path.Combine(folder, "Part.iss"), Call(task, "ParseIncludedFile", error));
                    Assert.Equal("Unrecognized section name \"Unknown\".", Call(task, "GetErrorDetail", error));
                }
            }
        }

        [Fact]
        public void SetupDirectiveHintsAreReadFromProgramData()
        {
            // The hints are keyed by Setup directive name, each holding an array of strings.
            Dictionary<string, string[]> hints = HelperUtils.LoadXMLdoc();
            Assert.Equal("lzma2/max", hints["Compression"][1]);
            Assert.Equal("yes or no", hints["SolidCompression"][0]);
        }
    }
}
