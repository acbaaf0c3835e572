using System.Windows;
using System.Windows.Media;
using ThemeMode = BradaVan.Visual.ThemeMode;

namespace BradaVan.Windows.WPF.Modern;

/// <summary>The core app of a modern WPF program.</summary>
public abstract class ModernApp : App {
	/// <summary>Gets or sets the app's theme, applied by <see cref="RefreshStyle" />.</summary>
	public ThemeMode Theme { get; set; } = ThemeMode.Light;

	/// <summary>Gets or sets the accent color of the theme.</summary>
	public Color AccentColor { get; set; } = Color.FromRgb(0x1b, 0xa1, 0xe2);

	/// <summary>Applies the theme to the brushes the styles and controls look up.</summary>
	public void RefreshStyle() {
		ResourceDictionary resources = Application.Current.Resources;
		Color background = Theme switch {
			ThemeMode.Dark => Color.FromRgb(0x25, 0x25, 0x25),
			ThemeMode.Accent => AccentColor,
			_ => Colors.White
		};
		resources["WindowBackgroundBrush"] = new SolidColorBrush(background);
		resources["AccentColorBrush"] = new SolidColorBrush(AccentColor);
		resources["AccentColorBrush4"] = new SolidColorBrush(Color.FromArgb(0x33, AccentColor.R, AccentColor.G, AccentColor.B));
	}

	/// <inheritdoc />
	protected override void HandleCrash(string reportFile, string reportText) {
		CrashReporter.Display(reportText);
	}
}
