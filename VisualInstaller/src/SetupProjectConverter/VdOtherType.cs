/*
 * Builds one non-file deployment item from its XML node. The node's own name becomes the Id. The
 * source path, target name, folder id and exclude flag are each read from the value attribute of a
 * child element with the same name. For a private component without a target name, the target name
 * is derived from the source path.
 */
using System;
using System.Xml;

namespace SetupProjectConverter
{
    /// <summary>
    /// Reprezentuje type s iným obsahom ako súbor z Visual Deployment
    /// </summary>
    public class VdOtherType : BaseOtherType
    {
        /// <summary>
        /// Konštruktor.
        /// </summary>
        /// <param name="otherNode">XmlNode reprezentuje iný typ, ktorý nieje súbor, resp. jeden element (DependenciesType, WebDeploymentInfoType...)</param>
        /// <param name="type">typ Other Type</param>
        public VdOtherType(XmlNode otherNode, OtherType type)
        {
            this.Id = otherNode.Name;
            this.Type = type;

            // source
            this.SourceName = this.AtributeValue(ref otherNode, "SourcePath");

            // Destination
            if (this.Type == OtherType.ftPrivateComponent)
            {
                // For private components the target name falls back to the last segment of the
                // source path: "lib\x\a.dll" gives "a.dll". A backslash only at index 0, or no
                // backslash at all, keeps the whole source path.
                this.DestName = this.AtributeValue(ref otherNode, "TargetName");
                if (string.IsNullOrEmpty(this.DestName))
                {
                    int lastIndex = this.SourceName.LastIndexOf('\\') ;
                    if (lastIndex > 0)
                    {
                        this.DestName = this.SourceName.Substring(lastIndex + 1);
                    }
                    else
                    {
                        this.DestName = this.SourceName;
                    }
                }
            }
            else
            {
                this.DestName = this.AtributeValue(ref otherNode, "TargetName");
            }

            this.FolderId = this.AtributeValue(ref otherNode, "Folder");

            this.Exclude = VdProduct.AtrToBool(this.AtributeValue(ref otherNode, "Exclude"));
        }

        /// <summary>
        /// Returns the trimmed value of the first attribute named value or Value on the child
        /// element named by atribute. It returns null when that child is missing or has no such
        /// attribute.
        /// </summary>
        private string AtributeValue(ref XmlNode fileNode, string atribute)
        {
            XmlNode fileElement = fileNode.SelectSingleNode(atribute);

            string value = null;

            if (fileElement == null) return value;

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
