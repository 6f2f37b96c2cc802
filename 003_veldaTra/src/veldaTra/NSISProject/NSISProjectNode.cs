using Microsoft.VisualStudio.Project;

namespace veldaTra.NSISProject
{
    /// <summary>
    /// The node of an NSIS project (*.nsisproj) in Solution Explorer.
    /// </summary>
    internal class NSISProjectNode : ProjectNode
    {
        /// <summary>
        /// The package that this project node belongs to.
        /// </summary>
        private NSISProjectPackage package;

        public NSISProjectNode(NSISProjectPackage package)
        {
            this.package = package;
        }
    }
}
