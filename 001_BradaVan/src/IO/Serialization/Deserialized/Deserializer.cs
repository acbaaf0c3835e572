/*
 * Converts between plain .NET objects and the SElement tree. WrapObject picks a live wrapper for
 * an object by its runtime shape. Deserialize turns any SElement into an instance of a requested
 * type, building collections through the D* wrappers. Instance plugs these into the
 * FormatSerializer<object> interface.
 */
using BradaVan.Collections;
using BradaVan.Extensions;
using System.Collections;
using System.Text;

namespace BradaVan.IO.Serialization.Deserialized;

public class Deserializer : FormatSerializer<object> {
	public static Deserializer Instance { get; } = new Deserializer();

	/// <summary>
	/// The checks run in order, so an object that is both an IList and a dictionary becomes a
	/// DArray. IDataMap is checked before IDictionary, and types supported by StringSerializer
	/// become DValue. Everything else becomes DObject.
	/// </summary>
	public static SElement WrapObject(object? input) {
		if(input is null) {
			return new DNull();
		} else if(input is IList array) {
			return new DArray(input);
		} else if(input is IDataMap dataMap) {
			return new DDataMap(input);
		} else if(input is IDictionary dict) {
			return new DDictionary(input);
		} else if(StringSerializer.IsSupported(input.GetType())) {
			return new DValue(input);
		} else {
			return new DObject(input);
		}
	}

	public static T? Deserialize<T>(SElement element) {
		return (T?)Deserialize(typeof(T), element);
	}
	public static object? Deserialize(Type type, SElement element) {
		return Deserialize(type, new TypeResolver(type), element);
	}
	public static T? Deserialize<T>(TypeResolver resolver, SElement element) {
		return (T?)Deserialize(typeof(T), resolver, element);
	}
	/// <summary>
	/// A null element gives null for any type. An already wrapped element yields its instance as
	/// is, and an SElement target returns the element itself. Otherwise, when the element carries a
	/// Type string, the resolver picks the concrete type from it; when it does not, the requested
	/// type is used. For example, an untyped SArray requested as List&lt;int&gt; builds a new
	/// List&lt;int&gt; through DArray.
	/// </summary>
	public static object? Deserialize(Type type, TypeResolver resolver, SElement element) {
		if(element.IsNull) {
			return null;
		}

		object? o;
		if(element is IWrapped<object?> oWrapped) {
			o = oWrapped.Unwrap();
		} else if(type.IsAssignableTo(typeof(SElement))) {
			o = element;
		} else {
			Type subType = element.Type is null ? type : resolver.Resolve(element.Type);

			//By this point, we're either deserializing a regular dotnet object,
			//	or an <SElement> that must be converted into one
			if(element is SArray array) {
				o = new DArray(subType, array).Unwrap();
			} else if(element is SValue value) {
				o = new DValue(subType, value).Unwrap();
			} else if(element is SObject obj) {
				// IDataMap wins over IDictionary here, matching WrapObject.
				if(subType.IsAssignableTo(typeof(IDataMap))) {
					o = new DDataMap(subType, obj).Unwrap();
				} else if(subType.IsAssignableTo(typeof(IDictionary))) {
					o = new DDictionary(subType, obj).Unwrap();
				} else {
					o = new DObject(subType, obj).Unwrap();
				}
			} else {
				throw new DeserializationException("Unsupported SElement type: " + element.GetType().GetName());
			}
		}

		// The result must be assignable to the requested type, or a DeserializationException is
		// thrown.
		if(o is not null) {
			if(o.GetType().IsAssignableTo(type)) {
				return o;
			} else {
				throw new DeserializationException("Unable to cast " + o.GetType().GetName() + " to " + type.GetName());
			}
		} else {
			throw new DeserializationException("Unexpectedly found null value while deserializing " + element.GetType().GetName());
		}
	}
	/// <summary>
	/// A private constructor, so Instance is the only serializer object.
	/// </summary>
	private Deserializer() { }

	public override object? ReadFrom(Stream stream) {
		throw new DeserializationException("Cannot read a deserialized object without the help of a serialization format");
	}
	public override SElement Wrap(object? input) {
		return WrapObject(input);
	}
	public override IWrapped<object?> Convert(SElement element) {
		if(element is IWrapped<object?> tWrapped) {
			return tWrapped;
		}
		throw new DeserializationException("Cannot convert a " + element.GetType().GetName() + " to a deserialized object.");
	}
	/// <summary>
	/// Writes ToString() as UTF-8 and leaves the stream open; a null element writes nothing.
	/// </summary>
	public override void WriteTo(object? element, Stream stream) {
		if(element is not null) {
			using var writer = new StreamWriter(stream, Encoding.UTF8, -1, true);
			writer.Write(element.ToString());
		}
	}
}
