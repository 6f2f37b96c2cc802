using Microsoft.VisualStudio.Project;
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Diagnostics;

namespace veldaTra.InnoSetupProject
{
	/// <summary>
	/// This is the node that the VSPackages infrastructure that represents the project in the "Solution Explorer" tool window.
	/// <remarks>
	/// <para>The class must, of course, derive from <see cref="ProjectNode"/> base class but it also decorates the
	/// connections possible between VSPackages and the "Solution Explorer" tool window.</para>
	/// </remarks>
	/// </summary>
	internal class InnoSetupProjectNode : ProjectNode
	{
		#region fields
		/// <summary>
		/// The package that this project node belongs to.
		/// </summary>
		private InnoSetupProjectPackage package;

		/// <summary>
		/// This static member sets up the Imagelist member to be retrieved for the node icons and sets the index for this project.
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
				// Points at the first of this project's icons in the shared hierarchy image list,
				// as set by the constructor.
				return imageIndex;
			}
		}
		#endregion
		#region ctors
		/// <summary>
		/// Static constructor for project node class.
		/// <remarks>
		/// <para>Sets the image list to be used for the icons of the file nodes.</para>
		/// </remarks>
		/// </summary>
		static InnoSetupProjectNode()
		{
			// The name must match the embedded bitmap's manifest resource name exactly. It runs
			// once per AppDomain, so every node shares the one image list.
			Stream stream = typeof(InnoSetupProjectNode).Assembly.GetManifestResourceStream("veldaTra.InnoSetupProject.Resources.NodeIcon.bmp");
			imageList = Utilities.GetImageList(stream);
			Trace.WriteLine("[InnoSetupProject] Entering constructor for: InnoSetupProjectNode");
		}

		/// <summary>
		/// The ctor for ProjectNode class.
		/// </summary>
		/// <param name="package">The instance of the project package class that the node of the hierarchy belongs to.</param>
		public InnoSetupProjectNode(InnoSetupProjectPackage package)
		{
			this.package = package;

			// Set the image list for the icons of the node.
			// 1 Get the starting index for our images.
			imageIndex = this.ImageHandler.ImageList.Images.Count;
			// 2 Add the icons for this project to the image list.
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
				return GuidList.guidInnoSetupProjectFactory;
			}
		}

		/// <summary>
		/// Gets the type of the project
		/// </summary>
		public override string ProjectType
		{
			get
			{
				return "InnoSetupProjectType";
			}
		}
		#endregion

		#region overriden ProjectNode methods
		/// <summary>
		/// overriden for untokenising MyTemplate files
		/// </summary>
		/// <param name="source"></param>
		/// <param name="target"></param>
		public override void AddFileFromTemplate(string source, string target)
		{
			// Both values are derived from the target path. For a target of "Setup\Main.iss" the
			// class name is "Main".
			var nameSpace = FileTemplateProcessor.GetFileNamespace(target, this);
			var className = Path.GetFileNameWithoutExtension(target);

			// The token strings must match the template text exactly, including the dollar signs.
			FileTemplateProcessor.AddReplace("$nameSpace$", nameSpace);
			FileTemplateProcessor.AddReplace("$className$", className);

			FileTemplateProcessor.UntokenFile(source, target);
			// Clears the replacements after each file so they do not carry over to the next
			// template added.
			FileTemplateProcessor.Reset();
		}

		/// <summary>
		/// This overrides the base class method to return the guids of property pages which should be 
		/// displayed for all configurations. This project shows the general property page.
		/// </summary>
		/// <returns>An array of guids for the property pages that should be displayed for all configurations
		/// (common properties as well as configuration specific properties).</returns>
		protected override Guid[] GetConfigurationIndependentPropertyPages()
		{
			//We return the property page for the project properties
			return new Guid[] { typeof(GeneralPropertyPage).GUID };
		}

		/// <summary>
		/// This overrides the base class method to return the guids of property pages which should be displayed
		/// as configuration independent but should be displayed first and have the focus for reasons such as
		/// their urgency. This project gives the focus to the general property page.
		/// </summary>
		/// <returns>An array of guids for the configuration independent property pages to be
		/// displayed with a higher priority than the others.</returns>
		protected override Guid[] GetPriorityProjectDesignerPages()
		{
			// The general page is also in the independent list, so it opens first and has the
			// focus.
			return new Guid[] { typeof(GeneralPropertyPage).GUID };
		}
		#endregion
	}

}
