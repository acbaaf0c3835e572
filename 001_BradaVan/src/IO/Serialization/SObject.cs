using BradaVan.Extensions;

namespace BradaVan.IO.Serialization
{
    /// <summary>
    /// Represents a serialized JSON object or XML object.
    /// </summary>
    public abstract class SObject : SElement, IDictionary<string, SElement>
    {
        /// <summary>The default type for dictionary objects.</summary>
        public const string DefaultType = "Dictionary";
        /// <summary>The known types of dictionary objects.</summary>
        public static readonly string[] KnownDictTypes = new string[] { DefaultType, "DataMap" };

        /// <summary>
        /// Retrieves or sets a value indicating whether this <see cref="SObject" /> is a dictionary or a keyvalue mapping.
        /// </summary>
        public abstract bool IsDict
        {
            // The default for this flag can come from InferIsDict on the element's type name.
            get;
            set;
        }

        /// <summary>
        /// Infers if a type name represents a dictionary.
        /// </summary>
        public static bool InferIsDict(string type) => KnownDictTypes.Contains(type);

        /// <inheritdoc />
        public override bool IsObject => true;

        /// <inheritdoc />
        public override SObject AsObject() => this;

        /// <summary>
        /// Enumerates over every key-value pair.
        /// </summary>
        public abstract IEnumerator<KeyValuePair<string, SElement>> GetEnumerator();

        /// <summary>
        /// The non-generic enumerator forwards to the typed one, so both walk the same key-value
        /// pairs.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
