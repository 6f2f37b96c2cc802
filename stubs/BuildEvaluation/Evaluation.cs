// Stand-in for MSBuild's evaluation engine (Microsoft.Build.Evaluation / Execution), which
// refuses to run under Mono: the members the language services call, read from the project
// XML. A loaded project lists its targets (its own and those of the files it imports; in an
// import's path $(MSBuildExtensionsPath) is the folder of the stand-ins, as for the MSBuild
// stand-in), each with its tasks and their unevaluated parameters.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Build.Execution;

namespace Microsoft.Build.Evaluation
{
    public class ProjectCollection
    {
        private static readonly ProjectCollection sGlobal = new ProjectCollection();
        private readonly List<Project> mLoaded = new List<Project>();

        public static ProjectCollection GlobalProjectCollection { get { return sGlobal; } }

        public ICollection<Project> LoadedProjects { get { return mLoaded.ToList(); } }

        /// <summary>The project loaded from the file, loaded when it is not yet.</summary>
        public Project LoadProject(string fileName)
        {
            string fullPath = Path.GetFullPath(fileName);
            Project project = mLoaded.FirstOrDefault(p => p.FullPath == fullPath);
            if (project == null)
            {
                project = new Project(fullPath);
                mLoaded.Add(project);
            }
            return project;
        }

        public void UnloadAllProjects()
        {
            mLoaded.Clear();
        }
    }

    public class Project
    {
        public Project(string fullPath)
        {
            FullPath = fullPath;
            Targets = new Dictionary<string, ProjectTargetInstance>(StringComparer.OrdinalIgnoreCase);
            Read(fullPath);
        }

        public string FullPath { get; private set; }

        public IDictionary<string, ProjectTargetInstance> Targets { get; private set; }

        private void Read(string file)
        {
            XElement root = XDocument.Load(file).Root;
            foreach (XElement element in root.Elements())
            {
                if (element.Name.LocalName == "Import")
                {
                    string import = Path.Combine(Path.GetDirectoryName(file), element.Attribute("Project").Value
                        .Replace("$(MSBuildExtensionsPath)", Path.GetDirectoryName(typeof(Project).Assembly.Location))
                        .Replace('\\', Path.DirectorySeparatorChar));
                    if (!import.Contains("$(") && File.Exists(import))
                        Read(import);
                }
                else if (element.Name.LocalName == "Target")
                {
                    // a later target of the same name replaces the earlier one, as in MSBuild
                    var target = new ProjectTargetInstance(element);
                    Targets[target.Name] = target;
                }
            }
        }
    }
}

namespace Microsoft.Build.Execution
{
    public class ProjectTargetInstance
    {
        internal ProjectTargetInstance(XElement element)
        {
            Name = element.Attribute("Name").Value;
            Tasks = element.Elements().Where(e => e.Name.LocalName != "PropertyGroup" && e.Name.LocalName != "ItemGroup")
                .Select(e => new ProjectTaskInstance(e)).ToList();
        }

        public string Name { get; private set; }

        public ICollection<ProjectTaskInstance> Tasks { get; private set; }
    }

    public class ProjectTaskInstance
    {
        internal ProjectTaskInstance(XElement element)
        {
            Name = element.Name.LocalName;
            Parameters = element.Attributes().Where(a => a.Name.LocalName != "Condition" && a.Name.LocalName != "ContinueOnError")
                .ToDictionary(a => a.Name.LocalName, a => a.Value, StringComparer.OrdinalIgnoreCase);
        }

        public string Name { get; private set; }

        public IDictionary<string, string> Parameters { get; private set; }
    }
}
