/*
 * Holds the XML names of meta attributes, all in the "meta" namespace; ElemType's local name is
 * "Type", kept apart from any unnamespaced Type by its namespace.
 */
using System.Xml.Linq;

namespace BradaVan.IO.Serialization.XML
{
    public static class XMLMeta
    {
        public static XNamespace NS { get; } = XNamespace.Get("meta");
        public static XName Name { get; } = GetName(nameof(Name));
        public static XName Value { get; } = GetName(nameof(Value));
        public static XName ElemType { get; } = GetName("Type");

        public static XName GetName(string name) => NS.GetName(name);
    }
}
