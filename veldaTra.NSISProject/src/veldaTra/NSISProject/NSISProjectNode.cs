using Microsoft.VisualStudio.Project;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;

namespace veldaTra.NSISProject
{
    /// <summary>
    /// The node of an NSIS project (*.nsisproj) in Solution Explorer.
    /// </summary>
    internal class NSISProjectNode : ProjectNode
    {
        #region fields
        /// <summary>
        /// The package that this project node belongs to.
        /// </summary>
        private NSISProjectPackage package;

        /// <summary>
        /// The icons of the node (NodeIcon.bmp), shared by every NSIS project node.
        /// </summary>
        private static ImageList imageList;

        /// <summary>
        /// Stores the index the Imagelist object defined in for this node's icon.
        /// </summary>
        internal static int imageIndex;
        #endregion

        #region overriden properties
        /// <summary>
        /// Gets the index of this project's icon in the hierarchy image list.
        /// </summary>
        public override int ImageIndex
        {
            get
            {
                return imageIndex;
            }
        }
        #endregion

        #region ctors
        /// <summary>
        /// Sets the image list to be used for the icons of the node.
        /// </summary>
        static NSISProjectNode()
        {
            Stream stream = typeof(NSISProjectNode).Assembly.GetManifestResourceStream("veldaTra.NSISProject.Resources.NodeIcon.bmp");
            imageList = Utilities.GetImageList(stream);
            Trace.WriteLine("[NSISProject] Entering constructor for: NSISProjectNode");
        }

        /// <param name="package">The instance of the project package class that the node of the hierarchy belongs to.</param>
        public NSISProjectNode(NSISProjectPackage package)
        {
            this.package = package;

            // The node's icons follow those already in the hierarchy's image list.
            imageIndex = this.ImageHandler.ImageList.Images.Count;
            foreach (Image image in imageList.Images)
                ImageHandler.AddImage(image);
        }
        #endregion

        #region overriden ProjectNode properties
        /// <summary>
        /// Gets the GUID value for the project factory
        /// </summary>
        public override Guid ProjectGuid
        {
            get
            {
                return GuidList.guidNSISProjectFactory;
            }
        }

        /// <summary>
        /// Gets the type of the project
        /// </summary>
        public override string ProjectType
        {
            get
            {
                return "NSISProjectType";
            }
        }
        #endregion

        #region overriden ProjectNode methods
        /// <summary>
        /// Copies a template's file into the project, with its $nameSpace$ and $className$ tokens replaced.
        /// </summary>
        public override void AddFileFromTemplate(string source, string target)
        {
            var nameSpace = FileTemplateProcessor.GetFileNamespace(target, this);
            var className = Path.GetFileNameWithoutExtension(target);

            FileTemplateProcessor.AddReplace("$nameSpace$", nameSpace);
            FileTemplateProcessor.AddReplace("$className$", className);

            FileTemplateProcessor.UntokenFile(source, target);
            FileTemplateProcessor.Reset();
        }

        /// <summary>
        /// The property pages shown for the project: the general page.
        /// </summary>
        protected override Guid[] GetConfigurationIndependentPropertyPages()
        {
            return new Guid[] { typeof(GeneralPropertyPage).GUID };
        }

        /// <summary>
        /// The page that is shown first and has the focus: the general page.
        /// </summary>
        protected override Guid[] GetPriorityProjectDesignerPages()
        {
            return new Guid[] { typeof(GeneralPropertyPage).GUID };
        }
        #endregion
    }
}
