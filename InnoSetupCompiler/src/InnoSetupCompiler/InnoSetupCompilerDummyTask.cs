/*
 * MSBuild task whose Execute does no work and reports success, so any build step that runs it
 * always passes.
 */
using Microsoft.Build.Utilities;
using Microsoft.Build.Framework;

namespace InnoSetupCompiler
{
    public class InnoSetupCompilerDummyTask : Task
    {
        //=====================================================================================
        // Override Execute() function.
        public override bool Execute()
        {
            return true;
        }
    }
}
