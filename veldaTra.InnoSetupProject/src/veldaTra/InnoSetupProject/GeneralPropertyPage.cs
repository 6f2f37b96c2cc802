/*
 * Backs the "General" project property page, which edits compiler switches, preprocessor
 * directives, build tools and installer-run settings for the configuration the page is bound to.
 * Each property setter stores the value and sets IsDirty. BindProperties reads the stored strings
 * for that configuration and strips their switch prefixes. ApplyChanges writes them back and
 * clears IsDirty. Compiler and directive values are stored as switch, value and one trailing
 * space. Launch-tool and installer values are stored as typed. Both methods go through
 * GetConfigurationProperty and SetConfigurationProperty, which use the inherited mConfiguration to
 * pick the configuration.
 */
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using veldaTra.NSISProject;
namespace veldaTra.InnoSetupProject
{
    /// <summary>
    /// ComVisible lets the COM-based property page host create this class; the Guid is the page's
    /// identity and comes from GuidList.
    /// </summary>
    [Guid(GuidList.guidInnoSetupProjectGeneralPropertyPage)]
    [ComVisible(true)]
    public class GeneralPropertyPage : SettingsPage
    {
        private string output;
        private string baseFileName;
        private string signTool;
        private string symbol;
        private string option;
        private string parseOption;
        private string include;
        private string includeFile;
        private string inlineStart;
        private string inlineEnd;
        private string launchToolBeforeBuild;
        private string launchToolAfterBuild;
        private YesNoType runInstaller;
        private string runInstallerParameters;

        public GeneralPropertyPage()
        {
            // Name is the title the page carries among the project's property pages.
            Name = "General";
        }

