using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;

using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using System.Windows.Forms;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace veldaTra.NSISProject
{
    /// <summary>
    /// Factory for creating our project object. When Visual Studio
    /// needs to create a new project, it will call CreateProject to get a new instance of the 
    /// NSISProjectNode
    /// </summary>
    [Guid(GuidList.guidNSISProjectFactoryString)]
    class NSISProjectFactory : ProjectFactory
    {
        /// <summary>
        /// Kept so that each created project node is built with the owning package.
        /// </summary>
        private NSISProjectPackage package;

        /// <summary>
        /// Creates the factory for the given package.
        /// </summary>
        public NSISProjectFactory(NSISProjectPackage package)
            : base(package)
        {
            this.package = package;
            Trace.WriteLine(String.Format(CultureInfo.CurrentCulture, "[NSISProject] Entering constructor for: {0}", this.ToString()));
        }

        #region overridden methods
        /// <summary>
        /// This function is called when VS needs to create a new project. It calls the constructor for
        /// NSISProjectNode directly.
        /// </summary>
        /// <returns>A new NSISProjectNode object</returns>
        protected override ProjectNode CreateProject()
        {
            NSISProjectNode project = new NSISProjectNode(package);
            // The new node is sited with the OLE service provider that the package exposes before
            // it is returned.
            project.SetSite((IOleServiceProvider)((System.IServiceProvider)this.package).GetService(typeof(IOleServiceProvider)));
            return project;
        }
        #endregion
    }
}
