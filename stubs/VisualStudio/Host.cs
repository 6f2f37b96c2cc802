// Stand-in for Visual Studio itself, the host of the add-in and the packages: it loads the
// add-in as Visual Studio does (from its .AddIn file), routes commands to it and prints what
// it made. It holds no logic of the project.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using EnvDTE;
using Extensibility;
using Microsoft.VisualStudio.CommandBars;

namespace VisualStudioStandIn
{
    public partial class VisualStudioHost
    {
        public readonly DteStandIn Dte = new DteStandIn();
        public readonly TextWriter Out;
        public AddInStandIn AddIn;
        public IDTExtensibility2 Connect;

        public VisualStudioHost(TextWriter output)
        {
            Out = output ?? TextWriter.Null;
            ComRuntime.Apply();
            // what the product traces shows as Visual Studio's debug output does
            System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.TextWriterTraceListener(Out));
            System.Diagnostics.Trace.AutoFlush = true;
        }

        /// <summary>A command status as its flags' names.</summary>
        public static string StatusText(vsCommandStatus status)
        {
            if (status == vsCommandStatus.vsCommandStatusUnsupported)
                return "Unsupported";
            return string.Join("|", Enum.GetValues(typeof(vsCommandStatus)).Cast<vsCommandStatus>()
                .Where(f => f != 0 && (status & f) == f).Select(f => f.ToString().Replace("vsCommandStatus", "")));
        }

        /// <summary>The folder of the stand-in's and the project's assemblies.</summary>
        public static string BinFolder
        {
            get { return Path.GetDirectoryName(typeof(VisualStudioHost).Assembly.Location); }
        }

        /// <summary>
        /// Loads the add-in its .AddIn file names: creates its class, then OnConnection and,
        /// when loaded at startup, OnStartupComplete.
        /// </summary>
        public void LoadAddIn(ext_ConnectMode mode, string addInFile = null)
        {
            var doc = new XmlDocument();
            doc.Load(addInFile ?? Path.Combine(BinFolder, "VisualInstaller.AddIn"));
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("e", "http://schemas.microsoft.com/AutomationExtensibility");
            string assembly = doc.SelectSingleNode("//e:Addin/e:Assembly", ns).InnerText;
            string className = doc.SelectSingleNode("//e:Addin/e:FullClassName", ns).InnerText;
            string friendlyName = doc.SelectSingleNode("//e:Addin/e:FriendlyName", ns).InnerText;

            Assembly addInAssembly = Assembly.LoadFrom(Path.Combine(BinFolder, assembly));
            Connect = (IDTExtensibility2)Activator.CreateInstance(addInAssembly.GetType(className, true));
            AddIn = new AddInStandIn(className, friendlyName);

            Array custom = new object[0];
            Connect.OnConnection(Dte.Com, mode, AddIn.Com, ref custom);
            AddIn.Connected = true;
            // Here OnStartupComplete follows OnConnection at once, whereas Visual Studio calls it
            // only after its whole startup has finished.
            if (mode == ext_ConnectMode.ext_cm_Startup)
                Connect.OnStartupComplete(ref custom);
        }

        /// <summary>Visual Studio closing: OnBeginShutdown, then OnDisconnection.</summary>
        public void Shutdown()
        {
            Array custom = new object[0];
            Connect.OnBeginShutdown(ref custom);
            Connect.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            AddIn.Connected = false;
        }

        public string FullCommandName(string name)
        {
            return name.StartsWith(AddIn.ProgID + ".") ? name : AddIn.ProgID + "." + name;
        }

