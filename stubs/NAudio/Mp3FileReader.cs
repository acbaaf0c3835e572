// Stand-in for NAudio's Mp3FileReader (its own needs the Windows ACM codec): hands the decoding on to NLayer.
using NLayer;

namespace NAudio.Wave;

/// <summary>
/// Reads an MP3 stream as 32-bit float samples.
/// </summary>
public class Mp3FileReader : WaveStream
{
    private readonly MpegFile mpeg;
    private readonly WaveFormat format;

    public Mp3FileReader(Stream stream)
    {
        mpeg = new MpegFile(stream);
        format = WaveFormat.CreateIeeeFloatWaveFormat(mpeg.SampleRate, mpeg.Channels);
    }

    public override WaveFormat WaveFormat => format;
    public override long Length => mpeg.Length;

    public override long Position
    {
        get => mpeg.Position;
        set => mpeg.Position = value;
    }

    public override int Read(byte[] buffer, int offset, int count) => mpeg.ReadSamples(buffer, offset, count - count % format.BlockAlign);

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            mpeg.Dispose();
        base.Dispose(disposing);
    }
}
