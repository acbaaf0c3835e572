using System.Diagnostics;
using BradaVan.Install;
using BradaVan.IO;
using Xunit;

namespace BradaVan.Tests;

/// <summary>
/// The "App" collection is shared with NetworkTests, so xUnit runs the two classes one after the
/// other rather than in parallel, which keeps their use of static I18n, Log and environment
/// variables from overlapping.
/// </summary>
[Collection("App")]
public class AppTests
{
    /// <summary>
    /// A non-portable beta app with a fixed UUID that asks for common data; the first test checks
    /// each of these attributes.
    /// </summary>
    private const string Meta = """<Meta UUID="3f2504e0-4f89-11d3-9a0c-0305e82c3301" VersionType="beta" Portable="false" UseCommonData="true" />""";

    [Fact]
    public void MetadataSetsIdentityDirectoriesAndCommonData()
    {
        using TestApp app = TestApp.Create(("app.meta", Meta));
        Assert.Equal(Guid.Parse("3f2504e0-4f89-11d3-9a0c-0305e82c3301"), app.Identity!.UUID);
        Assert.False(app.IsPortable);
        // DisplayName is expected to be the app name, the version and then VersionType, separated
        // by spaces.
        Assert.Equal($"{app.AppName} {app.Version} beta", app.DisplayName);
        Assert.Equal(Path.Combine(Platform.UserDocumentsDirectory, "Pursuit", app.AppName), app.UserDirectory);
        Assert.True(Path.IsPathFullyQualified(app.UserDirectory) && Path.IsPathFullyQualified(app.UserDataDirectory));
        Assert.Equal(Path.Combine(Platform.UserDataDirectory, "Pursuit", app.AppName, "Latest.log"), app.LogFilePath);
        // The test passes only when Platform.IsAdmin is true in the run, which goes together with
        // ElevationMessage being null below.
        Assert.True(Platform.IsAdmin);
        Assert.True(Directory.Exists(app.DataDirectory));
        // UseCommonData="true" is expected to create DataDirectory and give everyone full control
        // over it.
        Assert.True(app.DataDirectory.DoesEveryoneHaveFullControl());
        Assert.Null(app.ElevationMessage);
    }

    [Fact]
    public void MissingOrIncompleteMetadata()
    {
        using TestApp portable = TestApp.Create();
        // With no app.meta the app is portable, its UUID is Guid.Empty and its user directory is
        // its working directory.
        Assert.True(portable.IsPortable);
        Assert.Equal(Guid.Empty, portable.Identity!.UUID);
        Assert.Equal(portable.WorkingDirectory, portable.UserDirectory);
        // A RemoteStore attribute on its own is expected to be rejected at creation; NetworkTests
        // always pairs it with HDSToken.
        Assert.Throws<ArgumentException>(() => TestApp.Create(("app.meta", """<Meta RemoteStore="store" />""")));
        using TestApp broken = TestApp.Create(("app.meta", "<Meta"));
        // Unparsable metadata does not throw; the app falls back to portable, as it does with no
        // file at all.
        Assert.True(broken.IsPortable);
    }

    [Fact]
    public void UnhandledExceptionWritesACrashReport()
    {
        TestApp app = TestApp.Create();
        // Crash is expected to write exactly one file into CrashReportsDirectory and expose its
        // text, which carries the exception message.
        app.Crash(new InvalidOperationException("boom"));
        Assert.Contains("boom", app.CrashReport);
        Assert.Contains("crash report", app.CrashReport);
        Assert.Single(Directory.GetFiles(app.CrashReportsDirectory));
    }

    [Fact]
    public void StartInstallerRunsTheInstallerWithItsAction()
    {
        using TestApp app = TestApp.Create(("app.meta", """<Meta Portable="false" />"""));
        // A non-portable app with no install record cannot find an installer.
        Assert.Throws<FileNotFoundException>(() => app.StartInstaller(InstallerAction.Update));

        string installDir = TestFiles.NewDirectory();
        // The install record for this test app is looked up as
        // CommonDataDirectory/Pursuit/Installs/<TestInstallId>.xml, and its Path names the install
        // folder.
        string record = Path.Combine(Platform.CommonDataDirectory, "Pursuit", "Installs", app.TestInstallId + ".xml");
        new XMLFile<InstallInfo>(new InstallInfo { Path = installDir }).SaveTo(record);
        try
        {
            // A record whose folder holds no installer program still gives FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => app.StartInstaller(InstallerAction.Update));
            // The test's Installer program, copied under Platform.InstallerName, writes the
            // arguments it got into installer-action.txt in its own folder.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Installer"), Path.Combine(installDir, Platform.InstallerName));
            using Process process = app.StartInstaller(InstallerAction.Update, true)!;
            Assert.True(process.WaitForExit(10000));
            // InstallerAction.Update maps to --update and the second argument, true, adds
            // --silent.
            Assert.Equal("--update --silent", File.ReadAllText(Path.Combine(installDir, "installer-action.txt")).Trim());
        }
        finally
        {
            // The record lives in a machine-wide folder, so it is removed even when an assertion
            // fails.
            File.Delete(record);
        }

        using TestApp portable = TestApp.Create();
        // A portable app has no install to repair, so starting the installer is refused.
        Assert.Throws<InvalidOperationException>(() => portable.StartInstaller(InstallerAction.Repair));
    }

