namespace BradaVan;

/// <summary>
/// A version number with its optional version type, written as App.DisplayName writes them (e.g: 0.4.5 beta).
/// </summary>
public record VersionInfo(Version Version, string? VersionType = null)
{
	/// <summary>
	/// Reads the text <see cref="ToString" /> writes.
	/// </summary>
	public static VersionInfo Parse(string text)
	{
		int space = text.IndexOf(' ');
		return space < 0 ? new VersionInfo(Version.Parse(text)) : new VersionInfo(Version.Parse(text[..space]), text[(space + 1)..]);
	}

	public override string ToString() => VersionType != null ? $"{Version} {VersionType}" : Version.ToString();
}
