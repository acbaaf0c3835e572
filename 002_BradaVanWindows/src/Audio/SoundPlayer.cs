/*
 * Tracks active sounds in a list with no names, so any number may play at once, the same instance
 * included. Play adds the sound under a lock and starts its playback thread. When playback ends,
 * that thread calls OnFinished, which removes the sound.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Path = System.IO.Path;

namespace BradaVan.Windows.Audio
{
    public class SoundPlayer : SoundHandler
    {
        /// <summary>
        /// A copy taken under the lock, since playback threads remove sounds as they finish.
        /// </summary>
        public override IEnumerable<Sound> ActiveSounds { get { lock (activeSounds) return new List<Sound>(activeSounds); } }

        private readonly List<Sound> activeSounds = new();

        public override void Play(Sound sound, TimeSpan start, int fadeIn)
        {
            lock (activeSounds)
                activeSounds.Add(sound);
            new Thread(() => sound.DoPlay(this, null, start, fadeIn)) { Name = $"SoundPlayer-{Path.GetFileNameWithoutExtension(sound.Path.Path)}" }.Start();
        }

        protected internal void OnFinished(Sound sound, bool stopped)
        {
            lock (activeSounds)
            {
                // List.Remove drops only the first match, so a sound added twice stays listed
                // until both plays finish.
                if (activeSounds.Contains(sound))
                    activeSounds.Remove(sound);
            }
        }
    }
}
