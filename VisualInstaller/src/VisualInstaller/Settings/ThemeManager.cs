using System.Windows.Forms;

namespace VisualInstaller.Settings
{
    /// <summary>
    /// ThemeManager manages the theme application for screens into VS
    /// </summary>
    public class ThemeManager
    {
        /// <summary>
        /// Used to get the theme
        /// </summary>
        /// <param name="isDark">Dark indicator</param>
        /// <returns>Theme object</returns>
        public static Theme GetTheme(bool isDark)
        {
            // Each call builds a new instance with its own ThemeColors array.
            if (isDark)
            {
                return new DarkTheme();
            }
            else
            {
                return new LightTheme();
            }
        }

        #region : Control Theme Methods :

        /// <summary>
        /// Control theme methods are responsible for providing theme color to controls on form
        /// </summary>
        /// <param name="textBox">the textbox on which theme has to be applied</param>
        /// <param name="theme">VisualStudio theme</param>
        private static void ApplyControlTheme(TextBox textBox, Theme theme)
        {
            textBox.BackColor = theme.GetColor(ThemeColor.TreeBack);
            textBox.ForeColor = theme.GetColor(ThemeColor.FormText);
        }

        /// <summary>
        /// Control theme methods are responsible for providing theme color to controls on form
        /// </summary>
        /// <param name="label">The label control on which theme has to be applied</param>
        /// <param name="theme">VisualStudio theme</param>
        private static void ApplyControlTheme(Label label, Theme theme)
        {
            label.BackColor = theme.GetColor(ThemeColor.FormBack);
            label.ForeColor = theme.GetColor(ThemeColor.FormText);
        }

        /// <summary>
        /// Control theme methods are responsible for providing theme color to controls on form
        /// </summary>
        /// <param name="linkLabel">Link label control on which theme has to be applied</param>
        /// <param name="theme">VisualStudio theme</param>
        private static void ApplyControlTheme(LinkLabel linkLabel, Theme theme)
        {
            linkLabel.BackColor = theme.GetColor(ThemeColor.FormBack);
            // The link text and the link color share the TreeHighlight entry.
            linkLabel.ForeColor = theme.GetColor(ThemeColor.TreeHighlight);
            linkLabel.LinkColor = theme.GetColor(ThemeColor.TreeHighlight);
        }

        /// <summary>
        /// Apply to form form
        /// </summary>
        /// <param name="form">Dialog</param>
        /// <param name="theme">VisualStudio theme</param>
        private static void ApplyControlTheme(Form form, Theme theme)
        {
            form.BackColor = theme.GetColor(ThemeColor.FormBack);
            form.ForeColor = theme.GetColor(ThemeColor.FormText);
        }

        /// <summary>
        /// Control theme methods are responsible for providing theme color to controls on form
        /// </summary>
        /// <param name="checkBox">the checkbox control on which theme has to be applied</param>
        /// <param name="theme">LoaderGenerator theme</param>
        private static void ApplyControlTheme(CheckBox checkBox, Theme theme)
        {
            checkBox.BackColor = theme.GetColor(ThemeColor.FormBack);
            checkBox.ForeColor = theme.GetColor(ThemeColor.FormText);
        }

        /// <summary>
        /// Control theme methods are responsible for providing theme color to controls on form
        /// </summary>
        /// <param name="button">the button on which theme has to be applied</param>
        /// <param name="theme">LoaderGenerator theme</param>
        private static void ApplyControlTheme(Button button, Theme theme)
        {
            // Buttons reuse RemoveTheme, so in dark mode they take the form colors and otherwise
            // the system default colors.
            RemoveTheme(button, theme);
        }

        /// <summary>
        /// Control theme methods are responsible for providing theme color to controls on form
        /// </summary>
        /// <param name="treeView">the treeview on which theme has to be applied</param>
        /// <param name="theme">LoaderGenerator theme</param>
        private static void ApplyControlTheme(TreeView treeView, Theme theme)
        {
            treeView.BackColor = theme.GetColor(ThemeColor.FormBack);
            treeView.ForeColor = theme.GetColor(ThemeColor.FormText);
        }

