/*
 * Stores named values of any type, null included, in a dictionary and reads them back either
 * untyped or as a requested type. The typed reads differ on a missing key or a wrong type: Get<T>
 * throws, while Has<T>, TryGet<T> and the default-value Get answer false or fall back instead.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace BradaVan.Collections;

public class DataMap : IDataMap {
    private readonly Dictionary<string, object?> values = new Dictionary<string, object?>();

    public IEnumerable<string> Keys => values.Keys;

    public void Set(string name, object? value) {
        values[name] = value;
    }

    public void Remove(string name) {
        values.Remove(name);
    }

    public bool Has(string name) {
        return values.ContainsKey(name);
    }

    public bool Has<T>(string name) {
        return values.TryGetValue(name, out object? value) && value is T;
    }

    public object? Get(string name) {
        // The untyped read returns a stored null as it is.
        return values[name];
    }

    public T Get<T>(string name) {
        // A missing key throws KeyNotFoundException from the dictionary indexer before any type
        // check.
        object? value = values[name];
        // A stored null never matches the type pattern, so this throws for it even when T is a
        // reference or nullable type.
        if (value is not T t) throw new InvalidCastException(value?.GetType().Name + " is not assignable to " + typeof(T).Name);
        return t;
    }

    public T Get<T>(string name, T defaultValue) {
        if (!values.TryGetValue(name, out object? value) || value is not T t) return defaultValue;
        return t;
    }

    public bool TryGet(string name, out object? value) {
        return values.TryGetValue(name, out value);
    }

    public bool TryGet<T>(string name, [MaybeNullWhen(false)] out T value) {
        bool result = values.TryGetValue(name, out object? v);
        if (!result || v is not T t) {
            value = default;
            return false;
        }

        value = t;
        return true;
    }

    public IEnumerator<KeyValuePair<string, object?>> GetEnumerator() {
        return values.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() {
        return GetEnumerator();
    }
}
