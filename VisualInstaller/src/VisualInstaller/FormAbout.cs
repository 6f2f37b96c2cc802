using System;
using System.Windows.Forms;
using VisualInstaller.Settings;

namespace VisualInstaller
{
    /// <summary>
    /// Class for About dialog.
    /// </summary>
    /// <remarks>Class name: VisualInstaller.FormAbout</remarks>
    public partial class FormAbout: Form
    {
        /// <summary>
        /// Chosen once in the constructor, so a theme change made while the dialog is open is not
        /// picked up.
        /// </summary>
        private Theme _colorTheme;

        /// <summary>
        /// Constructor.
        /// </summary>
        public FormAbout()
        {
            InitializeComponent();

            // LoadBool falls back to the DarkTheme default ("false") when the value is missing or
            // unreadable.
            _colorTheme = ThemeManager.GetTheme(SettingsManager.Instance.LoadBool(SettingsPath.General, SettingsValues.DarkTheme));

            // Runs after InitializeComponent so that the designer-created controls exist to be
            // recoloured.
            ThemeManager.ApplyThemeForForm(this, _colorTheme);
        }

        /// <summary>
        /// Clicking on OK button.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Clicking on web link (water mark).
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">LinkLabelLinkClickedEventArgs</param>
        private void linkLabelWWW_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.product-site.example/");
        }

        /// <summary>
        /// Form loading.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void FormAbout_Load(object sender, EventArgs e)
        {
            labelVersion.Text = VersionInfo.versionString;
            labelVersion.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // The form changes only on success. Otherwise the designer's red "Unregistered Trial
            // version" text and the "&Register..." caption stay.
            if (AppProtector.AppProtectorInterface.IsVisualInstallerProductLicensed("Visual & Installer",
                        "1.0.5.4", "LICENSE_PUBLIC_KEY_PLACEHOLDER"))
            {
                this.buttonRegister.Text = "&Info...";
                this.labelTrial.ForeColor = System.Drawing.Color.Green;
                this.labelTrial.Text = "Registered version, thanks!";
            }

        }

        /// <summary>
        /// Mouse event click on picturebox with the product logo.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void pictureBoxLogo_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.product-site.example/");
        }

        /// <summary>
        /// Mouse event click on picturebox with the owner logo.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void pictureBoxCallefen_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.maker-site.example/");
        }

        /// <summary>
        /// Mouse event click on button Register.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        /// <remarks>Here manager for license registration is running.</remarks>
        private void buttonRegister_Click(object sender, EventArgs e)
        {
            // The product name and version must match those used by the check in FormAbout_Load.
            AppProtector.AppProtectorInterface.ShowLicenseInformation("Visual & Installer", AppProtector.LicenseProduct.enVisualAndInstaller,
                    "1.0.5.4", "LICENSE_PUBLIC_KEY_PLACEHOLDER");
        }
    }
}
