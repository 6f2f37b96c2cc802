// Stand-in for MSBuild's build engine and console logger: the tasks' errors and warnings are
// written as MSBuild writes them ("file(line,col): error CODE: message"), their messages as
// they are (low-importance ones left out, as at MSBuild's normal verbosity, unless it is diagnostic).
using System;
using System.Collections;
using System.IO;
using Microsoft.Build.Framework;

namespace MSBuildStandIn
{
    public class BuildEngine : IBuildEngine
    {
        private readonly TextWriter mOutput;
        public int Errors { get; private set; }
        public int Warnings { get; private set; }
        /// <summary>Diagnostic verbosity (/v:diag): low-importance messages are written too.</summary>
        public bool Diagnostic { get; set; }

        public BuildEngine(TextWriter output)
        {
            mOutput = output;
        }

        public bool ContinueOnError => false;
        public int LineNumberOfTaskNode => 0;
        public int ColumnNumberOfTaskNode => 0;
        public string ProjectFileOfTaskNode => "";

        public void LogErrorEvent(BuildErrorEventArgs e)
        {
            Errors++;
            Write(e.File, e.LineNumber, e.ColumnNumber, e.Subcategory, "error", e.Code, e.Message);
        }

        public void LogWarningEvent(BuildWarningEventArgs e)
        {
            Warnings++;
            Write(e.File, e.LineNumber, e.ColumnNumber, e.Subcategory, "warning", e.Code, e.Message);
        }

        public void LogMessageEvent(BuildMessageEventArgs e)
        {
            if (e.Importance != MessageImportance.Low || Diagnostic)
                lock (mOutput)
                    mOutput.WriteLine(e.Message);
        }

        public void LogCustomEvent(CustomBuildEventArgs e)
        {
            LogMessageEvent(new BuildMessageEventArgs(e.Message, e.HelpKeyword, e.SenderName, MessageImportance.Normal));
        }

        public bool BuildProjectFile(string projectFileName, string[] targetNames, IDictionary globalProperties, IDictionary targetOutputs)
        {
            throw new NotImplementedException();
        }

        private void Write(string file, int line, int column, string subcategory, string kind, string code, string message)
        {
            string position = line == 0 ? "" : column == 0 ? string.Format("({0})", line) : string.Format("({0},{1})", line, column);
            string prefix = string.IsNullOrEmpty(file) ? "" : file + position + ": ";
            lock (mOutput)
                mOutput.WriteLine("{0}{1}{2} {3}: {4}", prefix, string.IsNullOrEmpty(subcategory) ? "" : subcategory + " ", kind, code, message);
        }
    }
}
