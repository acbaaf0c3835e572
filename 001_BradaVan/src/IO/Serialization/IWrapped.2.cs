namespace BradaVan.IO.Serialization;

/// <summary>
/// Covariant, so a wrapper of a derived type can be used as one of its base type.
/// </summary>
public interface IWrapped<out T> {
    /// <summary>
    /// Removes the wrapping layer around the underlying value
    /// </summary>
    public T Unwrap();
}
