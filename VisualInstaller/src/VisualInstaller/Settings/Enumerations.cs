/*
 * Enumerations naming settings pages, stored setting keys, setting groups and theme color slots.
 */
namespace VisualInstaller.Settings
{
    public enum SettingsCategory
    {
        Blank,
        General,
        TextEditorNsis,
        TextEditorInnoSetup,
        About,
    }

    public enum SettingsValues
    {
        /// <summary>
        /// Members after the first get implicit values: MatchBraces is 2 and UpdateUrl 13, so a
        /// member inserted in the middle renumbers every later one.
        /// </summary>
        HighlightWordUnderCursor = 1,
        MatchBraces,
        ShowTipOfTheDay,
        CheckForNewVersion,
        ColorizeOutput,
        AutomaticOutlining,
        ShowParameterInfo,
        ParametersInNavigationBars,
        CodePreviewInReferences,
        VariableTypeInNavBars,
        DarkTheme,
        QuickActionsSection,
        /// <summary>
        /// Address of version.xml when it is not the product's own (a text value, none by default).
        /// </summary>
        UpdateUrl
    }

    public enum SettingsPath
    {
        /// <summary>
        /// Starting at 1 means 0 matches none of these groups.
        /// </summary>
        General = 1,
        Nsis = 2,
        InnoSetup = 3
    }

    public enum ThemeColor
    {
        FormBack,
        FormText,
        TreeBack,
        TreeRootText,
        TreeItemsText,
        TreeHighlight,
        TooltipBack,
        TooltipText,
        MenuHover
    }
}
