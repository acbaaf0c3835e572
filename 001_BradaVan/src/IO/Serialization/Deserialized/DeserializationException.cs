using System.Runtime.Serialization;

namespace BradaVan.IO.Serialization.Deserialized;

/// <summary>
/// An exception thrown while deserializing .NET objects
/// </summary>
public class DeserializationException : SerializationException{
	/// <summary>
	/// Create a new <see cref="DeserializationException"/>
	/// </summary>
	/// <param name="message">The message</param>
	public DeserializationException(string message) : base(message) { }
}
