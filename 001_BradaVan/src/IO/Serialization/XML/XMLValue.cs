/*
 * Holds a simple value in one of two forms. As an unnamespaced attribute, the key is the attribute
 * name and the type is lost. As an element, the name is the type and the meta Value attribute
 * carries the text, e.g. <Int32 m:Name="count" m:Value="42"/>. One of the two nodes is set by each
 * constructor, and Unwrap returns it.
 */
using System.Xml.Linq;

using DType = BradaVan.IO.Serialization.Deserialized.DValue;

namespace BradaVan.IO.Serialization.XML
{
    public class XMLValue : SValue, IWrapped<XObject>
    {
        private readonly XAttribute? attribute;
        private readonly XElement? element;

        /// <summary>
        /// Forces the element form so the runtime type name survives a round trip.
        /// </summary>
        public static XMLValue Typed(object value, string? name = null) => new XMLValue(value, name, true);

        public override string Value
            => attribute != null
                ? attribute.Value
                : (element?.Attribute(XMLMeta.Value)?.Value ?? throw new XMLSerializationException("A value element should have a \"Value\" meta-attribute"));
        /// <summary>
        /// Attributes and untyped meta Value elements report no type.
        /// </summary>
        public override string? Type { get => element != null && element.Name != XMLMeta.Value ? element.Name.LocalName : null; set => throw new XMLSerializationException("Cannot change the type of a XMLValue"); }

        public XMLValue(object value, string? name = null, bool typed = false) : this(StringSerializer.Serialize(value), value.GetType().Name, name, typed) { }
        public XMLValue(string value, string? type = null, string? name = null, bool forceElement = false)
        {
            // The attribute form needs a usable name and no forcing. For instance ("42", "Int32",
            // "count") yields count="42" and drops Int32, while an unnamed value always becomes an
            // element.
            if (!forceElement && name != null && XMLSerializer.IsValidAttributeName(name))
            {
                attribute = AsAttribute(value, name);
                element = null;
            }
            else
            {
                attribute = null;
                element = AsElement(value, type, name);
            }
        }

        public XMLValue(SValue value, SElement? parent = null, string? name = null)
            : this(value.Value, value.Type, name, ForceElement(value, parent)) { }

        internal XMLValue(XAttribute attribute)
        {
            this.attribute = attribute;
            element = null;
        }

        internal XMLValue(XElement element)
        {
            attribute = null;
            this.element = element;
        }

        /// <summary>
        /// Values that are not the DType alias keep their type only as elements, and every child of
        /// a dictionary is an element. So attributes appear only for DType values in non-dictionary
        /// parents.
        /// </summary>
        private static bool ForceElement(SValue value, SElement? parent)
        {
            bool valueIsNotPrimitive = value is not DType;
            bool parentIsDict = (parent as SObject)?.IsDict == true;
            return valueIsNotPrimitive || parentIsDict;
        }

        private static XAttribute AsAttribute(string value, string name) => new XAttribute(name, value);
        private static XElement AsElement(string value, string? type, string? name)
        {
            // Without a type, the element itself is named meta Value, which WrapXML recognizes as
            // an untyped value.
            var element = new XElement(type != null ? type : XMLMeta.Value);
            if (name != null)
                element.SetAttributeValue(XMLMeta.Name, name);
            element.SetAttributeValue(XMLMeta.Value, value);
            return element;
        }

        public XObject Unwrap()
        {
            if (attribute != null)
                return attribute;
            if (element != null)
                return element;
            throw new XMLSerializationException("Tried to unwrap a XMLValue without either an attached attribute or element");
        }
    }
}
