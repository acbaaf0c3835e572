using System.Reflection;
using System.Text;

namespace BradaVan.Extensions;

public static class StringExtensions {
    public static byte[] Bytes(this string text) => Encoding.UTF8.GetBytes(text);

    /// <summary>
    /// Reads the whole buffer, so it works after the stream was closed; a byte-order mark is dropped.
    /// </summary>
    public static string AsString(this MemoryStream stream) => new StreamReader(new MemoryStream(stream.ToArray()), Encoding.UTF8).ReadToEnd();

    public static string? GetProductName(this Assembly assembly) => assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product;

    public static Version? GetVersion(this Assembly assembly) => assembly.GetName().Version;
}
