/*
 * User identity made of a name, a SID and an optional computer. Its Id joins the SID in braces
 * with the computer's Id after an @, e.g. SID S-1 and HWID H give {S-1}@{H}. Identity.Equals
 * compares users by these parts.
 */
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Cryptography;

#pragma warning disable CA5351

namespace BradaVan.Security
{
    /// <summary>
    /// Represents a user identity, with a SID, name and optionally its computer
    /// </summary>
    public class UserIdentity : Identity
    {
        public override string Name { get; protected set; }
        public string SID { get; private set; }
        public ComputerIdentity? Computer { get; private set; }

        public override string Id => "{" + SID + "}" + (Computer != null ? "@" + Computer.Id : "");


        public UserIdentity(string name, string sid, ComputerIdentity? computer = null)
        {
            Name = name;
            SID = sid;
            Computer = computer;
        }
    }
}
