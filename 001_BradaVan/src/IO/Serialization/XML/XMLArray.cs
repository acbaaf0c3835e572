/*
 * Presents an XElement as an SArray: the element name is the array type and each child element is
 * one item, so <List><Int32 .../></List> holds one item. Items are located by position among the
 * child elements. They are wrapped with XMLSerializer.WrapXML on read and converted with CreateXML
 * or ToXML on write. Attributes of the array element are not items.
 */
using BradaVan.Collections;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Linq;

namespace BradaVan.IO.Serialization.XML
{
    public class XMLArray : SArray, IWrapped<XObject>
    {
        private readonly XElement xml;

        public override string Type { get => xml.Name.LocalName; set => xml.Name = value ?? throw new ArgumentException("Null types are not supported"); }
        public override int Count => xml.Elements().Count();

        public XMLArray(string type = DefaultType)
        {
            xml = new XElement(type);
        }

        internal XMLArray(XElement xml)
        {
            this.xml = xml;
        }

        /// <summary>
        /// The source name, if any, goes into the meta Name attribute, which is how a parent object
        /// keys this child.
        /// </summary>
        public XMLArray(SArray array, string? name)
        {
            xml = new XElement(array.Type ?? DefaultType);
            if (name != null)
                xml.SetAttributeValue(XMLMeta.Name, name);
            foreach (var value in array)
                xml.Add(XMLSerializer.CreateXML(value, this));
        }

        public override int IndexOf(SElement item)
        {
            if (XMLSerializer.ToXML(item) is XElement itemXml)
            {
                int index = 0;
                foreach (var element in xml.Elements())
                {
                    // This is a reference comparison, so only an item that wraps one of this
                    // array's own child elements is found; a converted copy never matches.
                    if (itemXml == element) return index;
                    index++;
                }
            }
            return -1;
        }

        public override void Insert(int index, SElement item)
        {
            // Index 0 needs AddFirst because there is no previous sibling. Otherwise the item goes
            // after the element at index - 1, so index == Count appends and a larger index throws.
            if (index == 0)
            {
                xml.AddFirst(XMLSerializer.CreateXML(item));
                return;
            }
            if (index > 0)
                GetElementAt(index - 1).AddAfterSelf(XMLSerializer.CreateXML(item));
        }

        public override void RemoveAt(int index) => GetElementAt(index).Remove();

        public override SElement this[int index]
        {
            get => XMLSerializer.WrapXML(GetElementAt(index));
            // Adding the new node after the old one before removing it keeps the item's position.
            set
            {
                var current = GetElementAt(index);
                current.AddAfterSelf(XMLSerializer.ToXML(value));
                current.Remove();
            }
        }

        public override void Add(SElement item) => xml.Add(XMLSerializer.CreateXML(item, this));

        public override bool Contains(SElement item) => XMLSerializer.ToXML(item) is XElement itemXml && xml.Elements().Contains(itemXml);

        public override void CopyTo(SElement[] array, int arrayIndex)
        {
            int index = arrayIndex;
            foreach (var element in xml.Elements())
            {
                array[index] = XMLSerializer.WrapXML(element);
                index++;
            }
        }

        public override bool Remove(SElement item)
        {
            // Only an item whose node is a direct child of this element is removed.
            if (XMLSerializer.ToXML(item) is XElement itemXml && itemXml.Parent == xml)
            {
                itemXml.Remove();
                return true;
            }
            return false;
        }

        public override IEnumerator<SElement> GetEnumerator() => xml.Elements().Select(XMLSerializer.WrapXML).GetEnumerator();
        public XObject Unwrap() => xml;

        /// <summary>
        /// Skips index children and takes the next one; e.g. with three children, index 2 gives the
        /// third and index 3 throws IndexOutOfRangeException.
        /// </summary>
        private XElement GetElementAt(int index) => xml.Elements().Take(index..).FirstOrDefault() ?? throw new IndexOutOfRangeException(index.ToString());
    }
}
