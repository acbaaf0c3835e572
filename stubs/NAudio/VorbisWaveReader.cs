// Stand-in for NAudio.Vorbis (not served): an Ogg Vorbis reader that hands the decoding on to NVorbis.
using NAudio.Wave;
using NVorbis;

namespace NAudio.Vorbis;

/// <summary>
/// Reads an Ogg Vorbis stream as 32-bit float samples.
/// </summary>
public class VorbisWaveReader : WaveStream
{
    private readonly VorbisReader reader;
    private readonly WaveFormat format;

    public VorbisWaveReader(Stream stream, bool closeOnDispose)
    {
        reader = new VorbisReader(stream, closeOnDispose);
        format = WaveFormat.CreateIeeeFloatWaveFormat(reader.SampleRate, reader.Channels);
    }

    public override WaveFormat WaveFormat => format;
    public override long Length => reader.TotalSamples * format.BlockAlign;

    public override long Position
    {
        get => reader.SamplePosition * format.BlockAlign;
        set => reader.SamplePosition = value / format.BlockAlign;
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        float[] samples = new float[count / sizeof(float)];
        int read = reader.ReadSamples(samples, 0, samples.Length);
        Buffer.BlockCopy(samples, 0, buffer, offset, read * sizeof(float));
        return read * sizeof(float);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            reader.Dispose();
        base.Dispose(disposing);
    }
}