        /// <summary>
        /// Reset the theme
        /// </summary>
        /// <param name="button">The button control to reset theme on</param>
        /// <param name="theme">LoaderGenerator theme</param>
        public static void RemoveTheme(Button button, Theme theme)
        {
            // Reached from ApplyThemeForForm only with a dark theme; the light branch serves
            // direct callers that reset a button to the system defaults.
            if (theme.IsDark)
            {
                button.BackColor = theme.GetColor(ThemeColor.FormBack);
                button.ForeColor = theme.GetColor(ThemeColor.FormText);
            }
            else
            {
                button.BackColor = System.Windows.Forms.Control.DefaultBackColor;
                button.ForeColor = System.Windows.Forms.Control.DefaultForeColor;
            }
        }
        #endregion

        #region : Outer call methods :

        /// <summary>
        /// public call method to perform when a form needs to be loaded with theme
        /// </summary>
        /// <param name="form">form on which theme has to be applied</param>
        /// <param name="theme">LoaderGenerator theme</param>
        public static void ApplyThemeForForm(Form form, Theme theme)
        {
            // A light theme leaves the form and its controls untouched, so they keep the colors
            // set in the designer.
            if (!theme.IsDark)
            {
                return;
            }
                // The form's own colors are set first, then only its direct children are visited.
                ApplyControlTheme(form, theme);
                EnumerateControls(theme, form.Controls);
        }

        /// <summary>
        /// public call method to perform when user control needs to be loaded with theme
        /// </summary>
        /// <param name="userControl">user control on which theme has to be applied</param>
        /// <param name="theme">LoaderGenerator theme</param>
        public static void ApplyThemeForUserControl(UserControl userControl, Theme theme)
        {
            if (!theme.IsDark)
            {
                return;
            }

            // Starts with the user control's direct children. If a GroupBox is found, only the
            // first GroupBox's children are themed and the other controls on the user control are
            // not visited. The user control's own colors are never set.
            Control.ControlCollection controlCollection = userControl.Controls;
            foreach (Control control in userControl.Controls)
            {
                // This is an exact type-name match, so a class derived from GroupBox is not
                // picked.
                if (control.GetType().ToString() == "System.Windows.Forms.GroupBox")
                {
                    controlCollection = (control as GroupBox).Controls;
                    break;
                }
            }
            EnumerateControls(theme, controlCollection);
        }

        /// <summary>
        /// To apply theme to the controls inside any control such as user control or Group box
        /// </summary>
        /// <param name="theme">LoaderGenerator theme</param>
        /// <param name="allControls">list of controls inside parent control</param>
        private static void EnumerateControls(Theme theme, Control.ControlCollection allControls)
        {
            // Only the direct children of the collection are visited. Controls nested inside
            // panels or group boxes keep their colors unless their own collection is passed in.
            foreach (Control childControl in allControls)
            {
                // Matching by full type name instead of by type test themes only these exact
                // types. Subclasses fall through unchanged, and a LinkLabel reaches its own case
                // rather than the Label one.
                switch (childControl.GetType().ToString())
                {
                    case "System.Windows.Forms.TextBox":
                        ApplyControlTheme((TextBox)childControl, theme);
                        break;
                    case "System.Windows.Forms.Label":
                        ApplyControlTheme((Label)childControl, theme);
                        break;
                    case "System.Windows.Forms.LinkLabel":
                        ApplyControlTheme((LinkLabel)childControl, theme);
                        break;
                    case "System.Windows.Forms.Button":
                        ApplyControlTheme((Button)childControl, theme);
                        break;
                    case "System.Windows.Forms.CheckBox":
                        ApplyControlTheme((CheckBox)childControl, theme);
                        break;
                    case "System.Windows.Forms.TreeView":
                        ApplyControlTheme((TreeView)childControl, theme);
                        break;
                }
            }
        }

        #endregion : Outer call methods :
    }
}
