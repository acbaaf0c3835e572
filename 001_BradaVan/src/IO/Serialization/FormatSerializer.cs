/*
 * Adds text and string helpers to a generic serializer whose stream-level reading and writing are
 * declared elsewhere in the class. Text input is encoded as UTF-8 bytes before being read from a
 * stream. An SElement is converted to a wrapper of T before writing, and output is read back as
 * UTF-8 text.
 */
using System;
using System.IO;
using System.Text;

#nullable enable

namespace BradaVan.IO.Serialization
{
    public abstract partial class FormatSerializer<T>
    {
        public T ReadFrom(string text)
        {
            // The in-memory stream holds exactly the UTF-8 bytes of the text, so the stream reader
            // sees the text's full content.
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(text)))
            {
                return ReadFrom(stream);
            }
        }
        public void WriteTo(SElement element, Stream stream)
        {
            // An element that already wraps a T is written directly, so Convert only runs for
            // elements of another kind.
            if (element is not IWrapped<T> wrapped)
            {
                wrapped = Convert(element);
            }
            WriteTo(wrapped.Unwrap(), stream);
        }

        public string ToString(T element)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                WriteTo(element, ms);
                // Writing leaves the position at the end, so without the rewind ReadToEnd would
                // return nothing.
                ms.Position = 0;
                using (StreamReader reader = new StreamReader(ms, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
