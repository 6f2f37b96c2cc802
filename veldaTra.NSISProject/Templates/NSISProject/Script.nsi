; The installer script of the project.
Name "Setup"
OutFile "Setup.exe"
InstallDir "$PROGRAMFILES\Setup"

Page directory
Page instfiles

Section
  SetOutPath "$INSTDIR"
SectionEnd
