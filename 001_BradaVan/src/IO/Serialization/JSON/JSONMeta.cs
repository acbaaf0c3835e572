/*
 * Supplies the meta-key names used in JSON output, each formed by prefixing two underscores, so
 * Type becomes "__Type" and Items becomes "__Items".
 */
namespace BradaVan.IO.Serialization.JSON
{
    public static class JSONMeta
    {
        public static string Name { get; } = GetName(nameof(Name));
        public static string Value { get; } = GetName(nameof(Value));
        public static string Items { get; } = GetName(nameof(Items));
        public static string ElemType { get; } = GetName(nameof(ElemType));
        public static string Type { get; } = GetName(nameof(Type));

        public static string GetName(string name) => "__" + name;
    }
}
