!include "Helpers.nsh"
!include "WinUser.nsh"
Var Counter
Var /GLOBAL Target
!macro Greet NAME
  DetailPrint "Hello ${NAME}"
!macroend
Section "Install" SEC01
  StrCpy $Counter 0
  Call CountUp
  IntCmp $Counter 1 done
  StrCpy $Target "$INSTDIR\$Counter"
done:
  !insertmacro Greet "you"
SectionEnd
SectionGroup "Extras"
Section "-Hidden"
SectionEnd
SectionGroupEnd
Function CountUp
  IntOp $Counter $Counter + 1
FunctionEnd
Function .onInit
  Call CountUp
