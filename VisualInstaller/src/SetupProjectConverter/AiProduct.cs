/*
 * Reads the ROW children of a product XML node into mValues. Each value is keyed by the
 * ProductInfo member whose name equals the row's Property attribute. IsError depends only on
 * whether the node exists and has children.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace SetupProjectConverter
{
    public class AiProduct : BaseProduct
    {
        public AiProduct(XmlNode productNode)
        {
            if (productNode != null && productNode.HasChildNodes)
            {
                mValues = new Dictionary<ProductInfo, String>(productNode.ChildNodes.Count);
                for (int i = 0; i < productNode.ChildNodes.Count; i++)
                {
                    XmlNode rowNode = productNode.ChildNodes.Item(i);
                    if (rowNode.Name == "ROW")
                    {
                        // A missing Property or Value attribute throws NullReferenceException, and
                        // a second row for the same property makes Dictionary.Add throw; the empty
                        // catch skips that row and keeps the earlier ones.
                        try
                        {
                            String prop = rowNode.Attributes.GetNamedItem("Property").Value.Trim();
                            String value = rowNode.Attributes.GetNamedItem("Value").Value.Trim();

                            // Walks the ProductInfo values from 0 up to _Count - 1 and stops at
                            // the first name match; rows with unknown properties are dropped.
                            for (int ii = 0; ii < (int)ProductInfo._Count; ii++)
                            {
                                ProductInfo product = (ProductInfo)ii;
                                if (prop.CompareTo(product.ToString()) == 0)
                                {
                                    if (product == ProductInfo.ProductCode)
                                    {
                                        // ProductCode loses its first five characters, and a
                                        // shorter value makes Substring throw, so the catch skips
                                        // the row.
                                        value = value.Substring(5);
                                    }

                                    mValues.Add(product, value);
                                    break;
                                }

                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                }

                // This is set even when no row matched, which leaves mValues empty.
                IsError = false;
            }
            else
            {
                IsError = true;
            }
        }
    }
}
