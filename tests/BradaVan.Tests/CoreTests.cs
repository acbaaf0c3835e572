/*
 * Unit tests of the core helpers: typed maps, enumerators, bitsets, Linux system calls, colors,
 * observable values, wait primitives, assembly load contexts and task extensions. Each test builds
 * its own objects and shares no state with the others. The class is not in the "App" collection,
 * so xUnit may run it alongside the other test classes.
 */
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using BradaVan.Collections;
using BradaVan.Extensions;
using BradaVan.Linux;
using BradaVan.Stubs;
using BradaVan.Threading;
using BradaVan.Threading.Tasks;
using BradaVan.Visual;
using Xunit;

namespace BradaVan.Tests;

/// <summary>
/// The class takes no fixture and no collection, so its tests rely only on objects they create.
/// </summary>
public class CoreTests
{
    [Fact]
    public void DataMapReadsTypedValuesAndFallsBack()
    {
        DataMap map = new();
        map.Set("n", 5);
        map.Set("none", null);
        // Get<T> throws InvalidCastException on a type mismatch and KeyNotFoundException on a
        // missing key, but the overload with a default returns "x" when 5 is not a string.
        Assert.Equal(5, map.Get<int>("n"));
        Assert.Throws<InvalidCastException>(() => map.Get<string>("n"));
        Assert.Throws<KeyNotFoundException>(() => map.Get<int>("missing"));
        Assert.Equal("x", map.Get("n", "x"));
        Assert.True(map.Has("none"));
        // A key stored as null exists for Has. The typed TryGet<object> still reports false for
        // it, while the untyped TryGet succeeds with null.
        Assert.False(map.TryGet<object>("none", out _));
        Assert.Null(map.Get("none"));
        Assert.True(map.TryGet("none", out object? none) && none == null);
        map.Remove("n");
        Assert.False(map.Has<int>("n"));
    }

    [Fact]
    public void EnumeratorsSelectJoinAndFollowTheList()
    {
        List<int> list = new() { 1, 2 };
        using var select = new SelectEnumerator<int, string>(list, i => "#" + i);
        // Current before the first MoveNext throws instead of returning a default.
        Assert.Throws<InvalidOperationException>(() => select.Current);
        Assert.True(select.MoveNext());
        Assert.Equal("#1", select.Current);
        using var nulls = new SelectEnumerator<int, string?>(list, _ => null);
        Assert.True(nulls.MoveNext());
        Assert.Null(nulls.Current);
        // The single-type-argument form maps an untyped source, here the same List<int>.
        using var untyped = new SelectEnumerator<string?>(list, _ => null);
        Assert.True(untyped.MoveNext());
        Assert.Null(untyped.Current);

        using var union = new UnionEnumerator<int>(list.GetEnumerator(), new List<int> { 3 }.GetEnumerator());
        List<int> all = new();
        while (union.MoveNext())
            all.Add(union.Current);
        // UnionEnumerator yields every item of the first enumerator, then those of the second.
        Assert.Equal(new[] { 1, 2, 3 }, all);

        var live = new ListEnumerator<int>(list);
        Assert.True(live.MoveNext());
        list.Add(9);
        // ListEnumerator reads the list as it is now rather than as it was at creation: 9, added
        // after the first step, comes third, and then the enumeration ends.
        Assert.True(live.MoveNext() && live.MoveNext());
        Assert.Equal(9, live.Current);
        Assert.False(live.MoveNext());
    }

    [Fact]
    public void BitsetsSetClearAndCompareAcrossWidths()
    {
        Bitset8 small = 0;
        small.SetBit(3);
        Assert.True(small.IsBitSet(3));
        // Setting bit 3 of zero gives 1 << 3 = 8.
        Assert.Equal(8u, (uint)small);
        Bitset64 wide = 8UL;
        // Bitsets of different widths compare equal when their values match: Bitset8 8 equals a
        // boxed Bitset64 8.
        Assert.Equal(small, (object)wide);
        wide.ClearBit(3);
        Assert.Equal(0UL, wide.Value);
        // Worked values: bit 7 set on 1 gives 128 + 1 = 0b1000_0001; clearing bit 31 of
        // int.MinValue gives 0; bit 63 of -1L, the sign bit, is set.
        Assert.Equal((byte)0b1000_0001, BinaryHelper.SetBit((byte)1, 7));
        Assert.Equal(0, BinaryHelper.ClearBit(1 << 31, 31));
        Assert.True(BinaryHelper.IsBitSet(-1L, 63));
    }

