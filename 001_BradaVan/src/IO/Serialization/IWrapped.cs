namespace BradaVan.IO.Serialization;

/// <summary>
/// An element that wraps an instance of deserialized information
/// </summary>
/// <typeparam name="T">The type of the wrapped object</typeparam>
public interface IWrapped<T> {
	/// <summary>
	/// Unwrap this element
	/// </summary>
	/// <returns>The unwrapped element</returns>
	public abstract T Unwrap();
}
