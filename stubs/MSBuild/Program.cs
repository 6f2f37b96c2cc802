// Stand-in for MSBuild, the host of the Inno Setup project's tasks: the command line
// ("msbuild Project.innoproj [/t:Target;...] [/p:Name=Value;...] [/v:diag]"). It builds the targets with
// the ProjectFile and BuildEngine of this folder and ends with MSBuild's summary; Ctrl+C
// cancels the running task, as MSBuild does.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Build.Framework;

namespace MSBuildStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string projectPath = null;
            var targets = new List<string>();
            var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            bool diagnostic = false;
            foreach (string arg in args)
            {
                // Only the short /t:, /p: and /v:diag switches are recognised here. MSBuild also
                // takes long forms such as /target: and /property:, but here any other switch,
                // such as /v:m, is taken as the project path.
                if (arg.StartsWith("/t:", StringComparison.OrdinalIgnoreCase) || arg.StartsWith("-t:", StringComparison.OrdinalIgnoreCase))
                    targets.AddRange(arg.Substring(3).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                else if (arg.StartsWith("/p:", StringComparison.OrdinalIgnoreCase) || arg.StartsWith("-p:", StringComparison.OrdinalIgnoreCase))
                    foreach (string property in arg.Substring(3).Split(';').Where(p => p.Contains("=")))
                        properties[property.Substring(0, property.IndexOf('=')).Trim()] = property.Substring(property.IndexOf('=') + 1);
                else if (arg.StartsWith("/v:diag", StringComparison.OrdinalIgnoreCase) || arg.StartsWith("-v:diag", StringComparison.OrdinalIgnoreCase))
                    diagnostic = true;
                else
                    projectPath = arg;
            }
            // Without a project argument this stub prints usage, whereas MSBuild looks for a
            // project file in the current folder.
            if (projectPath == null)
            {
                Console.WriteLine("usage: msbuild.exe Project.innoproj [/t:Target;...] [/p:Name=Value;...] [/v:diag]");
                return 1;
            }

            var engine = new BuildEngine(Console.Out) { Diagnostic = diagnostic };
            var project = new ProjectFile(projectPath, properties);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                Console.WriteLine("Attempting to cancel the build...");
                (project.CurrentTask as ICancelableTask)?.Cancel();
            };
            Console.WriteLine("Project \"{0}\" ({1} target(s)):", project.FullPath, targets.Count == 0 ? "default" : string.Join(";", targets));
            bool result = project.Build(engine, targets.ToArray()) && engine.Errors == 0;
            Console.WriteLine();
            Console.WriteLine(result ? "Build succeeded." : "Build FAILED.");
            Console.WriteLine("    {0} Warning(s)", engine.Warnings);
            Console.WriteLine("    {0} Error(s)", engine.Errors);
            return result ? 0 : 1;
        }
    }
}
