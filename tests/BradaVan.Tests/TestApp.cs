using System.Text;
using BradaVan.IO;
using Xunit;

namespace BradaVan.Tests;

/// <summary>
/// Tests that construct an App share App.Current, so they run one at a time.
/// </summary>
[CollectionDefinition("App", DisableParallelization = true)]
public class AppCollection { }

/// <summary>
/// An app whose resources are the files given to <see cref="Create" />, packed in a ZIP file, and
/// whose data and crash report folders are temporary.
/// </summary>
internal class TestApp : App
{
    [ThreadStatic] private static string? pendingResources;

    // Field initializers run before App's constructor, which registers the providers.
    private readonly string resources = pendingResources!;
    private readonly string temp = TestFiles.NewDirectory();

    public string? ElevationMessage { get; private set; }
    public string? CrashReport { get; private set; }
    public string TestInstallId { get; } = "BradaVan.Tests." + Guid.NewGuid().ToString("N");

    public override string DataDirectory => Path.Combine(temp, "data");
    public override string CrashReportsDirectory => Path.Combine(temp, "crashes");
    protected override string InstallId => TestInstallId;

    public static TestApp Create(params (string Path, string Text)[] files) =>
        CreateWithData(files.Select(f => (f.Path, Encoding.UTF8.GetBytes(f.Text))).ToArray());

    public static TestApp CreateWithData(params (string Path, byte[] Data)[] files)
    {
        pendingResources = TestFiles.NewZip(files);
        return new TestApp();
    }

    public void Crash(Exception exception) => OnUnhandledException(exception);

    protected override void InitializeFramework()
    {
        base.InitializeFramework();
        ResourceManager.RegisterProvider("test", new ZipResourceProvider(resources));
    }

    protected override void OnElevationRequired(string message) => ElevationMessage = message;

    protected override void HandleCrash(string reportFile, string reportText) => CrashReport = File.ReadAllText(reportFile) == reportText ? reportText : null;
}
