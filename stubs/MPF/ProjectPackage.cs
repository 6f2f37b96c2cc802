// Stand-in for the MPF project framework (Microsoft.VisualStudio.Project), which no registry
// serves: the package and factory base classes with only the members the packages call.
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace Microsoft.VisualStudio.Project
{
    /// <summary>A package that registers project factories.</summary>
    public abstract class ProjectPackage : Microsoft.VisualStudio.Shell.Package
    {
        /// <summary>The help context of the package's projects.</summary>
        public abstract string ProductUserContext { get; }
    }

    /// <summary>
    /// A project factory: Visual Studio asks it for a project node of its type
    /// (RegisterProjectFactory hands it to Visual Studio as an IVsProjectFactory).
    /// </summary>
    public abstract class ProjectFactory : IVsProjectFactory
    {
        private readonly Microsoft.VisualStudio.Shell.Package mPackage;

        protected ProjectFactory(Microsoft.VisualStudio.Shell.Package package)
        {
            mPackage = package;
        }


        protected abstract ProjectNode CreateProject();

        public virtual int CanCreateProject(string fileName, uint flags, out int canCreate)
        {
            canCreate = 1;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Visual Studio creating (CPF_CLONEFILE: from a template) or opening a project: a node
        /// of the factory's type loads the file and is handed out as a COM object.
        /// </summary>
        int IVsProjectFactory.CreateProject(string fileName, string location, string name, uint flags, ref Guid iidProject, out IntPtr project, out int canceled)
        {
            ProjectNode node = CreateProject();
            node.Load(fileName, location, name, flags, ref iidProject, out canceled);
            project = Marshal.GetIUnknownForObject(node);
            return VSConstants.S_OK;
        }

        public virtual int SetSite(Microsoft.VisualStudio.OLE.Interop.IServiceProvider site)
        {
            return VSConstants.S_OK;
        }

        public virtual int Close()
        {
            return VSConstants.S_OK;
        }
    }
}
