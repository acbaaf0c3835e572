using System.Diagnostics.CodeAnalysis;

namespace BradaVan.IO;

public interface IResourceProvider : IDisposable {
    /// <returns>True if the resource exists, false otherwise</returns>
    bool ResourceExists(string path);

    /// <summary>
    /// Gets the <see cref="Stream"/> which represents a resource with the specified file path
    /// </summary>
    Stream GetResourceStream(string path);

    /// <summary>
    /// The stream is non-null only when this returns true.
    /// </summary>
    bool TryGetResourceStream(string path, [MaybeNullWhen(false)] out Stream stream);

    /// <summary>
    /// Adds the matches to resourceList instead of returning a new list.
    /// </summary>
    void GetAllResources(string searchPattern, List<ResourcePath> resourceList, string thisDomain);
}

public enum StreamMode { Read, Write }
