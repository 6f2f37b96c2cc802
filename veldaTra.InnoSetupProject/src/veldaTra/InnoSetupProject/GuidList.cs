/*
 * Gathers the identifiers the Inno Setup package uses. The string constants can appear in
 * attribute arguments, such as the property page's Guid attribute. Guid fields are parsed from
 * those strings.
 */
using System;
namespace veldaTra.InnoSetupProject
{
    static class GuidList
    {
        /// <summary>
        /// The package and factory identifiers stay strings so they can be used where an attribute
        /// needs a compile-time constant.
        /// </summary>
        public const string guidInnoSetupProjectPkgString = "B271BA48-B4B1-4C4F-8F70-DB9C5808CF20";
        public const string guidInnoSetupProjectCmdSetString = "C39CE52E-B12C-436D-BD1E-4D03D7B37213";
        public const string guidInnoSetupProjectFactoryString = "3B84926E-F739-4306-9FA2-3627D2E8779A";
        /// <summary>
        /// Parsed once when the class is first used; a malformed string here would make the Guid
        /// constructor throw a FormatException during type initialization.
        /// </summary>
        public static readonly Guid guidInnoSetupProjectCmdSet = new Guid(guidInnoSetupProjectCmdSetString);
        public static readonly Guid guidInnoSetupProjectFactory = new Guid(guidInnoSetupProjectFactoryString);
        public const string nameInnoSetupProject = "InnoSetupProject";

        public const string guidInnoSetupLanguageService = "F1899C18-F8A8-4CC0-A471-A440387D303A";
        public const string nameInnoSetupLanguageService = "InnoSetup Language Service";
        public const string nameInnoSetupLanguage = "InnoSetup Language";

        public const string guidInnoSetupProjectGeneralPropertyPage = "92FF5461-60F9-4C11-B4A2-7F2FB0E1E361";

        /// <summary>
        /// Guid parsing ignores case, so lowercase hex here is accepted the same as the uppercase
        /// entries.
        /// </summary>
        public const string guidFindReferencesCmdSetString = "6ba1759a-356f-4f7a-b420-eb47d4570bb4";
        public static readonly Guid guidFindReferencesCmdSet = new Guid(guidFindReferencesCmdSetString);

        public const string guidVisualInstallerCmdSetString = "8D7B9CB3-3591-47f9-B104-B7EB173E0F03";
        public static readonly Guid guidVisualInstallerCmdSet = new Guid(guidVisualInstallerCmdSetString);
    }
}
