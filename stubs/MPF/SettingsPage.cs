// Stand-in for the MPF project framework: the property page base, in the form these packages
// use (the configuration-taking GetConfigProperty/SetConfigProperty and mConfiguration), shown
// by Visual Studio for a project's configuration (SetObjects) and applied (Apply), and
// the small types the framework's own fragment (veldaTra.NSISProject's Microsoft.VisualStudio.Project.cs,
// compiled here) names.
using System;
using System.ComponentModel;

namespace Microsoft.VisualStudio.Project
{
    /// <summary>
    /// A project property page: its properties bound from and applied to one configuration of a
    /// project, the one of the objects Visual Studio hands it (SetObjects, Apply).
    /// </summary>
    public abstract class SettingsPage
    {
        /// <summary>The configuration the page edits.</summary>
        protected string mConfiguration;

        private ProjectNode project;

        [Browsable(false)]
        public string Name { get; set; }

        [Browsable(false)]
        public bool IsDirty { get; set; }

        protected abstract void BindProperties();

        protected abstract int ApplyChanges();

        /// <summary>The page is shown for a project's configuration (a ProjectConfig): its properties are read into the page.</summary>
        public virtual void SetObjects(uint count, object[] punk)
        {
            var config = (ProjectConfig)punk[0];
            project = config.ProjectMgr;
            mConfiguration = config.ConfigName;
            BindProperties();
            IsDirty = false;
        }

        /// <summary>The user's Apply (or OK): a changed page writes its properties back.</summary>
        public virtual int Apply()
        {
            return IsDirty ? ApplyChanges() : VSConstants.S_OK;
        }

        public string GetConfigProperty(string configuration, string propertyName)
        {
            return new ProjectConfig(project, configuration).GetConfigurationProperty(propertyName, true);
        }

        public void SetConfigProperty(string configuration, string propertyName, string value)
        {
            new ProjectConfig(project, configuration).SetConfigurationProperty(propertyName, value);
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
