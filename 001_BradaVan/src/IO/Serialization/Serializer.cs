using System.Collections;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

namespace BradaVan.IO.Serialization
{
    /// <summary>
    /// Marks a target as serializable into certain types.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SerializableAsAttribute : Attribute
    {
        /// <summary>
        /// The other type targets can be serialized into.
        /// </summary>
        public Type[] Types { get; private set; }

        /// <inheritdoc cref="SerializableAsAttribute" />
        public SerializableAsAttribute(params Type[] types)
        {
            Types = types;
        }
    }

    /// <summary>
    /// Utility for common type introspection.
    /// </summary>
    public static class Serializer
    {
        /// <summary>
        /// Gets the inner type of a generic enumerable (used for lists) that is serialized without type-casting information (inline).
        /// </summary>
        public static Type GetListType(Type type)
        {
            // Any generic type with exactly one argument counts as a list and yields that
            // argument. Otherwise the element type falls back to object, and element type names
            // then have to be resolved some other way.
            if (type.IsGenericType && type.GenericTypeArguments.Length == 1) // IList<T>
                return type.GenericTypeArguments[0];
            return typeof(object);
        }

        /// <summary>
        /// Gets the inner types of a dictionary that is serialized without type-casting information (inline).
        /// </summary>
        public static (Type keyType, Type valueType) GetDictTypes(Type type)
        {
            // Any generic type with exactly two arguments is read as key and value types in that
            // order. Anything else falls back to object for both.
            if (type.IsGenericType && type.GenericTypeArguments.Length == 2) // IDictionary<TKey, TValue>
                return (type.GenericTypeArguments[0], type.GenericTypeArguments[1]);
            return (typeof(object), typeof(object));
        }

        /// <summary>
        /// Gets a certain field or property of a class using reflection.
        /// </summary>
        public static MemberInfo GetMemberInfo(Type type, string name)
        {
            // This is the throwing form of TryGetMemberInfo, and the lookup rules are the same.
            if (TryGetMemberInfo(type, name, out var info))
                return info;
            throw new MemberNotFoundException("No member named " + name + " could be found in the class " + type.Name);
        }

