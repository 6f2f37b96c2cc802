// Stand-in for Visual Studio's part in loading a package (VSPackage): its services (the
// service provider the package is sited with, the registration of project types, proffered
// services, the component manager's idle time) and the host command that sites and
// initializes a package and prints what it registered. It holds no logic of the project.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace VisualStudioStandIn
{
    /// <summary>Visual Studio's global service provider: services by their guid.</summary>
    public partial class ServiceProviderStandIn : StandInObject
    {
        public readonly Dictionary<Guid, object> Services = new Dictionary<Guid, object>();

        public ServiceProviderStandIn() : base(typeof(IOleServiceProvider)) { }

        public void Add(Type serviceType, object service)
        {
            Services[serviceType.GUID] = service is StandInObject ? ((StandInObject)service).Com : service;
        }

        /// <summary>
        /// riid is ignored here: the pointer returned is always the service's IUnknown, whereas a
        /// COM service provider answers with the interface that riid asks for. A guid that was
        /// never added gives E_NOINTERFACE and a zero pointer.
        /// </summary>
        public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            object service;
            if (!Services.TryGetValue(guidService, out service))
            {
                ppvObject = IntPtr.Zero;
                return VSConstants.E_NOINTERFACE;
            }
            ppvObject = Marshal.GetIUnknownForObject(service);
            return VSConstants.S_OK;
        }
    }

    /// <summary>SVsRegisterProjectTypes: the project factories the packages register.</summary>
    public partial class RegisterProjectTypesStandIn : StandInObject
    {
        public readonly Dictionary<Guid, IVsProjectFactory> Factories = new Dictionary<Guid, IVsProjectFactory>();

        public RegisterProjectTypesStandIn() : base(typeof(IVsRegisterProjectTypes)) { }

        public int RegisterProjectType(ref Guid rguidProjType, IVsProjectFactory pVsPF, out uint pdwCookie)
        {
            Factories[rguidProjType] = pVsPF;
            pdwCookie = (uint)Factories.Count;
            return VSConstants.S_OK;
        }
    }

    /// <summary>SProfferService: services a package offers to all of Visual Studio.</summary>
    public partial class ProfferServiceStandIn : StandInObject
    {
        private readonly ServiceProviderStandIn mGlobal;

        public ProfferServiceStandIn(ServiceProviderStandIn global) : base(typeof(IProfferService)) { mGlobal = global; }

        /// <summary>
        /// The service object is fetched from psp at once, as its IUnknown, and stored in the
        /// global table. Visual Studio instead keeps psp and asks it only when the service is first
        /// requested. The cookie is just the table's size after the add.
        /// </summary>
        public int ProfferService(ref Guid rguidService, IOleServiceProvider psp, out uint pdwCookie)
        {
            Guid iid = VSConstants.IID_IUnknown;
            IntPtr unknown;
            psp.QueryService(ref rguidService, ref iid, out unknown);
            mGlobal.Services[rguidService] = Marshal.GetObjectForIUnknown(unknown);
            pdwCookie = (uint)mGlobal.Services.Count;
            return VSConstants.S_OK;
        }
    }

    /// <summary>SOleComponentManager: the components that get idle time (FDoIdle).</summary>
    public partial class ComponentManagerStandIn : StandInObject
    {
        public readonly List<IOleComponent> Components = new List<IOleComponent>();

        public ComponentManagerStandIn() : base(typeof(IOleComponentManager)) { }

        /// <summary>
        /// pcrinfo is ignored here, so Idle gives periodic idle time to every component still
        /// registered, whatever flags it registered with. Visual Studio's component manager grants
        /// idle time only to components whose flags ask for it. The id is the list position plus
        /// one, and FRevokeComponent relies on that to clear the slot.
        /// </summary>
        public int FRegisterComponent(IOleComponent piComponent, OLECRINFO[] pcrinfo, out uint pdwComponentID)
        {
            Components.Add(piComponent);
            pdwComponentID = (uint)Components.Count;
            return 1;
        }

        public int FRevokeComponent(uint dwComponentID)
        {
            Components[(int)dwComponentID - 1] = null;
            return 1;
        }

        /// <summary>Visual Studio idle: each component's periodic idle time.</summary>
        public void Idle()
        {
            foreach (IOleComponent component in Components.Where(c => c != null).ToList())
                component.FDoIdle((uint)_OLEIDLEF.oleidlefPeriodic);
        }
    }

    /// <summary>SVsActivityLog: Visual Studio's log of what the packages do (kept in memory).</summary>
    public partial class ActivityLogStandIn : StandInObject
    {
        public readonly List<string> Entries = new List<string>();

        public ActivityLogStandIn() : base(typeof(IVsActivityLog)) { }

        public int LogEntry(uint actType, string pszSource, string pszDescription)
        {
            Entries.Add(pszSource + ": " + pszDescription);
            return VSConstants.S_OK;
        }
    }

    public partial class VisualStudioHost
    {
        private ServiceProviderStandIn mServices;
        public readonly RegisterProjectTypesStandIn ProjectTypes = new RegisterProjectTypesStandIn();
        public readonly ComponentManagerStandIn ComponentManager = new ComponentManagerStandIn();
        public readonly Dictionary<string, Package> Packages = new Dictionary<string, Package>();
        private static bool sPackagesLoaded;

        /// <summary>The services Visual Studio offers its packages.</summary>
        public ServiceProviderStandIn Services
        {
            get
            {
                if (mServices == null)
                {
                    mServices = new ServiceProviderStandIn();
                    mServices.Add(typeof(EnvDTE.DTE), Dte);
                    mServices.Add(typeof(SVsRegisterProjectTypes), ProjectTypes);
                    mServices.Add(typeof(SProfferService), new ProfferServiceStandIn(mServices));
                    mServices.Add(typeof(SOleComponentManager), ComponentManager);
                    mServices.Add(typeof(SVsActivityLog), new ActivityLogStandIn());
                    mServices.Add(typeof(SLocalRegistry), new LocalRegistryStandIn());
                    AddToolWindowServices(mServices);
                    mServices.Add(typeof(Microsoft.VisualStudio.TextManager.Interop.SVsTextManager), new TextManagerStandIn(this));
                    mServices.Services[ExpansionManagerStandIn.ServiceGuid] = new ExpansionManagerStandIn().Com;
                }
                return mServices;
            }
        }

        /// <summary>
        /// Loads a package from its assembly in the bin folder (the class registered with
        /// PackageRegistration) and sites it, which initializes it, as Visual Studio does.
        /// </summary>
        public Package LoadPackage(string assemblyName)
        {
            Package package;
            if (Packages.TryGetValue(assemblyName, out package))
                return package;
            // Visual Studio is a WPF application: its UI thread is the application's dispatcher
            if (System.Windows.Application.Current == null)
                new System.Windows.Application();
            // one Visual Studio a process: a later one (a test's) makes the packages' global services its own
            if (Packages.Count == 0 && sPackagesLoaded)
                ServiceProvider.GlobalProvider.Dispose();
            sPackagesLoaded = true;
            Assembly assembly = Assembly.LoadFrom(Path.Combine(BinFolder, assemblyName + ".dll"));
            Type type = assembly.GetTypes().First(t => t.GetCustomAttributes(typeof(PackageRegistrationAttribute), false).Length > 0);
            package = (Package)Activator.CreateInstance(type);
            InstalledPackages.Add(type);
            Packages[assemblyName] = package;
            ErrorHandler.ThrowOnFailure(((IVsPackage)package).SetSite((IOleServiceProvider)Services.Com));
            return package;
        }

        /// <summary>The language service the loaded packages register for a file's extension.</summary>
        public Microsoft.VisualStudio.Package.LanguageService LanguageServiceFor(string file)
        {
            foreach (Package package in Packages.Values)
                foreach (ProvideLanguageExtensionAttribute extension in package.GetType().GetCustomAttributes(typeof(ProvideLanguageExtensionAttribute), false))
                    if (string.Equals(extension.Extension, Path.GetExtension(file), StringComparison.OrdinalIgnoreCase) && Services.Services.ContainsKey(extension.LanguageService))
                        return (Microsoft.VisualStudio.Package.LanguageService)Services.Services[extension.LanguageService];
            throw new InvalidOperationException("no language service for " + file);
        }

        /// <summary>The commands a package's menu command service holds.</summary>
        public static IEnumerable<MenuCommand> CommandsOf(Package package)
        {
            var service = (MenuCommandService)((System.IServiceProvider)package).GetService(typeof(IMenuCommandService));
            for (Type type = typeof(MenuCommandService); type != typeof(object); type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                {
                    var table = field.GetValue(service) as IDictionary;
                    if (table != null)
                        foreach (object value in table.Values)
                            foreach (MenuCommand command in value is MenuCommand ? new[] { value } : (value as IEnumerable ?? new object[0]).Cast<object>())
                                yield return command;
                }
        }
    }

    public static partial class Program
    {
        [HostCommand("package", "assembly  site and initialize a package (veldaTra.NSISProject, ...); print its services, commands and project factories")]
        public static void LoadPackage(VisualStudioHost host, string[] args)
        {
            Package package = host.LoadPackage(args[0]);
            host.Out.WriteLine("package " + package.GetType().FullName + " initialized");
            foreach (ProvideLanguageServiceAttribute language in package.GetType().GetCustomAttributes(typeof(ProvideLanguageServiceAttribute), false))
            {
                object service = host.Services.Services.ContainsKey(language.LanguageServiceSid) ? host.Services.Services[language.LanguageServiceSid] : null;
                host.Out.WriteLine("  language service \"{0}\" {1}: {2}", language.LanguageName, language.LanguageServiceSid.ToString("B"),
                    service == null ? "not proffered" : service.GetType().FullName + (((Microsoft.VisualStudio.Package.LanguageService)service).Site != null ? " (sited)" : ""));
            }
            foreach (ProvideLanguageExtensionAttribute extension in package.GetType().GetCustomAttributes(typeof(ProvideLanguageExtensionAttribute), false))
                host.Out.WriteLine("  extension {0}", extension.Extension);
            foreach (MenuCommand command in VisualStudioHost.CommandsOf(package).OrderBy(c => c.CommandID.Guid.ToString()).ThenBy(c => c.CommandID.ID))
                host.Out.WriteLine("  command {0} {1,4} (0x{1:x3}) visible={2} enabled={3} {4}", command.CommandID.Guid.ToString("B"), command.CommandID.ID, command.Visible, command.Enabled, command.GetType().Name);
            foreach (var factory in host.ProjectTypes.Factories)
                host.Out.WriteLine("  project factory {0}: {1}", factory.Key.ToString("B"), factory.Value.GetType().FullName);
            host.Out.WriteLine("  idle components: {0}", host.ComponentManager.Components.Count(c => c != null));
        }
    }
}
