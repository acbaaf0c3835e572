using System.Runtime.Serialization;

namespace BradaVan.IO;

/// <summary>
/// A file of a certain format, loaded when it is constructed. A file read from a path is loaded in
/// memory first, so the file is not held open.
/// </summary>
public abstract class FormattedFile {
    /// <summary>
    /// The file this one is linked to, if any. It has no setter, so it is never saved as data.
    /// </summary>
    public string? FilePath { get; }

    protected FormattedFile() { }

    /// <param name="path">The file to load.</param>
    /// <param name="canCreate">Whether a missing file is allowed (it is then left to be saved).</param>
    /// <param name="recreateOnError">Whether a file that fails to load is started anew instead of throwing.</param>
    /// <param name="deleteBroken">Whether a file that fails to load is deleted.</param>
    /// <exception cref="FileNotFoundException">The file is missing and canCreate is false.</exception>
    /// <exception cref="IOException">The file failed to load.</exception>
    protected FormattedFile(string path, bool canCreate = false, bool recreateOnError = false, bool deleteBroken = false) {
        FilePath = path;
        if (!File.Exists(path)) {
            if (canCreate)
                return;
            throw new FileNotFoundException("Unable to find " + path, path);
        }

        try {
            using (FileStream file = File.OpenRead(path))
                LoadChecked(IOUtil.LoadInMemory(file));
        } catch (IOException) {
            if (deleteBroken)
                File.Delete(path);
            if (!recreateOnError)
                throw;
        }
    }

    protected FormattedFile(Stream stream) {
        LoadChecked(stream);
    }

    protected abstract void Load(Stream stream);

    private void LoadChecked(Stream stream) {
        try {
            Load(stream);
        } catch (Exception e) when (e is SerializationException or InvalidDataException or Serialization.MemberNotFoundException or Serialization.TypeResolutionException) {
            throw new IOException("Unable to load file", e);
        }
    }
}
