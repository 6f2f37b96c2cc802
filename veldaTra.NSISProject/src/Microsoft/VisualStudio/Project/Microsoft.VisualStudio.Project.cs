using System.Runtime.InteropServices;
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Diagnostics.CodeAnalysis;
using Microsoft.VisualStudio.Shell.Interop; 
using IServiceProvider = System.IServiceProvider;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Execution;
using Microsoft.VisualStudio.Package;
namespace Microsoft.VisualStudio.Project
{
    /// <summary>
    /// A wrapper class for the configuration COM object
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("21f73a8f-91d7-4085-9d4f-c48ee235ee5b")] [System.Runtime.InteropServices.ComVisibleAttribute(true)] public interface IProjectConfigProperties
    {
        /// <summary>
        /// The GUID on this interface is its COM identity, so COM clients bind to that value and
        /// not to the name. Changing the GUID, or the order or signature of its members, changes
        /// the contract those clients were built against.
        /// </summary>
        string OutputPath { get; set; }
    }
    /// <summary>
    /// Defines the events an IProject based object will expose
    /// </summary>
    [ComVisible(true)]
    public interface IProjectEvents
    {
        /// <summary>
        /// This event is fired after the project file of a project has been opened
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1713:EventsShouldNotHaveBeforeOrAfterPrefix")]
        event EventHandler<AfterProjectFileOpenedEventArgs> AfterProjectFileOpened;
        /// <summary>
        /// This event is fired before the project file of the associated project is closed
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1713:EventsShouldNotHaveBeforeOrAfterPrefix")]
        event EventHandler<BeforeProjectFileClosedEventArgs> BeforeProjectFileClosed;
    }
    /// <summary>
    /// Defines the event provider service
    /// </summary>
    [ComVisible(true)]
    public interface IProjectEventsProvider
    {
        /// <summary>
        /// Gets the object that implements the IProjectEvents Interface
        /// </summary>
        IProjectEvents ProjectEventsProvider { get; set; }
    }
    /// <summary>
    /// Defines a listener that can subscribe to events
    /// </summary>
    [ComVisible(true)]
    public interface IProjectEventsListener
    {
        /// <summary>
        /// Defines whether a project is a listener of an object that implements the IProjectEvents
        /// </summary>
        bool IsProjectEventsListener { get; set; }
    }
    /// <summary>
    /// List of values for the OutputType project property.
    /// </summary>
    [PropertyPageTypeConverter(typeof(OutputTypeConverter))]
    public enum OutputType
    {
        /// <summary>
        /// Library
        /// </summary>
        Library = 0,        // csc/vbc OutputType switch: /t:library
        /// <summary>
        /// Windows Executable
        /// </summary>
        WinExe = 1,			// csc/vbc OutputType switch: /t:winexe
        /// <summary>
        /// Executable
        /// </summary>
        Exe = 2				// csc/vbc OutputType switch: /t:exe
    }

    /// <summary>
    /// Contains list of .NET Framework 2.0 values used by the project.
    /// </summary>
    internal static class ProjectFileValues
    {
        // These values are used to set the default properties when creating a new project file.
        internal const string AnyCPU = "AnyCPU";
    }

    /// <summary>
    /// Single File Generator 
    /// </summary>
    public interface ISingleFileGenerator
    {
        /// <summary>
        /// Runs the appropriate generator.
        /// </summary>
        /// <param name="document">The file path of the document.</param>
        void RunGenerator(string document);
    }

    /// <summary>
    /// This interface is for the components that need to perform additional
    /// steps to the reference management that are part of the project system
    /// </summary>
    [ComVisible(true)] public interface IReferenceContainer
    {
        /// <summary>
        /// Get the list of references from the container
        /// </summary>
        IList<ReferenceNode> EnumReferences();

        /// <summary>
        /// Adds a reference to the references container. This method is to be called when 
        /// COM components are dragged and dropped on the References node or through 
        /// Add Reference Dialog COM tab.
        /// </summary>
        /// <param name="selectorData">A pointer to a VSCOMPONENTSELECTORDATA structure which contains the information on the type of component to add.</param>
        /// <param name="wrapperTool">There are 2 wrapper tools switches:
        /// /primary : This is the default. The created reference is a Primary Interop Assembly. PIA take precedence over COM References in the assembly resolution
        /// /tlbimp: A COM reference is added to the assembly resolution</param>
        ReferenceNode AddReferenceFromSelectorData(VSCOMPONENTSELECTORDATA selectorData, string wrapperTool = null);

        /// <summary>
        /// When a project is reopend this gets called to recreate the references
        /// </summary>
        void LoadReferencesFromBuildProject(Microsoft.Build.Evaluation.Project buildProject);
    }

    /// <summary>
    /// This interface is for the object that will provide the IReferenceContainer interface
    /// </summary>
    [ComVisible(true)] public interface IReferenceContainerProvider
    {
        /// <summary>
        /// Returns the object that implements reference enumeration, COM reference adding and
        /// reloading of references from the build project.
        /// </summary>
        IReferenceContainer GetReferenceContainer();
    }

    /// <summary>
    /// Defines the values that describe the results of calling Resume or Suspend on the Build Project
    /// </summary>
    public enum MSBuildResult
    {
        /// <summary>
        /// The project was suspended
        /// </summary>
        Suspended,

        /// <summary>
        /// The project invocation was resumed
        /// </summary>
        Resumed,

        /// <summary>
        /// The result failed.
        /// </summary>
        Failed,

        /// <summary>
        /// The result successful.
        /// </summary>
        Successful
    }

    /// <summary>
    /// These are kinds of module output, numbered 0 to 4. ConsoleApplication is 0, so a HasFlag
    /// test for it is true for every value.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue")]
    [FlagsAttribute()]
    public enum ModuleKindFlags
    {
        /// <summary>
        /// .EXE containing Win32 code
        /// </summary>
        ConsoleApplication = 0,

        /// <summary>
        /// .EXE containing Win32 GUI code
        /// </summary>
        WindowsApplication = 1,

        /// <summary>
        /// .DLL
        /// </summary>
        DynamicallyLinkedLibrary = 2,

        /// <summary>
        /// A file that just contains managed metadata
        /// </summary>
        ManifestResourceFile = 3,

        /// <summary>
        /// .DLL containing only unmanaged code
        /// </summary>
        UnmanagedDynamicallyLinkedLibrary = 4
    }
    /// <summary>
    /// Expose the constants used by InterOp calls
    /// </summary>
    internal struct _DROPFILES
    {
        // Fields
        public int pFiles;
        /// <summary>
        /// X and Y take the place of the native POINT member of DROPFILES. The five ints must keep
        /// this order to match the native 20-byte header: 5 fields of 4 bytes each.
        /// </summary>
        public int X;
        public int Y;
        /// <summary>
        /// Nonzero when the drop point is in the non-client area of the window.
        /// </summary>
        public int fNC;
        /// <summary>
        /// Nonzero when the file names that follow the header are UTF-16. Zero means they are ANSI.
        /// </summary>
        public int fWide;
    }
    /// <summary>
    /// The wrapper tools which can be used
    /// </summary>
    public enum WrapperToolAttributeValue
    {
        /// <summary>
        /// Primary : This is the default. The created reference is a Primary Interop Assembly. PIA take precedence over COM References in the assembly resolution
        /// </summary>
        Primary,

        /// <summary>
        /// TlbImp: A COM reference is added to the assembly resolution
        /// </summary>
        TlbImp
    }
    /// <summary>
    /// Specifies the actions to take when showing a window.
    /// </summary>
    public enum WindowFrameShowAction
    {
        /// <summary>
        /// Not shown.
        /// </summary>
        DoNotShow = 0,
        /// <summary>
        /// Show and activate
        /// </summary>
        Show,
        /// <summary>
        /// Show but do not activate
        /// </summary>
        ShowNoActivate,
        /// <summary>
        /// Hide.
        /// </summary>
        Hide
    }
    /// <summary>
    /// The members are single bits, so they combine. For example, Dirty | Validate is 0x3, and
    /// Clean is tested on its own bit 0x4.
    /// </summary>
    [Flags]
    public enum PropPageStatus
    {
        /// <summary>
        /// Nothing to do spec. for values
        /// </summary>
        Dirty = 0x1,
        /// <summary>
        /// Validate the content
        /// </summary>
        Validate = 0x2,
        /// <summary>
        /// Clean the flags.
        /// </summary>
        Clean = 0x4,
    }

    /// <summary>
    /// This is defined in winbase.h, but we don't compile against that.
    /// </summary>
    enum tagDVASPECT
    {
        /// <summary>
        /// The values are the OLE DVASPECT constants, one bit each. They must keep these exact
        /// numbers, because the native side reads them as given.
        /// </summary>
        DVASPECT_CONTENT = 1,
        DVASPECT_THUMBNAIL = 2, 
        DVASPECT_ICON = 4,
        DVASPECT_DOCPRINT = 8
    }

    /// <summary>
    /// Flags for indicating which elements were renamed by the VsFileChangeEx.RenamedHierarchy function.
    /// </summary>
    [Flags, SuppressMessage("Microsoft.Naming", "CA1714:FlagsEnumsShouldHavePluralNames")]
    public enum UIHierarchyElement
    {
        /// <summary>
        /// none
        /// </summary>
        None = 0,
        /// <summary>
        /// icon
        /// </summary>
        Icon = 0x1,
        /// <summary>
        /// source control
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Scc")]
        SccState = 0x2,
        /// <summary>
        /// caption
        /// </summary>
        Caption = 0x4
    }

    /// <summary>
    /// Tokens replacements as defined on MSDN http://msdn.microsoft.com/en-us/library/aa984628(VS.71).aspx
    /// </summary>
    public enum TokenReplaceType
    {
        /// <summary>
        /// The tokens are string, like $$time$$, $$date$$, $$appguid$$ 
        /// </summary>
        ReplaceString,

        /// <summary>
        /// The tokens are number, like $$year$$, $$month$$, $$day$$, $$hour$$, $$minute$$, $$second$$
        /// </summary>
        ReplaceNumber,

        /// <summary>
        /// This feature is allowing the VCProjectEngine runtime object model 
        /// to use scripting code to obtain values for macros. 
        /// In advanced scenarios, your Template Wizard can provide custom logic to evaluate these macros
        /// </summary>
        ReplaceCode
    }
}
