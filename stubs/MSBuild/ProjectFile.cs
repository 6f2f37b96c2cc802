// Stand-in for MSBuild's project engine: reads a project file as MSBuild does, with the parts
// the projects here use: its imports, property groups, item groups, UsingTask elements and
// targets; $(Property) and @(Item) expansion; conditions of the form 'a' == 'b' / 'a' != 'b'
// joined by "and" / "or". It creates each task from the assembly its UsingTask names, sets the
// task's parameters and runs Execute.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Build.Framework;

namespace MSBuildStandIn
{
    /// <summary>A task element of a target: its name and its parameters as written.</summary>
    public class TaskElement
    {
        public string Name;
        public Dictionary<string, string> Parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string FileDirectory;
    }

    public class TargetElement
    {
        public string Name;
        public string DependsOnTargets = "";
        public List<TaskElement> Tasks = new List<TaskElement>();
        public string FileDirectory;
    }

    public class ProjectFile
    {
        public readonly string FullPath;
        public readonly string DefaultTargets;
        public readonly Dictionary<string, string> Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, List<string>> Items = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, TargetElement> Targets = new Dictionary<string, TargetElement>(StringComparer.OrdinalIgnoreCase);
        /// <summary>task name (as a task element names it) to its assembly file</summary>
        public readonly Dictionary<string, KeyValuePair<string, string>> UsingTasks = new Dictionary<string, KeyValuePair<string, string>>(StringComparer.OrdinalIgnoreCase);

        private readonly HashSet<string> mGlobalProperties;
        private readonly List<KeyValuePair<XElement, string>> mItemGroups = new List<KeyValuePair<XElement, string>>();
        private readonly HashSet<string> mTargetsRun = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private string mFirstTarget;

        /// <summary>The task running now (Cancel reaches it).</summary>
        public ITask CurrentTask { get; private set; }

        public ProjectFile(string path, IDictionary<string, string> globalProperties = null)
        {
            FullPath = Path.GetFullPath(path);
            Properties["MSBuildProjectFullPath"] = FullPath;
            Properties["MSBuildProjectDirectory"] = Path.GetDirectoryName(FullPath);
            Properties["MSBuildProjectFile"] = Path.GetFileName(FullPath);
            Properties["MSBuildProjectName"] = Path.GetFileNameWithoutExtension(FullPath);
            // This points at this stub's own folder, unlike MSBuild, which sets it to its
            // extensions folder.
            Properties["MSBuildExtensionsPath"] = Path.GetDirectoryName(typeof(ProjectFile).Assembly.Location);
            foreach (var property in globalProperties ?? new Dictionary<string, string>())
                Properties[property.Key] = property.Value;
            mGlobalProperties = new HashSet<string>(globalProperties?.Keys ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);

            XElement root = Load(FullPath);
            DefaultTargets = (string)root.Attribute("DefaultTargets");
            foreach (var group in mItemGroups)
                foreach (XElement item in group.Key.Elements().Where(e => IsTrue(e, group.Value)))
                {
                    if (!Items.ContainsKey(item.Name.LocalName))
                        Items[item.Name.LocalName] = new List<string>();
                    // Include is split on semicolons and taken literally here, with no wildcards,
                    // Exclude or metadata, all of which MSBuild evaluates.
                    Items[item.Name.LocalName].AddRange(Expand((string)item.Attribute("Include"), group.Value)
                        .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()));
                }
        }

        /// <summary>Evaluates one file: properties and imports in their order; item groups, tasks
        /// and targets are kept for later, with the folder of the file that holds them.</summary>
        private XElement Load(string file)
        {
            XElement root = XDocument.Load(file).Root;
            string directory = Path.GetDirectoryName(Path.GetFullPath(file)) + Path.DirectorySeparatorChar;
            foreach (XElement element in root.Elements().Where(e => IsTrue(e, directory)))
            {
                switch (element.Name.LocalName)
                {
                    case "PropertyGroup":
                        foreach (XElement property in element.Elements().Where(e => IsTrue(e, directory)))
                            if (!mGlobalProperties.Contains(property.Name.LocalName))
                                Properties[property.Name.LocalName] = Expand(property.Value, directory);
                        break;
                    case "Import":
                        // A file imported twice is loaded again here, whereas MSBuild skips a
                        // repeated import with a warning; a missing file throws from
                        // XDocument.Load instead of giving MSBuild's error.
                        string import = Expand((string)element.Attribute("Project"), directory).Replace('\\', Path.DirectorySeparatorChar);
                        Load(Path.Combine(directory, import));
                        break;
                    case "ItemGroup":
                        mItemGroups.Add(new KeyValuePair<XElement, string>(element, directory));
                        break;
                    case "UsingTask":
                        string taskName = (string)element.Attribute("TaskName");
                        var task = new KeyValuePair<string, string>(taskName, Expand((string)element.Attribute("AssemblyFile"), directory));
                        UsingTasks[taskName] = task;
                        UsingTasks[taskName.Split('.').Last()] = task;
                        break;
                    case "Target":
                        var target = new TargetElement { Name = (string)element.Attribute("Name"), DependsOnTargets = (string)element.Attribute("DependsOnTargets") ?? "", FileDirectory = directory };
                        // Every child element is taken as a task here. A Condition or
                        // ContinueOnError attribute on a task becomes a parameter the task
                        // rejects, a task's Output elements are ignored, and a PropertyGroup
                        // inside a target is looked up as a task, all of which MSBuild handles;
                        // the target's own Condition, Inputs and Outputs are ignored too.
                        foreach (XElement taskElement in element.Elements())
                        {
                            var t = new TaskElement { Name = taskElement.Name.LocalName, FileDirectory = directory };
                            foreach (XAttribute attribute in taskElement.Attributes())
                                t.Parameters[attribute.Name.LocalName] = attribute.Value;
                            target.Tasks.Add(t);
                        }
                        Targets[target.Name] = target;
                        mFirstTarget = mFirstTarget ?? target.Name;
                        break;
                }
            }
            return root;
        }

