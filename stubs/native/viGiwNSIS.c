/* Stand-in for viGiwNSIS.dll, the NSIS wizard library (see giw.h). */
#define LIBRARY "viGiwNSIS.dll"
#define SCRIPT_EXT ".nsi"
#define GRAPHICS_EXT ".graphics.nsh"
#define INCLUDE_LINE "!include \"%s.graphics.nsh\"\n"
#define GRAPHICS "; the look of %s.nsi, written by the wizard\nBrandingText \"%s\"\n"
#define NEW_SCRIPT "Name \"Setup\"\nOutFile \"Setup.exe\"\nRequestExecutionLevel user\nInstallDir \"$PROGRAMFILES\\Setup\"\n" \
    "Page directory\nPage instfiles\n\nSection\n  SetOutPath \"$INSTDIR\"\nSectionEnd\n"
#include "giw.h"
