/*
 * Integration tests of the HDS and RMS clients, DownloadTask and the app's online features against
 * StubServer. One ServerFixture per class starts the server, and its HDS address goes into an
 * environment variable read by HDSClient. Stores and files therefore persist from test to test
 * within the class. The offline test briefly points that variable at a server that never starts,
 * and restores it afterwards. The class joins the "App" collection so that this process-wide
 * change and the TestApp use never overlap with AppTests.
 */
using BradaVan.IO.Serialization;
using BradaVan.Net;
using BradaVan.Net.HDS;
using BradaVan.Net.RMS;
using BradaVan.Stubs;
using BradaVan.Threading.Tasks;
using Xunit;

namespace BradaVan.Tests;

/// <summary>
/// The HDS and RMS stand-in server on a free loopback port, which HDS clients made during the tests reach.
/// </summary>
public sealed class ServerFixture : IDisposable
{
    /// <summary>
    /// Every test in the class writes RMS files into this one folder.
    /// </summary>
    public string Root { get; } = TestFiles.NewDirectory();
    public StubServer Server { get; }

    public ServerFixture()
    {
        // Port 0 lets the server pick a free port; "token" is the token the clients below use.
        Server = new StubServer(0, "token", Root);
        Server.Start();
        // The variable is process-wide, so each HDSClient created later, including those an app
        // makes from its metadata, talks to this server.
        Environment.SetEnvironmentVariable(HDSClient.AddressVariable, Server.HdsAddress.ToString());
    }

    public void Dispose() => Server.Dispose();
}

[Collection("App")]
public class NetworkTests : IClassFixture<ServerFixture>
{
    private readonly ServerFixture fixture;

    public NetworkTests(ServerFixture fixture)
    {
        this.fixture = fixture;
    }

    [Fact]
    public void AppReadsItsLatestVersionAndRemoteStore()
    {
        // The update check below reads "latest" from this same "app" store through its HDS path.
        new HDSClient("token").GetStore("app").CreateGlobal(SElement.ParseJSON("""{"latest": "1.2.0 beta", "mods": []}"""));
        using TestApp app = TestApp.Create(("app.meta",
            $"""<Meta HDSToken="token" RemoteStore="app" UpdateCheck="{fixture.Server.HdsAddress}app/latest" />"""));
        // The UpdateCheck URL is a plain HDS path ending in app/latest, so the server returns the
        // JSON string there and the app is expected to parse it into a VersionInfo.
        Assert.Equal(VersionInfo.Parse("1.2.0 beta"), app.LatestVersion);
        // DownloadRemote is expected to load the whole store named by RemoteStore into app.Remote.
        app.DownloadRemote();
        Assert.Equal("1.2.0 beta", app.Remote!["latest"].Value);
        Assert.True(app.Online);
    }

    [Fact]
    public void AppGoesOfflineWhenTheServerIsUnreachable()
    {
        using StubServer stopped = new(0, "token", fixture.Root);
        Environment.SetEnvironmentVariable(HDSClient.AddressVariable, stopped.HdsAddress.ToString());
        try
        {
            using TestApp app = TestApp.Create(("app.meta", """<Meta HDSToken="token" RemoteStore="app" UpdateCheck="http://127.0.0.1:1/x" />"""));
            app.DownloadRemote();
            // With neither service reachable, the app reports itself offline and keeps Remote and
            // LatestVersion null instead of throwing.
            Assert.False(app.Online);
            Assert.Null(app.Remote);
            Assert.Null(app.LatestVersion);
        }
        finally
        {
            // Restoring the variable in finally lets later tests reach the fixture's server.
            Environment.SetEnvironmentVariable(HDSClient.AddressVariable, fixture.Server.HdsAddress.ToString());
        }
    }

