using System.IO.Compression;

namespace BradaVan.Tests;

/// <summary>
/// Temporary folders and ZIP files for the tests.
/// </summary>
internal static class TestFiles
{
    public static string NewDirectory()
    {
        string path = Path.Combine(Path.GetTempPath(), "bradavan-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }

    /// <summary>
    /// Writes each text at its relative path under a new folder.
    /// </summary>
    public static string NewTree(params (string Path, string Text)[] files)
    {
        string root = NewDirectory();
        foreach (var (path, text) in files)
            Write(Path.Combine(root, path), text);
        return root;
    }

    public static void Write(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
    }

    /// <summary>
    /// Packs each entry (path and bytes) in a new ZIP file.
    /// </summary>
    public static string NewZip(params (string Path, byte[] Data)[] entries)
    {
        string zip = Path.Combine(NewDirectory(), "resources.zip");
        using ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create);
        foreach (var (path, data) in entries)
        {
            using Stream stream = archive.CreateEntry(path).Open();
            stream.Write(data);
        }
        return zip;
    }
}
