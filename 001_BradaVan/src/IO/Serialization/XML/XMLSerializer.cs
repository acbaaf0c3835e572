/*
 * Converts between XML trees and the serializer's element model. WrapXML decides from the node
 * alone which wrapper fits. ToXML and CreateXML go the other way, the first reusing the node
 * behind an existing XML wrapper and the second building a new one. Reading parses a stream into
 * an XElement while dropping whitespace. Writing declares the meta namespace under the prefix m
 * for the duration of the write. The single Instance serves the FormatSerializer base, whose
 * ReadElement and ToString the static helpers call.
 */
using BradaVan.Extensions;
using System.Xml;
using System.Xml.Linq;

namespace BradaVan.IO.Serialization.XML
{
    public class XMLSerializer : FormatSerializer<XObject>
    {
        public static XMLSerializer Instance { get; } = new XMLSerializer();

        public static SElement Parse(string text) => Instance.ReadElement(text);
        public static SElement Parse(Stream stream) => Instance.ReadElement(stream);

        public static SElement ParseFile(string path)
        {
            // The file stream is disposed once parsing returns or throws.
            using var stream = File.OpenRead(path);
            return Parse(stream);
        }

        /// <summary>
        /// Dispatch order matters: a meta Value attribute makes an element a value even when it is
        /// named List, and IsArray is checked next, with an object as the fallback. An element
        /// named meta Value is an untyped value. Other namespaced names and attributes are
        /// rejected.
        /// </summary>
        public static SElement WrapXML(XObject input)
        {
            if (input is XAttribute attribute)
            {
                if (attribute.Name.Namespace == XNamespace.None)
                    return new XMLValue(attribute);
                throw new XMLSerializationException("Cannot wrap a XAttribute that is not in the default namespace");
            }
            if (input is XElement element)
            {
                if (element.Name.Namespace == XNamespace.None)
                {
                    if (element.Attribute(XMLMeta.Value) != null)
                        return new XMLValue(element);
                    else if (IsArray(element))
                        return new XMLArray(element);
                    else
                        return new XMLObject(element);
                }
                else if (element.Name == XMLMeta.Value)
                    return new XMLValue(element);
                throw new XMLSerializationException($"Unsupported XElement name: {element.Name}");
            }
            throw new XMLSerializationException("Unsupported XObject type: " + input.GetType().GetName());
        }

        /// <summary>
        /// Returns the node inside an existing XML wrapper rather than a copy, which lets XMLArray
        /// and XMLObject find and remove items by node identity.
        /// </summary>
        public static XObject ToXML(SElement element) => ToWrappedXML(element).Unwrap();

        /// <summary>
        /// Always builds new nodes. The name becomes the meta Name of arrays and objects or the key
        /// of a value, and parent only affects values.
        /// </summary>
        public static XObject CreateXML(SElement element, SElement? parent = null, string? name = null) => CreateWrappedXML(element, parent, name).Unwrap();

        public static IWrapped<XObject> ToWrappedXML(SElement element)
        {
            if (element is IWrapped<XObject> wrapper)
                return wrapper;
            return CreateWrappedXML(element);
        }

        public static IWrapped<XObject> CreateWrappedXML(SElement element, SElement? parent = null, string? name = null)
        {
            if (element.IsNull)
                throw new XMLSerializationException("Null elements are not supported by the XML serializer");
            if (element is SArray array)
                return new XMLArray(array, name);
            if (element is SObject obj)
                return new XMLObject(obj, name);
            if (element is SValue value)
                return new XMLValue(value, parent, name);
            throw new XMLSerializationException("Unsupported SElement type: " + element.GetType().GetName());
        }

        public static void WriteXML(SElement element, Stream stream) => Instance.WriteTo(ToXML(element), stream);
        public static string ToXMLString(SElement element) => Instance.ToString(element);

        /// <summary>
        /// An explicit meta Type attribute decides; without one, only an element named "List"
        /// counts as an array.
        /// </summary>
        public static bool IsArray(XElement element)
        {
            var elemTypeAttrib = element.Attribute(XMLMeta.ElemType);
            if (elemTypeAttrib != null)
                return elemTypeAttrib.Value == "Array";
            return InferElementIsArray(element.Name.LocalName);
        }

        public static bool InferElementIsArray(string objectType) => objectType == "List";

        private XMLSerializer() { }

        public override XObject ReadFrom(Stream stream)
        {
            try
            {
                // Whitespace between elements is dropped, so it never turns into text nodes in the
                // loaded tree.
                var settings = new XmlReaderSettings() { IgnoreWhitespace = true };
                using var reader = XmlReader.Create(stream, settings);
                return XElement.Load(reader);
            }
            catch (XmlException e)
            {
                // Parse errors are rethrown as XMLSerializationException with the XmlException as
                // the inner exception.
                throw new XMLSerializationException(e);
            }
        }

        public override SElement Wrap(XObject input) => WrapXML(input);
        public override IWrapped<XObject> Convert(SElement element) => ToWrappedXML(element);

        public override void WriteTo(XObject element, Stream stream)
        {
            var settings = new XmlWriterSettings() { Indent = true };
            if (element is XContainer container)
            {
                // Without this declaration LINQ to XML would generate its own prefix for the meta
                // attributes in the output.
                var metaAttribute = new XAttribute(XNamespace.Xmlns.GetName("m"), XMLMeta.NS.NamespaceName);
                // A tree parsed from written XML declares the prefix already.
                bool declare = (container as XElement)?.Attribute(metaAttribute.Name) == null;
                if (declare)
                    container.Add(metaAttribute);
                try
                {
                    using var writer = XmlWriter.Create(stream, settings);
                    container.WriteTo(writer);
                }
                finally
                {
                    // Removing the declaration in finally restores the caller's tree even when
                    // writing throws.
                    if (declare)
                        metaAttribute.Remove();
                }
            }
            else
            {
                // Attributes cannot be written as a document, so their string form is written as
                // raw text; the caller's stream stays open, as on the element path.
                using var writer = new StreamWriter(stream, leaveOpen: true);
                writer.Write(element.ToString());
            }
        }

        /// <summary>
        /// Stricter than XML names: the first character must be a letter or underscore and the rest
        /// letters, digits or underscores. So "item_2" passes, while "first-name", "2x" and ""
        /// fail, and such keys are stored as elements.
        /// </summary>
        public static bool IsValidAttributeName(string name)
        {
            if (name.Length == 0)
                return false;
            if (!char.IsLetter(name[0]) && name[0] != '_')
                return false;
            foreach (var c in name)
            {
                if (!char.IsLetterOrDigit(c) && c != '_')
                    return false;
            }
            return true;
        }
    }
}
