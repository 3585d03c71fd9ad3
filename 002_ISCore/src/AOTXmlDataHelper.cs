/*
 * Builds, parses, compares and pretty-prints XML snippets using one lazily created XmlDocument.
 * CreateElement and ParseElement clear that shared document first, so an element returned by an
 * earlier ParseElement call is no longer the document's root after the next parse.
 * IsDifferentPropertyValue and IsDifferentSubNodeValue translate property names to attribute or
 * node names. They parse the new and old XML strings one after the other and read the value they
 * need from the new element before parsing the old one. GetNodeOuterXml combines parsing with a
 * direct-child lookup.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace IS.Core
{
    public class AOTXmlDataHelper
    {
        private XmlDocument _doc;
        /// <summary>
        /// Created on first use. A null XmlResolver stops loading from resolving external DTDs or
        /// entities.
        /// </summary>
        private XmlDocument Doc
        {
            get
            {
                if (_doc == null)
                {
                    _doc = new XmlDocument();
                    _doc.XmlResolver = null;
                }
                return _doc;
            }
        }

        public XmlElement CreateElement(string name)
        {
            // The returned element is owned by the shared document but never inserted into it;
            // clearing first drops any previously parsed content.
            Doc.RemoveAll();
            return Doc.CreateElement(name);
        }

        public void AddXmlProperty(XmlElement element, string prop, string value)
        {
            element.SetAttribute(prop, value);
        }

        public void AddXmlElement(XmlElement element, XmlElement subelement)
        {
            element.AppendChild(subelement);
        }

        public string GetElementString(XmlElement element)
        {
            return element.OuterXml;
        }

        /// <summary>
        /// Returns null for null or empty input and for any load failure such as malformed XML.
        /// Otherwise it returns the root of the reloaded shared document.
        /// </summary>
        public XmlElement ParseElement(string xml)
        {
            try
            {
                if (string.IsNullOrEmpty(xml))
                {
                    return null;
                }
                Doc.RemoveAll();
                Doc.LoadXml(xml);
            }
            catch (Exception)
            {
                return null;
            }
            return Doc.DocumentElement;
        }

        /// <summary>
        /// Linear scan with an exact, case-sensitive name match; returns null when the attribute is
        /// absent.
        /// </summary>
        public string GetAttributesValue(XmlNode node, string attributename)
        {
            foreach (XmlAttribute attribute in node.Attributes)
            {
                if (string.Equals(attribute.Name, attributename))
                {
                    return attribute.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches direct children only, not deeper descendants, and returns the first exact,
        /// case-sensitive name match or null.
        /// </summary>
        public XmlNode GetSubNodeByName(XmlNode rootnode, string subnodename)
        {
            foreach (XmlNode subnode in rootnode.ChildNodes)
            {
                if (string.Equals(subnode.Name, subnodename))
                {
                    return subnode;
                }
            }
            return null;
        }

        /// <summary>
        /// Collects every direct child with that name in document order; the list is empty, not
        /// null, when there is no match.
        /// </summary>
        public List<XmlNode> GetSubNodesByName(XmlNode rootnode, string subnodename)
        {
            List<XmlNode> list = new List<XmlNode>();
            foreach (XmlNode subnode in rootnode.ChildNodes)
            {
                if (string.Equals(subnode.Name, subnodename))
                {
                    list.Add(subnode);
                }
            }
            return list;
        }

        /// <summary>
        /// Indents with two spaces. ConformanceLevel.Auto lets a lone element be written as a
        /// fragment.
        /// </summary>
        public string ExportFormatXmlString(XmlElement element)
        {
            string xmlstring = string.Empty;
            using (StringWriter sw = new StringWriter())
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.IndentChars = "  ";
                settings.ConformanceLevel = ConformanceLevel.Auto;
                XmlWriter xmlWriter = XmlWriter.Create(sw, settings);
                element.WriteTo(xmlWriter);
                // Flushes before reading the StringWriter so that output still buffered in the
                // XmlWriter is included.
                xmlWriter.Flush();
                xmlstring = sw.ToString();
                xmlWriter.Close();
            }
            return xmlstring;
        }

        /// <summary>
        /// Maps editor property names to the attribute names the XML uses; for example, "Text"
        /// compares the Content attribute. An unparsable new string gives false and an unparsable
        /// old string gives true. Otherwise the two attribute values are compared ordinally, and an
        /// attribute missing from both sides counts as equal, because both reads give null.
        /// </summary>
        public bool IsDifferentPropertyValue(string propertyname, string oldxmlstring, string newxmlstring)
        {
            if (string.Equals("HysysTag", propertyname, StringComparison.OrdinalIgnoreCase))
            {
                propertyname = "Tag";
            }
            else if (string.Equals("HysysTag2", propertyname, StringComparison.OrdinalIgnoreCase))
            {
                propertyname = "Tag2";
            }
            else if (string.Equals("CanvasBackground", propertyname, StringComparison.OrdinalIgnoreCase))
            {
                propertyname = "Background";
            }
            else if (string.Equals("Text", propertyname, StringComparison.OrdinalIgnoreCase))
            {
                propertyname = "Content";
            }
            XmlElement newelement = ParseElement(newxmlstring);
            if (newelement != null)
            {
                // Read before the old string is parsed, since that second parse replaces the
                // shared document's content.
                string newtag = GetAttributesValue(newelement, propertyname);
                XmlElement oldelement = ParseElement(oldxmlstring);
                if (oldelement != null)
                {
                    string oldtag = GetAttributesValue(oldelement, propertyname);
                    if (!string.Equals(newtag, oldtag))
                    {
                        return true;
                    }
                    else
                    { return false; }
                }
                // The new XML parsed but the old did not, so this counts as a change.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Maps property names to the XML node that holds them. Every action-related name maps to
        /// IActions and every transition-related name to ITransitions, so any edit inside that
        /// block counts as a difference. It compares the OuterXml of the first matching node on
        /// each side; a missing node compares as an empty string.
        /// </summary>
        public bool IsDifferentSubNodeValue(string nodename, string oldxmlstring, string newxmlstring)
        {
            if (string.Equals("HysysTag", nodename, StringComparison.OrdinalIgnoreCase))
            {
                nodename = "Tag";
            }
            else if (string.Equals("HysysTag2", nodename, StringComparison.OrdinalIgnoreCase))
            {
                nodename = "Tag2";
            }
            else if (string.Equals("ActionTag", nodename, StringComparison.OrdinalIgnoreCase) ||
                string.Equals("ActionTagValue", nodename, StringComparison.OrdinalIgnoreCase))
            {
                nodename = "IActions";
            }
            else if (string.Equals("TransitionTag", nodename, StringComparison.OrdinalIgnoreCase) ||
                string.Equals("TransitionTagValue", nodename, StringComparison.OrdinalIgnoreCase) ||
                string.Equals("TransitionLogicCondition", nodename, StringComparison.OrdinalIgnoreCase) ||
                string.Equals("TransitionCondition", nodename, StringComparison.OrdinalIgnoreCase))
            {
                nodename = "ITransitions";
            }
            XmlElement newelement = ParseElement(newxmlstring);
            if (newelement != null)
            {
                // GetElementsByTagName searches all descendants, not only direct children, and
                // returns them in document order.
                XmlNodeList newitionnodeslist = newelement.GetElementsByTagName(nodename);
                string newnode = string.Empty;
                if (newitionnodeslist.Count > 0)
                {
                    newnode = newitionnodeslist[0].OuterXml;
                }
                XmlElement oldelement = ParseElement(oldxmlstring);
                if (oldelement != null)
                {
                    newitionnodeslist = oldelement.GetElementsByTagName(nodename);
                    string oldnode = string.Empty;
                    if (newitionnodeslist.Count > 0)
                    {
                        oldnode = newitionnodeslist[0].OuterXml;
                    }
                    // When neither side contains the node, both strings are empty and the result
                    // is false.
                    if (!string.Equals(newnode, oldnode))
                    {
                        return true;
                    }
                    else
                    { return false; }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null when either argument is empty, when parsing fails, or when the root has no
        /// direct child with that name.
        /// </summary>
        public string GetNodeOuterXml(string xmlstring, string nodename)
        {
            string result = null;
            if (string.IsNullOrEmpty(xmlstring) || string.IsNullOrEmpty(nodename))
            {
                return result;
            }

            XmlElement element = ParseElement(xmlstring);
            if (element == null)
            {
                return result;
            }

            XmlNode node = GetSubNodeByName(element, nodename);
            if (node == null)
            {
                return result;
            }

            result = node.OuterXml;
            return result;
        }
    }
}
