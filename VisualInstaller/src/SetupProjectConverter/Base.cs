/*
 * Holds the data read from installer project tables: shortcuts, registry keys and other items,
 * each with a base class of plain fields and, for shortcuts and registry keys, a subclass that
 * fills those fields from one XML row node. The subclasses read cells by position from the row's
 * child nodes through a private TdValue helper, which turns any unreadable cell into an empty
 * string. An IsleRegKey also appends itself to a registry-key list shared with its caller, so
 * building keys in order fills that list. The ToString overrides fall back to Id when no readable
 * name is set.
 */
namespace SetupProjectConverter
{
    #region Base Shortcut Class
    /// <summary>
    /// Base class holding small data for shortcuts
    /// </summary>
    public class BaseShortcut
    {
        public string Id;

        public string Name;

        public string Arguments;

        public string TargetId;

        public string WorkingFolderId;

        public string FolderId;

        public string IconId;

        public int IconIndex;

        public string Description;

        public bool IsFolder;

        /// <summary>
        /// Returns Name when it has text; otherwise returns Id, which may itself be null or empty.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(Name))
            {
                return Name;
            }
            return Id;
        }
    }
    #endregion

    #region Isle Shortcut Class
    /// <summary>
    /// Isle shortcut data class.
    /// </summary>
    public class IsleShortcut : BaseShortcut
    {
        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="shortcutNode">XMLNode with data</param>
        public IsleShortcut(System.Xml.XmlNode shortcutNode)
        {
            // Cell 0 supplies Id, Name and IconId; cell 1 the folder, cell 4 the target, cell 5
            // the arguments and cell 11 the working folder.
            Id = TdValue(ref shortcutNode, 0);
            Name = TdValue(ref shortcutNode, 0); // since isle doesn't support custom names, this is set automatically
            Arguments = TdValue(ref shortcutNode, 5);

            TargetId = TdValue(ref shortcutNode, 4);
            // Folder ids are wrapped in square brackets, so a cell value ABC becomes "[ABC]"; an
            // empty cell still yields "[]".
            FolderId = string.Format("[{0}]", TdValue(ref shortcutNode, 1));

            IconId = TdValue(ref shortcutNode, 0); // if IconId is not empty, then set IconIndex to 0
            // IconIndex is an int field and already 0 by default, so this only makes the zero
            // explicit when an icon id was read.
            if (!string.IsNullOrEmpty(IconId))
            {
                IconIndex = 0;
            }

            WorkingFolderId = string.Format("[{0}]", TdValue(ref shortcutNode, 11));

            // True only when the target, folder and working folder strings are exactly equal,
            // compared ordinally by the string == operator.
            IsFolder = (TargetId == FolderId) && (FolderId == WorkingFolderId);
        }
        /// <summary>
        /// Safe load
        /// </summary>
        private string TdValue(ref System.Xml.XmlNode rowNode, int index)
        {
            try
            {
                return rowNode.ChildNodes.Item(index).InnerText.Trim();
            }
            catch (System.Exception)
            { }
            return string.Empty;
        }
    }
    #endregion

    #region Base RegKey Class
    /// <summary>
    /// Base class holding small data for registry keys
    /// </summary>
    public class BaseRegKey
    {
        /// <summary>
        /// The list that every IsleRegKey appends itself to; each key keeps the same list object
        /// its caller passed in.
        /// </summary>
        public System.Collections.Generic.List<BaseRegKey> mRegistryKeys;
        
        public string Id;

        public RegRoot Root;

        public string Path;

        public string Key;

        public System.Collections.Generic.List<RegValue> Values;

        /// <summary>
        /// Shows the root and path, such as "HKLM Software\X", when Path has text; otherwise shows
        /// Id.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(Path))
            {
                return string.Format("{0} {1}", Root, Path);
            }
            return Id;
        }
    }
    #endregion

    #region Isle RegKey Class
    /// <summary>
    /// Isle registry key data class
    /// </summary>
    public class IsleRegKey : BaseRegKey
    {
        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="allRegistryKeys">List of parent registry keys</param>
        /// <param name="keyNode">XMLNode with data</param>
        public IsleRegKey(ref System.Collections.Generic.List<BaseRegKey> allRegistryKeys, System.Xml.XmlNode keyNode)
        {
            mRegistryKeys = allRegistryKeys;
            Id = TdValue(ref keyNode, 0);

            // Cell 1 holds the root as an integer; -1 is mapped to HKLM and any other number is
            // cast directly to RegRoot. int.Parse throws on an empty or non-numeric cell, which
            // ends the constructor before the key is added to the list.
            int keyRoot = int.Parse(TdValue(ref keyNode, 1));

            if (keyRoot == -1)
            {
                keyRoot = (int)RegRoot.HKLM;
            }
            Root = (RegRoot)keyRoot;
            Path = TdValue(ref keyNode, 2); // KeyName

            Values = new System.Collections.Generic.List<RegValue>();
            var type = RegValueType.REG_NONE;

            string valueData = TdValue(ref keyNode, 4); // hex: "#xDATA"; dword: "#000 000 000"; string: "string"
            // The prefixes are tested from longest to shortest because "#x" and "#%" also begin
            // with "#". For example, "#x0A 0B" gives REG_BINARY with "0A 0B", "#%abc" gives
            // REG_EXPAND_SZ with "abc" (not re-trimmed), "#12" gives REG_DWORD with "12", and text
            // without "#" stays REG_NONE unchanged.
            if (valueData.StartsWith("#x"))
            {
                type = RegValueType.REG_BINARY;
                valueData = valueData.Substring(2).Trim();
            }
            else if (valueData.StartsWith("#%"))
            {
                type = RegValueType.REG_EXPAND_SZ;
                valueData = valueData.Substring(2);
            }
            else if (valueData.StartsWith("#"))
            {
                type = RegValueType.REG_DWORD;
                valueData = valueData.Substring(1).Trim();
            }

            // Each row yields exactly one value, named by cell 3.
            Values.Add(new RegValue(TdValue(ref keyNode, 3), type, valueData));

            // Registration is the last step, so the shared list only receives keys whose fields
            // are all set.
            mRegistryKeys.Add(this);
        }
        /// <summary>
        /// Safe load
        /// </summary>
        private string TdValue(ref System.Xml.XmlNode rowNode, int index)
        {
            try
            {
                return rowNode.ChildNodes.Item(index).InnerText.Trim();
            }
            catch (System.Exception)
            { }
            return string.Empty;
        }
    }
    #endregion

    #region BaseOtherType Class
    /// <summary>
    /// Base class holding small data for other types
    /// </summary>
    public class BaseOtherType
    {
        public string Id;

        public string SourceName;
        public string DestName;

        public string FolderId;

        public bool Exclude;

        public OtherType Type;

        /// <summary>
        /// Prefers the destination name and falls back to the source name when DestName is null or
        /// empty.
        /// </summary>
        public string GetName()
        {
            if (string.IsNullOrEmpty(DestName))
            {
                return SourceName;
            }
            return DestName;
        }

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(SourceName))
            {
                return SourceName;
            }
            return Id;
        }
    }
    #endregion
}
