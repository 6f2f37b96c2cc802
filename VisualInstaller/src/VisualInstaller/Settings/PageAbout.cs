using System.Drawing;
using System.Windows.Forms;

namespace VisualInstaller.Settings
{
    /// <summary>
    /// The last page of the settings tree: product name, version and where the settings are
    /// kept.
    /// </summary>
    public class PageAbout : SettingsPage
    {
        private Label labelCaption;
        private Label labelInfo;

        public PageAbout(string caption, SettingsForm settingsForm) : base(caption, SettingsCategory.About)
        {
            labelCaption = new Label();
            labelCaption.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Bold);
            labelCaption.Location = new Point(0, 0);
            labelCaption.Size = new Size(402, 22);
            labelCaption.TextAlign = ContentAlignment.MiddleLeft;
            labelCaption.Text = Caption;

            labelInfo = new Label();
            labelInfo.Location = new Point(6, 32);
            labelInfo.Size = new Size(390, 80);
            labelInfo.UseMnemonic = false;
            labelInfo.Text = string.Format("{0} v{1}\r\n\r\nSettings are stored per user in HKCU\\SOFTWARE\\calleFen\\Visual & Installer\\Settings.",
                "Visual & Installer", "1.0.5.4");

            Controls.Add(labelCaption);
            Controls.Add(labelInfo);
            Size = new Size(402, 317);

            ThemeManager.ApplyThemeForUserControl(this, settingsForm.ColorTheme);
        }
    }
}
