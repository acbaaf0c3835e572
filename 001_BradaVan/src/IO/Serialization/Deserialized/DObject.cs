using BradaVan.Extensions;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace BradaVan.IO.Serialization.Deserialized;

/// <summary>
/// Any other .NET object, seen through its serializable members. Members holding null are left
/// out, as XML cannot hold a null element.
/// </summary>
public class DObject : SObject, IWrapped<object> {
	private readonly Type type;
	private readonly object instance;

	public override string Type {
		get => type.GetName();
		set => throw new DeserializationException("The type of a deserialized object is immutable.");
	}
	public override bool IsDict {
		get => false;
		set => throw new DeserializationException("The IsDict property of a deserialized object is immutable.");
	}

	public override ICollection<string> Keys => Members().Select(m => m.Name).ToList().AsReadOnly();
	public override ICollection<SElement> Values => Members().Select(m => Deserializer.WrapObject(Serializer.GetMember(instance, m))).ToList();

	public DObject(object instance) {
		this.instance = instance;
		type = instance.GetType().GetActualType();
	}
	public DObject(Type type, SObject obj) : this((type.GetConstructor(System.Type.EmptyTypes) != null ? Serializer.CreateNew(type) : Serializer.AllocateNew(type))!) {
		foreach(string key in obj.Keys) {
			this[key] = obj[key];
		}
	}

	public override void Add(string name, SElement value) {
		this[name] = value;
	}
	public override bool ContainsKey(string name) {
		return Serializer.TryGetMemberInfo(type, name, out var member) && Serializer.GetMember(instance, member) != null;
	}
	public override bool TryGetValue(string name, [MaybeNullWhen(false)] out SElement value) {
		if(ContainsKey(name)) {
			value = this[name];
			return true;
		}
		value = null;
		return false;
	}
	public override SElement this[string name] {
		get => Deserializer.WrapObject(Serializer.GetMember(instance, name));
		set {
			MemberInfo member = Serializer.GetMemberInfo(type, name);
			Type memberType = Serializer.GetMemberType(member);
			Serializer.SetMember(instance, member, Deserializer.Deserialize(memberType, new TypeResolver(memberType), value));
		}
	}
	public override IEnumerator<KeyValuePair<string, SElement>> GetEnumerator() {
		return Members().Select(m => new KeyValuePair<string, SElement>(m.Name, Deserializer.WrapObject(Serializer.GetMember(instance, m)))).GetEnumerator();
	}
	public object Unwrap() {
		return instance;
	}

	private IEnumerable<MemberInfo> Members() => Serializer.ListMembers(type).Where(m => Serializer.GetMember(instance, m) != null);
}