    [Fact]
    [System.Runtime.Versioning.SupportedOSPlatform("linux")]
    public void SysCallReadsAndChangesAFilesMode()
    {
        string file = Path.Combine(TestFiles.NewDirectory(), "mode.txt");
        File.WriteAllText(file, "12345");
        Assert.Equal(0, SysCall.Stat(file, out SysCall.StatResult stat));
        Assert.Equal(5, stat.StSize);
        Assert.Equal(new DateTimeOffset(File.GetLastWriteTimeUtc(file)).ToUnixTimeSeconds(), stat.StMtime);
        // The field layout of StMode and StNlink is checked only on x64. StMode is expected to be
        // 0x8000 combined with the permission bits .NET reports, and the new file has one link.
        if (RuntimeInformation.ProcessArchitecture == Architecture.X64)
            Assert.Equal((0x8000u | (uint)File.GetUnixFileMode(file), 1ul), (stat.StMode, stat.StNlink));
        // After ChMod with owner read and write only, .NET reports exactly those two permissions.
        Assert.Equal(0, SysCall.ChMod(file, SysCall.S_IRUSR | SysCall.S_IWUSR));
        Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite, File.GetUnixFileMode(file));
    }

    [Fact]
    public void ColorUtilParsesHexNamesAndHsv()
    {
        Assert.Equal(Color.FromArgb(0x80, 0xff, 0, 0), ColorUtil.Parse("#80ff0000"));
        // Eight hex digits are read as alpha first, then red, green and blue; six digits give an
        // opaque color.
        Assert.Equal(Color.FromArgb(255, 0x12, 0x34, 0x56), ColorUtil.Parse("#123456"));
        // Named colors are compared through ToArgb because System.Drawing.Color equality also
        // compares the name, not only the channels.
        Assert.Equal(Color.Red.ToArgb(), ColorUtil.Parse("Red").ToArgb());
        Assert.Throws<FormatException>(() => ColorUtil.Parse("#12345"));
        Assert.Throws<FormatException>(() => ColorUtil.Parse("NoSuchColor"));
        // Hue 90 lies halfway between yellow and green: red is 255 × 0.5 = 127.5, expected as 128.
        // Hue 360 wraps back to pure red.
        Assert.Equal(Color.FromArgb(255, 128, 255, 0), ColorUtil.FromHSV(90, 1, 1));
        Assert.Equal(Color.FromArgb(255, 255, 0, 0), ColorUtil.FromHSV(360, 1, 1));
        // FromRGB clamps each channel to 0–255, so -5 becomes 0 and 300 becomes 255.
        Assert.Equal(Color.FromArgb(255, 0, 255, 255), ColorUtil.FromRGB(-5, 300, 255));
    }

    private class Recorder : IObserver<int>
    {
        public List<int> Values { get; } = new();
        public void OnNext(int value) => Values.Add(value);
        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }

    /// <summary>
    /// Counter opens the protected Value setter and counts OnHasObserversChanged calls.
    /// </summary>
    private class Counter : ObservableValue<int>
    {
        public int HookCalls { get; private set; }
        public Counter() : base(0) { }
        public void Set(int value) => Value = value;
        protected override void OnHasObserversChanged() => HookCalls++;
    }

    [Fact]
    public void ObservableValueNotifiesChangesUntilUnsubscribed()
    {
        Counter counter = new();
        Recorder recorder = new();
        IDisposable subscription = counter.Subscribe(recorder);
        counter.Set(1);
        counter.Set(1);
        subscription.Dispose();
        counter.Set(2);
        // Subscribing pushes the current 0 at once, a repeated 1 is not sent again, and 2 arrives
        // after unsubscribing, so only 0 and 1 are recorded.
        Assert.Equal(new[] { 0, 1 }, recorder.Values);
        Assert.False(counter.HasObservers);
        // The hook runs once when the first observer arrives and once when the last one leaves.
        Assert.Equal(2, counter.HookCalls);

        counter.Subscribe(recorder);
        // This loop sets 200,000 values while the main thread keeps subscribing and unsubscribing;
        // the test expects setter.Wait to return with no exception or deadlock.
        Task setter = Task.Run(() => { for (int i = 0; i < 200000; i++) counter.Set(i); });
        while (!setter.IsCompleted)
            counter.Subscribe(new Recorder()).Dispose();
        setter.Wait();
    }

    [Fact]
    public void SignalAndCondVarReleaseWaiters()
    {
        using Signal signal = new();
        Task waiter = Task.Run(() => signal.Wait(5000));
        // The 50 ms pause shows that Wait blocks while State is false.
        Thread.Sleep(50);
        Assert.False(waiter.IsCompleted);
        signal.State = true;
        Assert.True(waiter.Wait(2000));
        using CancellationTokenSource cancel = new(50);
        using Signal never = new();
        // The token cancels after 50 ms, and the wait on a signal that is never set ends with an
        // OperationCanceledException or a type derived from it.
        Assert.ThrowsAny<OperationCanceledException>(() => never.Wait(cancel.Token));

        CondVar condVar = new();
        bool ready = false;
        Task pulser = Task.Run(() => { lock (condVar) { ready = true; condVar.Signal(); } });
        lock (condVar)
        {
            // ready is checked under the lock before each wait, so if the pulser ran first the
            // loop never waits; each Wait is bounded at 2 seconds.
            while (!ready)
                condVar.Wait(TimeSpan.FromSeconds(2));
        }
        Assert.True(pulser.Wait(2000));
    }

    /// <summary>
    /// PathContext loads only the assembly whose name equals its file's name, and returns null for
    /// every other name.
    /// </summary>
    private class PathContext : AssemblyContext
    {
        private readonly string path;
        public PathContext(string name, string path) : base(name) { this.path = path; }
        protected override Assembly? LoadAssembly(AssemblyName assemblyName) =>
            assemblyName.Name == Path.GetFileNameWithoutExtension(path) ? LoadFromAssemblyPath(path) : null;
    }

    [Fact]
    public void AssemblyContextResolvesThroughADependency()
    {
        PathContext dependency = new("dependency", typeof(StubServer).Assembly.Location);
        AssemblyContext context = new("main");
        context.AddDependency(dependency);
        // The "main" context has no file of its own, so "StubServer" is expected to come through
        // its dependency, and the dependency owns the loaded assembly.
        Assembly loaded = context.LoadFromAssemblyName(new AssemblyName("StubServer"));
        Assert.Same(dependency, AssemblyLoadContext.GetLoadContext(loaded));
        Assert.Throws<FileNotFoundException>(() => new AssemblyContext("alone").LoadFromAssemblyName(new AssemblyName("NoSuchAssembly")));
    }

    [Fact]
    public async Task ThenRunsAfterTheTaskWithItsResult()
    {
        // Then hands the result 21 to the continuation, giving 42.
        Assert.Equal(42, await Task.FromResult(21).Then(x => x * 2));
        bool ran = false;
        // The parameterless continuation still runs after a failed task, and awaiting the result
        // does not rethrow the InvalidOperationException.
        await Task.FromException(new InvalidOperationException()).Then(() => ran = true);
        Assert.True(ran);
    }

    [Fact]
    public async Task UnmanagedTaskRunnerPassesItsToken()
    {
        using CancellationTokenSource source = new();
        // A CancellationToken converts implicitly to UnmanagedTaskRunner, and Run passes that same
        // token to the delegate.
        UnmanagedTaskRunner runner = source.Token;
        Assert.Equal(source.Token, await runner.Run(token => token));
        source.Cancel();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => runner.Run(() => 1));
        // The delegate throws because the token is already cancelled; the test only expects the
        // thread to end within 2 seconds.
        Thread thread = runner.StartThread(token => token.ThrowIfCancellationRequested());
        Assert.True(thread.Join(2000));
    }
}
