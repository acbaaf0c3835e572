using System.IO.Compression;

namespace BradaVan.IO.PPF;

/// <summary>
/// A packed folder: a ZIP archive of the folder's contents.
/// </summary>
[FileFormat("ppf")]
public class PPFFile {
    public string FilePath { get; }

    public PPFFile(string path) {
        FilePath = path;
    }

    /// <summary>
    /// Extracts the package into a folder, replacing the files it already holds.
    /// </summary>
    public void ExtractTo(string directory) {
        ZipFile.ExtractToDirectory(FilePath, directory, true);
    }
}
