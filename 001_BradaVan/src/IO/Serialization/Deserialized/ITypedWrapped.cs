namespace BradaVan.IO.Serialization.Deserialized;

/// <summary>
/// Hides the object-typed Unwrap with a strongly-typed one.
/// </summary>
public interface ITypedWrapped<out T> : IWrapped<object?> {
    /// <returns>
    /// The strongly-typed underlying value
    /// </returns>
    public new T Unwrap();
}
