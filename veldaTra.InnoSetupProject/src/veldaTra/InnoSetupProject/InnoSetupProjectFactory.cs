using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;

using Microsoft.VisualStudio.Project;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace veldaTra.InnoSetupProject
{
    /// <summary>
    /// Factory for creating our project object. When Visual Studio
    /// needs to create a new project, it will call CreateProject to get a new instance of the
    /// InnoSetupProjectNode
    /// </summary>
    [Guid(GuidList.guidInnoSetupProjectFactoryString)]
    class InnoSetupProjectFactory : ProjectFactory
    {
        /// <summary>
        /// Kept so that each created project node is built with the owning package.
        /// </summary>
        private InnoSetupProjectPackage package;

        /// <summary>
        /// Creates the factory for the given package.
        /// </summary>
        public InnoSetupProjectFactory(InnoSetupProjectPackage package)
            : base(package)
        {
            this.package = package;
            Trace.WriteLine(String.Format(CultureInfo.CurrentCulture, "[InnoSetupProject] Entering constructor for: {0}", this.ToString()));
        }

        #region overridden methods
        /// <summary>
        /// This function is called when VS needs to create a new project. It calls the constructor for
        /// InnoSetupProjectNode directly.
        /// </summary>
        /// <returns>A new InnoSetupProjectNode object</returns>
        protected override ProjectNode CreateProject()
        {
            InnoSetupProjectNode project = new InnoSetupProjectNode(package);
            project.SetSite((IOleServiceProvider)((System.IServiceProvider)this.package).GetService(typeof(IOleServiceProvider)));
            return project;
        }
        #endregion
    }
}
