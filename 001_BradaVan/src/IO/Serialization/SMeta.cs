/*
 * Holds the type-name strings for arrays, objects and dictionaries in serialization metadata.
 */
namespace BradaVan.IO.Serialization;

public static class SMeta {
    public const string
        ArrayType = "Array",
        ObjectType = "Object",
        DictionaryType = "Dictionary";
}
