namespace BradaVan.IO;

/// <summary>
/// The path of a resource inside the provider registered under a domain (e.g: "asm", "lib").
/// </summary>
public class ResourcePath {
    public string Domain { get; }
    public string Path { get; }

    public ResourcePath(string domain, string path) {
        Domain = domain;
        Path = path;
    }

    public override string ToString() => Domain + ":" + Path;

    public static implicit operator string(ResourcePath path) => path.ToString();
}
