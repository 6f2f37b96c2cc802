// Stand-in for Visual Studio's automation model (EnvDTE / EnvDTE80): the DTE, its named
// commands, the solution with its projects and items, Solution Explorer's selection and the
// open documents. Only the members the add-in and the packages call are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EnvDTE;
using EnvDTE80;

namespace VisualStudioStandIn
{
    public partial class AddInStandIn : StandInObject
    {
        public AddInStandIn(string progId, string name) : base(typeof(AddIn))
        {
            ProgID = progId;
            Name = name;
        }

        public string ProgID { get; private set; }
        public string Name { get; private set; }
        public bool Connected { get; set; }
    }

    public partial class DteStandIn : StandInObject
    {
        public readonly CommandsStandIn CommandList = new CommandsStandIn();
        public readonly CommandBarsStandIn Bars = new CommandBarsStandIn();
        public readonly SolutionStandIn SolutionModel;
        public readonly UIHierarchyStandIn SolutionExplorer = new UIHierarchyStandIn();
        public readonly List<DocumentStandIn> Documents = new List<DocumentStandIn>();
        public DocumentStandIn Active;

        public DteStandIn() : base(typeof(DTE), typeof(DTE2), typeof(_DTE))
        {
            SolutionModel = new SolutionStandIn(this);
        }

        public CommandsStandIn Commands { get { return CommandList; } }
        public object CommandBars { get { return Bars.Com; } }
        public SolutionStandIn Solution { get { return SolutionModel; } }
        public DocumentStandIn ActiveDocument { get { return Active; } }
        /// <summary>
        /// These are fixed values, whereas Visual Studio answers with the registry root and version
        /// of the instance that is running.
        /// </summary>
        public string RegistryRoot { get { return "Software\\Microsoft\\VisualStudio\\17.0"; } }
        public string Version { get { return "17.0"; } }
        public WindowsStandIn Windows { get { return new WindowsStandIn(this); } }

        /// <summary>Opens a file as the active document (a new one, or the one already open).</summary>
        public DocumentStandIn Open(string path)
        {
            string fullPath = Path.GetFullPath(path);
            Active = Documents.FirstOrDefault(d => d.FullName == fullPath);
            if (Active == null)
            {
                Active = new DocumentStandIn(this, fullPath);
                Documents.Add(Active);
            }
            return Active;
        }
    }

    public partial class CommandsStandIn : StandInObject
    {
        public readonly List<CommandStandIn> Items = new List<CommandStandIn>();

        public CommandsStandIn() : base(typeof(Commands), typeof(Commands2)) { }

        /// <summary>Like Visual Studio, an unknown name throws.</summary>
        public CommandStandIn Item(object index, int id)
        {
            // The id argument is ignored and index is matched only as a command name, whereas
            // Visual Studio also takes a command GUID string together with its id.
            var command = Items.FirstOrDefault(c => c.Name == (string)index);
            if (command == null)
                throw new ArgumentException("The command '" + index + "' is not registered");
            return command;
        }

        public CommandStandIn AddNamedCommand(AddIn addIn, string name, string buttonText, string tooltip, bool msoButton, int bitmap, ref object[] contextUIGUIDs, int disableFlags)
        {
            // A name that is already registered is added again here, and Item then finds the first
            // one, whereas Visual Studio throws for a duplicate; msoButton and contextUIGUIDs are
            // ignored.
            var command = new CommandStandIn(addIn.ProgID + "." + name, buttonText, tooltip, bitmap, disableFlags);
            Items.Add(command);
            return command;
        }

        public int Count { get { return Items.Count; } }

        public IEnumerator GetEnumerator()
        {
            foreach (var command in Items.ToArray())
                yield return command.Com;
        }
    }

    public partial class CommandStandIn : StandInObject
    {
        public readonly string ButtonText;
        public readonly string Tooltip;
        public readonly int Bitmap;
        public readonly int DisableFlags;

        public CommandStandIn(string name, string buttonText, string tooltip, int bitmap, int disableFlags) : base(typeof(Command))
        {
            Name = name;
            ButtonText = buttonText;
            Tooltip = tooltip;
            Bitmap = bitmap;
            DisableFlags = disableFlags;
        }

        public string Name { get; private set; }

        /// <summary>A button for this command on the given bar, at a 1-based position.</summary>
        public CommandBarButtonStandIn AddControl(object owner, int position)
        {
            var bar = From<CommandBarStandIn>(owner);
            var button = new CommandBarButtonStandIn(this) { Caption = ButtonText, TooltipText = Tooltip };
            bar.ControlList.Insert(button, position);
            return button;
        }
    }

