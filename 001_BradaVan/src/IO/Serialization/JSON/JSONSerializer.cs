using BradaVan.Extensions;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BradaVan.IO.Serialization.JSON;

/// <summary>
/// The serializer for JSON format
/// </summary>
public class JSONSerializer : FormatSerializer<JsonNode> {
	/// <summary>
	/// There is one shared instance, and the private constructor prevents others.
	/// </summary>
	public static JSONSerializer Instance { get; } = new JSONSerializer();
	/// <summary>
	/// Parse a JSON string
	/// </summary>
	/// <param name="text">The text to parse</param>
	/// <returns>The parsed structure</returns>
	public static SElement Parse(string text) {
		return Instance.ReadElement(text);
	}
	/// <summary>
	/// Parse data from a stream
	/// </summary>
	/// <param name="stream">The stream to parse</param>
	/// <returns>The parsed structure</returns>
	public static SElement Parse(Stream stream) {
		return Instance.ReadElement(stream);
	}
	/// <summary>
	/// Parse data from a file
	/// </summary>
	/// <param name="path">The data file to parse from</param>
	/// <returns>The parsed structure</returns>
	public static SElement ParseFile(string path) {
		using var input = File.OpenRead(path);
		return Parse(input);
	}

	/// <summary>
	/// Wrap a parsed JSON structure so it can be used as an <see cref="SElement"/>
	/// </summary>
	/// <param name="input">The structure to wrap</param>
	/// <returns>The wrapped structure</returns>
	/// <exception cref="JSONSerializationException"></exception>
	public static SElement WrapJSON(JsonNode input) {
		// JsonObjects can stand for more than plain objects. A Value attribute is checked first
		// and makes a value, an ElemType of "Array" makes an array, and only the rest become plain
		// objects.
		if(input is JsonValue jsonValue) {
			return new JSONValue(jsonValue);
		} else if (input is JsonArray jsonArray) {
			return new JSONArray(jsonArray);
		} else if(input is JsonObject jsonObject) {
			if(jsonObject[JSONMeta.Value] is not null) {
				//Value objects
				return new JSONValue(jsonObject);
			} else if(jsonObject[JSONMeta.ElemType]?.AsValue().ToString() == "Array") {
				//Array objects
				return new JSONArray(jsonObject);
			} else {
				//Regular object
				return new JSONObject(jsonObject);
			}
		} else {
			throw new JSONSerializationException("Unsupported JsonNode type: " + input.GetType().GetName());
		}
	}
	/// <summary>
	/// Convert an element to the JSON form
	/// </summary>
	/// <param name="element">The element to convert</param>
	/// <returns>The wrapped element</returns>
	/// <exception cref="JSONSerializationException"></exception>
	public static IWrapped<JsonNode> ToWrappedJSON(SElement element) {
		// Elements already backed by JSON are returned without copying. Everything else is rebuilt
		// as a new JSON tree.
		if(element is IWrapped<JsonNode> obj) {
			return obj;
		} else {
			return CreateWrappedJSON(element);
		}
	}
	/// <summary>
	/// Create a new JSON element
	/// </summary>
	/// <param name="element">The element to create</param>
	/// <param name="parent">The parent element, if any</param>
	/// <returns>The new element</returns>
	/// <exception cref="JSONSerializationException"></exception>
	public static IWrapped<JsonNode> CreateWrappedJSON(SElement element, SElement? parent = null) {
		// A null element cannot be written, and this includes nested children, since objects and
		// arrays build them through here.
		if(element.IsNull) {
			throw new JSONSerializationException("Null elements are not supported by the JSON serializer");
		} else if(element is SArray array) {
			return new JSONArray(array);
		} else if(element is SObject obj) {
			return new JSONObject(obj);
		} else if(element is SValue value) {
			// The parent decides whether the value keeps its type data.
			return new JSONValue(value, parent);
		} else {
			throw new JSONSerializationException("Unsupported SElement type: " + element.GetType().GetName());
		}
	}
	/// <summary>
	/// Convert an element to the JSON form
	/// </summary>
	/// <param name="element">The element to convert</param>
	/// <returns>The unwrapped element</returns>
	/// <exception cref="JSONSerializationException"></exception>
	public static JsonNode ToJSON(SElement element) {
		return ToWrappedJSON(element).Unwrap();
	}
	/// <summary>
	/// Create a new JSON element
	/// </summary>
	/// <param name="element">The element to create</param>
	/// <param name="parent">The parent element, if any</param>
	/// <returns>The new element</returns>
	/// <exception cref="JSONSerializationException"></exception>
	public static JsonNode CreateJSON(SElement element, SElement? parent = null) {
		return CreateWrappedJSON(element, parent).Unwrap();
	}

	/// <summary>
	/// Write an element to a stream
	/// </summary>
	/// <param name="element">The element to write</param>
	/// <param name="stream">The stream to write the data to</param>
	public static void WriteJSON(SElement element, Stream stream) {
		Instance.WriteTo(ToJSON(element), stream);
	}
	/// <summary>
	/// Convert an element to a JSON string
	/// </summary>
	/// <param name="element">The element to convert</param>
	/// <returns>The JSON string</returns>
	public static string ToJSONString(SElement element) {
		return Instance.ToString(element);
	}

	/// <summary>
	/// Is this represents an <see cref="SArray"/>
	/// </summary>
	public static bool IsArray(JsonNode element) {
		// This must agree with the array rule in WrapJSON, so that both classify the same nodes
		// alike.
		if(element is JsonArray){
			return true;
		}else if(element is JsonObject obj) {
			return obj[JSONMeta.ElemType]?.AsValue().ToString() == "Array";
		}else {
			return false;
		}
	}

	private JSONSerializer() { }

	public override JsonNode ReadFrom(Stream stream) {
		try {
			// JsonNode.Parse returns null for a literal null document, which is reported as an
			// error. Only JsonException is wrapped, and other exceptions pass through.
			return (JsonNode.Parse(stream) ?? throw new JSONSerializationException("Unable to parse input JSON"));
		} catch(JsonException ex) {
			throw new JSONSerializationException(ex);
		}
	}
	public override SElement Wrap(JsonNode input) {
		return WrapJSON(input);
	}
	public override IWrapped<JsonNode> Convert(SElement element) {
		return ToWrappedJSON(element);
	}
	public override void WriteTo(JsonNode element, Stream stream) {
		// Disposing the Utf8JsonWriter flushes the output but leaves the stream open for the
		// caller.
		using var output = new Utf8JsonWriter(stream, new JsonWriterOptions() { Indented = true });
		element.WriteTo(output);
	}
}
