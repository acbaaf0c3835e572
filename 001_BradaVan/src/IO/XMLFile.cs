/*
 * Reads and writes XML files in two forms. The non-generic XMLFile maps the parsed root object's
 * keys onto a DObject built over itself and saves by wrapping itself. XMLFile<T> instead keeps the
 * parsed data as a T in Content and saves that value. Both parse through XMLSerializer.Parse and
 * write with WriteXMLTo on an element from Deserializer.WrapObject.
 */
using BradaVan.Collections;
using BradaVan.Extensions;
using BradaVan.IO.Serialization;
using BradaVan.IO.Serialization.Deserialized;
using BradaVan.IO.Serialization.XML;
using System;
using System.IO;

#nullable enable
namespace BradaVan.IO
{

    [FileFormat("xml")]
    public class XMLFile : WritableFormattedFile
    {
        public XMLFile() : base() { }

        public XMLFile(string path, bool canCreate = false, bool recreateOnError = false, bool deleteBroken = false) : base(path, canCreate, recreateOnError, deleteBroken)
        {
        }

        public XMLFile(System.IO.Stream stream) : base(stream)
        {
        }

        protected override void Load(Stream stream)
        {
            SElement element = XMLSerializer.Parse(stream);
            if (element.IsObject)
            {
                // The DObject is built over this file instance, and each parsed value is assigned
                // through it by key.
                DObject obj = new DObject(this);
                foreach (string key in element.Keys)
                {
                    // A key that raises MemberNotFoundException is skipped, so extra keys in the
                    // XML do not fail the load and the remaining keys are still assigned.
                    try
                    {
                        obj[key] = element[key];
                    }
                    catch (MemberNotFoundException)
                    {
                    }
                }
            }
            else
            {
                // A root that is not an object, such as an array, aborts loading with an exception
                // naming the parsed element's type.
                throw new XMLSerializationException("Expected a XMLObject, got a " + element.GetType().GetName());
            }
        }

        protected override void Save(Stream stream)
        {
            Deserializer.WrapObject(this).WriteXMLTo(stream);
        }
    }
    [FileFormat("xml")]
    public class XMLFile<T> : WritableFormattedFile
    {
        public T Content { get; set; }
        /// <summary>
        /// Only this constructor sets Content directly. The path and stream constructors leave it
        /// to Load.
        /// </summary>
        public XMLFile(T content) : base()
        {
            Content = content;
        }

        public XMLFile(string path, bool canCreate = false, bool recreateOnError = false, bool deleteBroken = false) : base(path, canCreate, recreateOnError, deleteBroken)
        {
        }

        public XMLFile(Stream stream) : base(stream)
        {
        }

        protected override void Load(Stream stream)
        {
            // The whole parsed root is converted to T.
            Content = XMLSerializer.Parse(stream).ToObject<T>();
        }

        protected override void Save(Stream stream)
        {
            // A null Content throws InvalidOperationException. SaveTo does not convert this
            // exception to IOException.
            if(Content != null)
            {
                Deserializer.WrapObject(Content).WriteXMLTo(stream);
            }
            else
            {
                throw new InvalidOperationException("Cannot save a XMLFile with null content");
            }
        }
    }
}
