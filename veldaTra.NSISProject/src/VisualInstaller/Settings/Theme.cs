/*
 * Defines the colour sets for the settings UI. Theme holds an IsDark flag and a colour array read
 * by position, and the dark and light subclasses fill both in their constructors.
 */
using System.Drawing;

namespace VisualInstaller.Settings
{
    public class Theme
    {
        /// <summary>
        /// These are ARGB values with a full 0xFF alpha. They exceed int.MaxValue, so unchecked
        /// casts keep the bit pattern as a negative int for Color.FromArgb.
        /// </summary>
        public const int coDarkBackColor = unchecked((int)0xFF1E1E1E);
        public const int coGoldYellowColor = unchecked((int)0xFFD9D986);
        public const int coMenuHoverColor = unchecked((int)0xFF333333);
        public const int coTextColorForDark = unchecked((int)0xFFE5E5E5);


        public bool IsDark;
        public Color[] ThemeColors;

        /// <summary>
        /// The enum value is the array position, so each subclass must list its nine colours in
        /// ThemeColor order. A value past the end throws IndexOutOfRangeException.
        /// </summary>
        public Color GetColor(ThemeColor index)
        {
            return ThemeColors[(int)index];
        }
    }

    public class DarkTheme : Theme
    {
        public DarkTheme()
        {
            ThemeColors = new Color[] {
                Color.FromArgb(coDarkBackColor), // FormBack
                Color.FromArgb(coTextColorForDark), // FormText
                Color.FromArgb(coDarkBackColor), // TreeBack
                Color.FromArgb(coTextColorForDark), // TreeText
                Color.FromArgb(coTextColorForDark), // TreeBorder
                Color.FromArgb(coGoldYellowColor), // TreeHighlight
                Color.FromArgb(coDarkBackColor), // ButtonBack
                Color.LightGray, // ButtonText
                Color.FromArgb(coMenuHoverColor) // MenuHover  
            };
            IsDark = true;
        }
    }

    public class LightTheme : Theme
    {
        public LightTheme() 
        {
            ThemeColors = new Color[] {
                Color.LightGray, // FormBack
                Color.Black, // FormText
                Color.White, // TreeBack
                Color.DarkBlue, // TreeText
                Color.Black, // TreeBorder
                Color.Navy, // TreeHighlight
                Color.LightGray, // ButtonBack
                Color.Black, // ButtonText
                Color.LightGray // MenuHover
            };
            IsDark = false;
        }
    }
}
