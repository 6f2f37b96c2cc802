using VisualInstaller.Settings;
using calleFen.Refactoring;

namespace veldaTra.NSISProject
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Versioning;
    using System.Windows.Forms;
    using System.Drawing.Design;
    using Microsoft.VisualStudio.Shell.Interop;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Project;
    using System.Xml.Serialization;

    /// <summary>
    /// Used in general settings to setup the command line interface.
    /// </summary>
    [PropertyPageTypeConverter(typeof(YesNoTypeConverter))]
    public enum YesNoType
    {
        /// <summary>
        /// Yes is 0, so an unset YesNoType means Yes.
        /// </summary>
        Yes = 0,
        No
    }

    /// <summary>
    /// Available values which serves to priority the output file
    /// </summary>
    [PropertyPageTypeConverter(typeof(Values0To5TypeConverter))]
    public enum CompilerPriorityType
    {
        /// <summary>
        /// Idle priority, slightly below normal priority
        /// </summary>
        [EnumTextDescriptionAttribute("/P0 ")]   // Idle (Default)
        P0 = 0,
        /// <summary>
        /// Below normal priority, but above idle
        /// </summary>
        [EnumTextDescriptionAttribute("/P1 ")]   // Below Normal
        P1,
        /// <summary>
        /// Normal priority.
        /// </summary>
        [EnumTextDescriptionAttribute("/P2 ")]   // Normal
        P2,
        /// <summary>
        /// Torture priority, should only be used when you have completely owned the computer
        /// </summary>
        [EnumTextDescriptionAttribute("/P3 ")]   // Torture
        P3,
        /// <summary>
        /// Above normal priority
        /// </summary>
        [EnumTextDescriptionAttribute("/P4 ")]   // Above Normal
        P4,
        /// <summary>
        /// The highest priority
        /// </summary>
        [EnumTextDescriptionAttribute("/P5 ")]   // Highest
        P5

    }

    /// <summary>
    /// Each ID must equal the one declared for the same command in the package's command table, or
    /// the menu item will not reach its handler.
    /// </summary>
    internal static class PkgCmdIDList
    {
        #region Attributes

        // Find references command
        public const uint cmdidFindReferences = 0x100;

        // Show find references window
        public const uint cmdidShowFindReferencesWnd = 0x101;

        // Menu commands for Visual Installer IDE
        public const uint cmdVImenuCommand = 0x170;

        // Manual command id
        public const uint cmdManualCommand = 0x300;

        // Web site command id
        public const uint cmdWebsiteCommand = 0x301;

        // Show tip
        public const uint cmdShowTipCommand = 0x302;

        // Report bug command id
        public const uint cmdReportBugCommand = 0x303;

        // Settings wizard command id
        public const uint cmdSettingsCommand = 0x304;

        // About command id
        public const uint cmdAboutCommand = 0x305;

        #endregion
    }
}
