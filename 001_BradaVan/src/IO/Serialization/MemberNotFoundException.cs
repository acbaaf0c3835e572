/*
 * Declares an exception that only forwards its message; XMLFile.Load catches it to skip a key.
 */
using System;

namespace BradaVan.IO.Serialization
{
    public class MemberNotFoundException : Exception
    {
        public MemberNotFoundException(string message) : base(message)
        {
        }
    }
}
