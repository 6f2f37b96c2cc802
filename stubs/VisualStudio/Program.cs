// Stand-in for Visual Studio: the command line of the host. Each argument is one command
// ("addin startup", "exec SettingsCommandVI", ...); "-" reads further commands from standard
// input, a line each. Commands are the [HostCommand] methods of this assembly.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using EnvDTE;
using Extensibility;

namespace VisualStudioStandIn
{
    [AttributeUsage(AttributeTargets.Method)]
    public class HostCommandAttribute : Attribute
    {
        public readonly string Name;
        public readonly string Usage;

        public HostCommandAttribute(string name, string usage)
        {
            Name = name;
            Usage = usage;
        }
    }

    public static partial class Program
    {
        private static bool sExit;

        [STAThread]
        public static int Main(string[] args)
        {
            var commands = typeof(Program).Assembly.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .Where(m => m.GetCustomAttribute<HostCommandAttribute>() != null)
                .ToDictionary(m => m.GetCustomAttribute<HostCommandAttribute>().Name);
            if (args.Length == 0)
            {
                Console.WriteLine("usage: devenv.exe \"command args\" ... (\"-\" reads commands from standard input)");
                foreach (var command in commands.Values.Select(m => m.GetCustomAttribute<HostCommandAttribute>()).OrderBy(c => c.Name))
                    Console.WriteLine("  {0,-12} {1}", command.Name, command.Usage);
                return 1;
            }

            var host = new VisualStudioHost(Console.Out);
            var lines = new List<string>();
            foreach (string arg in args)
            {
                if (arg == "-")
                {
                    string line;
                    while ((line = Console.ReadLine()) != null)
                        lines.Add(line);
                }
                else
                    lines.Add(arg);
            }
            int result = 0;
            foreach (string line in lines)
            {
                string[] words = Split(line);
                if (words.Length == 0 || words[0].StartsWith("#"))
                    continue;
                Console.WriteLine("> " + line);
                MethodInfo method;
                if (!commands.TryGetValue(words[0], out method))
                {
                    Console.WriteLine("unknown command '" + words[0] + "'");
                    result = 1;
                    continue;
                }
                try
                {
                    method.Invoke(null, new object[] { host, words.Skip(1).ToArray() });
                }
                catch (TargetInvocationException e)
                {
                    Console.WriteLine(e.InnerException);
                    result = 1;
                }
            }
            if (sExit)
            {
                CloseWindows();
                Environment.Exit(result);
            }
            return result;
        }

        /// <summary>
        /// Visual Studio closing closes the windows still open, each on its own thread, before the
        /// process ends (under Mono a window thread still running when the process ends can crash it).
        /// </summary>
        private static void CloseWindows()
        {
            foreach (System.Windows.Forms.Form form in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToArray())
            {
                try
                {
                    form.BeginInvoke(new System.Windows.Forms.MethodInvoker(form.Close));
                }
                catch (InvalidOperationException)
                {
                    // closed meanwhile
                }
            }
            System.Threading.SpinWait.SpinUntil(() => System.Windows.Forms.Application.OpenForms.Count == 0, 5000);
            System.Threading.Thread.Sleep(100);
        }

        /// <summary>Words of a command; double quotes keep spaces in one word.</summary>
        public static string[] Split(string line)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in line)
            {
                if (c == '"') { quoted = !quoted; any = true; }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (any) words.Add(word.ToString());
                    word.Clear();
                    any = false;
                }
                else { word.Append(c); any = true; }
            }
            if (any) words.Add(word.ToString());
            return words.ToArray();
        }

        [HostCommand("addin", "[startup|afterstartup]  load the add-in; print its commands, menus and toolbars")]
        public static void LoadAddIn(VisualStudioHost host, string[] args)
        {
            bool after = args.Length > 0 && args[0] == "afterstartup";
            host.LoadAddIn(after ? ext_ConnectMode.ext_cm_AfterStartup : ext_ConnectMode.ext_cm_Startup);
            host.PrintCommands();
            host.PrintCommandBars();
        }

        [HostCommand("status", "[name ...]  QueryStatus of the named commands (all when none is named)")]
        public static void Status(VisualStudioHost host, string[] args)
        {
            var names = args.Length > 0 ? args : host.Dte.CommandList.Items.Select(c => c.Name).ToArray();
            foreach (string name in names)
                host.Out.WriteLine("  {0,-55} {1}", host.FullCommandName(name), VisualStudioHost.StatusText(host.QueryStatus(name)));
        }

        [HostCommand("exec", "name  run a command (QueryStatus, then Exec when enabled)")]
        public static void Exec(VisualStudioHost host, string[] args)
        {
            host.Exec(args[0]);
        }

        [HostCommand("open", "file  open a document and make it the active one")]
        public static void Open(VisualStudioHost host, string[] args)
        {
            host.Out.WriteLine("active document: " + host.Dte.Open(args[0]).FullName);
        }

        [HostCommand("select", "project  select a project in Solution Explorer (added to the solution when new)")]
        public static void Select(VisualStudioHost host, string[] args)
        {
            host.Select(args[0]);
            host.Out.WriteLine("selected: " + string.Join(", ", host.Dte.SolutionExplorer.Selection.Select(s => s.Name)));
        }

        [HostCommand("bars", "print the menus and toolbars")]
        public static void Bars(VisualStudioHost host, string[] args)
        {
            host.PrintCommandBars();
        }

        [HostCommand("toolbar", "name position row visible  the user moves a toolbar (msoBarTop, msoBarLeft, ...; row; True/False)")]
        public static void Toolbar(VisualStudioHost host, string[] args)
        {
            var bar = host.Dte.Bars.get_Item(args[0]);
            bar.Position = (Microsoft.VisualStudio.CommandBars.MsoBarPosition)Enum.Parse(typeof(Microsoft.VisualStudio.CommandBars.MsoBarPosition), args[1]);
            bar.RowIndex = int.Parse(args[2]);
            bar.Visible = bool.Parse(args[3]);
        }

        [HostCommand("shutdown", "close Visual Studio: OnBeginShutdown, OnDisconnection, then end the process")]
        public static void Shutdown(VisualStudioHost host, string[] args)
        {
            // Unlike closing Visual Studio, this does not stop the command list: any commands
            // after it still run, and Main ends the process only after the last one.
            sExit = true;
            host.Shutdown();
            host.PrintCommandBars();
        }
    }
}
