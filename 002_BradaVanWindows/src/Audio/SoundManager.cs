/*
 * Tracks active sounds by name, so at most one sound holds a name at a time, and lets callers
 * pause, resume or stop them by that name. Play registers the sound under a lock and then starts a
 * thread that runs Sound.DoPlay with this manager and the name. When playback ends, that thread
 * calls OnFinished, which drops the entry. Every use of the dictionary locks on it, since playback
 * threads change it.
 */
using BradaVan.IO;
using System;
using System.Collections.Generic;
using System.Threading;
using Path = System.IO.Path;

namespace BradaVan.Windows.Audio
{
    public class SoundManager : SoundHandler
    {
        /// <summary>
        /// A copy taken under the lock, since playback threads remove sounds as they finish.
        /// </summary>
        public override IEnumerable<Sound> ActiveSounds { get { lock (activeSounds) return new List<Sound>(activeSounds.Values); } }

        /// <summary>
        /// Maps each name to the sound now holding it. Play adds an entry and OnFinished removes
        /// it.
        /// </summary>
        private readonly Dictionary<string, Sound> activeSounds = new();

        public override void Play(Sound sound, TimeSpan start, int fadeIn)
        {
            // The name defaults to the file name without extension, so two plays of "click.wav"
            // share the name "click". The second throws from Dictionary.Add while the first is
            // still active and not stopping.
            Play(Path.GetFileNameWithoutExtension(sound.Path.Path), sound, start, fadeIn);
        }

        public void Play(string name, ResourcePath sound) => Play(name, new Sound(sound));
        public void Play(string name, ResourcePath sound, SoundCategory category) => Play(name, new Sound(sound, category));
        public void Play(string name, ResourcePath sound, float volume) => Play(name, new Sound(sound, volume));
        public void Play(string name, ResourcePath sound, float volume, bool loop) => Play(name, new Sound(sound, volume, loop));
        public void Play(string name, ResourcePath sound, SoundCategory parent, float volume) => Play(name, new Sound(sound, parent, volume));
        public void Play(string name, ResourcePath sound, SoundCategory parent, float volume, bool loop) => Play(name, new Sound(sound, parent, volume, loop));
        public void Play(string name, ResourcePath sound, SoundCategory parent, float volume, bool loop, int fadeIn) => Play(name, new Sound(sound, parent, volume, loop), TimeSpan.Zero, fadeIn);
        public void Play(string name, ResourcePath sound, SoundCategory parent, float volume, bool loop, TimeSpan start) => Play(name, new Sound(sound, parent, volume, loop), start, 0);
        public void Play(string name, ResourcePath sound, SoundCategory parent, float volume, bool loop, TimeSpan start, int fadeIn) => Play(name, new Sound(sound, parent, volume, loop), start, fadeIn);

        public void Play(string name, Sound sound) => Play(name, sound, TimeSpan.Zero, 0);
        public void Play(string name, Sound sound, TimeSpan start) => Play(name, sound, start, 0);
        public void Play(string name, Sound sound, int fadeIn) => Play(name, sound, TimeSpan.Zero, fadeIn);
        public void Play(string name, Sound sound, TimeSpan start, int fadeIn)
        {
            lock (activeSounds)
            {
                // A sound told to stop gives its name up at once; otherwise Dictionary.Add throws if
                // the name is already active, before any thread is started.
                if (activeSounds.TryGetValue(name, out Sound active) && active.StopRequested)
                    activeSounds.Remove(name);
                activeSounds.Add(name, sound);
            }
            // The entry is in place before the thread starts, so IsPlaying is true at once.
            // OnFinished then finds the entry it should remove, unless a later play has taken the
            // name.
            new Thread(() => sound.DoPlay(this, name, start, fadeIn)) { Name = $"SoundManager-{name}" }.Start();
        }

        /// <summary>
        /// True from Play until the playback thread's OnFinished, including while the sound is
        /// paused or fading out.
        /// </summary>
        public bool IsPlaying(string name)
        {
            lock (activeSounds)
                return activeSounds.ContainsKey(name);
        }

        public void Pause(string name)
        {
            lock (activeSounds)
            {
                // Unknown names are logged as a warning and otherwise ignored, here and in Resume,
                // Stop and FadeStop.
                if (activeSounds.ContainsKey(name))
                    activeSounds[name].Pause = true;
                else
                    Log.Warn($"Unknown sound \"{name}\".");
            }
        }
        public void Resume(string name)
        {
            lock (activeSounds)
            {
                if (activeSounds.ContainsKey(name))
                    activeSounds[name].Pause = false;
                else
                    Log.Warn($"Unknown sound \"{name}\".");
            }
        }
        public void Stop(string name)
        {
            lock (activeSounds)
            {
                // The entry stays until playback ends, but once Stop has been called, Play can
                // hand the name to a new sound at once.
                if (activeSounds.ContainsKey(name))
                    activeSounds[name].Stop();
                else
                    Log.Warn($"Unknown sound \"{name}\".");
            }
        }
        public void FadeStop(string name, int time)
        {
            lock (activeSounds)
            {
                if (activeSounds.ContainsKey(name))
                    activeSounds[name].FadeStop(time);
                else
                    Log.Warn($"Unknown sound \"{name}\".");
            }
        }

        /// <summary>
        /// Called from the playback thread; the name is removed only while it still belongs to this
        /// sound, so a new sound registered under it since stays.
        /// </summary>
        protected internal void OnFinished(Sound sound, string name, bool stopped)
        {
            lock (activeSounds)
            {
                if (activeSounds.TryGetValue(name, out Sound active) && active == sound)
                    activeSounds.Remove(name);
            }
        }
    }
}
