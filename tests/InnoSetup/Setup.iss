; My setup
#define MyAppName "My App"
[Setup]
AppName={#MyAppName}
DefaultDirName={autopf}\My App

[Files]
Source: "app.exe"; DestDir: "{app}"; Flags: ignoreversion

[Code]
var
  Counter: Integer;
  Btn: TNewButton;

// Counts the steps
procedure CurStepChanged(CurStep: TSetupStep);
begin
  Counter := Counter + 1;
  MsgBox(IntToStr(Counter), mbInformation, MB_OK);
  Btn.
  WizardForm.NextButton.
end;
