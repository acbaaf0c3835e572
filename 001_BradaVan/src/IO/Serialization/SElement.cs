using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using BradaVan.Extensions;
using BradaVan.IO.Serialization.Deserialized;
using BradaVan.IO.Serialization.JSON;
using BradaVan.IO.Serialization.XML;
using BradaVan.Security;
using BradaVan.Visual;

namespace BradaVan.IO.Serialization
{
    /// <summary>
    /// Base class for deserialized data which can be either objects or arrays and serialized/deserialized as XML or JSON.
    /// </summary>
    public abstract class SElement
    {
        /// <summary>
        /// Gets or sets the type name of this element.
        /// </summary>
        public abstract string Type
        {
            // Derived classes decide the type name; Is compares it against the name of a CLR type,
            // so the name must follow the same naming scheme.
            get;
            set;
        }

        /// <summary>
        /// Deserializes a C# object into a <see cref="SElement" />.
        /// </summary>
        public static SElement FromObject(object obj)
        {
            // Null is passed on to the wrapper unchanged, so Set(name, null) relies on it to build
            // a null element.
            return Deserializer.WrapObject(obj);
        }

        /// <summary>
        /// Deserializes a XML text into a <see cref="SElement" />.
        /// </summary>
        public static SElement ParseXML(string text)
        {
            // The XML entry points return the root of the parsed tree. Any parse error comes from
            // the XML serializer, not from this class.
            return XMLSerializer.Parse(text);
        }

        /// <summary>
        /// Deserializes a XML string from a stream into a <see cref="SElement" />.
        /// </summary>
        public static SElement ParseXML(Stream stream)
        {
            // The stream is read by the XML serializer; this method neither resets its position
            // nor disposes it.
            return XMLSerializer.Parse(stream);
        }

        /// <summary>
        /// Deserializes a JSON text into a <see cref="SElement" />.
        /// </summary>
        public static SElement ParseJSON(string text)
        {
            // The JSON entry points mirror the XML ones, so a tree parsed from JSON can be written
            // back out as XML, and the reverse.
            return JSONSerializer.Parse(text);
        }

        /// <summary>
        /// Deserializes a JSON string from a stream into a <see cref="SElement" />.
        /// </summary>
        public static SElement ParseJSON(Stream stream)
        {
            // The stream is read by the JSON serializer; this method neither resets its position
            // nor disposes it.
            return JSONSerializer.Parse(stream);
        }

        #region Meta (common)
        /// <summary>
        /// Determines whether this element is an object or array that cannot be modified.
        /// </summary>
        public bool IsReadOnly => false;

        /// <summary>
        /// Determines whether this element is a null object.
        /// </summary>
        public virtual bool IsNull => false;

        /// <summary>
        /// Determines whether this element is an object (it can contain keys with elements).
        /// </summary>
        public virtual bool IsObject => false;

        /// <summary>
        /// Determines whether this element is an array (it contains a sequence of elements).
        /// </summary>
        public virtual bool IsArray => false;

        /// <summary>
        /// Determines whether this element contains a value.
        /// </summary>
        public virtual bool IsValue => false;

        /// <summary>
        /// Retrieves the value of this <see cref="SElement" /> as a string.
        /// </summary>
        public virtual string Value => throw new SerializationException("Expected either SValue or STypedValue, found " + GetType().Name);

        /// <summary>
        /// Retrieves an enumerable of all the keys in this <see cref="SElement" />.
        /// </summary>
        public virtual ICollection<string> Keys => throw NotSupportedError(nameof(Keys));

        /// <summary>
        /// Retrieves an enumerable of all the values in this <see cref="SElement" />.
        /// </summary>
        public virtual ICollection<SElement> Values => throw NotSupportedError(nameof(Values));

        /// <summary>
        /// Retrieves the number of items in this <see cref="SElement" />.
        /// </summary>
        public virtual int Count => throw NotSupportedError(nameof(Count));


