/*
 * Maps type names to Types through a chain of registries. A lookup tries the local dictionary,
 * then each parent, and throws only when the root Default resolver also lacks the name. Default
 * holds the StringSerializer supported types. Every other resolver adds one type plus,
 * recursively, the types its SerializableAs attribute lists.
 */
using BradaVan.Extensions;
using System.Reflection;

namespace BradaVan.IO.Serialization
{
    public class TypeResolver
    {
        public static TypeResolver Default { get; } = new TypeResolver();

        private readonly TypeResolver parent;

        public TypeResolver(Type initialType) : this(Default, initialType) { }
        public TypeResolver(object source) : this(Default, source.GetType().GetActualType()) { }

        private readonly Dictionary<string, Type> registry = new Dictionary<string, Type>();

        public TypeResolver(TypeResolver parent, Type newType)
        {
            this.parent = parent;
            Add(newType);
        }

        private TypeResolver()
        {
            parent = null;
            foreach (var type in StringSerializer.SupportedTypes)
                Add(type);
        }

        public Type Resolve(string name)
        {
            if (registry.TryGetValue(name, out var res))
                return res;
            if (parent != null)
                return parent.Resolve(name);
            throw new TypeResolutionException(name);
        }

        private void Add(Type type)
        {
            var name = type.GetName();
            // Skipping names already present keeps the first registration and stops the recursion
            // when SerializableAs lists loop back. A name found only in the parent is still added
            // here, and it then shadows the parent's entry.
            if (!registry.ContainsKey(name))
            {
                registry.Add(name, type);
                var informedTypes = type.GetCustomAttribute<SerializableAsAttribute>();
                if (informedTypes != null)
                {
                    foreach (var addedType in informedTypes.Types)
                        Add(addedType);
                }
            }
        }
    }
}
