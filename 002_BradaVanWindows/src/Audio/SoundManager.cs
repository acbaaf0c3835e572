using BradaVan.IO;
using System;
using System.Collections.Generic;
using System.Threading;
using Path = System.IO.Path;

namespace BradaVan.Windows.Audio
{
    /// <summary>
    /// Tracks sounds by name, so controls can target a sound without keeping a reference to it.
    /// </summary>
    public class SoundManager : SoundHandler
    {
        public override IEnumerable<Sound> ActiveSounds => activeSounds.Values;

        private readonly Dictionary<string, Sound> activeSounds = new();

        /// <summary>
        /// Without an explicit name the file name without extension is used, so two sounds from the
        /// same file cannot play at once.
        /// </summary>
        public override void Play(Sound sound, TimeSpan start, int fadeIn)
        {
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
            // Dictionary.Add throws if the name is already active, before any thread is started.
            activeSounds.Add(name, sound);
            new Thread(() => sound.DoPlay(this, name, start, fadeIn)) { Name = $"SoundManager-{name}" }.Start();
        }

        public bool IsPlaying(string name) => activeSounds.ContainsKey(name);

        public void Pause(string name)
        {
            if (activeSounds.ContainsKey(name))
                activeSounds[name].Pause = true;
            else
                Log.Warn($"Unknown sound \"{name}\".");
        }
        public void Resume(string name)
        {
            if (activeSounds.ContainsKey(name))
                activeSounds[name].Pause = false;
            else
                Log.Warn($"Unknown sound \"{name}\".");
        }
        public void Stop(string name)
        {
            if (activeSounds.ContainsKey(name))
                activeSounds[name].Stop();
            else
                Log.Warn($"Unknown sound \"{name}\".");
        }
        public void FadeStop(string name, int time)
        {
            if (activeSounds.ContainsKey(name))
                activeSounds[name].FadeStop(time);
            else
                Log.Warn($"Unknown sound \"{name}\".");
        }

        /// <summary>
        /// Called from the playback thread; the name is removed even if a new sound has since been
        /// registered under it.
        /// </summary>
        protected internal void OnFinished(Sound sound, string name, bool stopped)
        {
            if (activeSounds.ContainsKey(name))
                activeSounds.Remove(name);
        }
    }
}
