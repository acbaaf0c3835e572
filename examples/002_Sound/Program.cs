// Plays a sound from this program's own resources through a SoundManager. Here the device is the
// stand-in in stubs/NAudio: set BRADAVAN_AUDIO_OUT to a file name to have it record what it played.
using System.Diagnostics;
using BradaVan;
using BradaVan.IO;
using BradaVan.Windows.Audio;

using SoundApp app = new();
SoundManager sounds = new();
ResourcePath chime = new("asm", "sounds/chime.wav");
Stopwatch clock = Stopwatch.StartNew();
sounds.Play("chime", chime, new SoundCategory(0.8f), 1f);
Console.WriteLine($"Playing {chime}...");
while (sounds.IsPlaying("chime"))
    Thread.Sleep(50);
Console.WriteLine($"Finished after {clock.Elapsed.TotalSeconds:0.0} s");
string? recording = Environment.GetEnvironmentVariable("BRADAVAN_AUDIO_OUT");
if (!string.IsNullOrEmpty(recording))
    Console.WriteLine($"Recorded {new FileInfo(recording).Length} bytes to {recording}");

/// <summary>The example's app; its embedded resources are registered under "asm".</summary>
public class SoundApp : App
{
    protected override void OnElevationRequired(string message) => Console.WriteLine(message);
}
