/*
 * Three callback signatures: a drop-down member to go to, none, and a new name.
 */
namespace calleFen.Refactoring
{
    public delegate void OnGoToHandler(Microsoft.VisualStudio.Package.DropDownMember member);
    public delegate void OnRefreshHandler();
    public delegate void OnRenameHandler(string renameTo);
}
