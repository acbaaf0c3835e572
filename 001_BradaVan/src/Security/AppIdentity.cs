/*
 * Application identity keyed by a GUID. Its Id is the GUID's default text form in braces, which
 * Identity uses for equality and as the encryption password.
 */
using System;
using System.Security.Cryptography;

#pragma warning disable CA5351

namespace BradaVan.Security
{
    /// <summary>
    /// Represents an application identity
    /// </summary>
    public class AppIdentity : Identity
    {
        public override string Name { get; protected set; } = null!;
        public Guid UUID { get; private set; }

        public override string Id => "{" + UUID.ToString() + "}";

        /// <summary>
        /// Guid.Parse throws FormatException when the text is not a GUID.
        /// </summary>
        public AppIdentity(string name, string uuid) : this(name, Guid.Parse(uuid))
        {
        }

        public AppIdentity(string name, Guid uuid) : base()
        {
            Name = name;
            UUID = uuid;
        }
    }
}
