using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using BradaVan.IO;
using BradaVan.IO.Serialization;
using BradaVan.Net;
using BradaVan.Net.HDS;
using BradaVan.Extensions;
using BradaVan.Install;
using BradaVan.Security;
using BradaVan.Threading.Tasks;
using AssemblyResourceProvider = BradaVan.IO.AssemblyResourceProvider;
using ResourceManager = BradaVan.IO.ResourceManager;

namespace BradaVan;

/// <summary>
/// A class that defines a Pursuit desktop app.
/// </summary>
public abstract class App : IDisposable
{
	/// <summary>
	/// Gets the instance of the current running Pursuit app.
	/// </summary>
	internal static App? Current { get; private set; }

	// App Properties
	private string? assemblyName;
	/// <summary>
	/// Each of these is filled on first read and then kept for the life of the app.
	/// </summary>
	private string? appName;
	private Version? version;
	private Uri? updateCheckUrl;
	private VersionInfo? latestVersion;

	/// <summary>
	/// Gets the assembly name of the Pursuit app.
	/// </summary>
	public virtual string AssemblyName => assemblyName ??= Assembly.GetEntryAssembly()?.GetName().Name ?? "";

	/// <summary>
	/// Gets the product name of the Pursuit app.
	/// </summary>
	public virtual string AppName => appName ??= Assembly.GetEntryAssembly()?.GetProductName() ?? "";

	/// <summary>
	/// Gets the display name of this app. This is the app's product name, version number, and version type if it has one (e.g: Pursuit Remote 0.4.5 beta).
	/// </summary>
	public virtual string DisplayName => $"{AppName} {Version}{(VersionType != null ? $" {VersionType}" : "")}";

	/// <summary>
	/// Gets the app's version number.
	/// </summary>
	public Version Version => version ??= Assembly.GetEntryAssembly()?.GetVersion() ?? new Version("0.0.0");

	/// <summary>
	/// Gets the app's version type (e.g: alpha, beta, pre-release...).
	/// </summary>
	public string? VersionType { get; private set; }

	/// <summary>
	/// Gets the app's UUID, assembly name and production name.
	/// </summary>
	public AppIdentity? Identity { get; private set; }

	/// <summary>
	/// Gets whether or not this Pursuit app is portable (that is, it doesn't write anything outside of its working directory except in the user's documents folder).
	/// </summary>
	public bool IsPortable { get; private set; }

	/// <summary>
	/// Gets the app's working directory.
	/// </summary>
	public virtual string WorkingDirectory => Environment.CurrentDirectory;

	/// <summary>
	/// Gets the app's user directory. This is the directory where the app creates asset, plugin, and mod folders for the user.
	/// </summary>
	public virtual string UserDirectory => IsPortable ? WorkingDirectory : Path.Combine(Platform.UserDocumentsDirectory, "Pursuit", AppName);

	/// <summary>
	/// Gets the app's data directory.
	/// </summary>
	public virtual string DataDirectory => IsPortable ? WorkingDirectory : Path.Combine(Platform.CommonDataDirectory, "Pursuit", AppName);

	/// <summary>
	/// Gets the app's user data directory.
	/// </summary>
	public virtual string UserDataDirectory => IsPortable ? WorkingDirectory : Path.Combine(Platform.UserDataDirectory, "Pursuit", AppName);
	
	/// <summary>
	/// Gets the app's crash repots directory. The directory is located in the user directory.
	/// </summary>
	public virtual string CrashReportsDirectory => Path.Combine(UserDirectory, "CrashReports");

	/// <summary>
	/// Gets the app's log file path.
	/// </summary>
	public virtual string LogFilePath => Path.Combine(UserDataDirectory, "Latest.log");

	/// <summary>
	/// Gets the app's log files directory.
	/// </summary>
	public virtual string LogsDirPath => Path.Combine(UserDataDirectory, "Logs");

	/// <summary>
	/// Gets the app's common data file path.
	/// </summary>
	public virtual string CommonDataPath => Path.Combine(DataDirectory, "CommonData.xml");

	/// <summary>
	/// Gets the app's user settings file path.
	/// </summary>
	public virtual string UserConfigPath => Path.Combine(UserDataDirectory, "User.cfg");

	/// <summary>
	/// Gets or sets the <see cref="I18nManager" /> instance that will be used by the app.
	/// </summary>
	public I18nManager? I18n { get; set; }

	/// <summary>
	/// Gets the <see cref="BradaVan.Net.HDS.HDSClient" /> instance associated with the app.
	/// </summary>
	public HDSClient? HDSClient { get; private set; }

