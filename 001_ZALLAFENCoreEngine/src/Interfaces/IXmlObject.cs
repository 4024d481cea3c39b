/*
 * Contract for loading an object from XML and producing an output document.
 */
using System.Xml;

namespace ZALLAFEN.Core.Engine.Interfaces
{
    public interface IXmlObject
    {
        void BuildDataObject(XmlDocument doc);
        XmlDocument BuildOutputDocument();
    }

}