        public vsCommandStatus QueryStatus(string name)
        {
            vsCommandStatus status = vsCommandStatus.vsCommandStatusUnsupported;
            object text = null;
            ((IDTCommandTarget)Connect).QueryStatus(FullCommandName(name), vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
            return status;
        }

        /// <summary>
        /// Runs a command as a click on its menu item does: only when QueryStatus enables it.
        /// Returns whether the add-in handled it.
        /// </summary>
        public bool Exec(string name)
        {
            vsCommandStatus status = QueryStatus(name);
            Out.WriteLine("QueryStatus " + FullCommandName(name) + ": " + StatusText(status));
            if ((status & vsCommandStatus.vsCommandStatusEnabled) == 0)
                return false;
            object varIn = null, varOut = null;
            bool handled = false;
            ((IDTCommandTarget)Connect).Exec(FullCommandName(name), vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
            Out.WriteLine("Exec " + FullCommandName(name) + ": handled=" + handled);
            return handled;
        }

        /// <summary>Adds a project to the solution; its kind follows the file's extension.</summary>
        public ProjectStandIn AddProject(string path)
        {
            string kind;
            if (!ProjectStandIn.Kinds.TryGetValue(Path.GetExtension(path), out kind))
                kind = "{67294A52-A4F0-11D2-AA88-00C04F688DDE}";
            var project = new ProjectStandIn(Path.GetFullPath(path), kind);
            Dte.SolutionModel.ProjectList.Add(project);
            return project;
        }

        /// <summary>Selects a project of the solution in Solution Explorer, by name or file.</summary>
        public void Select(string nameOrPath)
        {
            // A name or file that is not in the solution becomes a new project and is then
            // selected, whereas Visual Studio's Solution Explorer can only select what the
            // solution already holds.
            var project = Dte.SolutionModel.ProjectList.FirstOrDefault(p => p.Name == nameOrPath || p.FullName == Path.GetFullPath(nameOrPath))
                ?? AddProject(nameOrPath);
            Dte.SolutionExplorer.Selection.Clear();
            Dte.SolutionExplorer.Selection.Add(new UIHierarchyItemStandIn(project.Name, project));
        }

        public void PrintCommands()
        {
            Out.WriteLine("Named commands (" + Dte.CommandList.Items.Count + "):");
            foreach (var command in Dte.CommandList.Items)
                Out.WriteLine("  {0,-55} {1,-42} bitmap {2,4}  {3}", command.Name, "\"" + command.ButtonText + "\"", command.Bitmap, command.Tooltip);
        }

        public void PrintCommandBars()
        {
            foreach (var bar in Dte.Bars.Bars)
            {
                if (bar.Name == "MenuBar")
                {
                    foreach (var popup in bar.ControlList.Items.OfType<CommandBarPopupStandIn>())
                        if (popup.Controls.Count > 0)
                            PrintPopup(popup, "Menu", "  ");
                }
                else if (bar.ControlList.Count > 0)
                {
                    Out.WriteLine("{0} \"{1}\"{2}", bar.IsToolbar ? "Toolbar" : "Context menu", bar.Name,
                        bar.IsToolbar ? string.Format(" visible={0} position={1} row={2}{3}", bar.Visible, bar.Position, bar.RowIndex, bar.Deleted ? " (deleted)" : "") : "");
                    PrintControls(bar, "  ");
                }
            }
        }

        private void PrintPopup(CommandBarPopupStandIn popup, string kind, string indent)
        {
            Out.WriteLine("{0}{1} \"{2}\" (bar {3}) enabled={4} visible={5}", indent.Substring(2), kind, popup.Caption, popup.Bar.Name, popup.Enabled, popup.Visible);
            PrintControls(popup.Bar, indent);
        }

        private void PrintControls(CommandBarStandIn bar, string indent)
        {
            foreach (var control in bar.ControlList.Items)
            {
                var popup = control as CommandBarPopupStandIn;
                if (popup != null)
                    PrintPopup(popup, "Submenu", indent + "  ");
                else
                    Out.WriteLine("{0}{1,-42} -> {2}", indent, control.Caption, ((CommandBarButtonStandIn)control).Command == null ? "" : ((CommandBarButtonStandIn)control).Command.Name);
            }
        }
    }
}