	/// <summary>
	/// Gets the app's remote data store.
	/// </summary>
	public DataStore? RemoteStore { get; private set; }

	/// <summary>
	/// Gets the app's root remote data store element. Can be used by other programs in this set to download other directories from the remote data store and compare hashes.
	/// </summary>
	public SElement? Remote { get; private set; }

	/// <summary>
	/// Gets the app's latest version info. Can only be retrieved if <see cref="App.Online" /> is set to true..
	/// </summary>
	public VersionInfo? LatestVersion {
		get {
			// A fetched version is cached, so the network is hit at most once per app; a failed
			// fetch leaves it null and the next read tries again.
			if (latestVersion == null) {
				// Offline mode is checked before anything else, so no request is made while
				// offline even if a URL and client exist.
				if (!Online) {
					Log.Warn("Cannot get latest version right now as the program is in offline mode");
					return null;
				}

				if (updateCheckUrl != null) {
					try {
						if (HDSClient != null) {
							// Requires both an update check URL and an HDS client from app.meta;
							// if either is missing, this logs a warning and returns null.
							latestVersion = HDSClient.Get(updateCheckUrl).ToObject<VersionInfo>();
						} else {
							Log.Warn("Unable to get latest version: no HDS token was provided");
							return null;
						}
					} catch(Exception e) {
						// Any failure, including a bad response shape, is logged and turned into
						// null rather than thrown to the caller.
						Log.Warn("Unable to get latest version: " + e);
						return null;
					}
				} else {
					Log.Warn("Unable to get latest version: no update check URL");
					return null;
				}
			}
			return latestVersion;
		}
	}

	/// <summary>
	/// Gets the root namespace of the entry assembly's embedded resources.
	/// </summary>
	protected virtual string RootNamespace => Assembly.GetEntryAssembly()?.GetName().Name ?? "";

	/// <summary>
	/// Gets whether or not the app requires admin privileges to run.
	/// </summary>
	protected bool RequireAdmin { get; private set; }

	/// <summary>
	/// Gets whether or not the app uses the common data directory.
	/// </summary>
	protected bool UseCommonData { get; private set; }

	/// <summary>
	/// Gets the identifier of the app's installation.
	/// </summary>
	protected virtual string InstallId => "Pursuit." + AssemblyName;

	/// <summary>
	/// Gets whether or not an external framework calls <see cref="OnFrameworkInitialized" /> itself.
	/// </summary>
	protected virtual bool UseExternalFramework => false;

	/// <summary>
	/// Gets the app's <see cref="ResourceManager" />.
	/// </summary>
	public ResourceManager ResourceManager { get; } = new();

	/// <summary>
	/// Gets this app's task manager.
	/// </summary>
	public TaskManager TaskManager { get; } = new();

	#region Settings

	/// <summary>
	/// Gets or sets whether or not the app is online and is able to contact remote services.
	/// </summary>
	public bool Online { get; set; } = true;

	#endregion
	#region Init

	/// <summary>
	/// Create a new Pursuit app.
	/// </summary>
	/// <exception cref="ArgumentException"> The application's metadata names a remote store but has no HDS token.</exception>
	public App() {
		// Providers must be registered before app.meta is looked up, because the metadata is read
		// through the resource manager.
		InitializeFramework();
		if(ResourceManager.TryGetResourceStream("app.meta", out Stream? metaStream)) {
			using(metaStream) {
				MetadataFile meta;
				try {
					// Only IOException falls back to empty metadata; other exceptions from parsing
					// escape the constructor.
					meta = new MetadataFile(metaStream);
				} catch(IOException e) {
					Log.Error($"Unable to read application metadata: {e}");
					meta = new MetadataFile();
				}

				// ReadMeta can throw ArgumentException when a RemoteStore is named without an
				// HDSToken.
				ReadMeta(meta);
			}
		} else {
			ReadMeta(new MetadataFile());
		}

		// When an external framework is used, that framework must call OnFrameworkInitialized
		// itself or the admin and data-directory checks never run.
		if(!UseExternalFramework)
			OnFrameworkInitialized();
	}

	#endregion
	#region Init - Framework & App

	protected virtual void InitializeFramework() {
		// Set first so the static accessor points at this app even while the rest of construction
		// runs.
		Current = this;
		// Any unhandled exception in the process goes to a crash report and Dispose on this app.
		AppDomain.CurrentDomain.UnhandledException += (_, a) =>
			OnUnhandledException((Exception)a.ExceptionObject);

		// Library resources are registered under "lib" whether or not there is an entry assembly,
		// and first, so the app's own lang files are loaded after the library's.
		ResourceManager.RegisterProvider("lib", new AssemblyResourceProvider(typeof(App).Assembly));

		Assembly? entry = Assembly.GetEntryAssembly();
		if(entry != null) {
			ResourceManager.RegisterProvider("asm", new AssemblyResourceProvider(entry, RootNamespace));
		}
	}

