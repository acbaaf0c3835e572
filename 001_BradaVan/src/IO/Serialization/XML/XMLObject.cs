/*
 * Presents an XElement as an SObject keyed by strings. The element name is the object type, each
 * unnamespaced attribute is a simple value keyed by its own name, and each child element is keyed
 * by its meta Name attribute. Reads wrap the attribute or element through XMLSerializer.WrapXML.
 * Writes build nodes with CreateXML, passing this object as parent so the value side can see
 * IsDict and choose between attribute and element. Keys list attributes first, then elements in
 * document order.
 */
using BradaVan.Collections;
using BradaVan.Extensions;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Linq;

namespace BradaVan.IO.Serialization.XML
{
    public class XMLObject : SObject, IWrapped<XObject>
    {
        private readonly XElement xml;

        public override string Type { get => xml.Name.LocalName; set => xml.Name = value ?? throw new ArgumentException("Null types are not supported"); }
        public override bool IsDict
        {
            get
            {
                // An explicit meta Type attribute overrides the guess from the type name, and
                // IsDict is true only when that attribute equals DefaultType.
                var elemTypeAttrib = xml.Attribute(XMLMeta.ElemType);
                if (elemTypeAttrib != null)
                    return elemTypeAttrib.Value == DefaultType;
                return InferIsDict(Type);
            }
            set
            {
                // Matching the inferred value normally deletes the attribute, since a null value
                // removes it. For a type named "List" it writes "Object" instead, so IsArray will
                // not read the element back as an array.
                if (value == InferIsDict(Type))
                    xml.SetAttributeValue(XMLMeta.ElemType, XMLSerializer.InferElementIsArray(Type) ? "Object" : null);
                else
                    xml.SetAttributeValue(XMLMeta.ElemType, value ? DefaultType : "Object");
            }
        }

        public override ICollection<string> Keys
        {
            get
            {
                var keys = new List<string>();
                // Namespaced attributes such as meta Name are excluded, so the bookkeeping never
                // shows up as keys.
                keys.AddRange(xml.Attributes().Where(a => a.Name.Namespace == XNamespace.None).Select(a => a.Name.LocalName));
                keys.AddRange(xml.Elements().Select(GetNameFor));
                return keys.AsReadOnly();
            }
        }
        public override ICollection<SElement> Values => new List<SElement>(xml.Attributes().Where(a => a.Name.Namespace == XNamespace.None).Concat<XObject>(xml.Elements()).Select(XMLSerializer.WrapXML));

        public XMLObject(string type = DefaultType)
        {
            xml = new XElement(type);
        }

        internal XMLObject(XElement xml)
        {
            this.xml = xml;
        }

        public XMLObject(SObject obj, string? name)
        {
            xml = new XElement(obj.Type ?? DefaultType);
            if (name != null)
                xml.SetAttributeValue(XMLMeta.Name, name);
            // The IsDict setter writes the meta Type attribute only when IsDict differs from what
            // the type name implies, or when a "List" name would read back as an array.
            IsDict = obj.IsDict;
            // IsDict is set before the children are created. CreateXML passes this object as
            // parent, and value conversion reads the parent's IsDict to decide whether a value
            // becomes an element.
            foreach (var key in obj.Keys)
                xml.Add(XMLSerializer.CreateXML(obj[key], this, key));
        }

        public override void Add(string name, SElement value)
        {
            if (ContainsKey(name))
                throw new ArgumentException("An entry with the same key already exists");
            xml.Add(XMLSerializer.CreateXML(value, this, name));
        }

        /// <summary>
        /// Builds the full key list on each call, so it also throws when any child element lacks a
        /// meta Name.
        /// </summary>
        public override bool ContainsKey(string name) => Keys.Contains(name);

        public override bool Remove(string name)
        {
            if (TryGetValue(name, out var elem))
            {
                // A key is either a plain attribute or a child element.
                var node = XMLSerializer.ToXML(elem);
                if (node is XAttribute attribute)
                    attribute.Remove();
                else
                    ((XElement)node).Remove();
                return true;
            }
            return false;
        }

        public override bool TryGetValue(string name, [MaybeNullWhen(false)] out SElement value)
        {
            // Names that are not simple XML names are never stored as attributes. Checking first
            // avoids the exception that building an XName from such a string raises.
            if (XMLSerializer.IsValidAttributeName(name))
            {
                // An attribute with the name is checked before the child elements, so it wins if
                // both exist.
                var attribute = xml.Attribute(name);
                if (attribute != null)
                {
                    value = XMLSerializer.WrapXML(attribute);
                    return true;
                }
            }
            var elem = xml.Elements().FirstOrDefault(e => GetNameFor(e) == name);
            if (elem != null)
            {
                value = XMLSerializer.WrapXML(elem);
                return true;
            }
            value = null;
            return false;
        }

        public override SElement this[string name]
        {
            get
            {
                if (TryGetValue(name, out var elem))
                    return elem;
                throw new KeyNotFoundException(name);
            }
            set
            {
                if (TryGetValue(name, out var elem))
                {
                    var oldXObject = XMLSerializer.ToXML(elem);
                    var newXObject = XMLSerializer.CreateXML(value, this, name);
                    // The new node's kind follows the value and this object's IsDict, so a key can
                    // switch between attribute and element.
                    if (newXObject is XAttribute newAttribute)
                    {
                        switch (oldXObject)
                        {
                            case XElement xElement:
                                xElement.Remove();
                                xml.Add(newAttribute);
                                break;
                            case XAttribute xAttribute:
                                xml.SetAttributeValue(xAttribute.Name, newAttribute.Value);
                                break;
                            default:
                                throw new XMLSerializationException("Unsupported XObject type: " + oldXObject.GetType().GetName());
                        }
                    }
                    else if (newXObject is XElement newElement)
                    {
                        switch (oldXObject)
                        {
                            case XElement xElement:
                                // Replacing an element in place keeps the key's position among the
                                // children.
                                xElement.AddAfterSelf(newElement);
                                xElement.Remove();
                                break;
                            case XAttribute xAttribute:
                                // The old attribute is deleted and the new element is appended
                                // after the existing children.
                                xml.SetAttributeValue(xAttribute.Name, null);
                                xml.Add(newElement);
                                break;
                            default:
                                throw new XMLSerializationException("Unsupported XObject type: " + oldXObject.GetType().GetName());
                        }
                    }
                    else
                        throw new XMLSerializationException("Unsupported XObject type: " + newXObject.GetType().GetName());
                    return;
                }
                // The setter only replaces: a missing key throws rather than being added, so new
                // keys go through Add.
                throw new KeyNotFoundException(name);
            }
        }

        public override IEnumerator<KeyValuePair<string, SElement>> GetEnumerator()
            => xml.Attributes()
                .Where(a => a.Name.Namespace == XNamespace.None)
                .Select(a => new KeyValuePair<string, SElement>(a.Name.LocalName, XMLSerializer.WrapXML(a)))
                .Union(xml.Elements().Select(e => new KeyValuePair<string, SElement>(GetNameFor(e), XMLSerializer.WrapXML(e))))
                .GetEnumerator();

        public XObject Unwrap() => xml;

        /// <summary>
        /// A child element without a meta Name cannot be mapped to a key and throws.
        /// </summary>
        private string GetNameFor(XElement element) => element.Attribute(XMLMeta.Name)?.Value ?? throw new XMLSerializationException("Every element inside an XML object must have a name");
    }
}
