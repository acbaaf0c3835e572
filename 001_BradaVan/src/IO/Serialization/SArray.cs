/*
 * Provides the shared base for array elements: a list of SElements that reports itself as an
 * array.
 */
using System.Collections;
using System.Collections.Generic;

#nullable enable

namespace BradaVan.IO.Serialization
{
    public abstract partial class SArray : SElement, IList<SElement>
    {
        public const string DefaultType = "List";

        public override bool IsArray => true;

        /// <summary>
        /// Returns this same instance, so no copy is made when an element is taken as an array.
        /// </summary>
        public override SArray AsArray()
        {
            return this;
        }

        public abstract IEnumerator<SElement> GetEnumerator();

        /// <summary>
        /// The non-generic enumerator forwards to the abstract generic one, so subclasses implement
        /// enumeration only once.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
