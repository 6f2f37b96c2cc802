namespace VisualInstaller.Properties
{
    using System.Configuration;

    /// <summary>
    /// User settings of the add-in: the layout of its two toolbars, saved at shutdown and read
    /// back at the next start (ConnectUtilities.SaveCommandBarSettings / LoadCommandBarSettings).
    /// The key is the toolbar name after "Visual &amp; Installer - ", spaces as underscores.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool NSIS_CommandBar_Visible
        {
            get { return (bool)this["NSIS_CommandBar_Visible"]; }
            set { this["NSIS_CommandBar_Visible"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public int NSIS_CommandBar_Position
        {
            get { return (int)this["NSIS_CommandBar_Position"]; }
            set { this["NSIS_CommandBar_Position"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int NSIS_CommandBar_RowIndex
        {
            get { return (int)this["NSIS_CommandBar_RowIndex"]; }
            set { this["NSIS_CommandBar_RowIndex"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool Inno_Setup_CommandBar_Visible
        {
            get { return (bool)this["Inno_Setup_CommandBar_Visible"]; }
            set { this["Inno_Setup_CommandBar_Visible"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public int Inno_Setup_CommandBar_Position
        {
            get { return (int)this["Inno_Setup_CommandBar_Position"]; }
            set { this["Inno_Setup_CommandBar_Position"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int Inno_Setup_CommandBar_RowIndex
        {
            get { return (int)this["Inno_Setup_CommandBar_RowIndex"]; }
            set { this["Inno_Setup_CommandBar_RowIndex"] = value; }
        }
    }
}
