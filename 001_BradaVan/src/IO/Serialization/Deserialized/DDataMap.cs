/*
 * Exposes a live IDataMap as a string-keyed SObject that always reports IsDict as true. Stored
 * values are converted to and from SElement at each access: reads wrap with
 * Deserializer.WrapObject, and writes deserialize to typeof(object). With that target, the
 * element's own Type string, if any, chooses the concrete type.
 */
using BradaVan.Collections;
using BradaVan.Extensions;
using System.Diagnostics.CodeAnalysis;

namespace BradaVan.IO.Serialization.Deserialized;

public class DDataMap : SObject, IWrapped<object> {
	private readonly Type type;
	private readonly IDataMap instance;

	public override string Type {
		get => type.GetName();
		set => throw new DeserializationException("The type of a deserialized object is immutable.");
	}
	public override bool IsDict {
		get => true;
		set => throw new DeserializationException("The IsDict property of a deserialized object is immutable.");
	}

	/// <summary>
	/// Returns a read-only copy, so later changes to the map do not show in it.
	/// </summary>
	public override ICollection<string> Keys => new List<string>(instance.Keys).AsReadOnly();
	/// <summary>
	/// Also a snapshot, with each value wrapped at the time of the call.
	/// </summary>
	public override ICollection<SElement> Values {
		get {
			var values = new List<SElement>();
			foreach(string key in instance.Keys) {
				values.Add(Deserializer.WrapObject(instance.Get(key)));
			}
			return values;
		}
	}

	public DDataMap(Type type) : this(Serializer.CreateNew(type)) { }
	public DDataMap(object instance) {
		type = instance.GetType().GetActualType();
		if(instance is IDataMap map) {
			this.instance = map;
		} else {
			throw new InvalidCastException("Cannot convert " + type.GetName() + " to IDataMap");
		}
	}
	/// <summary>
	/// Uses TypeResolver.Default because the values have no declared type beyond object.
	/// </summary>
	public DDataMap(Type type, SObject obj) : this(type) {
		foreach(string key in obj.Keys) {
			instance.Set(key, Deserializer.Deserialize(typeof(object), TypeResolver.Default, obj[key]));
		}
	}

	public override void Add(string name, SElement value) {
		instance.Set(name, Deserializer.Deserialize(typeof(object), value));
	}
	public override bool ContainsKey(string name) {
		return instance.Has(name);
	}
	/// <summary>
	/// Checks Has first so the result reports whether the key existed.
	/// </summary>
	public override bool Remove(string name) {
		if(instance.Has(name)) {
			instance.Remove(name);
			return true;
		} else {
			return false;
		}
	}
	public override bool TryGetValue(string name, [MaybeNullWhen(false)] out SElement value) {
		if(instance.TryGet(name, out var nativeValue)) {
			value = Deserializer.WrapObject(nativeValue);
			return true;
		} else {
			value = null;
			return false;
		}
	}
	public override SElement this[string name] {
		get => Deserializer.WrapObject(instance.Get(name));
		set => instance.Set(name, Deserializer.Deserialize(typeof(object), value));
	}
	public override IEnumerator<KeyValuePair<string, SElement>> GetEnumerator() {
		// Keys are enumerated lazily, and each key's value is fetched with Get as it is reached.
		return instance.Keys.Select(k => new KeyValuePair<string, SElement>(k, Deserializer.WrapObject(instance.Get(k)))).GetEnumerator();
	}
	public object Unwrap() {
		return instance;
	}
}

public class DDataMap<T> : DDataMap, ITypedWrapped<T>, IWrapped<object> where T : IDataMap {
	public DDataMap() : base(typeof(T)) { }
	public DDataMap(T instance) : base(instance) { }
	public DDataMap(SObject array) : base(typeof(T), array) { }

	public new T Unwrap() {
		return (T)base.Unwrap();
	}
}
