/*
 * Base class for named identities whose Id string serves two purposes: it is the equality key, and
 * it is the password for stream encryption. TransformStream passes the Id to Secret, which derives
 * a key from it.
 */
using System.IO;
using BradaVan.IO;
using BradaVan.IO.Serialization;

namespace BradaVan.Security
{
    /// <summary>
    /// Represents an Identity. Usually used to identify a user, application or license
    /// </summary>
    public abstract class Identity : ICryptoTransformer
    {
        public abstract string Name { get; protected set; }
        public abstract string Id { get; }
        /// <summary>
        /// Needs seeking because the Secret transform ends in ProxyAESKey, which moves the stream
        /// position.
        /// </summary>
        [IgnoreData]
        public bool TransformRequiresSeek => true;

        public override string ToString()
        {
            return Name + " (" + Id + ")";
        }

        public Stream TransformStream(Stream baseStream, StreamMode mode)
        {
            return new Secret(Id).TransformStream(baseStream, mode);
        }

        public override bool Equals(object? obj)
        {
            if (obj is Identity identity)
            {
                // Users are compared by SID and by the attached computer's HWID, not by Id. Two
                // users with no computer match on SID alone, and a user never equals a non-user
                // identity.
                if (this is UserIdentity user)
                {
                    if (obj is UserIdentity user2)
                    {
                        return user.SID == user2.SID && user.Computer?.HWID == user2.Computer?.HWID;
                    }
                    return false;
                }
                // Other identities must have the same runtime type and an equal Id.
                return identity.GetType() == GetType() && identity.Id == Id;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