        /// <summary>
        /// DisplayName, Description and Category give the grid label, help text and group. The
        /// Category values split the page into Compiler, Directives, General and "# Solution
        /// Configuration".
        /// </summary>
        [DisplayName("Output (/O)")]
        [Description("Output files to specified path (overrides OutputDir): /O<path>. Accepts: MSBuild $(Variable)s.\nExample: \"$(SolutionDir)\\Setups\\$(Configuration)\"")]
        [Category("Compiler")]
        public string Output
        {
            get { return this.output; }
            set
            {
                this.output = value;
                IsDirty = true;
            }
        }
        [Category("Compiler")]
        [Description("Overrides OutputBaseFilename with the specified filename: /F<filename>.")]
        [DisplayName("OutputBaseFilename (/F)")]
        public string BaseFileName
        {
            get { return this.baseFileName; }
            set
            {
                this.baseFileName = value;
                IsDirty = true;
            }
        }
        [Description("Sets a SignTool with the specified name and command: /S<name>=<command>.")]
        [DisplayName("SignTool (/S)")]
        [Category("Compiler")]
        public string SignTool
        {
            get { return this.signTool; }
            set
            {
                this.signTool = value;
                IsDirty = true;
            }
        }
        [Category("Directives")]
        [DisplayName("Symbol (/D)")]
        [Description("Emulate #define public <name> <value>  /D<name>[=<value>]. Accepts: MSBuild $(Variable)s. Delimiters are spaces.\nExample: CONFIGURATION=$(Configuration) SomeSymbol Symbol=App Symbol2=\"Symbol 2 value\"")]
        public string Symbol
        {
            get { return this.symbol; }
            set
            {
                this.symbol = value;
                IsDirty = true;
            }
        }
        [Description("Emulate #pragma option -<letter>(+|-)  /$<letter>(+|-).")]
        [Category("Directives")]
        [DisplayName("Option (/$)")]
        public string Option
        {
            get { return this.option; }
            set
            {
                this.option = value;
                IsDirty = true;
            }
        }
        [DisplayName("Parse Option (/P)")]
        [Category("Directives")]
        [Description("Emulate #pragma parseroption -<letter>(+|-)  /P<letter>(+|-).")]
        public string ParseOption
        {
            get { return this.parseOption; }
            set
            {
                this.parseOption = value;
                IsDirty = true;
            }
        }
        [Description("Emulate #pragma include <paths>  /I<paths>. Accepts: MSBuild $(Variable)s.\nExample: \"$(MSBuildProjectDirectory)\\Include\\\"")]
        [Category("Directives")]
        [DisplayName("Include (/I)")]
        public string Include
        {
            get { return this.include; }
            set
            {
                this.include = value;
                IsDirty = true;
            }
        }
        [Category("Directives")]
        [DisplayName("Include File (/J)")]
        [Description("Emulate #include <filename>  /J<filename>.")]
        public string IncludeFile
        {
            get { return this.includeFile; }
            set
            {
                this.includeFile = value;
                IsDirty = true;
            }
        }
        [DisplayName("Inline Start (/{#)")]
        [Description("Emulate #pragma inlinestart <string>  /{#<string>.")]
        [Category("Directives")]
        public string InlineStart
        {
            get { return this.inlineStart; }
            set
            {
                this.inlineStart = value;
                IsDirty = true;
            }
        }
        [Category("Directives")]
        [Description("Emulate #pragma inlineend <string>  /}<string>.")]
        [DisplayName("Inline End (/})")]
        public string InlineEnd
        {
            get { return this.inlineEnd; }
            set
            {
                this.inlineEnd = value;
                IsDirty = true;
            }
        }
        [Description("Launch specified application before build. Accepts: MSBuild $(Variable)s and {#Symbol}s (defined above).\nOutput of this application is redirected into Output window (useful for batch files or command line utilities).")]
        [Category("General")]
        [DisplayName("Launch tool before build")]
        public string LaunchToolBeforeBuild
        {
            get { return this.launchToolBeforeBuild; }
            set
            {
                this.launchToolBeforeBuild = value;
                IsDirty = true;
            }
        }
        [Description("Launch specified application after successful build. Accepts: MSBuild $(Variable)s and {#Symbol}s (defined above).\nOutput of this application is redirected into Output window (useful for batch files or command line utilities).")]
        [DisplayName("Launch tool after build")]
        [Category("General")]
        public string LaunchToolAfterBuild
        {
            get { return this.launchToolAfterBuild; }
            set
            {
                this.launchToolAfterBuild = value;
                IsDirty = true;
            }
        }
        [Description("Run resulting installer after successful compilation. Output of this installer is redirected into Output window (useful for debugging / logging).")]
        [DisplayName("Run installer")]
        [Category("General")]
        public YesNoType RunInstaller
        {
            get { return this.runInstaller; }
            set
            {
                this.runInstaller = value;
                IsDirty = true;
            }
        }
        [Category("General")]
        [Description("Parameters passed to installer launched in step above. Accepts: MSBuild $(Variable)s and {#Symbol}s (defined above).")]
        [DisplayName("Run installer - Parameters")]
        public string RunInstallerParameters
        {
            get { return this.runInstallerParameters; }
            set
            {
                this.runInstallerParameters = value;
                IsDirty = true;
            }
        }
        [DisplayName("Configuration")]
        [Description("Currently selected configuration in Visual Studio - MSBuild variable $(Configuration).\nProperties set in this dialog are saved in separate sections so it is possible to maintain multiple configurations (usually Debug/Release/...) for a project.")]
        [Category("# Solution Configuration")]
        public string Configuration
        {
            // Getter only, so the grid shows the configuration read-only. mConfiguration is
            // inherited and is also the configuration every read and write on this page targets.
            get { return this.mConfiguration; }
        }
        /// <summary>
        /// Loads each stored value and strips the switch prefix and trailing space that
        /// ApplyChanges adds, so the grid shows only the user's part. A value the configuration
        /// does not hold is empty, not the one of the configuration bound before.
        /// </summary>
        protected override void BindProperties()
        {
            string propertyValue = string.Empty;
            output = baseFileName = signTool = symbol = option = parseOption = include = includeFile = inlineStart = inlineEnd = null;
            launchToolBeforeBuild = launchToolAfterBuild = runInstallerParameters = null;

            propertyValue = GetConfigurationProperty("CompilerOutput", true);
            if (!string.IsNullOrEmpty(propertyValue))
            {
                // Trim first removes the trailing space ApplyChanges appends, so the prefix test
                // sees the switch at the very start: "/OC:\Setups " becomes "/OC:\Setups", then
                // "C:\Setups".
                Output = propertyValue.Trim();
                // Only the prefix at the start goes: a path such as "Setups/Out" keeps its "/O".
                Output = WithoutSwitch(Output, "/O");
            }

            propertyValue = GetConfigurationProperty("CompilerBaseFileName", true);
            if (!string.IsNullOrEmpty(propertyValue))
            {
                BaseFileName = propertyValue.Trim();
                BaseFileName = WithoutSwitch(BaseFileName, "/F");
            }

            propertyValue = GetConfigurationProperty("CompilerSignTool", true);
            if (!string.IsNullOrEmpty(propertyValue))
            {
                SignTool = propertyValue.Trim();
                SignTool = WithoutSwitch(SignTool, "/S");
            }

            propertyValue = GetConfigurationProperty("DirectivesSymbol", true);
            if (!string.IsNullOrEmpty(propertyValue))
            {
                Symbol = propertyValue.Trim();
                Symbol = WithoutSwitch(Symbol, "/D");
            }

            propertyValue = GetConfigurationProperty("DirectivesOption", true);
            if (!string.IsNullOrEmpty(propertyValue))
            {
                Option = propertyValue.Trim();
                Option = WithoutSwitch(Option, "/$");
            }

            propertyValue = GetConfigurationProperty("DirectivesParseOption", true);
            if (!string.IsNullOrEmpty(propertyValue))
            {
                ParseOption = propertyValue.Trim();
                ParseOption = WithoutSwitch(ParseOption, "/P");
            }

            propertyValue = GetConfigurationProperty("DirectivesInclude", true);
            if (!string.IsNullOrEmpty(propertyValue))
            {
                Include = propertyValue.Trim();
                Include = WithoutSwitch(Include, "/I");
            }

            propertyValue = GetConfigurationProperty("DirectivesIncludeFile", true);
            if (!string.IsNullOrEmpty(propertyValue))
            {
                IncludeFile = propertyValue.Trim();
                IncludeFile = WithoutSwitch(IncludeFile, "/J");
            }

            propertyValue = GetConfigurationProperty("DirectivesInlineStart", true);
            if (!string.IsNullOrEmpty(propertyValue))
            {
                InlineStart = propertyValue.Trim();
                // The prefix here is three characters, so a stored "/{#<% " reads back as "<%".
                InlineStart = WithoutSwitch(InlineStart, "/{#");
            }

            propertyValue = GetConfigurationProperty("DirectivesInlineEnd", true);
            if (!string.IsNullOrEmpty(propertyValue))
            {
                InlineEnd = propertyValue.Trim();
                InlineEnd = WithoutSwitch(InlineEnd, "/}");
            }

            // Launch-tool commands are stored without a switch, so they are only trimmed.
            propertyValue = GetConfigurationProperty("LaunchToolBeforeBuild", true);
            if (!string.IsNullOrEmpty(propertyValue))
            {
                LaunchToolBeforeBuild = propertyValue.Trim();
            }

            propertyValue = GetConfigurationProperty("LaunchToolAfterBuild", true);
            if (!string.IsNullOrEmpty(propertyValue))
            {
                LaunchToolAfterBuild = propertyValue.Trim();
            }

            // RunInstaller is written straight to the field, not through its setter. An empty or
            // missing value means No.
            propertyValue = GetConfigurationProperty("RunInstaller", false);
            if (string.IsNullOrEmpty(propertyValue))
            {
                runInstaller = YesNoType.No;
            }
            else
            {
                // Enum.Parse with no ignoreCase argument is case-sensitive, which matches the
                // "Yes"/"No" ApplyChanges writes. Any other stored text throws ArgumentException.
                runInstaller = (YesNoType)Enum.Parse(typeof(YesNoType), propertyValue);
            }

            propertyValue = GetConfigurationProperty("RunInstallerParameters", true);
            if (!string.IsNullOrEmpty(propertyValue))
            {
                RunInstallerParameters = propertyValue.Trim();
            }
        }

