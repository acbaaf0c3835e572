using BradaVan.Extensions;

namespace BradaVan.IO.Serialization.Deserialized;

/// <summary>
/// A single .NET value of a type that <see cref="StringSerializer"/> supports
/// </summary>
public class DValue : SValue, IWrapped<object> {
	private readonly object value;

	public override string Value => StringSerializer.Serialize(value);
	public override string Type {
		get => value.GetType().GetActualType().GetName();
		set => throw new DeserializationException("The type of a deserialized value is immutable.");
	}

	public DValue(object value) {
		this.value = value;
	}
	public DValue(Type type, SValue value) : this(StringSerializer.Deserialize(type, value.Value) ?? throw new DeserializationException("Unable to deserialize a null value")) { }

	public object Unwrap() {
		return value;
	}
}