        /// <summary>
        /// Removes all elements from this <see cref="SElement" />.
        /// </summary>
        public virtual void Clear() => throw new SerializationException("Expected either SObject or SArray, found " + GetType().Name);
        #endregion Meta

        #region Base ops
        /// <summary>
        /// Converts this <see cref="SElement" /> to its XML representation.
        /// </summary>
        public override string ToString() => ToXMLString();
        #endregion Base ops

        #region Objects
        /// <summary>
        /// Adds the specified value to this <see cref="SObject" /> with the specified key.
        /// </summary>
        public virtual void Add(string name, SElement value) => throw NotSupportedError(nameof(Add));

        /// <summary>
        /// Determines whether this <see cref="SElement" /> contains the specified key.
        /// </summary>
        public virtual bool ContainsKey(string name) => throw NotSupportedError(nameof(ContainsKey));

        /// <summary>
        /// Removes the value with the specified key from this <see cref="SElement" />.
        /// </summary>
        public virtual bool Remove(string name) => throw NotSupportedError(nameof(Remove));

        /// <summary>
        /// Gets the value with the specified key.
        /// </summary>
        public virtual bool TryGetValue(string name, [MaybeNullWhen(false)] out SElement value) => throw NotSupportedError(nameof(TryGetValue));

        /// <summary>
        /// Gets the value with the specified key and casts it into a C# object.
        /// </summary>
        public bool TryGetValue<T>(string name, [MaybeNullWhen(false)] out T value)
        {
            // This overload goes through the virtual TryGetValue, so on a value or array it throws
            // instead of returning false. Only a missing key yields false.
            if (TryGetValue(name, out var element))
            {
                // A conversion failure is thrown, not reported as false. False only ever means the
                // key is absent.
                value = element.ToObject<T>();
                return true;
            }
            // On a missing key, value is left at default, which for a value type T is zero and not
            // null.
            value = default;
            return false;
        }

        /// <summary>
        /// Gets the value with the specified key and casts it into a C# object.
        /// </summary>
        public T Get<T>(string name) => this[name].ToObject<T>();

        /// <summary>
        /// Gets the value with the specified key if it exists, otherwise returns a provided default value.
        /// </summary>
        public T Get<T>(string name, T defaultValue) => TryGetValue<T>(name, out var value) ? value : defaultValue;

        /// <summary>
        /// Adds or replaces the specified value with the specified key.
        /// </summary>
        public void Set(string name, object? value) => this[name] = FromObject(value);

        /// <summary>
        /// Gets or sets the value associated with the specified key within this <see cref="SElement" />.
        /// </summary>
        public virtual SElement this[string name]
        {
            // Both accessors throw by default, so Get<T>(name) and Set on an element that is not
            // an object fail with the "not supported" message. The message names this indexer.
            get => throw NotSupportedError("this[name]");
            set => throw NotSupportedError("this[name]");
        }

        /// <inheritdoc />
        public bool Remove(KeyValuePair<string, SElement> item) => Remove(item.Key);

        /// <inheritdoc />
        public virtual void Add(KeyValuePair<string, SElement> item) => Add(item.Key, item.Value);

        /// <inheritdoc />
        public virtual bool Contains(KeyValuePair<string, SElement> item) => ContainsKey(item.Key);

        /// <inheritdoc />
        public virtual void CopyTo(KeyValuePair<string, SElement>[] array, int arrayIndex) => throw new InvalidOperationException();

        /// <inheritdoc cref="SObject.GetEnumerator"/>
        /// <seealso cref="SObject.GetEnumerator"/>
        public virtual SObject AsObject() => throw NotSupportedError(nameof(AsObject));
        #endregion Objects

        #region Arrays
        /// <summary>
        /// Searches for the specified item and returns the zero-based index of the first occurrence within the entire <see cref="SArray" />.
        /// </summary>
        public virtual int IndexOf(SElement item) => throw NotSupportedError(nameof(IndexOf));

