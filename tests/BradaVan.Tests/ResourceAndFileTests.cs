/*
 * Tests for resource lookup, XML-backed files and progress-reported file tasks, each building its
 * own temporary files through TestFiles helpers. The zip and resource-manager tests check that
 * paths are found by wildcard, tagged with the domain they were listed under, and opened as
 * streams. The XML tests save and reload typed settings and check how broken, stale or unknown
 * content is reported, deleted or replaced. The task tests run copy, move and delete tasks in one
 * TaskSequence under a ProgressManager, then check the disk and the recorded progress values,
 * including what disposing the manager mid-run leaves behind.
 */
using System.Text;
using BradaVan.IO;
using BradaVan.IO.Serialization;
using BradaVan.Threading.Tasks;
using Xunit;

namespace BradaVan.Tests;

/// <summary>
/// Settings file with three serializable values; the constructor flags are passed straight to
/// XMLFile, which the broken-file test drives one at a time.
/// </summary>
public class Settings : XMLFile
{
    public string Name { get; set; } = "default";
    public int Volume { get; set; }
    public string? Note { get; set; }

    public Settings(string path, bool canCreate = false, bool recreateOnError = false, bool deleteBroken = false)
        : base(path, canCreate, recreateOnError, deleteBroken) { }
}

public class ResourceAndFileTests
{
    private static byte[] Text(string text) => Encoding.UTF8.GetBytes(text);

    [Fact]
    public void ZipProviderListsOpensAndRefuses()
    {
        // Three entries: two match the lang wildcard and one, with an upper-case extension, sits
        // in another folder, so the listing must leave it out.
        string zip = TestFiles.NewZip(("lang/en-US.lang", Text("A=a")), ("lang/fr-FR.lang", Text("A=b")), ("sounds/beep.WAV", new byte[] { 1, 2, 3 }));
        using ZipResourceProvider provider = new(zip);
        List<ResourcePath> found = new();
        // The third argument is the domain stamped on each found path, which the next assertion
        // checks.
        provider.GetAllResources("lang/*.lang", found, "zip");
        // Order() sorts the paths, so the assertion does not depend on the order the archive lists
        // its entries.
        Assert.Equal(new[] { "lang/en-US.lang", "lang/fr-FR.lang" }, found.Select(p => p.Path).Order());
        Assert.All(found, p => Assert.Equal("zip", p.Domain));

        // A backslash path with a leading separator still opens the sound entry, and its contents
        // come back as an in-memory stream of the three stored bytes.
        using (Stream sound = provider.GetResourceStream("\\sounds\\beep.WAV"))
        {
            Assert.IsType<MemoryStream>(sound);
            Assert.Equal(3, sound.Length);
        }
        using (StreamReader reader = new(provider.GetResourceStream("lang/fr-FR.lang")))
            Assert.Equal("A=b", reader.ReadToEnd());
        // A missing entry gives false from the Try form but ResourceNotFoundException from the
        // plain form.
        Assert.False(provider.TryGetResourceStream("missing.txt", out _));
        Assert.Throws<ResourceNotFoundException>(() => provider.GetResourceStream("missing.txt"));
        // A file whose text is not a zip archive makes the provider constructor throw IOException.
        Assert.Throws<IOException>(() => new ZipResourceProvider(TestFiles.NewTree(("bad.zip", "not a zip")) + "/bad.zip"));
    }

    [Fact]
    public void ResourceManagerFindsResourcesInEveryProvider()
    {
        using ResourceManager manager = new();
        // The assembly provider is expected to find app.meta and the en-US and fr-FR lang files
        // among the test assembly's resources; the zip adds a third lang file.
        manager.RegisterProvider("asm", new AssemblyResourceProvider(typeof(ResourceAndFileTests).Assembly));
        manager.RegisterProvider("zip", new ZipResourceProvider(TestFiles.NewZip(("lang/de-DE.lang", Text("A=c")))));

        Assert.True(manager.TryGetResourceStream("app.meta", out Stream? meta));
        meta!.Dispose();
        List<ResourcePath> langs = manager.GetAllResources("lang/*.lang");
        // ResourcePath.ToString gives domain:path, and the listing merges matches from both
        // providers.
        Assert.Equal(new[] { "asm:lang/en-US.lang", "asm:lang/fr-FR.lang", "zip:lang/de-DE.lang" }, langs.Select(p => p.ToString()).Order());
        using (StreamReader reader = new(manager.GetResourceStream(new ResourcePath("zip", "lang/de-DE.lang"))))
            Assert.Equal("A=c", reader.ReadToEnd());
        // A path naming the asm domain is looked up only there, so a file held only by the zip
        // provider is not found.
        Assert.Throws<ResourceNotFoundException>(() => manager.GetResourceStream(new ResourcePath("asm", "lang/de-DE.lang")));
    }

