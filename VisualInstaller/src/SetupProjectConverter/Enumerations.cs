/*
 * Enumerations for converting setup projects: product and system property names, folder and
 * location names, project and file kinds, registry roots and value types, and the input and output
 * project formats. Most property and folder names are spelled as Windows Installer names.
 */
namespace SetupProjectConverter
{
    public enum ProductInfo
    {
        ProductName,
		ProductCode,
		InstallAllUsers,

		ProductVersion,
		Manufacturer,
		Title,
		ARPCOMMENTS,
		ARPURLINFOABOUT,
		ARPPRODUCTICON,

		VSSolutionFolder,
		ISProjectDataFolder,

		/// <summary>
		/// _Count equals the number of members before it, here 11, so it can size an array indexed
		/// by this enum; new members must go above it.
		/// </summary>
		_Count
    }

    public enum ProductInformationProperties
    {
		ARPHELPLINK,
		ARPHELPTELEPHONE,
		DiskPrompt,
		IsAdminPackage,
		LeftUnit,
		Manufacturer,
		MediaSourceDir,
		MSIINSTANCEGUID,
		MSINEWINSTANCE,
		ParentProductCode,
		PIDTemplate,
		ProductCode,
		ProductName,
		ProductState,
		ProductVersion,
		UpgradeCode,

        _Count
    }

    internal enum SystemFolderProperties
    {
        AdminToolsFolder,
        AppDataFolder,
        CommonAppDataFolder,
        CommonFiles64Folder,
        CommonFilesFolder,
        DesktopFolder,
        FavoritesFolder,
        FontsFolder,
        LocalAppDataFolder,
        MyPicturesFolder,
        NetHoodFolder,
        PersonalFolder,
        PrintHoodFolder,
        ProgramFiles64Folder,
        ProgramFilesFolder,
        ProgramMenuFolder,
        RecentFolder,
        SendToFolder,
        StartMenuFolder,
        StartupFolder,
        System16Folder,
        System64Folder,
        SystemFolder,
        TempFolder,
        TemplateFolder,
        WindowsFolder,
        WindowsVolume,
        GAC,

        /// <summary>
        /// Here _Count is 28; any member placed after it would fall outside that range.
        /// </summary>
        _Count
    }

    internal enum ComponentLocationProperties {
		OriginalDatabase,
		ParentOriginalDatabase,
		SourceDir,
		TARGETDIR,
		INSTALLDIR,

        _Count
    }

    public enum ProjectType
    {
        /// <summary>
        /// Unknown is 0, which is the value of an unset ProjectType.
        /// </summary>
        Unknown,
        MergeModule,
        Setup,
        WebSetup,
        Cab,
    }

    public enum FileType
    {
        File,
        Assembly,
        Font,
        Library,
    }

    public enum RegRoot
    {
        HKCR,
        HKCU,
        HKLM,
        HKU,
        HKCC
    }

    public enum RegValueType
    {
        /// <summary>
        /// Values are explicit and out of declaration order (REG_MULTI_SZ is 8 but is listed before
        /// REG_DWORD at 3), so integer casts go by these numbers, not by position.
        /// </summary>
        REG_NONE = 0x0,
        REG_SZ = 0x1,
        REG_EXPAND_SZ = 0x2,
        REG_MULTI_SZ = 0x8,
        REG_DWORD = 0x3,
        REG_QWORD = 0x4,
        REG_BINARY = 0x5
    }

    public enum OtherType
    {
        ProjectOutput,
        ftPrivateComponent,
    }

    public enum InputProject
    {
        VdProject,
        IsleProject,
        AiProject
    }

	public enum OutputProject {
        Nsis,
        InnoSetup
    }
}
