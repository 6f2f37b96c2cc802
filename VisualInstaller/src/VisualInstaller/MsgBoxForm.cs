using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VisualInstaller.Settings;

namespace VisualInstaller
{
    /// <summary>
    /// MessageBox designer: the user puts a message box together (text, buttons, icon, default
    /// button, options, silent default and the results to handle) and gets the script code for
    /// it, an NSIS MessageBox line or Inno Setup Pascal code around MsgBox (SuppressibleMsgBox
    /// when a silent default is chosen). Neither statement takes a caption: the installer's own
    /// title is shown.
    /// </summary>
    public class MsgBoxForm : Form
    {
        /// <summary>
        /// The button sets both languages know, each with the results it can return.
        /// </summary>
        private static readonly string[][] sButtonSets = new string[][]
        {
            new string[] { "MB_OK", "IDOK" },
            new string[] { "MB_OKCANCEL", "IDOK", "IDCANCEL" },
            new string[] { "MB_ABORTRETRYIGNORE", "IDABORT", "IDRETRY", "IDIGNORE" },
            new string[] { "MB_RETRYCANCEL", "IDRETRY", "IDCANCEL" },
            new string[] { "MB_YESNO", "IDYES", "IDNO" },
            new string[] { "MB_YESNOCANCEL", "IDYES", "IDNO", "IDCANCEL" },
        };
        private bool mIsNsis;
        private TextBox textBoxText;
        private ComboBox comboBoxButtons;
        private ComboBox comboBoxIcon;
        private ComboBox comboBoxDefaultButton;
        private ComboBox comboBoxSilentDefault;
        private Label labelSilentDefault;
        private FlowLayoutPanel flowLayoutPanelOptions;
        private GroupBox groupBoxResults;
        /// <summary>
        /// Three, the most results any button set has.
        /// </summary>
        private readonly CheckBox[] checkBoxResults = new CheckBox[3];
        private readonly TextBox[] textBoxLabels = new TextBox[3];
        private TextBox textBoxCode;
        private Button buttonOK;
        private Button buttonCancel;

        public MsgBoxForm()
        {
            InitializeComponent();
            ThemeManager.ApplyThemeForForm(this, ThemeManager.GetTheme(SettingsManager.Instance.LoadBool(SettingsPath.General, SettingsValues.DarkTheme)));
        }

        /// <summary>
        /// NSIS: MB_ICON* flags (or none), options MB_TOPMOST, MB_SETFOREGROUND, MB_RIGHT,
        /// MB_RTLREADING, a silent default (/SD) and up to two results that jump to a label.
        /// </summary>
        public void InitializeAsNSIS()
        {
            mIsNsis = true;
            Initialize("NSIS", "Silent default (/SD):",
                new string[] { "(none)", "MB_ICONINFORMATION", "MB_ICONQUESTION", "MB_ICONEXCLAMATION", "MB_ICONSTOP", "MB_USERICON" },
                new string[] { "MB_TOPMOST", "MB_SETFOREGROUND", "MB_RIGHT", "MB_RTLREADING" });
        }

        /// <summary>
        /// Inno Setup: the TMsgBoxType (mbInformation, ...), option MB_SETFOREGROUND, a default
        /// for suppressed message boxes and any number of results, each a branch.
        /// </summary>
        public void InitializeAsInnoSetup()
        {
            mIsNsis = false;
            Initialize("Inno Setup", "Suppressed, return:",
                new string[] { "mbInformation", "mbConfirmation", "mbError", "mbCriticalError" },
                new string[] { "MB_SETFOREGROUND" });
        }

