#define MyAppName "My App"
#define public MyVersion "1.0"
#include "Common.iss"
#include "compiler:ISPPBuiltins.iss"
[Setup]
AppName={#MyAppName}
AppVersion={#MyVersion}
DefaultDirName={autopf}\{#MyAppName}

[Files]
Source: "app.exe"; DestDir: "{app}"; Flags: ignoreversion

[Code]
type
  TMode = (mdOne, mdTwo);
var
  Counter: Integer;
	Tabbed: String;
  First, Second, Third: Boolean;

function Twice(Value: Integer): Integer;
begin
  Result := Value * 2;
end;

procedure CurStepChanged(CurStep: TSetupStep);
var
  Local: Integer;
begin
  Counter := Twice(Counter);
  Local := Twice(1);
  Third := First or Second;
  Tabbed := Tabbed + '{#MyAppName}';
end;
