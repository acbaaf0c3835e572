/*
 * Stands for a null element: IsNull is true, Type is null, unwrapping gives null, and setting Type
 * throws.
 */
namespace BradaVan.IO.Serialization.Deserialized;

/// <summary>
/// The null value
/// </summary>
public class DNull : SElement, IWrapped<object?> {
	public override bool IsNull => true;
	public override string? Type {
		get => null;
		set => throw new DeserializationException("Cannot set the type of null");
	}

	public object? Unwrap() {
		return null;
	}
}
