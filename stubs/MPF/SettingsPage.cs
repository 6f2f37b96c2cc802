// Stand-in for the MPF project framework: the property page base, in the form these packages
// use (the configuration-taking GetConfigProperty/SetConfigProperty and mConfiguration), and
// the small types the framework's own fragment (003's Microsoft.VisualStudio.Project.cs,
// compiled here) names.
using System;
using System.ComponentModel;

namespace Microsoft.VisualStudio.Project
{
    /// <summary>A project property page: its properties bound from and applied to one configuration.</summary>
    public abstract class SettingsPage
    {
        /// <summary>The configuration the page edits.</summary>
        protected string mConfiguration;

        public string Name { get; set; }

        public bool IsDirty { get; set; }

        protected abstract void BindProperties();

        protected abstract int ApplyChanges();

        public string GetConfigProperty(string configuration, string propertyName)
        {
            throw new NotImplementedException("SettingsPage.GetConfigProperty (stand-in)");
        }

        public void SetConfigProperty(string configuration, string propertyName, string value)
        {
            throw new NotImplementedException("SettingsPage.SetConfigProperty (stand-in)");
        }
    }

    /// <summary>The converter a property page shows an enum's values with (the framework's own; the packages use the Shell's).</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Property)]
    internal sealed class PropertyPageTypeConverterAttribute : Attribute
    {
        public PropertyPageTypeConverterAttribute(Type converterType)
        {
            ConverterType = converterType;
        }

        public Type ConverterType { get; private set; }
    }

    public class OutputTypeConverter : EnumConverter
    {
        public OutputTypeConverter() : base(typeof(OutputType)) { }
    }

    /// <summary>A reference of a project (a node of its References folder).</summary>
    public abstract class ReferenceNode
    {
    }

    public class AfterProjectFileOpenedEventArgs : EventArgs
    {
    }

    public class BeforeProjectFileClosedEventArgs : EventArgs
    {
    }
}
