// Stand-in for the MPF project framework: the project node (a project file, MSBuild XML, made
// from a template or opened, its items, its per-configuration properties, its icons and
// property pages), the configuration a property page edits, the template token processor and
// the image list helper, with only the members the project nodes and pages call.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace Microsoft.VisualStudio.Project
{
    /// <summary>A project in the hierarchy: its project file, sited in Visual Studio's services.</summary>
    public abstract class ProjectNode
    {
        private static readonly string[] FileItemTypes = { "Compile", "Content", "None" };
        private ImageHandler imageHandler;
        private TokenProcessor tokenProcessor;

        public IOleServiceProvider Site { get; private set; }

        /// <summary>The project file (the MSBuild XML) as loaded and changed.</summary>
        internal XDocument ProjectXml { get; private set; }

        public string FileName { get; private set; }

        public string Caption { get { return Path.GetFileNameWithoutExtension(FileName); } }

        public abstract Guid ProjectGuid { get; }

        public abstract string ProjectType { get; }

        /// <summary>The node's icon in the hierarchy's image list (none here).</summary>
        public virtual int ImageIndex { get { return -1; } }

        /// <summary>The hierarchy's image list, to which a project adds its own icons.</summary>
        public ImageHandler ImageHandler
        {
            get { return imageHandler ?? (imageHandler = new ImageHandler()); }
        }

        public TokenProcessor FileTemplateProcessor
        {
            get { return tokenProcessor ?? (tokenProcessor = new TokenProcessor()); }
        }

        /// <summary>The files of the project's items, as the hierarchy shows them under the node.</summary>
        public IEnumerable<string> ItemFiles
        {
            get { return ItemIncludes.Select(include => Path.Combine(Path.GetDirectoryName(FileName), include)); }
        }

        private IEnumerable<string> ItemIncludes
        {
            get
            {
                return ProjectXml.Root.Elements().Where(e => e.Name.LocalName == "ItemGroup").Elements()
                    .Where(i => FileItemTypes.Contains(i.Name.LocalName) && i.Attribute("Include") != null)
                    .Select(i => i.Attribute("Include").Value.Replace('\\', Path.DirectorySeparatorChar));
            }
        }

        public virtual int SetSite(IOleServiceProvider site)
        {
            Site = site;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Loads the project file. With CPF_CLONEFILE the file is a template: the project is
        /// saved as NAME in LOCATION and each item's file is added from the template's folder
        /// (AddFileFromTemplate). The project is then loaded into MSBuild's global project
        /// collection, where the language services find it.
        /// </summary>
        public virtual void Load(string fileName, string location, string name, uint flags, ref Guid iidProject, out int canceled)
        {
            canceled = 0;
            ProjectXml = XDocument.Load(fileName);
            FileName = Path.GetFullPath(fileName);
            if ((flags & (uint)__VSCREATEPROJFLAGS.CPF_CLONEFILE) != 0)
            {
                string extension = Path.GetExtension(fileName);
                string projectName = string.Equals(Path.GetExtension(name), extension, StringComparison.OrdinalIgnoreCase) ? Path.GetFileNameWithoutExtension(name) : Path.GetFileName(name);
                Directory.CreateDirectory(location);
                Save(Path.Combine(location, projectName + extension), 1, 0);
                foreach (string include in ItemIncludes)
                    AddFileFromTemplate(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(fileName)), include), Path.Combine(Path.GetDirectoryName(FileName), include));
            }
            Microsoft.Build.Evaluation.ProjectCollection.GlobalProjectCollection.LoadProject(FileName);
        }

        /// <summary>Writes the project file (to fileToBeSaved, which becomes the project's file when remember is set).</summary>
        public virtual int Save(string fileToBeSaved, int remember, uint formatIndex)
        {
            string file = Path.GetFullPath(fileToBeSaved ?? FileName);
            ProjectXml.Save(file);
            if (remember != 0)
                FileName = file;
            return VSConstants.S_OK;
        }

        /// <summary>Adds a file of a template to the project: the template's file is copied.</summary>
        public virtual void AddFileFromTemplate(string source, string target)
        {
            if (!File.Exists(source))
                throw new FileNotFoundException("The template file is missing", source);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(source, target);
        }

        protected virtual Guid[] GetConfigurationIndependentPropertyPages()
        {
            return new Guid[0];
        }

        protected virtual Guid[] GetPriorityProjectDesignerPages()
        {
            return new Guid[0];
        }

        /// <summary>
        /// A property of the project's root (__VSHPROPID2): the property pages Visual Studio
        /// shows for the project, as a ';'-separated list of their CLSIDs.
        /// </summary>
        public virtual object GetProperty(int propId)
        {
            Guid[] pages;
            if (propId == (int)__VSHPROPID2.VSHPROPID_PropertyPagesCLSIDList)
                pages = GetConfigurationIndependentPropertyPages();
            else if (propId == (int)__VSHPROPID2.VSHPROPID_PriorityPropertyPagesCLSIDList)
                pages = GetPriorityProjectDesignerPages();
            else
                return null;
            return string.Join(";", pages.Select(g => g.ToString("B")));
        }
    }

    /// <summary>
    /// A configuration of a project (Debug, Release, ...): its properties stand in the project
    /// file's PropertyGroup whose Condition is " '$(Configuration)' == 'NAME' ".
    /// </summary>
    public class ProjectConfig
    {
        private const string configString = " '$(Configuration)' == '{0}' ";

        public ProjectConfig(ProjectNode project, string configuration)
        {
            ProjectMgr = project;
            ConfigName = configuration;
        }

        public ProjectNode ProjectMgr { get; private set; }

        public string ConfigName { get; private set; }

        private string Condition { get { return string.Format(configString, ConfigName).Trim(); } }

        private IEnumerable<XElement> PropertyGroups
        {
            get { return ProjectMgr.ProjectXml.Root.Elements().Where(e => e.Name.LocalName == "PropertyGroup"); }
        }

        private static string ConditionOf(XElement element)
        {
            return element.Attribute("Condition") == null ? string.Empty : element.Attribute("Condition").Value.Trim();
        }

        /// <summary>
        /// The property's value in this configuration, as the project file holds it: the last
        /// definition in a group of no condition or of this configuration's; null when none.
        /// </summary>
        public virtual string GetConfigurationProperty(string propertyName, bool resetCache)
        {
            return PropertyGroups.Where(g => ConditionOf(g).Length == 0 || string.Equals(ConditionOf(g), Condition, StringComparison.OrdinalIgnoreCase))
                .Elements().Where(p => p.Name.LocalName == propertyName && ConditionOf(p).Length == 0)
                .Select(p => p.Value).LastOrDefault();
        }

        /// <summary>Sets the property in this configuration's group (added after the others when there is none).</summary>
        public virtual void SetConfigurationProperty(string propertyName, string propertyValue)
        {
            XElement group = PropertyGroups.FirstOrDefault(g => string.Equals(ConditionOf(g), Condition, StringComparison.OrdinalIgnoreCase));
            XNamespace ns = ProjectMgr.ProjectXml.Root.Name.Namespace;
            if (group == null)
            {
                group = new XElement(ns + "PropertyGroup", new XAttribute("Condition", string.Format(configString, ConfigName)));
                XElement last = PropertyGroups.LastOrDefault();
                if (last != null)
                    last.AddAfterSelf(group);
                else
                    ProjectMgr.ProjectXml.Root.AddFirst(group);
            }
            XElement property = group.Elements().FirstOrDefault(p => p.Name.LocalName == propertyName && ConditionOf(p).Length == 0);
            if (property == null)
                group.Add(new XElement(ns + propertyName, propertyValue));
            else
                property.Value = propertyValue;
        }
    }

    /// <summary>The image list of the hierarchy's icons.</summary>
    public class ImageHandler
    {
        private readonly ImageList imageList = new ImageList { ImageSize = new Size(16, 16), ColorDepth = ColorDepth.Depth24Bit };

        public ImageList ImageList { get { return imageList; } }

        public void AddImage(Image image)
        {
            imageList.Images.Add(image);
        }
    }

    /// <summary>Replaces tokens in a template's file while it is copied into a project.</summary>
    public class TokenProcessor
    {
        private readonly Dictionary<string, string> replacements = new Dictionary<string, string>();

        public void AddReplace(string token, string replacement)
        {
            replacements[token] = replacement;
        }

        public void Reset()
        {
            replacements.Clear();
        }

        public void UntokenFile(string source, string destination)
        {
            string text = File.ReadAllText(source);
            foreach (var replacement in replacements)
                text = text.Replace(replacement.Key, replacement.Value);
            Directory.CreateDirectory(Path.GetDirectoryName(destination));
            File.WriteAllText(destination, text);
        }

        /// <summary>The namespace of a project's file: the project's name, then the file's folders under the project.</summary>
        public string GetFileNamespace(string fileFullPath, ProjectNode node)
        {
            string projectFolder = Path.GetDirectoryName(node.FileName);
            string folder = Path.GetDirectoryName(Path.GetFullPath(fileFullPath));
            string relative = folder.StartsWith(projectFolder, StringComparison.OrdinalIgnoreCase) ? folder.Substring(projectFolder.Length).TrimStart(Path.DirectorySeparatorChar) : string.Empty;
            string space = relative.Length == 0 ? node.Caption : node.Caption + "." + relative.Replace(Path.DirectorySeparatorChar, '.');
            return space.Replace(' ', '_');
        }
    }

    public static class Utilities
    {
        /// <summary>An image list of the 16x16 icons of a bitmap strip (magenta is transparent).</summary>
        public static ImageList GetImageList(Stream imageStream)
        {
            var imageList = new ImageList { ColorDepth = ColorDepth.Depth24Bit, ImageSize = new Size(16, 16) };
            if (imageStream == null)
                return imageList;
            imageList.Images.AddStrip(new Bitmap(imageStream));
            imageList.TransparentColor = Color.Magenta;
            return imageList;
        }
    }
}