    private class Recorder : IObserver<string?>
    {
        public List<string?> Values { get; } = new();
        public void OnNext(string? value) => Values.Add(value);
        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }

    [Fact]
    public void I18nLoadsLanguagesWithFallback()
    {
        using TestApp app = TestApp.Create(
            ("lang/en-US.lang", "Greeting=Hello {0}\nOnlyEnglish=Only in English\nLabel.Name=Name"),
            ("lang/fr-FR.lang", "# French\nGreeting=Bonjour {0}\nLabel.Name=Nom"));
        // Assigning app.I18n is what makes the static I18n calls below answer from these files;
        // until a language is loaded I18n.IsLoaded stays false.
        I18nManager i18n = app.I18n = new I18nManager(app.ResourceManager);
        Assert.Equal(new[] { "en-US", "fr-FR" }, i18n.SupportedLanguages.Order());
        Assert.False(I18n.IsLoaded);

        LocalizedMessage message = i18n.GetMessage("Greeting", "Bob");
        Recorder recorder = new();
        // While subscribed, the recorder gets a freshly formatted greeting each time a language
        // loads.
        using (message.Subscribe(recorder))
        {
            i18n.LoadLanguage("fr-FR");
            Assert.Equal("Bonjour Bob", recorder.Values.Last());
            Assert.Equal("Only in English", i18n.Localize("OnlyEnglish"));
            // A key missing from every language comes back as the key itself, while OnlyEnglish
            // falls back to en-US.
            Assert.Equal("Missing", i18n.Localize("Missing"));
            Assert.True(I18n.IsLoaded);
            // The two-part form joins "Label" and "Name" into the key Label.Name, so it reads
            // "Nom" in French.
            Assert.Equal("Nom", I18n.Localize("Label", "Name"));
            // Passing an object is expected to use its type's name as the prefix, so the private
            // class Label gives the same key, Label.Name.
            Assert.Equal(i18n.Localize("Label.Name"), I18n.Localize(new Label(), "Name"));

            // An unknown language leaves en-US current and pushes the English text to subscribers.
            i18n.LoadLanguage("xx-XX");
            Assert.Equal("en-US", i18n.CurrentLanguage);
            Assert.Equal("Hello Bob", recorder.Values.Last());
        }
        i18n.LoadLanguage("fr-FR");
        // After the subscription is disposed, loading French pushes nothing, so the last value
        // stays English.
        Assert.Equal("Hello Bob", recorder.Values.Last());

        i18n.LoadLanguage("en-US");
        // 1536 bytes is 1.5 × 1024, shown with two decimals; 150 seconds, which is 2.5 minutes, is
        // expected as "2 minutes"; 60 seconds uses the singular.
        Assert.Equal("1.50 KB", NumberFormat.GetSize(1536));
        Assert.Equal("2 minutes", NumberFormat.GetTime(150));
        Assert.Equal("1 minute", NumberFormat.GetTime(60));
    }

    /// <summary>
    /// The class exists only for its type name, used by I18n.Localize(object, string).
    /// </summary>
    private class Label { }

    [Fact]
    public void SetLogsDirMovesTheOldLogAside()
    {
        string dir = TestFiles.NewTree(("Latest.log", "old"));
        try
        {
            // Pointing the log at a folder that already holds Latest.log is expected to move the
            // old file to another name in the same folder and start a new Latest.log.
            Log.SetLogsDir(dir);
            Log.Info("new entry");
            Assert.Contains("new entry", File.ReadAllText(Path.Combine(dir, "Latest.log")));
            string moved = Assert.Single(Directory.GetFiles(dir), f => f != Path.Combine(dir, "Latest.log"));
            Assert.Equal("old", File.ReadAllText(moved));
        }
        finally
        {
            // Resetting to null in finally stops later tests from logging into this temporary
            // folder.
            Log.SetLogsDir(null);
        }
    }
}
