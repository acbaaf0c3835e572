using System.Text.Json;
using System.Text.Json.Nodes;

namespace BradaVan.IO.Serialization.JSON;

/// <summary>
/// A primitive value represented in JSON
/// </summary>
/// <remarks>
/// These can include:
/// <list type="bullet">
/// Numbers: <code>42</code>
/// <br/>
/// Booleans: <code>true</code>
/// <br/>
/// Strings: <code>"Hi there"</code>
/// </list>
/// </remarks>
public class JSONValue : SValue, IWrapped<JsonNode> {
	/// <summary>
	/// The result always keeps type data, because the value is stored as an object with Type and
	/// Value attributes.
	/// </summary>
	public static JSONValue Typed(object value){
		return new JSONValue(value, true);
	}
	private static JsonValue AsValue(string? value) {
		return JsonValue.Create(value) ?? throw new JSONSerializationException("Invalid JSON value");
	}
	private static JsonObject AsObject(string? value, string? type) {
		return new JsonObject() {
			[JSONMeta.Type] = type,
			[JSONMeta.Value] = value,
		};
	}
	/// <summary>
	/// A value-only element<br/>
	/// This one has no type data, unless the <paramref name="value"/> is <see langword="null"/>
	/// </summary>
	private readonly JsonValue? value;
	/// <summary>
	/// An element with a value and type data<br/>
	/// This might be a primitive type that needs type information<br/>
	/// If a value isn't needed, and the type is primitive, maybe use <seealso cref="value"/>
	/// </summary>
	private readonly JsonObject? obj;

	public override string Value {
		// A plain value is tried first, then the Value attribute of a typed object.
		get => value?.ToString()
			?? obj?[JSONMeta.Value]?.AsValue().ToString()
			?? throw new JSONSerializationException("A value object should have a \"Value\" meta-attribute");
	}
	/// <summary>
	/// Type data is only available if the type is non-primitive
	/// </summary>
	public override string? Type {
		// Plain values carry no type data, so this is null for them.
		get => obj?[JSONMeta.Type]?.AsValue().ToString();
		set => throw new JSONSerializationException("Cannot change the type of a JSONValue");
	}

	/// <summary>
	/// Create a new JSON value
	/// </summary>
	/// <param name="value">The value the element will hold</param>
	/// <param name="typed">Whether to ensure there is type data</param>
	public JSONValue(object value, bool typed = false) : this(StringSerializer.Serialize(value), value.GetType().Name, typed) { }
	/// <summary>
	/// Create a new JSON value
	/// </summary>
	/// <param name="value">The value the element will hold</param>
	/// <param name="type">The type of the value, if known</param>
	/// <param name="includeType">Whether or not to ensure there is type data</param>
	public JSONValue(string value, string? type = null, bool includeType = false) {
		// Type data is kept only when it is asked for and a type is known. Otherwise the text is
		// stored as a JSON string, so ("42", "Int32", false) is written as "42" in quotes, not as
		// a number.
		if(includeType && type is not null) {
			this.value = null;
			this.obj = AsObject(value, type);
		} else {
			this.value = AsValue(value);
			this.obj = null;
		}
	}
	// Functional constructors
	/// <summary>
	/// Copy the data from an <see cref="SValue"/>
	/// </summary>
	/// <param name="value">The element to copy</param>
	/// <param name="parent">The parent element: values of a dictionary keep their type data</param>
	public JSONValue(SValue value, SElement? parent = null) : this(value.Value, value.Type, value is not Deserialized.DValue || (parent as SObject)?.IsDict == true) { }
	/// <summary>
	/// This wraps the node without copying it.
	/// </summary>
	internal JSONValue(JsonValue value) {
		this.value = value;
		this.obj = null;
	}
	internal JSONValue(JsonObject obj) {
		this.value = null;
		this.obj = obj;
	}
	public JsonNode Unwrap() {
		// Every constructor sets exactly one of value and obj, so the final branch is reached only
		// if that rule breaks.
		if(value is not null) {
			return value;
		} else if(obj is not null) {
			return obj;
		} else {
			throw new JSONSerializationException("Tried to unwrap a JSONValue without either an attached value or object");
		}
	}

	public override string ToString() {
		return ToJSONString();
	}
}
