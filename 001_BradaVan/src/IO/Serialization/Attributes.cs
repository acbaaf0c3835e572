/*
 * Declares two empty marker attributes, one for properties and one for properties or fields.
 */
using System;

namespace BradaVan.IO.Serialization
{
    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreDataAttribute : Attribute
    {
    }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class SaveDataAttribute : Attribute
    {
    }
}