	/// <summary>
	/// Called when this app's framework has been initialized.
	/// </summary>
	public virtual void OnFrameworkInitialized() {
		// OnElevationRequired runs before Exit, so it must start any elevated relaunch itself;
		// this process ends with code 1 either way.
		if(RequireAdmin) {
			if(!Platform.IsAdmin) {
				Log.Info("Asking for elevated privileges...");
				// The I18n lookup falls back to English text because I18n is usually not set yet
				// at this point in construction.
				OnElevationRequired(I18n?.Localize("ElevationReason.AdminRequired") ?? "The application requires admin privileges to run.");
				Environment.Exit(1);
			}
		}

		if(UseCommonData) {
			string commonData = DataDirectory;

			// The directory must both exist and grant everyone full control; if either is missing,
			// it is fixed or elevation is requested.
			if(!Directory.Exists(commonData) || !commonData.DoesEveryoneHaveFullControl()) {
				Log.Info("The application's data directory is not accessible.");

				if(Platform.IsAdmin) {
					if(!Directory.Exists(commonData)) {
						Log.Info("Creating the data directory.");
						Directory.CreateDirectory(commonData);
					}

					if(!commonData.DoesEveryoneHaveFullControl()) {
						Log.Info("Ensuring everyone has full control over the data directory.");
						// Full control for everyone lets later non-admin runs write to the shared
						// data directory.
						commonData.SetEveryoneHasFullControl(true);
					}
				} else {
					Log.Info("Asking for elevated privileges...");
					OnElevationRequired(I18n?.Localize("ElevationReason.InaccessibleDataDir") ?? "The application does not have access to its data directory and needs elevated privileges to give itself the required permissions.");
					Environment.Exit(1);
				}
			}
		}
	}

	/// <summary>
	/// Called when this app requires higher privileges to run (like admin).
	/// </summary>
	/// <param name="message">A message indicating the reason for the requirement.</param>
	protected abstract void OnElevationRequired(string message);

	#endregion
	#region Init - Misc

	/// <summary>
	/// Downloads the remote data store's root element. This can be later used by other programs in the set to update mods or something.
	/// </summary>
	/// <remarks>
	/// If this is not called, Remote will stay at <c>null</c>.
	/// </remarks>
	public void DownloadRemote() {
		if(RemoteStore != null) {
			try {
				Remote = RemoteStore.GetRoot();
			} catch(NetworkException e) {
				Log.Warn("A Network exception occured while trying to download the application's remote data store root:");
				Log.Warn(e.ToString());
				Log.Info("The application is now in offline mode.");
				// A network failure here switches the whole app to offline mode, which also stops
				// LatestVersion from fetching.
				Online = false;
			}
		} else {
			Log.Warn("This program doesn't have a remote data store (there's no RemoteStore entry in app.meta)");
		}
	}

	#endregion
	#region Utils

	/// <summary>
	/// Starts the Pursuit app's installer (only if the app isn't in portable mode) with the given action (e.g: installing or uninstalling this app).
	/// </summary>
	/// <param name="action">This app's installer action.</param>
	/// <param name="silent">Whether or not the installer should be silent (notify user about the operation or not).</param>
	/// <returns>The <see cref="Process" /> of the started installer.</returns>
	/// <exception cref="InvalidOperationException"> The app is in portable mode.</exception>
	/// <exception cref="FileNotFoundException" />
	/// <exception cref="System.ComponentModel.Win32Exception"> The user cancelled the admin prompt.</exception>
	public virtual Process? StartInstaller(InstallerAction action, bool silent = false) {
		if(IsPortable) {
			throw new InvalidOperationException("This application is portable and doesn't have an installer.");
		}

		InstallInfo installInfo = InstallInfo.Get(InstallId);
		string installerPath = Path.Combine(installInfo.Path, Platform.InstallerName);
		if(!File.Exists(installerPath)) {
			throw new FileNotFoundException(installerPath);
		}

		// For example, an action named Install with silent set gives "--install --silent".
		string actionString = "--" + action.ToString().ToLowerInvariant();
		if(silent)
			actionString += " --silent";

		return ProcessHelper.StartAsAdmin(installerPath, actionString);
	}

	#endregion
	#region Reading from metadata

