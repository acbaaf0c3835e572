using System;

namespace BradaVan.Net
{
    /// <summary>
    /// An exception thrown due to network issues
    /// </summary>
    public class NetworkException : Exception
    {
        /// <summary>
        /// Base type for network errors; RMSException derives from it.
        /// </summary>
        public NetworkException() : base()
        {
        }

        public NetworkException(string message) : base(message)
        {
        }
    }
}
