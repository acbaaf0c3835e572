using System.Runtime.Serialization;

namespace BradaVan.IO.Serialization.JSON;

/// <summary>
/// An exception thrown while serializing to/from JSON
/// </summary>
public class JSONSerializationException : SerializationException {
	public JSONSerializationException(string message) : base(message) {
	}
	/// <summary>
	/// The message is fixed, and the original parse error is kept as the inner exception.
	/// </summary>
	public JSONSerializationException(Exception innerException) : base("Exception during JSON serialization", innerException) {
	}
}
