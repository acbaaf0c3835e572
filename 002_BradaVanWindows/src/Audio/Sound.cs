/*
 * Plays one audio resource on a thread of its own. A SoundStream decodes it, a SampleChannel
 * scales its volume and a WaveOutEvent outputs it, while a loop wakes every 100 ms to apply
 * requests. Callers on other threads never touch the output: CurrentTime, Pause, Stop and FadeStop
 * only set fields that the loop reads on its next tick, so a request takes effect up to about 100
 * ms later. The loop reads Category's volume on each tick, and fade-in and fade-out ramp it
 * linearly over milliseconds timed with Environment.TickCount. However playback ends, the stop
 * request is cleared and OnFinished tells the starting handler, if there is one.
 */
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using BradaVan.IO;
using System;
using System.Threading;
using Path = System.IO.Path;

namespace BradaVan.Windows.Audio
{
    public class Sound
    {
        public ResourcePath Path { get; private set; }
        public SoundCategory Category { get; private set; }
        /// <summary>
        /// Setting stores the time for the loop to seek to on its next tick and shows it at once
        /// through the getter. Between seeks, the getter returns the position the loop last read
        /// while playing.
        /// </summary>
        public TimeSpan CurrentTime { get => currentTime; set => currentTime = (setCurrentTime = value).Value; }
        /// <summary>
        /// Set only when a play opens its stream, so it stays zero until then.
        /// </summary>
        public TimeSpan TotalTime { get; private set; }
        /// <summary>
        /// Read on each tick: true pauses the output and false resumes it.
        /// </summary>
        public bool Pause { get; set; }

        private TimeSpan currentTime;
        private TimeSpan? setCurrentTime;

        public Sound(ResourcePath path) : this(path, 1)
        {

        }
        public Sound(ResourcePath path, float volume) : this(path, new SoundCategory(volume))
        {
            
        }
        public Sound(ResourcePath path, float volume, bool loop) : this(path, new SoundCategory(volume, loop))
        {

        }
        public Sound(ResourcePath path, SoundCategory parent, float volume) : this(path, new SoundCategory(parent, volume))
        {

        }
        public Sound(ResourcePath path, SoundCategory parent, float volume, bool loop) : this(path, new SoundCategory(parent, volume, loop))
        {

        }

        /// <summary>
        /// setStopTime is the fade-out length asked for and stopTime the milliseconds left; -1 in
        /// either means no stop was asked. FadeStop(1000) sets both to 1000, and after 300 ms of
        /// playing stopTime is 700, so the volume is scaled by 0.7.
        /// </summary>
        private int setStopTime = -1;
        private int stopTime = -1;

        /// <summary>
        /// True from a Stop or FadeStop until the play ends.
        /// </summary>
        internal bool StopRequested => setStopTime != -1;

        public Sound(ResourcePath path, SoundCategory category)
        {
            Path = path;
            Category = category;
        }

        public void Play()
        {
            Play(TimeSpan.Zero, 0);
        }
        public void Play(int fadeIn)
        {
            Play(TimeSpan.Zero, fadeIn);
        }
        public void Play(TimeSpan start)
        {
            Play(start, 0);
        }
        public void Play(TimeSpan start, int fadeIn)
        {
            // No handler is passed, so nothing is told when this play ends.
            new Thread(() => DoPlay(null, null, start, fadeIn)) { Name = $"Sound-{System.IO.Path.GetFileNameWithoutExtension(Path.Path)}" }.Start();
        }

        public void Stop()
        {
            FadeStop(0);
        }
        public void FadeStop(int time)
        {
            // With 0, the loop finds stopTime at 0 and stops the output on its next tick without
            // fading.
            stopTime = setStopTime = time;
        }