        /// <summary>
        /// The value without the switch prefix that ApplyChanges wrote before it.
        /// </summary>
        private static string WithoutSwitch(string value, string prefix)
        {
            // Ordinal comparison means a lowercase "/o" is left in place. Only one leading prefix
            // is removed, so "/O/Oout" becomes "/Oout".
            return value.StartsWith(prefix, StringComparison.Ordinal) ? value.Substring(prefix.Length) : value;
        }

        private string GetConfigurationProperty(string propertyName, bool resetCache)
        {
            // Reads propertyName for the configuration this page is bound to, through the base
            // class's GetConfigProperty.
            return GetConfigProperty(mConfiguration, propertyName);
        }
        private void SetConfigurationProperty(string propertyName, string value)
        {
            // Writes to the same configuration that GetConfigurationProperty reads from, so one
            // bind/apply cycle round-trips within a single configuration.
            SetConfigProperty(mConfiguration, propertyName, value);
        }

        /// <summary>
        /// Every setting is written on each apply. An empty one is written as an empty string, so a
        /// value the user cleared replaces the old stored one instead of surviving it.
        /// </summary>
        protected override int ApplyChanges()
        {
            if (!string.IsNullOrEmpty(Output))
            {
                // Stored form is switch + value + one space, which BindProperties undoes with Trim
                // and WithoutSwitch: Output C:\Out is stored as "/OC:\Out " and read back as
                // C:\Out.
                SetConfigurationProperty("CompilerOutput", "/O" + Output + " ");
            }
            else
            {
                SetConfigurationProperty("CompilerOutput", string.Empty);
            }
            if (!string.IsNullOrEmpty(BaseFileName))
            {
                SetConfigurationProperty("CompilerBaseFileName", "/F" + BaseFileName + " ");
            }
            else
            {
                SetConfigurationProperty("CompilerBaseFileName", string.Empty);
            }
            if (!string.IsNullOrEmpty(SignTool))
            {
                SetConfigurationProperty("CompilerSignTool", "/S" + SignTool + " ");
            }
            else
            {
                SetConfigurationProperty("CompilerSignTool", string.Empty);
            }
            if (!string.IsNullOrEmpty(Symbol))
            {
                SetConfigurationProperty("DirectivesSymbol", "/D" + Symbol + " ");
            }
            else
            {
                SetConfigurationProperty("DirectivesSymbol", string.Empty);
            }
            if (!string.IsNullOrEmpty(Option))
            {
                SetConfigurationProperty("DirectivesOption", "/$" + Option + " ");
            }
            else
            {
                SetConfigurationProperty("DirectivesOption", string.Empty);
            }
            if (!string.IsNullOrEmpty(ParseOption))
            {
                SetConfigurationProperty("DirectivesParseOption", "/P" + ParseOption + " ");
            }
            else
            {
                SetConfigurationProperty("DirectivesParseOption", string.Empty);
            }
            if (!string.IsNullOrEmpty(Include))
            {
                SetConfigurationProperty("DirectivesInclude", "/I" + Include + " ");
            }
            else
            {
                SetConfigurationProperty("DirectivesInclude", string.Empty);
            }
            if (!string.IsNullOrEmpty(IncludeFile))
            {
                SetConfigurationProperty("DirectivesIncludeFile", "/J" + IncludeFile + " ");
            }
            else
            {
                SetConfigurationProperty("DirectivesIncludeFile", string.Empty);
            }
            if (!string.IsNullOrEmpty(InlineStart))
            {
                SetConfigurationProperty("DirectivesInlineStart", "/{#" + InlineStart + " ");
            }
            else
            {
                SetConfigurationProperty("DirectivesInlineStart", string.Empty);
            }
            if (!string.IsNullOrEmpty(InlineEnd))
            {
                SetConfigurationProperty("DirectivesInlineEnd", "/}" + InlineEnd + " ");
            }
            else
            {
                SetConfigurationProperty("DirectivesInlineEnd", string.Empty);
            }
            if (!string.IsNullOrEmpty(LaunchToolBeforeBuild))
            {
                // Stored without a switch prefix or trailing space, matching BindProperties, which
                // only trims these values.
                SetConfigurationProperty("LaunchToolBeforeBuild", LaunchToolBeforeBuild);
            }
            else
            {
                SetConfigurationProperty("LaunchToolBeforeBuild", string.Empty);
            }
            if (!string.IsNullOrEmpty(LaunchToolAfterBuild))
            {
                SetConfigurationProperty("LaunchToolAfterBuild", LaunchToolAfterBuild);
            }
            else
            {
                SetConfigurationProperty("LaunchToolAfterBuild", string.Empty);
            }
            // Any value other than Yes, including an unset default, is stored as "No".
            if (runInstaller == YesNoType.Yes)
            {
                SetConfigurationProperty("RunInstaller", "Yes");
            }
            else
            {
                SetConfigurationProperty("RunInstaller", "No");
            }
            if (!string.IsNullOrEmpty(RunInstallerParameters))
            {
                SetConfigurationProperty("RunInstallerParameters", RunInstallerParameters);
            }
            else
            {
                SetConfigurationProperty("RunInstallerParameters", string.Empty);
            }
            // Clearing IsDirty after all writes marks the page as matching what is stored; S_OK
            // reports success to the caller.
            IsDirty = false;
            return VSConstants.S_OK;
        }
    }
}