        /// <summary>
        /// The lines of script code for the message box as it is designed.
        /// </summary>
        public string[] GetResultCode()
        {
            // Element 0 of a set is the button flag and the rest are the results it returns, so
            // checkBoxResults[i] stands for buttonSet[i + 1].
            string[] buttonSet = sButtonSets[comboBoxButtons.SelectedIndex];
            List<string> flags = new List<string>();
            flags.Add(buttonSet[0]);
            // Index 0 of the NSIS icons is "(none)". Inno Setup takes its icon as the separate
            // TMsgBoxType argument below.
            if (mIsNsis && comboBoxIcon.SelectedIndex > 0)
                flags.Add((string)comboBoxIcon.SelectedItem);
            // the first button is the default anyway
            if (comboBoxDefaultButton.SelectedIndex > 0)
                flags.Add((string)comboBoxDefaultButton.SelectedItem);
            // The text of each checked option box is its flag.
            flags.AddRange(flowLayoutPanelOptions.Controls.OfType<CheckBox>().Where(c => c.Checked).Select(c => c.Text));
            string silentDefault = comboBoxSilentDefault.SelectedIndex > 0 ? (string)comboBoxSilentDefault.SelectedItem : null;
            List<int> handled = Enumerable.Range(0, buttonSet.Length - 1).Where(i => checkBoxResults[i].Checked).ToList();

            if (mIsNsis)
            {
                // CRLF is made LF first so every line break of either kind becomes one $\r$\n: a,
                // CRLF, b gives a$\r$\nb. Quotes become $\".
                string line = "MessageBox " + string.Join("|", flags) + " \"" + textBoxText.Text.Replace("\"", "$\\\"").Replace("\r\n", "\n").Replace("\n", "$\\r$\\n") + "\"";
                if (silentDefault != null)
                    line += " /SD " + silentDefault;
                // a result without a label to jump to is not handled
                foreach (int i in handled.Where(i => textBoxLabels[i].Text.Trim().Length > 0))
                    line += " " + buttonSet[i + 1] + " " + textBoxLabels[i].Text.Trim();
                return new string[] { line };
            }

            // A Pascal string: quotes are doubled, and a line break closes the literal for #13#10
            // and opens it again: a, line break, b gives 'a'#13#10'b'.
            string text = "'" + textBoxText.Text.Replace("'", "''").Replace("\r\n", "\n").Replace("\n", "'#13#10'") + "'";
            // SuppressibleMsgBox takes the silent default as its fourth argument.
            string call = (silentDefault == null ? "MsgBox(" : "SuppressibleMsgBox(") + text + ", " + comboBoxIcon.SelectedItem + ", " + string.Join(" or ", flags)
                + (silentDefault == null ? ")" : ", " + silentDefault + ")");
            // No handled result gives a bare statement, one gives an if, and more give a case,
            // each branch with an empty begin ... end to fill in.
            if (handled.Count == 0)
                return new string[] { call + ";" };
            if (handled.Count == 1)
                return new string[] { "if " + call + " = " + buttonSet[handled[0] + 1] + " then", "begin", "end;" };
            List<string> lines = new List<string>();
            lines.Add("case " + call + " of");
            foreach (int i in handled)
                lines.AddRange(new string[] { "  " + buttonSet[i + 1] + ":", "    begin", "    end;" });
            lines.Add("end;");
            return lines.ToArray();
        }