    [Fact]
    public void XmlFilesSaveLoadAndSkipUnknownKeys()
    {
        // The file sits in a settings subfolder of a fresh directory, so saving it needs that
        // folder to be created.
        string path = Path.Combine(TestFiles.NewDirectory(), "settings", "user.xml");
        // Without canCreate a missing file throws FileNotFoundException.
        Assert.Throws<FileNotFoundException>(() => new Settings(path));
        Settings settings = new(path, canCreate: true) { Name = "mine", Volume = 7 };
        settings.Save();
        Settings loaded = new(path);
        // Note was never set, so it reloads as null; Name and Volume keep the saved values.
        Assert.Equal(("mine", 7, (string?)null), (loaded.Name, loaded.Volume, loaded.Note));
        // The saved XML holds only the data properties, not the base class's file path.
        Assert.DoesNotContain("FilePath", File.ReadAllText(path));

        // Inserts an attribute Settings has no property for; loading still gives Volume 7, so such
        // keys are skipped here.
        File.WriteAllText(path, File.ReadAllText(path).Replace("Volume=", "Unknown=\"1\" Volume="));
        Assert.Equal(7, new Settings(path).Volume);

        string sample = Path.Combine(TestFiles.NewDirectory(), "sample.xml");
        // SaveTo writes the wrapped content to a given path, and the path constructor reads it
        // back into Content.
        new XMLFile<Sample>(new Sample { Name = "s", Tags = new() { "t" } }).SaveTo(sample);
        Sample content = new XMLFile<Sample>(sample).Content;
        Assert.Equal(("s", "t"), (content.Name, content.Tags.Single()));
    }

    [Fact]
    public void BrokenFilesThrowOrAreDeletedOrRecreated()
    {
        string path = Path.Combine(TestFiles.NewDirectory(), "broken.xml");
        // An unterminated start tag, so the file cannot be parsed.
        File.WriteAllText(path, "<Settings");
        // The parse failure comes out as an IOException whose inner exception is a
        // SerializationException or a subclass of it.
        Assert.IsAssignableFrom<System.Runtime.Serialization.SerializationException>(Assert.Throws<IOException>(() => new Settings(path)).InnerException);
        // With recreateOnError the load returns default values instead of throwing, and the file
        // stays on disk.
        Assert.Equal("default", new Settings(path, recreateOnError: true).Name);
        Assert.True(File.Exists(path));
        // This load still fails, so the recreating load above left the broken text in place;
        // deleteBroken removes the file yet still throws.
        Assert.Throws<IOException>(() => new Settings(path, deleteBroken: true));
        Assert.False(File.Exists(path));
        // Well-formed XML whose root is another type is still refused with IOException.
        Assert.Throws<IOException>(() => new Settings(TestFiles.NewTree(("list.xml", "<List/>")) + "/list.xml"));

        // One file carries an attribute Sample has no member for, the other a root type that
        // cannot be resolved.
        string stale = TestFiles.NewTree(("stale.xml", "<Sample Old=\"1\" />"), ("unknown.xml", "<NoSuchType />")) + "/";
        // Unlike the Settings case above, an unknown member in XMLFile<Sample> is an error,
        // reported as MemberNotFoundException inside the IOException.
        Assert.IsType<MemberNotFoundException>(Assert.Throws<IOException>(() => new XMLFile<Sample>(stale + "stale.xml")).InnerException);
        Assert.IsType<TypeResolutionException>(Assert.Throws<IOException>(() => new XMLFile<Sample>(stale + "unknown.xml")).InnerException);
        // Recreating on error leaves Content null rather than a new Sample.
        Assert.Null(new XMLFile<Sample>(stale + "stale.xml", recreateOnError: true).Content);
    }

    /// <summary>
    /// Records every progress value it is given, in order; the getter returns the last one, or 0
    /// before any report.
    /// </summary>
    private class Monitor : IProgressMonitor
    {
        public List<double> Values { get; } = new();
        public ProgressState ProgressState { get; set; }
        /// <summary>
        /// The lock stops two setters running at once from corrupting the list.
        /// </summary>
        public double Progress { get => Values.LastOrDefault(); set { lock (Values) Values.Add(value); } }
    }

