namespace SetupProjectConverter
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    /// <summary>
    /// Product information of a Visual Studio setup project (.vdproj).
    /// </summary>
    public class VdProduct : BaseProduct
    {
        /// <summary>
        /// Reads the ProductInfo values from the children of the "Product" node (each child named
        /// after its property, its text in the "value" attribute). Without the node IsError stays set.
        /// </summary>
        public VdProduct(XmlNode productNode)
        {
            if (productNode == null)
                return;

            mValues = new Dictionary<ProductInfo, string>((int)ProductInfo._Count);
            for (int i = 0; i < (int)ProductInfo._Count; i++)
            {
                ProductInfo info = (ProductInfo)i;
                XmlAttribute value = productNode.SelectSingleNode(info.ToString() + "/@value") as XmlAttribute;
                if (value != null)
                    mValues.Add(info, value.Value.Trim());
            }
            IsError = false;
        }

        /// <summary>
        /// A .vdproj boolean ("11:TRUE", "11:FALSE", or without the type prefix) as bool.
        /// Missing or anything else is false.
        /// </summary>
        public static bool AtrToBool(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;
            int colon = value.IndexOf(':');
            if (colon >= 0)
                value = value.Substring(colon + 1);
            return string.Equals(value.Trim(), "TRUE", StringComparison.OrdinalIgnoreCase);
        }
    }
}
