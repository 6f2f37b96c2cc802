; Editor parts sample
//region Defines
#define MyAppName "My App"
#define MyAppVersion "1.0"
//endregion
[Setup]
AppName={#MyAppName}
AppVersion={#MyAppVersion}
DefaultDirName={autopf}\My App

[Files]
Source: "app.exe"; DestDir: "{app}"; Flags: ignoreversion

[Code]
var
  Counter: Integer;

// Shows a message
procedure Hello();
begin
  MsgBox('Hello', mbInformation, MB_OK);
end;

function InitializeSetup(): Boolean;
begin
  Result := True;
end;
