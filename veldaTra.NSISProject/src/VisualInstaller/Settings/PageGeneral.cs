/*
 * Presents four general options as check boxes, loading them from SettingsManager under
 * SettingsPath.General when the page loads and saving them under the same path from SaveChanges,
 * gated by the inherited WasChanged flag that every box's shared handler sets. A button starts an
 * update check on demand, and two link labels open anchors of the features help page.
 */
using System;
using System.Windows.Forms;

using System.Windows.Forms.VisualStyles;

namespace VisualInstaller.Settings
{
    public partial class PageGeneral : SettingsPage
    {
        //---------------------------------------------------
        public PageGeneral(string caption, SettingsForm settingsForm) : base(caption)
        {
            // This call is required by the designer.
            InitializeComponent();

            // Follows InitializeComponent so the designer's controls exist; unlike the NSIS page,
            // no fixed caption colour is set afterwards.
            ThemeManager.ApplyThemeForUserControl(this, settingsForm.ColorTheme);
            
            labelCaption.Text = Caption;

            Category = SettingsCategory.General;
        }
        //---------------------------------------------------
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        //---------------------------------------------------
        private void checkBoxGeneral_CheckedChanged(object sender, EventArgs e)
        {
            // Only the check boxes use this handler, so pressing Check now never marks the page as
            // changed.
            WasChanged = true;
        }
        //---------------------------------------------------
        public override void SaveChanges()
        {
            // All four values are written together once any box changed; base.SaveChanges runs
            // either way.
            if (WasChanged)
            {
                SettingsManager.Instance.SaveBool(SettingsPath.General, SettingsValues.ShowTipOfTheDay, checkBoxShowTipOfTheDay.Checked);
                SettingsManager.Instance.SaveBool(SettingsPath.General, SettingsValues.CheckForNewVersion, checkBoxCheckNewversion.Checked);
                SettingsManager.Instance.SaveBool(SettingsPath.General, SettingsValues.ColorizeOutput, checkBoxColorizeOutput.Checked);
                SettingsManager.Instance.SaveBool(SettingsPath.General, SettingsValues.DarkTheme, checkBoxDarkTheme.Checked);
            }
            base.SaveChanges();
        }
        //--------------------------------------------------
        private void PageGeneral_Load(object sender, EventArgs e)
        {
            // All four boxes start checked in the designer, so each stored false raises the shared
            // handler and sets WasChanged before the base call below.
            checkBoxShowTipOfTheDay.Checked = SettingsManager.Instance.LoadBool(SettingsPath.General, SettingsValues.ShowTipOfTheDay);
            checkBoxCheckNewversion.Checked = SettingsManager.Instance.LoadBool(SettingsPath.General, SettingsValues.CheckForNewVersion);
            checkBoxColorizeOutput.Checked = SettingsManager.Instance.LoadBool(SettingsPath.General, SettingsValues.ColorizeOutput);
            checkBoxDarkTheme.Checked = SettingsManager.Instance.LoadBool(SettingsPath.General, SettingsValues.DarkTheme);

            // reset
            base.SaveChanges();
        }

        private void buttonCheckNow_Click(object sender, EventArgs e)
        {
            // Builds the updater from the version.xml address under the help base and a fixed
            // Version, then checks immediately with true.
            ApplicationUpdater updater = new ApplicationUpdater(string.Format("{0}version.xml", "http://www.help-site.example/"), new Version("1.0.5.4"));
            updater.CheckForUpdate(true);
        }

        private void linkLabelColorizeErrors_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
           System.Diagnostics.Process.Start(string.Format("{0}features.html#colorized-output", "http://www.help-site.example/"));
        }

        private void linkLabelDarkTheme_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the dark-theme anchor through Process.Start.
            System.Diagnostics.Process.Start(string.Format("{0}features.html#dark-theme", "http://www.help-site.example/"));
        }
    }
}
