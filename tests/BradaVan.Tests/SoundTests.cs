/*
 * Playback tests for the sound manager, player and stream against a test app whose resources hold
 * generated and shipped sound files. Wav writes a 440 Hz sine of chosen length and loudness, so
 * timing and volume can be checked against known values. Tests start sounds by name or instance,
 * then poll with WaitUntil instead of fixed sleeps wherever an end must be awaited, with generous
 * time ranges. The fade test records the output to a WAV file and measures peak loudness in
 * tenth-of-a-second windows to see the volume fall.
 */
using System.Diagnostics;
using BradaVan.IO;
using BradaVan.Windows.Audio;
using NAudio.Wave;
using Xunit;

namespace BradaVan.Tests;

/// <summary>
/// Tests in the same xUnit collection do not run in parallel with each other.
/// </summary>
[Collection("App")]
public class SoundTests
{
    private static readonly ResourcePath Tone = new("test", "sounds/tone.wav");

    /// <summary>
    /// Writes 22050 × seconds mono 16-bit samples of a 440 Hz sine, so 0.5 s gives 11025 samples at
    /// the given peak.
    /// </summary>
    private static byte[] Wav(double seconds, float amplitude)
    {
        MemoryStream wav = new();
        using (WaveFileWriter writer = new(wav, new WaveFormat(22050, 16, 1)))
        {
            for (int i = 0; i < 22050 * seconds; i++)
                writer.WriteSample(amplitude * MathF.Sin(i * 2 * MathF.PI * 440 / 22050));
        }
        // The writer is disposed first, so NAudio has finished writing the WAV header into the
        // stream.
        return wav.ToArray();
    }

    /// <summary>
    /// An app whose resources hold a generated WAV tone of the given length, as much silence, the
    /// shipped OGG and MP3 tones, and a file of an unknown format.
    /// </summary>
    private static TestApp CreateApp(double seconds = 0.5)
    {
        // The OGG and MP3 tones are read from a sounds folder in the test output directory.
        string shipped = Path.Combine(AppContext.BaseDirectory, "sounds");
        return TestApp.CreateWithData(("sounds/tone.wav", Wav(seconds, 0.5f)), ("sounds/silence.wav", Wav(seconds, 0)),
            ("sounds/tone.ogg", File.ReadAllBytes(Path.Combine(shipped, "tone.ogg"))),
            ("sounds/tone.mp3", File.ReadAllBytes(Path.Combine(shipped, "tone.mp3"))), ("sounds/tone.xyz", new byte[] { 1, 2, 3 }));
    }

