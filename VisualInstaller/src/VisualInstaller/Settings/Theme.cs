using System.Drawing;

namespace VisualInstaller.Settings
{
    /// <summary>
    /// Each ThemeColors array is indexed by the integer value of ThemeColor, so the entry order in
    /// both subclasses must follow that enum's order.
    /// </summary>
    public class Theme
    {
        // color codes are stored for our precise theme color matches
        public const int coDarkBackColor = -14803426;
        public const int coTextColorForDark = -1710619;
        public const int coMenuHoverColor = -13421773;
        public const int coGoldYellowColor = -2500218;

        public bool IsDark;
        public Color[] ThemeColors;

        public Color GetColor(ThemeColor index)
        {
            // There is no bounds check, so a ThemeColor value at or beyond the array length throws
            // IndexOutOfRangeException.
            return ThemeColors[(int)index];
        }
    }

    /// <summary>
    /// Dark theme defines all the theme colors for dark theme
    /// </summary>
    public class DarkTheme : Theme
    {
        /// <summary>
        /// constructor
        /// </summary>
        public DarkTheme()
        {
            // Both arrays hold nine entries, so a new ThemeColor member needs a matching entry in
            // each.
            ThemeColors = new Color[9] { Color.FromArgb(coDarkBackColor), Color.FromArgb(coTextColorForDark),
                Color.FromArgb(coDarkBackColor), Color.FromArgb(coTextColorForDark), Color.FromArgb(coTextColorForDark), Color.FromArgb(coGoldYellowColor), Color.FromArgb(coDarkBackColor), Color.LightGray, Color.FromArgb(coMenuHoverColor) };
            IsDark = true;
        }
    }

    /// <summary>
    /// Light theme defines all the theme colors for Light theme
    /// </summary>
    public class LightTheme : Theme
    {
        /// <summary>
        /// constructor
        /// </summary>
        public LightTheme()
        {
            ThemeColors = new Color[9] { Color.LightGray, Color.Black,
                Color.White, Color.DarkBlue, Color.Black, Color.Navy, Color.LightGray, Color.Black, Color.LightGray };
            IsDark = false;
        }
    }
}
