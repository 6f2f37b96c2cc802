/* Stand-in for viGiwInnoSetup.dll, the Inno Setup wizard library (see giw.h). */
#define LIBRARY "viGiwInnoSetup.dll"
#define SCRIPT_EXT ".iss"
#define GRAPHICS_EXT ".graphics.iss"
#define INCLUDE_LINE "#include \"%s.graphics.iss\"\n"
#define GRAPHICS "; the look of %s.iss, written by the wizard\n[Setup]\nWizardStyle=modern\n"
#define NEW_SCRIPT "[Setup]\nAppName=Setup\nAppVersion=1.0\nDefaultDirName={autopf}\\Setup\nOutputBaseFilename=Setup\n"
#include "giw.h"