	/// <summary>
	/// Reads the app's meta file (app.meta).
	/// </summary>
	/// <param name="meta">The meta file.</param>
	protected virtual void ReadMeta(MetadataFile meta) {
		VersionType = meta.Get<string?>("VersionType", null);
		// Without a UUID entry the identity uses Guid.Empty.
		Identity = new AppIdentity(AssemblyName, meta.Get("UUID", Guid.Empty));

		// Portable mode is on by default; app.meta must set Portable to false for the per-user and
		// common directories to be used.
		IsPortable = meta.Get("Portable", true);
		RequireAdmin = meta.Get("RequireAdmin", false);
		UseCommonData = meta.Get("UseCommonData", false);

		string? hdsToken = meta.Get<string?>("HDSToken", null);
		if(hdsToken != null) {
			HDSClient = new HDSClient(hdsToken);
		}

		string? storeName = meta.Get<string?>("RemoteStore", null);
		updateCheckUrl = meta.Get<Uri?>("UpdateCheck", null);

		// A blank or whitespace store name is treated as no store.
		if(!string.IsNullOrWhiteSpace(storeName)) {
			if(HDSClient == null)
				throw new ArgumentException("HDS token missing from the application's configuration");

			RemoteStore = HDSClient.GetStore(storeName);
		}
	}

	/// <summary>
	/// Forces the app to run in <see cref="App.IsPortable">portable mode</see>
	/// </summary>
	protected void ForcePortable() {
		IsPortable = true;
	}

	#endregion
	#region Unhandled Exceptions

	/// <summary>
	/// Gets the path of a new file where we can write a crash report.
	/// </summary>
	protected virtual string GetNewCrashReportFile() =>
		Path.Combine(CrashReportsDirectory, "crash-" + string.Format("{0:dd-MM-yyyy-HH.mm.ss}", DateTime.Now) + ".txt");

	/// <summary>
	/// Creates a crash report.
	/// </summary>
	/// <param name="reportFile">The file to write the report to.</param>
	/// <param name="exception">The exception thrown.</param>
	protected string CreateCrashReport(string reportFile, Exception exception) {
		Log.Info("Creating crash report: " + Path.GetFileName(reportFile));

		StringBuilder report = new StringBuilder();
		FillCrashReport(exception, report);

		string? reportDir = Path.GetDirectoryName(reportFile);
		if(reportDir != null && !Directory.Exists(reportDir))
			Directory.CreateDirectory(reportDir);

		using FileStream stream = File.Create(reportFile);
		using StreamWriter writer = new StreamWriter(stream);
		writer.Write(report.ToString());
		// Returns the same text that was written, so HandleCrash can show it without reading the
		// file back.
		return report.ToString();
	}

	/// <summary>
	/// Fills the crash report.
	/// </summary>
	/// <param name="exception">The exception thrown.</param>
	/// <param name="report">The report's string builder.</param>
	protected virtual void FillCrashReport(Exception exception, StringBuilder report) {
		report.Append($"---- {DisplayName} crash report ----\n");
		report.Append($"Generated on {$"{DateTime.Now:dd/MM/yyyy HH:mm:ss}"}\n\n\n");
		report.Append("-- Thrown exception --\n");
		report.Append(exception + "\n\n");
	}

	/// <summary>
	/// Handles a crash.
	/// </summary>
	/// <param name="reportFile">The crash's report file.</param>
	/// <param name="reportText">The crash report's text.</param>
	protected virtual void HandleCrash(string reportFile, string reportText) { }
	
	/// <summary>
	/// Gets called by the app when there is an unhandled exception.
	/// </summary>
	/// <param name="exception">The unhandled exception.</param>
	/// <remarks>
	/// A crash report is written to a new file, <see cref="HandleCrash" /> is called with it, and the app is then disposed.
	/// </remarks>
	protected void OnUnhandledException(Exception exception) {
		Log.Error("Unhandled exception. Execution cannot continue:\n" + exception);

		try {
			string reportFile = GetNewCrashReportFile();
			string reportText = CreateCrashReport(reportFile, exception);
			// The report is built and saved before HandleCrash, so a failing handler still leaves
			// the file on disk.
			HandleCrash(reportFile, reportText);
		} catch(Exception e) {
			Log.Error("Exception while handling crash:\n" + e);
		}

		try {
			// Dispose runs even if crash reporting failed; errors from either step are logged and
			// never rethrown.
			Dispose();
		} catch(Exception e) {
			Log.Error("Exception while disposing the app:\n" + e);
		}
	}

	#endregion
	#region Cleanup

	/// <inheritdoc />
	public virtual void Dispose() {
		TaskManager.Dispose();
		ResourceManager.Dispose();

		// No finalizer is declared here; this is for subclasses that add one.
		GC.SuppressFinalize(this);
	}

	#endregion
}