        /// <summary>
        /// Attempts to get a certain field or property of a class using reflection.
        /// </summary>
        public static bool TryGetMemberInfo(Type type, string name, [MaybeNullWhen(false)] out MemberInfo info)
        {
            // Properties are checked before fields. If a property and a field share a name, the
            // property wins as long as it passes the serializability rules.
            var property = type.GetProperty(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            if (property != null && IsSerializable(property))
            {
                info = property;
                return true;
            }
            // A field is only found by name if it is marked with SaveData and not with IgnoreData.
            var field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            if (field != null && IsSerializable(field))
            {
                info = field;
                return true;
            }
            // GetProperty and GetField with Instance do not return private members declared on a
            // base class, so the lookup walks the base chain itself. The walk ends at object,
            // whose BaseType is null.
            if (type.BaseType != null) // try recursively getting the field from the parent class
                return TryGetMemberInfo(type.BaseType, name, out info);
            info = null;
            return false;
        }

        /// <summary>
        /// Returns a list of fields and properties that are serializable.
        /// </summary>
        public static IEnumerable<MemberInfo> ListMembers(Type type)
        {
            // Properties come before fields in the returned list. Unlike TryGetMemberInfo, this
            // uses no recursion, so base-class private members missing from reflection stay out.
            var fields = new List<MemberInfo>();
            fields.AddRange(type.GetProperties(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Where(IsSerializable));
            fields.AddRange(type.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Where(IsSerializable));
            // A read-only wrapper keeps callers from changing the member list.
            return new ReadOnlyCollection<MemberInfo>(fields);
        }

        /// <summary>
        /// Gets the type of a field or property.
        /// </summary>
        public static Type GetMemberType(MemberInfo member)
        {
            if (member is PropertyInfo prop)
                return prop.PropertyType;
            if (member is FieldInfo field)
                return field.FieldType;
            throw new ArgumentException("Unknown member type: " + member.GetType().Name);
        }

        /// <summary>
        /// Allocates a new object of a certain type.
        /// <br/>The constructor of the created object is not called.
        /// </summary>
        public static object? AllocateNew(Type type)
        {
            // No constructor or field initialiser runs, so every field starts at zero or null
            // until the deserializer sets it.
            return FormatterServices.GetUninitializedObject(type);
        }

        /// <summary>
        /// Creates a new object of the given type from the constructor that requires no arguments.
        /// </summary>
        /// <param name="type">The type to instantiate.</param>
        public static object? CreateNew(Type type)
        {
            return CreateNew(type, Type.EmptyTypes, Array.Empty<object>());
        }

        /// <summary>
        /// Creates a new object of the given type using the constructor matching the required types and passing it the provided arguments.
        /// </summary>
        /// <param name="type">The type to instantiate.</param>
        /// <param name="argumentTypes">The argument types for the constructor to match.</param>
        /// <param name="arguments">The arguments to be passed to the constructor.</param>
        public static object? CreateNew(Type type, Type[] argumentTypes, params object?[] arguments)
        {
            // Only public instance constructors are matched. A type with just a private
            // parameterless constructor ends in the exception below.
            var constructor = type.GetConstructor(argumentTypes);
            if (constructor != null)
                return constructor.Invoke(arguments);
            
            if (argumentTypes.Length > 0)
            {
                var errorBuilder = new StringBuilder();
                errorBuilder.Append($"Unable to find {type.Name} constructor with arguments: ");

                foreach (var arg in argumentTypes)
                {
                    errorBuilder.Append(arg.Name);
                    errorBuilder.Append(", ");
                }

                // This trims the trailing ", " that the loop leaves after the last type name. For
                // (Int32, String) it yields "Int32, String".
                errorBuilder.Remove(errorBuilder.Length - 2, 2);
                throw new SerializationException(errorBuilder.ToString());
            }

            throw new SerializationException("Unable to find " + type.Name + " constructor without arguments");
        }

        /// <summary>
        /// Sets the value of a field or property by passing in its member info.
        /// </summary>
        public static void SetMember(object obj, MemberInfo member, object? value)
        {
            // The value is passed on as is, so the caller must already have converted it to the
            // member type.
            if (member is PropertyInfo prop)
                prop.SetValue(obj, value);
            else if (member is FieldInfo field)
                field.SetValue(obj, value);
            else
                throw new ArgumentException("Unknown member type: " + member.GetType().Name);
        }

        /// <summary>
        /// Sets the value of a field or property by passing in its name.
        /// </summary>
        public static void SetMember(object obj, string name, object? value)
        {
            SetMember(obj, GetMemberInfo(obj.GetType(), name), value);
        }

        /// <summary>
        /// Gets the value of a field or property by passing in its member info.
        /// </summary>
        public static object? GetMember(object obj, MemberInfo member)
        {
            if (member is PropertyInfo prop)
                return prop.GetValue(obj);
            if (member is FieldInfo field)
                return field.GetValue(obj);
            throw new ArgumentException("Unknown member type: " + member.GetType().Name);
        }

        /// <summary>
        /// Gets the value of a field or property by passing in its name.
        /// </summary>
        public static object? GetMember(object obj, string name)
        {
            return GetMember(obj, GetMemberInfo(obj.GetType(), name));
        }

        private static bool IsSerializable(PropertyInfo property)
        {
            // specialize certain types of collections
            if (typeof(IList).IsAssignableFrom(property.ReflectedType)
                && property.Name == "Capacity") // add known problematic members here
                return false;
            // A member must have both accessors, one of which is public unless SaveData is
            // present. Its setter must take exactly one parameter, which rules out indexers, whose
            // setters take extra parameters.
            return property.GetMethod != null && property.SetMethod != null // they must be readable and writable
                && property.SetMethod.GetParameters().Length == 1 // indexers or multi-arg setters should not be serialized (no known uses cases)
                && property.GetCustomAttribute<IgnoreDataAttribute>() == null // must not be marked as ignorable
                && (property.GetMethod.IsPublic || property.SetMethod.IsPublic || property.GetCustomAttribute<SaveDataAttribute>() != null); // they must be either public or marked as required
        }

        private static bool IsSerializable(FieldInfo field)
        {
            // Fields are opt-in and properties are opt-out. A public field is skipped unless it
            // carries SaveData.
            return field.GetCustomAttribute<IgnoreDataAttribute>() == null // must not be marked as ignorable
                && field.GetCustomAttribute<SaveDataAttribute>() != null; // a field must be explicitly marked as serializable
        }
    }
}
