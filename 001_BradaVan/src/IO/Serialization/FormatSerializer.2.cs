using BradaVan.Extensions;

namespace BradaVan.IO.Serialization;

/// <summary>
/// Serializer for a particular serialization format
/// </summary>
public abstract partial class FormatSerializer<T>{
	/// <summary>
	/// Read an instance of the object type<br/>
	/// The output is wrapped in the <see cref="SElement"/> type
	/// </summary>
	/// <param name="stream">The stream to read the object from</param>
	/// <returns>The serialized <see cref="SObject"/></returns>
	public virtual SElement Read(Stream stream) {
		T element = ReadFrom(stream);
		return Wrap(element);
	}
	/// <summary>
	/// The file is disposed as soon as Read returns, so ReadFrom must finish with the stream before
	/// returning.
	/// </summary>
	public virtual SElement Read(string filepath) {
		using var input = File.OpenRead(filepath);
		return Read(input);
	}

	/// <summary>
	/// Read an instance of the object type
	/// </summary>
	/// <param name="stream">The stream to read the object from</param>
	/// <returns>An instance of the object type</returns>
	public abstract T ReadFrom(Stream stream);

	/// <summary>
	/// Wrap a serialized form into a <see cref="SElement"/>
	/// </summary>
	/// <param name="input">The element to wrap</param>
	/// <returns>The <see cref="SElement"/></returns>
	public abstract SElement Wrap(T input);

	/// <summary>
	/// Convert a <see cref="SElement"/> to the serialized form
	/// </summary>
	/// <param name="element">The element to convert</param>
	/// <returns>The serialized instance</returns>
	public abstract IWrapped<T> Convert(SElement element);

	/// <summary>
	/// Write an element to a stream
	/// </summary>
	/// <param name="element">The object to serialize</param>
	/// <param name="stream">The stream to write the serialized instance to</param>
	public abstract void WriteTo(T element, Stream stream);

	/// <summary>
	/// Write an element to a stream
	/// </summary>
	/// <param name="element">The element to serialize</param>
	/// <param name="stream">The stream to write the serialized instance to</param>
	public virtual void Write(SElement element, Stream stream) {
		// Convert comes first, so WriteTo only ever receives the native form of this format.
		T item = Convert(element).Unwrap();
		WriteTo(item, stream);
	}

	public virtual void Write(SElement element, string filepath) {
		// File.Create replaces the content of an existing file.
		using var output = File.Create(filepath);
		Write(element, output);
	}

	/// <summary>
	/// Convert an element to the serialized format and write it as a string
	/// </summary>
	/// <param name="element">The element to serialize</param>
	/// <returns>The serialized element</returns>
	public virtual string ToString(SElement element) {
		// WriteTo must not close the stream, because it is read back into a string afterwards.
		MemoryStream stream = new();
		Write(element, stream);
		return stream.AsString();
	}

	/// <summary>
	/// Read a string into a structure
	/// </summary>
	/// <param name="text">The text to read</param>
	/// <returns>The <see cref="SElement"/></returns>
	public virtual SElement ReadElement(string text) {
		MemoryStream stream = new(text.Bytes());
		return Read(stream);
	}

	/// <summary>
	/// Read a stream into a structure
	/// </summary>
	/// <param name="stream">The stream to read</param>
	/// <returns>The <see cref="SElement"/></returns>
	public virtual SElement ReadElement(Stream stream) {
		return Read(stream);
	}
}
