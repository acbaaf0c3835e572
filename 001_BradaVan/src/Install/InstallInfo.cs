using BradaVan.IO;

namespace BradaVan.Install;

/// <summary>
/// The record an installer leaves for an installed app: an XML file named by its install id in
/// the common data directory.
/// </summary>
public class InstallInfo {
    /// <summary>
    /// Where the app is installed.
    /// </summary>
    public string Path { get; set; } = "";

    /// <exception cref="FileNotFoundException">No app with that install id is installed.</exception>
    public static InstallInfo Get(string installId) =>
        new XMLFile<InstallInfo>(System.IO.Path.Combine(Platform.CommonDataDirectory, "Pursuit", "Installs", installId + ".xml")).Content;
}
