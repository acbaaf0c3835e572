/*
 * Holds a volume and a loop setting that can inherit from a parent category, so a tree of
 * categories scales nested sounds together. Volume multiplies down the parent chain: a parent at
 * 0.5 with a child at 0.8 gives 0.4.
 */
using BradaVan.IO.Serialization;

namespace BradaVan.Windows.Audio
{
    public class SoundCategory
    {
        [IgnoreData]
        public SoundCategory Parent { get; set; }
        public float CategoryVolume { get; set; }
        public bool? CategoryLoop { get; set; }
        [IgnoreData]
        public float Volume => Parent != null ? Parent.Volume * CategoryVolume : CategoryVolume;
        /// <summary>
        /// The category's own loop setting wins. When it is null the parent's setting is used, and
        /// with no parent, null counts as false.
        /// </summary>
        [IgnoreData]
        public bool Loop => Parent != null && !CategoryLoop.HasValue ? Parent.Loop : (CategoryLoop ?? false);

        public SoundCategory(float volume) : this(null, volume, null) { }
        public SoundCategory(float volume, bool loop) : this(null, volume, loop) { }
        public SoundCategory(SoundCategory parent, float volume) : this(parent, volume, null) { }
        public SoundCategory(SoundCategory parent, float volume, bool? loop)
        {
            Parent = parent;
            CategoryVolume = volume;
            CategoryLoop = loop;
        }
    }
}
