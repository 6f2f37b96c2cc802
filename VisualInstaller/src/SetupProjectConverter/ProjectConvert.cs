using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace SetupProjectConverter
{
    /// <summary>
    /// Represents a file to be installed by the setup.
    /// </summary>
    public class BaseFile
    {
        #region Member Fields

        /// <summary>
        /// Identifier of the file.
        /// </summary>
        public string Id;

        /// <summary>
        /// Source name of the file stored in the setup project.
        /// </summary>
        public string SourceName;

        /// <summary>
        /// Destination name of the file (only used when different from SourceName).
        /// </summary>
        public string DestName;

        /// <summary>
        /// Identifier of the folder in which the file is located.
        /// </summary>
        public string FolderId;

        /// <summary>
        /// Flag if file should be excluded from output.
        /// </summary>
        public bool Exclude;

        /// <summary>
        /// Details, ie. advanced settings of the file.
        /// </summary>
        public FileDetails Details;

        #endregion Member Fields

        #region Public Methods

        /// <summary>
        /// Returns destination file name.
        /// </summary>
        /// <returns></returns>
        public string GetName()
        {
            // An empty DestName means the file keeps its source name. If both names are null, the
            // result is null.
            if (string.IsNullOrEmpty(DestName))
                return SourceName;
            return DestName;
        }

        /// <summary>
        /// Returns string representation.
        /// </summary>
        public override string ToString()
        {
            // Display text prefers SourceName and falls back to Id, which may itself be null.
            if (!string.IsNullOrEmpty(SourceName))
                return SourceName;
            return Id;
        }

        #endregion Public Methods
    }

    /// <summary>
    /// Represents a folder to which files/folders are installed by the setup.
    /// </summary>
    public class BaseFolder
    {
        #region Constants

        /// <summary>
        /// Identifier of the setup's root folder.
        /// </summary>
        public const string coTargetDir = "TARGETDIR";

        #endregion Constants

        #region Member Fields

        /// <summary>
        /// List of folders stored within current folder.
        /// </summary>
        public List<BaseFolder> mFolders;

        /// <summary>
        /// Identifier of the folder.
        /// </summary>
        public string Id;

        /// <summary>
        /// Folder path; only used for root folders not satisfying the predefined paths.
        /// </summary>
        public string Path;

        /// <summary>
        /// Folder path where application will be installed.
        /// </summary>
        public bool IsAppDir;

        #endregion Member Fields

        #region Public Methods

        /// <summary>
        /// Returns string representation.
        /// </summary>
        public override string ToString()
        {
            // Shows Path when it is set, otherwise Id.
            if (!string.IsNullOrEmpty(Path))
                return Path;
            return Id;
        }

        #endregion Public Methods
    }

    /// <summary>
    /// Represents a registry key to be created by the setup.
    /// </summary>
    public class AiRegKey : BaseRegKey
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AiRegKey"/> class.
        /// </summary>
        /// <param name="allRegistryKeys">List of all registry keys.</param>
        /// <param name="keyNode">XML node containing key specification.</param>
        public AiRegKey(ref List<BaseRegKey> allRegistryKeys, XmlNode keyNode)
            : base()
        {
            // The key adds itself to this shared list at the end of the constructor, so building a
            // key from the same node twice adds it twice.
            mRegistryKeys = allRegistryKeys;

            Id = RowValue(ref keyNode, "Registry");
            // A missing Root attribute comes back as an empty string, so int.Parse throws
            // FormatException. -1 is mapped to HKCU, and any other number is cast to
            // RegRoot without a range check.
            int iRoot = int.Parse(RowValue(ref keyNode, "Root"));
            if (iRoot == -1)
                iRoot = (int)RegRoot.HKCU;
            Root = (RegRoot)iRoot;
            Path = RowValue(ref keyNode, "Key");
            Values = new List<RegValue>();

            RegValueType type = RegValueType.REG_NONE;
            string value = RowValue(ref keyNode, "Value");
            // Only a leading marker counts: "#x0A0B" becomes REG_BINARY "0A0B", "#%%PATH%"
            // REG_EXPAND_SZ "%PATH%" and "#123" REG_DWORD "123". A value with no marker stays
            // REG_NONE.
            if (value.StartsWith("#x"))
            {
                type = RegValueType.REG_BINARY;
                value = value.Substring(2).Trim();
            }
            else if (value.StartsWith("#%"))
            {
                type = RegValueType.REG_EXPAND_SZ;
                value = value.Substring(2);
            }
            else if (value.StartsWith("#"))
            {
                type = RegValueType.REG_DWORD;
                value = value.Substring(1).Trim();
            }

            // Each row gives exactly one value. A missing Name or Value attribute becomes an empty
            // string.
            Values.Add(new RegValue(RowValue(ref keyNode, "Name"), type, value));

            mRegistryKeys.Add(this);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Return string value of specified row.
        /// </summary>
        /// <param name="rowNode">Node containing a row.</param>
        /// <param name="name">Name of the property.</param>
        private string RowValue(ref XmlNode rowNode, string name)
        {
            // Any exception yields string.Empty, for example GetNamedItem returning null for a
            // missing attribute. Callers therefore cannot tell a missing attribute from an empty
            // one.
            try
            {
                return rowNode.Attributes.GetNamedItem(name).Value.Trim();
            }
            catch (Exception)
            {
                // ignore not-existing records in AiFiles.aip -- there may be missing version records
            }
            return string.Empty;
        }

        #endregion Methods
    }
}