        private void Initialize(string language, string silentDefaultCaption, string[] icons, string[] options)
        {
            Text = "MessageBox designer - " + language;
            labelSilentDefault.Text = silentDefaultCaption;
            comboBoxIcon.Items.Clear();
            comboBoxIcon.Items.AddRange(icons);
            comboBoxIcon.SelectedIndex = 0;
            flowLayoutPanelOptions.Controls.Clear();
            foreach (string option in options)
            {
                CheckBox checkBox = new CheckBox { Name = "checkBox" + option, Text = option, AutoSize = true };
                checkBox.CheckedChanged += control_Changed;
                flowLayoutPanelOptions.Controls.Add(checkBox);
            }
            // Setting SelectedIndex raises SelectedIndexChanged only when the index changes, and
            // it may already be 0, so the handler runs here explicitly.
            comboBoxButtons.SelectedIndex = 0;
            comboBoxButtons_SelectedIndexChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// The default button, the silent default and the results follow the chosen buttons.
        /// </summary>
        private void comboBoxButtons_SelectedIndexChanged(object sender, EventArgs e)
        {
            string[] buttonSet = sButtonSets[comboBoxButtons.SelectedIndex];
            comboBoxDefaultButton.Items.Clear();
            comboBoxSilentDefault.Items.Clear();
            comboBoxSilentDefault.Items.Add("(none)");
            for (int i = 0; i < checkBoxResults.Length; i++)
            {
                bool present = i < buttonSet.Length - 1;
                checkBoxResults[i].Visible = present;
                // Unchecking also runs checkBoxResult_CheckedChanged while the lists are empty;
                // the guard in control_Changed skips the code then.
                checkBoxResults[i].Checked = false;
                textBoxLabels[i].Visible = mIsNsis && present;
                if (!present)
                    continue;
                comboBoxDefaultButton.Items.Add("MB_DEFBUTTON" + (i + 1));
                comboBoxSilentDefault.Items.Add(buttonSet[i + 1]);
                checkBoxResults[i].Text = buttonSet[i + 1];
                // The default label is the result without its ID prefix, in lower case: IDYES
                // gives yes.
                textBoxLabels[i].Text = buttonSet[i + 1].Substring(2).ToLowerInvariant();
            }
            comboBoxDefaultButton.SelectedIndex = 0;
            comboBoxSilentDefault.SelectedIndex = 0;
            control_Changed(sender, e);
        }

        /// <summary>
        /// NSIS jumps on two results at most: a third one is not taken.
        /// </summary>
        private void checkBoxResult_CheckedChanged(object sender, EventArgs e)
        {
            // The count includes the box just checked. Unchecking it raises this handler again
            // with two checked, which passes.
            if (mIsNsis && checkBoxResults.Count(c => c.Checked) > 2)
                ((CheckBox)sender).Checked = false;
            control_Changed(sender, e);
        }

        private void control_Changed(object sender, EventArgs e)
        {
            // While the lists are rebuilt, a combo box is empty with index -1, which GetResultCode
            // would use as an array index. The code is refreshed only once every list has a
            // selection.
            if (comboBoxButtons.SelectedIndex >= 0 && comboBoxIcon.SelectedIndex >= 0 && comboBoxDefaultButton.SelectedIndex >= 0 && comboBoxSilentDefault.SelectedIndex >= 0)
                textBoxCode.Lines = GetResultCode();
        }

        private ComboBox AddComboBox(string name, Label label, int top)
        {
            label.Location = new Point(12, top + 3);
            label.Size = new Size(120, 20);
            Controls.Add(label);
            // DropDownList allows only the listed items, so SelectedItem is always one of them.
            ComboBox comboBox = new ComboBox { Name = name, Location = new Point(135, top), Size = new Size(160, 21), DropDownStyle = ComboBoxStyle.DropDownList };
            comboBox.SelectedIndexChanged += control_Changed;
            Controls.Add(comboBox);
            return comboBox;
        }

        private void InitializeComponent()
        {
            Controls.Add(new Label { Location = new Point(12, 9), Size = new Size(460, 18), Text = "&Text:" });
            textBoxText = new TextBox { Name = "textBoxText", Location = new Point(12, 28), Size = new Size(460, 60), Multiline = true, AcceptsReturn = true };
            textBoxText.TextChanged += control_Changed;
            comboBoxButtons = AddComboBox("comboBoxButtons", new Label { Text = "&Buttons:" }, 98);
            comboBoxButtons.Items.AddRange(sButtonSets.Select(s => s[0]).ToArray());
            comboBoxButtons.SelectedIndexChanged += comboBoxButtons_SelectedIndexChanged;
            comboBoxIcon = AddComboBox("comboBoxIcon", new Label { Text = "&Icon:" }, 125);
            comboBoxDefaultButton = AddComboBox("comboBoxDefaultButton", new Label { Text = "&Default button:" }, 152);
            labelSilentDefault = new Label();
            comboBoxSilentDefault = AddComboBox("comboBoxSilentDefault", labelSilentDefault, 179);
            Controls.Add(new Label { Location = new Point(312, 101), Size = new Size(160, 18), Text = "Options:" });
            flowLayoutPanelOptions = new FlowLayoutPanel { Location = new Point(312, 120), Size = new Size(160, 82), FlowDirection = FlowDirection.TopDown };
            groupBoxResults = new GroupBox { Location = new Point(12, 210), Size = new Size(460, 100), Text = "Handle the results" };
            for (int i = 0; i < checkBoxResults.Length; i++)
            {
                checkBoxResults[i] = new CheckBox { Name = "checkBoxResult" + (i + 1), Location = new Point(12, 20 + 25 * i), Size = new Size(120, 20) };
                checkBoxResults[i].CheckedChanged += checkBoxResult_CheckedChanged;
                textBoxLabels[i] = new TextBox { Name = "textBoxLabel" + (i + 1), Location = new Point(135, 19 + 25 * i), Size = new Size(200, 20) };
                textBoxLabels[i].TextChanged += control_Changed;
                groupBoxResults.Controls.Add(checkBoxResults[i]);
                groupBoxResults.Controls.Add(textBoxLabels[i]);
            }
            textBoxCode = new TextBox { Name = "textBoxCode", Location = new Point(12, 318), Size = new Size(460, 90), Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Font = new Font(FontFamily.GenericMonospace, 8.25F) };
            buttonOK = new Button { Name = "buttonOK", Location = new Point(316, 418), Size = new Size(75, 23), Text = "OK", DialogResult = DialogResult.OK };
            buttonCancel = new Button { Name = "buttonCancel", Location = new Point(397, 418), Size = new Size(75, 23), Text = "Cancel", DialogResult = DialogResult.Cancel };

            ClientSize = new Size(484, 453);
            Controls.AddRange(new Control[] { textBoxText, flowLayoutPanelOptions, groupBoxResults, textBoxCode, buttonOK, buttonCancel });
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "MessageBox designer";
        }
    }
}
