/*
 * Reports XML serializer failures as a SerializationException, carrying either a message or the
 * causing exception, such as an XmlException from parsing.
 */
using System.Runtime.Serialization;

namespace BradaVan.IO.Serialization.XML
{
    public class XMLSerializationException : SerializationException
    {
        public XMLSerializationException(string message) : base(message) { }
        public XMLSerializationException(Exception innerException) : base("Exception during XML serialization", innerException) { }
    }
}
