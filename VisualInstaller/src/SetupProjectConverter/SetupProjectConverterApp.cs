/*
 * Turns a .vdproj into an NSIS or Inno Setup script plus a project file. ConvertProject drives the
 * whole run. First ReadVdProject tokenizes the file with VdReader, and ReadBlock nests the tokens
 * into XML. Then the Vd* classes fill the folder, file, registry and shortcut lists and mProduct.
 * Last, NsisScript or InnoSetupScript writes those lists as script text. They name paths through
 * Resolve, TargetDir and FilePath, which map Windows Installer folder properties to script
 * constants via FolderConstant's tables. The lists and mProduct are shared state that only
 * ConvertProject fills, so the script builders and AllUsers give meaningful results only after it
 * has read them.
 */
namespace SetupProjectConverter
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml;
    using SetupProjectConverterGUI;

    /// <summary>
    /// Converts a setup project into an NSIS or Inno Setup project: reads the .vdproj into the XML
    /// form the Vd* classes read, builds its folders, files, registry keys, shortcuts and product
    /// information, and writes the script and its project file beside the .vdproj (so that the
    /// files' relative source paths stay valid).
    /// </summary>
    public class SetupProjectConverterApp
    {
        /// <summary>
        /// Created by the constructor but opened only by ConvertProject, so a caller may replace it
        /// before the conversion starts.
        /// </summary>
        public AsynchronousDialog ProgressDialog;

        private readonly string mProjectPath;
        private readonly OutputProject mOutput;

        /// <summary>
        /// Not readonly because VdFolder's constructor takes it by ref. TargetDir and the shortcut
        /// loop look folders up in it by Id.
        /// </summary>
        private List<BaseFolder> mFolders = new List<BaseFolder>();
        private readonly List<BaseOtherType> mFiles = new List<BaseOtherType>();
        /// <summary>
        /// Not readonly because it goes by ref into VdRegKey's constructor, the only place this
        /// class adds to it.
        /// </summary>
        private List<BaseRegKey> mRegistryKeys = new List<BaseRegKey>();
        private readonly List<BaseShortcut> mShortcuts = new List<BaseShortcut>();
        /// <summary>
        /// Set by ConvertProject before anything reads it: AllUsers, Resolve and both script
        /// builders dereference it.
        /// </summary>
        private BaseProduct mProduct;

        // SystemFolderProperties and ComponentLocationProperties, in their order, as NSIS and Inno
        // Setup name those folders; null where the script language has no name for one.
        private static readonly string[] NsisSystemFolders =
        {
            "$ADMINTOOLS", "$APPDATA", null, "$COMMONFILES64", "$COMMONFILES", "$DESKTOP", "$FAVORITES",
            "$FONTS", "$LOCALAPPDATA", "$PICTURES", "$NETHOOD", "$DOCUMENTS", "$PRINTHOOD", "$PROGRAMFILES64",
            "$PROGRAMFILES", "$SMPROGRAMS", "$RECENT", "$SENDTO", "$STARTMENU", "$SMSTARTUP", null, "$SYSDIR",
            "$SYSDIR", "$TEMP", "$TEMPLATES", "$WINDIR", null, null
        };
        /// <summary>
        /// A folder's index here is its member's position in Enum.GetNames(SystemFolderProperties),
        /// which lists members by value. A member added to that enum therefore needs an entry at
        /// the same place in this table and in the NSIS table.
        /// </summary>
        private static readonly string[] InnoSystemFolders =
        {
            "{commonadmintools}", "{userappdata}", "{commonappdata}", "{autocf64}", "{autocf}", "{autodesktop}",
            "{userfavorites}", "{fonts}", "{localappdata}", null, null, "{userdocs}", null, "{autopf64}",
            "{autopf}", "{autoprograms}", null, "{usersendto}", "{autostartmenu}", "{autostartup}", null,
            "{sysnative}", "{sys}", "{%TEMP}", "{usertemplates}", "{win}", "{sd}", null
        };
        /// <summary>
        /// Indexed by position in Enum.GetNames(ComponentLocationProperties). A null entry makes
        /// FolderConstant return null, so the caller falls back to the application folder.
        /// </summary>
        private static readonly string[] NsisLocations = { null, null, "$EXEDIR", "$INSTDIR", "$INSTDIR" };
        private static readonly string[] InnoLocations = { null, null, "{src}", "{app}", "{app}" };

        /// <summary>
        /// Stores the path and output kind and creates the dialog without showing it.
        /// </summary>
        public SetupProjectConverterApp(string projectPath, InputProject input, OutputProject output)
        {
            mProjectPath = projectPath;
            mOutput = output;
            ProgressDialog = new AsynchronousDialog();
        }

        /// <summary>
        /// Every OutputProject value other than Nsis produces Inno Setup output.
        /// </summary>
        private bool IsNsis
        {
            get { return mOutput == OutputProject.Nsis; }
        }

        /// <summary>
        /// Runs the conversion, reporting each step in the progress dialog, whose button is
        /// enabled at the end. A project it cannot read throws, with the dialog open.
        /// </summary>
        public void ConvertProject()
        {
            string name = Path.GetFileName(mProjectPath);
            // ShowProgressDialog blocks until the window handle exists, so the messages posted
            // right after it are not dropped.
            ProgressDialog.ShowProgressDialog();
            ProgressDialog.SetTitle("Visual & Installer - Setup Project Converter",
                string.Format("Converting {0} into {1}...", name, IsNsis ? "NSIS" : "Inno Setup"));

            ProgressMessageAppend("Reading " + mProjectPath);
            // The absolute path requires the file's outermost block to be named "DeployProject",
            // since ReadBlock takes the root element's name from the first quoted string.
            XmlNode deployable = ReadVdProject(mProjectPath).SelectSingleNode("/DeployProject/Deployable");
            if (deployable == null)
                throw new FormatException(name + " is no Visual Studio setup project: it has no \"DeployProject\" with \"Deployable\" in it.");
            ProgressDialog.SetProgress(20);

            // A null "Product" node leaves IsError set, which stops the conversion here before any
            // list is filled.
            mProduct = new VdProduct(deployable.SelectSingleNode("Product"));
            if (mProduct.IsError)
                throw new FormatException(name + " has no \"Product\" information.");
            ProgressMessageAppend(string.Format("Product: {0} {1}", mProduct.GetValue(ProductInfo.ProductName), mProduct.GetValue(ProductInfo.ProductVersion)));

            foreach (XmlNode node in deployable.SelectNodes("Folder/*"))
                mFolders.Add(new VdFolder(node, ref mFolders, null));
            // Plain files and project outputs share one list, distinguished by their OtherType.
            // FilePath and both scripts search that list by Id.
            foreach (XmlNode node in deployable.SelectNodes("File/*"))
                mFiles.Add(new VdOtherType(node, OtherType.ftPrivateComponent));
            foreach (XmlNode node in deployable.SelectNodes("ProjectOutput/*"))
                mFiles.Add(new VdOtherType(node, OtherType.ProjectOutput));
            ProgressMessageAppend(string.Format("Folders: {0}, files: {1}", mFolders.Count, mFiles.Count));
            ProgressDialog.SetProgress(40);

            // A root element named "HKLM" is parsed straight into RegRoot. A name that RegRoot
            // lacks makes Enum.Parse throw. For "HKPU", an InstallAllUsers of "11:TRUE" selects
            // HKLM and anything else HKCU.
            foreach (XmlNode rootNode in deployable.SelectNodes("Registry/*"))
            {
                // HKPU is the machine's or the user's hive, as the product installs for all users or not
                RegRoot root = rootNode.Name == "HKPU"
                    ? (AllUsers ? RegRoot.HKLM : RegRoot.HKCU)
                    : (RegRoot)Enum.Parse(typeof(RegRoot), rootNode.Name);
                foreach (XmlNode keyNode in rootNode.SelectNodes("Keys/*"))
                    new VdRegKey(ref mRegistryKeys, root, null, keyNode);
            }
            foreach (XmlNode node in deployable.SelectNodes("Shortcut/*"))
            {
                BaseShortcut shortcut = new BaseShortcut();
                shortcut.Id = node.Name;
                shortcut.Name = Value(node, "Name");
                shortcut.Arguments = Value(node, "Arguments");
                shortcut.Description = Value(node, "Description");
                shortcut.TargetId = Value(node, "Target");
                shortcut.FolderId = Value(node, "Folder");
                shortcut.WorkingFolderId = Value(node, "WorkingFolder");
                shortcut.IconId = Value(node, "Icon");
                // An IconIndex that is missing or not a number leaves the field at 0.
                int.TryParse(Value(node, "IconIndex"), out shortcut.IconIndex);
                // This needs mFolders to be filled first. A target whose Id matches no folder is
                // treated as a file and resolved by FilePath.
                shortcut.IsFolder = mFolders.Exists(f => f.Id == shortcut.TargetId);
                mShortcuts.Add(shortcut);
            }
            ProgressMessageAppend(string.Format("Registry keys: {0}, shortcuts: {1}", mRegistryKeys.Count, mShortcuts.Count));
            ProgressDialog.SetProgress(60);

            // The XPath takes the DefaultLocation of the Folder child whose Property is TARGETDIR.
            // With Manufacturer "Maker" and ProductName "App", the fallback resolves to the
            // program files constant followed by "\Maker\App".
            string installDir = Value(deployable, "Folder/*[Property/@value='TARGETDIR']/DefaultLocation")
                ?? "[ProgramFilesFolder][Manufacturer]\\[ProductName]";
            // The script replaces the .vdproj extension, for example Setup.vdproj becomes
            // Setup.nsi. File.WriteAllText overwrites an existing script, and Encoding.UTF8 writes
            // a byte order mark.
            string script = Path.ChangeExtension(mProjectPath, IsNsis ? ".nsi" : ".iss");
            File.WriteAllText(script, IsNsis ? NsisScript(installDir) : InnoSetupScript(installDir), Encoding.UTF8);
            ProgressMessageAppend("Script: " + script);

            // the project in the form of the project template, holding the script in place of the template's
            string template = IsNsis ? "NSISProject.nsisproj" : "InnoSetupProject.innoproj";
            // The project gets the template's extension, for example Setup.nsisproj beside
            // Setup.vdproj.
            string project = Path.ChangeExtension(mProjectPath, Path.GetExtension(template));
            // The resource name is the namespace plus the template file name. If it is missing,
            // the stream is null and the StreamReader constructor throws. The template's
            // Include="Script.nsi" (or .iss) is pointed at the real script name. If the template
            // lacks that text, it is written unchanged.
            using (StreamReader reader = new StreamReader(GetType().Assembly.GetManifestResourceStream("SetupProjectConverter." + template)))
                File.WriteAllText(project, reader.ReadToEnd().Replace(
                    "Include=\"Script" + Path.GetExtension(script) + "\"", "Include=\"" + Path.GetFileName(script) + "\""), Encoding.UTF8);
            ProgressMessageAppend("Project: " + project);
            ProgressDialog.SetProgress(100);
            ProgressMessageAppend("Conversion finished.");
            // Only a finished run reaches this line, so the Close button stays disabled when a
            // step throws.
            ProgressDialog.EnableButton(true);
        }

        /// <summary>
        /// Each message becomes a new line in the dialog's text box. It is posted to the dialog's
        /// thread, so this call does not wait for the window.
        /// </summary>
        public void ProgressMessageAppend(string message)
        {
            ProgressDialog.UpdateMessage(message, true);
        }

        /// <summary>
        /// Reads a .vdproj into XML: each "name" { ... } block becomes an element and each
        /// "name" = "N:text" line a child element with the text in its "value" attribute and the
        /// type tag N in "type". "{GUID}:_KEY" names become _KEY, the id that other entries refer to.
        /// </summary>
        public static XmlDocument ReadVdProject(string path)
        {
            // The first token must be a quoted name, followed by the brace that ReadBlock expects.
            VdReader reader = new VdReader(File.ReadAllText(path), Path.GetFileName(path));
            XmlDocument document = new XmlDocument();
            document.AppendChild(ReadBlock(document, reader.Quoted(), reader));
            // Anything after the outermost closing brace is an error rather than being ignored.
            if (!reader.AtEnd)
                throw reader.Error("the end of the file");
            return document;
        }

        private static XmlElement ReadBlock(XmlDocument document, string name, VdReader reader)
        {
            // Only the part after the last colon names the element, so "{GUID}:_KEY" gives "_KEY".
            // EncodeLocalName escapes characters that XML names cannot hold, while a plain name
            // such as "Folder" passes through unchanged.
            XmlElement element = document.CreateElement(XmlConvert.EncodeLocalName(name.Substring(name.LastIndexOf(':') + 1)));
            reader.Expect("{");
            while (!reader.Is("}"))
            {
                string entry = reader.Quoted();
                // A quoted name followed by "{" opens a nested block. Otherwise the name must be
                // followed by "=" and a quoted value.
                if (reader.Is("{"))
                {
                    element.AppendChild(ReadBlock(document, entry, reader));
                    continue;
                }
                reader.Expect("=");
                string text = reader.Quoted();
                // "3:My App" gives value "My App" and type "3". Text with no digits-and-colon
                // prefix keeps all of its characters, because a failed match has Length 0, and it
                // gets no type attribute.
                Match tag = Regex.Match(text, @"^(\d+):");
                // Unlike block names, a value entry's name keeps its whole text, colons included.
                XmlElement child = document.CreateElement(XmlConvert.EncodeLocalName(entry));
                child.SetAttribute("value", text.Substring(tag.Length));
                if (tag.Success)
                    child.SetAttribute("type", tag.Groups[1].Value);
                element.AppendChild(child);
            }
            reader.Expect("}");
            return element;
        }

        /// <summary>The tokens of a .vdproj: quoted strings (with doubled backslashes), braces, "=".</summary>
        private class VdReader
        {
            private readonly string mText;
            private readonly string mFile;
            private readonly MatchCollection mTokens;
            private int mIndex;

            public VdReader(string text, string file)
            {
                mText = text;
                mFile = file;
                // Group 1 holds a quoted string's content, which may hold backslash escapes but no
                // raw newline. Every other non-blank character is a one-character token, so stray
                // text outside quotes fails the next Expect or Quoted. The tokens are found once,
                // and mIndex is the cursor over them.
                mTokens = Regex.Matches(text, @"""((?:\\.|[^""\\\n])*)""|\S");
            }

            public bool AtEnd
            {
                get { return mIndex >= mTokens.Count; }
            }

            public bool Is(string symbol)
            {
                // A quoted "{" has group 1 set and therefore never counts as a brace.
                return !AtEnd && !mTokens[mIndex].Groups[1].Success && mTokens[mIndex].Value == symbol;
            }

            public void Expect(string symbol)
            {
                if (!Is(symbol))
                    throw Error("'" + symbol + "'");
                mIndex++;
            }

            public string Quoted()
            {
                if (AtEnd || !mTokens[mIndex].Groups[1].Success)
                    throw Error("a quoted string");
                // Each backslash pair keeps its second character, so the quoted content C:\\Dir
                // becomes C:\Dir.
                return Regex.Replace(mTokens[mIndex++].Groups[1].Value, @"\\(.)", "$1");
            }

            /// <summary>What was expected and what stands there instead, with its line.</summary>
            public FormatException Error(string expected)
            {
                // The line is the count of newlines before the current token, or before the end of
                // the text, plus one.
                int at = AtEnd ? mText.Length : mTokens[mIndex].Index;
                int line = mText.Take(at).Count(c => c == '\n') + 1;
                return new FormatException(string.Format("{0}({1}): {2} expected, found {3}", mFile, line, expected,
                    AtEnd ? "the end of the file" : mTokens[mIndex].Value));
            }
        }

        private bool AllUsers
        {
            // A missing InstallAllUsers is false, so HKPU keys go to HKCU and both scripts install
            // for the current user.
            get { return VdProduct.AtrToBool(mProduct.GetValue(ProductInfo.InstallAllUsers)); }
        }

        /// <summary>The "value" attribute of the child element the XPath names, or null.</summary>
        private static string Value(XmlNode node, string xpath)
        {
            // "Name" becomes "Name/@value". When several nodes match, the first one wins.
            XmlNode value = node.SelectSingleNode(xpath + "/@value");
            return value == null ? null : value.Value;
        }

        /// <summary>Literal text as the script language quotes it.</summary>
        private string Escape(string text)
        {
            // A null text becomes empty, so missing product values or descriptions print as
            // nothing. For NSIS, "$" must be doubled before quotes become $\", or the inserted "$"
            // would be doubled too. For example, Say "hi" $5 becomes Say $\"hi$\" $$5.
            if (text == null)
                return string.Empty;
            return IsNsis ? text.Replace("$", "$$").Replace("\"", "$\\\"") : text.Replace("{", "{{").Replace("\"", "\"\"");
        }

        /// <summary>A folder or location property as the script names it, or null.</summary>
        private string FolderConstant(string property)
        {
            // The normalised name is looked up by its position in each enum. The _Count bound
            // keeps the sentinel member from indexing the tables.
            property = PropertyReference.CheckFolderProperty(property);
            int folder = Array.IndexOf(Enum.GetNames(typeof(SystemFolderProperties)), property);
            if (folder >= 0 && folder < (int)SystemFolderProperties._Count)
                return (IsNsis ? NsisSystemFolders : InnoSystemFolders)[folder];
            int location = Array.IndexOf(Enum.GetNames(typeof(ComponentLocationProperties)), property);
            if (location >= 0 && location < (int)ComponentLocationProperties._Count)
                return (IsNsis ? NsisLocations : InnoLocations)[location];
            return null;
        }

        /// <summary>
        /// Text with its [Property] references resolved: folders become the script's folder
        /// constants (with the backslash their Windows Installer values end in), product
        /// properties their values; other references stay as they are.
        /// </summary>
        private string Resolve(string text)
        {
            // Escaping runs before the replacement, so the inserted constants keep their "$" or
            // braces, and product values are escaped on their own. The folder lookup ignores case,
            // but Enum.IsDefined does not, so "[productname]" stays literal.
            return Regex.Replace(Escape(text), @"\[([^\[\]]+)\]", delegate(Match m)
            {
                string folder = FolderConstant(m.Groups[1].Value);
                if (folder != null)
                    return folder + "\\";
                string value = Enum.IsDefined(typeof(ProductInfo), m.Groups[1].Value)
                    ? mProduct.GetValue((ProductInfo)Enum.Parse(typeof(ProductInfo), m.Groups[1].Value)) : null;
                return value != null ? Escape(value) : m.Value;
            });
        }

        /// <summary>
        /// The target folder of a folder id: its path with the first part (TARGETDIR, a system
        /// folder) as the script's constant. A folder the script has no name for, or an unknown
        /// id, goes into the application folder.
        /// </summary>
        private string TargetDir(string folderId)
        {
            // "TARGETDIR\bin" splits into root "TARGETDIR" and rest "\bin", and the root becomes
            // its constant. A root with no constant, such as "Custom\Data", becomes
            // "$INSTDIR\Custom\Data" for NSIS. Unlike Resolve, no trailing backslash is added.
            string appDir = IsNsis ? "$INSTDIR" : "{app}";
            BaseFolder folder = mFolders.Find(f => f.Id == folderId);
            if (folder == null || string.IsNullOrEmpty(folder.Path))
                return appDir;
            int cut = folder.Path.IndexOf('\\');
            string root = cut < 0 ? folder.Path : folder.Path.Substring(0, cut);
            string constant = FolderConstant(root) ?? appDir + "\\" + Escape(root);
            return constant + Escape(folder.Path.Substring(root.Length));
        }

        private static string InstalledName(BaseOtherType file)
        {
            // The text after the last backslash. A name without one is kept whole, and null
            // becomes empty.
            string name = file.GetName() ?? string.Empty;
            return name.Substring(name.LastIndexOf('\\') + 1);
        }

        /// <summary>Whether a file is installed under another name than its source file's.</summary>
        private static bool IsRenamed(BaseOtherType file)
        {
            string source = file.SourceName ?? string.Empty;
            // The comparison ignores case, so "App.EXE" installed as "app.exe" is not renamed. A
            // null source name counts as renamed whenever the installed name is not empty.
            return !string.Equals(source.Substring(source.LastIndexOf('\\') + 1), InstalledName(file), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The installed path of a file by its id; null when no file has it.</summary>
        private string FilePath(string id)
        {
            BaseOtherType file = mFiles.Find(f => f.Id == id);
            // This searches all files, excluded ones too, so a shortcut or icon can point to a
            // file that the script does not install.
            return file == null ? null : TargetDir(file.FolderId) + "\\" + Escape(InstalledName(file));
        }

        /// <summary>The installed path of a shortcut's target: a folder or a file.</summary>
        private string TargetPath(BaseShortcut shortcut)
        {
            // Null when a file target's Id matches no file.
            return shortcut.IsFolder ? TargetDir(shortcut.TargetId) : FilePath(shortcut.TargetId);
        }

        private IEnumerable<BaseOtherType> InstalledFiles
        {
            // Files with Exclude set are left out of both scripts' file lists.
            get { return mFiles.Where(f => !f.Exclude); }
        }

        private string NsisScript(string installDir)
        {
            StringBuilder s = new StringBuilder();
            s.AppendLine("; Converted from " + Path.GetFileName(mProjectPath) + " by Visual & Installer");
            s.AppendLine("Unicode true");
            s.AppendFormat("!define PRODUCT_NAME \"{0}\"", Escape(mProduct.GetValue(ProductInfo.ProductName))).AppendLine();
            s.AppendFormat("!define PRODUCT_VERSION \"{0}\"", Escape(mProduct.GetValue(ProductInfo.ProductVersion))).AppendLine();
            s.AppendLine("Name \"${PRODUCT_NAME} ${PRODUCT_VERSION}\"");
            s.AppendFormat("OutFile \"{0}.exe\"", Escape(Path.GetFileNameWithoutExtension(mProjectPath))).AppendLine();
            s.AppendFormat("InstallDir \"{0}\"", Resolve(installDir)).AppendLine();
            s.AppendLine("RequestExecutionLevel admin");
            s.AppendLine("Page directory");
            s.AppendLine("Page instfiles");
            s.AppendLine();
            s.AppendLine("Section \"${PRODUCT_NAME}\"");
            // Chooses whether shortcuts and shell folders go to all users' or the current user's
            // profile, matching the HKPU choice.
            s.AppendLine("  SetShellVarContext " + (AllUsers ? "all" : "current"));
            // Grouping by target folder emits one SetOutPath per folder. GroupBy keeps the order
            // in which folders first appear.
            foreach (IGrouping<string, BaseOtherType> folder in InstalledFiles.GroupBy(f => TargetDir(f.FolderId)))
            {
                s.AppendFormat("  SetOutPath \"{0}\"", folder.Key).AppendLine();
                foreach (BaseOtherType file in folder)
                {
                    if (IsRenamed(file))
                        s.AppendFormat("  File \"/oname={0}\" \"{1}\"", Escape(InstalledName(file)), Escape(file.SourceName)).AppendLine();
                    else
                        s.AppendFormat("  File \"{0}\"", Escape(file.SourceName)).AppendLine();
                }
            }
            foreach (BaseShortcut shortcut in mShortcuts)
            {
                // the working folder of a shortcut is the output path at its creation
                if (!string.IsNullOrEmpty(shortcut.WorkingFolderId))
                    s.AppendFormat("  SetOutPath \"{0}\"", TargetDir(shortcut.WorkingFolderId)).AppendLine();
                // A null icon prints as empty, and its index is then left empty too.
                string icon = FilePath(shortcut.IconId);
                s.AppendFormat("  CreateDirectory \"{0}\"", TargetDir(shortcut.FolderId)).AppendLine();
                // The arguments are the link, target, parameters, icon file, icon index, show
                // mode, an empty hotkey and the description.
                s.AppendFormat("  CreateShortCut \"{0}\\{1}.lnk\" \"{2}\" \"{3}\" \"{4}\" \"{5}\" SW_SHOWNORMAL \"\" \"{6}\"",
                    TargetDir(shortcut.FolderId), Escape(shortcut.Name), TargetPath(shortcut), Resolve(shortcut.Arguments),
                    icon, icon == null ? "" : shortcut.IconIndex.ToString(), Escape(shortcut.Description)).AppendLine();
            }
            // NSIS creates a registry key only with a value in it
            foreach (BaseRegKey key in mRegistryKeys.Where(k => k.Values != null))
            {
                foreach (RegValue value in key.Values)
                {
                    // REG_SZ and any type not listed below use WriteRegStr with resolved data.
                    // DWORD data is written raw, with empty becoming "0". Binary data keeps only
                    // hex digits, so "01,ff" becomes "01ff". REG_NONE writes no data.
                    string command = "WriteRegStr", data = Resolve(value.Value);
                    switch (value.Type)
                    {
                        case RegValueType.REG_EXPAND_SZ: command = "WriteRegExpandStr"; break;
                        case RegValueType.REG_DWORD: command = "WriteRegDWORD"; data = string.IsNullOrEmpty(value.Value) ? "0" : value.Value; break;
                        case RegValueType.REG_BINARY: command = "WriteRegBin"; data = Regex.Replace(value.Value ?? "", "[^0-9A-Fa-f]", ""); break;
                        case RegValueType.REG_NONE: command = "WriteRegNone"; data = ""; break;
                    }
                    // key.Root prints as its enum name, for example HKLM.
                    s.AppendFormat("  {0} {1} \"{2}\" \"{3}\" \"{4}\"", command, key.Root, Resolve(key.Path), Resolve(value.Name), data).AppendLine();
                }
            }
            s.AppendLine("SectionEnd");
            return s.ToString();
        }

        private string InnoSetupScript(string installDir)
        {
            StringBuilder s = new StringBuilder();
            s.AppendLine("; Converted from " + Path.GetFileName(mProjectPath) + " by Visual & Installer");
            s.AppendLine("[Setup]");
            // Escape doubles the product code's opening brace, since Inno Setup reads "{" as the
            // start of a constant. The other directives are written as they are.
            AppendDirective(s, "AppId", Escape(mProduct.GetValue(ProductInfo.ProductCode)));
            AppendDirective(s, "AppName", mProduct.GetValue(ProductInfo.ProductName));
            AppendDirective(s, "AppVersion", mProduct.GetValue(ProductInfo.ProductVersion));
            AppendDirective(s, "AppPublisher", mProduct.GetValue(ProductInfo.Manufacturer));
            AppendDirective(s, "AppPublisherURL", mProduct.GetValue(ProductInfo.ARPURLINFOABOUT));
            AppendDirective(s, "AppComments", mProduct.GetValue(ProductInfo.ARPCOMMENTS));
            AppendDirective(s, "DefaultDirName", Resolve(installDir));
            AppendDirective(s, "OutputBaseFilename", Path.GetFileNameWithoutExtension(mProjectPath));
            // Follows the same InstallAllUsers setting as the NSIS SetShellVarContext line.
            AppendDirective(s, "PrivilegesRequired", AllUsers ? "admin" : "lowest");

            s.AppendLine().AppendLine("[Files]");
            foreach (BaseOtherType file in InstalledFiles)
            {
                // One line per file, so files in the same folder each repeat DestDir.
                s.AppendFormat("Source: \"{0}\"; DestDir: \"{1}\"", file.SourceName, TargetDir(file.FolderId));
                if (IsRenamed(file))
                    s.AppendFormat("; DestName: \"{0}\"", InstalledName(file));
                s.AppendLine();
            }

            s.AppendLine().AppendLine("[Icons]");
            foreach (BaseShortcut shortcut in mShortcuts)
            {
                // The entry name is the shortcut folder plus the shortcut's name.
                s.AppendFormat("Name: \"{0}\\{1}\"; Filename: \"{2}\"", TargetDir(shortcut.FolderId), Escape(shortcut.Name), TargetPath(shortcut));
                AppendParameter(s, "Parameters", Resolve(shortcut.Arguments));
                if (!string.IsNullOrEmpty(shortcut.WorkingFolderId))
                    AppendParameter(s, "WorkingDir", TargetDir(shortcut.WorkingFolderId));
                AppendParameter(s, "Comment", Escape(shortcut.Description));
                string icon = FilePath(shortcut.IconId);
                if (icon != null)
                    s.AppendFormat("; IconFilename: \"{0}\"; IconIndex: {1}", icon, shortcut.IconIndex);
                s.AppendLine();
            }

            s.AppendLine().AppendLine("[Registry]");
            // A key without values still gets a Subkey-only entry, so empty keys are created here,
            // unlike in the NSIS script.
            foreach (BaseRegKey key in mRegistryKeys)
            {
                if (key.Values == null)
                    s.AppendFormat("Root: {0}; Subkey: \"{1}\"", key.Root, Resolve(key.Path)).AppendLine();
                else foreach (RegValue value in key.Values)
                {
                    // REG_SZ gives "string", REG_EXPAND_SZ "expandsz", REG_DWORD "dword", ...
                    string type = value.Type.ToString().Substring(4).Replace("_", "").ToLowerInvariant();
                    // Pairs of hex digits get a space except at the end, so "01ff0a" becomes "01
                    // ff 0a" and an odd "01f" becomes "01 f".
                    string data = value.Type == RegValueType.REG_BINARY
                        ? Regex.Replace(Regex.Replace(value.Value ?? "", "[^0-9A-Fa-f]", ""), "(..)(?!$)", "$1 ")
                        : Resolve(value.Value);
                    s.AppendFormat("Root: {0}; Subkey: \"{1}\"; ValueType: {2}; ValueName: \"{3}\"; ValueData: \"{4}\"",
                        key.Root, Resolve(key.Path), type == "sz" ? "string" : type, Resolve(value.Name), data).AppendLine();
                }
            }
            return s.ToString();
        }

        /// <summary>
        /// A null or empty value leaves the directive out, so missing product information writes no
        /// line.
        /// </summary>
        private static void AppendDirective(StringBuilder s, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
                s.AppendLine(name + "=" + value);
        }

        /// <summary>
        /// A null or empty value leaves the parameter out of the entry line.
        /// </summary>
        private static void AppendParameter(StringBuilder s, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
                s.AppendFormat("; {0}: \"{1}\"", name, value);
        }
    }
}