    public partial class WindowsStandIn : StandInObject
    {
        private readonly DteStandIn mDte;

        public WindowsStandIn(DteStandIn dte) : base(typeof(EnvDTE.Windows)) { mDte = dte; }

        public WindowStandIn Item(object index)
        {
            // Only Solution Explorer is known here, and each call gives a new window over the same
            // hierarchy.
            if ((string)index == EnvDTE.Constants.vsWindowKindSolutionExplorer)
                return new WindowStandIn(mDte.SolutionExplorer);
            throw new ArgumentException("No window '" + index + "'");
        }
    }

    public partial class WindowStandIn : StandInObject
    {
        private readonly StandInObject mObject;

        public WindowStandIn(StandInObject windowObject) : base(typeof(Window)) { mObject = windowObject; }

        public object Object { get { return mObject.Com; } }
    }

    /// <summary>Solution Explorer: the selected nodes.</summary>
    public partial class UIHierarchyStandIn : StandInObject
    {
        public readonly List<UIHierarchyItemStandIn> Selection = new List<UIHierarchyItemStandIn>();

        public UIHierarchyStandIn() : base(typeof(UIHierarchy)) { }

        public object SelectedItems { get { return Selection.Select(i => i.Com).ToArray(); } }
    }

    public partial class UIHierarchyItemStandIn : StandInObject
    {
        private readonly StandInObject mObject;

        public UIHierarchyItemStandIn(string name, StandInObject nodeObject) : base(typeof(UIHierarchyItem))
        {
            Name = name;
            mObject = nodeObject;
        }

        public string Name { get; private set; }
        public object Object { get { return mObject.Com; } }
    }

    public partial class SolutionStandIn : StandInObject
    {
        public readonly List<ProjectStandIn> ProjectList = new List<ProjectStandIn>();
        private readonly DteStandIn mDte;

        public SolutionStandIn(DteStandIn dte) : base(typeof(Solution), typeof(Solution2), typeof(_Solution))
        {
            mDte = dte;
            // FullName is set even before any project is added, whereas Visual Studio gives an
            // empty FullName while no solution is open.
            FullName = Path.Combine(Directory.GetCurrentDirectory(), "Solution.sln");
        }

        public DteStandIn DTE { get { return mDte; } }
        public string FullName { get; set; }
        public ProjectsStandIn Projects { get { return new ProjectsStandIn(ProjectList); } }
    }

    public partial class ProjectsStandIn : StandInObject
    {
        private readonly List<ProjectStandIn> mProjects;

        public ProjectsStandIn(List<ProjectStandIn> projects) : base(typeof(Projects)) { mProjects = projects; }

        public int Count { get { return mProjects.Count; } }

        public ProjectStandIn Item(object index)
        {
            return index is int ? mProjects[(int)index - 1] : mProjects.First(p => p.Name == (string)index);
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var project in mProjects.ToArray())
                yield return project.Com;
        }
    }

    public partial class ProjectStandIn : StandInObject
    {
        /// <summary>Project kinds by the extension of the project file.</summary>
        public static readonly Dictionary<string, string> Kinds = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".vdproj", "{54435603-DBB4-11D2-8724-00A0C9A8B90C}" },
            { ".nsisproj", "{040ECBDE-118F-47B7-BE98-E6E3FFCE59D0}" },
            { ".innoproj", "{3B84926E-F739-4306-9FA2-3627D2E8779A}" },
        };

        public ProjectStandIn(string fullName, string kind) : base(typeof(Project))
        {
            FullName = fullName;
            Kind = kind;
            Name = Path.GetFileNameWithoutExtension(fullName);
            // UniqueName is the bare file name, whereas Visual Studio gives the project file's
            // path relative to the solution folder, so the two agree only for a project beside the
            // solution.
            UniqueName = Path.GetFileName(fullName);
        }

        public string Name { get; set; }
        public string FullName { get; set; }
        public string UniqueName { get; set; }
        public string Kind { get; set; }
    }

    public partial class DocumentStandIn : StandInObject
    {
        private readonly DteStandIn mDte;

        public DocumentStandIn(DteStandIn dte, string fullName) : base(typeof(Document))
        {
            mDte = dte;
            FullName = fullName;
        }

        public string FullName { get; private set; }
        public DteStandIn DTE { get { return mDte; } }
    }
}
