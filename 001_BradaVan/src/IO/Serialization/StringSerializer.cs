/*
 * Converts a fixed set of value types to and from text through one static registry keyed by Type.
 * The static constructor fills it with a BasicSerializer (a pair of delegates) per type, plus one
 * EnumSerializer that covers every enum. Serialize, Deserialize and IsSupported each pass the type
 * through GetActualType and then ask GetSerializer, which tries an exact key first and then the
 * first registered key the type is assignable to. Numbers are written and read with a fixed en-US
 * number format, so the text does not change with the current thread culture.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using BradaVan.Extensions;
using BradaVan.Security;
using BradaVan.Visual;

namespace BradaVan.IO.Serialization
{
    /// <summary>
    /// Serializes and deserializes certain primitive types into and from strings.
    /// </summary>
    public abstract class StringSerializer
    {
        /// <summary>
        /// Cached once and used by every numeric entry below, so 1.5 always becomes "1.5" and is
        /// read back the same way, even on a machine whose culture uses a comma as the decimal
        /// separator.
        /// </summary>
        private static readonly NumberFormatInfo numberFormat = new CultureInfo("en-US").NumberFormat;
        /// <summary>
        /// Shared by all static lookups; Register writes into it with no other bookkeeping, so the
        /// set of supported types can grow or change after startup.
        /// </summary>
        private static readonly Dictionary<Type, StringSerializer> registry;

        /// <summary>
        /// Gets a list of supported types.
        /// </summary>
        public static IEnumerable<Type> SupportedTypes => registry.Keys.ToArray();

        static StringSerializer()
        {
            // Must be created before the Register calls below, because Register writes straight
            // into this dictionary and would otherwise dereference null.
            registry = new Dictionary<Type, StringSerializer>();

            Register(typeof(string), new BasicSerializer<string>(value => value, value => value));
            // bool.ToString writes "True" or "False", and bool.Parse reads those back regardless
            // of letter case.
            Register(typeof(bool), new BasicSerializer<bool>(value => value.ToString(), bool.Parse));
            Register(typeof(byte), new BasicSerializer<byte>(value => value.ToString(numberFormat), str => byte.Parse(str, numberFormat)));
            Register(typeof(sbyte), new BasicSerializer<sbyte>(value => value.ToString(numberFormat), str => sbyte.Parse(str, numberFormat)));
            Register(typeof(short), new BasicSerializer<short>(value => value.ToString(numberFormat), str => short.Parse(str, numberFormat)));
            Register(typeof(ushort), new BasicSerializer<ushort>(value => value.ToString(numberFormat), str => ushort.Parse(str, numberFormat)));
            Register(typeof(int), new BasicSerializer<int>(value => value.ToString(numberFormat), str => int.Parse(str, numberFormat)));
            Register(typeof(uint), new BasicSerializer<uint>(value => value.ToString(numberFormat), str => uint.Parse(str, numberFormat)));
            Register(typeof(long), new BasicSerializer<long>(value => value.ToString(numberFormat), str => long.Parse(str, numberFormat)));
            Register(typeof(ulong), new BasicSerializer<ulong>(value => value.ToString(numberFormat), str => ulong.Parse(str, numberFormat)));
            Register(typeof(float), new BasicSerializer<float>(value => value.ToString(numberFormat), str => float.Parse(str, numberFormat)));
            Register(typeof(double), new BasicSerializer<double>(value => value.ToString(numberFormat), str => double.Parse(str, numberFormat)));
            // Each Bitset deserializer returns the parsed unsigned integer of matching width, so
            // it depends on an implicit conversion from that integer to the Bitset type for the
            // lambda to fit Func<string, T>.
            Register(typeof(Bitset8), new BasicSerializer<Bitset8>(value => value.ToString(numberFormat), str => byte.Parse(str, numberFormat)));
            Register(typeof(Bitset16), new BasicSerializer<Bitset16>(value => value.ToString(numberFormat), str => ushort.Parse(str, numberFormat)));
            Register(typeof(Bitset32), new BasicSerializer<Bitset32>(value => value.ToString(numberFormat), str => uint.Parse(str, numberFormat)));
            Register(typeof(Bitset64), new BasicSerializer<Bitset64>(value => value.ToString(numberFormat), str => ulong.Parse(str, numberFormat)));
            Register(typeof(Guid), new BasicSerializer<Guid>(value => value.ToString(), Guid.Parse));
            Register(typeof(Uri), new BasicSerializer<Uri>(value => value.ToString(), str => new Uri(str)));
            Register(typeof(Version), new BasicSerializer<Version>(value => value.ToString(), Version.Parse));
            Register(typeof(VersionInfo), new BasicSerializer<VersionInfo>(value => value.ToString(), VersionInfo.Parse));
            // Both time types are stored as raw tick counts, so they round-trip exactly; for
            // example, 1.5 seconds is written as "15000000". A DateTime read back this way has
            // DateTimeKind.Unspecified, because the kind is not part of the text.
            Register(typeof(TimeSpan), new BasicSerializer<TimeSpan>(value => value.Ticks.ToString(numberFormat), str => TimeSpan.FromTicks(long.Parse(str, numberFormat))));
            Register(typeof(DateTime), new BasicSerializer<DateTime>(value => value.Ticks.ToString(numberFormat), str => new DateTime(long.Parse(str, numberFormat))));
            Register(typeof(System.Drawing.Color), new BasicSerializer<System.Drawing.Color>(value => value.ToStringColor(), ColorUtil.Parse));
            // Registered under the abstract base Enum rather than per enum type; concrete enums
            // reach this entry through the assignable-key search in GetSerializer.
            Register(typeof(Enum), new EnumSerializer());
            Register(typeof(AESKey), new BasicSerializer<AESKey>(value => value.ToString(), str => new AESKey(str)));
            Register(typeof(ProxyAESKey), new BasicSerializer<ProxyAESKey>(value => value.ToString(), str => new ProxyAESKey(str)));
            Register(typeof(RSAPublicKey), new BasicSerializer<RSAPublicKey>(value => value.ToString(), str => new RSAPublicKey(str)));
            Register(typeof(RSAPrivateKey), new BasicSerializer<RSAPrivateKey>(value => value.ToString(), str => new RSAPrivateKey(str)));
            Register(typeof(Secret), new BasicSerializer<Secret>(value => value.ToString(), str => new Secret(str)));
        }

        /// <summary>
        /// Serializes a value of the given type into a string.
        /// </summary>
        public abstract string SerializeValue(Type type, object value);

        /// <summary>
        /// Deserializes a string into a value of the given type.
        /// </summary>
        public abstract object DeserializeValue(Type type, string str);

        /// <summary>
        /// Registers a custom <see cref="StringSerializer" /> for a certain type.
        /// </summary>
        public static void Register(Type type, StringSerializer serializer)
        {
            // Uses indexer assignment, so registering a type that is already present replaces its
            // serializer, including a built-in one.
            registry[type] = serializer;
        }

        /// <summary>
        /// Determines if a certain type is supported (there is a registered string serializer for it).
        /// </summary>
        public static bool IsSupported(Type type)
        {
            type = type.GetActualType();
            return GetSerializer(type) != null;
        }

        /// <summary>
        /// Serializes a C# object into a string.
        /// </summary>
        public static string Serialize(object value)
        {
            // The runtime type of value decides the serializer, not its declared type; a null
            // value throws NullReferenceException here before any lookup happens.
            var type = value.GetType().GetActualType();
            var serializer = GetSerializer(type);
            if (serializer != null)
                return serializer.SerializeValue(type, value);
            throw new SerializationException("No string serializer found for type: " + type.FullName);
        }

        /// <summary>
        /// Deserializes a string into a certain type of C# object.
        /// </summary>
        public static object? Deserialize(Type type, string value)
        {
            type = type.GetActualType();
            var serializer = GetSerializer(type);
            if (serializer != null)
            {
                // Only FormatException is wrapped. Other parse failures pass through unchanged,
                // such as the OverflowException int.Parse throws for "99999999999" or the
                // ArgumentException Enum.Parse throws for an unknown name.
                try
                {
                    return serializer.DeserializeValue(type, value);
                }
                catch (FormatException ex)
                {
                    throw new SerializationException("Unable to deserialize a string", ex);
                }
            }
            throw new SerializationException("No string serializer found for type: " + type.FullName);
        }

        /// <inheritdoc cref="Deserialize(Type, string)" />
        [return: MaybeNull]
        public static T Deserialize<T>(string value) where T : notnull
        {
            // The boxed result is cast back to T, which unboxes value types such as int.
            return (T)Deserialize(typeof(T), value);
        }

        private static StringSerializer? GetSerializer(Type type)
        {
            // This is a linear scan over the keys. With overlapping registrations, such as a base
            // class and a derived class, the result depends on which key the dictionary yields
            // first.
            // A type registered itself comes first, so ProxyAESKey is not read as its base AESKey.
            if (registry.TryGetValue(type, out var exact))
                return exact;
            // This fallback is reached only when there is no exact key. For example, DayOfWeek is
            // never registered itself, but typeof(Enum).IsAssignableFrom(typeof(DayOfWeek)) is
            // true, so the Enum entry is returned.
            var basetype = registry.Keys.FirstOrDefault(t => t.IsAssignableFrom(type));
            if (basetype == null)
                return null;
            // Callers still hand the original, more specific type to the serializer found here,
            // which is what lets EnumSerializer parse into the concrete enum.
            return registry[basetype];
        }

        /// <summary>
        /// Serializes and deserializes a certain type called <typeparamref name="T" />.
        /// </summary>
        public class BasicSerializer<T> : StringSerializer where T : notnull
        {
            /// <summary>
            /// Called with the value already cast to T; it must produce the text that the paired
            /// deserializer accepts, so the two delegates together define the round trip.
            /// </summary>
            private readonly Func<T, string> serializer;
            private readonly Func<string, T> deserializer;

            /// <inheritdoc cref="BasicSerializer{T}" />
            public BasicSerializer(Func<T, string> serializer, Func<string, T> deserializer)
            {
                this.serializer = serializer;
                this.deserializer = deserializer;
            }

            /// <inheritdoc />
            public override string SerializeValue(Type type, object value)
            {
                // The type argument is ignored; the cast throws InvalidCastException if value is
                // not a T.
                return serializer((T)value);
            }

            /// <inheritdoc />
            public override object DeserializeValue(Type type, string str)
            {
                return deserializer(str);
            }
        }

        [UsedImplicitly]
        private class EnumSerializer : StringSerializer
        {
            public override string SerializeValue(Type type, object value)
            {
                // Enum.ToString writes the member name, for example "Monday". A value with no
                // matching member is written as its number, and a flags combination as a
                // comma-separated list such as "Read, Write".
                return value.ToString() ?? "";
            }

            public override object DeserializeValue(Type type, string str)
            {
                // This overload accepts names, numeric strings and comma lists, matching every
                // form written by SerializeValue, but it is case-sensitive, so "monday" does not
                // parse as Monday.
                return Enum.Parse(type, str);
            }
        }
    }
}
