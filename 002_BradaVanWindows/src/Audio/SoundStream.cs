/*
 * Wraps a decoder for a sound's resource as a WaveStream and makes it loop when the sound's
 * category says so. The constructor opens the resource through App.Current's ResourceManager and
 * picks a WAV, MP3 or Ogg Vorbis reader by file extension. If that fails, it logs an error and
 * IsValid is false, and DoPlay then returns without playing. Read keeps filling the buffer across
 * the end of the data by rewinding, and after each rewind CleanStream skips leading zero bytes.
 */
using BradaVan.IO;
using NAudio.Vorbis;
using NAudio.Wave;
using System.IO;
using Log = BradaVan.Log;

namespace BradaVan.Windows.Audio
{
    public class SoundStream : WaveStream
    {
        private readonly Sound sound;
        private readonly Stream dataStream;
        private readonly WaveStream waveStream;

        public override WaveFormat WaveFormat => waveStream.WaveFormat;
        public override long Length => waveStream.Length;

        public override long Position
        {
            get => waveStream.Position;
            set => waveStream.Position = value;
        }

        public bool IsValid => waveStream != null;

        public SoundStream(Sound sound)
        {
            this.sound = sound;

            // Lowercased so the extension checks below match ".WAV" as well as ".wav".
            string path = this.sound.Path.ToString().ToLower();

            try
            {
                // With no current App the stream stays null, and the not-found error below is
                // logged.
                dataStream = App.Current?.ResourceManager.GetResourceStream(this.sound.Path);
            }
            catch (ResourceNotFoundException)
            {
                dataStream = null;
            }
            if (dataStream != null)
            {
                if (path.EndsWith(".wav"))
                    waveStream = new WaveFileReader(dataStream);
                else if (path.EndsWith(".mp3"))
                    waveStream = new Mp3FileReader(dataStream);
                else if (path.EndsWith(".ogg"))
                    waveStream = new VorbisWaveReader(dataStream, false);
                else
                    Log.Error($"Invalid audio format.");
            }
            else
                Log.Error($"Unable to locate resource \"{(string)this.sound.Path}\".");
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int size = 0;
            if (waveStream != null)
            {
                // Runs until count bytes are read, so a buffer that spans the end of a looping
                // sound is filled from the start again.
                while (size < count)
                {
                    int read = waveStream.Read(buffer, offset + size, count - size);
                    if (read == 0)
                    {
                        // Position 0 with nothing read means the data is empty, and stopping here
                        // keeps the loop from rewinding forever. Without Loop, a short count ends
                        // playback.
                        if (waveStream.Position == 0 || !sound.Category.Loop)
                            break;
                        waveStream.Position = 0;
                        CleanStream();
                    }
                    size += read;
                }
            }
            return size;
        }

        /// <summary>
        /// Disposes the decoder before the resource stream it reads from.
        /// </summary>
        public override void Close()
        {
            base.Close();
            waveStream?.Dispose();
            dataStream?.Dispose();
        }

        /// <summary>
        /// Counts zero bytes from the start up to the first non-zero byte and moves the position
        /// there. Example: one buffer of 4096 zero bytes, then a buffer whose first non-zero byte
        /// is at index 10, gives position 4106.
        /// </summary>
        private void CleanStream()
        {
            bool read = false;
            int bytes = 0;
            byte[] buffer = new byte[4096];
            while (!read)
            {
                // A stream of silence alone has no sound to skip to, so it starts over from 0.
                if (waveStream.Read(buffer, 0, 4096) == 0)
                {
                    bytes = 0;
                    break;
                }
                for (int i = 0; i < buffer.Length; i++)
                {
                    if (buffer[i] == 0)
                        bytes++;
                    else
                    {
                        read = true;
                        break;
                    }
                }
            }
            waveStream.Position = bytes;
        }
    }
}
