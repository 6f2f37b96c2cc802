; The setup script of the project.
[Setup]
AppName=Setup
AppVersion=1.0
DefaultDirName={autopf}\Setup
OutputDir=Output
OutputBaseFilename=Setup

[Files]
