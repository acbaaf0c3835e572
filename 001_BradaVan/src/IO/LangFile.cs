namespace BradaVan.IO;

/// <summary>
/// A language file: one "key=text" entry per line. Blank lines and lines starting with '#' are skipped.
/// </summary>
[FileFormat("lang")]
public class LangFile : FormattedFile {
    public Dictionary<string, string> Entries { get; } = new();

    public LangFile(Stream stream) : base(stream) { }

    protected override void Load(Stream stream) {
        using StreamReader reader = new(stream, leaveOpen: true);
        string? line;
        while ((line = reader.ReadLine()) != null) {
            int separator = line.IndexOf('=');
            if (separator > 0 && !line.StartsWith('#'))
                Entries[line[..separator].Trim()] = line[(separator + 1)..].Trim();
        }
    }
}
