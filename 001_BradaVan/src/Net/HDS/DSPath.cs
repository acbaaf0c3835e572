using BradaVan.IO.Serialization;
using BradaVan.IO.Serialization.XML;
using System;
using System.Linq;

namespace BradaVan.Net.HDS
{
    /// <summary>
    /// Represents a HDS datastore path
    /// </summary>
    public class DSPath
    {
        /// <summary>
        /// Check if a path name is valid
        /// </summary>
        /// <param name="name">The name to check</param>
        /// <returns>True if valid, false otherwise</returns>
        public static bool IsValidName(string name)
        {
            // Blocks the separators "/" and "\", and also ".", so that names such as ".." cannot
            // appear. An empty name passes this check but is then dropped by ToElements.
            return !name.Contains('.') && !name.Contains('/') && !name.Contains('\\');
        }

        /// <summary>
        /// Empty segments are removed, so leading, trailing and repeated slashes vanish. For
        /// example, "/a//b/" gives ["a", "b"] and "" gives the root.
        /// </summary>
        private static string[] ToElements(string path)
        {
            // parse specific parts of the path
            return path.Split('/').Where((e) => !string.IsNullOrEmpty(e)).ToArray();
        }

        /// <summary>
        /// The elements of this datastore path
        /// </summary>
        public string[] Elements { get; private set; }

        /// <summary>
        /// The length of this path
        /// </summary>
        public int Length => Elements.Length;

        /// <summary>
        /// The string value of this path
        /// </summary>
        public string Value => string.Join('/', Elements);

        /// <summary>
        /// Is this path the root path ('')
        /// </summary>
        public bool IsRoot => Length == 0;

        /// <summary>
        /// Get the parent of this path. Cannot be called on a root path.
        /// </summary>
        public DSPath Parent
        {
            get
            {
                // The root has no elements, so there is no parent to build. BaseName has no such
                // check and throws from Last() on the root.
                if (Length == 0)
                    throw new InvalidOperationException("Cannot get the parent of a root DataStore path");

                // Drops only the last element, so a path "a/b/c" has the parent "a/b" and a
                // single-element path has the root as its parent.
                return new DSPath(Elements[..^1]);
            }
        }

        /// <summary>
        /// Get the basename of this path
        /// </summary>
        public string BaseName => Elements.Last();

        /// <summary>
        /// Create a new datastore path from an existing relative path
        /// </summary>
        /// <param name="path">The path</param>
        public DSPath(string path = "")
        {
            // No name validation happens here, so elements containing "." or "\" are accepted as
            // given.
            Elements = ToElements(path);
        }

        /// <summary>
        /// Create a new datastore path from a parent and relative path
        /// </summary>
        /// <param name="parent">The parent path</param>
        /// <param name="relPath">The relative path</param>
        public DSPath(DSPath parent, string relPath)
        {
            // The relative part is split but not validated; only At(string) checks names.
            var relPathElements = ToElements(relPath);
            // Builds a new array instead of changing the parent, so the parent path stays
            // unchanged.
            Elements = new string[parent.Length + relPathElements.Length];
            Array.Copy(parent.Elements, 0, Elements, 0, parent.Elements.Length);
            Array.Copy(relPathElements, 0, Elements, parent.Elements.Length, relPathElements.Length);
        }

        /// <summary>
        /// Takes the array without copying it; callers must not change it afterwards.
        /// </summary>
        private DSPath(string[] elements)
        {
            Elements = elements;
        }

        /// <summary>
        /// Create a new datastore path from this path and the specified name
        /// </summary>
        /// <param name="name">The name to append to this path</param>
        /// <returns>A new DataStore path</returns>
        public DSPath At(string name)
        {
            // Rejects a whole relative path such as "a/b", so each At call adds exactly one
            // element.
            if (!IsValidName(name))
                throw new ArgumentException("Invalid HDS name");

            return new DSPath(this, name);
        }

        /// <summary>
        /// Create a new datastore path from this path and the specified index
        /// </summary>
        /// <param name="index">The index to append to this path</param>
        /// <returns>A new DataStore path</returns>
        public DSPath At(int index)
        {
            // The "$" doubled before the brace is a literal character, so index 3 appends the
            // element "$3". The index is not checked, so negative values give "$-1".
            return new DSPath(this, $"${index}");
        }

        /// <summary>
        /// Get the string representation of this path
        /// </summary>
        /// <returns>The value of this path</returns>
        public override string ToString() => Value;

        /// <summary>
        /// Check if this path equals another
        /// </summary>
        /// <param name="obj">The other path</param>
        /// <returns>True if equal, false otherwise</returns>
        public override bool Equals(object? obj)
        {
            // Compares the joined values, so paths built from "/a/b" and "a/b/" are equal.
            if (obj is not DSPath o)
                return false;
            return Value.Equals(o.Value);
        }

        /// <summary>
        /// Get the hash code of this path
        /// </summary>
        public override int GetHashCode() => Value.GetHashCode();

        public static bool operator ==(DSPath? a, DSPath? b)
        {
            // Two nulls are equal, but a single null is never equal to a path.
            if (a is null || b is null)
                return a is null == b is null;
            return a.Equals(b);
        }
        /// <summary>
        /// Unlike ==, these parameters are not nullable, but nulls are still handled through ==.
        /// </summary>
        public static bool operator !=(DSPath a, DSPath b) => !(a == b);

        /// <summary>
        /// Throws on a null path; the result is the normalized value without a leading slash.
        /// </summary>
        public static implicit operator string(DSPath path) => path.Value;
    }
}
