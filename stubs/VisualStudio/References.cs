// Stand-in for a caller of a language service's public reference calls (FindAllReferences,
// RenameReference, GoToReference), which nothing in Visual Studio's part of the product shows
// for Inno Setup: host commands that call them on the active editor's service, as a caller
// would, and print what they answered. It holds no logic of the project.
using System;
using System.Collections;
using System.Reflection;
using Microsoft.VisualStudio.TextManager.Interop;

namespace VisualStudioStandIn
{
    public partial class VisualStudioHost
    {
        /// <summary>The references (RefactoringResult each) that FindReferences found last.</summary>
        public IList References;

        /// <summary>The service's FindAllReferences(term, ref results, ref options): the options it filled.</summary>
        public object FindReferences(string term)
        {
            MethodInfo find = Service.GetType().GetMethod("FindAllReferences");
            ParameterInfo[] parameters = find.GetParameters();
            object[] args = { term, Activator.CreateInstance(parameters[1].ParameterType.GetElementType()), Activator.CreateInstance(parameters[2].ParameterType.GetElementType()) };
            find.Invoke(Service, args);
            References = (IList)args[1];
            return args[2];
        }

        /// <summary>A reference's member (a DropDownMember).</summary>
        public object ReferenceMember(int index)
        {
            object reference = References[index];
            return reference.GetType().GetField("Member").GetValue(reference);
        }

        /// <summary>The service's RenameReference on each reference, from the last to the first (a rename shifts what follows it).</summary>
        public void RenameReferences(string term)
        {
            for (int i = References.Count - 1; i >= 0; i--)
                Service.GetType().GetMethod("RenameReference").Invoke(Service, new[] { term, ReferenceMember(i) });
        }
    }

    public static partial class Program
    {
        private static object Field(object o, string name)
        {
            return o.GetType().GetField(name).GetValue(o);
        }

        [HostCommand("references", "[term]  the service's FindAllReferences of the member at the caret (or of a term): the search and each reference with its preview")]
        public static void FindReferences(VisualStudioHost host, string[] args)
        {
            object options = host.FindReferences(string.Join(" ", args));
            host.Out.WriteLine("references of {0} ({1}, scope {2}) in {3}: {4}", Field(options, "Search"), Field(options, "Detail"), Field(options, "Scope"), Field(options, "File"), host.References.Count);
            for (int i = 0; i < host.References.Count; i++)
            {
                TextSpan span = ((Microsoft.VisualStudio.Package.DropDownMember)host.ReferenceMember(i)).Span;
                host.Out.WriteLine("{0,3} {1}:{2}-{3}  {4}", i + 1, span.iStartLine + 1, span.iStartIndex + 1, span.iEndIndex + 1, ((string)Field(host.References[i], "Line")).Trim());
                foreach (string preview in (IEnumerable)Field(host.References[i], "Preview") ?? new string[0])
                    host.Out.WriteLine("      | " + preview);
            }
        }

        [HostCommand("rename", "name  the service's RenameReference on each reference 'references' found; print the document")]
        public static void RenameReferences(VisualStudioHost host, string[] args)
        {
            host.RenameReferences(args[0]);
            Text(host, args);
        }

        [HostCommand("gotoref", "n  the service's GoToReference to the nth reference 'references' found (from 1); print the caret")]
        public static void GoToReference(VisualStudioHost host, string[] args)
        {
            host.Service.GetType().GetMethod("GoToReference").Invoke(host.Service, new[] { host.ReferenceMember(int.Parse(args[0]) - 1) });
            host.PrintCaret();
        }
    }
}
