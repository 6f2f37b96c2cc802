// Stand-in for Visual Studio's project templates and the items of a project: GetProjectTemplate
// finds a template among the stand-in's ProjectTemplates (a folder a template, as the build puts
// them there), AddFromTemplate makes a project of it in a folder, and ProjectItems holds the
// project's files. Visual Studio saves projects itself; the stand-in keeps the items in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EnvDTE;

namespace VisualStudioStandIn
{
    public partial class SolutionStandIn
    {
        /// <summary>The template's project file: ProjectTemplates\Name\*.language (for "Name.zip").</summary>
        public string GetProjectTemplate(string templateName, string language)
        {
            string folder = Path.Combine(VisualStudioHost.BinFolder, "ProjectTemplates", Path.GetFileNameWithoutExtension(templateName));
            string projectFile = Directory.Exists(folder) ? Directory.GetFiles(folder, "*." + language).FirstOrDefault() : null;
            if (projectFile == null)
                throw new FileNotFoundException("The template '" + templateName + "' (" + language + ") is not installed", folder);
            return projectFile;
        }

        /// <summary>
        /// Copies the template's files into the destination folder, the project file named after
        /// the project, and adds the project, holding the other files, to the solution.
        /// </summary>
        public ProjectStandIn AddFromTemplate(string fileName, string destination, string projectName, bool exclusive)
        {
            Directory.CreateDirectory(destination);
            string projectFile = Path.Combine(destination, projectName + Path.GetExtension(fileName));
            File.Copy(fileName, projectFile, true);
            var project = new ProjectStandIn(projectFile, ProjectStandIn.Kinds[Path.GetExtension(fileName)]);
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(fileName)).Where(f => f != fileName))
            {
                string copy = Path.Combine(destination, Path.GetFileName(file));
                File.Copy(file, copy, true);
                project.ProjectItems.AddFromFile(copy);
            }
            ProjectList.Add(project);
            return project;
        }
    }

    public partial class ProjectStandIn
    {
        private ProjectItemsStandIn mItems;

        public ProjectItemsStandIn ProjectItems
        {
            get { return mItems ?? (mItems = new ProjectItemsStandIn()); }
        }
    }

    public partial class ProjectItemsStandIn : StandInObject
    {
        public readonly List<ProjectItemStandIn> Items = new List<ProjectItemStandIn>();

        public ProjectItemsStandIn() : base(typeof(ProjectItems)) { }

        public ProjectItemStandIn AddFromFile(string fileName)
        {
            var item = new ProjectItemStandIn(this, Path.GetFullPath(fileName.Replace('\\', Path.DirectorySeparatorChar)));
            Items.Add(item);
            return item;
        }

        /// <summary>An item by its 1-based index or its name; like Visual Studio, an unknown one throws.</summary>
        public ProjectItemStandIn Item(object index)
        {
            var item = index is int ? Items[(int)index - 1] : Items.FirstOrDefault(i => string.Equals(i.Name, (string)index, StringComparison.OrdinalIgnoreCase));
            if (item == null)
                throw new ArgumentException("The project has no item '" + index + "'");
            return item;
        }

        public int Count { get { return Items.Count; } }

        public IEnumerator GetEnumerator()
        {
            foreach (var item in Items.ToArray())
                yield return item.Com;
        }
    }

    public partial class ProjectItemStandIn : StandInObject
    {
        private readonly ProjectItemsStandIn mCollection;

        public ProjectItemStandIn(ProjectItemsStandIn collection, string fullPath) : base(typeof(ProjectItem))
        {
            mCollection = collection;
            FullPath = fullPath;
        }

        public readonly string FullPath;
        public string Name { get { return Path.GetFileName(FullPath); } }

        public string get_FileNames(short index)
        {
            return FullPath;
        }

        /// <summary>Takes the item out of the project; the file stays.</summary>
        public void Remove()
        {
            mCollection.Items.Remove(this);
        }
    }

    public static partial class Program
    {
        [HostCommand("projects", "print the solution's projects and their items")]
        public static void Projects(VisualStudioHost host, string[] args)
        {
            foreach (var project in host.Dte.SolutionModel.ProjectList)
            {
                host.Out.WriteLine("project {0} ({1}) kind {2}", project.Name, project.FullName, project.Kind);
                foreach (var item in project.ProjectItems.Items)
                    host.Out.WriteLine("  " + item.FullPath);
            }
        }
    }
}
