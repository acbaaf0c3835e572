/*
 * Exposes a System.Text.Json JsonObject as an SObject, reading from and writing to the live node.
 * Keys beginning with two underscores are reserved for metadata. They are hidden from Keys, Values
 * and enumeration, and rejected by writes. Type and IsDict are stored only when they differ from
 * DefaultType and from InferIsDict(Type). Children are stored through JSONSerializer.CreateJSON
 * with this object as parent, and read back through WrapJSON.
 */
using BradaVan.Extensions;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Nodes;

namespace BradaVan.IO.Serialization.JSON;

/// <summary>
/// An object represented in JSON
/// </summary>
public class JSONObject : SObject, IWrapped<JsonNode>{
	private readonly JsonObject obj;

	private static bool IsValidKey(string key) {
		return !key.StartsWith("__");
	}

	/// <summary>
	/// A missing type entry reads as DefaultType, and setting DefaultType deletes the entry. Null
	/// throws ArgumentException.
	/// </summary>
	public override string? Type {
		get => obj[JSONMeta.Type]?.AsValue().ToString() ?? DefaultType;
		set {
			if(value is null) {
				throw new ArgumentException("Null types are not supported");
			} else if(value == DefaultType) {
				obj.Remove(JSONMeta.Type);
			} else {
				obj[JSONMeta.Type] = value;
			}
		}
	}
	/// <summary>
	/// An explicit element-type entry wins: DefaultType means a dictionary, and any other string
	/// means not one. Without the entry, the answer is inferred from Type.
	/// </summary>
	public override bool IsDict {
		get {
			string? elemType = obj[JSONMeta.ElemType]?.AsValue().ToString();
			if(elemType is not null) {
				return elemType == DefaultType;
			}
			return InferIsDict(Type);
		}
		set {
			// When the value matches the inference, null is stored, and the getter treats a null
			// entry as absent.
			if(value == (InferIsDict(Type))) {
				obj[JSONMeta.ElemType] = null;
			} else {
				obj[JSONMeta.ElemType] = value ? DefaultType : "Object";
			}
		}
	}
	/// <summary>
	/// Reserved keys and null-valued properties are both left out, so a JSON null member is
	/// invisible here.
	/// </summary>
	public override ICollection<string> Keys {
		get {
			var keys = new List<string>();

			foreach((string? key, JsonNode? value) in obj) {
				if(IsValidKey(key) && value is not null) {
					keys.Add(key);
				}
			}
			return keys.AsReadOnly();
		}
	}
	public override ICollection<SElement> Values {
		get {
			var vals = new List<SElement>();
			foreach((string key, JsonNode? value) in obj) {
				if(IsValidKey(key) && value is not null) {
					vals.Add(JSONSerializer.WrapJSON(value));
				}
			}
			return vals.AsReadOnly();
		}
	}

	/// <summary>
	/// Create a new JSON object
	/// </summary>
	public JSONObject(string type = "Dictionary") {
		obj = new JsonObject();
		if(type != DefaultType) {
			obj[JSONMeta.Type] = type;
		}
	}
	/// <summary>
	/// Create a JSON object from an existing JSONObject
	/// </summary>
	/// <param name="obj">The object to wrap</param>
	internal JSONObject(JsonObject obj) {
		this.obj = obj;
	}
	/// <summary>
	/// Create a JSON object from a structure
	/// </summary>
	/// <param name="obj">The structure to copy</param>
	public JSONObject(SObject obj) {
		//Copy the data
		this.obj = new JsonObject();
		string valType = obj.Type ?? DefaultType;
		if(valType != DefaultType) {
			// The type entry must be written before the IsDict check below, because InferIsDict
			// reads this object's Type.
			this.obj[JSONMeta.Type] = valType;
		}
		if(obj.IsDict != InferIsDict(Type)) {
			this.obj[JSONMeta.ElemType] = obj.IsDict ? DefaultType : "Object";
		}

		//Copy the children
		foreach(string key in obj.Keys) {
			if(IsValidKey(key)) {
				// Each child is rebuilt as new JSON with this as parent, which lets value children
				// of a dictionary keep their type data.
				this.obj[key] = JSONSerializer.CreateJSON(obj[key], this);
			} else {
				throw new JSONSerializationException("Invalid JSON attribute key: " + key);
			}
		}
	}

	public override void Add(string name, SElement value) {
		if(IsValidKey(name)) {
			// JsonObject.Add throws ArgumentException if the name already exists.
			obj.Add(name, JSONSerializer.CreateJSON(value, this));
		} else {
			throw new JSONSerializationException("Invalid JSON attribute name: " + name);
		}
	}
	public override bool ContainsKey(string name) {
		return IsValidKey(name) && obj.ContainsKey(name);
	}
	public override bool Remove(string name) {
		// Reserved names always report false, whether or not they are present.
		return IsValidKey(name) && obj.Remove(name);
	}
	public override bool TryGetValue(string name, [MaybeNullWhen(false)] out SElement value) {
		// A property holding JSON null counts as missing.
		if(IsValidKey(name) && obj.TryGetPropertyValue(name, out var jvalue) && jvalue is not null) {
			value = JSONSerializer.WrapJSON(jvalue);
			return true;
		} else {
			value = null;
			return false;
		}
	}
	public override SElement this[string name] {
		get {
			if(!IsValidKey(name)) {
				throw new JSONSerializationException("Invalid JSON attribute key: " + name);
			}
			// A missing or null property throws KeyNotFoundException.
			return JSONSerializer.WrapJSON(obj[name] ?? throw new KeyNotFoundException(name));
		}
		set {
			if(!IsValidKey(name)) {
				throw new JSONSerializationException("Invalid JSON attribute key: " + name);
			}
			obj[name] = JSONSerializer.CreateJSON(value, this);
		}
	}
	/// <summary>
	/// Reserved keys are filtered out first. A null-valued property is not skipped as in Keys; it
	/// throws when enumeration reaches it.
	/// </summary>
	public override IEnumerator<KeyValuePair<string, SElement>> GetEnumerator() {
		// Meta keys are skipped, as in Keys and Values.
		return obj.Where(kvp => IsValidKey(kvp.Key)).GetEnumerator().Select(kvp => {
			if(IsValidKey(kvp.Key) && kvp.Value is not null) {
				return new KeyValuePair<string, SElement>(kvp.Key, JSONSerializer.WrapJSON(kvp.Value));
			} else {
				throw new JSONSerializationException("Invalid JSON object property");
			}
		});
	}
	/// <summary>
	/// Returns the live node, not a copy.
	/// </summary>
	public JsonNode Unwrap() {
		return obj;
	}

	public override string ToString() {
		return ToJSONString();
	}
}
