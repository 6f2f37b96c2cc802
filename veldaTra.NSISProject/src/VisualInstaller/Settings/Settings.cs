/*
 * Declares the numbered keys used for settings: categories of settings pages, settings paths,
 * individual option identifiers and theme colour slots.
 */
using System.Windows.Forms;

namespace VisualInstaller.Settings
{
    public enum SettingsCategory
    {
        #region Attributes
        /// <summary>
        /// Blank is zero, so a default-initialised SettingsCategory is Blank rather than a real
        /// category.
        /// </summary>
        Blank = 0,
        General = 1,
        TextEditorNsis = 2,
        TextEditorInnoSetup = 3,
        About = 4
        #endregion
    }
    public enum SettingsPath
    {
        #region Attributes
        /// <summary>
        /// No member is zero, so a default SettingsPath value matches no name.
        /// </summary>
        General = 1,
        Nsis = 2,
        InnoSetup = 3
        #endregion
    }
    public enum SettingsValues
    {
        #region Attributes
        /// <summary>
        /// Values run 1 to 12 without gaps or repeats, so each number names exactly one option.
        /// </summary>
        HighlightWordUnderCursor = 1,
        MatchBraces = 2,
        ShowTipOfTheDay = 3,
        CheckForNewVersion = 4,
        ColorizeOutput = 5,
        AutomaticOutlining = 6,            
        ShowParameterInfo = 7,            
            
        ParametersInNavigationBars = 8,
        CodePreviewInReferences = 9,
        VariableTypeInNavBars = 10,
            
        DarkTheme = 11,
        
        QuickActionsSection = 12,
        #endregion
    }
    public enum ThemeColor
    {
        #region Attributes
        /// <summary>
        /// Members run consecutively from 0 to 8, one per colour slot.
        /// </summary>
        FormBack = 0,
        FormText = 1,
        TreeBack = 2,
        TreeRootText = 3,
        TreeItemsText = 4,
        TreeHighlight = 5,
        TooltipBack = 6,
        TooltipText = 7,
        MenuHover = 8
        #endregion
    }
}