        /// <summary>
        /// Inserts an item to the <see cref="SArray" /> at the specified index. 
        /// </summary>
        public virtual void Insert(int index, SElement item) => throw NotSupportedError(nameof(Insert));

        /// <summary>
        /// Removes the <see cref="SElement" /> at the specified index of the <see cref="SArray" />.
        /// </summary>
        public virtual void RemoveAt(int index) => throw NotSupportedError(nameof(RemoveAt));

        /// <summary>
        /// Gets or sets the value at the specified index of the <see cref="SArray" />.
        /// </summary>
        public virtual SElement this[int index]
        {
            // The index accessors also throw by default. Only array elements are expected to
            // override them.
            get => throw NotSupportedError("this[index]");
            set => throw NotSupportedError("this[index]");
        }

        /// <inheritdoc />
        public virtual void Add(SElement item) => throw NotSupportedError(nameof(Add));

        /// <inheritdoc />
        public virtual bool Contains(SElement item) => throw NotSupportedError(nameof(Contains));

        /// <inheritdoc />
        public virtual void CopyTo(SElement[] array, int arrayIndex) => throw NotSupportedError(nameof(CopyTo));

        /// <inheritdoc />
        public virtual bool Remove(SElement item) => throw NotSupportedError(nameof(Remove));

        /// <inheritdoc cref="SArray.GetEnumerator"/>
        /// <seealso cref="SArray.GetEnumerator"/>
        public virtual SArray AsArray() => throw NotSupportedError(nameof(AsArray));
        #endregion Arrays

        #region Conversions
        /// <summary>
        /// Determines whether this <see cref="SElement" /> is a certain type.
        /// </summary>
        public bool Is(Type type) => Type == type.GetName();

        /// <summary>
        /// Converts this <see cref="SElement" /> to an object.
        /// </summary>
        public object? ToObject(Type type) => Deserializer.Deserialize(type, this);

        /// <summary>
        /// Converts this <see cref="SElement" /> to an object.
        /// </summary>
        public T? ToObject<T>() => Deserializer.Deserialize<T>(this);

        /// <summary>
        /// Serializes this <see cref="SElement" /> to a XML stream.
        /// </summary>
        public void WriteXMLTo(Stream stream) => XMLSerializer.WriteXML(this, stream);

        /// <summary>
        /// Serializes this <see cref="SElement" /> to a XML string.
        /// </summary>
        public string ToXMLString() => XMLSerializer.ToXMLString(this);

        /// <summary>
        /// Serializes this <see cref="SElement" /> to a JSON stream.
        /// </summary>
        public void WriteJSONTo(Stream stream) => JSONSerializer.WriteJSON(this, stream);

        /// <summary>
        /// Serializes this <see cref="SElement" /> to a JSON string.
        /// </summary>
        public string ToJSONString() => JSONSerializer.ToJSONString(this);

        /// <summary>
        /// The exception names the concrete runtime type, so the message tells which subclass
        /// lacked the member.
        /// </summary>
        private SerializationException NotSupportedError(string methodName) => new SerializationException($"Method {methodName} is not supported by " + GetType().Name);
        #endregion Conversions

        #region Constructors
        /// <summary>
        /// Wraps a string value into a deserialized type.
        /// </summary>
        public static implicit operator SElement(string value) => new DValue(value);

        /// <summary>
        /// Wraps a bool value into a deserialized type.
        /// </summary>
        public static implicit operator SElement(bool value) => new DValue(value);

        /// <summary>
        /// Wraps a byte value into a deserialized type.
        /// </summary>
        public static implicit operator SElement(byte value) => new DValue(value);

        /// <summary>
        /// Wraps a sbyte value into a deserialized type.
        /// </summary>
        public static implicit operator SElement(sbyte value) => new DValue(value);

        /// <summary>
        /// Wraps a short value into a deserialized type.
        /// </summary>
        public static implicit operator SElement(short value) => new DValue(value);

