/*
 * Computer identity whose Id is the HWID string in braces. UserIdentity appends this Id after an @
 * when a computer is attached.
 */
using System.Management;
using System.Security.Cryptography;

#pragma warning disable CA5351

namespace BradaVan.Security
{
    /// <summary>
    /// A computer identity
    /// </summary>
    public class ComputerIdentity : Identity
    {
        public override string Name { get; protected set; }
        public string HWID { get; private set; }

        public override string Id => "{" + HWID + "}";


        public ComputerIdentity(string name, string hwid) : base()
        {
            Name = name;
            HWID = hwid;
        }
    }
}
