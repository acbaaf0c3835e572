using System;

namespace BradaVan.Net.RMS
{
    /// <summary>
    /// An Exception with the RMS service
    /// </summary>
    public class RMSException : NetworkException
    {
        /// <summary>
        /// Raised for error replies from the RMS server and for missing file sizes.
        /// </summary>
        public RMSException(string message) : base(message)
        {
        }
    }
}
