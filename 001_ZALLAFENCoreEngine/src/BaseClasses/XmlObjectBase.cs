/*
 * Base for objects that load themselves from XML text and write themselves back out as XML. The
 * string constructor parses the text through Utilities.XML.LoadXML and hands the document to
 * BuildDataObject. BuildDoc creates a fresh output document with an XML declaration, lets
 * BuildOutputDocument fill it, and returns its InnerXml. The node helpers all write into
 * outputDocument, so they only work during or after a BuildDoc call.
 */
using System;
using System.Data.SqlClient;
using System.Xml;

namespace ZALLAFEN.Core.Engine.BaseClasses
{
    public abstract class XmlObjectBase
    {
        protected XmlDocument outputDocument = null;

        protected XmlObjectBase()
        {
        }

        /// <summary>
        /// BuildDataObject runs from this constructor, before any derived constructor body, so
        /// fields that a derived constructor sets are not yet assigned.
        /// </summary>
        protected XmlObjectBase(String XMLString)
        {
            // Null or empty text skips parsing and leaves the object unloaded.
            if (String.IsNullOrEmpty(XMLString) == false)
            {
                XmlDocument doc = Utilities.XML.LoadXML(XMLString);
                BuildDataObject(doc);
            }
        }

        public string BuildDoc()
        {
            // A null XmlResolver keeps the document from resolving external resources.
            outputDocument = new XmlDocument() { XmlResolver = null };

            XmlNode docnode = outputDocument.CreateNode(XmlNodeType.XmlDeclaration, String.Empty, String.Empty);
            outputDocument.AppendChild(docnode);

            BuildOutputDocument();

            return outputDocument.InnerXml;
        }

        public abstract void BuildDataObject(XmlDocument doc);

        public abstract void BuildOutputDocument();

        public XmlNode BuildRootNode(String rootName)
        {
            return Utilities.XML.BuildRootNode(outputDocument, rootName);
        }

        public XmlNode AddNode(String value, XmlNode rootName, String elementName)
        {
            return Utilities.XML.AddNode(outputDocument, value, rootName, elementName);
        }

        public XmlNode AddAttribute(String value, XmlNode rootName, String elementName)
        {
            return Utilities.XML.AddAttribute(outputDocument, value, rootName, elementName);
        }
    }


}
