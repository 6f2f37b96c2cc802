namespace veldaTra.InnoSetupProject
{
    /// <summary>The section a declaration is offered in (Nowhere: a line outside any known section).</summary>
    public enum DisplayTokenInSection
    {
        Nowhere, AllSections, Code, Setup, Types, Components, Tasks, Dirs, Files, Icons, INI,
        Languages, LangOptions, Registry, Run, UninstallRun, InstallDelete, UninstallDelete
    }

    /// <summary>Where a [Code] variable is declared: at the script's level or in a routine.</summary>
    public enum ScriptScope
    {
        GlobalScope, LocalScope
    }

    /// <summary>The kind of a TObject member, as TObjects.dat declares it.</summary>
    public enum TObjectMemberType
    {
        Constructor, Destructor, Function, Procedure, Property
    }

    // Glyphs of the navigation bars: the language service's image list holds the editor's
    // completion glyphs (0-216), then the strip IntelliSenseIcons.bmp from 217 (MemberDeclaration
    // adds 216 to an offset, so offset 1 is the strip's first icon). A global variable is 15
    // glyphs after a local one.

    public enum StandardIconIndex
    {
        ImageListItem = 1
    }

    public enum VariableIconIndex
    {
        ImageListVariable = 217, ImageListConstant = 219
    }

    public enum FunctionIconIndex
    {
        ImageListPublic = 220, ImageListEvent = 221, ImageListLibrary = 233
    }

    public enum EventIconIndex
    {
        ImageListEnum = 225
    }

    public enum SectionIconIndex
    {
        ImageListSection = 228
    }

    public enum ClassIconIndex
    {
        ImageListClass = 229
    }
}
