/*
 * Defines an HDS error type that passes its message to NetworkException.
 */
namespace BradaVan.Net.HDS
{
    public class HDSException : NetworkException
    {
        public HDSException(string message) : base(message)
        {
        }
    }
}
