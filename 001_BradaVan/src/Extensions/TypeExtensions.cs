using System.Reflection;

namespace BradaVan.Extensions;

public static class TypeExtensions {
    public static Version? GetVersion(this Type type) {
        Assembly? assembly = Assembly.GetAssembly(type);
        return assembly == null ? null : assembly.GetVersion();
    }

    public static Type GetActualType(this Type type) {
        // Only Nullable<T> is unwrapped; other generic types are returned as they are.
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            type = type.GenericTypeArguments[0];
        return type;
    }

    public static string GetName(this Type type) {
        string name = type.Name;
        // A type nested in a generic one is generic too, but its own name has no arity suffix.
        if (!type.IsGenericType || !name.Contains('`')) return name;
        // This assumes a one-digit arity suffix, so "List`1" gives "List"; ten or more type
        // parameters leave a stray backtick.
        return name[..(name.Length - 2)];
    }
}
