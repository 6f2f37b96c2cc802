/*
 * Two enumerations: the installer script format an add operation targets, and whether it adds a
 * single file or a whole folder.
 */
namespace calleFen.AllProjects.Extensions
{
	public enum InstallerType 
	{ 
		Nsis = 1, 
		InnoSetup 
	}

	public enum AddMode 
	{ 
		File = 1, 
		Folder 
	}
}
