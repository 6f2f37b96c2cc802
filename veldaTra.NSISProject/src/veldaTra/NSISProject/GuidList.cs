/*
 * Holds the fixed GUID strings and names that identify the NSIS project package, its project
 * factory, language service, general property page and command sets.
 */
using System;

namespace veldaTra.NSISProject
{
    static class GuidList
    {
        public const string guidNSISProjectPkgString = "5316f829-715e-4954-a20c-8557c5d740c8";
        public const string guidNSISProjectCmdSetString = "3df5962d-0840-473e-bb5b-4c3bd33ec17d";
        public const string guidNSISProjectFactoryString = "040ECBDE-118F-47B7-BE98-E6E3FFCE59D0";
        public const string nameNSISProject = "NSISProject";

        public const string guidNSISLanguageService = "B13ADCD4-2FB5-4BA1-B4F3-B99369DDEACA";
        public const string nameNSISLanguageService = "NSIS Language Service";

        public const string nameNSISLanguage = "NSIS Language";
        public const string guidNSISProjectGeneralPropertyPage = "6F4CF139-4A9D-4893-843B-8027124ECD1E";

        public const string guidFindReferencesCmdSetString = "A372C253-18F4-402A-AF3E-2D2B5828FA71";
        public const string guidVisualInstallerCmdSetString = "CEFBF4A1-D3D5-472F-A77F-A2CCCE152595";

        /// <summary>
        /// The string constants suit attributes, which need compile-time constants. These readonly
        /// Guid fields parse the same strings once, when the type is initialized, for code that
        /// needs a Guid value.
        /// </summary>
        public static readonly Guid guidNSISProjectCmdSet = new Guid(guidNSISProjectCmdSetString);
        public static readonly Guid guidNSISProjectFactory = new Guid(guidNSISProjectFactoryString);

        public static readonly Guid guidFindReferencesCmdSet = new Guid(guidFindReferencesCmdSetString);
        public static readonly Guid guidVisualInstallerCmdSet = new Guid(guidVisualInstallerCmdSetString);
    }
}
