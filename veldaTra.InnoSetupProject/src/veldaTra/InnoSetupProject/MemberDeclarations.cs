namespace veldaTra.InnoSetupProject {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Globalization;
  using System.IO;
  using System.Reflection;
  using System.Runtime.InteropServices;
  using System.Xml;

  using Microsoft.VisualStudio;
  using Microsoft.VisualStudio.Shell;
  using Microsoft.VisualStudio.Shell.Interop;
  using Microsoft.VisualStudio.TextManager.Interop;
  using Microsoft.VisualStudio.Package;

  using veldaTra.Helpers;
  using veldaTra.InnoSetupLanguage;
  using veldaTra.InnoSetupLanguage.Lexer;

  /// <summary>
  /// This class contains all completions and declarations for the Inno Setup language service.
  /// </summary>
  public class MemberDeclarations : Declarations {

    /// <summary>
    /// Text displayed in brief completion tooltip window.
    /// </summary>
    public const string coAcceptString = "Accept with: <TAB> or <ENTER>";

    #region Variables

    private InnoSetupLanguageService mLanguageService;
    private ArrayList mDeclarations;
    private Dictionary<String, TObject> mTObjects;
    private TextSpan mSnippetSpan;

    /// <summary>
    /// List used for adding static variables. Currently used for adding static variables from Wizardfrom and UninstallProgressForm.
    /// </summary>
    public ArrayList mStaticVariables;

    #endregion

    #region Constructors

    /// <summary>
    /// Default constructor.
    /// </summary>
    /// <param name="languageService">
    /// The Inno Setup language service so a relation can be established between the Declarations and the language service.
    /// </param>
    public MemberDeclarations(InnoSetupLanguageService languageService) {
      mLanguageService = languageService;
      mDeclarations = new ArrayList();
      mStaticVariables = new ArrayList();
    }

    /// <summary>
    /// Constructor which accepts a specified capacity so performance is better when adding many members at once.
    /// </summary>
    /// <param name="languageService">
    /// The Inno Setup language service so a relation can be established between the Declarations and the language service.
    /// </param>
    /// <param name="capacity">
    /// The initial capacity
    /// </param>
    public MemberDeclarations(InnoSetupLanguageService languageService, int capacity) {
      mLanguageService = languageService;
      mDeclarations = new ArrayList(capacity);
      mStaticVariables = new ArrayList();
    }
    #endregion

    #region Public methods

    /// <summary>
    /// Adds a new MemberDeclaration to the list.
    /// </summary>
    /// <param name="declaration">
    /// Dervived declaration class. 
    /// </param>
    public void AddDeclaration(MemberDeclaration declaration)
    {
      this.mDeclarations.Add(declaration);
    }

    /// <summary>
    /// Method that returns number of items declared.
    /// </summary>
    /// <returns>
    /// Total count of declared methods.
    /// </returns>
    public override int GetCount() {
      return mDeclarations.Count;
    }

    /// <summary>
    /// Method that returns detailed description of x-th indexed item in list of declarations.
    /// This description can contain a header with metadata and a body with more details.
    /// </summary>
    /// <param name="index">
    /// Index of a member in a declaration list.
    /// </param>
    /// <returns>
    /// Description of a member in a declarations list at the specified index.
    /// </returns>
    public override string GetDescription(int index) {
      string retval = "";
      // Every index accessor bounds-checks the index. Out-of-range values give "" here, null for
      // the name and display text, and -1 for the glyph. GetMember does not check the index.
      if ((index >= 0) && (index < mDeclarations.Count)) {
        retval = (mDeclarations[index] as MemberDeclaration).Description;
      }
      return retval;
    }

    /// <summary>
    /// Method that returns displayable text for x-th indexed item in list of declarations.
    /// </summary>
    /// <param name="index">
    /// Index of a member in a declaration list.
    /// </param>
    /// <returns>
    /// Text of a declaration list member at specififed index.
    /// </returns>
    public override string GetDisplayText(int index) {
      string retval = null;
      if ((index >= 0) && (index < mDeclarations.Count)) {
        retval = (mDeclarations[index] as MemberDeclaration).Name;
      }
      return retval;
    }

    /// <summary>
    /// Method that returns glyph (imageIndex as int) for x-th indexed item in list of declarations.
    /// </summary>
    /// <param name="index">
    /// Index of a member in a declaration list.
    /// </param>
    /// <returns>
    /// Glyph index of specified item form declaration list.
    /// </returns>
    public override int GetGlyph(int index) {
      int retval = -1;
      if ((index >= 0) && (index < mDeclarations.Count)) {
        retval = (mDeclarations[index] as MemberDeclaration).TypeImageIndex;
      }
      return retval;
    }

    /// <summary>
    /// Method that returns name of x-th indexed item in list of declarations.
    /// </summary>
    /// <param name="index">
    /// Index of a member in a declaration list.
    /// </param>
    /// <returns>
    /// Name of a item in declaration list at specified index.
    /// </returns>
    public override string GetName(int index) {
      string retval = null;
      if ((index >= 0) && (index < mDeclarations.Count)) {
        retval = (mDeclarations[index] as MemberDeclaration).Name;
      }
      return retval;
    }

    /// <summary>
    /// Method that returns a named member at a specified index.
    /// </summary>
    /// <param name="index">
    /// Index of a member in a declaration list.
    /// </param>
    /// <returns>
    /// Object of type MemberDeclaration at a specified index.
    /// </returns>
    public MemberDeclaration GetMember(int index) {
      return (mDeclarations[index] as MemberDeclaration);
    }

    /// <summary>
    /// Loads Intellisense constants from a file included as embedded resource.
    /// </summary>
    public void LoadDefaultDeclarations() {
      Assembly assembly = typeof(InnoSetupLanguageService).Assembly;
      Stream reader = assembly.GetManifestResourceStream("veldaTra.InnoSetupProject.Resources.IntelliSense.dat");

      if (reader == null) {
        Trace.WriteLine("[InnoSetupProject] Error: Loading declarations failed");
        return;
      }

      Trace.WriteLine("[InnoSetupProject] Declarations loaded");

      using TextReader textReader = new StreamReader(reader);
      string line = string.Empty;

      while ((line = textReader.ReadLine()) != null) {
        if(line.Length == 0)
          continue;

        // Reads line[1] without a length check, so a one-character line beginning with '/' throws
        // IndexOutOfRangeException, and nothing in this loop catches it.
        if(line[0] == '/' && line[1] == '/')  // skip comment lines
          continue;

        // Lines without an '@' after column 0 are ignored. The text before the '@' must name a
        // LanguageToken member exactly, because Enum.Parse is outside the try blocks and an
        // unknown name throws out of the whole loader. Tokens other than CONSTANT, KEYWORD and
        // PASCAL are parsed and then dropped.
        if(line.IndexOf('@') > 0) {

          int idx = line.IndexOf('@');
          string tokenType = line.Substring(0, idx);
          LanguageToken token = (LanguageToken)Enum.Parse(typeof(LanguageToken), tokenType);

          switch (token) {

            // CONSTANT lines have the form "CONSTANT@glyph;name=description[#symbol]". For
            // example, "CONSTANT@3;{app}=Application folder" gives glyph 3, display text "{app}"
            // and description "Application folder". The ';' must come before the '='. If it does
            // not, Substring gets a negative length, and the catch logs the line and skips it.
            case LanguageToken.CONSTANT:
            {
              int idx1 = line.IndexOf('=');
              int idx2 = line.IndexOf(';');
              
              if ((idx1 > 0) && (idx > 0)) {
                try {
                  int glyphIndex = Int32.Parse(line.Substring(idx + 1, idx2 - idx - 1));
                  string displayText = line.Substring(idx2 + 1, idx1 - idx2 - 1).Trim();
                  string description = line.Substring(idx1 + 1, line.Length - idx1 - 1).Trim();

                  string longDescription = String.Format("{0} - {1}\n\n{2} ({3})\n{4}",
                    displayText, description,
                    displayText, token.ToString(),
                    coAcceptString);
                  string shortDescription = String.Format("{0} - {1}\n\n{2} ({3})",
                    displayText, description,
                    displayText, token.ToString());

                  // Unpack URI information
                  int d = description.IndexOf('#');
                  string symbol;
                  if (d > -1) {
                    symbol = description.Substring(d + 1, description.Length - d - 1).Trim();
                    description = description.Substring(0, d);
                    longDescription = String.Format("{0} - {1}\n» {2}\n\n{3} ({4})\n{5}",
                      displayText, description, symbol,
                      displayText, token.ToString(),
                      coAcceptString);
                    shortDescription = String.Format("{0} - {1}\n» {2}\n\n{3} ({4})",
                      displayText, description, symbol,
                      displayText, token.ToString());
                  }
                  AddDeclaration(new MemberDeclaration(displayText, glyphIndex, longDescription, shortDescription, token, DisplayTokenInSection.AllSections));
                }
                catch(Exception e) {
                  Trace.WriteLine(String.Format(CultureInfo.CurrentCulture, "[InnoSetupProject] Could not parse IntelliseSense CONSTANT line: {0}!", line));
                }
              }
              break;
            }

            // KEYWORD lines have the form "KEYWORD@glyph;name[#help]". The last '#' starts the
            // help text, which goes after the accept hint. Keywords are offered only in the Setup
            // section.
            case LanguageToken.KEYWORD:
            {
              int idx2 = line.IndexOf(';');

              if ((idx2 > 0) && (idx > 0)) {
                try {
                  int glyphIndex = Int32.Parse(line.Substring(idx + 1, idx2 - idx - 1));
                  string description = string.Empty;
                  int idx3 = line.LastIndexOf('#');
                  if (idx3 > -1) {
                    string displayText = line.Substring(idx2 + 1, idx3 - idx2 - 1).Trim();
                    description = String.Format("{0} ({1})\n{2}\n\n{3}", displayText, token.ToString(), coAcceptString, line.Substring(idx3 + 1).Trim());
                    string parsedDisplayText = String.Format("{0} ({1})", displayText, token.ToString());
                    AddDeclaration(new MemberDeclaration(displayText, glyphIndex, description, parsedDisplayText, token, DisplayTokenInSection.Setup));
                  }
                  else {
                    string displayText = line.Substring(idx2 + 1, line.Length - idx2 - 1).Trim();
                    description = String.Format("{0} ({1})\n{2}", displayText, token.ToString(), coAcceptString);
                    string parsedDisplayText = String.Format("{0} ({1})", displayText, token.ToString());
                    AddDeclaration(new MemberDeclaration(displayText, glyphIndex, description, parsedDisplayText, token, DisplayTokenInSection.Setup));
                  } 
                }
                catch(Exception e) {
                  Trace.WriteLine(String.Format(CultureInfo.CurrentCulture, "[InnoSetupProject] Could not parse IntelliseSense line: {0}!", line));
                }
              }
              break;
            }

            // PASCAL lines have the form "PASCAL@glyph;name". Everything after the ';' is the
            // name, and it is offered only in the Code section. UpdatePascalDeclarations may later
            // replace these entries with documented ones.
            case LanguageToken.PASCAL:
            {
              int idx2 = line.IndexOf(';');
              if ((idx2 > 0) && (idx > 0)) {
                try {
                  int glyphIndex = Int32.Parse(line.Substring(idx + 1, idx2 - idx - 1));
                  string displayText = line.Substring(idx2 + 1, line.Length - idx2 - 1).Trim();
                  string description = String.Format("{0} ({1})\n{2}", displayText, token.ToString(), coAcceptString);
                  string parsedDisplayText = String.Format("{0} ({1})", displayText, token.ToString());
                  AddDeclaration(new MemberDeclaration(displayText, glyphIndex, description, parsedDisplayText, token, DisplayTokenInSection.Code));
                }
                catch(Exception e) {
                  Trace.WriteLine(String.Format(CultureInfo.CurrentCulture, "[InnoSetupProject] Could not parse IntelliseSense line: {0}!", line));
                }
              }
              break;
            }
          }
        }
      }
    }

    /// <summary>
    /// Loads sections declarations from a file.
    /// </summary>
    public void LoadSectionsDeclarations() {
      Assembly assembly = typeof(InnoSetupLanguageService).Assembly;
      Stream reader = assembly.GetManifestResourceStream("veldaTra.InnoSetupProject.Resources.Sections.dat");

      if (reader == null) {
        Trace.WriteLine("[InnoSetupProject] Error: Loading Sections declarations failed");
        return;
      }
      Trace.WriteLine("[InnoSetupProject] Sections Declarations loaded");
      using TextReader textReader = new StreamReader(reader);
      string line = string.Empty;
      // Parameters and flags that appear before any section header are tagged as Files.
      DisplayTokenInSection tokenInSection = DisplayTokenInSection.Files;

      while ((line = textReader.ReadLine()) != null) {
        if (line.Length == 0)
          continue;

        if (line[0] == '/' && line[1] == '/')  // skip comment lines
          continue;

        int idx3 = line.IndexOf('[');
        // Parse section names
        if (idx3 > -1) {
          // The second Substring argument is a length, not an end index. It only matches the
          // header text when the '[' is at column 0. For example, "[Run]" gives idx3 = 0 and a
          // length of 5. A header with an unknown name leaves tokenInSection unchanged.
          string section = line.Substring(idx3, line.IndexOf(']', idx3) + 1);
          if (section == "[Code]") {
            tokenInSection = DisplayTokenInSection.Code;
          }
          if (section == "[Setup]") {
            tokenInSection = DisplayTokenInSection.Setup;
          }
          if (section == "[Types]") {
            tokenInSection = DisplayTokenInSection.Types;
          }
          if (section == "[Components]") {
            tokenInSection = DisplayTokenInSection.Components;
          }
          if (section == "[Tasks]") {
            tokenInSection = DisplayTokenInSection.Tasks;
          }
          if (section == "[Dirs]") {
            tokenInSection = DisplayTokenInSection.Dirs;
          }
          if (section == "[Files]") {
            tokenInSection = DisplayTokenInSection.Files;
          }
          if (section == "[Icons]") {
            tokenInSection = DisplayTokenInSection.Icons;
          }
          if (section == "[INI]") {
            tokenInSection = DisplayTokenInSection.INI;
          }
          if (section == "[Languages]") {
            tokenInSection = DisplayTokenInSection.Languages;
          }
          if (section == "[LangOptions]") {
            tokenInSection = DisplayTokenInSection.LangOptions;
          }
          if (section == "[Registry]") {
            tokenInSection = DisplayTokenInSection.Registry;
          }
          if (section == "[Run]") {
            tokenInSection = DisplayTokenInSection.Run;
          }
          if (section == "[UninstallRun]") {
            tokenInSection = DisplayTokenInSection.UninstallRun;
          }
          if (section == "[InstallDelete]") {
            tokenInSection = DisplayTokenInSection.InstallDelete;
          }
          if (section == "[UninstallDelete]") {
            tokenInSection = DisplayTokenInSection.UninstallDelete;
          }
        }
        else {
          int idx4 = line.IndexOf(':');
          // Parse section flags
          if (idx4 > 0) {
            string[] flags = line.Substring(idx4 + 1).Split(new char[] { ',' });
            foreach (string flag in flags) {
              LanguageToken token = LanguageToken.FLAG;
              string longDescription = String.Format("{0} ({1})\n{2}", flag, token.ToString(), coAcceptString);
              string shortDescription = String.Format("{0} ({1})", flag, token.ToString());
              AddDeclaration(new MemberDeclaration(flag, 14, longDescription, shortDescription, token, tokenInSection));
            }
          }
          try {
            LanguageToken token = LanguageToken.PARAMETER;
            string parameter = line.Trim();
            if (idx4 > 0) {
              parameter = line.Substring(0, idx4);
            }
            string longDescription = String.Format("{0} ({1})\n{2}", parameter, token.ToString(), coAcceptString);
            string shortDescription = String.Format("{0} ({1})", parameter, token.ToString());
            AddDeclaration(new MemberDeclaration(parameter, 7, longDescription, shortDescription, token, tokenInSection));
          }
          catch (Exception e) {
            Trace.WriteLine(String.Format(CultureInfo.CurrentCulture, "[InnoSetupProject] Could not parse Sections line: {0}!", line));
          }
        }
      }
    }
    #endregion

    #region Documentation handling

    /// <summary>
    /// Loads ISXFUNC official documentation from a file.
    /// </summary>
    static public Dictionary<String, String[]> LoadXMLdoc() {
      try {
        Assembly assembly = typeof(InnoSetupLanguageService).Assembly;
        Stream reader = assembly.GetManifestResourceStream("veldaTra.InnoSetupProject.Resources.isxfunc.xml");

        if (reader == null)
          return null;

        XmlDocument doc = new XmlDocument();
        // With no resolver, external entities and DTDs referenced by the resource are not fetched
        // while it loads.
        doc.XmlResolver = null;
        doc.Load(reader);
        XmlNodeList xlFunctionsList = doc.GetElementsByTagName("function");
        if (xlFunctionsList == null || xlFunctionsList.Count == 0) {
          return null;
        }
        Dictionary<String, String[]> dict = new Dictionary<String, String[]>(xlFunctionsList.Count);

        foreach (XmlNode function in xlFunctionsList) {
          String[] funcInfo = new String[2];
          XmlElement func = (XmlElement)function;
          // Throws when a function has no <name> element, and dict.Add throws when two functions
          // share a name. Either one reaches the outer catch, and the whole load returns null
          // rather than a partial dictionary.
          String funcName = func.GetElementsByTagName("name")[0].InnerText.Trim();
          if (func.GetElementsByTagName("prototype")[0] != null)
            funcInfo[0] = func.GetElementsByTagName("prototype")[0].InnerText.Trim();
          if (func.GetElementsByTagName("description")[0] != null)
            funcInfo[1] = func.GetElementsByTagName("description")[0].InnerText.Trim();

          dict.Add(funcName, funcInfo);
        }
        return dict;
      }
      catch (Exception e) {
        return null;
      }
    }

    /// <summary>
    /// Method to update pascal declarations using documentation loaded from isxfunc.xml file in resource.
    /// </summary>
    public void UpdatePascalDeclarations (Dictionary<String, String[]> functionsList) {

      if (functionsList == null)
        return;

      for (int i = 0; i < mDeclarations.Count; i++ ) {

        if ((mDeclarations[i] as MemberDeclaration).Token == LanguageToken.PASCAL
          && functionsList.ContainsKey((mDeclarations[i] as MemberDeclaration).Name)) {

          // Retrieve function description and prototype
          string[] function = null;
          functionsList.TryGetValue((mDeclarations[i] as MemberDeclaration).Name, out function);
          // Either half of the documentation may be null when its element was missing from the
          // XML. String concatenation turns a null into empty text, so the entry is still built.
          string funcDesc = function[0]
            + "\n» " + function[1]
            + "\n\n" + (mDeclarations[i] as MemberDeclaration).Description;
          string funcShortDesc = function[0]
            + "\n» " + function[1]
            + "\n\n" + (mDeclarations[i] as MemberDeclaration).ShortDescription;

          // Entries are replaced rather than changed in place, because the description is fixed
          // once a MemberDeclaration is constructed. The glyph passed in is the stored
          // TypeImageIndex minus 216.
          MemberDeclaration decl = new MemberDeclaration(
            (mDeclarations[i] as MemberDeclaration).Name,
            (mDeclarations[i] as MemberDeclaration).TypeImageIndex - 216,
            funcDesc,
            funcShortDesc,
            (mDeclarations[i] as MemberDeclaration).Token,
            (mDeclarations[i] as MemberDeclaration).TokenInSection);
          mDeclarations[i] = decl;
        }
      }
    }
    #endregion

    #region TObjects

    /// <summary>
    /// Comparer method to compare two keyValuePairs.
    /// </summary>
    private static int CompareKeyValuePairByString(KeyValuePair<String, TObject> a, KeyValuePair<String, TObject> b) {
      return (a.Key).CompareTo(b.Key);
    }

    /// <summary>
    /// Method to load TObjects from TObjects.dat resource file.
    /// </summary>
    public void LoadTObjects() {

      Assembly assembly = typeof(InnoSetupLanguageService).Assembly;
      Stream reader = assembly.GetManifestResourceStream("veldaTra.InnoSetupProject.Resources.TObjects.dat");

      if (reader == null) {
        Trace.WriteLine("[InnoSetupProject] Error: Loading TObjects failed");
        return;
      }
      Trace.WriteLine("[InnoSetupProject] TObjects loaded");
      using TextReader textReader = new StreamReader(reader);
      string line = string.Empty;
      bool classFound = false;
      String className = null;
      String classLine = null;
      TObject currentClass = null;

      // Temporal list to save class declarations, used for sorting purposes
      List<KeyValuePair<String, TObject>> TObjectsFromFile = new List<KeyValuePair<string, TObject>>();

      while ((line = textReader.ReadLine()) != null) {

        if (line.Length == 0)
          continue;

        if (line[0] == '/' && line[1] == '/')  // skip comment lines
          continue;

        //
        // A line containing "class" indicates the start of a new TObject; parse it
        //
        if (StringUtils.Contains_IC(line, "class")) { // need to parse each class now

          // set we've found current line as class instance
          classFound = true;

          String parentName = null;
          int idx = -1;

          // class name?
          className = line.Substring(0, line.IndexOf('=')).Trim();

          // Parse eventual inheritance
          idx = line.IndexOf('(');
          if (idx > 0)
            parentName = line.Substring(idx + 1, line.IndexOf(')') - (idx + 1)).Trim();

          // Create new TObject
          currentClass = new TObject(className, parentName);

          // Start of the class description
          classLine = line;
        }
        else {  // are we inside a class?
          if (classFound) {

            // Every line inside a class, members included, is appended to the class text. That
            // text becomes the class tooltip when "end;" is reached.
            classLine = classLine + "\n" + line;

            try { // member parse?

              int idx2 = -1;

              // Class property
              idx2 = line.IndexOf("property");
              // Member keywords are matched only after column 0 (idx2 > 0), so the member lines in
              // the file must be indented. The +9, +12, +10 and +9 offsets skip the keyword plus
              // one space. For example, "  property Caption: String" gives "Caption".
              if (idx2 > 0) {
                // Does it have an array identifier at the end of it's declaration?
                if (line.IndexOf('[') > 0) {
                  // Member name without array name appended
                  currentClass.AddMember(line.Substring(idx2 + 9, line.IndexOf('[') - idx2 - 9), line, TObjectMemberType.Property);
                }
                else {
                  currentClass.AddMember(line.Substring(idx2 + 9, line.IndexOf(':') - idx2 - 9), line, TObjectMemberType.Property);
                }
              }
              else {
                // Class constructor
                idx2 = line.IndexOf("constructor");
                if (idx2 > 0) {
                  // When a member has no parameter list, the name ends at the ';' instead of at
                  // the '('.
                  char endChar = line.IndexOf('(') > 0 ? '(' : ';';
                  currentClass.AddMember(line.Substring(idx2 + 12, line.IndexOf(endChar) - idx2 - 12), line, TObjectMemberType.Constructor);
                }
                else {
                  // Class procedure
                  idx2 = line.IndexOf("procedure");
                  if (idx2 > 0) {
                    char endChar = line.IndexOf('(') > 0 ? '(' : ';';
                    currentClass.AddMember(line.Substring(idx2 + 10, line.IndexOf(endChar) - idx2 - 10), line, TObjectMemberType.Procedure);
                  }
                  else {
                    // Class function
                    idx2 = line.IndexOf("function");
                    if (idx2 > 0) {
                      char endChar = line.IndexOf('(') > 0 ? '(' : ';';
                      currentClass.AddMember(line.Substring(idx2 + 9, line.IndexOf(endChar) - idx2 - 9), line, TObjectMemberType.Function);
                    }
                  }
                }
              }
            }
            catch (Exception e) {
              Trace.WriteLine(String.Format(CultureInfo.CurrentCulture, "[InnoSetupProject] Could not parse TObject member on line: {0}!", line));
            }
          }
        }
        //
        // is this the end of a class definition?
        //
        if (StringUtils.Contains_IC(line, "end;")) {

          // flag that we've stopped reading a class instance
          classFound = false;

          currentClass.SetDescription(classLine);

          TObjectsFromFile.Add(new KeyValuePair<String, TObject>(className, currentClass));
        }
      }

      // Sort list prior to processing it
      TObjectsFromFile.Sort(CompareKeyValuePairByString);

      // Initialize dictionary
      mTObjects = new Dictionary<String, TObject>();

      // Process TObjects element by element from file
      currentClass = null;

      for (int i = 0; i < TObjectsFromFile.Count; i++) {

        try {

          KeyValuePair<String, TObject> objFromFile = TObjectsFromFile[i];
          currentClass = objFromFile.Value;

          string sDesc = String.Format("{0}\n\n{1} ({2})\n{3}",
            currentClass.GetDescription(),
            objFromFile.Key, LanguageToken.TOBJECT.ToString(), coAcceptString);
          string sShortDesc = String.Format("{0}\n\n{1} ({2})",
            currentClass.GetDescription(),
            objFromFile.Key, LanguageToken.TOBJECT.ToString());

          AddDeclaration(new MemberDeclaration(objFromFile.Key, 11, sDesc, sShortDesc, LanguageToken.TOBJECT, DisplayTokenInSection.Code));

          mTObjects.Add(objFromFile.Key, currentClass);
        }
        catch (Exception e) {
          Trace.WriteLine(String.Format(CultureInfo.CurrentCulture, "[InnoSetupProject] Could not add keyValuePair: {0}!", i));
        }
      } // End process TObjects

      //
      // Pass 2 - Process inheritance relations establishing
      //
      try {
        ProcessInheritanceMembers();
      }
      catch (Exception e) {
        Trace.WriteLine("[InnoSetupProject] ProcessInheritanceMembers() failed!");
      }

      // This must run after the inheritance pass so that inherited properties are included. It
      // throws NullReferenceException if TWizardForm or TUninstallProgressForm is missing, and the
      // try block catches that.
      try {
        CreateStaticVariablesFromProperties();
      }
      catch (Exception e) {
        Trace.WriteLine("[InnoSetupProject] CreateStaticVariablesFromProperties() failed!");
      }
    }

    /// <summary>
    /// Method to find TObject of specified name.
    /// </summary>
    public TObject GetTObjectByName(String name) {
      if (mTObjects != null && mTObjects.Count > 0) {
        TObject tobj = null;
        mTObjects.TryGetValue(name, out tobj);
        return tobj;
      }
      return null;
    }

    /// <summary>
    /// Creates static variables from the TObject typed properties of WizardForm and UninstallProgressForm.
    /// </summary>
    public void CreateStaticVariablesFromProperties() {

      // Holds eventual members found
      InnoSetupDropDownMember member = null;

      // Every static variable shares one span on the Code section line, columns 0 to 5.
      // CodeSectionLine is read once here, at load time.
      TextSpan textSpan = new TextSpan();
      textSpan.iStartIndex = 0;
      textSpan.iStartLine = textSpan.iEndLine = mLanguageService.CodeSectionLine;
      textSpan.iEndIndex = 5;

      // Add all properties of TWizardForm object as available members
      TObject tWizardForm = GetTObjectByName("TWizardForm");

      foreach (KeyValuePair<String, KeyValuePair<String, TObjectMemberType>> kvp in tWizardForm.Members) {

        KeyValuePair<String, TObjectMemberType> memberDecl = kvp.Value;

        if (memberDecl.Value == TObjectMemberType.Property) {

          // A property becomes a static variable only if its declared type is itself a known
          // TObject. The variable's Data holds that type name.
          String name = GetVariableTypeFromLine(memberDecl.Key);
          TObject returnedTObject = GetTObjectByName(name);

          if (returnedTObject != null) {

            member = new InnoSetupDropDownMember(LanguageToken.VAR, LanguageToken.VAR, "WizardForm." + kvp.Key, textSpan, 218);
            member.Data = name;
            mStaticVariables.Add(member);
          }
        }
      }

      // Add all properties of TUninstallProgressForm object as available members
      TObject tUninstallProgressForm = GetTObjectByName("TUninstallProgressForm");

      foreach (KeyValuePair<string, KeyValuePair<string, TObjectMemberType>> kvp in tUninstallProgressForm.Members) {

        KeyValuePair<string, TObjectMemberType> memberDecl = kvp.Value;

        if (memberDecl.Value == TObjectMemberType.Property) {

          String name = GetVariableTypeFromLine(memberDecl.Key);
          TObject returnedTObject = GetTObjectByName(name);

          if (returnedTObject != null) {

            member = new InnoSetupDropDownMember(LanguageToken.VAR, LanguageToken.VAR, "UninstallProgressForm." + kvp.Key, textSpan, 218);
            member.Data = name;
            mStaticVariables.Add(member);
          }
        }
      }
    }

    /// <summary>
    /// Comparer method to compare two keyValuePairs.
    /// </summary>
    private static int CompareKeyValueTypePairByString(KeyValuePair<String, KeyValuePair<string, TObjectMemberType>> a, KeyValuePair<String, KeyValuePair<string, TObjectMemberType>> b) {
      return (a.Key).CompareTo(b.Key);
    }

    /// <summary>
    /// Method to add to the children the non-overriden members from the parent TObjects.
    /// </summary>
    private void ProcessInheritanceMembers() {

      TObject parentObject = null;
      List<KeyValuePair<string, KeyValuePair<string, TObjectMemberType>>> sortedList = null;

      // Step through built-in TObjects, and create inheritance chain
      foreach (KeyValuePair<String, TObject> tObj in mTObjects) {

        if (!String.IsNullOrEmpty(tObj.Value.ParentObject)) {

          // Get instance of TObject designated as parent - it should already be added
          mTObjects.TryGetValue(tObj.Value.ParentObject, out parentObject);

          tObj.Value.ProcessParentMembers(ref mTObjects, ref parentObject, ref tObj.Value.Members);

          // Sorting members by alphabetical order (required!)
          // Create a list of members we'll use to sort the members of that TObject
          sortedList = new List<KeyValuePair<string, KeyValuePair<string, TObjectMemberType>>>(tObj.Value.Members.Count);

          foreach (KeyValuePair<string, KeyValuePair<string, TObjectMemberType>> pair in tObj.Value.Members) {
            sortedList.Add(pair);
          }

          // Sort the members of the TObject
          sortedList.Sort(CompareKeyValueTypePairByString);

          // Clear and overwrite the dictionary
          tObj.Value.Members.Clear();

          // Overwrite from sorted list
          for (int i = 0; i < sortedList.Count; i++) {
            KeyValuePair<string, KeyValuePair<string, TObjectMemberType>> member = sortedList[i];
            tObj.Value.Members.Add(member.Key, member.Value);
          }
        }
      }
    }

    /// <summary>
    /// Extracts the variable type from a property declaration line.
    /// </summary>
    string GetVariableTypeFromLine(String line) {
      // Takes the text after the first ':' up to the first ';'. For example, "property Buttons:
      // TNewButton; read" gives "TNewButton". A line without ':' returns the whole trimmed line.
      string procVariableType = line.Substring(line.IndexOf(':') + 1).Trim();
      int iSemi = procVariableType.IndexOf(';');
      if (iSemi > 0) {
        return procVariableType.Substring(0, iSemi).Trim();
      }
      else {
        return procVariableType;
      }
    }
    #endregion

    #region Compare methods

    /// <summary>
    /// Method to sort the list of possible completions.
    /// </summary>
    public void SortMembersByName() {
      // ArrayList.Sort uses each element's IComparable implementation. If MemberDeclaration does
      // not implement it, Sort throws InvalidOperationException.
      mDeclarations.Sort();
    }
    #endregion

    #region Snippets

    /// <summary>
    /// Method that digs through already known snippets loaded in the expansion manager
    /// and enumerates them in a sorted list of possible completions for the specified language.
    /// </summary>
    /// <param name="languageGuid">The Guid for the expansion source</param>
    public void LoadSnippets(Guid languageGuid) {

      IVsTextManager textManager = Package.GetGlobalService(typeof(SVsTextManager)) as IVsTextManager;
      if (textManager != null) {
        IVsTextManager2 textManager2 = textManager as IVsTextManager2;
        if (textManager2 != null) {
          IVsExpansionManager expManager = null;
          textManager2.GetExpansionManager(out expManager);
          if (expManager != null) {
            IVsExpansionEnumeration snippets = null;
            // Snippets are enumerated into a temporary list so they can be sorted among themselves
            // and then added after all other declarations. Only snippets that have a shortcut are
            // listed, because the shortcut is what gets inserted.
            expManager.EnumerateExpansions(languageGuid, 0, null, 0, 0, 1, out snippets);
            if (snippets != null) {
              uint count = 0;
              uint fetched = 0;
              VsExpansion expansion = new VsExpansion();
              IntPtr[] expansionArray = new IntPtr[1];
              // One unmanaged VsExpansion buffer is reused for every Next call. It is freed only
              // after the loop, so an exception inside the loop leaks it.
              expansionArray[0] = Marshal.AllocCoTaskMem(Marshal.SizeOf(expansion));
              snippets.GetCount(out count);
              MemberDeclarations tempList = new MemberDeclarations(mLanguageService, (int)count);
              for (uint i = 0; i < count; i++) {
                snippets.Next(1, expansionArray, out fetched);
                if (fetched > 0) {
                  // Its four BSTR fields are read one by one: Mono's PtrToStructure has no BSTR conversion.
                  IntPtr[] fields = new IntPtr[4];
                  Marshal.Copy(expansionArray[0], fields, 0, fields.Length);
                  string[] texts = Array.ConvertAll(fields, f => f == IntPtr.Zero ? null : Marshal.PtrToStringBSTR(f));
                  expansion.path = texts[0]; expansion.title = texts[1]; expansion.shortcut = texts[2]; expansion.description = texts[3];
                  if (!String.IsNullOrEmpty(expansion.shortcut)) {
                    string descLong = String.Format("{0} ({3})\n\n{1}\nShortcut: {2}\n{4}",
                      expansion.title,
                      expansion.description,
                      expansion.shortcut,
                      LanguageToken.SNIPPET.ToString(),
                      coAcceptString);
                    string descDefault = "";
                    tempList.AddDeclaration(
                      new MemberDeclaration(expansion.shortcut, 10, descLong, descDefault, LanguageToken.SNIPPET, DisplayTokenInSection.AllSections));
                  }
                }
              }

              // Sort and copy the temporal list to the declarations
              tempList.SortMembersByName();
              for (int i = 0; i < tempList.GetCount(); i++) {
                AddDeclaration(tempList.GetMember(i));
              }
              Marshal.FreeCoTaskMem(expansionArray[0]);
            }
          }
        }
      }
    }
    #endregion


    #region Overriden EventHandlers

    /// <summary>
    /// Event handler which is called when the completion list commits!
    /// </summary>
    /// <param name="textView">The given text view where the command got invoked</param>
    /// <param name="textSoFar">The current text</param>
    /// <param name="commitCharacter">The pressed tab/softkey character</param>
    /// <param name="index">Selected index from the member list</param>
    /// <param name="initialExtent">TextSpan for the current view</param>
    /// <returns>The expanded text</returns>
    public override string OnCommit(IVsTextView textView, string textSoFar, char commitCharacter, int index, ref TextSpan initialExtent) {

      // Copy fix
      mSnippetSpan = new TextSpan();
      mSnippetSpan.iStartLine = initialExtent.iStartLine;
      mSnippetSpan.iEndLine = initialExtent.iEndLine;
      mSnippetSpan.iStartIndex = initialExtent.iStartIndex;
      mSnippetSpan.iEndIndex = initialExtent.iEndIndex;
      //whoknows why the initialextent starting position is set to the end of the textSoFar
      //when GetCurrentTextRange is called, we want the text immediately preceding the textSoFar
      mSnippetSpan.iStartIndex -= textSoFar.Length;
      //stupidity test, can span go negative?
      if (mSnippetSpan.iStartIndex < 0) {
        mSnippetSpan.iStartIndex = 0;
      }

      return base.OnCommit(textView, textSoFar, commitCharacter, index, ref initialExtent);
    }

    /// <summary>
    /// Event handler which is called when an item gets committed - there it is checked if
    /// the completions list was filled with snippets and if yes the snippet gets inserted.
    /// </summary>
    /// <param name="textView">The given text view where the command got invoked</param>
    /// <param name="committedText">The text which was used for committing</param>
    /// <param name="commitCharacter">The pressed tab/softkey character</param>
    /// <param name="index">Selected index from the member list</param>
    /// <returns>The character which will be atup inserted into the buffer.
    /// '\0' indicates that no char will be inserted.</returns>
    public override char OnAutoComplete(IVsTextView textView, string committedText, char commitCharacter, int index) {

      // An index of -1 means nothing was selected. Snippets return '\0', so the commit character
      // is not inserted.
      if (String.IsNullOrEmpty(committedText) || index == -1)
        return '\0';

      // Check if completion is a code snippet - if so insert it
      MemberDeclaration declaration = mDeclarations[index] as MemberDeclaration;
      if (declaration != null && declaration.Token == LanguageToken.SNIPPET) {
        Source source = mLanguageService.GetSource(textView);
        if (source != null) {
          ExpansionProvider exp = source.GetExpansionProvider();
          if (exp != null) {
            string path, title;

            // If the committed shortcut is wider than the saved span, the end is widened to match.
            // FindExpansionByShortcut needs the span to cover the whole shortcut text.
            int width = mSnippetSpan.iEndIndex - mSnippetSpan.iStartIndex;
            if (width < committedText.Length) {
              // we need to adjust the end since snippets match on text properly
              mSnippetSpan.iEndIndex += (committedText.Length - width);
            }

            int iRes = exp.FindExpansionByShortcut(textView, committedText, mSnippetSpan, false, out path, out title);
            if (iRes == VSConstants.S_OK) {
              exp.InsertNamedExpansion(textView, path, title, mSnippetSpan, false);
            }
          }
        }
      }
      return '\0';
    }
    #endregion
  }
}
