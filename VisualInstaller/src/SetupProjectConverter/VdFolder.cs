using System;
using System.Collections.Generic;
using System.Xml;

namespace SetupProjectConverter
{
    /// <summary>
    /// Reprezentuje jeden element v ramci priecinka ono moze byt dalsi parcinok, subor, vsetko, co v priecinku moze byt.
    /// </summary>
    public class VdFolder : BaseFolder
    {
        /// <summary>
        /// Konštruktor.
        /// </summary>
        /// <param name="folderNode">XmlNode, reprezentuje element v ramci priecinka ono moze byt dalsi parcinok, subor, vsetko, co v priecinku moze byt.</param>
        /// <param name="allFolders">Zoznam všetkých priečinkov a ich podpriečinkov.</param>
        /// <param name="parentFolder">Rodičovský priečinok.</param>
        public VdFolder(XmlNode folderNode, ref List<BaseFolder> allFolders, VdFolder parentFolder)
        {
            // Each child is added to the shared list by its parent. This constructor never adds
            // the folder it builds.
            mFolders = allFolders;

            // set id
            this.Id = folderNode.Name;

            // set property
            XmlNode propertyNode = folderNode.SelectSingleNode("Property");

            // set name
            XmlNode nameNode = folderNode.SelectSingleNode("Name");

            // Both Property and Name child elements must exist, because Atribute reads their
            // attributes directly.
            string property = PropertyReference.CheckFolderProperty(Atribute(ref propertyNode, "value"));
            string name = Atribute(ref nameNode, "value");

            // If either the name or the property is empty, Path is left unset.
            if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(property))
            {
                if (name[0] == '#' && property[0] != '_')
                {
                    if (parentFolder == null)
                    {
                        this.Path = property;
                    }
                    else
                    {
                        this.Path = parentFolder.Path + "\\" + property;
                    }
                }
                else
                {
                    if (parentFolder == null)
                    {
                        this.Path = name;
                    }
                    else
                    {
                        // E.g. parent path "App" and name "bin" give "App\bin".
                        this.Path = parentFolder.Path + "\\" + name;
                    }
                }
            }

            if (!string.IsNullOrEmpty(this.Path))
            {
                // This is a substring test, so every folder whose path contains coTargetDir,
                // including nested ones, is marked as the application folder.
                if (this.Path.Contains(coTargetDir)) this.IsAppDir = true;
            }

            // set folders
            XmlNode folders = folderNode.SelectSingleNode("Folders");
            // A Folders element is required. Recursion is depth-first, and a child is listed after
            // its own subtree, so descendants come before their parent.
            if (folders.HasChildNodes)
            {
                XmlNodeList folderList = folders.ChildNodes;
                for (int i = 0; i < folderList.Count; ++i)
                {
                    VdFolder newFolder = new VdFolder(folderList.Item(i), ref mFolders, this);
                    mFolders.Add(newFolder);
                }
            }
        }

        /// <summary>
        /// Matches the attribute name exactly and is case-sensitive. Returns the trimmed value, or
        /// null if it is absent.
        /// </summary>
        public string Atribute(ref XmlNode node, string atribute)
        {
            string value = null;
            if (node.Attributes != null && node.Attributes.Count > 0)
            {
                for (int i = 0; i < node.Attributes.Count; i++)
                {
                    XmlNode attributeNode = node.Attributes.Item(i);
                    if (attributeNode.Name == atribute)
                    {
                        value = attributeNode.Value.Trim();
                        break;
                    }
                }
            }

            return value;
        }
    }
}
