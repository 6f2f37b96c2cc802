/* Stand-in for the user32.dll function the editor SDK's navigation bars import: SetFocus, which
 * gives the keyboard focus to the editor's window after a bar's entry is chosen (the Visual
 * Studio stand-in's views have no window). It returns the window that had the focus: none. */
void *SetFocus(void *window)
{
    return 0;
}
