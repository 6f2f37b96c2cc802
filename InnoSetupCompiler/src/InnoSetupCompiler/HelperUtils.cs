/*
 * Loads Inno Setup directive metadata from isetup.xml in the ProgramData folder into a dictionary
 * keyed by directive name. A resolver subclass points the "isetup.dtd" reference at a local file
 * in that same folder, so the DTD is read from there during parsing. Each setuptopic element that
 * has a directive attribute yields a two-slot array holding its setupvalid and setupdefault text.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace InnoSetupCompiler
{
    public class XmlUrlOverrideResolver : XmlUrlResolver
    {
        public Dictionary<string, string> DtdFileMap { get; private set; }

        public XmlUrlOverrideResolver()
        {
            // Keys compare case-insensitively, so a DOCTYPE naming "ISETUP.DTD" still matches the
            // entry added in LoadXMLdoc.
            DtdFileMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        public override Uri ResolveUri(Uri baseUri, string relativeUri)
        {
            string localPath;
            // Matching uses relativeUri exactly as written in the document, before any combining
            // with baseUri; unmatched names fall through to normal resolution below.
            if (DtdFileMap.TryGetValue(relativeUri, out localPath))
            {
                return new Uri(localPath);
            }

            return base.ResolveUri(baseUri, relativeUri);
        }
    }

    public class HelperUtils
    {
        public static Dictionary<string, string[]> LoadXMLdoc()
        {
            try
            {
                XmlDocument DirectiveHelper = new XmlDocument();
                XmlUrlOverrideResolver resolver = new XmlUrlOverrideResolver();
                resolver.DtdFileMap["isetup.dtd"] = Environment.GetEnvironmentVariable("ProgramData") + @"\Visual & Installer\Inno Setup\isetup.dtd";
                XmlReaderSettings settings = new XmlReaderSettings();
                // The default settings reject DTDs, so without Parse, Load would throw and the
                // catch would turn that into null.
                settings.DtdProcessing = DtdProcessing.Parse;
                settings.XmlResolver = resolver;
                string xmlFileStr = Environment.GetEnvironmentVariable("ProgramData") + @"\Visual & Installer\Inno Setup\" + "isetup.xml";
                using (XmlReader xrdr = XmlReader.Create(xmlFileStr, settings))
                {
                    DirectiveHelper.Load(xrdr);
                }

                XmlNodeList topics = DirectiveHelper.GetElementsByTagName("setuptopic");
                if (topics == null || topics.Count == 0)
                    return null;
                else
                {
                    // Any exception becomes null at the end, including a missing file or a
                    // duplicate directive passed to Add, so callers cannot tell failure from an
                    // empty topic list.
                    Dictionary<string, string[]> topix = new Dictionary<string, string[]>(topics.Count);
                    foreach (XmlNode node in topics)
                    {
                        //names
                        String key = String.Empty;
                        if (node.Attributes != null)
                        {
                            for (int i = 0; i < node.Attributes.Count; i++)
                            {
                                // The name match is case-sensitive; topics with no directive
                                // attribute, or an empty one, are skipped.
                                if (node.Attributes[i].Name == "directive")
                                {
                                    key = node.Attributes[i].Value;
                                    break;
                                }
                            }
                        }

                        if (!String.IsNullOrEmpty(key))
                        {
                            //fill topic string array
                            String[] FormVals = new String[2];
                            XmlElement catNode = (XmlElement)node;
                            // Indexing an empty XmlNodeList gives null, so a missing child leaves
                            // its slot null; otherwise the first matching descendant in document
                            // order wins.
                            if (catNode.GetElementsByTagName("setupvalid")[0] != null)
                                FormVals[0] = catNode.GetElementsByTagName("setupvalid")[0].InnerText.Trim();
                            if (catNode.GetElementsByTagName("setupdefault")[0] != null)
                                FormVals[1] = catNode.GetElementsByTagName("setupdefault")[0].InnerText.Trim();

                            //add topic to dictionary
                            topix.Add(key, FormVals);
                        }
                    }

                    return topix;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
