#region Settings
Name "Demo"
OutFile "demo.exe"
Var Counter
#endregion

!macro Greet who
  DetailPrint "Hello ${who}"
!macroend

Section "Main" SecMain
  ; !macro Old was here
  StrCpy $Counter 0
loop:
  IntOp $Counter $Counter + 1
  IntCmp $Counter 3 done loop done
done:
  DetailPrint "$counter $Counters"
  Call Helper
SectionEnd

SectionGroup "Extras"
  Section "Docs"
    DetailPrint "docs"
  SectionEnd
SectionGroupEnd

Function Helper
  DetailPrint "Counter is $Counter"
FunctionEnd
