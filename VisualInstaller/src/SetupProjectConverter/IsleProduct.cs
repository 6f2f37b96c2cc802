/*
 * Reads product properties from an XML node whose "row" children each hold a name element followed
 * by a value element. Only names that match a ProductInfo member are kept. GetValue then looks
 * them up, and IsError reports whether the node had any children to read.
 */
namespace SetupProjectConverter
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    /// <summary>
    /// Holds the product's name/value table and the error flag that a derived reader fills in.
    /// </summary>
    public class BaseProduct
    {
        public Dictionary<ProductInfo, string> mValues;
        /// <summary>
        /// Looks up one property. It returns a fixed marker string when no table was built, and
        /// null when the table exists but lacks the key.
        /// </summary>
        public string GetValue(ProductInfo productInfo)
        {
            if (this.mValues == null)
            {
                return "Missing Property!!!";
            }
            if (this.mValues.ContainsKey(productInfo))
            {
                string result = null;
                this.mValues.TryGetValue(productInfo, out result);
                return result;

            }
            return null;         
        }
        /// <summary>
        /// Starts true, so a product stays marked as an error until a constructor clears it.
        /// </summary>
        public bool IsError = true;
    }

    public class IsleProduct : BaseProduct
    {
        public IsleProduct(XmlNode productNode)
        {
            if ((productNode != null) && productNode.HasChildNodes)
            {
                mValues = new Dictionary<ProductInfo, string>(productNode.ChildNodes.Count);
                for (int i = 0; i < productNode.ChildNodes.Count; i++)
                {
                    XmlNode node = productNode.ChildNodes.Item(i);
                    // Children with any other element name are skipped. In a row, the first child
                    // is taken as the name and the second as the value.
                    if (node.Name == "row")
                    {
                        XmlNode nameNode = node.ChildNodes.Item(0);
                        XmlNode valueNode = node.ChildNodes.Item(1);
                        // Tries each enum value from 0 up to, not including, _Count. A second row
                        // with an already stored name makes Add throw.
                        for (int j = 0; j < (int)ProductInfo._Count; j++ )
                        {
                            ProductInfo productInfo = (ProductInfo)j;
                            if (nameNode.InnerText.CompareTo(productInfo.ToString()) == 0)
                            {
                                mValues.Add(productInfo, valueNode.InnerText.Trim());
                                break;
                            }
                        }
                    }
                }
                this.IsError = false;
            }
            else
            {
                this.IsError = true;
            }
        }
    }
}