    /// <summary>
    /// Polls the condition every 20 ms and returns false once more than the given time has passed.
    /// </summary>
    private static bool WaitUntil(Func<bool> condition, int milliseconds = 5000)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!condition())
        {
            if (clock.ElapsedMilliseconds > milliseconds)
                return false;
            Thread.Sleep(20);
        }
        return true;
    }

    [Fact]
    public void SoundManagerPlaysUntilTheSoundEnds()
    {
        using TestApp app = CreateApp();
        SoundManager manager = new();
        Stopwatch clock = Stopwatch.StartNew();
        manager.Play("tone", Tone);
        Assert.True(manager.IsPlaying("tone"));
        Assert.True(WaitUntil(() => !manager.IsPlaying("tone")));
        // The tone lasts 0.5 s, so ending sooner than 450 ms would mean it was cut short.
        Assert.InRange(clock.ElapsedMilliseconds, 450, 3000);
        Assert.False(manager.IsPlayingAny());
    }

    [Theory]
    [InlineData("sounds/tone.wav")]
    [InlineData("sounds/tone.mp3")]
    [InlineData("sounds/silence.wav")]
    public void LoopingCategoryPlaysUntilStopped(string path)
    {
        using TestApp app = CreateApp(0.3);
        SoundManager manager = new();
        // The tone is 0.3 s long, so still playing after 1.5 s shows the category loops; the
        // silent file checks that a sound with no amplitude loops too.
        SoundCategory looping = new(new SoundCategory(0.5f, true), 1);
        manager.Play("loop", new ResourcePath("test", path), looping);
        Thread.Sleep(1500);
        Assert.True(manager.IsPlaying("loop"));
        manager.Stop("loop");
        // The stopped sound gives its name up at once, and its end leaves the new sound playing.
        manager.Play("loop", new ResourcePath("test", path), looping);
        Thread.Sleep(500);
        Assert.True(manager.IsPlaying("loop"));
        manager.Stop("loop");
        // Stopping the second sound must end it within two seconds.
        Assert.True(WaitUntil(() => !manager.IsPlaying("loop"), 2000));
    }

    [Fact]
    public void FadeStopLowersTheVolumeToTheEnd()
    {
        using TestApp app = CreateApp(3);
        string recording = Path.Combine(TestFiles.NewDirectory(), "out.wav");
        // With the variable set, playback is recorded to this file, which is read back below.
        Environment.SetEnvironmentVariable(WaveOutEvent.RecordVariable, recording);
        try
        {
            SoundManager manager = new();
            manager.Play("fade", Tone);
            Thread.Sleep(600);
            manager.FadeStop("fade", 800);
            Assert.True(WaitUntil(() => !manager.IsPlaying("fade")));
        }
        finally
        {
            // Cleared in finally so later tests do not record even if an assertion fails.
            Environment.SetEnvironmentVariable(WaveOutEvent.RecordVariable, null);
        }

        using WaveFileReader reader = new(recording);
        // 0.6 s of play plus an 800 ms fade comes to about 1.4 s, within the accepted range.
        Assert.InRange(reader.TotalTime.TotalSeconds, 1.0, 2.5);
        ISampleProvider samples = reader.ToSampleProvider();
        // 2205 samples per window, a tenth of a second at the 22050 Hz the tone was written with;
        // only full windows are kept.
        float[] window = new float[2205];
        List<float> peaks = new();
        while (samples.Read(window, 0, window.Length) == window.Length)
            peaks.Add(window.Max(Math.Abs));
        // The third window falls before the fade, so its peak should match the 0.5 amplitude; the
        // last must be under 60% of it and no louder than the fourth from last.
        Assert.InRange(peaks[2], 0.45f, 0.55f);
        Assert.True(peaks[^1] < peaks[2] * 0.6f);
        Assert.True(peaks[^1] <= peaks[^4]);
    }

    [Fact]
    public void StopDuringAFadeInEndsTheSound()
    {
        using TestApp app = CreateApp(3);
        SoundManager manager = new();
        // Starts with a 2-second fade-in; stopping halfway through must still end the sound
        // quickly.
        manager.Play("fade", new Sound(Tone), 2000);
        Thread.Sleep(500);
        manager.Stop("fade");
        Assert.True(WaitUntil(() => !manager.IsPlaying("fade"), 800));
    }

    [Fact]
    public void PauseHoldsThePositionAndResumeGoesOn()
    {
        using TestApp app = CreateApp(1);
        SoundPlayer player = new();
        Sound sound = new(Tone);
        player.Play(sound);
        Thread.Sleep(400);
        player.Pause(sound);
        Thread.Sleep(300);
        TimeSpan paused = sound.CurrentTime;
        Thread.Sleep(500);
        // Paused position does not move, and a paused sound still counts as playing.
        Assert.Equal(paused, sound.CurrentTime);
        Assert.True(player.IsPlaying(sound));
        Assert.InRange(paused.TotalSeconds, 0.2, 0.8);
        player.Resume(sound);
        Assert.True(WaitUntil(() => sound.CurrentTime > paused));
        Assert.True(WaitUntil(() => !player.IsPlaying(sound)));
    }

    [Fact]
    public void SoundPlayerPlaysTheSameSoundTwiceInFull()
    {
        using TestApp app = CreateApp();
        SoundPlayer player = new();
        Sound sound = new(Tone, 0.5f);
        player.Play(sound);
        Thread.Sleep(300);
        Stopwatch clock = Stopwatch.StartNew();
        // The same Sound plays again while the first instance runs, giving two active instances;
        // the second still plays its full 0.5 s.
        player.Play(sound);
        Assert.Equal(2, player.ActiveSounds.Count());
        Assert.True(WaitUntil(() => !player.IsPlayingAny()));
        Assert.InRange(clock.ElapsedMilliseconds, 450, 3000);

        clock.Restart();
        // A sound that has finished can be played again in full.
        player.Play(sound);
        Assert.True(WaitUntil(() => !player.IsPlayingAny()));
        Assert.InRange(clock.ElapsedMilliseconds, 450, 3000);
    }

    [Fact]
    public void MissingOrUnknownSoundsEndWithoutThrowing()
    {
        using TestApp app = CreateApp();
        SoundManager manager = new();
        manager.Play("missing", new ResourcePath("test", "sounds/none.wav"));
        manager.Play("unknown", new ResourcePath("test", "sounds/tone.xyz"));
        Assert.True(WaitUntil(() => !manager.IsPlayingAny(), 2000));
        // A stream for a missing resource reports IsValid false instead of throwing.
        Assert.False(new SoundStream(new Sound(new ResourcePath("test", "sounds/none.wav"))).IsValid);
    }

    [Theory]
    [InlineData("sounds/tone.ogg")]
    [InlineData("sounds/tone.mp3")]
    public void SoundStreamDecodesOggAndMp3(string path)
    {
        using TestApp app = CreateApp();
        using SoundStream stream = new(new Sound(new ResourcePath("test", path)));
        Assert.True(stream.IsValid);
        Assert.InRange(stream.TotalTime.TotalSeconds, 0.95, 1.15);
        // Buffer for a tenth of a second of decoded audio; it must fill completely and hold some
        // nonzero bytes.
        byte[] buffer = new byte[stream.WaveFormat.AverageBytesPerSecond / 10];
        Assert.Equal(buffer.Length, stream.Read(buffer, 0, buffer.Length));
        Assert.Contains(buffer, b => b != 0);
    }
}