    [Fact]
    public void ProgressManagerRunsCopyMoveAndDeleteTasks()
    {
        string source = TestFiles.NewTree(("a.txt", "new a"), ("sub/b.txt", "new b"));
        // An empty folder in the source checks that copies bring empty directories along.
        Directory.CreateDirectory(Path.Combine(source, "empty"));
        // The copy target already holds a.txt; without overrideExisting it keeps the old text but
        // still gains sub/b.txt.
        string copy = TestFiles.NewTree(("a.txt", "old a"));
        string replaced = TestFiles.NewTree(("a.txt", "old a"));
        string moveFrom = TestFiles.NewTree(("c.txt", "c"), ("deep/d.txt", "d"));
        string moveTo = TestFiles.NewDirectory();
        string doomed = TestFiles.NewTree(("e.txt", "e"), ("more/f.txt", "f"));
        string single = TestFiles.NewTree(("g.txt", "g"), ("h.txt", "h"));

        TaskSequence sequence = new();
        sequence.AddTask(new CopyTask(source, copy));
        // Same source and starting state, but overrideExisting replaces a.txt with the new text.
        sequence.AddTask(new CopyTask(source, replaced, overrideExisting: true));
        sequence.AddTask(new MoveTask(moveFrom, moveTo));
        sequence.AddTask(new DeleteTask(doomed));
        // Single-file copy into a copied folder that does not exist yet, followed by a single-file
        // move that acts as a rename.
        sequence.AddTask(new CopyTask(Path.Combine(single, "g.txt"), Path.Combine(single, "copied", "g.txt")));
        sequence.AddTask(new MoveTask(Path.Combine(single, "h.txt"), Path.Combine(single, "moved.txt")));
        using ProgressManager manager = new();
        Monitor monitor = new();
        manager.AddMonitor(monitor);
        // The wait is capped at ten seconds and its result is not checked; the file assertions
        // below catch an unfinished run.
        manager.Run(sequence).Wait(10000);
        // Once the sequence has run it refuses new tasks with InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => sequence.AddTask(new DeleteTask(copy)));

        Assert.Equal("old a", File.ReadAllText(Path.Combine(copy, "a.txt")));
        Assert.Equal("new b", File.ReadAllText(Path.Combine(copy, "sub", "b.txt")));
        Assert.True(Directory.Exists(Path.Combine(copy, "empty")));
        Assert.Equal("new a", File.ReadAllText(Path.Combine(replaced, "a.txt")));
        Assert.Equal("d", File.ReadAllText(Path.Combine(moveTo, "deep", "d.txt")));
        Assert.False(Directory.Exists(moveFrom));
        Assert.False(Directory.Exists(doomed));
        Assert.Equal("g", File.ReadAllText(Path.Combine(single, "copied", "g.txt")));
        Assert.Equal("h", File.ReadAllText(Path.Combine(single, "moved.txt")));
        Assert.False(File.Exists(Path.Combine(single, "h.txt")));
        Assert.Contains(1.0, monitor.Values);
        // Pairs each value with the next and, up to the first pair whose second value is 0,
        // requires no drop: for 0.2, 0.5, 1.0, 0, 0.3 only 0.2→0.5 and 0.5→1.0 are checked.
        Assert.True(monitor.Values.Zip(monitor.Values.Skip(1)).TakeWhile(p => p.Second != 0).All(p => p.Second >= p.First));
    }

    /// <summary>
    /// Monitor that disposes its manager on the first progress value above zero, cancelling the
    /// work while it runs.
    /// </summary>
    private class Canceller : IProgressMonitor
    {
        public ProgressManager? Manager { get; set; }
        public ProgressState ProgressState { get; set; }
        public double Progress { get => 0; set { if (value > 0) Manager?.Dispose(); } }
    }

    [Fact]
    public void DisposingTheManagerStopsARunningCopyAndASequenceBeforeItsNextTask()
    {
        string source = TestFiles.NewTree(("a.txt", "a"));
        string dest = Path.Combine(TestFiles.NewDirectory(), "copy");
        using ManualResetEventSlim started = new();
        TaskSequence sequence = new();
        // Signals that the first task has begun, then holds it for 300 ms so the manager is
        // disposed before the copy task can start.
        sequence.AddTask(new ActionTask(_ => { started.Set(); Thread.Sleep(300); }));
        sequence.AddTask(new CopyTask(source, dest));
        ProgressManager manager = new();
        Task run = manager.Run(sequence);
        Assert.True(started.Wait(5000));
        manager.Dispose();
        // The run task ends as cancelled, so Wait throws, and the copy target was never created.
        Assert.ThrowsAny<Exception>(() => run.Wait(5000));
        Assert.True(run.IsCanceled);
        Assert.False(Directory.Exists(dest));
        // Run returns a task; the lambda drops it so Assert.Throws can take an Action.
        Action runAgain = () => manager.Run(new ActionTask(_ => { }));
        Assert.Throws<ObjectDisposedException>(runAgain);
        Assert.Throws<ObjectDisposedException>(() => manager.StartThread(() => { }));

        // A 300,000-character file, so a copy cancelled at its first positive progress report is
        // stopped before the target file exists.
        string big = TestFiles.NewTree(("big.txt", new string('a', 300_000)));
        Canceller canceller = new() { Manager = new ProgressManager() };
        canceller.Manager.AddMonitor(canceller);
        // dest was never created by the cancelled sequence above, so this copy starts from
        // nothing.
        Task copy = canceller.Manager.Run(new CopyTask(big, dest));
        Assert.ThrowsAny<Exception>(() => copy.Wait(5000));
        Assert.True(copy.IsCanceled);
        Assert.False(File.Exists(Path.Combine(dest, "big.txt")));
    }
}
