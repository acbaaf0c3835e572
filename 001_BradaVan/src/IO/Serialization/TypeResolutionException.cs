namespace BradaVan.IO.Serialization
{
    /// <summary>
    /// When a type was supposed to be resolved, but wasn't.
    /// </summary>
    public class TypeResolutionException : Exception
    {
        /// <inheritdoc cref="TypeResolutionException" />
        public TypeResolutionException(string typeName) : base("The type \"" + typeName + "\" could not be found.")
        {
        }
    }
}
