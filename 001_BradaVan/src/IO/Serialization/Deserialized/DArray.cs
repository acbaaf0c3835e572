/*
 * Exposes a live .NET IList as an SArray, so structure edits go straight into the wrapped list.
 * Reads wrap each stored item with Deserializer.WrapObject on every access. Writes first convert
 * the incoming SElement to the list's element type (listType) with Deserializer.Deserialize. The
 * generic subclass only adds a typed Unwrap.
 */
using BradaVan.Extensions;
using System.Collections;

namespace BradaVan.IO.Serialization.Deserialized;

public class DArray : SArray, IWrapped<object> {
	/// <summary>
	/// The instance's actual runtime type; it is used only to report the Type name.
	/// </summary>
	private readonly Type type;
	private readonly IList instance;
	/// <summary>
	/// Element type taken from Serializer.GetListType; it is the target type of every Deserialize
	/// call on this list.
	/// </summary>
	private readonly Type listType;

	public override string Type {
		get => type.GetName();
		set => throw new DeserializationException("The type of a deserialized object is immutable.");
	}
	public override int Count {
		get => instance.Count;
	}

	/// <summary>
	/// Delegates to the object constructor, so if CreateNew yields something that is not an IList,
	/// that constructor throws InvalidCastException.
	/// </summary>
	public DArray(Type type) : this(Serializer.CreateNew(type)) { }
	public DArray(object instance) {
		type = instance.GetType().GetActualType();
		if(instance is IList array) {
			this.instance = array;
			listType = Serializer.GetListType(type);
		} else {
			throw new InvalidCastException("Cannot convert " + type.GetName() + " to IList");
		}
	}
	/// <summary>
	/// One TypeResolver built from listType serves every item. Null elements are skipped rather
	/// than stored, so an SArray holding 1, null, 2 becomes a two-item list, and later indexes
	/// shift down.
	/// </summary>
	public DArray(Type type, SArray array) : this(type) {
		TypeResolver resolver = new(listType);
		foreach(SElement item in array) {
			if(!item.IsNull) {
				instance.Add(Deserializer.Deserialize(listType, resolver, item)!);
			}
		}
	}

	/// <summary>
	/// IList matching uses the items' Equals, so a freshly deserialized reference-type value is
	/// found only if its type compares by value.
	/// </summary>
	public override int IndexOf(SElement item) {
		return instance.IndexOf(Deserializer.Deserialize(listType, item)!);
	}
	public override void Insert(int index, SElement item) {
		instance.Insert(index, Deserializer.Deserialize(listType, item)!);
	}
	public override void RemoveAt(int index) {
		instance.RemoveAt(index);
	}
	public override SElement this[int index] {
		// A new wrapper is made on each read; nested lists and dictionaries are wrapped by
		// reference, so edits through that wrapper reach this list.
		get => Deserializer.WrapObject(instance[index]);
		set => instance[index] = Deserializer.Deserialize(listType, value);
	}
	public override void Add(SElement item) {
		instance.Add(Deserializer.Deserialize(listType, item));
	}
	public override bool Contains(SElement item) {
		return instance.Contains(Deserializer.Deserialize(listType, item));
	}
	/// <summary>
	/// Writes Count entries starting at arrayIndex, relying on the target array's own bounds
	/// checks.
	/// </summary>
	public override void CopyTo(SElement[] array, int arrayIndex) {
		for(int i = 0; i < instance.Count; i++) {
			array[arrayIndex + i] = Deserializer.WrapObject(instance[i]);
		}
	}
	public override bool Remove(SElement item) {
		object? node = Deserializer.Deserialize(listType, item);
		if(instance.Contains(node)) {
			instance.Remove(node);
			return true;
		} else {
			return false;
		}
	}
	public override IEnumerator<SElement> GetEnumerator() {
		return instance.GetEnumerator().Select(Deserializer.WrapObject);
	}
	public object Unwrap() {
		return instance;
	}
}

public class DArray<T> : DArray, ITypedWrapped<T>, IWrapped<object> where T : IList {
	public DArray() : base(typeof(T)) { }
	public DArray(T instance) : base(instance) { }
	public DArray(SArray array) : base(typeof(T), array) { }

	public new T Unwrap() {
		return (T)base.Unwrap();
	}
}