        internal void DoPlay(SoundHandler handler, string name, TimeSpan start, int fadeIn)
        {
            // fadeIn counts down, so the full length is kept here as the divisor for the fade-in
            // ratio.
            int fIn = fadeIn;
            // Each play keeps its own end flag and fade timing, so a play never inherits another's.
            bool stopped = false;
            // -1 marks that no tick has been timed yet, so the first tick of a fade subtracts
            // nothing.
            int lastTick = -1;

            try
            {
                using var reader = new SoundStream(this);
                if (!reader.IsValid) return;

                TotalTime = reader.TotalTime;
                reader.CurrentTime = start;

                var sampleProvider = new SampleChannel(reader);

                using var output = new WaveOutEvent();
                // A fade-in starts from silence.
                if (fadeIn > 0)
                    sampleProvider.Volume = 0;
                else
                    sampleProvider.Volume = Category.Volume;
                output.Init(sampleProvider);
                // Set when the output stops, whether by output.Stop below or by the stream running
                // out; this is what ends the loop.
                output.PlaybackStopped += (_, _) => stopped = true;

                OnReady();
                output.Play();
                while (!stopped)
                {
                    Thread.Sleep(100);
                    // Seeks asked for through CurrentTime are applied here, on the playback
                    // thread, and then cleared.
                    if (setCurrentTime != null)
                    {
                        reader.CurrentTime = setCurrentTime.Value;
                        setCurrentTime = null;
                    }
                    if (output.PlaybackState == PlaybackState.Playing)
                    {
                        currentTime = reader.CurrentTime;

                        // A stop request takes over from a fade-in at once.
                        if (fadeIn > 0 && stopTime == -1)
                        {
                            // Example: fIn is 2000 and 500 ms pass, so fadeIn becomes 1500 and the
                            // volume becomes 0.25 of Category.Volume. Math.Min keeps fadeIn from
                            // going below zero.
                            if (lastTick != -1)
                                fadeIn -= Math.Min(fadeIn, Environment.TickCount - lastTick);
                            sampleProvider.Volume = Category.Volume * (1 - (float)fadeIn / fIn);
                            lastTick = Environment.TickCount;
                            // Reset so that a fade-out started later times its first tick afresh.
                            if (fadeIn == 0)
                                lastTick = -1;
                        }
                        else if (stopTime == -1)
                        {
                            // Once no fade is running, the volume follows any later change to the
                            // category.
                            if (sampleProvider.Volume != Category.Volume)
                                sampleProvider.Volume = Category.Volume;
                        }
                        else if (stopTime > 0)
                        {
                            if (lastTick != -1)
                                stopTime -= Math.Min(stopTime, Environment.TickCount - lastTick);

                            // A fade-out that cuts a fade-in short starts from the volume it reached.
                            float fadedIn = fIn > 0 ? 1 - (float)fadeIn / fIn : 1;
                            // Example: a 2000 ms fade-in cut short at fadeIn 1000 gives fadedIn
                            // 0.5. With setStopTime 1000 and stopTime 400, the volume is 0.2 of
                            // Category.Volume.
                            sampleProvider.Volume = Category.Volume * fadedIn * ((float)stopTime / setStopTime);
                            lastTick = Environment.TickCount;
                        }
                        else
                        {
                            output.Stop();
                        }
                        if (Pause)
                            output.Pause();
                    }
                    else
                    {
                        // While paused, clearing Pause resumes the output, and a stop asked for
                        // while paused stops it at once, with no fade.
                        if (!Pause)
                            output.Play();
                        else if (setStopTime != -1)
                            output.Stop();
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown; the finally block still reports the end.
                Log.Error($"An error occured while playing the sound \"{(string)Path}\": {ex}");
            }
            finally
            {
                // Reports whether playback ended because a stop was requested, as opposed to the
                // stream ending or an error. It runs too when the stream is not valid. The request
                // is then cleared, so a later play of this sound runs in full.
                bool stopRequested = setStopTime != -1;
                stopTime = setStopTime = -1;
                OnFinished(handler, name, stopRequested);
            }
        }

        /// <summary>
        /// Hook called after the output is set up and just before it starts playing; it does
        /// nothing here.
        /// </summary>
        protected virtual void OnReady()
        {
        }
        /// <summary>
        /// Only a SoundPlayer or a SoundManager is told. With a null handler, as from Sound.Play,
        /// neither check matches.
        /// </summary>
        protected virtual void OnFinished(SoundHandler handler, string name, bool stopped)
        {
            if (handler is SoundPlayer player)
                player.OnFinished(this, stopped);
            if (handler is SoundManager manager)
                manager.OnFinished(this, name, stopped);
        }
    }
}
