// Stand-in for Visual Studio's part in a package's projects: a new project from a template, or
// a project file opened, through the project factory its package registered for the file's
// extension; the project's property pages, created by the CLSIDs the project lists (from the
// package that registers them), shown for a configuration as the property grid shows them
// (each value by its property page converter), changed and applied; Save All. It holds no
// logic of the project.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace VisualStudioStandIn
{
    public partial class VisualStudioHost
    {
        public readonly List<ProjectNode> ProjectNodes = new List<ProjectNode>();

        /// <summary>
        /// Creates (CPF_CLONEFILE: NAME in LOCATION from the template FILE) or opens
        /// (CPF_OPENFILE) a project through the factory registered for the file's extension.
        /// </summary>
        public ProjectNode CreateProject(string file, string location, string name, __VSCREATEPROJFLAGS flags)
        {
            string kind;
            IVsProjectFactory factory;
            if (!ProjectStandIn.Kinds.TryGetValue(Path.GetExtension(file), out kind) || !ProjectTypes.Factories.TryGetValue(new Guid(kind), out factory))
                throw new InvalidOperationException("no project factory is registered for " + file + " (load its package first)");
            Guid iid = VSConstants.IID_IUnknown;
            IntPtr unknown;
            int canceled;
            ErrorHandler.ThrowOnFailure(factory.CreateProject(Path.GetFullPath(file), location == null ? null : Path.GetFullPath(location), name, (uint)flags, ref iid, out unknown, out canceled));
            var node = (ProjectNode)Marshal.GetObjectForIUnknown(unknown);
            Marshal.Release(unknown);
            ProjectNodes.Add(node);
            return node;
        }

        public ProjectNode ProjectNode(string nameOrFile)
        {
            return ProjectNodes.Last(p => p.Caption == nameOrFile || p.FileName == Path.GetFullPath(nameOrFile));
        }

        /// <summary>The project's property pages (first the priority ones), shown for one of its configurations.</summary>
        public List<SettingsPage> OpenPropertyPages(ProjectNode node, string configuration)
        {
            string ids = node.GetProperty((int)__VSHPROPID2.VSHPROPID_PriorityPropertyPagesCLSIDList) + ";" + node.GetProperty((int)__VSHPROPID2.VSHPROPID_PropertyPagesCLSIDList);
            var pages = new List<SettingsPage>();
            foreach (Guid id in ids.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => new Guid(s)).Distinct())
            {
                Type type = Packages.Values.SelectMany(p => p.GetType().GetCustomAttributes(typeof(ProvideObjectAttribute), false).Cast<ProvideObjectAttribute>())
                    .Select(a => a.ObjectType).First(t => t.GUID == id);
                var page = (SettingsPage)Activator.CreateInstance(type);
                // Each page gets only SetObjects, with a ProjectConfig made for it here. No page
                // site is set and no page is activated, which the property pages frame in Visual
                // Studio does before showing a page.
                page.SetObjects(1, new object[] { new ProjectConfig(node, configuration) });
                pages.Add(page);
            }
            return pages;
        }

        /// <summary>The page's properties as the property grid lists them: by category, then name.</summary>
        public static IEnumerable<PropertyDescriptor> GridProperties(SettingsPage page)
        {
            return TypeDescriptor.GetProperties(page).Cast<PropertyDescriptor>().Where(p => p.IsBrowsable)
                .OrderBy(p => p.Category, StringComparer.Ordinal).ThenBy(p => p.DisplayName, StringComparer.Ordinal);
        }

        /// <summary>The converter the grid shows a property with: its type's property page converter, else its own.</summary>
        public static TypeConverter GridConverter(PropertyDescriptor property)
        {
            var attribute = (PropertyPageTypeConverterAttribute)TypeDescriptor.GetAttributes(property.PropertyType)[typeof(PropertyPageTypeConverterAttribute)];
            return attribute != null ? (TypeConverter)Activator.CreateInstance(attribute.ConverterType) : property.Converter;
        }

        /// <summary>The user types a value into the grid (as the grid shows it) for a property, by its name or caption.</summary>
        public static void SetGridValue(SettingsPage page, string name, string text)
        {
            PropertyDescriptor property = GridProperties(page).FirstOrDefault(p => p.Name == name || p.DisplayName == name);
            if (property == null || property.IsReadOnly)
                throw new ArgumentException("the page \"" + page.Name + "\" has no property '" + name + "' to set");
            property.SetValue(page, GridConverter(property).ConvertFromString(text));
        }

        public void PrintProjectNode(ProjectNode node)
        {
            Out.WriteLine("project node {0} ({1}): {2}", node.Caption, node.FileName, node.GetType().FullName);
            Out.WriteLine("  guid {0}, type {1}, sited={2}", node.ProjectGuid.ToString("B"), node.ProjectType, node.Site != null);
            Out.WriteLine("  image index {0} of {1} in the hierarchy's image list", node.ImageIndex, node.ImageHandler.ImageList.Images.Count);
            foreach (string file in node.ItemFiles)
                Out.WriteLine("  item {0}{1}", file, File.Exists(file) ? "" : " (missing)");
            var loaded = Microsoft.Build.Evaluation.ProjectCollection.GlobalProjectCollection.LoadedProjects.FirstOrDefault(p => p.FullPath == node.FileName);
            if (loaded != null && loaded.Targets.ContainsKey("Compile"))
                foreach (var task in loaded.Targets["Compile"].Tasks.Take(1))
                    Out.WriteLine("  MSBuild: loaded; Compile target's first task {0} {1}", task.Name, string.Join(" ", task.Parameters.Select(p => p.Key + "=\"" + p.Value + "\"")));
            Out.WriteLine("  property pages {0}", node.GetProperty((int)__VSHPROPID2.VSHPROPID_PropertyPagesCLSIDList));
        }

        public void PrintPropertyPage(SettingsPage page, string configuration)
        {
            Out.WriteLine("property page \"{0}\" ({1}), configuration {2}:", page.Name, page.GetType().FullName, configuration);
            foreach (PropertyDescriptor property in GridProperties(page))
            {
                TypeConverter converter = GridConverter(property);
                string values = converter.GetStandardValuesSupported() ? "  [" + string.Join(", ", converter.GetStandardValues().Cast<object>().Select(v => converter.ConvertToString(v))) + "]" : "";
                Out.WriteLine("  {0,-26} {1,-50} = {2}{3}", "[" + property.Category + "]", property.DisplayName + " (" + property.Name + ")", converter.ConvertToString(property.GetValue(page)), values);
            }
        }
    }

    public static partial class Program
    {
        [HostCommand("newproject", "template folder name  a new project NAME in FOLDER from a template of ProjectTemplates (NSISProject, ...); print its node")]
        public static void NewProject(VisualStudioHost host, string[] args)
        {
            string folder = Path.Combine(VisualStudioHost.BinFolder, "ProjectTemplates", args[0]);
            string template = File.Exists(args[0]) ? args[0] : Directory.GetFiles(folder).First(f => ProjectStandIn.Kinds.ContainsKey(Path.GetExtension(f)));
            host.PrintProjectNode(host.CreateProject(template, args[1], args[2], __VSCREATEPROJFLAGS.CPF_CLONEFILE));
        }

        [HostCommand("openproject", "file  open a project file; print its node")]
        public static void OpenProject(VisualStudioHost host, string[] args)
        {
            host.PrintProjectNode(host.CreateProject(args[0], null, null, __VSCREATEPROJFLAGS.CPF_OPENFILE));
        }

        [HostCommand("properties", "project configuration  open the project's property pages for a configuration (Debug, ...); print them")]
        public static void Properties(VisualStudioHost host, string[] args)
        {
            foreach (SettingsPage page in host.OpenPropertyPages(host.ProjectNode(args[0]), args[1]))
                host.PrintPropertyPage(page, args[1]);
        }

        [HostCommand("setproperty", "project configuration name=value ...  set values on the project's property pages (a property by its name or caption, a value as the page shows it), Apply, then Save All")]
        public static void SetProperty(VisualStudioHost host, string[] args)
        {
            ProjectNode node = host.ProjectNode(args[0]);
            List<SettingsPage> pages = host.OpenPropertyPages(node, args[1]);
            foreach (string assignment in args.Skip(2))
            {
                string name = assignment.Substring(0, assignment.IndexOf('='));
                VisualStudioHost.SetGridValue(pages.FirstOrDefault(p => VisualStudioHost.GridProperties(p).Any(d => d.Name == name || d.DisplayName == name)) ?? pages[0], name, assignment.Substring(name.Length + 1));
            }
            foreach (SettingsPage page in pages)
                host.Out.WriteLine("apply \"{0}\": {1}", page.Name, page.Apply() == VSConstants.S_OK ? "S_OK" : "failed");
            // Only this project is saved here, whereas Visual Studio's Save All saves every
            // changed document and project.
            ErrorHandler.ThrowOnFailure(node.Save(null, 0, 0));
            host.Out.WriteLine("saved " + node.FileName);
        }
    }
}
