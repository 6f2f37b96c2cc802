// Stand-in for Visual Studio's editor: the host commands of two more language-service jobs
// (see EditorCommands.cs): the member list the editor asks for after "." and the debugger's
// check of a breakpoint's line. Lines and columns are 1-based on the command line.
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Package;
using Microsoft.VisualStudio.TextManager.Interop;

namespace VisualStudioStandIn
{
    public static partial class Program
    {
        [HostCommand("members", "line col  the member list after '.' (the caret after the dot): the declarations the service lists")]
        public static void Members(VisualStudioHost host, string[] args)
        {
            int line = Number(args[0]), col = Number(args[1]);
            AuthoringScope scope = host.Parse(ParseReason.MemberSelect, line, col);
            Declarations declarations = scope.GetDeclarations((IVsTextView)host.View.Com, line, col, new TokenInfo(), ParseReason.MemberSelect);
            host.Out.WriteLine("members: {0} items", declarations == null ? 0 : declarations.GetCount());
            for (int i = 0; declarations != null && i < declarations.GetCount(); i++)
                host.Out.WriteLine("  {0,-40} glyph {1,3}  {2}", declarations.GetDisplayText(i), declarations.GetGlyph(i), declarations.GetDescription(i).Split('\n')[0]);
        }

        [HostCommand("breakpoint", "line  the debugger sets a breakpoint on a line: whether the service takes the location")]
        public static void Breakpoint(VisualStudioHost host, string[] args)
        {
            int line = Number(args[0]);
            var span = new TextSpan[1];
            int result = host.Service.ValidateBreakpointLocation((IVsTextBuffer)host.Buffer, line, 0, span);
            host.Out.WriteLine("breakpoint at line {0}: {1}", line + 1,
                result == VSConstants.S_OK ? "valid code" : result == VSConstants.S_FALSE ? "blank line or comment" : "not checked (" + result + ")");
        }
    }
}
