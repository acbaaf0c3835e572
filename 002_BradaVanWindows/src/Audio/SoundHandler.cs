/*
 * Base for objects that start sounds and track which are active. Each Play overload builds a Sound
 * if needed and ends in the abstract Play(Sound, TimeSpan, int), which a subclass implements by
 * recording the sound and starting its playback thread. Pause, resume and stop only set flags or
 * call methods on the Sound, and its playback thread acts on them at its next tick.
 */
using BradaVan.IO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BradaVan.Windows.Audio
{
    public abstract class SoundHandler
    {
        public abstract IEnumerable<Sound> ActiveSounds { get; }

        /// <summary>
        /// start is where to seek before playing. fadeIn is the fade-in length in milliseconds, and
        /// 0 plays at full category volume at once.
        /// </summary>
        public abstract void Play(Sound sound, TimeSpan start, int fadeIn);

        public void Play(ResourcePath sound) => Play(new Sound(sound));
        public void Play(ResourcePath sound, SoundCategory category) => Play(new Sound(sound, category));
        public void Play(ResourcePath sound, float volume) => Play(new Sound(sound, volume));
        public void Play(ResourcePath sound, float volume, bool loop) => Play(new Sound(sound, volume, loop));
        public void Play(ResourcePath sound, SoundCategory parent, float volume) => Play(new Sound(sound, parent, volume));
        public void Play(ResourcePath sound, SoundCategory parent, float volume, bool loop) => Play(new Sound(sound, parent, volume, loop));
        public void Play(ResourcePath sound, SoundCategory parent, float volume, bool loop, int fadeIn) => Play(new Sound(sound, parent, volume, loop), TimeSpan.Zero, fadeIn);
        public void Play(ResourcePath sound, SoundCategory parent, float volume, bool loop, TimeSpan start) => Play(new Sound(sound, parent, volume, loop), start, 0);
        public void Play(ResourcePath sound, SoundCategory parent, float volume, bool loop, TimeSpan start, int fadeIn) => Play(new Sound(sound, parent, volume, loop), start, fadeIn);

        public void Play(Sound sound) => Play(sound, TimeSpan.Zero, 0);
        public void Play(Sound sound, TimeSpan start) => Play(sound, start, 0);
        public void Play(Sound sound, int fadeIn) => Play(sound, TimeSpan.Zero, fadeIn);

        /// <summary>
        /// Sound does not override Equals, so this checks for the same instance, not for another
        /// Sound with the same path.
        /// </summary>
        public bool IsPlaying(Sound sound) => ActiveSounds.Contains(sound);
        public bool IsPlayingAny() => ActiveSounds.Any();

        public void Pause(Sound sound) => sound.Pause = true;
        public void Resume(Sound sound) => sound.Pause = false;
        public void Stop(Sound sound) => sound.Stop();
        public void FadeStop(Sound sound, int time) => sound.FadeStop(time);

        /// <summary>
        /// ActiveSounds is changed by playback threads when sounds finish; handlers hand out a copy,
        /// so iterating here does not race with removals.
        /// </summary>
        public void PauseAll()
        {
            foreach (var sound in ActiveSounds)
                sound.Pause = true;
        }
        public void ResumeAll()
        {
            foreach (var sound in ActiveSounds)
                sound.Pause = false;
        }
        public void StopAll()
        {
            foreach (var sound in ActiveSounds)
                sound.Stop();
        }
    }
}
