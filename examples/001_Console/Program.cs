// Uses BradaVan the way a console app would: its app.meta and lang files are embedded in this program.
using BradaVan;
using BradaVan.IO.Serialization;
using BradaVan.Threading.Tasks;

using ExampleApp app = new();
// Set before LoadLanguage and Localize below, which both go through it.
app.I18n = new I18nManager(app.ResourceManager);
// The first argument picks the language; with none given, fr-FR is loaded.
string language = args.Length > 0 ? args[0] : "fr-FR";
app.I18n.LoadLanguage(language);
Console.WriteLine($"{app.DisplayName}, languages {string.Join(", ", app.I18n.SupportedLanguages)}, loaded {app.I18n.CurrentLanguage}");
Console.WriteLine(app.I18n.Localize("Example.Greeting", Environment.UserName));

Player player = new() { Name = "Ada", Level = 3, Tags = new() { "first", "fast" } };
// The same player is written as XML and as JSON, and each text is read back into a new Player; the
// ! only silences the nullable warning on ToObject's result.
string xml = SElement.FromObject(player).ToXMLString();
string json = SElement.FromObject(player).ToJSONString();
Console.WriteLine(xml);
Console.WriteLine(json);
Player fromXml = SElement.ParseXML(xml).ToObject<Player>()!;
Player fromJson = SElement.ParseJSON(json).ToObject<Player>()!;
Console.WriteLine($"Read back: {fromXml.Name} level {fromXml.Level} [{string.Join(", ", fromXml.Tags)}] and {fromJson.Name} level {fromJson.Level}");

string source = Path.Combine(Path.GetTempPath(), "bradavan-example", "source");
string copy = Path.Combine(Path.GetTempPath(), "bradavan-example", "copy");
Directory.CreateDirectory(Path.Combine(source, "sub"));
// A large file at the top and a small one in a subfolder give the copy a nested tree to walk.
File.WriteAllText(Path.Combine(source, "a.txt"), new string('a', 100_000));
File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "b");
using ProgressManager manager = new();
ConsoleDisplay display = new();
// The display is initialised only when output goes to a console, yet it is added as a monitor
// either way.
if (!Console.IsOutputRedirected)
    display.Init();
manager.AddMonitor(display);
Task copying = manager.Run(new CopyTask(source, copy, overrideExisting: true));
// Polls the copy every 50 ms to redraw; the Update after the loop shows the final state before
// Finish.
while (!copying.Wait(50))
    display.Update();
display.Update();
display.Finish();
Console.WriteLine(app.I18n.Localize("Example.Copied", source, copy));
Console.WriteLine($"Files in the copy: {Directory.GetFiles(copy, "*", SearchOption.AllDirectories).Length}");

/// <summary>A small serializable object.</summary>
public class Player
{
    public string Name { get; set; } = "";
    public int Level { get; set; }
    public List<string> Tags { get; set; } = new();
}

/// <summary>The example's app; it never needs elevated rights.</summary>
public class ExampleApp : App
{
    protected override void OnElevationRequired(string message) => Console.WriteLine(message);
}
