using System.Reflection;
using System.Text;

namespace BradaVan.Extensions;

public static class StringExtensions {
    public static byte[] Bytes(this string text) => Encoding.UTF8.GetBytes(text);

    /// <summary>
    /// Reads the whole buffer, so it works after the stream was closed.
    /// </summary>
    public static string AsString(this MemoryStream stream) => Encoding.UTF8.GetString(stream.ToArray());

    public static string? GetProductName(this Assembly assembly) => assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product;

    public static Version? GetVersion(this Assembly assembly) => assembly.GetName().Version;
}