        /// <summary>
        /// Wraps a ushort value into a deserialized type.
        /// </summary>
        public static implicit operator SElement(ushort value) => new DValue(value);

        /// <summary>
        /// Wraps a int value into a deserialized type.
        /// </summary>
        public static implicit operator SElement(int value) => new DValue(value);

        /// <summary>
        /// Wraps a uint value into a deserialized type.
        /// </summary>
        public static implicit operator SElement(uint value) => new DValue(value);

        /// <summary>
        /// Wraps a long value into a deserialized type.
        /// </summary>
        public static implicit operator SElement(long value) => new DValue(value);

        /// <summary>
        /// Wraps a ulong value into a deserialized type.
        /// </summary>
        public static implicit operator SElement(ulong value) => new DValue(value);

        /// <summary>
        /// Wraps a float value into a deserialized type.
        /// </summary>
        public static implicit operator SElement(float value) => new DValue(value);

        /// <summary>
        /// Wraps a double value into a deserialized type.
        /// </summary>
        public static implicit operator SElement(double value) => new DValue(value);

        /// <summary>
        /// Wraps a enum value into a deserialized type.
        /// </summary>
        public static implicit operator SElement(Enum value) => new DValue(value);

        /// <summary>
        /// Wraps a Bitset8 value into a deserialized type.
        /// </summary>
        public static implicit operator SElement(Bitset8 value) => new DValue(value);

        /// <summary>
        /// Wraps a Bitset16 value into a deserialized type.
        /// </summary>
        public static implicit operator SElement(Bitset16 value) => new DValue(value);

        /// <summary>
        /// Wraps a Bitset32 value into a deserialized type.
        /// </summary>
        public static implicit operator SElement(Bitset32 value) => new DValue(value);

        /// <summary>
        /// Wraps a Bitset64 value into a deserialized type.
        /// </summary>
        public static implicit operator SElement(Bitset64 value) => new DValue(value);

        /// <summary>
        /// Wraps a Guid value into a deserialized type.
        /// </summary>
        public static implicit operator SElement(Guid value) => new DValue(value);

        /// <summary>
        /// Wraps a Uri value into a deserialized type.
        /// </summary>
        public static implicit operator SElement(Uri value) => new DValue(value);

        /// <summary>
        /// Wraps a Version value into a deserialized type.
        /// </summary>
        public static implicit operator SElement(Version value) => new DValue(value);

        /// <summary>
        /// Wraps a VersionInfo value into a deserialized type.
        /// </summary>
        public static implicit operator SElement(VersionInfo value) => new DValue(value);

        /// <summary>
        /// Wraps a TimeSpan value into a deserialized type.
        /// </summary>
        public static implicit operator SElement(TimeSpan value) => new DValue(value);

        /// <summary>
        /// Wraps a DateTime value into a deserialized type.
        /// </summary>
        public static implicit operator SElement(DateTime value) => new DValue(value);

        /// <summary>
        /// Wraps a Color value into a deserialized type.
        /// </summary>
        public static implicit operator SElement(System.Drawing.Color value) => new DValue(value);

        /// <summary>
        /// Wraps a AESKey value into a deserialized type.
        /// </summary>
        public static implicit operator SElement(AESKey value) => new DValue(value);

        /// <summary>
        /// Wraps a ProxyAESKey value into a deserialized type.
        /// </summary>
        public static implicit operator SElement(ProxyAESKey value) => new DValue(value);

        /// <summary>
        /// Wraps a RSAPublicKey value into a deserialized type.
        /// </summary>
        public static implicit operator SElement(RSAPublicKey value) => new DValue(value);

        /// <summary>
        /// Wraps a RSAPrivateKey value into a deserialized type.
        /// </summary>
        public static implicit operator SElement(RSAPrivateKey value) => new DValue(value);

        /// <summary>
        /// Wraps a Secret value into a deserialized type.
        /// </summary>
        public static implicit operator SElement(Secret value) => new DValue(value);
        #endregion Constructors
    }
}
