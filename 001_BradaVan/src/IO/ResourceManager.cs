using System.Diagnostics.CodeAnalysis;

namespace BradaVan.IO;

/// <summary>
/// An app's resources: the providers it registered, asked in the order they were registered.
/// </summary>
public class ResourceManager : IDisposable {
    private readonly List<KeyValuePair<string, IResourceProvider>> providers = new();

    public void RegisterProvider(string domain, IResourceProvider provider) {
        providers.Add(new KeyValuePair<string, IResourceProvider>(domain, provider));
    }

    /// <summary>
    /// Looks a plain path up in every provider, whatever its domain.
    /// </summary>
    public bool TryGetResourceStream(string path, [MaybeNullWhen(false)] out Stream stream) {
        foreach (var (_, provider) in providers) {
            if (provider.TryGetResourceStream(path, out stream))
                return true;
        }
        stream = null;
        return false;
    }

    /// <exception cref="ResourceNotFoundException">No provider of that domain has the resource.</exception>
    public Stream GetResourceStream(ResourcePath path) {
        foreach (var (domain, provider) in providers) {
            if (domain == path.Domain && provider.TryGetResourceStream(path.Path, out Stream? stream))
                return stream;
        }
        throw new ResourceNotFoundException(path);
    }

    public List<ResourcePath> GetAllResources(string searchPattern) {
        List<ResourcePath> resources = new();
        foreach (var (domain, provider) in providers)
            provider.GetAllResources(searchPattern, resources, domain);
        return resources;
    }

    public void Dispose() {
        foreach (var (_, provider) in providers)
            provider.Dispose();
        providers.Clear();
        GC.SuppressFinalize(this);
    }
}

public class ResourceNotFoundException : IOException {
    public ResourceNotFoundException(string path) : base("Resource not found: " + path) { }
}

/// <summary>
/// The file extension of a file format class.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class FileFormatAttribute : Attribute {
    public string Extension { get; }

    public FileFormatAttribute(string extension) {
        Extension = extension;
    }
}
