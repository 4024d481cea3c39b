/*
 * Loads an XmlDocument from a string, or builds one by adding a root element and then child
 * elements with text and attributes; each builder returns the node it created.
 */
using System;
using System.Xml;

namespace ZALLAFEN.Core.Engine.Utilities
{
    public class XML
    {
        public static XmlDocument LoadXML(String xmlString)
        {
            // A null XmlResolver stops the parser from fetching external DTDs or entities.
            XmlDocument doc = new XmlDocument() { XmlResolver = null };
            doc.LoadXml(xmlString);

            return doc;
        }

        public static XmlNode BuildRootNode(XmlDocument doc, String rootName)
        {
            XmlNode root = doc.CreateElement(rootName);
            // A document takes only one root element, so a second call on the same document
            // throws.
            doc.AppendChild(root);

            return root;
        }

        public static XmlNode AddNode(XmlDocument doc, String value, XmlNode parentNode, String elementName)
        {
            XmlNode node = doc.CreateElement(elementName);
            node.InnerText = value;
            parentNode.AppendChild(node);

            return node;
        }

        public static XmlNode AddAttribute(XmlDocument doc, String value, XmlNode node, String attributeName)
        {
            XmlAttribute attribute = doc.CreateAttribute(attributeName);
            attribute.Value = value;
            node.Attributes.Append(attribute);

            return attribute;
        }
    }
}
