using System;
using System.Collections.Generic;
using System.Xml;
using SetupProjectConverter;

namespace SetupProjectConverter
{
	/// <summary>
	/// Reprezentuje jeden Visual Registry klúč (vlikastý).
	/// </summary>
    public class VdRegKey : BaseRegKey
    {
        /// <summary>
        /// Konštruktor.
        /// </summary>
        /// <param name="allRegistryKeys">Zoznam všetkých klúčou.</param>
        /// <param name="root">Korenový klúč.</param>
        /// <param name="parentPath">Rodičovský klúč.</param>
        /// <param name="keyNode">XML uzol klúč (XmlNode).</param>
        public VdRegKey(ref List<BaseRegKey> allRegistryKeys, RegRoot root, string parentPath, XmlNode keyNode)
        {
            // Every key in the tree adds itself to this one shared list, including keys built
            // recursively below.
            mRegistryKeys = allRegistryKeys;

            // set id
            this.Id = keyNode.Name;

            // set root
            this.Root = root;

            // set path
            if (string.IsNullOrEmpty(parentPath))
            {
                // Top-level key: the path is just its Name.
                this.Path = this.ElementValue(ref keyNode, "Name");
            }
            else
            {
                // With a parent path, the result is parent + "\" + Name, e.g. parent "Software"
                // and Name "Tools" give "Software\Tools".
                this.Path = this.Path + parentPath + "\\" + this.ElementValue(ref keyNode, "Name");
            }

            // set values
            XmlNode node = keyNode.SelectSingleNode("Values");
            // A key's values are read first, then any Keys child is walked.
            if (node != null && node.HasChildNodes)
            {
                // Values
                this.Values = new List<RegValue>(node.ChildNodes.Count);
                for (int v = 0; v < node.ChildNodes.Count; ++v)
                {
                    XmlNode valueNode = node.ChildNodes[v];
                    string valueName = this.ElementValue(ref valueNode, "Name");
                    // ValueTypes holds the numeric enum value. int.Parse throws if it is missing
                    // or not numeric.
                    RegValueType valueType = (RegValueType)int.Parse(this.ElementValue(ref valueNode, "ValueTypes"));
                    string value = this.ElementValue(ref valueNode, "Value");

                    // add value
                    this.Values.Add(new RegValue(valueName, valueType, value));
                }

                // Only keys with values, or with neither values nor sub-keys, are listed. A key
                // that only has sub-keys is represented by its descendants.
                mRegistryKeys.Add(this);
            }

            // Keys
            XmlNode keysNode = keyNode.SelectSingleNode("Keys");
            if (keysNode != null && keysNode.HasChildNodes)
            {
                // Keys
                for (int n = 0; n < keysNode.ChildNodes.Count; ++n)
                {
                    XmlNode subKeyNode = keysNode.ChildNodes[n];
                    // The result is not kept here, because the sub-key adds itself to the
                    // shared list. Passing this.Path makes the paths accumulate down the tree.
                    new VdRegKey(ref mRegistryKeys, this.Root, this.Path, subKeyNode);
                }
            }
            else if (this.Values == null)
            {
                // sam nema ani subkeys, ani values
                mRegistryKeys.Add(this);
            }
        }

        /// <summary>
        /// Returns the trimmed "value" or "Value" attribute of the named child element, or null if
        /// there is none. The child element itself must exist.
        /// </summary>
        private string ElementValue(ref XmlNode fileNode, string element)
        {
            XmlNode fileElement = fileNode.SelectSingleNode(element);
            string value = null;
            if (fileElement.Attributes != null && fileElement.Attributes.Count > 0)
            {
                for (int i = 0; i < fileElement.Attributes.Count; i++)
                {
                    XmlNode node = fileElement.Attributes.Item(i);
                    if (node.Name == "value" || node.Name == "Value")
                    {
                        value = node.Value.Trim();
                        break;
                    }
                }
            }

            return value;
        }
    }
}
