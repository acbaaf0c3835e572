using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text.RegularExpressions;

namespace BradaVan.IO;

/// <summary>
/// The embedded resources of an assembly; a resource's manifest name is the root namespace and
/// its path with '.' for '/'.
/// </summary>
public class AssemblyResourceProvider : IResourceProvider {
    private readonly Assembly assembly;
    private readonly string rootNamespace;

    public AssemblyResourceProvider(Assembly assembly, string? rootNamespace = null) {
        this.assembly = assembly;
        this.rootNamespace = rootNamespace ?? assembly.GetName().Name ?? "";
    }

    public bool ResourceExists(string path) => assembly.GetManifestResourceInfo(GetManifestName(path)) != null;

    public Stream GetResourceStream(string path) {
        if (TryGetResourceStream(path, out Stream? stream))
            return stream;
        throw new ResourceNotFoundException(path);
    }

    public bool TryGetResourceStream(string path, [MaybeNullWhen(false)] out Stream stream) {
        stream = assembly.GetManifestResourceStream(GetManifestName(path));
        return stream != null;
    }

    /// <summary>
    /// Every dot of a manifest name but the last one is read as a folder separator.
    /// </summary>
    public void GetAllResources(string searchPattern, List<ResourcePath> resourceList, string thisDomain) {
        string pattern = IOUtil.GetPatternRegex(IOUtil.NormalizePath(searchPattern, '/'));
        string prefix = rootNamespace + ".";
        foreach (string name in assembly.GetManifestResourceNames()) {
            if (!name.StartsWith(prefix))
                continue;
            string path = name[prefix.Length..];
            int extension = path.LastIndexOf('.');
            if (extension > 0)
                path = path[..extension].Replace('.', '/') + path[extension..];
            if (Regex.IsMatch(path, pattern, RegexOptions.IgnoreCase))
                resourceList.Add(new ResourcePath(thisDomain, path));
        }
    }

    public void Dispose() {
        GC.SuppressFinalize(this);
    }

    private string GetManifestName(string path) => rootNamespace + "." + IOUtil.NormalizePath(path, '/').Replace('/', '.');
}
