namespace BradaVan.Windows.WPF.Modern;

/// <summary>The options a program was launched with.</summary>
public class LaunchOptions {
	/// <summary>The program's command line arguments.</summary>
	public string[] Args { get; }

	public LaunchOptions(string[] args) {
		Args = args;
	}
}