    [Fact]
    public async Task DataStoreWorksOnPathsAndIndexes()
    {
        DataStore store = new HDSClient("token").GetStore("data");
        // UserScope sends a scope with the create, which the stub needs in order to create a store
        // rather than replace its root.
        store.Create(DataStore.UserScope, SElement.ParseJSON("""{"items": []}"""));
        // Adding to the array returns the new element's path, with "$" and its index: the first
        // element is items/$0.
        Assert.Equal("items/$0", store.Add("items", "first")!["Path"].Value);
        await store.AddAsync("items", SElement.FromObject(new Sample { Name = "second" }), false);
        store["name"] = "store";
        store.Patch("", SElement.ParseJSON("""{"count": 2}"""));
        // DSPath("items").At(0) names the same element as "items/$0", so this replaces "first".
        await store.SetAsync(new DSPath("items").At(0), "changed");

        Assert.Equal("changed", store.Get(new DSPath("items").At(0)).Value);
        SElement second = (await store.GetAsync("items/$1"))!;
        Assert.Equal("second", second.Get<string>("Name"));
        // The stored object is expected to hold only Sample's own fields, with no "__Type" key.
        Assert.False(second.ContainsKey("__Type"));
        Assert.Equal(2, store.GetRoot()!.Get<int>("count"));
        Assert.Equal("store", store["name"]!.Value);
        // A path that does not exist gives null rather than an exception.
        Assert.Null(store.Get("missing/path"));

        store.Remove("name");
        Assert.Null(store["name"]);
        // Removing a key that is already gone fails with HDSException.
        Assert.Throws<HDSException>(() => store.Remove("name"));
        store.Delete();
        Assert.Null(store.GetRoot());
        await store.CreateAsync(DataStore.UserScope, SElement.ParseJSON("""{"n": 1}"""));
        Assert.Equal(1, store.GetRoot()!.Get<int>("n"));
        await store.DeleteAsync();
        Assert.Null(store.GetRoot());
        // A client with the wrong token is refused, and the server's "Invalid token" text becomes
        // the exception message.
        await Assert.ThrowsAsync<HDSException>(() => new HDSClient("wrong").GetStore("data").CreateGlobalAsync());
        // After DeleteAsync the store no longer exists, so setting a key in it fails.
        Assert.Throws<HDSException>(() => store.Set("name", "again"));
        Assert.Equal("Invalid token", Assert.Throws<HDSException>(() => new HDSClient("wrong").GetStore("data").GetRoot()).Message);
    }

    [Fact]
    public async Task RmsClientUploadsListsAndDeletes()
    {
        using RMSClient client = new("token");
        // RmsAddress ends in "/rms/", so the relative URI resolves to /rms/uploads/a.txt; without
        // the trailing slash, "rms" would be replaced.
        Uri file = new(fixture.Server.RmsAddress, "uploads/a.txt");
        client.UploadNewFile(file, new MemoryStream(new byte[] { 1, 2, 3 }));
        Assert.Equal(3, client.GetFile(file).Size);
        // A second upload of an existing name is refused, and the server's message is passed
        // through unchanged.
        RMSException duplicate = Assert.Throws<RMSException>(() => client.UploadNewFile(file, new MemoryStream(new byte[1])));
        Assert.Equal("A file named uploads/a.txt already exists", duplicate.Message);

        // UploadFileAsync overwrites the file, so its size goes from 3 bytes to 2.
        await client.UploadFileAsync(file, new MemoryStream(new byte[] { 9, 9 }));
        Assert.Equal(2, (await client.GetFileAsync(file)).Size);
        // The folder listing is expected to give Files sorted by name, each with its size.
        SElement listing = await client.HeadAsync(new Uri(fixture.Server.RmsAddress, "uploads"));
        Assert.Equal("a.txt", listing["Files"][0].Get<string>("Name"));
        Assert.Equal(2, listing["Files"][0].Get<long>("Size"));

        client.Delete(file);
        Assert.Throws<RMSException>(() => client.Delete(file));
        Assert.Throws<RMSException>(() => client.GetFile(file));
        await Assert.ThrowsAsync<RMSException>(() => client.GetFolderAsync(new Uri(fixture.Server.RmsAddress, "missing.ppf")));
        // Downloads need no token on this server, but an upload with the wrong one is refused.
        Assert.Throws<RMSException>(() => new RMSClient("wrong").UploadFile(file, new MemoryStream(new byte[1])));
    }

    /// <summary>
    /// Monitor records every Progress value, taking a lock because reports may come from other
    /// threads, and passes the running message count to OnMessage.
    /// </summary>
    private class Monitor : ITaskMonitor
    {
        public List<double> Values { get; } = new();
        public int Messages { get; private set; }
        public Action<int>? OnMessage { get; init; }
        public ProgressState ProgressState { get; set; }
        public double Progress { get => 0; set { lock (Values) Values.Add(value); } }
        public void OnMessageSent(string message) => OnMessage?.Invoke(++Messages);
    }

