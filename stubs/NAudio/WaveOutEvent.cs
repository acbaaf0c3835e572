// Stand-in for NAudio's WaveOutEvent: this machine has no sound device. It plays nothing aloud; it pulls
// the samples at the real-time pace of their format and, where the variable BRADAVAN_AUDIO_OUT names a
// file, records what it played there as a WAV file.
using System.Diagnostics;

namespace NAudio.Wave;

/// <summary>
/// A sound output with no device behind it.
/// </summary>
public class WaveOutEvent : IWavePlayer
{
    public const string RecordVariable = "BRADAVAN_AUDIO_OUT";

    private IWaveProvider? provider;
    private Thread? thread;
    private WaveFileWriter? recorder;
    private volatile bool stopRequested;

    public float Volume { get; set; } = 1;
    public PlaybackState PlaybackState { get; private set; } = PlaybackState.Stopped;
    public WaveFormat OutputWaveFormat => provider?.WaveFormat ?? new WaveFormat();
    public event EventHandler<StoppedEventArgs>? PlaybackStopped;

    public void Init(IWaveProvider waveProvider)
    {
        provider = waveProvider;
    }

    public void Play()
    {
        if (provider == null)
            throw new InvalidOperationException("Init must be called before Play");
        if (PlaybackState == PlaybackState.Playing)
            return;
        bool starting = PlaybackState == PlaybackState.Stopped;
        PlaybackState = PlaybackState.Playing;
        if (starting)
        {
            stopRequested = false;
            thread = new Thread(Run) { IsBackground = true, Name = "WaveOutEvent" };
            thread.Start();
        }
    }

    public void Pause()
    {
        if (PlaybackState == PlaybackState.Playing)
            PlaybackState = PlaybackState.Paused;
    }

    public void Stop()
    {
        stopRequested = true;
        if (thread != null && thread != Thread.CurrentThread)
            thread.Join();
    }

    public void Dispose()
    {
        Stop();
        recorder?.Dispose();
        recorder = null;
        GC.SuppressFinalize(this);
    }

    private void Run()
    {
        WaveFormat format = provider!.WaveFormat;
        byte[] buffer = new byte[Math.Max(format.BlockAlign, format.AverageBytesPerSecond / 20 / format.BlockAlign * format.BlockAlign)];
        // One recording for the output's life: a Play after the end adds to it.
        recorder ??= OpenRecorder(format);
        Stopwatch clock = Stopwatch.StartNew();
        long played = 0;
        Exception? error = null;
        try
        {
            while (!stopRequested)
            {
                if (PlaybackState == PlaybackState.Paused)
                {
                    clock.Stop();
                    Thread.Sleep(10);
                    continue;
                }
                clock.Start();
                int read = provider.Read(buffer, 0, buffer.Length);
                if (read == 0)
                    break;
                recorder?.Write(buffer, 0, read);
                played += read;
                // Keeps to the real-time pace: the time played so far is never ahead of the clock.
                long ahead = played * 1000 / format.AverageBytesPerSecond - clock.ElapsedMilliseconds;
                if (ahead > 0)
                    Thread.Sleep((int)ahead);
            }
        }
        catch (Exception e)
        {
            // As a device would: a failure ends playback and is handed to PlaybackStopped.
            error = e;
        }
        finally
        {
            PlaybackState = PlaybackState.Stopped;
            PlaybackStopped?.Invoke(this, new StoppedEventArgs(error));
        }
    }

    private static WaveFileWriter? OpenRecorder(WaveFormat format)
    {
        string? path = Environment.GetEnvironmentVariable(RecordVariable);
        try
        {
            return string.IsNullOrEmpty(path) ? null : new WaveFileWriter(path, format);
        }
        catch (IOException)
        {
            // Another output records there already: this one's samples are dropped.
            return null;
        }
    }
}
