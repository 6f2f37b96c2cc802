/*
 * Applies a Theme to WinForms controls. ApplyThemeForForm and ApplyThemeForUserControl do nothing
 * for a light theme. For a dark one, they pass a single level of child controls to
 * EnumerateControls, which picks the ApplyControlTheme overload by the exact runtime type name.
 * Buttons go through RemoveTheme, which callers can also use directly to give a button its default
 * colours under the light theme.
 */
using System.Windows.Forms;

namespace VisualInstaller.Settings
{
    public class ThemeManager
    {
        /// <summary>
        /// Returns a new theme object on each call.
        /// </summary>
        public static Theme GetTheme(bool isDark)
        {
            if (isDark)
                return new DarkTheme();
            else
                return new LightTheme();
        }

        private static void ApplyControlTheme(TextBox textBox, Theme theme)
        {
            textBox.BackColor = theme.GetColor(ThemeColor.TreeBack);
            textBox.ForeColor = theme.GetColor(ThemeColor.FormText);
        }

        private static void ApplyControlTheme(Label label, Theme theme)
        {
            label.BackColor = theme.GetColor(ThemeColor.FormBack);
            label.ForeColor = theme.GetColor(ThemeColor.FormText);
        }

        private static void ApplyControlTheme(LinkLabel linkLabel, Theme theme)
        {
            linkLabel.BackColor = theme.GetColor(ThemeColor.FormBack);
            linkLabel.ForeColor = theme.GetColor(ThemeColor.TreeHighlight);
            linkLabel.LinkColor = theme.GetColor(ThemeColor.TreeHighlight);
        }

        private static void ApplyControlTheme(Form form, Theme theme)
        {
            form.BackColor = theme.GetColor(ThemeColor.FormBack);
            form.ForeColor = theme.GetColor(ThemeColor.FormText);
        }

        private static void ApplyControlTheme(CheckBox checkBox, Theme theme)
        {
            checkBox.BackColor = theme.GetColor(ThemeColor.FormBack);
            checkBox.ForeColor = theme.GetColor(ThemeColor.FormText);
        }

        private static void ApplyControlTheme(Button button, Theme theme)
        {
            // In the dark theme, RemoveTheme uses FormBack and FormText rather than the ButtonBack
            // and ButtonText entries.
            RemoveTheme(button, theme);
        }

        private static void ApplyControlTheme(TreeView treeView, Theme theme)
        {
            treeView.BackColor = theme.GetColor(ThemeColor.FormBack);
            treeView.ForeColor = theme.GetColor(ThemeColor.FormText);
        }

        public static void RemoveTheme(Button button, Theme theme)
        {
            if (theme.IsDark)
            {
                // Dark Theme
                button.BackColor = theme.GetColor(ThemeColor.FormBack);
                button.ForeColor = theme.GetColor(ThemeColor.FormText);
            }
            else
            {
                // Light Theme
                button.BackColor = System.Windows.Forms.Control.DefaultBackColor;
                button.ForeColor = System.Windows.Forms.Control.DefaultForeColor;
            }
        }

        public static void ApplyThemeForForm(Form form, Theme theme)
        {
            // A light theme keeps the designer's colours, so nothing is changed.
            if (theme.IsDark == false)
                return;

            ApplyControlTheme(form, theme);
            // Only the form's direct children are visited; controls inside a Panel or other
            // container keep their colours.
            EnumerateControls(theme, form.Controls);
        }

        public static void ApplyThemeForUserControl(UserControl userControl, Theme theme)
        {
            if (theme.IsDark == false)
                return;

            Control.ControlCollection controls = userControl.Controls;
            // If the user control holds a GroupBox, only the first GroupBox's children are themed
            // and the user control's other direct children are skipped. With no GroupBox, its
            // direct children are used.
            foreach (var control in userControl.Controls)
            {
                string controlType = control.GetType().ToString();
                if (controlType == "System.Windows.Forms.GroupBox")
                {
                    controls = (control as GroupBox).Controls;
                    break;
                }
            }

            EnumerateControls(theme, controls);
        }

        private static void EnumerateControls(Theme theme, Control.ControlCollection allControls)
        {
            foreach (var control in allControls)
            {
                // Matching by full type name selects exact types only. A class derived from
                // TextBox or Button falls to default and stays untouched, and a LinkLabel reaches
                // its own case rather than Label's.
                string controlType = control.GetType().ToString();
                switch (controlType)
                {
                    case "System.Windows.Forms.TextBox":
                        ApplyControlTheme((TextBox)control, theme);
                        break;
                    case "System.Windows.Forms.Label":
                        ApplyControlTheme((Label)control, theme);
                        break;
                    case "System.Windows.Forms.LinkLabel":
                        ApplyControlTheme((LinkLabel)control, theme);
                        break;
                    case "System.Windows.Forms.Button":
                        ApplyControlTheme((Button)control, theme);
                        break;
                    case "System.Windows.Forms.CheckBox":
                        ApplyControlTheme((CheckBox)control, theme);
                        break;
                    case "System.Windows.Forms.TreeView":
                        ApplyControlTheme((TreeView)control, theme);
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
