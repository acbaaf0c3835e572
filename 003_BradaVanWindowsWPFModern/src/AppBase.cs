using System;
using System.Windows;
using BradaVan.IO;
using BradaVan.Windows;

namespace BradaVan.Windows.WPF.Modern;

/// <summary>Represents the program running instance.</summary>
/// <remarks>Inherit this class in Main.cs and only override the <c>CreateApp()</c> method to create the app.</remarks>
public abstract class AppBase : Application {
	private ModernApp instance = null!;

	/// <summary>Creates the core app instance.</summary>
	/// <returns>The app instance.</returns>
	protected abstract ModernApp CreateApp();

	/// <summary>
	/// Raises the <c>E:System.Windows.Application.Startup</c> event.
	/// </summary>
	/// <param name="e">
	/// A <c>T:System.Windows.StartupEventArgs</c> that contains the event
	/// data.
	/// </param>
	protected sealed override void OnStartup(StartupEventArgs e) {
		// Existing merged dictionaries are dropped first so the modern style is the only one
		// loaded, whatever App.xaml declared.
		Resources.MergedDictionaries.Clear();
		var dictionary = new ResourceDictionary {
			Source =
				new Uri(@"/BradaVan.Windows.WPF.Modern;component/styles/ModernApp.xaml", UriKind.Relative)
		};
		Resources.MergedDictionaries.Add(dictionary);
		// Initialize runs before CreateApp, so overrides can act on launch options before the core
		// app exists.
		Initialize(new LaunchOptions(e.Args));
		instance = CreateApp();
		// The style is refreshed after the resources above are merged, otherwise the style keys
		// would not resolve yet.
		instance.RefreshStyle();
		base.OnStartup(e);
	}

	/// <summary>Initializes the app.</summary>
	/// <param name="options">The options for this instance.</param>
	protected virtual void Initialize(LaunchOptions options) {
	}

	/// <summary>
	/// Raises the <c>E:System.Windows.Application.Exit</c> event.
	/// </summary>
	/// <param name="e">
	/// An <c>T:System.Windows.ExitEventArgs</c> that contains the event data.
	/// </param>
	protected override void OnExit(ExitEventArgs e) {
		// Shared resources are released before the base exit handler raises the Exit event.
		instance.ResourceManager.Dispose();
		base.OnExit(e);
	}
}
