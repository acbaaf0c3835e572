/*
 * Plain holder that ties a user identity to an application identity with an optional edition name;
 * the constructor stores the values without checking them.
 */
using BradaVan.IO.Serialization;

namespace BradaVan.Security
{
    /// <summary>
    /// Represents a License
    /// </summary>
    public class License
    {
        public UserIdentity User { get; private set; }
        public AppIdentity Application { get; private set; }
        /// <summary>
        /// Null when no edition is given.
        /// </summary>
        public string Edition { get; private set; }

        public License(UserIdentity user, AppIdentity application, string edition = null)
        {
            User = user;
            Application = application;
            Edition = edition;
        }
    }
}
