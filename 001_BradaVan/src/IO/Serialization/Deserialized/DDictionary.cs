/*
 * Exposes a live IDictionary, whose keys may be of any type, as a string-keyed SObject. Key and
 * value types come from Serializer.GetDictTypes. Keys go to and from strings through
 * StringSerializer with keyType, and values go through Deserializer with valueType. A null key
 * makes Keys and enumeration throw once it is reached.
 */
using BradaVan.Extensions;
using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace BradaVan.IO.Serialization.Deserialized;

public class DDictionary : SObject, IWrapped<object> {
	private readonly Type type;
	private readonly IDictionary instance;
	/// <summary>
	/// Type that every incoming string key is parsed into.
	/// </summary>
	private readonly Type keyType;
	/// <summary>
	/// Target type for every deserialized value.
	/// </summary>
	private readonly Type valueType;

	public override string Type {
		get => type.GetName();
		set => throw new DeserializationException("The type of a deserialized object is immutable.");
	}
	public override bool IsDict {
		get => true;
		set => throw new DeserializationException("The IsDict property of a deserialized object is immutable.");
	}

	/// <summary>
	/// Builds a read-only snapshot of the serialized keys.
	/// </summary>
	public override ICollection<string> Keys {
		get {
			//Keys have to be serialized because JSON et al only support string keys
			List<string> keys = new();
			foreach(object? node in instance.Keys) {
				if(node is not null) {
					keys.Add(StringSerializer.Serialize(node));
				} else {
					throw new DeserializationException("Null dictionary keys are not supported");
				}
			}
			return keys.AsReadOnly();
		}
	}
	public override ICollection<SElement> Values {
		get {
			var values = new List<SElement>();
			foreach(object? value in instance.Values) {
				values.Add(Deserializer.WrapObject(value));
			}
			return values;
		}
	}

	public DDictionary(Type type) : this(Serializer.CreateNew(type)) { }
	public DDictionary(object instance) {
		type = instance.GetType().GetActualType();
		if(instance is IDictionary dict) {
			this.instance = dict;
			var types = Serializer.GetDictTypes(type);
			keyType = types.keyType;
			valueType = types.valueType;
		} else {
			throw new InvalidCastException("Cannot convert " + type.GetName() + " to IDictionary");
		}
	}
	/// <summary>
	/// Stores through the indexer, so when two source keys parse to equal values the later one
	/// overwrites the earlier one instead of throwing.
	/// </summary>
	public DDictionary(Type type, SObject obj) : this(type) {
		TypeResolver resolver = new(valueType);
		foreach(string key in obj.Keys) {
			object? index = StringSerializer.Deserialize(keyType, key);
			instance[index] = Deserializer.Deserialize(valueType, resolver, obj[key]);
		}
	}

	/// <summary>
	/// IDictionary.Add throws ArgumentException if the parsed key is already present.
	/// </summary>
	public override void Add(string name, SElement value) {
		instance.Add(StringSerializer.Deserialize(keyType, name), Deserializer.Deserialize(valueType, value));
	}
	/// <summary>
	/// Scans the keys linearly with Equals instead of using a hashed lookup, so its cost grows with
	/// the dictionary size.
	/// </summary>
	public override bool ContainsKey(string name) {
		object? key = StringSerializer.Deserialize(keyType, name);
		foreach(object? mapKey in instance.Keys) {
			if(key.Equals(mapKey)) {
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// The key is parsed twice: once inside ContainsKey and again here.
	/// </summary>
	public override bool Remove(string name) {
		if(ContainsKey(name)) {
			object? key = StringSerializer.Deserialize(keyType, name);
			instance.Remove(key);
			return true;
		} else {
			return false;
		}
	}
	/// <summary>
	/// Unlike ContainsKey, this uses the dictionary's own Contains lookup.
	/// </summary>
	public override bool TryGetValue(string name, [MaybeNullWhen(false)] out SElement value) {
		object? key = StringSerializer.Deserialize(keyType, name);
		if(instance.Contains(key)) {
			value = Deserializer.WrapObject(instance[key]);
			return true;
		} else {
			value = null;
			return false;
		}
	}
	public override SElement this[string name] {
		get => Deserializer.WrapObject(instance[StringSerializer.Deserialize(keyType, name)]);
		set => instance[StringSerializer.Deserialize(keyType, name)] = Deserializer.Deserialize(valueType, value);
	}
	public override IEnumerator<KeyValuePair<string, SElement>> GetEnumerator() {
		// Keys are serialized lazily, so a null key throws only when enumeration reaches it.
		return instance.Keys.GetEnumerator().Select(k => {
			if(k is not null) {
				return new KeyValuePair<string, SElement>(StringSerializer.Serialize(k), Deserializer.WrapObject(instance[k]));
			} else {
				throw new DeserializationException("Null dictionary keys are not supported");
			}
		});
	}
	public object Unwrap() {
		return instance;
	}
}

public class DDictionary<T> : DDictionary, ITypedWrapped<T>, IWrapped<object> where T : IDictionary {
	public DDictionary() : base(typeof(T)) { }
	public DDictionary(T instance) : base(instance) { }
	public DDictionary(SObject obj) : base(typeof(T), obj) { }

	public new T Unwrap() {
		return (T)base.Unwrap();
	}
}
