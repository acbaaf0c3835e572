namespace BradaVan.IO.Serialization
{
    /// <summary>
    /// Base class for an SElement that contains an atomic value.
    /// </summary>
    public abstract class SValue : SElement
    {
        /// <inheritdoc />
        public override bool IsValue => true;
    }
}
