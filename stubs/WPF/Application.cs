// Stand-in for WPF's System.Windows.Application (PresentationFramework, absent from Mono):
// Visual Studio is a WPF application, and the Visual Studio SDK finds Visual Studio's UI thread
// by the dispatcher of Application.Current. The Visual Studio stand-in creates it on its thread.
using System.Windows.Threading;

namespace System.Windows
{
    public class Application : DispatcherObject
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }
    }
}

namespace System.Windows
{
    /// <summary>Where an assembly's theme resources are (read from the Visual Studio SDK's attributes).</summary>
    public enum ResourceDictionaryLocation
    {
        None,
        SourceAssembly,
        ExternalAssembly
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ThemeInfoAttribute : Attribute
    {
        public ThemeInfoAttribute(ResourceDictionaryLocation themeDictionaryLocation, ResourceDictionaryLocation genericDictionaryLocation) { }
    }
}
