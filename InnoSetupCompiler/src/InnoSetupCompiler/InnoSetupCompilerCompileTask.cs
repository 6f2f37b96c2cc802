/*
 * Implements an MSBuild task that compiles one or more Inno Setup .iss scripts by running iscc.exe
 * and turns its console output into MSBuild errors and warnings that carry script line and column.
 * Execute first checks the configuration and licensing, then rewrites the IsccOptions string
 * (recording /D symbols as it goes) and runs an optional pre-build tool. For each script it starts
 * iscc, collects stdout and stderr into mCleanLog, and then either reports warnings on success or
 * picks one failure pattern from the last log lines. After all scripts it runs an optional
 * post-build tool and can launch each installer whose path ended the log. The parse helpers all
 * read the shared mCleanLog of the script just compiled, so they are valid only after that
 * script's output has been collected.
 */
using System;
using AppProtector;
using Compilers;
using System.Collections.Generic;
using System.IO;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Text.RegularExpressions;

namespace InnoSetupCompiler
{
    /// <summary>
    /// Runs the Inno Setup Compiler to compile an .iss script
    /// </summary>
    public class InnoSetupCompilerCompileTask : Task, ICancelableTask
    {

        #region our attributes
        /// <summary>
        /// Folder put in front of every source entry with a backslash separator; when empty,
        /// entries are used as given.
        /// </summary>
        private string _ProjectPath;
        /// <summary>
        /// Raw semicolon-separated list of script paths; Execute splits it into mSourceFiles.
        /// </summary>
        private string _SourceFile;

        /// <summary>
        /// Full path of iscc.exe, used directly as the process file name; Execute fails at once
        /// when it is empty.
        /// </summary>
        private string _PathInnoSetup;

        /// <summary>
        /// Command lines for optional tools run before the first script and after the last one;
        /// {#NAME} symbols taken from /D options are substituted into them.
        /// </summary>
        private string _LaunchToolBeforeBuild;
        private string _LaunchToolAfterBuild;
        /// <summary>
        /// Compared case-insensitively with "YES" to decide whether built installers are launched.
        /// </summary>
        private string _RunInstaller;
        /// <summary>
        /// Extra iscc arguments; FormatIsccOptions rewrites them before use so that each value gets
        /// its own option prefix.
        /// </summary>
        private string _IsccOptions;
        /// <summary>
        /// Arguments passed to every launched installer; when empty, installers start without
        /// arguments.
        /// </summary>
        private string _RunInstallerParameters;

        #endregion

        #region Constants

        /// <summary>
        /// Section headers searched for in compiler output. Array order matters: GetSectionName
        /// returns the first entry contained in a line, and index 0 must stay "[Setup]" because
        /// Execute compares against coAllSections[0] to choose the directive-style message.
        /// </summary>
        private string[] coAllSections = new string[]{
				"[Setup]",
				"[Files]",
				"[Code]",
				"[Types]",
				"[Languages]",
				"[Messages]",
				"[CustomMessages]",
				"[Components]",
				"[Tasks]",
				"[Dirs]",
				"[Icons]",
				"[INI]",
				"[InstallDelete]",
				"[LangOptions]",
				"[Registry]",
				"[Run]",
				"[UninstallDelete]",
				"[UninstallRun]"
				};
        /// <summary>
        /// Substrings searched for in iscc output. All matches are case-sensitive; coLine (lower
        /// case) is used for error lines and coLLine (capitalised) for warning lines, so the two
        /// are not interchangeable.
        /// </summary>
        private const string coSuccessfulCompile = "Successful compile";
        private const string coCompileAborted = "Compile aborted";
        private const string coCompiling = "Compiling";
        private const string coParsing = "Parsing";
        private const string coSection = "section";
        private const string coLine = "line";
        private const string coLLine = "Line";
        private const string coError = "Error";
        /// <summary>
        /// coIn keeps its surrounding spaces because it marks both where a line number ends and
        /// where an included file path begins in an error line.
        /// </summary>
        private const string coErrorIn = "Error in";
        private const string coIn = " in ";
        private const string coCompressing = "Compressing";
        private const string coColumn = "Column";
        private const string coWarning = "Warning:";
        private const string coSpecifiedMore = "specified more";
        /// <summary>
        /// Marks a message telling the user to change something and compile again; Execute then
        /// reads the fourth-last and fifth-last log lines.
        /// </summary>
        private const string coCompileAgain = "and compile again.";
        /// <summary>
        /// Prefix of an invalid [Setup] value message; the quoted text after it names the directive
        /// that is looked up in mSetupDirectivesXmlDoc.
        /// </summary>
        private const string coValueOfSetup = "Value of [Setup] section directive";
        private const int coIntAllSections = 18;
        #endregion

        /// <summary>
        /// Output of the script currently being compiled, stdout lines first and stderr lines after
        /// them; it is replaced for each script and read by every parse helper.
        /// </summary>
        private string[] mCleanLog;
        /// <summary>
        /// Lines of the script being compiled; a 1-based line number N from the compiler maps to
        /// index N - 1.
        /// </summary>
        private string[] mSourceLines;
        private string[] mSourceFiles;
        /// <summary>
        /// Filled asynchronously by ProcessOutputHandler and ProcessErrorHandler; both lists are
        /// recreated before each iscc run so that output from one script never mixes with another.
        /// </summary>
        private List<string> mOutputLines;
        private List<string> mErrorOutputLines;
        /// <summary>
        /// Installer paths found at the end of each successful compile, launched only after all
        /// scripts and the post-build tool have run.
        /// </summary>
        private List<string> mInstallersToRun;
        /// <summary>
        /// Symbols from /D options, keyed as "{#NAME}", which is the exact form replaced in
        /// external tool command lines.
        /// </summary>
        private Dictionary<string, string> mDefinedSymbols;
        /// <summary>
        /// Loaded only after a failed compile; maps a [Setup] directive name to an array whose
        /// first item is shown as the valid values and whose second as the default.
        /// </summary>
        private Dictionary<string, string[]> mSetupDirectivesXmlDoc;

        #region properties
        // passed from MSBUILD call
        public string ProjectPath
        {
            get { return _ProjectPath; }
            set { _ProjectPath = value; }
        }

        /// <summary>
        /// Set from MSBuild; runs of consecutive semicolons count as one separator when Execute
        /// splits it.
        /// </summary>
        public string SourceFile
        {
            get { return _SourceFile; }
            set { _SourceFile = value; }
        }

        // add attributes for our own little MSBUILD task...
        public string PathInnoSetup
        {
            get { return _PathInnoSetup; }
            set { _PathInnoSetup = value; }
        }

        public string LaunchToolBeforeBuild
        {
            get { return _LaunchToolBeforeBuild; }
            set { _LaunchToolBeforeBuild = value; }
        }

        public string LaunchToolAfterBuild
        {
            get { return _LaunchToolAfterBuild; }
            set { _LaunchToolAfterBuild = value; }
        }

