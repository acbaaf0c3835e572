/*
 * Declares a string-keyed map of untyped values with checked and typed reads; enumerating it
 * yields the stored name and value pairs.
 */
using System.Diagnostics.CodeAnalysis;

namespace BradaVan.Collections;

public interface IDataMap : IEnumerable<KeyValuePair<string, object?>> {
    IEnumerable<string> Keys { get; }
    void Set(string name, object? value);
    void Remove(string name);
    bool Has(string name);
    bool Has<T>(string name);
    object? Get(string name);
    T Get<T>(string name);
    T Get<T>(string name, T defaultValue);
    bool TryGet(string name, out object? value);
    bool TryGet<T>(string name, [MaybeNullWhen(false)] out T value);
}
