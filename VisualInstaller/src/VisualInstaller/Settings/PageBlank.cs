using System.Drawing;
using System.Windows.Forms;

namespace VisualInstaller.Settings
{
    /// <summary>
    /// A page with no settings of its own: its caption and a description. It heads a group in
    /// the page tree (SettingsForm.AddPage starts a new group at every blank page), so its
    /// Category stays Blank.
    /// </summary>
    public class PageBlank : SettingsPage
    {
        private Label labelCaption;
        private Label labelDescription;

        public PageBlank(string caption, string description, SettingsForm settingsForm) : base(caption, SettingsCategory.Blank)
        {
            labelCaption = new Label();
            labelCaption.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Bold);
            labelCaption.Location = new Point(0, 0);
            labelCaption.Size = new Size(402, 22);
            labelCaption.TextAlign = ContentAlignment.MiddleLeft;
            labelCaption.Text = Caption;

            labelDescription = new Label();
            labelDescription.Location = new Point(6, 32);
            labelDescription.Size = new Size(390, 60);
            labelDescription.Text = description;

            Controls.Add(labelCaption);
            Controls.Add(labelDescription);
            Size = new Size(402, 317);

            ThemeManager.ApplyThemeForUserControl(this, settingsForm.ColorTheme);
        }
    }
}