        public string RunInstaller
        {
            get { return _RunInstaller; }
            set { _RunInstaller = value; }
        }

        public string RunInstallerParameters
        {
            get { return _RunInstallerParameters; }
            set { _RunInstallerParameters = value; }
        }

        public string IsccOptions
        {
            get { return _IsccOptions; }
            set { _IsccOptions = value; }
        }
        #endregion

        #region Execute Methods

        /// <summary>
        /// executes the compile task
        /// </summary>
        /// <returns></returns>
        public override bool Execute()
        {
            // Returns false at the first script that fails, so later scripts, the post-build tool
            // and installer launches are skipped. Otherwise it returns true, even if an external
            // tool or installer could not start, because those failures are only logged.
            Log.LogMessage(MessageImportance.High, "================================================");
            Log.LogMessage(MessageImportance.High, " Visual & Installer - Inno Setup Compiler (1.0.5.4)");
            Log.LogMessage(MessageImportance.High, " Running 64 bit, .net4.8 - Visual Studio 2022 ");
            Log.LogMessage(MessageImportance.High, " Copyright (c) 2012 - 2024 Example Labs Ltd.  ");
            Log.LogMessage(MessageImportance.High, " Visit http://www.product-home.example/ for more information. ");
            Log.LogMessage(MessageImportance.High, "================================================");
            Log.LogMessage(MessageImportance.High, "  ");

            // Splits on runs of ';', e.g. "a.iss;;b.iss;" gives "a.iss", "b.iss" and a trailing
            // empty entry, which the compile loop skips.
            mSourceFiles = Regex.Split(SourceFile, @"[;]+");
            int sourceFilesCount = 0;
            // Counting .iss entries only decides whether the multi-file warning appears; the
            // compile loop below still runs iscc on every non-empty entry.
            for (int i = 0; i < mSourceFiles.Length; i++)
            {
                if (mSourceFiles[i].Contains(".iss"))
                    sourceFilesCount++;
            }
            if (sourceFilesCount > 1)
                Log.LogWarning("", "", "", "Visual & Installer", 1, 1, 1, 1, sourceFilesCount.ToString() + " .iss files found in InnoSetupProject. Each file will be compiled separately. If you do not wish to compile certain file set it 'Build Action' to 'None'.");

            // Checked before licensing and before any tool runs, so a missing compiler path stops
            // the task without side effects.
            if (string.IsNullOrEmpty(PathInnoSetup))
            {
                Log.LogError("", "", "", "Visual & Installer", 1, 1, 1, 1, "Path to Inno Setup compiler [iscc.exe] is not configured correctly! Please reinstall Visual & Installer or Inno Setup!");
                return false;
            }

            // The licensing check comes before any tool or compiler runs; a failed check ends the
            // task with an error.
            if (!AppProtectorInterface.IsModuleLicensed("Visual & Installer", LicenseProduct.enVisualAndInstaller, LicenseSubProduct.enVisualInstallerInnoSetup, "1.0.5.4", "LICENSE_KEY_PLACEHOLDER"))
            {
                Log.LogError("", "", "", "Visual & Installer", 1, 1, 1, 1, "Trial version has expired, please purchase license.key to continue using the Visual & Installer! Visit http://www.product-home.example/ for more information. ");
                return false;
            }
            // An empty message means no trial warning is due.
            string message = AppProtectorInterface.TrialModeMessage("Visual & Installer", LicenseProduct.enVisualAndInstaller, LicenseSubProduct.enVisualInstallerInnoSetup, "1.0.5.4", "{0} (v1.0.5.4) is running in Trial mode. This mode will end in {1} days, then you will have to purchase license.key! ", "LICENSE_KEY_PLACEHOLDER");
            if (!string.IsNullOrEmpty(message))
                Log.LogWarning("", "", "", "Visual & Installer", 1, 1, 1, 1, message);

            // Must exist before FormatIsccOptions, which records /D symbols into it, and before
            // RunExternalTool, which substitutes them.
            mDefinedSymbols = new Dictionary<string, string>();

            // Rewriting happens once, before the loop, so every script gets the same rewritten
            // options; for example "/Ia b" becomes "/Ia /Ib".
            IsccOptions = FormatIsccOptions(IsccOptions);
         
            // Run pre-build tool if set 
            if (!string.IsNullOrEmpty(LaunchToolBeforeBuild))
            {
                // Pre-build tool failures, including a malformed command line, are logged as
                // warnings and the build goes on.
                try
                {
                    RunExternalTool("LaunchToolBeforeBuild", LaunchToolBeforeBuild);
                }
                catch (Exception ex)
                {
                    Log.LogWarning("", "", "", "", 1, 1, 1, 1, "Error occurred during running 'LaunchToolBeforeBuild' - '{0}'", ex.Message);
                    Log.LogMessage(MessageImportance.High, "Error occurred during running 'LaunchToolBeforeBuild' - '{0}'", ex.Message);
                }
            }

            // Capacity is only a hint; an entry is added for each successfully compiled script
            // whose log ended in an .exe path.
            mInstallersToRun = new List<string>(mSourceFiles.Length);

            for (int i = 0; i < mSourceFiles.Length; i++)
            {
                String fileName = string.Empty;

                if (!string.IsNullOrEmpty(mSourceFiles[i]))
                {
                    // The entry is trimmed of surrounding whitespace before being joined to
                    // ProjectPath.
                    if (!string.IsNullOrEmpty(ProjectPath))
                        fileName = ProjectPath + "\\" + mSourceFiles[i].Trim();
                    else
                        fileName = mSourceFiles[i].Trim();

                    // GetTempFileName creates an empty file with a unique name; deleting it leaves
                    // the name free for File.WriteAllLines below, which creates the file again.
                    string tempFile = Path.GetTempFileName();
                    File.Delete(tempFile);

                    // The command line is logged before the fixed /D define is prepended, so the
                    // logged options do not show it.
                    Log.LogMessage(MessageImportance.High, "Compiling script: '{0}'", fileName);
                    Log.LogMessage(MessageImportance.High, "Command line: '{0} {1} \"{2}\"'", PathInnoSetup, IsccOptions, fileName);
                    Log.LogMessage(MessageImportance.High, " ");

                    DateTime compileStart = DateTime.Now;

                    // Prepends a fixed /D define, which the script's preprocessor then sees as a
                    // defined symbol.
                    if (string.IsNullOrEmpty(IsccOptions))
                        IsccOptions = "/DVISUAL_INSTALLER=VISUAL_INSTALLER ";
                    else
                        IsccOptions = "/DVISUAL_INSTALLER=VISUAL_INSTALLER " + IsccOptions;

                    // Fresh lists for this run; the event handlers append to whatever lists these
                    // fields hold at the time.
                    mOutputLines = new List<string>();
                    mErrorOutputLines = new List<string>();

                    Process p = new Process();
                    p.StartInfo.FileName = PathInnoSetup;

                    // The script path goes first and is quoted so a path with spaces stays one
                    // argument; the options follow it.
                    string options = string.Empty;
                    if (string.IsNullOrEmpty(IsccOptions))
                        options = string.Format("\"{0}\"", fileName);
                    else
                        options = string.Format("\"{0}\" {1}", fileName, IsccOptions);

                    p.StartInfo.Arguments = options;

                    // Redirected output requires UseShellExecute = false; the handlers attached
                    // here both log each line and store it for parsing.
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.RedirectStandardError = true;
                    p.OutputDataReceived += new DataReceivedEventHandler(ProcessOutputHandler);
                    p.ErrorDataReceived += new DataReceivedEventHandler(ProcessErrorHandler);
                    // A failure to start iscc, such as a wrong PathInnoSetup, ends the task with
                    // an error.
                    try
                    {
                        p.Start();
                    }
                    catch (Exception ex)
                    {
                        Log.LogError("", "", "", fileName, 1, 1, 1, 1, "Compiler error occurred in Inno Setup compiler! Is Inno Setup correctly installed?");
                        Log.LogMessage(MessageImportance.High, "Compiler error occurred in Inno Setup compiler! Is Inno Setup correctly installed? - '{0}'", ex.Message);
                        return false;
                    }

                    // Reading both streams asynchronously avoids blocking when either pipe fills.
                    // The parameterless WaitForExit also waits until redirected streams reach end
                    // of file, so both lists are complete after it returns.
                    p.BeginErrorReadLine();
                    p.BeginOutputReadLine();
                    p.WaitForExit();
                    // Stderr lines are appended after all stdout lines, so compiler error text
                    // ends up at the end of the log, where GetLastLogLine and its neighbours look.
                    for (int j = 0; j < mErrorOutputLines.Count; j++)
                    {
                        mOutputLines.Add(mErrorOutputLines[j]);
                    }
   
                    // Output goes through the temporary file and is read back as mCleanLog, which
                    // is the array every parse helper reads.
                    File.WriteAllLines(tempFile, mOutputLines.ToArray());
                    try
                    {
                        mCleanLog = File.ReadAllLines(tempFile);
                        // Script text kept so reported line numbers can be mapped to source lines.
                        mSourceLines = File.ReadAllLines(fileName);
                        if (!File.Exists(fileName) && !string.IsNullOrEmpty(ProjectPath))
                            fileName = ProjectPath + "\\" + fileName;
                    }
                    catch (Exception ex)
                    {
                        Log.LogError("", "", "", fileName, 1, 1, 1, 1, "Unknown error occurred in Inno Setup compiler!");
                        Log.LogMessage(MessageImportance.High, "Unknown error occurred in Inno Setup compiler! - '{0}'", ex.Message);
                        return false;
                    }
                    finally
                    {
                        // File.Delete does nothing when the file is absent, so both deletes are
                        // harmless even when a file was never created.
                        File.Delete(tempFile);
                        File.Delete(tempFile + ".bat");
                    }

                    // Only warns about newer compiler engines and never fails the build.
                    CheckCompilerVersionUsed();

                    // Success is decided only by a "Successful compile" line in the log, not by
                    // the iscc exit code.
                    if (WasCompileSuccesfull())
                    {
                        GenerateLastBuildState(fileName);

                        // GetAllWarnings collects from the end of the log backwards, so iterating
                        // in reverse reports warnings in their original log order.
                        List<WarningDef> warnings = GetAllWarnings();
                        if (warnings.Count > 0)
                        {
                            for (int j = warnings.Count - 1; j >= 0; j--)
                            {
                                Log.LogWarning("", "", "", fileName, warnings[j].line, warnings[j].column, warnings[j].line, warnings[j].column, warnings[j].warning);
                            }
                        }
                    }
                    else
                    {
                        // Failure handling looks at the last one to three log lines and takes the
                        // first matching pattern. The order of these checks matters because one
                        // line may contain several of the searched words.
                        mSetupDirectivesXmlDoc = HelperUtils.LoadXMLdoc();
                        if (GetLastLogLine().Contains(coParsing) && GetLastLogLine().Contains(coSection))
                        {
                            string lastLine = GetLastLogLine();
                            // Without the word "line" no location can be extracted, so only a
                            // generic error is logged.
                            if (lastLine.Contains(coLine))
                            {
                                int currErrorLine = ParseErrorLineNumber(lastLine, string.Empty);
                                string sectionName = GetSectionName(lastLine);

                                // A line past the script's end lies in an included file, which
                                // mSourceLines does not hold.
                                if (currErrorLine > 0 && currErrorLine <= mSourceLines.Length && sectionName != string.Empty)
                                {
                                    // For [Setup], the directive name is the text before "=" on
                                    // the failing source line; other sections use "Name: value"
                                    // parameters, so the text before ":" is reported instead.
                                    // currErrorLine is 1-based, hence the "- 1" into mSourceLines.
                                    if (sectionName == coAllSections[0])
                                        Log.LogError("", "", "", fileName, currErrorLine, 1, currErrorLine, 1, "Unrecognized " + sectionName + " section directive '{0}'", GetSetupDirective(mSourceLines[currErrorLine - 1]));
                                    else
                                        Log.LogError("", "", "", fileName, currErrorLine, 1, currErrorLine, 1, "An error occurred during parsing '{0}' section - Unrecognized parameter name '{1}'", sectionName, GetParameterName(mSourceLines[currErrorLine - 1]));

                                    return false;
                                }
                                else
                                {
                                    // The line lies outside the script or no known section was
                                    // found, so only an error without a location can be reported.
                                    Log.LogError("", "", "", fileName, 1, 1, 1, 1, "Error occurred during compiling the script!");
                                    return false;
                                }
                            }
                            else
                            {
                                Log.LogError("", "", "", fileName, 1, 1, 1, 1, "An error occurred during compiling the script!");
                                return false;
                            }

                        }
                        else if (GetLastLogLine().Contains(coCompiling) && GetLastLogLine().Contains(coSection))
                        {
                            // Error while compiling a section. The log gives no line here, so the
                            // error points at the first script line containing the section header;
                            // if the header is not found, the else branch reports it without a
                            // location.
                            string lastLine = GetLastLogLine();
                            string sectionName = GetSectionName(lastLine);
                            int currErrorLine = GetSectionLineNumber(sectionName, mSourceLines);

                            if (currErrorLine > 0 && sectionName != string.Empty)
                            {
                                if (sectionName == coAllSections[0])
                                    Log.LogError("", "", "", fileName, currErrorLine, 1, currErrorLine, 1, "Unrecognized " + sectionName + " section directive '{0}'", GetSetupDirective(lastLine));
                                else
                                    Log.LogError("", "", "", fileName, currErrorLine, 1, currErrorLine, 1, "An error occurred during compiling '{0}' section - Invalid parameter", sectionName);

                                return false;
                            }
                            else
                            {
                                Log.LogError("", "", "", fileName, 1, 1, 1, 1, "An error occurred during compiling the script!");
                                return false;
                            }
                        }
                        else if (GetLastLogLine().Contains(coError) && GetLastLogLine().Contains(coLine))
                        {
                            string lastLine = GetLastLogLine();

                            int currErrorLine = ParseErrorLineNumber(lastLine, coIn);

                            Log.LogError("", "", "", fileName, currErrorLine, 1, currErrorLine, 1, "Error on line {0}: {1}", currErrorLine, GetErrorDetail(lastLine));
                            return false;
                        }
                        else if (GetLastLogLine().Contains(coCompileAborted))
                        {
                            // Compile aborted: the detail sits on the line before the last.
                            // currErrorPosition stays 1 unless a column is parsed from the
                            // third-last line.
                            int currErrorPosition = 1;
                            string lastButOneLine = GetLastButOneLogLine();
                            // This message spans several lines. It needs at least five log lines:
                            // the fourth-last line becomes the error and the fifth-last becomes a
                            // warning.
                            if (lastButOneLine.Contains(coCompileAgain))
                            {
                                Log.LogError("", "", "", fileName, 1, 1, 1, 1, mCleanLog[mCleanLog.Length - 4]);
                                Log.LogWarning("", "", "", fileName, 1, 1, 1, 1, mCleanLog[mCleanLog.Length - 5].Trim());
                                return false;
                            }
                            else
                            {
                                // 0 means no number could be read before " in ", either because
                                // the line lacks "line" or because the text is not numeric.
                                int currErrorLine = ParseErrorLineNumber(lastButOneLine, coIn);
                                if (currErrorLine == 0)
                                {
                                    // An "Error in" line without a line number carries its message
                                    // after the last colon; the + 2 skips the colon and the space
                                    // after it.
                                    if (lastButOneLine.Contains(coErrorIn) && !lastButOneLine.Contains(coLine))
                                    {
                                        string errorDetail = lastButOneLine.Substring(lastButOneLine.LastIndexOf(':') + 2);
                                        Log.LogError("", "", "", fileName, 1, 1, 1, 1, errorDetail);
                                    }
                                    else
                                    {
                                        // Otherwise the location is taken from the third-last
                                        // line. The line number is read before " in " and the
                                        // column from the text after the last "Column"; when no
                                        // line number is found, the message is reported without a
                                        // location.
                                        string lastButTwoLine = GetLastButTwoLogLine();
                                        currErrorLine = ParseErrorLineNumber(lastButTwoLine, coIn);
                                        currErrorPosition = ParseErrorColumnNumber(lastButTwoLine);
                                        if (currErrorLine != 0)
                                            Log.LogError("", "", "", fileName, currErrorLine, currErrorPosition, currErrorLine, currErrorPosition, "Error on line {0}: {1}", currErrorLine, lastButOneLine);
                                        else
                                            Log.LogError("", "", "", fileName, 1, 1, 1, 1, lastButOneLine.Trim());
                                    }
                                }
                                else if (lastButOneLine.Contains(fileName))
                                {
                                    // The error belongs to the main script, recognised because its
                                    // full path appears in the line.
                                    Log.LogError("", "", "", fileName, currErrorLine, currErrorPosition, currErrorLine, currErrorPosition, "Error on line {0}: {1}", currErrorLine, GetErrorDetail(lastButOneLine));

                                    if (lastButOneLine.Contains(coValueOfSetup))
                                    {
                                        // Any failure while extracting the quoted name or building
                                        // the hint is swallowed, so the error above remains the
                                        // only report.
                                        try
                                        {
                                            // The directive name is the text between the first
                                            // pair of double quotes after the prefix, e.g. text
                                            // reading: Value of [Setup] section directive
                                            // "Compression" is invalid, yields the key
                                            // Compression.
                                            int start = lastButOneLine.IndexOf('"', lastButOneLine.IndexOf(coValueOfSetup)) + 1;
                                            int end = lastButOneLine.IndexOf('"', start);
                                                string tokenValue = lastButOneLine.Substring(start, end - start);
                                                if (mSetupDirectivesXmlDoc != null)
                                                {
                                                    string[] val = null;
                                                    // TryGetValue leaves val null for an unknown
                                                    // directive, so no hint is shown.
                                                    mSetupDirectivesXmlDoc.TryGetValue(tokenValue, out val);
                                                    if (val != null)
                                                    {
                                                        string displayMsg = string.Format("[Setup] directive \"{0}\". Valid values: \"{1}\". Default value: \"{2}\"", tokenValue, val[0], val[1]);

                                                        Log.LogWarning("", "", "", fileName, currErrorLine, 1, currErrorLine, 1, "{0}", displayMsg);
                                                    }
                                                }
                                        }
                                        catch (Exception) {}
                                    }
                                }
                                else
                                {
                                    string includedFile = ParseIncludedFile(lastButOneLine);
                                    if (string.IsNullOrEmpty(includedFile))
                                    {
                                        Log.LogError("", "", "", fileName, currErrorLine, currErrorPosition, currErrorLine, currErrorPosition, "Error on line {0}: {1}", currErrorLine, GetErrorDetail(lastButOneLine));
                                    }
                                    else
                                    {
                                        Log.LogError("", "", "", includedFile, currErrorLine, currErrorPosition, currErrorLine, currErrorPosition, "Error on line {0}: {1}", currErrorLine, GetErrorDetail(lastButOneLine));
                                    }
                                }

                                return false;
                            }
                        }
                        else if (GetLastLogLine().Contains(coCompressing))
                        {
                            // A last line mentioning compression means iscc stopped while
                            // compressing files.
                            Log.LogError("", "", "", fileName, 1, 1, 1, 1, "Compile aborted.");
                            return false;
                        }
                        else if (GetLastLogLine().Contains(coSpecifiedMore))
                        {
                            // Output containing "specified more" is reported as a problem with the
                            // options, together with a hint to quote values that contain spaces.
                            Log.LogError("", "", "", fileName, 1, 1, 1, 1, "Cannot initialize Inno Setup 5 Command-Line Compiler! Please check project properties - items containing spaces must be enclosed with quotes (e.g.: \"spaced string\")!");
                            return false;
                        }
                        else
                        {
                            Log.LogError("", "", "", fileName, 1, 1, 1, 1, "An error occurred during compiling the script!");
                            return false;
                        }
                    }

                    // The timing covers this script's iscc run, its log handling and the warning
                    // reports.
                    DateTime compileEnd = DateTime.Now;

                    Log.LogMessage(MessageImportance.High, "Script compiled successfully in {0:0.000} seconds.", (compileEnd - compileStart).TotalSeconds);
                    Log.LogMessage(MessageImportance.High, " ");

                    // Now find the installer that was built
                    string pathInstaller = null;
                    // Only the last log line is considered, and it is queued only when it contains
                    // ".exe".
                    if (GetInstallerNameFromLog(ref pathInstaller) && !string.IsNullOrEmpty(pathInstaller))
                        mInstallersToRun.Add(pathInstaller);
                }
            }  // for each SourceFile

            // Run post-build tool if set
            if (!string.IsNullOrEmpty(LaunchToolAfterBuild))
            {
                // The post-build tool runs once, after every script compiled successfully; its
                // failures become warnings.
                try
                {
                    RunExternalTool("LaunchToolAfterBuild", LaunchToolAfterBuild);
                }
                catch (Exception ex)
                {
                    Log.LogWarning("", "", "", "", 1, 1, 1, 1, "Error occurred during running 'LaunchToolAfterBuild' - '{0}'", ex.Message);
                    Log.LogMessage(MessageImportance.High, "Error occurred during running 'LaunchToolAfterBuild' - '{0}'", ex.Message);
                }
            }

            // Now run the installer if necessary !!
            if (!string.IsNullOrEmpty(RunInstaller) && RunInstaller.ToUpper() == "YES" && mInstallersToRun.Count > 0)
            {
                // Installers are started one after another without waiting for them. A failure to
                // start one is logged as a message, and the remaining installers are still
                // started.
                for (int i = 0; i < mInstallersToRun.Count; i++)
                {
                    string path = mInstallersToRun[i];
                    try
                    {
                        if (string.IsNullOrEmpty(RunInstallerParameters))
                        {
                            Log.LogMessage(MessageImportance.High, "Running installer: '{0}'...", path);
                            Process.Start(path);
                            Log.LogMessage(MessageImportance.High, " ");
                        }
                        else
                        {
                            Log.LogMessage(MessageImportance.High, "Running installer: '{0}', parameters '{1}'...", path, RunInstallerParameters);
                            Process.Start(path, RunInstallerParameters);
                            Log.LogMessage(MessageImportance.High, " ");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.LogMessage(MessageImportance.High, "Unknown Exception RunInstaller - '{0}'", ex.Message);
                    }
                }
            }
            return true;
        }
        #endregion

        #region IsccOptions Methods

        /// <summary>
        /// Parses 'IsccOptions' and set defined directive symbols value
        /// e.g. /DAPP_VERSION="1.2.3 SP1"
        /// e.g. /DAPP_VERSION="1.2.3 SP1" /DAPP_NAME="ApplicationName" /O"c:\output path"
        /// </summary>
        /// <param name="isccOptions">iscc options to format</param>
        /// <returns>formatted isccOptions</returns>
        private string FormatIsccOptions(string isccOptions)
        {
            // Empty input yields an empty string rather than null. Each option kind is rewritten
            // in turn, with the output of one step feeding the next; /D goes through
            // FormatSymbolDOption, which also records symbols, and the others share FormatOption.
            if (string.IsNullOrEmpty(isccOptions))
                return string.Empty;

            string ret = isccOptions;

            // For example "/DA=1 B=2" becomes "/DA=1 /DB=2" and records {#A} = 1 and {#B} = 2.
            if (ret.Contains("/D"))
                ret = FormatSymbolDOption(ret, "/D");

            if (ret.Contains("/$"))
                ret = FormatOption(ret, "/$");

            if (ret.Contains("/P"))
                ret = FormatOption(ret, "/P");

            if (ret.Contains("/I"))
                ret = FormatOption(ret, "/I");

            if (ret.Contains("/J"))
                ret = FormatOption(ret, "/J");

            return ret;
        }

        /// <summary>
        /// Parses 'IsccOptions' and repeats the given option before each value
        /// that is separated by a space outside of quotes.
        /// </summary>
        /// <param name="isccOptions">iscc options to format</param>
        /// <param name="parameter">parameter/option which should be corrected</param>
        /// <returns>formatted isccOptions</returns>
        private string FormatOption(string isccOptions, string parameter)
        {
            // Copies the text up to and including the first occurrence of parameter, then walks
            // the rest. An unquoted space before a value becomes " " + parameter, a space before
            // '/' is dropped, and the first '/' copies the remainder unchanged. With parameter
            // "/I", "/Ia b /Ox" becomes "/Ia /Ib /Ox".
            string ret = null;

            bool breakStringFormatting = false;

            // Only the first occurrence of parameter is processed; any later one falls in the
            // remainder that is copied verbatim.
            int outputIndex = isccOptions.IndexOf(parameter) + parameter.Length;

            ret = isccOptions.Substring(0, outputIndex);

            for (int i = outputIndex; i < isccOptions.Length; i++)
            {
                // The quote toggle runs before the space test, so spaces inside "..." are copied
                // as text, and the quote characters themselves are kept.
                if (isccOptions[i] == '\"')
                    breakStringFormatting = !breakStringFormatting;

                if (isccOptions[i] == ' ')
                {
                    // A trailing space is dropped.
                    if (i >= isccOptions.Length - 1)
                        continue;
                    if (isccOptions[i + 1] == '/')
                        continue;
                    else if (!breakStringFormatting)
                    {
                        ret = ret + " " + parameter;
                        continue;
                    }
                }
                // Reaching a '/' ends the scan. The space before it was already skipped above, so
                // exactly one space separates the copied remainder.
                if (isccOptions[i] == '/')
                {
                    ret = ret + " " + isccOptions.Substring(i);
                    break;
                }

                ret += isccOptions[i].ToString();
            }

            return ret;
        }

        /// <summary>
        /// Parses 'IsccOptions' and set defined directive symbols value
        /// e.g. /DAPP_VERSION="1.2.3 SP1"
        /// very complex rare detect if multiple symbols are set ...
        /// </summary>
        /// <param name="isccOptions">iscc options to format</param>
        /// <param name="parameter">parameter/option which should be corrected</param>
        /// <returns>formatted isccOptions</returns>
        private string FormatSymbolDOption(string isccOptions, string parameter)
        {
            // Does the same rewriting as FormatOption while also splitting each value into a name
            // and a value at '='. It adds "{#NAME}" with that value to mDefinedSymbols when an
            // unquoted space ends the value, or at the end of the string. Traced: "/DA=1 B=2"
            // gives "/DA=1 /DB=2" with {#A} = "1" and {#B} = "2".
            string ret = null;

            bool breakStringFormatting = false;
            // breakSymbolName means characters still belong to the name, and breakSymbolValue
            // means they belong to the value; the '=' switches from one to the other.
            bool breakSymbolName = true;
            bool breakSymbolValue = false;

            string symbolName = string.Empty;
            string symbolValue = string.Empty;

            int symbolIndex = isccOptions.IndexOf(parameter) + parameter.Length;

            ret = isccOptions.Substring(0, symbolIndex);

            for (int i = symbolIndex; i < isccOptions.Length; i++)
            {
                if (isccOptions[i] == '=')
                {
                    breakSymbolName = false;
                    breakSymbolValue = true;
                }
                // Quote characters are left out of the name but still reach the value below, so
                // /DV="1 2" stores {#V} as "1 2" including the quote marks.
                if (isccOptions[i] == '\"')
                {
                    breakStringFormatting = !breakStringFormatting;
                }
                else
                {
                    if (breakSymbolName)
                        symbolName += isccOptions[i].ToString();
                }

                // The space that ends a value is also appended here, which is why values are
                // trimmed when they are stored.
                if (breakSymbolValue && isccOptions[i] != '=')
                    symbolValue += isccOptions[i].ToString();

                if (isccOptions[i] == ' ')
                {
                    if (i >= isccOptions.Length - 1)
                        continue;
                    // A following '/' starts another option. The current symbol is stored, with an
                    // empty value if no '=' was seen, and the loop then reaches the '/' and copies
                    // the rest without parsing it.
                    if (isccOptions[i + 1] == '/')
                    {
                        breakSymbolName = true;
                        breakSymbolValue = false;
                        // Dictionary.Add throws ArgumentException when the same {#NAME} is stored
                        // twice, e.g. for "/DA=1 A=2"; the exception propagates out of Execute.
                        mDefinedSymbols.Add("{#" + symbolName.Trim() + "}", symbolValue.Trim());
                        symbolName = string.Empty;
                        symbolValue = string.Empty;
                        continue;
                    }
                    else if (!breakStringFormatting)
                    {
                        // An unquoted space before another value starts a new symbol under the
                        // same option prefix.
                        breakSymbolName = true;
                        breakSymbolValue = false;
                        mDefinedSymbols.Add("{#" + symbolName.Trim() + "}", symbolValue.Trim());
                        symbolName = string.Empty;
                        symbolValue = string.Empty;
                        ret = ret + " " + parameter;
                        continue;
                    }
                }
                if (isccOptions[i] == '/')
                {
                    ret = ret + " " + isccOptions.Substring(i);
                    break;
                }

                ret += isccOptions[i].ToString();
            }

            // The final symbol is stored only when it had an '=' and a non-empty value, so a bare
            // trailing name such as "/DFOO" is not recorded.
            if (breakSymbolValue && !string.IsNullOrEmpty(symbolValue.Trim()))
                mDefinedSymbols.Add("{#" + symbolName.Trim() + "}", symbolValue.Trim());

            return ret;
        }
        #endregion

        #region How To Handle Installer
 
        // If installer building is required - using last Line of BuildLog
        // We assume the Output file is the name of the installer file
        private bool GetInstallerNameFromLog(ref string installer)
        {
            // Takes the last line of mCleanLog as the installer path and returns true only when it
            // contains ".exe"; installer is set even when false is returned. Because stderr lines
            // are appended last, any error output moves the path off the last line.
            bool ret = false;

            if (mCleanLog != null)
            {
                installer = mCleanLog[mCleanLog.Length - 1];
                if (installer.Contains(".exe"))
                    ret = true;
            }

            return ret;
        }
        #endregion

        #region Parsing Error Methods

        private string GetErrorDetail(string line)
        {
            // Everything from the last "[ISPP]" marker onwards is returned, including the marker.
            if (line.Contains("[ISPP]"))
            {
                int startSubstring = line.LastIndexOf("[ISPP]");
                return line.Substring(startSubstring).Trim();
            }
            else
            {
                // Otherwise the detail is whatever follows the last colon. If that colon belongs
                // to a drive letter (followed by '\'), the previous colon is used instead, e.g.
                // "Error in x.iss: File not found: C:\a.txt" returns "C:\a.txt". A line with no
                // colon and no leading backslash is returned whole, trimmed.
                int startSubstring = line.LastIndexOf(":");
                if (line[startSubstring + 1] == '\\')
                    for (int i = startSubstring - 1; i > 0; i--)
                    {
                        if (line[i] == ':')
                        {
                            startSubstring = i + 1;
                            break;
                        }
                    }
                return line.Substring(startSubstring + 1).Trim();
            }

        }

        private string GetParameterName(string line)
        {
            // Text before the first ':' of a source line, untrimmed, e.g. "Source: app.exe;
            // DestDir: {app}" gives "Source"; empty when there is no colon.
            if (line.Contains(":"))
                return line.Substring(0, line.IndexOf(":"));
            return string.Empty;
        }

        private int GetSectionLineNumber(string section, string[] sourceFile)
        {
            // 1-based number of the first line containing the section text anywhere, not only at
            // the start of the line; 0 when no line matches.
            for (int i = 0; i < sourceFile.Length; i++)
            {
                if (sourceFile[i].Contains(section))
                    return i + 1;
            }
            return 0;
        }

        private string GetSetupDirective(string line)
        {
            // Text before the first '=', untrimmed, e.g. "OutputDir = out" gives "OutputDir ";
            // empty when there is no '='.
            if (line.Contains("="))
                return line.Substring(0, line.IndexOf("="));
            return string.Empty;
        }

        private string GetSectionName(string line)
        {
            // Returns the first coAllSections entry found anywhere in the line, or an empty
            // string, which callers treat as "no section".
            for (int i = 0; i < coAllSections.Length; i++)
            {
                if (line.Contains(coAllSections[i]))
                    return coAllSections[i];
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns whether the last compile was succeeded or not.
        /// </summary>
        private bool WasCompileSuccesfull()
        {
            // An empty log counts as failure. The backward scan stops before index 0, so a success
            // message on the very first line is not seen.
            if (mCleanLog.Length == 0)
                return false;

            for (int i = mCleanLog.Length - 1; i > 0; i--)
            {
                if (mCleanLog[i].Contains(coSuccessfulCompile))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the last line of buildlog file.
        /// </summary>
        /// <returns></returns>
        private string GetLastLogLine()
        {
            // Assumes a non-empty log; with no lines the index is -1 and an
            // IndexOutOfRangeException is thrown.
            return mCleanLog[mCleanLog.Length - 1];
        }

        /// <summary>
        /// Returns last above line of buildlog file.
        /// </summary>
        /// <returns></returns>
        private string GetLastButOneLogLine()
        {
            // Needs at least two log lines.
            return mCleanLog[mCleanLog.Length - 2];
        }

        /// <summary>
        /// Returns last 3rd line of buildlog file.
        /// </summary>
        /// <returns></returns>
        private string GetLastButTwoLogLine()
        {
            // Needs at least three log lines.
            return mCleanLog[mCleanLog.Length - 3];
        }

        /// <summary>
        /// Returns the line number of the error.
        /// </summary>
        /// <param name="errorLine"></param>
        /// <returns></returns>
        private int ParseErrorLineNumber(string errorLine, string lineEnd)
        {
            int startIndex, endIndex, lineNumber;
            if (errorLine.Contains(coLine))
            {
                startIndex = errorLine.LastIndexOf(coLine) + coLine.Length;
                endIndex = errorLine.Length;
                if (lineEnd != string.Empty)
                    endIndex = errorLine.IndexOf(lineEnd);

                try
                {
                    lineNumber = Int32.Parse(errorLine.Substring(startIndex, endIndex - startIndex));
                }
                catch (Exception)
                {
                    lineNumber = 0;
                }
            }
            else
                return 0;

            return lineNumber;
        }

        /// <summary>
        /// Returns the column number of the error.
        /// </summary>
        /// <param name="errorLine"></param>
        /// <returns></returns>
        private int ParseErrorColumnNumber(string errorLine)
        {
            int startIndex, endIndex, columnNumber;
            // Takes the text between the last "Column" and the final character, which is dropped,
            // e.g. "..., Column 10:" gives 10. Returns 0 when "Column" is missing or the text does
            // not parse.
            if (errorLine.Contains(coColumn))
            {
                startIndex = errorLine.LastIndexOf(coColumn) + coColumn.Length;
                endIndex = errorLine.Length - 1;

                try
                {
                    columnNumber = Int32.Parse(errorLine.Substring(startIndex, endIndex - startIndex));
                }
                catch (Exception)
                {
                    columnNumber = 0;
                }
            }
            else
                return 0;

            return columnNumber;
        }

        /// <summary>
        /// Returns the line number of the warning.
        /// </summary>
        /// <param name="warningLine"></param>
        /// <returns></returns>
        private int ParseWarningLineNumber(string warningLine)
        {
            int startIndex, endIndex, lineNumber;
            if (warningLine.Contains(coLLine))
            {
                startIndex = warningLine.LastIndexOf(coLLine) + coLLine.Length;
                endIndex = warningLine.LastIndexOf(',');

                try
                {
                    lineNumber = Int32.Parse(warningLine.Substring(startIndex, endIndex - startIndex));
                }
                catch (Exception)
                {
                    lineNumber = 1;
                }
            }
            else
                return 1;

            return lineNumber;
        }

        /// <summary>
        /// Returns the column number of the warning.
        /// </summary>
        /// <param name="warningLine"></param>
        /// <returns></returns>
        private int ParseWarningColumnNumber(string warningLine)
        {
            int startIndex, endIndex, columnNumber;
            // Stops at the last ':', so the same example gives 3; a colon inside the warning text
            // moves that end point, the text no longer parses, and the fallback 1 is used.
            if (warningLine.Contains(coColumn))
            {
                startIndex = warningLine.LastIndexOf(coColumn) + coColumn.Length;
                endIndex = warningLine.LastIndexOf(':');

                try
                {
                    columnNumber = Int32.Parse(warningLine.Substring(startIndex, endIndex - startIndex));
                }
                catch (Exception)
                {
                    columnNumber = 1;
                }
            }
            else
                return 1;

            return columnNumber;
        }

        private string ParseWarningText(string warningLine)
        {
            if (warningLine.Contains(coWarning))
            {
                int firstIndex = warningLine.IndexOf(':');
                int lastIndex = warningLine.LastIndexOf(':');

                if (firstIndex != lastIndex)
                    return warningLine.Substring(firstIndex + 2);
                else
                    return warningLine.Substring(lastIndex + 2);
            }
            return string.Empty;
        }

        private string ParseIncludedFile(string line)
        {
            // Returns the trimmed text from just after the first " in " up to and including
            // ".iss"; the + 4 keeps ".iss" and drops the colon. Null when either marker is
            // missing, or when ".iss:" comes first and Substring throws.
            string fileName = null;
            try
            {
                int startIndex = line.IndexOf(coIn);
                if (startIndex > -1)
                {
                    startIndex += coIn.Length;
                    int endIndex = line.IndexOf(".iss:");
                    if (endIndex > -1)
                    {
                        endIndex += 4;
                        fileName = line.Substring(startIndex, endIndex - startIndex).Trim();
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
            return fileName;
        }

        /// <summary>
        /// Adds all warnings to a list.
        /// </summary>
        /// <returns></returns>
        private List<WarningDef> GetAllWarnings()
        {
            // Scans from the last log line backwards and stops at a line containing "Parsing
            // [Setup]", so only warnings printed after that point are collected, newest first;
            // index 0 is never examined.
            List<WarningDef> warnings = new List<WarningDef>();
            for (int i = mCleanLog.Length - 1; i > 0; i--)
            {
                if (mCleanLog[i].Contains("Parsing [Setup]"))
                    break;
                if (mCleanLog[i].Contains(coWarning))
                {
                    int lineNumber = ParseWarningLineNumber(mCleanLog[i]);
                    int columnNumber = ParseWarningColumnNumber(mCleanLog[i]);
                    WarningDef newWarning = new WarningDef(ParseWarningText(mCleanLog[i]), lineNumber, columnNumber);
                    warnings.Add(newWarning);
                }
            }
            return warnings;
        }

        #endregion

        #region Process Methods
        /// <summary>
        /// Called for each stdout line. Empty lines and the final null that signals end of stream
        /// are skipped, so mCleanLog never contains blank lines.
        /// </summary>
        private void ProcessOutputHandler(Object sendingProcess, DataReceivedEventArgs outLine)
        {
            if (!String.IsNullOrEmpty(outLine.Data))
            {
                mOutputLines.Add(outLine.Data);
                Log.LogMessage(MessageImportance.High, outLine.Data);
            }
        }

        /// <summary>
        /// Mirrors ProcessOutputHandler for stderr into a separate list, so the two handlers, which
        /// may run concurrently, never write to the same list.
        /// </summary>
        private void ProcessErrorHandler(Object sendingProcess, DataReceivedEventArgs outLine)
        {
            if (!String.IsNullOrEmpty(outLine.Data))
            {
                mErrorOutputLines.Add(outLine.Data);
                Log.LogMessage(MessageImportance.High, outLine.Data);
            }
        }

        /// <summary>
        /// Cancels compilation process.
        /// </summary>
        public void Cancel()
        {
            // Kills every running process named iscc, including any not started by this task, and
            // logs the message once for each process killed. An exception from the lookup or from
            // Kill ends the loop and is logged once.
            try
            {
                Process[] runningProcess = Process.GetProcessesByName("iscc");
                foreach (Process proc in runningProcess)
                {
                    Log.LogMessage(MessageImportance.High, "Compilation canceled.");
                    proc.Kill();
                }
            }
            catch (Exception)
            {
                Log.LogMessage(MessageImportance.High, "Could not cancel compilation process!");
            }
        }

        /// <summary>
        /// Runs the external tool/command line.
        /// </summary>
        /// <param name="commandLine">e.g. "notepad.exe c:\myfile.txt"</param>
        private void RunExternalTool(string name, string commandLine)
        {
            // A command line that yields no program name returns without running anything.
            string processName = string.Empty;
            string processArgs = string.Empty;

            if (!ParseProcessNameAndArgs(commandLine, out processName, out processArgs))
                return;

            // Symbol values from /D options replace "{#NAME}" in both the program name and its
            // arguments; symbols with empty values are left in place.
            foreach (string symbol in mDefinedSymbols.Keys)
            {
                string symbolValue = mDefinedSymbols[symbol];
                if (!String.IsNullOrEmpty(symbolValue))
                {
                    processName = processName.Replace(symbol, symbolValue);
                    processArgs = processArgs.Replace(symbol, symbolValue);
                }
            }

            Log.LogMessage(MessageImportance.High, "Running external tool '{0}'...", name);
            // The quotes around the arguments appear only in the log text; Arguments below
            // receives processArgs exactly as parsed.
            Log.LogMessage(MessageImportance.High, "Command line: '{0} \"{1}\"'", processName, processArgs);
            Log.LogMessage(MessageImportance.High, "[");

            // The tool runs hidden, and only stdout is redirected and logged. Exceptions, e.g.
            // from Process.Start, propagate to the caller, which turns them into warnings.
            Process p = new Process();
            p.StartInfo.FileName = processName;
            p.StartInfo.Arguments = processArgs;
            p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = true;
            p.OutputDataReceived += new DataReceivedEventHandler(ToolProcessOutputHandler);
            p.Start();
            p.BeginOutputReadLine();
            // Blocks until the tool exits and, because stdout is read asynchronously, until that
            // stream is drained.
            p.WaitForExit();

            Log.LogMessage(MessageImportance.High, "]");
            // The exit code is only logged, so a tool that fails never fails the build.
            Log.LogMessage(MessageImportance.High, "External tool '{0}' exited with code '{1}'", name, p.ExitCode);
            Log.LogMessage(MessageImportance.High, " ");
        }

        /// <summary>
        /// Parse process name and process arguments.
        /// </summary>
        /// <param name="commandLine">command line e.g.. "notepad.exe myfile.txt" or "notepad.exe "myfile.txt""</param>
        /// <param name="processName">process name e.g.. "notepad.exe"</param>
        /// <param name="processArgs">process arguments e.g.. "myfile.txt"</param>
        private bool ParseProcessNameAndArgs(string commandLine, out string processName, out string processArgs)
        {
            // Handles three shapes. Without quotes the text is split at the first space, so
            // "tool.exe a b" gives tool.exe and "a b". With a leading quote the name runs to the
            // closing quote, so "C:\My Tools\t.exe" -x gives C:\My Tools\t.exe and -x. With a
            // quote further on it is split at the first space, so tool.exe "a b" keeps the quotes
            // in the arguments.
            string command = commandLine.Trim();

            int firstDoubleQuoteIndex = command.IndexOf('\"');
            int quoteIndex = -1;

            if (firstDoubleQuoteIndex < 0)
            {
                // differentiate by first space
                for (int i = 0; i < command.Length; i++)
                {
                    if (command[i] == ' ')
                    {
                        quoteIndex = i;
                        break;
                    }
                }

                // No space means the whole command is the program and the arguments are empty.
                if (quoteIndex < 0)
                {
                    processName = command;
                    processArgs = string.Empty;
                }
                else
                {
                    processName = command.Substring(0, quoteIndex).Trim();
                    processArgs = command.Substring(quoteIndex + 1).Trim();
                }
            }
            else if (firstDoubleQuoteIndex == 0)
            {
                // differentiate by second double quote
                for (int i = firstDoubleQuoteIndex + 1; i < command.Length; i++)
                {
                    if (command[i] == '\"')
                    {
                        quoteIndex = i;
                        break;
                    }
                }

                // quoteIndex is the closing quote, and the trimmed text after it becomes the
                // arguments.
                processName = command.Substring(firstDoubleQuoteIndex + 1, quoteIndex - (firstDoubleQuoteIndex + 1)).Trim();
                processArgs = command.Substring(quoteIndex + 1).Trim();
            }
            else
            {
                // differentiate by first space
                for (int i = 0; i < command.Length; i++)
                {
                    if (command[i] == ' ')
                    {
                        quoteIndex = i;
                        break;
                    }
                }

                processName = command.Substring(0, quoteIndex).Trim();
                processArgs = command.Substring(quoteIndex + 1).Trim();
            }

            // False only for an empty name, e.g. a blank command line or a pair of empty quotes;
            // RunExternalTool then skips the tool.
            if (string.IsNullOrEmpty(processName))
                return false;
            else
                return true;
        }

        #endregion

        /// <summary>
        /// Indents each non-empty tool output line by two spaces so it stands out between the
        /// brackets logged by RunExternalTool.
        /// </summary>
        private void ToolProcessOutputHandler(Object sendingProcess, DataReceivedEventArgs outLine)
        {
            if (!String.IsNullOrEmpty(outLine.Data))
            {
                Log.LogMessage(MessageImportance.High, "  " + outLine.Data);
            }
        }

        private void GenerateLastBuildState(string scriptFile)
        {
        }

        /// <summary>
        /// Struct containig info about warning messages.
        /// This information is obrained from log file.
        /// </summary>
        public struct WarningDef
        {
            /// <summary>
            /// Warning text as returned by ParseWarningText; line and column are 1 when they cannot
            /// be parsed.
            /// </summary>
            public string warning;
            public int line;
            public int column;

            public WarningDef(string warn, int ln, int col)
            {
                this.warning = warn;
                this.line = ln;
                this.column = col;
            }

            /// <summary>
            /// Yields only the text, without the location.
            /// </summary>
            public override string ToString()
            {
                return warning;
            }
        }

        private void CheckCompilerVersionUsed()
        {
            try
            {
                // Looks only at the first ten log lines for the engine version line; a shorter log
                // throws IndexOutOfRangeException, which the catch turns into a message.
                string searchString = "Compiler engine version:";
                string appNameString = "Inno Setup";
                string engineVersion = string.Empty;

                for (int i = 0; i < 10; i++)
                {
                    if (mCleanLog[i].Contains(searchString))
                    {
                        // The version is the trimmed text after "Inno Setup" on that line.
                        int start = mCleanLog[i].IndexOf(appNameString);
                        engineVersion = mCleanLog[i].Substring(start + appNameString.Length).Trim();
                        if (engineVersion.Length == 5)
                            engineVersion = engineVersion + ".0";
                        if (engineVersion.Length != 3)
                            break;
                        engineVersion = engineVersion + ".0.0";
                        break;
                    }
                }

                if (!string.IsNullOrEmpty(engineVersion))
                {
                    // System.Version compares part by part; a newer engine only produces the two
                    // warnings, and an unparsable version string ends up in the catch below.
                    Version compilerversion = new Version(LatestInstallerVersion.coLatestVersion);
                    if ((new Version(engineVersion) > compilerversion))
                    {
                        Log.LogWarning("", "", "", "Visual & Installer", 1, 1, 1, 1, "You are using a newer version of Inno Setup than is supported in this version of Visual & Installer. Some features may not work correctly.");
                        Log.LogWarning("", "", "", "Visual & Installer", 1, 1, 1, 1, "Please upgrade the Visual & Installer to the latest version to support the most recent Inno Setup features and fixes. Visit http://www.product-home.example/ for more information. ");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogMessage(MessageImportance.High, "CheckCompilerVersionUsed Exception - '{0}'", ex.Message);
            }
        }
    }
}