    [Fact]
    public void DownloadTaskDownloadsFilesAndFolders()
    {
        TestFiles.Write(Path.Combine(fixture.Root, "files", "a.bin"), new string('a', 300_000));
        TestFiles.Write(Path.Combine(fixture.Root, "files", "b.txt"), "b");
        TestFiles.Write(Path.Combine(fixture.Root, "pack", "x.txt"), "x");
        TestFiles.Write(Path.Combine(fixture.Root, "pack", "sub", "y.txt"), "y");
        Uri rms = fixture.Server.RmsAddress;
        // "pack.ppf" asks for the folder "pack" as one ZIP archive. Two requests must report the
        // same size, so the archive must come out the same while the files are unchanged.
        RemoteFolder folder = new RMSClient().GetFolder(new Uri(rms, "pack.ppf"));
        Assert.Equal(folder.Size, new RMSClient().GetFolder(new Uri(rms, "pack.ppf")).Size);

        string local = TestFiles.NewDirectory();
        DownloadTask task = new();
        task.AddFile(new Uri(rms, "files/a.bin"), Path.Combine(local, "a.bin"), 300_000);
        // This overload takes the address as a string.
        task.AddFile(rms + "files/b.txt", Path.Combine(local, "b.txt"), 1);
        task.Add(folder, Path.Combine(local, "pack"));
        List<string> events = new();
        task.FileDownloaded += (file, path) => events.Add(file.Name + ">" + Path.GetFileName(path));
        task.FolderDownloaded += (remote, path) => events.Add(remote.Name + ">" + Path.GetFileName(path));
        using ProgressManager manager = new();
        Monitor monitor = new();
        manager.AddMonitor(monitor);
        manager.Run(task).Wait(20000);

        Assert.Equal(300_000, new FileInfo(Path.Combine(local, "a.bin")).Length);
        Assert.Equal("y", File.ReadAllText(Path.Combine(local, "pack", "sub", "y.txt")));
        Assert.False(File.Exists(Path.Combine(local, "pack.ppf")));
        // Files are reported in the order they were added, then the folder, named as the remote
        // "pack.ppf" but extracted to the local folder "pack".
        Assert.Equal(new[] { "a.bin>a.bin", "b.txt>b.txt", "pack.ppf>pack" }, events);
        Assert.Contains(1.0, monitor.Values);

        // A download that ends before the first tick still reports its bytes inside a sequence.
        TaskSequence sequence = new();
        DownloadTask quick = new();
        quick.AddFile(new Uri(rms, "files/b.txt"), Path.Combine(local, "quick.txt"), 1);
        sequence.AddTask(quick);
        // Clearing the values leaves only the sequence's own reports to check.
        monitor.Values.Clear();
        manager.Run(sequence).Wait(20000);
        Assert.Contains(1.0, monitor.Values);

        File.WriteAllText(Path.Combine(local, "b.txt"), "kept");
        DownloadTask wrongSize = new();
        wrongSize.AddFile(new Uri(rms, "files/b.txt"), Path.Combine(local, "b.txt"), 5);
        // The local b.txt holds 1 byte of server data but 5 are expected. Wait surfaces the
        // IOException inside an AggregateException, and the existing file keeps "kept".
        AggregateException error = Assert.Throws<AggregateException>(() => manager.Run(wrongSize).Wait(20000));
        Assert.IsType<IOException>(error.InnerException);
        Assert.Equal("kept", File.ReadAllText(Path.Combine(local, "b.txt")));
        int messages = monitor.Messages;
        // No further messages arrive within 1.2 seconds after the failure.
        Thread.Sleep(1200);
        Assert.Equal(messages, monitor.Messages);
    }

    [Fact]
    public void CancellingADownloadKeepsNoFile()
    {
        TestFiles.Write(Path.Combine(fixture.Root, "files", "c.bin"), new string('c', 300_000));
        string local = Path.Combine(TestFiles.NewDirectory(), "c.bin");
        DownloadTask task = new();
        task.AddFile(new Uri(fixture.Server.RmsAddress, "files/c.bin"), local, 300_000);
        // Not disposed by using, because the monitor's callback disposes it in the middle of the
        // run.
        ProgressManager manager = new();
        // The second message comes just before the file is fetched.
        manager.AddMonitor(new Monitor { OnMessage = count => { if (count == 2) manager.Dispose(); } });
        // Disposing the manager is expected to end the run normally within 20 seconds, leaving
        // neither the target file nor its .part file.
        Assert.True(manager.Run(task).Wait(20000));
        Assert.False(File.Exists(local) || File.Exists(local + ".part"));
    }
}
