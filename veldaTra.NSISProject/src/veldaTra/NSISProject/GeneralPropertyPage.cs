/*
 * Shows the NSIS compiler switches and build options of one project configuration as an editable
 * property grid, and stores them as per-configuration project properties. BindProperties reads
 * each stored string through GetConfigurationProperty and turns it back into a page value.
 * ApplyChanges does the reverse through SetConfigurationProperty, writing most switches as
 * command-line fragments with a trailing space, such as "/NOCD ", or an empty string when off.
 * Every property setter marks the page dirty, and ApplyChanges clears that flag once all values
 * are written. Both directions must agree on the stored text, since reading relies on Enum.Parse
 * and throws on text it cannot match.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Microsoft.VisualStudio;

namespace veldaTra.NSISProject
{
    /// <summary>
    /// The COM GUID of the page comes from the GuidList constant, so changing it there changes how
    /// the page is identified.
    /// </summary>
    [Guid(GuidList.guidNSISProjectGeneralPropertyPage)]
    [ComVisible(true)]
    public class GeneralPropertyPage : Microsoft.VisualStudio.Project.SettingsPage
    {
        public GeneralPropertyPage()
            : base()
        {
            this.Name = "General";
        }

        /// <summary>
        /// The DisplayName, Category and Description attributes set how the property grid labels,
        /// groups and explains the entry, and every property below follows the same pattern.
        /// </summary>
        [DisplayName("/NOCD")]
        [Category("Compiler")]
        [Description("/NOCD disables the current directory change to that of the .nsi file.")]
        public YesNoType NoCD
        {
            get { return this.noCD; }
            // Each setter also sets IsDirty, which tells the base page there are pending changes
            // to apply.
            set { this.noCD = value; this.IsDirty = true; }
        }

        [DisplayName("/NOCONFIG")]
        [Category("Compiler")]
        [Description("/NOCONFIG disables inclusion of <path to makensis.exe>/nsisconf.nsh.")]
        public YesNoType NoConfig
        {
            get { return this.noConfig; }
            set { this.noConfig = value; this.IsDirty = true; }
        }

        /// <summary>
        /// When no priority is stored it loads as P2. The text written back is whatever description
        /// EnumTextDescriptionAttribute returns for the chosen member.
        /// </summary>
        [Category("Compiler")]
        [DisplayName("Process Priority (/Px)")]
        [Description("/Px sets the compiler process priority, where x is 5=real time, 4=high, 3=above normal, 2=normal, 1=below normal, 0=idle.")]
        public CompilerPriorityType CompilerPriority
        {
            get 
            {
                return this.compilerPriority;
            }
            set
            {
                this.compilerPriority = value;
                this.IsDirty = true;
            }
        }

        [DisplayName("/RAW")]
        [Category("Compiler")]
        [Description("If /RAW is set the MakeNSIS.exe's output is binary (allowing Unicode characters), otherwise text. This option is supported only in Unicode NSIS (2.46-5) and it is not present in NSIS 3.")]
        public YesNoType Raw
        {
            get { return this.raw; }
            set { this.raw = value; this.IsDirty = true; }
        }

        [DisplayName("/WX")]
        [Category("Compiler")]
        [Description("Treats warnings as errors.")]
        public YesNoType WarningsX
        {
            get { return this.warningsX; }
            set { this.warningsX = value; this.IsDirty = true; }
        }

        [DisplayName("/PPO")]
        [Category("Compiler")]
        [Description("Runs only the preprocessor (Prints the result to Output Window).")]
        public YesNoType PPO
        {
            get { return this.ppo; }
            set { this.ppo = value; this.IsDirty = true; }
        }

        [DisplayName("/SAFEPPO")]
        [Category("Compiler")]
        [Description("Runs only the preprocessor (Prints the result to Output Window). The safe version will not execute instructions like !appendfile or !system. !packhdr and !finalize are never executed.")]
        public YesNoType SafePPO
        {
            get { return this.safePPO; }
            set { this.safePPO = value; this.IsDirty = true; }
        }        

        
        [Description("/Ddefine[=value] defines the symbol 'define' for the script [to value]. Accepts: MSBuild $(Variable)s. Delimiters are spaces.\n" +
            "Parameters are processed by order! (/Ddef ins.nsi != ins.nsi /Ddef).\n" + 
            "Example: CONFIGURATION=$(Configuration) SomeSymbol Symbol=App Symbol2=\"Symbol 2 value\"")]
        [DisplayName("Define (/D)")]
        [Category("User Symbols")]
        public string Define
        {
            get { return this.define; }
            set { this.define = value; this.IsDirty = true; }
        }

        [Category("User Symbols")]
        [Description("/Xscriptcmd executes scriptcmd in script (i.e. '/XOutFile inst.exe').")]        
        [DisplayName("Execute (/X)")]
        public string Execute
        {
            get { return this.execute; }
            set { this.execute = value; this.IsDirty = true; }
        }

        
        [DisplayName("Launch tool before build")]
        [Category("General")]
        [Description("Launch specified application before build. Accepts: MSBuild $(Variable)s and ${Symbol}s (defined below).\n" +
            "Output of this application is redirected into Output window (useful for batch files or command line utilities).")]
        public string LaunchToolBeforeBuild
        {
            get { return this.launchToolBeforeBuild; }
            set { this.launchToolBeforeBuild = value; this.IsDirty = true; }
        }

        [DisplayName("Launch tool after build")]
        [Category("General")]
        [Description("Launch specified application after successful build. Accepts: MSBuild $(Variable)s and ${Symbol}s (defined below).\n" + 
            "Output of this application is redirected into Output window (useful for batch files or command line utilities).")]
        public string LaunchToolAfterBuild
        {
            get { return this.launchToolAfterBuild; }
            set { this.launchToolAfterBuild = value; this.IsDirty = true; }
        }

        [DisplayName("Run installer")]
        [Category("General")]
        [Description("Run resulting installer after successful compilation. Output of this installer is redirected into Output window (useful for debugging / logging).")]
        public YesNoType RunInstaller
        {
            get { return this.runInstaller; }
            set { this.runInstaller = value; this.IsDirty = true; }
        }

        [DisplayName("Run installer - Parameters")]
        [Category("General")]
        [Description("Parameters passed to installer launched in step above. Accepts: MSBuild $(Variable)s and ${Symbol}s (defined above).")]
        public string RunInstallerParameters
        {
            get { return this.runInstallerParameters; }
            set { this.runInstallerParameters = value; this.IsDirty = true; }
        }

        /// <summary>
        /// This property is read-only. It shows the configuration name that every read and write on
        /// this page is scoped to, so each configuration keeps its own values.
        /// </summary>
        [DisplayName("Configuration")]
        [Category("# Solution Configuration")]
        [Description("Currently selected configuration in Visual Studio - MSBuild variable $(Configuration).\n" +
            "Properties set in this dialog are saved in separate sections so it is possible to maintain multiple " + 
            "configurations (usually Debug/Release/...) for a project.")]
        public string Configuration
        {
            get
            {
                return this.mConfiguration;
            }
        }

        /// <summary>
        /// Loads each property from the current configuration, and an absent or empty stored value
        /// gives the default: No, P2 or an empty string. Most values go through the public setters,
        /// which also set IsDirty. The priority and run-installer values are assigned straight to
        /// their fields.
        /// </summary>
        protected override void BindProperties()
        {

            string tbVal = string.Empty;

            //NoCD
            tbVal = GetConfigurationProperty("CompilerNoCD");

            if (string.IsNullOrEmpty(tbVal))
            {
                this.NoCD = YesNoType.No;
            }
            else
            {
                //Trim project settings:
                tbVal = tbVal.Replace("/NOCD ", YesNoType.Yes.ToString());

                // The replace turns a stored "/NOCD " into "Yes", which parses to YesNoType.Yes.
                // Any other text, such as "/NOCD" without its trailing space, is left unchanged
                // and makes Enum.Parse throw ArgumentException.
                this.NoCD = (YesNoType)Enum.Parse(typeof(YesNoType), tbVal);
            }

            //NoConfig
            tbVal = GetConfigurationProperty("CompilerNoConfig");

            if (string.IsNullOrEmpty(tbVal))
            {
                this.NoConfig = YesNoType.No;
            }
            else
            {
                //Trim project settings:
                tbVal = tbVal.Replace("/NOCONFIG ", YesNoType.Yes.ToString());

                this.NoConfig = (YesNoType)Enum.Parse(typeof(YesNoType), tbVal);
            }

            //Compiler priority            
            tbVal = GetConfigurationProperty("CompilerPriority");

            if (string.IsNullOrEmpty(tbVal))
            {
                // The default is assigned to the field directly, so this branch does not touch
                // IsDirty.
                this.compilerPriority = CompilerPriorityType.P2;
            }
            else
            {
                tbVal.Trim();

                // Only the first character is removed. The rest must be text that Enum.Parse
                // accepts for CompilerPriorityType, or the call throws.
                tbVal = tbVal.Substring(1, tbVal.Length - 1); //Cut "P" off.

                this.compilerPriority = (CompilerPriorityType)Enum.Parse(typeof(CompilerPriorityType), tbVal);
            }

            //RAW            
            tbVal = GetConfigurationProperty("CompilerRaw");

            if (string.IsNullOrEmpty(tbVal))
            {
                this.Raw = YesNoType.No;
            }
            else
            {
                tbVal = tbVal.Replace("/RAW ", YesNoType.Yes.ToString());
                
                // This uses the same fragment-to-"Yes" round trip as NoCD, and the /WX, /PPO and
                // /SAFEPPO blocks below follow it too.
                this.Raw = (YesNoType)Enum.Parse(typeof(YesNoType), tbVal);
            }

            //WarningsX            
            tbVal = GetConfigurationProperty("CompilerWarningsX");

            if (string.IsNullOrEmpty(tbVal))
            {
                this.WarningsX = YesNoType.No;
            }
            else
            {
                tbVal = tbVal.Replace("/WX ", YesNoType.Yes.ToString());

                this.WarningsX = (YesNoType)Enum.Parse(typeof(YesNoType), tbVal);
            }

            //PPO            
            tbVal = GetConfigurationProperty("CompilerPPO");

            if (string.IsNullOrEmpty(tbVal))
            {
                this.PPO = YesNoType.No;
            }
            else
            {
                tbVal = tbVal.Replace("/PPO ", YesNoType.Yes.ToString());

                this.PPO = (YesNoType)Enum.Parse(typeof(YesNoType), tbVal);
            }

            //Safe PPO         
            tbVal = GetConfigurationProperty("CompilerSafePPO");

            if (string.IsNullOrEmpty(tbVal))
            {
                this.SafePPO = YesNoType.No;
            }
            else
            {
                tbVal = tbVal.Replace("/SAFEPPO ", YesNoType.Yes.ToString());

                this.SafePPO = (YesNoType)Enum.Parse(typeof(YesNoType), tbVal);
            }

            //User defined: Define            
            tbVal = GetConfigurationProperty("UserSymbolsDefine");

            if (string.IsNullOrEmpty(tbVal))
            {
                this.Define = string.Empty;
            }
            else
            {
                // Trimming first removes the trailing space that ApplyChanges appends, so "/DA=1 "
                // becomes "/DA=1" before the prefix check.
                this.Define = tbVal.Trim();

                // Only the leading "/D" prefix goes; a "/D" inside a value, as in a path, stays.
                if (this.Define.StartsWith("/D"))
                    this.Define = this.Define.Substring(2);
            }

            //User defined: Execute            
            tbVal = GetConfigurationProperty("UserSymbolsExecute");

            if (string.IsNullOrEmpty(tbVal))
            {
                this.Execute = string.Empty;
            }
            else
            {
                // Works like Define: a stored "/XOutFile inst.exe " reads back as "OutFile
                // inst.exe".
                this.Execute = tbVal.Trim();

                // As with Define, only the leading "/X" prefix goes.
                if (this.Execute.StartsWith("/X"))
                    this.Execute = this.Execute.Substring(2);
            }

            //Launch Tool Before Build
            tbVal = GetConfigurationProperty("LaunchToolBeforeBuild");

            if (string.IsNullOrEmpty(tbVal))
            {
                this.LaunchToolBeforeBuild = string.Empty;
            }
            else
            {
                this.LaunchToolBeforeBuild = tbVal.Trim();
            }

            //Launch Tool After Build
            tbVal = GetConfigurationProperty("LaunchToolAfterBuild");

            if (string.IsNullOrEmpty(tbVal))
            {
                this.LaunchToolAfterBuild = string.Empty;
            }
            else
            {
                this.LaunchToolAfterBuild = tbVal.Trim();
            }

            //Run Installer                        
            tbVal = GetConfigurationProperty("RunInstaller");

            if (string.IsNullOrEmpty(tbVal))
            {
                this.runInstaller = YesNoType.No;
            }
            else
            {
                // This value is stored as the plain words "Yes" or "No" rather than as a switch,
                // so it is parsed as is, and any other text makes Enum.Parse throw.
                this.runInstaller = (YesNoType)Enum.Parse(typeof(YesNoType), tbVal);
            }

            //Run installer parameters
            tbVal = GetConfigurationProperty("RunInstallerParameters");

            // The test is written the other way round from the blocks above, but the result
            // matches: trimmed text, or an empty string when nothing is stored.
            if (!string.IsNullOrEmpty(tbVal))
            {
                this.RunInstallerParameters = tbVal.Trim();
            }
            else
            {
                this.RunInstallerParameters = string.Empty;
            }
        }

        /// <summary>
        /// Both helpers pass mConfiguration to the base calls, the same value the Configuration
        /// property shows.
        /// </summary>
        private string GetConfigurationProperty(string propertyName)
        {
            return base.GetConfigProperty(this.mConfiguration, propertyName);
        }

        private void SetConfigurationProperty(string propertyName, string value)
        {
            base.SetConfigProperty(this.mConfiguration, propertyName, value);
        }

        /// <summary>
        /// Writes every property back to the current configuration, in the exact forms
        /// BindProperties expects to read.
        /// </summary>
        protected override int ApplyChanges()
        {

            //NoCD
            if (NoCD == YesNoType.Yes)
            {
                // The trailing space is part of the stored value, and BindProperties replaces
                // "/NOCD " including that space, so the two strings must stay in step.
                SetConfigurationProperty("CompilerNoCD", "/NOCD ");
            }
            else
            {
                SetConfigurationProperty("CompilerNoCD", string.Empty);
            }

            //NoConfig
            if (this.NoConfig == YesNoType.Yes)
            {
                SetConfigurationProperty("CompilerNoConfig", "/NOCONFIG ");
            }
            else
            {
                SetConfigurationProperty("CompilerNoConfig", string.Empty);
            }

            //CompilerPriority            
            SetConfigurationProperty("CompilerPriority", EnumTextDescriptionAttribute.GetDescription(CompilerPriority));

            //RAW
            if (this.Raw == YesNoType.Yes)
            {
                SetConfigurationProperty("CompilerRaw", "/RAW ");
            }
            else
            {
                SetConfigurationProperty("CompilerRaw", string.Empty);
            }

            //WarningsX
            if (this.WarningsX == YesNoType.Yes)
            {
                SetConfigurationProperty("CompilerWarningsX", "/WX ");
            }
            else
            {
                SetConfigurationProperty("CompilerWarningsX", string.Empty);
            }

            //PPO
            if (this.PPO == YesNoType.Yes)
            {
                SetConfigurationProperty("CompilerPPO", "/PPO ");
            }
            else
            {
                SetConfigurationProperty("CompilerPPO", string.Empty);
            }

            //Safe PPO
            if (this.SafePPO == YesNoType.Yes)
            {
                SetConfigurationProperty("CompilerSafePPO", "/SAFEPPO ");
            }
            else
            {
                SetConfigurationProperty("CompilerSafePPO", string.Empty);
            }

             // User defined [/Ddefine=value]
            if (!string.IsNullOrEmpty(this.Define))
            {
                // Example: a Define of "A=1" is stored as "/DA=1 ", and BindProperties trims it
                // and strips the prefix to get "A=1" back.
                SetConfigurationProperty("UserSymbolsDefine", "/D" + this.Define + " ");
            }
            else
            {
                SetConfigurationProperty("UserSymbolsDefine", string.Empty);
            }

            //User defined [/Xscriptcmd]
            if (!string.IsNullOrEmpty(this.Execute))
            {
                SetConfigurationProperty("UserSymbolsExecute", "/X" + this.Execute + " ");
            }
            else
            {
                SetConfigurationProperty("UserSymbolsExecute", string.Empty);
            }

            //LaunchToolBeforeBuild
            if (!string.IsNullOrEmpty(this.LaunchToolBeforeBuild))
            {
                // Both branches write the same text, except that a null value is stored as an
                // empty string.
                SetConfigurationProperty("LaunchToolBeforeBuild", this.LaunchToolBeforeBuild);
            }
            else
            {
                SetConfigurationProperty("LaunchToolBeforeBuild", string.Empty);
            }

            //LaunchToolAfterBuild
            if (!string.IsNullOrEmpty(this.LaunchToolAfterBuild))
            {
                SetConfigurationProperty("LaunchToolAfterBuild", this.LaunchToolAfterBuild);
            }
            else
            {
                SetConfigurationProperty("LaunchToolAfterBuild", string.Empty);
            }

            //Run installer.
            if (this.runInstaller == YesNoType.Yes)
            {
                // The words written are the enum's member names, so BindProperties can parse them
                // back with Enum.Parse.
                SetConfigurationProperty("RunInstaller", "Yes");
            }
            else
            {
                SetConfigurationProperty("RunInstaller", "No");
            }

            //Run installer parameters
            if (!string.IsNullOrEmpty(this.RunInstallerParameters))
            {
                SetConfigurationProperty("RunInstallerParameters", this.RunInstallerParameters);
            }
            else
            {
                SetConfigurationProperty("RunInstallerParameters", string.Empty);
            }

            // The flag is cleared only after every write, so the page stops reporting pending
            // changes once they are stored.
            this.IsDirty = false;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// These fields back the grid properties: BindProperties fills them and ApplyChanges reads
        /// them.
        /// </summary>
        private YesNoType noCD;
        private YesNoType noConfig;
        private CompilerPriorityType compilerPriority;
        private YesNoType raw;
        private YesNoType warningsX;
        private YesNoType ppo;
        private YesNoType safePPO;
        private string define;
        private string execute;
        private string launchToolBeforeBuild;
        private string launchToolAfterBuild;
        private YesNoType runInstaller;
        private string runInstallerParameters;
    }
}
