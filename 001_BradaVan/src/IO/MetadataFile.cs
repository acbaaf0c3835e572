using BradaVan.IO.Serialization;
using BradaVan.IO.Serialization.XML;

namespace BradaVan.IO;

/// <summary>
/// An app's metadata (app.meta): an XML element whose entries are read by name.
/// </summary>
[FileFormat("meta")]
public class MetadataFile : FormattedFile {
    private SElement? root;

    /// <summary>
    /// Empty metadata: every entry reads as its default.
    /// </summary>
    public MetadataFile() { }

    public MetadataFile(Stream stream) : base(stream) { }

    public T Get<T>(string name, T defaultValue) => root != null ? root.Get(name, defaultValue) : defaultValue;

    protected override void Load(Stream stream) {
        root = XMLSerializer.Parse(stream);
    }
}