        /// <summary>Expands $(Property) and @(Item) in the text; $(MSBuildThisFileDirectory) is the
        /// folder of the file the text stands in.</summary>
        public string Expand(string text, string fileDirectory)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            // Only plain names expand here; MSBuild's property functions $([...]), item transforms
            // and %(metadata) are left as written.
            text = Regex.Replace(text, @"\$\(\s*([\w.]+)\s*\)", m =>
            {
                string value;
                if (m.Groups[1].Value.Equals("MSBuildThisFileDirectory", StringComparison.OrdinalIgnoreCase))
                    return fileDirectory;
                return Properties.TryGetValue(m.Groups[1].Value, out value) ? value : string.Empty;
            });
            return Regex.Replace(text, @"@\(\s*([\w.]+)\s*\)", m =>
            {
                List<string> items;
                return Items.TryGetValue(m.Groups[1].Value, out items) ? string.Join(";", items) : string.Empty;
            });
        }

        private bool IsTrue(XElement element, string fileDirectory)
        {
            return IsTrue((string)element.Attribute("Condition"), fileDirectory);
        }

        /// <summary>'a' == 'b' and 'a' != 'b' comparisons (case-insensitive, as MSBuild's), joined by
        /// "and" and "or".</summary>
        public bool IsTrue(string condition, string fileDirectory)
        {
            if (string.IsNullOrWhiteSpace(condition))
                return true;
            return Regex.Split(condition, @"\s+or\s+", RegexOptions.IgnoreCase).Any(any =>
                Regex.Split(any, @"\s+and\s+", RegexOptions.IgnoreCase).All(comparison =>
                {
                    // Anything beyond quoted comparisons, such as Exists(), parentheses or !,
                    // throws here, though MSBuild evaluates it.
                    Match m = Regex.Match(comparison, @"^\s*'([^']*)'\s*(==|!=)\s*'([^']*)'\s*$");
                    if (!m.Success)
                        throw new InvalidOperationException("condition not understood: " + condition);
                    bool equal = string.Equals(Expand(m.Groups[1].Value, fileDirectory), Expand(m.Groups[3].Value, fileDirectory), StringComparison.OrdinalIgnoreCase);
                    return m.Groups[2].Value == "==" ? equal : !equal;
                }));
        }

        /// <summary>Builds the targets (or the default ones) and those they depend on, each once;
        /// stops at the first that fails.</summary>
        public bool Build(IBuildEngine engine, params string[] targets)
        {
            if (targets.Length == 0)
                targets = (DefaultTargets ?? mFirstTarget ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            return targets.All(t => BuildTarget(t.Trim(), engine));
        }

        private bool BuildTarget(string name, IBuildEngine engine)
        {
            if (!mTargetsRun.Add(name))
                return true;
            TargetElement target;
            if (!Targets.TryGetValue(name, out target))
            {
                engine.LogErrorEvent(new BuildErrorEventArgs("", "MSB4057", FullPath, 0, 0, 0, 0, string.Format("The target \"{0}\" does not exist in the project.", name), "", "MSBuild"));
                return false;
            }
            foreach (string dependency in Expand(target.DependsOnTargets, target.FileDirectory).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                if (!BuildTarget(dependency.Trim(), engine))
                    return false;
            if (target.Tasks.Count > 0)
                engine.LogMessageEvent(new BuildMessageEventArgs(name + ":", "", "MSBuild", MessageImportance.Normal));
            foreach (TaskElement element in target.Tasks)
            {
                CurrentTask = CreateTask(element, engine);
                try
                {
                    if (!CurrentTask.Execute())
                        return false;
                }
                finally
                {
                    CurrentTask = null;
                }
            }
            return true;
        }

        /// <summary>Creates the task from the assembly its UsingTask names and sets its parameters,
        /// expanded (each logged as MSBuild logs it, at diagnostic verbosity).</summary>
        public ITask CreateTask(TaskElement element, IBuildEngine engine)
        {
            KeyValuePair<string, string> usingTask;
            if (!UsingTasks.TryGetValue(element.Name, out usingTask))
                throw new InvalidOperationException(string.Format("The \"{0}\" task was not found.", element.Name));
            Assembly assembly = Assembly.LoadFrom(usingTask.Value.Replace('\\', Path.DirectorySeparatorChar));
            Type type = assembly.GetType(usingTask.Key) ?? assembly.GetTypes().Single(t => t.Name == element.Name);
            var task = (ITask)Activator.CreateInstance(type);
            task.BuildEngine = engine;
            foreach (var parameter in element.Parameters)
            {
                PropertyInfo property = type.GetProperty(parameter.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property == null)
                    throw new InvalidOperationException(string.Format("The \"{0}\" parameter is not supported by the \"{1}\" task.", parameter.Key, element.Name));
                string value = Expand(parameter.Value, element.FileDirectory);
                engine.LogMessageEvent(new BuildMessageEventArgs("  Task Parameter:" + property.Name + "=" + value, "", "MSBuild", MessageImportance.Low));
                // Unlike MSBuild, which leaves a parameter unset when its value expands to empty,
                // an empty value is still set here, so a bool or int parameter throws; array and
                // ITaskItem parameters also fail to convert, where MSBuild splits the value on
                // semicolons.
                property.SetValue(task, Convert.ChangeType(value, property.PropertyType));
            }
            return task;
        }
    }
}
